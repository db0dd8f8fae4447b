using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens {
	/// <summary>
	/// The About dialog of the help bar: the about image, the product name, and the version and
	/// build date that Startup reads from ApplicationInfo.txt. OK closes it.
	/// </summary>
	public class About : Form
	{
		private PictureBox image;
		private SULabel productname;
		private SULabel version;
		private SULabel builddate;
		private SUButton ok;
		private RendavanLogger logger = RendavanLogger.Instance;

		public About()
		{
			InitializeComponent();
			AdjustComponent();
		}

		private void InitializeComponent() {
			this.image = new System.Windows.Forms.PictureBox();
			this.productname = new Rendavan.Gui.CustomComponents.SULabel();
			this.version = new Rendavan.Gui.CustomComponents.SULabel();
			this.builddate = new Rendavan.Gui.CustomComponents.SULabel();
			this.ok = new Rendavan.Gui.CustomComponents.SUButton();
			this.SuspendLayout();
			// 
			// image
			// 
			this.image.Location = new System.Drawing.Point(0, 0);
			this.image.Name = "image";
			this.image.Size = new System.Drawing.Size(380, 60);
			this.image.SizeMode = PictureBoxSizeMode.StretchImage;
			this.image.TabIndex = 0;
			this.image.TabStop = false;
			// 
			// productname
			// 
			this.productname.Location = new System.Drawing.Point(20, 75);
			this.productname.Name = "productname";
			this.productname.Size = new System.Drawing.Size(340, 17);
			this.productname.TabIndex = 1;
			this.productname.Text = "Thin Installer";
			// 
			// version
			// 
			this.version.Location = new System.Drawing.Point(20, 100);
			this.version.Name = "version";
			this.version.Size = new System.Drawing.Size(340, 17);
			this.version.TabIndex = 2;
			this.version.Text = "Version";
			// 
			// builddate
			// 
			this.builddate.Location = new System.Drawing.Point(20, 120);
			this.builddate.Name = "builddate";
			this.builddate.Size = new System.Drawing.Size(340, 17);
			this.builddate.TabIndex = 3;
			this.builddate.Text = "Build date";
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.Location = new System.Drawing.Point(285, 150);
			this.ok.Name = "ok";
			this.ok.TabIndex = 4;
			this.ok.Text = "OK";
			// 
			// About
			// 
			this.AcceptButton = this.ok;
			this.CancelButton = this.ok;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(380, 190);
			this.Controls.Add(this.image);
			this.Controls.Add(this.productname);
			this.Controls.Add(this.version);
			this.Controls.Add(this.builddate);
			this.Controls.Add(this.ok);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About";
			this.ResumeLayout(false);
		}

		private void AdjustComponent()
		{
			logger.Fine("Adjusting the About dialog...");
			SetNLSTexts();
			this.Icon = ResourceManager.Icon;
			image.Image = ResourceManager.About;
			productname.Font = Tools.BoldFont;
			ArrangeItems();
		}

		private void SetNLSTexts()
		{
			this.Text = ResourceManager.GetString("ABOUT_TEXT");
			productname.Text = ResourceManager.ProductName;
			version.Text = ResourceManager.GetString("VERSION_TEXT", InfoUtilities.BuildVersion);
			builddate.Text = ResourceManager.GetString("BUILD_DATE_TEXT", InfoUtilities.BuildDate);
			ok.Text = ResourceManager.GetString("OK_TEXT");
		}

		/// <summary>
		/// The image spans the top; the three lines stack under it 20 px in, and OK sits bottom
		/// right, e.g. a 380 px wide client area and a 75 px button put OK at x = 285.
		/// </summary>
		private void ArrangeItems()
		{
			image.Width = ClientSize.Width;
			int y = image.Height + 15;
			productname.Width = ClientSize.Width - 40;
			version.Width = ClientSize.Width - 40;
			builddate.Width = ClientSize.Width - 40;
			y += Tools.ArrangeItem(productname, y, 8);
			y += Tools.ArrangeItem(version, y, 3);
			y += Tools.ArrangeItem(builddate, y, 15);
			ok.Size = Tools.GetLineSize(ok);
			ok.Location = new Point(ClientSize.Width - 20 - ok.Width, y);
			ClientSize = new Size(ClientSize.Width, y + ok.Height + 15);
		}
	}
}
