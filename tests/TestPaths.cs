using System;
using System.IO;
using Rendavan.Egather;
using Rendavan.Util;

namespace ThinInstaller.Tests
{
    /// <summary>Where the build laid the application folder, and fresh scratch folders.</summary>
    internal static class TestPaths
    {
        public static string App
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(TestPaths).Assembly.Location), "..", "..", "app")); }
        }

        /// <summary>The program's folder, and the sample machine for the inventory report that EgatherManager has the inventory tool write.</summary>
        public static void UseSampleMachine()
        {
            System.Environment.SetEnvironmentVariable("THININSTALLER_MACHINE", Path.Combine(App, "..", "stubs", "machine.xml"));
            InfoUtilities.ApplicationDirectory = App + Path.DirectorySeparatorChar;
            InfoUtilities.EgatherFilePath = NewTempFolder() + Path.DirectorySeparatorChar;
            EgatherManager.InvalidateEgather();
        }

        public static string NewTempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ti-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
