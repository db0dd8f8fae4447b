namespace Rendavan.FileDownloader
{
    /// <summary>
    /// A downloader of one file into the temporary file of its FileDownloadInfo.
    /// </summary>
    public interface IFileDownloadBase
    {
        /// <summary>
        /// Stops the download in progress.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Downloads the file, reporting the bytes through the delegate and leaving the outcome
        /// in fileInfo.DlStatus.
        /// </summary>
        void StartDownload(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate);
    }
}
