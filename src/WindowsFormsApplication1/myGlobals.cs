/*
 * Holds the program's settings as public static fields shared by every caller, and moves them to
 * and from two fixed-width text files whose paths, sfile_ini and sfile_user_cfg, must be set
 * before any read or write. Each file line keeps a key in its first ten characters and the value
 * from character ten on. Grava_ini and Grabar_user_cfg write that layout, and Leer_ini and
 * Leer_user_cfg parse it back into the same fields. The two passwords go through Crypto's AES
 * helpers on write and read. WTrace writes timestamped lines to a log in the TEMP folder when test
 * is "1" or "2", and GetAll feeds selectCertificateFromWindowsStore, which lets the user pick a
 * certificate from the current user's personal store.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;

using System.IO;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace WindowsFormsApplication1
{
    /// <summary>
    /// Every member is static, so a value loaded by one caller is what every other caller sees
    /// until the next read or assignment.
    /// </summary>
    public static class MyGlobals
    {
    public static string GERINI = "";
    public static string WEB = "";

    public static string EMPRESA = "";
    public static string MAIL = "";
    public static string USU = "";
    public static string PASS = "";
    public static string UDATETIME = "";

    public static string sreturn = "";

    public static string sfile_user_cfg = "";
    public static string suser_cfg_empresa = "";
    public static string suser_cfg_enableFeeder = "";
    public static string suser_cfg_enableDuplex = "";
    public static string suser_cfg_enableHorizontal = "";
    public static string suser_cfg_tSC_PAGFAC = "";
    public static string suser_cfg_docu = "";

    public static string suser_cfg_evarios = "";
    public static int    suser_cfg_ivarios = 0;

    /// <summary>
    /// While this is 1, Grabar_user_cfg returns at once and writes nothing.
    /// </summary>
    public static int    sw_form_load = 0;

    /// <summary>
    /// Leer_ini overwrites this from the TEST line; "1" or "2" turns on the trace log in WTrace and
    /// Leer_ini, and any other value keeps WTrace from writing.
    /// </summary>
    public static string test = "0";
    /// <summary>
    /// Full path of the main settings file, read by Leer_ini and overwritten by Grava_ini.
    /// </summary>
    public static string sfile_ini = "";

    /// <summary>
    /// Rebuilt by Leer_ini from the machine, session and user names unless the file has an ID line.
    /// </summary>
    public static string sid = "";

    public static string sw_BITMAP_tmp2disco = "";

    public static string ssign_certi = "";

    public static string spfx     = "";
    public static string spfx_key = "";
    public static string ssign      = "";
    public static string ssign_path = "";
    public static string ssign_ifmt = "";
    public static string ssign_itif = "";
    public static string ssign_ijpg = "";
    public static string ssign_dpi  = "";
    public static string ssign_pixelt = "";
    
    public static string socr       = "";
    public static string socr_path  = "";
    public static string socr_ifmt  = "";
    public static string socr_itif  = "";
    public static string socr_ijpg  = "";
    public static string socr_dpi   = "";
    public static string socr_pixelt = "";

    public static string ssc_wia      = "";
    public static string ssc_stwain   = "";
    public static string ssc_cimage   = "";
    public static string ssc_sign     = "";
    public static string ssc_efeeder  = "";
    public static string ssc_eduplex  = "";
    public static string ssc_horizontal = "";
    /// <summary>
    /// The only field with a non-empty default; it stays "270" unless a SC_ROTAR line with a value
    /// is read or it is assigned.
    /// </summary>
    public static string ssc_rotation = "270";
    public static string ssc_bbuffer  = "";
    public static string ssc_noblank  = "";
    public static string ssc_twimgi   = "";
    /// <summary>
    /// Leer_ini and Grava_ini both replace an empty value with "350000", so after either call it is
    /// never empty.
    /// </summary>
    public static string ssc_idblank  = "";
    public static string ssc_idblank_ult = "";
    
    public static string ssc_pixelt    = "";
    public static string ssc_dpi       = "";
    public static string ssc_pagfac    = ""; 

    public static string sh_refid   = "";
    public static string sh_version = "";

    public static string sftp      = "";
    public static string sftp_http = "";
    public static string sftp_host = "";
    public static string sftp_usu  = "";
    public static string sftp_pass = "";

    /// <summary>
    /// Shared trace writer: null until WTrace or Leer_ini opens it, and then kept open between
    /// calls.
    /// </summary>
    public static StreamWriter filetest = null;

    //---------------------------------------------------------------------
    //
    //---------------------------------------------------------------------
    public static void WTrace(string smethod, string strace)
    {
        string time = "";
        string sdata = "";
        string sdebug = "";

        try
        {
            // Create an instance of StreamWriter to write text to a file.
            sdebug = "010";

            // The log is opened lazily on the first traced call, and only when tracing is enabled;
            // otherwise the method returns without writing anything.
            if (filetest == null)
            {
                if (test == "1" || test == "2")
                {
                    // Builds the path from the TEMP variable, e.g. "C:\Temp" becomes
                    // "C:\TEMP\TELMENO.log"; a StreamWriter built from a path starts the file
                    // over.
                    sdata = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper();
                    sdata = sdata + "\\TELMENO.log";
                    filetest = new StreamWriter(sdata);
                }
                else return;
            }
        
            sdebug = "030";
            // Pads short method names to 25 characters so the text column lines up, as in
            // "Leer_ini" followed by 17 spaces, then " | ".
            if(smethod.Length < 25) smethod = smethod.PadRight(25,' ');

            sdebug = "040";
            time   = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");

            sdata = time+" | "+smethod+" | "+strace;

            sdebug = "041";
            // Write some text to the file.
            filetest.WriteLine(sdata);

            // Flushing after every line puts each entry on disk right away instead of leaving it
            // in the writer's buffer.
            filetest.Flush();
            sdebug = "042";
        }
        catch (Exception e)
        {
            // The sdebug code shows which step failed, for example "010" while opening the log and
            // "041" while writing.
            Console.WriteLine("MyGlobals. ReadByteArray. Error! w_debug("+sdebug+") : "+ e.Message + "\n");
        }
    }


    //---------------------------------------------------------------------
    //
    //---------------------------------------------------------------------
    public static void Grava_ini()
    {
        StreamWriter f_o;

        String ssftp_pass_encrypt = "";
        String sspfx_key_encrypt = "";

        // Only non-empty secrets are encrypted; an empty one is written as an empty value after
        // its key.
        if (spfx_key != "")
        {
            sspfx_key_encrypt = Crypto.EncryptStringAES(spfx_key, "INI_ENCRYPTION_PASSPHRASE");
        }

        if (sftp_pass != "")
        {
            ssftp_pass_encrypt = Crypto.EncryptStringAES(sftp_pass, "INI_ENCRYPTION_PASSPHRASE");
        }

        // Escribimos el fichero INI
        f_o = new StreamWriter(sfile_ini);

        // Opening the writer truncates the file, and the keys are written in a fixed order, though
        // Leer_ini matches keys one by one and does not rely on that order.
        f_o.WriteLine("TEST      " + test);
        f_o.WriteLine("UDATETIME " + UDATETIME);

        f_o.WriteLine("PFX       " + spfx);
        f_o.WriteLine("PFX_KEY   " + sspfx_key_encrypt);
        
        f_o.WriteLine("SIGN      " + ssign);
        f_o.WriteLine("SIGN_PATH " + ssign_path);
        f_o.WriteLine("SIGN_IFMT " + ssign_ifmt);
        f_o.WriteLine("SIGN_ITIF " + ssign_itif);
        f_o.WriteLine("SIGN_IJPG " + ssign_ijpg);
        f_o.WriteLine("SIGN_DPI  " + ssign_dpi);
        // Keys of exactly ten characters, such as SIGN_PIXEL, have no padding, so the value starts
        // right after the key at column ten, where the reader expects it.
        f_o.WriteLine("SIGN_PIXEL" + ssign_pixelt);
        f_o.WriteLine("SIGN_CERTI" + ssign_certi);

        f_o.WriteLine("OCR       " + socr);
        f_o.WriteLine("OCR_PATH  " + socr_path);
        f_o.WriteLine("OCR_IFMT  " + socr_ifmt);
        f_o.WriteLine("OCR_ITIF  " + socr_itif);
        f_o.WriteLine("OCR_IJPG  " + socr_ijpg);
        f_o.WriteLine("OCR_DPI   " + socr_dpi);
        f_o.WriteLine("OCR_PIXEL " + socr_pixelt);

        f_o.WriteLine("SC_WIA    " + ssc_wia);
        f_o.WriteLine("SC_STWAIN " + ssc_stwain);
        f_o.WriteLine("SC_CIMAGE " + ssc_cimage);
        f_o.WriteLine("SC_SIGN   " + ssc_sign);
            
        f_o.WriteLine("SC_EFEEDER" + ssc_efeeder);
        f_o.WriteLine("SC_EDUPLEX" + ssc_eduplex);
        f_o.WriteLine("SC_HORIZON" + ssc_horizontal);

        f_o.WriteLine("SC_ROTAR  " + ssc_rotation);
        f_o.WriteLine("SC_BBUFFER" + ssc_bbuffer);
        f_o.WriteLine("SC_NOBLANK" + ssc_noblank);

        // The default is also stored back into the field, not just written to the file.
        if (ssc_idblank == "") ssc_idblank = "350000";
        f_o.WriteLine("SC_IDBLANK" + ssc_idblank);

        f_o.WriteLine("SC_TWIMGI " + ssc_twimgi);

        f_o.WriteLine("SC_PIXELT " + ssc_pixelt);
        f_o.WriteLine("SC_DPI    " + ssc_dpi);

        f_o.WriteLine("SC_PAGFAC " + ssc_pagfac);

        f_o.WriteLine("HTTPS     " + sftp);
        f_o.WriteLine("HTTPS_HTTP" + sftp_http);
        f_o.WriteLine("HTTPS_HOST" + sftp_host);
        f_o.WriteLine("HTTPS_USU " + sftp_usu);
        f_o.WriteLine("HTTPS_PASS" + ssftp_pass_encrypt);

        f_o.WriteLine("H_REFID   " + sh_refid);
        f_o.WriteLine("H_VERSION " + sh_version);
       
        // No try block wraps this method, so a bad path or write error leaves as an exception to
        // the caller.
        f_o.Close();
    }

    //---------------------------------------------------------------------
    //
    //---------------------------------------------------------------------
    public static void Leer_ini()
    {
        String ssftp_pass_encrypt = "";
        String sspfx_key_encrypt = "";

        string line;
        string smac = "";
        string suser = "";
        string ssession = "";
        string sdebug = "000";

        StreamReader f_i;

        try
        {  
            // Identificador de MS Windows usuario Sesion MK
            sid = "";
            // Only these three fields are cleared before reading; any other setting whose key is
            // absent, or whose line has no value, keeps its value from before the call.
            ssc_idblank     = "";
            UDATETIME = "";

            // Each part falls back to "NONE" when its environment variable is missing. Underscores
            // inside a part become "#", so "_" only ever joins the three parts.
            smac = "NONE";
            if (Environment.GetEnvironmentVariable("COMPUTERNAME", EnvironmentVariableTarget.Process) != null)
            {
                smac = Environment.GetEnvironmentVariable("COMPUTERNAME", EnvironmentVariableTarget.Process).Trim().ToUpper();
            }
            smac = smac.Replace("_", "#");
            if (sid != "") sid = sid + "_";
            sid = sid + smac;

            ssession = "NONE";
            if (Environment.GetEnvironmentVariable("SESSIONNAME", EnvironmentVariableTarget.Process) != null)
            {
                ssession = Environment.GetEnvironmentVariable("SESSIONNAME", EnvironmentVariableTarget.Process).Trim().ToUpper();
            }
            ssession = ssession.Replace("_", "#");
            if (sid != "") sid = sid + "_";
            sid = sid + ssession;

            suser = "NONE";
            if (Environment.GetEnvironmentVariable("USERNAME", EnvironmentVariableTarget.Process) != null)
            {
                suser = Environment.GetEnvironmentVariable("USERNAME", EnvironmentVariableTarget.Process).Trim().ToUpper();
            }
            suser = suser.Replace("_", "#");
            if (sid != "") sid = sid + "_";
            sid = sid + suser;

            // Example: COMPUTERNAME "WS_01", SESSIONNAME "Console" and USERNAME "a.b" give
            // "WS#01_CONSOLE_A.B", and this step turns it into "WS#01_CONSOLE_A#B".
            sid = sid.Replace(" ", "#");
            sid = sid.Replace("\\", "#");
            sid = sid.Replace("/", "#");
            sid = sid.Replace(".", "#");

            sdebug = "010";
        Console.WriteLine("MyGlobals. Leer_ini. MyGlobals.sfile_ini(" + sfile_ini + ")");

        MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, "MyGlobals.sfile_ini(" + sfile_ini + ")");

        // If the file is missing or cannot be read, the exception jumps to the catch block, so the
        // passwords are not decrypted and the log is not reopened.
        f_i = new StreamReader(sfile_ini);
        while ((line = f_i.ReadLine()) != null)
        {
                sdebug = "020";
            // Lines of ten characters or fewer are skipped, so a key with an empty value never
            // changes its field. Example: "SC_DPI    300" gives key "SC_DPI" and value "300".
            if(line.Length > 10)
            {
            // Each comparison runs on every line, and a key that appears twice keeps its last
            // value.
            if (line.Substring(0,10).Trim() == "TEST")      test       = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "UDATETIME") UDATETIME  = line.Substring(10).Trim();

            // An ID line replaces the identifier built from the environment above.
            if (line.Substring(0,10).Trim() == "ID")        sid        = line.Substring(10).Trim();

            if (line.Substring(0,10).Trim() == "PFX")       spfx       = line.Substring(10).Trim();
            // The key is held in encrypted form until the whole file has been read, and is
            // decrypted below.
            if (line.Substring(0,10).Trim() == "PFX_KEY")   sspfx_key_encrypt = line.Substring(10).Trim();

                sdebug = "030";
            if (line.Substring(0,10).Trim() == "SIGN")      ssign      = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SIGN_CERTI") ssign_certi = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SIGN_PATH") ssign_path = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SIGN_IFMT") ssign_ifmt = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SIGN_ITIF") ssign_itif = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SIGN_IJPG") ssign_ijpg = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SIGN_DPI")  ssign_dpi  = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SIGN_PIXEL") ssign_pixelt  = line.Substring(10).Trim();
            if (line.Substring(0, 10).Trim() == "SIGN_CERTI") ssign_certi = line.Substring(10).Trim();
            
                sdebug = "040";
            if (line.Substring(0,10).Trim() == "OCR")       socr      = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "OCR_PATH")  socr_path = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "OCR_IFMT")  socr_ifmt = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "OCR_ITIF")  socr_itif = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "OCR_IJPG")  socr_ijpg = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "OCR_DPI" )  socr_dpi  = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "OCR_PIXEL" ) socr_pixelt  = line.Substring(10).Trim();
            
                sdebug = "050";
            if (line.Substring(0,10).Trim() == "SC_WIA")     ssc_wia      = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_STWAIN")  ssc_stwain   = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_CIMAGE")  ssc_cimage   = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_SIGN")    ssc_sign     = line.Substring(10).Trim();
            
            if (line.Substring(0,10).Trim() == "SC_EFEEDER") ssc_efeeder  = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_EDUPLEX") ssc_eduplex  = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_HORIZON") ssc_horizontal = line.Substring(10).Trim();

            if (line.Substring(0,10).Trim() == "SC_ROTAR")   ssc_rotation = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_BBUFFER") ssc_bbuffer  = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_NOBLANK") ssc_noblank  = line.Substring(10).Trim();
            
            if (line.Substring(0,10).Trim() == "SC_TWIMGI")  ssc_twimgi   = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_IDBLANK") ssc_idblank  = line.Substring(10).Trim();

                sdebug = "060";
            if (line.Substring(0,10).Trim() == "SC_PIXELT")  ssc_pixelt    = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_DPI")     ssc_dpi       = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "SC_PAGFAC")  ssc_pagfac    = line.Substring(10).Trim();
            
                sdebug = "065";
            if (line.Substring(0,10).Trim() == "HTTPS")       sftp       = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "HTTPS_HTTP")  sftp_http  = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "HTTPS_HOST")  sftp_host  = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "HTTPS_USU" )  sftp_usu   = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "HTTPS_PASS" ) ssftp_pass_encrypt = line.Substring(10).Trim();
                
                sdebug = "070";
            if (line.Substring(0,10).Trim() == "H_REFID")     sh_refid  = line.Substring(10).Trim();
            if (line.Substring(0,10).Trim() == "H_VERSION")   sh_version= line.Substring(10).Trim();
            }
        }

                sdebug = "100";
        f_i.Close();

        // TEST is only known after the file has been read, so the log is reopened here. The
        // existing writer is closed first, and the new one truncates the log file.
        if (test == "1" || test == "2")
        {   
            if (filetest != null)
            {
                filetest.Close();
                filetest = null;
            }

            smac = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper();
            smac = smac + "\\TELMENO.log";
            filetest = new StreamWriter(smac);

            MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, "Inicio");
        }

        // Same default as in Grava_ini, applied when the file has no SC_IDBLANK value.
        if (ssc_idblank == "") ssc_idblank = "350000";

        // The plain secrets are cleared first, so an empty encrypted value leaves them empty
        // rather than keeping a value from before the call.
        spfx_key = ""; 
        if (sspfx_key_encrypt != "")
        {
                sdebug = "110";
            Console.WriteLine("MyGlobals. Leer_ini. spfx_key_encrypt(" + sspfx_key_encrypt + "), MyGlobals.spfx("+ spfx+")");
            spfx_key = Crypto.DecryptStringAES(sspfx_key_encrypt, "INI_ENCRYPTION_PASSPHRASE");
        }
        
                sdebug = "200";
        sftp_pass = "";
        if (ssftp_pass_encrypt != "")
        {
                sdebug = "110";
            Console.WriteLine("MyGlobals. Leer_ini. sftp_pass_encrypt(" + ssftp_pass_encrypt + ")");
            sftp_pass = Crypto.DecryptStringAES(ssftp_pass_encrypt, "INI_ENCRYPTION_PASSPHRASE");
        }
        }
        catch (System.Exception e)
        {
        // Errors go only to the console, with the sdebug step code, and the fields keep whatever
        // was read before the failure.
        Console.WriteLine("MyGlobals. Leer_ini. sdebug(" + sdebug + "), Error : " + e.Message + "\n");
        }
    }
   
    //---------------------------------------------------------------------
    //
    //---------------------------------------------------------------------
    public static void Leer_user_cfg()
    {
        string line;
        string sdebug = "000";

        StreamReader f_i;

        try
        {  
            // These fields are cleared first, so a missing or unreadable file leaves them empty.
            suser_cfg_empresa         = "";
            suser_cfg_enableFeeder    = "";
            suser_cfg_enableDuplex    = "";
            suser_cfg_enableHorizontal= "";
            suser_cfg_tSC_PAGFAC      = "";
            suser_cfg_evarios         = "";
            suser_cfg_docu            = "";

                sdebug = "010";
            Console.WriteLine("MyGlobals. Leer_ini. MyGlobals.sfile_user_cfg(" + sfile_user_cfg + ")");
            MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, "MyGlobals.sfile_user_cfg(" + sfile_user_cfg + ")");

            // Same fixed layout as the main file: key in the first ten characters, value after
            // them, and short lines skipped.
            f_i = new StreamReader(sfile_user_cfg);
            while ((line = f_i.ReadLine()) != null)
            {
                sdebug = "020";
                if(line.Length > 10)
                {
                if (line.Substring(0,10).Trim() == "EMPRESA")    suser_cfg_empresa = line.Substring(10).Trim();
                if (line.Substring(0,10).Trim() == "FEEDER")     suser_cfg_enableFeeder = line.Substring(10).Trim();
                if (line.Substring(0,10).Trim() == "DUPLEX")     suser_cfg_enableDuplex = line.Substring(10).Trim();
                if (line.Substring(0,10).Trim() == "HORIZONTAL") suser_cfg_enableHorizontal = line.Substring(10).Trim();
                if (line.Substring(0,10).Trim() == "PAGFAC")     suser_cfg_tSC_PAGFAC = line.Substring(10).Trim();
                if (line.Substring(0,10).Trim() == "VARIOS")     suser_cfg_evarios = line.Substring(10).Trim();
                if (line.Substring(0,10).Trim() == "DOCU")       suser_cfg_docu = line.Substring(10).Trim();
                }
            }

                sdebug = "100";
            f_i.Close();

            sdebug = "200";
        }
        catch (System.Exception e)
        {
            Console.WriteLine("MyGlobals. Leer_ini. sdebug(" + sdebug + "), Error : " + e.Message + "\n");
        }

        // Runs after the try block as well, so the company value is traced even when the read
        // failed.
        MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, "MyGlobals.suser_cfg_empresa("+suser_cfg_empresa+")");
    }

    //---------------------------------------------------------------------
    //
    //---------------------------------------------------------------------
    public static void Grabar_user_cfg()
    {
        // The flag check comes before the file is opened, so while the flag is 1 the existing file
        // is left untouched.
        if(sw_form_load == 1) return;

        try
        {  
        StreamWriter f_o;

        // Truncates and rewrites the whole file, so every user setting is saved on each call, not
        // just the one that changed.
        f_o = new StreamWriter(sfile_user_cfg);
        f_o.WriteLine("EMPRESA   " + suser_cfg_empresa);
        f_o.WriteLine("FEEDER    " + suser_cfg_enableFeeder);
        f_o.WriteLine("DUPLEX    " + suser_cfg_enableDuplex);
        // HORIZONTAL fills all ten key characters, so it has no padding before its value.
        f_o.WriteLine("HORIZONTAL" + suser_cfg_enableHorizontal);
        f_o.WriteLine("PAGFAC    " + suser_cfg_tSC_PAGFAC);
        f_o.WriteLine("VARIOS    " + suser_cfg_evarios);
        f_o.WriteLine("DOCU      " + suser_cfg_docu);

        f_o.Close();
        }
        catch (System.Exception e)
        {
            Console.WriteLine("MyGlobals. Grabar_user_cfg. Error : " + e.Message + "\n");
        }
    }


    // Enables the user to select a certificate from the local 
    // Windows certificate store. Returns null if no certificate 
    // is selected. 
    //
    public static X509Certificate2 selectCertificateFromWindowsStore(string title, string subtitle)
    {
        X509Certificate2 certSelected = null;

        // Show a select certificate dialog to the user.
        X509Certificate2Collection certs = X509Certificate2UI.SelectFromCollection(
                                            GetAll(),
                                            title,
                                            subtitle,
                                            X509SelectionFlag.SingleSelection);

        // Check to see if the user selected a certificate.
        if (certs.Count > 0)
        {
            // With SingleSelection the collection holds at most one certificate, so only the first
            // entry is read.
            X509Certificate2Enumerator certEnumerator = certs.GetEnumerator();
    
            // Select the first certificate. Since the selection flag passed into the certificate selection UI 
            // is set to "single selection" we only have to check the first entry in the collection. 
            certEnumerator.MoveNext();
            // MoveNext must run before Current; since Count is above zero, it always lands on an
            // element.
            certSelected = certEnumerator.Current;
        }

        // Null when the dialog returns an empty collection.
        return certSelected;
    }

    public static X509Certificate2Collection GetAll()
    {
        try
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // OpenExistingOnly does not create the store; if it cannot be opened, the
            // CryptographicException below makes the method return null.
            store.Open(OpenFlags.OpenExistingOnly);

            X509Certificate2Collection collection     = store.Certificates;
            X509Certificate2Collection filteredCollection = new X509Certificate2Collection();

            Int32 i;
            for (i = 0; i < collection.Count; i++)
            {
                foreach (X509Extension extension in collection[i].Extensions)
                {
                    if (extension.Oid.Value == "2.5.29.15")
                    {
                        X509KeyUsageExtension ext = (X509KeyUsageExtension)extension;
                        if ((ext.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0)
                        {
                            // The add runs once for each matching extension found on the
                            // certificate.
                            filteredCollection.Add(collection[i]);
                        }
                    }
                }
            }

            store.Close();

            return filteredCollection;
        }
        catch(CryptographicException)
        {
            // Callers get null rather than an empty collection when the store throws a
            // CryptographicException.
            return null;
        }
    }

    }
}
