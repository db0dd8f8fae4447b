/*
 * Wraps Rendavan.Executor.CommandLauncher.ExecuteCommandLine behind static entry points for
 * commands, shell programs and INF files. Each public method picks an InstallationType and hands
 * it to CommonExecutor, whose member name (via ToString) is passed to the launcher as the type
 * string. The shorter overloads fill in hideWindow false (true for ExecuteHideCommand) and
 * RebootType.Default. CommonExecutor rejects a null or empty directory or command, turns a null
 * argument string into an empty one, logs the request, and returns the launcher's result, or
 * Int32.MinValue on rejection or on any exception.
 */
using System;
using System.Runtime.CompilerServices;
using Rendavan.Util.Log;

namespace Rendavan.Engine
{
	/// <summary>
	/// Provides methods to launch commands, shell programs and INF files.
	/// </summary>
	public class WindowsServiceInstaller
	{
		/// <summary>
		/// One logger shared by every static method here.
		/// </summary>
		private static RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Private, so the class is used only through its static methods.
		/// </summary>
		private WindowsServiceInstaller ()
		{
		}

		/// <summary>
		/// The member names themselves are sent to the launcher through ToString, so renaming a
		/// member changes the string it receives.
		/// </summary>
		private enum InstallationType
		{
			COMMAND,
			SHELL,
			INF,
			INF_BY_COMPATIBLE_ID
		}

		/// <summary>
		/// For a static method, Synchronized locks on the type, so calls through this overload run
		/// one at a time.
		/// </summary>
		[MethodImpl (MethodImplOptions.Synchronized)]
		private static int CommonExecutor (string directory, string command, string arguments, 
			InstallationType type)
		{
			return CommonExecutor (directory, command, arguments, type, false, 
				Telrevex.XmlPackageProcessor.RebootType.Default);
		}

		[MethodImpl (MethodImplOptions.Synchronized)]
		private static int CommonExecutor (string directory, string command, string arguments, 
			InstallationType type, bool hideWindow)
		{
			return CommonExecutor (directory, command, arguments, type, hideWindow, 
				Telrevex.XmlPackageProcessor.RebootType.Default);
		}

		/// <returns>An integer indicating the return value returned by the
		/// executable, Int32.MinValue otherwise</returns>
		private static int CommonExecutor (string directory, string command, string arguments, 
			InstallationType type, bool hideWindow, Telrevex.XmlPackageProcessor.RebootType reboot)
		{
			// Int32.MinValue is the sentinel for "nothing was launched".
			int result = Int32.MinValue;
			
			try {
				if (directory== null || directory == "") {
					logger.Warning("The directory cannot be empty");	
					return result;
				}

				if (command == null || command == "") {
					logger.Warning("The command or inf file cannot be empty");	
					return result;					
				}

				// A null argument string becomes empty, but a null or empty directory or command
				// makes the method return early.
				if (arguments == null)
					arguments = "";

				logger.Info ("I received this info:\nDirectory: " + directory + "\nCommand: " + command
					+ "\nArguments: " + arguments + "\nInstall type: " + type);

				result = Rendavan.Executor.CommandLauncher.ExecuteCommandLine(directory, command, 
					arguments, type.ToString(), 0, hideWindow, reboot);
			} catch (Exception e) {
				// The launcher's exception is logged and swallowed, so the caller sees only the
				// Int32.MinValue sentinel.
				logger.Severe("Error executing command: " + command, e);
				return result;
			}
			
			return result;
		}

		public static int ExecuteCommand (string directory, string command, string arguments)
		{
			return CommonExecutor (directory, command, arguments, InstallationType.COMMAND);
		}

		public static int ExecuteCommand (string directory, string command, string arguments, 
			Telrevex.XmlPackageProcessor.RebootType reboot)
		{
			return CommonExecutor (directory, command, arguments, InstallationType.COMMAND, false, 
				reboot);
		}

		public static int ExecuteHideCommand (string directory, string command, string arguments)
		{
			// The only public path that passes hideWindow true.
			return CommonExecutor (directory, command, arguments, InstallationType.COMMAND, true);
		}

		public static int ExecuteShell (string directory, string command, string arguments)
		{
			int result = Int32.MinValue;

			try {
				result = CommonExecutor (directory, command, arguments, InstallationType.SHELL);
			} catch (Exception e) {
				logger.Warning("Error extracting the executable file name", e);
			}

			return result;
		}

		/// <summary>
		/// The hardware ID travels in the arguments slot, and the INF file name goes in the command
		/// slot.
		/// </summary>
		public static int ExecuteInf (string directory, string infFile, string hardwareId)
		{
			return CommonExecutor (directory, infFile, hardwareId, InstallationType.INF);
		}

		public static int ExecuteInfByCompatibleID (string directory, string infFile, 
			string hardwareId)
		{
			return CommonExecutor (directory, infFile, hardwareId, InstallationType.INF_BY_COMPATIBLE_ID);
		}

		/// <summary>
		/// Launches calc.exe from the current directory as a shell program and discards the result.
		/// </summary>
		public static void Main ()
		{
			int result = 1000;
			result = ExecuteShell (".", "\\calc.exe", "");
		}
	}
}
