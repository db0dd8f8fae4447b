using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using Rendavan.Util.Log;
using Telrevex.Util.Log;
using Rendavan.Util;
using Microsoft.Win32;
using System.Windows.Forms;
using Telrevex.Util;

namespace Rendavan.Environment
{
	/// <summary>
	/// Manages the Engine Environment.
	/// </summary>
	public class EnvironmentManager
	{
		/// <summary>
		/// Settings live in _settings keyed by EnviromentSettingName; getters return null for keys
		/// that were never loaded.
		/// </summary>
		private const string VALUE_DEFAULT_LANGUAGE = "DefaultLanguage";
		private const string VALUE_LANGUAGEOVERRIDE = "LanguageOverride";

		private const string TRUE = "TRUE";
		private const string FALSE = "FALSE";
		private const string YES = "YES";
		private const string NO = "NO";

		// starting the engine for CommandLine Mode
		private const string COMMAND_LINE_MODE = "/cm";
		private const string ALL = "all";

		/// <summary>
		/// Created on first Instance access and kept for the rest of the process.
		/// </summary>
		private static EnvironmentManager instance = null;
		private static RendavanLogger logger = RendavanLogger.Instance;
		private static bool packageFromUser = false;
		private static bool showProgress = false;
		private static bool noreboot = false;
		private static bool actionIsInstall = false;
		private static string CURRENT_DIRECTORY = InfoUtilities.ApplicationDirectory;
		/// <summary>
		/// Static fields initialize in textual order, so CURRENT_DIRECTORY must stay declared above
		/// this line.
		/// </summary>
		private static string SETTING_FILE = CURRENT_DIRECTORY + "\\ThinInstaller.exe.configuration";

		private Hashtable _settings;
		private static bool bNeedReboot = false;
		private string path = null;
		private string activeLanguage = "EN";
		private string mTM = null;
		private string nLSOS = null;
		private string nLSOSNLang = null;
		private string qOS = null;
		private string nLSOSLang = null;
		private string qOSLang = null;
		private static Hashtable registryLevelTable;
		private static bool bShortnameDisalbed = false;
		private static bool bShortnameDisalbedSet = false;

		/// <summary>
		/// Constructor
		/// </summary>
		private EnvironmentManager ()
		{
			// Load failures are swallowed; if the logger throws first, _settings stays null and
			// every setting getter then throws.
			try {
				logger.Logger.Log (Level.Info, "Starting Environment Manager...");
				_settings = new Hashtable ();
				Settings.GetSettings (_settings);
			}
			catch (Exception) {}
			//delete Update_ApplicabilityRulesTrace.txt at each SU run.
			if (IOUtilities.IsFileExist (InfoUtilities.LogDirectory + "\\Update_ApplicabilityRulesTrace.txt")) {
				// Removed once per construction, which is once per run since the instance is
				// shared.
				FileInfo fi = new FileInfo (InfoUtilities.LogDirectory + "\\Update_ApplicabilityRulesTrace.txt");
				fi.Delete ();
				logger.Info ("File " + InfoUtilities.LogDirectory + "\\Update_ApplicabilityRulesTrace.txt has been deleted.");
			}
		}

		/// <summary>
		/// Returns an instance of the Environment Manager
		/// </summary>
		public static EnvironmentManager Instance {
			get {
				logger.Finest("Getting an Environment Manager instace.");
				if (instance == null)
					instance = new EnvironmentManager ();
				return instance;
			}
		}

		/// <summary>
		/// Gets or sets the boolean value indicating if the System Update must prompt the user to set the package data or not.
		/// </summary>
		public static bool PackageFromUser {
			get { return packageFromUser; }
			set { packageFromUser = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating if the System Update must close the Command prompt window when running or not.
		/// </summary>
		public static bool ShowProgress {
			get { return showProgress; }
			set { showProgress = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating if the System Update must indicates a required reboot.
		/// </summary>
		public static bool NoReboot {
			get { return noreboot; }
			set { noreboot = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating if the System Update was launched due an install action or not.
		/// </summary>
		public static bool ActionIsInstall {
			get { return actionIsInstall; }
			set { actionIsInstall = value; }
		}

        /// <summary>
        /// Gets or sets the value indicating that the System Update must restart before finish.
        /// </summary>
        public static bool BNeedReboot
        {
            get { return bNeedReboot; }
            set { bNeedReboot = value; }
        }

		/// <summary>
		/// Gets the Default language
		/// </summary>
		public string DefaultLanguage
		{
			get
			{
                //always return EN.
                    return "EN";
			}
		}

		/// <summary>
		/// Gets the Language Override
		/// </summary>
		public string LanguageOverride
		{
			get 
			{
				return (string) _settings[EnviromentSettingName.LanguageOverride];
			}
		}

		public string ActiveLanguage
		{
			get
			{
				return activeLanguage;
			}
			set
			{
				activeLanguage = value;
			}
		}

		/// <summary>
		/// Gets the Vendor
		/// </summary>
		public string Vendor
		{
			get
			{
		
					// Every read starts the helper and blocks until it exits: exit code 0 gives
					// THINK, 1 gives EVRITRA, anything else is logged and falls back to THINK.
					path = CURRENT_DIRECTORY + @"\TelrevexBiosCheck.exe";
					string vendor;
					Process _TelrevexBiosCheck = new Process();
					_TelrevexBiosCheck.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					_TelrevexBiosCheck.StartInfo.FileName = path;
					_TelrevexBiosCheck.Start();
					_TelrevexBiosCheck.WaitForExit();
					int ret = _TelrevexBiosCheck.ExitCode;
					_TelrevexBiosCheck.Close();
					switch (ret)
					{
						case 0:
							logger.Info("SystemVendor set to THINK");
							vendor = "THINK";
							break;
						case 1:
							logger.Info("SystemVendor set to EVRITRA");
							vendor = "EVRITRA";
							break;
						default:
							logger.Severe("Error " + ret + " trying to get SystemVendor, SystemVendor set to THINK.");
							vendor = "THINK";
							break;
					}
					return vendor;
			}
		}
			

		/// <summary>
		/// Gets the Skin
		/// </summary>
		public string Skin
		{
			get 
			{
                    return "THINK";
			}
		}


		/// <summary>
		/// Gets the Ask before closing setting
		/// </summary>
		public string AskBeforeClosing
		{
			get { return (string) _settings[EnviromentSettingName.AskBeforeClosing]; }
			set
			{
				_settings[EnviromentSettingName.AskBeforeClosing] = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the field flag IgnoreRMLicCRCSize.
		/// </summary>
		public bool IgnoreRMLicCRCSize
		{
			// Throws NullReferenceException when the setting is absent; ToUpper makes the
			// comparison case-insensitive, and the setter stores YES or NO.
			get { return ((string) _settings[EnviromentSettingName.IgnoreRMLicCRCSize]).ToUpper().Equals(NO); }
			set { _settings[EnviromentSettingName.IgnoreRMLicCRCSize] = value ? YES : NO; }
		}

		/// <summary>
		/// Gets the debug enable setting
		/// </summary>
		public string DebugEnable
		{
			get { return (string) _settings[EnviromentSettingName.DebugEnable]; }
			set { _settings[EnviromentSettingName.DebugEnable] = value; }
		}

		/// <summary>
		/// Gets the Ignore Local License setting
		/// </summary>
		public string IgnoreLocalLicense
		{
			get { return (string) _settings[EnviromentSettingName.IgnoreLocalLicense]; }
			set { _settings[EnviromentSettingName.IgnoreLocalLicense] = value; }
		}

		/// <summary>
		/// Gets the Content Mode setting
		/// </summary>
		public string ContentMode
		{
			get { return (string) _settings[EnviromentSettingName.ContentMode]; }
			set { _settings[EnviromentSettingName.ContentMode] = value; }
		}
        
		/// <summary>
		/// Gets the Repository Path setting
		/// </summary>
		public string RepositoryPath
		{
			get { return (string) _settings[EnviromentSettingName.RepositoryPath]; }
			set { _settings[EnviromentSettingName.RepositoryPath] = value; }
		}

		/// <summary>
		/// Gets or sets the Log Path setting
		/// </summary>
		public string LogPath
		{
			// "as string" yields null for a missing or non-string value instead of throwing like
			// the casts elsewhere.
			get { return _settings[EnviromentSettingName.LogPath] as string; }
			set { _settings[EnviromentSettingName.LogPath] = value; }
		}
			
		public string MTM
		{
			get { return mTM ; }
			set 
			{
				mTM = value;
			}
		}

		public string NLSOS
		{
			get { return nLSOS; }
			set 
			{
				nLSOS = value;
			}
		}

		public string NLSOSNLang
		{
			get { return nLSOSNLang; }
			set 
			{
				nLSOSNLang = value;
			}
		}

		public string QOS
		{
			get { return qOS; }
			set 
			{
				qOS = value;
			}
		}

		public string NLSOSLang
		{
			get { return nLSOSLang; }
			set 
			{
				nLSOSLang = value;
			}
		}

		public string QOSLang
		{
			get { return qOSLang; }
			set 
			{
				qOSLang = value;
			}
		}

		/// <summary>
		/// Gets or sets the Local Repository BlockSize setting
		/// </summary>
		public string LocalRepositoryBlockSize
		{
			get { return (string) _settings[EnviromentSettingName.LocalRepositoryBlockSize]; }
			set { _settings[EnviromentSettingName.LocalRepositoryBlockSize] = value; }
		}
		public string DisplayLicenseNotice
		{
			get{ return (string)_settings[EnviromentSettingName.DisplayLicenseNotice]; }
			set { _settings[EnviromentSettingName.DisplayLicenseNotice] = value; }
		}

		public static Hashtable RegistryLevelTable
		{ 
			get 
			{
				// Created lazily without a lock and shared by all callers.
				if(registryLevelTable== null)
					registryLevelTable = new Hashtable();
				return registryLevelTable; 
			}
		}

		/// <summary>
		///  Checks if NTFS Short Name Policy of file system(not the attrib of system installer) is disabled.
		/// </summary>
		public static bool IsShortnameDisabled()
		{
			// The answer is cached after the first call, so later registry changes are not seen in
			// this process.
			if(bShortnameDisalbedSet)
				return bShortnameDisalbed;

			// The policy key is checked before the Control key; when both hold the value, the
			// second block runs last and decides. If neither holds it, the result stays false.
			using (RegistryKey policy = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Policies\\Control\\FileSystem"))
			if(policy !=null 
				&& policy.GetValue("NtfsDisable8dot3NameCreation") != null)
			{
				string result = policy.GetValue("NtfsDisable8dot3NameCreation").ToString();
				// Any value other than "0" counts as disabled, e.g. "1" or "2".
				if (result == "0")
					bShortnameDisalbed = false;
				else
					bShortnameDisalbed = true;
			}
			using (RegistryKey control = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\FileSystem"))
			if(control!=null
				&& control.GetValue("NtfsDisable8dot3NameCreation") != null)
			{
				string result = control.GetValue("NtfsDisable8dot3NameCreation").ToString();
				if (result == "0")
					bShortnameDisalbed = false;
				else
					bShortnameDisalbed = true;
			}
			bShortnameDisalbedSet = true;
			return bShortnameDisalbed;
		}

		/// <summary>
		/// Closes the Environment Manager.
		/// </summary>
		public void closeEM ()
		{
			logger.Logger.Log (Level.Info, "Closing Environment Manager.");
			// Setter changes persist only through this call.
			Settings.SetSettings (_settings);
		}

		public static void Main(string[] a)
		{
			EnvironmentManager em = Instance;
			em.closeEM();
		}
	}
}
