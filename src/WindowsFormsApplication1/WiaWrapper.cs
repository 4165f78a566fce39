/*
 * Drives a WIA scanner from a Windows Forms app: a device is chosen through the WIA selection
 * dialog, its DeviceID is kept, and each scan reconnects to that ID and pulls pages through the
 * WIA common dialog as BMP data. Both scan methods follow the same path: set the feeder and duplex
 * flags, optionally reload pages saved in TEMP by an earlier scan, configure the device, then loop
 * over transfers. They write each page either to TEMP as TELMENO_n.bmp or keep it as an in-memory
 * Bitmap. DeviceID must be set, for example by SelectScanner, before scanning, or Connect throws.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using WIA;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Reflection;


namespace WindowsFormsApplication1
{
	/// <summary>
	/// A wrapper utility to use an image scanner (WIA device). Scans images from the specified device 
	/// into an list of resulting images. 
	/// </summary>
    public partial class WiaWrapper
    {
		#region Private Fields

		#region WIA Image File Formats

		//source: http://msdn.microsoft.com/en-us/library/windows/desktop/ms630498(v=vs.85).aspx keyword converttoformat ms630498.wiaset(en-us,vs.85).gif

		// Client-supported formats
		private const string wiaFormatBMP = "{B96B3CAB-0728-11D3-9D7B-0000F81EF32E}";
		private const string wiaFormatPNG = "{B96B3CAF-0728-11D3-9D7B-0000F81EF32E}";
		private const string wiaFormatGIF = "{B96B3CB0-0728-11D3-9D7B-0000F81EF32E}";
		private const string wiaFormatJPEG = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";
		private const string wiaFormatTIFF = "{B96B3CB1-0728-11D3-9D7B-0000F81EF32E}";

		// Device-Supported File Formats
		private const string wiaFormatUndefined = "{B96B3CA9-0728-11D3-9D7B-0000F81EF32E}";
		private const string wiaFormatMemoryBMP = "{B96B3CAA-0728-11D3-9D7B-0000F81EF32E}";
		private const string wiaFormatEMF = "{B96B3CAC-0728-11D3-9D7B-0000F81EF32E}";
		private const string wiaFormatWMF = "{B96B3CAD-0728-11D3-9D7B-0000F81EF32E}";
		private const string wiaFormatEXIF = "{B96B3CB2-0728-11D3-9D7B-0000F81EF32E}";
		private const string wiaFormatIcon = "{B96B3CB5-0728-11D3-9D7B-0000F81EF32E}";

		#endregion

		#endregion
		/// <summary>
		/// Image list owned by this wrapper; Clear disposes its entries. The 200 is only the
		/// starting capacity, not a limit.
		/// </summary>
		public List<Image> Images = new List<Image>(200);
		public bool useAdf = false;
		public bool duplex = false;
		/// <summary>
		/// Preset paper sizes, each given with the longer side first (A4 as 11.7 by 8.3).
		/// </summary>
		public PageSize A3 = new PageSize(16.5, 11.7);
		public PageSize A4 = new PageSize(11.7, 8.3);
		public PageSize A5 = new PageSize(8.3, 5.8);
		public PageSize A6 = new PageSize(5.8, 4.1);
		#region Public Fields
		/// <summary>
		/// Settings read by the caller and by the page setup code; none of them is set in the
		/// methods below.
		/// </summary>
		public PageSize pageSize;
		public bool rotatePage;
		public int DPI;
		public string DeviceID;
		public Form1 formulario;
		#endregion

		/// <summary>
		/// Disposes every held image before emptying the list, so their GDI+ resources are released
		/// rather than just dropped.
		/// </summary>
		public void Clear()
        {
            for (int i = 0; i < Images.Count; i++)
                Images.ElementAt(i).Dispose();
            Images.Clear();
        }

        /// <summary>
        /// Lets the user choose a WIA device of any type; a null result from the dialog leaves
        /// DeviceID null, so a later Connect will throw.
        /// </summary>
        public void SelectScanner()
        {
            WIA.CommonDialog wia_diag = new WIA.CommonDialog();
             WIA.Device wia_dev = wia_diag.ShowSelectDevice(WiaDeviceType.UnspecifiedDeviceType, true, false);
            if (wia_dev != null)
            {
                DeviceID = wia_dev.DeviceID;
            }
            else DeviceID = null;
        }

        /// <summary>
        /// Enumerates the installed WIA devices and connects to the first whose DeviceID matches
        /// the stored one.
        /// </summary>
        private WIA.Device Connect()
        {
            var deviceManager = new WIA.DeviceManager();
            WIA.Device wia_dev = null;
            foreach (WIA.DeviceInfo info in deviceManager.DeviceInfos)
            {
                if (info.DeviceID == DeviceID)
                {
                    wia_dev=info.Connect();
                    return wia_dev;
                }
            }
            // Reached when nothing matches, including when DeviceID is null; the scan methods do
            // not catch this, so it reaches their caller.
            throw new Exception("Scanner not found - Is it setup in DeviceID?");
        }

        /// <summary>
        /// Reports whether the document feeder still holds paper, by reading two device properties.
        /// </summary>
        private bool HasMorePages(WIA.Device wia)
        {
            WIA.Property handlingSelect = null, handlingStatus = null;
            string s = string.Empty;
            string name;

            try
            {
                // Any failure while reading the properties makes the method answer false, which
                // stops the scan loop instead of raising an error.
                foreach (Property p in wia.Properties)
                {
                    name = p.Name;

                    // This one property is skipped by name, so its value is never read or
                    // converted.
                    if (p.Name == "Private Frontpanel Shortcut")
                        name = p.Name;
                    else
                    {
                        string value = p.Value.ToString();
                        s = s + name + " " + value + "<br>";
                        if (p.PropertyID == WIA_DPS_DOCUMENT_HANDLING_SELECT)
                            handlingSelect = p;
                        // The property with ID 3087 supplies the status bits tested below.
                        if (p.PropertyID == 3087)
                            handlingStatus = p;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            // True only when both properties were found, the handling-select value has the FEEDER
            // bit set, and the status value has its lowest bit set. For example, FEEDER selected
            // with status 1 gives true; status 0 gives false.
            if (handlingSelect != null && handlingStatus != null && (Convert.ToUInt32(handlingSelect.Value) & FEEDER) != 0)
                return (Convert.ToUInt32(handlingStatus.Value) & 1) != 0;
            else
            {
                return false;
            }
		}

        private void Delete_File(String filename) {
            if (System.IO.File.Exists(filename)) {
                System.IO.File.Delete(filename);
            }
        }

        /// <summary>
        /// Scans one or more pages and returns an ArrayList. It holds file path strings when pages
        /// are spooled to TEMP, or Bitmap objects when MyGlobals.sw_BITMAP_tmp2disco is empty. It
        /// returns an empty list after any reported error.
        /// </summary>
        public ArrayList Scan_hwia(Form1 Form1, System.Int16 isc_pagfac, System.Int16 ssc_efeeder, System.Int16 ssc_eduplex,
         System.Int16 ssc_horizontal, System.String ssc_tipodoc, System.Int16 ssc_twimgi, System.Int16 ssc_evarios) {

            bool exception_ok = true;
            ImageFile img = null;
            Bitmap bitmap = null;
            ArrayList bitmaps_in = new ArrayList();
            String file_name;
            int bitmaps_num=0;
            int i;

            // Only the value 1 enables each flag; any other value leaves it off.
            useAdf = false;
            if (ssc_efeeder == 1) useAdf = true;
            duplex = false;
            if (ssc_eduplex == 1) duplex = true;

            try {
                // When suser_cfg_evarios is "1", this scan extends pages saved earlier;
                // suser_cfg_ivarios holds how many TELMENO files already exist.
                if (MyGlobals.suser_cfg_evarios == "1") {
                    // A negative count marks an abandoned series: every TELMENO_*.bmp in TEMP is
                    // deleted and numbering restarts at zero.
                    if (MyGlobals.suser_cfg_ivarios < 0) {
                        // Borrado de ficheros de una digitalización anterior
                        DirectoryInfo deleting_files = new DirectoryInfo(System.Environment.GetEnvironmentVariable("TEMP",
                            EnvironmentVariableTarget.Process).Trim().ToUpper());
                        foreach (var fichero in deleting_files.EnumerateFiles("TELMENO_*.bmp")) {
                            fichero.Delete();
                        }

                        MyGlobals.suser_cfg_ivarios = 0;
                    }
                    bitmaps_num = MyGlobals.suser_cfg_ivarios;
                    // Appending to saved files forces disk mode, so all entries in the result are
                    // file paths.
                    MyGlobals.sw_BITMAP_tmp2disco = "1";
                    for (i = 0; i < bitmaps_num; i++) {

                        file_name = System.Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper()
                             + "\\TELMENO_" + (i + 1) + ".bmp";
                        // With a count of 2, TELMENO_1.bmp and TELMENO_2.bmp are listed first and
                        // new pages are numbered from 3. A missing file breaks the series.
                        if (File.Exists(file_name)) {
                            bitmaps_in.Add(file_name);
                        } else {
                            MessageBox.Show("***ERROR(Scan_hwia) : Se ha producido un error al intentar concatenar diferentes digitalizaciones en un mismo documento.");
                            // Setting -1 makes the next call delete the partial set before
                            // scanning.
                            MyGlobals.suser_cfg_ivarios = -1;
                            return new ArrayList();
                        }
                    }
                 } else {
                    bitmaps_num = 0;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error! Scan_hwia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new ArrayList();
            }

            WIA.Device wia = Connect();
            // WIA item collections are 1-based, so this is the device's first item.
            WIA.Item item = wia.Items[1];
            // Feeder and duplex setup happens only when one of them was requested; page setup
            // always runs and receives the count of pages already present.
            if (useAdf || duplex)
                SetupADF(wia, useAdf, duplex);
            SetupPageSize(wia, item, bitmaps_num);
            WIA.CommonDialog cd = new WIA.CommonDialog();

            do {
                try {
                    // Any exception from the transfer or the saving code is caught below and ends
                    // the loop, keeping the pages collected so far. This is how running out of
                    // paper stops a feeder scan.
                    img = (WIA.ImageFile)cd.ShowTransfer(item, wiaFormatBMP, false); 
                    bitmaps_num++;

                    file_name = System.Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper()
                        + "\\TELMENO_" + bitmaps_num + ".bmp";
                    if (File.Exists(file_name)) File.Delete(file_name);
                    // The MemoryStream is left open, since a Bitmap built from a stream needs that
                    // stream for its lifetime.
                    bitmap = new Bitmap(new MemoryStream((byte[])img.FileData.BinaryData));
                    // An empty flag keeps the Bitmap in memory; any other value saves it to TEMP
                    // and keeps only its path.
                    if (MyGlobals.sw_BITMAP_tmp2disco == "") {
                        bitmaps_in.Add(bitmap);
                    } else {
                        try {
                            file_name = System.Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper()
                                        + "\\TELMENO_" + bitmaps_num + ".bmp";
                            if (File.Exists(file_name)) {
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Scan_hwia - iimg("+bitmaps_num+") - File.Delete(" + file_name + "). va a");

                                File.Delete(file_name);
                            }
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Scan_hwia - iimg("+bitmaps_num+") - bitmap.Save(" + file_name + ", ImageFormat.Bmp). va a");
                            bitmap.Save(file_name, System.Drawing.Imaging.ImageFormat.Bmp);
                            bitmaps_in.Add(file_name);
                            // The bitmap is disposed only in disk mode, after saving; in memory
                            // mode the caller owns it.
                            if(bitmap!=null)
                                bitmap.Dispose();

                        } catch (Exception ex) {
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Scan_hwia - iimg(" + bitmaps_num + ") - bitmap.Save. Exception: " + ex.Message);
                            MessageBox.Show(ex.Message, "Error! Scan_hwia - iimg(" + bitmaps_num + ") - bitmap.Save.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return new ArrayList();
                        }
                    }
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Scan_hwia - iimg(" + bitmaps_num + ") - bitmaps_in.Add. bitmaps_in.Count("+bitmaps_in.Count+")");
                    
                    // Updates the form's page counter with the running number of pages.
                    Program.Form1.RefreshPageNo(bitmaps_in.Count, bitmaps_in.Count);
                    System.Threading.Thread.Sleep(20);
                } catch (Exception) {
                    exception_ok = false;
                }
                // The loop repeats only while useAdf is set and HasMorePages reports paper;
                // without the feeder, exactly one page is scanned.
                if (exception_ok) {
                    if (useAdf || duplex) {
                        exception_ok = HasMorePages(wia);
                    }
                    if (!useAdf) exception_ok = false;
                }

            } while (exception_ok);

            // In memory mode the caller must dispose the returned Bitmap objects.
            return bitmaps_in;
        }

        /// <summary>
        /// Same flow as Scan_hwia, with one difference in shared state: after each page, while
        /// appending is enabled, suser_cfg_ivarios is updated to the new total. A later call then
        /// finds exactly those files.
        /// </summary>
        public ArrayList Scan_hwia_new(Form1 Form1, System.Int16 isc_pagfac, System.Int16 ssc_efeeder, System.Int16 ssc_eduplex,
         System.Int16 ssc_horizontal, System.String ssc_tipodoc, System.Int16 ssc_twimgi, System.Int16 ssc_evarios) {

            bool scan_ok = true;
            ImageFile scanned = null;
            Bitmap page_bitmap = null;
            ArrayList pages = new ArrayList();
            String page_file;
            int pages_num = 0;
            int n;

            // Each flag is set only when its argument equals 1.
            useAdf = (ssc_efeeder == 1);
            duplex = (ssc_eduplex == 1);

            try {
                if (MyGlobals.suser_cfg_evarios == "1") {
                    if (MyGlobals.suser_cfg_ivarios < 0) {
                        // Borrado de ficheros de una digitalización anterior
                        DirectoryInfo old_dir = new DirectoryInfo(System.Environment.GetEnvironmentVariable("TEMP",
                            EnvironmentVariableTarget.Process).Trim().ToUpper());
                        foreach (var old_file in old_dir.EnumerateFiles("TELMENO_*.bmp")) {
                            old_file.Delete();
                        }

                        MyGlobals.suser_cfg_ivarios = 0;
                    }
                    pages_num = MyGlobals.suser_cfg_ivarios;
                    MyGlobals.sw_BITMAP_tmp2disco = "1";
                    // Existing files are checked as TELMENO_1 through TELMENO_n; the first gap
                    // aborts with an empty list and marks the series for deletion.
                    for (n = 1; n <= pages_num; n++) {
                        page_file = System.Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper()
                             + "\\TELMENO_" + n + ".bmp";
                        if (!File.Exists(page_file)) {
                            MessageBox.Show("***ERROR(Scan_hwia) : Se ha producido un error al intentar concatenar diferentes digitalizaciones en un mismo documento.");
                            MyGlobals.suser_cfg_ivarios = -1;
                            return new ArrayList();
                        }
                        pages.Add(page_file);
                    }
                } else {
                    pages_num = 0;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error! Scan_hwia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new ArrayList();
            }

            WIA.Device device = Connect();
            // First item of the 1-based WIA item collection.
            WIA.Item source = device.Items[1];
            if (useAdf || duplex)
                SetupADF(device, useAdf, duplex);
            SetupPageSize(device, source, pages_num);
            WIA.CommonDialog dialog = new WIA.CommonDialog();

            do {
                try {
                    scanned = (WIA.ImageFile)dialog.ShowTransfer(source, wiaFormatBMP, false);
                    pages_num++;
                    // Records the count right after each transfer, before the page is saved. A
                    // save failure after this point therefore leaves the count one above the files
                    // on disk, which the next call's existence check catches.
                    if (MyGlobals.suser_cfg_evarios == "1") MyGlobals.suser_cfg_ivarios = pages_num;

                    page_file = System.Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper()
                        + "\\TELMENO_" + pages_num + ".bmp";
                    if (File.Exists(page_file)) File.Delete(page_file);
                    page_bitmap = new Bitmap(new MemoryStream((byte[])scanned.FileData.BinaryData));
                    // Empty flag means in-memory Bitmaps; otherwise the page is written to TEMP
                    // and its path is kept.
                    if (MyGlobals.sw_BITMAP_tmp2disco == "") {
                        pages.Add(page_bitmap);
                    } else {
                        try {
                            page_file = System.Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper()
                                        + "\\TELMENO_" + pages_num + ".bmp";
                            if (File.Exists(page_file)) {
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Scan_hwia - iimg(" + pages_num + ") - File.Delete(" + page_file + "). va a");
                                File.Delete(page_file);
                            }
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Scan_hwia - iimg(" + pages_num + ") - bitmap.Save(" + page_file + ", ImageFormat.Bmp). va a");
                            page_bitmap.Save(page_file, System.Drawing.Imaging.ImageFormat.Bmp);
                            pages.Add(page_file);
                            if (page_bitmap != null)
                                page_bitmap.Dispose();
                        } catch (Exception ex) {
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Scan_hwia - iimg(" + pages_num + ") - bitmap.Save. Exception: " + ex.Message);
                            MessageBox.Show(ex.Message, "Error! Scan_hwia - iimg(" + pages_num + ") - bitmap.Save.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return new ArrayList();
                        }
                    }
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Scan_hwia - iimg(" + pages_num + ") - bitmaps_in.Add. bitmaps_in.Count(" + pages.Count + ")");

                    Program.Form1.RefreshPageNo(pages.Count, pages.Count);
                    System.Threading.Thread.Sleep(20);
                } catch (Exception) {
                    // A failed transfer, for example an empty feeder, ends scanning without an
                    // error message.
                    scan_ok = false;
                }
                if (scan_ok) {
                    if (useAdf || duplex)
                        scan_ok = HasMorePages(device);
                    // Scanning continues only in feeder mode while paper remains; otherwise one
                    // page per call.
                    if (!useAdf)
                        scan_ok = false;
                }
            } while (scan_ok);

            // Paths or Bitmaps in scan order, previously saved pages first.
            return pages;
        }
    }
}
