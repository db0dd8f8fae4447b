using System;
using Rendavan.Beans;
using Rendavan.Engine;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Installs a package of install type cmd: its install command runs in the package folder,
	/// and the exit code is judged by the return codes of the package.
	/// </summary>
	public class CmdInstaller : GenericPackageInstaller
	{
		public CmdInstaller(Update update) : base(update)
		{
		}

		public override bool InstallUpdate()
		{
			bool wasInstalled = false;
			InstallCommands installCommands = null;
			try
			{
				installCommands = this.update.GetInstallCommands;
				if (installCommands.UserContext)
				{
					if (!isAdiminstrator)
					{
						logger.Severe("The installation will be set to failed: you can't install under the 'User Context' if the user belongs to a non-administrator group");
						return false;
					}
				}

				// Preloaded repositories already hold the files, so nothing is extracted.
				if (update.RepositoryType != RepositoryTypes.PRELOAD)
					ExtractFiles(installCommands.ExtractCommand);
				progress = 50;

				GetCmdArgs(installCommands.InstallCommand, ref cmd, ref args);
				if (!FileExist(cmd))
				{
					logger.Warning(String.Format("The install command {0} of {1} does not exist", cmd, update.Title));
					return FILE_NOT_FOUND;
				}

				// Preloaded packages install from their server location, the others from their
				// local folder.
				string directory = (update.RepositoryType == RepositoryTypes.PRELOAD) ? update.ServerURL : update.LocalPath;
				int returnCode = Execute(directory);
				wasInstalled = IsSuccess(installCommands, returnCode);
				logger.Info(String.Format("{0} returned {1}, installed: {2}", update.Title, returnCode, wasInstalled));
			}
			catch (Exception e)
			{
				logger.Warning(String.Format("An error occurred trying to install {0} update", update.Title), e);
			}
			finally
			{
				progress = 100;
			}

			return wasInstalled;
		}

		/// <summary>
		/// Runs the install command and returns its exit code, Int32.MinValue when it could not
		/// be run.
		/// </summary>
		protected virtual int Execute(string directory)
		{
			RebootType reboot = (update.Package.Reboot == null) ? RebootType.Default : update.Package.Reboot.Type;
			return WindowsServiceInstaller.ExecuteCommand(directory, cmd, args, reboot);
		}

		/// <summary>
		/// With ReturnType rc the exit code must be one of RC, with rcfailure it must not be one of
		/// RCfailure; a package without return codes is installed once its command has run.
		/// </summary>
		private bool IsSuccess(InstallCommands installCommands, int returnCode)
		{
			if (returnCode == Int32.MinValue)
				return false;
			if (installCommands.ReturnType == ReturnCodeType.nulltype)
				return true;

			string codes = (installCommands.ReturnType == ReturnCodeType.rc) ? installCommands.RC : installCommands.RCfailure;
			if (!StringUtilities.ValidateReturnCode(codes))
			{
				logger.Severe(String.Format("The return codes \"{0}\" of {1} are not valid", codes, update.Title));
				return false;
			}

			bool listed = Array.IndexOf(StringUtilities.ExtractDataFromRCString(codes), (long) returnCode) >= 0;
			return (installCommands.ReturnType == ReturnCodeType.rc) ? listed : !listed;
		}
	}
}
