/*
 * Checks that the launcher starts the executable beside it and passes every argument unchanged,
 * with a quoted path containing a space kept as one argument. A shell script stands in for that
 * executable and writes each argument it gets on its own line.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ThinInstaller.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void StartsThinInstallerBesideItWithLogPathKeptWhole()
        {
            string dir = TestPaths.NewTempFolder();
            File.Copy(Path.Combine(TestPaths.App, "ThinInstallerLauncher.exe"), Path.Combine(dir, "ThinInstallerLauncher.exe"));
            // A recorder in place of ThinInstaller.exe: one line per argument it receives.
            string recorder = Path.Combine(dir, "ThinInstaller.exe");
            string record = Path.Combine(dir, "args.txt");
            File.WriteAllText(recorder, "#!/bin/sh\nfor a in \"$@\"; do echo \"$a\"; done > '" + record + "'\n");
            // The script must be executable before the launcher can start it.
            Process.Start("chmod", "+x '" + recorder + "'").WaitForExit();

            Process p = Process.Start(new ProcessStartInfo("mono",
                "\"" + Path.Combine(dir, "ThinInstallerLauncher.exe") + "\" CM -log \"/tmp/My Logs/a.txt\" -repository /r") { UseShellExecute = false });
            p.WaitForExit();

            // The log path must arrive as one argument, not split at the space in My Logs.
            Assert.Equal(new[] { "CM", "-log", "/tmp/My Logs/a.txt", "-repository", "/r" }, File.ReadAllLines(record));
        }
    }
}
