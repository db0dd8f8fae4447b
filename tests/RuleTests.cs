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
        static RuleTests()
        {
            TestPaths.UseSampleMachine();
        }

        /// <summary>Writes a descriptor with the given rules (and a file present.txt) into a package folder of its own.</summary>
        private static Update Package(string name, string version, string rules)
        {
            string folder = TestPaths.NewTempFolder();
            File.WriteAllText(Path.Combine(folder, "present.txt"), "");
            File.WriteAllText(Path.Combine(folder, name + ".xml"),
                "<Package Id='" + name + "' Name='" + name + "' Version='" + version + "' PCDDescriptorVersion='230'>" +
                "<Title Default='EN'><Desc Id='EN'>" + name + "</Desc></Title><Severity Type='3'/>" + rules + "</Package>");
            return new Update(folder + "\\" + name + ".xml");
        }

        private static UpdateDetector Detect(Update update)
        {
            update.LoadUpdateDetector();
            return update.Detector;
        }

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

            Assert.False(detector.DetectInstalled);
            Assert.Equal(offered, detector.DetectDependence);
        }

        [Fact]
        public void InstalledPackageIsNotOfferedAndSeverityOverrideAppliesOnlyWhenTrue()
        {
            UpdateDetector installed = Detect(Package("ins01", "1.0",
                "<DetectInstall><And><FileExists><File>present.txt</File></FileExists></And></DetectInstall>"));
            Assert.True(installed.DetectInstalled);
            Assert.False(installed.DetectDependence);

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
            Update child = Package("chi01", "1.0", "<Dependencies><And><CoreqByVersion Name='PAR01' Version='2.0^'/></And></Dependencies>");
            Update orphan = Package("orp01", "1.0", "<Dependencies><And><CoreqByVersion Name='par01' Version='^2.0'/></And></Dependencies>");
            GUR2.CandidateUpdates = new Update[] { child, orphan, parent };

            Detect(parent);
            Assert.True(Detect(child).DetectDependence);
            Assert.Equal(new[] { parent }, child.Detector.CoreqUpdates);
            Assert.False(Detect(orphan).DetectDependence);
            Assert.Equal(new[] { child }, parent.Detector.ChildUpdates);
            child.LoadUpdateCoreqs();
            Assert.Equal(new[] { parent }, child.Detector.CoreqUpdates);
            Assert.Equal(new[] { parent, child }, new Rendavan.Coreq.CoreqProcessor().ProcessUpdates(new[] { child, parent }));
        }

        [Fact]
        public void HelloProcessFillsTheEnvironmentLanguagesFromMappingInterface()
        {
            EnvironmentManager em = EnvironmentManager.Instance;
            string[] before = { em.NLSOSLang, em.QOSLang };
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
