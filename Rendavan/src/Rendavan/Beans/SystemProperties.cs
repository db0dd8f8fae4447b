using System;

namespace Rendavan.Beans {

    /// <summary>
    /// This class represents the SystemProperties of the machine we are working with (Operating System, Operating System Language, Machine Type&Model).
    /// </summary>
    public class SystemProperties {

        /// <summary>
        /// Plain holder for machine facts; every value is null until set by the caller.
        /// </summary>
        String os = null;


        String osLanguage = null;


        String mtm = null;


        /// <summary>
        /// Values are set by the caller through the properties; nothing is read from the machine
        /// here.
        /// </summary>
        public SystemProperties() {
        }

        public String Os {
            get {
                return os;
            }

            set {
                os = value;
            }
        }

        public String OsLanguage {
            get {
                return osLanguage;
            }

            set {
                osLanguage = value;
            }
        }

        public String Mtm {
            get {
                return mtm;
            }

            set {
                mtm = value;
            }
        }
    }
}
