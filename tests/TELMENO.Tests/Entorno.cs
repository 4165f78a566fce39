// Shared set-up of the tests: the Windows variables of shared/HOST.md, the stand-in server of
// stubs/server on a free port of 127.0.0.1, the shipped settings file, and answers to message boxes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELMENO.Tests
{
    /// <summary>
    /// Holds the state shared by all test classes. The static constructor prepares folders,
    /// environment and server once per process, and Iniciar resets files and globals before each
    /// test.
    /// </summary>
    public static class Entorno
    {
        /// <summary>
        /// Every file of a run lives under this root. It is deleted and recreated once per process.
        /// </summary>
        public const string Raiz = "/TMP/TELMENO_TESTS";
        /// <summary>
        /// Set by walking up from the test binary folder to the first folder that contains a stubs
        /// directory.
        /// </summary>
        public static readonly string Repo;
        public static readonly string Url;
        /// <summary>
        /// The server's database file survives between tests, because Iniciar deletes every file in
        /// Raiz except those ending in .db.
        /// </summary>
        public static readonly string Db = Raiz + "/telmeno.db";
        public static readonly string Compartida = Raiz + "/share";
        static Process servidor;

        static Entorno()
        {
            Repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(Repo, "stubs"))) Repo = Path.GetDirectoryName(Repo);
            // Leftovers from an earlier run are wiped, so assertions that a file is absent start
            // from an empty root.
            if (Directory.Exists(Raiz)) Directory.Delete(Raiz, true);
            Directory.CreateDirectory(Raiz + "/TEMP");
            Directory.CreateDirectory(Raiz + "/perfil");
            // TEMP, USERPROFILE and USERNAME point under Raiz, and the tests build their expected
            // paths for logs, batch files and the profile folder from these folders.
            Environment.SetEnvironmentVariable("TEMP", Raiz + "/TEMP");
            Environment.SetEnvironmentVariable("USERPROFILE", Raiz + "/perfil");
            Environment.SetEnvironmentVariable("USERNAME", "prueba");
            // The page folder variable starts unset, and EscaneoTests sets it in its constructor.
            Environment.SetEnvironmentVariable("TELMENO_SCAN_PAGES", null);

            // Port 0 makes the system choose a free port. The listener is stopped at once so the
            // Python server can bind the same number.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Url = "http://127.0.0.1:" + puerto + "/";
            // python3 must be on PATH. The script receives the database path, the port and the
            // shared folder where sent documents are written.
            servidor = Process.Start(new ProcessStartInfo("python3",
                "\"" + Repo + "/stubs/server/server.py\" \"" + Db + "\" --port " + puerto + " --share \"" + Compartida + "\"")
                { UseShellExecute = false });
            // The server process is killed when the test process exits, if it is still running.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (!servidor.HasExited) servidor.Kill(); };
            // The server is polled up to 100 times, 100 ms apart, about 10 s in all, until a
            // connect request succeeds. If it never answers, the loop just ends, and the first
            // test that needs the server fails.
            for (int i = 0; i < 100; i++)
            {
                try { new WebClient().DownloadString(Url + "?ope=connect"); break; }
                catch (WebException) { System.Threading.Thread.Sleep(100); }
            }
        }

        /// <summary>The program's state at start: the shipped ini, pointed at this run's server.</summary>
        public static void Iniciar()
        {
            // Only files are deleted: subfolders such as perfil and TEMP stay, and .db files keep
            // the server's data.
            foreach (string f in Directory.GetFiles(Raiz)) if (!f.EndsWith(".db")) File.Delete(f);
            foreach (string f in Directory.GetFiles(Raiz + "/TEMP")) File.Delete(f);
            // The forms are copied to a list first, because disposing a form removes it from
            // Application.OpenForms during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
            // The trace writer from an earlier test is closed so its file can be deleted and
            // reopened.
            if (MyGlobals.filetest != null) MyGlobals.filetest.Close();
            MyGlobals.filetest = null;
            MyGlobals.test = "0";
            MyGlobals.sfile_ini = Raiz + "/hzenbevik.ini";
            // The shipped ini is copied with its fixed server URL and share path replaced by this
            // run's, so the program talks to the server started above.
            File.WriteAllText(MyGlobals.sfile_ini, File.ReadAllText(Repo + "/src/TELMENO/hzenbevik.ini")
                .Replace("http://127.0.0.1:8765/", Url).Replace("/TMP/TELMENO/share", Compartida));
            // The flags are reset before Leer_ini, and Leer_ini runs last so every global reflects
            // the fresh file.
            MyGlobals.sw_form_load = 0;
            MyGlobals.suser_cfg_docu = "";
            MyGlobals.Leer_ini();
        }

        /// <summary>Signs in as the program does: connect, then web and company.</summary>
        public static void Conectar(string mail, string clave)
        {
            // A reply starting with "00" counts as success, and anything else fails the calling
            // test at this point.
            Assert.StartsWith("00", new HTTP_ZENBEVIK().FPBL_HTTP_Connect(mail, clave, "", "", ""));
        }

        public static Form1 AbrirForm1()
        {
            Form1 f = new Form1();
            // Program.Form1 is set before Show, so it already points at this window while the
            // window loads.
            Program.Form1 = f;
            f.Show();
            return f;
        }

        public static T Campo<T>(object o, string nombre)
        {
            // The field is looked up by exact name, public or not. A misspelled name gives a null
            // FieldInfo and then a NullReferenceException.
            return (T)o.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public static object Llamar(object o, string metodo, params object[] args)
        {
            // The method is looked up by exact name. If it throws, Invoke wraps the exception in a
            // TargetInvocationException.
            return o.GetType().GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }

        public static void Pulsar(object o, string metodo)
        {
            // An event handler is called the way a click would call it, with a null sender and
            // empty EventArgs.
            Llamar(o, metodo, null, EventArgs.Empty);
        }

        /// <summary>Runs accion; each window that opens meanwhile is handed once to alAbrir.</summary>
        public static void Dialogo(Action<Form> alAbrir, Action accion)
        {
            // Forms already handed over are remembered, so each one reaches alAbrir once even
            // across many ticks.
            HashSet<Form> vistos = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread only while a message loop runs, for
            // example the modal loop of ShowDialog or of a message box opened inside accion. That
            // is when alAbrir can act on the open window.
            using (Timer t = new Timer())
            {
                t.Interval = 200;
                t.Tick += (s, e) =>
                {
                    // Only visible forms are handed over. The list copy lets alAbrir open or close
                    // forms during the loop.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if (f.Visible && vistos.Add(f)) alAbrir(f);
                };
                t.Start();
                // accion runs synchronously, and the timer is disposed when it returns, so windows
                // opened after that are not seen.
                accion();
            }
        }

        /// <summary>Answers every message box with the given result; returns "caption|text" of each.</summary>
        public static List<string> Responder(DialogResult respuesta, Action accion)
        {
            List<string> textos = new List<string>();
            Dialogo(f =>
            {
                // The message box is matched by its type name. Its text is read from the
                // msgbox_text field when that field exists, and is otherwise left empty.
                if (f.GetType().Name != "MessageBoxForm") return;
                FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                textos.Add(f.Text + "|" + (fi != null ? fi.GetValue(f) : ""));
                // Setting DialogResult on a modal form closes it, and control goes back to the
                // code that opened it.
                f.DialogResult = respuesta;
            }, accion);
            return textos;
        }

        public static string Leer(string fichero)
        {
            // FileShare.ReadWrite lets the file be read while another stream still has it open for
            // writing.
            using (StreamReader r = new StreamReader(new FileStream(fichero, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return r.ReadToEnd();
        }

        /// <summary>Rows of the stand-in's database.</summary>
        public static List<string> Filas(string sql)
        {
            // The SQL is sent with a leading "*". The reply is "00" plus rows separated by
            // character 0x7F, with columns ended by "~". For example, "00NEWFACT~S~" followed by
            // 0x7F becomes the single row "NEWFACT~S~".
            string r = new HTTP_ZENBEVIK().FPBL_HTTP_Sql("*" + sql);
            Assert.StartsWith("00", r);
            // Empty pieces are dropped, so a trailing separator adds no empty row.
            return r.Substring(2).Split('\x7f').Where(x => x.Length > 0).ToList();
        }
    }
}
