/*
 * Turns the DIB that ImageNativeXfer hands over in a global-memory handle (BITMAPINFOHEADER,
 * palette, bits) into a Bitmap with the resolution of the DIB header, and frees the handle.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace WindowsFormsApplication1
{
    public static class TwainBitmapConvertor
    {
        /// <summary>
        /// Takes ownership of the handle. The finally block unlocks and frees it even when reading
        /// fails, so the caller must not use the handle again.
        /// </summary>
        public static Bitmap ToBitmap(IntPtr dibhand)
        {
            IntPtr bmpptr = Twain.GlobalLock(dibhand);
            try
            {
                int hsize = Marshal.ReadInt32(bmpptr, 0);
                int bits = Marshal.ReadInt16(bmpptr, 14);
                int clrused = Marshal.ReadInt32(bmpptr, 32);
                // A colour count of 0 means a full palette at 8 bits or fewer. For example, 8 bits
                // give 256 entries, or 1024 bytes.
                if (clrused == 0 && bits <= 8) clrused = 1 << bits;
                int width = Marshal.ReadInt32(bmpptr, 4);
                int height = Math.Abs(Marshal.ReadInt32(bmpptr, 8));
                // Each row is padded to a multiple of 4 bytes. For example, a width of 1000 at 24
                // bits gives (24000+31)/32 = 750, times 4 = 3000 bytes per row.
                int sizeimage = ((width * bits + 31) / 32) * 4 * height;
                int dibsize = hsize + clrused * 4 + sizeimage;

                // Fichero BMP en memoria: BITMAPFILEHEADER + DIB
                byte[] file = new byte[14 + dibsize];
                file[0] = (byte)'B';
                file[1] = (byte)'M';
                BitConverter.GetBytes(file.Length).CopyTo(file, 2);
                // The pixel data starts after the 14-byte file header, the info header and the
                // palette.
                BitConverter.GetBytes(14 + hsize + clrused * 4).CopyTo(file, 10);
                Marshal.Copy(bmpptr, file, 14, dibsize);

                // Converts the header's pixels per metre to dots per inch; for example, 11811 ×
                // 0.0254 = 299.9994, which rounds to 300.
                float dpix = (float)Math.Round(Marshal.ReadInt32(bmpptr, 24) * 0.0254);
                float dpiy = (float)Math.Round(Marshal.ReadInt32(bmpptr, 28) * 0.0254);
                Bitmap bitmap;
                using (Bitmap leido = new Bitmap(new MemoryStream(file)))
                {
                    // The copy lets the stream go: a Bitmap read from a stream in GDI+ needs that
                    // stream for its whole life.
                    bitmap = new Bitmap(leido);
                }
                // A header with no resolution keeps the default resolution of the new Bitmap.
                if (dpix > 0 && dpiy > 0) bitmap.SetResolution(dpix, dpiy);
                return bitmap;
            }
            finally
            {
                Twain.GlobalUnlock(dibhand);
                Twain.GlobalFree(dibhand);
            }
        }
    }
}
