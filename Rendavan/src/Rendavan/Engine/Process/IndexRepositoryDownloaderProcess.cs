/*
 * Runs a file download as one step of the engine's process pipeline by passing work to an
 * IndexRepositoryDownloader. PreProcess gives the downloader its file list and block size. Start
 * runs the download only if that list has entries. PostProcess copies the session's request list
 * into its response. Cancel and the progress and byte-count members are passed straight to the
 * downloader, so PreProcess must run before Start.
 */
using System;
using System.Collections;
using System.Threading;

using Rendavan.Environment;
using Rendavan.Util.Log;

using Telrevex.FileDownloader;

using Rendavan.Sdk.Event;
using Rendavan.Beans;


using Level = Telrevex.Util.Log.Level;

namespace Rendavan.Engine.Process
{
	public class IndexRepositoryDownloaderProcess : AbstractDownloaderProcess
	{
		private const string PROCESS_NAME = "IndexRepositoryDownloaderProcess";

		private IndexRepositoryDownloader downloader;

        private string strRepLocation = null;

		public IndexRepositoryDownloaderProcess() : base()
		{
			// Both constructors create the downloader, because every other member reads it without
			// a null check.
			downloader = new IndexRepositoryDownloader();
		}

        public IndexRepositoryDownloaderProcess(string strLocation)
            : base()
        {
            strRepLocation = strLocation;
            downloader = new IndexRepositoryDownloader();
        }

		#region Event Implementation

		public long TotalBytes
		{
			get
			{
				return this.downloader.TotalBytes;
			}
		}

		public long DownloadedBytes
		{
			get
			{
				return downloader.DownloadedBytes;
			}
		}

		public long RemainingBytes
		{
			get
			{
				return downloader.RemainingBytes;
			}
		}

		public override Rendavan.Sdk.Event.IEvent progress
		{
			get
			{
				CommonProcessEvent processEvent = new CommonProcessEvent();
				// The downloader's value is used as it stands, with no scaling and no 100% cap,
				// unlike HelloProcess's milestone count.
				processEvent.Progress = downloader.Progress;
				processEvent.ProcessName = this.processName;
				processEvent.GroupProcessName = this.GroupProcessName;
				return processEvent;
			}
		}
		#endregion Evento Implementation

		public override void PreProcess()
		{
			// Start reads this list and does nothing if it is null or empty, so skipping
			// PreProcess turns Start into a no-op.
			downloader.FileToDownloadBeanList = this.GetUpdatesList();
			downloader.Logger = logger.Logger;
			
			try
			{
				// If the setting is missing or not an integer, int.Parse throws. The catch below
				// logs the error and lets the downloader keep its own block size.
				downloader.BlockSize = int.Parse(em.LocalRepositoryBlockSize);
			}
			catch(Exception exp)
			{
				// eat the exception
				logger.Logger.Log(Level.Severe, "An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads", exp);
			}
		}

		public override void PostProcess()
		{
			// The request list object is assigned as it is, so the response holds the same entries
			// that were requested.
			session.UpdateResponse = session.UpdateRequest; // UpdateResponse will consist of downloaded updates
			logger.Logger.Log(Level.Info, "UpdateResponse has the results of UpdateRequest in PostProcess");
		}
		
		public override void Start()
		{
			if(downloader.FileToDownloadBeanList != null && downloader.FileToDownloadBeanList.Count != 0)
			{
				logger.Logger.Log(Level.Info, "Starting Process IndexRepositoryDownloader");
				downloader.StartDownLoader();
				// This check runs after StartDownLoader returns, so a cancel during the download
				// surfaces here as UserCancelException.
				this.IsFinished();
			}
		}
		
		public override void Cancel()
		{
			logger.Logger.Log(Level.Info, "The Downloading was cancelled ");
			downloader.Cancel();
		}

		/// <summary>
		/// Finished is set only by Cancel, so a cancelled download throws UserCancelException from
		/// Start; a completed one does not.
		/// </summary>
		public void IsFinished()
		{
			if(downloader.Finished)
				throw new UserCancelException();
		}

		public override string processName
		{
			get
			{
				return IndexRepositoryDownloaderProcess.PROCESS_NAME;
			}
		}
		
		// Get a fake list of updates
		private static IList getAnUpdatesList()
		{
			// Builds five entries, doc0.txt to doc4.txt, each marked TO_INSTALL. Only the test
			// Main uses them.
			Update[] updates = new Update[5];
			for(int i = 0; i < 5; i++)
			{
				Update update = new Update();
				update.ServerURL  = @"\\203.0.113.136\shared\testuser\";
				update.FileName   =  "doc" + i + ".txt";
				update.LocalPath  =  @"C:\Documents and Settings\sampleuser\My Documents\localRepository\" + "doc" + i + ".txt";
				update.Status     =  UpdateStatus.TO_INSTALL;
				updates[i] = update;
			}
			return new ArrayList(updates);
		}
		
		public static void Main(string[] args)
		{
			IndexRepositoryDownloaderProcess irdp = new IndexRepositoryDownloaderProcess();
			Session s = new Session();
			s.UpdateRequest = getAnUpdatesList();

			irdp.session = s ;
			irdp.PreProcess();
			// Start runs on its own thread so that this thread can reach the ProgressClass
			// constructor, which blocks in its loop.
			System.Threading.ThreadStart imageRepoDelegate = new System.Threading.ThreadStart(irdp.Start);
            System.Threading.Thread download = new System.Threading.Thread(imageRepoDelegate);
            download.Start();

			ProgressClass progress = new ProgressClass(irdp);
		}
	}
	
	/// <summary>
	/// Test helper that keeps cancelling the download
	/// </summary>
	internal class ProgressClass
	{
		private static RendavanLogger logger = RendavanLogger.Instance;

		public ProgressClass(IndexRepositoryDownloaderProcess downloader)
		{
			try
			{
				do
				{
					// Cancel is called every 970 ms. The loop can end only through an exception,
					// which is logged below.
					System.Threading.Thread.Sleep(970);
					downloader.Cancel();
				}
				while(true);
			}
			catch(Exception exp)
			{
				logger.Logger.Log(Level.Info, "Progress: "+ exp);
			}
		}
	}
}
