/*
 * Turns the session's update request into a typed array on a worker thread, and PostProcess then
 * passes that array on as the session's response. Start launches the worker and polls it every 300
 * ms, so it returns only after the copy has finished or failed; PostProcess must run after Start
 * to see the result. Cancel only records a UserCancelException, which PostProcess throws instead
 * of filling the response. Progress reads 0 until the copy completes and 100 after it.
 */
using System;
using System.Threading;
using System.Collections;
using Rendavan.Sdk.Event;
using Rendavan.Beans;
using Rendavan.CommandLine;
namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Summary description for PackageDescriminatorProcess.
    /// </summary>	
    public class PackageDescriminatorProcess : AbstractProcess
    {
        /// <summary>
        /// Written by the worker thread and read by PostProcess once Start has returned; stays null
        /// until the copy completes.
        /// </summary>
        private Beans.Update[] requestedUpdates;
        /// <summary>
        /// Set together with cancelException by Cancel; PostProcess checks it before anything else
        /// and throws rather than touching the session.
        /// </summary>
        private bool cancelled = false;
        private System.Exception cancelException;

        private static Util.Log.RendavanLogger rendavanLogger = Util.Log.RendavanLogger.Instance;
        /// <summary>
        /// Worker thread handle; Start polls its IsAlive flag to block until
        /// LaunchPackageDescriminatorProcess ends.
        /// </summary>
        protected Thread lunchPDP = null;
        private int progressPercent = 0;

        private string ProcessName = "PackageDescriminatorProcess";
        private string GROUPPROCESSNAME = "DownloaderGroup";

        public PackageDescriminatorProcess()
        {
        }
        private void LaunchPackageDescriminatorProcess()
        {

            try
            {
                rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Info, "Launching PackageDescriminatorProcess");
                Beans.Update[] updates = new Beans.Update[session.UpdateRequest.Count];
                // The 'as' cast leaves a null slot for any request entry that is not an Update
                // instead of throwing, so the array keeps the request's length and order.
                for (int i = 0; i < session.UpdateRequest.Count; i++)
                    updates[i] = session.UpdateRequest[i] as Beans.Update;
                // Assigned only after the loop completes, so PostProcess never sees a half-filled
                // array.
                requestedUpdates = updates;
                // Progress only jumps from 0 to 100 once the whole copy succeeds; if the copy
                // throws, it stays at 0 and requestedUpdates stays null.
                progressPercent = 100;
            }
            catch (Exception ex)
            {
                // The error is only logged; the cancelled flag is not set, so PostProcess adds
                // nothing to the response and leaves the session state unchanged.
                rendavanLogger.Severe("There is an error en the process", ex);
            }
        }

        /// <summary>
        /// Returns true at the first entry whose Id matches the reviewed update's Id, ignoring case
        /// under the invariant culture; for example "pkg1" matches "PKG1". An empty list gives
        /// false.
        /// </summary>
        private bool IsUpdateSupported(Beans.Update reviewedUpdate, Beans.Update[] updateList)
        {
            bool supported = false;
            for (int i = 0; i < updateList.Length; i++)
			{
				if (String.Compare(reviewedUpdate.Id, updateList[i].Id, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					rendavanLogger.Fine("In -> " + updateList[i].Status.ToString());
                    rendavanLogger.Fine("true will be returned");
					supported = true;
					break;
				}
			}
            if(supported)
                rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "The update " + reviewedUpdate.Id + " is NOT supported");
            
            return supported;
        }

        /// <summary>
        /// Looks for an entry with the same Id and the same package name, both compared
        /// case-insensitively. It returns true at the first such entry for which
        /// LevelVersionParser.parseVersion returns false both with the reviewed version prefixed by
        /// "^" and with the version as given. Entries that match on Id but not on name are not
        /// version-checked.
        /// </summary>
        private bool IsUpdateAtLowLevel(Beans.Update reviewedUpdate, Beans.Update[] updateList) 
        {
            bool atlow = false;
            for (int i = 0; i < updateList.Length; i++)
                if (String.Compare(reviewedUpdate.Id, updateList[i].Id, true, System.Globalization.CultureInfo.InvariantCulture) == 0
                    && String.Compare(reviewedUpdate.Package.Name, updateList[i].Package.Name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)                    
                    if ( !Gur.LevelVersionParser.parseVersion("^" + reviewedUpdate.Package.Version, updateList[i].Package.Version)
                        && !Gur.LevelVersionParser.parseVersion(reviewedUpdate.Package.Version, updateList[i].Package.Version))
                       {
                            rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "The reviewed update " + reviewedUpdate.Id + " is at a LOWER level, the status must be changed to NOT_SUPPORTED");
                            atlow = true;
                            break;
                       }


            return atlow;
        }

        /// <summary>
        /// Works on an ArrayList copy, so the caller's array is not changed. Ids are compared with
        /// string.Equals, which is case-sensitive, unlike the other helpers here. When entry i has
        /// a later entry with the same Id, the later one is removed, and after the inner loop entry
        /// i is removed too. For [A, B, A] with distinct objects compared by reference, the second
        /// A goes, then the first, leaving [B].
        /// </summary>
        private Beans.Update[] RemoveDuplicatePackages(Beans.Update[]  returnUpDates)
        {

            ArrayList tempUpdates = new ArrayList(returnUpDates);
            bool removePackage = false;
            


            for (int i = 0; i < tempUpdates.Count; i++)
            {
                Console.WriteLine();

                for (int j = i; j < tempUpdates.Count; j++)
                {
                    if (i != j)
                    {
                        if ((tempUpdates[i] as Beans.Update).Id.Equals((tempUpdates[j] as Beans.Update).Id))
                        {

                            string packageName = (tempUpdates[j] as Beans.Update).Id;
                            rendavanLogger.Severe("Removing duplicate packages: " + i + " and " + j + " has the same Id: (" + packageName + "), package with number " + j + " will be romoved.");
                            // ArrayList.Remove drops the first element equal to the argument,
                            // which is the element at index j only if no earlier element compares
                            // equal to it.
                            tempUpdates.Remove(tempUpdates[j]);
                            removePackage = true;
                        }
                    }
                }
                if (removePackage)
                {
					string packageId = (tempUpdates[i] as Beans.Update).Id;				
					rendavanLogger.Severe("Removing duplicate packages: " + i + ".-" +  packageId + ", package will be romoved, all packages with same Id has been removed.");
                    tempUpdates.Remove(tempUpdates[i]);
                    removePackage = false;
                }           
            }
            return tempUpdates.ToArray(typeof(Beans.Update)) as Beans.Update[];
        }

        #region IProcess Members

        /// <summary>
        /// A new event is built on each read, carrying the current percentage and the two names.
        /// </summary>
        public override Sdk.Event.IEvent progress
        {
            get
            {
                CommonProcessEvent commonProcessEvent = new CommonProcessEvent();
                commonProcessEvent.Progress = this.progressPercent;
                commonProcessEvent.ProcessName = processName;
                commonProcessEvent.GroupProcessName = GROUPPROCESSNAME;
                return commonProcessEvent;

            }

        }
        public override string processName
        {
            get
            {
                return this.ProcessName;
            }
        }
        public override string GroupProcessName
        {
            get
            {
                return this.GROUPPROCESSNAME;
            }
        }
        public override void PreProcess()
        {
        }
        /// <summary>
        /// Blocks the calling thread until the worker ends, checking every 300 ms; exceptions
        /// inside the worker are caught there, so Start itself returns normally.
        /// </summary>
        public override void Start()
        {
            ThreadStart runner = new ThreadStart(LaunchPackageDescriminatorProcess);
            lunchPDP = new Thread(runner);
            lunchPDP.Start();
            while(lunchPDP.IsAlive)
                 Thread.Sleep(300);
        }
        public override void PostProcess()
        {
            // True only when Cancel ran before PostProcess; the stored UserCancelException is
            // thrown here.
            if (cancelled)
                throw cancelException;

            Beans.Update[] returnUpDates = this.requestedUpdates;
                
            // A null or empty array leaves both the response and the session state unchanged.
            if (returnUpDates != null && returnUpDates.Length > 0)
            {

                foreach (Beans.Update candidateUpdate in returnUpDates)
                {
                    //After all, from this list, the updates to install are created
                    session.UpdateResponse.Add(candidateUpdate);
                }

                // The state moves on only when the array holds at least one entry.
                session.SessionState = Session.State.APPLICABILITY;
            }
        }
        public override void Cancel()
        {
            // The worker thread is not stopped; only PostProcess reacts to the flag.
            rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Info, "Canceling Package Descriminator Process");
            this.cancelled = true;
            this.cancelException = new UserCancelException();
        }

        #endregion
    }
}
