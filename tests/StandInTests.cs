/*
 * Runs the sample machine description through the stub tools and checks what is read back from it.
 * The first test copies the sample machine.xml into a scratch folder, runs prepare-machine.sh on
 * that copy, then runs ia.exe under mono with THININSTALLER_MACHINE pointing at the copy, and
 * parses the report it writes. The second test sets the same variable in the test process itself,
 * so MiniIA reads the shipped sample directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Rendavan.Egather;
using Rendavan.Util;
using Xunit;

namespace ThinInstaller.Tests
{
    public class StandInTests
    {
        private static string Sample
        {
            get { return Path.Combine(TestPaths.App, "..", "stubs", "machine.xml"); }
        }

        /// <summary>
        /// UseShellExecute must be false for the start info's environment variables to reach the
        /// child. The call blocks until the program exits and returns its exit code, which each
        /// caller asserts is 0.
        /// </summary>
        private static int Run(string program, string arguments, string machine)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false };
            start.EnvironmentVariables["THININSTALLER_MACHINE"] = machine;
            Process p = Process.Start(start);
            p.WaitForExit();
            return p.ExitCode;
        }

        [Fact]
        public void ProvidersRunThroughTheInventoryToolOnTheSampleMachine()
        {
            string dir = TestPaths.NewTempFolder();
            string machine = Path.Combine(dir, "machine.xml");
            File.Copy(Sample, machine);
            Assert.Equal(0, Run("bash", "\"" + Path.Combine(TestPaths.App, "..", "stubs", "prepare-machine.sh") + "\"", machine));

            // The command line EgatherExecutor sends, as it arrives under Mono, with PRINTERS added.
            Assert.Equal(0, Run("mono", "\"" + Path.Combine(TestPaths.App, "egather", "ia.exe") + "\" \"-filename" + Path.Combine(dir, "sysreco")
                + "\" -silent -local -section SYSTEM_SUMMARY DEVICE_DRIVERS_AND_SERVICES PRINTERS -p device_manager enable_hardwareid", machine));

            // The tool was given the prefix dir/sysreco and wrote sysreco.XML beside it; the
            // asserted lists follow the order the report holds them in.
            EgatherParser report = new EgatherParser(Path.Combine(dir, "sysreco.XML"));
            EgatherParser.DriverInformation[] drivers = report.DriverInfo;
            Assert.Equal(new[] { "ACPI", "e1express", "Beep" }, drivers.Select(d => d.ServiceName));
            Assert.Equal(new[] { "6.1.7601.17514", "11.15.16.0", "Unknown" }, drivers.Select(d => d.ServiceVersion));
            Assert.Equal(new[] { "Sample PCL 6", "Microsoft XPS Document Writer" }, report.GetStrs("PRINTERS", "Installed Printers", "Driver Name"));
            Assert.Equal("7788AB1", report.MTM);
        }

        [Fact]
        public void MiniIAReadsModelAndLanguageOfTheSampleMachine()
        {
            // This sets the variable for the whole test process and it is not restored, but it is
            // the same path TestPaths.UseSampleMachine sets.
            Environment.SetEnvironmentVariable("THININSTALLER_MACHINE", Sample);
            Assert.Equal("7788AB1", MiniIA.MTM);
            Assert.Equal("ENU", MiniIA.OSLanguage);
        }
    }
}
