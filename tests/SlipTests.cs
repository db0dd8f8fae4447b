using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Rendavan.Environment;
using Rendavan.GenericPackageInstaller;
using Xunit;

namespace ThinInstaller.Tests
{
    /// <summary>The slips of issue 11, each on the path of a job.</summary>
    public class SlipTests
    {
        static SlipTests()
        {
            TestPaths.UseSampleMachine();
        }

        private static FieldInfo Static(System.Type type, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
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
                Static(typeof(EnvironmentManager), "bShortnameDisalbedSet").SetValue(null, false);
                Assert.True(EnvironmentManager.IsShortnameDisabled());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(policy);
                Static(typeof(EnvironmentManager), "bShortnameDisalbedSet").SetValue(null, false);
                Static(typeof(EnvironmentManager), "bShortnameDisalbed").SetValue(null, false);
            }
        }

        // closeEM saves the choice not to show the licence notice again; the next run reads it.
        [Fact]
        public void SettingsClosedByTheEnvironmentManagerAreReadOnTheNextRun()
        {
            FieldInfo pathOfXML = Static(typeof(Settings), "pathOfXML");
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
    }
}
