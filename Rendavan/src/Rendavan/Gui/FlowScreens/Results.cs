/*
 * Shows the end-of-session results screen from a ResultsInfo: counts of installed, not-installed
 * and download-failed updates, plus an entry for each failed update. The constructor builds a
 * fixed layout, then AdjustComponent logs the counts, fills in resource texts, adds the failed
 * entries and hides rows with nothing to report. Rows inside the scrolling area are docked to the
 * top, so the order in which they are added sets the order on screen. A failed entry can carry a
 * link that runs a manual installer for its update, switching the process working folder while it
 * runs. The caller hands in the close action through SetActions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rendavan.Gui.CustomComponents;
using Rendavan.Gui.Util;
using Telrevex.Util.Log;

using Beans = Rendavan.Beans;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Util;
using Log = Rendavan.Util.Log;
using Rendavan.Egather;
using Rendavan.GenericPackageInstaller;

namespace Rendavan.Gui.FlowScreens
{
    public class Results : Panel, FocusScreen
    {
        /// <summary>
        /// A shared logger instance that AdjustComponent and ManualInstallUpdate write to.
        /// </summary>
        private Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;
        private Panel resultspanel;
        private Panel resultLabelPanel;
        private Panel downloadFailedPanel;
        private Panel installedPanel;
        private Panel failedPanel;
        private Panel failedLabelPanel;
        private SUButton close;
        private SULabel downloadFialedUpdates;
        private SULabel failedupdates;
        private SULabel installedupdates;
        private SULabel resultslabel;
        private SULabel heading;

        private DataBase database = null;
        /// <summary>
        /// Read by AdjustComponent, SetNLSTexts and ArrangeItems; all three treat a null
        /// FailedUpdates as zero failures.
        /// </summary>
        private ResultsInfo info;
        private EventHandler[] eh;

        /// <summary>
        /// InitializeComponent has to run before AdjustComponent, because AdjustComponent fills in
        /// and rearranges the controls it creates.
        /// </summary>
        public Results(ResultsInfo info)
        {
            this.info = info;
            this.database = DataBase.Instance;

            InitializeComponent();
            AdjustComponent();
        }

        #region Initialize Component

        /// <summary>
        /// The Text values set here are replaced by SetNLSTexts in the constructor.
        /// failedLabelPanel is created here but is only attached to failedPanel in AdjustComponent.
        /// </summary>
        private void InitializeComponent()
        {
            this.close = new SUButton();
            this.resultspanel = new System.Windows.Forms.Panel();
            this.downloadFialedUpdates = new Rendavan.Gui.CustomComponents.SULabel();
            this.failedupdates = new Rendavan.Gui.CustomComponents.SULabel();
            this.installedupdates = new Rendavan.Gui.CustomComponents.SULabel();
            this.resultslabel = new Rendavan.Gui.CustomComponents.SULabel();
            this.heading = new Rendavan.Gui.CustomComponents.SULabel();
            this.resultLabelPanel = new System.Windows.Forms.Panel();
            this.downloadFailedPanel = new System.Windows.Forms.Panel();
            this.installedPanel = new System.Windows.Forms.Panel();
            this.failedPanel = new System.Windows.Forms.Panel();
            this.failedLabelPanel = new System.Windows.Forms.Panel();
            this.resultLabelPanel.SuspendLayout();
            this.downloadFailedPanel.SuspendLayout();
            this.installedPanel.SuspendLayout();
            this.failedPanel.SuspendLayout();
            this.failedLabelPanel.SuspendLayout();
            this.resultspanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // close
            // 
            this.close.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.close.Location = new System.Drawing.Point(410, 364);
            this.close.Name = "close";
            this.close.TabIndex = 0;
            this.close.Text = "Close";
            // 
            // resultslabel
            // 
            this.resultslabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.resultslabel.Location = new System.Drawing.Point(20, 20);
            this.resultslabel.Name = "resultslabel";
            this.resultslabel.Size = new System.Drawing.Size(384, 16);
            this.resultslabel.TabIndex = 2;
            this.resultslabel.Text = "Results from this session:";
            // 
            // heading
            // 
            this.heading.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.heading.Location = new System.Drawing.Point(20, 20);
            this.heading.Name = "heading";
            this.heading.Size = new System.Drawing.Size(463, 16);
            this.heading.TabIndex = 1;
            this.heading.Text = "Thin Installer has finished updating your system";
            // 
            // resultspanel
            //
            this.resultspanel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
              | AnchorStyles.Left) 
              | AnchorStyles.Right)));
            this.resultspanel.Controls.Add(this.failedPanel);
            this.resultspanel.Controls.Add(this.installedPanel);
            this.resultspanel.Controls.Add(this.downloadFailedPanel);
            this.resultspanel.Controls.Add(this.resultLabelPanel);
            this.resultspanel.AutoScroll = true;
            this.resultspanel.BorderStyle = ((BorderStyle)(BorderStyle.Fixed3D));
            this.resultspanel.Location = new System.Drawing.Point(20, 50);
            this.resultspanel.Name = "resultspanel";
            this.resultspanel.Size = new System.Drawing.Size(465, 284);
            this.resultspanel.TabIndex = 3;
            // 
            // resultLabelPanel
            // 
            this.resultLabelPanel.Controls.Add(this.resultslabel);
            this.resultLabelPanel.Dock = DockStyle.Top;
            this.resultLabelPanel.Location = new System.Drawing.Point(0, 100);
            this.resultLabelPanel.Name = "resultLabelPanel";
            this.resultLabelPanel.Size = new System.Drawing.Size(420, 50);
            this.resultLabelPanel.TabIndex = 4;
            // 
            // downloadFailedPanel
            // 
            this.downloadFailedPanel.Controls.Add(this.downloadFialedUpdates);
            this.downloadFailedPanel.Dock = DockStyle.Top;
            this.downloadFailedPanel.Location = new System.Drawing.Point(0, 100);
            this.downloadFailedPanel.Name = "downloadFailedPanel";
            this.downloadFailedPanel.Size = new System.Drawing.Size(420, 20);
            this.downloadFailedPanel.TabIndex = 5;
            // 
            // installedPanel
            // 
            this.installedPanel.Controls.Add(this.installedupdates);
            this.installedPanel.Dock = DockStyle.Top;
            this.installedPanel.Location = new System.Drawing.Point(0, 100);
            this.installedPanel.Name = "installedPanel";
            this.installedPanel.Size = new System.Drawing.Size(420, 20);
            this.installedPanel.TabIndex = 6;
            // 
            // failedPanel
            // 
            this.failedPanel.Dock = DockStyle.Top;
            this.failedPanel.Location = new System.Drawing.Point(0, 100);
            this.failedPanel.Name = "failedPanel";
            this.failedPanel.Size = new System.Drawing.Size(420, 20);
            this.failedPanel.TabIndex = 7;
            // 
            // failedLabelPanel
            // 
            this.failedLabelPanel.Controls.Add(this.failedupdates);
            this.failedLabelPanel.Dock = DockStyle.Top;
            this.failedLabelPanel.Location = new System.Drawing.Point(0, 100);
            this.failedLabelPanel.Name = "failedLabelPanel";
            this.failedLabelPanel.Size = new System.Drawing.Size(420, 20);
            this.failedLabelPanel.TabIndex = 8;
            // 
            // downloadFialedUpdates
            // 
            this.downloadFialedUpdates.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.downloadFialedUpdates.Location = new System.Drawing.Point(40, 0);
            this.downloadFialedUpdates.Name = "downloadFialedUpdates";
            this.downloadFialedUpdates.Size = new System.Drawing.Size(400, 16);
            this.downloadFialedUpdates.TabIndex = 9;
            this.downloadFialedUpdates.Text = "2 Packages were download failed";
            // 
            // failedupdates
            // 
            this.failedupdates.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.failedupdates.Location = new System.Drawing.Point(40, 0);
            this.failedupdates.Name = "failedupdates";
            this.failedupdates.Size = new System.Drawing.Size(400, 16);
            this.failedupdates.TabIndex = 10;
            this.failedupdates.Text = "1 Package did not install";

            // 
            // installedupdates
            // 
            this.installedupdates.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.installedupdates.Location = new System.Drawing.Point(40, 0);
            this.installedupdates.Name = "installedupdates";
            this.installedupdates.Size = new System.Drawing.Size(400, 16);
            this.installedupdates.TabIndex = 11;
            this.installedupdates.Text = "3 Packages were successfully downloaded and installed";
            
            // 
            // Results
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.resultspanel);
            this.Controls.Add(this.heading);
            this.Controls.Add(this.close);
            this.Name = "Results";
            this.Size = new System.Drawing.Size(505, 404);
            this.resultLabelPanel.ResumeLayout(false);
            this.downloadFailedPanel.ResumeLayout(false);
            this.installedPanel.ResumeLayout(false);
            this.failedPanel.ResumeLayout(false);
            this.failedLabelPanel.ResumeLayout(false);
            this.resultspanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private void AdjustComponent() 
        {
            // A null FailedUpdates counts as zero failures here and in the label text.
            int failedCount = (info.FailedUpdates == null) ? 0 : info.FailedUpdates.Length;
            logger.Info("System updated: " + "\n\n\tInstalled=" + info.InstalledUpdates + "\n\tNot Installed=" + failedCount + "\n\tDownload Failed=" + info.DownloadFailedUpdates);

            // This sets close.Text before ArrangeItems sizes the button with Tools.GetLineSize.
            SetNLSTexts();

            // With no failed list, the heading row is never added and failedPanel stays empty and
            // hidden.
            if (info.FailedUpdates != null)
            {
                foreach (Update u in info.FailedUpdates)
                    AddFailedInstallPanel(u);

                // The heading row is added after the update entries. Docking works from the
                // last-added control first, so it sits above them. The same order in resultspanel
                // puts resultLabelPanel at the top.
                failedPanel.Controls.Add(failedLabelPanel);
            }

            // This runs after the failed entries are added, so the failedPanel visibility check
            // sees the final list.
            ArrangeItems();
        }

        private void SetNLSTexts()
        {
            // Each text comes from the resource table by key, and the count texts below pass the
            // number as a formatting argument.
            heading.Text = ResourceManager.GetString("RESULTS_HEADING_TEXT");
            close.Text = ResourceManager.GetString("MINI_CLOSE_TEXT");
            resultslabel.Text = ResourceManager.GetString("RESULTS_SESSION_TEXT");

            // Only exactly 1 takes the singular text; 0 and larger counts use the plural.
            if (info.InstalledUpdates == 1)
            {
                // The count is turned into a string by concatenation; for example, 1 installed
                // passes "1" with the singular key.
                installedupdates.Text = ResourceManager.GetString("MINI_INSTALLED_TEXT", info.InstalledUpdates + "");
            }
            else
            {
                installedupdates.Text = ResourceManager.GetString("MINI_INSTALLED_PLURAL_TEXT", info.InstalledUpdates + "");
            }

            // This applies the same null-as-zero rule as AdjustComponent, so the log and the label
            // agree.
            int failedCount = (info.FailedUpdates == null) ? 0 : info.FailedUpdates.Length;

            if (failedCount == 1)
            {
                failedupdates.Text = ResourceManager.GetString("RESULTS_FAILED_TEXT", failedCount + "");
            }
            else
            {
                failedupdates.Text = ResourceManager.GetString("RESULTS_FAILED_PLURAL_TEXT", failedCount + "");
            }

            // This uses the same singular rule as the installed count; 0 download failures picks
            // the plural key, but ArrangeItems then hides that row.
            if (info.DownloadFailedUpdates == 1)
            {
            downloadFialedUpdates.Text = ResourceManager.GetString("RESULTS_DOWNLOADFAILED_TEXT", info.DownloadFailedUpdates + "");
            }
            else
            {
                downloadFialedUpdates.Text = ResourceManager.GetString("RESULTS_DOWNLOADFAILED_PLURAL_TEXT", info.DownloadFailedUpdates + "");
            }
        }
  
        /// <summary>
        /// This places the close button from the screen's current size and toggles the three count
        /// rows; resultLabelPanel is never hidden. For example, at the default height of 404 and a
        /// measured button height of 23, the button's top is at 404 - 20 - 23 = 361.
        /// </summary>
        private void ArrangeItems()
        {   
            // Close
            close.Size = Tools.GetLineSize(close);
            // This keeps the button 20 pixels from the bottom-right corner. Its size is measured
            // first, so the position uses the final width and height.
            int closeY = this.Height - 20 - close.Height;
            close.Location = new System.Drawing.Point(this.Width - 20 - close.Width, closeY);

            // Panels
            downloadFailedPanel.Visible = info.DownloadFailedUpdates > 0;
            // Rows with a zero count are hidden, and the docked rows close up around them.
            installedPanel.Visible = info.InstalledUpdates > 0;
            // failedPanel is hidden both when the list is null and when it is empty, even though
            // an empty list still adds the heading row.
            failedPanel.Visible = (info.FailedUpdates != null) && (info.FailedUpdates.Length > 0);

        }

        /// <summary>
        /// Gives the Close button keyboard focus, so Enter or Space activates it.
        /// </summary>
        public void SetFocusScreen() {
            close.Focus();
        }

        public void SetActions(EventHandler[] eh) {
            // Only eh[0] is used, and the array must hold at least one handler. In ShowProgress
            // mode the screen closes itself as soon as the actions are wired.
            close.Click += eh[0];
            if (Rendavan.Environment.EnvironmentManager.ShowProgress)
                close.PerformClick();
        }

        /// <summary>
        /// Builds one entry for a failed update: its title, plus an optional manual-install link,
        /// and grows failedPanel to fit.
        /// </summary>
        private void AddFailedInstallPanel(Update u)
        {
            SULabel title = new SULabel();
            SULinkLabel installLink = new SULinkLabel();
            Panel panel = new Panel();

            // 
            // title
            // 
            title.Location = new System.Drawing.Point(60, 0);
            title.Name = "lblUpdateName";
            title.Size = new System.Drawing.Size(300, 16);
            title.TextAlign = ((System.Drawing.ContentAlignment)(System.Drawing.ContentAlignment.BottomLeft));
            title.TabIndex = 1;
            title.Text = u.Title;

            // 
            // installLink
            // 
            installLink.Location = new System.Drawing.Point(80, 20);
            installLink.Name = "lklInstallLink";
            installLink.Size = new System.Drawing.Size(300, 16);
            installLink.TabIndex = 2;
            installLink.TabStop = true;
            installLink.Text = ResourceManager.GetString("RESULTS_MANUALINSTALL_LINK_TEXT");
            // The Update rides on the link's Tag so the shared click handler knows which update to
            // install.
            installLink.Tag = u;
            // The handler is attached whether or not the link is added to the panel below.
            installLink.Click+=new EventHandler(lklInstallLink_Click);
            
            int height = 20;

            // The link appears only when the package defines a manual install and its installer
            // file exists. Otherwise the entry shows just the title, 20 high instead of 40.
            if (u.Package.ManualInstall != null && Rendavan.GenericPackageInstaller.ManualInstaller.IfInstallerFileExist(u))
            {
                panel.Controls.Add(installLink); 
                height += 20;
            }
            
            panel.Controls.Add(title);
            
            // 
            // panel
            // 
            panel.Location = new System.Drawing.Point(0, 0);
            panel.Name = "manualPanel";
            panel.Size = new System.Drawing.Size(300, height);
            panel.TabIndex = 0;
            // Under the docking order described in AdjustComponent, each new entry sits above the
            // ones added before it.
            panel.Dock = DockStyle.Top;
            
            // failedPanel starts at 20 for its heading row and grows by each entry's height. Two
            // failed updates, one with a link, give 20 + 40 + 20 = 80.
            failedPanel.Height += panel.Height;
            failedPanel.Controls.Add(panel);
            
        }

        /// <summary>
        /// The sender is cast without a check; this handler is only attached to SULinkLabel
        /// controls in AddFailedInstallPanel.
        /// </summary>
        private void lklInstallLink_Click(object sender, EventArgs e)
        {
            SULinkLabel installLink = (SULinkLabel)sender;
            if (installLink.Tag != null)
            {
                Update update = (Update)installLink.Tag;
                // This re-checks ManualInstall because the handler trusts only the Tag, not how
                // the link was shown.
                if (update != null && update.Package.ManualInstall != null)
                {
                    ManualInstallUpdate(update);
                }
            }
        }

        private void ManualInstallUpdate(Update update)
        {
            // The installer is obtained outside the try, so an exception from the factory reaches
            // the click handler's caller instead of being logged here. The working folder is saved
            // before any change, so finally can restore it.
            Rendavan.GenericPackageInstaller.GenericPackageInstaller installer = GenericPackageInstallerFactory.GetManualInstaller(update);
            string saveCurrentDirectory = System.Environment.CurrentDirectory;
            try
            {
                // The installer gets the downloaded folder through this shared static property,
                // which is set before InstallUpdate runs.
                InfoUtilities.ExternalFilePath = update.LocalPath;

                // For PRELOAD repositories the installer runs from ServerURL, not from the
                // downloaded LocalPath; ExternalFilePath still points at LocalPath either way.
                if (update.RepositoryType == RepositoryTypes.PRELOAD)
                    System.Environment.CurrentDirectory = update.ServerURL;
                else
                    System.Environment.CurrentDirectory = update.LocalPath;

                // This runs synchronously on the UI thread, so the screen does not respond until
                // the installer returns.
                installer.InstallUpdate();
            }
            catch (System.IO.FileNotFoundException)
            {
                // The update title is not included in this message.
                logger.Logger.Log(Level.Severe, "File not found");
            }
            catch (Exception ex)
            {
                // Any other failure is logged with the update title and the exception. The screen
                // stays open and no message is shown to the user.
                logger.Logger.Log(Level.Severe, String.Format("Unknown error occurred while installing {0}", update.Title), ex);
            }
            finally
            {
                // This runs after every manual install attempt, whether it succeeded or failed.
                EgatherManager.InvalidateEgather();
                // The install changes the process-wide working folder, so it is put back here even
                // when the installer throws; other code relying on relative paths would otherwise
                // resolve against the update's folder.
                System.Environment.CurrentDirectory = saveCurrentDirectory;
            }
        }

    }
}
