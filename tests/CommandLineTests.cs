/*
 * Runs ThinInstaller.exe and ThinInstallerLauncher.exe under mono as child processes in the
 * application folder and checks their exit codes, console output and the marker files that
 * installed packages leave. Each test builds its own repository of three command packages in a new
 * temporary folder, so no two tests share a repository. Run points the probe programs under stubs
 * at the sample machine description through THININSTALLER_MACHINE, and that description decides
 * which packages apply. The last test instead calls the repository search in-process and sets
 * static state of the program itself, which stays set for later tests in the same process.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using Rendavan.Util.Log;
using Telrevex.LocalRepositoryDatabase;
using Telrevex.Util;
using Xunit;

namespace ThinInstaller.Tests
{
    /// <summary>Command-line mode (CM) and relevancy mode of ThinInstaller.exe on the sample machine.</summary>
    public class CommandLineTests
    {
        /// <summary>
        /// Handed to every child process as the machine description; the applicability the tests
        /// assert rests on what this file holds.
        /// </summary>
        private static readonly string Machine = Path.Combine(TestPaths.App, "..", "stubs", "machine.xml");

        /// <summary>A repository of three command packages: crit01 (critical) and opt01 (optional) apply to the sample machine, nope01 does not.</summary>
        private static string Repository(string parent, int opt01ExitCode)
        {
            string repository = Path.Combine(parent, "repo");
            // Severity 1 is listed as CRITICAL and 3 as OPTIONAL; the & of the PnP ID is written
            // as &amp; because the descriptor is assembled as raw XML text.
            Package(repository, "crit01", 1, "pci\\ven_8086&amp;dev_1502", 0);
            // opt01ExitCode lets a test make exactly one install fail: with 5, the script exits 5
            // against RC='0', so opt01 is reported INSTALL_FAILED while crit01 still exits 0.
            Package(repository, "opt01", 3, "pci\\ven_8086&amp;dev_1502", opt01ExitCode);
            Package(repository, "nope01", 1, "usb\\vid_ffff", 0);
            return repository;
        }

        private static void Package(string repository, string name, int severity, string pnpId, int exitCode)
        {
            string folder = Path.Combine(repository, name);
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "install.sh");
            // The script leaves a marker one level above its working folder, where the tests look
            // for it in the repository folder; it must be written before the descriptor, whose CRC
            // and Size attributes are computed from the file on disk.
            File.WriteAllText(script, "echo installed > ../" + name + ".done\nexit " + exitCode + "\n");
            File.WriteAllText(Path.Combine(folder, name + ".xml"),
                "<Package Id='" + name + "' Name='" + name + "' Version='1.0' PCDDescriptorVersion='230'>" +
                "<Title Default='EN'><Desc Id='EN'>" + name + "</Desc></Title><Severity Type='" + severity + "'/>" +
                "<Dependencies><And><PnPID><Id>" + pnpId + "</Id></PnPID></And></Dependencies>" +
                "<Files><Installers><File Name='install.sh' CRC='" + Telrevex.Util.CrcGenerator.GetCrc(script) + "' Size='" + new FileInfo(script).Length + "'/></Installers></Files>" +
                "<Install Type='cmd' ReturnType='rc' RC='0' Default='EN'><Cmdline Id='EN'>/bin/sh install.sh</Cmdline></Install></Package>");
        }

        private static int Run(string program, string arguments, out string output)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.WorkingDirectory = TestPaths.App;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            // This is the variable the probe programs read to find the machine description;
            // without it EnumCD answers 0 and tpisysidsu -1.
            start.EnvironmentVariables["THININSTALLER_MACHINE"] = Machine;
            StringBuilder text = new StringBuilder();
            using (Process process = Process.Start(start))
            {
                // Output events arrive on pool threads, hence the lock; the final event at end of
                // stream has null Data and appends an empty line.
                process.OutputDataReceived += delegate (object sender, DataReceivedEventArgs line) { lock (text) text.AppendLine(line.Data); };
                process.BeginOutputReadLine();
                // Standard error is read but never collected, so it stays out of the asserted
                // output and a full pipe cannot stall the child.
                process.BeginErrorReadLine();
                // A second copy outside CM waits on its notice; it must not hold the test run.
                if (!process.WaitForExit(120000))
                    process.Kill();
                // The parameterless wait also waits for the asynchronous readers to reach end of
                // stream, so the output is complete before it is returned.
                process.WaitForExit();
                output = text.ToString();
                return process.ExitCode;
            }
        }

        private static int ThinInstaller(string arguments, out string output)
        {
            return Run("mono", "ThinInstaller.exe " + arguments, out output);
        }

        [Fact]
        public void ListsTheApplicablePackagesOfTheSeverityAsked()
        {
            string repository = Repository(TestPaths.NewTempFolder(), 0);
            string output;

            // LIST only reports: the missing marker shows nothing was installed, and severity
            // critical leaves out opt01 although it applies.
            Assert.Equal(0, ThinInstaller("CM -repository " + repository + " -action LIST -severity critical", out output));

            Assert.Contains("crit01  CRITICAL", output);
            Assert.DoesNotContain("opt01", output);
            Assert.DoesNotContain("nope01", output);
            Assert.False(File.Exists(Path.Combine(repository, "crit01.done")));
        }

        [Fact]
        public void InstallsTheApplicablePackagesAndReturnsTheInstallErrorWhenOneFails()
        {
            string repository = Repository(TestPaths.NewTempFolder(), 5);
            string output;

            // One failed install makes the whole run return 1 while crit01 still installs; nope01
            // does not apply, so its script never runs.
            Assert.Equal(1, ThinInstaller("CM -repository " + repository + " -action INSTALL", out output));

            Assert.Contains("INSTALL_SUCCESSFUL  crit01", output);
            Assert.Contains("INSTALL_FAILED  opt01", output);
            Assert.True(File.Exists(Path.Combine(repository, "crit01.done")));
            Assert.False(File.Exists(Path.Combine(repository, "nope01.done")));
        }

        // A relative log location stays in the folder the program started in, although the search
        // works in each package's folder.
        [Fact]
        public void ListsWithARelativeLogLocation()
        {
            string repository = Repository(TestPaths.NewTempFolder(), 0);
            // A fresh GUID folder for each run, relative to TestPaths.App because Run starts the
            // program there; it is deleted after the check.
            string log = "logs/" + System.Guid.NewGuid().ToString("N") + "/ti.txt";
            string output;

            Assert.Equal(0, ThinInstaller("CM -repository " + repository + " -log " + log, out output));

            Assert.Contains("crit01  CRITICAL", output);
            Assert.Contains("opt01  OPTIONAL", output);
            Assert.True(File.Exists(Path.Combine(TestPaths.App, log)));
            Directory.Delete(Path.GetDirectoryName(Path.Combine(TestPaths.App, log)), true);
        }

        [Theory]
        [InlineData("-repository /tmp/no-such-repository -action LIST", 2)]   // ERROR_GET_LIST
        [InlineData("-action REMOVE", 3)]                                      // ERROR_PARAMETERS
        public void ReturnsTheErrorCodeOfTheFault(string arguments, int exitCode)
        {
            string output;
            Assert.Equal(exitCode, ThinInstaller("CM " + arguments, out output));
        }

        [Fact]
        public void LauncherPassesARepositoryPathWithASpace()
        {
            string repository = Repository(Path.Combine(TestPaths.NewTempFolder(), "my repo"), 0);
            string output;

            // The exit code is not checked; the markers show that the quoted path with a space
            // reached ThinInstaller whole and that -severity optional installed only opt01.
            Run("mono", "ThinInstallerLauncher.exe CM -repository \"" + repository + "\" -action INSTALL -severity optional", out output);

            Assert.True(File.Exists(Path.Combine(repository, "opt01.done")));
            Assert.False(File.Exists(Path.Combine(repository, "crit01.done")));
        }

        [Fact]
        public void RelevancyReportsWhichPackagesOfTheRepositoryApply()
        {
            string repository = Repository(TestPaths.NewTempFolder(), 0);
            string output;

            Assert.Equal(0, ThinInstaller("relevancy -repository " + repository, out output));

            // Relevancy prints Windows-style paths, so /tmp/a/repo becomes \tmp\a\repo\; each
            // expected line must equal a whole output line once carriage returns are dropped.
            string folder = repository.Replace('/', '\\') + "\\";
            string[] lines = output.Replace("\r", "").Split('\n');
            Assert.Contains("APPLICABLE  " + folder + "crit01\\crit01.xml", lines);
            Assert.Contains("APPLICABLE  " + folder + "opt01\\opt01.xml", lines);
            Assert.Contains("NOT APPLICABLE  " + folder + "nope01\\nope01.xml", lines);
        }

        // CM's -repository defaults to the application folder, whose search skips a folder that is
        // no repository, also after another folder was searched.
        [Fact]
        public void ApplicationFolderSearchSkipsAFolderWithoutItsSchemaAfterAnotherSearch()
        {
            string app = TestPaths.NewTempFolder();
            Repository(app, 0);
            // The folder old holds a database.xml without the expected schema, so the
            // application-folder search must skip it.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(app, "old")).FullName, "database.xml"), "<Database/>");
            LocalRepositoryDatabaseManager.Logger = RendavanLogger.Instance.Logger;
            EnvironmentUtilities.AppDirectory = app + "\\";
            // As in a new process: no search screen of an earlier GUI test is told of the folders.
            Telrevex.Helpcenter.LocalRepository.RepositoryFolderSearch.sfolderDelegate = null;

            // This earlier search of another repository is the step the assertion guards: the
            // application-folder search after it must still find exactly crit01, opt01 and nope01.
            LocalRepositoryDatabaseManager.GetDescriptors(Repository(TestPaths.NewTempFolder(), 0), null, null, null, null);

            Assert.Equal(3, LocalRepositoryDatabaseManager.GetDescriptors(app + "\\", null, null, null, null).Length);
        }
    }
}
