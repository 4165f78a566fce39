/*
 * Static entry Form1 uses for the WIA scanner: one WiaWrapper does the work.
 */
using System;
using System.Collections;

namespace WindowsFormsApplication1
{
    public static class WIAScanner
    {
        /// <summary>
        /// One shared instance, so the DeviceID chosen by select() stays in place for later scans
        /// and name lookups.
        /// </summary>
        private static WiaWrapper wia = new WiaWrapper();

        public static string XDeviceID
        {
            get { return wia.DeviceID; }
        }

        public static void select()
        {
            wia.SelectScanner();
        }

        /// <summary>
        /// Returns the "Name" property of the device whose ID matches the selected one, or an empty
        /// string when no device matches or it has no Name.
        /// </summary>
        public static string get_deviceName()
        {
            foreach (WIA.DeviceInfo info in new WIA.DeviceManager().DeviceInfos)
            {
                if (info.DeviceID == wia.DeviceID)
                {
                    foreach (WIA.Property p in info.Properties)
                    {
                        if (p.Name == "Name") return p.Value.ToString();
                    }
                }
            }
            return "";
        }

        public static ArrayList Scan(bool feeder, bool duplex)
        {
            // A non-numeric ssc_dpi throws FormatException here, while a null ssc_dpi gives 0.
            wia.DPI = Convert.ToInt16(MyGlobals.ssc_dpi);
            // Passes feeder and duplex on as 0 or 1; the other arguments are fixed.
            return wia.Scan_hwia_new(Program.Form1, 0, (short)(feeder ? 1 : 0), (short)(duplex ? 1 : 0), 0, "", 0, 0);
        }
    }
}
