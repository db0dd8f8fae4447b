using System;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Gur;
using Rendavan.Util.Log;
using Telrevex.Util;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Base of the installers GenericPackageInstallerFactory hands out: it holds the update being
	/// installed and the install progress, runs the package's extract command and splits command
	/// lines into the command and its arguments.
	/// </summary>
	public abstract class GenericPackageInstaller
	{
		/// <summary>
		/// What InstallUpdate returns when the file to install is missing.
		/// </summary>
		protected const bool FILE_NOT_FOUND = false;

		protected Update update = null;

		protected RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Percentage of the install done, 0 to 100.
		/// </summary>
		protected int progress = 0;

		protected string cmd = string.Empty;

		protected string args = string.Empty;

		public GenericPackageInstaller(Update update)
		{
			this.update = update;
		}

		public int Progress
		{
			get { return progress; }
		}

		/// <summary>
		/// True when the current user is an administrator, which a User Context install needs.
		/// </summary>
		protected bool isAdiminstrator
		{
			get { return EnvironmentUtilities.IsAdministrator; }
		}

		/// <summary>
		/// Installs the update; true when it was installed.
		/// </summary>
		public abstract bool InstallUpdate();

		/// <summary>
		/// Runs the package's extract command in the package folder; a package without one has
		/// nothing to extract.
		/// </summary>
		protected void ExtractFiles(string extractCommand)
		{
			if (extractCommand == null || extractCommand.Trim() == "")
				return;

			string extractCmd = string.Empty;
			string extractArgs = string.Empty;
			GetCmdArgs(extractCommand, ref extractCmd, ref extractArgs);
			logger.Info(String.Format("Extracting the files of {0}: {1}", update.Title, extractCommand));
			if (WindowsServiceInstaller.ExecuteCommand(update.LocalPath, extractCmd, extractArgs) == Int32.MinValue)
				throw new ExtractCommandExecutionExeption("The extract command could not be run: " + extractCommand);
		}

		/// <summary>
		/// True when the file exists as given, or with ".exe" or ".com" added, as a command line
		/// may leave the extension off.
		/// </summary>
		protected static bool FileExist(string file)
		{
			if (file == null)
				return false;
			return IOUtilities.IsFileExist(file) || IOUtilities.IsFileExist(file + ".exe")
				|| IOUtilities.IsFileExist(file + ".com");
		}

		/// <summary>
		/// Splits a command line into the command and its arguments, as the external detection
		/// rules do.
		/// </summary>
		protected static void GetCmdArgs(string cmdLine, ref string cmd, ref string args)
		{
			NoEgatherDetectionMethods.GetCmdArgs(cmdLine, ref cmd, ref args);
		}
	}
}
