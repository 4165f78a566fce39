namespace WindowsFormsApplication1
{
    partial class Fo_HTTP_Login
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
            this.label1 = new System.Windows.Forms.Label();
            this.tPASSWORD = new System.Windows.Forms.TextBox();
            this.lUSUARIO = new System.Windows.Forms.Label();
            this.tMAIL = new System.Windows.Forms.TextBox();
            this.BConnecta = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.label1.Location = new System.Drawing.Point(13, 47);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 12);
            this.label1.TabIndex = 109;
            this.label1.Text = "Contraseña ";
            // 
            // tPASSWORD
            // 
            this.tPASSWORD.Location = new System.Drawing.Point(116, 43);
            this.tPASSWORD.Name = "tPASSWORD";
            this.tPASSWORD.PasswordChar = '#';
            this.tPASSWORD.Size = new System.Drawing.Size(224, 20);
            this.tPASSWORD.TabIndex = 0;
            this.tPASSWORD.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tPASSWORD_KeyPress);
            // 
            // lUSUARIO
            // 
            this.lUSUARIO.AutoSize = true;
            this.lUSUARIO.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F);
            this.lUSUARIO.Location = new System.Drawing.Point(13, 21);
            this.lUSUARIO.Name = "lUSUARIO";
            this.lUSUARIO.Size = new System.Drawing.Size(75, 12);
            this.lUSUARIO.TabIndex = 108;
            this.lUSUARIO.Text = "Cuenta de correo";
            // 
            // tMAIL
            // 
            this.tMAIL.Location = new System.Drawing.Point(116, 17);
            this.tMAIL.Name = "tMAIL";
            this.tMAIL.Size = new System.Drawing.Size(224, 20);
            this.tMAIL.TabIndex = 2;
            this.tMAIL.Text = "ejemplo@empresa.example";
            this.tMAIL.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tMAIL_KeyPress);
            // 
            // BConnecta
            // 
            this.BConnecta.Location = new System.Drawing.Point(210, 70);
            this.BConnecta.Name = "BConnecta";
            this.BConnecta.Size = new System.Drawing.Size(128, 25);
            this.BConnecta.TabIndex = 1;
            this.BConnecta.TabStop = false;
            this.BConnecta.Text = "Conectar";
            this.BConnecta.UseVisualStyleBackColor = true;
            this.BConnecta.Click += new System.EventHandler(this.BConnecta_Click);
            // 
            // Fo_HTTP_Login
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(362, 112);
            this.Controls.Add(this.BConnecta);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tPASSWORD);
            this.Controls.Add(this.lUSUARIO);
            this.Controls.Add(this.tMAIL);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Fo_HTTP_Login";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pantalla de conexión";
            this.Load += new System.EventHandler(this.Fo_HTTP_Login_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tPASSWORD;
        private System.Windows.Forms.Label lUSUARIO;
        private System.Windows.Forms.TextBox tMAIL;
        private System.Windows.Forms.Button BConnecta;
    }
}
