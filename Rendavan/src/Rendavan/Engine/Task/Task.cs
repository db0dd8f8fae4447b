/*
 * Runs a task as an ordered pipeline of processes that share one Session. StartExecution calls
 * PreTask, then Start, then PostTask. Start runs PreProcess, Start and PostProcess of each process
 * in list order and feeds each UpdateResponse to the next process as its UpdateRequest. Subclasses
 * fill ProcessList in their constructor or in PreTask, and may override IsContinued to let a
 * failing process be skipped. Cancel and Pause go to whichever process is current, and Progress
 * combines finished processes with the current process's own event.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

using Rendavan.Sdk.Event;
using Rendavan.Engine.Process;

using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.Environment;
using Telrevex.Helpcenter;
using Rendavan.Gui.Util;
using Rendavan.Beans;

namespace Rendavan.Engine.Task
{
    public abstract class Task
	{
		public abstract string Name { get; }
		private IProcess currentProcess;
		private IList request;
		private IList response;
		private bool running;
		private IList processList;
		private Session session;
		/// <summary>
		/// One-based index of the process being run, or 0 before the first; Progress reads it.
		/// </summary>
		private int processRunning;
		/// <summary>
		/// Checked only before each process starts. A process that is already running learns of
		/// cancellation only through its own Cancel.
		/// </summary>
		private bool cancel;
        /// <summary>
        /// Optional callbacks: spDelegate receives searched folder names through
        /// ApplicableUpdatesTask, and seDelegate receives errors from processes that IsContinued
        /// lets the task skip.
        /// </summary>
        public Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate spDelegate = null;
        public showErrMsgDelegate seDelegate = null;

        private RendavanLogger rendavanLogger = RendavanLogger.Instance;

		public Task()
		{
			cancel = false;
			this.Session = new Session();
		}

		public abstract void PreTask();
		public abstract void PostTask();

        /// <summary>
        /// The overall percentage is finished processes × 100 / count, plus the current event's
        /// percentage / count, in integer steps. Example: with 4 processes and the second at 50
        /// percent, (2 - 1) × 100 / 4 = 25, plus 50 / 4 = 12, gives 37. Reading it needs a current
        /// process and a non-empty ProcessList. An event of an unlisted type leaves only the
        /// finished-process share.
        /// </summary>
        public TaskEvent Progress
		{
			get
			{
				TaskEvent taskEvent = new TaskEvent();
				taskEvent.Progress = (processRunning - 1) * 100 / ProcessList.Count;
				IEvent evnt = this.CurrentProcess.progress;
				taskEvent.Event = new ProcessEvent();
				// Only the event field matching the event's type is kept; the other event fields
				// are set to null.
				if(evnt is DownloadProcessEvent)
				{
					taskEvent.Event.DownloadEvent = (DownloadProcessEvent)evnt;
					taskEvent.Event.GroupProcessName = taskEvent.Event.DownloadEvent.GroupProcessName;
					taskEvent.Event.ProcessName = taskEvent.Event.DownloadEvent.ProcessName;
					taskEvent.Event.Progress = taskEvent.Event.DownloadEvent.Progress;
					taskEvent.Progress += taskEvent.Event.DownloadEvent.Progress / ProcessList.Count;
					taskEvent.Event.CommonEvent = null;
                    taskEvent.Event.InstallEvent = null;
                }
                else if (evnt is InstallProcessEvent)
                {
                    taskEvent.Event.InstallEvent = (InstallProcessEvent)evnt;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.InstallEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.InstallEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.InstallEvent.Progress;
                    taskEvent.Progress += taskEvent.Event.InstallEvent.Progress / ProcessList.Count;
                    taskEvent.Event.CommonEvent = null;
                    taskEvent.Event.DownloadEvent = null;
                }
				else if(evnt is CommonProcessEvent)
				{
					taskEvent.Event.CommonEvent = (CommonProcessEvent)evnt;
					taskEvent.Event.GroupProcessName = taskEvent.Event.CommonEvent.GroupProcessName;
					taskEvent.Event.ProcessName = taskEvent.Event.CommonEvent.ProcessName;
					taskEvent.Event.Progress = taskEvent.Event.CommonEvent.Progress;	
					taskEvent.Progress += taskEvent.Event.CommonEvent.Progress / ProcessList.Count;
					taskEvent.Event.DownloadEvent = null;
                    taskEvent.Event.InstallEvent = null;
                }
                else if (evnt is SearchLocalProcessEvent) {
                    
                    taskEvent.Event.SearchingEvent = evnt as SearchLocalProcessEvent;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.SearchingEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.SearchingEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.SearchingEvent.Progress;   
                    taskEvent.Progress += taskEvent.Event.SearchingEvent.Progress / ProcessList.Count;
                    taskEvent.Event.CommonEvent = null;
                    taskEvent.Event.DownloadEvent = null;
                    taskEvent.Event.InstallEvent = null;
                }
				return taskEvent;
			}
		}
		public IProcess CurrentProcess
		{
			get { return currentProcess; }
			set { currentProcess = value; }
		}
		public IList Request
		{
			get { return request; }
			set { request = value; }
		}
		public IList Response
		{
			get { return response; }
			set { response = value; }
		}
		public IList ProcessList
		{
			get { return processList; }
			set { processList = value; }
		}
		public bool Running
		{
			get { return running; }
			set { running = value; }
		}
		public Session Session
		{
			get { return session; }
			set { session = value; }
		}
		/// <summary>
		/// The flag is set before the call is forwarded, so Start stops at the next process even if
		/// the current one ignores Cancel.
		/// </summary>
		public void Cancel()
		{
			cancel = true;
			if (this.CurrentProcess != null) this.CurrentProcess.Cancel();
		}
		
		/// <summary>
		/// Returns false when no process is current; otherwise the current process decides the
		/// result.
		/// </summary>
		public bool Pause(bool bPause)
		{
			bool pResult = false;
			if (this.CurrentProcess != null) pResult = CurrentProcess.Pause(bPause);
			return pResult;
		}

		/// <summary>
		/// Running is reset before PostTask and on failure. Any exception is logged with the
		/// current process name, when there is one, and rethrown.
		/// </summary>
		public void StartExecution()
		{
			try
			{
		        					rendavanLogger.Info("PreTask");
				PreTask();
		        					rendavanLogger.Info("Start");
				Start();
		        			    
				this.running = false;
		        					rendavanLogger.Info("PostTask");
				PostTask();
			}
			catch(Exception e)
			{
				this.running = false;
				if(this.CurrentProcess == null)
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "An error occurred while the task: " + this.Name + " was executed the message from exception is" + e.Message, e);
				else
					rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "An error occurred while the task: " + this.Name + " executed the process: " + this.CurrentProcess.processName + "the message from exception is" + e.Message, e);
				throw e;
			}
		}

		/// <summary>
		/// By default any process failure ends the whole task.
		/// </summary>
		protected virtual bool IsContinued(IProcess iprocess)
		{
			return false;
		}

		/// <summary>
		/// Copies Request into the session, using an empty list when Request is null, and starts
		/// with a fresh response list.
		/// </summary>
		private void Start()
		{
		    rendavanLogger.Info("Starting the task");
			processRunning = 0;
			Session sess = this.Session;
			this.Session.UpdateRequest = this.Request;
			if (this.Session.UpdateRequest == null)
				this.Session.UpdateRequest = new System.Collections.ArrayList();
			this.Session.UpdateResponse = new System.Collections.ArrayList();
			// Example: with processes A and B, A's UpdateResponse becomes B's UpdateRequest, and
			// B's UpdateResponse becomes the task's Response.
			foreach(IProcess process in ProcessList)
			{
				try
				{
					
					if (cancel)
						break;

					this.CurrentProcess = process;
					rendavanLogger.Info("The current process is:" + CurrentProcess.processName);
					processRunning++;
					this.CurrentProcess.session = sess;
					rendavanLogger.Info("Executing the PreProcess " + CurrentProcess.processName);
					this.running = true;
					this.CurrentProcess.PreProcess();
					rendavanLogger.Info("Executing the StartProcess " + CurrentProcess.processName);
					this.CurrentProcess.Start();
					rendavanLogger.Info("Executing the PostProcess " + CurrentProcess.processName);
					this.CurrentProcess.PostProcess();
					// The next request is a copy of this response. The response list is replaced
					// after every process but the last, so after a cancel Response ends empty.
					// When a skipped process fails, request and response stay as that process left
					// them.
					this.Session.UpdateRequest = new ArrayList(this.CurrentProcess.session.UpdateResponse);
					if (processRunning < ProcessList.Count)
					{
						rendavanLogger.Info("The size for the UpdateResponse is " + this.Session.UpdateResponse.Count);
						this.Session.UpdateResponse = new ArrayList();
					}
					rendavanLogger.Info("The process " + CurrentProcess.processName + "has been finished."); 
				}
				catch(Exception e)
				{
					// A skipped failure waits 1.5 s and is reported only when seDelegate is set;
					// otherwise the loop just moves on to the next process.
					if(this.IsContinued(process))
					{
						if (seDelegate != null) {
							Thread.Sleep(1500);
							seDelegate(e);
						}
					}
					else throw e;
				}
			}
			this.Response = new ArrayList(sess.UpdateResponse);
		}
	}

	/// <summary>
	/// Finds applicable updates by indexing the search repository, loading descriptors and
	/// filtering packages. Every step is added in PreTask, so an unset SearchRepository leaves the
	/// list empty and the task returns an empty Response.
	/// </summary>
	public class ApplicableUpdatesTask : Task
	{
		private const string NAME = "ApplicableUpdatesTask";

        private Rendavan.Engine.Process.SessionStorageProcess psProc = null;
        /// <summary>
        /// Only one repository is ever counted, so, through IsContinued, the first process failure
        /// stops the task.
        /// </summary>
        private int nRepositories = 0, nErrorRepositories = 0;

        public ApplicableUpdatesTask()
		{
			this.ProcessList = new ArrayList();
		}

		public override string Name { get { return NAME; } }

		public override void PreTask()
		{
            
            EnvironmentManager manager = EnvironmentManager.Instance;
			string tmpSearchRepository =  InfoUtilities.SearchRepository;
			if(tmpSearchRepository != null)
			{
				// An HTTP or missing repository only sets the ERROR_GET_LIST return code; the
				// pipeline is still built and run.
				if (tmpSearchRepository.ToUpper().StartsWith("HTTP") || !Directory.Exists(tmpSearchRepository))
					 Rendavan.CommandLine.CommandLineParameters.AppReturnCode = (int)Rendavan.CommandLine.CommandLineParameters.ReturnCode.ERROR_GET_LIST;

                nRepositories = 1;

                psProc = new Rendavan.Engine.Process.SessionStorageProcess(1);

				ProcessList.Add(new FactoryHelpCenter().GetHelpCenter(1, 1, tmpSearchRepository, new Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate(OnUpdateSearchingFolder)));
				ProcessList.Add(new DescriptorLoaderProcess(new Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate(OnUpdateSearchingFolder)));
				ProcessList.Add(psProc);
                ProcessList.Add(new Rendavan.Engine.Process.PackageDescriminatorProcess());
				ProcessList.Add(new Rendavan.Engine.Process.CleanUpProcess());

				// The downloader is added only when the repository cannot be written, and it runs
				// just before the recognizer.
				if (!InfoUtilities.IsRepositoryWritable)
					ProcessList.Add(new FactoryFileDownloader().GetFileDownloader(tmpSearchRepository));

                ProcessList.Add(new Rendavan.Engine.Process.PackageRecognizerProcess());
			}
		}

		public override void PostTask()
		{
			
		}

        /// <summary>
        /// Counts each failure. With nRepositories 1, the first failure gives 1 == 1 and stops the
        /// task; with 2, the first would be skipped and the second would stop it. A
        /// PackageRecognizerProcess failure always stops the task.
        /// </summary>
        protected override bool IsContinued(Rendavan.Engine.Process.IProcess iprocess) {
            
            if (++nErrorRepositories == nRepositories || iprocess is Rendavan.Engine.Process.PackageRecognizerProcess)
                return false;
            else
                return true;
        }

		private void OnUpdateSearchingFolder(string folderName)
		{
			if (spDelegate != null) spDelegate(folderName);
		}
	}

	/// <summary>
	/// Runs a single HelloProcess with no pre- or post-work.
	/// </summary>
	public class HelloTask : Task
	{
		private const string NAME = "HelloTask";
		
		public HelloTask()
		{
			ProcessList = new ArrayList();
			ProcessList.Add(new HelloProcess());
		}
		public override string Name { get { return NAME; } }

		public override void PreTask()
		{

		}

		public override void PostTask()
		{
			
		}
	}

	/// <summary>
	/// Downloads when the repository is not writable, then installs; the session is marked
	/// INSTALLATION.
	/// </summary>
	public class InstallUpdatesTask : Task {
		private readonly string NAME = "InstallUpdatesTask";

		public InstallUpdatesTask(Telrevex.FileDownloader.downloadingDelegate downDelegate, bool checkCRC) {
			ProcessList = new ArrayList();
			this.Session.SessionState = Session.State.INSTALLATION;
			if (!InfoUtilities.IsRepositoryWritable)
				ProcessList.Add(new FileDownloaderProcess(downDelegate, checkCRC));
			ProcessList.Add(new PackageInstallerProcess());
		}
		public override string Name { get { return NAME; } }

        public override void PreTask() {
            this.Session.UpdateRequest = this.Request;
		}

		public override void PostTask() {

		}
	}
}
