using Telrevex.FileDownloader;

namespace Rendavan.FileDownloader
{
    /// <summary>
    /// Downloads the files of the install task one at a time through LocalDownload: a block copy
    /// from a folder repository, or HttpDownloader for an http one. Stop ends the current file
    /// where it is, and its next download goes on from there.
    /// </summary>
    public class GeneralDownloader : IGeneralDownloader
    {
        private IFileDownloadBase downloader = new LocalDownload();

        public GeneralDownloader()
        {
        }

        /// <returns>True if the file is at its local path</returns>
        public bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate)
        {
            if (bean == null)
                return false;

            FileDownloadInfo fileInfo = new FileDownloadInfo(bean);
            downloader.StartDownload(fileInfo, downDelegate);
            return fileInfo.DlStatus == FileDownloadStatus.DownLoadFinished
                || fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded;
        }

        public void Stop()
        {
            downloader.Cancel();
        }
    }
}
