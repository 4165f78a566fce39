/*
 * Signs the user in and remembers the last e-mail that worked. On load, it fills the e-mail box
 * from mail.ini in the TELMENO folder under the user profile; each line there holds a key in its
 * first ten characters and the value after them. FConnecta sends the trimmed e-mail and password.
 * A reply starting with "00" rewrites mail.ini and closes the form with OK. Any other reply shows
 * the text after the two-character code and selects the password for retyping. Pressing Enter in
 * either text box, or clicking the button, runs FConnecta.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class Fo_HTTP_Login : Form
    {
        public Fo_HTTP_Login()
        {
            InitializeComponent();
        }

        private void Fo_HTTP_Login_Load(object sender, EventArgs e)
        {
            string sfile = "", buffer;
            string sPPP = ""; //- No se puede capturar en este interface
            Text =  "v4-TWAIN-WIA : Pantalla de conexión";
            /// Buscamos la ruta personal 
            sfile = Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.Process).Trim();
            sfile += "\\TELMENO";
            sfile = sfile + "\\mail.ini";
            if (System.IO.File.Exists(sfile))
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(sfile);
                while ((buffer = sr.ReadLine()) != null)
                {
                    if (buffer.Length > 10)
                    {
                        if (buffer.Substring(0, 10).Trim() == "MAIL") tMAIL.Text = buffer.Substring(10).Trim();
                        if (buffer.Substring(0, 10).Trim() == "PPP") sPPP = buffer.Substring(10).Trim();
                    }
                }
                sr.Close();
            }
        }

        private void Fo_HTTP_Login_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                FConnecta();
            }
        }

        private void BConnecta_Click(object sender, EventArgs e)
        {
            FConnecta();
        }

        private void FConnecta()
        {
            string rs, dir;
            HTTP_ZENBEVIK http_zenbevik = new HTTP_ZENBEVIK();
            rs = http_zenbevik.FPBL_HTTP_Connect(tMAIL.Text.Trim(), tPASSWORD.Text.Trim(),"","","");
            // The two-character status code decides the outcome, and "00" means the connection was
            // accepted.
            if (rs.Substring(0, 2).Trim() == "00")
            {
                //-- Guardamos mail 
                /// Buscamos la ruta personal 
                dir = Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.Process).Trim();
                if (!System.IO.Directory.Exists(Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.Process).Trim())) System.IO.Directory.CreateDirectory(dir);
                dir += "\\TELMENO";
                if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
                if (System.IO.Directory.Exists(Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.Process).Trim())) //-- Tenemos que asegurarnos que la variable de entorno busce una carpeta valida y no una subcarpeta (quite USERPROFILE si fuera el caso)
                {
                    dir += "\\mail.ini";
                    // StreamWriter replaces the whole file, so only the MAIL line is kept after
                    // each successful sign-in.
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(dir);
                    // "MAIL" plus six spaces fills the ten-character key field that
                    // Fo_HTTP_Login_Load expects.
                    sw.WriteLine("MAIL      " + tMAIL.Text.Trim());
                    sw.Close();
                }
                // Setting DialogResult makes the caller's ShowDialog return OK, which is what lets
                // Program continue.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(rs.Substring(2).Trim());
                tPASSWORD.Focus();
                tPASSWORD.SelectAll();
            }
        }

        private void tPASSWORD_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == Convert.ToChar(Keys.Return))
            {
                FConnecta();
            }
        }

        private void tMAIL_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == Convert.ToChar(Keys.Return))
            {
                FConnecta();
            }
        }
    }
}
