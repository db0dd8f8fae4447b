/*
 * Builds package installers from XML descriptors written into fresh temp folders and checks what
 * they report. It covers command packages judged by return codes, a manual install, the marshalled
 * size of the system-info struct, and INF installs matched against a machine file. The only thing
 * the tests share is the Descriptor template, which each test fills in differently.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.GenericPackageInstaller;
using Xunit;

namespace ThinInstaller.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// RETURNCODES is a placeholder that each test replaces with ReturnType attributes or with
        /// nothing. The install command runs install.sh through /bin/sh, so the tests need a shell.
        /// </summary>
        private const string Descriptor =
@"<?xml version='1.0' encoding='utf-8'?>
<Package Id='cmd01' Name='Tool' Version='1.0' PCDDescriptorVersion='230'>
  <Title Default='EN'><Desc Id='EN'>Tool</Desc></Title>
  <Severity Type='2'/>
  <Files><Installers><File Name='install.sh' Size='10'/></Installers></Files>
  <Install Type='cmd' RETURNCODES Default='EN'><Cmdline Id='EN'>/bin/sh install.sh</Cmdline></Install>
</Package>";

        /// <summary>
        /// With rc, the listed codes 0 and 3 count as success, so exit 3 installs and exit 5 does
        /// not. With rcfailure, only 5 counts as failure, so exit 4 installs.
        /// </summary>
        [Theory]
        [InlineData("ReturnType='rc' RC='0,3'", 3, true)]
        [InlineData("ReturnType='rc' RC='0,3'", 5, false)]
        [InlineData("ReturnType='rcfailure' RCfailure='5'", 5, false)]
        [InlineData("ReturnType='rcfailure' RCfailure='5'", 4, true)]
        public void CommandPackageRunsInItsFolderAndIsJudgedByItsReturnCodes(string returnCodes, int exitCode, bool installed)
        {
            string folder = TestPaths.NewTempFolder();
            // ran.txt is a relative path, so finding it in the package folder shows the script ran
            // there, even when the install is judged failed.
            File.WriteAllText(Path.Combine(folder, "install.sh"), "echo ran > ran.txt\nexit " + exitCode + "\n");
            File.WriteAllText(Path.Combine(folder, "cmd01.xml"), Descriptor.Replace("RETURNCODES", returnCodes));

            GenericPackageInstaller installer = GenericPackageInstallerFactory.GetInstaller(new Update(folder + "\\cmd01.xml"));

            Assert.IsType<CmdInstaller>(installer);
            Assert.Equal(installed, installer.InstallUpdate());
            Assert.True(File.Exists(Path.Combine(folder, "ran.txt")));
        }

        // A manual install whose extract command cannot run is not reported as installed.
        [Fact]
        public void ManualInstallFailsWhenItsExtractCommandCannotRun()
        {
            string folder = TestPaths.NewTempFolder();
            // extract.sh is named but never written to the folder, so the extract command has
            // nothing to run.
            File.WriteAllText(Path.Combine(folder, "cmd01.xml"), Descriptor.Replace("RETURNCODES", "").Replace("</Package>",
                "<ManualInstall Type='cmd' Default='EN'><Cmdline Id='EN'>setup.sh</Cmdline></ManualInstall><ExtractCommand>extract.sh</ExtractCommand></Package>"));

            Assert.False(GenericPackageInstallerFactory.GetManualInstaller(new Update(folder + "\\cmd01.xml")).InstallUpdate());
        }

        // GetSystemInfo writes the whole Windows SYSTEM_INFO into the managed struct.
        [Fact]
        public void SystemInfoHasTheSizeOfTheWindowsStructure()
        {
            // The expected size is 48 bytes in a 64-bit process and 36 in a 32-bit one, because
            // the struct's pointer-sized fields grow with IntPtr.Size.
            Assert.Equal(IntPtr.Size == 8 ? 48 : 36, Marshal.SizeOf(typeof(SystemArchitecture.SYSTEM_INFO)));
        }

        [Fact]
        public void InfInstallsForAHardwareIdTheMachineHas()
        {
            string folder = TestPaths.NewTempFolder();
            string machine = Path.Combine(folder, "machine.xml");
            // The machine file lists a single device ID, with the ampersand escaped as &amp; so
            // the XML stays valid.
            File.WriteAllText(machine, "<Machine>\n  <Device HardwareID='PCI\\VEN_8086&amp;DEV_1234'/>\n</Machine>\n".Replace('\'', '"'));
            File.WriteAllText(Path.Combine(folder, "net.inf"), "[Manufacturer]\n");
            // The variable points the code under test at this machine file instead of the real
            // machine.
            Environment.SetEnvironmentVariable("THININSTALLER_MACHINE", machine);

            // The machine's own ID gives a nonzero result and an absent ID gives 0. Afterwards the
            // machine file is expected to record a DriverInstall entry for the matched ID.
            Assert.NotEqual(0, WindowsServiceInstaller.ExecuteInf(folder, folder + "\\net.inf", "PCI\\VEN_8086&DEV_1234"));
            Assert.Equal(0, WindowsServiceInstaller.ExecuteInf(folder, folder + "\\net.inf", "PCI\\VEN_10EC&DEV_8168"));
            Assert.Contains("<DriverInstall HardwareId=\"PCI\\VEN_8086&amp;DEV_1234\"", File.ReadAllText(machine));
        }
    }
}
