namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Status of a FileToDownloadBean; a new bean is NotDownloaded.
	/// </summary>
	public enum DownloadStatus
	{
		NotDownloaded,
		Downloaded,
		AlreadyDownloaded,
		Failed
	}
}
