/*
 * Installs the session's requested updates one at a time and records each outcome in the database
 * and the persistent log. PreProcess orders the request through OrderOfInstallProcessor and marks
 * every update pending or failed. Start first marks updates whose installer files are missing or
 * fail their CRC check, then installs the rest in order, checking dependencies and co-requisites
 * before each one. When a reboot or shutdown package has updates after it, those updates are saved
 * as INSTALL_AFTER_REBOOT and a Run entry is written to resume after restart; failures remove that
 * entry. PostProcess reports the original request, with entries still at PICK_LIST turned into
 * INSTALL_FAILED.
 */
using System;
using System.Collections;
using Rendavan.Beans;
using Rendavan.Environment;
using Rendavan.Util;
using Rendavan.Coreq;
using Rendavan.GenericPackageInstaller;

using Rendavan.CommandLine;
using Rendavan.Sdk.Event;
using Rendavan.Egather;
using Rendavan.Gur;

using System.Windows.Forms;
using System.IO;

using System.Diagnostics;


namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Summary description for PackageInstallerProcess.
    /// </summary>
    public class PackageInstallerProcess : AbstractProcess
    {
        /// <summary>
        /// Windows runs each value under this Run key at logon; WriteInRegistry and CleanRegistry
        /// add and delete the MiniContinueAfterReboot value here.
        /// </summary>
        private static readonly string RUN_KEY = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\";
        private static readonly string MINI_CONTINUE_AFTER_REBOOT = "MiniContinueAfterReboot";
        private static readonly string MINITVSU = "ThinInstaller.exe";
        private static readonly string MINITVSULauncher = "ThinInstallerLauncher.exe";

        /// <summary>
        /// Argument fragments joined into the command stored under the Run key; their leading and
        /// trailing spaces separate the arguments.
        /// </summary>
        private static readonly string CONTINUE_INSTALL = " CONTINUEINSTALL ";
        private static readonly string SHOWGUI = " /SHOWGUI";
        private static readonly string REPOSITORY = " -repository ";
        private const string LOG = " -log ";

        /// <summary>
        /// Constant false passed to GUR2.EvaluateDependencies in CheckDependencies.
        /// </summary>
        private const bool FILE_DO_NOT_EXIST = false;

        /// <summary>
        /// Grows in fixed steps of 2: three in PreProcess, one in Start and one in
        /// InstallNewUpdates, so it stands at 10 when the first install begins.
        /// </summary>
        private int progressBeforeInstalling = 0;

        /// <summary>
        /// Read only at the top of each install loop pass, so a cancel takes effect before the next
        /// update, not during the current one.
        /// </summary>
        private bool CANCELED = false;

        /// <summary>
        /// Updates in install order from OrderOfInstallProcessor; stays null when the session has
        /// no request, and Start then installs nothing.
        /// </summary>
        private ArrayList InstallUpdates = null;

        /// <summary>
        /// Counts the visible (not hidden) updates the loop has reached, so it is 1 while the first
        /// visible update is being handled; it feeds both the event's counter and the progress sum.
        /// </summary>
        private int totalInstall = 0;
        private DataBase database = null;
        private string currentUpdateName = null;


        private string groupProcessName = "InstallerGroup";
        private string ProcessName = "PackageInstallerProcess";

        private Util.Log.RendavanLogger logger = Util.Log.RendavanLogger.Instance;
        private Util.Log.PersistentLogger persistLogger = Util.Log.PersistentLogger.Instance;
        /// <summary>
        /// Installer of the update being handled, read by the progress getter; reset to null in the
        /// install's finally block.
        /// </summary>
        private GenericPackageInstaller.GenericPackageInstaller currentInstaller = null;

        /// <summary>
        /// Snapshot of the request taken before reordering; PostProcess builds the response from
        /// it, so the response keeps the request order.
        /// </summary>
        private Rendavan.Beans.Update[] tempUpds = null;

        public PackageInstallerProcess()
        {
        }
        /// <summary>
        /// Sums three parts: the fixed steps, 80 points spread over the updates already passed, and
        /// the current installer's progress divided by the update count. For 4 updates, fixed steps
        /// at 10, totalInstall at 2 and the installer at 50, the result is 50/4 = 12, plus
        /// (2-1)*80/4 = 20, plus 10, which gives 42. totalInstall counts only visible updates while
        /// the divisor counts all of them.
        /// </summary>
        public override Sdk.Event.IEvent progress
        {
            get
            {
                InstallProcessEvent installProcessEvent = new InstallProcessEvent();
                installProcessEvent.CurrentDescriptionInstalling = currentUpdateName;
                installProcessEvent.CurrentUpdateInstalled = this.totalInstall;
                installProcessEvent.TotalUpdatesToInstall = CountUpdateToShow(InstallUpdates);
                installProcessEvent.ProcessName = ProcessName;
                installProcessEvent.GroupProcessName = groupProcessName;

                int installerProgress = ( currentInstaller == null ) ? 0 : currentInstaller.Progress;

                if (InstallUpdates != null && InstallUpdates.Count > 0)
                {
                    int progressOneUpdate = installerProgress / InstallUpdates.Count;
                    int progressAllUpdates = (this.totalInstall == 0)? 0 : (int) ((this.totalInstall - 1) * 80d / InstallUpdates.Count);
                    installProcessEvent.Progress = progressOneUpdate + progressAllUpdates + progressBeforeInstalling;
                }
                else
                    installProcessEvent.Progress = progressBeforeInstalling;

                Console.WriteLine ("+++++++++++++++++++++Progress: " + installProcessEvent.Progress);

                return installProcessEvent;
            }

        }
        public override string GroupProcessName
        {
            get
            {
                return groupProcessName;
            }
        }
        public override string processName
        {
            get
            {
                return this.ProcessName;
            }
        }
        /// <summary>
        /// Must run before Start: it sets the database used by every status write and builds
        /// InstallUpdates.
        /// </summary>
        public override void PreProcess()
        {
            database = DataBase.Instance;
            progressBeforeInstalling += 2;
            if (session.UpdateRequest != null)
            {
                InstallUpdates = new System.Collections.ArrayList(session.UpdateRequest);
                
                // Taken in request order, before OrderOfInstallProcessor reorders the list.
                tempUpds = InstallUpdates.ToArray(typeof(Rendavan.Beans.Update)) as Rendavan.Beans.Update[];

                OrderOfInstallProcessor coreqProcessor = new Rendavan.Coreq.OrderOfInstallProcessor();

                // InstallUpdates is replaced by the processor's result, which sets the order Start
                // installs in.
                Update[] tempPackagesUpdate = coreqProcessor.ProcessUpdates(InstallUpdates.ToArray(typeof(Rendavan.Beans.Update)) as Rendavan.Beans.Update[]);
                InstallUpdates = new System.Collections.ArrayList(tempPackagesUpdate); 
            }
            else
                logger.Logger.Log( Telrevex.Util.Log.Level.Info, "No updates to install");


            progressBeforeInstalling += 2;
            // Writes a database status for every listed update: INSTALL_FAILED entries keep that
            // status and get a new install date, and the rest become INSTALL_PENDING.
            this.ChangePendingStatus();

            progressBeforeInstalling += 2;
        }
        /// <summary>
        /// Only in-memory statuses change here; nothing is written to the database. A null snapshot
        /// gives an empty response.
        /// </summary>
        public override void PostProcess()
        {
        	
			ArrayList ary = new ArrayList();

			
			if(tempUpds!= null)
			{
				if(tempUpds.Length > 0)
				{
					
					//Change following updates to install failed
					foreach (Rendavan.Beans.Update tempUpd in tempUpds)
					{
						// Entries still at PICK_LIST are reported as INSTALL_FAILED.
						if (tempUpd.Status == Beans.UpdateStatus.PICK_LIST)
							tempUpd.Status = Rendavan.Beans.UpdateStatus.INSTALL_FAILED;

					}
				}
				
				ary.AddRange(tempUpds);
			}

			session.UpdateResponse = ary;
			
        }
        /// <summary>
        /// Updates with missing or corrupt installer files are marked failed first, so the install
        /// loop skips them.
        /// </summary>
        public override void Start()
        {
            progressBeforeInstalling += 2;
            ChangeInstallFailedUpdates(InstallUpdates);
            if (InstallUpdates != null)
                InstallNewUpdates();
        }


        /// <summary>
        /// PRELOAD updates skip the file check. For the others, the first installer file that is
        /// missing or fails its CRC check marks the update INSTALL_FAILED in memory and in the
        /// database and sets the ERROR_INSTALL return code. The update's remaining files are then
        /// not checked.
        /// </summary>
        private void ChangeInstallFailedUpdates(ArrayList list)
        {
            if (list != null)
            {
                foreach (Update update in list)
                {
                    if (update.RepositoryType == RepositoryTypes.PRELOAD)
                        continue;

                    foreach (Telrevex.FileDownloader.FileToDownloadBean fileToDownloadBean in update.GetInstallerFiles())
                    {
                        if ( !Telrevex.Util.IOUtilities.IsFileExist( fileToDownloadBean.LocalPath ) || !StringUtil.CheckFileCRC(fileToDownloadBean.LocalPath, fileToDownloadBean.CRC))
                        {
                            CommandLineParameters.AppReturnCode = (int)CommandLineParameters.ReturnCode.ERROR_INSTALL;
                            update.Status = UpdateStatus.INSTALL_FAILED;
                            update.InstallDate = DateTime.Now.Ticks;
                            database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
                            logger.Logger.Log(Telrevex.Util.Log.Level.Info, string.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", update.Title, update.LocalPath));
                            break;
                        }

                    }
                }
            }
        }
        public override void Cancel()
        {
            this.CANCELED = true;
        }

        /// <summary>
        /// Marks every update from index first to the end of the list as INSTALL_AFTER_REBOOT in
        /// the database; with 5 updates and first = 2, indexes 2, 3 and 4 are marked.
        /// </summary>
        private void SaveStatus(int first)
        {
            logger.Info("Saving status of the updates for the reboot");
            DataBase db = DataBase.Instance;
            // Marks the updates after the one that asks for the reboot.
            for (int i = first; i < InstallUpdates.Count; i++)
            {
                Update update = (Update)InstallUpdates[i];
                database.ChangeStatus(update, UpdateStatus.INSTALL_AFTER_REBOOT);
            }
        }
        /// <summary>
        /// Adds the Run entry that restarts the launcher after a reboot. The stored command has the
        /// form "&lt;appdir&gt;ThinInstallerLauncher.exe" CONTINUEINSTALL "&lt;repository&gt;" -log
        /// "&lt;logfile&gt;", with /SHOWGUI after the repository when the package came from the
        /// user.
        /// </summary>
        private void WriteInRegistry()
        {
            System.Environment.CurrentDirectory = InfoUtilities.ApplicationDirectory;

            logger.Info("Writing in the registry the key necessary for start ConinueAfterReboot module");
            int result;
            string repositoryPath = InfoUtilities.SearchRepository;
            // The trailing backslash is dropped because it would sit right before the closing
            // quote, and Windows command-line parsing reads a backslash followed by a quote as an
            // escaped quote.
            if (repositoryPath.EndsWith("\\"))
                repositoryPath = repositoryPath.Remove(repositoryPath.Length - 1, 1);
            // Redirection is disabled only around the registry call and enabled again right after
            // it.
            if (InfoUtilities.IsAppCDPath)
                RegistryUtil.DisableRedirection();
            if (EnvironmentManager.PackageFromUser)
            {
                result = RegistryUtil.ExecuteRegistryOperation(
                    "/add /path " +
                    RUN_KEY +
                    " /key " +
                    MINI_CONTINUE_AFTER_REBOOT +
                    @" /value " + '\"' + InfoUtilities.ApplicationDirectory + MINITVSULauncher + '\"' + CONTINUE_INSTALL + '\"' + repositoryPath + '\"' + SHOWGUI +
                    LOG + '\"' + Path.Combine(InfoUtilities.LogDirectory, InfoUtilities.LogName) + '\"' +
                    " /type sz");
            }
            else
            {
                result = RegistryUtil.ExecuteRegistryOperation(
                    "/add /path " +
                    RUN_KEY +
                    " /key " +
                    MINI_CONTINUE_AFTER_REBOOT +
                    @" /value " + '\"' + InfoUtilities.ApplicationDirectory + MINITVSULauncher + '\"' + CONTINUE_INSTALL + '\"' + repositoryPath + '\"' +
                    LOG +
                    '\"' + Path.Combine(InfoUtilities.LogDirectory, InfoUtilities.LogName) + '\"' +
                    " /type sz");
            }
           
            if (InfoUtilities.IsAppCDPath)
                RegistryUtil.EnableRedirection();
        }
        /// <summary>
        /// Deletes the MiniContinueAfterReboot value from the Run key so no resume starts at the
        /// next logon; InstallFailed and the co-requisite failure path call it.
        /// </summary>
        private void CleanRegistry()
        {
            System.Environment.CurrentDirectory = InfoUtilities.ApplicationDirectory;
            
            logger.Info("Cleaning the registry");
            if (InfoUtilities.IsAppCDPath)
                RegistryUtil.DisableRedirection();
            int result = RegistryUtil.ExecuteRegistryOperation(
                "/delete /path " +
                RUN_KEY +
                " /key " +
                MINI_CONTINUE_AFTER_REBOOT +
                @" /value " + '\"' + InfoUtilities.ApplicationDirectory + MINITVSU + '\"' + CONTINUE_INSTALL +
                " /type sz");
            if (InfoUtilities.IsAppCDPath)
                RegistryUtil.EnableRedirection();
        }
        private void ChangePendingStatus()
        {
            if (InstallUpdates != null)
            {
                foreach (Update update in InstallUpdates)
                {
                    if (update.Status == UpdateStatus.INSTALL_FAILED)
                    {
                        database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
                        update.InstallDate = DateTime.Now.Ticks;
                        database.ChangeInstallDate(update);

                    }
                    else
                        database.ChangeStatus(update, UpdateStatus.INSTALL_PENDING);
                }
            }
        }
        /// <summary>
        /// Evaluates the update's dependencies with the working directory and ExternalFilePath
        /// pointing at the update's local folder; Egather data is invalidated first so it is
        /// gathered again for this update. Any exception counts as not applicable. The working
        /// directory is restored in finally, but ExternalFilePath keeps the update's path.
        /// </summary>
        private bool CheckDependencies(Update update)
        {
            string oldCurrentDirectory = System.Environment.CurrentDirectory;
            try
            {
                System.Environment.CurrentDirectory = update.LocalPath;
                InfoUtilities.ExternalFilePath = update.LocalPath;
                EgatherManager.InvalidateEgather();

                GUR2 gur = new GUR2();
				gur.SetXmlDescriptor(update);
				gur.EGatherParser = EgatherManager.Egather;
              
				if (gur.EvaluateDependencies(FILE_DO_NOT_EXIST))
				{
					logger.Logger.Log( Telrevex.Util.Log.Level.Info, "Update " + update.Id + " is applicable." );                    
					return true;
				}
                                
            }
            catch (Exception ex)
            {
                logger.Logger.Log( Telrevex.Util.Log.Level.Info, "Update " + update.Id + " is NOT applicable. Error->" + ex.Message );
            }
            finally
            {
                System.Environment.CurrentDirectory = oldCurrentDirectory;
            }
            return false;
        }


        /// <summary>
        /// Recurses through nested coreq lists and returns true on the first download or install
        /// failure at any depth.
        /// </summary>
        // The updates whose co-requisites CoreqInstallFailed is walking, so that co-requisites
        // that list each other are not walked again.
        private ArrayList checkingCoreqs = new ArrayList();

        /// <summary>
        /// Checks each update's own status before its co-requisites, so a failed entry is found
        /// even when it is already on the walk list. Each entry is removed from checkingCoreqs when
        /// its recursion returns, so the list is empty again after the top call. If the list holds
        /// B, B lists A and A lists B, the walk visits B, then A, then finds B on the list and does
        /// not walk it again.
        /// </summary>
        private bool CoreqInstallFailed(Rendavan.Beans.Update[] up)
        {
            bool result = false;
            if (up != null)
            {
                for (int i = 0; i < up.Length; i++)
                {
                    if(up[i].Status == Rendavan.Beans.UpdateStatus.DOWNLOAD_FAILED || up[i].Status == Rendavan.Beans.UpdateStatus.INSTALL_FAILED)
                        return true;

                    if (up[i].Detector.CoreqUpdates != null && checkingCoreqs.IndexOf(up[i]) < 0)
                    {
                        checkingCoreqs.Add(up[i]);
                        result = CoreqInstallFailed(up[i].Detector.CoreqUpdates);
                        checkingCoreqs.Remove(up[i]);
                        if (result)
                            return true;
                    }
                        

                }
            }

            return result;
        }

        /// <summary>
        /// Records a failed install. It removes the continuation, so no resume happens after a
        /// reboot.
        /// </summary>
        private void InstallFailed(Update update)
        {
            // Cleared so the failed install leaves no reboot request set.
            EnvironmentManager.BNeedReboot = false;
            this.CleanRegistry();
            CommandLineParameters.AppReturnCode = (int)CommandLineParameters.ReturnCode.ERROR_INSTALL;
            database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
            database.ChangeInstallDate(update);
            persistLogger.LogUpdate(update, false);
        }

        /// <summary>
        /// Walks InstallUpdates in order. An update that has already failed is skipped. One whose
        /// dependencies or co-requisites do not hold is marked failed. Any other update is
        /// installed, and a successful reboot or shutdown package ends the loop. The working
        /// directory starts at the application folder and is restored after each install attempt.
        /// </summary>
        private void InstallNewUpdates()
        {
            totalInstall = 0;
            progressBeforeInstalling += 2;

            System.Environment.CurrentDirectory = InfoUtilities.ApplicationDirectory;
            for (int i = 0; i < InstallUpdates.Count; i++)
            {
                Update update = (Update)InstallUpdates[i];
                // Failed earlier, for example in the file check; it is only logged and is not
                // counted in totalInstall.
                if (update != null && update.Status == UpdateStatus.INSTALL_FAILED)
                {
                    this.persistLogger.LogUpdate(update, false);
                    continue;
                }

                // On cancel, this update and every later one get INSTALL_FAILED and a new install
                // date in the database, and then the loop ends.
                if (CANCELED)
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.Info, "Canceling the intallation process ...");
                    for(; i < InstallUpdates.Count ; i++)
                    {
                        Update cancelUpdate = InstallUpdates[i] as Update;
                        if (cancelUpdate != null)
                        {
                            cancelUpdate.InstallDate = DateTime.Now.Ticks;
                            database.ChangeStatus(cancelUpdate, UpdateStatus.INSTALL_FAILED);
                            database.ChangeInstallDate(cancelUpdate);
                        }
                    }

                    EgatherManager.InvalidateEgather();
                    break;
                }

                Update update1 = (Update)InstallUpdates[i];
                // Hidden updates are still installed but are not counted or named in the progress
                // event.
                if (!update1.Package.Hide)
                {
                    totalInstall++;
                    currentUpdateName = update1.Title ;
                }
                else
                    currentUpdateName = "";
                
                update1.InstallDate = DateTime.Now.Ticks;

                // Given to the progress getter as soon as it is chosen, before the dependency
                // check.
                GenericPackageInstaller.GenericPackageInstaller installer = GenericPackageInstaller.GenericPackageInstallerFactory.GetInstaller(update1);
                currentInstaller = installer;
                
                // A not-applicable update is marked failed but, unlike InstallFailed, leaves the
                // Run entry and the return code as they are.
                if (!CheckDependencies(update1))
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Update " + update1.Id + " is not applicable");
                    this.database.ChangeStatus(update1, Rendavan.Beans.UpdateStatus.INSTALL_FAILED);
                    this.persistLogger.LogUpdate(update1, false);
                }
                else
                {
                    // A reboot or shutdown package with updates after it saves those updates as
                    // INSTALL_AFTER_REBOOT and writes the Run entry before it installs. With 3
                    // updates and this one at index 1, SaveStatus(2) marks only the last one. When
                    // this is the last update, nothing needs resuming, so nothing is written.
                    if (update1.Package.Reboot != null)
                        if ((update1.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.RebootForced) ||
                            (update1.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.Shutdown))
                            if (i + 1 < InstallUpdates.Count)
                            {
                                logger.Logger.Log(Telrevex.Util.Log.Level.Info, string.Format("********The package has reboot type forced or shutdown********"));
                                SaveStatus(i + 1);
                                WriteInRegistry();
                            }

                    // Saved so finally can restore the working directory after each attempt.
                    string path = System.Environment.CurrentDirectory;
                    try
                    {
                        InfoUtilities.ExternalFilePath = update1.LocalPath;
                        // PRELOAD updates run from their ServerURL, others from the downloaded
                        // local folder.
                        if (update1.RepositoryType == RepositoryTypes.PRELOAD)
                            System.Environment.CurrentDirectory = update1.ServerURL;
                        else
                            System.Environment.CurrentDirectory = update1.LocalPath;

                        /* If the package has coreq packages which were not installed (because of some error), then 
                         * the package installation should be skipped (because one of the preconditions is not satisfied)
                         * and INSTALL_FAILED state should be set for this package
                         */
                        if (update1.Detector.CoreqUpdates != null)
                        {
                            if (CoreqInstallFailed(update1.Detector.CoreqUpdates))
                            {
                                // A co-requisite failure also removes any Run entry written above;
                                // continue still runs the finally block.
                                this.CleanRegistry();
                                database.ChangeStatus(update1, Rendavan.Beans.UpdateStatus.INSTALL_FAILED);
                                this.persistLogger.LogUpdate(update1, false);
                                database.ChangeInstallDate(update1);
                                logger.Logger.Log(Telrevex.Util.Log.Level.Info, string.Format("Because coreq update installation failed, Update {0} installation failed", update1.Title));
                                continue;
                            }

                        }
                       
                        EnvironmentManager.BNeedReboot = false;
                        if (installer.InstallUpdate())
                        {
                            database.ChangeStatus(update1, UpdateStatus.INSTALL_SUCCESSFUL);
                            database.ChangeInstallDate(update1);
                            //Mark the Rebooted packages
                            if(update1.LocalPath.StartsWith(Path.GetTempPath()))
                            {
                            	try
                            	{
                                    if (!File.Exists(update1.LocalPath + "\\" + update1.Id + ".ThinInstaller.mark"))
                                    {
                                        System.IO.FileInfo file = new System.IO.FileInfo(update1.LocalPath + "\\" + update1.Id + ".ThinInstaller.mark");
                                        FileStream fs = file.Create();
                                        fs.Close();
                                    }
                            	}
                            	catch
                            	{}
                            }
                            logger.Logger.Log(Telrevex.Util.Log.Level.Info, string.Format("Update {0} was installed successfully", update1.Title));
                            persistLogger.LogUpdate(update1, true);

                            // The later updates stay INSTALL_AFTER_REBOOT in the database, and the
                            // Run entry stays in place for the resume.
                            if (update1.Package.Reboot != null)
                                if ((update1.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.RebootForced) ||
                                    (update1.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.Shutdown)
                                )    
                                {
                                //when install a package that have the reboot one terminated, the rendavan must terminated the
                                //installation to prevent install another package upper incorrectly.
                                break;
                                }
                        }
                        else
                        {
                            logger.Logger.Log(Telrevex.Util.Log.Level.Info, string.Format("Update {0} installation failed", update1.Title));
                            InstallFailed(update1);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        logger.Logger.Log(Telrevex.Util.Log.Level.Severe, string.Format("File not found"));
                        InstallFailed(update1);
                    }
                    catch (Exception ex)
                    {
                        logger.Logger.Log(Telrevex.Util.Log.Level.Severe, string.Format("Unknown error ocurred while installing {0}", currentUpdateName), ex);
                        InstallFailed(update1);
                    }
                    finally
                    {
                        // Runs after every install attempt, including the co-requisite skip, so
                        // the next dependency check gathers fresh data.
                        EgatherManager.InvalidateEgather();
                        currentInstaller = null;
                        System.Environment.CurrentDirectory = path;
                    
                    }
                }
            }
        }

        /// <summary>
        /// Number of non-hidden updates; a null list gives 0.
        /// </summary>
        private int CountUpdateToShow(ArrayList updateList)
        {

            int count = 0;
            if( updateList != null)
                foreach (Update up in updateList)
                {
                    if (!(up.Package.Hide))
                        count++;
                }
            return count;

        }


        #region testing
        /// <summary>
        /// Manual check of the registry helpers: writes and removes the Run entry twice in a row.
        /// </summary>
        public static void Main()
        {
            PackageInstallerProcess install = new PackageInstallerProcess();
            install.WriteInRegistry();
            install.CleanRegistry();
            install.WriteInRegistry();
            install.CleanRegistry();
        }
        #endregion
    }

}
