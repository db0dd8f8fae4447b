/*
 * Passes the session's requested updates through as its response without filtering. Start appends
 * the whole request to a list built in the constructor, then MergeSessions makes that same list
 * the session's UpdateResponse. The list is never cleared, so calling Start again on the same
 * instance appends the request a second time.
 */
using Rendavan.Beans;
using Rendavan.CommandLine;

using System.Collections;

namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Summary description for SessionStorageProcess.
    /// </summary>
    public class SessionStorageProcess : AbstractProcess
    {
        private const string PROCESS_NAME = "SessionStorageProcess";
        /// <summary>
        /// Created once in the constructor; after MergeSessions the session's UpdateResponse refers
        /// to this same list, so later changes to either are seen through both.
        /// </summary>
        private ArrayList aryUpdateResponse = null;
        private string GROUPPROCESSNAME = "HelpCenterGroup";
        private int nSession = -1;

        private int nIndex = 0;

        public SessionStorageProcess(int nSes)
        {
            this.nSession = nSes;
            this.aryUpdateResponse = new ArrayList();
        }
        #region IProcess Members

        public override Sdk.Event.IEvent progress
        {
            get
            {
                // Only the two names are set; Progress keeps its default value.
                Sdk.Event.CommonProcessEvent cpe = new Sdk.Event.CommonProcessEvent();
                cpe.ProcessName = processName;
                cpe.GroupProcessName = GROUPPROCESSNAME;

                return cpe;
            }
        }
        public override void PreProcess()
        {
            this.nIndex++;
        }
        public override void PostProcess()
        {
        }
        public override void Start()
        {
            this.aryUpdateResponse.AddRange(this.session.UpdateRequest);
            this.MergeSessions();
            
        }
        public override void Cancel()
        {
        }
        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }
        public override string GroupProcessName
        {
            get
            {
                return this.GROUPPROCESSNAME;
            }
        }
        /// <summary>
        /// Returns true on every call.
        /// </summary>
        public bool MergeSessions()
        {
            this.session.UpdateResponse = this.aryUpdateResponse;
            return true;
        }

        #endregion


    }
}
