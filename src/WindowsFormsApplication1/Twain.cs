/*
 * Drives a TWAIN scanner through the twain_32 data source manager and turns the scanned pages into
 * PDF files. Init opens the manager and loads the default source identity, and Select lets the
 * user pick a different source. Acquire opens the source, sets its capabilities and enables it;
 * the host form then passes its window messages through PassMessage until a transfer is ready.
 * TransferPictures_load pulls every pending native image into Bitmaps or temp BMP files.
 * TransferPictures checks each page with IsBlank, groups pages into documents and hands each group
 * to Firmar, which writes an OCR PDF and a second PDF that may be certificate-signed. CloseSrc and
 * Finish undo the opening steps in reverse order.
 */
using Microsoft.Win32; //registry
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Every TWAIN call passes appid and srcds. A nonzero appid.Id means the manager is open, and a
    /// nonzero srcds.Id means a source identity has been loaded. Each instance owns one unmanaged
    /// event buffer, which only the finalizer frees.
    /// </summary>
    public class Twain
    {
        private const short CountryUSA = 1;
        private const short LanguageUSA = 13;
        /// <summary>
        /// This field is public and is reset to Null only at the start of Acquire's enable step.
        /// Acquire's wait loop polls it for TransferReady, so whatever handles PassMessage results
        /// has to store them here for that loop to end early.
        /// </summary>
        public TwainCommand lastCommand;
        /// <summary>
        /// This is the parent window given to the manager. It is stored only after Init succeeds
        /// completely, and it is reused by Select, Acquire (as ParentHand for the source dialog)
        /// and Finish when they reopen or close the manager.
        /// </summary>
        private IntPtr hwnd;
        /// <summary>
        /// This is the application identity sent as origin on every call. The manager writes its Id
        /// on OpenDSM, and Finish writes zero back, so Select and Acquire use a zero Id as their
        /// "not initialised" test.
        /// </summary>
        private TwIdentity appid;
        /// <summary>
        /// This is the source identity. GetDefault or UserSelect fill it, OpenDS and CloseDS use
        /// it, and PassMessage, CloseSrc and TransferPictures_load treat a zero Id as "no source".
        /// </summary>
        public TwIdentity srcds;
        /// <summary>
        /// This is the TWAIN event record for ProcessEvent. EventPtr points at an unmanaged copy of
        /// winmsg, and Message receives the source's reply code.
        /// </summary>
        private TwEvent evtmsg;
        /// <summary>
        /// This is a managed staging copy of the current window message. It is marshalled into
        /// evtmsg.EventPtr before each ProcessEvent call.
        /// </summary>
        private Twain.WINMSG winmsg;
        /// <summary>
        /// Every TWAIN operation goes through the one DSM_Entry function that twain_32.dll exports
        /// as ordinal 1. Each extern below is the same entry point declared with a different last
        /// argument, so the marshaller passes the right structure for each DAT.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DSMparent([In, Out] TwIdentity origin, IntPtr zeroptr, TwDG dg, TwDAT dat, TwMSG msg, ref IntPtr refptr);

        /// <summary>
        /// This one passes a TwIdentity as the data argument. It is used for the source-level
        /// identity messages: GetDefault, UserSelect, OpenDS and CloseDS.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DSMident([In, Out] TwIdentity origin, IntPtr zeroptr, TwDG dg, TwDAT dat, TwMSG msg, [In, Out] TwIdentity idds);

        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DSMstatus([In, Out] TwIdentity origin, IntPtr zeroptr, TwDG dg, TwDAT dat, TwMSG msg, [In, Out] TwStatus dsmstat);

        /// <summary>
        /// This passes a TwUserInterface. Acquire uses it with EnableDS and CloseSrc uses it with
        /// DisableDS.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DSuserif([In, Out] TwIdentity origin, [In, Out] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, TwUserInterface guif);

        /// <summary>
        /// The event record goes by ref so the source can write back the Message field that
        /// PassMessage maps to a TwainCommand.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DSevent([In, Out] TwIdentity origin, [In, Out] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, ref TwEvent evt);

        /// <summary>
        /// The source's status for DAT Status; ver_DSstatus uses it only for logging.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DSstatus([In, Out] TwIdentity origin, [In] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, [In, Out] TwStatus dsmstat);

        /// <summary>
        /// This one sends one capability container with MSG Set. Acquire calls it once per
        /// capability.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DScap([In, Out] TwIdentity origin, [In] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, [In, Out] TwCapability capa);

        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DSiinf([In, Out] TwIdentity origin, [In] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, [In, Out] TwImageInfo imginf);

        /// <summary>
        /// With ImageNativeXfer/Get, the source writes a handle to the transferred image into
        /// hbitmap. TransferPictures_load passes that handle to TwainBitmapConvertor.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DSixfer([In, Out] TwIdentity origin, [In] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, ref IntPtr hbitmap);

        /// <summary>
        /// With EndXfer the source fills pxfr.Count with the number of images still pending; with
        /// Reset it discards them.
        /// </summary>
        [DllImport("twain_32.dll", EntryPoint = "#1")]
        private static extern TwRC DSpxfer([In, Out] TwIdentity origin, [In] TwIdentity dest, TwDG dg, TwDAT dat, TwMSG msg, [In, Out] TwPendingXfers pxfr);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GlobalAlloc(int flags, int size);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GlobalLock(IntPtr handle);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern bool GlobalUnlock(IntPtr handle);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GlobalFree(IntPtr handle);

        /// <summary>
        /// Win32 packs the cursor position of the last message into one int: x in the low 16 bits
        /// and y in the high 16 bits. PassMessage splits it.
        /// </summary>
        [DllImport("user32.dll", ExactSpelling = true)]
        private static extern int GetMessagePos();

        [DllImport("user32.dll", ExactSpelling = true)]
        private static extern int GetMessageTime();

        [DllImport("gdi32.dll", ExactSpelling = true)]
        private static extern int GetDeviceCaps(IntPtr hDC, int nIndex);

        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr CreateDC(string szdriver, string szdevice, string szoutput, IntPtr devmode);

        [DllImport("gdi32.dll", ExactSpelling = true)]
        private static extern bool DeleteDC(IntPtr hdc);

        /// <summary>
        /// This follows the Win32 MSG layout (window, message, wParam, lParam, time, then the point
        /// as x and y). Marshal.SizeOf of it sizes the event buffer, and StructureToPtr copies it
        /// there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct WINMSG
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
            public int time;
            public int x;
            public int y;
        }

        /// <summary>
        /// The constructor only builds the two identities and the event buffer; it makes no TWAIN
        /// call. Init must run before any other method can reach a source.
        /// </summary>
        public Twain()
        {
            this.appid = new TwIdentity();
            // The Id stays zero until OpenDSM assigns one, and Select/Acquire rely on that zero.
            this.appid.Id = IntPtr.Zero;
            this.appid.Version.MajorNum = 1;
            this.appid.Version.MinorNum = 1;
            this.appid.Version.Language = LanguageUSA;
            this.appid.Version.Country = CountryUSA;
            this.appid.Version.Info = "HZENBEVIK2";
            // This declares TWAIN protocol 1.9 to the manager.
            this.appid.ProtocolMajor = 1;
            this.appid.ProtocolMinor = 9;
            // SupportedGroups is a TWAIN data-group bitmask; 3 is Control (1) plus Image (2), the
            // only groups this class calls.
            this.appid.SupportedGroups = 3;
            this.appid.Manufacturer = "RENTALIN";
            this.appid.ProductFamily = "ZENBEVIK";
            this.appid.ProductName = "HZENBEVIK";
            this.srcds = new TwIdentity();
            // A zero Id means no source yet, so PassMessage returns Not and TransferPictures_load
            // returns an empty list until a source identity is loaded.
            this.srcds.Id = IntPtr.Zero;
            // The buffer is sized for one WINMSG and reused by every PassMessage call, so it is
            // never reallocated per message.
            this.evtmsg.EventPtr = Marshal.AllocHGlobal(Marshal.SizeOf(this.winmsg));
        }

        /// <summary>
        /// The finalizer is the only place the event buffer is released. There is no Dispose, so
        /// the buffer lives until the garbage collector finalizes the object.
        /// </summary>
        ~Twain()
        {
            Marshal.FreeHGlobal(this.evtmsg.EventPtr);
        }

        /// <summary>
        /// Init returns true only when both OpenDSM and GetDefault succeed. If GetDefault fails the
        /// manager is closed again, so a false result leaves nothing open. Any exception is shown
        /// in a message box and also gives false.
        /// </summary>
        public bool Init(IntPtr hwndp)
        {
            string __LINE__ = "Inicio";
            TwRC twrc = TwRC.Success;
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            try
            {
                __LINE__ = "100";
                // Finish runs first so that a second Init closes the previous source and manager
                // before reopening; without it the old session would stay open.
                this.Finish();
                __LINE__ = "110";
                // The window handle goes by ref because the TWAIN parent call takes a pointer to
                // the handle. On success the manager writes appid.Id.
                twrc = Twain.DSMparent(this.appid, IntPtr.Zero, TwDG.Control, TwDAT.Parent, TwMSG.OpenDSM, ref hwndp);
                __LINE__ = "120";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + "), rc(" + twrc + ")");
                if (twrc == TwRC.Success)
                {
                    __LINE__ = "130";
                    // This fills srcds with the default source's identity; the source is not
                    // opened here, only named.
                    twrc = Twain.DSMident(this.appid, IntPtr.Zero, TwDG.Control, TwDAT.Identity, TwMSG.GetDefault, this.srcds);
                    __LINE__ = "140";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + "), rc(" + twrc + ")");
                    if (twrc == TwRC.Success)
                    {
                        __LINE__ = "141";

                        // The handle is saved only on full success, so a failed Init keeps the
                        // previous hwnd for later retries.
                        this.hwnd = hwndp;

                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "hwnd(" + this.hwnd + "), rc(" + twrc + ")");
                    }
                    else
                    {
                        __LINE__ = "142";
                        // This undoes OpenDSM. The returned code replaces the GetDefault failure
                        // code, but either way it is rarely Success, so Init reports failure.
                        twrc = Twain.DSMparent(this.appid, IntPtr.Zero, TwDG.Control, TwDAT.Parent, TwMSG.CloseDSM, ref hwndp);
                    }
                }
                __LINE__="150";
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + __LINE__ + ")");
                MessageBox.Show(ex.Message, "Error! Init() - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            __LINE__ = "Final";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");

            // twrc holds the last TWAIN result. Example: OpenDSM Success then GetDefault Success
            // gives true; OpenDSM failing skips both inner blocks and its code gives false.
            if (twrc == TwRC.Success)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Select shows the manager's source dialog and stores the choice in srcds. It opens the
        /// manager first if needed, and it returns false when the dialog fails or is cancelled.
        /// </summary>
        public bool Select()
        {
            string __LINE__="Inicio";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            try
            {
                __LINE__ = "100";
                __LINE__ = "110";
                // A zero appid.Id means Init never succeeded or Finish ran since, so the manager
                // has to be opened before UserSelect.
                if (this.appid.Id == IntPtr.Zero)
                {
                    __LINE__ = "120";
                    // Init's result is ignored; the recheck of appid.Id below decides. It uses the
                    // stored hwnd, which is still zero if no Init has ever succeeded.
                    this.Init(this.hwnd);
                    __LINE__ = "130";
                    if (this.appid.Id == IntPtr.Zero)
                        return false;
                }
                __LINE__ = "150";
                // UserSelect writes the chosen source's identity into srcds. Any result other than
                // Success, including a cancel, counts as failure.
                TwRC twrc = Twain.DSMident(this.appid, IntPtr.Zero, TwDG.Control, TwDAT.Identity, TwMSG.UserSelect, this.srcds);
                __LINE__ = "160";
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "170";
                    // CloseSrc runs only its TWAIN calls when srcds.Id is nonzero, and otherwise
                    // just traces.
                    this.CloseSrc();
                    __LINE__ = "171";
                    return false;
                }
                __LINE__ = "200";
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + __LINE__ + ")");
                MessageBox.Show(ex.Message, "Error! Select() - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            __LINE__ = "Final";
            // This only logs the source's condition code; its return value does not affect the
            // result.
            ver_DSstatus("Select() - FINAL");
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            return true;
        }

        /// <summary>
        /// Flag arguments are compared with 1. ssc_efeeder, ssc_eduplex and XferCount_1_CMD select
        /// capability values, scc_enableCMD shows the source's own dialog, and scc_Progreso_CMD
        /// shows a progress form while the source is enabled. ssc_horizontal is not read here. The
        /// method returns true once EnableDS succeeds, whether or not an image became ready.
        /// </summary>
        public bool Acquire(
            short ssc_efeeder, 
            short ssc_eduplex, 
            short ssc_horizontal,
            short scc_enableCMD,
            short XferCount_1_CMD,
            short scc_Progreso_CMD
            )
        {
            String __LINE__ = "Inicio";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            try
            {
                __LINE__ = "100";
                // Closing first makes each Acquire start from a freshly opened source, so
                // capabilities from an earlier run do not carry over.
                this.CloseSrc();
                __LINE__ = "110";
                // It is declared outside the if below so the failure path after EnableDS can
                // dispose it.
                Form4 formprogreso = null;
                if (this.appid.Id == IntPtr.Zero)
                {
                    __LINE__ = "111";
                    this.Init(this.hwnd);
                    __LINE__ = "112";
                    if (this.appid.Id == IntPtr.Zero)
                        return false;
                     __LINE__ = "113";

                }
                 __LINE__ = "114";
                // OpenDS opens the source named by srcds. Every capability and transfer call after
                // this needs it open, so failure ends Acquire at once.
                TwRC twrc = Twain.DSMident(this.appid, IntPtr.Zero, TwDG.Control, TwDAT.Identity, TwMSG.OpenDS, this.srcds);
                __LINE__ = "115";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "DSMident. rc(" + twrc + ")");
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "116";
                    this.CloseSrc();
                    __LINE__ = "117";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Error : DSMident");
                    MessageBox.Show("Acquire. Error : DSMident");
                    return false;
                }
                __LINE__ = "120";
                TwCapability capa;
                // Capability 0x1002 is the one traced as FeederEnabled; it is sent as a Bool, 1 or
                // 0 following ssc_efeeder.
                if (ssc_efeeder == 1)
                    capa = new TwCapability((TwCap)0x1002, 1, "Bool");
                else
                    capa = new TwCapability((TwCap)0x1002, 0, "Bool");
                __LINE__ = "121";
                twrc = Twain.DScap(this.appid, this.srcds, TwDG.Control, TwDAT.Capability, TwMSG.Set, capa);
                __LINE__ = "122";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "FeederEnabled. rc(" + twrc + ")");
                // A rejected feeder setting is only shown and logged, and Acquire carries on with
                // the source's own default.
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "123";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Error : FeederEnabled");
                    MessageBox.Show("Acquire. Error : FeederEnabled");
                }
                __LINE__ = "124";
                // Capability 0x1 is traced as XferCount. A value of 1 asks for a single image, and
                // -1 is TWAIN's "any number" so a feeder can deliver every sheet.
                if (XferCount_1_CMD == 1)
                {
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "XferCount. XferCount_1_CMD == 1");
                    capa = new TwCapability((TwCap)0x1, 1, "Int16");
                }
                else
                {
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "XferCount. XferCount_1_CMD == 0");
                    capa = new TwCapability((TwCap)0x1, -1, "Int16");
                }
                __LINE__ = "125";
                twrc = Twain.DScap(this.appid, this.srcds, TwDG.Control, TwDAT.Capability, TwMSG.Set, capa);
                __LINE__ = "126";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "XferCount. rc(" + twrc + ")");
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "127";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Error : XferCount");
                    MessageBox.Show("Acquire. Error : XferCount");
                }
                
                __LINE__ = "130";
                // Both resolutions come from MyGlobals.ssc_dpi through Convert.ToInt16. If that
                // conversion throws, the outer catch shows the message and Acquire returns false.
                capa = new TwCapability((TwCap)0x1118, Convert.ToInt16(MyGlobals.ssc_dpi), "Fix32");
                __LINE__ = "131";
                twrc = Twain.DScap(this.appid, this.srcds, TwDG.Control, TwDAT.Capability, TwMSG.Set, capa);
                __LINE__ = "132";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "XResolution. rc(" + twrc + ") -> (" + MyGlobals.ssc_dpi + ")");
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "133";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Error : XResolution -> (" + MyGlobals.ssc_dpi + ")");
                    MessageBox.Show("Acquire. Error : XResolution");
                }
                __LINE__ = "134";
                capa = new TwCapability((TwCap)0x1119, Convert.ToInt16(MyGlobals.ssc_dpi), "Fix32");
                __LINE__ = "135";
                twrc = Twain.DScap(this.appid, this.srcds, TwDG.Control, TwDAT.Capability, TwMSG.Set, capa);
                __LINE__ = "136";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "YResolution. rc(" + twrc + ") -> (" + MyGlobals.ssc_dpi + ")");

                // Among the capability settings, only a Y resolution failure is fatal: the source
                // is closed and false returned. The others just warn.
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "137";
                    this.CloseSrc();
                    __LINE__ = "138";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Error : YResolution -> (" + MyGlobals.ssc_dpi + ")");
                    MessageBox.Show("Acquire. Error : YResolution");
                    return false;
                }
                __LINE__ = "140";
                // Capability 0x1013 is traced as DuplexEnabled and follows ssc_eduplex.
                if (ssc_eduplex == 1)
                    capa = new TwCapability((TwCap)0x1013, 1, "Bool");
                else
                    capa = new TwCapability((TwCap)0x1013, 0, "Bool");
                __LINE__ = "141";
                twrc = Twain.DScap(this.appid, this.srcds, TwDG.Control, TwDAT.Capability, TwMSG.Set, capa);
   
                __LINE__ = "142";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "DuplexEnabled. rc(" + twrc + ")");
                // A rejected duplex setting is reported only when duplex was requested, because
                // turning duplex off on a simplex-only source may fail harmlessly.
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "143";
                    if (ssc_eduplex == 1)
                    {
                        __LINE__ = "144";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Error : DuplexEnabled");
                        MessageBox.Show("Acquire. Error : DuplexEnabled");
                    }
                }
                __LINE__ = "145";
                    // Capability 0x1152, traced as Automaticrotate, is always set to 0 here. Its
                    // failure is only logged, with no message box.
                    capa = new TwCapability((TwCap)0x1152, 0, "Bool");
                
                __LINE__ = "146";
                twrc = Twain.DScap(this.appid, this.srcds, TwDG.Control, TwDAT.Capability, TwMSG.Set, capa);
                __LINE__ = "147";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Automaticrotate. rc(" + twrc + ")");
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "148";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Error : Automaticrotate");
                }
                __LINE__ = "150";
                // The global is overwritten just before the switch, so the switch always takes the
                // default branch and asks for pixel type 2.
                MyGlobals.ssc_pixelt = "True Color";
                __LINE__ = "151";
                // The values 0, 1 and 2 are TWAIN's black-and-white, gray and RGB pixel types for
                // capability 0x0101. The trace texts do not match these numbers, so go by the
                // values.
                switch (MyGlobals.ssc_pixelt)
                {
                    case "Black & White Color":
                        __LINE__ = "152";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "ssc_pixelt(Black & White Color is 1)");
                        capa = new TwCapability((TwCap)0x0101, 0, "UInt16");
                        __LINE__ = "153";
                        break;
                    case "Gray Color":
                        __LINE__ = "154";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "ssc_pixelt(Gray Color is 0)");
                        capa = new TwCapability((TwCap)0x0101, 1, "UInt16");
                        __LINE__ = "155";
                        break;
                    default:
                        __LINE__ = "156";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "ssc_pixelt(True Color is 0)");
                        capa = new TwCapability((TwCap)0x0101, 2, "UInt16");
                        __LINE__ = "157";
                        break;
                }
                __LINE__ = "160";
                twrc = Twain.DScap(this.appid, this.srcds, TwDG.Control, TwDAT.Capability, TwMSG.Set, capa);
                __LINE__ = "161";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "IPixelType. rc(" + twrc + ")");
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "162";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Error : IPixelType");
                    MessageBox.Show("Acquire. Error : IPixelType");
                }
                ver_DSstatus("Acquire() - Caps-After");
                __LINE__ = "170";
                TwUserInterface guif = new TwUserInterface();
                __LINE__ = "171";
                // ShowUI 1 lets the source show its own scanning dialog, and 0 scans without it.
                // ModalUI 0 asks for a modeless dialog if one appears.
                guif.ShowUI = 0;
                if (scc_enableCMD == 1)
                    guif.ShowUI = 1;
                __LINE__ = "172";
                guif.ModalUI = 0;
                __LINE__ = "173";
                // The source uses this window as the parent of its dialog. It is the handle stored
                // by the last successful Init.
                guif.ParentHand = this.hwnd;

                __LINE__ = "174";
               
                // The progress form only stays on screen while EnableDS runs; it is disposed right
                // after that call on both paths.
                if (scc_Progreso_CMD == 1)
                {
                    formprogreso = new Form4();
                    formprogreso.Show();
                }
                // This is reset before enabling so the wait loop below cannot react to a
                // TransferReady left over from an earlier acquisition.
                this.lastCommand = TwainCommand.Null;
                ver_DSstatus("Acquire() - Caps-After");
                ver_DSstatus("Acquire() - DSuserif-before");
                // After EnableDS succeeds the source is enabled and reports through window
                // messages. From here PassMessage must see the host window's messages for a
                // transfer to be signalled.
                twrc = Twain.DSuserif(this.appid, this.srcds, TwDG.Control, TwDAT.UserInterface, TwMSG.EnableDS, guif);

                __LINE__ = "175";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "DSuserif. rc(" + twrc + ")");
                if (twrc != TwRC.Success)
                {
                    __LINE__ = "176";
                    this.CloseSrc();
                    __LINE__ = "177";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Error : DSuserif");

                    // The form exists only when scc_Progreso_CMD is 1; the same test guards both
                    // Dispose calls.
                    if (scc_Progreso_CMD == 1)
                        formprogreso.Dispose();

                    MessageBox.Show("Acquire. Error : DSuserif");
                    return false;
                }
                ver_DSstatus("Acquire() - DSuserif-After");
                __LINE__ = "178";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "DSuserif= TwRC.Success");

                if (scc_Progreso_CMD == 1)
                    formprogreso.Dispose();

                ver_DSstatus("Acquire() - events-After");
                // This waits up to 20 rounds of DoEvents and a 250 ms sleep, about five seconds,
                // for lastCommand to become TransferReady. DoEvents lets the form's message loop
                // run PassMessage in the meantime. The method returns true after the loop either
                // way.
                for (int i = 0; i < 20; i++)
                {
                    Application.DoEvents();
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "After-DSuserif-EnableDS lastCommand(" + lastCommand + "), i(" + i + ")");
                    if (this.lastCommand == TwainCommand.TransferReady)
                        break;
                    
                    Thread.Sleep(250);

                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "After-DSuserif-Sleep(250), i(" + i + ")");
                }
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + __LINE__ + ")");
                
                MessageBox.Show(ex.Message, "Error! Acquire() - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // Reaching here means EnableDS succeeded; success does not imply that an image was
            // delivered.
            ver_DSstatus("Acquire() - FINAL");
            __LINE__ = "Final";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            return true;
        }

        /// <summary>
        /// The method collects every pending image from the open source. Each entry in the returned
        /// list is either a Bitmap or the path of a BMP in TEMP, depending on
        /// MyGlobals.sw_BITMAP_tmp2disco. An empty list means no source or a failure. Bitmap
        /// entries belong to the caller, which must dispose them.
        /// </summary>
        public ArrayList TransferPictures_load(
            short          isc_pagfac,
            short         ssc_efeeder,
            short         ssc_eduplex,
            short         ssc_horizontal,
            string        ssc_tipodoc,
            short         ssc_twimgi,
            short          ssc_evarios
            )
        {
            // A zero srcds.Id means no source has been identified, so there is nothing to
            // transfer.
            if (this.srcds.Id == IntPtr.Zero)
                return new ArrayList();

            string __LINE__ = "Inicio";
            TwRC twrc;
            TwPendingXfers pxfr = new TwPendingXfers();
            IntPtr hbitmap = IntPtr.Zero;
            Bitmap bitmap = null;
            ArrayList bitmaps = new ArrayList();
            int no_blank = Convert.ToInt16(MyGlobals.ssc_noblank);
            int iconta_bitmap = 0;
            int iconta_reintenta_bitmap = 0;
            try
            {
                // When suser_cfg_evarios is "1", several scans are concatenated into one document.
                // Pages from earlier runs are kept as TEMP\TELMENO_n.bmp and put back at the front
                // of the list, and suser_cfg_ivarios counts them across calls.
                if (MyGlobals.suser_cfg_evarios == "1")
                {
                    // A negative count marks the start of a new concatenated document. Every old
                    // TELMENO_*.bmp is deleted and numbering restarts from 0.
                    if (MyGlobals.suser_cfg_ivarios<0)
                    {
                        DirectoryInfo d = new DirectoryInfo(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper());
                        foreach (FileInfo fifile in d.EnumerateFiles("TELMENO_*.bmp", System.IO.SearchOption.TopDirectoryOnly))
                        {
                            fifile.Delete();
                        }
                        MyGlobals.suser_cfg_ivarios = 0;
                    }
                    else {
                        // New pages continue the numbering. Example: ivarios 3 reloads TELMENO_1
                        // to TELMENO_3, and this run's first page is saved as TELMENO_4.
                        iconta_bitmap = MyGlobals.suser_cfg_ivarios;

                    }

                    // Concatenation relies on pages being files, so disk mode is forced for this
                    // and later calls.
                    MyGlobals.sw_BITMAP_tmp2disco = "1";

                    // CARGA DE IMAGENES VARIOS DOCUMENTOS ---------------------------------------
                    for (int id = 0; id < iconta_bitmap; id++)
                    {
                        // Paths are built with the same trimmed, upper-cased TEMP prefix used when
                        // saving, so the reloaded names match the saved ones.
                        String filenamebitmap = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper()
                        + "\\TELMENO_" + (id + 1) + ".bmp";

                        // Pages must be numbered without gaps. Any missing file cancels the
                        // concatenation, resets the count to -1 so the next run starts fresh, and
                        // returns an empty list.
                        if (File.Exists(filenamebitmap))
                        {
                            bitmaps.Add(filenamebitmap);
                        }
                        else
                        {
                            MessageBox.Show("***ERROR : Se ha producido un error al intentar concatenar diferentes digitalizaciones en un mismo documento.");
                            MyGlobals.suser_cfg_ivarios = -1;
                            return new ArrayList();
                        }

                    }
                } else {
                    iconta_bitmap = 0;
                }
                __LINE__ = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
                __LINE__ = "020";
                // Each pass handles exactly one image: native transfer, then EndXfer, then
                // conversion and storage. The loop repeats while EndXfer reports more pending
                // images.
                do
                {
                    __LINE__ = "100";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - bucle-do - Inicio");
                    Thread.Sleep(20);
                    ver_DSstatus("TransferPictures - " + __LINE__);
                    __LINE__ = "105";

                    // pxfr.Count is cleared so that a failed EndXfer cannot leave an old count
                    // that keeps the loop running.
                    pxfr.Count = 0;
                    hbitmap = IntPtr.Zero;
                    __LINE__ = "120";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
                    // A native transfer hands back a handle to the whole image in memory. XferDone
                    // is the only result treated as success.
                    twrc = Twain.DSixfer(this.appid, this.srcds, TwDG.Image, TwDAT.ImageNativeXfer, TwMSG.Get, ref hbitmap);
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - DSixfer : rc(" + twrc + "), - hbitmap(" + hbitmap + ")");
                    // Cancel, Failure or any other result closes the source and returns an empty
                    // list, so pages gathered earlier in this call are not returned.
                    if (twrc != TwRC.XferDone)
                    {
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - DSixfer : rc != TwRC.XferDone");
                        this.CloseSrc();
                        return new ArrayList();
                    }
                    __LINE__ = "121";

                    // A zero handle with XferDone is only traced and flagged in MyGlobals.test.
                    // The conversion retries below then run against it.
                    if (hbitmap == IntPtr.Zero)
                    {
                        __LINE__ = "122";
                        MyGlobals.test = "1";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - ***PEP-OJO*** hbitmap == IntPtr.Zero");
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - DSixfer : rc(" + twrc + "), - hbitmap(" + hbitmap + ")");
                    }
                    __LINE__ = "123";
                    ver_DSstatus("TransferPictures - " + __LINE__);

                    __LINE__ = "130";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - Va a DSpxfer");
                    // EndXfer has to follow every transfer before the source will deliver the next
                    // image. It writes the number of images still pending into pxfr.Count; -1
                    // stands for an unknown number.
                    twrc = Twain.DSpxfer(this.appid, this.srcds, TwDG.Control, TwDAT.PendingXfers, TwMSG.EndXfer, pxfr);
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - Vuelve de DSpxfer");
                    if (twrc != TwRC.Success)
                    {
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - DSpxfer : rc != TwRC.Success");
                        this.CloseSrc();
                        return new ArrayList();
                    }
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - DSpxfer :  pxfr.Count(" + pxfr.Count + "), pxfr.EOJ(" + pxfr.EOJ + ")");
                    __LINE__ = "131";
                    ver_DSstatus("TransferPictures - " + __LINE__);
                    // The count is copied to the global after every image, so an aborted
                    // concatenated run still knows how many TELMENO files exist.
                    iconta_bitmap++;
                    if (MyGlobals.suser_cfg_evarios == "1")
                        MyGlobals.suser_cfg_ivarios = iconta_bitmap;
                    __LINE__ = "140";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - BEFORE - TwainBitmapConvertor - hbitmap(" + hbitmap + ")");
                    int sw_bitmap = 1;
                    iconta_reintenta_bitmap = 0;
                    // Conversion is retried until it succeeds. Each failed attempt waits about one
                    // second with DoEvents around it, and the 60th failure ends the call.
                    do
                    {
                        iconta_reintenta_bitmap++;
                        __LINE__ = "141";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + "), iconta_reintenta_bitmap(" + iconta_reintenta_bitmap + ") - BEFORE - TwainBitmapConvertor - hbitmap(" + hbitmap + ")");
                        
                            try
                            {
                                bitmap = TwainBitmapConvertor.ToBitmap(hbitmap);
                                sw_bitmap = 0; //Salgo del reintentar
                            }
                            catch (Exception ex)
                            {
                                // After 60 failures, roughly a minute of waiting, the error is
                                // shown and an empty list returned. The source is left open and
                                // EndXfer has already run for this image.
                                if (iconta_reintenta_bitmap >= 60)
                                {
                                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "*PEP*** Error! TransferPictures() - w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + "), iconta_reintenta_bitmap(" + iconta_reintenta_bitmap + ") - bitmap = TwainBitmapConvertor.ToBitmap(hbitmap).");
                                    MessageBox.Show(ex.Message, "*ERROR:  - bitmap = TwainBitmapConvertor.ToBitmap(hbitmap) - w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + "), iconta_reintenta_bitmap(" + iconta_reintenta_bitmap + ").", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    return new ArrayList();
                                }
                                else
                                {
                                    MyGlobals.test = "1";

                                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                        , "ERROR:  - bitmap = TwainBitmapConvertor.ToBitmap(hbitmap) - ***PEP-REVISAR-PAGINA*** w_debug(" + __LINE__ + ") revisar -> img(" + iconta_bitmap + ")"
                                        + ", iconta_reintenta_bitmap(" + iconta_reintenta_bitmap + ") -> ex.Message(" + ex.Message + ")");

                                    // Message processing continues during the pause so the UI and
                                    // the source are not blocked.
                                    Application.DoEvents();
                                    Thread.Sleep(1000);
                                    ver_DSstatus("ERROR:  - bitmap = TwainBitmapConvertor.ToBitmap(hbitmap) -  - w_debug(" + __LINE__ + ")");
                                    Application.DoEvents();
                                }
                            }
 
                    } while (sw_bitmap == 1);
                    __LINE__ = "150";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - AFTER - TwainBitmapConvertor - hbitmap(" + hbitmap + ")");
                    __LINE__ = "160";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - AFTER - IsBlank - hbitmap(" + hbitmap + ")");
                    //-------------------------------------- CARGA DE IMAGENES -------------------------------------------
                    if (MyGlobals.sw_BITMAP_tmp2disco == "")
                    {
                        //(1)
                        bitmaps.Add(bitmap);
                    }
                    else
                    {
                        //(2)
                        try
                        {
                            // The file number is the running page number, continued from any
                            // reloaded pages.
                            String filenamebitmap = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process)
                            .Trim().ToUpper() + "\\TELMENO_" + iconta_bitmap + ".bmp";

                            // An old file with the same number is deleted first so Save writes a
                            // fresh file.
                            if (File.Exists(filenamebitmap))
                            {
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - File.Delete(" + filenamebitmap + "). va a");
                                File.Delete(filenamebitmap);
                            }

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - bitmap.Save(" + filenamebitmap + ", ImageFormat.Bmp). va a");
                            // In disk mode the Bitmap is disposed right after saving and the list
                            // keeps only the path, so memory use does not grow with page count.
                            bitmap.Save(filenamebitmap, ImageFormat.Bmp);
                            bitmaps.Add(filenamebitmap);
                            if (bitmap != null)
                                bitmap.Dispose();
                        }
                        catch (Exception ex)
                        {
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - bitmap.Save. Exception: " + ex.Message);
                            MessageBox.Show(ex.Message
                                , "Error! TransferPictures() - w_debug(" + __LINE__ + ")"
                                + " - iimg(" + iconta_bitmap + ") - bitmap.Save."
                                , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return new ArrayList();
                        }
                    }
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - bitmaps.Add. bitmaps.Count(" + bitmaps.Count + ")");
                    // This shows the running page count on the main form after each stored page.
                    Program.Form1.RefreshPageNo(bitmaps.Count, bitmaps.Count);
                    Thread.Sleep(20);

                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - pxfr.Count(" + pxfr.Count + ")");
                    __LINE__ = "340";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - Final do While - pxfr.Count(" + pxfr.Count + ")");
                }
                while (pxfr.Count != 0);
                __LINE__ = "400";

                ver_DSstatus("TransferPictures - " + __LINE__);

                __LINE__ = "401";
                // Reset discards anything still pending so the source can leave the transfer
                // state. A failure here is only logged and the pages already collected are still
                // returned.
                twrc = Twain.DSpxfer(this.appid, this.srcds, TwDG.Control, TwDAT.PendingXfers, TwMSG.Reset, pxfr);
                if (twrc != TwRC.Success)
                {
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - DSpxfer-Reset : rc != TwRC.Success");
                }
                else
                {
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - DSpxfer-Reset :  pxfr.Count(" + pxfr.Count + ")");
                }
                __LINE__ = "405";
                ver_DSstatus("TransferPictures - " + __LINE__);

                __LINE__ = "410";
                // Only in disk mode is the last Bitmap disposed here. In memory mode it is still
                // in the returned list and must stay usable.
                if (bitmap != null && MyGlobals.sw_BITMAP_tmp2disco != "")
                    bitmap.Dispose();
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap + ") - FINAL - bitmaps_in.Count(" + bitmaps.Count + ")");
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + __LINE__ + ")");
                MessageBox.Show(ex.Message, "Error! TransferPictures() - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return new ArrayList();
            }
            __LINE__ = "Final";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            return bitmaps;
        }

        /// <summary>
        /// The method walks the pages from TransferPictures_load, tests each for blankness and
        /// groups them into documents. Each document goes to Firmar. With isc_pagfac of 0 or less,
        /// blank sheets act as separators; otherwise every isc_pagfac sheets form a document. It
        /// returns false only when an exception escapes the loop.
        /// </summary>
        public bool TransferPictures(
            ArrayList bitmaps_in,
            short          isc_pagfac,
            short         ssc_efeeder, 
            short         ssc_eduplex, 
            short         ssc_horizontal,
            string        ssc_tipodoc,
            short         ssc_twimgi,
            short          ssc_evarios
            )
        {
            String __LINE__ = "Inicio";

            Bitmap bitmap = null;
            ArrayList bitmaps = new ArrayList();
            // A value of 1 means blank faces are dropped from the documents.
            int no_blank = Convert.ToInt16(MyGlobals.ssc_noblank);
            // A value of 1 means the next image starts a new sheet. In duplex mode it toggles so
            // images alternate front, back, front, back.
            int sw_hoja_completada;
            Boolean bis_cara_reverso_en_blanco,
                bis_cara_principal_en_blanco, 
                bis_imagen_en_blanco,
                bis_hoja_en_blanco,
                bis_no_hay_mas_imagenes;

            // iconta_pagfac counts the sheets in the current document, including a blank separator
            // sheet. iconta_bitmap_bucle counts processed images and is lowered when one is
            // removed. count_bitmaps_in detects the last input entry.
            int iconta_pagfac = 0;
            int iconta_bitmap_bucle = 0;
            int count_bitmaps_in = 0;

            try
            {
                __LINE__ = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
                sw_hoja_completada = 1;
                bis_cara_reverso_en_blanco = false;
                bis_cara_principal_en_blanco = false;
                bis_hoja_en_blanco = false;
                bis_no_hay_mas_imagenes = false;
                short iconta_firmar_imagenes = 0;
                __LINE__ = "020";
                // The entries are typed dynamic because the list can hold Bitmap objects or file
                // paths; the two type tests below handle each kind.
                foreach (dynamic entrada_bitmaps_in in bitmaps_in)
                {
                    count_bitmaps_in++;
                    // The blank flags belong to one sheet, so they are cleared only when a new
                    // sheet begins. A duplex back face still sees its front's flag.
                    if (sw_hoja_completada == 1)
                    {
                        bis_cara_reverso_en_blanco = false;
                        bis_cara_principal_en_blanco = false;
                        bis_hoja_en_blanco = false;
                    }
                    iconta_bitmap_bucle++;
                    // Every image is added to the working list before the blank test. Blank faces
                    // are then taken off the end with RemoveAt, so removals always hit the newest
                    // entry.
                    if (entrada_bitmaps_in is Bitmap)
                    {
                        bitmap = (Bitmap)entrada_bitmaps_in;
                        bitmaps.Add((Bitmap)entrada_bitmaps_in);
                    }
                    if (entrada_bitmaps_in is String)
                    {
                        bitmap = new Bitmap((String)entrada_bitmaps_in);
                        bitmaps.Add((String)entrada_bitmaps_in);
                    }
                    bis_imagen_en_blanco = false;
                    // IsBlank writes its verdict into the flag and leaves it false if its own
                    // check throws.
                    IsBlank(ref bis_imagen_en_blanco, ref bitmap, bitmaps.Count);
                    // A Bitmap loaded from a file is needed only for the blank test. The list
                    // keeps the path, and Firmar reloads the file later.
                    if (entrada_bitmaps_in is String)
                        bitmap.Dispose();

                    __LINE__ = "160";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - AFTER - IsBlank - count_bitmaps_in(" + count_bitmaps_in + ")");
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - bitmaps.Add. bitmaps.Count(" + bitmaps.Count + ")");
                    Program.Form1.RefreshPageNo(bitmaps.Count, bitmaps.Count);
                    Thread.Sleep(20);
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - bis_imagen_en_blanco(" + bis_imagen_en_blanco + ")");
                    // This marks the final image, so the last group is flushed even if its sheet
                    // or page count is incomplete.
                    if (count_bitmaps_in == bitmaps_in.Count)
                        bis_no_hay_mas_imagenes = true;
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - count_bitmaps_in(" + count_bitmaps_in + "), bis_no_hay_mas_imagenes(" + bis_no_hay_mas_imagenes + ")");

                    __LINE__ = "200";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ssc_eduplex(" + ssc_eduplex + ")");
                    // EDUPLEX*INI
                    if (ssc_eduplex == 1)
                    {
                        __LINE__ = "210";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ssc_eduplex(" + ssc_eduplex + ")");
                        // The first image of a duplex pair is the front face. Only the front
                        // increments the sheet count, so a duplex sheet counts once.
                        if (sw_hoja_completada == 1)
                        {
                            sw_hoja_completada = 0;
                            iconta_pagfac++;
                            __LINE__ = "211";
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + "), ipag(" + iconta_pagfac + ") - ssc_eduplex(" + ssc_eduplex + ") - sw_hoja_completada(" + sw_hoja_completada + ") - Cara Primcipal del Duplex *SUMA PAGINA*, bis_cara_principal_en_blanco(" + bis_cara_principal_en_blanco + ")");
                            bis_cara_principal_en_blanco = bis_imagen_en_blanco;
                            __LINE__ = "212";
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + "), ipag(" + iconta_pagfac + ") - ssc_eduplex(" + ssc_eduplex + ") - sw_hoja_completada(" + sw_hoja_completada + ") - Cara Primcipal del Duplex -  bis_cara_principal_en_blanco(" + bis_cara_principal_en_blanco + ")");
                            // With blank removal on, a blank front is dropped at once; the back
                            // face is judged on its own.
                            if (no_blank == 1 && bis_cara_principal_en_blanco)
                            {
                                bitmaps.RemoveAt(bitmaps.Count - 1);
                                __LINE__ = "213";
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + "), ipag(" + iconta_pagfac + ") - ssc_eduplex(" + ssc_eduplex + ") - sw_hoja_completada(" + sw_hoja_completada + ")  - Cara Primcipal del Duplex -  bitmaps.RemoveAt - AFTER - bitmaps.Count(" + bitmaps.Count + ")");
                                // In concatenation mode the counter drops with each removed page
                                // so suser_cfg_ivarios tracks the number of pages kept.
                                if (MyGlobals.suser_cfg_evarios == "1")
                                {
                                    iconta_bitmap_bucle--;
                                    MyGlobals.suser_cfg_ivarios = iconta_bitmap_bucle;
                                }
                                Program.Form1.RefreshPageNo(bitmaps.Count, bitmaps.Count);
                                Thread.Sleep(20);
                            }
                        }
                        else
                        {
                            // The second image completes the sheet, and its flag joins the front's
                            // flag for the whole-sheet test.
                            sw_hoja_completada = 1;
                            bis_cara_reverso_en_blanco = bis_imagen_en_blanco;
                            __LINE__ = "220";
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + "), ipag(" + iconta_pagfac + ") - ssc_eduplex(" + ssc_eduplex + ") - sw_hoja_completada(" + sw_hoja_completada + ") - Cara Reverso del Duplex -  bis_cara_reverso_en_blanco(" + bis_cara_reverso_en_blanco + ")");
                            if (no_blank == 1 && bis_cara_reverso_en_blanco)
                            {
                                __LINE__ = "221";
                                bitmaps.RemoveAt(bitmaps.Count - 1);
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + "), ipag(" + iconta_pagfac + ") - ssc_eduplex(" + ssc_eduplex + ") - sw_hoja_completada(" + sw_hoja_completada + ") - Cara Reverso del Duplex - bitmaps.RemoveAt - after - bitmaps.Count(" + bitmaps.Count + ")");
                                if (MyGlobals.suser_cfg_evarios == "1")
                                {
                                    iconta_bitmap_bucle--;
                                    MyGlobals.suser_cfg_ivarios = iconta_bitmap_bucle;
                                }
                                Program.Form1.RefreshPageNo(bitmaps.Count, bitmaps.Count);
                                Thread.Sleep(20);
                            }

                            __LINE__ = "220b";
                            // A sheet counts as blank only when both faces are blank; that sheet
                            // then closes the document in separator mode.
                            if (bis_cara_principal_en_blanco && bis_cara_reverso_en_blanco)
                            {
                                bis_hoja_en_blanco = true;
                                // With blank removal off and separator mode on, both faces of the
                                // blank sheet are still in the list, so both are removed here.
                                // With removal on they were already dropped one by one.
                                if ((no_blank != 1 && isc_pagfac <= 0) && MyGlobals.suser_cfg_evarios != "1")
                                {
                                    __LINE__ = "222";
                                    bitmaps.RemoveAt(bitmaps.Count - 1);
                                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ssc_eduplex(" + ssc_eduplex + ") - sw_hoja_completada(" + sw_hoja_completada + ") - Cara Reverso del Duplex - bitmaps.RemoveAt - after - bitmaps.Count(" + bitmaps.Count + ")");
                                    if (MyGlobals.suser_cfg_evarios == "1")
                                    {
                                        iconta_bitmap_bucle--;
                                        MyGlobals.suser_cfg_ivarios = iconta_bitmap_bucle;
                                    }

                                    __LINE__ = "223";
                                    bitmaps.RemoveAt(bitmaps.Count - 1);
                                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ssc_eduplex(" + ssc_eduplex + ") - sw_hoja_completada(" + sw_hoja_completada + ") - Cara Reverso del Duplex - bitmaps.RemoveAt - after - bitmaps.Count(" + bitmaps.Count + ")");
                                    if (MyGlobals.suser_cfg_evarios == "1")
                                    {
                                        iconta_bitmap_bucle--;
                                        MyGlobals.suser_cfg_ivarios = iconta_bitmap_bucle;
                                    }
                                    Program.Form1.RefreshPageNo(bitmaps.Count, bitmaps.Count);
                                    Thread.Sleep(20);
                                }
                            }

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + "), ipag(" + iconta_pagfac + ") - ssc_eduplex(" + ssc_eduplex + ") - sw_hoja_completada(" + sw_hoja_completada + ") - Cara Reverso del Duplex -  bis_hoja_en_blanco(" + bis_hoja_en_blanco + "), bis_cara_reverso_en_blanco(" + bis_cara_reverso_en_blanco + "), bis_cara_principal_en_blanco(" + bis_cara_principal_en_blanco + ")");
                        }
                    }
                    else
                    {
                        // In simplex mode each image is a full sheet, so the sheet count rises
                        // every time and sw_hoja_completada stays 1.
                        iconta_pagfac++;
                        __LINE__ = "230";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ssc_eduplex(" + ssc_eduplex + ") - NO_DUPLEX - Cara Primcipal hoja -  bis_imagen_en_blanco(" + bis_imagen_en_blanco + ")");

                        if (bis_imagen_en_blanco)
                        {
                            bis_hoja_en_blanco = true;
                            // A blank page is kept only when blank removal is off and a fixed page
                            // count is in use. In separator mode a blank page is always dropped.
                            if (!(no_blank != 1 && isc_pagfac > 0))
                            {
                                __LINE__ = "231";
                                bitmaps.RemoveAt(bitmaps.Count - 1);
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ssc_eduplex(" + ssc_eduplex + ") - NO_DUPLEX - Cara Primcipal hoja - bitmaps.RemoveAt - after - bitmaps.Count(" + bitmaps.Count + ")");
                                if (MyGlobals.suser_cfg_evarios == "1")
                                {
                                    iconta_bitmap_bucle--;
                                    MyGlobals.suser_cfg_ivarios = iconta_bitmap_bucle;
                                }

                                Program.Form1.RefreshPageNo(bitmaps.Count, bitmaps.Count);
                                Thread.Sleep(20);
                            }
                        }
                        __LINE__ = "232";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ssc_eduplex(" + ssc_eduplex + ") - NO_DUPLEX - Cara Primcipal hoja - SUMA PAGINA -  ipag(" + iconta_pagfac + "), bis_hoja_en_blanco(" + bis_hoja_en_blanco + ")");
                    }
                    //EDUPLEX*FIN

                    __LINE__ = "300";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac + ") - *OJO* - MIRA SI TRATA - ssc_eduplex(" + ssc_eduplex + ") - sw_hoja_completada(" + sw_hoja_completada + "), iimg(" + iconta_bitmap_bucle + "), ipag(" + iconta_pagfac + ")");
                    // Grouping is decided only at sheet boundaries or at the last image, never
                    // between the two faces of a duplex sheet, unless the input ends early.
                    if (sw_hoja_completada == 1 || bis_no_hay_mas_imagenes)
                    {
                        __LINE__ = "310";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac + "), isc_pagfac(" + isc_pagfac + ")");

                        // Separator mode applies when isc_pagfac is 0 or less and concatenation is
                        // off: a blank sheet or the end of input closes the current document.
                        if (isc_pagfac <= 0 && MyGlobals.suser_cfg_evarios != "1")
                        {
                            __LINE__ = "311";
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac + ")"
                                + ", bis_hoja_en_blanco(" + bis_hoja_en_blanco + "), bis_no_hay_mas_imagenes(" + bis_no_hay_mas_imagenes + ")"
                                );

                            if (bis_hoja_en_blanco || bis_no_hay_mas_imagenes)
                            {
                                __LINE__ = "312";
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                    , "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac + ") - ¿ Mira si va a Firmar*a* ? -> bitmaps.Count(" + bitmaps.Count + ")"
                                    + ", bis_hoja_en_blanco(" + bis_hoja_en_blanco + "), bis_no_hay_mas_imagenes(" + bis_no_hay_mas_imagenes + ")"
                                    );

                                // The blank separator sheet is itself counted in iconta_pagfac. A
                                // blank sheet therefore needs more than 1 counted sheet to close a
                                // real document, and a non-blank end needs at least 1. Example:
                                // blank, blank, page gives counts 1, 1, 1, and only the last
                                // closes a document.
                                if (bitmaps.Count > 0 && (
                                    (bis_hoja_en_blanco && iconta_pagfac > 1) || (!bis_hoja_en_blanco && iconta_pagfac > 0)
                                    ))
                                {
                                    __LINE__ = "313";
                                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac + ") - Firmar*a* - BEFORE");

                                    // Firmar writes the PDFs from the list and also disposes every
                                    // in-memory Bitmap in it.
                                    Firmar(ref bitmaps, ssc_horizontal
                                    , ssc_tipodoc
                                    );

                                    __LINE__ = "314";
                                    Program.Form1.RefreshFacNo(1);
                                    Thread.Sleep(20);

                                    __LINE__ = "315";
                                    iconta_firmar_imagenes++;
                                }

                                __LINE__ = "316";
                                // In memory mode the list holds Bitmaps, which are disposed before
                                // clearing. In disk mode it holds only paths, so nothing is
                                // disposed.
                                if (MyGlobals.sw_BITMAP_tmp2disco == "")
                                {
                                    foreach (dynamic entrada_bitmaps in bitmaps)
                                    {
                                        Bitmap bitmaps2del = (Bitmap)entrada_bitmaps;
                                        __LINE__ = "330";

                                        if (bitmaps2del != null)
                                            bitmaps2del.Dispose();
                                    }
                                }
                                __LINE__ = "317";
                                bitmaps.Clear();

                                Program.Form1.RefreshPageNo(0, 0);
                                Thread.Sleep(20);
                                // The group is cleared even when Firmar was skipped, so a lone
                                // blank separator does not carry into the next document.
                                iconta_pagfac = 0;

                                __LINE__ = "318";
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                    , "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac
                                    + ") - ¿ Firmar*a* - AFTER ? - bitmaps.Clear() - bitmaps.Count(" + bitmaps.Count + ")");
                            }
                        }
                        else
                        {
                            __LINE__ = "320";
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac + ")"
                                + ", bis_no_hay_mas_imagenes(" + bis_no_hay_mas_imagenes + "), ipag(" + iconta_pagfac + "), isc_pagfac(" + isc_pagfac + ")"
                                );
                            // Fixed-count mode closes a document after isc_pagfac sheets or at the
                            // last image. Example: isc_pagfac 2 in simplex closes after images 2,
                            // 4 and so on. In concatenation mode only the last image closes the
                            // group.
                            if (bis_no_hay_mas_imagenes
                                || (iconta_pagfac >= isc_pagfac && MyGlobals.suser_cfg_evarios != "1")
                                )
                            {
                                __LINE__ = "321";
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                    , "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac + ") - ¿ Mira si va a Firmar*b* ? -> bitmaps.Count(" + bitmaps.Count + ")"
                                    + ", bis_hoja_en_blanco(" + bis_hoja_en_blanco + "), bis_no_hay_mas_imagenes(" + bis_no_hay_mas_imagenes + ")"
                                    );

                                if (bitmaps.Count > 0 && (
                                     (bis_hoja_en_blanco && iconta_pagfac > 1) || (!bis_hoja_en_blanco && iconta_pagfac > 0)
                                     ))
                                {
                                    __LINE__ = "322";
                                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                        , "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac + ") - Firmar*b* - BEFORE");

                                    // In concatenation mode the user decides at the end of each
                                    // scan. Yes keeps the TELMENO files and the count for the next
                                    // scan; No writes the PDFs now.
                                    if (MyGlobals.suser_cfg_evarios == "1")
                                    {
                                        __LINE__ = "323";
                                        Program.Form1.RefreshFacNo(1);
                                        Thread.Sleep(20);

                                        DialogResult dialogResult = MessageBox.Show("¿ Desea seguir concatenando nuevas digitalizaciones en el mismo documento ?"
                                            , "Concatenar en un mismo documento(" + MyGlobals.suser_cfg_ivarios + ")"
                                            , MessageBoxButtons.YesNo);
                                        // After signing, the count is set to -1 so the next
                                        // TransferPictures_load deletes the old files and starts a
                                        // new document.
                                        if (dialogResult == DialogResult.No)
                                        {
                                            Firmar(ref bitmaps, ssc_horizontal
                                            , ssc_tipodoc
                                            );

                                            MyGlobals.suser_cfg_ivarios = -1;
                                        }

                                    }
                                    else
                                    {
                                        Firmar(ref bitmaps, ssc_horizontal
                                        , ssc_tipodoc
                                        );
                                        __LINE__ = "323";
                                        Program.Form1.RefreshFacNo(1);
                                        Thread.Sleep(20);
                                    }

                                    iconta_firmar_imagenes++;
                                }
                                // In both modes the working list is cleared afterwards. Only the
                                // files on disk carry pages over to a later concatenated scan.
                                __LINE__ = "324";
                                if (MyGlobals.sw_BITMAP_tmp2disco == "")
                                {
                                    foreach (dynamic entrada_bitmaps in bitmaps)
                                    {
                                        Bitmap bitmaps2del = (Bitmap)entrada_bitmaps;
                                        __LINE__ = "325";

                                        if (bitmaps2del != null)
                                            bitmaps2del.Dispose();
                                    }
                                }
                                __LINE__ = "326";
                                bitmaps.Clear();
                                __LINE__ = "327";
                                Program.Form1.RefreshPageNo(0, 0);
                                Thread.Sleep(20);
                                iconta_pagfac = 0;

                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                    , "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - ipag(" + iconta_pagfac
                                    + ") - ¿ Firmar*b* - AFTER ? - bitmaps.Clear() - bitmaps.Count(" + bitmaps.Count + ")");
                            }
                            __LINE__ = "328";
                        }

                        __LINE__ = "330";
                    }
                    __LINE__ = "340";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - Final do While - count_bitmaps_in(" + count_bitmaps_in + ")");
                }
                __LINE__ = "410";
                // This disposes the last Bitmap handled in the loop.
                if (bitmap != null)
                    bitmap.Dispose();
                __LINE__ = "411";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - iimg(" + iconta_bitmap_bucle + ") - FINAL - bitmaps.Clear() - BEFORE - bitmaps.Count(" + bitmaps.Count + ")");
                
                // This disposes whatever remains in the list when the loop ends without a closing
                // condition. It applies only in memory mode, for the same reason as inside the
                // loop.
                if (MyGlobals.sw_BITMAP_tmp2disco == "")
                {
                    foreach (dynamic entrada_bitmaps in bitmaps)
                    {
                        Bitmap bitmaps2del = (Bitmap)entrada_bitmaps;
                        __LINE__ = "412";

                        if (bitmaps2del != null)
                            bitmaps2del.Dispose();
                    }
                }
                __LINE__ = "413";
                bitmaps.Clear();
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ") - FINAL - bitmaps.Clear() - AFTER - bitmaps.Count(" + bitmaps.Count + ")");
                __LINE__ = "414";
                Program.Form1.RefreshPageNo(0, 0);
                Thread.Sleep(20);
                __LINE__ = "415";
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + __LINE__ + ")");
                MessageBox.Show(ex.Message, "Error! TransferPictures() - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // An exception ends the whole batch: later pages are not grouped, and pages
                // already signed stay written.
                return false;
            }
            __LINE__ = "Final";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            return true;

        }

        /// <summary>
        /// This queries the source's condition code and writes its name and numeric value to the
        /// trace, followed by a fixed legend of codes. It returns false only when the status call
        /// itself fails. Callers use it only for logging and ignore the result.
        /// </summary>
        public Boolean ver_DSstatus(string w_debug)
        {
            TwRC rc;
            TwStatus ts = new TwStatus();
            rc = DSstatus(appid, srcds, TwDG.Control, TwDAT.Status, TwMSG.Get, ts);
            if (rc != TwRC.Success)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + w_debug + ") -rc(" + rc + ") != TwRC.Success");
                
                return false;
            }
            // Enum.GetName gives null for a code outside TwCC, so only the numeric value in
            // brackets is meaningful then.
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                ,"w_debug(" + w_debug + "): "
                + "ts.ConditionCode(" + Enum.GetName(typeof(TwCC), ts.ConditionCode) + ")(" + ts.ConditionCode + ") | "
                + "Success(0x0000), Bummer(0x0001), LowMemory(0x0002), NoDS(0x0003), MaxConnections(0x0004), OperationError(0x0005), "
                + "BadCap(0x0006), BadProtocol(0x0009), BadValue(0x000a), SeqError(0x000b), BadDest(0x000c), CapUnsupported(0x000d), "
                + "CapBadOperation(0x000e), CapSeqError(0x000f), Denied(0x0010), FileExists(0x0011), FileNotFound(0x0012), NotEmpty(0x0013), "
                + "PaperJam(0x0014), PaperDoubleFeed(0x0015), FileWriteError(0x0016), CheckDeviceOnline(0x0017)"
            );
            return true;
        }

        /// <summary>
        /// The method builds up to two PDFs from one group of pages, each Bitmap or BMP path
        /// becoming one page. The OCR copy is always JPEG, and the second copy uses a configurable
        /// format and can be certificate-signed. Each PDF is written under a fixed TEMP name and
        /// then moved to its final name, which may be uploaded. Errors are only shown and traced,
        /// and the method never returns false. It disposes every Bitmap in the list.
        /// </summary>
        public Boolean Firmar(ref System.Collections.ArrayList bitmaps, short ssc_horizontal
            , string ssc_tipodoc
            )
        {
            string __LINE__ = "Inicio";
            string strFilePdf_socr = "";

            System.Drawing.Image          imgwrk1;
            System.Drawing.Imaging.ImageCodecInfo codec;
            System.Drawing.Imaging.EncoderParameters parameters;
            MemoryStream mswrk_socr, mswrk_sign;
            System.IO.FileStream fs_socr = null, fs_sign = null;
            System.Drawing.Bitmap         myBitmap;
            float pic_w, pic_h;

            X509Certificate2 objCert = null;

            System.Drawing.Imaging.ImageFormat format_sign;
            String mt_sign;
            long il_sign_compress, il_sign_depth, il_sign_quality;
            float dpi_sign;

            String strFilePdf_sign = "";
            MemoryStream mswrk_pdf_sign;
            String strRes_0 = "";
            String strFilePdf_base = "";

            System.Drawing.Imaging.ImageFormat format_socr;
            String mt_socr;
            long il_socr_compress, il_socr_depth, il_socr_quality;
            float dpi_socr;

            Bitmap Bitmap_wrk1 = null;
            Bitmap Bitmap_wrk2 = null;

            int iconta_bitmap = 0;

            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            __LINE__ = "0050";
            // The user name is upper-cased with underscores turned into '#' and used as a per-user
            // subfolder under each local output path. It stays empty when USERNAME is unset, and
            // then no subfolder is used.
            String reference_security = "";

            if (Environment.GetEnvironmentVariable("USERNAME", EnvironmentVariableTarget.Process) != null)
            {
                reference_security = Environment.GetEnvironmentVariable("USERNAME", EnvironmentVariableTarget.Process).Trim().ToUpper();
                reference_security = reference_security.Trim().ToUpper().Replace("_", "#");
            }

            __LINE__ = "0060";
            // Both PDFs share this base: session id plus a timestamp down to ten-thousandths of a
            // second. When the global horizontal flag is "1", the rotation is added between "_~R"
            // and "~".
            strFilePdf_base = MyGlobals.sid + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_ffff");
            if (MyGlobals.ssc_horizontal == "1")
                strFilePdf_base = strFilePdf_base + "_~R" + MyGlobals.ssc_rotation + "~";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | MyGlobals.socr(" + MyGlobals.socr + ")");
            // The OCR copy is made only when OCR is switched on and a path is configured.
            if (MyGlobals.socr == "1" && MyGlobals.socr_path != "")
            {
                // The OCR copy is always JPEG. Quality comes from socr_ijpg and the colour depth
                // from socr_pixelt; 8 for gray, 1 for black and white, 24 otherwise.
                mt_socr = "image/jpeg";
                il_socr_compress = 6;
                il_socr_quality = Convert.ToInt16(MyGlobals.socr_ijpg);
                switch (MyGlobals.socr_pixelt)
                {
                    case "Gray Color":
                        il_socr_depth = 8;
                        break;
                    case "Black & White Color":
                        il_socr_depth = 1;
                        break;
                    default:
                        il_socr_depth = 24;
                        break;
                }
                dpi_socr = Convert.ToInt16(MyGlobals.socr_dpi);
                // These four keywords mean the file is uploaded rather than stored in a folder.
                // The PDF then goes to TEMP and is sent after it is written.
                if (MyGlobals.socr_path == "HTTP" 
                    || MyGlobals.socr_path == "HTTPS"
                    || MyGlobals.socr_path == "FTP"
                    || MyGlobals.socr_path == "FTPS"
                    )
                {
                    strFilePdf_socr = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process)
                        + "\\OCR_" + strFilePdf_base + ".pdf";
                }
                else
                {
                    strFilePdf_socr = MyGlobals.socr_path
                    + "\\OCR_" + strFilePdf_base + ".pdf";

                    // If creating the per-user folder fails, the error is shown and
                    // strFilePdf_socr keeps the path without the subfolder.
                    if (reference_security.Length > 0)
                    {
                        string w_path = "";
                        try
                        {
                            w_path = MyGlobals.socr_path + "\\" + reference_security;
                            if (!System.IO.Directory.Exists(w_path))
                            {
                                System.IO.Directory.CreateDirectory(w_path);
                            }
                            strFilePdf_socr = w_path + "\\OCR_" + strFilePdf_base + ".pdf";
                        }
                        catch (Exception ex)
                        {
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , " | Error | " + ex.Message
                                + " | Directory.Exists(" + w_path + ") | strFilePdf_ocr(" + strFilePdf_socr + ")");
                            MessageBox.Show(ex.Message, "Error! Firmar(1)", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                }
                // Any file already at the final name is deleted first, because File.Move cannot
                // replace an existing target.
                if (File.Exists(strFilePdf_socr))
                    File.Delete(strFilePdf_socr);

                // The document is written under this fixed TEMP name and moved to the final name
                // only after Close, so a half-written PDF never appears under the final name.
                String strFilePdf_run = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process)
                        + "\\hzenbevik_ocr.pdf";
                if (File.Exists(strFilePdf_run))
                    File.Delete(strFilePdf_run);

                try
                {
                    // Title, author, creator, subject and keywords are set before any page is
                    // added. The keywords record the OCR resolution.
                    Document pdfDoc_socr = new Document();
                    PdfWriter pdfWriter_socr = PdfWriter.GetInstance(pdfDoc_socr
                        , fs_socr = new System.IO.FileStream(strFilePdf_run, System.IO.FileMode.OpenOrCreate));
                    pdfDoc_socr.Open();
                    pdfDoc_socr.AddTitle(MyGlobals.sh_refid);
                    pdfDoc_socr.AddAuthor(MyGlobals.sh_version);
                    pdfDoc_socr.AddCreator(MyGlobals.sh_version);
                    pdfDoc_socr.AddSubject("Producto Homologado por RENTALIN HISPANIA S.L.");
                    pdfDoc_socr.AddKeywords("Copia no firmada para otros trabajos auxiliares. Resolución de la imagen " + dpi_socr.ToString() + " ppp");
                    iconta_bitmap = 0;
                    Program.Form1.Refresh_lFacLabel(iconta_bitmap);
                    // Each entry becomes one PDF page. Paths are loaded into a new Bitmap, and
                    // Bitmap entries are used directly.
                    foreach (dynamic entrada_bitmaps in bitmaps)
                    {
                        iconta_bitmap++;
                        Program.Form1.Refresh_lFacLabel(iconta_bitmap);
                        Thread.Sleep(20);
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | iconta(" + iconta_bitmap + ")");

                        if (entrada_bitmaps is Bitmap)
                        {
                            Bitmap_wrk1 = (Bitmap)entrada_bitmaps;
                        }
                        if (entrada_bitmaps is String)
                        {
                            Bitmap_wrk1 = new Bitmap((String)entrada_bitmaps);
                        }
                        __LINE__ = "0110";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                            , " | ocr | antes | codec = GetEncoderInfo(" + mt_socr + ")");
                        // GetEncoderInfo finds the encoder by MIME type. If it returns null the
                        // page is skipped and the PDF ends up with fewer pages.
                        codec = GetEncoderInfo(mt_socr);

                        if (codec != null)
                        {
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , " | ocr | Dpi_ocr(" + dpi_socr + ")"
                                + ", wbitmap_ocr.HorizontalResolution(" + Bitmap_wrk1.HorizontalResolution + ")"
                                );
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , " | ocr | Dpi_ocr(" + dpi_socr + ")"
                                + ", wbitmap_ocr.VerticalResolution(" + Bitmap_wrk1.VerticalResolution + ")"
                                );

                            float dpi_w = dpi_socr - Bitmap_wrk1.HorizontalResolution;
                            float dpi_h = dpi_socr - Bitmap_wrk1.VerticalResolution;
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | Dpi_dif_W(" + dpi_w + "), Dpi_dif_H(" + dpi_h + ")");

                            // The pixel size is rescaled to the target resolution. Example: 2480
                            // px wide at 300 dpi with dpi_socr 200 gives 1653.3, which
                            // Convert.ToInt16 rounds to 1653. A result above 32767 throws, and the
                            // catch below reports it.
                            pic_w = Bitmap_wrk1.Width * dpi_socr / Bitmap_wrk1.HorizontalResolution;
                            pic_h = Bitmap_wrk1.Height * dpi_socr / Bitmap_wrk1.VerticalResolution;
                            
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | myBitmap = new Bitmap(wbitmap_ocr, Convert.ToInt16(w), Convert.ToInt16(h))");

                            // The new Bitmap copies the source scaled to the computed size, so the
                            // saved image really has the target pixel count and not just a changed
                            // dpi tag.
                            myBitmap = new Bitmap(Bitmap_wrk1, Convert.ToInt16(pic_w), Convert.ToInt16(pic_h));
                            myBitmap.SetResolution(dpi_socr, dpi_socr);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | parameters = new EncoderParameters(3)");
                            // Compression, quality and colour depth go to the encoder together.
                            // Each EncoderParameter and the set are disposed after the page is
                            // added.
                            parameters = new EncoderParameters(3);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | parameters.Param[0] | CompressionValue_ocr(" + il_socr_compress + ")");
                            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, il_socr_compress);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | parameters.Param[1] | QualityValue_ocr(" + il_socr_quality + ")");
                            parameters.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, il_socr_quality);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | parameters.Param[2] | QualityValue_ocr(" + il_socr_depth + ")");
                            parameters.Param[2] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, il_socr_depth);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | Bitmap bmap_ocr = new Bitmap(myBitmap)");

                            Bitmap bmap_ocr = new Bitmap(myBitmap);
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | mswrk_ocr = new MemoryStream()");

                            mswrk_socr = new MemoryStream();
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , " | ocr | antes | bmap_ocr.SetResolution(" + dpi_socr + ", " + dpi_socr + ")");

                            bmap_ocr.SetResolution(dpi_socr, dpi_socr);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | bmap_ocr.Save(mswrk_ocr, codec, parameters)");

                            // Encoding into memory and reading it back as an Image gives
                            // iTextSharp a compressed JPEG, so the PDF holds JPEG data rather than
                            // raw pixels.
                            bmap_ocr.Save(mswrk_socr, codec, parameters);
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | bmap_ocr.Dispose()");

                            bmap_ocr.Dispose();
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | antes | imgwrk1 = System.Drawing.Image.FromStream(mswrk_ocr)");

                            imgwrk1 = System.Drawing.Image.FromStream(mswrk_socr);
                            if (myBitmap != null)
                                myBitmap.Dispose();

                            format_socr = imgwrk1.RawFormat;

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , " | ocr | antes | pic_ocr = iTextSharp.text.Image.GetInstance(imgwrk1, format_ocr)");

                            // RawFormat of the reloaded image tells iTextSharp which format to
                            // embed.
                            iTextSharp.text.Image pic_ocr = iTextSharp.text.Image.GetInstance(imgwrk1, format_socr);
                            pic_ocr.Alignment = Element.ALIGN_LEFT;

                            pdfDoc_socr.SetMargins(0, 0, 0, 0);
                            pic_ocr.Alignment = Element.ALIGN_LEFT;
                            // The page size is in points, 72 per inch. Example: 1653 px at 200 dpi
                            // gives 1653 / 200 × 72 ≈ 595 pt, about an A4 width.
                            pic_w = (pic_ocr.Width / pic_ocr.DpiX) * 72;
                            pic_h = (pic_ocr.Height / pic_ocr.DpiY) * 72;
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | ssc_horizontal(" + ssc_horizontal + ")" );
                            if (ssc_horizontal == 1)
                            {
                                // For a quarter or three-quarter turn the page's width and height
                                // swap so the rotated image still fits. Other angles keep the
                                // unrotated page size.
                                if (Convert.ToInt16(MyGlobals.ssc_rotation) == 90
                                    || Convert.ToInt16(MyGlobals.ssc_rotation) == 270
                                    ) {
                                    pic_w = (pic_ocr.Height / pic_ocr.DpiY) * 72;
                                    pic_h = (pic_ocr.Width / pic_ocr.DpiX) * 72;
                                }
                                pic_ocr.RotationDegrees = Convert.ToInt16(MyGlobals.ssc_rotation);
                                pic_ocr.Rotate();
                            }
                            // Scaling to 72 / DpiX percent draws the image at its physical size.
                            // Example: 200 dpi gives 36%, so 1653 px fill 595 pt.
                            pic_ocr.ScalePercent(72f / pic_ocr.DpiX * 100);
                            iTextSharp.text.Rectangle rec_ocr = new iTextSharp.text.Rectangle(pic_w, pic_h);

                            // The page size must be set before NewPage, because iTextSharp applies
                            // it to the page that NewPage starts.
                            pdfDoc_socr.SetPageSize(rec_ocr);

                            pdfDoc_socr.SetMargins(0, 0, 0, 0);
                            pdfDoc_socr.NewPage();
                            pdfDoc_socr.Add(pic_ocr);

                            if (rec_ocr != null)
                                rec_ocr = null;
                            if (pic_ocr != null)
                                pic_ocr = null;

                            if (imgwrk1 != null)
                                imgwrk1.Dispose();
                            if (mswrk_socr != null)
                                mswrk_socr.Dispose();
                            if (parameters.Param[0] != null)
                                parameters.Param[0].Dispose();
                            if (parameters.Param[1] != null)
                                parameters.Param[1].Dispose();
                            if (parameters.Param[2] != null)
                                parameters.Param[2].Dispose();
                            if (parameters != null)
                                parameters.Dispose();
                        }
                        // A page loaded from a file is always disposed here. An in-memory Bitmap
                        // is disposed only if the signed copy won't be made, because that pass
                        // still has to read it.
                        if (Bitmap_wrk1 != null 
                            && ((entrada_bitmaps is String)
                            || !(MyGlobals.ssign == "1" && MyGlobals.ssign_path != ""))
                            ) {
                            Bitmap_wrk1.Dispose();
                        }
                    }
                    // Close finishes the PDF in the TEMP run file. The writer and document are
                    // disposed afterwards.
                    pdfDoc_socr.Close();
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr | return.pdfDoc_ocr.Close()");

                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | ocr. Dispose");
                    if (pdfWriter_socr != null)
                        pdfWriter_socr.Dispose();
                    __LINE__ = "1103";
                    if (pdfDoc_socr != null)
                        pdfDoc_socr.Dispose();
                    //FILEPDF-TMP-2-FILE-PDF*INI
                    __LINE__ = "1104";
                    // The move happens only if the run file exists, so a failed write leaves the
                    // final name absent.
                    if (File.Exists(strFilePdf_run))
                    {
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | go | File.Move(" + strFilePdf_run + ", " + strFilePdf_socr + ")");
                        __LINE__ = "1105";
                        if (File.Exists(strFilePdf_socr)) File.Delete(strFilePdf_socr);
                        __LINE__ = "1106";
                        File.Move(strFilePdf_run, strFilePdf_socr);
                        __LINE__ = "1107";
                        // For the keyword paths the moved file is uploaded with the document type.
                        // The label values 888 and 999 mark the start and end of the upload on the
                        // form.
                        if (MyGlobals.socr_path == "HTTP"  
                            || MyGlobals.socr_path == "HTTPS"
                            || MyGlobals.socr_path == "FTP"
                            || MyGlobals.socr_path == "FTPS"
                            )
                        {
                            __LINE__ = "1107";
                            HTTP_ZENBEVIK objHTTP_ZENBEVIK = new HTTP_ZENBEVIK();
                            Program.Form1.Refresh_lFacLabel(888);
                            __LINE__ = "1108";
                            strRes_0 = objHTTP_ZENBEVIK.FPBL_Enviar1_DOCU_WEB(strFilePdf_socr, ssc_tipodoc, strRes_0, "");
                            __LINE__ = "1109";
                            Program.Form1.Refresh_lFacLabel(999);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | ex.Message(" + ex.Message + ")");
                    MessageBox.Show("Form1.cs(Firmar)" + ex.Message, "Error! Firmar(2) - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    if (fs_socr != null)
                        fs_socr.Close();
                }
            }
            //FILEPDF-TMP-2-FILE-PDF*FIN
            __LINE__ = "1110";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | MyGlobals.ssign(" + MyGlobals.ssign + ")"
                + ", MyGlobals.ssign_path(" + MyGlobals.ssign_path + ")");
            // The second copy is made only when signing is enabled and a path is configured. It is
            // built even when the OCR copy failed.
            if (MyGlobals.ssign == "1" && MyGlobals.ssign_path != "")
            {
                // Short format names map to MIME types. Any other value is passed to
                // GetEncoderInfo unchanged, and if no encoder matches, the pages are left out.
                mt_sign = MyGlobals.ssign_ifmt;
                if (MyGlobals.ssign_ifmt == "JPG")
                    mt_sign = "image/jpeg";
                if (MyGlobals.ssign_ifmt == "JPEG")
                    mt_sign = "image/jpeg";
                if (MyGlobals.ssign_ifmt == "TIF")
                    mt_sign = "image/tiff";
                if (MyGlobals.ssign_ifmt == "GIF")
                    mt_sign = "image/gif";
                il_sign_compress = 6;
                // LZW picks compression 2 instead of 6. Both are GDI+ encoder compression values,
                // and 2 is LZW.
                if (MyGlobals.ssign_itif == "LZW")
                    il_sign_compress = 2;
                il_sign_quality = Convert.ToInt16(MyGlobals.ssign_ijpg);
                switch (MyGlobals.ssign_pixelt)
                {
                    case "Gray Color":
                        il_sign_depth = 8;
                        break;
                    case "Black & White Color":
                        il_sign_depth = 1;
                        break;
                    default:
                        il_sign_depth = 24;
                        break;
                }
                dpi_sign = Convert.ToInt16(MyGlobals.ssign_dpi);
                // TIFF output overrides the configured settings: LZW, 8-bit depth, quality 100 and
                // 200 dpi. The per-page repeat below re-applies all of them except the dpi.
                if (mt_sign == "image/tiff")
                {
                    mt_sign = "image/tiff";
                    il_sign_compress = 2;
                    il_sign_depth = 8;
                    il_sign_quality = 100;
                    dpi_sign = 200;
                }

                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | MyGlobals.ssign_path(" + MyGlobals.ssign_path + ")");
                if (MyGlobals.ssign_path == "HTTP" 
                    || MyGlobals.ssign_path == "HTTPS"
                    || MyGlobals.ssign_path == "FTP"
                    || MyGlobals.ssign_path == "FTPS"
                    )
                {
                    strFilePdf_sign = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process)
                        + "\\SIG_" + strFilePdf_base + ".pdf";
                }
                else {
                    strFilePdf_sign = MyGlobals.ssign_path
                        + "\\SIG_" + strFilePdf_base + ".pdf";

                    if (reference_security.Length > 0)
                    {
                        string w_path = "";
                        try
                        {
                             w_path = MyGlobals.ssign_path + "\\" + reference_security;
                            if (!System.IO.Directory.Exists(w_path))
                            {
                                System.IO.Directory.CreateDirectory(w_path);
                            }
                            strFilePdf_sign = w_path + "\\SIG_" + strFilePdf_base + ".pdf";
                        }
                        catch (Exception ex)
                        {
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , " | Error | " + ex.Message
                                + " | Directory.Exists(" + w_path + ") | strFilePdf_sign(" + strFilePdf_sign + ")");
                            MessageBox.Show(ex.Message, "Error! Firmar(3)", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }

                }

                if (File.Exists(strFilePdf_sign))
                    File.Delete(strFilePdf_sign);

                String strFilePdf_run = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process)
                        + "\\hzenbevik_sign.pdf";
                if (File.Exists(strFilePdf_run))
                    File.Delete(strFilePdf_run);

                try
                {
                    // With a certificate the PDF is written to memory first, and PDF.SignHashed
                    // later produces the file at the run path. Without one the PDF goes straight
                    // to the run file.
                    mswrk_pdf_sign = new MemoryStream();
                    Document pdfDoc_sign;
                    PdfWriter pdfWriter_sign;
                    if (MyGlobals.ssign_certi == "1")
                    {
                        pdfDoc_sign = new Document();
                        pdfWriter_sign = PdfWriter.GetInstance(pdfDoc_sign, mswrk_pdf_sign);
                    }
                    else
                    {
                        pdfDoc_sign = new Document();
                        pdfWriter_sign = PdfWriter.GetInstance(pdfDoc_sign
                            , fs_sign = new System.IO.FileStream(strFilePdf_run, System.IO.FileMode.OpenOrCreate));
                    }
                    pdfDoc_sign.Open();
                    pdfDoc_sign.AddAuthor(MyGlobals.sh_version);
                    pdfDoc_sign.AddCreator(MyGlobals.sh_version);
                    pdfDoc_sign.AddSubject("Producto Homologado por RENTALIN HISPANIA S.L.");
                    pdfDoc_sign.AddKeywords(MyGlobals.sh_refid);

                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | foreach (object obj in bitmaps)");

                    iconta_bitmap = 0;
                    Program.Form1.Refresh_lFacLabel(iconta_bitmap);

                    // This loop mirrors the OCR loop, with the signing format, quality, depth and
                    // dpi in place of the OCR ones.
                    foreach (dynamic entrada_bitmaps in bitmaps)
                    {
                        iconta_bitmap++;
                        Program.Form1.Refresh_lFacLabel(iconta_bitmap);
                        Thread.Sleep(20);

                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | iconta(" + iconta_bitmap + ")");
                        if (entrada_bitmaps is Bitmap)
                        {
                            Bitmap_wrk2 = (Bitmap)entrada_bitmaps;
                        }
                        if (entrada_bitmaps is String)
                        {
                            Bitmap_wrk2 = new Bitmap((String)entrada_bitmaps);
                        }
                        if (mt_sign == "image/tiff")
                        {
                            mt_sign = "image/tiff";
                            il_sign_compress = 2;
                            il_sign_depth = 8;
                            il_sign_quality = 100;
                        }

                        __LINE__ = "0110";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                            , " | sign | antes | codec = GetEncoderInfo(" + mt_sign + ")");
                        // A null codec skips the page, the same as in the OCR loop.
                        codec = GetEncoderInfo(mt_sign);
                        if (codec != null)
                        {
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , " | sign | Dpi_sign(" + dpi_sign + ")"
                                + ", wbitmap_sign.HorizontalResolution(" + Bitmap_wrk2.HorizontalResolution + ")"
                                );
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , " | sign | Dpi_sign(" + dpi_sign + ")"
                                + ", wbitmap_sign.VerticalResolution(" + Bitmap_wrk2.VerticalResolution + ")"
                                );
                            float dpi_w = dpi_sign - Bitmap_wrk2.HorizontalResolution;
                            float dpi_h = dpi_sign - Bitmap_wrk2.VerticalResolution;
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | Dpi_dif_W(" + dpi_w + "), Dpi_dif_H(" + dpi_h + ")");
                            
                            // This uses the same rescale-to-target-dpi step as the OCR copy; the
                            // TIFF override fixes the target at 200 dpi.
                            pic_w = Bitmap_wrk2.Width * dpi_sign / Bitmap_wrk2.HorizontalResolution;
                            pic_h = Bitmap_wrk2.Height * dpi_sign / Bitmap_wrk2.VerticalResolution;
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name
                                , " | sign | antes | myBitmap = new Bitmap(wbitmap_sign, " + Convert.ToInt16(pic_w) + "," + Convert.ToInt16(pic_h) + ")");

                            myBitmap = new Bitmap(Bitmap_wrk2, Convert.ToInt16(pic_w), Convert.ToInt16(pic_h)); 
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | myBitmap.SetResolution(" + dpi_sign + "," + dpi_sign + ")");

                            myBitmap.SetResolution(dpi_sign, dpi_sign);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | EncoderParameters(3)");
                            parameters = new EncoderParameters(3);
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | parameters.Param[0] | CompressionValue_sign(" + il_sign_compress + ")");
                            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, il_sign_compress);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | parameters.Param[1] | QualityValue_sign(" + il_sign_quality + ")");
                            parameters.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, il_sign_quality);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | parameters.Param[2] | ColorDepthValue_sign(" + il_sign_depth + ")");
                            parameters.Param[2] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, il_sign_depth);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | Bitmap bmap_sign = new Bitmap(myBitmap)");

                            Bitmap bmap_sign = new Bitmap(myBitmap);
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | mswrk_sign = new MemoryStream()");

                            mswrk_sign = new MemoryStream();
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | bmap_sign.SetResolution(" + dpi_sign + ", " + dpi_sign + ")");

                            bmap_sign.SetResolution(dpi_sign, dpi_sign);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | bmap_sign.Save(mswrk_sign, codec, parameters)");

                            bmap_sign.Save(mswrk_sign, codec, parameters);
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | bmap_sign.Dispose()");

                            bmap_sign.Dispose();
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | imgwrk1 = System.Drawing.Image.FromStream(mswrk_sign)");

                            imgwrk1 = System.Drawing.Image.FromStream(mswrk_sign);
                            if (myBitmap != null)
                                myBitmap.Dispose();

                            format_sign = imgwrk1.RawFormat;

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | pic_sign = iTextSharp.text.Image.GetInstance(imgwrk1, format_sign)");

                            iTextSharp.text.Image pic_sign = iTextSharp.text.Image.GetInstance(imgwrk1, format_sign);
                            pic_sign.Alignment = Element.ALIGN_LEFT;

                            pdfDoc_sign.SetMargins(0, 0, 0, 0);

                            pic_sign.Alignment = Element.ALIGN_LEFT;
                            pic_w = (pic_sign.Width / pic_sign.DpiX) * 72;
                            pic_h = (pic_sign.Height / pic_sign.DpiY) * 72;
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | ssc_horizontal(" + ssc_horizontal + ")");
                            if (ssc_horizontal == 1)
                            {
                                if (Convert.ToInt16(MyGlobals.ssc_rotation) == 90
                                    || Convert.ToInt16(MyGlobals.ssc_rotation) == 270
                                    )
                                {
                                    pic_w = (pic_sign.Height / pic_sign.DpiY) * 72;
                                    pic_h = (pic_sign.Width / pic_sign.DpiX) * 72;
                                }
                                pic_sign.RotationDegrees = Convert.ToInt16(MyGlobals.ssc_rotation);
                                pic_sign.Rotate();
                            }
                            pic_sign.ScalePercent(72f / pic_sign.DpiX * 100);
                            iTextSharp.text.Rectangle rec_sign = new iTextSharp.text.Rectangle(pic_w, pic_h);
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | pdfDoc_sign.SetPageSize(rec_sign)");

                            pdfDoc_sign.SetPageSize(rec_sign);

                            pdfDoc_sign.SetMargins(0, 0, 0, 0);
                            pdfDoc_sign.NewPage();
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | pdfDoc_sign.Add(pic_sign)");

                            pdfDoc_sign.Add(pic_sign);
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | Dispose() ...");
                            if (rec_sign != null)
                                rec_sign = null;
                            if (pic_sign != null)
                                pic_sign = null;

                            if (imgwrk1 != null)
                                imgwrk1.Dispose();
                            if (mswrk_sign != null)
                                mswrk_sign.Dispose();
                            if (parameters.Param[0] != null)
                                parameters.Param[0].Dispose();
                            if (parameters.Param[1] != null)
                                parameters.Param[1].Dispose();
                            if (parameters.Param[2] != null)
                                parameters.Param[2].Dispose();
                            if (parameters != null)
                                parameters.Dispose();
                        }
                        // This is the last use of each page. In-memory Bitmaps from the list are
                        // disposed here, so they are gone once the signing pass ends.
                        if (Bitmap_wrk2 != null)
                            Bitmap_wrk2.Dispose();

                    }
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | antes | pdfDoc_sign.Close()");

                    pdfDoc_sign.Close();
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | despues | pdfDoc_sign.Close()");
                    // Signing happens only after Close, since the complete PDF in mswrk_pdf_sign
                    // is the input to PDF.SignHashed.
                    if (MyGlobals.ssign_certi == "1")
                    {
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | objCert | Ini | MyGlobals.spfx(" + MyGlobals.spfx + ")");
                        objCert = null;
                        // If the certificate file does not exist, objCert stays null. No signed
                        // file is made and only a message is shown.
                        if (File.Exists(MyGlobals.spfx))
                        {
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | objCert | go.X509Certificate2 | MyGlobals.spfx(" + MyGlobals.spfx + ")");

                            // The certificate file is opened with the password held in the global
                            // settings. A wrong password throws, and the catch below reports it.
                            objCert = new X509Certificate2(MyGlobals.spfx, MyGlobals.spfx_key);
                            
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign | objCert | return.X509Certificate2 | MyGlobals.spfx(" + MyGlobals.spfx + ")");

                        }
                        __LINE__ = "1010";
                        if (objCert == null)
                        {
                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | sign | No posee certificados personal con clave privada");
                            MessageBox.Show("No posee certificados personal con clave privada");
                        }
                        else
                        {
                            __LINE__ = "1020";
                            String src = "";

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | objCert | go. PDF.SignHashed");

                            // PDF.SignHashed receives the unsigned PDF stream, the run path and
                            // the certificate. It reports problems through src, and an empty src
                            // is treated as success.
                            PDF.SignHashed(mswrk_pdf_sign, strFilePdf_run, objCert, "Pruebas", "Mataro", false, ref src);

                            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | objCert | return. PDF.SignHashed | src(" + src + ")");

                            if (src != "")
                            {
                                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | objCert | src(" + src + ")");
                                MessageBox.Show("Form1.cs(Firmar), PDF.SignHashed -> src->" + src, "Error! Firmar(4) - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            }
                        }
                    }
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | sign. Dispose");
                    if (pdfWriter_sign != null)
                        pdfWriter_sign.Dispose();
                    __LINE__ = "1103";
                    if (pdfDoc_sign != null)
                        pdfDoc_sign.Dispose();
                    __LINE__ = "1104";
                    if (mswrk_pdf_sign != null)
                        mswrk_pdf_sign.Dispose();
                    __LINE__ = "1105";
                    if (objCert != null)
                        objCert = null;
                    //FILEPDF-TMP-2-FILE-PDF*INI
                    __LINE__ = "1106";
                    // The move and upload run only if the run file was produced. That covers the
                    // unsigned path and a certificate signing that wrote its output.
                    if (File.Exists(strFilePdf_run))
                    {
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | go | File.Move(" + strFilePdf_run + ", " + strFilePdf_sign + ")");
                        File.Move(strFilePdf_run, strFilePdf_sign);
                        // Unlike the OCR upload, this passes the certificate flag to the upload
                        // call.
                        if (MyGlobals.ssign_path == "HTTP" 
                            || MyGlobals.ssign_path == "HTTPS"
                            || MyGlobals.ssign_path == "FTP"
                            || MyGlobals.ssign_path == "FTPS"
                            )
                        {
                            HTTP_ZENBEVIK objHTTP_ZENBEVIK = new HTTP_ZENBEVIK();
                            strRes_0 = objHTTP_ZENBEVIK.FPBL_Enviar1_DOCU_WEB(strFilePdf_sign, ssc_tipodoc, strRes_0, MyGlobals.ssign_certi);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | ex.Message(" + ex.Message + ")");
                    MessageBox.Show("Form1.cs(Firmar)" + ex.Message, "Error! Firmar(5) - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    if (fs_sign != null)
                        fs_sign.Close();
                }
            }
            // This final cleanup runs whether or not either copy was made. It disposes every
            // in-memory page in the list, which callers then only clear.
            __LINE__ = "1110";
            if (Bitmap_wrk1 != null)
                Bitmap_wrk1.Dispose();
            if (Bitmap_wrk2 != null)
                Bitmap_wrk2.Dispose();
            foreach (dynamic entrada_bitmaps in bitmaps)
            {
                Thread.Sleep(20);
                if (entrada_bitmaps is Bitmap)
                {
                    Bitmap_wrk1 = (Bitmap)entrada_bitmaps;
                    if (Bitmap_wrk1 != null)
                        Bitmap_wrk1.Dispose();
                    Bitmap_wrk2 = (Bitmap)entrada_bitmaps;
                    if (Bitmap_wrk2 != null)
                        Bitmap_wrk2.Dispose();
                }
                if (entrada_bitmaps is String)
                {
                    Bitmap_wrk1 = new Bitmap((String)entrada_bitmaps);
                    if (Bitmap_wrk1 != null)
                        Bitmap_wrk1.Dispose();
                    Bitmap_wrk2 = new Bitmap((String)entrada_bitmaps);
                    if (Bitmap_wrk2 != null)
                        Bitmap_wrk2.Dispose();
                }
            }
            __LINE__ = "Final";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            // This is the only return; errors from both copies are only traced and shown in
            // message boxes.
            return true;
        }

        /// <summary>
        /// This helper writes the given bitmap to TEMP as HPEP_ORI.jpg, HPEP_j8.JPG and
        /// HPEP_t8.tif. The last two use the given compression and quality with colour depth forced
        /// to 8, and message boxes appear between steps. It returns the same bitmap unchanged, and
        /// errors in the encoding block are only shown.
        /// </summary>
        public static System.Drawing.Bitmap trata_img_sign(System.Drawing.Bitmap bmap_original
            , float Dpi, long CompressionValue, long ColorDepthValue, long QualityValue)
        {
            bmap_original.Save(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper() + "\\HPEP_ORI.jpg");
            System.Drawing.Imaging.ImageCodecInfo codec = GetEncoderInfo("image/tiff");
            if (codec != null)
            {
                try
                {
                    MessageBox.Show("image/jpeg-8", "trata_img_sign"
                        , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    codec = GetEncoderInfo("image/jpeg");
                    ColorDepthValue = 8;
                    System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(3);
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, CompressionValue);
                    parameters.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, QualityValue);
                    parameters.Param[2] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, ColorDepthValue);
                    bmap_original.Save(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper() + "\\HPEP_j8.JPG"
                        , codec, parameters);
                    MemoryStream mswrk_sign = new MemoryStream();
                    bmap_original.Save(mswrk_sign, codec, parameters);
                    System.Drawing.Image imgwrk1 = System.Drawing.Image.FromStream(mswrk_sign);
                    MessageBox.Show("image/tiff-8", "trata_img_sign"
                        , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    codec = GetEncoderInfo("image/tiff");
                    System.Drawing.Bitmap myBitmap = new System.Drawing.Bitmap(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper() + "\\HPEP_j8.JPG");
                    myBitmap.SetResolution(200, 200);
                    System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(3);
                    parameters2.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, CompressionValue);
                    parameters2.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, QualityValue);
                    parameters2.Param[2] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, ColorDepthValue);
                    mswrk_sign = new MemoryStream();
                    bmap_original.Save(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper() + "\\HPEP_t8.tif"
                        , codec, parameters2);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("trata_img_sign - " + ex.Message, "trata_img_sign"
                        , MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            MessageBox.Show("FFF", "trata_img_sign"
                , MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return bmap_original;
        }

        /// <summary>
        /// This does a linear search of the installed GDI+ encoders with a case-insensitive MIME
        /// type match. It returns null when none matches, and callers then skip the page.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();

            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType.ToLower() == mimeType.ToLower())
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// The host window calls this for each message. It returns Not when no source is identified
        /// or when the source says the message is not its own; otherwise it returns the command the
        /// source signalled.
        /// </summary>
        public TwainCommand PassMessage(ref System.Windows.Forms.Message m)
        {
            int message = 0;
            TwRC twrc;
            if (this.srcds.Id == IntPtr.Zero)
                return TwainCommand.Not;
            // The cursor position is read first because it belongs to the message currently being
            // processed.
            message = GetMessagePos();
            this.winmsg.hwnd = m.HWnd;
            this.winmsg.message = m.Msg;
            this.winmsg.wParam = m.WParam;
            this.winmsg.lParam = m.LParam;
            this.winmsg.time = GetMessageTime();
            // Casting to short keeps the sign of each 16-bit half, so positions left of or above
            // the primary screen stay negative.
            this.winmsg.x = (short)message;
            this.winmsg.y = (short)(message >> 16);

            // The message is copied into the buffer from the constructor. fDeleteOld is false
            // because WINMSG holds no pointers that need freeing.
            Marshal.StructureToPtr(this.winmsg, this.evtmsg.EventPtr, false);

            // Message is cleared so a source that writes nothing leads to Null rather than the
            // previous command.
            this.evtmsg.Message = 0;
            twrc = Twain.DSevent(this.appid, this.srcds, TwDG.Control, TwDAT.Event, TwMSG.ProcessEvent, ref this.evtmsg);
            if (twrc == TwRC.NotDSEvent)
                return TwainCommand.Not;
            // The source reply codes 257 to 260 map in order to TransferReady, CloseRequest,
            // CloseOk and DeviceEvent; any other value gives Null.
            if (this.evtmsg.Message == 257)
                return TwainCommand.TransferReady;
            if (this.evtmsg.Message == 258)
                return TwainCommand.CloseRequest;
            if (this.evtmsg.Message == 259)
                return TwainCommand.CloseOk;
            if (this.evtmsg.Message == 260)
                return TwainCommand.DeviceEvent;
            return TwainCommand.Null;
        }
        /// <summary>
        /// CloseSrc disables the source and then closes it, tracing both result codes without
        /// acting on them. It does not clear srcds.Id, so later checks still see a source identity.
        /// Exceptions are shown and swallowed.
        /// </summary>
        public void CloseSrc()
        {
            TwRC twrc;
            string __LINE__ = "Inicio";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");
            try
            {

                __LINE__ = "100";
                // With a zero Id the source was never identified and both calls are skipped.
                if (this.srcds.Id != IntPtr.Zero)
                {
                    __LINE__ = "110";

                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");
                    TwUserInterface twUI = new TwUserInterface();
                    __LINE__ = "120";

                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");
                    // DisableDS comes before CloseDS because TWAIN only closes a source that is no
                    // longer enabled.
                    twrc = Twain.DSuserif(this.appid, this.srcds, TwDG.Control, TwDAT.UserInterface, TwMSG.DisableDS, twUI);
                    __LINE__ = "130";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");
                    if (twrc == TwRC.Success)
                        __LINE__ = "131";
                    else
                        __LINE__ = "132";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "appid.Id(" + this.appid.Id + "), srcds.Id(" + this.srcds.Id + ")");
                    __LINE__ = "133";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");

                    // CloseDS goes to the manager, so the destination argument is zero and srcds
                    // is the data.
                    twrc = Twain.DSMident(this.appid, IntPtr.Zero, TwDG.Control, TwDAT.Identity, TwMSG.CloseDS, this.srcds);
                    __LINE__ = "140";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");
                    if (twrc == TwRC.Success)
                        __LINE__ = "141";
                    else
                        __LINE__ = "142";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");

                    __LINE__ = "145";
                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");
                }
                __LINE__ = "149";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");

            } catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + __LINE__ + ")");
                MessageBox.Show(ex.Message, "Error! CloseSrc() - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            __LINE__ = "Final";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " w_debug(" + __LINE__ + ")");

        }

        /// <summary>
        /// Finish closes the source, then the manager, and then marks the manager as closed. The
        /// next Select or Acquire therefore calls Init again. Exceptions are shown and swallowed.
        /// </summary>
        public void Finish()
        {
            TwRC twrc;
            string __LINE__ = "Finish";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            try {
                __LINE__ = "100";
                CloseSrc();
                __LINE__ = "110";
                if (this.appid.Id != IntPtr.Zero)
                {
                    __LINE__ = "120";
                    // CloseDSM runs only when the manager is open, and it passes the same parent
                    // window that opened it.
                    twrc = Twain.DSMparent(this.appid, IntPtr.Zero, TwDG.Control, TwDAT.Parent, TwMSG.CloseDSM, ref this.hwnd);
                }

                __LINE__ = "130";
                // appid.Id is zeroed even when CloseDSM fails, so the class always treats the
                // manager as closed after Finish.
                this.appid.Id = IntPtr.Zero;
                __LINE__ = "200";
            } catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + __LINE__ + ")");
                MessageBox.Show(ex.Message, "Error! Finish() - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            __LINE__ = "Final";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
        }

        /// <summary>
        /// This returns the display's bit depth: bits per pixel times colour planes. Example: 32
        /// and 1 give 32.
        /// </summary>
        public static int ScreenBitDepth
        {
            get
            {
                IntPtr screenDC = CreateDC("DISPLAY", null, null, IntPtr.Zero);
                int bitDepth = GetDeviceCaps(screenDC, 12/*BITSPIXEL*/);
                bitDepth *= GetDeviceCaps(screenDC, 14/*PLANES*/);
                DeleteDC(screenDC);
                return bitDepth;
            }
        }

        /// <summary>
        /// IsBlank sets bIsBlank when the page's measured deviation is below the threshold in
        /// MyGlobals.ssc_idblank. It stores the measured value as text in
        /// MyGlobals.ssc_idblank_ult. The bitmap goes by ref but is not replaced. On an exception
        /// bIsBlank keeps its incoming value.
        /// </summary>
        public void IsBlank(ref Boolean bIsBlank, ref Bitmap bitmap, int i)
        {
            string __LINE__ = "Inicio";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
            try
            {
                __LINE__ = "010";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Inicio | i(" + i + ")");
                __LINE__ = "020";
                double stdDev = GetStdDev(ref bitmap, i);
                __LINE__ = "030";
                MyGlobals.ssc_idblank_ult = Convert.ToString(stdDev);
                // Any deviation strictly below the threshold counts as blank. A threshold of 0
                // therefore never marks a page blank.
                bIsBlank = (stdDev < Convert.ToInt32(MyGlobals.ssc_idblank)) ? true : false;

                __LINE__ = "040";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "Final |  i(" + i + ")"
                    + ", bIsBlank(" + bIsBlank + ")"
                    + ", MyGlobals.ssc_idblank(" + MyGlobals.ssc_idblank + ")"
                    + ", stdDev(" + stdDev + ")");
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Error | " + ex.Message + " | w_debug(" + __LINE__ + ")");
                MessageBox.Show(ex.Message, "Error! IsBlank - w_debug(" + __LINE__ + ")", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            __LINE__ = "Final";
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "w_debug(" + __LINE__ + ")");
        }

        /// <summary>
        /// GetStdDev measures the pixel spread inside the page area and ignores edges, where
        /// borders and shadows would skew a page. The integer i is used only in trace and debug
        /// file names. On any exception it returns the threshold plus one, so a page that cannot be
        /// measured is never treated as blank.
        /// </summary>
        unsafe public static double GetStdDev(ref Bitmap a, int i)
        {
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | Inicio |  i(" + i + ")");
            // find number of pixels that could be ink
            double sum = 0,
            sum2 = 0;

            int count = 0;
            double mean, diff, stdDev = 0;

            try {
                // A 15 mm margin is cut from every side, and the measured height stops at 297 mm.
                // Both use the vertical dpi.
                float recorte_mm = 15;
                float recorte_x_mm = 15;

                float pic_h_mm = 297;

                float recorte_dpi = a.VerticalResolution;

                // Example at 200 dpi: 15 mm becomes round(118.1) = 118 px and 297 mm becomes
                // round(2338.6) = 2339 px.
                float pX = mmToPixel(recorte_mm, recorte_dpi);
                float pY = mmToPixel(recorte_x_mm, recorte_dpi);
                float pH_max = mmToPixel(pic_h_mm, recorte_dpi);

                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Rectangle-10 | " 
                    + "dpi(" + recorte_dpi + ")"
                    + ", pX(" + pX + ")"
                    + ", pY(" + pY + ")"
                    + ", pH_max(" + pH_max + ")"
                    );

                // If the image is narrower than both margins together, the horizontal margin is
                // dropped instead of giving a negative width.
                if (a.Width - (2 * pX) < 0) pX = 0;
                float pW = a.Width - (2 * pX);
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Rectangle-30 | pW(" + pW + "), a.Width(" + a.Width + "), pX(" + pX);

                float pH_aux;
                // Long scans are measured only over their first 297 mm. Example: 1654 × 3000 px at
                // 200 dpi gives pH_aux 2339 and, after margins, pH 2103.
                if (a.Height > pH_max)
                    pH_aux = pH_max; 
                else 
                    pH_aux = a.Height;
                if (pH_aux - (2 * pY) < 0) pY = 0;
                float pH = pH_aux - (2 * pY);
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Rectangle-40 | pH(" + pH + "), a.Height(" + a.Height + "), pH_max("+ pH_max + "), pH_aux("+ pH_aux + "), pY(" + pY + ")");

                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Rectangle-50"
                + " | System.Drawing.Rectangle | pX(" + pX + "), pY(" + pY + "). pW(" + pW + "), pH(" + pH + ")");

                // Convert.ToInt16 rounds each float and throws above 32767, which sends very large
                // images to the catch.
                System.Drawing.Rectangle section = new System.Drawing.Rectangle(
                    Convert.ToInt16(pX),
                    Convert.ToInt16(pY),
                    Convert.ToInt16(pW),
                    Convert.ToInt16(pH));

                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Rectangle-60"
                    + " | go new Bitmap b | section.Width(" + section.Width + "), section.Height(" + section.Height + ")");

                // Drawing the section into a new 24-bit RGB bitmap gives the loop a fixed
                // 3-bytes-per-pixel layout whatever the scanner's pixel format.
                Bitmap b = new Bitmap(section.Width, section.Height, PixelFormat.Format24bppRgb);
                b.SetResolution(a.HorizontalResolution, a.VerticalResolution);
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Rectangle-70 | go Graphics g");
                Graphics g = Graphics.FromImage(b);
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Rectangle-80 | go g.DrawImage");

                // The section is copied from the source position to the origin, so b holds just
                // the cropped area.
                g.DrawImage(a, 0, 0, section, GraphicsUnit.Pixel);
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Rectangle-80 | return g.DrawImage");

                // When MyGlobals.test is "2", the full and cropped images are saved to TEMP by
                // page number. A failing save is ignored.
                if (MyGlobals.test == "2")
                {
                    try
                    {
                        a.Save(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper() + "\\scan_blank_a_" + i + ".bmp", ImageFormat.Bmp);
                        b.Save(Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Process).Trim().ToUpper() + "\\scan_blank_b_" + i + ".bmp", ImageFormat.Bmp);
                    }
                    catch (Exception)
                    {   }
                }

                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Mira si BLANK");
                // The pixels are locked read-only and walked with an unsafe pointer. This method
                // needs the project to allow unsafe code.
                BitmapData data = b.LockBits(
                    new System.Drawing.Rectangle(0, 0, b.Width, b.Height),
                    ImageLockMode.ReadOnly,
                    b.PixelFormat);
                // Rows are padded to a multiple of four bytes, so each row ends by skipping this
                // gap. Example: width 1418 gives 4254 data bytes, a 4256-byte stride and an offset
                // of 2.
                int nOffset = data.Stride - b.Width * 3;
                IntPtr ptr = data.Scan0;

                byte* p = (byte*)(void*)ptr;
                for (int y = 0; y < b.Height; ++y)
                {
                    for (int x = 0; x < b.Width; ++x)
                    {

                        count++;
                        // In 24-bit RGB memory each pixel is stored blue, green, red.
                        byte blue = *p;
                        byte green = *(p + 1);
                        byte red = *(p + 2);
                        // Each pixel becomes the integer 0xRRGGBB, so red carries 65536 times the
                        // weight of blue. Pure white is 16777215.
                        int val = Color.FromArgb(0, red, green, blue).ToArgb();
                        
                        sum += val;
                        // Each pixel's deviation is measured from the mean of the pixels read so
                        // far, not from the mean of the whole region. stdDev is updated after
                        // every pixel. Example: an all-white region gives val equal to the mean
                        // each time, so the result is 0.
                        mean = sum / count;
                        diff = Math.Pow(val - mean, 2);
                        sum2 += diff;

                        stdDev = Math.Sqrt(sum2 / count);

                        p += 3;

                    }
                    p += nOffset;
                }
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | stdDev(" + stdDev + ")"
                            + ", b.Height(" + b.Height + ")"
                            + ",  b.Width(" + b.Width + ")"
                            + ", count(" + count + ")"
                            );

                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | go Dispose()");

                b.UnlockBits(data);
                g.Dispose();
                b.Dispose();
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " (IsBlank) | i(" + i + ") | Final | stdDev(" + stdDev + ")");

            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " Error | (IsBlank) | i(" + i + ") | ex.Message(" + ex.Message + ")");
                // On an exception the result is the threshold plus one, so IsBlank's comparison is
                // false and the page is kept.
                stdDev = Convert.ToInt32(MyGlobals.ssc_idblank) + 1;
            }
            return stdDev;

        }

        /// <summary>
        /// This converts millimetres to whole pixels at the given dpi. Math.Round rounds exact
        /// halves to the even neighbour. Example: 15 mm at 300 dpi gives 177.17, so 177.
        /// </summary>
        public static int mmToPixel(float mm, float dpi)
        {
            return (int)Math.Round((mm / 25.4) * dpi);
        }
    }
}
