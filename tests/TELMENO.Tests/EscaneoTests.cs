// Scan jobs: select the scanner, split the pages into documents, write, sign and send the PDFs,
// and concatenate several scans, through the program's classes and the stand-ins of stubs/.
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

namespace TELMENO.Tests
{
    /// <summary>
    /// Runs scan jobs through Form1 and its tw object, then checks the PDFs produced, the server
    /// rows and the shared folder.
    /// </summary>
    public class EscaneoTests
    {
        /// <summary>
        /// Page images written here are read when TELMENO_SCAN_PAGES points at this folder.
        /// </summary>
        static readonly string Paginas = Entorno.Raiz + "/paginas";

        public EscaneoTests()
        {
            // The ini is reset and a session opened before each test, because the scan and send
            // code uses the connection.
            Entorno.Iniciar();
            Entorno.Conectar("luis@telmeno.test", "clave2");
            // OCR and signing are on, with output paths under Raiz. Pdfs later finds the results
            // as names in Raiz that begin with ocr\PRUEBA\OCR_ or sig\PRUEBA\SIG_.
            MyGlobals.socr = MyGlobals.ssign = "1";
            MyGlobals.socr_path = Entorno.Raiz + "/ocr";
            MyGlobals.ssign_path = Entorno.Raiz + "/sig";
            MyGlobals.ssign_certi = "0";
            // Each test starts outside the concatenation of several scans. The last test expects
            // ivarios back at -1.
            MyGlobals.suser_cfg_evarios = "0";
            MyGlobals.suser_cfg_ivarios = -1;
            // The page folder is emptied, so pages from an earlier test never count.
            if (Directory.Exists(Paginas)) Directory.Delete(Paginas, true);
            Directory.CreateDirectory(Paginas);
            Environment.SetEnvironmentVariable("TELMENO_SCAN_PAGES", Paginas);
        }

        /// <summary>A 400x500 page at 100 dpi, white or with lines of text.</summary>
        static Bitmap Pagina(bool tinta)
        {
            // A white 24-bit page. An inked page gets ten black bars 240×10 at y = 100, 130, …,
            // 370.
            Bitmap b = new Bitmap(400, 500, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(Color.White);
                if (tinta) for (int y = 100; y < 400; y += 30) g.FillRectangle(Brushes.Black, 80, y, 240, 10);
            }
            // At 100 dpi, the OCR page size shows the rescale to 200 dpi: 400×500 becomes
            // 800×1000.
            b.SetResolution(100, 100);
            return b;
        }

        static ArrayList Hojas(params bool[] tinta)
        {
            // The list keeps the order of the arguments, which is the order the pages are scanned
            // in.
            return new ArrayList(tinta.Select(t => Pagina(t)).ToArray());
        }

        static void PaginasEnCarpeta(params bool[] tinta)
        {
            for (int i = 0; i < tinta.Length; i++)
                using (Bitmap b = Pagina(tinta[i])) b.Save(Paginas + "/p" + i + ".bmp", ImageFormat.Bmp);
        }

        /// <summary>The PDFs whose literal file name starts so, oldest first.</summary>
        static string[] Pdfs(string inicio)
        {
            // Names are matched literally from the start and sorted by full path.
            return Directory.GetFiles(Entorno.Raiz).Where(f => Path.GetFileName(f).StartsWith(inicio)).OrderBy(f => f).ToArray();
        }

        /// <summary>The MediaBox of each page.</summary>
        static string[] Paginas_de(string pdf)
        {
            // Latin-1 turns each byte into one character, so the binary streams of the PDF cannot
            // break the regex.
            string texto = Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(pdf));
            // The pattern takes /Type /Page and /MediaBox in either order inside one dictionary;
            // [^>] keeps each match inside it, and \b skips /Pages. Whitespace is collapsed, so
            // "[0 0  800 1000]" gives "0 0 800 1000".
            return Regex.Matches(texto, @"/Type\s*/Page\b[^>]*?/MediaBox\s*\[([^\]]*)\]|/MediaBox\s*\[([^\]]*)\][^>]*?/Type\s*/Page\b")
                .Cast<Match>().Select(m => Regex.Replace((m.Groups[1].Value + m.Groups[2].Value).Trim(), @"\s+", " ")).ToArray();
        }

        /// <summary>One page with text through Twain.Firmar, as TransferPictures hands it on.</summary>
        static void Firmar(short horizontal, string tipo)
        {
            // A new main window is opened for each call and disposed after one inked page has been
            // signed.
            using (Form1 f = Entorno.AbrirForm1())
            {
                ArrayList hojas = Hojas(true);
                // horizontal and tipo go straight to Firmar, and the call must return true.
                Assert.True(f.tw.Firmar(ref hojas, horizontal, tipo));
            }
        }

        static string Documentos(Form1 f)
        {
            // The label ends with the document count, for example ":  2".
            return Entorno.Campo<Label>(f, "totalFacLabel").Text;
        }

        [Fact]
        public void Seleccionar_escaner_twain_o_wia()
        {
            // ssc_wia picks the source, 0 for TWAIN and 1 for WIA, and the chosen device name
            // appears as the button text.
            MyGlobals.ssc_wia = "0";
            using (Form1 f = Entorno.AbrirForm1())
            {
                Entorno.Pulsar(f, "bselect_Click");
                Assert.Equal("TELMENO stand-in scanner", Entorno.Campo<Button>(f, "bselect").Text);
            }
            MyGlobals.ssc_wia = "1";
            using (Form1 f = Entorno.AbrirForm1())
            {
                Entorno.Pulsar(f, "bselect_Click");
                Assert.Equal("TELMENO escáner virtual WIA", Entorno.Campo<Button>(f, "bselect").Text);
            }
        }

        [Fact]
        public void Paginas_por_documento_y_hojas_en_blanco_dan_los_documentos()
        {
            // ssc_noblank set to "1" enables the removal of blank pages.
            MyGlobals.ssc_noblank = "1";
            using (Form1 f = Entorno.AbrirForm1())
            {
                // Dos páginas por documento; la hoja en blanco se quita y cierra el documento
                Assert.True(f.tw.TransferPictures(Hojas(true, true, true, false), 2, 1, 0, 0, "NOMINA", 0, 0));
                // Pages 1 and 2 fill the first document. Page 3 starts the second, and the blank
                // fourth page is dropped and closes it, so the documents have 2 and 1 pages.
                Assert.Equal(2, f.nfac);
                Assert.EndsWith(":  2", Documentos(f));
            }
            string[] ocr = Pdfs("ocr\\PRUEBA\\OCR_");
            Assert.Equal(2, ocr.Length);
            // 400 píxeles a 100 ppp pasan a 800 a los 200 ppp de OCR; libgdiplus no guarda el ppp en el JPEG,
            // así que la página mide 1 punto por píxel (README)
            Assert.Equal(new[] { "0 0 800 1000", "0 0 800 1000" }, Paginas_de(ocr[0]));
            // The second OCR PDF holds only page 3.
            Assert.Single(Paginas_de(ocr[1]));
            // With signing on, each document also gives one signed PDF.
            Assert.Equal(2, Pdfs("sig\\PRUEBA\\SIG_").Length);

            // Una hoja gris claro sin tinta también es blanca
            Bitmap gris = Pagina(false);
            // A page cleared to grey 230 has no ink and is expected to count as blank.
            using (Graphics g = Graphics.FromImage(gris)) g.Clear(Color.FromArgb(230, 230, 230));
            using (Form1 f = Entorno.AbrirForm1())
            {
                // With 0 in place of 2 the page count does not split, so ink, grey, ink gives 2
                // documents only because the grey page counts as blank and separates them.
                Assert.True(f.tw.TransferPictures(new ArrayList { Pagina(true), gris, Pagina(true) }, 0, 1, 0, 0, "NOMINA", 0, 0));
                Assert.Equal(2, f.nfac);
            }
        }

        [Fact]
        public void Duplex_toma_las_hojas_por_parejas_y_una_hoja_en_blanco_separa()
        {
            MyGlobals.ssc_noblank = "1";
            using (Form1 f = Entorno.AbrirForm1())
            {
                // With duplex the sheets are (ink, blank), (blank, blank) and (ink, ink). The
                // first sheet gives a one-page document, the all-blank sheet separates, and the
                // third sheet gives a document of 2 pages.
                Assert.True(f.tw.TransferPictures(Hojas(true, false, false, false, true, true), 0, 1, 1, 0, "NOMINA", 0, 0));
                Assert.Equal(2, f.nfac);
            }
            string[] ocr = Pdfs("ocr\\PRUEBA\\OCR_");
            Assert.Equal(2, ocr.Length);
            Assert.Single(Paginas_de(ocr[0]));
            Assert.Equal(2, Paginas_de(ocr[1]).Length);
        }

        [Fact]
        public void Horizontal_gira_la_pagina()
        {
            // Landscape with a rotation of 90 turns the 800×1000 OCR page into 1000×800.
            MyGlobals.ssc_horizontal = "1";
            MyGlobals.ssc_rotation = "90";
            Firmar(1, "NOMINA");
            Assert.Equal(new[] { "0 0 1000 800" }, Paginas_de(Pdfs("ocr\\PRUEBA\\OCR_")[0]));
        }

        [Fact]
        public void Firma_con_el_pfx_del_servidor_y_firma_visible()
        {
            // PRESCAN for CONTRATO sets spfx to the downloaded certificate, and the signature
            // settings file is named after it.
            Assert.StartsWith("00", new HTTP_ZENBEVIK().FPBL_HTTP_PRESCAN("CONTRATO"));
            MyGlobals.ssign_path = Entorno.Raiz + "/sig";
            // The fixed-width settings give reason, location and the box: X 30, Y 20, W 200, H 80.
            File.WriteAllText(MyGlobals.spfx + ".ini", "REASON    Conforme\nLOCATION  Mataro\nX         30\nY         20\nW         200\nH         80\n");
            Firmar(0, "CONTRATO");
            string pdf = Pdfs("sig\\PRUEBA\\SIG_").Single();
            // pdfsig must be installed. It checks the signature and prints the signer's name.
            Process p = Process.Start(new ProcessStartInfo("pdfsig", "\"" + pdf + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string salida = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Contains("Signature is Valid", salida);
            Assert.Contains("Firma Pruebas", salida);
            string texto = Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(pdf));
            Assert.Contains("Conforme", texto);
            // The expected rectangle is 30, 20, 30+200 = 230 and 20+80 = 100; \S* allows decimals
            // after each number.
            Assert.Matches(@"/Rect\s*\[\s*30\S*\s+20\S*\s+230\S*\s+100", texto);

            // Un ajuste que no es un número: la firma falla y se avisa
            File.WriteAllText(MyGlobals.spfx + ".ini", "X         30,5\n");
            // Responder answers the error box with OK and returns its caption and text for the
            // check below.
            var textos = Entorno.Responder(DialogResult.OK, () => Firmar(0, "CONTRATO"));
            Assert.Contains(textos, t => t.Contains("PDF.SignHashed"));
        }

        [Fact]
        public void Escaner_wia_sin_estado_del_alimentador_no_da_mas_paginas()
        {
            PaginasEnCarpeta(true, true);
            // The WIA dialog selects a device with the two page images waiting in the folder.
            WIA.Device d = new WIA.CommonDialog().ShowSelectDevice(WIA.WiaDeviceType.UnspecifiedDeviceType, true, false);
            // The two properties with these IDs are removed, and HasMorePages is then expected to
            // answer false even though pages remain.
            d.Properties.RemoveAll(p => p.PropertyID == 3087 || p.PropertyID == 3088);
            // Llamar passes the device as the one argument of the private method.
            Assert.False((bool)Entorno.Llamar(new WiaWrapper(), "HasMorePages", d));
        }

        [Fact]
        public void Enviar_ticket_y_factura_firmada_a_la_carpeta_compartida()
        {
            MyGlobals.ssign = "0";
            // An OCR path of HTTP sends the document to the server instead of writing a local OCR
            // PDF.
            MyGlobals.socr_path = "HTTP";
            Firmar(0, "NOMINA");
            // The row comes back as "ID~", and TrimEnd removes the column separator.
            string id = Entorno.Filas("select max(ID) from XW_DOCUMENTOS").Single().TrimEnd('~');
            Assert.Equal("NEWTICKET~NOMINA~N~", Entorno.Filas("select OPE, IDOCU, FIRMADA from XW_DOCUMENTOS where ID = " + id).Single());
            // One file whose name starts with web, company and the new ID is expected in the
            // shared folder.
            Assert.Single(Pdfs("share\\IN\\GER2\\WEB1_EMP1_" + id + "_"));

            // The settings for @FACTURA are loaded from the server before signing.
            new HTTP_ZENBEVIK().FPBL_HTTP_PRESCAN("@FACTURA");
            MyGlobals.socr = "0";
            // A signature path of HTTP makes the signature go through the server, and FIRMADA is
            // expected as S.
            MyGlobals.ssign_path = "HTTP";
            Firmar(0, "@FACTURA");
            id = Entorno.Filas("select max(ID) from XW_DOCUMENTOS").Single().TrimEnd('~');
            Assert.Equal("NEWFACT~S~", Entorno.Filas("select OPE, FIRMADA from XW_DOCUMENTOS where ID = " + id).Single());
            // Invoices go to the FACT subfolder of the share.
            Assert.Single(Pdfs("share\\IN\\FACT\\GER2\\WEB1_EMP1_" + id + "_"));
        }

        [Fact]
        public void Boton_escanear_con_el_escaner_twain_cuenta_paginas_y_documentos()
        {
            // Three pages with 2 pages per document give 2 documents, 2 pages plus 1.
            PaginasEnCarpeta(true, true, true);
            MyGlobals.ssc_wia = "0";
            MyGlobals.test = "1";
            using (Form1 f = Entorno.AbrirForm1())
            {
                Entorno.Campo<ComboBox>(f, "cGI_DOCU_OCR").SelectedItem = "TICKET";
                Entorno.Campo<CheckBox>(f, "enableFeeder").Checked = true;
                Entorno.Campo<TextBox>(f, "tSC_PAGFAC").Text = "2";
                Entorno.Pulsar(f, "ButtonScan_Click");
                // The constructor set both values to 1, and a scan as TICKET is expected to leave
                // them at 0.
                Assert.Equal("0", MyGlobals.ssign);
                Assert.Equal("0", MyGlobals.socr);
                // One TELMENO_*.bmp per scanned page is expected in the TEMP folder.
                Assert.Equal(3, Directory.GetFiles(Entorno.Raiz, "TEMP\\TELMENO_*.bmp").Length);
                Assert.Equal(2, f.nfac);
                Assert.EndsWith(":  2", Documentos(f));
            }
        }

        /// <summary>
        /// The same concatenation job runs once with TWAIN and once with WIA.
        /// </summary>
        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void Concatenar_dos_digitalizaciones_en_un_documento(string wia)
        {
            PaginasEnCarpeta(true);
            MyGlobals.ssc_wia = wia;
            using (Form1 f = Entorno.AbrirForm1())
            {
                Entorno.Campo<ComboBox>(f, "cGI_DOCU_OCR").SelectedItem = "TICKET";
                Entorno.Campo<CheckBox>(f, "enableFeeder").Checked = false;
                Entorno.Campo<CheckBox>(f, "enableVarios").Checked = true;
                // The first scan asks whether to concatenate, and Yes keeps the scan open for
                // another. The number in the caption counts the scans.
                var primera = Entorno.Responder(DialogResult.Yes, () => Entorno.Pulsar(f, "ButtonScan_Click"));
                // Only the caption before "|" is compared.
                Assert.Equal(new[] { "Concatenar en un mismo documento(1)" }, primera.Select(t => t.Split('|')[0]));
                var segunda = Entorno.Responder(DialogResult.No, () => Entorno.Pulsar(f, "ButtonScan_Click"));
                Assert.Equal(new[] { "Concatenar en un mismo documento(2)" }, segunda.Select(t => t.Split('|')[0]));
            }
            // After the second box is answered No, the counter is expected back at -1, the value
            // the constructor set.
            Assert.Equal(-1, MyGlobals.suser_cfg_ivarios);
        }
    }
}
