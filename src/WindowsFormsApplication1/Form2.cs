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
    public class Form2 : Form
    {
        private TextBox tTEST, tSC_PAGFAC, tSC_ROTAR, tSC_IDBLANK, tOCR_PATH, tSIGN_PATH;
        private TextBox tHTTPS_HTTP, tHTTPS_HOST, tHTTPS_USU, tHTTPS_PASS, tPFX, tPFX_KEY;
        private CheckBox kSC_WIA, kSC_EFEEDER, kSC_EDUPLEX, kSC_HORIZON, kSC_TWIMGI, kSC_NOBLANK;
        private Button OkButton, CancelButtonX, bPFX, bForm3;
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
            k.Checked = valor == "1";
            Fila(etiqueta, k);
            return k;
        }

        private void Fila(string etiqueta, Control c)
        {
            Label l = new Label();
            l.Text = etiqueta;
            l.Location = new Point(12, 15 + fila * 25);
            l.Size = new Size(210, 20);
            c.Location = new Point(225, 12 + fila * 25);
            c.Name = etiqueta;
            Controls.Add(l);
            Controls.Add(c);
            fila++;
        }

        private static string Marcado(CheckBox k)
        {
            return k.Checked ? "1" : "0";
        }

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

            bPFX = new Button();
            bPFX.Text = "Certificado del servidor ...";
            bPFX.Location = new Point(12, 20 + fila * 25);
            bPFX.Size = new Size(210, 23);
            bPFX.Click += new EventHandler(bPFX_Click);
            bForm3 = new Button();
            bForm3.Text = "Base local ...";
            bForm3.Location = new Point(225, 20 + fila * 25);
            bForm3.Size = new Size(150, 23);
            bForm3.Click += new EventHandler(bForm3_Click);
            OkButton = new Button();
            OkButton.Text = "&Aceptar";
            OkButton.Location = new Point(120, 55 + fila * 25);
            OkButton.Size = new Size(133, 23);
            OkButton.Click += new EventHandler(OkButton_Click);
            CancelButtonX = new Button();
            CancelButtonX.Text = "&Cancelar";
            CancelButtonX.DialogResult = DialogResult.Cancel;
            CancelButtonX.Location = new Point(290, 55 + fila * 25);
            CancelButtonX.Size = new Size(133, 23);
            Controls.Add(bPFX);
            Controls.Add(bForm3);
            Controls.Add(OkButton);
            Controls.Add(CancelButtonX);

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
            new Form3().ShowDialog();
        }
    }
}
