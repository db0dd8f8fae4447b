/*
 * Drives the whole GUI flow on the sample machine. The test builds a copy of the application
 * folder and a one-package repository, sets the static paths Startup would set, and starts the
 * controller on the search-progress screen on its own STA thread. It then polls MainFrame for each
 * expected screen and clicks through pick list, review and install to the results. Every control
 * is read or clicked through frame.Invoke, because the window belongs to the GUI thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Rendavan.Gui;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.Util;
using Rendavan.Sdk;
using Rendavan.Util;
using Xunit;

namespace ThinInstaller.Tests
{
    /// <summary>The GUI driven through its own screens and controller, on the sample machine.</summary>
    public class GuiFlowTests
    {
        /// <summary>
        /// The CRC and Size attributes are filled in with Replace after install.sh is written, so
        /// they match the file on disk.
        /// </summary>
        private const string Descriptor =
@"<?xml version='1.0' encoding='utf-8'?>
<Package Id='gui01' Name='gui01' Version='1.0' PCDDescriptorVersion='230'>
  <Title Default='EN'><Desc Id='EN'>Sample Tool</Desc></Title>
  <Severity Type='1'/>
  <DetectInstall><And><FileExists><File>ran.txt</File></FileExists></And></DetectInstall>
  <Files><Installers><File Name='install.sh' CRC='CHECKSUM' Size='LENGTH'/></Installers></Files>
  <Install Type='cmd' ReturnType='rc' RC='0' Default='EN'><Cmdline Id='EN'>/bin/sh install.sh</Cmdline></Install>
</Package>";

        /// <summary>
        /// WaitFor sets this from ResourceManager.MainFrame, so OnScreen can only be used after a
        /// WaitFor has found the window.
        /// </summary>
        private static MainFrame frame;

        /// <summary>Runs the action on the window's thread.</summary>
        private static void OnScreen(MethodInvoker action)
        {
            frame.Invoke(action);
        }

        /// <summary>Waits until MainFrame shows a screen of type T and returns it.</summary>
        private static T WaitFor<T>() where T : Control
        {
            Control shown = null;
            // Up to 600 tries at 100 ms each, which is about a minute, before the wait gives up.
            for (int i = 0; i < 600; i++) {
                frame = ResourceManager.MainFrame as MainFrame;
                // Invoke needs the window's handle; calling it before the handle exists throws
                // InvalidOperationException.
                if (frame != null && frame.IsHandleCreated) {
                    OnScreen(delegate { shown = frame.CurrentControl; });
                    if (shown is T)
                        return (T) shown;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("Waited for " + typeof(T).Name + ", the screen is " + shown);
        }

        private static void Click(Control screen, string button)
        {
            OnScreen(delegate { ((Button) screen.Controls[button]).PerformClick(); });
        }

        [Fact]
        public void SearchPickReviewAndInstallEndOnTheResultsWithThePackageInstalled()
        {
            // A copy of the application folder as built, for the status store and the settings
            // this run writes, and a repository with one command package not installed yet.
            string app = TestPaths.CopyOfApp();
            string package = Path.Combine(TestPaths.NewTempFolder(), "gui01");
            Directory.CreateDirectory(package);
            string install = Path.Combine(package, "install.sh");
            File.WriteAllText(install, "echo ran > ran.txt\n");
            File.WriteAllText(Path.Combine(package, "gui01.xml"), Descriptor
                .Replace("CHECKSUM", Telrevex.Util.CrcGenerator.GetCrc(install)).Replace("LENGTH", new FileInfo(install).Length + ""));

            // What Startup sets for "REPOSITORY <path>".
            System.Environment.SetEnvironmentVariable("THININSTALLER_MACHINE", Path.Combine(TestPaths.App, "..", "stubs", "machine.xml"));
            InfoUtilities.ApplicationDirectory = app + "\\";
            InfoUtilities.IsAppDirWritable = true;
            // The egather path is only filled in when it is still empty, so a value set earlier in
            // the process is kept.
            if (InfoUtilities.EgatherFilePath.Length == 0)
                InfoUtilities.EgatherFilePath = app + "\\egather\\";
            InfoUtilities.SearchRepository = Path.GetDirectoryName(package) + "\\";
            InfoUtilities.IsRepositoryWritable = true;
            InfoUtilities.InstallRepository = InfoUtilities.SearchRepository;

            GUIController controller = null;
            // The controller is assigned on the GUI thread. It is only read after the results
            // screen shows, by which time StartGUI has long built it.
            Thread gui = new Thread(delegate () {
                GUIManager.InitializeGUI();
                controller = new GUIController(SuSdk.Instance, new GUIModel(ScreenNames.SEARCH_PROGRESS));
                controller.StartGUI(true);
            });
            // Windows Forms needs a single-threaded apartment. IsBackground stops a GUI thread
            // that never ends from keeping the test process alive.
            gui.SetApartmentState(ApartmentState.STA);
            gui.IsBackground = true;
            gui.Start();

            PickList picklist = WaitFor<PickList>();
            // Find searches nested controls and takes the first checkbox, which is the
            // repository's only package.
            OnScreen(delegate { ((CheckBox) picklist.Controls.Find("checkbox", true)[0]).Checked = true; });
            Click(picklist, "next");
            Click(WaitFor<ReviewUpdates>(), "install");
            Results results = WaitFor<Results>();

            Assert.Equal(1, controller.Model.InstallationSummary.InstalledUpdates);
            // With nothing failed, FailedUpdates is null, not an empty list.
            Assert.Null(controller.Model.InstallationSummary.FailedUpdates);
            Assert.True(File.Exists(Path.Combine(package, "ran.txt")));
            string counted = null;
            OnScreen(delegate { counted = results.Controls.Find("installedupdates", true)[0].Text; });
            Assert.Equal("1 Package was successfully downloaded and installed", counted);

            // Disposing the window ends its message loop without the closing question, which
            // would end the process.
            OnScreen(delegate { frame.Dispose(); });
            // The join waits at most 10 seconds, and its result is not checked.
            gui.Join(10000);
        }
    }
}
