using System;
using System.Collections;
using Rendavan.Gur;
using Rendavan.Util;
using Rendavan.Util.Log;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Beans {
    /// <summary>
    /// Responsible by load coreq and child dependencies and detect
    /// if the update was already installed or if it is possible to install
    /// depending on the coreq tests
    /// </summary>
    public class UpdateDetector {

        /// <summary>
        /// The update whose co-requisites and installed state this detector evaluates.
        /// </summary>
        private Update update;
        private GUR2 gur;
        private Update[] coreqUpdates = null;
        private bool detectInstalled = true;
        private bool detectDependence = false;
        private bool checkingDependence = false;

        private RendavanLogger rendavanLog;

        public UpdateDetector(Update aUpdate) {
            update = aUpdate;
            rendavanLog = RendavanLogger.Instance;
        }

        /// <summary>
        /// Candidates from GUR2.CandidateUpdates that list this update, matched by package name and
        /// version, among their co-requisites. The update itself is left out.
        /// </summary>
        public Update[] ChildUpdates {
            get {
                ArrayList resultUpdates = new ArrayList(GUR2.CandidateUpdates);

                // Remove the updates without this update as coreq
                for (int i = resultUpdates.Count - 1; i >= 0; i--) {
                    Update upd = (Update)resultUpdates[i];
                    // An update is not its own child.
                    if (upd == update)
                        resultUpdates.RemoveAt(i);
                    else {
                        // A candidate with no co-requisite list cannot depend on this update, so
                        // it is dropped.
                        if (upd.Detector.CoreqUpdates != null) {
                            bool realCoreq = false;
                            foreach (Update coreq in upd.Detector.CoreqUpdates)
                                realCoreq = realCoreq || (coreq.Package.Name == update.Package.Name && coreq.Package.Version == update.Package.Version);

                            if (!realCoreq)
                                resultUpdates.Remove(upd);
                        }
                        else {
                            resultUpdates.Remove(upd);
                        }
                    }
                }
                return resultUpdates.ToArray(typeof(Update)) as Update[];
            }
        }

        public Update[] CoreqUpdates {
            get {
                return coreqUpdates;
            }
        }

        /// <summary>
        /// Each read ANDs the stored flag with every co-requisite's state, so once it turns false
        /// it stays false until LoadCoreqDependency sets it again. A read while this one's
        /// co-requisites are being checked gives the stored flag.
        /// </summary>
        public bool DetectDependence {
            get {
		        if (CoreqUpdates != null && CoreqUpdates.Length > 0 && !checkingDependence) {
		            checkingDependence = true;
		            try {
		                for (int i = 0; i < CoreqUpdates.Length; i++) {
		                    // A co-requisite is satisfied when it is already installed or can itself
		                    // be installed. Co-requisites that depend on each other in a loop come
		                    // back here and get the stored flag.
		                    detectDependence = detectDependence && (CoreqUpdates[i].Detector.DetectInstalled || CoreqUpdates[i].Detector.DetectDependence);
		                    if (!detectDependence) break;
		                }
		            }
		            finally {
		                checkingDependence = false;
		            }
                }
                return detectDependence;
            }
        }

        public bool DetectInstalled {
            get {
                return detectInstalled;
            }
        }

        /// <summary>
        /// Returns the package severity unchanged unless the override rule evaluates true. A
        /// failure while evaluating is logged and the original severity is kept.
        /// </summary>
        private SeverityElement CalculateUpdateSeverityOverride() {
            SeverityElement severity = update.Package.Severity;
            SeverityElement severityOverride = severity;
            bool changedSeverity = false;
            try {
                if (gur.EvaluateSeverityOverride()) {
                    changedSeverity = true;
                    SeverityOverrideElement so = update.Package.SeverityOverride;
                    // Builds a new element so the object held by the package is not changed here.
                    // Only the type comes from the override, and the comment is kept from the
                    // original severity.
                    severityOverride = new SeverityElement();
                    severityOverride.Type = so.Type;
                    severityOverride.SeverityOverridecomment = severity.SeverityOverridecomment;
                }
            }
            catch(Exception ex) {
                rendavanLog.Logger.Log(Level.Severe, "Problem processing update. " + update.Id, ex);
                changedSeverity = false;
                severityOverride = severity;
            }
            if (changedSeverity)
                rendavanLog.Logger.Log(Level.Info, "Severity override changed severity. Update: " + update.Package.Name + " id: " + update.Id + 
                            " original severity: " + severity.Type + " new severity: " + severityOverride.Type);
            return severityOverride;
        }

        /// <summary>
        /// Sets detectInstalled, detectDependence and coreqUpdates for this update. Co-requisites
        /// are only loaded when the update is not installed and its dependencies pass.
        /// </summary>
        public void LoadCoreqDependency() {
            coreqUpdates = null;
            // Package rules can name files relative to the update folder, so the working directory
            // is switched there. The finally block restores it even if evaluation throws.
            string oldPath = System.Environment.CurrentDirectory;
            try {
                System.Environment.CurrentDirectory = update.LocalPath;
                InfoUtilities.ExternalFilePath = update.LocalPath;
                gur = GUR2.CreateGur(update);
	            detectInstalled = gur.EvaluateDetectInstall();
	            if (!detectInstalled) {
		            detectDependence = gur.EvaluateDependencies(true);
		            if (detectDependence) {
			            coreqUpdates = gur.CoreqUpdates;
			            update.Package.Severity = CalculateUpdateSeverityOverride();
		            }
		            else if (update.Status == UpdateStatus.INSTALL_AFTER_REBOOT) {
		                detectDependence = true;
			            update.Status = UpdateStatus.INSTALL_FAILED;
		            }
	            }
            }
            catch (Exception e) {
                rendavanLog.Logger.Log(Level.Info, "An exception occur when loading coreq dependency.", e);
                // Rules that cannot be evaluated leave the update neither installed nor installable.
                detectInstalled = detectDependence = false;
            }
            finally {
                System.Environment.CurrentDirectory = oldPath;
            }
        }

        public void LoadCoreqs() {
            coreqUpdates = GUR2.GetUpdateCoreqs(update);
        }

        /// <summary>
        /// Removed updates with a detector that has DetectInstalled = true.
        /// </summary>
        public void RemovedInstalledCoreqs() {
            if (coreqUpdates != null) {
                ArrayList resultUpdates = new ArrayList(coreqUpdates);
                for (int i = resultUpdates.Count - 1; i >= 0; i--) {
                    if ((((Update)resultUpdates[i]).Detector != null)
                        && ((Update)resultUpdates[i]).Detector.DetectInstalled)
                        resultUpdates.RemoveAt(i);
                }
                coreqUpdates = resultUpdates.ToArray(typeof(Update)) as Update[];
            }
        }
    }
}
