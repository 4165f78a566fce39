/*
 * WiaWrapper's page size and the WIA properties it sets before a transfer (property ids from the
 * WIA documentation).
 */
using WIA;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Page size in inches; zero means the full size of the scanner.
    /// </summary>
    public struct PageSize
    {
        /// <summary>
        /// Width and Height are in inches; when either one is zero, no extent is set.
        /// </summary>
        public double Width;
        public double Height;

        public PageSize(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    public partial class WiaWrapper
    {
        private const int WIA_DPS_DOCUMENT_HANDLING_SELECT = 3088;
        private const int WIA_DPS_PAGES = 3096;
        private const int WIA_IPS_XRES = 6147;
        private const int WIA_IPS_YRES = 6148;
        private const int WIA_IPS_XEXTENT = 6151;
        private const int WIA_IPS_YEXTENT = 6152;
        /// <summary>
        /// These are bit flags that can be combined: feeder and duplex together give 1|4 = 5, and
        /// flatbed with duplex gives 2|4 = 6.
        /// </summary>
        private const int FEEDER = 1;
        private const int FLATBED = 2;
        private const int DUPLEX = 4;

        /// <summary>
        /// Sets every property with that id. An id the device lacks is ignored silently, with no
        /// error.
        /// </summary>
        private static void SetProperty(Properties properties, int id, object value)
        {
            foreach (Property p in properties)
            {
                if (p.PropertyID == id) p.Value = value;
            }
        }

        private void SetupADF(Device wia, bool adf, bool duplex)
        {
            int handling = adf ? FEEDER : FLATBED;
            if (duplex) handling |= DUPLEX;
            SetProperty(wia.Properties, WIA_DPS_DOCUMENT_HANDLING_SELECT, handling);
            // Asks for one page per transfer.
            SetProperty(wia.Properties, WIA_DPS_PAGES, 1);
        }

        private void SetupPageSize(Device wia, Item item, int pages)
        {
            SetProperty(item.Properties, WIA_IPS_XRES, DPI);
            SetProperty(item.Properties, WIA_IPS_YRES, DPI);
            if (pageSize.Width != 0 && pageSize.Height != 0)
            {
                // The extent is the size in inches times DPI, cut to an integer: 8.5 × 300 gives
                // 2550, and 8.27 × 150 = 1240.5 gives 1240.
                SetProperty(item.Properties, WIA_IPS_XEXTENT, (int)(pageSize.Width * DPI));
                SetProperty(item.Properties, WIA_IPS_YEXTENT, (int)(pageSize.Height * DPI));
            }
        }
    }
}
