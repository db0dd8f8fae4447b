// Stand-in for the inventory tool egather\ia.exe. It takes the command line the program sends,
//   -filename<path> -silent -local -section NAME... -p device_manager enable_hardwareid
// (a -section name is a section ID with spaces written as underscores), runs every provider
// assembly beside it (a type with a static int Execute(string path)) and keeps the sections
// that were asked for, takes the other asked-for sections from the <Egather> part of the
// machine description, and writes all of them into <path>.XML. The providers run with the
// machine description's folder as the current directory, so relative file paths in the
// description are relative to it. Exit code 0, or 1 when the report cannot be written.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;

namespace StandIns
{
    internal static class IA
    {
        private static int Main(string[] args)
        {
            string filename = null;
            ArrayList sections = new ArrayList();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-filename"))
                {
                    filename = args[i].Substring("-filename".Length).Trim('"');
                    if (filename.Length == 0 && i + 1 < args.Length)
                        filename = args[++i];
                }
                else if (args[i] == "-section")
                {
                    while (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                        sections.Add(args[++i].Replace('_', ' '));
                }
            }
            if (filename == null)
            {
                Console.Error.WriteLine("ia: no -filename given");
                return 1;
            }
            string output = Path.GetFullPath(filename + ".XML");

            XmlDocument report = new XmlDocument();
            report.AppendChild(report.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement root = report.CreateElement("INVENTORY");
            report.AppendChild(root);

            XmlDocument machine = null;
            try
            {
                machine = Machine.Load();
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Machine.Path));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ia: " + e.Message);
            }

            foreach (XmlElement section in RunProviders())
                Keep(root, section, sections);
            XmlElement described = machine == null ? null : machine.DocumentElement["Egather"];
            if (described != null)
                foreach (XmlElement section in described.GetElementsByTagName("SECTION"))
                    Keep(root, section, sections);

            try
            {
                report.Save(output);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ia: cannot write " + output + ": " + e.Message);
                return 1;
            }
            return 0;
        }

        /// <summary>Adds an asked-for section once: the first one written for an ID wins.</summary>
        private static void Keep(XmlElement root, XmlElement section, ArrayList sections)
        {
            string id = section.GetAttribute("ID");
            if (!sections.Contains(id) || root.SelectSingleNode("SECTION[@ID=\"" + id + "\"]") != null)
                return;
            root.AppendChild(root.OwnerDocument.ImportNode(section, true));
        }

        /// <summary>The sections every provider beside this program writes.</summary>
        private static ArrayList RunProviders()
        {
            ArrayList found = new ArrayList();
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    MethodInfo execute = type.GetMethod("Execute", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
                    if (execute == null || execute.ReturnType != typeof(int))
                        continue;
                    string path = Path.GetTempFileName();
                    try
                    {
                        int result = (int)execute.Invoke(null, new object[] { path });
                        if (result != 0)
                            Console.Error.WriteLine("ia: " + type.FullName + ".Execute returned " + result);
                        XmlDocument written = new XmlDocument();
                        written.Load(path);
                        foreach (XmlElement section in written.GetElementsByTagName("SECTION"))
                            found.Add(section);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("ia: " + type.FullName + ": " + e.Message);
                    }
                    finally
                    {
                        File.Delete(path);
                    }
                }
            }
            return found;
        }
    }
}
