using System;
using System.Collections;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Sdk;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Gui.CustomComponents;
using Rendavan.Util.Log;
using Rendavan.Environment;

namespace Rendavan.Gui
{
    /// <summary>
    /// Drives the GUI: it opens MainFrame, chooses the screen after each step, hands every
    /// screen the handlers of its buttons, and asks the user what the flow needs to know.
    /// </summary>
    public class GUIController
    {
        private SuSdk sdk = null;
        private GUIModel model = null;
        private MainFrame mainframe = null;
        private ProgressThread progressthread = null;
        private bool paused = false;
        private bool started = false;
        private RendavanLogger logger = RendavanLogger.Instance;

        public GUIController(SuSdk sdk, GUIModel model)
        {
            this.sdk = sdk;
            this.model = model;
        }

        public SuSdk Sdk
        {
            get { return sdk; }
        }

        public GUIModel Model
        {
            get { return model; }
        }

        /// <summary>
        /// A new thread for the progress screen being opened: a search on the search screen, an
        /// install on the install screen. The last one made is the one cancel and pause reach.
        /// </summary>
        public ProgressThread ProgressThread
        {
            get
            {
                if (model.CurrentScreen.Equals(ScreenNames.SEARCH_PROGRESS))
                    progressthread = new ProgressThread(this, ProgressThread.ProgressType.SEARCH);
                else
                    progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);
                return progressthread;
            }
        }

        public Update[] PickListUpdates
        {
            get { return model.PickListUpdates; }
        }

        /// <summary>
        /// The handlers of the links of each update on the pick list, in this order: readme,
        /// licence, web page. The sender's Tag is the Update.
        /// </summary>
        public EventHandler[] UpdateEvents
        {
            get { return new EventHandler[] { new EventHandler(ShowReadme), new EventHandler(ShowLicense), new EventHandler(ShowWebPage) }; }
        }

        /// <summary>
        /// Opens MainFrame and runs the message loop until the program ends. The first screen,
        /// the model's, is shown once the window is up: on its first activation
        /// (OnFirstRunResume), or when it is shown where no window manager activates it (Xvfb).
        /// fromPackageFolder is true when the program was started on a folder
        /// (GUIManager.packageFolder); the flow is the same.
        /// </summary>
        public void StartGUI(bool fromPackageFolder)
        {
            logger.Info("Starting the GUI on the screen " + model.CurrentScreen);
            // Started on the install screen (CONTINUEINSTALL /SHOWGUI): it installs the updates
            // left for after the reboot.
            if (model.CurrentScreen.Equals(ScreenNames.INSTALL_PROGRESS) && model.UpdatesToInstall == null)
                model.UpdatesToInstall = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
            mainframe = new MainFrame();
            mainframe.SetController(this);
            ResourceManager.MainFrame = mainframe;
            mainframe.Shown += new EventHandler(OnShown);
            Application.Run(mainframe);
        }

        private void OnShown(object sender, EventArgs args)
        {
            OnFirstRunResume();
        }

        public void OnFirstRunResume()
        {
            if (started)
                return;
            started = true;
            ShowScreen(model.CurrentScreen);
        }

        private void ShowScreen(string screen)
        {
            model.CurrentScreen = screen;
            mainframe.SetScreen(screen, GetActions(screen));
        }

        /// <summary>
        /// The handlers each screen gets, in order:
        /// welcome: search, close; search progress: cancel; pick list: next, cancel;
        /// review: back, install, cancel; install progress: cancel, pause or resume;
        /// up to date and results: close.
        /// </summary>
        private EventHandler[] GetActions(string screen)
        {
            if (screen.Equals(ScreenNames.WELCOME))
                return new EventHandler[] { new EventHandler(OnSearch), new EventHandler(OnClose) };
            if (screen.Equals(ScreenNames.SEARCH_PROGRESS))
                return new EventHandler[] { new EventHandler(OnCancelProgress) };
            if (screen.Equals(ScreenNames.PICK_LIST))
                return new EventHandler[] { new EventHandler(OnReview), new EventHandler(OnCancel) };
            if (screen.Equals(ScreenNames.REVIEW_UPDATES))
                return new EventHandler[] { new EventHandler(OnBackToPickList), new EventHandler(OnInstall), new EventHandler(OnCancel) };
            if (screen.Equals(ScreenNames.INSTALL_PROGRESS))
                return new EventHandler[] { new EventHandler(OnCancelProgress), new EventHandler(OnPause) };
            return new EventHandler[] { new EventHandler(OnClose) };
        }

        private void OnSearch(object sender, EventArgs args) { ShowScreen(ScreenNames.SEARCH_PROGRESS); }
        private void OnReview(object sender, EventArgs args) { ShowScreen(ScreenNames.REVIEW_UPDATES); }
        private void OnBackToPickList(object sender, EventArgs args) { ShowScreen(ScreenNames.PICK_LIST); }
        private void OnCancel(object sender, EventArgs args) { BackToMain(); }
        private void OnClose(object sender, EventArgs args) { mainframe.Close(); }

        /// <summary>
        /// The progress thread goes back to the main screen itself once its work has stopped.
        /// </summary>
        private void OnCancelProgress(object sender, EventArgs args)
        {
            progressthread.Stop("CANCEL");
        }

        private void OnPause(object sender, EventArgs args)
        {
            if (progressthread.Pause(!paused)) {
                paused = !paused;
                ((InstallProgress) mainframe.CurrentControl).Paused = paused;
            }
        }

        /// <summary>
        /// Installs the ticked updates of the review screen whose licences are accepted, with
        /// the corequisites they need; with none left the review screen stays.
        /// </summary>
        private void OnInstall(object sender, EventArgs args)
        {
            UpdateDetails[] details = ((ReviewUpdates) mainframe.CurrentControl).AllUpdateDetails;
            ArrayList all = new ArrayList();
            ArrayList chosen = new ArrayList();
            foreach (UpdateDetails ud in details) {
                all.Add(ud.Update);
                if (ud.Checked)
                    chosen.Add(ud.Update);
            }
            LicenseHandling licenses = new LicenseHandling((Update[]) chosen.ToArray(typeof(Update)), (Update[]) all.ToArray(typeof(Update)), this);
            licenses.ProcessUpdates();
            if (licenses.InstallDetails == null || licenses.InstallDetails.Length == 0)
                return;
            model.UpdatesToInstall = licenses.InstallDetails;
            StartInstallGUI();
        }

        private void ShowReadme(object sender, EventArgs args)
        {
            Update update = (Update) ((Control) sender).Tag;
            TextDialog.ShowTextDialog(sdk.GetReadme(update), update.Title, false, mainframe);
        }

        private void ShowLicense(object sender, EventArgs args)
        {
            Update update = (Update) ((Control) sender).Tag;
            TextDialog.ShowTextDialog(sdk.GetLicense(update), update.Title, false, mainframe);
        }

        private void ShowWebPage(object sender, EventArgs args)
        {
            Update update = (Update) ((Control) sender).Tag;
            System.Diagnostics.Process.Start(update.URL);
        }

        public void BackToMain() { ShowScreen(ScreenNames.WELCOME); }
        public void ShowUpToDate() { ShowScreen(ScreenNames.UP_TO_DATE); }
        public void SetPickList() { ShowScreen(ScreenNames.PICK_LIST); }
        public void ShowResults() { ShowScreen(ScreenNames.RESULTS); }

        public void StartInstallGUI()
        {
            paused = false;
            ShowScreen(ScreenNames.INSTALL_PROGRESS);
        }

        /// <summary>
        /// Closing asks first only when the AskBeforeClosing setting is YES.
        /// </summary>
        public bool AskBeforeClosing()
        {
            if (!Tools.ParseTrueFalse(EnvironmentManager.Instance.AskBeforeClosing))
                return true;
            return Messages.ShowStaticMessage(ResourceManager.GetString("EXIT_QUESTION_TEXT"), ResourceManager.ProductName, "", Messages.MessageType.QUESTION, false) == Messages.Response.OK;
        }

        public void ShutdownApplication()
        {
            logger.Info("Shutting down Thin Installer.");
            sdk.ShutDownApplication();
            System.Environment.Exit(Rendavan.CommandLine.CommandLineParameters.AppReturnCode);
        }

        public void ShowErrorMessage(Exception e)
        {
            logger.Severe("Error shown to the user.", e);
            Messages.ShowStaticMessage(e.Message, ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
        }

        public bool IfAllUpdatesHidden(Update[] updates)
        {
            foreach (Update u in updates)
                if (!u.Package.Hide)
                    return false;
            return true;
        }

        /// <summary>
        /// Shows the licence notice once per session when the DisplayLicenseNotice setting is YES;
        /// false when the user does not agree to go on.
        /// </summary>
        public bool DisplayLicenseNotice(bool ask)
        {
            if (!ask || !model.SessionDisplayLicenseOnPickList)
                return true;
            model.SessionDisplayLicenseOnPickList = false;
            return Messages.ShowStaticMessage(ResourceManager.LicenseNotice, ResourceManager.ProductName, "", Messages.MessageType.QUESTION, false) == Messages.Response.OK;
        }

        /// <summary>
        /// When an installed package needs a reboot, asks whether to restart now.
        /// </summary>
        public void ShowRebootMessage()
        {
            if (model.InstallationSummary == null || !model.InstallationSummary.RebootNeeded)
                return;
            if (Messages.ShowStaticMessage(ResourceManager.GetString("REBOOT_AFTER_INSTALL_MESSAGE"), ResourceManager.ProductName, "", Messages.MessageType.QUESTION, false) == Messages.Response.OK)
                Tools.RestartSystem();
        }

        public bool AskForLicenseAgreement(Update update)
        {
            return TextDialog.ShowTextDialog(sdk.GetLicense(update), update.Title, true, mainframe) == TextDialog.Choice.ACCEPT;
        }
    }
}
