/*
 * Runs the engine's search and install on throwaway repository folders. The helpers write a
 * package folder holding one installer and a descriptor whose CRC and Size are taken from the
 * written installer, and TestPaths.Engine builds an SuSdk on that folder. The tests call
 * GetApplicableUpdates and InstallUpdates and read the outcome from the DataBase status store, a
 * process-wide instance. Where a test changes static state (the DataBase instance, AppReturnCode,
 * MTM, SearchRepository, the folder delegate, the machine file), it resets or restores it so the
 * tests after it start from the same values. Command packages run install.sh through /bin/sh.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Rendavan.Beans;
using Rendavan.CommandLine;
using Rendavan.Engine;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Rendavan.Sdk;
using Rendavan.Util;
using Telrevex.Helpcenter.LocalRepository;
using Xunit;

namespace ThinInstaller.Tests
{
    /// <summary>The search and install tasks of the engine, and its status store, on a repository folder.</summary>
    public class EngineTests
    {
        /// <summary>
        /// RC lists 0 as the only accepted code, so a script ending with any other exit code counts
        /// as a failed install.
        /// </summary>
        private const string CommandInstall = "<Install Type='cmd' ReturnType='rc' RC='0' Default='EN'><Cmdline Id='EN'>/bin/sh install.sh</Cmdline></Install>";

        /// <summary>A package folder with its one installer file and a descriptor of the version given, with these elements after its files.</summary>
        private static string Package(string repository, string name, string version, string installer, string installerText, string elements)
        {
            // CRC and Size are computed after the installer is written. Changing the file later
            // would make it differ from its descriptor.
            string folder = Directory.CreateDirectory(Path.Combine(repository, name)).FullName;
            string file = Path.Combine(folder, installer);
            File.WriteAllText(file, installerText);
            // The descriptor version is a parameter, so a test can write one of a version the
            // engine does not support, as future01 does with 240.
            File.WriteAllText(Path.Combine(folder, name + ".xml"),
                "<Package Id='" + name + "' Name='" + name + "' Version='1.0' PCDDescriptorVersion='" + version + "'>" +
                "<Title Default='EN'><Desc Id='EN'>" + name + "</Desc></Title><Severity Type='2'/>" +
                "<Files><Installers><File Name='" + installer + "' CRC='" + Telrevex.Util.CrcGenerator.GetCrc(file) + "' Size='" + new FileInfo(file).Length + "'/></Installers></Files>" +
                elements + "</Package>");
            // The file name is joined with a backslash, not Path.Combine.
            // NextRunReadsTheStatusStoreBackWithItsDescriptors turns it into '/' before calling
            // File.Delete.
            return folder + "\\" + name + ".xml";
        }

        /// <summary>A command package whose install.sh writes name.done beside its folder and ends with the exit code.</summary>
        private static string Command(string repository, string name, int exitCode, string elements = "")
        {
            // The script writes "../name.done". Because it runs in the package folder (the first
            // test finds ok01.done directly under the repository), the marker lands beside the
            // package folder.
            return Package(repository, name, "230", "install.sh", "echo installed > ../" + name + ".done\nexit " + exitCode + "\n", CommandInstall + elements);
        }

        private static string[] Ids(System.Collections.IEnumerable updates)
        {
            // The ids are sorted, so the asserts do not depend on the order in which the engine or
            // the store returns updates.
            return updates.Cast<Update>().Select(update => update.Id).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void InstallRecordsSuccessAndFailureInTheStatusStore()
        {
            string repository = TestPaths.NewTempFolder();
            Command(repository, "ok01", 0);
            Command(repository, "bad01", 5);
            SuSdk sdk = TestPaths.Engine(repository);

            // All applicable updates are installed in one call. ok01 exits 0 and bad01 exits 5.
            sdk.InstallUpdates(sdk.GetApplicableUpdates(null, null), null);

            Assert.True(File.Exists(Path.Combine(repository, "ok01.done")));
            // Clearing DataBase's static instance makes DataBase.Instance build a new one, so the
            // statuses below are read through a fresh instance rather than the one the install
            // wrote to.
            TestPaths.Static(typeof(DataBase), "instance").SetValue(null, null);
            Assert.Equal(new[] { "ok01" }, Ids(DataBase.Instance.GetUpdateWithStatus(UpdateStatus.INSTALL_SUCCESSFUL)));
            Assert.Equal(new[] { "bad01" }, Ids(DataBase.Instance.GetUpdateWithStatus(UpdateStatus.INSTALL_FAILED)));
        }

        // Co-requisites that list each other install after the update they name.
        [Fact]
        public void CoreqsThatListEachOtherInstallTogether()
        {
            string repository = TestPaths.NewTempFolder();
            Command(repository, "roo01", 0);
            // coa01 names cob01 and roo01, and cob01 names coa01 back, which forms a cycle. The
            // assert expects all three to end as successful.
            Command(repository, "coa01", 0, "<Dependencies><And><CoreqByVersion Name='cob01' Version='1.0'/><CoreqByVersion Name='roo01' Version='1.0'/></And></Dependencies>");
            Command(repository, "cob01", 0, "<Dependencies><And><CoreqByVersion Name='coa01' Version='1.0'/></And></Dependencies>");
            SuSdk sdk = TestPaths.Engine(repository);

            sdk.InstallUpdates(sdk.GetApplicableUpdates(null, null), null);

            Assert.Equal(new[] { "coa01", "cob01", "roo01" }, Ids(DataBase.Instance.GetUpdateWithStatus(UpdateStatus.INSTALL_SUCCESSFUL)));
        }

        // The store keeps no descriptor: the next run loads it again, drops an update whose
        // descriptor is gone and judges one left pending by its DetectInstall.
        [Fact]
        public void NextRunReadsTheStatusStoreBackWithItsDescriptors()
        {
            string repository = TestPaths.NewTempFolder();
            SuSdk sdk = TestPaths.Engine(repository);
            string[] paths = { Command(repository, "kept01", 0), Command(repository, "gone01", 0),
                Command(repository, "pend01", 0, "<DetectInstall><And><FileExists><File>install.sh</File></FileExists></And></DetectInstall>") };
            foreach (string path in paths)
            {
                Update update = new Update(path);
                // Each update is stored with ServerURL set to its own LocalPath. pend01 is stored
                // as pending and the other two as successful.
                update.ServerURL = update.LocalPath;
                DataBase.Instance.Add(update);
                DataBase.Instance.ChangeStatus(update, update.Id == "pend01" ? UpdateStatus.INSTALL_PENDING : UpdateStatus.INSTALL_SUCCESSFUL);
            }
            // Shutting down ends the first run. The read-back below goes through SuSdk.Instance
            // rather than the sdk variable.
            sdk.ShutDownApplication();
            // gone01's descriptor is removed between the runs. Replacing '\\' with '/' gives a
            // path File.Delete can find.
            File.Delete(paths[1].Replace('\\', '/'));

            Update[] next = SuSdk.Instance.GetUpdatesByStatus(UpdateStatus.INSTALL_SUCCESSFUL);

            // gone01 is dropped. pend01, stored as pending, comes back among the successful ones
            // because its DetectInstall rule (install.sh exists in its folder) holds.
            Assert.Equal(new[] { "kept01", "pend01" }, Ids(next));
            Assert.All(next, update => Assert.Equal("1.0", update.Package.Version));
        }

        [Fact]
        public void SearchDropsADescriptorThatBreaksItsSchemaAndOneOfAnUnknownVersion()
        {
            string repository = TestPaths.NewTempFolder();
            Command(repository, "good01", 0);
            // broken01 gets an element after its install element that the schema does not define.
            // future01 is written with descriptor version 240.
            Command(repository, "broken01", 0, "<Unknown/>");
            Package(repository, "future01", "240", "install.sh", "exit 0\n", CommandInstall);
            SuSdk sdk = TestPaths.Engine(repository);
            // AppReturnCode is static, so it is reset before the search and again after the
            // assert. The assert then sees only what this search set, and later tests start from
            // 0.
            CommandLineParameters.AppReturnCode = 0;

            Assert.Equal(new[] { "good01" }, Ids(sdk.GetApplicableUpdates(null, null)));
            Assert.Equal(1, CommandLineParameters.AppReturnCode);   // set by the failed validation alone
            CommandLineParameters.AppReturnCode = 0;
        }

        // A machine type the hello step stored empty is not cut to four characters.
        [Fact]
        public void SearchGoesOnWithAnEmptyMachineType()
        {
            string repository = TestPaths.NewTempFolder();
            Command(repository, "mtm01", 0);
            SuSdk sdk = TestPaths.Engine(repository);
            // MTM is a setting on the shared EnvironmentManager, so the old value is kept and
            // restored in finally.
            string mtm = EnvironmentManager.Instance.MTM;
            EnvironmentManager.Instance.MTM = string.Empty;
            try
            {
                Assert.Equal(new[] { "mtm01" }, Ids(sdk.GetApplicableUpdates(null, null)));
            }
            finally
            {
                EnvironmentManager.Instance.MTM = mtm;
            }
        }

        [Fact]
        public void SearchWithoutARepositoryReturnsNoUpdates()
        {
            string repository = TestPaths.NewTempFolder();
            SuSdk sdk = TestPaths.Engine(repository);
            // The engine is built on a real folder and only afterwards is the search repository
            // taken away.
            InfoUtilities.SearchRepository = null;

            Update[] found = sdk.GetApplicableUpdates(null, null);
            // SearchRepository is restored before the assert, so a failing assert does not leave
            // it null for the tests that follow.
            InfoUtilities.SearchRepository = repository + "\\";
            Assert.Empty(found);
        }

        // Built as its entry point builds it, without a folder delegate, the help-center step
        // passes each descriptor of the help center on as an update.
        [Fact]
        public void HelpCenterStepPassesItsDescriptorsOn()
        {
            TestPaths.UseSampleMachine();
            HelpCenterQuestProcess process = new HelpCenterQuestProcess();
            process.session = new Session();
            // The entry added to this list is what the step picks up, so the list is shared beyond
            // this QuestResponse. That is why finally clears it.
            SortedList descriptors = new Telrevex.Helpcenter.Quest.QuestResponse().GetDescriptors();
            Telrevex.Helpcenter.Quest.Descriptor descriptor = new Telrevex.Helpcenter.Quest.Descriptor();
            descriptor.Url = @"packages\hc01\hc01.xml";
            descriptor.FileName = "hc01.xml";
            descriptors.Add(descriptor.FileName, descriptor);
            try
            {
                process.PreProcess();
                process.Start();
                process.PostProcess();
                // ServerURL is the descriptor's Url without the file name, keeping the trailing
                // backslash: "packages\hc01\hc01.xml" gives "packages\hc01\".
                Assert.Equal(@"packages\hc01\", ((Update)Assert.Single(process.session.UpdateResponse)).ServerURL);
            }
            finally
            {
                descriptors.Clear();
            }
        }

        [Fact]
        public void InfPackageInstallsForAHardwareIdOfTheMachine()
        {
            string repository = TestPaths.NewTempFolder();
            // The INF's Models line lists two hardware ids. The assert below expects the install
            // to record the PCI one against the machine.
            Package(repository, "inf01", "230", "net.inf", "[Manufacturer]\n%Mfg% = Models\n[Models]\n%Dev% = Install, USB\\VID_FFFF, PCI\\VEN_8086&DEV_1502\n",
                "<Install Type='inf' Default='EN'><INFCmd Id='EN' INFfile='net.inf' MFG='%Mfg%'><DeviceDesc>%Dev%</DeviceDesc></INFCmd></Install>");
            SuSdk sdk = TestPaths.Engine(repository);
            Update[] found = sdk.GetApplicableUpdates(null, null);
            string machine = Path.Combine(TestPaths.NewTempFolder(), "machine.xml");
            // The machine file named by THININSTALLER_MACHINE is copied to a temp folder and the
            // variable pointed at the copy, so the install's writes go to the copy. finally
            // switches back to the sample machine.
            File.Copy(System.Environment.GetEnvironmentVariable("THININSTALLER_MACHINE"), machine);
            System.Environment.SetEnvironmentVariable("THININSTALLER_MACHINE", machine);
            try
            {
                Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, Assert.Single(sdk.InstallUpdates(found, null)).Status);
                // The '&' in the hardware id appears as "&amp;" because the machine file is XML.
                Assert.Contains("<DriverInstall HardwareId=\"PCI\\VEN_8086&amp;DEV_1502", File.ReadAllText(machine));
            }
            finally
            {
                TestPaths.UseSampleMachine();
            }
        }

        [Fact]
        public void CancelWhileTheRepositoryIsSearchedEndsTheSearchAsACancel()
        {
            string repository = TestPaths.NewTempFolder();
            Command(repository, "can01", 0);
            SuSdk sdk = TestPaths.Engine(repository);
            try
            {
                // The delegate is called for each folder the search reads. Cancelling from inside
                // the first call with a non-null folder must end the search with a
                // UserCancelException.
                Assert.ThrowsAny<UserCancelException>(() => sdk.GetApplicableUpdates(folder => { if (folder != null) sdk.CancelCurrentTask(); }, null));
            }
            finally
            {
                // The folder delegate is kept in this static field, so it is cleared in finally;
                // otherwise the cancelling delegate would reach later searches.
                RepositoryFolderSearch.sfolderDelegate = null;
            }
        }
    }
}
