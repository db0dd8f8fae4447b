/*
 * Starts the installer's windowed interface at a chosen first screen: welcome, search progress,
 * pick list, install results or install progress. Every public entry point runs the same startup:
 * InitializeGUI sets the skin, language resources and content mode, then the SuSdk singleton is
 * fetched. Each known startup exception is turned into an error message box and clears the
 * displayGUI flag. If the flag is still set, a GUIModel naming the first screen is built, given
 * any data that screen needs, and handed with the SDK to a GUIController whose StartGUI runs the
 * interface. Otherwise the process exits with CommandLineParameters.AppReturnCode. Two public
 * static fields, noReboot and packageFolder, are shared across calls.
 */
using System;
using Rendavan.Gui.FlowScreens;
using Rendavan.CommandLine;
using Rendavan.Gui.Util;
using Rendavan.Nls;
using Rendavan.Sdk;
using Rendavan.Sdk.Exceptions;
using Rendavan.Util;
using Rendavan.Util.Log;
using Rendavan.Environment;
using Telrevex.Nls;
using Telrevex.Util;
using System.Windows.Forms;
using Rendavan.Beans;

namespace Rendavan.Gui
{
    /// <summary>
    /// This class is the GUI system’s user interface manager. Once the entire application has been loaded, an instance of this class, will be created. This Manager will constantly be needed to initialize and transition between each of the views.
    /// </summary>
    public class GUIManager
    {
        /// <summary>
        /// Creates a GUI system and its version
        /// </summary>
        public static void InitializeGUI()
        {
            // Parses the environment's skin name into a DualSkins value with ignoreCase set to
            // true, so a name that differs from a member only in letter case still matches. A null
            // name or one that matches no member makes Enum.Parse throw. That exception is not one
            // of the installer's own types, so the callers below handle it in their general
            // Exception catch.
            Rendavan.Gui.Util.ResourceManager.Skin = (Rendavan.Gui.Util.ResourceManager.DualSkins)Enum.Parse(typeof(Rendavan.Gui.Util.ResourceManager.DualSkins), Rendavan.Environment.EnvironmentManager.Instance.Skin, true);

            // Points the GUI resource manager at the shared NLS resources. Later lookups such as
            // ResourceManager.GetString and ProductName in the instance-running handler read their
            // text through this.
            Rendavan.Gui.Util.ResourceManager.Nls = NlsResources.Instance;

            // Copies the content mode into EnvironmentUtilities so GUI utility code reads the same
            // value as the environment manager.
            EnvironmentUtilities.ContentMode = EnvironmentManager.Instance.ContentMode;
        }

        /// <summary>
        /// starts the user interface ( inturn the first view ) for the user to interact and perform the required operations in Thin Installer
        /// </summary>
        public static void StartGUI()
        {
            // The logger is fetched before the try block so every catch below can use it.
            RendavanLogger logger = RendavanLogger.Instance;

            ///An SU SDK instance
            SuSdk suSDK = null;

            // Starts as true. Each catch clears it, and it alone decides between launching the
            // controller and exiting the process.
            bool displayGUI = true;

            // InitializeGUI runs before SuSdk.Instance is read. If the SDK step throws, the skin
            // and resource manager are already set, so the handlers can use resource lookups.
            try
            {
                InitializeGUI();
                suSDK = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                // The text is a literal and not a resource lookup, because the language resources
                // are what failed to load.
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (AnotherInstanceRunningException ex)
            {
                logger.Info("Instance Already Running Exception");
                // An empty argument array is passed, so the resource string is used with nothing
                // substituted into it. The title comes from the resource manager's product name.
                Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING", new string[0]), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (EnvManRebootException ex)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please wait while Thin Installer restarts.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
                // Asks the SDK to restart the application. displayGUI is already false, so control
                // still reaches the Exit call after the try block.
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException ex)
            {
                logger.Info("Environment Manager will shutdown the application.");
                // Shutdown differs from the reboot case only in its message and in making no
                // restart request. Both end in the Exit call below.
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please contact the Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (Exception ex)
            {
                // Catches anything not handled above, including a skin name that Enum.Parse
                // rejects.
                logger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("Thin Installer could not start properly.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }

            if (displayGUI)
            {
                // The model starts on the welcome screen. The controller gets the SDK instance,
                // which is non-null here because displayGUI stays true only when the try block
                // finished.
                GUIController mGuiController = new GUIController(suSDK, new GUIModel(ScreenNames.WELCOME));

                // Passes false, as every entry point does except StartGUI(string).
                mGuiController.StartGUI(false);
            }
            else
            {
                // Ends the process with whatever return code the command-line layer holds. Nothing
                // after this point in the method runs.
                System.Environment.Exit(CommandLineParameters.AppReturnCode);
            }
        }

        /// <summary>
        /// Same startup and error handling as StartGUI(), but the controller opens on the
        /// search-progress screen and is started with false.
        /// </summary>
        public static void StartSearchProgressGUI()
        {
            RendavanLogger logger = RendavanLogger.Instance;

            ///An SU SDK instance
            SuSdk suSDK = null;

            bool displayGUI = true;

            try
            {
                InitializeGUI();
                suSDK = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (AnotherInstanceRunningException ex)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING", new string[0]), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (EnvManRebootException ex)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please wait while Thin Installer restarts.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException ex)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please contact the Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (Exception ex)
            {
                logger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("Thin Installer could not start properly.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }

            if (displayGUI)
            {
                // Opens directly on the search-progress screen and skips the welcome screen.
                GUIController mGuiController = new GUIController(suSDK, new GUIModel(ScreenNames.SEARCH_PROGRESS));

                mGuiController.StartGUI(false);


            }
            else
            {
                System.Environment.Exit(CommandLineParameters.AppReturnCode);
            }
        }

        /// <summary>
        /// When true, the next StartResultsGUI call forces the summary's RebootNeeded to false and
        /// then clears this flag, so it affects only one results screen.
        /// </summary>
        public static bool noReboot = false;
        /// <summary>
        /// Holds the path last given to StartGUI(string). It starts empty and keeps its value
        /// between calls.
        /// </summary>
        public static string packageFolder = "";
        /// <summary>
        /// Like StartSearchProgressGUI, except that it first records the path in packageFolder and
        /// starts the controller with true.
        /// </summary>
        public static void StartGUI(string path)
        {
            // Assigned before initialization, so the path is kept even if startup fails and the
            // process exits.
            packageFolder = path;
            RendavanLogger logger = RendavanLogger.Instance;

            ///An SU SDK instance
            SuSdk suSDK = null;

            bool displayGUI = true;

            try
            {
                InitializeGUI();
                suSDK = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (AnotherInstanceRunningException ex)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING", new string[0]), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (EnvManRebootException ex)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please wait while Thin Installer restarts.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException ex)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please contact the Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (Exception ex)
            {
                logger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("Thin Installer could not start properly.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }

            if (displayGUI)
            {
                GUIController mGuiController = new GUIController(suSDK, new GUIModel(ScreenNames.SEARCH_PROGRESS));

                // This is the only call in the class that passes true to the controller.
                mGuiController.StartGUI(true);

            }
            else
            {
                System.Environment.Exit(CommandLineParameters.AppReturnCode);
            }
        }

        /// <summary>
        /// Start a gui showing the pick list of updates.
        /// </summary>
        public static void StartPickListGUI(Update[] updates)
        {
            RendavanLogger logger = RendavanLogger.Instance;

            ///An SU SDK instance
            SuSdk suSDK = null;

            bool displayGUI = true;

            try
            {
                InitializeGUI();
                suSDK = SuSdk.Instance;
                // Loads the caller's updates into the SDK inside the try block. A failure here is
                // handled like any other startup error and ends in Exit instead of showing the
                // pick list.
                suSDK.ReloadUpdates(updates);
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (AnotherInstanceRunningException ex)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING", new string[0]), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (EnvManRebootException ex)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please wait while Thin Installer restarts.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException ex)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please contact the Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (Exception ex)
            {
                logger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("Thin Installer could not start properly.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }

            if (displayGUI)
            {
                // The model opens on the pick list. The same array given to the SDK is also placed
                // on the model as PickListUpdates.
                GUIModel guiModel = new GUIModel(ScreenNames.PICK_LIST);
                guiModel.PickListUpdates = updates;

                GUIController mGuiController = new GUIController(suSDK, guiModel);

                mGuiController.StartGUI(false);
            }
            else
            {
                System.Environment.Exit(CommandLineParameters.AppReturnCode);
            }
        }

        /// <summary>
        /// Start a gui showing the results of the installation.
        /// </summary>
        public static void StartResultsGUI(Update[] updates)
        {
            // Before showing results, each update's Package is reloaded from its package file, and
            // the whole array is then summarized for the results screen.
            RendavanLogger logger = RendavanLogger.Instance;

            ///An SU SDK instance
            SuSdk suSDK = null;

            bool displayGUI = true;

            try
            {
                InitializeGUI();
                suSDK = SuSdk.Instance;

                // A null or empty array skips the reload step. The array is still passed to
                // ParseResults below.
                if (updates != null && updates.Length > 0)
                {
                    for (int i = 0; i < updates.Length; i++)
                    {
                        // Each update has its own try block, so one bad entry is logged and the
                        // loop goes on to the next entry.
                        try
                        {
                            // The comparison is on the uppercased URL, so "http:", "HTTPS:" and
                            // any other value starting with those four letters all take this
                            // branch. A null ServerURL throws here and lands in the inner catch.
                            if (updates[i].ServerURL.ToUpper().StartsWith("HTTP"))
                            {
                                // For web-served updates the package is read from the local
                                // download path. The path is a plain concatenation, so LocalPath
                                // needs its own trailing separator: for example, "C:\dl\" plus
                                // "pkg.xml" gives "C:\dl\pkg.xml".
                                Update temp = new Update(updates[i].LocalPath + updates[i].FileName);
                                updates[i].Package = temp.Package;
                            }
                            else
                            {
                                // Other updates are read straight from their server location,
                                // again by plain concatenation of ServerURL and FileName.
                                Update temp = new Update(updates[i].ServerURL + updates[i].FileName);
                                // Only the Package is copied from the freshly built Update. The
                                // other fields of updates[i] keep the caller's values.
                                updates[i].Package = temp.Package;
                            }
                        }
                        catch (Exception e)
                        {
                            // Logged at Info level, not Severe. The failed update keeps whatever
                            // Package it had before the loop.
                            logger.Info("Error loading update: " + updates[i].ServerURL + updates[i].FileName, e);
                        }
                    }
                }
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (AnotherInstanceRunningException ex)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING", new string[0]), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (EnvManRebootException ex)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please wait while Thin Installer restarts.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException ex)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please contact the Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (Exception ex)
            {
                logger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("Thin Installer could not start properly.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }

            if (displayGUI)
            {

                GUIModel guiModel = new GUIModel(ScreenNames.RESULTS);
                // The summary is built from the same array after the package reload. Any update
                // whose reload failed is included with its earlier Package.
                guiModel.InstallationSummary = Rendavan.Gui.Util.Tools.ParseResults(updates);
                // A set noReboot flag overrides the parsed RebootNeeded value for this one results
                // screen.
                if(noReboot) 
                {
                    guiModel.InstallationSummary.RebootNeeded = false;
                    // Clearing the flag here limits the override to a single call.
                    noReboot = false;
                }
                GUIController mGuiController = new GUIController(suSDK, guiModel);

                // The controller opens on the results screen with the summary already attached to
                // the model.
                mGuiController.StartGUI(false);
            }
            else
            {
                System.Environment.Exit(CommandLineParameters.AppReturnCode);
            }
        }

        /// <summary>
        /// Start a gui when updates start to apply.
        /// </summary>
        public static void StartInstallProgressGUI()
        {
            // Same startup and error handling as StartGUI(), but the controller opens on the
            // install-progress screen.
            RendavanLogger logger = RendavanLogger.Instance;

            SuSdk suSDK = null;

            bool displayGUI = true;

            try
            {
                InitializeGUI();
                suSDK = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("Thin Installer has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                logger.Severe("Critical Nls problem detected.", ex);
                displayGUI = false;
            }
            catch (AnotherInstanceRunningException ex)
            {
                logger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(Rendavan.Gui.Util.ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING", new string[0]), Rendavan.Gui.Util.ResourceManager.ProductName, "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (EnvManRebootException ex)
            {
                logger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please wait while Thin Installer restarts.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException ex)
            {
                logger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the Thin Installer configuration settings. Please contact the Support Center.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }
            catch (Exception ex)
            {
                logger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("Thin Installer could not start properly.", "Thin Installer", "", Messages.MessageType.ERROR, false);
                displayGUI = false;
            }

            if (displayGUI)
            {
                // The model holds only the screen name. No update list or summary is set before
                // the controller starts.
                GUIController mGuiController = new GUIController(suSDK, new GUIModel(ScreenNames.INSTALL_PROGRESS));

                mGuiController.StartGUI(false);
            }
            else
            {
                // As in every entry point, a failed startup ends the process here with the
                // command-line return code.
                System.Environment.Exit(CommandLineParameters.AppReturnCode);
            }
        }
    }
}
