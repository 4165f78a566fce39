namespace WindowsFormsApplication1
{
    partial class Fo_HTTP_Login_WEB
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.LBOX = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // LBOX
            // 
            this.LBOX.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LBOX.FormattingEnabled = true;
            this.LBOX.ItemHeight = 14;
            this.LBOX.Location = new System.Drawing.Point(0, 1);
            this.LBOX.Name = "LBOX";
            this.LBOX.Size = new System.Drawing.Size(351, 144);
            this.LBOX.TabIndex = 3;
            this.LBOX.SelectedIndexChanged += new System.EventHandler(this.LBOX_SelectedIndexChanged);
            // 
            // Fo_HTTP_Login_WEB
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(388, 162);
            this.Controls.Add(this.LBOX);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Fo_HTTP_Login_WEB";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Seleccione WEB | EMPRESA | USUARIO";
            this.Load += new System.EventHandler(this.Fo_HTTP_Login_WEB_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListBox LBOX;
    }
}
