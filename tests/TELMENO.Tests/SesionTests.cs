// Jobs from sign-in to the certificate download, against the stand-in server of stubs/server.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

namespace TELMENO.Tests
{
    /// <summary>
    /// Covers sign-in, the choice of web and company, the main window's saved options and the
    /// certificate handling, all against the local server.
    /// </summary>
    public class SesionTests
    {
        static readonly string MailIni = Entorno.Raiz + "/perfil\\TELMENO\\mail.ini";
        static readonly string UserCfg = Entorno.Raiz + "/perfil\\TELMENO\\telmeno.cfg";

        /// <summary>
        /// The profile folder is created for mail.ini and telmeno.cfg, and the user options are
        /// deleted so every test starts from the defaults.
        /// </summary>
        public SesionTests()
        {
            Entorno.Iniciar();
            Directory.CreateDirectory(Entorno.Raiz + "/perfil\\TELMENO");
            File.Delete(UserCfg);
        }

        [Fact]
        public void Login_con_la_clave_buena_sigue_y_guarda_el_correo()
        {
            // A saved address is written first, so the form must show it when it opens.
            File.WriteAllText(MailIni, "MAIL      luis@telmeno.test\n");
            using (Fo_HTTP_Login f = new Fo_HTTP_Login())
            {
                f.Show();
                Assert.Equal("luis@telmeno.test", Entorno.Campo<TextBox>(f, "tMAIL").Text);
                // A different user is typed, and after the sign-in mail.ini must hold this new
                // address.
                Entorno.Campo<TextBox>(f, "tMAIL").Text = "ana@telmeno.test";
                Entorno.Campo<TextBox>(f, "tPASSWORD").Text = "clave1";
                // FConnecta takes no arguments. On success the form sets DialogResult to OK.
                Entorno.Llamar(f, "FConnecta");
                Assert.Equal(DialogResult.OK, f.DialogResult);
            }
            // The file is rewritten in the same fixed-width key format with the new address.
            Assert.Equal("MAIL      ana@telmeno.test", File.ReadAllText(MailIni).Trim());
            // A single web row for this user is expected to be chosen by the sign-in alone.
            Assert.Equal("WEB1", HTTP_ZENBEVIK.PBL_WEB);
            Assert.Equal("ANA", MyGlobals.USU);

            // Una clave con & y # llega entera al servidor, en la conexión y en las consultas
            Entorno.Filas("insert into XW_USUARIOS values ('GER3', 'WEB3', 'EMP3', 'EVA', 'eva@telmeno.test', 'eva&1#')");
            // Every message box is collected, so an empty list proves that neither the sign-in nor
            // the web step showed an error.
            var textos = Entorno.Responder(DialogResult.OK, () =>
            {
                using (Fo_HTTP_Login f = new Fo_HTTP_Login())
                {
                    f.Show();
                    Entorno.Campo<TextBox>(f, "tMAIL").Text = "eva@telmeno.test";
                    Entorno.Campo<TextBox>(f, "tPASSWORD").Text = "eva&1#";
                    Entorno.Llamar(f, "FConnecta");
                    Assert.Equal(DialogResult.OK, f.DialogResult);
                }
                // With only one web and company row, the form finishes on Show without any user
                // action.
                using (Fo_HTTP_Login_WEB f = new Fo_HTTP_Login_WEB(HTTP_ZENBEVIK.PBL_MAIL))
                {
                    f.Show();
                    Assert.Equal("OK", f.sreturn);
                }
            });
            Assert.Empty(textos);
            Assert.Equal("EMP3", MyGlobals.EMPRESA);
        }

        [Fact]
        public void Login_con_la_clave_mala_muestra_el_mensaje_del_servidor()
        {
            using (Fo_HTTP_Login f = new Fo_HTTP_Login())
            {
                f.Show();
                Entorno.Campo<TextBox>(f, "tMAIL").Text = "ana@telmeno.test";
                Entorno.Campo<TextBox>(f, "tPASSWORD").Text = "otra";
                // The server's error text must reach a message box, which is answered OK.
                var textos = Entorno.Responder(DialogResult.OK, () => Entorno.Llamar(f, "FConnecta"));
                Assert.Contains(textos, t => t.Contains("Usuario o contraseña incorrectos"));
                Assert.NotEqual(DialogResult.OK, f.DialogResult);
            }
            // A failed sign-in must not create mail.ini.
            Assert.False(File.Exists(MailIni));
        }

        [Fact]
        public void Web_y_empresa_una_fila_sigue_varias_se_eligen_ninguna_termina()
        {
            // A user with one row gets OK at once.
            Entorno.Conectar("luis@telmeno.test", "clave2");
            using (Fo_HTTP_Login_WEB f = new Fo_HTTP_Login_WEB(HTTP_ZENBEVIK.PBL_MAIL))
            {
                f.Show();
                Assert.Equal("OK", f.sreturn);
            }

            // A user with two rows must be offered a list to choose from.
            Entorno.Conectar("ana@telmeno.test", "clave1");
            using (Fo_HTTP_Login_WEB f = new Fo_HTTP_Login_WEB(HTTP_ZENBEVIK.PBL_MAIL))
            {
                f.Show();
                ListBox lbox = Entorno.Campo<ListBox>(f, "LBOX");
                Assert.Equal(2, lbox.Items.Count);
                // Setting SelectedIndex raises the list's selection event, and that choice alone
                // finishes the form with OK.
                lbox.SelectedIndex = 1;
                Assert.Equal("OK", f.sreturn);
            }
            Assert.Equal("WEB2", HTTP_ZENBEVIK.PBL_WEB);
            Assert.Equal("EMP2", MyGlobals.EMPRESA);
            Assert.Equal("ANA", MyGlobals.USU);

            // A user with no rows gets ERROR.
            HTTP_ZENBEVIK.PBL_USU = "NADIE";
            using (Fo_HTTP_Login_WEB f = new Fo_HTTP_Login_WEB(HTTP_ZENBEVIK.PBL_MAIL))
            {
                f.Show();
                Assert.Equal("ERROR", f.sreturn);
            }
        }

        [Fact]
        public void Ventana_principal_carga_opciones_por_defecto_y_tipos_de_documento()
        {
            Entorno.Conectar("luis@telmeno.test", "clave2");
            using (Form1 f = Entorno.AbrirForm1())
            {
                // The title is built from the version, the web and the user.
                Assert.Equal("v4-TWAIN : WEB1 (LUIS)", f.Text);
                Assert.True(Entorno.Campo<CheckBox>(f, "enableFeeder").Checked);
                Assert.False(Entorno.Campo<CheckBox>(f, "enableDuplex").Checked);
                Assert.Equal("0", Entorno.Campo<TextBox>(f, "tSC_PAGFAC").Text);
                ComboBox tipos = Entorno.Campo<ComboBox>(f, "cGI_DOCU_OCR");
                // The document types are expected in this order, with the first one selected.
                Assert.Equal(new[] { "@ALBARAN", "@FACTURA", "CONTRATO", "NOMINA", "TICKET" }, tipos.Items.Cast<string>());
                Assert.Equal("@ALBARAN", tipos.SelectedItem);
            }
            // Opening and closing the window without changes must not create the user options
            // file.
            Assert.False(File.Exists(UserCfg));
        }

        [Fact]
        public void Opciones_del_usuario_se_guardan_y_vuelven_al_arrancar()
        {
            Entorno.Conectar("luis@telmeno.test", "clave2");
            using (Form1 f = Entorno.AbrirForm1())
            {
                // The changes are made while the window is open, and the file must exist once it
                // is disposed.
                Entorno.Campo<CheckBox>(f, "enableFeeder").Checked = false;
                Entorno.Campo<CheckBox>(f, "enableDuplex").Checked = true;
                Entorno.Campo<CheckBox>(f, "enableHorizontal").Checked = true;
                Entorno.Campo<CheckBox>(f, "enableVarios").Checked = true;
                Entorno.Campo<TextBox>(f, "tSC_PAGFAC").Text = "3";
                Entorno.Campo<ComboBox>(f, "cGI_DOCU_OCR").SelectedItem = "NOMINA";
            }
            Assert.True(File.Exists(UserCfg));
            // The type is cleared, so the second window can only get NOMINA from the file.
            MyGlobals.suser_cfg_docu = "";
            using (Form1 f = Entorno.AbrirForm1())
            {
                Assert.False(Entorno.Campo<CheckBox>(f, "enableFeeder").Checked);
                Assert.True(Entorno.Campo<CheckBox>(f, "enableDuplex").Checked);
                Assert.True(Entorno.Campo<CheckBox>(f, "enableHorizontal").Checked);
                Assert.True(Entorno.Campo<CheckBox>(f, "enableVarios").Checked);
                Assert.Equal("3", Entorno.Campo<TextBox>(f, "tSC_PAGFAC").Text);
                Assert.Equal("NOMINA", Entorno.Campo<ComboBox>(f, "cGI_DOCU_OCR").SelectedItem);

                // @FACTURA no admite varias digitalizaciones: la opción se oculta y se desmarca
                Entorno.Campo<ComboBox>(f, "cGI_DOCU_OCR").SelectedItem = "@FACTURA";
                // Hiding the box does not keep its value: it is cleared as well.
                Assert.False(Entorno.Campo<CheckBox>(f, "enableVarios").Checked);
                Assert.False(Entorno.Campo<CheckBox>(f, "enableVarios").Visible);
            }
            // Reading the file shows that the change of type was saved with the multi-scan option
            // off.
            MyGlobals.Leer_user_cfg();
            Assert.Equal("0", MyGlobals.suser_cfg_evarios);
            Assert.Equal("@FACTURA", MyGlobals.suser_cfg_docu);
        }

        [Fact]
        public void Pfx_del_servidor_se_descarga_y_la_configuracion_lo_toma()
        {
            Entorno.Conectar("luis@telmeno.test", "clave2");
            // The expected certificate file name starts with these two values.
            MyGlobals.WEB = "WEB1";
            MyGlobals.EMPRESA = "EMP1";
            using (Form2 f = new Form2())
            {
                f.Show();
                // Only the Fo_PFX dialog opened by bPFX_Click is handled: its single entry is
                // picked and confirmed.
                Entorno.Dialogo(d =>
                {
                    if (!(d is Fo_PFX)) return;
                    ListBox lbox = Entorno.Campo<ListBox>(d, "LBOX");
                    Assert.Single(lbox.Items);
                    lbox.SelectedIndex = 0;
                    Entorno.Pulsar(d, "OkButton_Click");
                    // Setting DialogResult closes the modal dialog, so bPFX_Click can return.
                    d.DialogResult = DialogResult.OK;
                }, () => Entorno.Pulsar(f, "bPFX_Click"));
                string pfx = Entorno.Raiz + "/perfil\\TELMENO\\WEB1_EMP1_FIRMA#PRUEBAS.pfx";
                Assert.Equal(pfx, Entorno.Campo<TextBox>(f, "tPFX").Text);
                // The downloaded file must be identical to the server's certificate.
                Assert.Equal(File.ReadAllBytes(Entorno.Repo + "/stubs/server/firma.pfx"), File.ReadAllBytes(pfx));
                // Only OK copies the path from tPFX into spfx.
                Entorno.Pulsar(f, "OkButton_Click");
                Assert.Equal(pfx, MyGlobals.spfx);
            }

            using (Fo_PFX d = new Fo_PFX())
            {
                d.Show();
                // OK with nothing selected gives sreturn "99".
                Entorno.Pulsar(d, "OkButton_Click");
                Assert.Equal("99", MyGlobals.sreturn);
            }
        }

        [Fact]
        public void Almacen_personal_ofrece_solo_certificados_de_firma_digital()
        {
            // The certificate is rebuilt from RawData, so the store gets it without its private
            // key; "telmeno" opens the pfx.
            X509Certificate2 firma = new X509Certificate2(new X509Certificate2(Entorno.Repo + "/stubs/server/firma.pfx", "telmeno").RawData);
            // Autofirmado con uso de clave keyEncipherment, sin digitalSignature
            X509Certificate2 cifrado = new X509Certificate2(Convert.FromBase64String(
                "MIIBqTCCAU+gAwIBAgIUcx/jLeIARKIdSQUZu6vjt3Q66DEwCgYIKoZIzj0EAwIwITEfMB0GA1UEAwwWUHJ1ZWJhIGtleUVuY2lwaGVybWVudDAgFw0yNjEy" +
                "MTgxNDQ4MzBaGA8yMTI2MTEyNDE0NDgzMFowITEfMB0GA1UEAwwWUHJ1ZWJhIGtleUVuY2lwaGVybWVudDBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABKmw" +
                "k4HHbGjDdhGiw7eB+Gu5EVUCZJu5FLNSHUSb1WNbYLA52cipVIxfUgqnhUdlarEf+zzJaf1wZbw8bTdJTBajYzBhMB0GA1UdDgQWBBSxQCmm8ywUhFJT7KCQ" +
                "dIxwfB0OETAfBgNVHSMEGDAWgBSxQCmm8ywUhFJT7KCQdIxwfB0OETAPBgNVHRMBAf8EBTADAQH/MA4GA1UdDwEB/wQEAwIFIDAKBggqhkjOPQQDAgNIADBF" +
                "AiByK7wmbPMr6Lb4+UwvzYOHJAp/m1TmCeWGreJ6N9AZvwIhAOav1Rim0a8wf8HokVh5cnQMYRltcaspr5AoQ3YTlKtQ"));
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(firma);
            store.Add(cifrado);
            // The finally block removes both certificates even if an assertion fails, so the
            // user's store is left as it was.
            try
            {
                // GetAll must offer the signing certificate and leave out the other one.
                var huellas = MyGlobals.GetAll().Cast<X509Certificate2>().Select(c => c.Thumbprint).ToList();
                Assert.Contains(firma.Thumbprint, huellas);
                Assert.DoesNotContain(cifrado.Thumbprint, huellas);
            }
            finally
            {
                store.Remove(firma);
                store.Remove(cifrado);
                store.Close();
            }
        }

        [Fact]
        public void Prescan_guarda_los_ajustes_del_tipo_y_descarga_el_pfx_si_cambia_de_tamano()
        {
            Entorno.Conectar("luis@telmeno.test", "clave2");
            string pfx = Entorno.Raiz + "/perfil\\TELMENO\\firma_1.pfx";
            // A 7-byte placeholder has a different size from the server's file, so PRESCAN must
            // replace it.
            File.WriteAllText(pfx, "antiguo");
            Assert.StartsWith("00", new HTTP_ZENBEVIK().FPBL_HTTP_PRESCAN("CONTRATO"));
            Assert.Equal("1", MyGlobals.ssign);
            Assert.Equal("1", MyGlobals.ssign_certi);
            Assert.Equal("0", MyGlobals.socr);
            Assert.Equal("200", MyGlobals.ssc_dpi);
            Assert.Equal(pfx, MyGlobals.spfx);
            // 2552 is the size expected for the downloaded certificate.
            Assert.Equal(2552, new FileInfo(pfx).Length);
            // spfx is cleared, so Leer_ini can only restore the path and key if PRESCAN wrote them
            // to the ini.
            MyGlobals.spfx = "";
            MyGlobals.Leer_ini();
            Assert.Equal(pfx, MyGlobals.spfx);
            Assert.Equal("telmeno", MyGlobals.spfx_key);

            // Del mismo tamaño no se vuelve a descargar
            File.WriteAllBytes(pfx, new byte[2552]);
            new HTTP_ZENBEVIK().FPBL_HTTP_PRESCAN("CONTRATO");
            Assert.Equal(0, File.ReadAllBytes(pfx)[0]);

            // Switching to NOMINA turns signing off and OCR on, with a grey pixel type.
            new HTTP_ZENBEVIK().FPBL_HTTP_PRESCAN("NOMINA");
            Assert.Equal("0", MyGlobals.ssign);
            Assert.Equal("1", MyGlobals.socr);
            Assert.Equal("Gray Color", MyGlobals.socr_pixelt);
        }
    }
}
