/*
 * Lists the server's active PFX signing certificates and downloads the one the user picks. On
 * load, it sends an SQL text through HTTP_ZENBEVIK and shows each returned row as a fixed-width
 * line in the list box. On OK, it splits the chosen line on '|' to get back the record id and the
 * FIRMA name. It then asks HTTP_ZENBEVIK to save that GLC_FIRMAS row's FICHERO column into the
 * TELMENO folder under the user profile. The load and OK handlers depend on each other, because
 * the id and name are read back from the display text itself, and the outcome is left in
 * MyGlobals.sreturn.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class Fo_PFX : Form
    {
        public Fo_PFX()
        {
            InitializeComponent();
        }

        private void FoPFX_Load(object sender, EventArgs e)
        {
            //  Variables
            string buffer = "";
            string rs = "";
            //------------------------------ Instancias
            HTTP_ZENBEVIK http_zenbevik = new HTTP_ZENBEVIK();
            string sbuffer;  
            int i;
            // Checkpoint code that each step overwrites, so the error trace and message box show
            // how far the load got before an exception.
            string debug = "";
            try
            {
                debug = "000";
                //------------- init values
                LBOX.Items.Clear();

                // The query is built here but run on the server; only rows marked active, typed
                // PFX and holding a non-empty file are listed, ordered by FIRMA.
                buffer = "select IDENTI, WEB, EMPRESA, FIRMA, DESCRIPCION, TIPOFIRMA from GLC_FIRMAS";
                buffer = buffer + " where TIPOFIRMA = 'PFX'";
                buffer = buffer + "   and FICHERO_TIPO in ('PFX', 'PFx', 'Pfx', 'pfx')";
                buffer = buffer + "   and FICHERO_SIZE > 0";
                buffer = buffer + "   and ACTIVO = 'S'";
                buffer = buffer + " order by FIRMA";
                rs = buffer.Trim();
                debug = "010";
                buffer = http_zenbevik.FPBL_HTTP_Sql(rs.Trim());
                debug = "020";
                // A reply shorter than two characters cannot hold the status code, so it is
                // treated as a failed request.
                if (buffer.Length < 2)
                {
                    MessageBox.Show("No se ha realizado la petición.");
                }
                else
                {
                    // The first two characters are a status code, and only "00" fills the list;
                    // any other code leaves the list empty without a message.
                    if (buffer.Substring(0, 2).Trim() == "00")
                    {
                        debug = "030";
                        buffer = buffer.Substring(2);
                        debug = "040";
                        if (buffer.Length > 0)
                        {
                            string[] lstr = buffer.Split('\u007f');
                            debug = "050";
                            for (i = 0; i < lstr.Length; i++)
                            {
                                debug = "051";
                                if (lstr[i].Length > 0)
                                {
                                    string[] linestr = lstr[i].Split('~');
                                    if (linestr.Length > 1)
                                    {
                                        // Example: the row "12~W~E~FIRMA A~desc~PFX" becomes
                                        // "000000012 | FIRMA A         | desc". The padding lines
                                        // up the columns in the Courier New list font, and the id
                                        // must stay first because OkButton_Click parses it back.
                                        sbuffer = linestr[0].Trim().PadLeft(9, '0') + " | ";
                                        sbuffer = sbuffer + linestr[3].Trim().PadRight(15, ' ');
                                        if (linestr[4].Trim() != "")
                                        {
                                            sbuffer = sbuffer + " | " + linestr[4].Trim();
                                        }
                                        LBOX.Items.Add(sbuffer);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, " | Error | " + EX.Message + " | w_debug(" + debug + ")");
                MessageBox.Show(EX.Message, "Error! w_debug(" + debug + ")", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            HTTP_ZENBEVIK HTTP_ZENBEVIK = new HTTP_ZENBEVIK();
            string buffer = "";
            string sbuffer = "";
            int id = -1;
            string TABLA = "GLC_FIRMAS";
            string COLUMNA = "FICHERO";
            string scondi = "";
            string Path = "";
            string filename = "";
            Cursor = Cursors.WaitCursor;
            // With no selection, or a line without a '|', the code "99" is returned in place of a
            // download result.
            if (LBOX.SelectedIndex == -1)
            {
                MyGlobals.sreturn = "99";
            }
            else
            {
                buffer = LBOX.Items[LBOX.SelectedIndex].ToString();
                string[] lstr = buffer.Split('|');
                if (lstr.Length <= 1)
                {
                    MyGlobals.sreturn = "99";
                }
                else
                {
                    /// Buscamos la ruta personal 
                    Path = Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.Process).Trim();
                    // Creates the profile folder if it is missing, before creating the TELMENO
                    // subfolder inside it.
                    if (!System.IO.Directory.Exists(Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.Process).Trim())) System.IO.Directory.CreateDirectory(Path);
                    Path = Path + "\\TELMENO";
                    if (!System.IO.Directory.Exists(Path)) System.IO.Directory.CreateDirectory(Path);
                    // Builds the name as WEB_EMPRESA_FIRMA with spaces turned into '#', so "FIRMA
                    // A" becomes "FIRMA#A".
                    filename = MyGlobals.WEB + "_" + MyGlobals.EMPRESA + "_" + lstr[1].Trim().Replace(" ","#");
                    // The zero-padded id "000000012 " parses back to 12, because Convert.ToInt32
                    // allows surrounding whitespace and leading zeros.
                    id = Convert.ToInt32(lstr[0]);
                    scondi = id + "";
                    MyGlobals.sreturn = HTTP_ZENBEVIK.FPBL_HTTP_LeeGrafico(TABLA, COLUMNA, scondi, Path, filename);
                    Cursor = Cursors.Default;
                }
            }
        }

        private void LBOX_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
    }
}
