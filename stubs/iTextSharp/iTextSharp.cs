// Stand-in for iTextSharp 5 (namespaces iTextSharp.text, .pdf, .pdf.security): only the members that
// Twain.cs (Firmar) and PDF.cs (SignHashed) call, each handed on to iTextSharp.LGPLv2.Core 3.8.1 (alias lgpl).
extern alias lgpl;
extern alias bc2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using L = lgpl::iTextSharp.text;
using LP = lgpl::iTextSharp.text.pdf;
using LS = lgpl::iTextSharp.text.pdf.security;

namespace iTextSharp.text
{
    public class Element { public const int ALIGN_LEFT = 0; }

    public class Rectangle
    {
        internal readonly L.Rectangle R;
        public Rectangle(float urx, float ury) { R = new L.Rectangle(urx, ury); }
        public Rectangle(float llx, float lly, float urx, float ury) { R = new L.Rectangle(llx, lly, urx, ury); }
    }

    public class Image
    {
        internal L.Image I;
        // Encodes the image in that format. Where the bytes carry no dpi (libgdiplus writes none in JPEG), the
        // image's own resolution is used; where that is 0 too (libgdiplus reading a JPEG or TIFF), 72: 1 pixel = 1 point.
        public static Image GetInstance(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
        {
            var ms = new MemoryStream();
            var src = image;
            if (format.Equals(System.Drawing.Imaging.ImageFormat.Tiff) && System.Drawing.Image.IsAlphaPixelFormat(image.PixelFormat))
            {   // libgdiplus writes such TIFFs as 4 samples with no ExtraSamples tag, which iText reads as CMYK.
                src = new System.Drawing.Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                using (var g = System.Drawing.Graphics.FromImage(src)) g.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            src.Save(ms, format);
            if (src != image) src.Dispose();
            var i = L.Image.GetInstance(ms.ToArray());
            i.SetDpi(Dpi(i.DpiX, image.HorizontalResolution), Dpi(i.DpiY, image.VerticalResolution));
            return new Image { I = i };
        }
        static int Dpi(int encoded, float own) => encoded > 0 ? encoded : own >= 1 ? (int)Math.Round(own) : 72;
        public int Alignment { set => I.Alignment = value; }
        public float Width => I.Width;
        public float Height => I.Height;
        public int DpiX => I.DpiX;
        public int DpiY => I.DpiY;
        public float RotationDegrees { set => I.RotationDegrees = value; }
        // As in iText 5 (Rectangle.Rotate): returns a rotated copy and leaves the image as it is.
        public Rectangle Rotate() => new Rectangle(Height, Width);
        public void ScalePercent(float percent) => I.ScalePercent(percent);
    }

    public class Document : IDisposable
    {
        internal readonly L.Document D = new L.Document();
        internal Stream Out;
        public void Open() => D.Open();
        public bool AddTitle(string s) => D.AddTitle(s);
        public bool AddAuthor(string s) => D.AddAuthor(s);
        public bool AddCreator(string s) => D.AddCreator(s);
        public bool AddSubject(string s) => D.AddSubject(s);
        public bool AddKeywords(string s) => D.AddKeywords(s);
        public bool SetMargins(float l, float r, float t, float b) => D.SetMargins(l, r, t, b);
        public bool SetPageSize(Rectangle r) => D.SetPageSize(r.R);
        public bool NewPage() => D.NewPage();
        public bool Add(Image i) => D.Add(i.I);
        // As iText 5, closes the writer's stream (the package leaves it open); a closed MemoryStream still gives ToArray().
        public void Close() { D.Close(); Out?.Close(); }
        public void Dispose() { if (D.IsOpen()) Close(); }
    }
}

namespace iTextSharp.text.pdf
{
    public class PdfWriter : IDisposable
    {
        public static PdfWriter GetInstance(Document d, Stream os)
        {
            LP.PdfWriter.GetInstance(d.D, os);
            d.Out = os;
            return new PdfWriter();
        }
        public void Dispose() { } // Document.Close has written and closed everything.
    }

    public class PdfReader
    {
        internal readonly LP.PdfReader R;
        public PdfReader(byte[] pdf) { R = new LP.PdfReader(pdf); }
        public void Close() => R.Close();
    }

    public class PdfSignatureAppearance
    {
        internal LP.PdfSignatureAppearance A;
        internal PdfStamper Stamper;
        public string Reason { set => A.Reason = value; }
        public string Location { set => A.Location = value; }
        public void SetVisibleSignature(Rectangle r, int page, string fieldName) => A.SetVisibleSignature(r.R, page, fieldName);
    }

    public class PdfStamper : IDisposable
    {
        LP.PdfStamper S;
        internal bool Closed;
        public PdfSignatureAppearance SignatureAppearance { get; private set; }
        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion)
        {
            var s = new PdfStamper { S = LP.PdfStamper.CreateSignature(reader.R, os, pdfVersion) };
            s.SignatureAppearance = new PdfSignatureAppearance { A = s.S.SignatureAppearance, Stamper = s };
            return s;
        }
        public void Close() { if (!Closed) { Closed = true; S.Close(); } }
        public void Dispose() => Close();
    }
}

namespace iTextSharp.text.pdf.security
{
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;
    using iTextSharp.text.pdf;

    public enum CryptoStandard { CMS }

    public static class DigestAlgorithms { public const string SHA256 = "SHA-256"; }

    public interface IExternalSignature
    {
        string GetHashAlgorithm();
        string GetEncryptionAlgorithm();
        byte[] Sign(byte[] message);
    }

    public class PrivateKeySignature : IExternalSignature
    {
        readonly AsymmetricKeyParameter key;
        readonly string hash, encryption;
        public PrivateKeySignature(AsymmetricKeyParameter pk, string hashAlgorithm)
        {
            key = pk;
            hash = hashAlgorithm.Replace("-", "");
            // Here any key that is not an EC key is named RSA. iText 5 instead names DSA keys DSA
            // and rejects other key types.
            encryption = pk is Org.BouncyCastle.Crypto.Parameters.ECKeyParameters ? "ECDSA" : "RSA";
        }
        public string GetHashAlgorithm() => hash;
        public string GetEncryptionAlgorithm() => encryption;
        public byte[] Sign(byte[] message)
        {
            var s = SignerUtilities.GetSigner(hash + "with" + encryption);
            s.Init(true, key);
            s.BlockUpdate(message, 0, message.Length);
            return s.GenerateSignature();
        }
    }

    public static class MakeSignature
    {
        class Adapter : LS.IExternalSignature
        {
            internal IExternalSignature E;
            public string GetHashAlgorithm() => E.GetHashAlgorithm();
            public string GetEncryptionAlgorithm() => E.GetEncryptionAlgorithm();
            public byte[] Sign(byte[] message) => E.Sign(message);
        }

        // Signs detached (CMS) and closes the stamper; its own Close/Dispose then do nothing.
        public static void SignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<X509Certificate> chain,
            object crlList, object ocspClient, object tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            var certs = chain.Select(c => new bc2::Org.BouncyCastle.X509.X509Certificate(c.GetEncoded())).ToList();
            sap.Stamper.Closed = true;
            // The CRL list, OCSP client and timestamp client are dropped, with null passed on, and
            // the standard is always CMS. iText 5 embeds revocation data and a timestamp when they
            // are given.
            LS.MakeSignature.SignDetached(sap.A, new Adapter { E = externalSignature }, certs, null, null, null, estimatedSize, LS.CryptoStandard.Cms);
        }
    }
}
