/*
 * Program entry point. It loads hzenbevik.ini from the executable's folder into MyGlobals, then
 * shows the login dialog and then Fo_HTTP_Login_WEB. Form1 runs as the main window only if neither
 * step stops.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public class Program
    {
        public static Form1 Form1;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MyGlobals.sfile_ini = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\hzenbevik.ini";
            MyGlobals.Leer_ini();
            Fo_HTTP_Login Fo_Login = new WindowsFormsApplication1.Fo_HTTP_Login();
            Fo_HTTP_Login_WEB Fo_WEB;
            // A Cancel result, such as from closing the login window, ends the program.
            if (Fo_Login.ShowDialog() == DialogResult.Cancel)
            {
            }
            else
            {
                Fo_WEB = new WindowsFormsApplication1.Fo_HTTP_Login_WEB(HTTP_ZENBEVIK.PBL_MAIL);
                Fo_WEB.ShowDialog();
                // Returns without opening the main window when the web form reports "ERROR".
                if (Fo_WEB.sreturn == "ERROR")
                {
                }
                else
                {
                    Form1 = new Form1();
                    Application.Run(Form1);
                }
            }
        }
    }
}
