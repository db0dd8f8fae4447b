using System;
using System.Drawing;
using System.Windows.Forms;

using Rendavan.Gui.Util;
using Rendavan.Util.Log;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.FlowScreens
{
    /// <summary>
    /// Install screen, laid out like the search screen: heading, step 1 (download) and step 2
    /// (install) and the package being installed stack down from the top; Pause and Cancel, the
    /// progress balls, the amounts line and the percentage stack up from the bottom.
    /// ProgressThread drives it.
    /// </summary>
    public class InstallProgress : Panel, FocusScreen, ProgressScreen
    {
        private SULabel heading;
        private SUButton pause;
        private SUButton cancel;
        private Step step1;
        private Step step2;
        private PictureBox progressimage;
        private SULabel installingupdate;
        private ProgressBalls progressballs;
        private SULabel percentaje;
        private SULabel downloadxofy;
        private ProgressThread progressthread;
        private RendavanLogger logger = RendavanLogger.Instance;
        private System.Windows.Forms.Panel panel1;

        public InstallProgress() : base()
        {
            // InitializeComponent must run first: AdjustComponent replaces the designer texts with
            // resource texts and lays out controls that only exist after it.
            InitializeComponent();
            AdjustComponent();
        }

        private void InitializeComponent()
        {
            this.percentaje = new Rendavan.Gui.CustomComponents.SULabel();
            this.progressballs = new Rendavan.Gui.CustomComponents.ProgressBalls();
            this.step1 = new Rendavan.Gui.CustomComponents.Step();
            this.step2 = new Rendavan.Gui.CustomComponents.Step();
            this.progressimage = new System.Windows.Forms.PictureBox();
            this.installingupdate = new Rendavan.Gui.CustomComponents.SULabel();
            this.pause = new Rendavan.Gui.CustomComponents.SUButton();
            this.cancel = new Rendavan.Gui.CustomComponents.SUButton();
            this.heading = new Rendavan.Gui.CustomComponents.SULabel();
            this.downloadxofy = new Rendavan.Gui.CustomComponents.SULabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // percentaje
            // 
            this.percentaje.AutoSize = true;
            this.percentaje.Location = new System.Drawing.Point(25, 288);
            this.percentaje.Name = "percentaje";
            this.percentaje.Size = new System.Drawing.Size(70, 17);
            this.percentaje.TabIndex = 5;
            this.percentaje.Text = "0% complete";
            // 
            // progressballs
            // 
            this.progressballs.AccessibleRole = System.Windows.Forms.AccessibleRole.ProgressBar;
            this.progressballs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressballs.Location = new System.Drawing.Point(25, 337);
            this.progressballs.Name = "progressballs";
            this.progressballs.Size = new System.Drawing.Size(455, 14);
            this.progressballs.TabIndex = 5;
            // 
            // step1
            // 
            this.step1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.step1.Location = new System.Drawing.Point(40, 50);
            this.step1.Name = "step1";
            this.step1.Size = new System.Drawing.Size(435, 30);
            this.step1.TabIndex = 2;
            this.step1.TabStop = false;
            // 
            // step2
            // 
            this.step2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.step2.Location = new System.Drawing.Point(40, 80);
            this.step2.Name = "step2";
            this.step2.Size = new System.Drawing.Size(435, 30);
            this.step2.TabIndex = 3;
            this.step2.TabStop = false;
            // 
            // progressimage: empty until ProgressThread sets the download or install image
            // 
            this.progressimage.Location = new System.Drawing.Point(40, 120);
            this.progressimage.Name = "progressimage";
            this.progressimage.Size = new System.Drawing.Size(20, 20);
            this.progressimage.SizeMode = PictureBoxSizeMode.CenterImage;
            this.progressimage.TabStop = false;
            // 
            // installingupdate
            // 
            this.installingupdate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.installingupdate.Location = new System.Drawing.Point(64, 120);
            this.installingupdate.Name = "installingupdate";
            this.installingupdate.Size = new System.Drawing.Size(411, 20);
            this.installingupdate.TabIndex = 4;
            this.installingupdate.Text = " ";
            // 
            // pause
            // 
            this.pause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pause.Location = new System.Drawing.Point(323, 361);
            this.pause.Name = "pause";
            this.pause.TabIndex = 6;
            this.pause.Text = "Pause";
            // 
            // cancel
            // 
            this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancel.Location = new System.Drawing.Point(408, 361);
            this.cancel.Name = "cancel";
            this.cancel.TabIndex = 7;
            this.cancel.Text = "Cancel";
            // 
            // heading
            // 
            this.heading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.heading.Location = new System.Drawing.Point(21, 0);
            this.heading.Name = "heading";
            this.heading.Size = new System.Drawing.Size(463, 30);
            this.heading.TabIndex = 0;
            this.heading.Text = "Please wait while Thin Installer downloads and installs the selected updates.";
            // 
            // downloadxofy
            // 
            this.downloadxofy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.downloadxofy.Location = new System.Drawing.Point(25, 312);
            this.downloadxofy.Name = "downloadxofy";
            this.downloadxofy.Size = new System.Drawing.Size(455, 23);
            this.downloadxofy.TabIndex = 8;
            this.downloadxofy.Text = "You have downloaded x of y, z remaining";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.heading);
            this.panel1.Controls.Add(this.step1);
            this.panel1.Controls.Add(this.step2);
            this.panel1.Controls.Add(this.progressimage);
            this.panel1.Controls.Add(this.installingupdate);
            this.panel1.Location = new System.Drawing.Point(10, 20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(485, 232);
            this.panel1.TabIndex = 9;
            this.panel1.BackColor = SystemColors.Window;
            this.panel1.BorderStyle = BorderStyle.None;
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right)));
            // 
            // InstallProgress
            // 
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.percentaje);
            this.Controls.Add(this.downloadxofy);
            this.Controls.Add(this.progressballs);
            this.Controls.Add(this.pause);
            this.Controls.Add(this.cancel);
            this.Name = "InstallProgress";
            this.Size = new System.Drawing.Size(505, 404);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Set this before Start; the back-reference lets the thread report to this screen.
        /// </summary>
        public ProgressThread ProgressThread
        {
            set
            {
                progressthread = value;
                // The thread keeps this screen to report to, so this setter must run before Start,
                // which otherwise calls Start on null.
                progressthread.ProgressScreen = this;
            }
        }

        /// <summary>
        /// The percentage of the current step.
        /// </summary>
        public int Percentaje
        {
            set
            {
                // The int is turned into a string to fill the resource text's placeholder.
                percentaje.Text = ResourceManager.GetString("PERCENT_COMPLETE_TEXT", value + "");
            }
        }

        /// <summary>
        /// The description of the package being installed.
        /// </summary>
        public string InstallingUpdate
        {
            set
            {
                string text = ResourceManager.GetString("INSTALLING_UPDATE_TEXT", value);
                // It comes on every tick; the layout changes only with the text.
                if (text != installingupdate.Text)
                {
                    installingupdate.Text = text;
                    ArrangeItems();
                }
            }
        }

        public System.Drawing.Image ProgressImage
        {
            set
            {
                progressimage.Image = value;
            }
        }

        /// <summary>
        /// The progress of the whole install, 0 to 99, on the progress balls.
        /// </summary>
        public int OverallProgress
        {
            set
            {
                progressballs.ProgressValue = value;
            }
        }

        /// <summary>
        /// After a pause the button offers to resume, and after a resume to pause again.
        /// </summary>
        public bool Paused
        {
            set
            {
                pause.Text = ResourceManager.GetString(value ? "RESUME_TEXT" : "PAUSE_TEXT");
                // Resume and Pause can differ in length, and ArrangeItems resizes the button to
                // its text and moves it to stay left of Cancel.
                ArrangeItems();
            }
        }

        public void AdjustComponent()
        {
            SetNLSTexts();
            // Registered before the first layout so every later resize lays the screen out again.
            SizeChanged += new EventHandler(AdjustSize);
            ArrangeItems();
        }

        private void SetNLSTexts()
        {
            heading.Text = ResourceManager.GetString("INSTALL_PROGRESS_HEADING_TEXT");
            step1.Text = ResourceManager.GetString("DOWNLOADING_STEP_TEXT");
            step2.Text = ResourceManager.GetString("INSTALLING_STEP_TEXT");
            installingupdate.Text = " ";
            percentaje.Text = ResourceManager.GetString("PERCENT_COMPLETE_TEXT", "0");
            downloadxofy.Text = " ";
            pause.Text = ResourceManager.GetString("PAUSE_TEXT");
            cancel.Text = ResourceManager.GetString("CANCEL_TEXT");
        }

        private void AdjustSize(object sender, EventArgs args)
        {
            ArrangeItems();
        }

        /// <summary>
        /// Example: with Height 404 and 23 px buttons, yline = 404 - 20 - 23 = 361 and the 14 px
        /// progress balls go at 361 - 10 - 14 = 337.
        /// </summary>
        private void ArrangeItems()
        {
            int ypos = 20;
            panel1.Location = new Point(10, ypos);
            int yinpanel = 0;
            // Widths are set before ArrangeItem so that any height it derives comes from the final
            // width.
            heading.Width = Width - 41;
            installingupdate.Width = Width - 95;
            yinpanel += Tools.ArrangeItem(heading, yinpanel, 20);
            yinpanel += Tools.ArrangeItem(step1, yinpanel, 5);
            yinpanel += Tools.ArrangeItem(step2, yinpanel, 15);
            // The image sits on the same line as installingupdate, so it takes yinpanel before
            // that label advances it.
            progressimage.Location = new Point(progressimage.Location.X, yinpanel);
            yinpanel += Tools.ArrangeItem(installingupdate, yinpanel, 0);
            // The panel grows with its content and keeps a 20 px margin below the last label.
            panel1.Size = new Size(Width - 20, yinpanel + 20);
            cancel.Size = Tools.GetLineSize(cancel);
            pause.Size = Tools.GetLineSize(pause);
            // From here the items stack upward, and each position depends on the one below it, so
            // the order of these steps must stay.
            int yline = Height - 20 - cancel.Height;
            cancel.Location = new Point(Width - 20 - cancel.Width, yline);
            pause.Location = new Point(cancel.Location.X - 10 - pause.Width, yline);
            yline -= 10 + progressballs.Height;
            progressballs.Location = new Point(progressballs.Location.X, yline);
            progressballs.Width = Width - 50;
            // downloadxofy is resized to its current text before its height is used to place it
            // and percentaje.
            downloadxofy.Size = Tools.GetOptimumSize(downloadxofy);
            yline -= downloadxofy.Height;
            downloadxofy.Location = new Point(downloadxofy.Location.X, yline);
            yline -= percentaje.Height;
            percentaje.Location = new Point(percentaje.Location.X, yline);
        }

        public void SetFocusScreen()
        {
            cancel.Focus();
        }

        /// <summary>
        /// eh[0] handles Cancel and eh[1] Pause (or Resume).
        /// </summary>
        public void SetActions(EventHandler[] eh)
        {
            // eh needs at least two elements. Each call adds handlers rather than replacing them,
            // so calling it twice runs each handler twice.
            cancel.Click += eh[0];
            pause.Click += eh[1];
        }

        /// <summary>
        /// Step 1 is the download and step 2 the install; any other number is ignored.
        /// </summary>
        public void SetBoldStep(int which, bool bold)
        {
            switch (which)
            {
                case 1:
                    step1.Bold = bold;
                    break;
                case 2:
                    step2.Bold = bold;
                    break;
            }
        }

        /// <summary>
        /// Same numbering as SetBoldStep; any other number is ignored.
        /// </summary>
        public void SetStepImage(int which, Step.StepImage image)
        {
            switch (which)
            {
                case 1:
                    step1.Image = image;
                    break;
                case 2:
                    step2.Image = image;
                    break;
            }
        }

        /// <summary>
        /// Which update of how many is being installed, and how far its install is.
        /// </summary>
        public void SetInstallNumber(int current, int total, int progress)
        {
            downloadxofy.Text = ResourceManager.GetString("INSTALL_NUMBER_TEXT", current + "", total + "");
            // Unlike SetPercentaje, this shows the value even when it is 0.
            Percentaje = progress;
        }

        /// <summary>
        /// A value of 0 or less keeps the previous percentage; the byte counts are always shown.
        /// The progress balls follow OverallProgress only.
        /// </summary>
        public void SetPercentaje(int val, string downloaded, string total, string remaining)
        {
            if (val > 0)
            {
                percentaje.Text = ResourceManager.GetString("PERCENT_COMPLETE_TEXT", val + "");
            }
            downloadxofy.Text = ResourceManager.GetString("BYTES_DOWNLOADED_TEXT", downloaded, total, remaining);
        }

        public void InvokeMethod(MethodInvoker invoker)
        {
            // Runs on the UI thread; the caller waits until the delegate finishes.
            Invoke(invoker);
        }

        public void Start()
        {
            // Throws if the ProgressThread setter has not run.
            progressthread.Start();
        }

        /// <summary>
        /// Only the buttons are disabled; the progress thread finishes the critical work first.
        /// </summary>
        public void Cancel()
        {
            cancel.Enabled = false;
            pause.Enabled = false;
        }
    }
}
