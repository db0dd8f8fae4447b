/*
 * Chooses a usable log directory, opens one process-wide TelrevexLogger there, and exposes
 * level-named wrappers over it. The constructor falls back to a ThinInstallerLog folder under
 * common application data whenever InfoUtilities.LogDirectory is empty, cannot be created or
 * cannot be written to. The resolved directory is written back to InfoUtilities.LogDirectory. The
 * static LogName and LogLevel are read while the single instance is being built. Assigning them
 * afterwards does not move or re-level the logger that already exists. Every construction also
 * deletes files in the log directory that are more than three days old.
 */
using System;
using Rendavan.Sdk;
using System.Collections;  // for collection classes.
using System.IO;
using Telrevex.Util.Log;


namespace Rendavan.Util.Log
{
    public class RendavanLogger
    {
        private const String LOGS_FOLDER = "\\logs\\";
        private const String KEY_LOG_NAME = "FileName";
        private const String KEY_LOG_LEVEL = "Level";
        private const String DEF_LOG_NAME = "Update_log.txt";
        private const String DEF_LOG_LEVEL = "Info";

        private readonly int logLifeDays;

        private static String logName = null;
        private static String logLevel = null;

        private ILogger logger;
        private String logDir;
        private static RendavanLogger instance = null;

        //build version
        private readonly String RENDAVAN_BUILD;

        private RendavanLogger()
        {
            logLifeDays = 3;
            logger = null;
            logDir = null;

            RENDAVAN_BUILD = "Thin Installer build: "; //this is the version + build
            logDir = InfoUtilities.LogDirectory;

            // The fallback path ends with a separator because file names are later joined to
            // logDir by plain string concatenation.
            if (logDir.Equals(String.Empty))
            {
                logDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "ThinInstallerLog") 
                    + System.IO.Path.DirectorySeparatorChar;
            }
            // the fallback log folder is the Common Application Data folder, which is user-independent
            if (!System.IO.Directory.Exists(logDir))
            {
                // If the configured folder cannot be created, the common fallback folder is used
                // instead.
                try
                {
                    System.IO.Directory.CreateDirectory(logDir);
                }
                catch (Exception)
                {
                    logDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "ThinInstallerLog")
                    + System.IO.Path.DirectorySeparatorChar;

                    if (!System.IO.Directory.Exists(logDir))
                        System.IO.Directory.CreateDirectory(logDir);
                }
            }
            else
            {
                //the path exists, test if we have rights to write at it
                try
                {
                    // An existing folder is probed by creating and deleting a file; any failure
                    // switches to the fallback folder.
                    System.IO.StreamWriter w = System.IO.File.CreateText(System.IO.Path.Combine(logDir, "testFile1"));
                    w.Close();
                    System.IO.File.Delete(System.IO.Path.Combine(logDir, "testFile1"));
                }
                catch (Exception)
                {
                    //switch to a new directory
                    logDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "ThinInstallerLog")
                    + System.IO.Path.DirectorySeparatorChar;

                    if (!System.IO.Directory.Exists(logDir))
                        System.IO.Directory.CreateDirectory(logDir);

                }

            }
            try
            {
                // FileStream.Name is a full path, so GetDirectoryName yields an absolute directory
                // without a trailing separator. If the probe fails, InfoUtilities.LogDirectory
                // keeps its earlier value.
                using (FileStream fs = new System.IO.FileStream(System.IO.Path.Combine(logDir, "testFile2"), FileMode.OpenOrCreate))
                {
                    InfoUtilities.LogDirectory = Path.GetDirectoryName(fs.Name);
                }
                System.IO.File.Delete(System.IO.Path.Combine(logDir, "testFile2"));
            }
            catch (Exception)
            {
            }


            // This overwrites any LogName set before the first Instance call, so only
            // InfoUtilities.LogName can replace the timestamped file name below.
            logName = GetCurrentLogName();
            // A level a caller set before the first use is kept.
            if (logLevel == null)
                logLevel = "INFO";
            if (InfoUtilities.LogName == string.Empty)
                logger = new TelrevexLogger(logDir + LogName);
            else
                logger = new TelrevexLogger(logDir + InfoUtilities.LogName);

            try
            {
                // LogLevel already returns a valid Level name, so this case-sensitive parse
                // matches it. The catch covers only an InvalidCastException from the casts.
                logger.LogHead(RENDAVAN_BUILD + InfoUtilities.BuildDate + " Version: " +
                InfoUtilities.BuildVersion);
                ((TelrevexLogger)logger).CurrentLevel = (Level)Enum.Parse(typeof(Level), LogLevel, false);
            }
            catch (InvalidCastException)
            {
                ((TelrevexLogger)logger).CurrentLevel = Level.Info;
            }

            // This runs last because removeFile reports failures through logger. The file just
            // opened is brand new, so it is never old enough to be deleted.
            RemoveLogFiles();
        }

        //singleton method
        public static RendavanLogger Instance
        {
            get
            {
                if (instance == null)
                    instance = new RendavanLogger();
                return instance;
            }
        }


        public static String LogName
        {
            get
            {
                if (logName == null || logName == "")
                    return DEF_LOG_NAME;
                else
                    return logName;
            }
            set { logName = value; }
        }


        /// <summary>
        /// Null or empty becomes "Info" and is stored back. A case-insensitive parse normalises the
        /// text, so "warning" returns "Warning". Text that names no Level returns "Info" without
        /// replacing the stored value.
        /// </summary>
        public static String LogLevel
        {
            get
            {
                if (logLevel == null || logLevel == "")
                    logLevel = DEF_LOG_LEVEL;

                try
                {
                    return Enum.Parse(typeof(Level), logLevel, true).ToString();
                }
                catch (Exception)
                {
                    return Enum.Parse(typeof(Level), DEF_LOG_LEVEL, false).ToString();
                }
            }
            set {
                logLevel = value; }
        }


        // Composition, not inheritance.
        public ILogger Logger
        {
            get { return logger; }
        }


        /// <summary>
        /// The cutoff is now minus logLifeDays, so with 3 days a file created exactly 72 hours ago
        /// or earlier counts as expired.
        /// </summary>
        private bool isExpired(DateTime creationTime)
        {
            DateTime minDateToKeep = DateTime.Now.AddDays(logLifeDays* (-1));
            return creationTime.CompareTo(minDateToKeep) <= 0;
            
             
        }

        /// <summary>
        /// A file that cannot be deleted, for example because it is still open, is logged at Fine
        /// level and skipped.
        /// </summary>
        private void removeFile(String logFile)
        {
            try
            {
                System.IO.File.Delete(logFile);


            }
            catch (Exception ex)
            {
                logger.Log(Level.Fine, logFile + " could not be removed",ex);
            }
        }

        /// <summary>
        /// This always starts from DEF_LOG_NAME: "Update_log.txt" has its dot at index 10, giving
        /// "Update_log_" + yyMMddHHmmss + ".txt".
        /// </summary>
        private string GetCurrentLogName()
        {

            String logFilename =  RendavanLogger.DEF_LOG_NAME ;
            int dotIndex = logFilename.IndexOf(".");
            String date = DateTime.Now.ToString("yyMMddHHmmss");

            if (dotIndex > 0)
            {
                logFilename = logFilename.Substring(0, dotIndex) + "_" + date + logFilename.Substring(dotIndex, logFilename.Length - dotIndex);
            }
            else
            {
                logFilename = logFilename + "_" + date + ".txt";
            }
            return logFilename;

        }


        /// <summary>
        /// Every file in the directory is checked by creation time, whatever its name.
        /// </summary>
        private void RemoveLogFiles()
        {


            DirectoryInfo logDirInfo = new DirectoryInfo(logDir);



            if (logDirInfo.Exists)
            {
                FileInfo[] files = logDirInfo.GetFiles();
                foreach (FileInfo file in files)
                {
                    if (isExpired(file.CreationTime))
                        removeFile(file.FullName);
                }

            }



        }



        /// <summary>
        /// Each wrapper casts Logger to TelrevexLogger and fixes the level. The trailing argument
        /// is 1 in every overload.
        /// </summary>
        public void Info(String message)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Info , message ,1);
        }

        public void Info(String message, Exception inner)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Info , message, inner ,1);
        }


        public void Fine(string message)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Fine , message ,1);

        }

        public void Fine(string message, Exception inner)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Fine , message, inner ,1);

        }
        public void Finer(string message)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Finer , message ,1);

        }

        public void Finer(string message, Exception inner)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Finer , message, inner ,1);

        }

        public void Finest(string message)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Finest , message ,1);

        }

        public void Finest(string message, Exception inner)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Finest , message, inner ,1);

        }
        public void Warning(string message)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Warning , message ,1);
        }

        public void Warning(string message, Exception inner)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Warning , message, inner ,1);

        }

        public void Severe(string message)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Severe , message ,1);
        }

        public void Severe(string message, Exception inner)
        {
            ((TelrevexLogger)this.Logger).Log(Level.Severe , message, inner ,1);

        }

    }
}
