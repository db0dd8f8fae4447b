using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Management;

using Rendavan.Beans;
using Rendavan.CommandLine;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Engine.Task;
using Rendavan.Gui;
using Rendavan.Gui.Util;
using Rendavan.Engine.Process;
using Rendavan.Util.Log;
using Rendavan.Nls;
using Rendavan.Sdk.Event;
using Rendavan.Util;
using Rendavan.Sdk.Exceptions;

using Telrevex.Mapping;
using Telrevex.Helpcenter;
using Telrevex.Web;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.FileDownloader;
using Microsoft.Win32;

using Telrevex.XmlPackageProcessor;




namespace Rendavan.Sdk
{
	/// <summary>
	/// The Thin Installer.
	/// This class has the code responsible to start the execution,
	/// execute it and finishes the tasks.
	/// </summary>

	public class SuSdk
	{
		/// <summary>
		/// Key to check whether or not the application is Enabled or Disabled.
		/// </summary>
		private const string keyname = "disabled";

		/// <summary>
		/// Name of the Application.
		/// </summary>
		private const string APPNAME = "Rendavan";

		/// <summary>
		/// The registry key under HKCU where we we read the international language (sLanguage) to be used in
		/// the LPS search
		/// </summary>
		private const string INTERNATIONAL_KEY = @"Control Panel\International";

		/// <summary>
		/// The registry value that indicates what is the international language (sLanguage) to be used in
		/// the LPS search
		/// </summary>
		private const string SLANGUAGE_VALUE = "sLanguage";


		/// <summary>
		/// The method to retrieve the language ID of the OS which is installed
		/// </summary>
		/// <returns>The language ID</returns>
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int GetSystemDefaultUILanguage();
		
		/// <summary>
		/// The method to retrieve the preferred UI language lists in Vista
		/// </summary>
		/// <param name="dwFlags">A flag to indicate the action</param>
		/// <param name="pulNumLanguages">The number of languages</param>
		/// <param name="pwszLanguagesBuffer">The language list buffer</param>
		/// <param name="pcchLanguagesBuffer">The count of characters in the language list buffer</param>
		/// <returns>true for success</returns>
		[DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool GetSystemPreferredUILanguages(uint dwFlags, ref ulong pulNumLanguages, StringBuilder pwszLanguagesBuffer, ref ulong pcchLanguagesBuffer) ;
        //container to the RENDAVAN instance (singleton pattern )
        private static SuSdk instance = null;

		/// <summary>
		/// Read and written through the static StartMode property, so the value is shared by every
		/// SuSdk instance and survives ShutDownApplication.
		/// </summary>
		private static string startMode = "";
		//container to the RENDAVAN logger
		private RendavanLogger rendavanLogger = null;

		//container to the RENDAVAN database
		private DataBase db = null;

		//container to the RENDAVAN environment
		private EnvironmentManager env = null;

		//task to be executed accordingly with the flow process (hello, update, download, install, report, goodbye )
		private Task task = null;
		
		//path of the Mapping Interface file 
		private static readonly String MAPPING_INTERFACE_FILE = InfoUtilities.ApplicationDirectory + "\\resources\\MappingInterface.xml";

		/// <summary>
		/// Private so that instances are only created through Instance, which also runs
		/// StartApplication.
		/// </summary>
		private SuSdk()
		{
		}


		/// <summary>
		/// StartMode property of SuSdk class
		/// </summary>
		public static string StartMode
		{
			get
			{
				return SuSdk.startMode;
			}
            set
            {
                SuSdk.startMode = value;
            }
		}

		/// <summary>
		/// This property refers to the Internation Value which is setting up the international language
		/// (sLanguage) regional options known by the Control Panel. Users can modify it 
		/// and Windows will always store a new value here.
		/// </summary>
		private static String InternationalValue
		{
			get
			{
				return RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKCU, INTERNATIONAL_KEY,
					SLANGUAGE_VALUE);
			}
		}

		/// <summary>
		/// This property refers to the Native Value which is OS's default local id, for example: "1033"
		/// </summary>
		private static String NativeValue
		{
			get
			{
				return SuSdk.GetNativeLCID();
			}
		}


		/// <summary>
		/// Checks whether the application is enabled.
		/// </summary>
		/// <returns>returns true if the Application is Enabled else false</returns>
		public bool IsAplicationEnabled()
		{
			// keyvalue is always "NO", so the comparison never matches and this method always
			// returns true; the disabled branch in StartApplication is never taken.
			String keyvalue = null;
			try
			{
				keyvalue = "NO";
				if (string.Compare(keyvalue,"YES",true) == 0 )
				{
					return false;
				}
			}
			catch (NullReferenceException e)
			{
				Console.WriteLine(e.Message.ToString());
			}
			return true;
		}


		/// <summary>
		/// Get a instance of the thin installer engine.
		/// this instance will be used to access functionalities like
		/// update, or get the result of these tasks
		/// </summary>
		/// <returns>an instance of the Thin Installer Engine</returns>
		public static SuSdk Instance
		{
			get {
				// Lazily creates the single instance and runs StartApplication once. There is no
				// locking, so two threads reaching this at the same time could each build an
				// instance.
				if(instance == null){
					instance = new SuSdk();
					instance.StartApplication();
				}
				return instance;
			}
		}

		/// <summary>
		/// Creates the instance for both core and logger classes.
		/// 
		/// Also checks if the application is Enabled or not.
		/// If the application is disabled, it shuts down.
		/// </summary>

		private void StartApplication()
		{
			// The logger and environment must exist before anything below logs or shuts down,
			// since ShutDownApplication uses both.
			rendavanLogger = RendavanLogger.Instance;
			env = EnvironmentManager.Instance;
			
			try
			{
				// Logged at Severe so the framework version appears in the log whatever level is
				// configured.
				rendavanLogger.Severe("Application runs with the framework: " + System.Environment.Version.ToString());
			}
			catch (System.Exception ex)
			{
				rendavanLogger.Severe("Unable to detect the version", ex);
			}
			
            if (!IsAplicationEnabled())
			{
				// Releases the database, environment and session folder before Exit. The warning
				// after it is logged after rendavanLogger was only referenced, not closed, so it can
				// still be written.
				ShutDownApplication();
				rendavanLogger.Warning("The application is disabled, then we must finish right here.");
				System.Environment.Exit(CommandLineParameters.AppReturnCode);
			}

			// These static settings are assigned after RendavanLogger.Instance has already been built
			// on the first line of this method, so they do not change the file the current logger
			// writes to.
			RendavanLogger.LogName = "Update_log.txt";
			RendavanLogger.LogLevel = "INFO";
			
			db = DataBase.Instance;
			
			Rendavan.Beans.Update.Language = NlsResources.Instance.ActiveLanguage;
			rendavanLogger.Info("Starting the Application");


		}


		/// <summary>
		/// A null list gives an empty array rather than null, so callers can index or loop without
		/// a null check. Throws InvalidCastException if any element is not an Update.
		/// </summary>
		private Update[] ArrayListToUpdate(System.Collections.ArrayList alist)
		{
			// A null input is returned as an empty Update array rather than null.
			if(alist == null)
				return (Update[])(new System.Collections.ArrayList()).ToArray(typeof(Update));
			return (Update[])alist.ToArray(typeof(Update));
		}


		/// <summary>
		/// Shutdowns the application.
		/// This method should be called gracefully, usually with
		/// a finally block
		/// </summary>
		public void ShutDownApplication()
		{
			// Each step runs only if the previous one succeeded. A failure is logged and the rest
			// are skipped.
			try
			{
				db.ShutDownDataBase();
				env.closeEM();
				rendavanLogger.Info("Shut Down the Application");
				IOUtilities.CleanUpSessionDir();
			}
			catch (System.Exception ex)
			{
				rendavanLogger.Severe("Error shutting down the application", ex);
			}
			finally
			{
				// Always cleared, even after an error, so the next use of Instance builds and
				// starts a fresh engine.
				instance = null;
				
			}
		}

		/// <summary>
		/// Get the applicable updates. This method will execute
		/// the task that get the updates that can be applied to the machine.
		/// 
		/// @return an array of applicable updates
		/// </summary>
		public Update[] GetApplicableUpdates(Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate spd, showErrMsgDelegate sed)
		{
			HttpDownloader hd = HttpDownloader.Instance;
			// Resets the shared downloader so state left by an earlier search does not carry into
			// this one.
			hd.Reset();
			// The language settings must be in the environment before the task runs, because the
			// search depends on them.
			GetProperties();
			rendavanLogger.Info("Get Applicable Updates");
			task = new ApplicableUpdatesTask();
			task.spDelegate = spd;
			task.seDelegate = sed;
			task.StartExecution();
			rendavanLogger.Info("Return Applicable Updates");
			// Remove the update which download external file failed
			System.Collections.ArrayList list = RemoveDownloadFailedUpdates((System.Collections.ArrayList)task.Response);
			// Updates whose external files are missing or fail the CRC check are dropped, then
			// duplicate IDs are removed, before the array is returned.
			return ArrayListToUpdate(list);
		}

		private void GetProperties()
		{
			String language = null;
			String nativeLang = null;
			MappingParser mp = null;

			try
			{
				// A missing or unreadable mapping file is reported as MappingInterfaceException,
				// so callers handle a single exception type.
				mp = new MappingParser(MAPPING_INTERFACE_FILE);
			}
			catch (System.Exception ex)
			{
				rendavanLogger.Logger.Log(Level.Severe, "A MappingInterface exception was generated", ex);
				throw new Rendavan.Engine.Process.MappingInterfaceException("Error in the HelloProcess while using the MappingInteface", ex);
			}

			try
			{
				// Looks up the HKCU sLanguage value in the mapping file. An unknown value throws
				// here and is wrapped the same way.
				language = mp.Languages[InternationalValue].LPS;
				nativeLang = NativeValue;
			}
			catch (System.Exception ex)
			{
				rendavanLogger.Logger.Log(Level.Severe, "An error occurred while using the MappingParser", ex);
				throw new Rendavan.Engine.Process.MappingInterfaceException("Error getting MappingParser properties", ex);
			}
			// Assigned only after both lookups succeed, so a failure leaves the earlier
			// environment values unchanged.
			env.NLSOSLang = language;
			env.NLSOSNLang = nativeLang;

		}

		/// <summary>
		/// Remove the updates which download external file failed
		/// </summary>
		/// <param name="list">update list</param>
		/// <returns></returns>
		private System.Collections.ArrayList RemoveDownloadFailedUpdates(System.Collections.ArrayList list)
		{
			if (list != null)
			{
				// Removes items while walking the list by index. i is stepped back after RemoveAt
				// so the element that shifts into slot i is not skipped.
				for (int i = 0; i < list.Count; i++)
				{
					Update update = (Update)list[i];
					if (update != null)
					{
						foreach (FileToDownloadBean file in update.GetExternalFiles())
						{
							// One missing file or one CRC mismatch is enough to drop the whole
							// update. The break stops the check of its remaining files.
							if (!IOUtilities.IsFileExist(file.LocalPath) ||
								!StringUtil.CheckFileCRC(file.LocalPath, file.CRC))
							{
								list.RemoveAt(i);
								i--;
								rendavanLogger.Logger.Log(Level.Info, 
									String.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", update.Title, update.LocalPath));
								break;
							}
						}
					}
				}
			}
			return RemoveDuplicateIDs(list);
		}

		/// <summary>
		/// Compares IDs case-insensitively with ToLower and keeps the first occurrence. For
		/// example, IDs "abc", "ABC" and "x" become "abc" and "x". Takes quadratic time in the list
		/// size. A null Id throws NullReferenceException.
		/// </summary>
		private System.Collections.ArrayList RemoveDuplicateIDs(System.Collections.ArrayList arr)
		{
			if (arr != null)
			{
				Update upd_1;
				Update upd_2;
				for (int i = 0; i < arr.Count; i++)
				{
					upd_1 = (Update)arr[i];
					for (int j = i + 1; j < arr.Count; j++)
					{
						upd_2 = (Update)arr[j];
						if (upd_1 != null && upd_2 != null && upd_1.Id.ToLower() == upd_2.Id.ToLower())
						{
							arr.RemoveAt(j);
							// Stepping j back keeps the element that shifted into slot j from
							// being skipped.
							j--;
						}
					}
				}
			}
			return arr;
		}


		/// <summary>
		/// Install the updates provided in the parameter. This method will execute
		/// the task that will install the updates provided.
		/// 
		/// @return an array with the updates processed, the result of the
		/// execution will be in the status of each one.
		/// </summary>
		public Update[] InstallUpdates(Update[] updatesInstall, downloadingDelegate downDelegate)
		{
			rendavanLogger.Info("Install Updates");
			task = new InstallUpdatesTask(downDelegate, true);
			task.Request = updatesInstall;
			task.StartExecution();
			rendavanLogger.Info("Return install Updates");
			// Restarts the system right after the task, before the results are built into an
			// array.
			if (EnvironmentManager.BNeedReboot == true)
				Tools.RestartSystem();
			return ArrayListToUpdate((System.Collections.ArrayList)task.Response);
		}

		/// <summary>
		/// Install Remain Updates. This method will execute
		/// the task that will install the updates by the arithmetic of CFG tags dependency.
		/// 
		/// @return an array of the processed updates
		/// </summary>
		public Update[] InstallRemainUpdates(Update[] updatesInstall)
		{
			rendavanLogger.Info("Install Remain Updates");
			task = new InstallUpdatesTask(null, true);
			task.Request = updatesInstall;
			task.StartExecution();
			rendavanLogger.Info("Return Install Remain Updates");
			// Unlike InstallUpdates, the result array is built before a possible restart.
			Update[] retUpdates = ArrayListToUpdate((System.Collections.ArrayList)task.Response);
			if (EnvironmentManager.BNeedReboot == true)
				Tools.RestartSystem();
			return retUpdates;
		}

		public TaskEvent getCurrentTaskProgress()
		{
			// Throws NullReferenceException if no task has been started yet.
			return task.Progress;
		}


		public String GetReadme(Update update)
		{
			return GetLicenseOrReadme(update, true);
		}

		public String GetLicense(Update update)
		{
			return GetLicenseOrReadme(update, false);
		}

		private String GetLicenseOrReadme(Update update, bool ReadmeFile)
		{
			rendavanLogger.Fine("Getting the license for update: " + update);
			rendavanLogger.Fine("Getting the Readme files: " + ReadmeFile);
			FileToDownloadBean fileBean = null;
			String path = "";
			if (ReadmeFile)
			{
				// An empty readme list gives no bean, so null is returned.
				System.Collections.IList readmes = update.GetReadmeFiles();
				fileBean = (readmes.Count > 0) ? (FileToDownloadBean)readmes[0] : null;
				if (fileBean == null)
				{
					rendavanLogger.Fine("the readme file bean is null");
					return null;
				}
				path = fileBean.ServerPath;
			}
			else
			{
				// The same rule applies here: an empty license list returns null.
				System.Collections.IList licenses = update.GetLicenseFiles();
				fileBean = (licenses.Count > 0) ? (FileToDownloadBean)licenses[0] : null;
				if (fileBean == null)
				{

					// This message says readme even on the license branch.
					rendavanLogger.Fine("the readme file bean is null");
					return null;
				}
				path = fileBean.ServerPath;
			}
			// Any path that starts with "http", in any letter case, is downloaded into the temp
			// folder. A file already there under the same name is reused without being downloaded
			// again.
			if (path.ToUpper().StartsWith("HTTP"))
			{
				// GetTempPath already ends with a separator, so this path contains a doubled
				// backslash. Windows accepts it.
				string localpath = System.IO.Path.GetTempPath()+"\\ThinInstaller\\" + System.IO.Path.GetFileName(path); 
				if (!File.Exists(localpath))
					HttpDownloader.Instance.SetParams(path, localpath, TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download();
				// Returns null, not an exception, when the download did not produce the file.
				if (File.Exists(localpath))
					return localpath;
			}
			else
			{
				if (IOUtilities.IsFileExist(path))
					return path;
			}
			return null;
		}
		/// <summary>
		/// Regenerates the cache updates by reloading the updates Data
		/// </summary>
		public void ReloadUpdateData()
		{
			db.LoadUpdateData();
		}


		/// <summary>
		/// This method will retrieve all the updates of a specific status, for example
		/// if the status informed is DONE, then this method will return a list of all the updates
		/// with the DONE status
		/// </summary>
		/// <param name="status">status of the updates wanted</param>
		/// <returns> a Update[] with the updates found with the specified status</returns>
		public Update[] GetUpdatesByStatus(UpdateStatus status)
		{
			return ArrayListToUpdate( (System.Collections.ArrayList)db.GetUpdateWithStatus(status));
		}

		public SystemProperties GetSystemProperties()
		{
			rendavanLogger.Info("Get the System Properties");
			task = new HelloTask();
			task.StartExecution();
			SystemProperties prop = new SystemProperties();
			prop.Os = env.QOS;
			prop.OsLanguage = env.QOSLang;
			prop.Mtm = env.MTM;
			rendavanLogger.Info("Return the System Properties");
			return prop;
		}


		/// <summary>
		/// Verifies if the task that is being executed is running
		/// AND have not being canceled.
		/// 
		/// @return true if is running, false if not
		/// </summary>
		public bool IsTaskRunning()
		{
			// A null task means no task has been started since this instance was created.
			if (task == null)
			{
				rendavanLogger.Finest("The task is not running and is null");
				return false;
			}
			else
			{
				rendavanLogger.Finest("Is the task running? " + task.Running);
				return task.Running;
			}
		}


		/// <summary>
		/// Cancels the task that is being executed, if
		/// there is no task in execution, the method does
		/// not treat it.
		/// </summary>

		public void CancelCurrentTask()
		{
			if (task == null)
				return;
			rendavanLogger.Info("Cancelling the current Task");
			task.Cancel();
		}


		///<summary>
		///Deletes the expired and NotSupported update from Database. 
		///</summary>
		public void DeleteExpiredAndNotSupportedUpdates()
		{
			rendavanLogger.Info("Deleting expired and not supported");
			db.DeleteExpiredAndNotSupportedUpdates();
			rendavanLogger.Info("Deleting expired and not supported success");
		}

		/// <summary>
		/// Gets Process Name, the file name of the running executable.
		/// 
		/// @return the name of the Process
		/// </summary>
		/// 
		static string GetProcessName()
		{
			// Takes the last segment of the executable path, which is the file name with its
			// extension.
			string[] tokens = System.Windows.Forms.Application.ExecutablePath.Split(new char[] { '\\' });
			return tokens[tokens.Length - 1];
		}


		/// <summary>
		/// Restart the application.
		/// </summary>
		/// 
		public static void RestartApplication()
		{
			string appFileName = GetProcessName();
			try
			{
				// Changes the working directory of the current process as a side effect before the
				// new copy is started.
				System.Environment.CurrentDirectory = Rendavan.Util.InfoUtilities.ApplicationDirectory;
				System.Diagnostics.ProcessStartInfo process = new System.Diagnostics.ProcessStartInfo(System.IO.Path.Combine(System.Environment.CurrentDirectory, appFileName));
				process.CreateNoWindow = true;
                process.ErrorDialog = false;
				process.UseShellExecute = false;
				System.Diagnostics.Process.Start(process);
			}
			catch (Exception e)
			{
				throw e;
			}
		}


		/// <summary>
		/// Ignores KeyName and always returns an empty string.
		/// </summary>
		private string Read(string KeyName)
		{

			return "";

		}

		public void ReloadUpdates(Update[] updArr)
		{
			db.ReloadUpdates(updArr);
		}

		/// <summary>
		/// Deletes all updates that went to download pause
		/// </summary>
		public void DeletePauseUpdates()
		{
			db.DeletePauseUpdates();
		}

		/// <summary>
		/// Try to pause the InstallUpdatesTask or the HTTPDownloader.
		/// pass true to pause the task and false to resume.
		/// </summary>
		/// <param name="bPause">true to pause the task, false to resume the task</param>
		/// <returns>true if succeed, if not then false</returns>
		public bool PauseCurrentTask(bool bPause)
		{
			// Returns false when there is no task, so callers cannot tell this case apart from a
			// pause that failed.
			if (task == null)
				return false;
			rendavanLogger.Info("Pausing the current Task");
			return task.Pause(bPause);
		}

		private static String GetNativeLCID()
		{
			int LocalID = 0;
			// Requesting both the name and ID flags together, with the ID flag taking effect,
			// makes the buffer hold hex language IDs, which are parsed in base 16 below.
			uint MUI_LANGUAGE_NAME = 0x8;
			uint MUI_LANGUAGE_ID = 0x4;
			// The buffer holds the 1024 characters declared to the API.
			StringBuilder pwszLanguagesBuffer = new StringBuilder(1024);
			ulong pulNumLanguages = 0;
			ulong pcchLanguagesBuffer = 1024;
			String localCode = String.Empty;

			// Major version 6 and above use the preferred UI languages API. Older systems use the
			// default UI language.
			if (System.Environment.OSVersion.Version.Major < 6)
			{
				// Win2K/XP
				localCode = (SuSdk.GetSystemDefaultUILanguage() & 0xFFFF).ToString();
				LocalID = Int32.Parse(localCode);
				RendavanLogger.Instance.Logger.Log(Level.Fine, "Get Native Language ID successfully, the LCID is:" + localCode);
			}
			else
			{
				// Vista and above
				try
				{
					if (GetSystemPreferredUILanguages(MUI_LANGUAGE_NAME | MUI_LANGUAGE_ID,
						ref pulNumLanguages, pwszLanguagesBuffer, ref pcchLanguagesBuffer))
					{
						localCode = pwszLanguagesBuffer.ToString();
                        // Parses the buffer as hex, for example "0409" gives 1033. If the buffer
                        // holds more than one entry, the parse fails and the catch sets the value
                        // to 0.
                        LocalID = System.Convert.ToInt32(localCode, 16);
						RendavanLogger.Instance.Logger.Log(Level.Fine, "Get Native Language ID successfully, the LCID is:" + pwszLanguagesBuffer.ToString());
					}
					else
						RendavanLogger.Instance.Logger.Log(Level.Warning, "Get Native Language ID failed, the error code is:" +
							System.Runtime.InteropServices.Marshal.GetLastWin32Error());
				}
				catch (Exception ex)
				{
					RendavanLogger.Instance.Logger.Log(Level.Severe, "An exception is occurred when get native language ID, the exception message is: " + ex.Message, ex);
					LocalID = 0;
				}
			}
			// An ID with no NativeLanguage member is formatted as its number, for example "1033".
			return ((NativeLanguage)LocalID).ToString();
		}
		/// <summary>
		/// Indexes upds[0] without checking the length, so it throws when no updates apply.
		/// </summary>
		public static void Main()
		{
			SuSdk rendavan = Instance;
			Update []upds = rendavan.GetApplicableUpdates(null, null);
			String licfullpath = rendavan.GetLicenseOrReadme(upds[0], true);
			rendavan.ShutDownApplication();
		}
	}
}
