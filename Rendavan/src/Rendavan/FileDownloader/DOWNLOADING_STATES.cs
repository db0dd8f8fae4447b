namespace Rendavan.FileDownloader
{
    /// <summary>
    /// Whether a downloader is running a download.
    /// </summary>
    public enum DOWNLOADING_STATES
    {
        IDLE,
        DOWNLOADING
    }
}
