/*
 * Lists the WEB | EMPRESA | USUARIO accounts linked to an email and lets the user pick one. On
 * load it builds a SQL query for rows with that email whose password equals the password of the
 * row for the current WEB, EMPRESA and USUARIO. It sends the query through
 * HTTP_ZENBEVIK.FPBL_HTTP_Sql and parses the reply into list items. With no rows the form closes
 * and sreturn stays "ERROR". With one row it closes with "OK". With more, the user's choice is
 * split back into its three values and copied into HTTP_ZENBEVIK and MyGlobals.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class Fo_HTTP_Login_WEB : Form
    {
        /// <summary>
        /// Set by the constructor and used twice in the query, in both the outer filter and the
        /// inner password lookup.
        /// </summary>
        public string tMAIL;
        public string tWEB;
        public string tEMPRESA;
        /// <summary>
        /// Result code of this form: Load resets it to "ERROR", and it becomes "OK" only on the
        /// one-row path or after a valid selection.
        /// </summary>
        public string sreturn;

        public Fo_HTTP_Login_WEB(string w_tMAIL)
        {
            tMAIL = w_tMAIL;
            InitializeComponent();
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a '...' SQL literal, e.g. O'Neil becomes
        /// O''Neil. A null passes through, and string concatenation then leaves an empty literal
        /// ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void Fo_HTTP_Login_WEB_Load(object sender, EventArgs e)
        {
            // Holds the last step code reached, so the error trace and message show where an
            // exception happened.
            string w_debug = "";

            HTTP_ZENBEVIK HTTP_ZENBEVIK = new HTTP_ZENBEVIK();

            sreturn = "ERROR";

            string w_sql;
            string w_return;
            string[] w_texLIST;
            string[] w_texLINE;
            int w_li;
            string w_cad;

            // The inner select finds the password of the current WEB, EMPRESA and USUARIO row for
            // this email, and the outer select lists every row for the same email with that
            // password.
            w_sql = "*select WEB, EMPRESA, USUARIO from XW_USUARIOS";
            w_sql = w_sql + " where EMAIL = '" + SqlText(tMAIL) + "'";
            w_sql = w_sql + "   and PASSWORD =";
            w_sql = w_sql + "    (select PASSWORD from XW_USUARIOS";
            w_sql = w_sql + "      where WEB = '" + SqlText(HTTP_ZENBEVIK.PBL_WEB) + "'";
            w_sql = w_sql + "        and EMPRESA = '" + SqlText(HTTP_ZENBEVIK.PBL_EMPRESA) + "'";
            w_sql = w_sql + "        and USUARIO = '" + SqlText(HTTP_ZENBEVIK.PBL_USU) + "'";
            w_sql = w_sql + "        and EMAIL = '" + SqlText(tMAIL) + "'";
            w_sql = w_sql + "    )";
            w_sql = w_sql + " order by WEB, EMPRESA";

            try
            {
                w_debug = "000";
                LBOX.Items.Clear();

                w_debug = "010";
                w_return = HTTP_ZENBEVIK.FPBL_HTTP_Sql(w_sql.Trim());

                w_debug = "020";
                // A reply shorter than two characters has no status code, so the list stays empty
                // and the form closes below.
                if (w_return.Length < 2)
                {
                    MessageBox.Show("No se ha realizado la petición.");
                }
                else
                {
                    // Only status "00" is parsed, and any other code leaves the list empty.
                    if (w_return.Substring(0, 2).Trim() == "00")
                    {
                        w_debug = "030";
                        w_return = w_return.Substring(2);
                        w_debug = "040";
                        if (w_return.Length > 0)
                        {
                            w_texLIST = w_return.Split('\u007F');
                            w_debug = "050";
                            for (w_li = 0; w_li < w_texLIST.Length; w_li++)
                            {
                                w_debug = "051";
                                if (w_texLIST[w_li].Length > 0)
                                {
                                    w_texLINE = w_texLIST[w_li].Split('~');
                                    // Rows with fewer than three fields are skipped, and fields
                                    // after the third are ignored.
                                    if (w_texLINE.Length > 2)
                                    {
                                        w_cad = w_texLINE[0].Trim() + " | ";
                                        w_cad = w_cad + w_texLINE[1].Trim() + " | ";
                                        w_cad = w_cad + w_texLINE[2].Trim();
                                        LBOX.Items.Add(w_cad);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception w_e)
            {
                // After the error is shown, execution falls through to the item count check, so
                // whatever rows were added before the failure still decide the outcome.
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + w_e.Message + " | w_debug(" + w_debug + ")");
                MessageBox.Show(w_e.Message, "Error! w_debug(" + w_debug + ")", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Zero items closes with "ERROR", and exactly one closes with "OK" without asking the
            // user. Two or more keep the form open for a selection.
            if (LBOX.Items.Count <= 0)
            {
                Close();
            }
            else
            {
                if (LBOX.Items.Count <= 1)
                {
                    sreturn = "OK";
                    Close();
                }
            }
        }

        private void LBOX_SelectedIndexChanged(object sender, EventArgs e)
        {
            HTTP_ZENBEVIK HTTP_ZENBEVIK = new HTTP_ZENBEVIK();

            string w_seleccion;
            string[] w_matrix;

            // SelectedIndex is -1 when the selection is cleared. This writes MyGlobals.sreturn, a
            // different field from this form's sreturn.
            if (LBOX.SelectedIndex == -1)
            {
                MyGlobals.sreturn = "99";
                return;
            }

            w_seleccion = LBOX.Items[LBOX.SelectedIndex].ToString();

            // The " | " separator inserted by Load is split on '|', and Trim removes the spaces
            // around each part.
            w_matrix = w_seleccion.Split('|');

            // A line with no '|' sets "99" and leaves the form open.
            if (w_matrix.Length <= 1)
            {
                MyGlobals.sreturn = "99";
            }
            else
            {
                HTTP_ZENBEVIK.PBL_WEB = w_matrix[0].Trim();
                HTTP_ZENBEVIK.PBL_EMPRESA = w_matrix[1].Trim();
                HTTP_ZENBEVIK.PBL_USU = w_matrix[2].Trim();

                // MAIL and PASS are copied from HTTP_ZENBEVIK as they stand, not from the selected
                // line.
                MyGlobals.WEB = HTTP_ZENBEVIK.PBL_WEB;
                MyGlobals.EMPRESA = HTTP_ZENBEVIK.PBL_EMPRESA;
                MyGlobals.USU = HTTP_ZENBEVIK.PBL_USU;
                MyGlobals.MAIL = HTTP_ZENBEVIK.PBL_MAIL;
                MyGlobals.PASS = HTTP_ZENBEVIK.PBL_PASS;

                sreturn = "OK";
                // Setting DialogResult lets a ShowDialog caller see OK once the form closes.
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
