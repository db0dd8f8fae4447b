using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Rendavan.Egather;
using Rendavan.Engine;
using Rendavan.Sdk;
using Rendavan.Util;

namespace ThinInstaller.Tests
{
    /// <summary>Where the build laid the application folder, and fresh scratch folders.</summary>
    internal static class TestPaths
    {
        static TestPaths()
        {
            // The program runs with the legacy unhandled-exception policy of its .config (an
            // exception left on a worker thread, such as a progress thread aborted while it loads
            // an image, ends only that thread); the runner has it too (.ci/run), but its own
            // handler would end the process, so that handler goes.
            typeof(AppDomain).GetField("UnhandledException", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(AppDomain.CurrentDomain, null);
            // The sample machine's registry values and files, once, before any test reads them.
            ProcessStartInfo prepare = new ProcessStartInfo("bash", "\"" + Path.Combine(App, "..", "stubs", "prepare-machine.sh") + "\"") { UseShellExecute = false };
            prepare.EnvironmentVariables["THININSTALLER_MACHINE"] = Path.Combine(App, "..", "stubs", "machine.xml");
            Process.Start(prepare).WaitForExit();
        }

        public static string App
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(TestPaths).Assembly.Location), "..", "..", "app")); }
        }

        /// <summary>The program's folder, and the sample machine for the inventory report that EgatherManager has the inventory tool write.</summary>
        public static void UseSampleMachine()
        {
            System.Environment.SetEnvironmentVariable("THININSTALLER_MACHINE", Path.Combine(App, "..", "stubs", "machine.xml"));
            InfoUtilities.ApplicationDirectory = App + Path.DirectorySeparatorChar;
            // The inventory tool's arguments keep the report folder of the first run.
            if (InfoUtilities.EgatherFilePath.Length == 0)
                InfoUtilities.EgatherFilePath = NewTempFolder() + Path.DirectorySeparatorChar;
            EgatherManager.InvalidateEgather();
        }

        /// <summary>A copy of the application folder as built, without a status store, settings or logs of earlier runs.</summary>
        public static string CopyOfApp()
        {
            string app = NewTempFolder();
            foreach (string file in Directory.GetFiles(App, "*", SearchOption.AllDirectories))
            {
                string copy = app + file.Substring(App.Length);
                if (copy.EndsWith("updates.ser") || copy.EndsWith(".configuration") || copy.Contains("/logs/"))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return app;
        }

        public static string NewTempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ti-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A private static field, to reset a cached value or instance.</summary>
        public static FieldInfo Static(Type type, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
        }

        /// <summary>
        /// The engine on a copy of the application folder with a fresh status store, set as
        /// Startup sets it for a folder repository, after its hello step.
        /// </summary>
        public static SuSdk Engine(string repository)
        {
            UseSampleMachine();
            InfoUtilities.ApplicationDirectory = CopyOfApp() + "\\";
            InfoUtilities.IsAppDirWritable = true;
            InfoUtilities.SearchRepository = InfoUtilities.InstallRepository = repository + "\\";
            InfoUtilities.IsRepositoryWritable = true;
            Static(typeof(DataBase), "instance").SetValue(null, null);
            Static(typeof(SuSdk), "instance").SetValue(null, null);
            SuSdk.Instance.GetSystemProperties();
            return SuSdk.Instance;
        }
    }
}
