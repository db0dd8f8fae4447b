/*
 * Exercises the main window's screens and dialogs by clicking the buttons they show. Each test
 * starts the window on its own STA background thread through Open, polls ResourceManager.MainFrame
 * until the expected screen or dialog shows, and reads or clicks controls only through
 * frame.Invoke. A click that opens a modal dialog is sent with BeginInvoke, because the dialog
 * holds the window thread until it is answered and an Invoke waiting on it would not return.
 * Expected texts are read from the string table source files. Settings a test changes are restored
 * in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Egather;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Nls;
using Rendavan.Sdk;
using Rendavan.Util;
using Xunit;

namespace ThinInstaller.Tests
{
    /// <summary>
    /// The main window's screens, dialogs and questions, answered through the buttons they show.
    /// The window is ended by disposing it: the program's own close ends the process.
    /// </summary>
    public class GuiTests
    {
        /// <summary>
        /// The window found by the latest WaitFor. OnScreen and Close both use it.
        /// </summary>
        private static MainFrame frame;
        /// <summary>
        /// The thread the current test's window runs on. Close joins it.
        /// </summary>
        private static Thread gui;

        /// <summary>A package folder in the repository whose descriptor holds the given elements and whose script writes done.txt.</summary>
        private static string Package(string repository, string name, string elements)
        {
            // The descriptor leaves Files open. The elements argument must close it, either
            // straight away or after adding to it, as the licence test does with its Licenses
            // element.
            string folder = Directory.CreateDirectory(Path.Combine(repository, name)).FullName;
            string script = Path.Combine(folder, "install.sh");
            File.WriteAllText(script, "echo ran > done.txt\n");
            File.WriteAllText(Path.Combine(folder, name + ".xml"),
                "<Package Id='" + name + "' Name='" + name + "' Version='1.0' PCDDescriptorVersion='230'>" +
                "<Title Default='EN'><Desc Id='EN'>" + name + "</Desc></Title><Severity Type='1'/>" +
                "<DetectInstall><And><FileExists><File>done.txt</File></FileExists></And></DetectInstall>" +
                "<Files><Installers><File Name='install.sh' CRC='" + Telrevex.Util.CrcGenerator.GetCrc(script) + "' Size='" + new FileInfo(script).Length + "'/></Installers>" +
                elements + "</Package>");
            return folder;
        }

        /// <summary>What Startup sets for "REPOSITORY path", on a copy of the application folder.</summary>
        private static void UseRepository(string repository)
        {
            TestPaths.UseSampleMachine();
            // The settings and status store a run writes go to a fresh copy, not to the built
            // application folder.
            InfoUtilities.ApplicationDirectory = TestPaths.CopyOfApp() + "\\";
            InfoUtilities.IsAppDirWritable = true;
            // Both repositories get the same folder with a trailing backslash.
            InfoUtilities.SearchRepository = InfoUtilities.InstallRepository = repository + "\\";
            InfoUtilities.IsRepositoryWritable = true;
        }

        /// <summary>A text of the shipped string table (EN or NoTranslated), read from its source.</summary>
        private static string Table(string table, string key)
        {
            string file = Path.Combine(TestPaths.App, "..", "Rendavan", "src", "Rendavan", "Nls", table + ".txt");
            // The text is whatever follows "key=" on the first line starting with it: "KEY=Some
            // text" gives "Some text". First throws if no line has the key.
            return File.ReadAllLines(file).First(line => line.StartsWith(key + "=")).Substring(key.Length + 1);
        }

        private static void Open(ThreadStart start)
        {
            // Clearing MainFrame keeps WaitFor from finding the previous test's disposed window
            // before this one opens.
            ResourceManager.MainFrame = null;
            gui = new Thread(start);
            gui.SetApartmentState(ApartmentState.STA);
            gui.IsBackground = true;
            gui.Start();
        }

        private static GUIController OpenOnWelcome()
        {
            // The GUI is initialized and the controller built on the calling thread; only StartGUI
            // runs on the new thread.
            GUIManager.InitializeGUI();
            GUIController controller = new GUIController(SuSdk.Instance, new GUIModel(ScreenNames.WELCOME));
            Open(delegate () { controller.StartGUI(false); });
            WaitFor<Welcome>();
            return controller;
        }

        private static void Close()
        {
            OnScreen(delegate { frame.Dispose(); });
            gui.Join(10000);
        }

        private static void OnScreen(MethodInvoker action)
        {
            frame.Invoke(action);
        }

        /// <summary>Waits until MainFrame shows a screen of type T; also, in the same call, runs the given reading.</summary>
        private static T WaitFor<T>(MethodInvoker alsoRead = null) where T : Control
        {
            Control shown = null;
            // Up to 3000 tries at 20 ms, about a minute. The short step lets a screen read through
            // alsoRead be caught soon after it shows.
            for (int i = 0; i < 3000; i++) {
                frame = ResourceManager.MainFrame as MainFrame;
                if (frame != null && frame.IsHandleCreated) {
                    // alsoRead runs in the same Invoke as the type check, so it reads the same
                    // screen. A separate Invoke could already find the next one.
                    OnScreen(delegate {
                        shown = frame.CurrentControl;
                        if (shown is T && alsoRead != null)
                            alsoRead();
                    });
                    if (shown is T)
                        return (T) shown;
                }
                Thread.Sleep(20);
            }
            throw new TimeoutException("Waited for " + typeof(T).Name + ", the screen is " + shown);
        }

        /// <summary>Waits for an open dialog by its name or, for a message box, its class.</summary>
        private static Form WaitForDialog(string name)
        {
            for (int i = 0; i < 600; i++) {
                Form found = null;
                // Named dialogs match on Name. A message box is matched by its class name, such as
                // "MessageBoxForm".
                OnScreen(delegate { found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && (f.Name == name || f.GetType().Name == name)); });
                if (found != null)
                    return found;
                Thread.Sleep(100);
            }
            throw new TimeoutException("Waited for the dialog " + name);
        }

        private static void WaitUntilClosed(Form dialog)
        {
            bool open = true;
            // Up to 100 checks at 100 ms, about ten seconds. Only Visible is checked, not
            // disposal.
            for (int i = 0; open && i < 100; i++) {
                Thread.Sleep(100);
                OnScreen(delegate { open = dialog.Visible; });
            }
            Assert.False(open, dialog.Name + " stays open");
        }

        private static string Text(Control parent, string name)
        {
            // Searches nested controls and takes the first match. A name with no control throws
            // IndexOutOfRangeException.
            return parent.Controls.Find(name, true)[0].Text;
        }

        /// <summary>A click on a control that is not a button (a link, a help bar item), as the mouse gives it.</summary>
        private static void Click(Control control)
        {
            // OnClick is protected, so reflection raises Click as a mouse click would, for
            // controls that have no PerformClick. It must run on the window thread, so callers
            // wrap it in OnScreen or BeginInvoke.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        private static void Click(Control parent, string button)
        {
            OnScreen(delegate { ((Button) parent.Controls.Find(button, true)[0]).PerformClick(); });
        }

        [Fact]
        public void SearchScreenOpensWithTheTitleAndTextsOfTheStringTable()
        {
            UseRepository(TestPaths.NewTempFolder());
            // The engine as a new process has it, with no task of an earlier search or install.
            TestPaths.Static(typeof(SuSdk), "instance").SetValue(null, null);
            string[] texts = null;
            Open(GUIManager.StartSearchProgressGUI);
            // Read as soon as the screen shows: the search names the folders it reads in the step.
            WaitFor<SearchProgress>(delegate {
                Control search = frame.CurrentControl;
                texts = new[] { frame.Text, Text(frame, "masthead"), Text(frame, "About"), Text(search, "heading"), Text(search, "step1"), Text(search, "cancel") };
            });
            Assert.Equal("EN", NlsResources.Instance.ActiveLanguage);
            // Matched by position: the window title comes from the NoTranslated table, and the
            // masthead, About item, heading, first step and cancel button come from the EN table.
            Assert.Equal(new[] { Table("NoTranslated", "PRODUCT_NAME_TEXT"), Table("EN", "SEARCHING_FOR_UPDATES_TEXT"), Table("EN", "ABOUT_TEXT"),
                Table("EN", "SEARCHING_FOR_UPDATES_HEADING_TEXT"), Table("EN", "PROCESSING_INFORMATION_STEP_TEXT"), Table("EN", "CANCEL_TEXT") }, texts);

            // The empty repository ends the search on the up-to-date screen.
            WaitFor<UpToDate>();
            Close();
        }

        [Fact]
        public void AboutItemOpensTheAboutBoxWithTheBuildOfApplicationInfo()
        {
            // Startup reads ApplicationInfo.txt beside the program before any window opens.
            Assembly.LoadFrom(Path.Combine(TestPaths.App, "ThinInstaller.exe")).GetType("Rendavan.Startup")
                .GetMethod("GetBuildDateVersion", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // Each line is split at ':' and its second field trimmed. Per the assert below, the
            // first line gives the build date and the second the version.
            string[] info = File.ReadAllLines(Path.Combine(TestPaths.App, "ApplicationInfo.txt")).Select(line => line.Split(':')[1].Trim()).ToArray();
            OpenOnWelcome();

            // The About item opens a modal box, so the click is queued with BeginInvoke and the
            // test goes on to wait for the dialog.
            frame.BeginInvoke((MethodInvoker) delegate { Click(frame.Controls.Find("About", true)[0]); });
            Form about = WaitForDialog("About");
            string[] texts = null;
            OnScreen(delegate { texts = new[] { about.Text, Text(about, "productname"), Text(about, "version"), Text(about, "builddate") }; });
            Click(about, "ok");
            WaitUntilClosed(about);

            Assert.Equal(new[] { "About", "Thin Installer", "Version " + info[1], "Build date " + info[0] }, texts);
            Close();
        }

        [Fact]
        public void PackageLicenceIsAskedBeforeInstallingAndOnlyAcceptingLetsTheInstallGoOn()
        {
            string repository = TestPaths.NewTempFolder();
            string package = Package(repository, "lic01", "<Licenses Default='EN'><File Name='license.txt' Id='EN'/></Licenses></Files>" +
                "<Install Type='cmd' ReturnType='rc' RC='0' Default='EN'><Cmdline Id='EN'>/bin/sh install.sh</Cmdline></Install>");
            File.WriteAllText(Path.Combine(package, "license.txt"), "Terms of lic01");
            UseRepository(repository);
            // With IgnoreLocalLicense set to "NO", the package licence is asked for. finally puts
            // "YES" back.
            EnvironmentManager.Instance.IgnoreLocalLicense = "NO";
            try {
                SuSdk sdk = SuSdk.Instance;
                // System properties are read before the search, as the engine needs them for
                // GetApplicableUpdates.
                sdk.GetSystemProperties();
                Update[] found = sdk.GetApplicableUpdates(null, null);
                GUIController controller = OpenOnWelcome();
                // The search result is put straight into the model and the pick list shown,
                // skipping the search screen.
                OnScreen(delegate { controller.Model.PickListUpdates = found; controller.SetPickList(); });
                PickList picklist = WaitFor<PickList>();
                OnScreen(delegate { ((CheckBox) picklist.Controls.Find("checkbox", true)[0]).Checked = true; });
                Click(picklist, "next");
                ReviewUpdates review = WaitFor<ReviewUpdates>();

                // Install is clicked twice on the same review screen: declined first, then
                // accepted.
                foreach (string answer in new[] { "decline", "accept" }) {
                    // Install opens the modal licence dialog, so the click is queued with
                    // BeginInvoke.
                    frame.BeginInvoke((MethodInvoker) delegate { ((Button) review.Controls.Find("install", true)[0]).PerformClick(); });
                    Form licence = WaitForDialog("TextDialog");
                    string[] texts = null;
                    OnScreen(delegate { texts = new[] { licence.Text, Text(licence, "richtext").Trim(), Text(licence, "heading") }; });
                    Assert.Equal(new[] { "lic01", "Terms of lic01", "Package License" }, texts);
                    Click(licence, answer);
                    WaitUntilClosed(licence);
                    // After a decline, the review screen stays shown and no update is set to
                    // install.
                    if (answer == "decline") {
                        Control shown = null;
                        OnScreen(delegate { shown = frame.CurrentControl; });
                        Assert.Same(review, shown);
                        Assert.Null(controller.Model.UpdatesToInstall);
                    }
                }
                // Only after accepting does the install go on to the results screen.
                WaitFor<Results>();
                Assert.Equal(1, controller.Model.InstallationSummary.InstalledUpdates);
                Assert.True(File.Exists(Path.Combine(package, "done.txt")));
            } finally {
                EnvironmentManager.Instance.IgnoreLocalLicense = "YES";
            }
            Close();
        }

        [Fact]
        public void LicenceFileThatIsMissingIsShownEmptyAndCannotBeAccepted()
        {
            OpenOnWelcome();
            TextDialog.Choice choice = TextDialog.Choice.ACCEPT;
            // The licence path points into a new empty folder, so no such file exists. choice
            // starts as ACCEPT, so the expected FILENOTFOUND can only come from what
            // ShowTextDialog returns.
            frame.BeginInvoke((MethodInvoker) delegate { choice = TextDialog.ShowTextDialog(Path.Combine(TestPaths.NewTempFolder(), "license.txt"), "lic02", true, frame); });
            Form licence = WaitForDialog("TextDialog");
            object[] shown = null;
            // The dialog shows an empty text, and its accept button is read while the dialog is
            // still open.
            OnScreen(delegate { shown = new object[] { Text(licence, "richtext"), licence.Controls.Find("accept", true)[0].Enabled }; });
            Click(licence, "decline");
            WaitUntilClosed(licence);
            OnScreen(delegate { Assert.Equal(new object[] { "", false, TextDialog.Choice.FILENOTFOUND }, shown.Concat(new object[] { choice })); });
            Close();
        }

        [Fact]
        public void TickingOneOfTwoUpdatesThatAreEachOthersCorequisitesInstallsBoth()
        {
            string repository = TestPaths.NewTempFolder();
            // Each package's Dependencies names the other as a coreq with Version "1.0^". The
            // elements close Files first.
            Update[] both = new[] { "mut01", "mut02" }.Select(name => new Update(Package(repository, name, "</Files><Dependencies><And><CoreqByVersion Name='" +
                (name == "mut01" ? "mut02" : "mut01") + "' Version='1.0^'/></And></Dependencies>") + "\\" + name + ".xml")).ToArray();
            // CandidateUpdates is set before LoadUpdateCoreqs runs on each update.
            Rendavan.Gur.GUR2.CandidateUpdates = both;
            foreach (Update update in both)
                update.LoadUpdateCoreqs();
            // LicenseHandling is reached by reflection and given the ticked update (mut01 only),
            // all candidates, and null.
            Type handling = typeof(GUIController).Assembly.GetType("Rendavan.Gui.Util.LicenseHandling");
            object licenses = Activator.CreateInstance(handling, new object[] { new[] { both[0] }, both, null });
            handling.GetMethod("ProcessUpdates").Invoke(licenses, null);
            // InstallDetails holds both updates: ticking mut01 alone brings in its coreq mut02.
            Assert.Equal(both, handling.GetProperty("InstallDetails").GetValue(licenses));
        }

        [Fact]
        public void InstallManuallyLinkOfAFailedPackageRunsItsManualInstallCommand()
        {
            // The package has a ManualInstall command and no Install element.
            string package = Package(TestPaths.NewTempFolder(), "man01", "</Files>" +
                "<ManualInstall Type='cmd' Default='EN'><Cmdline Id='EN'>/bin/sh install.sh</Cmdline></ManualInstall>");
            Update failed = new Update(package + "\\man01.xml");
            GUIController controller = OpenOnWelcome();
            // A summary with man01 as its only failed update is set and the results screen shown,
            // with no install run.
            OnScreen(delegate { controller.Model.InstallationSummary = new ResultsInfo(0, new[] { failed }, 0, false); controller.ShowResults(); });
            Results results = WaitFor<Results>();

            OnScreen(delegate {
                Assert.Equal("man01", Text(results, "lblUpdateName"));
                Control link = results.Controls.Find("lklInstallLink", true)[0];
                Assert.Equal(Table("EN", "RESULTS_MANUALINSTALL_LINK_TEXT"), link.Text);
                // The click runs inside the Invoke. The assert after it expects the manual command
                // to have written done.txt by the time the Invoke returns.
                Click(link);
            });
            Assert.True(File.Exists(Path.Combine(package, "done.txt")));
            Close();
        }

        [Fact]
        public void ClosingAsksFirstWhenAskBeforeClosingIsYesAndCancelKeepsTheWindow()
        {
            OpenOnWelcome();
            // With AskBeforeClosing set to "YES", closing shows a question first. finally puts
            // "NO" back.
            EnvironmentManager.Instance.AskBeforeClosing = "YES";
            try {
                // Close opens a modal question, so it is queued with BeginInvoke.
                frame.BeginInvoke((MethodInvoker) delegate { frame.Close(); });
                Form question = WaitForDialog("MessageBoxForm");
                string title = null;
                // OK would end the process, as closing does.
                OnScreen(delegate {
                    title = question.Text;
                    // The Cancel button is found by its DialogResult, not by its name.
                    question.Controls.OfType<Button>().First(button => button.DialogResult == DialogResult.Cancel).PerformClick();
                });
                WaitUntilClosed(question);
                Assert.Equal("Thin Installer", title);
                bool open = false;
                // After the Cancel, the window must still be shown, not disposed, and still on the
                // welcome screen.
                OnScreen(delegate { open = frame.Visible && !frame.IsDisposed && frame.CurrentControl is Welcome; });
                Assert.True(open);
            } finally {
                EnvironmentManager.Instance.AskBeforeClosing = "NO";
            }
            Close();
        }
    }
}
