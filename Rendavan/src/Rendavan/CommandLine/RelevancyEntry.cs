using System;
using System.Collections;
using Rendavan.Beans;
using Rendavan.Sdk;
using Rendavan.Util;
using Rendavan.Util.Log;

namespace Rendavan.CommandLine
{
	/// <summary>
	/// Relevancy mode, started as ThinInstaller.exe relevancy [-repository path] [-log path]:
	/// searches the repository on this machine and prints one line for each package descriptor
	/// found, saying whether the package applies.
	/// </summary>
	public class RelevancyEntry
	{
		private const string APPLICABLE = "APPLICABLE";
		private const string NOT_APPLICABLE = "NOT APPLICABLE";

		/// <summary>
		/// Every descriptor the repository search found: its folder (the update's ServerURL) to
		/// its file name.
		/// </summary>
		private static Hashtable allHash = new Hashtable();

		private RendavanLogger logger = RendavanLogger.Instance;

		public RelevancyEntry()
		{
		}

		public static Hashtable AllHash
		{
			get { return allHash; }
			set { allHash = value; }
		}

		public void StartRelevancy(string[] arguments)
		{
			Hashtable switches = CommandLineParameters.ReadSwitches(arguments);
			if (switches != null)
				CommandLineParameters.SetRepository(switches);

			SuSdk sdk = null;
			try
			{
				sdk = SuSdk.Instance;
				sdk.GetSystemProperties();
				Hashtable applicable = new Hashtable();
				foreach (Update update in sdk.GetApplicableUpdates(null, null))
					applicable[update.ServerURL] = update;

				ArrayList folders = new ArrayList(AllHash.Keys);
				folders.Sort();
				Console.WriteLine("Packages in " + InfoUtilities.SearchRepository + ": " + folders.Count + ", applicable: " + applicable.Count);
				foreach (string folder in folders)
					Console.WriteLine((applicable.Contains(folder) ? APPLICABLE : NOT_APPLICABLE) + "  " + folder + AllHash[folder]);
			}
			catch (Exception exception)
			{
				logger.Severe("Relevancy: the search for updates failed.", exception);
				Console.WriteLine("The search for updates failed: " + exception.Message);
				CommandLineParameters.AppReturnCode = (int)CommandLineParameters.ReturnCode.ERROR_GET_LIST;
			}
			finally
			{
				if (sdk != null)
					sdk.ShutDownApplication();
			}
		}
	}
}
