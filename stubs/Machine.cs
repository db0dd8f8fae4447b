// Stand-in support: finds and reads the machine description, the one XML file that holds the
// facts of the Windows machine the stand-ins in stubs/ pretend to be (sample: stubs/machine.xml).
// Compiled into each managed stand-in.
using System;
using System.IO;
using System.Xml;

namespace StandIns
{
    internal static class Machine
    {
        /// <summary>The environment variable that names the machine description file.</summary>
        public const string Setting = "THININSTALLER_MACHINE";

        /// <summary>Full path of the machine description; throws when the setting is missing.</summary>
        public static string Path
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(Setting);
                if (path == null || path.Length == 0)
                    throw new InvalidOperationException(Setting + " does not name a machine description file");
                return System.IO.Path.GetFullPath(path);
            }
        }

        public static XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path);
            return doc;
        }
    }
}
