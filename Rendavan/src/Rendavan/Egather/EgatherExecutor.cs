/*
 * Runs the external gatherer ia.exe from the egather folder under the application directory. Its
 * exit code becomes either success or one of three exception types, and on success the XML report
 * it wrote is wrapped in an EgatherParser. ExecuteEgatherComplete passes the complete argument
 * string to ExecuteEgather. That method first waits for a running IA process, then launches
 * through RunAsWindowsService and CommandLauncher. The report path the parser opens must equal the
 * -filename base in the arguments plus ".XML".
 */
using Rendavan.Util;
using System;

namespace Rendavan.Egather
{
    public class EgatherExecutor
    {
        private const string EGATHERFILE = "ia.exe";
        private const string EGATHERFILECOMPLETE = "sysreco";
        private const string EGATHERFILEMIN = "sysrecomin";

        /// <summary>
        /// Static initialisers run once, when the class is first used, so these strings capture the
        /// InfoUtilities values of that moment. This directory is handed to the launcher separately
        /// from EGATHERFILE.
        /// </summary>
        private static string egatherPath = InfoUtilities.ApplicationDirectory + "egather\\";
        /// <summary>
        /// The -filename value has no extension; ExecuteEgatherComplete opens the same base path
        /// with ".XML" appended, so the two must change together.
        /// </summary>
        private static string egatherCompleteArgs = "-filename\"" + InfoUtilities.EgatherFilePath + EGATHERFILECOMPLETE
                                                                + "\" -silent -local -section SYSTEM_SUMMARY REGIONAL_SETTINGS " +
                                                    "SMBIOS_INFORMATION Firmware_Information Installed_Software "+
                                                    "SMBIOS_INFORMATION DEVICE_DRIVERS_AND_SERVICES IDE_DEVICE_INFORMATION DEVICE_MANAGER_SETTINGS "+
                                                    "-p device_manager enable_hardwareid";

        /// <summary>
        /// Builds a smaller request of three probes, written under its own base name so it never
        /// overwrites the complete report.
        /// </summary>
        private static string egatherMinimalArgs = "-filename\"" + InfoUtilities.EgatherFilePath + EGATHERFILEMIN
                                                                + "\" -probes REGIONAL_SETTINGS GATHERER_INFORMATION SYSTEM_SUMMARY -local";

        private Rendavan.Util.Log.RendavanLogger rendavanLogger = Rendavan.Util.Log.RendavanLogger.Instance;

        public EgatherExecutor()
        { 
        }

        /// <summary>
        /// Logs its inputs and runs the command through CommandLauncher with a 300000 ms (five
        /// minute) limit, returning the launcher's result. Any exception is logged and becomes -1,
        /// which ExecuteEgather reports as EgatherRuntimeException.
        /// </summary>
        private int RunAsWindowsService(string directory, string command, string arguments)
        {
            int result = 9;

            try
            {
                rendavanLogger.Info("I received this info:\n" + "Directory: "
                    + directory + "\nCommand: " + command + "\nArguments: " + arguments);

                result = Rendavan.Executor.CommandLauncher.ExecuteCommandLine(directory, command, arguments, "COMMAND", 300000L, true);
            }
            catch (Exception e)
            {
                rendavanLogger.Severe("Error executing command.", e);
                return -1;
            }

            return result;
        }

        /// <summary>
        /// Starts the command directly with Process, passing arguments only when they are
        /// non-empty, and blocks until it exits to return its exit code. If Start throws, the
        /// warning is logged and the initial 9 is returned.
        /// </summary>
        private int RunCmd(string cmd, string sArgs)
        {
            int iReturnCode = 9;

            try
            {
                System.Diagnostics.Process eGatherer = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo startInfo;

                if ((sArgs == null) || (sArgs == ""))
                    startInfo = new System.Diagnostics.ProcessStartInfo(cmd);
                else
                    startInfo = new System.Diagnostics.ProcessStartInfo(cmd, sArgs);

                startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                eGatherer.StartInfo = startInfo;

                rendavanLogger.Info("\nFileName Path: {0}\n" + eGatherer.StartInfo.FileName);

                eGatherer.Start();
                // WaitForExit with no timeout blocks until the process ends; the loop re-checks
                // HasExited before reading ExitCode.
                while (!eGatherer.HasExited)
                       eGatherer.WaitForExit();
                iReturnCode = eGatherer.ExitCode;
                eGatherer.Close();
            }
            catch (Exception e)
            {
                rendavanLogger.Warning("eGatherer recognition proccess was interrupted");
                
                rendavanLogger.Warning("Exception: {0}", e);

                return iReturnCode;
            }

            return iReturnCode;
        }

        private EgatherParser ExecuteEgather(string fileOutput, string args)
        {
            int iReturnCode = 9;

            try
            {
                // Waits up to 120000 ms (two minutes) for the first process whose name matches
                // "IA", then continues whether or not it exited. Failures while listing processes
                // are logged and ignored.
                System.Diagnostics.Process[] listOfProcess = System.Diagnostics.Process.GetProcesses();

                // The thread waits for 2 minutes if the IA is running
                foreach (System.Diagnostics.Process p in listOfProcess)
                {
                    if (Telrevex.Util.StringUtilities.Compare(p.ProcessName, "IA", true))
                    {
                        p.WaitForExit(120000);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                rendavanLogger.Severe("An error occurred while checking if IA is running.");
            }

            iReturnCode = RunAsWindowsService(egatherPath, EGATHERFILE, args);
            
            rendavanLogger.Info("RC eGatherer: " + iReturnCode);
            // Exit code 0 is success. Code 1 raises EgatherIOException and -1 raises
            // EgatherRuntimeException; any other code, for example 5, raises
            // EgatherGeneralException with the code in its message.
            if (iReturnCode != 0)
            {
                if (iReturnCode == 1)
                {
                    rendavanLogger.Severe("Failed to open or write the output file -> " + args);
                    throw new Exceptions.EgatherIOException("Failed to open or write the output file");
                }
                else if (iReturnCode == -1)
                {
                    rendavanLogger.Severe("Failed to execute TVIA program.");
                    throw new Exceptions.EgatherRuntimeException("Failed to execute TVIA program");
                }

                rendavanLogger.Severe("Internal error " + iReturnCode + ", program abort.");
                throw new Exceptions.EgatherGeneralException("internal error " + iReturnCode + ", program abort()");
            }
            
            // The parser loads the XML file in its constructor, so a missing or unreadable report
            // throws here rather than on a later property read.
            return new EgatherParser(fileOutput);
        }

        public EgatherParser ExecuteEgatherComplete()
        {
            return ExecuteEgather(InfoUtilities.EgatherFilePath + EGATHERFILECOMPLETE + ".XML", egatherCompleteArgs);
        }

    }
}
