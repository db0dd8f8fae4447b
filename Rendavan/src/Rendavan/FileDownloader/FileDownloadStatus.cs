namespace Rendavan.FileDownloader
{
    /// <summary>
    /// Status of one file download; a new FileDownloadInfo is NotStarted, and Begin makes it
    /// Downloading or AlreadyDownloaded.
    /// </summary>
    public enum FileDownloadStatus
    {
        NotStarted,
        Downloading,
        AlreadyDownloaded,
        NotFoundAlready,
        Cancel,
        Failed,
        DownLoadFinished
    }
}
