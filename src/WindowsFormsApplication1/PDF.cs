/*
 * Signs an in-memory PDF with the first private-key entry of the PKCS#12 file at MyGlobals.spfx
 * and writes the signed copy to destinationPath. The store is opened with MyGlobals.spfx_key, and
 * the key signs a detached CMS signature with SHA-256 through iTextSharp's MakeSignature. If a
 * file named like the store plus ".ini" exists, it supplies the reason, location and rectangle for
 * a visible signature on page 1. Failures inside the main block are traced and returned through
 * ref src, which is left empty on success.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using System.Reflection;

using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using Rectangle = iTextSharp.text.Rectangle;

namespace WindowsFormsApplication1
{
    public static class PDF
    {
        public static void SignHashed(MemoryStream pdfData, string destinationPath, X509Certificate2 Certificate, string reason, string location, bool AddVisibleSign, ref string src)
        {
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | Inicio");
            string w_debug = "";
            // The store is read before the try block, so a missing file or wrong password throws
            // to the caller instead of filling src.
            StreamReader rdr = new StreamReader(MyGlobals.spfx);
            Pkcs12Store pk12 = new Pkcs12Store(rdr.BaseStream, MyGlobals.spfx_key.ToCharArray());
            PdfSignatureAppearance signatureAppearance = null;

            X509CertificateParser cp = null;
            PdfReader reader = null;
            PdfStamper stamper = null;
            IExternalSignature pks = null;

            cp = null;
            reader = null;
            stamper = null;

            src = "";
            w_debug = "0010";

            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | go | alias = null");
            String alias = null;

            // Takes the first alias that holds a private key and skips certificate-only entries.
            foreach (String tstr in pk12.Aliases)
            {
                if (pk12.IsKeyEntry(tstr))
                {
                    alias = tstr;
                    break;
                }
            }

            AsymmetricKeyParameter pk = pk12.GetKey(alias).Key;
            w_debug = "0020";

            try
            {
                w_debug = "0110";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | go | new X509CertificateParser");

                cp = new X509CertificateParser();
                X509Certificate ce = cp.ReadCertificate(Certificate.RawData);


                w_debug = "0120";
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | go | pdfData.ToArray");
                // ToArray copies the whole stream content regardless of its current Position.
                byte[] buff = pdfData.ToArray();
                reader = new PdfReader(buff);
                
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | go | FileStream(" + destinationPath + ")");
                // FileMode.Create overwrites any existing file at destinationPath.
                using (FileStream os = new FileStream(destinationPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    // '\0' keeps the PDF version of the source document.
                    using (stamper = PdfStamper.CreateSignature(reader, os, '\0'))
                    {
                        w_debug = "0210";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | go | appearance");
                        signatureAppearance = stamper.SignatureAppearance;

                        string spfx_ini = MyGlobals.spfx + ".ini";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "spfx_ini(" + spfx_ini+")");
                        // Without the ini file no rectangle or Reason/Location is set, so the
                        // signature is added without a visible appearance.
                        if (File.Exists(spfx_ini))
                        {
                            string line = "";
                            AddVisibleSign = true;
                            reason = "";
                            location = "";
                            // The defaults, in PDF points, give the rectangle from (20,10) to
                            // (190,70).
                            float posX = 20;  
                            float posY = 10;
                            float posW = 170;
                            float posH = 60;
                            using (StreamReader arch = new StreamReader(spfx_ini))
                            {
                                while ((line = arch.ReadLine()) != null)
                                {
                                    MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, "line(" + line + ")");
                                    // Each ini line holds a key in its first 10 columns and the
                                    // value after them, e.g. "X         45" sets posX to 45.
                                    // Padding stops Substring(0, 10) from throwing on short lines.
                                    // A non-numeric X, Y, W or H value throws FormatException,
                                    // which the catch turns into src.
                                    line = line.PadRight(10);
                                    if (line.Substring(0, 10).Trim() == "REASON") reason = line.Substring(10).Trim();
                                    if (line.Substring(0, 10).Trim() == "LOCATION") location = line.Substring(10).Trim();
                                    if (line.Substring(0, 10).Trim() == "X") posX = Convert.ToInt32(line.Substring(10).Trim());
                                    if (line.Substring(0, 10).Trim() == "Y") posY = Convert.ToInt32(line.Substring(10).Trim());
                                    if (line.Substring(0, 10).Trim() == "W") posW = Convert.ToInt32(line.Substring(10).Trim());
                                    if (line.Substring(0, 10).Trim() == "H") posH = Convert.ToInt32(line.Substring(10).Trim());
                                }
                                arch.Close();
                            }

                            signatureAppearance.Reason = reason;
                            signatureAppearance.Location = location;
                            // The Rectangle takes the lower-left and upper-right corners, so width
                            // and height are added to X and Y. The third argument is the signature
                            // field name.
                            signatureAppearance.SetVisibleSignature(new Rectangle(posX, posY, posX + posW, posY + posH), 1, "Lornemex-Vendor");
                        }

                        w_debug = "0220";
                        MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | go | PrivateKeySignature");
                        pks = new PrivateKeySignature(pk, DigestAlgorithms.SHA256);
                        // The chain holds only the store's certificate, with no CRL, OCSP or
                        // timestamp clients. Estimated size 0 leaves the reserved signature size
                        // to the library.
                        MakeSignature.SignDetached(signatureAppearance, pks, new X509Certificate[] { pk12.GetCertificate(alias).Certificate }, null, null, null, 0, CryptoStandard.CMS);
                        stamper.Close();
                        w_debug = "0230";
                    }
                }
            }
            catch (Exception ex)
            {
                MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | error | ex.Message(" + ex.Message + ")");
                // src carries the step code and message, so the caller can tell failure from the
                // empty success value.
                src = "PDF.cs(SignHashed). w_debug(" + w_debug + "), ex.Message(" + ex.Message + ")";
            }

            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | go | Dispose()");
            // This cleanup runs on both the success and failure paths, after the using blocks have
            // already closed the output file.
            if( rdr != null)
                rdr.Dispose();

            if (stamper != null)
                stamper.Dispose();
            if (reader != null)
                reader.Close();
            if (signatureAppearance != null)
                signatureAppearance = null;
            if (pk12 != null)
                pk12 = null;
            if (cp != null)
                cp = null;
            if (pks != null)
                pks = null;
            MyGlobals.WTrace(MethodBase.GetCurrentMethod().Name, " | final");
        }
    }
}
