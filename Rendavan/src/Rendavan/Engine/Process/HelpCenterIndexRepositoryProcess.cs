using System;
using System.Collections;
using System.IO;

using Rendavan.Sdk.Event;

using Rendavan.Environment;
using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Egather;

using Telrevex.Helpcenter.Quest;

using Level = Telrevex.Util.Log.Level;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for HelpCenterIndexRepositoryProcess.
	/// </summary> 
    
	public class HelpCenterIndexRepositoryProcess:AbstractProcess
	{
		private const string PROCESS_NAME = "HelpCenterIndexRepositoryProcess";
		private const string GROUP_PROCESS_NAME = "HelpCenterGroup";
		private const string DOUBLE_SLASH = @"\\";

		private static EnvironmentManager env = EnvironmentManager.Instance;
		
		private string shareName = null;

		/// <summary>
		/// Filled by Start and read by PostProcess; it stays null when shareName is blank, which
		/// gives an empty update list.
		/// </summary>
		private Telrevex.Helpcenter.Quest.Descriptor[] descriptors = null;

		private bool finished = false;

        private int indexRep=-1;

        private int totalReps=-1;

        private string strRepLocation = null;
		
		private static RendavanLogger logger = RendavanLogger.Instance;

        private Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate = null;

        public HelpCenterIndexRepositoryProcess(int nIndex, int nTotal, string strLocation, Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate)
        {
            indexRep = nIndex;
            totalReps = nTotal;
            strRepLocation = strLocation;
            sfolderDelegate = sfDelegate;
        }

        //Default constructor for test only
        public HelpCenterIndexRepositoryProcess() : base() 
        {
        	
        }
        #region ProgressEvent implementation		
		
		public override Rendavan.Sdk.Event.IEvent progress
		{			
			get 
			{
				SearchLocalProcessEvent ProgressEvent = new SearchLocalProcessEvent();
				// Progress comes from a static in LocalRepositoryDatabaseManager, so it is not
				// tied to this instance.
				ProgressEvent.Progress = Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.Progress();
				ProgressEvent.ProcessName = processName;
				ProgressEvent.GroupProcessName = GroupProcessName;
				ProgressEvent.indexRep = indexRep;
				ProgressEvent.totalReps = totalReps;
				ProgressEvent.CurrentLocalRepository = strRepLocation;
				ProgressEvent.CurrentSearchingFolder = Telrevex.Helpcenter.LocalRepository.RepositoryFolderSearch.CurrentSearchingFolder;
				return ProgressEvent;
			}
		}
		#endregion ProgressEvent implementation

		/// <summary>
		/// PreProcess to this class.This process will call LocalRepositoryManager and get Share name for this Local Repository.
		/// </summary>
		/// <see cref="Process.AbstractProcess"/>
		public override void PreProcess()
		{
			IsFinished();
			
			try
			{
                Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.Logger = logger.Logger;

				// Resolves %XMEDIA% and %ANYDRV% to a concrete drive path before Start uses
				// shareName.
				shareName = this.SearchLocalRepository(strRepLocation);

				logger.Logger.Log(Level.Info, "'Share name' to use: " + shareName);
				IsFinished();
                if (sfolderDelegate != null)
                {
                    // Called with null before the delegate is shared with RepositoryFolderSearch,
                    // which holds it in a static field.
                    sfolderDelegate(null);
                    Telrevex.Helpcenter.LocalRepository.RepositoryFolderSearch.sfolderDelegate = sfolderDelegate;
                }
			}
			catch(Exception exp)
			{
				logger.Logger.Log(Level.Severe, "It wasn't possible to get the local repository share name, throwing exception...");
				throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(exp.Message, exp);
			}
			
			IsFinished();
		}

		/// <summary>
		/// A location that starts with neither %XMEDIA% nor %ANYDRV% is returned unchanged.
		/// Otherwise the prefix is replaced by the first drive holding descriptors, and an
		/// exception is thrown if no drive matches.
		/// </summary>
		protected string SearchLocalRepository(string strOriginalLocation)
		{
			string strLocationToUse = strOriginalLocation;

			string XMEDIA_SYSSTR = "%XMEDIA%";
			string ANYDRV_SYSSTR = "%ANYDRV%";

			// Upper-cased so the prefixes match in any case, which also makes the returned drive
			// path upper case.
			strOriginalLocation = strOriginalLocation.ToUpper();

			//Check if XMEDIA or ANYDRV system variables is specified.
			if(strOriginalLocation.StartsWith(XMEDIA_SYSSTR) || strOriginalLocation.StartsWith(ANYDRV_SYSSTR))
			{
				string localPath = strOriginalLocation;
				string connectionStr = null;
				
				localPath = localPath.Replace(XMEDIA_SYSSTR, "");
				localPath = localPath.Replace(ANYDRV_SYSSTR, "");
				
				bool bSearchAllDrives = strOriginalLocation.StartsWith(ANYDRV_SYSSTR); 

				if(!bSearchAllDrives)
					logger.Logger.Log(Level.Info, "The XMEDIA systrem variables is used, the application will start searching the local repository from all removable drives.");
				else
					logger.Logger.Log(Level.Info, "The ANYDRV systrem variables is used, the application will start searching the local repository from all drives.");
				
				// DriveType 2 is removable, 3 local fixed and 5 compact disc.
				System.Management.SelectQuery query = new System.Management.SelectQuery("SELECT * FROM Win32_LogicalDisk WHERE DriveType = 2 OR DriveType=3 OR DriveType=5");

				bool bFoundMatch = false;

				System.Management.ManagementObjectSearcher  searcher = new System.Management.ManagementObjectSearcher(query);
				foreach (System.Management.ManagementObject findDrive in searcher.Get())
				{
					string strDrive = findDrive["DeviceID"].ToString().Trim();

					if(strDrive.Length==0)
						continue;

					bool bDriveValid = false;

					// A fixed disk counts as removable only when its physical drive is on USB or
					// 1394, found through the partition association chain.
					if(findDrive["DriveType"].ToString()=="3")
					{
						foreach (System.Management.ManagementObject partition in new System.Management.ManagementObjectSearcher ("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + findDrive["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition").Get())
						{
							foreach(System.Management.ManagementObject diskDrive in new System.Management.ManagementObjectSearcher ("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='"+partition["DeviceID"]+"'} WHERE AssocClass = Win32_DiskDriveToDiskPartition").Get())
							{
								if (diskDrive["InterfaceType"].ToString().ToUpper() == "USB" || diskDrive["InterfaceType"].ToString().ToUpper() == "1394") 
								{
									bDriveValid = true;
									break;
								}
							}
							if(bDriveValid)
							{
								break;
							}
						}
					}
					else
						bDriveValid = true;
					
					try
					{
						// %ANYDRV% searches every listed drive, while %XMEDIA% skips fixed disks
						// that are not on USB or 1394.
						if(bSearchAllDrives || bDriveValid)
						{
							// localPath keeps any leading separator, so "%XMEDIA%\REPO" on drive
							// E: becomes "E:\REPO".
							connectionStr = strDrive + localPath;
							Telrevex.Helpcenter.Quest.Descriptor[] descriptors = Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.GetDescriptors(connectionStr, null, null, null, null, true); 
							if(descriptors!=null && descriptors.Length>0)
							{
								bFoundMatch=true;
								break;
							}
						}
					}				
					catch(Exception)
					{				
          				//Failed to verify.. must be no file.  Keep searching.
					}
				}
				
				if(bFoundMatch)
					strLocationToUse = connectionStr;
				else
				{
					string strErrMsg = strOriginalLocation.StartsWith(XMEDIA_SYSSTR) ? "All removable disks " : "All local disks ";
					strErrMsg += "didn't have the valid local repository,  an exception is going to be thrown";
					logger.Logger.Log(Level.Severe, strErrMsg);
					throw new Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException(strErrMsg);
				}
			}

			return strLocationToUse;
		}

		/// <summary>
		/// Populate the session object with the results of contacting the LRS.
		/// </summary>
		public override void PostProcess()
		{
			IsFinished();
			ArrayList updates = new ArrayList(); //get the Update atributtes...
			// AllHash is static and rebuilt on every PostProcess, so entries from an earlier run
			// are dropped.
			Rendavan.CommandLine.RelevancyEntry.AllHash = new Hashtable();

			//Make sure return empty if no descriptors are found in local reposity or found none new descriptors to update.
			if (descriptors == null || descriptors.Length == 0) 			
			{ 
				session.UpdateResponse = updates; 
			}
			else
			{

				for(int i=0; i<descriptors.Length; i++)
				{
					IsFinished();
				
					Update update = new Update();
					Telrevex.Helpcenter.Quest.Descriptor descriptor = descriptors[i];
				
					try
					{
						// with 'shareName' ("\\server\XMedia1\") and 'descriptor.Url' ("ospackages\Iss728C49B791\image.xml") 
						// update.ServerURL looks like "\\server\XMedia1\ospackages\Iss728C49B791\".
					
						String tmpShareName = (shareName.EndsWith("\\")) ? shareName.Substring(0, shareName.Length - 1) : shareName;

						// Keeps the descriptor Url up to and including its last backslash. A Url
						// with no backslash adds nothing, so ServerURL is the trimmed share name
						// alone.
						update.ServerURL = tmpShareName + descriptor.Url.Substring(0, descriptor.Url.LastIndexOf(@"\") + 1);
						update.FileName = descriptor.FileName;
						update.RepositoryLocation = strRepLocation;
						

						if(update.ServerURL.ToUpper().StartsWith("HTTP"))
							update.LocalPath = System.IO.Path.GetTempPath() + @"\ThinInstaller\" + descriptor.Url.Substring(0, descriptor.Url.LastIndexOf(@"\")+1);
						else
							update.LocalPath = update.ServerURL;

						logger.Logger.Log(Level.Info, "Update info-> Url:" + update.ServerURL + ", File name: " + update.FileName +" ,Local path: " + update.LocalPath);

						if(Telrevex.Util.StringUtilities.Compare("NotDisplay", descriptor.DisplayLicense, true))
							update.DisplayLicense = false;

						updates.Add(update);
						// Hashtable.Add throws on a duplicate ServerURL. The update has already
						// been added to the list, so it is kept but gets no hash entry.
						Rendavan.CommandLine.RelevancyEntry.AllHash.Add(update.ServerURL, update.FileName);
					}
					catch(Exception exp)
					{
						logger.Logger.Log(Level.Severe, "An error occurred while processing the current update-> " + update.ServerURL+ "" + update.FileName, exp);
					}
				}
				IsFinished();
				session.UpdateResponse = updates;	
			}
		}
		
		/// <summary>
		/// First verify if the update.xml was downloaded. If so function will call and search the candidate list which will be an array of descriptors(inner class Quest); Finally save the localPath into the session object.
		/// </summary>
		/// <see cref="Process.AbstractProcess"/>
		public override void Start()
		{
			IsFinished();
			this._Start();
			IsFinished();
		}

		private void _Start()
		{
			try
			{
				// Throws if PreProcess never set shareName.
				if(shareName.Trim() != string.Empty)
				{
					IsFinished();

					// eGather runs on its own thread and nothing waits on it.
					System.Threading.ThreadStart launchEgatherDelegate = new System.Threading.ThreadStart(this.LaunchEgather);
					System.Threading.Thread egathr = new System.Threading.Thread(launchEgatherDelegate);
				
					IsFinished();

					egathr.Name = "Rendavan.Engine.Process.HelpCenterIndexRepositoryProcess._Start()";
					egathr.Start();


					IsFinished();

                    Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.Logger = logger.Logger;

					// A 5-character MTM is passed whole; any other length is cut to its first 4
					// characters, and one shorter than 4, the empty string included, is passed whole.
					if(env.MTM.Length==5)
						descriptors = Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.GetDescriptors(shareName, env.MTM, env.QOS, env.QOSLang, "");
					else
						descriptors = Telrevex.LocalRepositoryDatabase.LocalRepositoryDatabaseManager.GetDescriptors(shareName, env.MTM.Substring(0, Math.Min(4, env.MTM.Length)), env.QOS, env.QOSLang, "");

					IsFinished();						
				}
			}
			catch(Exception exp)
			{
				logger.Logger.Log(Level.Severe, "An enception ocurred while getting the candidate updates list from the local repository");
				// "throw exp" resets the stack trace of the original exception.
				throw exp;
			}
			finally
			{
			}
		}
		
		/// <summary>
		/// Get the name of the current process
		/// </summary>
		public override string processName
		{
			get
			{
				return HelpCenterIndexRepositoryProcess.PROCESS_NAME;
			}
		}

		/// <summary>
		/// Get the name of the group. A group is a collection of related processes that should be launched from a 
		/// single parent thread and whose Session response objects should be centralized in the Session object 
		/// to which the Update Director thread has a reference, for example Help Center or Active Update.
		/// </summary>
		public override string GroupProcessName
		{
			get
			{
				return HelpCenterIndexRepositoryProcess.GROUP_PROCESS_NAME;
			}
		}
		
		/// <summary>
		/// Launch eGather
		/// </summary>
		private void LaunchEgather()
		{
			logger.Logger.Log(Level.Info, "Launching Egather");
			// Reading EgatherManager.Egather is what triggers eGather; the parser returned is not
			// used.
			EgatherParser parser = EgatherManager.Egather;
		}

		public override void Cancel()
		{
			this.finished = true;
		}
		
		private void IsFinished()
		{
			if(finished)
				throw new UserCancelException("HelpCenter Index Repository Process cancelled.");
		}

		public static void Main()
		{
			// Test for HelpCenterIndexRepositoryProcess class
			HelpCenterIndexRepositoryProcess hcirp = new HelpCenterIndexRepositoryProcess();
			hcirp.session = new Session();
			hcirp.PreProcess();
			hcirp.Start();
			hcirp.PostProcess();
			
			System.Console.ReadLine();
		}
	}
}
