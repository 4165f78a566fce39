/*
 * Scans documents from a TWAIN or WIA scanner and keeps the per-user scan settings in step with
 * the form's controls. ButtonScan_Click locks the settings controls and reads them into 0/1 short
 * flags. It then calls a server prescan and acquires a list of images through WIA when
 * MyGlobals.ssc_wia is "1", or through TWAIN otherwise. It hands that list to tw.TransferPictures,
 * disposes the images and restores the controls. TWAIN events reach tw only because the form
 * registers itself as a message filter, and PreFilterMessage stores each command in
 * tw.lastCommand. Form1_Load fills the controls from a user cfg file or from defaults, and the
 * settings handlers write each change back through MyGlobals.Grabar_user_cfg; the document-type
 * combo is filled from two SQL replies fetched over HTTP.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace WindowsFormsApplication1 {
    public partial class Form1 : Form, System.Windows.Forms.IMessageFilter {
        // Twain stuff
        public Twain tw = new Twain();
        // Número de documentos obtenidos
        public int nfac = 0;

        public Form1() {
            InitializeComponent();
            // Registering the form as a filter makes the message loop call PreFilterMessage for
            // each message; without it tw.PassMessage is never called from this form.
            Application.AddMessageFilter(this);
        }
        // Passes each window message to the Twain source and records the resulting command
        public bool PreFilterMessage(ref System.Windows.Forms.Message m) {
            TwainCommand cmd;
            cmd = tw.PassMessage(ref m);
            // Returning false for Not and Null lets the message go on to normal window processing;
            // any other command is consumed by returning true.
            if (cmd == TwainCommand.Not || cmd == TwainCommand.Null) {
                return false;
            }
            MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, "PassMessage-return : cmd(" + cmd + ")");
            // Each recognised command overwrites lastCommand, so tw only ever holds the most
            // recent one.
            tw.lastCommand = cmd;
            // These four checks only write trace lines; they do not change what the method
            // returns.
            if (cmd == TwainCommand.TransferReady) {
                MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, "PassMessage-return lastCommand(TwainCommand.TransferReady)");
            }
            if (cmd == TwainCommand.CloseOk) {
                MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, "PassMessage-return lastCommand(TwainCommand.CloseOk)");
            }
            if (cmd == TwainCommand.CloseRequest) {
                MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, "PassMessage-return lastCommand(TwainCommand.CloseRequest)");
            }
            if (cmd == TwainCommand.DeviceEvent) {
                MyGlobals.WTrace(System.Reflection.MethodBase.GetCurrentMethod().Name, "PassMessage-return lastCommand(TwainCommand.DeviceEvent)");
            }
            return true;
        }
        // Adquirir documentos
        private void ButtonScan_Click(object sender, EventArgs e) {
            // Inicio
            string w_debug = "Inicio";
            string W_siddocu = "";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + w_debug + ")");

            // Each sw_/scc_ flag is 1 when its checkbox is ticked and 0 otherwise, and is passed
            // on to the acquire and transfer calls.
            short sw_cargaimg = 0;
            short sw_efeeder = 0;
            short sw_eduplex = 0;
            short sw_ehorizontal = 0;
            short sw_twimgi = 0;
            short sw_evarios = 0;

            short scc_pagfac;
            short scc_enableCMD;
            short scc_XferCount_1_CMD;
            short scc_Progreso_CMD;

            // colores de los mensajes
            Color totalFacLabel__ForeColor__color_traza = totalFacLabel.ForeColor;
            // Controls turn dark red while a scan runs. The restore after the catch uses the
            // totalFacLabel colour saved just above, so it also runs after a caught error.
            lenableVarios.ForeColor = Color.FromArgb(192, 0, 0);
            lenableFeeder.ForeColor = Color.FromArgb(192, 0, 0);
            lenableDuplex.ForeColor = Color.FromArgb(192, 0, 0);
            lenableHorizontal.ForeColor = Color.FromArgb(192, 0, 0);
            lSC_PAGFAC.ForeColor = Color.FromArgb(192, 0, 0);
            tSC_PAGFAC.ForeColor = Color.FromArgb(192, 0, 0);
            cGI_DOCU_OCR.ForeColor = Color.FromArgb(192, 0, 0);
            lGI_DOCU_OCR.ForeColor = Color.FromArgb(192, 0, 0);

            totalPageLabel.ForeColor = Color.FromArgb(192, 0, 0);
            totalFacLabel.ForeColor = Color.FromArgb(192, 0, 0);
            ButtonScan.ForeColor = Color.FromArgb(192, 0, 0);
            bconfig.ForeColor = Color.FromArgb(192, 0, 0);
            totalPageLabel.Visible = true;

            Color cgi_docu_ocr_ForeColor = cGI_DOCU_OCR.ForeColor;
            cGI_DOCU_OCR.ForeColor = Color.FromArgb(192, 0, 0);

            // Disabling the inputs and both buttons stops settings changes or a second scan
            // mid-run; they are re-enabled after the try/catch whether or not an exception was
            // caught.
            enableVarios.Enabled = false;
            enableFeeder.Enabled = false;
            enableDuplex.Enabled = false;
            cGI_DOCU_OCR.Enabled = false;
            enableHorizontal.Enabled = false;
            tSC_PAGFAC.Enabled = false;
            ButtonScan.Enabled = false;
            bconfig.Enabled = false;

            // The acquired list may hold Bitmap objects or string file paths, as the cleanup loop
            // below tests for both.
            ArrayList paths = new ArrayList();
            Bitmap Pathbitmap = null;
            try {
                w_debug = "100";
                sw_cargaimg = 0;
                sw_efeeder = 0;
                sw_eduplex = 0;
                sw_ehorizontal = 0;
                sw_twimgi = 0;
                sw_evarios = 0;
                scc_enableCMD = 0;
                scc_XferCount_1_CMD = 0;
                scc_Progreso_CMD = 0;
                // The page limit is read even when the feeder is off and its box is hidden. Empty
                // or non-numeric text throws FormatException and values outside -32768..32767
                // throw OverflowException; both skip the scan and show the message with w_debug
                // "100". For example "5" gives 5.
                scc_pagfac = Convert.ToInt16(tSC_PAGFAC.Text.Trim());

                if (enableVarios.Checked) sw_evarios = 1;
                if (enableFeeder.Checked) sw_efeeder = 1;
                if (enableDuplex.Checked) sw_eduplex = 1;
                if (enableHorizontal.Checked) sw_ehorizontal = 1;
                if (enableCMD.Checked) scc_enableCMD = 1;
                if (enableTWIMGI.Checked) sw_twimgi = 1;

                if (XferCount_1_CMD.Checked) scc_XferCount_1_CMD = 1;
                if (Progreso_CMD.Checked) scc_Progreso_CMD = 1;

                // Set to "1" before acquiring; the Bitmap-only disposal branch further down runs
                // only if the flag is empty again by then.
                MyGlobals.sw_BITMAP_tmp2disco = "1";

                string XSSC_TABLA_cID_blanco_ult_campo = "";
                HTTP_ZENBEVIK XHTTP_ZENBEVIK = new HTTP_ZENBEVIK();
                // With nothing selected in the combo the cast yields null, which is what the
                // prescan receives.
                XSSC_TABLA_cID_blanco_ult_campo = XHTTP_ZENBEVIK.FPBL_HTTP_PRESCAN((string)cGI_DOCU_OCR.SelectedItem);
                w_debug = "110";

                // Refresh the invoice number
                Program.Form1.RefreshFacNo(0);
                w_debug = "111";

                // The WIA path uses only the feeder and duplex flags; page limit, orientation,
                // type and the other flags go only to the TWAIN path.
                if (MyGlobals.ssc_wia == "1") {
                    paths = ButtonScan_Click_hwia_new(sw_efeeder, sw_eduplex);
                } else {
                    paths = ButtonScan_Click_twain(scc_pagfac, sw_efeeder, sw_eduplex, sw_ehorizontal, W_siddocu, sw_twimgi, sw_evarios, scc_enableCMD, scc_XferCount_1_CMD, scc_Progreso_CMD);
                }

                // Transfer pictures
                if (paths.Count > 0) {
                    // W_siddocu stays empty when no document type is selected.
                    if (cGI_DOCU_OCR.SelectedItem != null) W_siddocu = (string)cGI_DOCU_OCR.SelectedItem;
                    // The result of TransferPictures only decides whether a trace line is written;
                    // the display updates and cleanup below run either way.
                    if (tw.TransferPictures(paths, scc_pagfac, sw_efeeder, sw_eduplex, sw_ehorizontal, W_siddocu, sw_twimgi, sw_evarios)) {
                        w_debug = "150";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, ".TransferPictures-ok. w_debug(" + w_debug + ")");
                    }

                    // Shows the blank-page value that the transfer left in
                    // MyGlobals.ssc_idblank_ult.
                    this.Tssc_idblank_ult.Text = MyGlobals.ssc_idblank_ult;

                    // An argument of 0 clears lFacLabel.
                    Program.Form1.Refresh_lFacLabel(0);

                    // Save memory resources
                    foreach (var path in paths) {
                        if (path is Bitmap) {
                            Pathbitmap = (Bitmap)path;
                        }
                        if (path is string) {
                            Pathbitmap = new Bitmap((string)path);
                        }
                        if (Pathbitmap != null) Pathbitmap.Dispose();
                    }

                    // Runs only when the flag was emptied during transfer; this loop casts every
                    // element to Bitmap.
                    if (MyGlobals.sw_BITMAP_tmp2disco == "") {
                        foreach (Bitmap path in paths) {
                            if (path != null) path.Dispose();
                        }
                    }
                    paths.Clear();

                    // Temp images are deleted only outside test modes "1" and "2" and while
                    // suser_cfg_ivarios is negative, the value RefreshFacNo shows as zero
                    // accumulated images.
                    if (MyGlobals.test != "1" && MyGlobals.test != "2" && MyGlobals.suser_cfg_ivarios < 0) {
                        string W_DIREC;
                        // TEMP comes from the process environment; if it is unset, Trim throws and
                        // the catch reports it. Only files matching TELMENO_*.bmp in that folder
                        // are removed.
                        W_DIREC = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper();
                        DirectoryInfo dirInfo = new DirectoryInfo(W_DIREC);

                        // delete the temporary .bmp files from this directory
                        foreach (FileInfo file in dirInfo.EnumerateFiles("TELMENO_*.bmp"))
                        {
                            file.Delete();
                        }
                    }

                    // Resets the page label to "( 0/0 )", or to the accumulated count twice when
                    // enableVarios is ticked.
                    Program.Form1.RefreshPageNo(0, 0);

                    System.Threading.Thread.Sleep(20);
                }

            }
            catch (Exception ex) {
                // w_debug names the last checkpoint reached, so the error title shows how far the
                // scan got.
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + w_debug + ")");
                MessageBox.Show(ex.Message, "Error! w_debug(" + w_debug + ")", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            w_debug = "310";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, ".Acabando. w_debug(" + w_debug + ")");
            // colores de los mensajes
            lenableVarios.ForeColor = totalFacLabel__ForeColor__color_traza;
            lenableFeeder.ForeColor = totalFacLabel__ForeColor__color_traza;
            lenableDuplex.ForeColor = totalFacLabel__ForeColor__color_traza;
            lenableHorizontal.ForeColor = totalFacLabel__ForeColor__color_traza;
            lSC_PAGFAC.ForeColor = totalFacLabel__ForeColor__color_traza;
            tSC_PAGFAC.ForeColor = totalFacLabel__ForeColor__color_traza;

            totalPageLabel.ForeColor = totalFacLabel__ForeColor__color_traza;
            totalFacLabel.ForeColor = totalFacLabel__ForeColor__color_traza;
            ButtonScan.ForeColor = totalFacLabel__ForeColor__color_traza;
            bconfig.ForeColor = totalFacLabel__ForeColor__color_traza;
            lGI_DOCU_OCR.ForeColor = totalFacLabel__ForeColor__color_traza;
            cGI_DOCU_OCR.ForeColor = totalFacLabel__ForeColor__color_traza;

            // Re-enabling here, outside the try, keeps the form usable after any caught error.
            enableVarios.Enabled = true;
            enableFeeder.Enabled = true;
            enableDuplex.Enabled = true;
            enableHorizontal.Enabled = true;
            cGI_DOCU_OCR.Enabled = true;
            tSC_PAGFAC.Enabled = true;
            ButtonScan.Enabled = true;
            bconfig.Enabled = true;

            // The page counter is visible only during a scan.
            totalPageLabel.Visible = false;
        }
        // Acquire the captured image
        private ArrayList ButtonScan_Click_twain(short isc_pagfac, short ssc_efeeder, short ssc_eduplex, short ssc_horizontal, string ssc_tipodoc, short ssc_twimgi, short ssc_evarios, short scc_enableCMD, short scc_XferCount_1_CMD, short scc_Progreso_CMD) {

            string w_debug = "";
            string W_siddocu = "";

            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Inicio");

            ArrayList bits = new ArrayList();

            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | tw.Init(Handle)");

            // bselect_text is the button's caption at load. If the caption is still that, no
            // source has been chosen, so Init and Select open the TWAIN source selection. A
            // successful choice replaces the caption with the product name.
            if (bselect.Text == bselect_text) {
                if (tw.Init(this.Handle)) {
                    w_debug = "120";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | tw.Select()");
                    if (tw.Select()) {
                        bselect.Text = tw.srcds.ProductName;
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | tw.Select() | OK |" + tw.srcds.ProductName);
                    }
                }
            }

            // If the caption is still unchanged because Init or Select failed or was cancelled,
            // nothing is acquired and an empty list is returned.
            if (bselect.Text != bselect_text) {  // para que no entra vez tras vez si la aplicacion no ha encontrado el escaner seleccionado.
                w_debug = "130";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | tw.srcds.Id != IntPtr.Zero");
                w_debug = "131";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | tw.Acquire(ssc_efeeder, ssc_eduplex, ssc_horizontal, scc_enableCMD, scc_XferCount_1_CMD, scc_Progreso_CMD)");
                // Acquire gets the feeder, duplex, orientation, dialog, transfer-count and
                // progress flags; images are collected only when it returns true.
                if(tw.Acquire(ssc_efeeder, ssc_eduplex, ssc_horizontal, scc_enableCMD, scc_XferCount_1_CMD, scc_Progreso_CMD)) {
                    w_debug = "140";
                    if (cGI_DOCU_OCR.SelectedItem != null) W_siddocu = (string)cGI_DOCU_OCR.SelectedItem;
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | if (tw.TransferPictures(isc_pagfac, ssc_efeeder, ssc_eduplex, ssc_horizontal, W_siddocu, ssc_twimgi))");
                    // TransferPictures_load returns the images that become this method's result;
                    // the caller later passes them to TransferPictures.
                    bits = tw.TransferPictures_load(isc_pagfac, ssc_efeeder, ssc_eduplex, ssc_horizontal, W_siddocu, ssc_twimgi, ssc_evarios);
                    w_debug = "150";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, ".TransferPictures-ok. w_debug(" + w_debug + ")");
                    this.Tssc_idblank_ult.Text = MyGlobals.ssc_idblank_ult;

                    Program.Form1.Refresh_lFacLabel(0);
                }
                w_debug = "200";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, ".va a tw.CloseSrc(). w_debug(" + w_debug + ")");
                // CloseSrc runs whenever a source is named, whether or not Acquire succeeded.
                tw.CloseSrc();
                w_debug = "210";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, ".vuelve a tw.CloseSrc(). w_debug(" + w_debug + ")");
            }

            // Return
            return bits;
        }

        // Acquire the captured image
        private ArrayList ButtonScan_Click_hwia_new(short ssc_efeeder, short ssc_eduplex) {
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Inicio");

            ArrayList bits = new ArrayList();
            try {
                // A null or empty XDeviceID means no WIA device is chosen yet, so the user is
                // asked to pick one. The caption shows the device name, or goes back to the
                // default text if nothing was picked.
                if (WIAScanner.XDeviceID == null || WIAScanner.XDeviceID == "") {
                    WIAScanner.select();
                    if (WIAScanner.XDeviceID != null && WIAScanner.XDeviceID != "") bselect.Text = WIAScanner.get_deviceName(); else bselect.Text = "Seleccioné el escáner ...";
                }

                // The check is repeated because the selection above may have been cancelled; in
                // that case the empty list is returned.
                if (WIAScanner.XDeviceID != null && WIAScanner.XDeviceID != "") {
                    bool sw_feeder = false;
                    // Only a flag value of exactly 1 turns the WIA feeder or duplex option on.
                    if (ssc_efeeder == 1) sw_feeder = true;
                    bool sw_duplex = false;
                    if (ssc_eduplex == 1) sw_duplex = true;


                    bits = WIAScanner.Scan(sw_feeder, sw_duplex);
                }
            }
            catch (Exception ex) {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "ex.Message(" + ex.Message + ")");
                MessageBox.Show("Form1.cs(ButtonScan_Click_hwia_new)" + ex.Message, "Error al conectar con escáner", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new ArrayList();
            }
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Final");
            return bits;
        }

        /// <summary>
        /// One static wrapper is shared by all Form1 instances, so a chosen DeviceID is kept
        /// between calls.
        /// </summary>
        private static WiaWrapper wia = new WiaWrapper();
        // Acquire the captured image
        private ArrayList ButtonScan_Click_hwia(short isc_pagfac, short ssc_efeeder, short ssc_eduplex, short ssc_horizontal, string ssc_tipodoc, short ssc_twimgi, short ssc_evarios) {
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Inicio");

            ArrayList bits = new ArrayList();
            try {
                // Size, rotation, ADF and duplex are reset on every call; the feeder and duplex
                // flags are passed separately to Scan_hwia.
                PageSize pPageSize;
                pPageSize.Height = 0;  // esto significa que no estoy cortando las paginas, está escaneando
                pPageSize.Width = 0;   // el fullsize; pero no modifica la geometria de la pag.
                wia.rotatePage = false;  // rota página 180 grados
                // Non-numeric ssc_dpi throws here and is caught below, which shows a message and
                // returns an empty list.
                wia.DPI = Convert.ToInt16(MyGlobals.ssc_dpi);
                wia.useAdf = false;
                wia.duplex = false;
                wia.pageSize = pPageSize;

                if (wia.DeviceID == null || wia.DeviceID == "") {
                    wia.SelectScanner();
                }

                // If the selection was cancelled, an empty list is returned without an error.
                if (wia.DeviceID == null || wia.DeviceID == "") {
                    return new ArrayList();
                }

                wia.formulario = this;
                bits = wia.Scan_hwia(this, isc_pagfac, ssc_efeeder, ssc_eduplex, ssc_horizontal, ssc_tipodoc, ssc_twimgi, ssc_evarios);
            }
            catch (Exception ex) {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "ex.Message(" + ex.Message + ")");
                MessageBox.Show("Form1.cs(scanButton_Click)" + ex.Message, "Error al conectar con escáner", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new ArrayList();
            }
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Final");
            return bits;
        }

        // Event
        private void Form1_Load(object sender, EventArgs e) {
            string pathToConfigFile =
            System.IO.Path.GetDirectoryName(Application.ExecutablePath);

            // Version
            HTTP_ZENBEVIK XHTTP_ZENBEVIK_VERSION = new HTTP_ZENBEVIK();
            // The title shows whether WIA or TWAIN is in use, along with the server and user
            // values.
            if (MyGlobals.ssc_wia == "1") this.Text = "v4-WIA : " + HTTP_ZENBEVIK.PBL_WEB + " (" + HTTP_ZENBEVIK.PBL_USU + ")"; else this.Text = "v4-TWAIN : " + HTTP_ZENBEVIK.PBL_WEB + " (" + HTTP_ZENBEVIK.PBL_USU + ")";
            // Must be captured before any code changes the caption, because ButtonScan_Click_twain
            // compares against this text to tell whether a source was chosen.
            bselect_text = bselect.Text;


            // Marca que el formulario se está cargando
            MyGlobals.sw_form_load = 1;
            // The per-user settings file is USERPROFILE\TELMENO\telmeno.cfg.
            MyGlobals.sfile_user_cfg = Environment.GetEnvironmentVariable("USERPROFILE", EnvironmentVariableTarget.Process) + "\\TELMENO\\telmeno.cfg";
            if (System.IO.File.Exists(MyGlobals.sfile_user_cfg)) {
                // Abrir parámetros personales de usuario
                MyGlobals.Leer_user_cfg();
                // Select feeder
                if (MyGlobals.suser_cfg_enableFeeder == "1") {
                    // Setting the opposite value first forces CheckedChanged to fire even if the
                    // box already holds the target value. That handler then sets the page-limit
                    // controls' visibility and suser_cfg_enableFeeder.
                    enableFeeder.Checked = false;
                    enableFeeder.Checked = true;
                }
                else {
                    enableFeeder.Checked = true;
                    enableFeeder.Checked = false;
                }
                // Select enableDuplex
                if (MyGlobals.suser_cfg_enableDuplex == "1") enableDuplex.Checked = true; else enableDuplex.Checked = false;
                // Select enableHorizontal
                if (MyGlobals.suser_cfg_enableHorizontal == "1") enableHorizontal.Checked = true; else enableHorizontal.Checked = false;
                // Select tSC_PAGFAC
                tSC_PAGFAC.Text = MyGlobals.suser_cfg_tSC_PAGFAC;
                // Select enableVarios
                if (MyGlobals.suser_cfg_evarios == "1") enableVarios.Checked = true; else enableVarios.Checked = false;
            }
            else {
                // Tomo parámetros por defecto
                MyGlobals.suser_cfg_enableFeeder = MyGlobals.ssc_efeeder;
                // Without a user file the shared defaults are copied into the suser_cfg_* values,
                // so any later Grabar_user_cfg writes them out.
                if (MyGlobals.ssc_efeeder == "1") {
                    enableFeeder.Checked = false;
                    enableFeeder.Checked = true;
                }
                else {
                    enableFeeder.Checked = true;
                    enableFeeder.Checked = false;
                }
                MyGlobals.suser_cfg_enableDuplex = MyGlobals.ssc_eduplex;
                if (MyGlobals.ssc_eduplex == "1") enableDuplex.Checked = true; else enableDuplex.Checked = false;
                MyGlobals.suser_cfg_enableHorizontal = MyGlobals.ssc_horizontal;
                if (MyGlobals.ssc_horizontal == "1") enableHorizontal.Checked = true; else enableHorizontal.Checked = false;
                MyGlobals.suser_cfg_tSC_PAGFAC = MyGlobals.ssc_pagfac;
                tSC_PAGFAC.Text = MyGlobals.ssc_pagfac;
                // Concatenation starts off when there is no user file.
                MyGlobals.suser_cfg_evarios = "0";
            }

            // -1 means no images have been accumulated yet; RefreshFacNo shows 0 for it.
            MyGlobals.suser_cfg_ivarios = -1;

            // The image-info box follows only the shared setting, never the user file.
            if (MyGlobals.ssc_twimgi == "1") enableTWIMGI.Checked = true; else enableTWIMGI.Checked = false;


            // Filled last. Setting the combo's SelectedIndex fires
            // cGI_DOCU_OCR_SelectedIndexChanged, which may hide the concatenate option for
            // @FACTURA and saves the user settings.
            cargar_cGI_DOCU_OCR();

            MyGlobals.sw_form_load = 0;
        }
        /// <summary>
        /// Rebuilds the document-type list from the server and reselects the user's saved type.
        /// </summary>
        private void cargar_cGI_DOCU_OCR() {
            string XSSC_TABLA_sql = "";
            string XSSC_TABLA_reg_scg = "";
            HTTP_ZENBEVIK XHTTP_ZENBEVIK = new HTTP_ZENBEVIK();
            int d;
            string sIDOCU;
            string w_xdebug = "";
            try {

                w_xdebug = "000";
                cGI_DOCU_OCR.Items.Clear();

                int y;
                int d_buscarFacOpt = 0;
                // Comprueba si la aplicación tiene activadas las facturas
                XSSC_TABLA_sql = "select FACTRECI from GLC_APLICA where 0=0";
                w_xdebug = "001";
                // Replies start with a two-character status, where "00" means success, followed by
                // records separated by \x7f and fields separated by '~'. For example, "00S~"
                // yields one record "S~" whose first field is "S".
                XSSC_TABLA_reg_scg = XHTTP_ZENBEVIK.FPBL_HTTP_Sql(XSSC_TABLA_sql.Trim());
                w_xdebug = "002";

                string[] it_registro;
                string[] ic_registro;
                // A reply shorter than two characters or with a status other than "00" simply
                // leaves the @FACTURA option off. Any record whose first field is "S" turns it on.
                if (XSSC_TABLA_reg_scg.Length >= 2) {
                    if (XSSC_TABLA_reg_scg.Substring(0, 2).Trim() == "00") {
                        w_xdebug = "030";
                        XSSC_TABLA_reg_scg = XSSC_TABLA_reg_scg.Substring(2);

                        if (XSSC_TABLA_reg_scg.Length > 0) {
                            it_registro = XSSC_TABLA_reg_scg.Split('\x7f');
                            w_xdebug = "050";
                            if (it_registro.Length > 0) {

                                for (y = 0; y < it_registro.Length; y++) {

                                    w_xdebug = "051";
                                    if (it_registro[y].Length > 0) {

                                        ic_registro = it_registro[y].Split('~');
                                        // A record without a '~' has only one field and is
                                        // skipped.
                                        if (ic_registro.Length > 1) {

                                            sIDOCU = ic_registro[0].Trim();
                                            if (sIDOCU == "S") {
                                                d_buscarFacOpt = 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Tipos de documento
                XSSC_TABLA_sql = "select IDOCU from GI_DOCU_NOMBRE where 0=0";
                // Ordering by IDOCU makes the @FACTURA insertion below fall between the
                // '@'-prefixed types and the rest.
                XSSC_TABLA_sql += " order by IDOCU";
                w_xdebug = "010";

                XSSC_TABLA_reg_scg = XHTTP_ZENBEVIK.FPBL_HTTP_Sql(XSSC_TABLA_sql.Trim());
                w_xdebug = "020";
                // A reply shorter than two characters leaves the combo empty after the message.
                if (XSSC_TABLA_reg_scg.Length < 2) {
                    MessageBox.Show("No se ha realizado la petición.");
                }
                else {
                    if (XSSC_TABLA_reg_scg.Substring(0, 2).Trim() == "00") {
                        w_xdebug = "030";
                        XSSC_TABLA_reg_scg = XSSC_TABLA_reg_scg.Substring(2);
                        w_xdebug = "040";
                        if (XSSC_TABLA_reg_scg.Length > 0) {
                            it_registro = XSSC_TABLA_reg_scg.Split('\x7f');
                            w_xdebug = "050";
                            if (it_registro.Length > 0) {

                                for (y = 0; y < it_registro.Length; y++) {

                                    w_xdebug = "051";
                                    if (it_registro[y].Length > 0) {

                                        ic_registro = it_registro[y].Split('~');
                                        if (ic_registro.Length > 1) {

                                            sIDOCU = ic_registro[0].Trim();
                                            // @FACTURA is inserted once, just before the first
                                            // type not starting with '@'. Rows "@A", "@B", "X"
                                            // become @A, @B, @FACTURA, X. An empty first field
                                            // makes Substring throw, which the catch reports, and
                                            // the list stays partly filled.
                                            if (sIDOCU.Substring(0, 1) != "@") {
                                                if (d_buscarFacOpt == 1) {
                                                    cGI_DOCU_OCR.Items.Add("@FACTURA");
                                                    d_buscarFacOpt = 0;
                                                }
                                            }
                                            cGI_DOCU_OCR.Items.Add(sIDOCU);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // If no non-'@' type came back, @FACTURA is appended at the end.
                if (d_buscarFacOpt == 1) {
                    cGI_DOCU_OCR.Items.Add("@FACTURA");
                    d_buscarFacOpt = 0;
                }
                // The saved type is matched exactly and case-sensitively; if it is not found, the
                // first item is selected.
                if (cGI_DOCU_OCR.Items.Count > 0) {
                    d = -1;
                    for (y = 0; y < cGI_DOCU_OCR.Items.Count; y++) {
                        if ((string)cGI_DOCU_OCR.Items[y] == MyGlobals.suser_cfg_docu) {
                            d = y;
                            break;
                        }
                    }
                    if (d == -1) d = 0;
                    cGI_DOCU_OCR.SelectedIndex = d;
                }
            }
            catch (Exception ex) {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + w_xdebug + ")");
                MessageBox.Show(ex.Message, "Error! w_debug(" + w_xdebug + ")", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        // Evento
        private void bconfig_Click(object sender, EventArgs e) {
            string XBPI_femppath;

            // The Form2 dialog is modal. Only OK re-applies the shared settings, and each changed
            // checkbox or text fires its handler, which copies the value to the user settings and
            // saves them.
            Form2 frmNextForm2 = new Form2();
            if (frmNextForm2.ShowDialog() == DialogResult.OK)
            {
                if (MyGlobals.ssc_efeeder == "1") enableFeeder.Checked = true; else enableFeeder.Checked = false;
                if (MyGlobals.ssc_eduplex == "1") enableDuplex.Checked = true; else enableDuplex.Checked = false;
                if (MyGlobals.ssc_horizontal == "1") enableHorizontal.Checked = true; else enableHorizontal.Checked = false;
                if (MyGlobals.ssc_twimgi == "1") enableTWIMGI.Checked = true; else enableTWIMGI.Checked = false;
                tSC_PAGFAC.Text = MyGlobals.ssc_pagfac;

                // Test modes "1" and "2" open TEMP\TELMENO.log once, replacing any existing file.
                // Any other mode closes the open writer and clears the field.
                if (MyGlobals.test == "1" || MyGlobals.test == "2") {
                    if (MyGlobals.filetest == null) {
                        XBPI_femppath = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper() + "\\TELMENO.log";
                        MyGlobals.filetest = new System.IO.StreamWriter(XBPI_femppath);
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Inicio");
                    }
                }
                else {
                    if (MyGlobals.filetest != null) {
                        MyGlobals.filetest.Close();
                        MyGlobals.filetest = null;
                    }
                }
                // Version
                HTTP_ZENBEVIK XHTTP_ZENBEVIK_VERSION = new HTTP_ZENBEVIK();
                // The title is recomputed so it reflects ssc_wia as it stands after the dialog.
                if (MyGlobals.ssc_wia == "1") this.Text = "v4-WIA : " + HTTP_ZENBEVIK.PBL_WEB + " (" + HTTP_ZENBEVIK.PBL_USU + ")"; else this.Text = "v4-TWAIN : " + HTTP_ZENBEVIK.PBL_WEB + " (" + HTTP_ZENBEVIK.PBL_USU + ")";
            }
        }
        // Refresh the page number
        public void RefreshPageNo(int i, int t) {
            string w_debug = "Inicio";
            try
            {
                w_debug = "10";
                // With concatenation on, both placeholders get suser_cfg_ivarios, so 3 gives "(
                // 3/3 )". Otherwise i and t are used, so 2 and 5 give "( 2/5 )".
                if (enableVarios.Checked) {
                    totalPageLabel.Text = string.Format((string)totalPageLabel.Tag, MyGlobals.suser_cfg_ivarios.ToString(), MyGlobals.suser_cfg_ivarios.ToString());
                } else {
                        totalPageLabel.Text = string.Format((string)totalPageLabel.Tag, i.ToString(), t.ToString());
                }
                w_debug = "20";
                totalPageLabel.Refresh();
                w_debug = "30";
                // DoEvents lets the label repaint during a scan on the UI thread; it also
                // dispatches other queued messages, including those going through
                // PreFilterMessage.
                Application.DoEvents();
                w_debug = "40";
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + w_debug + ")");
                MessageBox.Show(ex.Message, "Error! w_debug(" + w_debug + ")", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        // Refresh_lFacLabel
        public void Refresh_lFacLabel(int i) {
            // 0 clears the label; any other value is shown as is.
            if (i == 0) {
                lFacLabel.Text = "";
            } else {
                lFacLabel.Text = String.Format("{0}", i.ToString());
            }

            lFacLabel.Refresh();
            Application.DoEvents();
        }
        // Refresh the invoice number
        public void RefreshFacNo(int i) {
            // With concatenation on, i is ignored and nfac mirrors suser_cfg_ivarios, with a
            // negative value shown as 0. Otherwise 0 resets nfac and any other argument adds
            // exactly one, so RefreshFacNo(7) after 2 gives 3.
            if (enableVarios.Checked) {
                if (MyGlobals.suser_cfg_ivarios < 0) {
                    nfac = 0;
                } else {
                    nfac = MyGlobals.suser_cfg_ivarios;
                }
                totalFacLabel.Text = String.Format("Nº de imagenes obtenidas :  {0}", nfac.ToString());
            } else {
                if (i == 0) nfac = 0; else {
                        nfac++;
                }
                totalFacLabel.Text = String.Format((string)totalFacLabel.Tag, nfac.ToString());
            }
            totalFacLabel.Refresh();
            Application.DoEvents();
        }
        // Evento
        private void lenableFeeder_Click(object sender, EventArgs e) {
            enableFeeder.Checked = !enableFeeder.Checked;
        }
        private void enableFeeder_CheckedChanged(object sender, EventArgs e) {
            // The page-limit label and box are shown only while the feeder is ticked; each change
            // is saved at once.
            if (enableFeeder.Checked == true) {
                lSC_PAGFAC.Visible = true;
                tSC_PAGFAC.Visible = true;
                MyGlobals.suser_cfg_enableFeeder = "1";
            } else {
                lSC_PAGFAC.Visible = false;
                tSC_PAGFAC.Visible = false;
                MyGlobals.suser_cfg_enableFeeder = "0";
            }
            MyGlobals.Grabar_user_cfg();
        }
        // Evento
        private void lenableDuplex_Click(object sender, EventArgs e) {
            enableDuplex.Checked = !enableDuplex.Checked;
        }

        // Evento
        private void lenableHorizontal_Click(object sender, EventArgs e) {
            enableHorizontal.Checked = !enableHorizontal.Checked;
        }
        
        // Seleccionar escanner
        private void bselect_Click(object sender, EventArgs e) {
            string w_debug = "Inicio";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + w_debug + ")");
            try {
                // In WIA mode the device picker always opens. In TWAIN mode the caption changes
                // only if Select succeeds, which then makes ButtonScan_Click_twain skip its own
                // selection.
                if (MyGlobals.ssc_wia == "1") {
                    WIAScanner.select();
                    if (WIAScanner.XDeviceID != null && WIAScanner.XDeviceID != "") bselect.Text = WIAScanner.get_deviceName(); else bselect.Text = "Seleccioné el escáner ...";
                } else {
                    w_debug = "110";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | tw.Init()");
                    if (tw.Init(this.Handle)) {
                        w_debug = "120";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | tw.Select()");
                        if (tw.Select()) {
                            bselect.Text = tw.srcds.ProductName;
                        }
                    }
                }

            }
            catch (Exception ex) {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + w_debug + ")");
                MessageBox.Show(ex.Message, "Error! w_debug(" + w_debug + ")", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        // Evento
        private void lenableVarios_Click(object sender, EventArgs e) {
            enableVarios.Checked = !enableVarios.Checked;
        }
        // Evento
        private void enableVarios_CheckedChanged(object sender, EventArgs e) {
            // Toggling concatenation discards any accumulated count and resets the displayed total
            // before saving.
            MyGlobals.suser_cfg_ivarios = -1;
            Program.Form1.RefreshFacNo(0);
            if (enableVarios.Checked == true) MyGlobals.suser_cfg_evarios = "1"; else MyGlobals.suser_cfg_evarios = "0";
            MyGlobals.Grabar_user_cfg();
        }
        // Evento
        private void cGI_DOCU_OCR_SelectedIndexChanged(object sender, EventArgs e) {

            // The user settings remember the chosen type only when a real item is selected.
            if (cGI_DOCU_OCR.Items.Count > 0 && cGI_DOCU_OCR.SelectedIndex >= 0) {
                MyGlobals.suser_cfg_docu = (string)cGI_DOCU_OCR.SelectedItem;
            }

            if (cGI_DOCU_OCR.SelectedItem != null) {
                // @FACTURA forces concatenation off and hides its option. Unticking the box also
                // fires enableVarios_CheckedChanged, which resets the count and saves.
                if ((string)cGI_DOCU_OCR.SelectedItem == "@FACTURA") {
                    MyGlobals.suser_cfg_ivarios = -1;
                    MyGlobals.suser_cfg_evarios = "0";
                    enableVarios.Checked = false;
                    enableVarios.Visible = false;
                    lenableVarios.Visible = false;
                } else {
                    enableVarios.Visible = true;
                    lenableVarios.Visible = true;
                }
            }
            MyGlobals.Grabar_user_cfg();
        }
        // Evento
        private void enableDuplex_CheckedChanged(object sender, EventArgs e) {
            if (enableDuplex.Checked == true) MyGlobals.suser_cfg_enableDuplex = "1"; else MyGlobals.suser_cfg_enableDuplex = "0";
            MyGlobals.Grabar_user_cfg();
        }

        // Evento
        private void enableHorizontal_CheckedChanged(object sender, EventArgs e) {
            if (enableHorizontal.Checked == true) MyGlobals.suser_cfg_enableHorizontal = "1"; else MyGlobals.suser_cfg_enableHorizontal = "0";
            MyGlobals.Grabar_user_cfg();
        }
        // Evento
        private void tSC_PAGFAC_TextChanged(object sender, EventArgs e) {
            // Select tSC_PAGFAC
            MyGlobals.suser_cfg_tSC_PAGFAC = tSC_PAGFAC.Text;
            // Every keystroke is saved, including empty or partial text, which ButtonScan_Click
            // later parses as the page limit.
            MyGlobals.Grabar_user_cfg();
        }
        /// <summary>
        /// Behind a button the designer hides. It selects a WIA device if none is set, then scans
        /// with the feeder on and duplex off.
        /// </summary>
        private void btest_Click(object sender, EventArgs e) {
            ArrayList bits = new ArrayList();
            if (WIAScanner.XDeviceID == null || WIAScanner.XDeviceID == "") {
                WIAScanner.select();
                if (WIAScanner.XDeviceID != null && WIAScanner.XDeviceID != "") bselect.Text = WIAScanner.get_deviceName(); else bselect.Text = "Seleccioné el escáner ...";
            }

            if (WIAScanner.XDeviceID != null && WIAScanner.XDeviceID != "") {

                bits = WIAScanner.Scan(true, false);
            }
        }
    }
}
