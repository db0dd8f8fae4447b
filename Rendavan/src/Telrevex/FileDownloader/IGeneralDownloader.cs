namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Downloads one file at a time to the local path of its bean.
	/// </summary>
	public interface IGeneralDownloader
	{
		/// <summary>
		/// Downloads the file of the bean, reporting the bytes through the delegate.
		/// </summary>
		/// <returns>True if the file was downloaded</returns>
		bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate);

		/// <summary>
		/// Stops the download in progress.
		/// </summary>
		void Stop();
	}
}
