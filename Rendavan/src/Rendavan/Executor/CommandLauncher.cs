using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Rendavan.Environment;
using Rendavan.Util.Log;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Executor
{
	/// <summary>
	/// Launches what WindowsServiceInstaller and EgatherExecutor hand over, by the type name
	/// they pass: COMMAND runs a command with its arguments in the given folder, SHELL does the
	/// same through the shell, INF and INF_BY_COMPATIBLE_ID install an .inf file for one hardware
	/// or compatible id through Windows' driver install API.
	/// </summary>
	public class CommandLauncher
	{
		/// <summary>
		/// Installs even when the device's current driver is a better match, which a driver found
		/// only through a compatible id usually is not.
		/// </summary>
		private const uint INSTALLFLAG_FORCE = 0x00000001;

		private static RendavanLogger logger = RendavanLogger.Instance;

		[DllImport("newdev.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool UpdateDriverForPlugAndPlayDevices(IntPtr hwndParent, string hardwareId,
			string fullInfPath, uint installFlags, out bool rebootRequired);

		private CommandLauncher()
		{
		}

		public static int ExecuteCommandLine(string directory, string command, string arguments, string type,
			long timeout, bool hideWindow)
		{
			return ExecuteCommandLine(directory, command, arguments, type, timeout, hideWindow, RebootType.Default);
		}

		/// <param name="timeout">Milliseconds to wait for the command, 0 for no limit; a command
		/// still running after it is ended and a TimeoutException is thrown.</param>
		/// <returns>The exit code of the command; for the INF types nonzero when the driver was
		/// installed, 0 otherwise.</returns>
		public static int ExecuteCommandLine(string directory, string command, string arguments, string type,
			long timeout, bool hideWindow, RebootType reboot)
		{
			int result;
			switch (type)
			{
				case "COMMAND":
					result = Run(directory, command, arguments, false, timeout, hideWindow);
					break;
				case "SHELL":
					result = Run(directory, command, arguments, true, timeout, hideWindow);
					break;
				case "INF":
					// For the INF types the command is the .inf file and the arguments the id.
					result = InstallInf(command, arguments, 0);
					break;
				case "INF_BY_COMPATIBLE_ID":
					result = InstallInf(command, arguments, INSTALLFLAG_FORCE);
					break;
				default:
					throw new ArgumentException("Unknown installation type: " + type);
			}

			// A package that forces a reboot or a shutdown asks for the restart here; the installer
			// process clears the flag again when the install failed.
			if (reboot == RebootType.RebootForced || reboot == RebootType.Shutdown)
				EnvironmentManager.BNeedReboot = true;

			return result;
		}

		private static int Run(string directory, string command, string arguments, bool useShell,
			long timeout, bool hideWindow)
		{
			// The folder may be written with backslashes; the separator of the running system
			// makes it usable as a working directory.
			directory = directory.Replace('\\', Path.DirectorySeparatorChar);

			// As the command runs in the given folder, a command without a full path is taken from
			// that folder when it is there, with ".exe" added when it is given without it.
			string file = command;
			if (!Path.IsPathRooted(command))
			{
				string inFolder = Path.Combine(directory, command);
				if (File.Exists(inFolder))
					file = inFolder;
				else if (File.Exists(inFolder + ".exe"))
					file = inFolder + ".exe";
			}

			ProcessStartInfo info = new ProcessStartInfo(file, arguments);
			info.WorkingDirectory = directory;
			info.UseShellExecute = useShell;
			info.CreateNoWindow = hideWindow;
			if (hideWindow)
				info.WindowStyle = ProcessWindowStyle.Hidden;

			using (Process process = Process.Start(info))
			{
				if (timeout == 0)
					process.WaitForExit();
				else if (!process.WaitForExit((int) timeout))
				{
					process.Kill();
					throw new TimeoutException(String.Format("{0} did not end within {1} ms", file, timeout));
				}

				logger.Info(String.Format("{0} ended with exit code {1}", file, process.ExitCode));
				return process.ExitCode;
			}
		}

		private static int InstallInf(string infFile, string id, uint installFlags)
		{
			bool rebootRequired;
			if (UpdateDriverForPlugAndPlayDevices(IntPtr.Zero, id, infFile, installFlags, out rebootRequired))
			{
				logger.Info(String.Format("The driver {0} was installed for {1}, restart required: {2}", infFile, id,
					rebootRequired));
				return 1;
			}

			logger.Warning(String.Format("The driver {0} was not installed for {1}, error {2}", infFile, id,
				Marshal.GetLastWin32Error()));
			return 0;
		}
	}
}
