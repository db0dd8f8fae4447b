// Stand-in for WMI (the framework's System.Management, which Mono does not implement): only the
// members the program calls. Queries are answered from the <Wmi> instances of the machine
// description (StandIns.Machine). Understood WQL forms:
//   SELECT * | col, col... FROM Class [WHERE Prop = value [OR Prop = value]...]
//   ASSOCIATORS OF {Class.Key='value'} WHERE AssocClass = AssociationClass
// An instance is an element named after its class, its properties are the attributes; the
// values true and false are Booleans, every other value is a string. An association instance
// holds two ends, Antecedent and Dependent, each written Class.Key='value'.
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class SelectQuery
    {
        private string queryString;

        /// <summary>
        /// The framework's SelectQuery also takes a bare class name and builds SELECT * FROM it;
        /// this stub keeps the text as given, so a class name alone reaches Get and fails there as
        /// an invalid query.
        /// </summary>
        public SelectQuery(string queryString)
        {
            this.queryString = queryString;
        }

        public string QueryString
        {
            get { return queryString; }
        }
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Associators = new Regex(@"^\s*ASSOCIATORS\s+OF\s+\{(\w+\.\w+='.*')\}\s+WHERE\s+AssocClass\s*=\s*(\w+)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Condition = new Regex(@"^\s*(\w+)\s*=\s*'?(.*?)'?\s*$");
        private static readonly Regex Reference = new Regex(@"^(\w+)\.(\w+)='(.*)'$");

        private string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        /// <summary>The scope (namespace such as root\CIMV2) is not looked at: there is one machine.</summary>
        public ManagementObjectSearcher(string scope, string query)
        {
            this.query = query;
        }

        public ManagementObjectSearcher(SelectQuery query)
        {
            this.query = query.QueryString;
        }

        /// <summary>
        /// The framework runs the query against live WMI; this stub reloads the description file on
        /// every call, and a missing file or Wmi element gives a ManagementException.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            XmlElement wmi;
            try
            {
                wmi = StandIns.Machine.Load().DocumentElement["Wmi"];
            }
            catch (Exception e)
            {
                throw new ManagementException("No machine description: " + e.Message);
            }
            if (wmi == null)
                throw new ManagementException("The machine description has no Wmi element");

            ArrayList found = new ArrayList();
            Match m = Select.Match(query);
            if (m.Success)
            {
                string[] columns = m.Groups[1].Value.Trim() == "*" ? null : Regex.Split(m.Groups[1].Value.Trim(), @"\s*,\s*");
                foreach (XmlElement instance in Instances(wmi, m.Groups[2].Value))
                    if (!m.Groups[3].Success || Matches(instance, m.Groups[3].Value))
                        found.Add(new ManagementObject(instance, columns));
                return new ManagementObjectCollection(found);
            }
            m = Associators.Match(query);
            if (m.Success)
            {
                string end = m.Groups[1].Value;
                foreach (XmlElement association in Instances(wmi, m.Groups[2].Value))
                {
                    string other = null;
                    if (Same(association.GetAttribute("Antecedent"), end))
                        other = association.GetAttribute("Dependent");
                    else if (Same(association.GetAttribute("Dependent"), end))
                        other = association.GetAttribute("Antecedent");
                    Match r = other == null ? null : Reference.Match(other);
                    if (r != null && r.Success)
                        foreach (XmlElement instance in Instances(wmi, r.Groups[1].Value))
                            if (Same(Attribute(instance, r.Groups[2].Value), r.Groups[3].Value))
                                found.Add(new ManagementObject(instance, null));
                }
                return new ManagementObjectCollection(found);
            }
            throw new ManagementException("Invalid query: " + query);
        }

        private static ArrayList Instances(XmlElement wmi, string className)
        {
            ArrayList list = new ArrayList();
            foreach (XmlNode node in wmi.ChildNodes)
                if (node is XmlElement && Same(node.Name, className))
                    list.Add(node);
            return list;
        }

        /// <summary>Conditions joined by OR; one that holds is enough.</summary>
        private static bool Matches(XmlElement instance, string where)
        {
            foreach (string part in Regex.Split(where, @"\s+OR\s+", RegexOptions.IgnoreCase))
            {
                Match c = Condition.Match(part);
                if (!c.Success)
                    throw new ManagementException("Invalid query condition: " + part);
                if (Same(Attribute(instance, c.Groups[1].Value), c.Groups[2].Value))
                    return true;
            }
            return false;
        }

        /// <summary>Attribute value by case-insensitive name, or null.</summary>
        internal static string Attribute(XmlElement instance, string name)
        {
            foreach (XmlAttribute a in instance.Attributes)
                if (Same(a.Name, name))
                    return a.Value;
            return null;
        }

        private static bool Same(string a, string b)
        {
            return a != null && b != null && string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }

    /// <summary>
    /// Unlike the framework's collection, this one has no Count and is not IDisposable, so
    /// enumeration is all it offers.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private ArrayList objects;

        internal ManagementObjectCollection(ArrayList objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class ManagementObjectEnumerator : IEnumerator
        {
            private IEnumerator inner;

            internal ManagementObjectEnumerator(IEnumerator inner)
            {
                this.inner = inner;
            }

            public ManagementBaseObject Current
            {
                get { return (ManagementBaseObject)inner.Current; }
            }

            object IEnumerator.Current
            {
                get { return inner.Current; }
            }

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Reset()
            {
                inner.Reset();
            }
        }
    }

    public class ManagementBaseObject
    {
        private PropertyDataCollection properties;

        internal ManagementBaseObject(XmlElement instance, string[] columns)
        {
            properties = new PropertyDataCollection(instance, columns);
        }

        public PropertyDataCollection Properties
        {
            get { return properties; }
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName].Value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(XmlElement instance, string[] columns) : base(instance, columns)
        {
        }
    }

    public class PropertyDataCollection
    {
        private XmlElement instance;
        private string[] columns;

        internal PropertyDataCollection(XmlElement instance, string[] columns)
        {
            this.instance = instance;
            this.columns = columns;
        }

        /// <summary>
        /// A property the description leaves out has the value null, as an unset WMI property;
        /// one left out of the query's column list is not found, as in WMI.
        /// </summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                if (columns != null && Array.FindIndex(columns, c => string.Compare(c, propertyName, StringComparison.OrdinalIgnoreCase) == 0) < 0)
                    throw new ManagementException("Not found: " + propertyName);
                string text = ManagementObjectSearcher.Attribute(instance, propertyName);
                object value = text;
                if (text == "true" || text == "false")
                    value = text == "true";
                return new PropertyData(value);
            }
        }
    }

    public class PropertyData
    {
        private object value;

        internal PropertyData(object value)
        {
            this.value = value;
        }

        public object Value
        {
            get { return value; }
        }
    }
}
