// Stand-in for the Windows WIA automation library (COM "Microsoft Windows Image Acquisition Library v2.0",
// Interop.WIA), which has no Linux build. Only the members TELMENO calls. Its one device is a virtual scanner
// whose pages are the image files (bmp, png, jpg, jpeg, gif, tif, tiff) of the folder named by the environment
// variable TELMENO_SCAN_PAGES, served in name order as BMP bytes. Without that folder there is no device.
// The page queue is re-read at each DeviceInfo.Connect(), so each scan serves the whole folder. Device property
// 3087 (document handling status) is FEED_READY (1) while pages remain, else 0; 3088 (select) defaults to FEEDER (1).
// ShowTransfer serves the next page whatever 3088 says and throws when no page is left.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace WIA
{
    public enum WiaDeviceType { UnspecifiedDeviceType = 0 }

    public class Property
    {
        public Property(int id, string name, object value) { PropertyID = id; Name = name; Value = value; }
        public int PropertyID { get; }
        public string Name { get; }
        public object Value { get; set; }
    }

    public class Properties : List<Property>
    {
        internal Property Find(int id) => this.First(p => p.PropertyID == id);
    }

    public class Vector
    {
        public Vector(byte[] data) { BinaryData = data; }
        public object BinaryData { get; }
    }

    public class ImageFile
    {
        public ImageFile(byte[] data) { FileData = new Vector(data); }
        public Vector FileData { get; }
    }

    public class Item
    {
        internal Item(Device device) { Device = device; }
        internal Device Device { get; }
        public Properties Properties { get; } = new Properties {
            new Property(6147, "Horizontal Resolution", 0), new Property(6148, "Vertical Resolution", 0),
            new Property(6149, "Horizontal Start Position", 0), new Property(6150, "Vertical Start Position", 0),
            new Property(6151, "Horizontal Extent", 0), new Property(6152, "Vertical Extent", 0) };
    }

    public class Items
    {
        readonly Item[] list;
        internal Items(params Item[] items) { list = items; }
        public Item this[int index] => list[index - 1];
    }

    public class Device
    {
        readonly Queue<string> pages;

        internal Device(DeviceInfo info, IEnumerable<string> files)
        {
            DeviceID = info.DeviceID;
            pages = new Queue<string>(files);
            Properties = new Properties { info.Properties.Find(2), info.Properties.Find(7),
                new Property(3087, "Document Handling Status", 0), new Property(3088, "Document Handling Select", 1),
                new Property(3096, "Pages", 0) };
            Items = new Items(new Item(this));
            UpdateStatus();
        }

        public string DeviceID { get; }
        public Properties Properties { get; }
        public Items Items { get; }

        void UpdateStatus() => Properties.Find(3087).Value = pages.Count > 0 ? 1 : 0;

        internal byte[] NextPage(Item item)
        {
            if (pages.Count == 0) throw new Exception("WIA: no more pages in the feeder");
            string file = pages.Dequeue();
            UpdateStatus();
            float dpiX = Convert.ToSingle(item.Properties.Find(6147).Value), dpiY = Convert.ToSingle(item.Properties.Find(6148).Value);
            using (var bitmap = new Bitmap(file))
            using (var stream = new MemoryStream())
            {
                if (dpiX > 0) bitmap.SetResolution(dpiX, dpiY > 0 ? dpiY : dpiX);
                bitmap.Save(stream, ImageFormat.Bmp);
                return stream.ToArray();
            }
        }
    }

    public class DeviceInfo
    {
        static readonly string[] extensions = { ".bmp", ".png", ".jpg", ".jpeg", ".gif", ".tif", ".tiff" };
        readonly string folder;

        internal DeviceInfo(string folder)
        {
            this.folder = folder;
            Properties = new Properties { new Property(2, "Unique Device ID", DeviceID), new Property(7, "Name", "TELMENO escáner virtual WIA") };
        }

        public string DeviceID => "{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}\\TELMENO0000";
        public Properties Properties { get; }

        public Device Connect() => new Device(this, Directory.GetFiles(folder)
            .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal));
    }

    public class DeviceManager
    {
        public List<DeviceInfo> DeviceInfos { get; } = new List<DeviceInfo>();

        public DeviceManager()
        {
            string folder = Environment.GetEnvironmentVariable("TELMENO_SCAN_PAGES");
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) DeviceInfos.Add(new DeviceInfo(folder));
        }
    }

    public class CommonDialog
    {
        public Device ShowSelectDevice(WiaDeviceType deviceType, bool alwaysSelectDevice, bool cancelError) =>
            new DeviceManager().DeviceInfos.FirstOrDefault()?.Connect();

        public object ShowTransfer(Item item, string formatID, bool cancelError) => new ImageFile(item.Device.NextPage(item));
    }
}
