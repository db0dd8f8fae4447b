using System;
using System.IO;
using System.Management;
using Telrevex.Util.Log;
using Telrevex.Util;
namespace Telrevex.FileDownloader
{
	/// <summary>
	/// This class is responsible for processing a FileToDownloadBean
	/// object, depending on the schema of its local filepath. Only one download in a moment is allowed.
	/// </summary>
	public class GenerateDownloader : IGeneralDownloader
	{
		//local downloader
		protected IndexRepositoryDownloader localDownloader = null;
		/// <summary>
		/// Initializes the local downloader
		/// </summary>
		/// <param name="logger">Logger used by the downloader</param>
		/// <param name="localBlockSize">Block size used for the downloads</param>
		/// <returns>True if the downloader has been inicializated</returns>
		public bool Initialize(Telrevex.Util.Log.ILogger logger, string localBlockSize)
		{
			try
			{
				LocalDownloader.Logger = logger;
				if ((localBlockSize != null) && (localBlockSize.Length > 0))
				{
					LocalDownloader.BlockSize = int.Parse(localBlockSize);
				}
			}
			catch (Exception e)
			{
				logger.Log(Level.Severe, "An error ocurred while getting values from the Environment Manager. The default values will be used for the downloads", e);
				return false;
			}
			return true;
		}

		private enum DOWNLOAD_STATES
		{ IDLE, LOCAL_DOWNLOADING };

		private DOWNLOAD_STATES down_state = DOWNLOAD_STATES.IDLE;

		/// <summary>
		/// Set the downloader to download mode.
		/// </summary>
		protected void BeginLocalDownload()
		{
			lock (this)
			{
				down_state = DOWNLOAD_STATES.LOCAL_DOWNLOADING;
			}//synchronized
		}

		/// <summary>
		/// Set the downloader to idle mode
		/// </summary>
		protected void LeaveDownload()
		{
			lock (this)
			{
				down_state = DOWNLOAD_STATES.IDLE;
			}//synchronized
		}

		private bool needCheckCRC = true;
		public GenerateDownloader(bool checkLocalCRC)
		{
			this.needCheckCRC = checkLocalCRC;
		}
		/// <summary>
		/// Local downloader
		/// </summary>
		protected IndexRepositoryDownloader LocalDownloader
		{
			get
			{
				if (localDownloader == null)
					localDownloader = new IndexRepositoryDownloader(needCheckCRC);

				return localDownloader;
			}
		}

		/// <summary>
		/// Processes a "FileToDownloadBean" locating if the local file is located in a file system or
		/// is local and calls the corresponding downloader
		/// </summary>
		/// <param name="bean">File to download</param>
		/// <returns>True if the file was downloaded</returns>
		public bool Download(FileToDownloadBean bean) { return Download(bean, null); }
		/// <summary>
		/// Processes a "FileToDownloadBean" locating if the local file is located in a file system or
		/// is local and calls the corresponding downloader
		/// </summary>
		/// <param name="bean">File to download</param>
		/// <param name="downDelegate">Delegate HowList uses</param>
		/// <returns>True if the file was downloaded</returns>
		public bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate)
		{
			if (bean == null)
				return false;

			BeginLocalDownload();
			try
			{
				LocalDownloader.GeneralDownload(bean, downDelegate);
			}
			finally
			{
				LeaveDownload();
			}
			return true;
		}

		/// <summary>
		/// Stops all downloads processing a FileToDownloadBean
		/// </summary>
		public void Stop()
		{
			lock (this)
			{
				switch (down_state)
				{
					case DOWNLOAD_STATES.IDLE:
						{
							break;
						}
					case DOWNLOAD_STATES.LOCAL_DOWNLOADING:
						{
							LocalDownloader.Cancel();
							break;
						}
				}
			}
		}
	}
}
