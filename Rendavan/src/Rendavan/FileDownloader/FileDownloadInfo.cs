using System;
using System.IO;
using Telrevex.FileDownloader;
using Telrevex.Util;

namespace Rendavan.FileDownloader
{
    /// <summary>
    /// One file to download: it is written into a temporary file beside its local path, which
    /// replaces the local file once the download has finished. A download that stops before
    /// the end keeps its temporary file and a log of the bytes it holds, so that the next
    /// download of the file goes on from there.
    /// </summary>
    public class FileDownloadInfo
    {
        /// <summary>
        /// The suffix HttpDownloader gives a temporary file, so it writes into this one itself.
        /// </summary>
        private const string TEMP_EXTENSION = ".$tmp";
        private const string LOG_EXTENSION = ".$log";

        private FileToDownloadBean bean;
        private FileDownloadStatus dlStatus = FileDownloadStatus.NotStarted;
        private long downloadSize = 0;

        public FileDownloadInfo(FileToDownloadBean bean)
        {
            this.bean = bean;
        }

        public FileToDownloadBean Bean
        {
            get { return bean; }
        }

        public FileDownloadStatus DlStatus
        {
            get { return dlStatus; }
            set { dlStatus = value; }
        }

        /// <summary>
        /// Bytes of the file in the temporary file.
        /// </summary>
        public long DownloadSize
        {
            get { return downloadSize; }
            set { downloadSize = value; }
        }

        public string TempFilePath
        {
            get { return bean.LocalPath + TEMP_EXTENSION; }
        }

        private string LogFilePath
        {
            get { return bean.LocalPath + LOG_EXTENSION; }
        }

        /// <summary>
        /// Changes the status to downloading. On the first call a local file whose CRC equals the
        /// bean's is already downloaded; otherwise the download starts from the bytes that the log
        /// of an earlier, stopped download records. Later calls (HttpDownloader calls it on each
        /// try) change nothing.
        /// </summary>
        public void Begin()
        {
            if (dlStatus != FileDownloadStatus.NotStarted)
                return;

            if (!StringUtilities.IsNullOrEmpty(bean.CRC) && File.Exists(bean.LocalPath)
                && StringUtilities.Compare(CrcGenerator.GetCrc(bean.LocalPath), bean.CRC, true))
            {
                dlStatus = FileDownloadStatus.AlreadyDownloaded;
                downloadSize = new FileInfo(bean.LocalPath).Length;
                return;
            }

            dlStatus = FileDownloadStatus.Downloading;
            Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
            downloadSize = 0;
            if (File.Exists(TempFilePath) && File.Exists(LogFilePath))
                downloadSize = Int64.Parse(File.ReadAllText(LogFilePath).Trim());
            else
                DeleteLogAndTempFiles();
        }

        /// <summary>
        /// Ends the download: a finished one replaces the local file with the temporary file (and
        /// is Failed when there is none); a paused or cancelled one keeps the temporary file and
        /// logs its bytes; any other outcome deletes both.
        /// </summary>
        public void End()
        {
            switch (dlStatus)
            {
                case FileDownloadStatus.DownLoadFinished:
                    // Without a temporary file nothing was downloaded, whatever the status says.
                    if (!File.Exists(TempFilePath))
                    {
                        dlStatus = FileDownloadStatus.Failed;
                        DeleteLogAndTempFiles();
                        break;
                    }
                    if (File.Exists(bean.LocalPath))
                        File.Delete(bean.LocalPath);
                    File.Move(TempFilePath, bean.LocalPath);
                    if (File.Exists(LogFilePath))
                        File.Delete(LogFilePath);
                    break;
                case FileDownloadStatus.Downloading:
                case FileDownloadStatus.Cancel:
                    if (File.Exists(TempFilePath))
                        File.WriteAllText(LogFilePath, downloadSize.ToString());
                    break;
                default:
                    DeleteLogAndTempFiles();
                    break;
            }
        }

        /// <summary>
        /// Deletes the temporary file and the log of the file, where they exist.
        /// </summary>
        public void DeleteLogAndTempFiles()
        {
            if (File.Exists(LogFilePath))
                File.Delete(LogFilePath);
            if (File.Exists(TempFilePath))
                File.Delete(TempFilePath);
        }
    }
}
