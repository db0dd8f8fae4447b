/*
 * Runs the application executable as separate mono processes against temp repositories, and also
 * calls the downloaders and the startup entry point directly. Start launches a child with the
 * machine file passed through THININSTALLER_MACHINE. Finish and WaitFor each cap their waiting at
 * about two minutes. Package writes command-package descriptors whose CRC and size come from the
 * script just written, so the file checks match. The tests touch process-wide state: the HKLM Run
 * key, loopback ports, open forms and the current directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Rendavan.FileDownloader;
using Rendavan.Gui.Util;
using Rendavan.Util;
using Rendavan.Util.Log;
using Telrevex.FileDownloader;
using Xunit;

namespace ThinInstaller.Tests
{
    /// <summary>Jobs of ThinInstaller.exe run as its own processes: the continuation after a reboot, an http repository, the second copy.</summary>
    public class JobTests
    {
        /// <summary>
        /// The continuation test copies this file to a temp folder, so the .reboots file written
        /// beside the copy starts absent and its lines can be counted.
        /// </summary>
        private static readonly string SampleMachine = Path.Combine(TestPaths.App, "..", "stubs", "machine.xml");

        /// <summary>
        /// Output and error are redirected and drained asynchronously, so a chatty child cannot
        /// stall on a full pipe. The lines themselves are discarded. UseShellExecute must be false
        /// for both the redirection and EnvironmentVariables to work.
        /// </summary>
        private static Process Start(string program, string folder, string machine, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["THININSTALLER_MACHINE"] = machine;
            Process process = Process.Start(start);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Waits up to 120000 ms and kills the process on timeout. The second, unbounded wait
        /// ensures the process has ended before ExitCode is read.
        /// </summary>
        private static int Finish(Process process)
        {
            if (!process.WaitForExit(120000))
                process.Kill();
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Polls every 100 ms, up to 1200 times, which is about two minutes. The final Assert makes
        /// a timeout fail the test instead of letting it go on.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 1200 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>A command package that applies to any machine and runs the script, with a forced reboot or without.</summary>
        private static void Package(string repository, string name, string script, bool forcedReboot)
        {
            // Each package lives in repository/name with a descriptor named name.xml. RC='0' makes
            // exit 0 the only success, and forcedReboot adds a RebootForced element.
            string folder = Directory.CreateDirectory(Path.Combine(repository, name)).FullName;
            string install = Path.Combine(folder, "install.sh");
            File.WriteAllText(install, script + "\n");
            File.WriteAllText(Path.Combine(folder, name + ".xml"),
                "<Package Id='" + name + "' Name='" + name + "' Version='1.0' PCDDescriptorVersion='230'>" +
                "<Title Default='EN'><Desc Id='EN'>" + name + "</Desc></Title><Severity Type='1'/>" +
                "<Files><Installers><File Name='install.sh' CRC='" + Telrevex.Util.CrcGenerator.GetCrc(install) + "' Size='" + new FileInfo(install).Length + "'/></Installers></Files>" +
                "<Install Type='cmd' ReturnType='rc' RC='0' Default='EN'><Cmdline Id='EN'>/bin/sh install.sh</Cmdline></Install>" +
                (forcedReboot ? "<Reboot Type='RebootForced'/>" : "") + "</Package>");
        }

        /// <summary>
        /// Returns the MiniContinueAfterReboot value from the HKLM Run key, or null when that value
        /// is absent.
        /// </summary>
        private static string Continuation()
        {
            using (RegistryKey run = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                return (string)run.GetValue("MiniContinueAfterReboot");
        }

        // A CM install stops after the first package that forces a reboot and leaves the other
        // for the command in the Run key; that command (with /SHOWGUI, as a GUI run writes it)
        // installs it and forces the next reboot.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ContinuationInTheRunKeyInstallsThePackageLeftForAfterTheReboot(bool showGui)
        {
            // The run works in a fresh copy of the app folder, and the continuation command is
            // expected to name the launcher inside that copy.
            string app = TestPaths.CopyOfApp();
            string machine = Path.Combine(TestPaths.NewTempFolder(), "machine.xml");
            File.Copy(SampleMachine, machine);
            string repository = TestPaths.NewTempFolder();
            // Each script writes its .done file one level up, into the repository itself, so
            // counting *.done files there counts the installed packages.
            Package(repository, "r1", "echo installed > ../r1.done", true);
            Package(repository, "r2", "echo installed > ../r2.done", true);

            // Both packages force a reboot, so the first run installs one package, records one
            // reboot and still exits with 0.
            Assert.Equal(0, Finish(Start("mono", app, machine, "ThinInstaller.exe CM -repository " + repository + " -action INSTALL")));

            Assert.Single(Directory.GetFiles(repository, "*.done"));
            Assert.Single(File.ReadAllLines(machine + ".reboots"));
            string continuation = Continuation();
            // Only the prefix is checked: the quoted launcher path, CONTINUEINSTALL, the quoted
            // repository and -log. The log path that follows is not checked.
            Assert.StartsWith("\"" + app + "\\ThinInstallerLauncher.exe\" CONTINUEINSTALL \"" + repository + "\" -log ", continuation);

            // Mono takes the program path in Linux form only.
            continuation = continuation.Replace('\\', '/');
            if (showGui)
            {
                // ThinInstaller.exe itself, ended once the results screen is up after the install.
                Process gui = Start("mono", app, machine, "ThinInstaller.exe " + continuation.Substring(continuation.IndexOf("CONTINUEINSTALL")).Replace("\" -log", "\" /SHOWGUI -log"));
                WaitFor(() => File.ReadAllLines(machine + ".reboots").Length == 2);
                gui.Kill();
                gui.WaitForExit();
            }
            else
                Finish(Start("mono", app, machine, continuation));

            Assert.Equal(2, Directory.GetFiles(repository, "*.done").Length);
            Assert.Equal(2, File.ReadAllLines(machine + ".reboots").Length);
            // Once the second package is installed, the Run value is gone.
            Assert.Null(Continuation());
        }

        // The search of an http repository copies the package from the server; the installer runs
        // from that copy. (The exit code is 2 for every http repository, see README.)
        [Fact]
        public void CommandLineInstallFromAnHttpRepositoryRunsTheDownloadedPackage()
        {
            // This sets the machine for code in this process; the child processes get
            // SampleMachine through Start.
            TestPaths.UseSampleMachine();
            string site = TestPaths.NewTempFolder();
            // The package name is web followed by the first 8 hex digits of a new GUID, so it
            // differs on every run.
            string name = "web" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string ran = Path.Combine(TestPaths.NewTempFolder(), "ran");
            // The script prints its physical working directory into a file outside the site,
            // recording where the installer actually ran.
            Package(site, name, "pwd -P > " + ran, false);
            // The schema accepts any children and any attributes under Database, skipping their
            // content.
            File.WriteAllText(Path.Combine(site, "database.xsd"), "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='Database'><xs:complexType>"
                + "<xs:sequence><xs:any processContents='skip' maxOccurs='unbounded'/></xs:sequence><xs:anyAttribute processContents='skip'/></xs:complexType></xs:element></xs:schema>");
            // The index marks the package Active and lists it for the first four characters of
            // MiniIA.MTM and for MiniIA.OS, so it applies to this machine.
            File.WriteAllText(Path.Combine(site, "database.xml"), "<Database version='301'><Package name='" + name + "'><Status>Active</Status><LocalPath>\\" + name + "\\" + name + ".xml</LocalPath>"
                + "<FileName>" + name + ".xml</FileName><SystemCompatibility><System mtm='" + MiniIA.MTM.Substring(0, 4) + "' os='" + MiniIA.OS + "'/></SystemCompatibility></Package></Database>");
            // Binding to port 0 lets the system pick a free port; it is read and released so the
            // server can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // python3's http.server serves its working directory, here the site folder, on
            // loopback only.
            Process server = Start("python3", site, SampleMachine, "-m http.server " + port + " --bind 127.0.0.1");
            try
            {
                // The server counts as ready once a TCP connection succeeds.
                WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });

                Finish(Start("mono", TestPaths.CopyOfApp(), SampleMachine, "ThinInstaller.exe CM -repository http://127.0.0.1:" + port + "/ -action INSTALL"));

                string folder = File.ReadAllText(ran).Trim();
                // The folder differs from the site's package folder but holds the same install.sh,
                // so the script ran from a downloaded copy.
                Assert.NotEqual(Path.Combine(site, name), folder);
                Assert.Equal(File.ReadAllText(Path.Combine(site, name, "install.sh")), File.ReadAllText(Path.Combine(folder, "install.sh")));
            }
            finally
            {
                // The server is killed even when an assertion has failed.
                server.Kill();
                server.WaitForExit();
            }
        }

        // An installer that the server lists but then refuses (404) is not downloaded, and the
        // part that a download stopped in an earlier run left is not put in its place.
        [Fact]
        public void RefusedHttpDownloadIsNotTakenForFinished()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // HEAD requests get 200 and every other request gets 404. GetContext throws once
            // server.Close runs, which ends the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        context.Response.StatusCode = context.Request.HttpMethod == "HEAD" ? 200 : 404;
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // Closed.
                }
            }).Start();
            FileToDownloadBean bean = new FileToDownloadBean();
            bean.ServerPath = url + "pkg/setup.exe";
            bean.LocalPath = Path.Combine(TestPaths.NewTempFolder(), "setup.exe");
            // This simulates an earlier stopped download: a .$tmp part holding part, and a .$log
            // holding 4, the length of that part.
            File.WriteAllText(bean.LocalPath + ".$tmp", "part");
            File.WriteAllText(bean.LocalPath + ".$log", "4");
            try
            {
                Assert.False(new GeneralDownloader().Download(bean, null));
            }
            finally
            {
                server.Close();
            }
            // Besides Download returning false, the .$tmp part must not have become the finished
            // file.
            Assert.False(File.Exists(bean.LocalPath));
        }

        // The search of a repository that is not writable copies each descriptor; a copy whose
        // CRC is not the one listed is deleted and marked failed.
        [Fact]
        public void RepositoryCopyWithAnotherCrcIsMarkedFailed()
        {
            string folder = TestPaths.NewTempFolder();
            FileToDownloadBean bean = new FileToDownloadBean();
            // The server path is a plain local file, so the copy goes through the file system.
            bean.ServerPath = Path.Combine(folder, "p1.xml");
            File.WriteAllText(bean.ServerPath, "<Package/>");
            bean.LocalPath = Path.Combine(folder, "copy", "p1.xml");
            bean.CRC = "00000000";
            IndexRepositoryDownloader downloader = new IndexRepositoryDownloader();
            downloader.Logger = RendavanLogger.Instance.Logger;

            downloader.GeneralDownload(bean, null);

            Assert.False(File.Exists(bean.LocalPath));
            Assert.Equal(DownloadStatus.Failed, bean.Status);
        }

        // While a CM install runs, a second copy exits with 1: in CM mode at once, otherwise after
        // its notice (shown in this process, where the test closes it).
        [Fact]
        public void SecondCopyShowsTheNoticeAndExitsWithOne()
        {
            string repository = TestPaths.NewTempFolder();
            string go = Path.Combine(repository, "go");
            // The script creates started in its package folder, then loops every 0.2 s until the
            // go file exists, which keeps the first install running.
            Package(repository, "w1", "touch started; while [ ! -f " + go + " ]; do sleep 0.2; done", false);
            Process first = Start("mono", TestPaths.CopyOfApp(), SampleMachine, "ThinInstaller.exe CM -repository " + repository + " -action INSTALL");
            try
            {
                WaitFor(() => File.Exists(Path.Combine(repository, "w1", "started")));

                // This second CM run uses TestPaths.App rather than a copy and only asks to list,
                // yet it still exits with 1.
                Assert.Equal(1, Finish(Start("mono", TestPaths.App, SampleMachine, "ThinInstaller.exe CM -action LIST")));

                // Main is loaded into this test process and called with no arguments, not in CM
                // mode, so its notice opens here, where the test can find it.
                MethodInfo main = Assembly.LoadFrom(Path.Combine(TestPaths.App, "ThinInstaller.exe")).GetType("Rendavan.Startup").GetMethod("Main");
                // Forms already open are recorded so the notice can be picked out by set
                // difference.
                Form[] before = Application.OpenForms.Cast<Form>().ToArray();
                // The process-wide current directory is saved here and restored after Main
                // returns, so a change made there does not leak into later tests.
                string directory = System.Environment.CurrentDirectory;
                ResourceManager.MainFrame = null;
                object exitCode = null;
                // Windows Forms needs an STA thread. The boxed return value of Main is the exit
                // code.
                Thread second = new Thread(() => exitCode = main.Invoke(null, new object[] { new string[0] }));
                second.SetApartmentState(ApartmentState.STA);
                second.Start();
                Form notice = null;
                WaitFor(() => (notice = Application.OpenForms.Cast<Form>().Except(before).FirstOrDefault()) != null);
                // The title is read and the notice closed through Invoke, so both run on the
                // thread that owns the form.
                string title = (string)notice.Invoke(new Func<string>(() => notice.Text));
                notice.Invoke(new MethodInvoker(notice.Close));
                second.Join(10000);
                System.Environment.CurrentDirectory = directory;

                Assert.Equal(ResourceManager.ProductName, title);
                Assert.Equal(1, exitCode);
            }
            finally
            {
                // Writing go lets the first install's script finish, and Finish then waits for
                // that process to end.
                File.WriteAllText(go, "");
                Finish(first);
            }
        }
    }
}
