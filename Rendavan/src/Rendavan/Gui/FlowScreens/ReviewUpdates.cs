using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
    /// <summary>
    /// Review screen: the updates ticked on the pick list, under the heading of their severity,
    /// each with its version and download size, the total, and Back, Install and Cancel.
    /// It keeps every UpdateDetails of the pick list, ticked or not, so that Back rebuilds the
    /// pick list with the same choices.
    /// </summary>
    public class ReviewUpdates : Panel, FocusScreen
    {
        private SULabel heading;
        private Panel updatespanel;
        private SULabel selected;
        private SUButton back;
        private SUButton install;
        private SUButton cancel;
        private UpdateDetails[] critical;
        private UpdateDetails[] recommended;
        private UpdateDetails[] optional;
        /// <summary>
        /// The rows of updatespanel from top to bottom: a bold severity heading, then one row per
        /// ticked update of that severity.
        /// </summary>
        private ArrayList rows = new ArrayList();
        private RendavanLogger logger = RendavanLogger.Instance;

        public ReviewUpdates(UpdateDetails[] critical, UpdateDetails[] recommended, UpdateDetails[] optional) : base()
        {
            this.critical = critical;
            this.recommended = recommended;
            this.optional = optional;
            InitializeComponent();
            AdjustComponent();
        }

        private void InitializeComponent()
        {
            this.heading = new Rendavan.Gui.CustomComponents.SULabel();
            this.updatespanel = new System.Windows.Forms.Panel();
            this.selected = new Rendavan.Gui.CustomComponents.SULabel();
            this.back = new Rendavan.Gui.CustomComponents.SUButton();
            this.install = new Rendavan.Gui.CustomComponents.SUButton();
            this.cancel = new Rendavan.Gui.CustomComponents.SUButton();
            this.SuspendLayout();
            // 
            // heading
            // 
            this.heading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.heading.Location = new System.Drawing.Point(21, 15);
            this.heading.Name = "heading";
            this.heading.Size = new System.Drawing.Size(463, 30);
            this.heading.TabIndex = 0;
            this.heading.Text = "Review the updates you selected, then click Install.";
            // 
            // updatespanel
            // 
            this.updatespanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.updatespanel.AutoScroll = true;
            this.updatespanel.BackColor = SystemColors.Window;
            this.updatespanel.BorderStyle = BorderStyle.Fixed3D;
            this.updatespanel.Location = new System.Drawing.Point(15, 50);
            this.updatespanel.Name = "updatespanel";
            this.updatespanel.Size = new System.Drawing.Size(475, 300);
            this.updatespanel.TabIndex = 1;
            // 
            // selected
            // 
            this.selected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.selected.AutoSize = true;
            this.selected.Location = new System.Drawing.Point(21, 369);
            this.selected.Name = "selected";
            this.selected.Size = new System.Drawing.Size(174, 17);
            this.selected.TabIndex = 2;
            this.selected.Text = "Total selected: 0 updates, 0 Bytes";
            // 
            // back
            // 
            this.back.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.back.Location = new System.Drawing.Point(240, 369);
            this.back.Name = "back";
            this.back.TabIndex = 3;
            this.back.Text = "< Back";
            // 
            // install
            // 
            this.install.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.install.Location = new System.Drawing.Point(325, 369);
            this.install.Name = "install";
            this.install.TabIndex = 4;
            this.install.Text = "Install";
            // 
            // cancel
            // 
            this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancel.Location = new System.Drawing.Point(410, 369);
            this.cancel.Name = "cancel";
            this.cancel.TabIndex = 5;
            this.cancel.Text = "Cancel";
            // 
            // ReviewUpdates
            // 
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.heading);
            this.Controls.Add(this.updatespanel);
            this.Controls.Add(this.selected);
            this.Controls.Add(this.back);
            this.Controls.Add(this.install);
            this.Controls.Add(this.cancel);
            this.Name = "ReviewUpdates";
            this.Size = new System.Drawing.Size(505, 404);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Every UpdateDetails the pick list had, in critical, recommended, optional order, with
        /// the tick each one had there.
        /// </summary>
        public UpdateDetails[] AllUpdateDetails
        {
            get
            {
                ArrayList all = new ArrayList();
                all.AddRange(critical);
                all.AddRange(recommended);
                all.AddRange(optional);
                return (UpdateDetails[]) all.ToArray(typeof(UpdateDetails));
            }
        }

        private void AdjustComponent()
        {
            logger.Fine("Adjusting the Review screen...");
            SetNLSTexts();
            AddSeverity("CRITICAL_TAB_TEXT", critical);
            AddSeverity("RECOMMENDED_TAB_TEXT", recommended);
            AddSeverity("OPTIONAL_TAB_TEXT", optional);
            SizeChanged += new EventHandler(AdjustSize);
            ArrangeItems();
        }

        private void SetNLSTexts()
        {
            heading.Text = ResourceManager.GetString("REVIEW_UPDATES_HEADING_TEXT");
            back.Text = ResourceManager.GetString("BACK_TEXT");
            install.Text = ResourceManager.GetString("INSTALL_TEXT");
            cancel.Text = ResourceManager.GetString("CANCEL_TEXT");

            int count = 0;
            long size = 0;
            foreach (UpdateDetails ud in AllUpdateDetails)
            {
                if (ud.Checked)
                {
                    count++;
                    size += ud.Update.DownloadSize;
                }
            }
            selected.Text = ResourceManager.GetString("SELECTED_UPDATES_TEXT", new string[] { count + "", Tools.GetByteSize(size) });
        }

        /// <summary>
        /// Adds the heading of one severity, with the number of its ticked updates, and a row for
        /// each of them; a severity with none ticked adds nothing.
        /// </summary>
        private void AddSeverity(string key, UpdateDetails[] details)
        {
            ArrayList ticked = new ArrayList();
            foreach (UpdateDetails ud in details)
                if (ud.Checked)
                    ticked.Add(ud.Update);
            if (ticked.Count == 0)
                return;

            SULabel severity = new SULabel();
            severity.Name = "severity";
            severity.Font = Tools.BoldFont;
            severity.Text = ResourceManager.GetString(key, new string[] { ticked.Count + "" });
            AddRow(severity, null);

            foreach (Update u in ticked)
            {
                SULabel title = new SULabel();
                title.Name = "title";
                title.AutoEllipsis = true;
                title.Text = u.Title + " - " + ResourceManager.GetString("VERSION_TEXT", new string[] { u.Package.Version });
                SULabel size = new SULabel();
                size.Name = "size";
                size.Text = Tools.GetByteSize(u.DownloadSize);
                AddRow(title, size);
            }
        }

        /// <summary>
        /// A row is a label on the left and, for an update, its size on the right.
        /// </summary>
        private void AddRow(SULabel left, SULabel right)
        {
            updatespanel.Controls.Add(left);
            if (right != null)
                updatespanel.Controls.Add(right);
            rows.Add(new SULabel[] { left, right });
        }

        private void AdjustSize(object sender, EventArgs args)
        {
            ArrangeItems();
        }

        /// <summary>
        /// Heading at the top, then the list down to the button row; Back, Install and Cancel are
        /// right-aligned with 10 px gaps and the total sits left on the same line. In the list a
        /// severity heading is indented 10 px and its updates 25 px, each size right-aligned.
        /// </summary>
        private void ArrangeItems()
        {
            int yy = 15;
            heading.Width = Width - 41;
            yy += Tools.ArrangeItem(heading, yy, 5);

            back.Size = Tools.GetLineSize(back);
            install.Size = Tools.GetLineSize(install);
            cancel.Size = Tools.GetLineSize(cancel);
            int yline = Height - 20 - cancel.Height;
            cancel.Location = new Point(Width - 20 - cancel.Width, yline);
            install.Location = new Point(cancel.Location.X - 10 - install.Width, yline);
            back.Location = new Point(install.Location.X - 10 - back.Width, yline);
            selected.Location = new Point(21, yline + 4);

            updatespanel.Location = new Point(15, yy);
            updatespanel.Size = new Size(Width - 30, yline - 10 - yy);

            int inner = updatespanel.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            int y = 10 + updatespanel.AutoScrollPosition.Y;
            foreach (SULabel[] row in rows)
            {
                SULabel left = row[0];
                SULabel right = row[1];
                int height = Tools.GetLineSize(left).Height;
                if (right == null)
                {
                    // A severity heading, with a gap above it when it is not the first row.
                    if (y > 10 + updatespanel.AutoScrollPosition.Y)
                        y += 8;
                    left.Location = new Point(10, y);
                    left.Size = new Size(inner - 20, height);
                }
                else
                {
                    Size size = Tools.GetLineSize(right);
                    right.Size = size;
                    right.Location = new Point(inner - 10 - size.Width, y);
                    left.Location = new Point(25, y);
                    left.Size = new Size(Math.Max(0, right.Location.X - 35), height);
                }
                y += height;
            }
        }

        public void SetFocusScreen()
        {
            install.Focus();
        }

        /// <summary>
        /// eh[0] handles Back, eh[1] Install and eh[2] Cancel.
        /// </summary>
        public void SetActions(EventHandler[] eh)
        {
            back.Click += eh[0];
            install.Click += eh[1];
            cancel.Click += eh[2];
        }
    }
}
