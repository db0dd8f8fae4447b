/*
 * A panel that shows progress while the program searches for updates. A heading and one step line
 * sit in a white inner panel at the top, and a percentage label, a status line, a progress-ball
 * bar and a cancel button are stacked upward from the bottom edge. Assigning ProgressThread links
 * a thread to this panel as its progress screen, and Start then runs that thread. Progress arrives
 * through OverallProgress, SetPercentaje, the step setters and OnSearchingRepFolder. ArrangeItems
 * rebuilds the layout at construction, on every size change and after each SetPercentaje.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Drawing;

using Telrevex.Util;
using Rendavan.Gui.Util;
using Rendavan.Util.Log;
using Rendavan.Gui.CustomComponents;

namespace Rendavan.Gui.FlowScreens
{
    public class SearchProgress : Panel, FocusScreen, ProgressScreen
    {
        private SULabel heading;
        private SUButton cancel;
        private Step step1;
        private ProgressBalls progressballs;
        private SULabel percentaje;
        private SULabel downloadxofy;
        /// <summary>
        /// Stays null until the ProgressThread setter runs, so Start must not be called before
        /// that.
        /// </summary>
        private ProgressThread progressthread;
        private RendavanLogger logger = RendavanLogger.Instance;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Handlers passed to SetActions; only element 0 is wired, to the cancel button.
        /// </summary>
        private EventHandler[] eh;
        public SearchProgress():base()
        {
            InitializeComponent();
            AdjustComponent();
        }

        private void InitializeComponent()
        {
            this.percentaje = new Rendavan.Gui.CustomComponents.SULabel();
            this.progressballs = new Rendavan.Gui.CustomComponents.ProgressBalls();
            this.step1 = new Rendavan.Gui.CustomComponents.Step();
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
            this.percentaje.Location = new System.Drawing.Point(25, 208);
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
            this.progressballs.Location = new System.Drawing.Point(25, 344);
            this.progressballs.Name = "progressballs";
            this.progressballs.Size = new System.Drawing.Size(455, 14);
            this.progressballs.TabIndex = 5;
            // 
            // step1
            // 
            this.step1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.step1.Location = new System.Drawing.Point(40, 184);
            this.step1.Name = "step1";
            this.step1.Size = new System.Drawing.Size(435, 30);
            this.step1.TabIndex = 4;
            this.step1.TabStop = false;
            // 
            // cancel
            // 
            this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancel.Location = new System.Drawing.Point(408, 369);
            this.cancel.Name = "cancel";
            this.cancel.TabIndex = 6;
            this.cancel.Text = "Cancel";
            // 
            // heading
            // 
            this.heading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.heading.Location = new System.Drawing.Point(21, 25);
            this.heading.Name = "heading";
            this.heading.Size = new System.Drawing.Size(463, 30);
            this.heading.TabIndex = 0;
            this.heading.Text = "Please wait while Thin Installer searches for new updates for your system.";
            // 
            // downloadxofy
            // 
            this.downloadxofy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.downloadxofy.Location = new System.Drawing.Point(25, 312);
            this.downloadxofy.Name = "downloadxofy";
            this.downloadxofy.Size = new System.Drawing.Size(455, 23);
            this.downloadxofy.TabIndex = 7;
            this.downloadxofy.Text = "You have downloaded x of y, z remaining";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.heading);
            this.panel1.Controls.Add(this.step1);
            this.panel1.Location = new System.Drawing.Point(10, 56);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(485, 232);
            this.panel1.TabIndex = 8;
            this.panel1.BackColor = SystemColors.Window;
            this.panel1.BorderStyle = BorderStyle.None;
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left
                        | System.Windows.Forms.AnchorStyles.Right)));
            // 
            // SearchProgress
            // 
            this.BackColor = SystemColors.Window;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.percentaje);
            this.Controls.Add(this.downloadxofy);
            this.Controls.Add(this.progressballs);
            this.Controls.Add(this.cancel);
            this.Name = "SearchProgress";
            this.Size = new System.Drawing.Size(505, 404);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Links both ways: the thread gets this panel as its ProgressScreen, and Start later runs
        /// the stored thread.
        /// </summary>
        public ProgressThread ProgressThread
        {
            set
            {
                progressthread = value;
                progressthread.ProgressScreen = this;
            }
        }

        public int Percentaje
        {
            set
            {
            }
        }

        public string InstallingUpdate
        {
            set
            {
            }
        }

        public System.Drawing.Image ProgressImage
        {
            set
            {
            }
        }

        /// <summary>
        /// The percentage text comes from the PERCENT_COMPLETE_TEXT resource filled with the value,
        /// the bar is set to the same value, and the status line is blanked to a single space.
        /// </summary>
        public int OverallProgress
        {
            set
            {
                percentaje.Text = ResourceManager.GetString("PERCENT_COMPLETE_TEXT",value+"");
                progressballs.ProgressValue = value;
                downloadxofy.Text = " ";
            }
        }

        /// <summary>
        /// Localized texts replace the designer placeholders before the first layout, and the
        /// SizeChanged subscription keeps the layout in step with later resizes.
        /// </summary>
        public void AdjustComponent()
        {
            SetNLSTexts();
            SizeChanged += new EventHandler(AdjustSize);
            ArrangeItems();
        }

        private void SetNLSTexts()
        {
            heading.Text = ResourceManager.GetString("SEARCHING_FOR_UPDATES_HEADING_TEXT");
            step1.Text = ResourceManager.GetString("PROCESSING_INFORMATION_STEP_TEXT");
            percentaje.Text = ResourceManager.GetString("PERCENT_COMPLETE_TEXT","0");
            downloadxofy.Text = " ";
            cancel.Text = ResourceManager.GetString("CANCEL_TEXT");
        }

        private void AdjustSize(object sender, EventArgs args)
        {
           ArrangeItems();
        }
        /// <summary>
        /// Lays out in two directions: the top panel grows down from y 20, then the bottom controls
        /// stack up from the bottom edge. With Height 404, a 23-high button lands at 361, the
        /// 14-high bar at 337, a 23-high status line at 314 and a 17-high percentage label at 297.
        /// </summary>
        private void ArrangeItems()
        {
            int ypos = 20;
            panel1.Location = new Point(10, ypos);
            int yinpanel = 0;
            heading.Width = Width - 41;
            // ArrangeItem returns a height that is added to yinpanel, so step1 is placed below the
            // heading, and the panel is sized to the total plus 20.
            yinpanel += Tools.ArrangeItem(heading, yinpanel, 20);
            yinpanel += Tools.ArrangeItem(step1, yinpanel, 0);
            panel1.Size = new Size(Width - 20, yinpanel + 20);
            ypos += yinpanel;
            cancel.Size = Tools.GetLineSize(cancel);
            // The button keeps a 20 px margin from the bottom and right edges, and the bar sits 10
            // px above it.
            int yline = Height - 20 - cancel.Height;
            cancel.Location = new Point(Width - 20 - cancel.Width, yline);
            yline -= 10 + progressballs.Height;
            progressballs.Location = new Point(progressballs.Location.X, yline);
            progressballs.Width = Width - 50;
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
        /// A null or empty array throws here. Each call adds another click handler without removing
        /// earlier ones.
        /// </summary>
        public void SetActions(EventHandler[] eh)
        {
            this.eh = eh;
            cancel.Click += this.eh[0];
        }

        private void InitProcess()
        {
        }

        /// <summary>
        /// Only step 1 exists, so any other number is ignored; SetStepImage does the same.
        /// </summary>
        public void SetBoldStep(int which, bool bold)
        {
            switch (which)
            {
                case 1:
                    step1.Bold = bold;
                    break;
            }
        }

        public void SetStepImage(int which, Step.StepImage image)
        {
            switch (which)
            {
                case 1:
                    step1.Image = image;
                    break;
            }
        }

        public void SetInstallNumber(int current, int total, int progress)
        {
        }

        /// <summary>
        /// A zero value leaves the previous percentage text in place, but the bar still takes it.
        /// The relayout is needed because ArrangeItems resizes the status line to fit its new text.
        /// </summary>
        public void SetPercentaje(int val, string downloaded, string total, string remaining)
        {
            if (val > 0)
            {
                percentaje.Text = ResourceManager.GetString("PERCENT_COMPLETE_TEXT",val +"");
            }
            downloadxofy.Text = ResourceManager.GetString("BYTES_DOWNLOADED_TEXT",downloaded,total,remaining);
            progressballs.ProgressValue = val;
            ArrangeItems();
        }

        /// <summary>
        /// The step line becomes "&lt;processing text&gt;: repName" when that differs from the
        /// current text. For a folder name, the status line gets a version shortened in the middle
        /// to fit its width.
        /// </summary>
        public void OnSearchingRepFolder(string repName, string folderName)
        {
            if (repName != null)
            {
                string text = string.Format("{0}: {1}",
                    ResourceManager.GetString("PROCESSING_INFORMATION_STEP_TEXT"), repName);
                if (text != step1.Text)
                {
                    if (repName.ToUpper().StartsWith("HTTP"))
                        text = text.Replace("\\", "/");
                    step1.Text = text;
                }
            }
            try
            {
                string separator = @"\";
                if (folderName != null)
                {
                    string ellipsis = "...";
                    string text = ResourceManager.GetString("SEARCHING_TEXT", folderName);
                    if (folderName.ToUpper().StartsWith("HTTP"))
                        text = text.Replace("\\", "/");
                    // The pre-decrement runs the loop at most 49 times, which caps the shortening
                    // passes.
                    int passesLeft = 50;
                    while ((--passesLeft) > 0)
                    {
                        // Text wider than the label minus 1 px is shortened by replacing one
                        // middle path segment with "...". Any ellipsis left by the previous pass
                        // is first removed together with its backslash.
                        Size s = Tools.GetLineSize(text, downloadxofy.Font);
                        if (s.Width > downloadxofy.Width - 1)
                        {
                            // Elemenate extra '\'(s) if any
                            // (Suppose; c:\test\...\path name)
                            text = text.Replace("\\...", "");

                            // For C:\one\two\three.txt (length 20), MidPos 10 is a backslash, so
                            // it becomes 9. The separators found are at 6 and 10, giving Length 4,
                            // and "two" becomes "..." to make C:\one\...\three.txt.
                            int MidPos = text.Length / 2;
                            // Stepping off a backslash keeps both searches from finding the same
                            // separator, which would give a Length of 0.
                            if (text[MidPos].Equals('\\'))
                                MidPos -= 1;

                            int FirstPos = text.LastIndexOf(separator, MidPos, MidPos);
                            int TmpLastPos = text.IndexOf(separator, MidPos, text.Length - MidPos);
                            int Length = TmpLastPos - FirstPos;

                            // A segment shorter than the ellipsis would not save width, so the
                            // loop stops and leaves the text as it is.
                            if (Length - 1 < ellipsis.Length)
                            {
                                break;
                            }
                            // Remove
                            text = text.Remove(FirstPos + 1, Length - 1);

                            // Insert
                            text = text.Insert(FirstPos + 1, ellipsis);
                        }
                        else
                        {
                            break;
                        }
                    }
                    downloadxofy.Text = text;
                }
            }
            catch
            {
                // Any exception during shortening falls back to showing the repository name.
                logger.Logger.Log(Telrevex.Util.Log.Level.Severe, "An exception occurs in OnSearchingRepFolder.");
                downloadxofy.Text = repName;
            }
        }

        /// <summary>
        /// Control.Invoke runs the delegate synchronously on the thread that owns this panel's
        /// handle.
        /// </summary>
        public void InvokeMethod(MethodInvoker invoker)
        {
            Invoke(invoker);
        }
        
        public void Start()
        {
            progressthread.Start();
        }

        /// <summary>
        /// Only disables the button; nothing here stops the progress thread.
        /// </summary>
        public void Cancel()
        {
            cancel.Enabled = false;
        }

        private void UserCancel(object sender, EventArgs args)
        {
        }
    }
}
