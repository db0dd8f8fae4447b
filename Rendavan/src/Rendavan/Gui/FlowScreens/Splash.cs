/*
 * A borderless, centered wait-cursor splash form showing a resource picture with a gray text label
 * over it. The picture is added first, so it sits in front, and the label is brought to the front
 * after the picture loads and whenever SetSpalshText replaces its text.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.Util;
using Rendavan.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens {
	public class Splash : Form
    {
        private Label splashtext;
        private PictureBox image;
        private Container components = null;
        private RendavanLogger logger = RendavanLogger.Instance;

		public Splash()
		{
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent() {
            this.splashtext = new System.Windows.Forms.Label();
            this.image = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // splashtext
            // 
            this.splashtext.BackColor = System.Drawing.Color.White;
            this.splashtext.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.splashtext.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.splashtext.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(119)))), ((int)(((byte)(119)))));
            this.splashtext.Location = new System.Drawing.Point(40, 296);
            this.splashtext.Name = "splashtext";
            this.splashtext.Size = new System.Drawing.Size(432, 56);
            this.splashtext.TabIndex = 1;
            // 
            // image
            // 
            this.image.Location = new System.Drawing.Point(0, 0);
            this.image.Name = "image";
            this.image.Size = new System.Drawing.Size(516, 390);
            this.image.TabIndex = 0;
            this.image.TabStop = false;
            // 
            // Splash
            // 
            this.ClientSize = new System.Drawing.Size(516, 390);
            this.ControlBox = false;
            this.Controls.Add(this.image);
            this.Controls.Add(this.splashtext);
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Splash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "rendavan";
            this.ResumeLayout(false);

        }

        private void AdjustComponent()
        {
            image.Image = ResourceManager.Splash;
            splashtext.BringToFront();
        }

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
		
			base.Dispose(disposing);
		}

        public void SetSpalshText(string sCopyright)
        {
            splashtext.Text = sCopyright;
            splashtext.BringToFront();
        }
    }
}
