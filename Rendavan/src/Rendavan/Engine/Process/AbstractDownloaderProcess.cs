/*
 * Shared base for the download processes: it supplies the group name and flattens the session's
 * requested updates into one list of files to fetch. GetUpdatesList copies the request, then picks
 * the files that fit the session state: descriptor and external files for applicability, installer
 * files for installation, and license or readme files for viewing. A null request or an unknown
 * state gives an empty list, and an unknown state also logs a severe message. The logger and the
 * environment manager are static, so every subclass shares them.
 */
using System.Collections;
using System.Diagnostics;

using Telrevex.Util;
using Log = Telrevex.Util.Log;

using Rendavan.Util.Log;

using Rendavan.Sdk;
using Rendavan.Beans;
using Rendavan.Environment;

namespace Rendavan.Engine.Process
{
    public abstract class AbstractDownloaderProcess : AbstractProcess
    {
        #region Constants
        protected const string GROUP_PROCESS_NAME = "DownloaderGroup";
        #endregion

        protected static RendavanLogger logger = RendavanLogger.Instance;
        protected static EnvironmentManager em = EnvironmentManager.Instance;

        #region IProcess implementation
        /// <summary>
        /// It returns group process name. 
        /// e.g. DownloaderGroup
        /// </summary>
        /// <value></value>
        public override string GroupProcessName
        {
            get
            {
                return GROUP_PROCESS_NAME;
            }
        }
        #endregion

        /// <summary>
        /// It gets the list of updates form the Session.
        /// </summary>
        /// <returns>The list of updates</returns>
        protected IList GetUpdatesList()
        {
            // The capacity of 25 is only a starting size. TrimToSize below shrinks the list to the
            // files actually added.
            ArrayList updatesList = new ArrayList(25);

            // With no request the method still returns a list, an empty one, and never null.
            if (session.UpdateRequest != null)
            {
                // Add all files of the updates
                ArrayList updatesRequest = new ArrayList(session.UpdateRequest);

                logger.Logger.Log(Log.Level.Info, "The current session state is-> " + session.SessionState);
                switch (session.SessionState)
                {
                    case Session.State.APPLICABILITY:
                        // Each update's files are appended in request order, so the result holds
                        // the files of every requested update one after another.
                        foreach (Update up in updatesRequest)
                        {
                            updatesList.AddRange(up.GetXmlDescriptorFile());
                            updatesList.AddRange(up.GetExternalFiles());
                        }
                        break;
                    case Session.State.INSTALLATION:
                        foreach (Update up in updatesRequest)
                            updatesList.AddRange(up.GetInstallerFiles());
                        break;
                    case Session.State.VIEW_LICENSE:
                        foreach (Update up in updatesRequest)
                            updatesList.AddRange(up.GetLicenseFiles());
                        break;
                    case Session.State.VIEW_README:
                        foreach (Update up in updatesRequest)
                            updatesList.AddRange(up.GetReadmeFiles());
                        break;
                    default:
                        logger.Logger.Log(Log.Level.Severe, "Not a valid status was received");
                        break;
                }
            }
            updatesList.TrimToSize();
            return updatesList;
        }
    }
}
