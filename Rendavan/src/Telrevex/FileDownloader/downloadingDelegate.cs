namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Reports the bytes downloaded so far of the current file; a negative value takes that
	/// many bytes back, as when a failed download starts again.
	/// </summary>
	public delegate void downloadingDelegate(long size);
}
