/*
 * Advanced configuration dialog opened by Form1.bconfig_Click. It shows the settings that
 * MyGlobals.Grava_ini writes and the program reads; Aceptar puts them back in MyGlobals, saves the
 * ini and returns OK, and Cancelar changes nothing. Its buttons open Fo_PFX, to download a PFX
 * from the server, and Form3.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Each setting becomes one labelled row, built in InitializeComponent from the current
    /// MyGlobals values and read back only in OkButton_Click.
    /// </summary>
    public class Form2 : Form
    {
        private TextBox tTEST, tSC_PAGFAC, tSC_ROTAR, tSC_IDBLANK, tOCR_PATH, tSIGN_PATH;
        private TextBox tHTTPS_HTTP, tHTTPS_HOST, tHTTPS_USU, tHTTPS_PASS, tPFX, tPFX_KEY;
        private CheckBox kSC_WIA, kSC_EFEEDER, kSC_EDUPLEX, kSC_HORIZON, kSC_TWIMGI, kSC_NOBLANK;
        private Button OkButton, CancelButtonX;
        /// <summary>
        /// Counts the rows added so far. Each Fila call moves the next row 25 pixels down. With the
        /// 18 rows built here, fila ends at 18, so the buttons sit at y=470 and y=505 and the
        /// client height is 540.
        /// </summary>
        private int fila = 0;

        public Form2()
        {
            InitializeComponent();
        }

        private TextBox Texto(string etiqueta, string valor)
        {
            TextBox t = new TextBox();
            t.Text = valor;
            t.Size = new Size(300, 20);
            Fila(etiqueta, t);
            return t;
        }

        private CheckBox Marca(string etiqueta, string valor)
        {
            CheckBox k = new CheckBox();
            // Only the exact text "1" checks the box; "0", empty text or any other value leaves it
            // clear.
            k.Checked = valor == "1";
            Fila(etiqueta, k);
            return k;
        }

        /// <summary>
        /// The label is placed 3 pixels lower than its control so their text lines up on the same
        /// row.
        /// </summary>
        private void Fila(string etiqueta, Control c)
        {
            Label l = new Label();
            l.Text = etiqueta;
            l.Location = new Point(12, 15 + fila * 25);
            l.Size = new Size(210, 20);
            c.Location = new Point(225, 12 + fila * 25);
            Controls.Add(l);
            Controls.Add(c);
            fila++;
        }

        private Button Boton(string texto, int x, int y, int ancho, EventHandler click)
        {
            Button b = new Button();
            b.Text = texto;
            b.Location = new Point(x, y);
            b.Size = new Size(ancho, 23);
            // A null handler is allowed for Cancel, which closes the dialog through its
            // DialogResult alone.
            if (click != null) b.Click += click;
            Controls.Add(b);
            return b;
        }

        private static string Marcado(CheckBox k)
        {
            return k.Checked ? "1" : "0";
        }

        /// <summary>
        /// The order of the calls sets the order of the rows on screen. The buttons and ClientSize
        /// read fila, so they must come after the last row.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            tTEST = Texto("Traza (TEST 1 ó 2)", MyGlobals.test);
            kSC_WIA = Marca("Escáner WIA", MyGlobals.ssc_wia);
            kSC_EFEEDER = Marca("Alimentador", MyGlobals.ssc_efeeder);
            kSC_EDUPLEX = Marca("Duplex", MyGlobals.ssc_eduplex);
            kSC_HORIZON = Marca("Horizontal", MyGlobals.ssc_horizontal);
            kSC_TWIMGI = Marca("Twain ImageInfo", MyGlobals.ssc_twimgi);
            tSC_PAGFAC = Texto("Páginas por documento", MyGlobals.ssc_pagfac);
            tSC_ROTAR = Texto("Rotación (grados)", MyGlobals.ssc_rotation);
            kSC_NOBLANK = Marca("Eliminar páginas en blanco", MyGlobals.ssc_noblank);
            tSC_IDBLANK = Texto("Valor de hoja en blanco", MyGlobals.ssc_idblank);
            tOCR_PATH = Texto("Ruta PDF OCR", MyGlobals.socr_path);
            tSIGN_PATH = Texto("Ruta PDF firma", MyGlobals.ssign_path);
            tHTTPS_HTTP = Texto("URL del servidor", MyGlobals.sftp_http);
            tHTTPS_HOST = Texto("Servidor / carpeta compartida", MyGlobals.sftp_host);
            tHTTPS_USU = Texto("Usuario", MyGlobals.sftp_usu);
            tHTTPS_PASS = Texto("Contraseña", MyGlobals.sftp_pass);
            tHTTPS_PASS.PasswordChar = '*';
            tPFX = Texto("Certificado PFX", MyGlobals.spfx);
            tPFX.ReadOnly = true;
            tPFX_KEY = Texto("Contraseña del PFX", MyGlobals.spfx_key);
            tPFX_KEY.PasswordChar = '*';

            Boton("Certificado del servidor ...", 12, 20 + fila * 25, 210, bPFX_Click);
            Boton("Base local ...", 225, 20 + fila * 25, 150, bForm3_Click);
            OkButton = Boton("&Aceptar", 120, 55 + fila * 25, 133, OkButton_Click);
            CancelButtonX = Boton("&Cancelar", 290, 55 + fila * 25, 133, null);
            CancelButtonX.DialogResult = DialogResult.Cancel;

            AcceptButton = OkButton;
            CancelButton = CancelButtonX;
            ClientSize = new Size(545, 90 + fila * 25);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form2";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Configuración avanzada";
            ResumeLayout(false);
        }

        /// <summary>
        /// Every field is copied back first, text trimmed and boxes as "1" or "0". Grava_ini then
        /// writes the new values, and only then does the dialog return OK.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            MyGlobals.test = tTEST.Text.Trim();
            MyGlobals.ssc_wia = Marcado(kSC_WIA);
            MyGlobals.ssc_efeeder = Marcado(kSC_EFEEDER);
            MyGlobals.ssc_eduplex = Marcado(kSC_EDUPLEX);
            MyGlobals.ssc_horizontal = Marcado(kSC_HORIZON);
            MyGlobals.ssc_twimgi = Marcado(kSC_TWIMGI);
            MyGlobals.ssc_pagfac = tSC_PAGFAC.Text.Trim();
            MyGlobals.ssc_rotation = tSC_ROTAR.Text.Trim();
            MyGlobals.ssc_noblank = Marcado(kSC_NOBLANK);
            MyGlobals.ssc_idblank = tSC_IDBLANK.Text.Trim();
            MyGlobals.socr_path = tOCR_PATH.Text.Trim();
            MyGlobals.ssign_path = tSIGN_PATH.Text.Trim();
            MyGlobals.sftp_http = tHTTPS_HTTP.Text.Trim();
            MyGlobals.sftp_host = tHTTPS_HOST.Text.Trim();
            MyGlobals.sftp_usu = tHTTPS_USU.Text.Trim();
            MyGlobals.sftp_pass = tHTTPS_PASS.Text.Trim();
            MyGlobals.spfx = tPFX.Text.Trim();
            MyGlobals.spfx_key = tPFX_KEY.Text.Trim();
            MyGlobals.Grava_ini();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// tPFX is read-only, so this is the only way to change it here. The field takes the text
        /// after "00" only when Fo_PFX returns OK with such a reply; for example, "00cert.pfx"
        /// gives "cert.pfx". Any other reply leaves the field unchanged.
        /// </summary>
        private void bPFX_Click(object sender, EventArgs e)
        {
            Fo_PFX frm = new Fo_PFX();
            if (frm.ShowDialog() == DialogResult.OK && MyGlobals.sreturn.Length > 2 && MyGlobals.sreturn.Substring(0, 2) == "00")
            {
                tPFX.Text = MyGlobals.sreturn.Substring(2);
            }
        }

        private void bForm3_Click(object sender, EventArgs e)
        {
            // Form3's result is not read.
            new Form3().ShowDialog();
        }
    }
}
