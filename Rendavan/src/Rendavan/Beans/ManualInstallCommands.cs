/*
 * Holds the settings for a manual installation run: the command text, a ManualInstallType, an
 * integer return code, a user-context flag and an extract command. Each property is a plain
 * pass-through to its private field.
 */
using System;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Beans {

    /// <summary>
    /// This class represents the Install Commands to launch the installation
    /// of the update.
    /// </summary>
    public class ManualInstallCommands {

        /// <summary>
        /// The command strings stay null until assigned.
        /// </summary>
        private string manualInstallCommand = null;
        /// <summary>
        /// Defaults to ManualInstallType.cmd.
        /// </summary>
        private ManualInstallType type = ManualInstallType.cmd;
        /// <summary>
        /// Unlike InstallCommands, the return code here is an int that starts at -1 rather than a
        /// string.
        /// </summary>
        private int rc = -1;
        private bool userContext = false;
        private string extractCommand = null;

        public ManualInstallCommands() {
        }

        public string ManualInstallCommand {
            get {
                return manualInstallCommand;
            }

            set {
                manualInstallCommand = value;
            }
        }

        public ManualInstallType Type {
            get {
                return type;
            }

            set {
                type = value;
            }
        }

        public int RC {
            get {
                return rc;
            }

            set {
                rc = value;
            }
        }

        public bool UserContext {
            get {
                return userContext;
            }

            set {
                userContext = value;
            }
        }

        public string ExtractCommand {
            get {
                return extractCommand;
            }

            set {
                extractCommand = value;
            }
        }
    }
}
