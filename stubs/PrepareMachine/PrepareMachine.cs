// Stand-in support, run by stubs/prepare-machine.sh: makes this Linux machine hold what the
// program reads from the Windows machine it stands in for, as the machine description says:
// - each <Registry><Key Path="HKEY_...\..."><Value Name="...">text</Value></Key> as a key with
//   string values in Mono's registry store (where Microsoft.Win32.Registry and the native
//   stand-in library look);
// - each <Files><File Path="..." FileVersion="..." CompanyName="..."/> as a file with that
//   version information (a small PE file), the path relative to the description's folder.
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using Microsoft.Win32;

namespace StandIns
{
    internal static class PrepareMachine
    {
        private static int Main()
        {
            XmlDocument machine = Machine.Load();
            foreach (XmlElement key in machine.SelectNodes("/*/Registry/Key"))
            {
                string path = key.GetAttribute("Path");
                int slash = path.IndexOf('\\');
                RegistryKey root = Root(slash < 0 ? path : path.Substring(0, slash));
                using (RegistryKey created = slash < 0 ? root : root.CreateSubKey(path.Substring(slash + 1)))
                {
                    foreach (XmlElement value in key.SelectNodes("Value"))
                        created.SetValue(value.GetAttribute("Name"), value.InnerText);
                }
            }
            string folder = Path.GetDirectoryName(Machine.Path);
            foreach (XmlElement file in machine.SelectNodes("/*/Files/File"))
                WriteVersionedFile(Path.Combine(folder, file.GetAttribute("Path")), file.GetAttribute("FileVersion"), file.GetAttribute("CompanyName"));
            return 0;
        }

        private static RegistryKey Root(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER": return Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE": return Registry.LocalMachine;
                case "HKEY_CLASSES_ROOT": return Registry.ClassesRoot;
                case "HKEY_USERS": return Registry.Users;
                case "HKEY_CURRENT_CONFIG": return Registry.CurrentConfig;
                default: throw new ArgumentException("Unknown registry root: " + name);
            }
        }

        /// <summary>An empty assembly whose version resource carries the file's version and company.</summary>
        private static void WriteVersionedFile(string path, string fileVersion, string companyName)
        {
            string directory = Path.GetDirectoryName(path);
            string fileName = Path.GetFileName(path);
            Directory.CreateDirectory(directory);
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName(Path.GetFileNameWithoutExtension(fileName)), AssemblyBuilderAccess.Save, directory);
            assembly.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(AssemblyFileVersionAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { fileVersion }));
            assembly.SetCustomAttribute(new CustomAttributeBuilder(
                typeof(AssemblyCompanyAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { companyName }));
            assembly.DefineDynamicModule(fileName, fileName);
            assembly.DefineVersionInfoResource();
            assembly.Save(fileName);
        }
    }
}
