/*
 * Launches ThinInstaller.exe from this executable's folder, passing on the command-line arguments
 * joined by spaces, with some of them wrapped in quotes. Without arguments it starts nothing. On
 * Windows major version 6 or later it asks for elevation, then waits for the installer to exit.
 * Any exception is written to standard error and sets exit code 1.
 */
using System;
using System.Reflection;
using System.Diagnostics;

namespace ThinInstallerLauncher
{
    class ThinInstallerLauncher
    {
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                if (args == null || args.Length == 0)
                {
                    return;
                }

                string strInstallerArgs = "";
                // The Replace is case-sensitive and only changes the path when the running file's
                // name matches exactly.
                string strThinInstallerPath = Assembly.GetExecutingAssembly().Location.Replace("ThinInstallerLauncher.exe", "ThinInstaller.exe");
                for (int i = 0; i < args.Length; i++)
                {
                    if (i > 0)
                    {
                        // An argument is quoted when the previous one contains "log", or the
                        // previous contains CONTINUEINSTALL and this one is last or the next
                        // contains SHOWGUI or "log". For example, -continueinstall C:\a b -log
                        // x.txt gives -continueinstall "C:\a b" -log "x.txt".
                        if ((args[i - 1].ToUpper().IndexOf("CONTINUEINSTALL") > -1 && i < args.Length - 1 && args[i + 1].ToUpper().IndexOf("SHOWGUI") > -1) ||
                            (args[i - 1].ToUpper().IndexOf("CONTINUEINSTALL") > -1 && i < args.Length - 1 && args[i + 1].ToLower().IndexOf("log") > -1) ||
                            (args[i - 1].ToUpper().IndexOf("CONTINUEINSTALL") > -1 && i == args.Length - 1) ||
                             args[i - 1].ToLower().IndexOf("log") > -1)
                        {
                            strInstallerArgs += "\"" + args[i] + "\" ";
                        }
                        else
                            strInstallerArgs += args[i] + " ";
                    }
                    else
                        strInstallerArgs += args[i] + " ";
                }

                strInstallerArgs = strInstallerArgs.TrimEnd(); //Remove any trailing white space.

                Process proc = new Process();
                ProcessStartInfo pInfo = new ProcessStartInfo();
                pInfo.Arguments = strInstallerArgs;
                pInfo.FileName = strThinInstallerPath;

                proc.StartInfo = pInfo;
                // pInfo is the same object already assigned to StartInfo, so setting Verb here
                // still takes effect.
                if (IsVistaOrHigher())
                    pInfo.Verb = "runas";
                proc.Start();
                proc.WaitForExit();

            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
                System.Environment.ExitCode = 1;
            }
        }


        internal static bool IsVistaOrHigher()
        {
            // Major version 6 is Vista.
            return System.Environment.OSVersion.Version.Major >= 6;
        }
    }
}
