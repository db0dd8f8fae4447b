using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.GenericPackageInstaller;
using Rendavan.Sdk;
using Rendavan.Util;
using Rendavan.Util.Log;
using Telrevex.LocalRepositoryDatabase;
using Telrevex.Web;
using Xunit;

namespace ThinInstaller.Tests
{
    /// <summary>The slips of issue 11 and later issues, each on the path of a job.</summary>
    public class SlipTests
    {
        static SlipTests()
        {
            TestPaths.UseSampleMachine();
        }

        // The INF decorations are taken against the running system as INFParser sees it. Each
        // decorated section lists the machine's id second; the plain section lists none.
        [Theory]
        [InlineData(false, "PCI\\CC_020000")]                               // older major, larger minor: applies
        [InlineData(true, "PCI\\VEN_8086&DEV_1502&SUBSYS_00001234&REV_04")] // the same major wins over it
        public void InfModelSectionIsChosenByMajorThenMinorVersion(bool withSameMajor, string hardwareId)
        {
            SectionModel system = new SectionModel();
            string same = "NT" + system.Architecture + "." + system.MajorVersion + ".0";
            string older = "NT" + system.Architecture + "." + (system.MajorVersion - 1) + "." + (system.MinorVersion + 1);
            string inf = Path.Combine(TestPaths.NewTempFolder(), "net.inf");
            File.WriteAllText(inf, "[Manufacturer]\n%Mfg% = Models, " + (withSameMajor ? same + ", " : "") + older + "\n"
                + "[Models]\n%Dev% = Install, USB\\VID_FFFF\n"
                + "[Models." + same + "]\n%Dev% = Install, USB\\VID_FFFF, PCI\\VEN_8086&DEV_1502&SUBSYS_00001234&REV_04\n"
                + "[Models." + older + "]\n%Dev% = Install, USB\\VID_FFFF, PCI\\CC_020000\n");

            Assert.Equal(hardwareId, new INFParser(inf, "%Mfg%", new[] { "%Dev%" }).HardwareID);
        }

        [Fact]
        public void ShortNamesAreDisabledByThePolicyKeyAlone()
        {
            const string policy = @"SYSTEM\CurrentControlSet\Policies\Control\FileSystem";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(policy))
                key.SetValue("NtfsDisable8dot3NameCreation", "1");
            try
            {
                TestPaths.Static(typeof(EnvironmentManager), "bShortnameDisalbedSet").SetValue(null, false);
                Assert.True(EnvironmentManager.IsShortnameDisabled());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(policy);
                TestPaths.Static(typeof(EnvironmentManager), "bShortnameDisalbedSet").SetValue(null, false);
                TestPaths.Static(typeof(EnvironmentManager), "bShortnameDisalbed").SetValue(null, false);
            }
        }

        // An add operation writes the value as the type its /type option names.
        [Fact]
        public void RegistryAddWritesTheTypeItsOptionNames()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\SlipTests").Close();
            try
            {
                Assert.Equal(0, RegistryUtil.ExecuteRegistryOperation(@"/add /path HKEY_CURRENT_USER\Software\SlipTests /key Count /value 7 /type dword"));
                Assert.Equal(0, RegistryUtil.ExecuteRegistryOperation(@"/add /path HKEY_CURRENT_USER\Software\SlipTests /key Data /value 0a0b /type binary"));
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\SlipTests"))
                {
                    Assert.Equal(7, key.GetValue("Count"));
                    Assert.Equal(new byte[] { 10, 11 }, key.GetValue("Data"));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\SlipTests");
            }
        }

        // closeEM saves the choice not to show the licence notice again; the next run reads it.
        [Fact]
        public void SettingsClosedByTheEnvironmentManagerAreReadOnTheNextRun()
        {
            FieldInfo pathOfXML = TestPaths.Static(typeof(Settings), "pathOfXML");
            object shipped = pathOfXML.GetValue(null);
            string file = Path.Combine(TestPaths.NewTempFolder(), "ThinInstaller.exe.configuration");
            File.WriteAllText(file, "<configuration><DisplayLicenseNotice>YES</DisplayLicenseNotice></configuration>", Encoding.Unicode);
            pathOfXML.SetValue(null, file);
            EnvironmentManager em = EnvironmentManager.Instance;
            string notice = em.DisplayLicenseNotice;
            try
            {
                em.DisplayLicenseNotice = "NO";
                em.closeEM();
                Hashtable next = new Hashtable();
                Settings.GetSettings(next);
                Assert.Equal("NO", next[EnviromentSettingName.DisplayLicenseNotice]);
            }
            finally
            {
                em.DisplayLicenseNotice = notice;
                pathOfXML.SetValue(null, shipped);
            }
        }

        /// <summary>
        /// A repository folder with a command package per name, each applying to the sample
        /// machine, whose install.sh writes name.done beside the package folder. The first letter
        /// of the name tells the kind: h hidden, r forcing a reboot, b forcing a reboot with an
        /// installer too big for the disk, l with a long installer, p with its installer not in the
        /// repository (preloaded on the machine), n the same without an install command, any
        /// other plain.
        /// </summary>
        private static string Repository(params string[] names)
        {
            string repository = TestPaths.NewTempFolder();
            foreach (string name in names)
            {
                string folder = Directory.CreateDirectory(Path.Combine(repository, name)).FullName;
                string script = Path.Combine(folder, "install.sh");
                File.WriteAllText(script, "echo installed > ../" + name + ".done\n" + new string('#', name[0] == 'l' ? 1 << 20 : 0));
                File.WriteAllText(Path.Combine(folder, name + ".xml"),
                    "<Package Id='" + name + "' Name='" + name + "' Version='1.0' PCDDescriptorVersion='230' Hide='" + (name[0] == 'h' ? "true" : "false") + "'>" +
                    "<Title Default='EN'><Desc Id='EN'>" + name + "</Desc></Title><Severity Type='1'/>" +
                    "<Files><Installers><File Name='" + (name[0] == 'p' || name[0] == 'n' ? "preloaded.bin" : "install.sh") + "' CRC='" + Telrevex.Util.CrcGenerator.GetCrc(script) + "' Size='" + (name[0] == 'b' ? long.MaxValue / 2 : new FileInfo(script).Length) + "'/></Installers></Files>" +
                    (name[0] == 'n' ? "" : "<Install Type='cmd' ReturnType='rc' RC='0' Default='EN'><Cmdline Id='EN'>/bin/sh install.sh</Cmdline></Install>") +
                    (name[0] == 'r' || name[0] == 'b' ? "<Reboot Type='RebootForced'/>" : "") + "</Package>");
            }
            return repository;
        }

        /// <summary>The updates the search finds, by id.</summary>
        private static Update[] Search(SuSdk sdk)
        {
            return sdk.GetApplicableUpdates(null, null).OrderBy(update => update.Id).ToArray();
        }

        /// <summary>
        /// A database.xml listing the packages in this order for the machine the engine found,
        /// and a database.xsd that takes any package list.
        /// </summary>
        private static void Database(string repository, params string[] names)
        {
            // The search asks for the first 4 characters of the model (7788 of 7788AB1).
            EnvironmentManager em = EnvironmentManager.Instance;
            string mtm = em.MTM == null ? "" : em.MTM.Substring(0, 4);
            File.WriteAllText(Path.Combine(repository, "database.xsd"), "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='Database'><xs:complexType>"
                + "<xs:sequence><xs:any processContents='skip' maxOccurs='unbounded'/></xs:sequence><xs:anyAttribute processContents='skip'/></xs:complexType></xs:element></xs:schema>");
            File.WriteAllText(Path.Combine(repository, "database.xml"), "<Database version='301'>" + string.Concat(names.Select(name =>
                "<Package name='" + name + "'><Status>Active</Status><LocalPath>\\" + name + "\\" + name + ".xml</LocalPath><FileName>" + name + ".xml</FileName>"
                + "<SystemCompatibility><System mtm='" + mtm + "' os='" + em.QOS + "'/></SystemCompatibility></Package>")) + "</Database>");
        }

        /// <summary>The command line that the Run key holds to continue after the reboot, taken out of it.</summary>
        private static string TakeContinuation()
        {
            using (RegistryKey run = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
            {
                object value = run.GetValue("MiniContinueAfterReboot");
                run.DeleteValue("MiniContinueAfterReboot", false);
                return (string)value;
            }
        }

        /// <summary>
        /// The repository from now on as Startup sets one that is not writable (a CD): packages
        /// are copied into a folder of their own before they install. (The search of such a
        /// repository stops on Linux in IndexRepositoryDownloader.SetTotalSize, so the updates
        /// come from a search of the writable folder.)
        /// </summary>
        private static void NotWritable()
        {
            InfoUtilities.IsRepositoryWritable = false;
            InfoUtilities.InstallRepository = TestPaths.NewTempFolder() + "\\";
        }

        // Updates that force a reboot install last: the first one, after two hidden packages,
        // leaves only the other for after the reboot, and the continuation installs that one
        // from a CD with its list left whole.
        [Fact]
        public void ForcedRebootLeavesOnlyTheLaterUpdateWhichInstallsAfterItFromACd()
        {
            SuSdk sdk = TestPaths.Engine(Repository("h1", "h2", "r3", "r4"));
            sdk.InstallUpdates(Search(sdk), null);
            TakeContinuation();
            Update[] remaining = sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
            Assert.Equal(new[] { "r3" }, remaining.Select(update => update.Id));

            NotWritable();
            sdk.InstallRemainUpdates(remaining);

            Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, Assert.Single(remaining).Status);
        }

        // A stored update whose descriptor no longer loads is dropped from the status store when
        // the next run reads it back, and is not left for after the reboot without its package.
        [Fact]
        public void StoredUpdateWhoseDescriptorNoLongerLoadsIsDropped()
        {
            string repository = Repository("r1", "r2");
            SuSdk sdk = TestPaths.Engine(repository);
            sdk.InstallUpdates(Search(sdk), null);
            TakeContinuation();
            string remaining = Assert.Single(sdk.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT)).Id;
            File.WriteAllText(Path.Combine(repository, remaining, remaining + ".xml"), "<Package");
            sdk.ShutDownApplication();

            Assert.Empty(SuSdk.Instance.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT));
        }

        // After the reboot the continuation finds too little disk space for the rest and writes
        // itself back into the Run key, in the form Startup reads.
        [Fact]
        public void ContinuationThatFailsWritesItselfBackForTheNextStart()
        {
            string repository = Repository("r1", "b2");
            SuSdk sdk = TestPaths.Engine(repository);
            sdk.InstallUpdates(Search(sdk), null);
            TakeContinuation();

            NotWritable();
            new ContinueAfterReboot().StartAfterReboot(new string[0]);

            Assert.Equal("\"" + InfoUtilities.ApplicationDirectory + "ThinInstallerLauncher.exe\" CONTINUEINSTALL \"" + repository + "\"", TakeContinuation());
        }

        // Cancelling while the copy of a package from a CD is paused leaves later http downloads
        // of the run free to go.
        [Fact]
        public void CancelWhilePausedLeavesTheHttpDownloaderFree()
        {
            SuSdk sdk = TestPaths.Engine(Repository("l1"));
            Update[] found = Search(sdk);
            NotWritable();
            ManualResetEvent copying = new ManualResetEvent(false);
            Thread install = new Thread(() => sdk.InstallUpdates(found, bytes => { copying.Set(); Thread.Sleep(20); }));
            install.Start();
            copying.WaitOne();
            Assert.True(sdk.PauseCurrentTask(true));
            sdk.CancelCurrentTask();
            install.Join();

            System.Net.HttpListener server;
            string url;
            DownloadTests.Serve(new byte[] { 1 }, out server, out url);
            HttpDownloaderReturnCode code = HttpDownloader.Instance.SetParams(url + "a.bin", Path.Combine(TestPaths.NewTempFolder(), "a.bin"),
                TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download();
            server.Close();
            Assert.Equal(HttpDownloaderReturnCode.Success, code);
        }

        // In a database.xml repository a package without an install command, listed after a
        // preloaded one, is not taken for preloaded as well.
        [Fact]
        public void PackageWithoutInstallCommandIsNotTakenForPreloaded()
        {
            string repository = Repository("p1", "n2");
            SuSdk sdk = TestPaths.Engine(repository);
            Database(repository, "p1", "n2");

            Assert.Equal(new[] { "p1" }, Search(sdk).Select(update => update.Id));
        }

        // Checking a drive for %XMEDIA% or %ANYDRV% finds the packages of its database.xml.
        [Fact]
        public void ValidationOfADatabaseRepositoryReturnsItsPackages()
        {
            string repository = TestPaths.NewTempFolder();
            Database(repository, "v1", "v2");
            LocalRepositoryDatabaseManager.Logger = RendavanLogger.Instance.Logger;

            Assert.Equal(new[] { "v1.xml", "v2.xml" }, LocalRepositoryDatabaseManager.GetDescriptors(repository, null, null, null, null, true).Select(descriptor => descriptor.FileName));
        }
    }
}
