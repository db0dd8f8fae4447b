using System;
using System.IO;
using System.Collections;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Gui;
using Rendavan.Gui.Util;
using Rendavan.Sdk;
using Rendavan.Util;
using Rendavan.Util.Log;

namespace Rendavan.CommandLine
{
	/// <summary>
	/// Command-line mode, started as
	/// ThinInstaller.exe CM [-repository path] [-log path] [-action INSTALL|LIST]
	/// [-severity CRITICAL,RECOMMENDED,OPTIONAL|ALL] [-showprogress] [-noreboot].
	/// A switch starts with '-' or '/' and its value is every argument up to the next switch,
	/// joined with spaces, so a path split at its spaces is put back together. Without
	/// -showprogress the search and install run here and their results are printed; with it the
	/// GUI's progress screens run them.
	/// </summary>
	public class CommandLineParameters
	{
		/// <summary>
		/// The exit codes of the application. The engine sets 1 itself when an update fails.
		/// </summary>
		public enum ReturnCode
		{
			SUCCESS = 0,
			ERROR_INSTALL = 1,
			ERROR_GET_LIST = 2,
			ERROR_PARAMETERS = 3
		}

		private const string REPOSITORY = "repository";
		private const string LOG = "log";
		private const string ACTION = "action";
		private const string SEVERITY = "severity";
		private const string SHOW_PROGRESS = "showprogress";
		private const string NO_REBOOT = "noreboot";

		private const string INSTALL = "INSTALL";
		private const string LIST = "LIST";
		private const string ALL = "ALL";

		private const string USAGE = "Usage: ThinInstaller.exe CM [-repository path] [-log path] [-action INSTALL|LIST] [-severity CRITICAL,RECOMMENDED,OPTIONAL|ALL] [-showprogress] [-noreboot]";

		/// <summary>
		/// Startup returns this value as the exit code in every mode.
		/// </summary>
		private static int appReturnCode = (int)ReturnCode.SUCCESS;

		private RendavanLogger logger = RendavanLogger.Instance;

		public CommandLineParameters()
		{
		}

		public static int AppReturnCode
		{
			get { return appReturnCode; }
			set { appReturnCode = value; }
		}

		/// <summary>
		/// Runs command-line mode with the arguments that follow CM.
		/// </summary>
		public void StartCommanLineParameters(string[] arguments)
		{
			Hashtable switches = ReadSwitches(arguments);
			string action = (switches == null || switches[ACTION] == null) ? LIST : ((string)switches[ACTION]).ToUpper();
			if (switches == null || (action != INSTALL && action != LIST) || GetSeverities(switches) == null)
			{
				Console.WriteLine(USAGE);
				AppReturnCode = (int)ReturnCode.ERROR_PARAMETERS;
				return;
			}

			SetRepository(switches);
			EnvironmentManager.ActionIsInstall = (action == INSTALL);
			EnvironmentManager.ShowProgress = switches.Contains(SHOW_PROGRESS);
			EnvironmentManager.NoReboot = switches.Contains(NO_REBOOT);

			// The progress screens filter and install by themselves, without asking anything.
			if (EnvironmentManager.ShowProgress)
			{
				GUIManager.StartSearchProgressGUI();
				return;
			}

			SuSdk sdk = null;
			Update[] updates = null;
			try
			{
				sdk = SuSdk.Instance;
				sdk.GetSystemProperties();
				updates = FilterUpdates(sdk.GetApplicableUpdates(null, new showErrMsgDelegate(ShowErrorMessage)), arguments);

				Console.WriteLine("Applicable updates found in " + InfoUtilities.SearchRepository + ": " + updates.Length);
				foreach (Update update in updates)
					Console.WriteLine("  " + update.Id + "  " + SeverityName(update) + "  " + update.Title);
			}
			catch (Exception exception)
			{
				logger.Severe("Command line: the search for updates failed.", exception);
				Console.WriteLine("The search for updates failed: " + exception.Message);
				AppReturnCode = (int)ReturnCode.ERROR_GET_LIST;
			}

			try
			{
				if (updates != null && updates.Length > 0 && EnvironmentManager.ActionIsInstall)
				{
					foreach (Update update in sdk.InstallUpdates(updates, null))
					{
						Console.WriteLine("  " + update.Status + "  " + update.Id + "  " + update.Title);
						if (update.Status == UpdateStatus.INSTALL_FAILED)
							AppReturnCode = (int)ReturnCode.ERROR_INSTALL;
					}
				}
			}
			catch (Exception exception)
			{
				logger.Severe("Command line: the installation failed.", exception);
				Console.WriteLine("The installation failed: " + exception.Message);
				AppReturnCode = (int)ReturnCode.ERROR_INSTALL;
			}
			finally
			{
				if (sdk != null)
					sdk.ShutDownApplication();
			}
		}

		/// <summary>
		/// Keeps the updates whose severity the -severity switch of the arguments names. Without
		/// the switch, or with ALL, every update is kept.
		/// </summary>
		public Update[] FilterUpdates(Update[] updates, string[] args)
		{
			ArrayList severities = GetSeverities(ReadSwitches(args));
			if (updates == null || severities == null || severities.Count == 0)
				return updates;

			ArrayList filtered = new ArrayList();
			foreach (Update update in updates)
				if (update.Package != null && update.Package.Severity != null && severities.Contains(update.Package.Severity.Type))
					filtered.Add(update);
			logger.Info("Command line: " + filtered.Count + " of " + updates.Length + " updates kept by the severity filter.");
			return (Update[])filtered.ToArray(typeof(Update));
		}

		/// <summary>
		/// Reads switch names, in lower case, with their values ("" for a switch without one).
		/// Gives null when a value comes before any switch or a switch name is unknown.
		/// </summary>
		internal static Hashtable ReadSwitches(string[] args)
		{
			Hashtable switches = new Hashtable();
			string current = null;
			foreach (string arg in args)
			{
				string name = (arg.StartsWith("-") || arg.StartsWith("/")) ? arg.Substring(1).ToLower() : null;
				if (name == REPOSITORY || name == LOG || name == ACTION || name == SEVERITY || name == SHOW_PROGRESS || name == NO_REBOOT)
				{
					current = name;
					switches[current] = "";
				}
				// A path may start with '/', so only an unknown '-' word is an error.
				else if (current == null || arg.StartsWith("-"))
					return null;
				else
					switches[current] = (((string)switches[current]) + " " + arg).Trim();
			}
			return switches;
		}

		/// <summary>
		/// Sets the repository from the -repository switch as Startup does; Startup took only the
		/// first word of a path with spaces.
		/// </summary>
		internal static void SetRepository(Hashtable switches)
		{
			string repository = (string)switches[REPOSITORY];
			if (StringUtil.IsNullOrEmpty(repository))
				return;
			InfoUtilities.SearchRepository = repository.EndsWith("\\") ? repository : repository + "\\";
			InfoUtilities.IsRepositoryWritable = InfoUtilities.IfWritable(repository);
			InfoUtilities.InstallRepository = InfoUtilities.IsRepositoryWritable ? InfoUtilities.SearchRepository : Path.GetTempPath() + "\\ThinInstaller\\";
		}

		/// <summary>
		/// The severity types the -severity switch names, empty for all; null when a name is not a
		/// severity.
		/// </summary>
		private static ArrayList GetSeverities(Hashtable switches)
		{
			ArrayList severities = new ArrayList();
			if (switches == null)
				return severities;
			string value = (string)switches[SEVERITY];
			if (StringUtil.IsNullOrEmpty(value) || value.ToUpper() == ALL)
				return severities;
			foreach (string name in value.Split(','))
			{
				try
				{
					severities.Add((int)Enum.Parse(typeof(SeverityConstants.Type), name.Trim(), true));
				}
				catch (ArgumentException)
				{
					return null;
				}
			}
			return severities;
		}

		private static string SeverityName(Update update)
		{
			if (update.Package == null || update.Package.Severity == null)
				return "";
			return ((SeverityConstants.Type)update.Package.Severity.Type).ToString();
		}

		private void ShowErrorMessage(Exception exception)
		{
			Console.WriteLine("Error: " + exception.Message);
		}
	}
}
