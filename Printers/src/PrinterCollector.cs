/*
 * Writes the machine's installed printers to an XML file through the shared XmlHelper. Execute
 * opens the file and a PRINTERS section, then GetInstalledPrinters queries WMI's win32_printer
 * class. It writes one table row per printer, with eight text cells. The static helper field
 * carries the open document between the two methods, so GetInstalledPrinters relies on Execute
 * having created it and opened the section first.
 */
using System;
using System.Management;
using Provider.Util;

namespace Printers
{
    class PrinterCollector
    {
        /// <summary>
        /// Assigned at the start of each Execute call and read by GetInstalledPrinters.
        /// </summary>
        static private XmlHelper helper = null;

        /// <summary>
        /// Returns 0 when the section is written and 1 when any step throws; the exception is
        /// dropped, and CloseXml still runs in the finally block in both cases.
        /// </summary>
        public  static int Execute(string path)
        {
            try
            {        
                helper = new XmlHelper();
                
                helper.CreateXml(path);
                helper.CreateSection("PRINTERS");

                GetInstalledPrinters();

                helper.CloseSection();

            }
            catch (Exception ex)
            {                
                return 1;
            }
            finally
            {
                helper.CloseXml();
            }

            return 0;
        }

        static private int GetInstalledPrinters()
        {
            helper.CreateTable("Installed Printers");
            helper.InsertCols(8); //device id, driver name, default, local, network, port name, server name, share name

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select DeviceID, DriverName, Default, Local, Network, PortName, ServerName, ShareName from win32_printer");

            // Each printer yields one row, and a null property becomes an empty string so each row
            // gets all eight cells; for example, a printer with no share name gets an empty Share
            // name cell.
            foreach (var queryObj in searcher.Get())
            {
                string sValue;
                object oValue;

                oValue = queryObj.Properties["DeviceID"].Value;
                sValue = oValue == null ? "" : oValue.ToString();
                helper.CreateRow(sValue); //create row with same row id as device id

                helper.InsertSTR("Device ID", sValue);

                oValue = queryObj.Properties["DriverName"].Value;
                sValue = oValue == null ? "" : oValue.ToString();
                helper.InsertSTR("Driver Name", sValue);

                // Default is a boolean in win32_printer, so ToString writes "True" or "False".
                oValue = queryObj.Properties["Default"].Value;
                sValue = oValue == null ? "" : oValue.ToString();
                helper.InsertSTR("Default", sValue);

                oValue = queryObj.Properties["Local"].Value;
                sValue = oValue == null ? "" : oValue.ToString();
                helper.InsertSTR("Local", sValue);

                oValue = queryObj.Properties["Network"].Value;
                sValue = oValue == null ? "" : oValue.ToString();
                helper.InsertSTR("Network", sValue);

                oValue = queryObj.Properties["Portname"].Value;
                sValue = oValue == null ? "" : oValue.ToString();
                helper.InsertSTR("Port name", sValue);

                oValue = queryObj.Properties["Servername"].Value;
                sValue = oValue == null ? "" : oValue.ToString();
                helper.InsertSTR("Server name", sValue);

                oValue = queryObj.Properties["Sharename"].Value;
                sValue = oValue == null ? "" : oValue.ToString();
                helper.InsertSTR("Share name", sValue);

                helper.CloseRow();
            }
            helper.CloseTable();

            return 0;
        }
    }
}
