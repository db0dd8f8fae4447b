/*
 * Runs the CoreqProcessor pipeline as is, with the same cancel flag and Progress; the override
 * only forwards to the base.
 */
using Rendavan.Beans;
using Rendavan.Util;
using Rendavan.Util.Log;

namespace Rendavan.Coreq {
    public class OrderOfInstallProcessor : CoreqProcessor {

        private static RendavanLogger rendavanLog = RendavanLogger.Instance;
        
        protected override Update[] ProcessUpdatesImplementation(Update[] updates) {
            return base.ProcessUpdatesImplementation(updates);
        }

    }
}
