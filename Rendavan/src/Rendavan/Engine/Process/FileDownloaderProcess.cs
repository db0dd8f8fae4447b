/*
 * Downloads every file that the session state calls for, tracks the bytes received, and lets a GUI
 * pause, resume or cancel from another thread. PreProcess builds the file list through the base
 * class and sums the sizes, checking disk space. Start downloads the files one by one, and
 * PostProcess passes the request back as the response. Pausing works through two AutoResetEvents:
 * Start signals returnEvent at checkpoints and blocks on waitEvent while paused, and the caller of
 * Pause waits on returnEvent. A repository that raises ConnectException is remembered, and its
 * remaining files are skipped for that run.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.Web;

using Rendavan.Beans;
using Rendavan.FileDownloader;
using Rendavan.Sdk.Event;
using Rendavan.Util;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Downloads the files of the requested updates.
    /// </summary>
    public class FileDownloaderProcess : AbstractDownloaderProcess

    {
        #region Constants
        private const string PROCESS_NAME = "FileDownloaderProcess"; /* Name of process  */
        #endregion


        /// <summary>
        /// Created on first use by the Downloader property.
        /// </summary>
        private IGeneralDownloader idownloader = null;

        private IList lstFileToDownloadBean = null;
        /// <summary>
        /// Filled in PreProcess by GetUpdates, which also resets paused-and-cancelled statuses.
        /// </summary>
        private IList lstDownloadUpdates = null;

        /// <summary>
        /// The internal callback is bound to OnDownload. The optional GUI callback receives the
        /// running byte total that OnDownload computes.
        /// </summary>
        private downloadingDelegate downDelegate = null;
        private downloadingDelegate downDelegate4GUI =null;

        /// <summary>
        /// TotalBytes is the sum of the positive file sizes. DownloadedBytes is the running total
        /// across files. LastDownloadedBytes is the last cumulative count reported for the current
        /// file.
        /// </summary>
        private long TotalBytes = 0;
        private long DownloadedBytes = 0;
        private long LastDownloadedBytes = 0;
        /// <summary>
        /// paused and cancelled are set from the calling thread and read by Start between steps.
        /// doingdownload is true only while Start is actively transferring, and Pause uses it to
        /// decide whether a pause or a resume applies.
        /// </summary>
        private bool cancelled = false;
        private bool paused = false;
        private bool doingdownload = false;
        /// <summary>
        /// waitEvent releases a parked Start on resume or cancel. returnEvent tells the Pause
        /// caller that Start has reached a checkpoint.
        /// </summary>
        private AutoResetEvent waitEvent = new AutoResetEvent(false);
        private AutoResetEvent returnEvent = new AutoResetEvent(false);
        /// <summary>
        /// Repositories found unreachable in the current run. The list is cleared at the start of
        /// each Start.
        /// </summary>
        private IList repositoryList = new ArrayList();
        /// <summary>
        /// When false, each file's CRC is blanked before download, which turns off the checksum
        /// comparison.
        /// </summary>
        private bool needCheckCRC = true;
	
        /// <summary>
        /// Constructor
        /// </summary>
        public FileDownloaderProcess(bool checkCRC) : base()
        {
            needCheckCRC = checkCRC;
        }

        /// <summary>
        /// Constructor for GUI
        /// </summary>
        public FileDownloaderProcess(downloadingDelegate downDelegate, bool checkCRC) : base()
        {
            this.downDelegate4GUI = downDelegate;
            needCheckCRC = checkCRC;
        }

        

        #region IProcess implementation

        /// <summary>
        /// It returns the event informing about the current state and 
        /// the amount of bytes downloaded.
        /// </summary>
        public override IEvent progress
        {
            get
            {
                // The percentage is computed in double and then truncated. For example, 1500 of
                // 4000 bytes gives 37. Both the remaining bytes and the percentage are clamped,
                // because retries and size estimates can push the count past the total.
                DownloadProcessEvent downEvent = new DownloadProcessEvent();
                downEvent.BytesDownloaded = DownloadedBytes;
                downEvent.BytesRemainig = TotalBytes - DownloadedBytes;
                if (downEvent.BytesRemainig < 0)
                    downEvent.BytesRemainig = 0;
                downEvent.ProcessName = processName;
                downEvent.GroupProcessName = GroupProcessName;
                if (TotalBytes > 0)
                    downEvent.Progress = (int)((double)DownloadedBytes / TotalBytes * 100);
                else
                    downEvent.Progress = 0;
                if (downEvent.Progress > 100)
                    downEvent.Progress = 100;
                downEvent.TotalBytesToDownload = TotalBytes;
                return downEvent;
            }
        }

        /// <summary>
        /// It returns client process name. 
        /// e.g. FileDownloaderProcess.
        /// </summary>
        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }

        /// <summary>
        /// Prepares the list of files to download and the total size.
        /// </summary>
        public override void PreProcess() 
        {
            doingdownload = false;
            downDelegate = new downloadingDelegate(this.OnDownload);
            lstDownloadUpdates = GetUpdates();
            // The file list depends on the session state, as chosen by the base class.
            lstFileToDownloadBean = base.GetUpdatesList();

            // CalcTotalSize may throw NotEnoughDiskSpace, which propagates out of PreProcess.
            if(lstFileToDownloadBean != null)
                TotalBytes = this.CalcTotalSize(lstFileToDownloadBean);

        }


        /// <summary>
        /// Start the downloading 
        /// </summary>
        public override void Start()
        {
            // A null or empty file list makes Start do nothing. Downloader is never null because
            // it is created on demand.
            if (lstFileToDownloadBean != null 
                && Downloader != null
                && lstFileToDownloadBean.Count > 0 )
            {
                ClearDisconnectedList();
                int index = 0 ;
                doingdownload = true;
                logger.Info("****The FileDownloaderProcess Start begin-->Bean Count: "+ lstFileToDownloadBean.Count);
                for (int i = 0; i < lstFileToDownloadBean.Count; i++)
                {
                    // index remembers the current file so that a pause mid-file can restart that
                    // same file.
                    index = i;
                    Telrevex.FileDownloader.FileToDownloadBean bean = lstFileToDownloadBean[i] as FileToDownloadBean;
                    if (bean != null)
                    {
                        logger.Info("FileDownloaderProcess Start download : "+bean.LocalPath+" Size:"+bean.Size);

                        if (!needCheckCRC)
                            bean.CRC = string.Empty;
                        // This is a pause requested before the file starts. Start marks itself
                        // idle, releases the Pause caller, then blocks until a resume or cancel
                        // sets waitEvent.
                        if (paused) //For GUI to pause
                        {
                            logger.Info("****************************** Pause: ");
                            doingdownload = false;
                            returnEvent.Set();
                            waitEvent.WaitOne();
                            doingdownload = true;
                            logger.Info("******************************Continue: ");	
                        }
                        // The flag is checked right after waking, so a cancel issued during a
                        // pause returns here before any further download.
                        if (cancelled) //For GUI to cancel
                        {
                            returnEvent.Set();
                            return;
                        }
                        try
                        {
                            returnEvent.Set();

                            // For a file from a repository already marked unreachable, its log and
                            // temp files are deleted. Its size is then reported through the same
                            // callback a download would use.
                            if (IsDisconnected(bean.RepositoryLocation))
                            {
                                FileDownloadInfo fileInfo = new FileDownloadInfo(bean);
                                fileInfo.DeleteLogAndTempFiles();
                                this.downDelegate(bean.Size);
                            }
                            else
                                Downloader.Download(bean, downDelegate);

                            returnEvent.Set();
                        }
                        catch (Exception ex)
                        {
                            // A ConnectException marks the repository as disconnected, and any
                            // other exception is only logged. Either way the loop goes on with the
                            // next file.
                            if (ex is ConnectException)
                            {
                                logger.Info("The Repository can not reach: "+bean.RepositoryLocation, ex);
                                AddDisconnectedInList(bean.RepositoryLocation);
                            }
                            else
                                logger.Info("Something unexcepted happen in FileDownloaderProcess::Start()", ex);
                        }

                        // Here Pause stopped the downloader mid-file. After the resume, i is set
                        // to index - 1 so that the loop's increment returns to the same file. For
                        // example, index 4 gives i = 3, then i++ gives 4.
                        if (paused) //For GUI to pause
                        {
                            logger.Info("***************************** Pause: ");
                            doingdownload = false;
                            returnEvent.Set();
                            waitEvent.WaitOne();
                            doingdownload = true;
                            logger.Info("***************************** Continue: ");

                            //redownload the same file again
                            i = index-1;
                            returnEvent.Set();
                        }
                    }
                    else
                        logger.Info("*************************bean is null: "+i);

                    if (cancelled) //For GUI to cancel
                    {
                        returnEvent.Set();
                        return;
                    }
				
                }
                // The final signal releases any Pause caller still waiting on returnEvent.
                doingdownload = false;
                returnEvent.Set();
                logger.Info("The FileDownloaderProcess Start End:  "+ index);
            }
        }

        /// <summary>
        /// Signal PostProcess. 
        /// </summary>
        public override void PostProcess()
        {
            // The response is the request unchanged, whichever files actually downloaded.
            session.UpdateResponse = session.UpdateRequest;
        }
        #endregion

        /// <summary>
        /// Pause or Resume Download
        /// </summary>
        /// <param name="bPause">
        /// true - Pause 
        /// false - Resume
        /// </param>
        public override bool Pause(bool bPause)
        {
            // Returns true only when the pause or resume was acted on.
            bool ret = false;
            if (bPause)
            {
                // A signal left from before the pause does not count.
                returnEvent.Reset();
                // A pause applies only while Start is transferring. The caller blocks until Start
                // reaches its pause checkpoint and signals returnEvent.
                if (doingdownload)
                {
                    HttpDownloader.Instance.Pause();
                    this.paused = true;
                    this.Downloader.Stop(); 
                    returnEvent.WaitOne();
                    ret = true;
                }
            }
            else
            {
                // A resume applies only while Start is parked. It releases waitEvent, then waits
                // for Start to signal that it has moved on.
                if (!doingdownload)
                {
                    HttpDownloader.Instance.Continue();
                    this.paused = false;
                    waitEvent.Set();
                    returnEvent.WaitOne();
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Cancel downloading
        /// </summary>
        public override void Cancel()
        {
            
            // When paused, Start is blocked on waitEvent. The statuses are saved first, and
            // cancelled is set before waitEvent is released, so Start sees the flag on waking and
            // returns. When not paused, stopping the downloader lets Start reach its next cancel
            // check.
            if (paused)
            {
                this.SaveDownloadingStatus();
                this.cancelled = true;
                this.paused = false;
                HttpDownloader.Instance.Continue();
                this.Downloader.Stop(); 
                waitEvent.Set();                
            }
            else
            {
                this.cancelled = true;
                this.Downloader.Stop();
            }

        }

        /// <summary>
        /// Access to the instance of the downloader
        /// </summary>
        protected IGeneralDownloader Downloader
        {
            get
            {
                if (idownloader == null)
                    this.idownloader = new GeneralDownloader();

                return this.idownloader;
            }
        }

        /// <summary>
        /// To sum the total amount of bytes to download
        /// </summary>
        /// <param name="beans">
        /// The list of beans with the files to download
        /// </param>
        /// <returns>
        /// Return the total bytes evaluated
        /// </returns>
        private long CalcTotalSize(IList beans)
        {
            // Only positive sizes are added, so a file whose size is unknown or zero adds nothing.
            // The sum accumulates into the TotalBytes field.
            for (int i = 0; i < beans.Count; i++)
                if (((FileToDownloadBean)beans[i]).Size > 0)
                    this.TotalBytes += ((FileToDownloadBean)beans[i]).Size;

            if (this.TotalBytes > 0)
            {
                if (beans.Count > 0)
                {
                    // Only the drive of the first file is checked. Its path is cut after the
                    // volume separator, so "C:\dl\a.exe" gives "C:". The total has to be strictly
                    // less than the free space there.
                    string downloadPath = ((FileToDownloadBean)beans[0]).LocalPath;
                    string SysDrive = downloadPath.Substring(0, downloadPath.IndexOf("" + Path.VolumeSeparatorChar) + 1);

                    if (TotalBytes >= DiskUtilities.AvailableDiskSpace(SysDrive))
                        throw new NotEnoughDiskSpace("Insufficient disk space");
                }
            }
            return TotalBytes;
        }

        /// <summary>
        /// It gets the list of updates form the Session.
        /// </summary>
        /// <returns>The list of updates</returns>
        public IList GetUpdates()
        {
            ArrayList updates = new ArrayList(20);


            if (session.UpdateRequest != null)
                updates.AddRange(session.UpdateRequest);
        
            updates.TrimToSize();

            // The list holds the session's own Update objects, so this resets their statuses in
            // place. An update left as INSTALL_PAUSE_CANCEL by SaveDownloadingStatus goes back to
            // PICK_LIST.
            foreach (Update up in updates)
            {
                if(up.Status == UpdateStatus.INSTALL_PAUSE_CANCEL)
                    up.Status = UpdateStatus.PICK_LIST;
            }
            return updates;
        }

        


        #region Process's Pause operation needed functions

        /// <summary>
        /// Clears the cancelled and paused flags and resets the wait event.
        /// </summary>
        private void ReSetEvent()
        {
            this.cancelled = false;
            this.paused = false;
            waitEvent.Reset();
        }

        private void ClearDisconnectedList()
        {
            repositoryList.Clear();
        }

        /// <summary>
        /// A repository is added only once, and the comparison ignores case.
        /// </summary>
        private void AddDisconnectedInList(string repository)
        {
            if ( !IsDisconnected(repository) )
                repositoryList.Add(repository);
        }

        private bool IsDisconnected(string repository)
        {
            bool disconnected = false;
            string tmpRepositoryLocation = repository.ToLower();
            foreach (string str in repositoryList)
            {
                if (tmpRepositoryLocation.Equals(str.ToLower()))
                {
                    disconnected = true;
                    break;
                }
            }
            return disconnected;
        }

        /// <summary>
        /// DownloadedSize is the cumulative count for the current file. A larger value adds the
        /// difference: a last value of 1000 and a new one of 1500 add 500. A negative value, sent
        /// on a retry, lowers both totals by that amount. A smaller non-negative value, as at the
        /// start of a new file, only resets the last value to 0, so that first report adds nothing.
        /// Reports are ignored after a cancel.
        /// </summary>
        private void OnDownload(long DownloadedSize)
        {
            if(cancelled)
                return;

            if (DownloadedSize >= LastDownloadedBytes)
            {
                DownloadedBytes += DownloadedSize - LastDownloadedBytes;
                LastDownloadedBytes = DownloadedSize;
                if (downDelegate4GUI != null)
                    downDelegate4GUI(DownloadedBytes);
            }
            else if (DownloadedSize < 0)  //This happens when download fail then retry.
            {
                DownloadedBytes += DownloadedSize;
                LastDownloadedBytes += DownloadedSize;
                if (downDelegate4GUI != null)
                    downDelegate4GUI(DownloadedBytes);
            }
            else
                LastDownloadedBytes = 0;
        }

        /// <summary>
        /// Runs only when a GUI callback was given. It marks every requested update
        /// INSTALL_PAUSE_CANCEL in the DataBase, and the next GetUpdates turns that status back
        /// into PICK_LIST.
        /// </summary>
        public void SaveDownloadingStatus()
        {
            if (downDelegate4GUI != null)
            {
                DataBase db = DataBase.Instance;
                foreach (Update update in session.UpdateRequest)
                {
                    db.ChangeStatus(update, UpdateStatus.INSTALL_PAUSE_CANCEL);
                }
            }
        }
        #endregion
    }
}
