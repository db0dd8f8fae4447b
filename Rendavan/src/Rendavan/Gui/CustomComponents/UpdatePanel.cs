using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// One row of a pick-list tab: a check box with the update's title and version, its
	/// download size, and links to its readme, licence and web page. Each link's Tag is the
	/// Update, and its Click goes to the handler of the same position in the tab's actions
	/// (0 readme, 1 licence, 2 web page).
	/// </summary>
	public class UpdatePanel : Panel {

		private UpdateDetails details;
		private SUCheckBox checkbox;
		private SULabel size;
		private FlowLayoutPanel links;

		/// <summary>
		/// Ticking or unticking calls coreqhandler (with the check box as sender) and then
		/// diskhandler.
		/// </summary>
		public UpdatePanel(UpdateDetails details, EventHandler coreqhandler, EventHandler diskhandler, EventHandler[] eh) : base() {
			this.details = details;
			this.checkbox = new SUCheckBox();
			this.size = new SULabel();
			this.links = new FlowLayoutPanel();
			this.SuspendLayout();
			//
			// checkbox
			//
			this.checkbox.Location = new Point(5, 3);
			this.checkbox.Name = "checkbox";
			this.checkbox.Text = details.Update.Title + " - " + ResourceManager.GetString("VERSION_TEXT", new string[] { details.Update.Package.Version });
			this.checkbox.Checked = details.Checked;
			this.checkbox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.checkbox.CheckedChanged += new EventHandler(OnCheckedChanged);
			if (coreqhandler != null)
				this.checkbox.CheckedChanged += coreqhandler;
			if (diskhandler != null)
				this.checkbox.CheckedChanged += diskhandler;
			//
			// size
			//
			this.size.AutoSize = true;
			this.size.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.size.Name = "size";
			this.size.Text = Tools.GetByteSize(details.Update.DownloadSize);
			//
			// links
			//
			this.links.Location = new Point(25, 0);
			this.links.AutoSize = true;
			this.links.Name = "links";
			AddLink("README_TEXT", details.Update.IsReadmeExist, eh, 0);
			AddLink("LICENSE_TEXT", details.Update.LicenseAvailable, eh, 1);
			AddLink("WEB_PAGE_TEXT", details.Update.URL.Length > 0, eh, 2);
			//
			// UpdatePanel
			//
			this.BackColor = SystemColors.Window;
			this.Controls.Add(this.checkbox);
			this.Controls.Add(this.size);
			this.Controls.Add(this.links);
			this.Name = "UpdatePanel";
			this.ResumeLayout(false);
			this.SizeChanged += new EventHandler(AdjustSize);
			AdjustSize(this, EventArgs.Empty);
		}

		private void AddLink(string key, bool shown, EventHandler[] eh, int action) {
			if (!shown || eh == null || eh.Length <= action || eh[action] == null)
				return;
			SULinkLabel link = new SULinkLabel();
			link.AutoSize = true;
			link.Text = ResourceManager.GetString(key);
			link.Tag = details.Update;
			link.Click += eh[action];
			links.Controls.Add(link);
		}

		private void AdjustSize(object sender, EventArgs args) {
			Size line = Tools.GetLineSize(size);
			size.Location = new Point(Width - 10 - line.Width, 5);
			checkbox.Size = new Size(Math.Max(0, size.Location.X - 10), line.Height);
			links.Location = new Point(25, checkbox.Bottom);
			int height = checkbox.Bottom + 3;
			if (links.Controls.Count > 0)
				height += links.Height;
			if (Height != height)
				Height = height;
		}

		private void OnCheckedChanged(object sender, EventArgs args) {
			details.Checked = checkbox.Checked;
		}

		public bool Checked {
			get { return checkbox.Checked; }
		}

		/// <summary>
		/// Setting it runs the same handlers as a click does.
		/// </summary>
		public CheckState UpdateCheckState {
			set { checkbox.CheckState = value; }
		}

		public Update Update {
			get { return details.Update; }
		}

		public UpdateDetails UpdateDetails {
			get { return details; }
		}
	}
}
