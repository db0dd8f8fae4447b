using System;
using System.IO;

namespace ThinInstaller.Tests
{
    /// <summary>Where the build laid the application folder, and fresh scratch folders.</summary>
    internal static class TestPaths
    {
        public static string App
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(TestPaths).Assembly.Location), "..", "..", "app")); }
        }

        public static string NewTempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ti-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
