/*
 * Copies one file into a temporary file, either by reading a file path block by block or, for
 * paths starting with HTTP in any case, through HttpDownloader with prompts for proxy or server
 * credentials. StartDownload marks the instance as downloading and runs Init to check the source
 * and pick the block size, then copies. Its finally block closes the streams, calls fileInfo.End
 * and returns the state to idle however it exits. Cancel only raises a flag that the copy polls
 * between steps. DownloadSize serves as both the progress count and the resume offset.
 */
using System;
using System.IO;
using Rendavan.Util.Log;
using Telrevex.Util;
using Telrevex.Web;
using Rendavan.Environment;

namespace Rendavan.FileDownloader
{
    /// <summary>
    /// Class LocalDownload: download the file from an  address specified in the URL 
    /// of an HTTP request. from a local file system
    /// </summary>
    public class LocalDownload : IFileDownloadBase
    {
        #region calue
        /// <summary>
        /// Set by Cancel and read at each checkpoint of StartDownload. StartDownload clears it at
        /// the start, so a cancel made before a download begins is dropped.
        /// </summary>
        private bool cancel = false;
        /// <summary>
        /// Cancel has an effect only while this is DOWNLOADING.
        /// </summary>
        private DOWNLOADING_STATES downloadingstates = DOWNLOADING_STATES.IDLE;

        private RendavanLogger logger = RendavanLogger.Instance;
        public RendavanLogger Logger { get { return logger; } set { logger = value; } }

        /// <summary>
        /// Default block size; Init replaces it when LocalRepositoryBlockSize holds a positive
        /// number.
        /// </summary>
        private int blockSize = 8192; //bytes read at the same time;  
        public int BlockSize { get { return blockSize; } set { blockSize = value; } }
        protected static EnvironmentManager em = EnvironmentManager.Instance;
        #endregion

        #region function
        /// <summary>
        /// Constructor
        /// </summary>
        public LocalDownload()
        {

        }

        #region IFileDownloadBase implement

        /// <summary>
        /// Cancel the downloading 
        /// </summary>
        public void Cancel()
        {
            // The state check happens outside the lock, and a request made while idle is ignored.
            if (this.downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
            {
                lock (this)
                {
                    this.cancel = true;
                }
            }
        }

        private void Init(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate)
        {
            try
            {
                string repPath = Path.GetDirectoryName(fileInfo.Bean.ServerPath);

                //MRU is under Root/REP directory                   
                repPath = Path.GetDirectoryName(repPath);

                if (fileInfo.Bean.RepositoryLocation != string.Empty)
                    repPath = fileInfo.Bean.RepositoryLocation;

                //Check whether the file is existed
                if (!IOUtilities.IsFileExist(fileInfo.Bean.ServerPath))
                {
                    // The status is set before the exception so that StartDownload's catch keeps
                    // NotFoundAlready instead of marking the file Failed.
                    fileInfo.DlStatus = FileDownloadStatus.NotFoundAlready;
                    if (downDelegate != null && !cancel) downDelegate(fileInfo.DownloadSize);
                    logger.Info("Failed to find the file from server: " + fileInfo.Bean.ServerPath);
                    throw new Exception("the file does not exist int the server path");
                }

                fileInfo.Begin();

                // An already downloaded or cancelled file skips the block-size setup;
                // StartDownload checks both states again to act on them.
                if (IsAlreadyDownload(fileInfo))
                    return;

                if (IsCancel(fileInfo))
                    return;

                if (em.LocalRepositoryBlockSize != null && 
                    em.LocalRepositoryBlockSize != String.Empty)
                {
                    // Int32.Parse throws on non-numeric text, which the catch below logs and
                    // rethrows. Zero or negative values keep the current block size.
                    int localBlockSize = Int32.Parse(em.LocalRepositoryBlockSize);
                    if (localBlockSize > 0)
                        this.BlockSize = localBlockSize;
                }
            }
            catch (Exception e)
            {
                logger.Info("some error were found in LocalDownload.Init function", e);
                throw e;
            }
        }

        private bool IsCancel(FileDownloadInfo fileInfo)
        {
            if (cancel == true)
            {
                fileInfo.DlStatus = FileDownloadStatus.Cancel;
                return true;
            }
            return false;
        }

        private bool IsAlreadyDownload(FileDownloadInfo fileInfo)
        {
            if (fileInfo.DlStatus == FileDownloadStatus.AlreadyDownloaded)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Download the file from the mru repository 
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="downDelegate"></param>
        public void StartDownload(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate)
        {
            FileStream outFs = null;
            FileStream inFs = null;
            BinaryWriter bw = null;
            BinaryReader br = null;

            lock (this)
            {
                cancel = false;
                this.downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
            }

            try
            {
                // Init throws for a missing source file, so nothing below runs in that case.
                Init(fileInfo, downDelegate);

                if (IsAlreadyDownload(fileInfo))
                {
                    // A file that was already downloaded still reports its full size to the
                    // progress callback before returning.
                    if (downDelegate != null && !cancel)
                        downDelegate(fileInfo.DownloadSize);
                    return;
                }

                if (IsCancel(fileInfo))
                    return;

                // Reports the resume point first, so a partly downloaded file shows its earlier
                // progress before copying continues.
                if (downDelegate != null && fileInfo.DownloadSize > 0 && !cancel)
                    downDelegate(fileInfo.DownloadSize);

                //Local access path, copy the file from repository to temp file
                //in:repository, out:.download/XXX.tmp
                if (!fileInfo.Bean.ServerPath.ToUpper().StartsWith("HTTP"))
                {
                    // Both streams seek to DownloadSize, so an interrupted copy resumes where it
                    // stopped. OpenOrCreate on the temp file keeps the bytes already written.
                    inFs = new FileStream(fileInfo.Bean.ServerPath, FileMode.Open, FileAccess.Read);
                    inFs.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
                    br = new BinaryReader(inFs);

                    if (IsCancel(fileInfo))
                        return;

                    outFs = new System.IO.FileStream(fileInfo.TempFilePath, FileMode.OpenOrCreate, FileAccess.Write);
                    outFs.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
                    bw = new BinaryWriter(outFs);

                    if (IsCancel(fileInfo))
                        return;

                    // ReadBytes returns fewer bytes near the end and an empty array at end of
                    // file, which ends the loop. For example, 20000 remaining bytes with a 4096
                    // block size copy as four blocks of 4096 and then 3616, raising DownloadSize
                    // by 20000.
                    byte[] bytes = br.ReadBytes(BlockSize);
                    if (IsCancel(fileInfo))
                        return;

                    while (bytes.Length != 0)
                    {
                        // Each return on cancel leaves the status Cancel. The finally block still
                        // closes the streams and resets the state.
                        if (IsCancel(fileInfo))
                            return;

                        bw.Write(bytes);
                        // DownloadSize grows by what was actually written, so it stays the offset
                        // to resume from.
                        fileInfo.DownloadSize += bytes.Length;

                        if (downDelegate != null && !cancel)
                            downDelegate(fileInfo.DownloadSize);

                        if (IsCancel(fileInfo))
                            return;

                        bytes = br.ReadBytes(BlockSize);

                        if (IsCancel(fileInfo))
                            return;
                        
                    }
                }
                else
                {
                    // HttpDownloader takes the current credentials from the shared cache; the call
                    // is repeated below after the user enters new ones.
                    Telrevex.Web.HttpDownloaderReturnCode ret = Telrevex.Web.HttpDownloader.Instance.SetParams(
                        fileInfo.Bean.ServerPath, fileInfo.TempFilePath,
                        Telrevex.Web.TelrevexCredentialCache.DstCred, Telrevex.Web.TelrevexCredentialCache.ProxyCred).Download(downDelegate, fileInfo);

                    logger.Info("Finish downloading file:" + fileInfo.Bean.ServerPath + " return code:" + ret);

                    int DstSeverTryTimes = 0;
                    int ProxyServerTryTimes = 0;
                    bool RepeatCredential = true;

                    // The loop retries only on authentication codes. It stops on success, after
                    // three retries of either kind, or when the default case marks the file
                    // Failed; the other cases leave by throwing or returning.
                    while (ret != 0 && DstSeverTryTimes < 3 && ProxyServerTryTimes < 3 && RepeatCredential != false)
                    {
                        logger.Info("FileDownloadBase Fail to download file:" + fileInfo.Bean.ServerPath + " return code:" + ret);
                        switch (ret)
                        {
                            case HttpDownloaderReturnCode.ProxyAuthenticationRequired:
                                // In command-line mode no dialog can be shown, so a proxy
                                // challenge ends the download with a ConnectException.
                                if (Rendavan.Sdk.SuSdk.StartMode.Equals("COMMANDLINE"))
                                    throw new Telrevex.FileDownloader.ConnectException("The Proxy server needs authentication, however, in cmd mode TI just terminate the searching and quit.");
                                CredentialDialog InputProxyPWDDialog_r = new CredentialDialog();

                                InputProxyPWDDialog_r.TopMost = true;
                                InputProxyPWDDialog_r.Text = "Proxy Credential";
                                if (InputProxyPWDDialog_r.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    // The entered credentials are stored in the shared cache, so
                                    // the retry and any later calls of this method send them.
                                    Telrevex.Web.TelrevexCredentialCache.ProxyCred.Username = InputProxyPWDDialog_r.UserName;
                                    Telrevex.Web.TelrevexCredentialCache.ProxyCred.Password = InputProxyPWDDialog_r.Password;
                                    ret = Telrevex.Web.HttpDownloader.Instance.SetParams(fileInfo.Bean.ServerPath, fileInfo.TempFilePath,
                                    Telrevex.Web.TelrevexCredentialCache.DstCred, Telrevex.Web.TelrevexCredentialCache.ProxyCred).Download(downDelegate, fileInfo);
                                    ProxyServerTryTimes++;
                                }
                                else
                                {
                                    throw new Telrevex.FileDownloader.UserCancelException("User cancel exception");
                                }

                                break;

                            case HttpDownloaderReturnCode.Unauthorized:
                                if (Rendavan.Sdk.SuSdk.StartMode.Equals("COMMANDLINE"))
                                    throw new Telrevex.FileDownloader.ConnectException("The remote server needs authentication, however, in cmd mode TI just terminate the searching and quit.");
                                CredentialDialog InputPWDDialog_r = new CredentialDialog();
                                InputPWDDialog_r.TopMost = true;
                                InputPWDDialog_r.Text = "Remote Server Credential";
                                if (InputPWDDialog_r.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    Telrevex.Web.TelrevexCredentialCache.DstCred.Username = InputPWDDialog_r.UserName;
                                    Telrevex.Web.TelrevexCredentialCache.DstCred.Password = InputPWDDialog_r.Password;
                                    ret = Telrevex.Web.HttpDownloader.Instance.SetParams(fileInfo.Bean.ServerPath, fileInfo.TempFilePath,
                                       Telrevex.Web.TelrevexCredentialCache.DstCred, Telrevex.Web.TelrevexCredentialCache.ProxyCred).Download(downDelegate, fileInfo);
                                    // Each retry counts whether or not it succeeds; a third
                                    // rejected retry ends the loop.
                                    DstSeverTryTimes++;
                                }
                                else
                                {
                                    throw new Telrevex.FileDownloader.UserCancelException("User cancel exception");
                                }

                                break;

                            case HttpDownloaderReturnCode.Forbidden:
                            case HttpDownloaderReturnCode.InternalServerError:
                            case HttpDownloaderReturnCode.BadGateway:
                            case HttpDownloaderReturnCode.ServiceUnavailable:
                            case HttpDownloaderReturnCode.HttpVersionNotSupported:
                            case HttpDownloaderReturnCode.ConnectFailure:
                            case HttpDownloaderReturnCode.ConnectionClosed:
                            case HttpDownloaderReturnCode.ServerProtocolViolation:
                                // These codes are not retried; each ends the download at once as a
                                // connection failure.
                                throw new Telrevex.FileDownloader.ConnectException();

                            case HttpDownloaderReturnCode.UserCancelled:
                                throw new Telrevex.FileDownloader.UserCancelException("User cancel exception");

                            case HttpDownloaderReturnCode.UserPaused:
                                // A pause returns without setting a status here; the finally block
                                // still runs.
                                return;

                            default:
                                RepeatCredential = false;
                                // Any other nonzero code marks the file Failed and ends the loop,
                                // and no exception follows.
                                fileInfo.DlStatus = FileDownloadStatus.Failed;
                                break;
                        }
                    }

                    if (ret != 0)
                    {
                        // Only a reached retry limit turns a remaining failure into an exception.
                        // For example, three rejected proxy credentials give ProxyServerTryTimes 3
                        // and a ConnectException, while a default-case failure returns with status
                        // Failed.
                        if (DstSeverTryTimes == 3 || ProxyServerTryTimes == 3)
                            throw new Telrevex.FileDownloader.ConnectException();
                    }
                }

                // A file the switch marked Failed stays Failed.
                if (fileInfo.DlStatus != FileDownloadStatus.Failed)
                    fileInfo.DlStatus = FileDownloadStatus.DownLoadFinished;
            }
            catch (Exception e)
            {
                //Local access
                if (fileInfo.DlStatus != FileDownloadStatus.NotFoundAlready)
                {
                    // Every other failure, including the credential and connection exceptions
                    // above, is logged and marks the file Failed before being rethrown.
                    logger.Info("the file did not download, some error were found", e);
                    fileInfo.DlStatus = FileDownloadStatus.Failed;
                }

                throw e;
            }
            finally
            {
                // Closing the writer first flushes its buffered bytes into the temp file; closing
                // the same stream again afterwards has no effect.
                if (bw != null) bw.Close();
                if (outFs != null) outFs.Close();
                if (inFs != null) inFs.Close();
                if (br != null) br.Close();

                if (fileInfo != null)
                    fileInfo.End();

                // The state returns to idle on every exit, so a later Cancel is ignored until the
                // next StartDownload.
                lock (this)
                {
                    this.downloadingstates = DOWNLOADING_STATES.IDLE;
                }
            }
        }

        #endregion        
        #endregion
    }

}
