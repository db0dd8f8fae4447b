/*
 * Resumes an installation after a restart. A command stored under the machine's Run key starts the
 * launcher with CONTINUEINSTALL, the repository path and, optionally, /SHOWGUI. StartAfterReboot
 * runs on that start and first deletes the entry. It then either opens the install-progress GUI,
 * or installs the updates marked to install after reboot and chooses between a restart prompt, a
 * results screen or shutting the application down. If any step throws, the catch block writes the
 * Run entry again.
 */
using System.Runtime.InteropServices;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Sdk;
using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.Gui;

namespace Rendavan.GenericPackageInstaller
{
	public class ContinueAfterReboot
	{
		/// <summary>
		/// Windows starts the commands stored under this Run key at logon, so the value written
		/// here is how the launcher gets started again.
		/// </summary>
		private static readonly string RUN_KEY = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\";
		private static readonly string MINI_CONTINUE_AFTER_REBOOT = "MiniContinueAfterReboot";
		private static readonly string MINITVSU = "ThinInstaller.exe";
		private static readonly string MINITVSULauncher = "ThinInstallerLauncher.exe";
		private static readonly string CONTINUE_INSTALL = " CONTINUEINSTALL ";
		private static readonly string SHOWGUI = " /SHOWGUI";

		/// <summary>
		/// Native restart from tools.dll; it is called only after the user answers OK to the
		/// restart prompt, and its result is not read.
		/// </summary>
		[DllImport("tools.dll", EntryPoint="RestartSystem")]
		private static extern bool RestartSystem();

		private Update[] updatesList = null;
		private RendavanLogger rendavanLogger = null;

		public ContinueAfterReboot()
		{
			rendavanLogger = RendavanLogger.Instance;
		}

		//This method is used for put in the registry
		private void WriteInRegistry(bool showGUI)
		{
			System.Environment.CurrentDirectory = InfoUtilities.ApplicationDirectory;
			rendavanLogger.Info("Writing in the registry the key necessary for start ConinueAfterReboot module");

			int exitCode;
			string searchRepository = InfoUtilities.SearchRepository;
			// Drops one trailing backslash, e.g. "D:\Repo\" becomes "D:\Repo", so the closing
			// quote around the repository is not preceded by a backslash on the stored command
			// line.
			if(searchRepository.EndsWith("\\"))
				searchRepository = searchRepository.Remove(searchRepository.Length - 1, 1);

			// Redirection is switched off only around the registry operation and switched back on
			// after it, both under the same IsAppCDPath condition.
			if(InfoUtilities.IsAppCDPath)
				RegistryUtil.DisableRedirection();

			// The stored command runs the launcher with CONTINUEINSTALL and the repository, plus
			// /SHOWGUI when the GUI was in use.
			if(showGUI)
				exitCode = RegistryUtil.ExecuteRegistryOperation("/add /path " + RUN_KEY+" /key " + MINI_CONTINUE_AFTER_REBOOT + " /value \"" + InfoUtilities.ApplicationDirectory + MINITVSULauncher + "\"" + CONTINUE_INSTALL + "\"" + searchRepository + "\"" + SHOWGUI + " /type sz");
			else
				exitCode = RegistryUtil.ExecuteRegistryOperation("/add /path " + RUN_KEY+" /key " + MINI_CONTINUE_AFTER_REBOOT + " /value \"" + InfoUtilities.ApplicationDirectory + MINITVSULauncher + "\"" + CONTINUE_INSTALL + "\"" + searchRepository + "\" /type sz");

			if(InfoUtilities.IsAppCDPath)
				RegistryUtil.EnableRedirection();
		}

		//This method is used to clean up the registry
		private void CleanRegistry()
		{
			System.Environment.CurrentDirectory = InfoUtilities.ApplicationDirectory;
			rendavanLogger.Info("Cleaning the registry");

			if(InfoUtilities.IsAppCDPath)
				RegistryUtil.DisableRedirection();

			int exitCode = RegistryUtil.ExecuteRegistryOperation("/delete /path " + RUN_KEY+" /key " + MINI_CONTINUE_AFTER_REBOOT + " /value \"" + InfoUtilities.ApplicationDirectory + "\"" + CONTINUE_INSTALL + MINITVSU + " /type sz");

			if(InfoUtilities.IsAppCDPath)
				RegistryUtil.EnableRedirection();
		}

		//This method is a generic method when has to be executed after the system has been restarted
		public void StartAfterReboot(string[] arguments)
		{
			rendavanLogger.Info("Starting StartAfterReboot");
			bool showGUI = false;
			// Any argument containing /SHOWGUI anywhere counts; the first match also marks the
			// package as user-chosen and stops the scan.
			for(int i = 0; i < arguments.Length; i++)
			{
				if(arguments[i].IndexOf("/SHOWGUI") >= 0)
				{
					showGUI = true;
					EnvironmentManager.PackageFromUser = true;
					break;
				}
			}
				

			try
			{
				// The Run entry is removed before any install work; the catch block writes it back
				// if a later step throws.
				CleanRegistry();

				if(showGUI)
				{
					Rendavan.Gui.GUIManager.StartInstallProgressGUI();
				}
				else
				{
					SuSdk telrevexAgent = SuSdk.Instance;

					// Only updates whose status is INSTALL_AFTER_REBOOT are installed here.
					updatesList = telrevexAgent.GetUpdatesByStatus(UpdateStatus.INSTALL_AFTER_REBOOT);
					telrevexAgent.InstallRemainUpdates(updatesList);

					bool showResultScreen = false;
					bool rebootRequired = false;
					bool rebooted = false;
					// A non-empty list turns the results screen on, but a forced-reboot or
					// shutdown package turns it off and ends the scan. Example: [RebootRequired,
					// RebootForced] leaves rebootRequired true and showResultScreen false, so the
					// application shuts down. An empty list also leads to ShutDownApplication.
					foreach (Update u in updatesList)
					{
						showResultScreen = true;
						//We have to check if some package is going to reboot and then we do not have to show results Screen.
						if (u.Package.Reboot != null)
						{
							if ((u.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.RebootForced) || (u.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.Shutdown))
							{
								showResultScreen = false;
								break;
							}

							if (u.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.RebootRequired)
								rebootRequired = true;
						}
					}
			
					if(showResultScreen)
					{
						// When a package needs a reboot, the user is asked first. OK restarts the
						// system and skips the results screen; any other answer shows the results.
						if (rebootRequired)
						{
							GUIManager.InitializeGUI();
							string msg = Rendavan.Nls.NlsResources.Instance.TranslatedStrings["REBOOT_AFTER_INSTALL_MESSAGE"];
							string title = Gui.Util.ResourceManager.ProductName;
							string detMsg = Rendavan.Nls.NlsResources.Instance.TranslatedStrings["RESULTS_TEXT"];
							Gui.FlowScreens.Messages.Response resp = Gui.FlowScreens.Messages.ShowStaticMessage(msg, title, detMsg, Gui.FlowScreens.Messages.MessageType.QUESTION, false);
							
							if (resp == Gui.FlowScreens.Messages.Response.OK)
							{
								rebooted = true;
								RestartSystem();
							}
						}
						if (!rebooted)
							Rendavan.Gui.GUIManager.StartResultsGUI(updatesList);
					}
					else
						telrevexAgent.ShutDownApplication();
				}
			}
			catch(System.Exception e)
			{
				// The entry is rewritten with the same showGUI choice that this run detected.
				this.WriteInRegistry(showGUI);
				rendavanLogger.Severe("An error occurred while ContinueInstallingAfterReboot was executed" + e.Message);
			}
			rendavanLogger.Info("StartAfterReboot is finished");
			
		}

		private static void Main() 
		{
			ContinueAfterReboot t = new ContinueAfterReboot();
		}
	}
}
