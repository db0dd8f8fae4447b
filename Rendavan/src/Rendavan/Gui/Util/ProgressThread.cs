/*
 * Drives a progress screen while a long SDK task runs, for either a search or an install. The
 * constructor picks InitSearch or InitInstall for startThread. That method starts a reporter
 * thread, which polls the SDK's current task and animates the screen, while startThread itself
 * blocks in the SDK call. It then aborts the reporter through TerminateCurrentThread and picks the
 * next screen through progressscreen.InvokeMethod. Stop and Pause are called from other threads:
 * Stop records nextscreen and requests a cancel through SetThreadStatus, whose rules decide
 * whether the task is cancelled at once or left to finish. The ProgressScreen setter must be
 * called before Start, because both Init methods and both reporters use progressscreen.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Rendavan.Util.Log;
using Rendavan.Sdk.Event;
using Rendavan.Util;
using Rendavan.Gui.FlowScreens;
using Rendavan.Gui.CustomComponents;
using Rendavan.Engine.Process;
using Rendavan.Beans;
using Telrevex.FileDownloader;
using Telrevex.Helpcenter;
using Rendavan.Environment;
using Rendavan.CommandLine;


namespace Rendavan.Gui.Util
{
	public class ProgressThread
	{
        /// <summary>
        /// Only SetThreadStatus moves between these states after construction. While the status is
        /// CriticalProcessRunning, a cancel becomes CancelingCriticalProcess, and the task is left
        /// to finish. While it is SafeClose, a cancel becomes CancelSuccessful and aborts at once.
        /// </summary>
        public enum ThreadStatus { SafeClose, CriticalProcessRunning, CancelingCriticalProcess, CancelSuccessful, ProcessFinishedAlready };
        public enum ProgressType { SEARCH, INSTALL };
        /// <summary>
        /// The search list phase starts the overall bar here, right after the hello phase, which
        /// ends at 0 + ceil(98 * 0.15) = 15.
        /// </summary>
        private const int hellomax = 15;
        /// <summary>
        /// A task progress of this value means the task is done. The value is also the cap for
        /// myProgress and for the overall bar.
        /// </summary>
        private const int taskmax = 99;
        /// <summary>
        /// startThread runs InitSearch or InitInstall. The other three are reporter threads, which
        /// TerminateCurrentThread aborts according to progresstype.
        /// </summary>
        private Thread startThread = null;
        private Thread helloprogressthread = null;
        private Thread listprogressthread = null;
        private Thread installthread = null;

        private GUIController controller = null;
        private ProgressThread.ProgressType progresstype;

        /// <summary>
        /// Read and written by startThread and by the thread that calls Stop. After the
        /// constructor, it is changed only inside SetThreadStatus.
        /// </summary>
        private ThreadStatus threadstatus = ThreadStatus.SafeClose;
        private ProgressScreen progressscreen = null;
        private SystemProperties properties = null;
        private Update[] updatedetails = null;

        private RendavanLogger logger = RendavanLogger.Instance;
        /// <summary>
        /// Ends the reporter loops. Each reporter clears it on entry and sets it once the task
        /// reaches taskmax.
        /// </summary>
        private bool processfinished = true;
        /// <summary>
        /// Set only by Pause. While it is true, step highlighting and overall bar updates are
        /// skipped, but the reporter loops keep running.
        /// </summary>
        private bool pausing = false;
        /// <summary>
        /// Serves only as the lock object in SetThreadStatus.
        /// </summary>
        private String safeclose = "";
        /// <summary>
        /// Set by Stop. The Init methods compare it with "EXIT", "CANCEL" and String.Empty once
        /// their SDK call returns or fails.
        /// </summary>
        private String nextscreen = String.Empty;
        /// <summary>
        /// Index of the step shown as in progress. It is shared by every reporter run and by
        /// InitInstall, so it keeps counting across phases.
        /// </summary>
        private int currentstep = 0;


        /// <summary>
        /// A search starts as CriticalProcessRunning, so a Stop during GetSystemProperties waits
        /// for that call. An install starts as SafeClose until the installer group begins. The
        /// thread is only created here; Start runs it.
        /// </summary>
        public ProgressThread(GUIController c, ProgressType progtype)
        {
            controller = c;
            progresstype = progtype;

            ThreadStart ts = null;
            switch (progresstype) {
                case ProgressType.SEARCH:
                	threadstatus = ThreadStatus.CriticalProcessRunning;
                	ts = new ThreadStart(InitSearch);
                    break;
                case ProgressType.INSTALL:
                    ts = new ThreadStart(InitInstall);
                    break;
            }
            startThread = new Thread(ts);
            startThread.Name = "GUIProgress";
        }

        /// <summary>
        /// Write-only. It must be assigned before Start, since the worker and the reporters use
        /// progressscreen without a null check.
        /// </summary>
        public ProgressScreen ProgressScreen {
            set { progressscreen = value; }
        }


        /******************************
         * Search screen progress logic
         ******************************/
        private void InitSearch()
        {
            // Runs on startThread in two phases. While GetSystemProperties blocks, the hello
            // reporter moves the bar from 0 to 15. Then, unless a cancel arrived, the list
            // reporter moves it from 15 to 99 while GetApplicableUpdates blocks. The updates
            // returned decide which screen comes next.
            logger.Info("GUI -- Reporting progress for the Search");

            ThreadStart ts = new ThreadStart(ReportHelloProgress);
            helloprogressthread = new Thread(ts);
            helloprogressthread.Name = "GUIHelloThread";


            bool showresults = false;
            try {
                // The reporter starts before the blocking call, because it first waits for the SDK
                // to report a running task and then polls it.
                helloprogressthread.Start();
                properties = controller.Sdk.GetSystemProperties();

                // The SafeClose request leaves CancelingCriticalProcess untouched, so a Stop that
                // arrived during GetSystemProperties is caught just below. From here on, a new
                // Stop gives CancelSuccessful and cancels the task at once.
                TerminateCurrentThread();
                SetThreadStatus(ThreadStatus.SafeClose);
                if (this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess)) {
                    if (nextscreen.Equals("EXIT"))
                        controller.ShutdownApplication();
                    else
                        progressscreen.InvokeMethod(controller.BackToMain);
                } else {
                    controller.Model.SystemProperties = properties;
                    showresults = true;
                }
            } catch (Exception e) {
            	// A RestartNeededException only shows its message. It neither marks the step
            	// failed nor returns to the main screen.
            	TerminateCurrentThread();
            	if (!(e is RestartNeededException)) {
	                progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
                	controller.ShowErrorMessage(e);
	                progressscreen.InvokeMethod(controller.BackToMain);
	            } else
	            	controller.ShowErrorMessage(e);
            }


            // showresults is true only when the properties arrived and no cancel was pending.
            if (showresults) {
            	bool excExecuted = false;

                ts = new ThreadStart(ReportSearchProgress);
                listprogressthread = new Thread(ts);
                listprogressthread.Name = "GUISearchThread";

                processfinished = false;
                // The status is CancelSuccessful when Stop ran after the SafeClose request above.
                // Stop has then already aborted the reporters and cancelled the task, so this
                // thread ends without changing screens.
                if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful)) {
	                try {
	                    listprogressthread.Start();
	                    updatedetails = controller.Sdk.GetApplicableUpdates(OnSearchingRepFolder, ShowErrorMessage);
	                    // The ProcessFinishedAlready request does not replace a cancel state.
	                    // SetStepsToDone aborts the reporter before it marks the steps.
	                    SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
	                    SetStepsToDone();
	                } catch (Exception e) {
	                	TerminateCurrentThread();
	                	progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
	                	// When Stop has already cancelled the task, the exception is not shown,
	                	// but the step is still marked failed.
	                	if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
	                    	controller.ShowErrorMessage(e);
	                    excExecuted = true;
	                }
	
			    // With no failure and no cancel, the updates decide the next screen. Otherwise the
			    // main screen follows, unless Stop asked for "EXIT".
			    if (!excExecuted && !this.threadstatus.Equals(ThreadStatus.CancelSuccessful)) {
			    MethodInvoker mi;
				// If nothing applies, or every update is hidden, ShowProgress mode shuts down the
				// SDK and exits with AppReturnCode, and the other mode shows the up-to-date
				// screen.
				if (updatedetails == null || updatedetails.Length == 0|| controller.IfAllUpdatesHidden(updatedetails))
					if (EnvironmentManager.ShowProgress) {
						mi = null;
						controller.Sdk.ShutDownApplication();
						System.Environment.Exit(CommandLineParameters.AppReturnCode);
					} else
						mi = controller.ShowUpToDate;
				else {
					if (EnvironmentManager.ShowProgress) {
						logger.Info("Filtering updates...");
						// Skips the first two command-line entries and filters by the rest. For
						// example, five entries copy entries 2 to 4 into a three-element array.
						CommandLineParameters clp = new CommandLineParameters();
						String[] newCommandLineArgs = new String[System.Environment.GetCommandLineArgs().Length - 2];
						Array.Copy (System.Environment.GetCommandLineArgs(), 2, newCommandLineArgs, 0, System.Environment.GetCommandLineArgs().Length- 2);
						updatedetails = clp.FilterUpdates(updatedetails, newCommandLineArgs);
						if (updatedetails == null || updatedetails.Length == 0  || controller.IfAllUpdatesHidden(updatedetails)) {
							logger.Info("There is no update to install after filtering with severity");
							mi = null;
							controller.Sdk.ShutDownApplication();
							System.Environment.Exit(CommandLineParameters.AppReturnCode);
						}
					}

	                    // When DisplayLicenseNotice(true) returns true, a ShowProgress install
	                    // goes straight to the install screen and anything else goes to the pick
	                    // list. When it returns false, ShowProgress mode exits and the other mode
	                    // returns to main.
	                    if (controller.DisplayLicenseNotice(true)) {
	                        if (EnvironmentManager.ShowProgress && EnvironmentManager.ActionIsInstall) {
	                            controller.Model.UpdatesToInstall = updatedetails;
	                            mi = controller.StartInstallGUI;
	                        } else {
	                            controller.Model.PickListUpdates = updatedetails;
	                            mi = controller.SetPickList;
	                        }
	                    } else {
	                        if (EnvironmentManager.ShowProgress) {
	                            mi = null;
	                            controller.Sdk.ShutDownApplication();
	                            System.Environment.Exit(CommandLineParameters.AppReturnCode);
	                        } else
	                            mi = controller.BackToMain;
	                    }
	                }
	                // Every branch that leaves mi null calls Environment.Exit first, which does
	                // not return, so this line always gets a method to invoke.
	                progressscreen.InvokeMethod(mi);
			    } else if (!nextscreen.Equals("EXIT"))
					    progressscreen.InvokeMethod(controller.BackToMain);
                }
            }
        }

        /// <summary>
        /// Aborts the reporter first, so that it cannot overwrite the DONE images afterwards. It
        /// then sets the overall bar to 99, which the search reporter itself never shows, since it
        /// stops at 97.
        /// </summary>
        private void SetStepsToDone() {
            TerminateCurrentThread();
            // Marking runs from the current step up to index 1 (the last search step) or to the
            // current step, when that is install step 2.
            for (int i=this.currentstep; i<=Math.Max(this.currentstep, 1); i++) {
                progressscreen.SetBoldStep(i, false);
                progressscreen.SetStepImage(i, Step.StepImage.DONE);
            }
            progressscreen.OverallProgress = taskmax;
        }
        /// <summary>
        /// From 0 with factor 0.15: myProgress up to 98 gives 0 + ceil(14.7) = 15 at most.
        /// </summary>
        private void ReportHelloProgress() { ReportProgress(0, 0.15F); }
        /// <summary>
        /// From 15 with factor 0.85, so task progress maps onto the rest of the bar, up to 99.
        /// </summary>
        private void ReportSearchProgress() { ReportProgress(hellomax, 0.85F); }

        /// <summary>
        /// Does nothing while paused, so a step is not highlighted during a pause.
        /// </summary>
        private void GotoStep(int step) {
            if (!this.pausing) {
                progressscreen.SetBoldStep(step, true);
                progressscreen.SetStepImage(step, Step.StepImage.PROCESSING);
            }
        }

        /// <summary>
        /// Waits for the SDK task to start, then moves myProgress toward the task's total progress
        /// in paced steps: the larger the gap, the larger the step and the shorter the sleep.
        /// Example: current 50 and myProgress 20 give diff 30, so +5 and a 10 ms sleep. A diff of 3
        /// gives +1 and a 600 ms sleep. The loop ends once current reaches taskmax.
        /// </summary>
        private void ReportProgress(int initial, float factor) {
            int currentProgress = initial;
            int myProgress = 0;
            int current = 0;
	        int max = taskmax;			//99;
            int diff = 0;

            processfinished = false;
            String currentGroup = "x";
            TaskEvent te = null;
            progressscreen.OverallProgress = initial;
            // Polls every 20 ms. The task has to be running before getCurrentTaskProgress can be
            // read.
            while (!controller.Sdk.IsTaskRunning())
                Thread.Sleep(20);

            while (!processfinished) {
                if (controller.Sdk.IsTaskRunning()) {
                    te = controller.Sdk.getCurrentTaskProgress();
                    // currentGroup starts as "x", so the first event always counts as a change.
                    // Because currentstep is a field, only the change that moves it from 0 to 1
                    // highlights step 1 and sets the Installing image.
                    if (!currentGroup.Equals(te.Event.GroupProcessName)) {
                        currentGroup = te.Event.GroupProcessName;
                        currentstep++;
                        if (currentstep == 1) {
                            GotoStep(1);
			                progressscreen.ProgressImage = ResourceManager.Installing;
                        }
                    }

		            currentProgress = (int) (initial + (te.Progress * factor));
                    // The search reporter follows the task's total progress, te.Progress, and not
                    // the per-event progress the install reporter uses.
                    current = te.Progress;
                } else {
                    // Once the task has stopped, current is set to max, which ends the loop on
                    // this pass.
                    currentProgress = (int) (initial + (max * factor));
                    current = max;
                }
                logger.Fine("GUI reporting progress \n\t*****MyProgress=" + myProgress + "\n\t*****Current=" + current);
                diff = current - myProgress;
                if (current == max)
                    processfinished = true;
                else if (diff > 20) {
                    myProgress += 5;
                    Thread.Sleep(10);
                }
                else if (diff > 12) {
                    myProgress += 3;
                    Thread.Sleep(50);
                }
                else if (diff > 6) {
                    myProgress += 2;
                    Thread.Sleep(200);
                }
                else if (diff >= 0) {
                    myProgress += 1;
                    Thread.Sleep(600);
                }
                else if (diff < 0) {
                    if (Math.Abs(diff) < 10)
                        myProgress += 1;
                    Thread.Sleep(1500 * Math.Abs(diff));
                }
                // Keeps myProgress at most 98 here.
                if (myProgress > max) myProgress = max - 1;

                // During a download, the sizes go to the screen, and the overall bar is not
                // updated on that pass.
                if (te != null && te.Event.DownloadEvent != null)
                    progressscreen.SetPercentaje(
                        initial + (int) Math.Ceiling(myProgress * factor),
                        Tools.GetByteSize(te.Event.DownloadEvent.BytesDownloaded),
                        Tools.GetByteSize(te.Event.DownloadEvent.TotalBytesToDownload),
                        Tools.GetByteSize(te.Event.DownloadEvent.BytesRemainig));
                else if (!this.pausing) {
		            // Example: initial 15 and myProgress 98 give 15 + ceil(83.3) = 99. That is at
		            // least 98, so 97 is shown; the bar reaches 99 only through SetStepsToDone.
		            int overall = initial + (int) Math.Ceiling(myProgress * factor);
		            progressscreen.OverallProgress = (overall >= max - 1) ? (max - 2): overall;
		        }
            }
        }

        /// <summary>
        /// Callback passed to GetApplicableUpdates. It updates the screen only when a task event
        /// exists and the screen is a SearchProgress. A trimmed name that starts with the help
        /// center constant gets a fixed label. Any other name is shown together with the searching
        /// event's display text, or with null when there is none.
        /// </summary>
        private void OnSearchingRepFolder(String folderName) {
        	TaskEvent te = controller.Sdk.getCurrentTaskProgress();
        	if (te != null) {
               	SearchProgress sp = progressscreen as SearchProgress;
               	if (sp != null)
               		if (folderName != null && folderName.Trim().IndexOf(HelpCenterQuestProcess.EVRITRA_HELP_CENTER) == 0)
               			sp.OnSearchingRepFolder(folderName.Trim(), "Evritra Help Center");
               		else
               			sp.OnSearchingRepFolder(te.Event.SearchingEvent == null ? null : te.Event.SearchingEvent.DisplayText, folderName);
        	}
        }

        /// <summary>
        /// Error callback for GetApplicableUpdates. A null exception is ignored.
        /// </summary>
        public void ShowErrorMessage(Exception e) {
            if (e != null)
                controller.ShowErrorMessage(e);
        }

        /********************************
         * Install screen progress logic
         ********************************/
        private void InitInstall()
        {
            // Runs on startThread. It highlights the next step, fills the bars quickly, then
            // starts the install reporter and blocks in InstallUpdates. The outcome screen depends
            // on threadstatus and nextscreen.
            logger.Info("GUI -- Reporting progress for the Install");
            // currentstep goes from 0 to 1 here. The reporter later forces it to match the
            // download and installer groups.
            currentstep++;
            progressscreen.SetBoldStep(currentstep, true);
            progressscreen.SetStepImage(currentstep, Step.StepImage.PROCESSING);
            // Fifty quick updates with no delay. Percentaje runs 0, 2 and so on up to 98, and the
            // overall bar runs up to 98 / 10 = 9 by integer division.
            for (int i=0; i<100; i+=2) {
                progressscreen.Percentaje = i;
                progressscreen.OverallProgress = i/10;
            }
            
            ThreadStart ts = new ThreadStart(ReportInstallProgress);
            installthread = new Thread(ts);
            installthread.Name = "GUIInstallThread";
            try {
                installthread.Start();
                updatedetails = controller.Sdk.InstallUpdates(controller.Model.UpdatesToInstall, OnDownload);
                TerminateCurrentThread();
                // A Stop during the installer group leaves CancelingCriticalProcess in place.
                // "EXIT" then shuts down, and anything else still shows the results, because the
                // install ran to completion.
                SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
                if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess)) {
                    if (nextscreen.Equals("EXIT"))
                        controller.ShutdownApplication();
                    else {
                        controller.Model.InstallationSummary = Tools.ParseResults(updatedetails);
                        ShowResults();
                    }
                }
                else if (nextscreen.Equals("CANCEL"))
                    progressscreen.InvokeMethod(controller.BackToMain);
		        else if (nextscreen.Equals(String.Empty)) {
	                controller.Model.InstallationSummary = Tools.ParseResults(updatedetails);
		            ShowResults();
		        }
            } catch (Exception e) {
                // An "EXIT" request either shuts down, during a critical process, or leaves the
                // screen as it is.
                if (!nextscreen.Equals("EXIT")) {
                	TerminateCurrentThread();
                    progressscreen.SetStepImage(currentstep, Step.StepImage.FAILED);
                    controller.ShowErrorMessage(e);
                    progressscreen.InvokeMethod(controller.BackToMain);
                } else if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess)) {
                	TerminateCurrentThread();
                    controller.ShutdownApplication();
                }
            }
        }

        /// <summary>
        /// From 10 with factor 0.9, so task progress 99 maps to 10 + 89.1 = 99 on the overall bar.
        /// </summary>
        private void ReportInstallProgress() { ReportInstallationProgress(10, 0.90F); }

        /// <summary>
        /// Like ReportProgress, except that the animation follows per-event progress, which
        /// restarts at each group, and the steps come from group names. Reaching the installer
        /// group makes the task critical. step_percent = (int)(99 * 0.9 / 2) = 44, the overall
        /// share of each of the two steps.
        /// </summary>
        private void ReportInstallationProgress(int initial, float factor) {
            int currentProgress = initial;
            int myProgress = 0;
            int current = 0;
	        int max = taskmax;			//99;
            int diff = 0;
            int step_percent = (int) (max * factor / 2);

            processfinished = false;
            String currentGroup = "x";
            TaskEvent te = null;
            progressscreen.OverallProgress = initial;
            while (!controller.Sdk.IsTaskRunning());

            while (!processfinished) {
                if (controller.Sdk.IsTaskRunning()) {
                    te = controller.Sdk.getCurrentTaskProgress();
                    // At each group change, the step counter normally goes up by one, but
                    // DownloaderGroup is forced to step 1 and InstallerGroup to step 2.
                    if (!currentGroup.Equals(te.Event.GroupProcessName)) {
                        progressscreen.Percentaje = 0;
                        currentGroup = te.Event.GroupProcessName;
                        currentstep++;
                        if (currentGroup.Equals("DownloaderGroup") && currentstep != 1)
                            currentstep = 1;
                        else if (currentGroup.Equals("InstallerGroup") && currentstep != 2)
                            currentstep = 2;

                        switch (currentstep) {
                            case 1:
                                progressscreen.ProgressImage = ResourceManager.Downloading;
                                break;
                            case 2:
                                // From here on, a Stop becomes CancelingCriticalProcess, unless a
                                // cancel already succeeded.
                                SetThreadStatus(ThreadStatus.CriticalProcessRunning);
                                progressscreen.ProgressImage = ResourceManager.Installing;
                                break;
                        }
                        // Restarts the animation for the new group, matching the reset of the
                        // per-event progress.
                        myProgress = 0;
                        progressscreen.SetBoldStep(currentstep, true);
                        progressscreen.SetStepImage(currentstep, Step.StepImage.PROCESSING);
                    }

                    current = te.Event.Progress;
                    // A negative event progress counts as 0.
                    if (current < 0) current = 0;
                } else {
                    currentProgress = (int) (initial + (max *factor));
                    current = max;
                }
                logger.Info("GUI reporting progress \n\t*****MyProgress=" + myProgress + "\n\t*****Current=" + current);
                diff = current - myProgress;
                // The end test uses the task's total progress, while the animation follows the
                // per-event progress that resets for each group. te is still null here if the task
                // stopped before the first IsTaskRunning check of the loop.
                if (te == null || te.Progress == max)
                    processfinished = true;
                else if (diff > 20) {
                    myProgress += 3;
                    Thread.Sleep(10);
                }
                else if (diff > 12) {
                    myProgress += 2;
                    Thread.Sleep(50);
                }
                else if (diff >= 0) {
                    myProgress += 1;
                    Thread.Sleep(1000);
                }
                else if (diff < 0) {
                    myProgress += 1;
                    Thread.Sleep(1000 * Math.Abs(diff));
                }
                if (myProgress > max) myProgress = max -1;
                // With a writable repository, the bar uses 10 + current * 0.9. Without one, each
                // step gets half the bar. Example: step 2 with current 50 gives 10 + 44 + (50 / 2)
                // * 0.9 = 76.5, shown as 76.
                if (InfoUtilities.IsRepositoryWritable)
                    currentProgress = (int) (initial + current*factor);
                else
                    currentProgress = (int) (initial + ((currentstep-1)*step_percent + current/2*factor));

                // A download event sends the percentage and sizes through OnDownload. An install
                // event shows the update being installed and its counters. Any other event only
                // sets Percentaje.
                if (te != null && te.Event.DownloadEvent != null)
                    OnDownload(initial + (int) Math.Ceiling(myProgress * factor),
                               te.Event.DownloadEvent.BytesDownloaded);
                else if (te != null && te.Event.InstallEvent != null) {
                    progressscreen.InstallingUpdate = te.Event.InstallEvent.CurrentDescriptionInstalling;
                    progressscreen.SetInstallNumber(te.Event.InstallEvent.CurrentUpdateInstalled,
                                                    te.Event.InstallEvent.TotalUpdatesToInstall, myProgress);
                }
                else
                    progressscreen.Percentaje = myProgress;

                // Capped at 99 and skipped while paused.
                if (!this.pausing)
                	progressscreen.OverallProgress = (currentProgress > max) ? max : currentProgress;
            }
        }

        /// <summary>
        /// Only an InstallProgress screen is updated, and only while a download event exists and
        /// nothing is paused. The byte counts are read from the current task's download event and
        /// formatted by Tools.GetByteSize.
        /// </summary>
        private void OnDownload(int val, long size) {
        	TaskEvent te = controller.Sdk.getCurrentTaskProgress();
        	if (te != null) {
               	InstallProgress ip = progressscreen as InstallProgress;
               	if (ip != null && te.Event.DownloadEvent != null && !this.pausing)
               		progressscreen.SetPercentaje(
                    			val,
                    			Tools.GetByteSize(te.Event.DownloadEvent.BytesDownloaded),
                    			Tools.GetByteSize(te.Event.DownloadEvent.TotalBytesToDownload),
                    			Tools.GetByteSize(te.Event.DownloadEvent.BytesRemainig));
        	}
        }
        /// <summary>
        /// Callback overload for InstallUpdates. It forwards -1 as the percentage.
        /// </summary>
        private void OnDownload(long size) {OnDownload(-1, size);}


        /// <summary>
        /// Called from startThread after each SDK call, and from Stop on the caller's thread. It
        /// aborts only the reporters of this progresstype that are still alive.
        /// </summary>
        private void TerminateCurrentThread() {
            switch (progresstype) {
                case ProgressType.SEARCH:
                    if (helloprogressthread != null && helloprogressthread.IsAlive) {
                        try {
                            helloprogressthread.Abort();
                        } catch (ThreadAbortException) {}
                    }
                    if (listprogressthread != null && listprogressthread.IsAlive) {
                        try {
                            listprogressthread.Abort();
                        } catch (ThreadAbortException) {}
                    }
                    break;
                case ProgressType.INSTALL:
                    if (installthread != null && installthread.IsAlive) {
                        try {
                            installthread.Abort();
                        } catch (ThreadAbortException) {}
                    }
                    break;
            }
        }

        /// <summary>
        /// Transitions: a cancel turns SafeClose into CancelSuccessful and CriticalProcessRunning
        /// into CancelingCriticalProcess, and leaves other states as they are.
        /// ProcessFinishedAlready is ignored while a cancel state holds. SafeClose does not replace
        /// CancelingCriticalProcess, and CriticalProcessRunning does not replace CancelSuccessful.
        /// </summary>
        private ThreadStatus SetThreadStatus(ThreadStatus status) {
            lock(safeclose) {
                if (status.Equals(ThreadStatus.ProcessFinishedAlready)) {
                    if (!threadstatus.Equals(ThreadStatus.CancelSuccessful) && !threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                        threadstatus = ThreadStatus.ProcessFinishedAlready;
                }
                else if (status.Equals(ThreadStatus.CancelSuccessful)) {
                    if (threadstatus.Equals(ThreadStatus.SafeClose))
                        threadstatus = ThreadStatus.CancelSuccessful;
                    else if (threadstatus.Equals(ThreadStatus.CriticalProcessRunning))
                        threadstatus = ThreadStatus.CancelingCriticalProcess;
                }
                else if (status.Equals(ThreadStatus.SafeClose)) {
                    if (!threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                        threadstatus = ThreadStatus.SafeClose;
                }
                else if (status.Equals(ThreadStatus.CriticalProcessRunning)) {
                    if (!threadstatus.Equals(ThreadStatus.CancelSuccessful))
                        threadstatus = ThreadStatus.CriticalProcessRunning;
                }
            }
            // Read after the lock is released, so a concurrent call may already have changed it.
            return threadstatus;
        }

        /// <summary>
        /// ShowProgress mode marks the steps done and shows the reboot message, unless NoReboot is
        /// set, before switching screens. The other mode switches first and then always shows the
        /// reboot message.
        /// </summary>
        private void ShowResults() {
        	if (EnvironmentManager.ShowProgress) {
            	SetStepsToDone();
                if (!EnvironmentManager.NoReboot)
                	controller.ShowRebootMessage();
                progressscreen.InvokeMethod(controller.ShowResults);
            } else {
                progressscreen.InvokeMethod(controller.ShowResults);
                controller.ShowRebootMessage();
            }
        }

        /*******************
         * Progress methods
         *******************/
        public void Start() { startThread.Start(); }

        /// <summary>
        /// pausing changes only when the SDK accepts the request; otherwise it keeps its old value.
        /// The return value tells whether the SDK accepted.
        /// </summary>
        public bool Pause(bool bPause) {
        	bool res = false; 
        	bool oldValue = pausing;
        	if (controller.Sdk.PauseCurrentTask(bPause)) {
            	lock(this) {
        				pausing = bPause;
    				}
	            logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
    			res = true;
        	} else {
            	lock(this) {
        				pausing = oldValue;
    				}
			}	
			return res;
        }

        public ThreadStatus Stop(String next) {
            logger.Info("Stopping screen progress...");
            // Set before the cancel request, so that startThread sees the target screen as soon as
            // its SDK call returns.
            nextscreen = next;

            // From SafeClose, the cancel takes effect at once: the reporters are aborted and the
            // SDK task is cancelled. During a critical process, only an install task is cancelled,
            // and startThread later acts on nextscreen. From ProcessFinishedAlready, neither
            // happens, and the status returned tells the caller so.
            SetThreadStatus(ThreadStatus.CancelSuccessful);
            if (threadstatus.Equals(ThreadStatus.CancelSuccessful)) {
                logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
                TerminateCurrentThread();
                controller.Sdk.CancelCurrentTask();
            }
            else if (threadstatus.Equals(ThreadStatus.CancelingCriticalProcess)) {
                logger.Info("Critical process is running... waiting until this process finishes...");
                progressscreen.Cancel();
                if (!this.progresstype.Equals(ProgressType.SEARCH)) {
		                logger.Info("Canceling task (SDK)");
                    controller.Sdk.CancelCurrentTask();
                }
                if (next.Equals("EXIT"))
                    progressscreen.SetStepImage(currentstep, Step.StepImage.CLOSING);
                else
                    progressscreen.SetStepImage(currentstep, Step.StepImage.CANCELING);
            }
            return threadstatus;
        }

    }
}
