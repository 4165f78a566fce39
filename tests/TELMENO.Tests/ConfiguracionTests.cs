// Settings files, TWAIN memory conversion, the main window's resources and the advanced
// configuration dialog (Form2).
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

namespace TELMENO.Tests
{
    /// <summary>
    /// Each test gets a new instance from xUnit, so the constructor below runs before every test.
    /// </summary>
    public class ConfiguracionTests
    {
        /// <summary>
        /// Entorno.Iniciar rewrites the ini, deletes files left by other tests, disposes open forms
        /// and closes the trace, so no test depends on the order in which tests run.
        /// </summary>
        public ConfiguracionTests() { Entorno.Iniciar(); }

        [Fact]
        public void Ini_ida_y_vuelta_con_claves_cifradas()
        {
            // Known values, two of them secrets, let one round trip check two things: the secrets
            // are kept out of the plain text, and Leer_ini brings them back.
            MyGlobals.spfx_key = "clave del pfx";
            MyGlobals.sftp_pass = "clave ftp";
            MyGlobals.ssc_pagfac = "4";
            // ssc_idblank is left empty on purpose: the assertion after reading expects 350000, so
            // an empty value comes back from the round trip as that default.
            MyGlobals.ssc_idblank = "";
            MyGlobals.Grava_ini();
            // Only the raw text is checked for the two secrets. How they are encoded in the file
            // is not asserted.
            string texto = File.ReadAllText(MyGlobals.sfile_ini);
            Assert.DoesNotContain("clave del pfx", texto);
            Assert.DoesNotContain("clave ftp", texto);

            // Dummy values before reading show that the later asserts got their values from the
            // file and not from what was still in memory.
            MyGlobals.spfx_key = MyGlobals.sftp_pass = MyGlobals.ssc_pagfac = "x";
            MyGlobals.Leer_ini();
            Assert.Equal("clave del pfx", MyGlobals.spfx_key);
            Assert.Equal("clave ftp", MyGlobals.sftp_pass);
            Assert.Equal("4", MyGlobals.ssc_pagfac);
            Assert.Equal("350000", MyGlobals.ssc_idblank);
            // sftp_http should equal the URL that Iniciar put into the ini copy, so Leer_ini takes
            // the server address from the file.
            Assert.Equal(Entorno.Url, MyGlobals.sftp_http);
        }

        [Fact]
        public void Fichero_de_usuario_ida_y_vuelta_y_nada_durante_la_carga()
        {
            // The user file is placed under the run's root, next to the ini.
            MyGlobals.sfile_user_cfg = Entorno.Raiz + "/telmeno.cfg";
            MyGlobals.suser_cfg_enableDuplex = "1";
            MyGlobals.suser_cfg_tSC_PAGFAC = "3";
            MyGlobals.suser_cfg_docu = "NOMINA";
            MyGlobals.Grabar_user_cfg();
            // The fields are cleared so the reads below can only get their values from
            // telmeno.cfg.
            MyGlobals.suser_cfg_enableDuplex = MyGlobals.suser_cfg_tSC_PAGFAC = MyGlobals.suser_cfg_docu = "";
            MyGlobals.Leer_user_cfg();
            Assert.Equal("1", MyGlobals.suser_cfg_enableDuplex);
            Assert.Equal("3", MyGlobals.suser_cfg_tSC_PAGFAC);
            Assert.Equal("NOMINA", MyGlobals.suser_cfg_docu);

            // While sw_form_load is 1, Grabar_user_cfg is expected to write nothing. The read
            // below still returns NOMINA, not TICKET, so saves made while the main window is
            // loading leave the file as it was.
            MyGlobals.sw_form_load = 1;
            MyGlobals.suser_cfg_docu = "TICKET";
            MyGlobals.Grabar_user_cfg();
            // The flag goes back to 0 before reading, and Iniciar also resets it for later tests.
            MyGlobals.sw_form_load = 0;
            MyGlobals.Leer_user_cfg();
            Assert.Equal("NOMINA", MyGlobals.suser_cfg_docu);
        }

        [Fact]
        public void Dib_en_memoria_global_pasa_a_bitmap_con_su_resolucion()
        {
            // 3x2 a 24 bits, filas de 12 bytes, 7874 píxeles por metro = 200 ppp
            IntPtr h = Twain.GlobalAlloc(0x42, 40 + 24);
            // 40 header bytes plus 24 pixel bytes: each row holds 3 pixels × 3 bytes = 9 bytes,
            // padded to 12, a multiple of 4, and there are 2 rows.
            IntPtr p = Twain.GlobalLock(h);
            // The buffer is 64 bytes, the same as the allocation, so Marshal.Copy fills the whole
            // block.
            byte[] dib = new byte[64];
            // These are BITMAPINFOHEADER fields at their standard offsets: header size 40, width
            // 3, height 2, 1 plane and 24 bits per pixel. A positive height means rows are stored
            // bottom-up.
            BitConverter.GetBytes(40).CopyTo(dib, 0);
            BitConverter.GetBytes(3).CopyTo(dib, 4);
            BitConverter.GetBytes(2).CopyTo(dib, 8);
            BitConverter.GetBytes((short)1).CopyTo(dib, 12);
            BitConverter.GetBytes((short)24).CopyTo(dib, 14);
            // Offsets 24 and 28 hold the horizontal and vertical pixels per metre. 7874 × 0.0254 ≈
            // 200.0, which the resolution assertion compares with 0 decimals.
            BitConverter.GetBytes(7874).CopyTo(dib, 24);
            BitConverter.GetBytes(7874).CopyTo(dib, 28);
            // Each pixel is stored as blue, green, red. The second stored row starts 12 bytes
            // after the header, and because rows are stored bottom-up it becomes the top row of
            // the image.
            dib[40 + 12] = 255;            // fila de arriba (la segunda): primer píxel azul
            dib[40 + 2] = 255;             // fila de abajo: primer píxel rojo
            Marshal.Copy(dib, 0, p, dib.Length);
            // The handle is unlocked before it goes to ToBitmap, which takes the global handle and
            // not the pointer.
            Twain.GlobalUnlock(h);

            using (Bitmap b = TwainBitmapConvertor.ToBitmap(h))
            {
                Assert.Equal(new Size(3, 2), b.Size);
                Assert.Equal(200, b.HorizontalResolution, 0);
                // GetPixel(0,0) is the top-left pixel, so reading blue there shows that ToBitmap
                // flips the bottom-up rows and reads the bytes as BGR.
                Assert.Equal(Color.FromArgb(255, 0, 0, 255), b.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), b.GetPixel(0, 1));
            }
        }

        [Fact]
        public void Form1_abre_con_su_icono()
        {
            // The main window is opened only after a successful sign-in.
            Entorno.Conectar("luis@telmeno.test", "clave2");
            using (Form1 f = Entorno.AbrirForm1())
            {
                Assert.Equal(new Size(16, 16), f.Icon.Size);
            }
        }

        [Fact]
        public void Form2_aceptar_guarda_el_ini_y_cancelar_no()
        {
            // A copy of the ini text is taken to check that closing without OK leaves the file
            // unchanged.
            string antes = File.ReadAllText(MyGlobals.sfile_ini);
            using (Form2 f = new Form2())
            {
                f.Show();
                Entorno.Campo<TextBox>(f, "tSC_PAGFAC").Text = "9";
                // Close without OkButton_Click: the ini must stay byte for byte the same, and
                // ssc_pagfac keeps the 0 read from the shipped ini.
                f.Close();
            }
            Assert.Equal(antes, File.ReadAllText(MyGlobals.sfile_ini));
            Assert.Equal("0", MyGlobals.ssc_pagfac);

            using (Form2 f = new Form2())
            {
                f.Show();
                Entorno.Campo<TextBox>(f, "tSC_PAGFAC").Text = "9";
                Entorno.Campo<CheckBox>(f, "kSC_EDUPLEX").Checked = true;
                Entorno.Campo<TextBox>(f, "tHTTPS_PASS").Text = "secreta";
                // The OK handler is called through reflection with a null sender, not by a click.
                Entorno.Pulsar(f, "OkButton_Click");
                Assert.Equal(DialogResult.OK, f.DialogResult);
            }
            // The three globals are cleared so the asserts show that Leer_ini reloads what OK
            // wrote. The checked box comes back as "1", and the text typed in tHTTPS_PASS comes
            // back as sftp_pass.
            MyGlobals.ssc_pagfac = MyGlobals.ssc_eduplex = MyGlobals.sftp_pass = "";
            MyGlobals.Leer_ini();
            Assert.Equal("9", MyGlobals.ssc_pagfac);
            Assert.Equal("1", MyGlobals.ssc_eduplex);
            Assert.Equal("secreta", MyGlobals.sftp_pass);
        }

        [Fact]
        public void Form3_crear_servicio_no_deja_la_clave_en_TEMP()
        {
            using (Form3 f = new Form3())
            {
                f.Show();
                Entorno.Campo<CheckBox>(f, "kUSU").Checked = true;
                Entorno.Campo<TextBox>(f, "tPASSWORD").Text = "secreta";
                // Any message box the OK handler shows is answered OK, so the call returns instead
                // of waiting on a modal box.
                Entorno.Responder(DialogResult.OK, () => Entorno.Pulsar(f, "OkButton_Click"));
            }
            // The expected path is the TEMP folder set by Entorno followed by a backslash and the
            // batch file name. No file may be there after OK.
            Assert.False(File.Exists(Entorno.Raiz + "/TEMP\\lsc.bat"));
        }

        [Fact]
        public void Traza_en_TELMENO_log_con_TEST_1_desde_la_configuracion_avanzada()
        {
            Entorno.Conectar("luis@telmeno.test", "clave2");
            // The log path is built the same way: the TEMP folder plus a backslash and the file
            // name.
            string log = Entorno.Raiz + "/TEMP\\TELMENO.log";
            using (Form1 f = Entorno.AbrirForm1())
            {
                // Only a Form2 opened by bconfig_Click is handled. There tTEST is set to 1 and
                // confirmed, which turns on the trace before the handler returns.
                Entorno.Dialogo(d =>
                {
                    if (!(d is Form2)) return;
                    Entorno.Campo<TextBox>(d, "tTEST").Text = "1";
                    Entorno.Pulsar(d, "OkButton_Click");
                }, () => Entorno.Pulsar(f, "bconfig_Click"));
                // A line is written after the dialog has closed, so the log must hold both the
                // handler name and this text.
                MyGlobals.WTrace("prueba", "escrito");
            }
            // Leer opens the log with FileShare.ReadWrite, so it can be read while the program's
            // writer still has it open.
            Assert.Contains("bconfig_Click", Entorno.Leer(log));
            Assert.Contains("escrito", Entorno.Leer(log));

            // Al arrancar de nuevo, Leer_ini vuelve a abrir la traza
            MyGlobals.filetest.Close();
            // The writer is closed and dropped and test is reset to 0, so the assertions that
            // follow show that Leer_ini alone reopens the trace from the stored setting.
            MyGlobals.filetest = null;
            MyGlobals.test = "0";
            MyGlobals.Leer_ini();
            Assert.Equal("1", MyGlobals.test);
            Assert.Contains("Leer_ini", Entorno.Leer(log));
        }
    }
}
