/*
 * Holds the settings for running an installation: a local path, an install type, the install and
 * extract command text, return-code strings, a user-context flag, and driver data (INF file,
 * manufacturer, device descriptors). Every property only reads or writes its backing field with no
 * validation or cross-checks. Callers can therefore set and read the values in any order.
 */
using System;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Beans {
    /// <summary>
    /// This class represents the Install Commands to launch the installation of the update.
    /// </summary>
    public class InstallCommands {

        /// <summary>
        /// Null until assigned; LocalPath returns null unchanged if nothing was set.
        /// </summary>
        string localPath = null;

        /// <summary>
        /// Defaults to InstallType.cmd when the caller never assigns Type.
        /// </summary>
        InstallType type = InstallType.cmd;

        /// <summary>
        /// Starts as ReturnCodeType.nulltype. ReturnType is not tied to whether RC or RCfailure has
        /// been given a value.
        /// </summary>
        ReturnCodeType returntype = ReturnCodeType.nulltype;

        string extractCommand = null;

        /// <summary>
        /// RC and RCfailure start as empty strings rather than null, so reading them before any set
        /// never yields null.
        /// </summary>
        string rc = "";

        string rcfailure = "";

        /// <summary>
        /// Get/Set the LocalPath
        /// </summary>
        public string LocalPath {
            get {
                return localPath;
            }

            set {
                localPath = value;
            }
        }

        /// <summary>
        /// returns the type of return codes (rc or rc failure)
        /// </summary>
        public ReturnCodeType ReturnType {
            get { return returntype; }
            set { returntype = value; }
        }

        string installCommand = null;

        /// <summary>
        /// False unless set, so UserContext reads false by default.
        /// </summary>
        bool userContext = false;

        string infFile = null;

        string mfg = null;

        /// <summary>
        /// DeviceDescriptors stores and returns this array reference itself, so a caller that
        /// changes the array's elements changes what this object holds.
        /// </summary>
        string[] deviceDesc = null;

        public InstallCommands() {
        }

        public String[] DeviceDescriptors {
            get { return deviceDesc; }
            set { deviceDesc = value; }
        }

        public String Manufacturer {
            get {
                return mfg;
            }

            set {
                mfg = value;
            }
        }

        public String InfFile {
            get {
                return infFile;
            }

            set {
                infFile = value;
            }
        }

        public String InstallCommand {
            get {
                return installCommand;
            }

            set {
                installCommand = value;
            }
        }

        public string RC {
            get {
                return rc;
            }

            set {
                rc = value;
            }
        }

        public string RCfailure {
            get { return rcfailure; }
            set { rcfailure = value; }
        }

        public bool UserContext {
            get {
                return userContext;
            }

            set {
                userContext = value;
            }
        }

        public InstallType Type {
            get {
                return type;
            }

            set {
                type = value;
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
