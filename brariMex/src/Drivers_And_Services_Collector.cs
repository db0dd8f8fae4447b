/*
 * Writes an XML report of the machine's kernel drivers and Windows services, gathered through the
 * WMI classes Win32_SystemDriver and Win32_Service. Execute opens the document through the static
 * helper and adds one section. Inside it, a driver table and then a service table each get one row
 * per WMI object, holding name, caption, state and start mode plus vendor, version, last write
 * time and size read from the binary on disk. Each file lookup is wrapped in a disable/restore of
 * WOW64 file system redirection, which shares the static oldValue and setWow64 fields. Execute
 * must run first, because it creates the helper that every other method writes to.
 */
namespace brariMex
{
    using System;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Diagnostics;
    using System.Windows.Forms;

    class Drivers_And_Services_Collector
    {
        /// <summary>
        /// Token returned by Wow64DisableWow64FsRedirection, which must be handed back unchanged to
        /// Wow64RevertWow64FsRedirection; being static, one disable/enable pair must finish before
        /// the next starts.
        /// </summary>
        private static int oldValue = 0; 
        /// <summary>
        /// Records whether the disable call reported success, so EnableWow64 reverts only when
        /// redirection was actually turned off.
        /// </summary>
        private static bool setWow64 = false;

        /// <summary>
        /// Sets wow64Process to true when the process is 32-bit and running on 64-bit Windows.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern void IsWow64Process(
                [In]        int hProcess,
                ref bool wow64Process);


        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int GetCurrentProcess();
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(ref int oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(int oldValue);

        /// <summary>
        /// XML writer shared by all methods; it is created in Execute and is otherwise unset.
        /// </summary>
        static private Provider.Util.XmlHelper helper;


        /// <summary>
        /// retVal starts false, so the result stays false when the call leaves it untouched.
        /// </summary>
        public static bool IsWow64()
        {
            bool retVal = false;
            IsWow64Process(GetCurrentProcess(), ref retVal);

            return retVal;
        }

        /// <summary>
        /// Turns redirection off so that paths under the system folder reach the native 64-bit
        /// files rather than the 32-bit copies; any exception, such as a missing kernel32 entry
        /// point, is swallowed and redirection stays on.
        /// </summary>
        public static void DisableWow64()
        {
            try
            {
                if (IsWow64())
                {
                    setWow64 = Drivers_And_Services_Collector.Wow64DisableWow64FsRedirection(ref oldValue);
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Restores redirection with the saved token; failures are ignored like in DisableWow64.
        /// </summary>
        public static void EnableWow64()
        {
            try
            {
                if (IsWow64() && setWow64)
                {
                    Drivers_And_Services_Collector.Wow64RevertWow64FsRedirection(oldValue);
                }
            }
            catch (Exception)
            {
            }
        }


        /*******************************************
		* Name:     GetDeviceDrivers
		* Purpose:  To Get Device Driver Status Information
		* 
		* Returns:  Integer	
		*******************************************************/
		static int GetDeviceDrivers()
		{
			helper.CreateTable("Device Drivers");			
				// Nine matches the nine fields each row writes: Service, Name, Status, Startup,
				// Path, Vendor, Version, Timestamp and File Size.
				helper.InsertCols(9);

            ManagementObjectSearcher moSearch = new ManagementObjectSearcher("Select * from Win32_SystemDriver");
			
			//MAgmnt query result
			foreach (ManagementObject MOResult in moSearch.Get())
			{
				CreateRow_DeviceDriver(MOResult); 
			}
			helper.CloseTable(); 
			
			return 0; 
		
		}
        /// <summary>
        /// Builds one table row per driver; a null WMI property becomes an empty string, and the
        /// file fields keep "Unknown" and 0 unless the driver's file is found.
        /// </summary>
        static int CreateRow_DeviceDriver(ManagementObject mo) 
		{
			string sTempBuf; 
						
            //Unique identifier
            sTempBuf = (mo.Properties["Name"].Value == null) ? "" : mo.Properties["Name"].Value.ToString(); 
            
			// The row is keyed by the WMI Name value, which is also written as the Service column.
			helper.CreateRow(sTempBuf); 
			// Gather information to write out
            helper.InsertSTR("Service", sTempBuf);
            sTempBuf = (mo.Properties["Caption"].Value == null) ? "" : mo.Properties["Caption"].Value.ToString(); 
            helper.InsertSTR("Name", sTempBuf);
            sTempBuf = (mo.Properties["State"].Value == null) ? "" : mo.Properties["State"].Value.ToString(); 
            helper.InsertSTR("Status", sTempBuf);
            sTempBuf = (mo.Properties["StartMode"].Value == null) ? "" : mo.Properties["StartMode"].Value.ToString(); 
            helper.InsertSTR("Startup", sTempBuf);

            bool pathAckward = false;
            String filePath = "";
            object pathName = mo.Properties["PathName"].Value;

            string opath = "Unknown";
            string vendor = "Unknown";
            string version = "Unknown";
            string timestamp = "Unknown";
            int length = 0;

            // Redirection is switched off before any file access and restored in finally, so it
            // comes back even when the lookup throws.
            DisableWow64();
            // Any exception ends the lookup early: fields already assigned keep their values and
            // the rest stay at their defaults, so the row is still written.
            try
            {
                if (pathName == null)
                {
                    pathAckward = true;
                }
                else
                {
                    // the path name will appear as \??\C:\...<file>.sys
                    // so it'll need editing way more than services
                    filePath = pathName.ToString();

                    // Only a prefix at the very start is stripped, e.g. "\??\C:\dir\x.sys" becomes
                    // "C:\dir\x.sys"; a path without a drive is passed as is and File.Exists
                    // resolves it against the process's current directory.
                    if (filePath.IndexOf(@"\??\", 0) == 0)
                    {
                        filePath = filePath.Remove(0, 4);
                    }
                   


                    if (filePath.Length == 0)
                    {
                        pathAckward = true;
                    }
                    else if (!File.Exists(filePath))
                    {
                        pathAckward = true;
                    }
                }

                // Any failed check reports "Could Not Access File" in place of the path.
                opath = pathAckward ? "Could Not Access File" : filePath;

                if (!pathAckward)
                {
                    // Null CompanyName or FileVersion leaves the matching field at "Unknown".
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(filePath);
                    if (info.CompanyName != null)
                    {
                        vendor = info.CompanyName;
                    }
                    if (info.FileVersion != null)
                    {
                        version = info.FileVersion;
                    }
                }

                if (!pathAckward)
                {
                    FileInfo stats = new FileInfo(filePath);
                    // Month first with a 24-hour clock; the invariant culture keeps the separators
                    // the same whatever the machine's locale.
                    timestamp = stats.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    // The byte count is narrowed to int because it is written with InsertDEC.
                    length = (int)stats.Length;
                }
            }
            catch (Exception)
            { }
            finally
            {
                EnableWow64();
            }

            // These are written whether or not the lookup worked, so every WMI object yields
            // exactly one complete row.
            helper.InsertSTR("Path", opath);
            helper.InsertSTR("Vendor", vendor);
            helper.InsertSTR("Version", version);
            helper.InsertSTR("Timestamp", timestamp);
            helper.InsertDEC("File Size", length);

			helper.CloseRow(); 
            
			return 0; 

		}

        /// <summary>
        /// Same row layout as CreateRow_DeviceDriver, but a service PathName is a command line that
        /// may be quoted and carry arguments, so it is trimmed to the executable before the file is
        /// read.
        /// </summary>
        static int CreateRow_Service(ManagementObject mo)
        {
            string sTempBuf;

            //Unique identifier
            sTempBuf = (mo.Properties["Name"].Value == null) ? "" : mo.Properties["Name"].Value.ToString();

            helper.CreateRow(sTempBuf);
            // Gather information to write out
            helper.InsertSTR("Service", sTempBuf);
            sTempBuf = (mo.Properties["Caption"].Value == null) ? "" : mo.Properties["Caption"].Value.ToString();
            helper.InsertSTR("Name", sTempBuf);
            sTempBuf = (mo.Properties["State"].Value == null) ? "" : mo.Properties["State"].Value.ToString();
            helper.InsertSTR("Status", sTempBuf);
            sTempBuf = (mo.Properties["StartMode"].Value == null) ? "" : mo.Properties["StartMode"].Value.ToString();
            helper.InsertSTR("Startup", sTempBuf);

            bool pathAckward = false;
            String filePath = "";
            object pathName = mo.Properties["PathName"].Value;

            string opath = "Unknown";
            string vendor = "Unknown";
            string version = "Unknown";
            string timestamp = "Unknown";
            int length = 0; 

            DisableWow64();
            try
            {
                if (pathName == null)
                {
                    pathAckward = true;
                }
                else
                {
                    filePath = pathName.ToString();

                    if (filePath.Length == 0)
                    {
                        pathAckward = true;
                    }
                    else if (!File.Exists(filePath))
                    {
                        // The path is trimmed only when the full command line is not an existing
                        // file.
                        if (filePath.StartsWith("\""))
                        {
                            // Keeps the first quoted segment and drops the rest, e.g.
                            // "\"C:\dir\svc.exe\" -k x" becomes "C:\dir\svc.exe".
                            filePath = Regex.Replace(filePath, @"""(.+?)""(.*)", "$1");
                        }
                        else
                        {
                            // The lazy match stops at the first space, e.g. "C:\dir\svc.exe -k
                            // netsvcs" becomes "C:\dir\svc.exe"; a string with no space is left
                            // unchanged.
                            filePath = Regex.Replace(filePath, @"(.+?) (.*)", "$1");
                        }

                        if (!File.Exists(filePath))
                        {
                            // Handles a command line that names the program without an extension,
                            // e.g. "C:\dir\svc" is retried as "C:\dir\svc.exe".
                            filePath = filePath + ".exe";   // Add .exe

                            if (!File.Exists(filePath))
                            {
                                pathAckward = true;
                            }
                        }
                    }
                }

                opath = pathAckward ? "Could Not Access File" : filePath;

                if (!pathAckward)
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(filePath);
                    if (info.CompanyName != null)
                    {
                        vendor = info.CompanyName;
                    }
                    if (info.FileVersion != null)
                    {
                        version = info.FileVersion;
                    }    
                }

                if ( !pathAckward ) 
			    {
				    FileInfo stats = new FileInfo(filePath);
				    timestamp = stats.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
				    length = (int) stats.Length;
			    }
            }
            catch (Exception)
            { }
            finally
            {
                EnableWow64();
            }

            helper.InsertSTR("Path", opath);
            helper.InsertSTR("Vendor", vendor);
            helper.InsertSTR("Version", version);
            helper.InsertSTR("Timestamp", timestamp);
            helper.InsertDEC("File Size", length);

            helper.CloseRow();

            return 0;

        }


        /*******************************************
		* Name:     GetSystemServices
		* Purpose:  To Get System Services
		* 
		* Returns:  Integer	
		*******************************************************/
		static int GetSystemServices() 		
		{					
            helper.CreateTable("Services");
            // Nine columns, the same layout as the driver table.
            helper.InsertCols(9);
            ManagementObjectSearcher moSearch = new ManagementObjectSearcher("Select * from Win32_Service");
            foreach (ManagementObject MOResult in moSearch.Get())
            {
                CreateRow_Service(MOResult);
            }
            
			helper.CloseTable (); 

			return 0; 
        
        }
      
        /// <summary>
        /// Under WOW64 only, copies version.dll from the 32-bit system folder into the
        /// application's startup folder when no copy exists there yet; any failure, including a
        /// missing source file, is ignored.
        /// </summary>
        public static void SetupVersion()
        {
            try
            {
                if (IsWow64())
                {
                    // this version.dll exists in every flavor of XP and Win2003; we need it for the servicePack call (or it will return false)
                    // initial observation leads me to believe we don't need to worry about older versions of doing "Wow64" stuffs -- XPSP1 or Win2000 and before does not seem to support
                    // we will be granted access denied to DisableWow64Redirection

                    String localPath = Application.StartupPath;
                    // SystemX86 is the 32-bit system folder, which on 64-bit Windows is the WOW64
                    // one.
                    String syswowPath = System.Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);

                    localPath += "\\version.dll";
                    syswowPath += "\\version.dll";

                    // only copy if it doesn't exist
                    if (!File.Exists(localPath))
                    {
                        File.Copy(syswowPath, localPath);
                    }
                }
            }
            catch (Exception)
            { }

        }
        /// <summary>
        /// Returns 0 on success and 1 if anything inside the try throws; CloseXml runs in finally
        /// in both cases, so the document is closed even after a failure.
        /// </summary>
        public static int Execute(string path)
        {
            // Runs before the XML is created, so version.dll is in place before any driver or
            // service is read.
            SetupVersion();
            int retVal = 0;
			
			try 
			{
				helper = new Provider.Util.XmlHelper();
				helper.CreateXml( path );
				helper.CreateSection("DEVICE DRIVERS AND SERVICES");
				
                // The driver table is written before the service table, and both sit inside the
                // one section opened above.
                GetDeviceDrivers(); 
				GetSystemServices();

				helper.CloseSection(); 
			} 
			catch(Exception )
			{ retVal = 1; }
			finally
			{ helper.CloseXml(); }

			return retVal;

		}
	
	
	}
}
