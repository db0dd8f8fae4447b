/*
 * Builds the install list from candidate updates, with co-requisites placed before the updates
 * that need them. LoadCoreqsProcessor orders the candidates, each detector is loaded, installed
 * co-requisites are dropped, and AddUpdateList walks every update depth first before
 * SeverityCascadeProcessor gets the result. Cancel stops the run between phases, and Progress
 * reports how far it got.
 */
using System;
using System.Collections;
using System.IO;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Sdk.Event;
using Rendavan.Util;
using Rendavan.Util.Log;
using Telrevex.Util.Log;

namespace Rendavan.Coreq {
    /// <summary>
    /// Class responsible for process the coreq dependences. 
    /// </summary>
    public class CoreqProcessor : AbstractUpdateProcessor {

        private static RendavanLogger rendavanLog = RendavanLogger.Instance;

        /// <summary>
        /// Checked between phases; once set, the run returns null at the next check instead of an
        /// array.
        /// </summary>
        private bool cancel = false;
        /// <summary>
        /// Set to 2, 3 and 5 as phases finish. Progress divides it by numberOfSteps, so 3 gives 100
        /// * 3 / 5.0 = 60.
        /// </summary>
        private int currentStep = 0;
        private const int numberOfSteps = 5;

        /// <summary>
        /// Moves each listed update from ID_CREATED to PICK_LIST; a failure on one update is logged
        /// and the rest still run.
        /// </summary>
        void UpdateDatabaseStatus(ArrayList updatesInPickList) {
            Update[] updates = updatesInPickList.ToArray(typeof(Update)) as Update[];
            foreach (Update update in updates) {
                if (update.Status == UpdateStatus.ID_CREATED) {
                    try {
                        update.Status = UpdateStatus.PICK_LIST;
                        DataBase.Instance.ChangeStatus(update, UpdateStatus.PICK_LIST);
                    }
                    catch (Exception e) {
                        rendavanLog.Logger.Log(Level.Severe, "Error changing update status: " + update.Id, e);
                    }
                }
            }
        }

        void UpdateDatabaseStatus(Update update) {
            if (update.Status == UpdateStatus.ID_CREATED) {
                try {
                    // The in-memory status is set before the database call, so it stays PICK_LIST
                    // even if ChangeStatus throws.
                    update.Status = UpdateStatus.PICK_LIST;
                    DataBase.Instance.ChangeStatus(update, UpdateStatus.PICK_LIST);
                }
                catch (Exception e) {
                    rendavanLog.Logger.Log(Level.Severe, "Error changing update status: " + update.Id, e);
                }
            }
        }
        /// <summary>
        /// Depth-first walk. visited records every update already visited, so each one is
        /// handled once and cycles stop. co-requisites go into selected before the update
        /// itself, and its children go in after it.
        /// </summary>
        private void AddUpdateList(Update update, ArrayList selected, ArrayList visited) {
            // Skips updates that were already visited, are installed, or have unsatisfiable
            // co-requisites. Reading DetectDependence re-checks the co-requisites and can turn the
            // flag false.
            if (-1 == visited.IndexOf(update)
                && !update.Detector.DetectInstalled 
                && update.Detector.DetectDependence) {
                // Marked before recursing, so a co-requisite that lists this update back stops at
                // the visited check.
                visited.Add(update);
                UpdateDatabaseStatus(update);

                if (update.Detector.CoreqUpdates != null) {
                    for (int i = 0; i < update.Detector.CoreqUpdates.Length; i++) {
                        AddUpdateList(update.Detector.CoreqUpdates[i], selected, visited);
                    }
                }
                
                // Added after its co-requisites: for A needing B, both uninstalled and
                // installable, selected ends as [B, A].
                selected.Add(update);

                // Children are walked once the parent is in selected, so they land later in the
                // list.
                Update[] childUpdates = update.Detector.ChildUpdates;
                if (childUpdates != null) {
                    for (int i = 0; i < childUpdates.Length; i++) {
                        AddUpdateList(childUpdates[i], selected, visited);
                    }
                }
            }
        }

        protected override Update[] ProcessUpdatesImplementation(Update[] updates) {
            // The ordered list can hold fewer updates than were passed in, and every later phase
            // uses it.
            updates = (new LoadCoreqsProcessor()).ProcessUpdates(updates);
            rendavanLog.Logger.Log(Level.Info, "Beginning Coreq process: Recieved " + updates.Length + "Updates");
            Update[] coreqUpdates = null;
            try {
                if (cancel)
                    return null;
                // ChildUpdates reads this list, so it must be set before AddUpdateList runs.
                Gur.GUR2.CandidateUpdates = updates;

                for (int i = 0; i < updates.Length; i++) {
                    updates[i].LoadUpdateDetector();
                }

                if (cancel)
                    return null;

                // Installed updates keep their co-requisite lists; only updates still to install
                // drop co-requisites that are already installed.
                for (int i = 0; i < updates.Length; i++) {
                    if(!updates[i].Detector.DetectInstalled)
                        updates[i].Detector.RemovedInstalledCoreqs();
                }

                if (cancel)
                    return null;

                currentStep = 2;

                ArrayList selected = new ArrayList();
                ArrayList visited = new ArrayList();
                for (int i = 0; i < updates.Length; i++) {
                    AddUpdateList(updates[i], selected, visited);
                }

                currentStep = 3;
                coreqUpdates = selected.ToArray(typeof(Update)) as Update[];

                if (cancel)
                    return null;

                SeverityCascadeProcessor sc = new SeverityCascadeProcessor();
                sc.ProcessUpdates(coreqUpdates);

                currentStep = 5;

                rendavanLog.Logger.Log(Level.Info, "Ending Coreq process: Return" + coreqUpdates.Length + "Updates");
            }
            catch (Exception e) {
                rendavanLog.Logger.Log(Level.Severe, "Error processing updates", e);
                // An exception in any phase gives an empty array instead of a partial list.
                coreqUpdates = new Update[0];
            }
            rendavanLog.Logger.Log(Level.Info, "Ending Coreq process: Return" + coreqUpdates.Length + "Updates");
            return coreqUpdates;
        }

        public void Cancel() {
            cancel = true;
        }

        public CommonProcessEvent Progress {
            get {
                CommonProcessEvent evt = new CommonProcessEvent();
                // Truncates to an int, going from 0 at the start to 100 after the last phase.
                evt.Progress = (int)(100 * currentStep / (double)numberOfSteps);
                return evt;
            }
        }
		
		/// <summary>
		/// Loads each XML file in the session subdirectories as an Update with its directory as
		/// LocalPath. It then runs the processor and prints each result's package name, title and
		/// id.
		/// </summary>
		public static void Main() {
            string[] directories = Directory.GetDirectories("C:\\Archivos de programa\\ZalneRia\\SystemUpdate\\session");
			ArrayList updates = new ArrayList();
			for (int i = 0; i < directories.Length; i++) {
                DirectoryInfo dir = new DirectoryInfo(directories[i]);
				ArrayList files = new ArrayList(dir.GetFiles());
				foreach(FileInfo f in files) {
					if (f.Extension == ".xml") {
						Update upd = new Update(directories[i] + "\\"+ f);
						upd.LocalPath = directories[i];
						upd.FileName = f.Name;
						updates.Add(upd);
					}
				}
			}
			CoreqProcessor p = new CoreqProcessor();
			Update[] list = p.ProcessUpdates(updates.ToArray(typeof(Update)) as Update[]);
			Console.WriteLine(list);
			foreach(Update upd in list) {
				Console.WriteLine(upd.Package.Name + ", " + upd.Title + ", " + upd.Id);
			}
			Console.ReadLine();
		}

    }
}
