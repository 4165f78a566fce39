/*
 * Talks to a remote HTTP endpoint whose address comes from MyGlobals.sftp_http. Each operation is
 * sent as query-string parameters, and the whole reply is read as ISO-8859-1 text with its line
 * breaks dropped. FPBL_HTTP_Connect must run first: it fills the static session fields, and their
 * MyGlobals copies, that every later request sends as gerini, web, empresa, user and passwd.
 * Replies starting with "00" are treated as success, while local failures come back as "99"
 * followed by the method name, a ")" and the exception message. Beyond plain queries, the class
 * downloads images, uploads PDFs and pulls scanning and signing settings into MyGlobals; transfers
 * are file copies when MyGlobals.sftp_usu is "REDLOCAL" and command-line helpers in the
 * application folder otherwise.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Reflection;
using System.Drawing.Imaging;
using System.Diagnostics;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Instances hold no state of their own; every method reads the static fields below, so all
    /// instances share one session.
    /// </summary>
    class HTTP_ZENBEVIK
    {
        /// <summary>
        /// Session values that FPBL_HTTP_Connect takes from its '~'-separated reply (GERINI, WEB,
        /// EMPRESA, USU) and from its arguments (MAIL, PASS); they stay empty until that call has
        /// run.
        /// </summary>
        public static string PBL_GERINI = "";
        public static string PBL_WEB = "";
        public static string PBL_EMPRESA = "";
        public static string PBL_MAIL = "";
        public static string PBL_USU = "";
        public static string PBL_PASS = "";
        /// <summary>
        /// Folder of the running executable, where the transfer helpers and the sleep helper are
        /// looked up.
        /// </summary>
        public static string PBL_APP_PATH = Path.GetDirectoryName(Application.ExecutablePath);
        // Subrutinas

        public string FPBL_HTTP_Connect(string w_mail, string w_pwd, string w_gerini, string w_web, string w_empresa)
        {
            // W_debug records how far the request got, so a caught exception can be traced to a
            // step.
            string W_debug = "000";
            string W_http_sql = "";
            string wlinea;
            string W_resultado;

            try
            {
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");

                // gerini, web and empresa are appended unescaped while user and password go
                // through Uri.EscapeDataString, so the first three must already be URL-safe.
                W_http_sql = MyGlobals.sftp_http + "?ope=connect";
                W_http_sql = W_http_sql + "&gerini=" + w_gerini;
                W_http_sql = W_http_sql + "&web=" + w_web;
                W_http_sql = W_http_sql + "&empresa=" + w_empresa;
                W_http_sql = W_http_sql + "&user=" + Uri.EscapeDataString(w_mail);
                W_http_sql = W_http_sql + "&passwd=" + Uri.EscapeDataString(w_pwd);
                // A fixed version tag that is sent only on connect.
                W_http_sql += "&version=20180305";

                W_debug = "020";
                WebRequest wrequest = WebRequest.Create(W_http_sql);

                W_debug = "030";
                WebResponse webResponse = wrequest.GetResponse();
                Stream objstream = webResponse.GetResponseStream();
                // The reply is decoded as ISO-8859-1, and ReadLine drops line breaks, so a
                // multi-line reply becomes one string.
                Encoding enc = System.Text.Encoding.GetEncoding("iso8859-1");
                W_debug = "040";
                StreamReader objReader2 = new StreamReader(objstream, enc);
                W_resultado = "";
                while ((wlinea = objReader2.ReadLine()) != null)
                {
                    W_resultado = W_resultado + wlinea;
                }
                W_debug = "050";
                objReader2.Close();
            }
            catch (Exception ex)
            {
                // On failure the session fields and MyGlobals are left untouched, and the caller
                // gets "99" + method name + ")" + message.
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + W_debug + ")");
                return "99" + MethodBase.GetCurrentMethod().Name + ")" + ex.Message;
            }

            // Mail and password are stored whatever the reply says, since only an exception stops
            // the method before this point.
            PBL_MAIL = w_mail;
            PBL_PASS = w_pwd;

            string[] W_array;
            // Clearing first means a short reply leaves the missing parts empty rather than
            // keeping an older session's values.
            PBL_USU=PBL_EMPRESA=PBL_WEB=PBL_GERINI="";

            // Element 0 is skipped and elements 1 to 4 fill the session: "00~G~W~E~U" sets GERINI
            // to G, WEB to W, EMPRESA to E and USU to U, while "00~G" sets only GERINI and leaves
            // the rest empty.
            W_array = W_resultado.Split('~');
            if (W_array.Length >= 2) PBL_GERINI = W_array[1];
            if (W_array.Length >= 3) PBL_WEB = W_array[2];
            if (W_array.Length >= 4) PBL_EMPRESA = W_array[3];
            if (W_array.Length >= 5) PBL_USU = W_array[4];
            // Mirrors the session into MyGlobals so code outside this class sees the same values.
            MyGlobals.GERINI = PBL_GERINI;
            MyGlobals.WEB = PBL_WEB;
            MyGlobals.EMPRESA = PBL_EMPRESA;
            MyGlobals.MAIL = PBL_MAIL;
            MyGlobals.USU = PBL_USU;
            MyGlobals.PASS = PBL_PASS;

            // Returns the raw reply, so callers must check its prefix themselves.
            return W_resultado;
        }



        /// <summary>
        /// Sends one SQL text to the server as ope=SQL using the session from FPBL_HTTP_Connect,
        /// and returns the raw reply.
        /// </summary>
        public string FPBL_HTTP_Sql(string W_sql)
        {
            string W_debug;
            string W_http_sql;
            string W_resultado = "";
            string wlinea;
            string wuser = PBL_USU;

            try
            {
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");

                // The SQL text is escaped because it can hold spaces, quotes and ampersands.
                W_http_sql = MyGlobals.sftp_http + "?ope=SQL&para=" + Uri.EscapeDataString(W_sql);
                W_http_sql = W_http_sql + "&gerini=" + PBL_GERINI;
                // A query starting with "*" is sent without web and empresa. An empty query makes
                // Substring throw, which is caught and returned as a "99" string.
                if (W_sql.Substring(0, 1) != "*")
                {
                    W_http_sql = W_http_sql + "&web=" + PBL_WEB;
                    W_http_sql = W_http_sql + "&empresa=" + PBL_EMPRESA;
                }
                W_http_sql = W_http_sql + "&user=" + Uri.EscapeDataString(PBL_MAIL);
                W_http_sql = W_http_sql + "&passwd=" + Uri.EscapeDataString(PBL_PASS);

                W_debug = "020";
                WebRequest wrequest = WebRequest.Create(W_http_sql);

                W_debug = "030";
                WebResponse webResponse = wrequest.GetResponse();
                Stream objstream = webResponse.GetResponseStream();
                Encoding enc = System.Text.Encoding.GetEncoding("iso8859-1");
                W_debug = "040";
                StreamReader objReader2 = new StreamReader(objstream, enc);
                while ((wlinea = objReader2.ReadLine()) != null)
                {
                    W_resultado = W_resultado + wlinea;
                }
                W_debug = "050";
                objReader2.Close();
            }
            catch (Exception ex)
            {
                // Unlike FPBL_HTTP_Connect, errors here are returned without being traced.
                return "99" + MethodBase.GetCurrentMethod().Name + ")" + ex.Message;
            }

            return W_resultado;
        }

        /// <summary>
        /// Sends the same request as FPBL_HTTP_Sql but always includes web and empresa, whatever
        /// the first character of W_var.
        /// </summary>
        public string FPBL_HTTP_Inivar(string W_var)
        {
            string W_debug;
            string W_resultado = "";
            string wlinea;

            try
            {
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");

                string W_http_sql = MyGlobals.sftp_http + "?ope=SQL&para=" + Uri.EscapeDataString(W_var);
                W_http_sql = W_http_sql + "&gerini=" + PBL_GERINI;
                W_http_sql = W_http_sql + "&web=" + PBL_WEB;
                W_http_sql = W_http_sql + "&empresa=" + PBL_EMPRESA;
                W_http_sql = W_http_sql + "&user=" + Uri.EscapeDataString(PBL_MAIL);
                W_http_sql = W_http_sql + "&passwd=" + Uri.EscapeDataString(PBL_PASS);

                W_debug = "020";
                WebRequest wrequest = WebRequest.Create(W_http_sql);

                W_debug = "030";
                WebResponse webResponse = wrequest.GetResponse();
                Stream objstream = webResponse.GetResponseStream();
                Encoding enc = System.Text.Encoding.GetEncoding("iso8859-1");
                W_debug = "040";
                StreamReader objReader2 = new StreamReader(objstream, enc);
                while ((wlinea = objReader2.ReadLine()) != null)
                {
                    W_resultado = W_resultado + wlinea;
                }
                W_debug = "050";
                objReader2.Close();
            }
            catch (Exception ex)
            {
                return "99" + MethodBase.GetCurrentMethod().Name + ")" + ex.Message;
            }

            return W_resultado;
        }

        /// <summary>
        /// Asks the server (ope=GETIMG) for the file behind field W_campo of row W_identi in table
        /// W_tabla, then fetches that file into W_dir under a name built from W_id. Returns "00"
        /// plus the local path when the file exists afterwards, "99" plus the path or reason
        /// otherwise, or the raw reply when it does not start with "00".
        /// </summary>
        public string FPBL_HTTP_LeeGrafico(string W_tabla, string W_campo, string W_identi, string W_dir, string W_id)
        {
            string W_debug;
            string W_resultado = "";
            string wlinea;

            try
            {
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");

                string W_http_sql = MyGlobals.sftp_http + "?ope=GETIMG";
                // The three identifiers are joined with '|' and sent unescaped.
                W_http_sql = MyGlobals.sftp_http + "?ope=GETIMG" + "&para=" + W_tabla + "|" + W_campo + "|" + W_identi;
                W_http_sql = W_http_sql + "&gerini=" + PBL_GERINI;
                W_http_sql = W_http_sql + "&web=" + PBL_WEB;
                W_http_sql = W_http_sql + "&empresa=" + PBL_EMPRESA;
                W_http_sql = W_http_sql + "&user=" + Uri.EscapeDataString(PBL_MAIL);
                W_http_sql = W_http_sql + "&passwd=" + Uri.EscapeDataString(PBL_PASS);

                W_debug = "020";
                WebRequest wrequest = WebRequest.Create(W_http_sql);
                W_debug = "030";
                WebResponse webResponse = wrequest.GetResponse();
                Stream objstream = webResponse.GetResponseStream();
                Encoding enc = System.Text.Encoding.GetEncoding("iso8859-1");
                W_debug = "040";
                StreamReader objReader2 = new StreamReader(objstream, enc);
                while ((wlinea = objReader2.ReadLine()) != null)
                {
                    W_resultado = W_resultado + wlinea;
                }
                W_debug = "050";
                objReader2.Close();
                // A reply shorter than two characters throws here and comes back as a "99" string;
                // any other reply not starting with "00" is returned unchanged.
                if (W_resultado.Substring(0, 2) == "00")
                {
                    // The rest of the reply is the server-side file name; it must be a bare name
                    // because it is joined to local and remote folders below.
                    string W_fichero = W_resultado.Substring(2);
                    if (W_fichero.Length == 0 || W_fichero == "." || W_fichero == ".." || W_fichero.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    {
                        return "99" + W_fichero;
                    }
                    string W_destino = "";
                    // Scans backwards for the last dot to keep the extension: file "scan.tif",
                    // W_dir "C:\tmp" and W_id "42" give "C:\tmp\42.tif", while a name without a
                    // dot is kept as it is.
                    int i = W_fichero.Length - 1;
                    while (i >= 0 && W_fichero.Substring(i, 1) != ".")
                    {
                        i = i - 1;
                    }
                    if (i >= 0)
                    {
                        W_destino = W_dir + "\\" + W_id + "." + W_fichero.Substring(i + 1);
                    }
                    else
                    {
                        W_destino = W_dir + "\\" + W_fichero;
                    }
                    try
                    {
                        // Removing any old copy first makes the File.Exists check below reflect
                        // only this fetch.
                        if (File.Exists(W_destino)) File.Delete(W_destino);
                        if (MyGlobals.sftp_usu == "REDLOCAL")
                        {
                            string W_archiv = "";
                            // In REDLOCAL mode sftp_host is a folder path, and the file is copied
                            // from its out subfolder, overwriting the destination.
                            W_archiv = MyGlobals.sftp_host + "\\out\\" + W_fichero;
                            File.Copy(W_archiv, W_destino, true);
                        }
                        else
                        {
                            string W_chost = "";
                            string W_cport = "";
                            // Splits sftp_host at its last ':' into host and port, so "srv:2121"
                            // gives host "srv" and port "2121"; without a colon the loop ends at
                            // -1 and the whole value becomes the host.
                            i = MyGlobals.sftp_host.Length - 1;
                            while (i >= 0)
                            {
                                if (MyGlobals.sftp_host.Substring(i, 1) == ":")
                                {
                                    W_chost = MyGlobals.sftp_host.Substring(0, i);
                                    W_cport = MyGlobals.sftp_host.Substring(i + 1);
                                    break;
                                }
                                i = i - 1;
                            }
                            if (i < 0) W_chost = MyGlobals.sftp_host;
                            // Arguments for the download helper: user, password, optional port and
                            // host, then the quoted remote /OUT file and local destination.
                            string W_args = "-u " + MyGlobals.sftp_usu;
                            W_args = W_args + " -p " + MyGlobals.sftp_pass;
                            if (W_cport.Length > 0) W_args = W_args + " -P " + W_cport;
                            W_args = W_args + " -C " + W_chost;
                            W_args = W_args + " \"/OUT/" + W_fichero + "\" \"" + W_destino + "\"";

                            Process proc = new Process();
                            proc.StartInfo.UseShellExecute = false;
                            proc.StartInfo.CreateNoWindow = true;
                            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            proc.StartInfo.FileName = PBL_APP_PATH + "\\ncftpget.exe";
                            proc.StartInfo.Arguments = W_args;
                            proc.StartInfo.RedirectStandardError = false;
                            proc.StartInfo.RedirectStandardOutput = false;
                            proc.Start();
                            // Waits for the helper so the existence check below sees the finished
                            // file.
                            proc.WaitForExit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Copy or download errors are only traced; the outcome is decided by
                        // whether the destination file exists.
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message);
                    }
                    if (File.Exists(W_destino))
                    {
                        W_resultado = "00" + W_destino;
                    }
                    else
                    {
                        W_resultado = "99" + W_destino;
                    }
                }
            }
            catch (Exception ex)
            {
                return "99" + MethodBase.GetCurrentMethod().Name + ")" + ex.Message;
            }

            return W_resultado;
        }


        /// <summary>
        /// Registers a PDF with the server unless an id is already known, uploads it under a name
        /// built from the session and that id, and returns the id. Returns an empty string when
        /// registration fails, and a "99" string on exceptions.
        /// </summary>
        public string FPBL_Enviar1_DOCU_WEB(string W_pdf, string ssc_tipodoc, string siddocu, string ssign_certi)
        {
            string W_debug;
            string W_resultado = "";
            string[] W_array;
            string W_doc_idunico = "";
            try
            {
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");

                // A known id gets the suffix "#1" and skips registration.
                if (siddocu.Length != 0)
                {
                    W_doc_idunico = siddocu + "#1";
                }
                else
                {
                    // "@FACTURA" registers through NEWFACT, adding firmada=S when ssign_certi is
                    // "1". Any other type registers through NEWTICKET, passing the type as idocu
                    // only when it is not empty.
                    if (ssc_tipodoc == "@FACTURA")
                    {
                        if (ssign_certi == "1")
                        {
                            W_resultado = FPBL_HTTP_NEWDOC(W_pdf, "NEWFACT", "", "&firmada=S");
                        }
                        else
                        {
                            W_resultado = FPBL_HTTP_NEWDOC(W_pdf, "NEWFACT", "", "");
                        }
                    }
                    else
                    {
                        if (ssc_tipodoc.Length > 0)
                        {
                            W_resultado = FPBL_HTTP_NEWDOC(W_pdf, "NEWTICKET", ssc_tipodoc, "");
                        }
                        else W_resultado = FPBL_HTTP_NEWDOC(W_pdf, "NEWTICKET", "", "");
                    }
                    // The reply is "status~id"; only status "00" with an id present yields an id.
                    // Otherwise the status is shown to the user and nothing is uploaded.
                    W_array = W_resultado.Split('~');
                    W_resultado = W_array[0];
                    if (W_resultado == "00" && W_array.Length >= 2)
                    {
                        W_doc_idunico = W_array[1];
                    }
                    else
                        MessageBox.Show(W_resultado);
                }

                if (W_doc_idunico.Length != 0)
                {
                    // The remote name is GERINI\WEB_EMPRESA_id_size.pdf, so GERINI "G", WEB "W",
                    // EMPRESA "E", id "15" and a 2048-byte file give "G\W_E_15_2048.pdf".
                    string W_local = PBL_GERINI + "\\" + PBL_WEB + "_" + PBL_EMPRESA + "_" + W_doc_idunico;
                    string W_ftp;
                    FileInfo fi = new FileInfo(W_pdf);
                    long W_filesize = fi.Length;
                    string W_filename = W_local + "_" + W_filesize + ".pdf";
                    // In REDLOCAL mode the PDF is copied straight into the IN folder under
                    // sftp_host, or into IN\FACT for invoices, overwriting any file with that
                    // name.
                    if (MyGlobals.sftp_usu == "REDLOCAL")
                    {
                        string car = "";
                        if (ssc_tipodoc == "@FACTURA") car = "FACT\\";
                        string wmyFile = "";
                        wmyFile = MyGlobals.sftp_host + "\\IN\\" + car + W_filename;
                        File.Copy(W_pdf, wmyFile, true);
                    }
                    else
                    {
                        string worig = "";
                        string wport = "";
                        int i = 0;
                        // Uses the same last-colon host and port split as FPBL_HTTP_LeeGrafico.
                        i = MyGlobals.sftp_host.Length - 1;
                        while (i >= 0)
                        {
                            if (MyGlobals.sftp_host.Substring(i, 1) == ":")
                            {
                                worig = MyGlobals.sftp_host.Substring(0, i);
                                wport = MyGlobals.sftp_host.Substring(i + 1);
                                break;
                            }
                            i = i - 1;
                        }
                        if (i < 0) worig = MyGlobals.sftp_host;

                        string car = "";
                        if (ssc_tipodoc == "@FACTURA") car = "FACT/";
                        // Command line for the upload helper, which sends the PDF to /IN/ or
                        // /IN/FACT/ on the remote host.
                        W_ftp = "\"" + PBL_APP_PATH + "\\ncftpput.exe\"";
                        W_ftp = W_ftp + " -u " + MyGlobals.sftp_usu;
                        W_ftp = W_ftp + " -p " + MyGlobals.sftp_pass;
                        if (wport.Length > 0) W_ftp = W_ftp + " -P " + wport;
                        W_ftp = W_ftp + " -C " + worig + " \"" + W_pdf + "\" \"/IN/" + car + W_filename + "\"";

                        // car is reset without the trailing slash because below it names a local
                        // Windows folder.
                        if (ssc_tipodoc == "@FACTURA") car = "FACT";
                        string wnombrebat;
                        // The batch file sits beside the PDF with the last four characters of its
                        // path replaced, so "C:\out\doc.pdf" gives "C:\out\doc.bat".
                        wnombrebat = W_pdf.Substring(0, W_pdf.Length - 4) + ".bat";
                        // The password is masked before the command is traced.
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | test | W_ftp(" + W_ftp.Replace(" -p " + MyGlobals.sftp_pass, " -p ****") + ")");
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | test | W_bat(" + wnombrebat + ")");
                        StreamWriter scriptFile;
                        scriptFile = new StreamWriter(wnombrebat);
                        // The generated script retries the upload. Each failed attempt appends a 0
                        // to SW_ERROR and calls the sleep helper with 30000 before trying again.
                        // Once SW_ERROR reads ten zeros, the script gives up and copies the PDF
                        // into an FTP_ERROR folder under the user profile.
                        scriptFile.WriteLine("set PDF_OUT=" + W_filename);
                        scriptFile.WriteLine("");
                        scriptFile.WriteLine(":FTP");
                        scriptFile.WriteLine("call " + W_ftp);
                        scriptFile.WriteLine("if \"%errorlevel%\" == \"0\" goto OK");
                        scriptFile.WriteLine("set SW_ERROR=%SW_ERROR%0");
                        scriptFile.WriteLine("if \"%SW_ERROR%\"==\"0000000000\" goto :ERROR");
                        scriptFile.WriteLine("call \"" + PBL_APP_PATH + "\\Sleep.exe\" 30000");
                        scriptFile.WriteLine("goto FTP");
                        scriptFile.WriteLine("");
                        scriptFile.WriteLine(":ERROR");
                        scriptFile.WriteLine("call mkdir \"%USERPROFILE%\\TELMENO\"");
                        scriptFile.WriteLine("call mkdir \"%USERPROFILE%\\TELMENO\\FTP_ERROR\"");
                        if (car.Length > 0)
                        {
                            scriptFile.WriteLine("call mkdir \"%USERPROFILE%\\TELMENO\\FTP_ERROR\\" + car + "\"");
                            scriptFile.WriteLine("call copy /Y \"" + W_pdf + "\" \"%USERPROFILE%\\TELMENO\\FTP_ERROR\\" + car + "\\%PDF_OUT%\"");
                        }
                        else
                        {
                            scriptFile.WriteLine("call mkdir \"%USERPROFILE%\\TELMENO\\FTP_ERROR\"");
                            scriptFile.WriteLine("call copy /Y \"" + W_pdf + "\" \"%USERPROFILE%\\TELMENO\\FTP_ERROR\\%PDF_OUT%\"");
                        }
                        scriptFile.WriteLine("goto FINAL");
                        scriptFile.WriteLine("");
                        // On success the PDF is deleted unless MyGlobals.test is "1"; on every
                        // path the script ends at FINAL and deletes itself.
                        scriptFile.WriteLine(":OK");
                        if (MyGlobals.test != "1")
                        {
                            scriptFile.WriteLine("call del \"" + W_pdf + "\"");

                        }
                        scriptFile.WriteLine("goto FINAL");
                        scriptFile.WriteLine("");
                        scriptFile.WriteLine(":FINAL");
                        scriptFile.WriteLine("call del \"" + wnombrebat + "\"");
                        scriptFile.Close();

                        // The script is started without waiting, so the method returns the id
                        // while the upload may still be running.
                        W_ftp = "\"CMD\" /C \"" + wnombrebat + "\"";
                        W_resultado = ExecSystem_espera(W_ftp, "NO");
                        // If starting through CMD fails, the batch file path itself is started
                        // instead.
                        if (W_resultado.Length != 0)
                        {
                            W_resultado = ExecSystem_espera(wnombrebat, "NO");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are both shown to the user and returned as a "99" string.
                MessageBox.Show(ex.Message);
                return "99" + MethodBase.GetCurrentMethod().Name + ")" + ex.Message;
            }

            // The id is returned even though the upload result is not known at this point.
            return W_doc_idunico;
        }

        /// <summary>
        /// Sends operation w_ope with the session, the document type as idocu and dir3, and fixed
        /// dir1, dir2 and dir4 values, then returns the raw reply.
        /// </summary>
        public string FPBL_HTTP_NEWDOC(string w_pdf, string w_ope, string ssc_tipodoc, string w_para)
        {
            string W_debug;
            string W_http_sql;
            string wlinea;
            string W_resultado = "";

            try
            {
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");
                W_http_sql = MyGlobals.sftp_http + "?ope=" + w_ope;
                W_http_sql = W_http_sql + "&gerini=" + PBL_GERINI;
                W_http_sql = W_http_sql + "&web=" + PBL_WEB;
                W_http_sql = W_http_sql + "&empresa=" + PBL_EMPRESA;
                W_http_sql = W_http_sql + "&user=" + Uri.EscapeDataString(PBL_MAIL);
                W_http_sql = W_http_sql + "&passwd=" + Uri.EscapeDataString(PBL_PASS);

                W_http_sql = W_http_sql + "&idocu=" + ssc_tipodoc;
                W_http_sql = W_http_sql + "&dir1=ZENBEVIK" + "&dir2=" + PBL_USU + "&dir3=" + ssc_tipodoc + "&dir4=@LOADING";
                // w_para is appended as it is, so it must start with '&', as "&firmada=S" does.
                if (w_para.Length > 0)
                {
                    W_http_sql += w_para;
                }

                W_debug = "020";
                WebRequest wrequest = WebRequest.Create(W_http_sql);

                W_debug = "030";
                WebResponse webResponse = wrequest.GetResponse();
                Stream objstream = webResponse.GetResponseStream();
                Encoding enc = System.Text.Encoding.GetEncoding("iso8859-1");
                W_debug = "040";
                StreamReader objReader2 = new StreamReader(objstream, enc);
                while ((wlinea = objReader2.ReadLine()) != null)
                {
                    W_resultado = W_resultado + wlinea;
                }
                W_debug = "050";
                objReader2.Close();
            }
            catch (Exception ex)
            {
                return "99" + MethodBase.GetCurrentMethod().Name + ")" + ex.Message;
            }

            return W_resultado;
        }

        /// <summary>
        /// Fetches scanning and signing settings for document type ssc_tipodoc (ope=PRESCAN) and
        /// copies them into MyGlobals. It also downloads the signing certificate when its size
        /// differs from the local copy. Returns the raw reply, or a "99" string on any exception,
        /// including errors while parsing.
        /// </summary>
        public string FPBL_HTTP_PRESCAN(string ssc_tipodoc)
        {
            string W_debug;
            string W_http_sql;
            string W_resultado = "";
            string wlinea;
            string W_ELEMEN;
            string[] W_ELEMENTOS;

            string W_ssign_dpi = "";
            string W_socr_dpi = "";
            string W_ssign_pixelt = "";
            string W_ssign_ifmt = "";
            string W_ssign_itif = "";
            string W_ssign_ijpg = "";
            string W_socr_pixelt = "";
            string W_socr_ifmt = "";
            string W_socr_itif = "";
            string W_socr_ijpg = "";
            string W_pfx_src = "";
            string W_pfx_url = "";
            string W_pfx_size = "";
            string W_pfx_key = "";
            string W_pfx_path = "";
            W_resultado = "";

            try
            {
                W_debug = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + W_debug + ")");
                W_http_sql = MyGlobals.sftp_http + "?ope=PRESCAN";
                W_http_sql = W_http_sql + "&gerini=" + PBL_GERINI;
                W_http_sql = W_http_sql + "&web=" + PBL_WEB;
                W_http_sql = W_http_sql + "&empresa=" + PBL_EMPRESA;
                W_http_sql = W_http_sql + "&user=" + Uri.EscapeDataString(PBL_MAIL);
                W_http_sql = W_http_sql + "&passwd=" + Uri.EscapeDataString(PBL_PASS);

                W_http_sql = W_http_sql + "&idocu=" + ssc_tipodoc;
                // para carries MyGlobals.sftp_usu.
                W_http_sql = W_http_sql + "&para=" + MyGlobals.sftp_usu;

                W_debug = "020";
                WebRequest wrequest = WebRequest.Create(W_http_sql);

                W_debug = "030";
                WebResponse webResponse = wrequest.GetResponse();
                Stream objstream = webResponse.GetResponseStream();
                Encoding enc = System.Text.Encoding.GetEncoding("iso8859-1");
                W_debug = "040";
                StreamReader objReader2 = new StreamReader(objstream, enc);
                while ((wlinea = objReader2.ReadLine()) != null)
                {
                    W_resultado = W_resultado + wlinea;
                }
                W_debug = "050";
                objReader2.Close();
                // Settings are applied only for a reply of "00" followed by at least one more
                // character; anything else is returned unchanged with MyGlobals untouched.
                if (W_resultado.Length > 2)
                {
                    if (W_resultado.Substring(0, 2).Trim() == "00")
                    {
                        // The body is "KEY=value~KEY=value". Splitting on '=' with a limit of 2
                        // lets values contain '=', and items without '=' or with unknown keys are
                        // ignored. A repeated key keeps its last value.
                        W_ELEMENTOS = W_resultado.Substring(2).Trim().Split("~".ToCharArray());
                        for (int i = 0; i < W_ELEMENTOS.Length; i++)
                        {
                            W_ELEMEN = W_ELEMENTOS[i];
                            string[] wcampo_argument;
                            wcampo_argument = W_ELEMEN.Split("=".ToCharArray(), 2);
                            if (wcampo_argument.Length >= 2)
                            {
                                if (wcampo_argument[0] == "IMAGEN_DPI") W_ssign_dpi = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "IMAGEN_PIXEL") W_ssign_pixelt = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "IMAGEN_IFMT") W_ssign_ifmt = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "IMAGEN_ITIF") W_ssign_itif = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "IMAGEN_IJPG") W_ssign_ijpg = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "IMAGEN_OCR_DPI") W_socr_dpi = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "IMAGEN_OCR_PIXEL") W_socr_pixelt = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "IMAGEN_OCR_IFMT") W_socr_ifmt = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "IMAGEN_OCR_ITIF") W_socr_itif = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "IMAGEN_OCR_IJPG") W_socr_ijpg = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "FIRMA_ID") W_pfx_src = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "FIRMA_URL") W_pfx_url = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "FIRMA_SIZE") W_pfx_size = wcampo_argument[1].Trim();
                                if (wcampo_argument[0] == "FIRMA_PASSWORD") W_pfx_key = wcampo_argument[1].Trim();
                            }
                        }
                        // The flags are reset on every successful reply, so a setting dropped on
                        // the server turns its feature off.
                        MyGlobals.ssign = "0";
                        MyGlobals.socr = "0";
                        MyGlobals.ssign_certi = "0";

                        // Signing is on when IMAGEN_DPI is present, and the certificate flag is
                        // set only when FIRMA_URL also came with it.
                        if (W_ssign_dpi.Length > 0)
                        {
                            MyGlobals.ssign = "1";
                            MyGlobals.ssign_dpi = W_ssign_dpi;
                            if (W_pfx_url.Length > 0) MyGlobals.ssign_certi = "1";
                        }

                        if (W_socr_dpi.Length > 0)
                        {
                            MyGlobals.socr = "1";
                            MyGlobals.socr_dpi = W_socr_dpi;
                        }

                        // ssc_dpi becomes the larger of the signing and OCR resolutions, so 200
                        // and 300 give "300". When OCR is on, a non-numeric value makes
                        // Convert.ToInt32 throw, which ends the method with a "99" string.
                        MyGlobals.ssc_dpi = MyGlobals.ssign_dpi;
                        if (MyGlobals.socr == "1")
                        {
                            if (Convert.ToInt32(MyGlobals.ssc_dpi) < Convert.ToInt32(MyGlobals.socr_dpi)) MyGlobals.ssc_dpi = MyGlobals.socr_dpi;
                        }

                        // The certificate is stored in a TELMENO folder under the user profile and
                        // named after FIRMA_ID; both folders are created if missing.
                        if (W_pfx_url.Length > 0)
                        {
                            MyGlobals.spfx_key = W_pfx_key;
                            W_pfx_path = Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.Process).Trim();
                            if (!(Directory.Exists(Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.Process).Trim())))
                                Directory.CreateDirectory(W_pfx_path);
                            W_pfx_path = W_pfx_path + "\\TELMENO";
                            if (!(Directory.Exists(W_pfx_path))) Directory.CreateDirectory(W_pfx_path);
                            MyGlobals.spfx = W_pfx_path + "\\" + W_pfx_src;

                            // -1 for a missing file never matches FIRMA_SIZE, so a missing
                            // certificate is always downloaded, while a local file with the same
                            // byte count is kept.
                            long W_vfsize = -1;
                            if (File.Exists(MyGlobals.spfx))
                            {
                                FileInfo fi = new FileInfo(MyGlobals.spfx);
                                W_vfsize = fi.Length;
                            }

                            if (Convert.ToInt32(W_pfx_size) != W_vfsize)
                            {
                                W_http_sql = MyGlobals.sftp_http + "?ope=PRESCAN";
                                var wnewclient = new WebClient();
                                // The whole certificate is downloaded into memory and then written
                                // over the local file.
                                var wlinea2 = wnewclient.DownloadData(W_pfx_url);
                                File.WriteAllBytes(MyGlobals.spfx, wlinea2);
                            }
                        }

                        // Optional image settings replace MyGlobals values only when the reply
                        // carries them, so absent keys keep their earlier values.
                        if (W_ssign_pixelt.Length > 0) MyGlobals.ssign_pixelt = W_ssign_pixelt;
                        if (W_ssign_ifmt.Length > 0) MyGlobals.ssign_ifmt = W_ssign_ifmt;
                        if (W_ssign_itif.Length > 0) MyGlobals.ssign_itif = W_ssign_itif;
                        if (W_ssign_ijpg.Length > 0) MyGlobals.ssign_ijpg = W_ssign_ijpg;

                        if (W_socr_pixelt.Length > 0) MyGlobals.socr_pixelt = W_socr_pixelt;
                        if (W_socr_ifmt.Length > 0) MyGlobals.socr_ifmt = W_socr_ifmt;
                        if (W_socr_itif.Length > 0) MyGlobals.socr_itif = W_socr_itif;
                        if (W_socr_ijpg.Length > 0) MyGlobals.socr_ijpg = W_socr_ijpg;
                        // Reached only after a successful parse, once all MyGlobals values above
                        // are set.
                        MyGlobals.Grava_ini();

                    }
                }
            }
            catch (Exception ex)
            {
                return "99" + MethodBase.GetCurrentMethod().Name + ")" + ex.Message;
            }

            return W_resultado;
        }

        /// <summary>
        /// Counts the GLC_ZENBEVIK_CONFIG rows matching the session's web, company and mail, and
        /// returns the raw reply; it only reads.
        /// </summary>
        public string FPBL_HTTP_Config_grava()
        {
            string W_sql;
            string W_resultado = "";

            try
            {

                W_sql = " select count(*) as CONTA from GLC_ZENBEVIK_CONFIG";
                // Single quotes are doubled so each value stays inside its SQL string literal.
                W_sql = W_sql + " where WEB = '" + PBL_WEB.Replace("'", "''") + "'";
                W_sql = W_sql + "   and EMPRESA = '" + PBL_EMPRESA.Replace("'", "''") + "'";
                W_sql = W_sql + "   and EMAIL = '" + PBL_MAIL.Replace("'", "''") + "'";
                // The query is trimmed, so it starts with 's' and FPBL_HTTP_Sql sends web and
                // empresa with it.
                W_resultado = FPBL_HTTP_Sql(W_sql.Trim());
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug()");
            }

            return W_resultado;
        }

        /// <summary>
        /// Reads HTTP_URL for the session's web, company and mail through the passed instance;
        /// because the session fields are static, the result is the same whichever instance is
        /// passed. Returns the reply without its "00" prefix on success, the raw reply otherwise,
        /// or "ERROR" on an exception.
        /// </summary>
        public string FPBL_HTTP_Config_lee(HTTP_ZENBEVIK HTTP_ZENBEVIK)
        {
            string W_sql;
            string W_resultado = "";

            try
            {

                W_sql = "select ";
                W_sql += " HTTP_URL";
                W_sql += " from GLC_ZENBEVIK_CONFIG";
                W_sql = W_sql + " where WEB = '" + PBL_WEB.Replace("'", "''") + "'";
                W_sql = W_sql + "   and EMPRESA = '" + PBL_EMPRESA.Replace("'", "''") + "'";
                W_sql = W_sql + "   and EMAIL = '" + PBL_MAIL.Replace("'", "''") + "'";
                W_sql += " order by WEB, EMPRESA";
                W_resultado = HTTP_ZENBEVIK.FPBL_HTTP_Sql(W_sql.Trim());
                // A reply under two characters is reported to the user and returned as it is.
                if (W_resultado.Length < 2)
                {
                    MessageBox.Show("No se ha realizado la petición.");
                }
                else
                {
                    if (W_resultado.Substring(0, 2).Trim() == "00")
                    {
                        // Only the prefix is removed; the value is the rest of the reply as the
                        // server sent it.
                        W_resultado = W_resultado.Substring(2);
                    }
                }
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug()");
                return "ERROR";
            }

            return W_resultado;
        }

        /// <summary>
        /// Starts scmd as a program name with no separate arguments, and waits for it unless stipo
        /// is "NO". Returns an empty string once the process has started, or a "99" string naming
        /// the command and the error.
        /// </summary>
        public string ExecSystem_espera(string scmd, string stipo)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.FileName = scmd;
                proc.StartInfo.RedirectStandardError = false;
                proc.StartInfo.RedirectStandardOutput = false;
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                if (stipo != "NO") proc.WaitForExit();
            }
            catch (Exception ex)
            {
                return "99" + MethodBase.GetCurrentMethod().Name + "), scmd(" + scmd + "),  ex.Message :" + ex.Message;
            }
            return "";
        }
    }
}
