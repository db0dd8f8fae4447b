/*
 * Persists update records in two hashtables keyed by the update Id joined to its package version,
 * and serializes both together as a two-element array to one binary file. Candidate and pick-list
 * entries live in the temporary table and every other status in the main table; ChangeStatus moves
 * entries between them. On first access the singleton loads the file, reattaches package
 * descriptors from disk, clears the temporary table and re-checks pending installs. Each mutating
 * call then rewrites the whole file under a monitor on the instance. Shutdown clears temporary
 * entries, drops package data, saves and releases the instance so the next access reloads.
 */
using System;
using Rendavan.Beans;
using Rendavan.Util.Log;
using Rendavan.Gur;
using Rendavan.Engine.DataBaseExceptions;
using Telrevex.XmlPackageProcessor;
using System.Collections;
using System.Threading;
using Rendavan.Util;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rendavan.CommandLine;
using Rendavan.Egather;

namespace Rendavan.Engine 
{
	public class DataBase
	{
	    private static DataBase instance = null;

		/// <summary>
		/// The full path is dbDirectory + dbFile, with no separator inserted between them.
		/// </summary>
		private const string dbFile = "updates.ser";
		/// <summary>
		/// Schema file names that LoadUpdateData picks from a package's descriptor version and
		/// joins to the application directory.
		/// </summary>
		private const string SCHEMA229 = "PCDSchema2_29.xsd";
		private const string SCHEMA230 = "PCDSchema2_30.xsd";
		private const string SCHEMA230X = "PCDSchema2_30X.xsd";

        /// <summary>
        /// Main table. The key is Id + Package.Version, so Id "abc" with version "1.0" gives
        /// "abc1.0", and the value is the Update. It holds every status other than CANDIDATE and
        /// PICK_LIST.
        /// </summary>
        private IDictionary updateValues;
		
		/// <summary>
		/// Temporary table for CANDIDATE and PICK_LIST entries under the same keys. It is written
		/// to the file on every save but cleared after each non-empty load and at shutdown, so its
		/// entries do not survive a restart.
		/// </summary>
		private IDictionary updateValuesTemp;
    
        
        private RendavanLogger rendavanLogger = RendavanLogger.Instance;
        private string dbDirectory = string.Empty;

		/// <summary>
		/// Falls back to a folder under the system temp path when the application directory cannot
		/// be written.
		/// </summary>
		private DataBase()
		{
            if(InfoUtilities.IsAppDirWritable)
				dbDirectory = InfoUtilities.ApplicationDirectory;
			else
				dbDirectory = System.IO.Path.GetTempPath() + "\\ThinInstaller\\";
        }

		public static DataBase Instance
		{
			get
			{
				// The field is assigned before InitializeDataBase runs because SaveDatabase, which
				// initialization reaches through ChangeStatus, locks on instance.
				if(instance == null)
				{
					instance = new DataBase();
					instance.InitializeDataBase();
				}

				return instance;
			}
		}

		/// <summary>
		/// Replaces an unreadable file with an empty one so the next load takes the empty-file
		/// path. Each step logs and swallows its own failure.
		/// </summary>
		private void RecoverDataBase(string file)
		{
			try
			{
				System.IO.File.Delete(file);
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("Unable to delete the database.", e);   
			}

			try
			{					
				System.IO.FileStream tmp = new System.IO.FileStream(file, System.IO.FileMode.Create);
				tmp.Close();
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("Unable to recover the database.", e);
			}
		}

		private void LoadSerializedDataBase(System.IO.FileStream file)
		{
			try
			{
				BinaryFormatter bfdeserializer = new BinaryFormatter();
				
				// The first element is the main table and the second the temporary table, matching
				// the order SaveDatabase writes.
				object[] tables = (object[])bfdeserializer.Deserialize(file);

				updateValues = (Hashtable)tables[0];
				updateValuesTemp = (Hashtable)tables[1];
				
				// Closed before LoadUpdateData so the database file is no longer held open when
				// later saves reopen it with FileMode.Create.
				file.Close();
				LoadUpdateData();
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("An error ocurred while loading the data base", e);
				if(file != null)
					file.Close();
				// On failure the file is replaced by an empty one. The tables keep whatever was
				// assigned before the exception, at worst the empty ones created by
				// InitializeDataBase.
				RecoverDataBase(file.Name);
			}
		}

		/// <summary>
		/// Creates empty tables, ensures the directory exists and opens or creates the file. An
		/// empty file ends initialization with no records and skips the pending-install check.
		/// </summary>
		private void InitializeDataBase()
		{
			rendavanLogger.Info("Initializing the DataBase from file: " + dbFile);

			System.IO.FileStream file = null;
			Boolean initialized = true;
			try
			{
				updateValues = new Hashtable();
				updateValuesTemp = new Hashtable();

				if(!Directory.Exists(dbDirectory))
					Directory.CreateDirectory(dbDirectory);

				file = new System.IO.FileStream(dbDirectory + dbFile, System.IO.FileMode.OpenOrCreate);
				
				if(file.Length > 0)
					LoadSerializedDataBase(file);
				else
				{
					file.Close();
					return;
				}

				// Candidate and pick-list entries are discarded at every non-empty load.
				CleanDatabase();
				// Updates still INSTALL_PENDING are re-checked with their own descriptor's
				// detection rules and switched to INSTALL_SUCCESSFUL or INSTALL_FAILED. Each
				// switch saves the file.
				IList pendingUpdates = this.GetUpdateWithStatus(UpdateStatus.INSTALL_PENDING);
				if (pendingUpdates.Count > 0)
				{
					GUR2 gur = new GUR2();
					EgatherParser egather = EgatherManager.Egather;
					String curdir = null;
					foreach(Update update in pendingUpdates)
					{
	                        // The working directory is saved for each update and restored in
	                        // finally. A non-HTTP ServerURL is a local folder, and detection runs
	                        // with it as the current directory.
	                        curdir = System.Environment.CurrentDirectory;
						try
						{
                            if(!update.ServerURL.ToUpper().StartsWith("HTTP"))
						        System.Environment.CurrentDirectory = update.ServerURL;
							InfoUtilities.ExternalFilePath = update.LocalPath;
							gur.SetXmlDescriptor(update);
							gur.EGatherParser = egather;
							if(gur.EvaluateDetectInstall())
								ChangeStatus(update, UpdateStatus.INSTALL_SUCCESSFUL);
							else
								ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
						}
						catch(Exception e)
						{
							// A failed detection leaves that update INSTALL_PENDING and the loop
							// moves on to the next one.
							rendavanLogger.Severe("Unable to detect the install result of the update " + update.ServerURL + update.FileName, e);
						}
						finally
						{
                        System.Environment.CurrentDirectory = curdir;
						}
					}					
				}
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("The database could not be initialized.", e);
                if (file != null)
                    file.Close();
                // A failure outside the per-update checks marks initialization as failed. The
                // tables stay as they are, and the file is replaced below.
                initialized = false;
			}

            if(!initialized){

                System.GC.Collect();

                // The file is deleted and recreated empty. If either step fails, the exception
                // leaves Instance with the singleton field already set.
                if(System.IO.File.Exists(dbDirectory + dbFile)){

                    try {
                        System.IO.File.Delete(dbDirectory + dbFile);
                    }
                    catch(Exception ex0) {
                        rendavanLogger.Severe("Failed to delete the corrupted database.", ex0);
                        throw ex0;
                    }
                }

                try {
                    file = new System.IO.FileStream(dbDirectory + dbFile, System.IO.FileMode.OpenOrCreate);
                    file.Close();
                }
                catch(Exception ex1) {
                    rendavanLogger.Severe("Failed to create a new database.", ex1);
                    throw ex1;
                }
            }


		}

		/// <summary>
		/// Rewrites the whole file from both tables. It waits up to 1500 ms for the monitor on
		/// instance; on timeout nothing is written and only an error is logged. Serialization
		/// errors are likewise only logged.
		/// </summary>
		private void SaveDatabase()
		{
			System.IO.FileStream file = null;
            if(Monitor.TryEnter(instance, 1500)) {
                try 
			    {
				    // The array order must match LoadSerializedDataBase: main table first,
				    // temporary table second.
				    Hashtable[] tables = { (Hashtable)updateValues, (Hashtable)updateValuesTemp };
				    file = new System.IO.FileStream(dbDirectory + dbFile, System.IO.FileMode.Create);
				    BinaryFormatter bfserializer = new BinaryFormatter();
				    bfserializer.Serialize(file, tables);
			    }
			    catch (Exception e)
			    {
				    rendavanLogger.Severe("Error saving the database", e);
			    }
			    finally
			    {
				    if(file != null)
					    file.Close();
				    Monitor.Exit(instance);
			    }
                return;
            }
            rendavanLogger.Severe("Failed to get a synchronization lock to save to database.");
		}

		/// <summary>
		/// Order matters here: temporary entries and Package references are dropped before the
		/// save, so the file carries no package data, and LoadUpdateData restores that data on the
		/// next load. Clearing instance in finally makes the next Instance access reload the file,
		/// even if saving failed.
		/// </summary>
		public void ShutDownDataBase()
		{
            rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Info, "Shutting down the DataBase, saving any data into file: " + dbFile);
            try
			{
                CleanDatabase();
                DeleteUpdateXmlInformation();
				SaveDatabase();
			}
			catch(Exception e)
			{
				rendavanLogger.Severe("Error shutting down the database", e);
			}
            finally {
                instance = null;
            }
		}

        /// <summary>
        /// Always inserts into the temporary table, whatever the update's status. An existing key
        /// keeps its old entry, yet the file is saved either way.
        /// </summary>
        public void Add(Update updateInfo)
		{
			if(updateInfo == null)
				throw new ArgumentNullException("The update information cannot be null");

			// Insert into temporal DB
			if (! updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
                updateValuesTemp.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);

			SaveDatabase();
		}

		/// <summary>
		/// The table is chosen from the passed update's Status, not from where the key is actually
		/// stored. Hashtable.Remove on a missing key does nothing. A null argument is ignored, and
		/// the file is saved even when nothing was removed.
		/// </summary>
		public void Delete(Update updateInfo)
		{
			if(updateInfo == null)
				return;

			if(updateInfo.Status == UpdateStatus.CANDIDATE || updateInfo.Status == UpdateStatus.PICK_LIST)
				updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
			else
				updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);

			SaveDatabase();
		}

		public void CleanDatabase()
		{
			updateValuesTemp.Clear();
		}

		/// <summary>
		/// Moves or relabels an entry according to the target status. For an entry in the temporary
		/// table, CANDIDATE or PICK_LIST only relabel the stored entry, while any other status
		/// stores the caller's object in the main table. For an entry in the main table, CANDIDATE
		/// or PICK_LIST move the caller's object into the temporary table, and other statuses
		/// relabel it in place. A key in neither table changes nothing, not even the caller's
		/// Status, and saves nothing.
		/// </summary>
		public void ChangeStatus(Update updateInfo, UpdateStatus status)
		{
			if(updateInfo == null)
				throw new ArgumentNullException("The update information cannot be null");

			if(updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				UpdateStatus oldStatus;
				oldStatus = ((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status;
				
				switch(status)
				{
					
					case UpdateStatus.CANDIDATE:
						((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status = status;
						updateInfo.Status = status;
						
						break;

					case UpdateStatus.PICK_LIST:
						((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status = status;
						updateInfo.Status = status;
						
						break;
					default:
						((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status = status;
						updateInfo.Status = status;

						// Example: key "abc1.0" in the temporary table changed to INSTALL_PENDING
						// ends up only in the main table, holding updateInfo with that status.
						if(updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
							updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
						updateValues.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);
                        updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
						break;

				}

				SaveDatabase();
				
			}
			else if(updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				if (status == UpdateStatus.CANDIDATE || status == UpdateStatus.PICK_LIST)
				{
					((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).Status = status;
					updateInfo.Status = status;
					if (updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
						updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
					updateValuesTemp.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);
					updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
				}
				else
				{
					((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).Status = status;
					updateInfo.Status = status;
				}

				SaveDatabase();
			}
		}

		/// <summary>
		/// Both lists are gathered before any Delete runs, so the tables are not edited while they
		/// are being enumerated. Any error is logged and stops the remaining deletes.
		/// </summary>
		public void DeleteExpiredAndNotSupportedUpdates()
		{
			try
			{
				IList expiredList = this.GetUpdateWithStatus(UpdateStatus.EXPIRED);
				IList notSupportedList = this.GetUpdateWithStatus(UpdateStatus.NOT_SUPPORTED);

                ArrayList removeList = new ArrayList(expiredList);
                removeList.AddRange(notSupportedList);

				foreach(Update update in removeList)
					this.Delete(update);

			}
			catch(Exception e)
			{
				rendavanLogger.Severe("Cannot delete expired and not supported updates", e);
			}
		}

		/// <summary>
		/// Copies only the install date onto the stored main-table entry. Entries in the temporary
		/// table or in neither table are ignored.
		/// </summary>
		public void ChangeInstallDate(Update updateInfo)
		{
			if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				rendavanLogger.Info(" Change install date to: " + updateInfo.InstallDate);
				((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).InstallDate = updateInfo.InstallDate;
				SaveDatabase();
			}
		}

		/// <summary>
		/// Searches the temporary table before the main one and returns CloneUpdate of the stored
		/// entry rather than the entry itself. An unknown key throws UpdateNotFoundException.
		/// </summary>
		public Update GetUpdate (Update updateInfo)
		{	
			if (updateInfo == null)
				throw new ArgumentNullException("The update information cannot be null");
			
			Update update = null;

			if(updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
				update = updateValuesTemp[updateInfo.Id + updateInfo.Package.Version] as Update;
			else if(updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
				update = updateValues[updateInfo.Id + updateInfo.Package.Version] as Update;

			if(update == null)			
				throw new UpdateNotFoundException("The update " + updateInfo + "' was not found in the database");

			return update.CloneUpdate();
		}

		/// <summary>
		/// CANDIDATE and PICK_LIST are searched in the temporary table, and every other status in
		/// the main one. Matches come back as CloneUpdate results; no match gives an empty list.
		/// </summary>
		public IList GetUpdateWithStatus(UpdateStatus status)
		{
			IList returnList = new ArrayList();
			IDictionary tmpUpdateValues = new Hashtable();
            Update tmpUpdate;
            
            if (status == UpdateStatus.CANDIDATE || status == UpdateStatus.PICK_LIST)
				tmpUpdateValues = updateValuesTemp;
			else
				tmpUpdateValues = updateValues;
			
			foreach(DictionaryEntry de in tmpUpdateValues)
			{
				tmpUpdate = (Update)de.Value;
				if(tmpUpdate.Status == status)
					returnList.Add(tmpUpdate.CloneUpdate());
			}
			return returnList;
		}

		/// <summary>
		/// Reattaches package descriptors to main-table entries after deserialization. Entries
		/// whose file path is blank, missing or fails to load are collected and removed after the
		/// loop, because the table cannot change while it is enumerated. Nothing is saved here.
		/// </summary>
		public void LoadUpdateData()
		{
			if(updateValues == null)
			{
				rendavanLogger.Info("There is no data to load");
				return;
			}
			IList listTemp = new ArrayList();
			IDictionary tmpUpdateValues = new Hashtable();
			tmpUpdateValues = this.updateValues;
			Update tmpUpdate;
			String strUpdate;
			PackageProcessor pp;
            string tmpSchema;

			foreach(DictionaryEntry de in tmpUpdateValues )
			{				
				tmpUpdate = (Update)de.Value;
				if(tmpUpdate == null)
					continue;
				try
				{		
					strUpdate = string.Empty;
                    // A non-HTTP ServerURL is the local folder holding the file; for HTTP sources
                    // the copy under LocalPath is read instead.
                    if(!tmpUpdate.ServerURL.ToUpper().StartsWith("HTTP"))
						strUpdate = tmpUpdate.ServerURL + tmpUpdate.FileName;
					else
						strUpdate = tmpUpdate.LocalPath + tmpUpdate.FileName;

					// A path shorter than two characters after trimming counts as missing.
					if(strUpdate == null || strUpdate.Trim().Length < 2 || !Telrevex.Util.IOUtilities.IsFileExist(strUpdate))
					{
						listTemp.Add(de);
						continue;
					}
					rendavanLogger.Severe("Loading the Update: " + strUpdate);
					pp = new PackageProcessor();
					pp.File = strUpdate;
					pp.LoadFromFile();
                    if (pp.Package != null){

                        // Versions 200 and 229 both use SCHEMA229. An unknown version leaves
                        // Schema as the bare application directory path.
                        switch(pp.Package.PCDDescriptorVersion.ToUpper()) {
                            case "200":
                            case "229":
                                tmpSchema = SCHEMA229;
                                break;
                            case "230":
                                tmpSchema = SCHEMA230;
                                break;
                            case "230X":
                                tmpSchema = SCHEMA230X;
                                break;
                            default:
                                tmpSchema = "";
                                break;
                        }
                        pp.Schema = InfoUtilities.ApplicationDirectory + tmpSchema;
                    }
                    // If LoadFromFile yields no package, the entry stays in the table with Package
                    // null.
                    tmpUpdate.Package = pp.Package;
				}
				catch(Exception e)
				{
					rendavanLogger.Severe("Unable to load the update" + tmpUpdate.ServerURL + tmpUpdate.FileName, e);
					listTemp.Add(de);
				}
				
			}
			foreach(DictionaryEntry de in listTemp)
				updateValues.Remove(de.Key);
			
		}

        /// <summary>
        /// Clears Package on each main-table entry; the keys, built from the version earlier, are
        /// unaffected.
        /// </summary>
        private void DeleteUpdateXmlInformation() {
            IList listTemp = new ArrayList();
            IDictionary tmpUpdateValues = new Hashtable();
            tmpUpdateValues = this.updateValues;
            Update tmpUpdate;
           
            foreach(DictionaryEntry de in tmpUpdateValues )
            {				
                tmpUpdate = (Update)de.Value;
                if(tmpUpdate == null)
                    continue;

                rendavanLogger.Severe("Processing the Update: " + tmpUpdate.Id);
                tmpUpdate.Package = null;
            }
        }

        /// <summary>
        /// Adds only keys not already in the main table and keeps the existing entry on duplicates.
        /// Nothing is saved until a later mutating call or shutdown.
        /// </summary>
        public void ReloadUpdates(Update[] updArr){
           
            foreach(Update upd in updArr)
                if (! updateValues.Contains(upd.Id + upd.Package.Version))
                     updateValues.Add(upd.Id + upd.Package.Version, upd);
        }

        /// <summary>
        /// Switches every INSTALL_PAUSE_CANCEL update to PICK_LIST, which moves it into the
        /// temporary table. ChangeStatus looks each entry up by key, so the stored entry changes,
        /// not only the returned object. Errors are logged and stop the rest.
        /// </summary>
        public void DeletePauseUpdates()
		{
			try
			{
				IList pauseList = this.GetUpdateWithStatus(UpdateStatus.INSTALL_PAUSE_CANCEL);

                ArrayList releaseList = new ArrayList(pauseList);

				foreach(Update update in releaseList)
					this.ChangeStatus(update,UpdateStatus.PICK_LIST);

			}
			catch(Exception e)
			{
				rendavanLogger.Severe("Cannot delete paused updates", e);
			}
		}
	}
}
