/*
 * Checks package descriptors against the shipped schema file and the package loader. One
 * hand-written descriptor is written to a fresh temp folder, validated with
 * PackageProcessor.ValidateDescriptor, then loaded, and its parsed install command, return and
 * reboot types, file lists and rule trees are compared with the text. The theory breaks that same
 * text with string replacements, and each result must fail validation. A further test loads the
 * descriptor by bare file name from the current directory.
 */
using System.IO;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace ThinInstaller.Tests
{
    public class DescriptorTests
    {
        /// <summary>
        /// The theory below edits exact substrings of this text. If a replacement stops matching,
        /// the descriptor stays valid and that case fails its Assert.False.
        /// </summary>
        private const string Descriptor =
@"<?xml version='1.0' encoding='utf-8'?>
<Package Id='aud01' Name='Audio Driver' Version='1.2.0' PCDDescriptorVersion='230'>
  <Title Default='EN'><Desc Id='EN'>Audio driver</Desc></Title>
  <Severity Type='2'/>
  <DetectInstall>
    <Or>
      <FileVersionByVersion File='%WINDOWS%\audio.sys' Version='1.2.0'/>
      <Not><RegistryKey Key='HKLM\Software\Audio'/></Not>
    </Or>
  </DetectInstall>
  <Dependencies><And><PnPID><Id>PCI\VEN_1234</Id><Id>PCI\VEN_5678</Id></PnPID></And></Dependencies>
  <Files>
    <Installers><File Name='Setup.exe' CRC='ABCD' Size='1000'/><File Name='data.cab' Size='24'/></Installers>
    <Readmes Default='EN'><File Name='readme.txt' Id='EN'/></Readmes>
  </Files>
  <Install Type='cmd' ReturnType='rc' RC='0,3010' Default='EN'><Cmdline Id='EN'>setup.exe -s</Cmdline></Install>
  <Reboot Type='RebootRequired'/>
</Package>";

        /// <summary>
        /// Each call makes a new temp folder, so no two tests share a descriptor file. The file
        /// name is the package Id plus ".xml".
        /// </summary>
        private static string Write(string text)
        {
            string path = Path.Combine(TestPaths.NewTempFolder(), "aud01.xml");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void HandWrittenDescriptorPassesItsSchemaAndLoads()
        {
            string path = Write(Descriptor);
            Assert.True(PackageProcessor.ValidateDescriptor(path, Path.Combine(TestPaths.App, "PCDSchema2_30.xsd")));

            PackageProcessor processor = new PackageProcessor();
            processor.File = path;
            processor.LoadFromFile();
            PackageElement package = processor.Package;

            Assert.Equal("setup.exe -s", package.Install.Cmdline[0].Commad);
            Assert.Equal(ReturnCodeType.rc, package.Install.ReturnType);
            Assert.Equal(RebootType.RebootRequired, package.Reboot.Type);
            // No list type is written in the descriptor. These asserts show that it follows from
            // the element: Installers reads as All and Readmes as Readme.
            Assert.Equal(FileListType.All, package.Files.Installers.Type);
            Assert.Equal("data.cab", package.Files.Installers[1].Name);
            Assert.Equal(FileListType.Readme, package.Files.Readmes.Type);

            // The casts follow the nesting of the text: DetectInstall's root is Or, whose first
            // child is FileVersionByVersion and whose second is a Not wrapping RegistryKey. A
            // wrong cast throws InvalidCastException and fails the test.
            Or detectInstall = (Or)package.DetectInstall.Rule;
            Assert.Equal("1.2.0", ((FileVersionByVersion)detectInstall.Rules[0]).Version);
            Assert.IsType<RegistryKey>(((Not)detectInstall.Rules[1]).Rules[0]);
            Assert.Equal(new[] { "PCI\\VEN_1234", "PCI\\VEN_5678" }, ((PnPID)((And)package.Dependencies.Rule).Rules[0]).Id);
        }

        // A descriptor named without a folder loads from the current folder, with an empty LocalPath.
        [Fact]
        public void DescriptorNamedWithoutAFolderLoads()
        {
            string current = System.Environment.CurrentDirectory;
            // The current directory is process-wide, so it is put back in finally and later tests
            // resolve relative paths as before.
            System.Environment.CurrentDirectory = Path.GetDirectoryName(Write(Descriptor));
            try
            {
                Rendavan.Beans.Update update = new Rendavan.Beans.Update("aud01.xml");
                Assert.Equal("aud01.xml", update.FileName);
                Assert.Equal("", update.LocalPath);
            }
            finally
            {
                System.Environment.CurrentDirectory = current;
            }
        }

        [Theory]
        [InlineData("<Severity Type='2'/>", "")]                            // a required element left out
        [InlineData("<Or>", "<Orr>")]                                       // a rule node no schema knows
        [InlineData("<And><PnPID>", "<PnPID>")]                             // a leaf as the root of a rule
        [InlineData("PCDDescriptorVersion='230'", "PCDDescriptorVersion='229'")] // another version's descriptor
        public void DescriptorThatBreaksTheSchemaIsRejected(string part, string replacement)
        {
            // Only the named part is replaced. The two extra replacements keep open and close tags
            // paired, so the text stays well-formed XML and the case tests the schema rule given
            // in its InlineData.
            string broken = Descriptor.Replace(part, replacement);
            if (part == "<Or>")
                broken = broken.Replace("</Or>", "</Orr>");
            if (part == "<And><PnPID>")
                broken = broken.Replace("</And></Dependencies>", "</Dependencies>");

            Assert.False(PackageProcessor.ValidateDescriptor(Write(broken), Path.Combine(TestPaths.App, "PCDSchema2_30.xsd")));
        }
    }
}
