using System;
using System.Collections;
using System.Text;
using Rendavan.Beans;
using Rendavan.Gur;
using Rendavan.Util;
using Rendavan.Util.Log;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Coreq {
    /// <summary>
    /// Commons methods to an Update processor.
    /// </summary>
    public class LoadCoreqsProcessor : Rendavan.Coreq.AbstractUpdateProcessor {

        private static RendavanLogger rendavanLog = RendavanLogger.Instance;
        private ArrayList ordering = new ArrayList();

        /// <summary>
        /// Order matters: updates with children are moved last, then reboot type (forced reboot and
        /// shutdown last), then each update is followed by its children.
        /// </summary>
        protected override Update[] ProcessUpdatesImplementation(Update[] ups) {

            GUR2.CandidateUpdates = ups;
                    
            foreach (Update update in ups) {
                update.LoadUpdateCoreqs();
            }

            rendavanLog.Logger.Log(Level.Info, "Candidate list:" + System.Environment.NewLine +
                GetUpdateListAsString(ups));

            Update[] result = GetUncoreqUpdates(ups);
            result = OrderUpdatesByChildUpdates(result);
            result = OrderUpdatesByRebootType(result);
            result = OrderUpdatesByCoreq(result, ups);
            
            rendavanLog.Logger.Log(Level.Info, "Resulted order of candidate list:" + System.Environment.NewLine +
                GetUpdateListAsString(result));
            return result;
        }

        /// <summary>
        /// Move the updates with childs to the bottom of the candidate list
        /// </summary>
        private Update[] OrderUpdatesByChildUpdates(Update[] ups) {
            ArrayList result = new ArrayList();
            foreach (Update update in ups) {
                // Appended updates keep their order, while those without children are prepended
                // and so come out reversed.
                if (update.Detector != null && update.Detector.ChildUpdates != null && update.Detector.ChildUpdates.Length > 0)
                    result.Add(update);
                else
                    result.Insert(0, update);
            }
            return (Update[])result.ToArray(typeof(Update));
        }

        /// <summary>
        /// Returns only updates without a co-requisite list. The recursive call's result is
        /// discarded; an update whose co-requisites are being walked further up is not walked
        /// again, so co-requisites that list each other end the recursion.
        /// </summary>
        private Update[] GetUncoreqUpdates(Update[] ups) {
            ArrayList result = new ArrayList();
            foreach (Update update in ups) {
                if (update.Detector != null && update.Detector.CoreqUpdates != null) {
                    if (ordering.IndexOf(update) < 0) {
                        ordering.Add(update);
                        GetUncoreqUpdates(update.Detector.CoreqUpdates);
                        ordering.Remove(update);
                    }
                }
                else {
                    result.Add(update);
                }
            }
            return (Update[])result.ToArray(typeof(Update));
        }

        private Update[] OrderUpdatesByRebootType(Update[] ups) {
            ArrayList result = new ArrayList();
            foreach (Update update in ups) {
                // A null reboot counts as no reboot. Reboot types other than forced reboot and
                // shutdown keep their input order.
                if ((update.Package.Reboot == null) || ((update.Package.Reboot.Type != RebootType.RebootForced)
                    && update.Package.Reboot.Type != RebootType.Shutdown))
                    result.Add(update);
            }
            foreach (Update update in ups) {
                if ((update.Package.Reboot != null) && (update.Package.Reboot.Type == RebootType.RebootForced))
                    result.Add(update);
            }
            foreach (Update update in ups) {
                if ((update.Package.Reboot != null) && (update.Package.Reboot.Type == RebootType.Shutdown))
                    result.Add(update);
            }
            return (Update[])result.ToArray(typeof(Update));
        }

        /// <summary>
        /// Keeps only updates that appear in updates. Each update's children, ordered recursively,
        /// are moved to the end of the result so they come after their parent. An update whose
        /// children are being ordered further up is skipped, so co-requisites that list each other
        /// end the recursion.
        /// </summary>
        private Update[] OrderUpdatesByCoreq(Update[] ups, Update[] updates) {
            ArrayList result = new ArrayList();
            foreach (Update upd in ups) {
                if (ordering.IndexOf(upd) >= 0)
                    continue;
                foreach (Update update in updates) {
                    if (update.Equals(upd) && result.IndexOf(upd) < 0)
                        result.Add(upd);
                }
                if (upd.Detector != null && upd.Detector.ChildUpdates != null) {
                    ordering.Add(upd);
                    FilterUpdates(result,
                        OrderUpdatesByCoreq(upd.Detector.ChildUpdates, updates));
                    ordering.Remove(upd);
                }
            }
            return (Update[])result.ToArray(typeof(Update));
        }

        /// <summary>
        /// Moves an entry that is already present to the end instead of duplicating it.
        /// </summary>
        private void FilterUpdates(ArrayList list, Update[] updates) {
            foreach (Update update in updates) {
                if (list.IndexOf(update) >= 0) list.Remove(update);
                list.Add(update);
            }
        }

        private string GetUpdateListAsString(Update[] ups) {
            StringBuilder result = new StringBuilder();
            foreach (Update upd in ups) {
                string reboot;
                if (upd.Package.Reboot != null) {
                    reboot = ((int) upd.Package.Reboot.Type).ToString();
                }
                else {
                    reboot = "null";
                }
                result.AppendFormat("{0}[reboot type {1}]{2}", upd.Title, reboot, System.Environment.NewLine);
            }
            return result.ToString();
        }
    }
}
