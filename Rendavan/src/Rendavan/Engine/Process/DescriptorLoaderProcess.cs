/*
 * Loads and checks the descriptor of each requested update, building the list of loaded updates
 * that the session receives as its response. PreProcess takes the session request, Start walks it,
 * and PostProcess hands the result back, so the calls must come in that order. HTTP sources are
 * downloaded to the local path, with a credential prompt on 401 or 407; other sources are read
 * where they are. Each descriptor then gets lower-case file names, a schema picked by its version,
 * validation, and a repository type of LOCAL or PRELOAD before it is added to the response and the
 * DataBase. Cancellation and connection errors abort the whole run; other failures skip only that
 * update.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

using Telrevex.Util;
using Log = Telrevex.Util.Log;
using Telrevex.Web;
using Telrevex.FileDownloader;
using Telrevex.XmlPackageProcessor;

using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.CommandLine;
using Rendavan.Sdk;
using Rendavan.Sdk.Event;

namespace Rendavan.Engine.Process
{
    public class DescriptorLoaderProcess : AbstractProcess
    {
        #region Constants
        /// <summary>
        /// Schema file names, joined to the application directory at validation. Descriptor
        /// versions "200" and "229" share the first one.
        /// </summary>
        private const string SCHEMA229 = "PCDSchema2_29.xsd";
        private const string SCHEMA230 = "PCDSchema2_30.xsd";
        private const string SCHEMA230X = "PCDSchema2_30X.xsd";
        private const string HTTPS = "HTTPS://";
        #endregion

        #region Members
        private RendavanLogger rendavanLogger = RendavanLogger.Instance;
        /// <summary>
        /// Set by Cancel and checked only at the top of each loop pass, so the update already in
        /// progress runs to its end before the cancel takes effect.
        /// </summary>
        private bool cancel = false;

        /// <summary>
        /// The request list taken in PreProcess, which must run before Start iterates it.
        /// </summary>
        private IList updatesList = null;
        /// <summary>
        /// Rebuilt on every Start and holds only the updates that passed every check.
        /// </summary>
        private IList updatesResponse = null;
        /// <summary>
        /// Counts updates begun, not updates loaded. It is raised before the try, so failed updates
        /// still advance the progress value.
        /// </summary>
        private int updateLoad = 0;

        private string groupProcessName = "DownloaderGroup";
        private string ProcessName = "DescriptorLoaderProcess";
        private readonly string SESSION = InfoUtilities.SearchRepository;
        /// <summary>
        /// When set, it is called with each validated descriptor's server URL.
        /// </summary>
        private Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate = null;


        #endregion Members

        public DescriptorLoaderProcess(){}
        public DescriptorLoaderProcess(Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate)
        {
            this.sfolderDelegate = sfDelegate;
        }

        #region IProcess implementation

        /// <summary>
        /// It returns a IEvent with the status Information for the current process.
        /// </summary>
        public override IEvent progress
        {
            get
            {
                CommonProcessEvent processEvent = new CommonProcessEvent();

                processEvent.GroupProcessName = GroupProcessName;
                processEvent.ProcessName = processName;

                // The integer percentage truncates. For example, 3 of 8 updates gives 300 / 8 =
                // 37. While updateLoad is 0 the list count is never used, so an empty list gives 0
                // and not a division by zero.
                if (updatesList != null && updateLoad != 0 )
                    processEvent.Progress = (updateLoad * 100) / updatesList.Count;
                else
                    processEvent.Progress = 0;

                return processEvent;
            }
        }

        /// <summary>
        /// It returns group process name. 
        /// e.g. DownloaderGroup
        /// </summary>
        public override string GroupProcessName
        {
            get
            {
                return groupProcessName;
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
                return ProcessName;
            }
        }

        /// <summary>
        /// Implement the PreProcess function of IProcess. 
        /// </summary>
        public override void PreProcess()
        {
            updatesList = session.UpdateRequest;
        }

        /// <summary>
        /// Implement the PostProcess function of IProcess. This Process has a
        /// group dependency: It means that the Client Process must be have a
        /// valid response on the last PostProcess
        /// </summary>
        public override void PostProcess()
        {
            // Holds null if Start never ran.
            session.UpdateResponse = updatesResponse;
        }

        #endregion

        /// <summary>
        /// Start 
        /// </summary>
        public override  void Start()
        {
            // This placeholder is replaced on every path that reaches the checks below.
            Update pckDescription = new Update();
            DataBase db = DataBase.Instance;


            updatesResponse = new ArrayList();


            foreach (Update up in updatesList)
            {
                if (cancel) 
                {
                    rendavanLogger.Logger.Log(Log.Level.Fine, "The user was cancel the operation");
                    throw new UserCancelException("The user was cancel the operation"); 
                }

                updateLoad ++;
                try
                {   
                    // The test is case-insensitive and only checks the prefix, so both http and
                    // https URLs take the download path.
                    if ( up.ServerURL.ToUpper().StartsWith("HTTP"))
                    {
                        // LocalPath and FileName are joined directly, so LocalPath has to end with
                        // a path separator.
                        string savePath = up.LocalPath + up.FileName;
                        DirectoryInfo dinfo = Directory.GetParent(savePath);
                        // A failure to create the folder or to delete an old copy is caught, and
                        // the code goes on to the download.
                        if ( !dinfo.Exists )
                        {
                            try{dinfo.Create();}
                            catch(Exception ex){}
                        }
                        
                        if( File.Exists ( savePath) )
                        {
                            try{File.Delete(savePath);}
                            catch(Exception ex){}
                        }

                        // The credentials come from the static TelrevexCredentialCache. Whatever
                        // the user typed for an earlier update is therefore reused for every later
                        // download.
                        HttpDownloaderReturnCode res = HttpDownloader.Instance.SetParams(up.ServerURL + up.FileName, savePath, TelrevexCredentialCache.DstCred, 
                            TelrevexCredentialCache.ProxyCred).Download();
                        rendavanLogger.Logger.Log(Log.Level.Info, "DescriptorLoaderProcess: finish getting file:"+up.ServerURL+" ReturnCode:"+res);

                        // Both counters restart for each update, so the three-attempt limit
                        // applies to each descriptor on its own.
                        int DstCredRetryCount = 0;
                        int ProxyCredRetryCount = 0;
                        bool cont = true;
                        // The loop ends on success, on an unhandled return code, or after three
                        // destination or three proxy credential attempts.
                        while (res != HttpDownloaderReturnCode.Success && DstCredRetryCount < 3 
                            && ProxyCredRetryCount < 3 && cont != false )
                        {
                            rendavanLogger.Logger.Log(Log.Level.Severe, "DescriptorLoaderProcess: Fail to get file:"+up.ServerURL+" ReturnCode:"+res);
                            switch ( res )
                            {
                                // The proxy asked for authentication. In command-line mode the
                                // code cannot prompt, so it raises ConnectException, which ends
                                // all of Start. Otherwise the user's entry is written into the
                                // shared proxy credential and the download is tried again. Closing
                                // the dialog without OK raises UserCancelException.
                                case HttpDownloaderReturnCode.ProxyAuthenticationRequired:

                                    if( SuSdk.StartMode.Equals("COMMANDLINE") )
                                        throw new ConnectException("The Proxy server needs authentication, however, in cmd mode TI just terminate the "
                                            + "searching and quit.");
                                    //
                                    //Proxy credentials
                                    //
                                    CredentialDialog CredDialogProxy = new CredentialDialog();
                                    CredDialogProxy.TopMost = true;
                                    CredDialogProxy.Text = "Proxy Credential";
                                    //
                                    //Show message box
                                    //
                                    if( CredDialogProxy.ShowDialog() == DialogResult.OK )
                                    {
                                        TelrevexCredentialCache.ProxyCred.Username = CredDialogProxy.UserName;
                                        TelrevexCredentialCache.ProxyCred.Password = CredDialogProxy.Password;
                                        res = HttpDownloader.Instance.SetParams(up.ServerURL + up.FileName, savePath, TelrevexCredentialCache.DstCred, 
                                            TelrevexCredentialCache.ProxyCred).Download();
                                        ProxyCredRetryCount ++;
                                    }
                                    else
                                        throw new UserCancelException("User cancel exception");
                                    break;

                                // This branch mirrors the proxy case but fills the destination
                                // credential used by the remote server.
                                case HttpDownloaderReturnCode.Unauthorized: /// 401 Unauthorized
                                    
                                    if( SuSdk.StartMode.Equals("COMMANDLINE") )
                                        throw new ConnectException("The remote server needs authentication, however, in cmd mode TI just terminate the "
                                            + "searching and quit.");
                                    
                                    //
                                    //Destination credentials
                                    //
                                    CredentialDialog CredDialogDest = new CredentialDialog();
                                    CredDialogDest.TopMost = true;
                                    CredDialogDest.Text = "Remote Server Credential";
                                    //
                                    //Show message box
                                    //
                                    if( CredDialogDest.ShowDialog() == DialogResult.OK )
                                    {
                                        TelrevexCredentialCache.DstCred.Username = CredDialogDest.UserName;
                                        TelrevexCredentialCache.DstCred.Password = CredDialogDest.Password;
                                        res = HttpDownloader.Instance.SetParams(up.ServerURL + up.FileName, savePath, TelrevexCredentialCache.DstCred, 
                                            TelrevexCredentialCache.ProxyCred).Download();
                                        DstCredRetryCount ++;
                                    }
                                    else
                                        throw new UserCancelException("User cancel exception");
                                    break;

                                case HttpDownloaderReturnCode.UserCancelled:
                                    throw new UserCancelException("User cancel exception");

                                // These failures raise ConnectException at once, with no retry.
                                // Start rethrows it, so none of the remaining updates are loaded.
                                case HttpDownloaderReturnCode.Forbidden:
                                case HttpDownloaderReturnCode.InternalServerError:
                                case HttpDownloaderReturnCode.BadGateway:
                                case HttpDownloaderReturnCode.ServiceUnavailable:
                                case HttpDownloaderReturnCode.HttpVersionNotSupported:
                                case HttpDownloaderReturnCode.ConnectFailure:
                                case HttpDownloaderReturnCode.ConnectionClosed:
                                case HttpDownloaderReturnCode.ServerProtocolViolation:
                                    throw new ConnectException();

                                // Other failures leave the loop; the update is then skipped by
                                // the general catch.
                                default:
                                    cont = false;
                                    break;

                            }
                        }
                        // Only the exhausted retry case becomes a connection error; other failures
                        // skip the update, so a copy left from before is not loaded.
                        if (res!=HttpDownloaderReturnCode.Success)
                            if (DstCredRetryCount == 3 || ProxyCredRetryCount == 3)
                                throw new ConnectException();
                            else
                                throw new Exception("Fail to get file:" + up.ServerURL + up.FileName + " ReturnCode:" + res);

                        // The descriptor is parsed from the local copy that was just downloaded.
                        pckDescription = new Update(up.LocalPath+up.FileName);

                    }
                    else
                    {
                        // For a non-HTTP source the local path is overwritten with the server
                        // location. The descriptor, the validation and the installer checks all
                        // then use that location directly.
                        up.LocalPath = up.ServerURL;
                        pckDescription = new Update(up.ServerURL + up.FileName);
                    }

                    // Copies the location and license settings from the request onto the parsed
                    // update, because the descriptor parse does not supply them.
                    pckDescription.LocalPath = up.LocalPath;
                    pckDescription.ServerURL = up.ServerURL;
                    pckDescription.RepositoryLocation = up.RepositoryLocation;
                    pckDescription.DisplayLicense = up.DisplayLicense;

                    //
                    //Make sure all file names are lower case
                    //
                    if(pckDescription.Package.Files != null)
                    {
                        RenameFiles(pckDescription.Package.Files.Installers);
                        RenameFiles(pckDescription.Package.Files.Licenses);
                        RenameFiles(pckDescription.Package.Files.Readmes);
                        RenameFiles(pckDescription.Package.Files.Externals);
                    }

                    string schema;
                    // The version is upper-cased, so "230x" also matches "230X". Only versions 200
                    // and 229 mark the package as compatible.
                    switch(pckDescription.Package.PCDDescriptorVersion.ToUpper())
                    {
                        case "200":
                        case "229":
                            schema = DescriptorLoaderProcess.SCHEMA229;
                            pckDescription.Package.compatiblePackage = true;
                            break;

                        case "230":
                            schema = DescriptorLoaderProcess.SCHEMA230;
                            pckDescription.Package.compatiblePackage = false;
                            break;
                        
                        case "230X":
                            schema = DescriptorLoaderProcess.SCHEMA230X;
                            pckDescription.Package.compatiblePackage = false;
                            break;

                        // An unrecognised version throws a general exception. The catch at the
                        // bottom logs it and skips only this update.
                        default:
                            schema = "";
                            throw new Exception("Error PCDDescriptor Version in the update with server URL = " + pckDescription.ServerURL 
                                + "  and file name = " + pckDescription.FileName);
                                
                    }

                    //
                    //If the descriptors is online, validate against the local parser
                    //
                    if(pckDescription.ServerURL.ToUpper().StartsWith("HTTP"))
                    {
                        // A downloaded descriptor is validated at its local copy, and any other at
                        // its server location. A failure sets the application return code to 1 and
                        // skips the update. Nothing here resets the code, so it stays 1 even if
                        // later updates pass.
                        if( !PackageProcessor.ValidateDescriptor(pckDescription.LocalPath+pckDescription.FileName, InfoUtilities.ApplicationDirectory+schema))
                        {
                            CommandLineParameters.AppReturnCode = 1;
                            throw new Exception("Error validating the update with server URL = " + pckDescription.ServerURL 
                                + "  and file name = " + pckDescription.FileName);
                        }
                    }
                    else
                    {
                        if( !PackageProcessor.ValidateDescriptor(pckDescription.ServerURL+pckDescription.FileName, InfoUtilities.ApplicationDirectory+schema))
                        {
                            CommandLineParameters.AppReturnCode = 1;
                            throw new Exception("Error validating the update with server URL = " + pckDescription.ServerURL 
                                + "  and file name = " + pckDescription.FileName);
                        }
                    }


                    if(sfolderDelegate != null)
                        sfolderDelegate(pckDescription.ServerURL);

                    // The update is LOCAL only if every installer file's server path exists. An
                    // update with no installer files stays LOCAL because the loop never runs.
                    bool bLocal = true;
                    foreach (FileToDownloadBean bean in pckDescription.GetInstallerFiles())
                    {
                        if( !IOUtilities.IsFileExist(bean.ServerPath) )
                        {
                            bLocal = false;
                            break;
                        }
                    }
                    if (bLocal)
                    {
                        pckDescription.RepositoryType = RepositoryTypes.LOCAL;
                    }
                    else
                    {
                        //Setting the PRELOAD status
                        string InstallerFile = string.Empty;
                        // InstallerFile stays empty when the descriptor has no install commands.
                        // An inf install checks the inf file, and any other install checks the
                        // command line.
                        InstallCommands installCmd = pckDescription.GetInstallCommands;

                        //Setting the ".inf" or "setup.exe" for command line argument checking.
                        if(installCmd != null)
                            if(pckDescription.Package.Install.Type == InstallType.inf)
                                InstallerFile = installCmd.InfFile;
                            else
                                InstallerFile = installCmd.InstallCommand;

                        // Points the process-wide current directory and the external file path at
                        // this update's locations before the install command is checked. Neither
                        // value is restored afterward.
                        System.Environment.CurrentDirectory = pckDescription.ServerURL;
                        InfoUtilities.ExternalFilePath = pckDescription.LocalPath;
                        // If no file named by the command is found, the exception below skips the
                        // update as neither LOCAL nor PRELOAD.
                        if (CmdFileExist(InstallerFile))
                        {
                            //no matter this is install.exe or just install.command, 
                            //only in this way SDK can set it to "Preload" repository type.
                            pckDescription.RepositoryType = RepositoryTypes.PRELOAD;
                        }
                        else
                        {
                            throw new Exception("Error validating the update with server URL = " + pckDescription.ServerURL 
                                + "  and file name = " + pckDescription.FileName 
                                + ", the update is not LOCAL or PRELOAD.");
                        }
                    }

                    //add the xml descriptor file size info to the update
                    pckDescription.XMLFileSize = up.XMLFileSize;

                    // Only an update that passed every step reaches the response list and the
                    // DataBase.
                    updatesResponse.Add(pckDescription);
                    db.Add(pckDescription);
                    
                }
                catch( UserCancelException e)
                {
                    // Rethrowing ends the loop at once. updatesResponse keeps the updates loaded
                    // before this point.
                    throw e;
                }
                catch(ConnectException e)
                {
                    throw e;
                }
                catch (Exception e)
                { 
                    // Any other failure is only logged, and the loop moves on to the next update.
                    rendavanLogger.Logger.Log(Log.Level.Info, "Failed to get the file "+e.Message );
                }

            }
        }

        /// <summary>
        /// Description: Method to rename files to lower case
        /// </summary>
        private void RenameFiles(FileList files)
        {
            if(files != null)
            {
                foreach (FileElement file in files)
                {
                    //
                    //Make sure all file names are lower case
                    //
                    if( String.Compare(file.Name, file.Name.ToLower(), false) != 0 )
                    {
                        file.Name = file.Name.ToLower();
                        rendavanLogger.Info("Renaming the files: " + files.Type.ToString() + " successfully.");
                    }
                }
            }
            else
                rendavanLogger.Info("The list is not exist.");

        }


        /// <summary>
        /// Override the Asbstract methode called Cancel, the Process could be cancelled by the user.
        /// </summary>
        override public void Cancel()
        {
            this.cancel = true;
        }

        /// <summary>
        /// Check if any given command line is valid.
        /// </summary>
        /// <param name="cmdLine">command line that need to be checked.</param>
        /// <returns>True - valid; False - not valid.</returns>
        private bool CmdFileExist(string cmdLine)
        {
            // The command is split on spaces and commas. The first token is tried as given, then
            // with .exe, .com and .bat appended; after that, any later token that exists as a file
            // also counts. For "setup /s,data.inf", the code tries "setup", "setup.exe",
            // "setup.com" and "setup.bat", then "/s" and "data.inf".
            char[] sSeperators = new char[]{' ',','};
            string[] param = cmdLine.Split(sSeperators);

            string tmpExeFile = string.Format("{0}.exe", param[0]);
            string tmpComFile = string.Format("{0}.com", param[0]);
            string tmpBatFile = string.Format("{0}.bat", param[0]);
            if (IOUtilities.IsFileExist(param[0]) || IOUtilities.IsFileExist(tmpExeFile)
                || IOUtilities.IsFileExist(tmpComFile) || IOUtilities.IsFileExist(tmpBatFile))
            {
                return true;
            }
            //Note: if the array "param" has only one element, the FOR loop would do no harm, continue the next statments.
            for (int i = 1; i < param.Length; ++i)
            {
                if (IOUtilities.IsFileExist(param[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Static entry point that asks the SDK singleton for applicable updates, passing null for
        /// both arguments.
        /// </summary>
        public static void Main()
        {
            SuSdk sdk = SuSdk.Instance;
            sdk.GetApplicableUpdates(null, null);
        }
    }
}
