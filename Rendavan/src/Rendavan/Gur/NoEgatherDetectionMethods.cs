/*
 * Static predicates that test conditions on the local machine: an external program's exit code, a
 * file's write date, version or existence, a named package among GUR2.CandidateUpdates, free disk
 * space, installed memory, and devices or optical drives reported by helper programs. The helper
 * programs return bit sets, which are tested against per-query positions or against the bit masks
 * declared here. Most methods return false on null or blank arguments before touching the system,
 * and log their inputs and result at Debug or Info level through the shared logger. The only state
 * is the logger and the public constants. evalExternalDetection changes the process-wide current
 * directory for the length of the call. The coreq checks depend on GUR2.CandidateUpdates being
 * filled first, and return false while it is null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Management;

using Telrevex.Util.Log;
using Rendavan.Util.Log;
using Telrevex.Util;
using Rendavan.Engine;
using Rendavan.Util;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Gur
{
    public class NoEgatherDetectionMethods
    {
        /// <summary>
        /// One logger instance shared by every method; most debug entries carry both the inputs and
        /// the computed result, so a failed check can be traced from the log alone.
        /// </summary>
        private static RendavanLogger logger = RendavanLogger.Instance;

        /// <summary>
        /// String identifiers paired one-to-one with the *_BITMASK fields below. They are public
        /// static but not readonly, so any caller can reassign them.
        /// </summary>
        public static string GWWAN = "GWWAN";
        public static string TOSA = "TOSA";
        public static string KARAFUTO = "KARAFUTO";
        public static string AKITA = "AKITA";
        public static string APS = "APS";
        public static string UB = "UB";
        public static string BDCB = "BDCB";
        public static string SATAPM = "SATAPM";

        /// <summary>
        /// Each mask is a distinct single bit (1, 2, 4 up to 0x80), so several can be OR-ed into
        /// one int and each tested back out with AND.
        /// </summary>
        public static int GWWAN_BITMASK = 0x00000001;
        public static int TOSA_BITMASK = 0x00000002;
        public static int KARAFUTO_BITMASK = 0x00000004;
        public static int AKITA_BITMASK = 0x00000008;
        public static int APS_BITMASK = 0x00000010;
        public static int UB_BITMASK = 0x00000020;
        public static int BDCB_BITMASK = 0x00000040;
        public static int SATAPM_BITMASK = 0x00000080;

        // Definition of CD/DVD types
        public static string CD_ROM = "CD-ROM";
        public static string CD_R = "CD-R";
        public static string CD_RW = "CD-RW";
        public static string DVD_ROM = "DVD-ROM";
        public static string DVD_R = "DVD-R";
        public static string DVD_RAM = "DVD-RAM";
        public static string BD_ROM = "BD-ROM";
        public static string BD_RW = "BD-RW";
        public static string HD_DVD = "HD-DVD";

        /// <summary>
        /// These nine masks occupy bits 0 to 8 in the same order as the type names above.
        /// evalOpticalDrive ORs together the masks of the requested types and ANDs that with
        /// EnumCD.exe's return code, so the low bits of that code are read with this layout.
        /// </summary>
        public static int CD_ROM_BITMASK = 0x00000001;
        public static int CD_R_BITMASK = 0x00000002;
        public static int CD_RW_BITMASK = 0x00000004;
        public static int DVD_ROM_BITMASK = 0x00000008;
        public static int DVD_R_BITMASK = 0x00000010;
        public static int DVD_RAM_BITMASK = 0x00000020;
        public static int BD_ROM_BITMASK = 0x00000040;
        public static int BD_RW_BITMASK = 0x00000080;
        public static int HD_DVD_BITMASK = 0x00000100;

        /// <summary>
        /// Runs the program named by a command line and returns true when its exit code is one of
        /// the codes listed in expectedReturnCode. A null or empty exeFile returns false without
        /// changing the directory or running anything.
        /// </summary>
        public static bool evalExternalDetection(string exeFile, string expectedReturnCode)
        {
            if (exeFile == null)
                return false;
            else if (exeFile.Equals(""))
                return false;

            string command = "";
            string args = "";
            long returnCode = 0x00000000;
            bool result = false;
            bool validReturnCodeFormat = false;

            // The previous directory is saved so the finally block can put it back.
            // Environment.CurrentDirectory is process-wide, so without the restore, relative paths
            // used later anywhere in the process would resolve against the external directory.
            string oldPath = System.Environment.CurrentDirectory;
            try
            {
                // Set current directory to the GUR/external directory
                System.Environment.CurrentDirectory = InfoUtilities.ExternalFilePath;
                // Expansion happens after the directory change and before splitting, so GetCmdArgs
                // tests the expanded tokens.
                exeFile = PathExpander.getExpandedPath(exeFile);

                GetCmdArgs(exeFile, ref command, ref args);

                // The expected-code text is checked before the program is launched, so a malformed
                // expectation never runs the command.
                validReturnCodeFormat = StringUtilities.ValidateReturnCode(expectedReturnCode);

                if (!validReturnCodeFormat)
                {
                    result = true;
                    logger.Logger.Log(Level.Severe, "Error format of ReturnCode");
                }
                else
                {
                    // The command runs with the external directory as its working directory, and
                    // the returned value is compared by value with each expected code.
                    returnCode = WindowsServiceInstaller.ExecuteHideCommand(System.Environment.CurrentDirectory,
                        command, args);

                    long[] expected = StringUtilities.ExtractDataFromRCString(expectedReturnCode);

                    // One match is enough: with expected codes {0, 2} and an exit code of 2, the
                    // loop sets result on the second element and stops.
                    foreach (long i in expected)
                        if (i == returnCode)
                        {
                            result = true;
                            break;
                        }
                }

                return result;
            }
            catch (Exception e)
            {
                // An exception raised after result was set still returns that value; otherwise the
                // method returns false.
                logger.Logger.Log (Level.Severe, "Problem executing external detection file", e);
                return result;
            }
            finally
            {
                // The finally block runs on every path, including after an exception, so each call
                // leaves one Debug line with the actual code, the raw expected text and the
                // result.
                logger.Logger.Log (Level.Debug, "ReturnCode: " + returnCode + " " +
                                                           "ExpectedReturnCodes: " + expectedReturnCode + " " +
                                                           "Result: " + result);
                System.Environment.CurrentDirectory = oldPath;
            }
        }

        // Splits a command line into the command and its arguments: the space separated tokens are
        // joined until they name an existing file (as is, or with ".exe" or ".com" appended), so that
        // paths containing spaces are kept whole.
        internal static void GetCmdArgs(string cmdLine, ref string cmd, ref string args)
        {
            char[] seperator = new char[1] { ' ' };
            // Splitting on single spaces means two adjacent spaces give an empty token. That token
            // is concatenated like any other, so the rebuilt text keeps the original spacing.
            string[] tokens = cmdLine.Split(seperator);

            string tmpCmd = "";
            foreach (string token in tokens)
            {
                // Tokens accumulate from the left: for "C:\Program Files\tool.exe -q", the first
                // pass tests "C:\Program", and the second tests "C:\Program Files\tool.exe", which
                // exists, so the loop stops there.
                tmpCmd += token;
                string checkExeFile = String.Format("{0}.exe", tmpCmd);
                string checkComFile = String.Format("{0}.com", tmpCmd);
                System.Console.WriteLine("ComandLine: " + tmpCmd);
                System.Console.WriteLine("Exe: " + checkExeFile);
                System.Console.WriteLine("Com: " + checkComFile);
                // A prefix counts when it exists as written or with ".exe" or ".com" appended. cmd
                // keeps the text without the appended extension.
                if ((IOUtilities.IsFileExist(tmpCmd)) || (IOUtilities.IsFileExist(checkExeFile)) || (IOUtilities.IsFileExist(checkComFile)))
                {
                    break;
                }
                // The space removed by Split is put back before the next token is joined, so
                // tmpCmd stays an exact prefix of cmdLine.
                tmpCmd += " ";
            }

            cmd = tmpCmd;

            // If no prefix names an existing file, the loop appends a space after the last token
            // too. cmd is then one character longer than cmdLine, so args becomes null and cmd is
            // the whole line plus a trailing space.
            if (cmd.Length >= cmdLine.Length)
                args = null;
            else
                args = cmdLine.Substring(cmd.Length);
        }
 

        /// <summary>
        /// Starts cmd in a hidden window, using the argument-less ProcessStartInfo constructor when
        /// sArgs is null or empty, and blocks until the process exits, returning its exit code.
        /// </summary>
        private static int runCmd(string cmd, string sArgs)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            ProcessStartInfo info;
            if (sArgs == null || sArgs == "")
                info = new ProcessStartInfo(cmd);
            else
                info = new ProcessStartInfo(cmd, sArgs);

            // This line allow the process window to be hide
            info.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo = info;

            System.Console.WriteLine("\n\nFileName Path: {0}\n\n", p.StartInfo.FileName);

            // Start a process and wait for exiting it; after exit, store the return code
            p.Start();
            int returnCode = 0;
            try
            {
                // Waiting repeats until HasExited reports true, so the exit code is read only
                // after the process has ended.
                while (!p.HasExited)
                    p.WaitForExit(); 
 
                returnCode = p.ExitCode;
                p.Close ();
            }
            catch (Exception exc)
            {
                // An exception while waiting or reading ExitCode is written to the console, and
                // the method returns 0, the same value a process gets by exiting with code zero.
                System.Console.WriteLine("Exception: {0}", exc.ToString());
            }

            return returnCode;
        }

        // _FILE_DATE–比較Target－FILE的修改日期
        // path : full path of the file
        // operatorDT : LT,EQ,GT,BT
        // date : only need the date without time( yyyy-mm-dd)
        // timeZone : GMT time zone
        public static bool evalFileDate(string filePath, string operatorDT, string[] date, int[]timeZone)
        {
            bool returnValue = false;

            // * argument checking
            if (filePath == null || filePath == "")
                return false;
            else if (date == null)
                return false;
            else if (operatorDT == null || operatorDT == "")
                return false;

            // GT, LT and EQ require exactly one date and one offset; BT requires exactly two of
            // each. Any other operator returns false before the file is examined.
            if (StringUtilities.Compare(operatorDT, "GT", true) || StringUtilities.Compare(operatorDT, "LT", true) || StringUtilities.Compare(operatorDT, "EQ", true))
            {
                if (date.Length != 1 || timeZone.Length != 1)
                    return false;
            }
            else if (StringUtilities.Compare(operatorDT, "BT", true))
            {
                if (date.Length != 2 || timeZone.Length != 2)
                    return false;
            }
            else
            {
                return false;
            }

            try
            {
                FileInfo file = new FileInfo(PathExpander.getExpandedPath(filePath));
                // A missing file returns false without a log entry.
                if (!file.Exists) return false;

                if (!StringUtilities.Compare(operatorDT, "BT", true))
                {
                    string[] dateArray = date[0].Split('-');
                    int intYear = 0, intMonth = 0, intDay = 0;
                    // A date with fewer than three '-' parts leaves returnValue false with no log.
                    // Non-numeric parts, or an impossible day, make Convert or the DateTime
                    // constructor throw; the catch below turns that into false.
                    if (dateArray.Length > 2)
                    {
                        intYear = Convert.ToInt32(dateArray[0]);
                        intMonth = Convert.ToInt32(dateArray[1]);
                        intDay = Convert.ToInt32(dateArray[2]);

                        DateTime targetDate = new DateTime(intYear, intMonth, intDay);
                        // The offset is in whole hours and is added to the UTC write time. A write
                        // at 20:00 UTC with offset 8 becomes 04:00 on the following day, so the
                        // compared day can differ from the UTC day.
                        TimeSpan ts = new TimeSpan(timeZone[0], 0, 0);
                        DateTime fileDate = file.LastWriteTimeUtc.Add(ts);

                        switch (operatorDT.ToUpper())
                        {
                            case "EQ":
                                // EQ compares only the calendar day, as short date strings, while
                                // GT and LT compare the full time with midnight of the target day.
                                // A file written at 10:00 on the target day therefore satisfies
                                // both EQ and GT, and LT holds only for earlier days.
                                if (fileDate.ToShortDateString().Equals(targetDate.ToShortDateString()))
                                    returnValue = true;
                                break;
                            case "GT":
                                if (DateTime.Compare(fileDate, targetDate) > 0) returnValue = true;
                                break;
                            case "LT":
                                if (DateTime.Compare(fileDate, targetDate) < 0) returnValue = true;
                                break;
                            default:
                                break;
                        }
                        // The logged file date is the local LastWriteTime, not the offset-shifted
                        // value used in the comparison.
                        logger.Logger.Log(Level.Debug, "\nFile Date:     " + file.LastWriteTime.Year + "-" + file.LastWriteTime.Month + "-" + file.LastWriteTime.Day +
                                                    "\nCompare Date:  " + targetDate.Year + "-" + targetDate.Month + "-" + targetDate.Day +
                                                    "\nOperator: " + operatorDT + "\nResult: " + returnValue);
                    }
                }
                else
                {
                    string[] dateArray1 = date[0].Split('-');
                    string[] dateArray2 = date[1].Split('-');
                    int intYear1 = 0, intMonth1 = 0, intDay1 = 0, intYear2 = 0, intMonth2 = 0, intDay2 = 0;
                    if (dateArray1.Length > 2 && dateArray2.Length > 2)
                    {

                        intYear1 = Convert.ToInt32(dateArray1[0]);
                        intMonth1 = Convert.ToInt32(dateArray1[1]);
                        intDay1 = Convert.ToInt32(dateArray1[2]);
                        intYear2 = Convert.ToInt32(dateArray2[0]);
                        intMonth2 = Convert.ToInt32(dateArray2[1]);
                        intDay2 = Convert.ToInt32(dateArray2[2]);

                        DateTime from = new DateTime(intYear1, intMonth1, intDay1);
                        DateTime to = new DateTime(intYear2, intMonth2, intDay2);

                        // Each bound has its own offset: timeZone[0] shifts the write time
                        // compared with 'from', and timeZone[1] shifts the one compared with 'to'.
                        TimeSpan ts1 = new TimeSpan(timeZone[0], 0, 0);
                        TimeSpan ts2 = new TimeSpan(timeZone[1], 0, 0);

                        DateTime fileFrom = file.LastWriteTimeUtc.Add(ts1);
                        DateTime fileTo = file.LastWriteTimeUtc.Add(ts2);

                        // Both bounds are strict and measured against midnight. A file written
                        // during the 'from' day after midnight passes, while one written at any
                        // time during the 'to' day fails.
                        if (DateTime.Compare(fileFrom, from) > 0 && DateTime.Compare(fileTo, to) < 0) returnValue = true;

                        logger.Logger.Log(Level.Debug, "\nFile Date:     " + file.LastWriteTime.Year + "-" + file.LastWriteTime.Month + "-" + file.LastWriteTime.Day +
                            "\nOperator: " + operatorDT + "\nFrom:  " + from.Year + "-" + from.Month + "-" + from.Day +
                            "\nTo:  " + to.Year + "-" + to.Month + "-" + to.Day + "\nResult: " + returnValue);
                    }
                }

            }
            catch (Exception e)
            {
                // Parsing and date exceptions end here, and the method returns whatever
                // returnValue held before the throw, which is false on the parsing paths.
                logger.Logger.Log(Level.Severe, "Problem executing external detection file: _FileDate", e);
            }

            return returnValue;
        }

        // _FILE_VERSION
        public static bool evalFileVersionByVersion(string file, string version)
        {
            if (file == null)
                return false;
            else if (file.Equals (""))
                return false;

            // Expand the path
            file = PathExpander.getExpandedPath(file);

            bool result;

            FileInfo f = new FileInfo(file);

            if (f.Exists)
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(file);
                string ver = info.FileMajorPart.ToString() + "." + info.FileMinorPart.ToString() + "." +
                            info.FileBuildPart.ToString() + "." + info.FilePrivatePart.ToString();

                logger.Info("FileVersion: " + ver);

                // The expected value is passed first and the file's version second, the same
                // argument order evalCoreqByVersion uses.
                result = LevelVersionParser.parseVersion(version, ver);
                logger.Logger.Log(Level.Debug, "File Version: " + ver + ", Validate Version: " + version +
                    "Result: " + result);
            }
            else
            {
                result = false;
                logger.Logger.Log(Level.Info, "evalFileVersionByVersion is false because the file doesn't exist!!!");
            }

            return result;
        }

        /// <summary>
        /// Same steps as evalFileVersionByVersion: expand the path, read the four numeric version
        /// parts, and return false for a missing file. The comparison goes through
        /// LevelVersionParser.parseLevel instead of parseVersion.
        /// </summary>
        public static bool evalFileVersionByLevel(string file, string version)
        {
            if (file == null)
                return false;
            else if (file.Equals(""))
                return false;

            // Expand the path
            file = PathExpander.getExpandedPath(file);

            bool result;

            FileInfo f = new FileInfo(file);

            if (f.Exists)
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(file);
                string ver = info.FileMajorPart.ToString() + "." + info.FileMinorPart.ToString() + "." +
                            info.FileBuildPart.ToString() + "." + info.FilePrivatePart.ToString();

                logger.Info("FileVersion: " + ver);

                result = LevelVersionParser.parseLevel(version, ver);
                logger.Logger.Log(Level.Debug, "File Version: " + ver + ", Validate Version: " + version +
                    ", Result: " + result);
            }
            else
            {
                result = false;
                logger.Logger.Log(Level.Info, "evalFileVersionByLevel is false because the file doesn't exist!!!");
            }

            return result;
        }
        
        // _FILE_EXIST
        public static bool evalFileExists(string[] files)
        {
            // Null entries become "", and every entry is replaced in place by its expanded path,
            // so the caller's array holds expanded paths after the call.
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i] == null)
                    files[i] = "";

                files[i] = PathExpander.getExpandedPath(files[i]);
            }

            bool result = false;
            int counter = 0;

            for (int i = 0; i < files.Length; i++ )
            {
                // Empty entries are skipped and never count as existing.
                if (!files[i].Equals(""))
                {
                    FileInfo f = new FileInfo(files[i]);

                    if (f.Exists)
                    {
                        ++counter;
                        result = true;
                        logger.Logger.Log(Level.Debug, "File Exist?: " + files[i] + ", Result: " + result);
                        // Setting i to files.Length ends the loop after the first existing file,
                        // so the result is an OR over the list: {"", missing "a.txt", existing
                        // "b.txt"} gives true once b.txt is checked.
                        i = files.Length;
                    }
                    else
                    {
                        logger.Logger.Log(Level.Debug, "File Exist?: " + files[i] + ", Result: " + result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Formats an array as {"a", \n"b", \n} with a comma and newline after every element,
        /// including the last. A null array gives "null", and null elements print as empty quotes.
        /// </summary>
        private static string arrayTostring(object[] array)
        {
            if (array == null)
                return "null";

            StringBuilder builder = new StringBuilder();
            builder.Append("{");

            for (int i = 0; i < array.Length; i++)
                builder.Append("\"" + array[i] + "\"" + ", \n");

            builder.Append("}");

            // Concatenating with "" calls StringBuilder.ToString.
            return builder + "";
        }

        // COREQ 
        // Check whether the dependency ahead has been installed by GUR2 and if yes, check whether the
        // dependency is to coreqName and coreqVersion
        public static bool evalCoreqByVersion(string coreqName, string coreqVersion)
        {
            if (coreqName == null)
                return false;
            else if (coreqName.Equals(""))
                return false;

            bool result = false;
            string tempresult = "";
            // Without a candidate list the coreq cannot be satisfied, so the method returns false
            // without logging.
            if (GUR2.CandidateUpdates == null) return result;
            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                // Names are compared case-insensitively through ToLower. The version test runs for
                // every candidate, even when the name differs.
                bool nameIsRight = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                bool versionIsRight = LevelVersionParser.parseVersion(coreqVersion, GUR2.CandidateUpdates[i].Package.Version);

                // The first candidate that matches both name and version wins, and tempresult
                // holds only that package's name for the log.
                if (nameIsRight)
                    if (versionIsRight)
                    {
                        result = true;
                        tempresult = GUR2.CandidateUpdates[i].Package.Name + "\n";
                        break;
                    }
            }
            logger.Logger.Log(Level.Debug, "Evaluating coreq (By version). coreqName: " + coreqName + " coreqVersion " + coreqVersion + 
                " \nAvailable coreqs: " + tempresult + "\n\n Coreq evaluation result: " + result);

            return result;
        }
        
        /// <summary>
        /// Same scan as evalCoreqByVersion: a case-insensitive name match over
        /// GUR2.CandidateUpdates, with the first hit winning. Each candidate's version is judged by
        /// LevelVersionParser.parseLevel instead.
        /// </summary>
        public static bool evalCoreqByLevel(string coreqName, string coreqLevel)
        {
            if (coreqName == null)
                return false;
            else if (coreqName.Equals(""))
                return false;

            bool result = false;
            string tempresult = "";
            if (GUR2.CandidateUpdates == null) return result;
            for (int i = 0; i < GUR2.CandidateUpdates.Length; i++)
            {
                bool nameIsRight = coreqName.ToLower().Equals(GUR2.CandidateUpdates[i].Package.Name.ToLower());
                bool versionIsRight = LevelVersionParser.parseLevel(coreqLevel, GUR2.CandidateUpdates[i].Package.Version);

                if (nameIsRight)
                    if (versionIsRight)
                    {
                        result = true;
                        tempresult = GUR2.CandidateUpdates[i].Package.Name + "\n";
                        break;
                    }
            }
            logger.Logger.Log(Level.Debug, "Evaluating coreq (By level). coreqName: " + coreqName + " coreqVersion " + coreqLevel +
                " \nAvailable coreqs: " + tempresult + "\n\n Coreq evaluation result: " + result);

            return result;
        }

        // _FREESPACE
        public static bool evalFreeSpace(string operatorFS, string freeSpace)
        {
            bool returnValue = false;

            ulong intFreeSpace = 0;
            // The untouched input is kept for the log, because freeSpace is trimmed and later cut
            // down to its number.
            string cFreeSpace = freeSpace;

            // * argument checking
            if (operatorFS == null || operatorFS == "")
                return false;
            else if (freeSpace == null || freeSpace == "")
                return false;
            freeSpace = freeSpace.Trim();

            string actualSize = "";
            bool found = false;

            // * check the physical hard disk parition's free space rather than whole space, then update bug3017850
            // get drive collection
            try
            {
                // WMI associations walk from each physical disk to its partitions, and from each
                // partition to the logical disks on it.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_DiskDrive");
                foreach (ManagementObject disk in searcher.Get())
                {
                    ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + disk["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                    foreach (ManagementObject partition in searcher2.Get())
                    {
                        //get logical drive
                        ManagementObjectSearcher searcher3 = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
                        foreach (ManagementObject logicalDisk in searcher3.Get())
                            if (true.Equals(partition["PrimaryPartition"]))//check whether the drive is physical drive
                            {
                                actualSize = (Convert.ToUInt64(logicalDisk["FreeSpace"].ToString()) / 1024 / 1024).ToString();
                                found = true;
                                break;
                            }
                        // The break above leaves only the innermost loop; the found flag ends the
                        // two outer ones.
                        if (found) { break; }
                    }
                    if (found) { break; }
                }

                //get free space size of the physical drive
                if (actualSize == "") return false;

                // Convert to MB
                if (freeSpace.ToUpper().EndsWith("MB"))
                {
                    freeSpace = freeSpace.Substring(0, freeSpace.Length - 2);
                    intFreeSpace = UInt64.Parse(freeSpace);
                }
                else if (freeSpace.ToUpper().EndsWith("GB"))
                {
                    freeSpace = freeSpace.Substring(0, freeSpace.Length - 2);
                    intFreeSpace = UInt64.Parse(freeSpace) * 1024;
                }
                else
                    return false;

                //Check
                switch (operatorFS.ToUpper())
                {
                    case "GT":
                        if (Convert.ToUInt64(actualSize) > intFreeSpace)
                            returnValue = true;
                        break;
                    case "LT":
                        if (Convert.ToUInt64(actualSize) < intFreeSpace)
                            returnValue = true;
                        break;
                    case "EQ":
                        if (Convert.ToUInt64(actualSize) == intFreeSpace)
                            returnValue = true;
                        break;
                    default:
                        break;
                }
                logger.Logger.Log(Level.Debug, "\nActual Free Space: " + actualSize + "MB" +
                                                "\nFree Space Input:  " + cFreeSpace +
                                                "\nOperator: " + operatorFS +
                                                "\nResult: " + returnValue);
            }
            catch (Exception e)
            {
                logger.Logger.Log(Level.Severe, "Problem executing external detection file: _FreeSpace", e);
            }

            return returnValue;
        }


        //_MEMDETECT
        public static bool evalMemDetect(string operatorMD, string memorySize)
        {
            bool returnValue = false;

            ulong intMemorySize = 0;
            string cMemorySize = memorySize;

            ulong actualSize = 0;

            // * argument checking
            if (operatorMD == null || operatorMD == "")
                return false;
            else if (memorySize == null || memorySize == "")
                return false;

            memorySize = memorySize.Trim();

            try
            {
                // Use WMI to get the memory size
                ManagementObjectSearcher ms = new ManagementObjectSearcher("Select * from Win32_PhysicalMemory");
                ManagementObjectCollection memoryModules = ms.Get();
                // Each module's capacity is converted to MB before it is added, so two
                // 8589934592-byte modules give 8192 + 8192 = 16384.
                foreach (ManagementObject mo in memoryModules)
                    if(mo["Capacity"] != null)
                        actualSize += ulong.Parse(mo["Capacity"].ToString()) / 1024 / 1024;
                // When no module reports a capacity, the total is zero and the method returns
                // false before parsing the threshold.
                if (actualSize == 0) return false;

                // Convert to MB
                if (memorySize.ToUpper().EndsWith("MB"))
                {
                    // Unit handling matches evalFreeSpace: MB as given, GB times 1024, and any
                    // other suffix returns false.
                    memorySize = memorySize.Substring(0, memorySize.Length - 2);
                    intMemorySize = UInt64.Parse (memorySize);
                }
                else if (memorySize.ToUpper().EndsWith("GB"))
                {
                    memorySize = memorySize.Substring(0, memorySize.Length - 2);
                    intMemorySize = UInt64.Parse (memorySize) * 1024;
                }
                else
                    return false;

                // Check
                switch (operatorMD.ToUpper())
                {
                    case "GT":
                        if(actualSize > intMemorySize)
                            returnValue = true;
                        break;
                    case "LT":
                        if(actualSize  < intMemorySize)
                            returnValue = true;
                        break;
                    case "EQ":
                        if(actualSize == intMemorySize)
                            returnValue = true;
                        break;
                    default:
                        break;
                }

                logger.Logger.Log(Level.Debug, "\nActual Memory Size: " + actualSize + "MB" +
                                                "\nMemory Size Input:  " + cMemorySize +
                                                "\nOperator: " + operatorMD +
                                                "\nResult: " + returnValue);
            }
            catch (Exception e)
            {
                logger.Logger.Log(Level.Severe, "Problem executing external detection file: _MemDetect", e);
            }

            return returnValue;
        }

        public static bool evalIoctl(DeviceQuery[] deviceQueries)
        {
            bool result = false;
            if (null == deviceQueries || 0 == deviceQueries.Length) return result;
            string strCmdPara = "";
            foreach (DeviceQuery deviceQuery in deviceQueries)
            {
                // Queries with any empty field are left out. Two complete queries give "t1 i1 m1
                // t2 i2 m2 ", with a trailing space.
                if (deviceQuery.deviceType != "" && deviceQuery.index != "" && deviceQuery.mask != "")
                {
                    strCmdPara += deviceQuery.deviceType + " ";
                    strCmdPara += deviceQuery.index + " ";
                    strCmdPara += deviceQuery.mask + " ";
                }
            }

            int rt = int.MinValue;
            // The helper runs from the application directory, and its return code alone decides
            // the result.
            rt=WindowsServiceInstaller.ExecuteHideCommand(InfoUtilities.ApplicationDirectory, "tpisysidsu.exe", strCmdPara);
           
            // int.MinValue is treated as "no valid return code" and gives false.
            if (int.MinValue == rt)
            {
                logger.Logger.Log (Level.Info, "Return code of tpisysidsu.exe is invalid.");
                result = false;
            }
            else if (rt > 0)
            {
                result = true;

                //determine the found device(s) and write it to log(tpiinsu.dev can not meet this requirement).
                try
                {
                    // The positive code is written in binary, and bit i, counted from the least
                    // significant end, is logged with deviceQueries[i]: a code of 5 is "101",
                    // which logs queries 0 and 2.
                    string nums = System.Convert.ToString(rt, 2);
                    int length = nums.Length;
                    for (int i = 0; i < length; i++)
                    {
                        if (nums[length - i - 1] == '1') 
                            logger.Logger.Log(Level.Info, 
                                String.Format("tpisysidsu.exe runs normally, the device {0} found.", deviceQueries[i].deviceType));
                    }
                }
                catch (Exception e)
                {
                    logger.Logger.Log(Level.Severe,
                        "tpisysidsu.exe runs normally, but failed to determine which device(s) were found.", e);
                }

            }
            else if (rt == 0)
            {
                // A code of zero means nothing was found; a negative code is logged as an internal
                // error in the next branch. Both give false.
                logger.Logger.Log(Level.Info, "tpisysidsu.exe runs normally, the device(s) not found.");
                result = false;
            }
            else
            {
                logger.Logger.Log(Level.Info, "tpisysidsu.exe occur an inner error.");
                result = false;
            }

            return result;
        }

        // _CD_DVD
        // string[] type, the format of content: “CD-ROM”, “CD-R”, “CD-RW”, “DVD-ROM”, “DVD-R”, “DVD-RAM”, “BD-ROM”, “BD-RW”, “HD-DVD”
        // return true if there is any one of these drive in system
        public static bool evalOpticalDrive(string[] type, string[] deviceName)
        {
            // Only when both lists are null or empty does the method return false without running
            // EnumCD.exe.
            if (null == type || 0 == type.Length)
                if (null == deviceName || 0 == deviceName.Length)
                    return false;

            //concatenate the device names, separated by a comma
            string strName = null;
            // Null or empty names are skipped, and each kept name is followed by a comma.
            if (null != deviceName && 0 < deviceName.Length)
            {
                foreach (string name in deviceName)
                {
                    if (null != name && 0 < name.Length)
                    {
                        strName += name;
                        strName += ",";
                    }
                }
            }


            int rt = int.MinValue;
            if (null != strName && 0 < strName.Length)
            {
                // The trailing comma is removed and the list quoted: names {"A", null, "B"} become
                // "\"A,B\"" and are passed as -n "A,B".
                strName = strName.Remove(strName.Length - 1,1);
                strName = "\"" + strName + "\"";
                rt = WindowsServiceInstaller.ExecuteHideCommand(InfoUtilities.ApplicationDirectory, "EnumCD.exe", "-n" + " " + strName);
            }
            else
                rt = WindowsServiceInstaller.ExecuteHideCommand(InfoUtilities.ApplicationDirectory, "EnumCD.exe", null);

            if (int.MinValue == rt)
            {
                logger.Logger.Log (Level.Info, "Return code of EnumCD is invalid.");
                return false;
            }
            else 
            {
                int typeBits = 0;
                if (null != type && 0 < type.Length)
                {
                    int mask = 0;
                    // Type names that match none of the nine constants add no bit.
                    foreach (string name in type)
                    {
                        if (StringUtilities.Compare(name, CD_ROM, true)) mask |= CD_ROM_BITMASK;
                        else if (StringUtilities.Compare(name, CD_R, true)) mask |= CD_R_BITMASK;
                        else if (StringUtilities.Compare(name, CD_RW, true)) mask |= CD_RW_BITMASK;
                        else if (StringUtilities.Compare(name, DVD_ROM, true)) mask |= DVD_ROM_BITMASK;
                        else if (StringUtilities.Compare(name, DVD_R, true)) mask |= DVD_R_BITMASK;
                        else if (StringUtilities.Compare(name, DVD_RAM, true)) mask |= DVD_RAM_BITMASK;
                        else if (StringUtilities.Compare(name, BD_ROM, true)) mask |= BD_ROM_BITMASK;
                        else if (StringUtilities.Compare(name, BD_RW, true)) mask |= BD_RW_BITMASK;
                        else if (StringUtilities.Compare(name, HD_DVD, true)) mask |= HD_DVD_BITMASK;
                    }
                    // Types {"DVD-R", "CD-ROM"} build mask 0x11; a return code of 0x18 leaves
                    // typeBits 0x10, which is enough for true.
                    typeBits = rt & mask;
                }

                int nameBits = 0;
                // When names were passed, any set bit among bits 16 to 30 of the return code also
                // gives true. Without names, only the type bits count.
                if (null != strName && 0 < strName.Length)
                    nameBits = rt & 0x7FFF0000;
                if (0 == typeBits && 0 == nameBits)
                {
                    logger.Logger.Log (Level.Info, "Return code of EnumCD is false.");
                    return false;
                }
                else
                {
                    logger.Logger.Log (Level.Info, "Return code of EnumCD is true.");
                    return true;
                }
            }
        }
    }
}
