/*
 * ProcessUpdates returns the array it receives without changing it. OverrideCoreqsSeverity pushes
 * a parent's severity down its chain of co-requisites.
 */
using System;
using Rendavan.Beans;
using Rendavan.Util;
using Rendavan.Util.Log;

namespace Rendavan.Coreq {
    public class SeverityCascadeProcessor : AbstractUpdateProcessor {

        private static RendavanLogger rendavanLog = RendavanLogger.Instance;

        protected override Update[] ProcessUpdatesImplementation(Update[] updates) {
            return updates;
        }

        /// <summary>
        /// This method changes all severities of the coreq Updates
        /// depending on serevetities of the relatives parents Updates.
        /// </summary>
        private void OverrideCoreqsSeverity(Update update, Update[] updates) {
            Update[] coreqUpdates = update.Detector.CoreqUpdates;
            Update coreqUpdate = null;
            if (coreqUpdates != null) {
                for (int j=0; j<coreqUpdates.Length; j++) {
                    coreqUpdate = coreqUpdates[j];
                    // Severity types are compared as integers. A co-requisite with a higher value
                    // than its parent takes the parent's severity, and the change recurses into
                    // its own co-requisites. For example, parent 1 and co-requisite 3 gives the
                    // co-requisite 1. The copied value is no longer higher, so a loop of
                    // co-requisites stops when it comes back.
                    if (coreqUpdate != null && Convert.ToInt32(coreqUpdate.Package.Severity.Type) > Convert.ToInt32(update.Package.Severity.Type)) {
                        coreqUpdate.Package.Severity = update.Package.Severity;
                        OverrideCoreqsSeverity(coreqUpdate, updates);
                    }
                }
            }                
        }
    }
}
