using System;
using Rendavan.Environment;
using Rendavan.Gui.FlowScreens;
using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.Beans;
using Rendavan.Gui.Util;

namespace Rendavan.Gui
{
    /// <summary>
    /// This class is responsible for containing all of the settings that are needed to allow the GUI system to function. Each different view may look at certain pieces of data that need to be passed in and the GUI manger would contain this data.
    /// </summary>
    public class GUIModel
    {
        /// Instance of the system properties
        private SystemProperties sysproperties;

        /// Instance of result info parsed from update.properties
        private ResultsInfo results;

        /// Instance of messages representing a portion of the installation summary. Defines overall status.
        private Messages messages;

        /// List to store all the updates 
        private Update[] picklistupdates;

        /// List to store all the updates 
        private Update[] updatestoinstall;

        /// used to capture button on status
        private bool sessiondisplaylicenseonsettings;
        /// used to capture button on status
        private bool displaylicenseonsettings;

        /// used to capture button on status
        private bool sessiondisplaylicenseonpicklist;
        /// used to capture button on status
        private bool displaylicenseonpicklist;

        /// the screen name currently being accessed
        private string currentscreen;

        /// used to capture button on status
        private bool sessiondisplayuserinformation;
        /// used to capture button on status
        private bool displayuserinformation;

        /// An instance of the logger to use
        private RendavanLogger logger = RendavanLogger.Instance;

        /// Temp variable to determine if the MTM page should be shown.
        private bool promptMTM = false;

        /// disk drive of the machine
        private string logicaldisk = string.Empty;

        /// <summary>
        /// Constructor of the GUIModel. This constructor initializes all the action sets.
        /// </summary>
        public GUIModel(string screen)
        {
            logger.Fine("Creating GUI Model");

            currentscreen = screen;

            displayuserinformation = false;
            // Session copies start equal to the stored settings; the setters below only ever clear
            // the session copy, so a value can be turned off for this run but never turned back
            // on.
            sessiondisplayuserinformation = displayuserinformation;

            // Comes from the environment's license-notice setting through ParseTrueFalse, so the
            // pick list shows the license notice only when that setting parses as true.
            displaylicenseonpicklist = Tools.ParseTrueFalse(Rendavan.Environment.EnvironmentManager.Instance.DisplayLicenseNotice);
            sessiondisplaylicenseonpicklist = displaylicenseonpicklist;

            // Creates and instance of messages.
            messages = new Messages();
        }

        /// <summary>
        /// Property to indicate the current screen.
        /// </summary>
        public string CurrentScreen
        {
            get { return currentscreen; }
            set { currentscreen = value; }
        }

        /// <summary>
        /// Property to get messages instance
        /// </summary>
        public Messages Messages
        {
            get { return messages; }
        }

        /// <summary>
        /// Property to set the display user information for the session.
        /// </summary>
        public bool DisplayUserInformation
        {
            // The assigned value is ignored; any assignment clears the session flag.
            set { sessiondisplayuserinformation = false; }
        }

        /// <summary>
        /// Property to set and get the system properties.
        /// </summary>
        public SystemProperties SystemProperties
        {
            get { return sysproperties; }
            set { sysproperties = value; }
        }

        /// <summary>
        /// Property to set display the license type.
        /// </summary>
        public bool SessionDisplayLicenseOnPickList
        {
            get { return sessiondisplaylicenseonpicklist; }
            // Any assignment, true or false, sets the session flag to false.
            set { sessiondisplaylicenseonpicklist = false; }
        }

        /// <summary>
        /// Property to set and display the license type.
        /// </summary>
        public bool DisplayLicenseOnPickList
        {
            get { return displaylicenseonpicklist; }
            set
            {
                // Any assignment both saves "NO" to the environment setting and hides the notice
                // for the rest of this session, while the getter still returns the value read at
                // construction.
                EnvironmentManager.Instance.DisplayLicenseNotice = "NO";
                sessiondisplaylicenseonpicklist = false;
            }
        }

        /// <summary>
        /// Method to set the List that has the updates but still not applied.
        /// </summary>
        public Update[] PickListUpdates
        {
            get { return picklistupdates; }
            set { picklistupdates = value; }
        }

        /// <summary>
        /// Getter for drive letter of the machine.
        /// </summary>
        public string LogicalDisk
        {
            get
            {
                // Computed lazily on first read and then cached, because empty is the marker for
                // "not yet computed".
                if (logicaldisk.Equals(string.Empty))
                    logicaldisk = InfoUtilities.ApplicationDirectory.Substring(0, 2);
                return logicaldisk;
            }
        }

        /// <summary>
        /// Accessor to set list of updates to install.
        /// </summary>
        public Update[] UpdatesToInstall
        {
            get { return updatestoinstall; }
            set { updatestoinstall = value; }
        }

        /// <summary>
        /// Accessor to set an instance of the installation summary.
        /// </summary>
        public ResultsInfo InstallationSummary
        {
            get { return results; }
            set { results = value; }
        }

        /// <summary>
        /// Never assigned anywhere in this class, so it always returns false.
        /// </summary>
        public bool PromptMTM
        {
            get { return promptMTM; }
        }
    }
}
