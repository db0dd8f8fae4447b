namespace Rendavan.Sdk.Event
{
	/// <summary>
	/// Progress of a download process, with the byte counts the GUI shows.
	/// </summary>
	public class DownloadProcessEvent : CommonProcessEvent
	{
		private long bytesDownloaded;
		private long bytesRemainig;
		private long totalBytesToDownload;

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
	}
}
