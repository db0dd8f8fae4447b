/*
 * Installs a driver update described by an INF file. After the administrator check for User
 * Context, files are extracted unless the repository is preloaded. The INF is looked up in the
 * package folder first and then at the path as given. INFParser picks the INF hardware IDs that
 * the running machine reports. Each ID is tried with ExecuteInf, then, if none succeeds, with
 * ExecuteInfByCompatibleID. Progress is set to 75 after extraction and to 100 in the finally
 * block.
 */
using System.Runtime.InteropServices;
using System;
using Rendavan.Beans;
using Rendavan.Util;
using Rendavan.Gur;
using Rendavan.Engine;
using Telrevex.Util.Log;

namespace Rendavan.GenericPackageInstaller
{
	public class InfInstaller : GenericPackageInstaller
	{
		/// <summary>
		/// Token that PathExpander replaces with the package folder path.
		/// </summary>
		const string PACKAGEPATH = "%PACKAGEPATH%";

		[MarshalAs(UnmanagedType.LPStr)]
		private string infFilePath;

		public InfInstaller(Update update) : base(update)
		{
		}

		public override bool InstallUpdate()
		{
			char[] commaDelimiter =  new char[]{','};
			bool wasInstalled = false;
			InstallCommands installCommands = null;
			string[] hardwareIDsArray = null;
			try
			{
				installCommands = this.update.GetInstallCommands;

				// User Context installs require administrator rights; otherwise it returns false
				// before any extraction, with progress still set to 100 by the finally block.
				if (installCommands.UserContext)
				{
					if (!isAdiminstrator)
					{
						logger.Severe("The installation will be set to failed: you can't install under the 'User Context' if the user belongs to a non-administrator group");
						return false;
					}
				}

				if(update.RepositoryType != Rendavan.Beans.RepositoryTypes.PRELOAD)
					ExtractFiles(installCommands.ExtractCommand);	//We do not need to extract files if the resources are preloaded
				progress = 75;

				// Preloaded updates run from their ServerURL folder as the current directory.
				if(update.RepositoryType == Rendavan.Beans.RepositoryTypes.PRELOAD)
					System.Environment.CurrentDirectory = update.ServerURL;

				//INF files can be located in the package folder
				if (FileExist(PathExpander.getExpandedPath(PACKAGEPATH + "\\" + installCommands.InfFile)))
				{
					// When the INF exists in the package folder, InfFile is replaced with that
					// full path, so the existence check and INFParser below use it.
					infFilePath = PathExpander.getExpandedPath(PACKAGEPATH + "\\" + installCommands.InfFile);
					installCommands.InfFile = PathExpander.getExpandedPath(PACKAGEPATH + "\\" + installCommands.InfFile);
				}
				else
				{
					infFilePath = installCommands.InfFile;
				}

				if (!FileExist(installCommands.InfFile))
				{
					logger.Logger.Log(Level.Info, String.Format("File {0} do not exist", installCommands.InfFile));
					// The result becomes the base class's FILE_NOT_FOUND value instead of true or
					// false.
					wasInstalled = FILE_NOT_FOUND;
				}
				else
				{
					// INFParser throws when any parsing stage finds nothing; the catch below logs
					// it and the result stays false.
					INFParser infParser = new INFParser(installCommands.InfFile, installCommands.Manufacturer, installCommands.DeviceDescriptors);

					// HardwareID has no trailing comma, e.g. "PCI\A,PCI\B" gives the two IDs
					// "PCI\A" and "PCI\B".
					hardwareIDsArray = infParser.HardwareID.Split(commaDelimiter);
					foreach (string id in hardwareIDsArray)
					{
						logger.Info(String.Format("Installing {0} update with hardware id: {1}", update.Title, id));
						logger.Logger.Log(Level.Fine, "Values to use for the INF installation -> INF path: " + installCommands.InfFile + ", HardwareID: " + id);
						// A positive result from ExecuteInf counts as success (Int32.MinValue means
						// it could not launch), and the loop stops at the first success.
						if (WindowsServiceInstaller.ExecuteInf(InfoUtilities.ApplicationDirectory, installCommands.InfFile, id) > 0)
						{
							wasInstalled = true;
							logger.Logger.Log(Level.Info, String.Format("{0}update with hardware ID {1} was installed successfully ", update.Title, id));
							break;
						}
						logger.Logger.Log(Level.Warning, String.Format("{0} update installation failed with hardware id {1}", update.Title, id));
					}

					if(!wasInstalled)
					{
						// Second pass over the same IDs, installing them as compatible IDs; it
						// runs only when every hardware-ID attempt failed.
						foreach(string id in hardwareIDsArray)
						{
							logger.Info(String.Format("Installing {0} update with compatible id: {1}", update.Title, id));
							if (WindowsServiceInstaller.ExecuteInfByCompatibleID(InfoUtilities.ApplicationDirectory, installCommands.InfFile, id) > 0)
							{
								wasInstalled = true;
								logger.Logger.Log(Level.Info, String.Format("{0}update with compatible hardware ID {1} was installed successfully", update.Title, id));
								break;
							}
							logger.Logger.Log(Level.Warning, String.Format("{0} update installation failed with hardware id {1}", update.Title, id));
						}
					}

				}
			}
			catch (Exception)
			{
				logger.Logger.Log(Level.Warning, String.Format("An error ocurred trying to install {0} update", update.Title));
			}
			finally
			{
				progress = 100;
			}
		
			return wasInstalled;
		}
	}
}
