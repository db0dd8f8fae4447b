/*
 * Builds the welcome panel and keeps its layout fitted to the panel's size. InitializeComponent
 * creates the controls at fixed designer positions, then AdjustComponent swaps in resource texts,
 * bolds the heading and reruns ArrangeItems on each size change. The controller wires the buttons
 * through SetActions and moves focus through SetFocusScreen.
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
    /// Welcome screen: a bold heading, the welcome text, and Next (search for updates) and Close.
    /// MainFrame clears the masthead for this screen, so the heading carries the title.
    /// </summary>
    public class Welcome : Panel, FocusScreen
    {
        private SULabel heading;
        private SULabel message;
        private SUButton next;
        private SUButton close;
        private RendavanLogger logger = RendavanLogger.Instance;

        public Welcome() : base()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since it uses the controls created there.
            AdjustComponent();
        }

        private void InitializeComponent()
        {
            this.heading = new Rendavan.Gui.CustomComponents.SULabel();
            this.message = new Rendavan.Gui.CustomComponents.SULabel();
            this.next = new Rendavan.Gui.CustomComponents.SUButton();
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
            this.heading.Text = "Welcome to Thin Installer";
            // 
            // message
            // 
            this.message.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.message.Location = new System.Drawing.Point(21, 57);
            this.message.Name = "message";
            this.message.Size = new System.Drawing.Size(463, 60);
            this.message.TabIndex = 1;
            this.message.Text = "Click Next to search for new updates.";
            // 
            // next
            // 
            this.next.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.next.Location = new System.Drawing.Point(325, 361);
            this.next.Name = "next";
            this.next.TabIndex = 2;
            this.next.Text = "Next >";
            // 
            // close
            // 
            this.close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.close.Location = new System.Drawing.Point(410, 361);
            this.close.Name = "close";
            this.close.TabIndex = 3;
            this.close.Text = "Close";
            // 
            // Welcome
            // 
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.heading);
            this.Controls.Add(this.message);
            this.Controls.Add(this.next);
            this.Controls.Add(this.close);
            this.Name = "Welcome";
            this.Size = new System.Drawing.Size(505, 404);
            this.ResumeLayout(false);
        }

        private void AdjustComponent()
        {
            logger.Fine("Adjusting the Welcome screen...");
            SetNLSTexts();
            heading.Font = Tools.BoldFont;
            SizeChanged += new EventHandler(AdjustSize);
            // Runs after the texts and bold font are set, because the sizes are measured from
            // them.
            ArrangeItems();
        }

        private void SetNLSTexts()
        {
            heading.Text = ResourceManager.GetString("WELCOME_HEADING_TEXT");
            // This program has no scheduler screen, so the text that does not offer one is shown.
            message.Text = ResourceManager.WelcomeTextNoScheduler;
            next.Text = ResourceManager.GetString("NEXT_TEXT");
            close.Text = ResourceManager.GetString("MINI_CLOSE_TEXT");
        }

        private void AdjustSize(object sender, EventArgs args)
        {
            ArrangeItems();
        }

        /// <summary>
        /// Heading and text stack down from the top; Next and Close sit bottom right with a 10
        /// px gap, e.g. Width 505 and two 75 px buttons put Next at x = 325.
        /// </summary>
        private void ArrangeItems()
        {
            int ypos = 25;
            // Leaves the 21 px left margin from InitializeComponent plus a 20 px right margin, as
            // ArrangeItem keeps each label's X.
            heading.Width = Width - 41;
            message.Width = Width - 41;
            // The heading's wrapped height plus a 15 px gap moves the message down, e.g. a 17 px
            // heading puts it at y = 25 + 17 + 15 = 57.
            ypos += Tools.ArrangeItem(heading, ypos, 15);
            Tools.ArrangeItem(message, ypos, 0);
            next.Size = Tools.GetLineSize(next);
            close.Size = Tools.GetLineSize(close);
            // Keeps the buttons 20 px above the bottom edge, e.g. Height 404 and a 23 px button
            // give y = 361.
            int yline = Height - 20 - close.Height;
            close.Location = new Point(Width - 20 - close.Width, yline);
            next.Location = new Point(close.Location.X - 10 - next.Width, yline);
        }

        public void SetFocusScreen()
        {
            next.Focus();
        }

        /// <summary>
        /// eh[0] handles Next (search) and eh[1] handles Close.
        /// </summary>
        public void SetActions(EventHandler[] eh)
        {
            // eh needs at least two entries; fewer throws IndexOutOfRangeException.
            next.Click += eh[0];
            close.Click += eh[1];
        }
    }
}
