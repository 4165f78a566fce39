/*
 * Progress window that Twain.Acquire shows while the TWAIN source works.
 */
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Shows only fixed text, with no progress value or cancel button. With ControlBox off the
    /// title bar gives the user no way to close it, and nothing in this form closes itself.
    /// </summary>
    public class Form4 : Form
    {
        private Label lProgreso;

        public Form4()
        {
            this.lProgreso = new Label();
            this.lProgreso.AutoSize = true;
            this.lProgreso.Location = new System.Drawing.Point(20, 25);
            this.lProgreso.Text = "Digitalizando, espere por favor ...";
            this.ClientSize = new System.Drawing.Size(300, 70);
            this.Controls.Add(this.lProgreso);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Progreso";
        }
    }
}
