/*
 * Fetches the help center's candidate update list through a QuestResponse and turns each
 * descriptor into an Update in the session response, while eGather runs on a separate thread.
 * Start launches both workers on their own threads and blocks, polling every 300 ms, only until
 * the help center thread ends. Cancel aborts both threads and stores a UserCancelException that
 * PreProcess and PostProcess throw; Start itself never checks it. The optional folder-search
 * delegate is told which repository, by index and total, is being searched.
 */
using System;
using System.Collections;

using Rendavan.Environment;
using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Sdk.Event;
using Rendavan.Egather;

using Telrevex.Helpcenter.Quest;

namespace Rendavan.Engine.Process
{
	public class HelpCenterQuestProcess:AbstractProcess
	{
		public static string EVRITRA_HELP_CENTER = "Evritra Help Center";

		private static EnvironmentManager environment = EnvironmentManager.Instance;

		private EgatherParser parser;
		
		private Rendavan.Util.Log.RendavanLogger rendavanLogger = Rendavan.Util.Log.RendavanLogger.Instance;

		private Update[] updates = null;

		private Telrevex.Helpcenter.Quest.QuestResponse quest = new Telrevex.Helpcenter.Quest.QuestResponse();

		protected System.Threading.Thread launchHCP = null;
		
		protected System.Threading.Thread egathr = null;

        private string ProcessName="HelpCenterQuestProcess";

		private string GROUPPROCESSNAME="HelpCenterGroup";
		
		private System.Exception cancelException = null;

        private bool cancelled = false;

        /// <summary>
        /// Stays -1 with the parameterless constructor and is used only in the PreProcess label;
        /// for example index 2 and total 3 give "Evritra Help Center (2 of 3)".
        /// </summary>
        private int indexRep=-1;

        private int totalReps=-1;

        private Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate = null;

		/// <summary>
		/// Matches the environment vendor string exactly and case-sensitively, so "EVRITRA" and
		/// "THINK" map to their values and anything else, "evritra" included, gives INVALID. Every
		/// read logs the result at warning level.
		/// </summary>
		private Vendor SystemVendor
		{
			get
			{
				Vendor ret = Vendor.INVALID;
				
				switch(Rendavan.Environment.EnvironmentManager.Instance.Vendor)
				{
					case "EVRITRA": ret = Vendor.EVRITRA; break;
					case "THINK": ret = Vendor.THINK; break;
					default: ret = Vendor.INVALID; break;
				}
				
				rendavanLogger.Warning("The vendor was resolved to " + ret.ToString());

				return ret;
			}
		}

        public HelpCenterQuestProcess() : base()
        {
        }

        public HelpCenterQuestProcess(int nIndex, int nTotal, Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate)
        {
            indexRep = nIndex;
            totalReps = nTotal;
            sfolderDelegate = sfDelegate;
        }

		public override void PreProcess()
		{
            
            // The parameterless constructor leaves no delegate to call.
            if (sfolderDelegate != null)
                sfolderDelegate(string.Format("{0} ({1} of {2})", EVRITRA_HELP_CENTER, indexRep, totalReps));

			// Rethrows a cancel recorded by Cancel before this point.
			if(cancelled)
				throw cancelException;

			// Attach the logger so it can be use
			quest.Logger = Rendavan.Util.Log.RendavanLogger.Instance.Logger;
		}

		public override void Start()
		{
			// Call to the process egathre to call the help center
			System.Threading.ThreadStart launchEgatherDelegate = new System.Threading.ThreadStart(this.LaunchEgather);
			// This thread is never joined, so Start can return while eGather is still running.
			egathr = new System.Threading.Thread(launchEgatherDelegate);
			egathr.Start();
            
			// Call to the help center process to retrieve the update list
			System.Threading.ThreadStart launchHelpCenterDelegate = new System.Threading.ThreadStart(this.LaunchHelpCenterProcess);
			launchHCP = new System.Threading.Thread(launchHelpCenterDelegate);
			// The loop below ends once this thread finishes or is aborted by Cancel, checked every
			// 300 ms.
			launchHCP.Start();
            
			// Waiting for HCP to finish
			while(launchHCP.IsAlive)
				System.Threading.Thread.Sleep(300);
		}
		
		/// <summary>
		/// Aborts both worker threads and records a UserCancelException for PreProcess or
		/// PostProcess to throw.
		/// </summary>
		public override void Cancel()
		{
			rendavanLogger.Info("Begin threads aborting, because of a cancel command at HelpCenterQuestProcess");
			
			if(launchHCP != null)
				launchHCP.Abort();

			if(egathr != null)
				egathr.Abort();

			rendavanLogger.Info("Threads aborted, because of a cancel command at HelpCenterQuestProcess");

			// The exception is stored before the flag is set; PreProcess and PostProcess throw it
			// only once cancelled is true.
			cancelException = new UserCancelException();
			cancelled = true;
		}

		public override void PostProcess()
		{
			if(cancelled)
				throw cancelException;
		}

		public override Rendavan.Sdk.Event.IEvent progress
		{			
			get 
			{
				CommonProcessEvent processEvent = new CommonProcessEvent();
				// Only the QuestResponse progress is reported; the eGather thread adds nothing to
				// it.
				processEvent.Progress = quest.Progress;
				processEvent.ProcessName = this.processName;
				processEvent.GroupProcessName = GROUPPROCESSNAME;
				return processEvent;
			}
		}

		public override string processName
		{
			get
			{
				return ProcessName;
			}
		}

		public override string GroupProcessName
		{
			get
			{
				return GROUPPROCESSNAME;
			}
		}

		/// <summary>
		/// Errors are logged and swallowed, so Start completes even when the help center fails.
		/// </summary>
		private void LaunchHelpCenterProcess()
		{
			try
			{
				
				rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Info,"Launching HelpCenter");
				SortedList descriptorList = quest.GetDescriptors();
				// Set before the count check, so no descriptors or a cancel leaves an empty list.
				// If GetDescriptors throws, UpdateResponse is left as it was.
				session.UpdateResponse = new ArrayList();
				Console.WriteLine("Descriptor List contain " + descriptorList.Count + " elements.");
				
				// A cancel arriving after GetDescriptors returns still leaves the empty list in
				// place.
				if( (descriptorList.Count != 0) && !cancelled )
				{
					// One bare update per descriptor, its server URL the folder of the descriptor's Url.
					updates = new Update[descriptorList.Count];
					for(int i=0; i<updates.Length; i++)
					{
						Descriptor descriptor = (Descriptor)descriptorList.GetByIndex(i);
						updates[i] = new Update();
						// Keeps the Url up to and including its last backslash, so
						// "pkg\Iss1\image.xml" gives "pkg\Iss1\". A Url with no backslash gives
						// the empty string.
						updates[i].ServerURL = descriptor.Url.Substring(0, descriptor.Url.LastIndexOf(@"\") + 1);
						updates[i].FileName = descriptor.FileName;
					}
					foreach(Update tmpUpdate in updates)
						session.UpdateResponse.Add(tmpUpdate);
				}
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("An error ocurred while contacting the help center", e);
			}
		}

		/// <summary>
		/// Launch eGather
		/// </summary>
		private void LaunchEgather()
		{
			rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Info,"Launching Egather");
			// Cancel aborts this thread if it is still inside this read.
			parser = EgatherManager.Egather;
		}

		public static void Main()
		{
			HelpCenterQuestProcess hcqp = new HelpCenterQuestProcess();
			
			hcqp.PreProcess();
			hcqp.Start();
			hcqp.PostProcess();
		}
	}
}
