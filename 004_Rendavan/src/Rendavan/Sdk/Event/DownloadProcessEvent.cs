namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of a download process, with the byte counts the GUI shows.
	/// </summary>
	public class DownloadProcessEvent : IEvent
	{
		private long bytesDownloaded;
		private long bytesRemainig;
		private long totalBytesToDownload;
		private string processName;
		private string groupProcessName;
		private int progress;

		public long BytesDownloaded
		{
			get { return bytesDownloaded; }
			set { bytesDownloaded = value; }
		}

		public long BytesRemainig
		{
			get { return bytesRemainig; }
			set { bytesRemainig = value; }
		}

		public long TotalBytesToDownload
		{
			get { return totalBytesToDownload; }
			set { totalBytesToDownload = value; }
		}

		public string ProcessName
		{
			get { return processName; }
			set { processName = value; }
		}

		public string GroupProcessName
		{
			get { return groupProcessName; }
			set { groupProcessName = value; }
		}

		public int Progress
		{
			get { return progress; }
			set { progress = value; }
		}
	}
}
