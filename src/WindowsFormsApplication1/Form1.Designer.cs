using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form, IMessageFilter
    {
        private Button ButtonScan;
        private Button bconfig;
        private Label totalFacLabel;
        private CheckBox enableCMD;
        private CheckBox XferCount_1_CMD;
        private CheckBox Progreso_CMD;
        private CheckBox enableTWIMGI;
        private CheckBox enableHorizontal;
        private CheckBox enableFeeder;
        private Label totalPageLabel;
        private TextBox tSC_PAGFAC;
        private CheckBox enableDuplex;
        private Label lSC_PAGFAC;
        private Label lenableFeeder;
        private Label lenableDuplex;
        private Label lenableHorizontal;
        private Button bselect;
        private ComboBox cGI_DOCU_OCR;
        private Label lGI_DOCU_OCR;
        private Label label1;
        private TextBox Tssc_idblank_ult;
        private Label lenableVarios;
        private CheckBox enableVarios;
        private Label lFacLabel;
        private Button btest;
        private string bselect_text;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.ButtonScan = new System.Windows.Forms.Button();
            this.bconfig = new System.Windows.Forms.Button();
            this.totalFacLabel = new System.Windows.Forms.Label();
            this.enableCMD = new System.Windows.Forms.CheckBox();
            this.XferCount_1_CMD = new System.Windows.Forms.CheckBox();
            this.Progreso_CMD = new System.Windows.Forms.CheckBox();
            this.enableTWIMGI = new System.Windows.Forms.CheckBox();
            this.enableHorizontal = new System.Windows.Forms.CheckBox();
            this.enableFeeder = new System.Windows.Forms.CheckBox();
            this.totalPageLabel = new System.Windows.Forms.Label();
            this.tSC_PAGFAC = new System.Windows.Forms.TextBox();
            this.enableDuplex = new System.Windows.Forms.CheckBox();
            this.lSC_PAGFAC = new System.Windows.Forms.Label();
            this.lenableFeeder = new System.Windows.Forms.Label();
            this.lenableDuplex = new System.Windows.Forms.Label();
            this.lenableHorizontal = new System.Windows.Forms.Label();
            this.bselect = new System.Windows.Forms.Button();
            this.cGI_DOCU_OCR = new System.Windows.Forms.ComboBox();
            this.lGI_DOCU_OCR = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.Tssc_idblank_ult = new System.Windows.Forms.TextBox();
            this.lenableVarios = new System.Windows.Forms.Label();
            this.enableVarios = new System.Windows.Forms.CheckBox();
            this.lFacLabel = new System.Windows.Forms.Label();
            this.btest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ButtonScan
            // 
            this.ButtonScan.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ButtonScan.Location = new System.Drawing.Point(13, 136);
            this.ButtonScan.Name = "ButtonScan";
            this.ButtonScan.Size = new System.Drawing.Size(376, 156);
            this.ButtonScan.TabIndex = 7;
            this.ButtonScan.Text = "ESCANEAR / DIGITALIZAR";
            this.ButtonScan.UseVisualStyleBackColor = true;
            this.ButtonScan.Click += new System.EventHandler(this.ButtonScan_Click);
            // 
            // bconfig
            // 
            this.bconfig.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bconfig.ForeColor = System.Drawing.Color.DimGray;
            this.bconfig.Location = new System.Drawing.Point(14, 330);
            this.bconfig.Name = "bconfig";
            this.bconfig.Size = new System.Drawing.Size(375, 24);
            this.bconfig.TabIndex = 100;
            this.bconfig.TabStop = false;
            this.bconfig.Text = "Configuración avanzada";
            this.bconfig.UseVisualStyleBackColor = true;
            this.bconfig.Click += new System.EventHandler(this.bconfig_Click);
            // 
            // totalFacLabel
            // 
            this.totalFacLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.totalFacLabel.Location = new System.Drawing.Point(90, 297);
            this.totalFacLabel.Name = "totalFacLabel";
            this.totalFacLabel.Size = new System.Drawing.Size(212, 24);
            this.totalFacLabel.TabIndex = 76;
            this.totalFacLabel.Tag = "Nº  de documentos obtenidos :  {0}";
            this.totalFacLabel.Text = "Nº  de documentos obtenidos  :  0";
            this.totalFacLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // enableCMD
            // 
            this.enableCMD.AutoSize = true;
            this.enableCMD.Location = new System.Drawing.Point(858, 141);
            this.enableCMD.Name = "enableCMD";
            this.enableCMD.Size = new System.Drawing.Size(112, 17);
            this.enableCMD.TabIndex = 77;
            this.enableCMD.TabStop = false;
            this.enableCMD.Text = "Cuadro de dialogo";
            this.enableCMD.UseVisualStyleBackColor = true;
            // 
            // XferCount_1_CMD
            // 
            this.XferCount_1_CMD.AutoSize = true;
            this.XferCount_1_CMD.Location = new System.Drawing.Point(858, 171);
            this.XferCount_1_CMD.Name = "XferCount_1_CMD";
            this.XferCount_1_CMD.Size = new System.Drawing.Size(85, 17);
            this.XferCount_1_CMD.TabIndex = 78;
            this.XferCount_1_CMD.TabStop = false;
            this.XferCount_1_CMD.Text = "XferCount_1";
            this.XferCount_1_CMD.UseVisualStyleBackColor = true;
            // 
            // Progreso_CMD
            // 
            this.Progreso_CMD.AutoSize = true;
            this.Progreso_CMD.Location = new System.Drawing.Point(858, 205);
            this.Progreso_CMD.Name = "Progreso_CMD";
            this.Progreso_CMD.Size = new System.Drawing.Size(111, 17);
            this.Progreso_CMD.TabIndex = 79;
            this.Progreso_CMD.TabStop = false;
            this.Progreso_CMD.Text = "Barra de Progreso";
            this.Progreso_CMD.UseVisualStyleBackColor = true;
            // 
            // enableTWIMGI
            // 
            this.enableTWIMGI.AutoSize = true;
            this.enableTWIMGI.Location = new System.Drawing.Point(859, 57);
            this.enableTWIMGI.Name = "enableTWIMGI";
            this.enableTWIMGI.Size = new System.Drawing.Size(105, 17);
            this.enableTWIMGI.TabIndex = 81;
            this.enableTWIMGI.TabStop = false;
            this.enableTWIMGI.Text = "Twain ImageInfo";
            this.enableTWIMGI.UseVisualStyleBackColor = true;
            // 
            // enableHorizontal
            // 
            this.enableHorizontal.AutoSize = true;
            this.enableHorizontal.Location = new System.Drawing.Point(167, 60);
            this.enableHorizontal.Name = "enableHorizontal";
            this.enableHorizontal.Size = new System.Drawing.Size(15, 14);
            this.enableHorizontal.TabIndex = 4;
            this.enableHorizontal.UseVisualStyleBackColor = true;
            this.enableHorizontal.CheckedChanged += new System.EventHandler(this.enableHorizontal_CheckedChanged);
            // 
            // enableFeeder
            // 
            this.enableFeeder.AutoSize = true;
            this.enableFeeder.Location = new System.Drawing.Point(18, 60);
            this.enableFeeder.Name = "enableFeeder";
            this.enableFeeder.Size = new System.Drawing.Size(15, 14);
            this.enableFeeder.TabIndex = 2;
            this.enableFeeder.UseVisualStyleBackColor = true;
            this.enableFeeder.CheckedChanged += new System.EventHandler(this.enableFeeder_CheckedChanged);
            // 
            // totalPageLabel
            // 
            this.totalPageLabel.AutoSize = true;
            this.totalPageLabel.Location = new System.Drawing.Point(308, 303);
            this.totalPageLabel.Name = "totalPageLabel";
            this.totalPageLabel.Size = new System.Drawing.Size(36, 13);
            this.totalPageLabel.TabIndex = 90;
            this.totalPageLabel.Tag = "( {0}/{1} )";
            this.totalPageLabel.Text = "( 0/0 )";
            this.totalPageLabel.Visible = false;
            // 
            // tSC_PAGFAC
            // 
            this.tSC_PAGFAC.Location = new System.Drawing.Point(274, 108);
            this.tSC_PAGFAC.Name = "tSC_PAGFAC";
            this.tSC_PAGFAC.Size = new System.Drawing.Size(39, 20);
            this.tSC_PAGFAC.TabIndex = 6;
            this.tSC_PAGFAC.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tSC_PAGFAC.TextChanged += new System.EventHandler(this.tSC_PAGFAC_TextChanged);
            // 
            // enableDuplex
            // 
            this.enableDuplex.AutoSize = true;
            this.enableDuplex.Location = new System.Drawing.Point(102, 60);
            this.enableDuplex.Name = "enableDuplex";
            this.enableDuplex.Size = new System.Drawing.Size(15, 14);
            this.enableDuplex.TabIndex = 3;
            this.enableDuplex.UseVisualStyleBackColor = true;
            this.enableDuplex.CheckedChanged += new System.EventHandler(this.enableDuplex_CheckedChanged);
            // 
            // lSC_PAGFAC
            // 
            this.lSC_PAGFAC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lSC_PAGFAC.ForeColor = System.Drawing.Color.Black;
            this.lSC_PAGFAC.Location = new System.Drawing.Point(50, 109);
            this.lSC_PAGFAC.Name = "lSC_PAGFAC";
            this.lSC_PAGFAC.Size = new System.Drawing.Size(233, 19);
            this.lSC_PAGFAC.TabIndex = 89;
            this.lSC_PAGFAC.Tag = "Número máximo de páginas por documento";
            this.lSC_PAGFAC.Text = "Número máximo de páginas por documento  :";
            this.lSC_PAGFAC.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lenableFeeder
            // 
            this.lenableFeeder.AutoSize = true;
            this.lenableFeeder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lenableFeeder.ForeColor = System.Drawing.Color.Black;
            this.lenableFeeder.Location = new System.Drawing.Point(31, 61);
            this.lenableFeeder.Name = "lenableFeeder";
            this.lenableFeeder.Size = new System.Drawing.Size(62, 13);
            this.lenableFeeder.TabIndex = 91;
            this.lenableFeeder.Tag = "";
            this.lenableFeeder.Text = "Alimentador";
            this.lenableFeeder.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lenableFeeder.Click += new System.EventHandler(this.lenableFeeder_Click);
            // 
            // lenableDuplex
            // 
            this.lenableDuplex.AutoSize = true;
            this.lenableDuplex.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lenableDuplex.ForeColor = System.Drawing.Color.Black;
            this.lenableDuplex.Location = new System.Drawing.Point(115, 61);
            this.lenableDuplex.Name = "lenableDuplex";
            this.lenableDuplex.Size = new System.Drawing.Size(40, 13);
            this.lenableDuplex.TabIndex = 92;
            this.lenableDuplex.Tag = "";
            this.lenableDuplex.Text = "Duplex";
            this.lenableDuplex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lenableDuplex.Click += new System.EventHandler(this.lenableDuplex_Click);
            // 
            // lenableHorizontal
            // 
            this.lenableHorizontal.AutoSize = true;
            this.lenableHorizontal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lenableHorizontal.ForeColor = System.Drawing.Color.Black;
            this.lenableHorizontal.Location = new System.Drawing.Point(181, 61);
            this.lenableHorizontal.Name = "lenableHorizontal";
            this.lenableHorizontal.Size = new System.Drawing.Size(54, 13);
            this.lenableHorizontal.TabIndex = 93;
            this.lenableHorizontal.Tag = "";
            this.lenableHorizontal.Text = "Horizontal";
            this.lenableHorizontal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lenableHorizontal.Click += new System.EventHandler(this.lenableHorizontal_Click);
            // 
            // bselect
            // 
            this.bselect.Location = new System.Drawing.Point(14, 17);
            this.bselect.Name = "bselect";
            this.bselect.Size = new System.Drawing.Size(375, 24);
            this.bselect.TabIndex = 1;
            this.bselect.TabStop = false;
            this.bselect.Text = "Seleccioné el escáner ...";
            this.bselect.UseVisualStyleBackColor = true;
            this.bselect.Click += new System.EventHandler(this.bselect_Click);
            // 
            // cGI_DOCU_OCR
            // 
            this.cGI_DOCU_OCR.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cGI_DOCU_OCR.FormattingEnabled = true;
            this.cGI_DOCU_OCR.Location = new System.Drawing.Point(273, 55);
            this.cGI_DOCU_OCR.Name = "cGI_DOCU_OCR";
            this.cGI_DOCU_OCR.Size = new System.Drawing.Size(116, 21);
            this.cGI_DOCU_OCR.TabIndex = 101;
            this.cGI_DOCU_OCR.SelectedIndexChanged += new System.EventHandler(this.cGI_DOCU_OCR_SelectedIndexChanged);
            // 
            // lGI_DOCU_OCR
            // 
            this.lGI_DOCU_OCR.AutoSize = true;
            this.lGI_DOCU_OCR.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lGI_DOCU_OCR.ForeColor = System.Drawing.Color.Black;
            this.lGI_DOCU_OCR.Location = new System.Drawing.Point(244, 61);
            this.lGI_DOCU_OCR.Name = "lGI_DOCU_OCR";
            this.lGI_DOCU_OCR.Size = new System.Drawing.Size(28, 13);
            this.lGI_DOCU_OCR.TabIndex = 102;
            this.lGI_DOCU_OCR.Tag = "";
            this.lGI_DOCU_OCR.Text = "Tipo";
            this.lGI_DOCU_OCR.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(452, 115);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(306, 20);
            this.label1.TabIndex = 103;
            this.label1.Tag = "";
            this.label1.Text = "Valor (es hoja en blanco) obtenido de la última página escaneada";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Tssc_idblank_ult
            // 
            this.Tssc_idblank_ult.Location = new System.Drawing.Point(563, 138);
            this.Tssc_idblank_ult.Name = "Tssc_idblank_ult";
            this.Tssc_idblank_ult.Size = new System.Drawing.Size(83, 20);
            this.Tssc_idblank_ult.TabIndex = 106;
            this.Tssc_idblank_ult.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lenableVarios
            // 
            this.lenableVarios.AutoSize = true;
            this.lenableVarios.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lenableVarios.ForeColor = System.Drawing.Color.Black;
            this.lenableVarios.Location = new System.Drawing.Point(31, 82);
            this.lenableVarios.Name = "lenableVarios";
            this.lenableVarios.Size = new System.Drawing.Size(285, 13);
            this.lenableVarios.TabIndex = 108;
            this.lenableVarios.Tag = "";
            this.lenableVarios.Text = "Concatenar en un mismo documento varias digitalizaciones";
            this.lenableVarios.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lenableVarios.Click += new System.EventHandler(this.lenableVarios_Click);
            // 
            // enableVarios
            // 
            this.enableVarios.AutoSize = true;
            this.enableVarios.Location = new System.Drawing.Point(18, 81);
            this.enableVarios.Name = "enableVarios";
            this.enableVarios.Size = new System.Drawing.Size(15, 14);
            this.enableVarios.TabIndex = 107;
            this.enableVarios.UseVisualStyleBackColor = true;
            this.enableVarios.CheckedChanged += new System.EventHandler(this.enableVarios_CheckedChanged);
            // 
            // lFacLabel
            // 
            this.lFacLabel.AutoSize = true;
            this.lFacLabel.Location = new System.Drawing.Point(39, 303);
            this.lFacLabel.Name = "lFacLabel";
            this.lFacLabel.Size = new System.Drawing.Size(34, 13);
            this.lFacLabel.TabIndex = 109;
            this.lFacLabel.Tag = "";
            this.lFacLabel.Text = ".........";
            // 
            // btest
            // 
            this.btest.Location = new System.Drawing.Point(346, 94);
            this.btest.Name = "btest";
            this.btest.Size = new System.Drawing.Size(28, 24);
            this.btest.TabIndex = 110;
            this.btest.TabStop = false;
            this.btest.Text = "T";
            this.btest.UseVisualStyleBackColor = true;
            this.btest.Visible = false;
            this.btest.Click += new System.EventHandler(this.btest_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(402, 366);
            this.Controls.Add(this.btest);
            this.Controls.Add(this.lFacLabel);
            this.Controls.Add(this.lenableVarios);
            this.Controls.Add(this.enableVarios);
            this.Controls.Add(this.Tssc_idblank_ult);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cGI_DOCU_OCR);
            this.Controls.Add(this.bselect);
            this.Controls.Add(this.lenableHorizontal);
            this.Controls.Add(this.lenableDuplex);
            this.Controls.Add(this.lenableFeeder);
            this.Controls.Add(this.enableHorizontal);
            this.Controls.Add(this.enableFeeder);
            this.Controls.Add(this.totalPageLabel);
            this.Controls.Add(this.tSC_PAGFAC);
            this.Controls.Add(this.enableDuplex);
            this.Controls.Add(this.lSC_PAGFAC);
            this.Controls.Add(this.enableTWIMGI);
            this.Controls.Add(this.Progreso_CMD);
            this.Controls.Add(this.XferCount_1_CMD);
            this.Controls.Add(this.enableCMD);
            this.Controls.Add(this.totalFacLabel);
            this.Controls.Add(this.ButtonScan);
            this.Controls.Add(this.bconfig);
            this.Controls.Add(this.lGI_DOCU_OCR);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "HZENBEVIK";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
