/*
 * Builds the screen shown when nothing needs installing, with a heading, an explanation and a
 * Close button. The constructor builds the controls, loads their texts from resources, makes the
 * heading bold and lays everything out. The same layout runs again on every size change. The
 * caller wires Close through SetActions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;

namespace Rendavan.Gui.FlowScreens
{
    /// <summary>
    /// Shown when the search finds nothing to install: a bold heading, a line of explanation and
    /// Close.
    /// </summary>
    public class UpToDate : Panel, FocusScreen
    {
        private SULabel heading;
        private SULabel message;
        private SUButton close;
        private RendavanLogger logger = RendavanLogger.Instance;

        public UpToDate() : base()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it sets texts and fonts on the controls
            // created there.
            AdjustComponent();
        }

        private void InitializeComponent()
        {
            this.heading = new Rendavan.Gui.CustomComponents.SULabel();
            this.message = new Rendavan.Gui.CustomComponents.SULabel();
            this.close = new Rendavan.Gui.CustomComponents.SUButton();
            this.SuspendLayout();
            // 
            // heading
            // 
            this.heading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.heading.Location = new System.Drawing.Point(21, 25);
            this.heading.Name = "heading";
            this.heading.Size = new System.Drawing.Size(463, 17);
            this.heading.TabIndex = 0;
            this.heading.Text = "Your system is up to date.";
            // 
            // message
            // 
            this.message.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.message.Location = new System.Drawing.Point(21, 57);
            this.message.Name = "message";
            this.message.Size = new System.Drawing.Size(463, 30);
            this.message.TabIndex = 1;
            this.message.Text = "Thin Installer found no new updates for your system.";
            // 
            // close
            // 
            this.close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.close.Location = new System.Drawing.Point(410, 361);
            this.close.Name = "close";
            this.close.TabIndex = 2;
            this.close.Text = "Close";
            // 
            // UpToDate
            // 
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.heading);
            this.Controls.Add(this.message);
            this.Controls.Add(this.close);
            this.Name = "UpToDate";
            this.Size = new System.Drawing.Size(505, 404);
            this.ResumeLayout(false);
        }

        private void AdjustComponent()
        {
            logger.Fine("Adjusting the Up to Date screen...");
            SetNLSTexts();
            heading.Font = Tools.BoldFont;
            SizeChanged += new EventHandler(AdjustSize);
            ArrangeItems();
        }

        private void SetNLSTexts()
        {
            heading.Text = ResourceManager.GetString("UP_TO_DATE_HEADING_TEXT");
            message.Text = ResourceManager.GetString("UP_TO_DATE_MESSAGE_TEXT");
            close.Text = ResourceManager.GetString("MINI_CLOSE_TEXT");
        }

        private void AdjustSize(object sender, EventArgs args)
        {
            ArrangeItems();
        }

        private void ArrangeItems()
        {
            int ypos = 25;
            heading.Width = Width - 41;
            message.Width = Width - 41;
            // The value ArrangeItem returns moves ypos down, so the message starts below the
            // heading.
            ypos += Tools.ArrangeItem(heading, ypos, 15);
            Tools.ArrangeItem(message, ypos, 0);
            close.Size = Tools.GetLineSize(close);
            // Close sits 20 px from the right and bottom edges; a 75x23 button on a 505x404 panel
            // lands at (410, 361).
            close.Location = new Point(Width - 20 - close.Width, Height - 20 - close.Height);
        }

        public void SetFocusScreen()
        {
            close.Focus();
        }

        /// <summary>
        /// Only eh[0] is used: it handles Close.
        /// </summary>
        public void SetActions(EventHandler[] eh)
        {
            // eh needs at least one element.
            close.Click += eh[0];
        }
    }
}
