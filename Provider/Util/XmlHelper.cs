using System;
using System.Collections;
using System.Text;
using System.Xml;

namespace Provider.Util
{
    /// <summary>
    /// Writes an inventory report for the inventory tool: one root element holding SECTION, TABLE
    /// and ROW elements, each with an ID attribute, and each value as the text of an STR or DEC
    /// element with an ID attribute. The providers (brariMex, Printers) write through it.
    /// </summary>
    public class XmlHelper
    {
        private XmlTextWriter writer = null;
        // Names of the elements still open below the root, innermost last.
        private Stack open = new Stack();

        public void CreateXml(string path)
        {
            writer = new XmlTextWriter(path, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("INVENTORY");
        }

        public void CreateSection(string id)
        {
            Open("SECTION", id);
        }

        public void CreateTable(string id)
        {
            Open("TABLE", id);
        }

        /// <summary>Number of values each row of the open table holds.</summary>
        public void InsertCols(int count)
        {
            writer.WriteAttributeString("COLS", count.ToString());
        }

        public void CreateRow(string id)
        {
            Open("ROW", id);
        }

        public void InsertSTR(string id, string value)
        {
            Value("STR", id, value);
        }

        public void InsertDEC(string id, int value)
        {
            Value("DEC", id, value.ToString());
        }

        public void CloseRow()
        {
            Close("ROW");
        }

        public void CloseTable()
        {
            Close("TABLE");
        }

        public void CloseSection()
        {
            Close("SECTION");
        }

        /// <summary>
        /// Ends whatever is still open, also after a failure half-way, and closes the file.
        /// </summary>
        public void CloseXml()
        {
            if (writer == null)
                return;
            try
            {
                while (open.Count > 0)
                {
                    open.Pop();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally
            {
                writer.Close();
                writer = null;
            }
        }

        private void Open(string element, string id)
        {
            writer.WriteStartElement(element);
            writer.WriteAttributeString("ID", id);
            open.Push(element);
        }

        private void Close(string element)
        {
            if (open.Count == 0 || (string)open.Peek() != element)
                throw new InvalidOperationException("No open " + element);
            open.Pop();
            writer.WriteEndElement();
        }

        private void Value(string type, string id, string value)
        {
            writer.WriteStartElement(type);
            writer.WriteAttributeString("ID", id);
            writer.WriteString(value);
            writer.WriteEndElement();
        }
    }
}
