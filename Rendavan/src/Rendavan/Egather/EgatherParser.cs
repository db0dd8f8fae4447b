/*
 * Loads a gatherer XML report once at construction and exposes system facts as properties: vendor,
 * model, OS, BIOS, firmware, installed software, drivers, disks and hardware IDs. Each property
 * names a fixed section, table, row and ID and calls a typed helper that funnels into
 * GetSingleValue or GetMultipleValues. Those build an XPath of the form SECTION/TABLE/ROW/type,
 * each step matched by its ID attribute, and return element text. Most properties catch errors,
 * log them and return null or a fallback instead of throwing, so callers must expect null.
 * DriverInfo and PnPIDs each combine several lookups into one result.
 */
using System.Xml.XPath;
using System;
using Rendavan.Util;
using System.Collections;
using System.Text;

namespace Rendavan.Egather
{
	public class EgatherParser
	{
        private Rendavan.Util.Log.RendavanLogger rendavanLogger = Rendavan.Util.Log.RendavanLogger.Instance;
        /// <summary>
        /// Parsed once by the constructor; every lookup creates its own navigator over it and only
        /// reads from it.
        /// </summary>
        private XPathDocument report = null;

        /// <summary>
        /// These names are used verbatim as the element name in the XPath, and validateArguments
        /// rejects any type that is not exactly one of the four.
        /// </summary>
        private const string ASC = "ASC";
        private const string HEX = "HEX";
        private const string DEC = "DEC";
        private const string STR = "STR";

		/// <summary>
		/// XPathDocument reads and parses the whole file here, so a missing or malformed report
		/// throws from the constructor rather than from a property.
		/// </summary>
		public EgatherParser(string egatherFileOutput)
		{
            // Example of fileOutput value "D:\\Download\\Software\\TVIA\\full.XML";
            report = new XPathDocument(egatherFileOutput);
		}

        #region System health properties
        /// <summary>
        /// Errors here are written to the console rather than the logger and give null.
        /// </summary>
        public string SystemVendor
        {
            get
            {
                string systemVendor = null;
                try
                {
                    systemVendor = GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Vendor");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: {0}", e.ToString());
                }

                return systemVendor;
            }
        }
        
        /// <summary>
        /// Reads the System Model entry; errors are logged at Severe and give null.
        /// </summary>
        public string MTM
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Model");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                    return null;
                }
            }
        }

        public string OS
        {
            get
            {
                try
                {
                    // Caution the value contains 4 values sepparated by , ex: 32-Bit,5.2.3790,Service Pack 2,Standard Edition
                    //"32-Bit" 
                    //"4.00.1381, Windows NT 4.00 Service Pack 6a, Enterprise Edition, Uniprocessor Free "
                    //"5.1.2600,Service Pack 3,Professional" 
                    string value = this.GetAsc("SYSTEM SUMMARY", "Operating System", "", "OS");
                    // Keeps only the text before the first comma, so "32-Bit,5.2.3790,Service Pack
                    // 2,Standard Edition" gives "32-Bit". A value with no comma is returned whole,
                    // and a missing value makes Split throw, which the catch turns into null.
                    return  value.Split(',')[0];
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Exception gathering OS value.", e);
                    return null;
                }
            }
        }

        public string OSName
        {
            get
            {
                try
                {
                    return this.GetAsc("SYSTEM SUMMARY", "Operating System", "", "Name");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Exception gathering OSName value.", e);
                    return null;
                }
            }
        }
        
        public string OSServiceLevel
        {
            get
            {
                string serviceLevel = null;
                try
                {
                    // Caution the value contains 4 values sepparated by , ex: 32-Bit,5.2.3790,Service Pack 2,Standard Edition
                    //"32-Bit" 
                    //"4.00.1381, Windows NT 4.00 Service Pack 6a, Enterprise Edition, Uniprocessor Free "
                    //"5.1.2600,Service Pack 3,Professional" 
                    serviceLevel = this.GetAsc("SYSTEM SUMMARY", "Operating System", "", "Service Level");

                    // Three outcomes: a missing or empty value gives "default", a value such as
                    // "Service Pack 3,Professional" gives "Service Pack 3", and an exception gives
                    // "".
                    if (serviceLevel == "" || serviceLevel == null)
                        serviceLevel = "default";
                    else
                        serviceLevel = serviceLevel.Split(',')[0];
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Exception gathering OSServiceLevel value.", e);
                    serviceLevel = "";
                }

                return serviceLevel;
            }
        }
        
        public string OSLanguage
        {
            get
            {
                try
                {
                    // Unlike the other single lookups, this one names a row, "System Default",
                    // inside the Locale Info table.
                    return this.GetAsc("REGIONAL SETTINGS", "Locale Info", "System Default", "Locale Language");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Exception gathering OSLanguage value.", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Bios and BiosDate read the Version and Release Date entries of the BIOS Information
        /// table; errors log only the message and give null.
        /// </summary>
        public string Bios
        {
            get
            {
                string bios = null;
                try
                {
                    bios = GetAsc("SMBIOS INFORMATION", "BIOS Information", "", "Version");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                return bios;
            }
        }

        public string BiosDate
        {
            get
            {
                string date = null;
                try
                {
                    date = GetAsc("SMBIOS INFORMATION", "BIOS Information", "", "Release Date");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }
                return date;
                
            }
        }

        public string EmbededControllerVersion
        {
            get
            {
                string version = null;
                try
                {
                    // Reads a STR element rather than ASC, from the row with ID "EC"; GetStr and
                    // GetAsc differ only in that element name.
                    version = GetStr("Firmware Information", "Firmware Information", "EC", "Version");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                return version;
            }
        }

        /// <summary>
        /// Returns one entry per row of the Add/Remove Programs table that has a Product Code STR
        /// element, in document order, or null if the lookup throws.
        /// </summary>
        public string[] AddRemoveProgramsProductCodes
        {
            get
            {
                string[] productCodes = null;
                try
                {
                    productCodes = GetStrs("Installed Software", "Software shown by Add/Remove Programs", "Product Code");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                return productCodes;
            }
        }
        #endregion

        #region Driver Services
        /// <summary>
        /// DriverTimeStamps is public, while the three per-driver arrays below are private and feed
        /// DriverInfo; all four query the Device Drivers table with a different ID.
        /// </summary>
        public string[] DriverTimeStamps
        {
            get
            {
                string[] driverTimeStamps = null;
                try
                {
                    driverTimeStamps = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Timestamp");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                return driverTimeStamps;
            }
        }

        private string[] DriverServiceNames
        {
            get
            {
                string[] driverServiceNames = null;
                try
                {
                    driverServiceNames = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Service");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                return driverServiceNames;
            }
        }

        private string[] DriverServiceVersions
        {
            get
            {
                string[] driverServiceVersions = null;
                try
                {
                    driverServiceVersions = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Version");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                return driverServiceVersions;
            }
        }

        private string[] DriverPaths
        {
            get
            {
                string[] driverPaths = null;
                try
                {
                    driverPaths = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Path");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                return driverPaths;
            }
        }

        /// <summary>
        /// Plain holder for one driver's fields, filled by DriverInfo; ToString renders them as a
        /// labelled multi-line block for printing.
        /// </summary>
        public class DriverInformation
        {
            private string serviceName;
            private string serviceVersion;
            private string serviceDate;
            private string driverPath;

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("{ ---------------------------------Driver Info: \n");
                sb.Append("  Service Name:\t\t").Append(serviceName).Append("\n");
                sb.Append("  Service Version:\t").Append(serviceVersion).Append("\n");
                sb.Append("  Service Date:\t\t").Append(serviceDate).Append("\n");
                sb.Append("  Drive path:\t\t").Append(driverPath).Append("\n");
                sb.Append("} ");

                return sb.ToString();
            }
            
            public string DriverPath
            {
                get { return driverPath; }
                set { driverPath = value; }
            }
            
            public string ServiceDate
            {
                get { return serviceDate; }
                set { serviceDate = value; }
            }
            
            public string ServiceName
            {
                get { return serviceName; }
                set { serviceName = value; }
            }

            public string ServiceVersion
            {
                get { return serviceVersion; }
                set { serviceVersion = value; }
            }
        }

        public DriverInformation[] DriverInfo
        {
            get
            {
                string[] names = this.DriverServiceNames;
                string[] versions = this.DriverServiceVersions;
                string[] paths = this.DriverPaths;
                string[] dates = this.DriverTimeStamps;

                // Pairs the four arrays by position, sized by the names array. Each comes from a
                // separate query, so index i describes one driver only when every driver row has
                // all four fields. A shorter array throws IndexOutOfRangeException, and a null
                // names array throws NullReferenceException; neither is caught here.
                DriverInformation[] dinfo = new DriverInformation[names.Length];
                for (int i = 0; i < dinfo.Length; i++)
                {
                    dinfo[i] = new DriverInformation();
                    dinfo[i].ServiceName = names[i];
                    dinfo[i].ServiceVersion = versions[i];
                    dinfo[i].DriverPath = paths[i];
                    dinfo[i].ServiceDate = dates[i];
                }

                return dinfo;
            }
        }
        #endregion

        #region IDE devices
        /// <summary>
        /// Model and firmware come from separate queries over the IDE SMART Devices table, so Main
        /// pairs HDDModel[i] with HDDFirmware[i] by position; both read ASC elements.
        /// </summary>
        public string[] HDDFirmware
        {
            get
            {
                string[] firmware = null;
                try
                {
                    firmware = GetAscs("IDE DEVICE INFORMATION", "IDE SMART Devices", "Firmware");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                return firmware;
            }
        }

        public string[] HDDModel
        {
            get
            {
                string[] model = null;
                try
                {
                    model = GetAscs("IDE DEVICE INFORMATION", "IDE SMART Devices", "Model");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                return model;
            }
        }

        #endregion

        /// <summary>
        /// Returns hardware IDs followed by compatible IDs, with each comma-joined value split into
        /// separate entries; duplicates are kept and pieces are not trimmed.
        /// </summary>
        public string[] PnPIDs
        {
            get
            {
                string[] PnPs = null;
                ArrayList allIds = new ArrayList();

                try
                {
                    // If this lookup returns null, the foreach throws, the catch logs it and the
                    // compatible IDs are skipped. A failure in the second lookup keeps the
                    // hardware IDs already added.
                    PnPs = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "HardwareID");
                    
                    // Items of this array are concatenations that can be splited by , into two elements "USB\VID_0ED1&PID_A001&REV_0100,USB\VID_0ED1&PID_A001"
                    foreach (string joinedIds in PnPs)
                    {
                        string[] ids = joinedIds.Split(new char[] { ',' });
                        foreach (string id in ids)
                            allIds.Add(id);
                    }

                    //Elements of this array can also be splited into elements, but in this case sometimes they end
                    //with *
                    PnPs = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "CompatibleIDs");
                    
                    foreach (string joinedIds in PnPs)
                    {
                        string[] ids = joinedIds.Split(new char[] { ',' });
                        foreach (string id in ids)
                            allIds.Add(id);
                    }
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
                }

                // allIds is never null, so this always returns the collected list; it is empty, not
                // null, when nothing is found.
                return  allIds != null ? (string[]) allIds.ToArray(typeof(string)) : new string[] {""};
            }
        }
        
        #region Architecture: CPU, OS, OS Architecture, etc.

        /// <summary>
        /// Reads the same CPU Address Width entry as CPUAddressWidth, so both properties return the
        /// same value.
        /// </summary>
        public string CPU
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Address Width");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Exception gathering CPU value.", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads CPU Architecture from the Operating System table; errors are logged and give null.
        /// </summary>
        public string CPUArchitecture
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Architecture");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Exception gathering CPU value.", e);
                    return null;
                }
            }
        }

        public string CPUAddressWidth
        {
            get
            {
                try
                {
                    return GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Address Width");
                }
                catch (Exception e)
                {
                    rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Exception gathering CPU value.", e);
                    return null;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Caution: This method requires to check all info nodes to bee invariant of type, the method uses the first node to parset them
        /// <param name="section">Name of the ID attribute to get the corresponding data section</param>
        /// <param name="table">Name of the ID attribute in the TABLE node that follows the name of the section</param>
        /// <param name="row">Name of the ID attribute in the ROW node that follows the name of the table</param>
        /// <param name="id">The ID attribute value of the element from that a value attribute is going to be obtained</param>
        /// <param name="type">Type (ASC, HEX, DEC, STR) of the ID attribute</param>
        /// </summary>
        protected string GetSingleValue(string section, string table, string row, string id, string type)
        {
            // Validation and XPath building sit inside the try, so bad arguments and XPath errors
            // alike are logged and rethrown; the property getters above catch them.
            try
            {
                validateArguments(section, table, row, id, type);

                // Arguments are placed inside single-quoted literals, so section, table, row and
                // id must not contain a single quote. For OSLanguage this builds
                // //SECTION[@ID='REGIONAL SETTINGS']/TABLE[@ID='Locale Info']/ROW[@ID='System
                // Default']/ASC[@ID='Locale Language']/. where the final /. selects the matched
                // element itself.
                string xpath = "//SECTION[@ID='" + section + "']/TABLE[@ID='" + table + "']/ROW[@ID='" + row + "']/" +
                                 type + "[@ID='" + id + "']/.";

                XPathNavigator nav;
                XPathExpression expr;

                //Create a navigator for the document:
                nav = report.CreateNavigator();

                // Compile a standard XPath expression
                // ASC, <-----       DEC, <------ HEX,  <---- STR, <---- The name of the ID among <RAW>
                // Do the XPath Query
                expr = nav.Compile(xpath);
                XPathNodeIterator iterator = nav.Select(expr);

                // Iterate on the node set
                while (iterator.MoveNext())
                {
                    XPathNavigator node = iterator.Current.Clone();
                    return node.Value;
                }
            }
            catch (Exception e)
            {
                rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Error gathering single value", e);
                throw e;
            }

            return null;
        }

        /// <summary>
        /// Unlike GetSingleValue, there is no ROW filter, so the ID element is matched in every row
        /// of the table, one value per row. Validation and XPath compilation run outside the try,
        /// so their exceptions reach the caller unlogged.
        /// </summary>
        protected string[] GetMultipleValues(string section, string table, string id, string type)
        {
            validateArguments(section, table, id, type);

            string xpath = "//SECTION[@ID='" + section + "']/TABLE[@ID='" + table + "']/ROW/" + type + "[@ID='" + id + "']/.";

            XPathNavigator nav;
            XPathExpression expr;

            //Create a navigator for the document:
            nav = report.CreateNavigator();

            // Compile a standard XPath expression
            // ASC, <-----       DEC, <------ HEX,  <---- STR, <---- The name of the ID among <RAW>
            // Do the XPath Query
            expr = nav.Compile(xpath);
            XPathNodeIterator iterator = nav.Select(expr);

            try
            {
                // Count is read before iterating so the array is sized exactly; no matches gives
                // an empty array rather than null.
                String[] values = new String[iterator.Count];
                for (int i = 0; iterator.MoveNext(); i++)
                {
                    XPathNavigator node = iterator.Current.Clone();
                    values[i] = node.Value;
                }

                return values;
            }
            catch (Exception e)
            {
                rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
            }

            // Reached only when reading a node throws.
            return null;
        }

        /// <summary>
        /// Throws NullReferenceException if any argument is null, and ArgumentException unless type
        /// equals one of the four constants exactly, case included.
        /// </summary>
        private void validateArguments(string section, string table, string row,
                                       string id, string type)
        {
            if ((section == null) || (table == null) || (row == null) || (id == null) ||
                (type == null))
            {
                throw new NullReferenceException("Arguments cannot be null");
            }
            bool correctType = type.Equals(ASC) || type.Equals(HEX) || type.Equals(DEC) ||
                               type.Equals(STR);
            if (!correctType) throw new ArgumentException("Invalid type: " + type);
        }

        private void validateArguments(string section, string table, string id, string type)
        {
            // Passes "" as the row only so the null check on row succeeds; multi-value queries do
            // not use a row.
            this.validateArguments(section, table, "", id, type);
        }

        public string GetAsc(string section, string table, string row, string id)
        {
            return GetSingleValue(section, table, row, id, ASC);
        }

        public string GetStr(string section, string table, string row, string id)
        {
            return GetSingleValue(section, table, row, id, STR);
        }

        public int GetDec(string section, string table, string row, string id)
        {
            int i = 0;
            // Lookup errors from GetSingleValue are not caught here and reach the caller; only the
            // conversion is guarded.
            string value = GetSingleValue(section, table, row, id, DEC);

            try
            {
                // Values outside the int range, non-numeric or missing values are logged and
                // give 0, while a null value gives 0 with no log.
                i = Convert.ToInt32(value);
            }
            catch(Exception e)
            {
                rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Severe, e.Message);
            }

            return i;
        }

        public string GetHex(string section, string table, string row, string id)
        {
            return GetSingleValue(section, table, row, id, HEX);
        }

        /// <summary>
        /// The plural helpers return raw element text for every type, DEC and HEX included, without
        /// conversion.
        /// </summary>
        public string[] GetAscs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, ASC);
        }

        public string[] GetStrs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, STR);
        }

        public string[] GetDecs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, DEC);
        }

        public string[] GetHexs(string section, string table, string id)
        {
            return GetMultipleValues(section, table, id, HEX);
        }

        /// <summary>
        /// Console harness that parses a report at a fixed path and prints every property. Its
        /// loops assume the arrays are non-null and that HDDModel has at least as many entries as
        /// HDDFirmware.
        /// </summary>
        public static void Main(string[] args)
        {
            string xmlFilePath = "D:\\Download\\Software\\TVIA\\full.XML";
            EgatherParser parser = new EgatherParser(xmlFilePath);
            
            Console.WriteLine("System Vendor: " + parser.SystemVendor);
            Console.WriteLine("System Model: " + parser.MTM);
            Console.WriteLine("OS: " + parser.OS);
            Console.WriteLine("OSName: " + parser.OSName);
            Console.WriteLine("OS Service Level: " + parser.OSServiceLevel);
            Console.WriteLine("OS Language: " + parser.OSLanguage);
            Console.WriteLine("Bios: " + parser.Bios);
            Console.WriteLine("Bios date: " + parser.BiosDate);

            Console.WriteLine("Embeded controler version: " + parser.EmbededControllerVersion);
            
            Console.WriteLine("\nInstalled software: ");
            string[] productCodes = parser.AddRemoveProgramsProductCodes;
            for (long l = 0; l < productCodes.LongLength; l++)
                Console.WriteLine("\tProduct Code: " + productCodes[l]);
            
            Console.WriteLine("\nDriver Services: ");
            DriverInformation[] dinfo = parser.DriverInfo;
            for (long d = 0; d < dinfo.LongLength; d++)
                Console.WriteLine(dinfo[d].ToString());

            Console.WriteLine("\nHDD: ");
            string[] firmware = parser.HDDFirmware; 
            string[] models = parser.HDDModel;
            for (int i = 0; i < firmware.Length; i++)
            {
                Console.WriteLine("\tModel: " + models[i]);
                Console.WriteLine("\tFirmware: " + firmware[i]);
            }

            Console.WriteLine("\nPnPIDs: ");
            string[] pnpids = parser.PnPIDs;
            for (int i = 0; i < pnpids.Length; i++)
                Console.WriteLine("\tHardware ID: " + pnpids[i]);
        }

	}
}
