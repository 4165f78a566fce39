namespace WindowsFormsApplication1
{
    partial class Fo_PFX
    {
        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            LBOX = new System.Windows.Forms.ListBox();
            CancelButtonX = new System.Windows.Forms.Button();
            OkButton = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // LBOX
            // 
            LBOX.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            LBOX.FormattingEnabled = true;
            LBOX.ItemHeight = 14;
            LBOX.Location = new System.Drawing.Point(12, 14);
            LBOX.Name = "LBOX";
            LBOX.Size = new System.Drawing.Size(614, 186);
            LBOX.TabIndex = 0;
            LBOX.SelectedIndexChanged += new System.EventHandler(LBOX_SelectedIndexChanged);
            // 
            // CancelButtonX
            // 
            CancelButtonX.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            CancelButtonX.Location = new System.Drawing.Point(343, 217);
            CancelButtonX.Name = "CancelButtonX";
            CancelButtonX.Size = new System.Drawing.Size(133, 23);
            CancelButtonX.TabIndex = 27;
            CancelButtonX.Text = "&Cancelar";
            CancelButtonX.UseVisualStyleBackColor = true;
            // 
            // OkButton
            // 
            OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            OkButton.Location = new System.Drawing.Point(170, 216);
            OkButton.Name = "OkButton";
            OkButton.Size = new System.Drawing.Size(133, 23);
            OkButton.TabIndex = 26;
            OkButton.Text = "&Aceptar";
            OkButton.UseVisualStyleBackColor = true;
            OkButton.Click += new System.EventHandler(OkButton_Click);
            // 
            // Fo_PFX
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(638, 255);
            Controls.Add(CancelButtonX);
            Controls.Add(OkButton);
            Controls.Add(LBOX);
            Name = "Fo_PFX";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Seleccione Certificado";
            Load += new System.EventHandler(FoPFX_Load);
            ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox LBOX;
        private System.Windows.Forms.Button CancelButtonX;
        private System.Windows.Forms.Button OkButton;

    }
}
