/*
 * Writes descriptors with hand-written rules into their own temp folders and evaluates them
 * against the sample machine. Detect loads a package's detector. The coreq tests set
 * GUR2.CandidateUpdates, a static list through which packages find each other by name. Other tests
 * cover the inventory-report parser, path token expansion, readme lookup and language setup, and
 * each restores the registry values and EnvironmentManager fields it changes.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Rendavan.Beans;
using Rendavan.Egather;
using Rendavan.Environment;
using Rendavan.Engine.Process;
using Rendavan.Gur;
using Rendavan.Util;
using Xunit;

namespace ThinInstaller.Tests
{
    /// <summary>Applicability rules of hand-written descriptors, against the machine's inventory report.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Runs once before any test in the class, so every rule is evaluated against the sample
        /// machine.
        /// </summary>
        static RuleTests()
        {
            TestPaths.UseSampleMachine();
        }

        /// <summary>Writes a descriptor with the given rules (and a file present.txt) into a package folder of its own.</summary>
        private static Update Package(string name, string version, string rules)
        {
            // Every package folder holds present.txt and never absent.txt, which fixes what the
            // FileExists rules return.
            string folder = TestPaths.NewTempFolder();
            File.WriteAllText(Path.Combine(folder, "present.txt"), "");
            File.WriteAllText(Path.Combine(folder, name + ".xml"),
                "<Package Id='" + name + "' Name='" + name + "' Version='" + version + "' PCDDescriptorVersion='230'>" +
                "<Title Default='EN'><Desc Id='EN'>" + name + "</Desc></Title><Severity Type='3'/>" + rules + "</Package>");
            return new Update(folder + "\\" + name + ".xml");
        }

        private static UpdateDetector Detect(Update update)
        {
            // LoadUpdateDetector must run before Detector is read.
            update.LoadUpdateDetector();
            return update.Detector;
        }

        /// <summary>
        /// Row 3 fails only on its 1.20^ bound, since its BIOS rule also passes in row 1 and row 2
        /// passes with 1.9^. Each registry row is judged against the value 2 that the test body
        /// writes. The Absent subkey is never created.
        /// </summary>
        [Theory]
        [InlineData("<And><BiosByLevel><Level>sample12*</Level></BiosByLevel><PnPID><Id>pci\\ven_8086&amp;dev_1502</Id></PnPID></And>", true)]
        [InlineData("<And><EmbeddedControllerVersionByVersion><Version>1.9^</Version></EmbeddedControllerVersionByVersion><Not><PnPID><Id>USB\\VID_FFFF</Id></PnPID></Not></And>", true)]
        [InlineData("<And><BiosByLevel><Level>sample12*</Level></BiosByLevel><EmbeddedControllerVersionByVersion><Version>1.20^</Version></EmbeddedControllerVersionByVersion></And>", false)]
        [InlineData("<Or><PnPID><Id>USB\\VID_FFFF</Id></PnPID><FileExists><File>present.txt</File></FileExists></Or>", true)]
        [InlineData("<Or><FileExists><File>absent.txt</File></FileExists><Not><FileExists><File>present.txt</File></FileExists></Not></Or>", false)]
        [InlineData("<And><RegistryKeyValue Key='HKCU\\Software\\RuleTests' ValueName='Level' Value='2'/><Not><RegistryKey Key='HKCU\\Software\\RuleTests\\Absent'/></Not></And>", true)]
        [InlineData("<And><RegistryKeyValue Key='HKCU\\Software\\RuleTests' ValueName='Level' Value='3'/></And>", false)]
        public void DependenciesDecideWhetherThePackageIsOffered(string rules, bool offered)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\RuleTests"))
                key.SetValue("Level", "2");
            UpdateDetector detector = Detect(Package("dep01", "1.0", "<Dependencies>" + rules + "</Dependencies>"));

            // These descriptors have no DetectInstall, so no row counts the package as installed.
            Assert.False(detector.DetectInstalled);
            Assert.Equal(offered, detector.DetectDependence);
        }

        [Fact]
        public void InstalledPackageIsNotOfferedAndSeverityOverrideAppliesOnlyWhenTrue()
        {
            // When DetectInstall holds, DetectDependence is false even though the package has no
            // dependencies.
            UpdateDetector installed = Detect(Package("ins01", "1.0",
                "<DetectInstall><And><FileExists><File>present.txt</File></FileExists></And></DetectInstall>"));
            Assert.True(installed.DetectInstalled);
            Assert.False(installed.DetectDependence);

            // Both packages start at severity 3. The machine has PCI\CC_02 but not PCI\CC_03, so
            // only sev01's override to 1 takes effect.
            Update critical = Package("sev01", "1.0", "<SeverityOverride Type='1'><Or><PnPID><Id>PCI\\CC_02</Id></PnPID></Or></SeverityOverride>");
            Update unchanged = Package("sev02", "1.0", "<SeverityOverride Type='1'><Or><PnPID><Id>PCI\\CC_03</Id></PnPID></Or></SeverityOverride>");
            Assert.True(Detect(critical).DetectDependence);
            Detect(unchanged);
            Assert.Equal(1, critical.Package.Severity.Type);
            Assert.Equal(3, unchanged.Package.Severity.Type);
        }

        [Fact]
        public void CoreqChildNamesItsParentAndFollowsIt()
        {
            Update parent = Package("par01", "2.1", "");
            // The child names PAR01 in upper case and its parent has version 2.1. Both are
            // expected to satisfy CoreqByVersion, since the name match ignores case and 2.1 meets
            // 2.0^. The orphan's ^2.0 is not met by 2.1.
            Update child = Package("chi01", "1.0", "<Dependencies><And><CoreqByVersion Name='PAR01' Version='2.0^'/></And></Dependencies>");
            Update orphan = Package("orp01", "1.0", "<Dependencies><And><CoreqByVersion Name='par01' Version='^2.0'/></And></Dependencies>");
            GUR2.CandidateUpdates = new Update[] { child, orphan, parent };

            // The parent is detected first, so the child's detection can enter it in
            // parent.Detector.ChildUpdates.
            Detect(parent);
            Assert.True(Detect(child).DetectDependence);
            Assert.Equal(new[] { parent }, child.Detector.CoreqUpdates);
            Assert.False(Detect(orphan).DetectDependence);
            Assert.Equal(new[] { child }, parent.Detector.ChildUpdates);
            // Loading the coreqs again yields the same single parent.
            child.LoadUpdateCoreqs();
            Assert.Equal(new[] { parent }, child.Detector.CoreqUpdates);
            // Given the child first, CoreqProcessor still puts the parent ahead of it.
            Assert.Equal(new[] { parent, child }, new Rendavan.Coreq.CoreqProcessor().ProcessUpdates(new[] { child, parent }));
        }

        [Fact]
        public void CoreqsThatListEachOtherFollowTheirParentOnce()
        {
            Update parent = Package("roo01", "1.0", "");
            // coa01 needs cob01 and roo01, while cob01 needs coa01 back. Even with that cycle, the
            // processor returns each package once: the root, then coa01, then cob01.
            Update a = Package("coa01", "1.0", "<Dependencies><And><CoreqByVersion Name='cob01' Version='1.0'/><CoreqByVersion Name='roo01' Version='1.0'/></And></Dependencies>");
            Update b = Package("cob01", "1.0", "<Dependencies><And><CoreqByVersion Name='coa01' Version='1.0'/></And></Dependencies>");
            Assert.Equal(new[] { "roo01", "coa01", "cob01" }, Array.ConvertAll(new Rendavan.Coreq.LoadCoreqsProcessor().ProcessUpdates(new[] { a, b, parent }), u => u.Package.Name));
            GUR2.CandidateUpdates = new[] { a, b, parent };
            Detect(parent);
            Detect(b);
            Assert.True(Detect(a).DetectDependence);
        }

        [Fact]
        public void DriverDateAndMissingNativeLanguageAreEvaluated()
        {
            string report = Path.Combine(TestPaths.NewTempFolder(), "report.xml");
            // One driver row for service drv01, version 1.0, with timestamp 3/7/2005. Matching it
            // against the date 2005-03-07 shows the timestamp is read month first, as March 7.
            File.WriteAllText(report, "<EGATHER><SECTION ID='DEVICE DRIVERS AND SERVICES'><TABLE ID='Device Drivers'><ROW ID=''>" +
                "<STR ID='Service'>drv01</STR><STR ID='Version'>1.0</STR><STR ID='Path'>drv01.sys</STR><STR ID='Timestamp'>3/7/2005 10:00:00</STR></ROW></TABLE></SECTION></EGATHER>");
            EgatherDetectionMethods methods = new EgatherDetectionMethods(new EgatherParser(report));
            Assert.True(methods.EvalDriverByServiceNameByVersion("drv01", "1.0", "2005-03-07"));

            EnvironmentManager em = EnvironmentManager.Instance;
            string nativeLanguage = em.NLSOSNLang;
            // NLSOSNLang is cleared to act as a machine with no native language. The shared
            // singleton's value is restored in finally.
            em.NLSOSNLang = null;
            try
            {
                Assert.False(methods.EvalOsNLangs(new[] { "1033" }));
            }
            finally
            {
                em.NLSOSNLang = nativeLanguage;
            }
        }

        /// <summary>
        /// A token at the start with commandLine false expands bare. With commandLine true the
        /// value is quoted, and an undefined token becomes an empty pair of quotes. THI_REG comes
        /// from the HKLM session manager Environment key rather than from the process environment.
        /// </summary>
        [Theory]
        [InlineData(@"%THI_SHARE%\setup.exe", false, @"\\srv\pkgs\setup.exe")]
        [InlineData(@"setup.exe /d %THI_SHARE%\y", true, @"setup.exe /d ""\\srv\pkgs\y""")]
        [InlineData(@"setup.exe /d %THI_REG%\y", true, @"setup.exe /d ""C:\Tools\y""")]
        [InlineData(@"setup.exe /d %THI_NONE%", true, @"setup.exe /d """"")]
        public void CommandTokensExpandWithTheirWholeValue(string command, bool commandLine, string expanded)
        {
            const string environment = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
            System.Environment.SetEnvironmentVariable("THI_SHARE", @"\\srv\pkgs");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(environment))
                key.SetValue("THI_REG", @"C:\Tools");
            // Both static flags are set to true through reflection for the call and set back to
            // false in finally. The registry value is deleted there as well.
            TestPaths.Static(typeof(EnvironmentManager), "bShortnameDisalbedSet").SetValue(null, true);
            TestPaths.Static(typeof(EnvironmentManager), "bShortnameDisalbed").SetValue(null, true);
            try
            {
                Assert.Equal(expanded, PathExpander.getExpandedPath(command, commandLine));
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(environment, true))
                    key.DeleteValue("THI_REG");
                TestPaths.Static(typeof(EnvironmentManager), "bShortnameDisalbedSet").SetValue(null, false);
                TestPaths.Static(typeof(EnvironmentManager), "bShortnameDisalbed").SetValue(null, false);
            }
        }

        [Fact]
        public void PackageWithoutReadmeOrLicenseHasNone()
        {
            // An empty Files element gives the package neither a readme nor a license.
            Update update = Package("nrd01", "1.0", "<Files/>");
            Rendavan.Sdk.SuSdk sdk = Rendavan.Sdk.SuSdk.Instance;
            Assert.Null(sdk.GetReadme(update));
            Assert.Null(sdk.GetLicense(update));
        }

        [Fact]
        public void HelloProcessFillsTheEnvironmentLanguagesFromMappingInterface()
        {
            EnvironmentManager em = EnvironmentManager.Instance;
            string[] before = { em.NLSOSLang, em.QOSLang };
            // sLanguage is set to PTB, from which HelloProcess is expected to derive PTB and PT.
            // In finally, the old value is put back, or deleted if none existed, and both
            // languages are reset.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Control Panel\International"))
            {
                object language = key.GetValue("sLanguage");
                key.SetValue("sLanguage", "PTB");
                try
                {
                    new HelloProcess().Start();
                    Assert.Equal("PTB", em.NLSOSLang);
                    Assert.Equal("PT", em.QOSLang);
                }
                finally
                {
                    if (language == null) key.DeleteValue("sLanguage"); else key.SetValue("sLanguage", language);
                    em.NLSOSLang = before[0];
                    em.QOSLang = before[1];
                }
            }
        }
    }
}
