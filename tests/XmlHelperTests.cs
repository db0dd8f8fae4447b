/*
 * Checks that a report built with XmlHelper reads back through the XPath forms the parser uses.
 * The helper's calls nest: CreateXml, then section, table and row, then the values, and then the
 * Close calls in reverse order. The second test stops inside a row and leaves CloseXml alone to
 * finish the file, which must still parse.
 */
using System;
using System.IO;
using System.Xml.XPath;
using Provider.Util;
using Xunit;

namespace ThinInstaller.Tests
{
    public class XmlHelperTests
    {
        // The query forms of Rendavan.Egather.EgatherParser.
        private static string Value(XPathDocument doc, string section, string table, string row, string type, string id)
        {
            // This matches section, table and row by their ID attributes, then an element named by
            // type (STR or DEC) with the given ID, where the trailing "/." selects that element
            // itself. It returns the text of the first match, or null when nothing matches. A DEC
            // written as 4096 therefore reads back as the string "4096".
            XPathNodeIterator it = doc.CreateNavigator().Select("//SECTION[@ID='" + section + "']/TABLE[@ID='" + table + "']/ROW[@ID='" + row + "']/" + type + "[@ID='" + id + "']/.");
            return it.MoveNext() ? it.Current.Value : null;
        }

        [Fact]
        public void ReportReadsBackAsTheParserQueriesIt()
        {
            string path = Path.Combine(TestPaths.NewTempFolder(), "report.XML");
            XmlHelper helper = new XmlHelper();
            helper.CreateXml(path);
            helper.CreateSection("DEVICE DRIVERS AND SERVICES");
            helper.CreateTable("Device Drivers");
            helper.InsertCols(2);
            helper.CreateRow("acpi");
            helper.InsertSTR("Version", "6.1.7600");
            helper.InsertDEC("File Size", 4096);
            helper.CloseRow();
            helper.CloseTable();
            helper.CloseSection();
            helper.CloseXml();

            XPathDocument doc = new XPathDocument(path);
            Assert.Equal("6.1.7600", Value(doc, "DEVICE DRIVERS AND SERVICES", "Device Drivers", "acpi", "STR", "Version"));
            Assert.Equal("4096", Value(doc, "DEVICE DRIVERS AND SERVICES", "Device Drivers", "acpi", "DEC", "File Size"));
        }

        [Fact]
        public void CloseXmlAfterAFailureHalfWayLeavesAReadableReport()
        {
            string path = Path.Combine(TestPaths.NewTempFolder(), "report.XML");
            XmlHelper helper = new XmlHelper();
            try
            {
                helper.CreateXml(path);
                helper.CreateSection("PRINTERS");
                helper.CreateTable("Installed Printers");
                helper.CreateRow("P1");
                helper.InsertSTR("Device ID", "P1");
                // The throw leaves the row, table and section open, and the empty catch swallows
                // it, so CloseXml in the finally is the only close that runs.
                throw new InvalidOperationException("query failed");
            }
            catch (InvalidOperationException)
            {
            }
            finally
            {
                helper.CloseXml();
            }

            // XPathDocument rejects XML that is not well formed, so this read succeeds only if
            // CloseXml closed every element that was still open.
            Assert.Equal("P1", Value(new XPathDocument(path), "PRINTERS", "Installed Printers", "P1", "STR", "Device ID"));
        }
    }
}
