/*
 * Runs a package's manual-install command. InstallUpdate splits the expanded command into the base
 * class's cmd and args fields. Files are extracted only when the repository is not preloaded and
 * the command file is missing. The command is run by command or shell type, with ServerURL as the
 * folder for preloaded updates and LocalPath otherwise. IfInstallerFileExist makes the same user
 * and file checks without running anything, and puts back the current directory afterwards.
 */
using Rendavan.Beans;
using System;
using Path = System.IO.Path;
using Environment = System.Environment;
using Telrevex.Util;
using Telrevex.Util.Log;
using Rendavan.Gui;
using Rendavan.Engine;
using Rendavan.Gur;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.GenericPackageInstaller
{
	public class ManualInstaller:GenericPackageInstaller
	{
		public ManualInstaller(Update update): base(update)
		{
		}

		/// <summary>
		/// Returns true after the command has run, and false for a User Context refusal, a missing
		/// file or an exception.
		/// </summary>
		public override bool InstallUpdate()
		{
								
			ManualInstallCommands installCommands = null;
			try
			{
				installCommands = this.update.GetManualInstallCommands;
				if (installCommands.UserContext)
				{
					// A User Context install by a non-administrator fails at once, before any
					// extraction or file check.
					if (!isAdiminstrator)
					{
						logger.Severe("The installation will be set to failed: you can't install under the 'User Context' if the user belongs to a non-administrator group");
						return false;
					}
				}

				GetCmdArgs(PathExpander.getExpandedPath(installCommands.ManualInstallCommand),ref cmd,ref args);
				// Extraction happens only when the command file is not already present, so files
				// already in place are not unpacked again.
				if(update.RepositoryType != Rendavan.Beans.RepositoryTypes.PRELOAD && !FileExist(cmd))
					ExtractFiles(installCommands.ExtractCommand);

				if (!FileExist(cmd))
				{
					logger.Logger.Log(Level.Info, String.Format("Update {0} manual install file is not exist", update.Title));
					// Returns the base class's FILE_NOT_FOUND value when the command file is still
					// missing after extraction.
					return FILE_NOT_FOUND;
				}

				logger.Logger.Log(Level.Info, String.Format("Update {0} is being install", update.Title));
				
				// If the type is neither cmd nor shell, nothing is run but the method still
				// returns true.
				if (update.Package.ManualInstall.Type==ManualInstallType.cmd)
				{
					// we have to differentiate between preload packages to use the right path
					if(update.RepositoryType == Rendavan.Beans.RepositoryTypes.PRELOAD)
					WindowsServiceInstaller.ExecuteCommand(update.ServerURL,cmd,args); 
					else
					WindowsServiceInstaller.ExecuteCommand(update.LocalPath,cmd,args); 
												
				}
				else if (update.Package.ManualInstall.Type==ManualInstallType.shell)
				{
					// we have to differentiate between preload packages to use the right path
					if(update.RepositoryType == Rendavan.Beans.RepositoryTypes.PRELOAD)
					WindowsServiceInstaller.ExecuteShell(update.ServerURL, cmd,args); 
					else
					WindowsServiceInstaller.ExecuteShell(update.LocalPath, cmd,args); 
				}
			}
			catch (Exception)
			{
				logger.Logger.Log(Level.Warning, String.Format("An error occurred trying to install {0} update", update.Title));
				return false;
			}
			return true;
		}

		/// <summary>
		/// return true if the file that need to be execute during the installation is exist
		/// </summary>
		public static bool IfInstallerFileExist(Update u)
		{
			if(u==null) return false;
			// The current directory is saved and switched to the update's folder for the file
			// check, and the finally block puts it back on every return path, including
			// exceptions.
			string org_path = System.Environment.CurrentDirectory;
			if(u.RepositoryType == Rendavan.Beans.RepositoryTypes.PRELOAD)
				System.Environment.CurrentDirectory = u.ServerURL;
			else
				System.Environment.CurrentDirectory = u.LocalPath;
					
			ManualInstallCommands ic = null;
			
			try
			{
				ic = u.GetManualInstallCommands;
				if(ic.UserContext)
				{
					// Reports false for a User Context package when the user is not an
					// administrator, as InstallUpdate would refuse it.
					if (!EnvironmentUtilities.IsAdministrator)
						return false;
				}

				string cmd = string.Empty;
				string args= string.Empty;
				GenericPackageInstaller.GetCmdArgs(PathExpander.getExpandedPath(ic.ManualInstallCommand),ref cmd,ref args);
			
				if(GenericPackageInstaller.FileExist(cmd))
					return true;
				return false;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				System.Environment.CurrentDirectory = org_path;
			}
		}
				
	}
}
