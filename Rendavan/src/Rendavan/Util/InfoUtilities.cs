using System;

namespace Rendavan.Util
{
    public class InfoUtilities
    {
        #region DLLImport
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        public static extern int GetDriveType(string lpRootPathName);  
        #endregion //DLLImport
        #region Fields
        /// <summary>
        /// The location where the application is running
        /// </summary>
        private static string applicationDirectory = string.Empty;
        /// <summary>
        /// The path of the local repository where the application will search for the 
        /// updates xmls
        /// </summary>
        private static string searchRepository = string.Empty;
        /// <summary>
        /// The path of the local repository where the application will store all the downloaded
        /// updates
        /// </summary>
        private static string installRepository = string.Empty;
        /// <summary>
        /// The path of the directory where the logs will be written
        /// </summary>
        private static string logDirectory = string.Empty;
        /// <summary>
        /// The name of the log file
        /// </summary>
        private static string logName = string.Empty;
        /// <summary>
        /// Where the app directory is writable
        /// </summary>
        private static bool isAppDirWritable = true;
        /// <summary>
        /// If the repository is writable
        /// </summary>
        private static bool isRepositoryWritable = true;

        /// <summary>
        /// Path of the Egather file
        /// </summary>
        private static string egatherFilePath = string.Empty;
        /// <summary>
        /// Where the app directory is CD//DVD path
        /// </summary>
        private static bool isAppCDPath = false;


        /// <summary>
        /// Path of the external files
        /// </summary>
        private static string externalFilePath = string.Empty;
        /// <summary>
        /// Build Date of the SDK
        /// </summary>
        private static string buildDate = string.Empty;
        /// <summary>
        /// Build Version of the SDK
        /// </summary>
        private static string buildVersion = string.Empty;
        #endregion Fields
        #region Properties


        /// <summary>
        /// Directory where the application is running.
        /// </summary>
        /// 

        public static string ApplicationDirectory
        {
            get
            {
                return applicationDirectory;
            }
            set
            {
                applicationDirectory = value;
            }

        }

        /// <summary>
        /// Where the application will search for the updates.
        /// </summary>


        public static string SearchRepository
        {
            get { return searchRepository; }
            set { searchRepository = value; }
        }

        /// <summary>
        /// Where the application will install the downloaded files.
        /// </summary>

        public static string InstallRepository
        {
            get { return installRepository; }
            set { installRepository = value; }
        }

        /// <summary>
        /// Where the log files will be created.
        /// </summary>

        public static string LogDirectory
        {
            get { return logDirectory; }
            set { logDirectory = value; }
        }

        /// <summary>
        /// The name of the log file.
        /// </summary>

        public static string LogName
        {
            get { return logName; }
            set { logName = value; }
        }
        public static string EgatherFilePath
        {
            get { return egatherFilePath; }
            set { egatherFilePath = value; }
        }
        public static bool IsAppDirWritable
        {
            get { return isAppDirWritable; }
            set { isAppDirWritable = value; }
        }
        public static bool IsRepositoryWritable
        {
            get { return isRepositoryWritable; }
            set { isRepositoryWritable = value; }
        }
        public static bool IsAppCDPath
        {
            get { return isAppCDPath ; }
            set { isAppCDPath = value; }
        }

        /// <summary>
        /// Network paths starting with a backslash and http paths count as not writable. Other
        /// paths are judged by the drive type of their first two characters. Paths shorter than two
        /// characters throw.
        /// </summary>
        public static bool IfWritable(string path)
        {
            bool writable = true;
            
            if (path.StartsWith("\\")|| path.ToUpper().StartsWith("HTTP"))
            {
                return false;
            }
            // Substring(0, 2) passes a bare "C:" form for the drive letter.
            int driveType = GetDriveType(path.Substring(0, 2));
            switch (driveType)
            {
                // Drive types 4 and 5 make the path not writable. Type 5 is the one IfCDPath
                // treats as a CD.
                case 4:
                case 5:
                    writable = false;
                    break;
                default:
                    writable = true;
                    break;

            }
            return writable;
        }
        public static bool IfCDPath(string path)
        {
            bool isCD = false;

            // Unlike IfWritable, an http path is not excluded here. Only a leading backslash
            // returns early.
            if (path.StartsWith("\\"))
            {
                return false;
            }
            // The same two-character drive lookup applies, so the path must be at least two
            // characters long.
            int driveType = GetDriveType(path.Substring(0, 2));
            switch (driveType)
            {
                case 5://cd
                    isCD = true;
                    break;
                     
                default:
                    isCD = false;
                    break;

            }
            return isCD;
        }


        /// <summary>
        /// The name of the external file path.
        /// </summary>

        public static string ExternalFilePath
        {
            get { return externalFilePath; }
            set { externalFilePath = value; }
        }

        /// <summary>
        /// The build date of the Rendavan
        /// </summary>
        public static string BuildDate
        {
            get { return buildDate; }
            set { buildDate = value; }
        }

        /// <summary>
        /// The Build version of the Rendavan 
        /// </summary>
        public static string  BuildVersion
        {
            get { return buildVersion; }
            set { buildVersion = value; }
        }
        #endregion Properties


    }
}
