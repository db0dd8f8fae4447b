using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Gui.Util;

namespace Rendavan.Gui.CustomComponents {
	/// <summary>
	/// The content of one pick-list tab: a "select all" check box above a scrolling list of
	/// UpdatePanels. The panels sit in the list, so a panel's Parent.Parent is this Tab.
	/// </summary>
	public class Tab : Panel {

		private SUCheckBox checkall;
		private Panel list;
		private ArrayList panels = new ArrayList();
		private string tabname = "";
		private EventHandler diskhandler = null;
		private EventHandler coreqhandler = null;
		private EventHandler checkallhandler = null;
		private EventHandler[] eh = null;

		/// <summary>
		/// True while the "select all" box unticks every update of this tab.
		/// </summary>
		public bool isUncheckAll = false;

		public Tab() : base() {
			this.checkall = new SUCheckBox();
			this.list = new Panel();
			this.SuspendLayout();
			//
			// checkall
			//
			this.checkall.Dock = DockStyle.Top;
			this.checkall.Name = "checkall";
			this.checkall.Padding = new Padding(5, 0, 0, 0);
			this.checkall.Text = ResourceManager.GetString("SELECT_ALL_TEXT");
			this.checkall.Click += new EventHandler(OnCheckAll);
			//
			// list
			//
			this.list.AutoScroll = true;
			this.list.Dock = DockStyle.Fill;
			this.list.Name = "list";
			this.list.BackColor = SystemColors.Window;
			//
			// Tab
			//
			this.BackColor = SystemColors.Window;
			this.Controls.Add(this.list);
			this.Controls.Add(this.checkall);
			this.Name = "Tab";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Set with the string key of the caption; read back as that caption with the number
		/// of updates on the tab, e.g. "Critical Updates (2)".
		/// </summary>
		public string TabName {
			get { return ResourceManager.GetString(tabname, new string[] { ValidUpdatesCount + "" }); }
			set { tabname = value; }
		}

		public ICollection UpdatesList {
			get { return panels; }
		}

		public UpdateDetails[] UpdateDetails {
			get {
				UpdateDetails[] details = new UpdateDetails[panels.Count];
				for (int i = 0; i < panels.Count; i++)
					details[i] = ((UpdatePanel) panels[i]).UpdateDetails;
				return details;
			}
		}

		public int ValidUpdatesCount {
			get { return panels.Count; }
		}

		public int UpdatesCheckedCount {
			get {
				int count = 0;
				foreach (UpdatePanel panel in panels)
					if (panel.Checked)
						count++;
				return count;
			}
		}

		/// <summary>
		/// The sums below are over the ticked updates.
		/// </summary>
		public long DiskSpaceNeeded {
			get {
				long size = 0;
				foreach (UpdatePanel panel in panels)
					if (panel.Checked)
						size += panel.Update.DiskSpaceNeeded;
				return size;
			}
		}

		public long DownloadSize {
			get {
				long size = 0;
				foreach (UpdatePanel panel in panels)
					if (panel.Checked)
						size += panel.Update.DownloadSize;
				return size;
			}
		}

		/// <summary>
		/// The size shown as selected: what the ticked updates download.
		/// </summary>
		public long UpdatesSize {
			get { return DownloadSize; }
		}

		public void SetDiskHandler(EventHandler handler) {
			diskhandler = handler;
		}

		public void SetCoreqCheckHandler(EventHandler handler) {
			coreqhandler = handler;
		}

		public void SetCheckAllHandler(EventHandler handler) {
			checkallhandler = handler;
		}

		/// <summary>
		/// The handlers of each update's links; see UpdatePanel. Set before the updates are
		/// added.
		/// </summary>
		public void SetActions(EventHandler[] eh) {
			this.eh = eh;
		}

		public void AddUpdate(Update update) {
			AddUpdate(new UpdateDetails(update, false));
		}

		public void AddUpdate(UpdateDetails details) {
			UpdatePanel panel = new UpdatePanel(details, coreqhandler, diskhandler, eh);
			panel.Dock = DockStyle.Top;
			panels.Add(panel);
			list.Controls.Add(panel);
			// Docking goes from the back of the z-order to the front, so a new panel brought to the
			// front lands below the earlier ones.
			panel.BringToFront();
			// A panel that comes ticked (back from the review screen) counts in the selected
			// total at once.
			if (details.Checked && diskhandler != null)
				diskhandler(panel, EventArgs.Empty);
		}

		/// <summary>
		/// Ticks the "select all" box when every update of the tab is ticked.
		/// </summary>
		public void CheckUpdate(object sender, EventArgs args) {
			checkall.Checked = panels.Count > 0 && UpdatesCheckedCount == panels.Count;
		}

		private void OnCheckAll(object sender, EventArgs args) {
			isUncheckAll = !checkall.Checked;
			try {
				foreach (UpdatePanel panel in panels)
					panel.UpdateCheckState = checkall.Checked ? CheckState.Checked : CheckState.Unchecked;
			} finally {
				isUncheckAll = false;
			}
			if (checkallhandler != null)
				checkallhandler(this, args);
			CheckUpdate(this, args);
		}
	}
}
