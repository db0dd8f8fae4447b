using System;
using System.Collections;
using System.Xml;

namespace Telrevex.Mapping
{
	/// <summary>
	/// Reads the mapping file MappingInterface.xml: one Language element per Windows language,
	/// keyed by its three-letter abbreviation (TLA, the sLanguage value such as ENU).
	/// </summary>
	public class MappingParser
	{
		private Languages languages = null;

		/// <summary>
		/// Loads the file at once; a missing or malformed file throws here.
		/// </summary>
		public MappingParser( string xmlPath )
		{
			XmlDocument document = new XmlDocument();
			document.Load(xmlPath);
			Hashtable table = new Hashtable();
			foreach (XmlNode node in document.SelectNodes("/Languages/Language"))
			{
				Language language = new Language();
				language.TLA = Value(node, "TLA");
				language.StrippedTLa = Value(node, "StrippedTLA");
				language.ModTLA = Value(node, "ModTLA");
				language.Quest = Value(node, "Quest");
				language.NLS = Value(node, "NLS");
				language.LPS = Value(node, "LPS");
				table[language.TLA] = language;
			}
			languages = new Languages(table);
		}

		/// <summary>
		/// The languages of the file by TLA.
		/// </summary>
		public Languages Languages
		{
			get { return languages; }
		}

		/// <summary>
		/// The trimmed text of the child element, or null when it is absent.
		/// </summary>
		private static string Value( XmlNode node, string name )
		{
			XmlNode child = node.SelectSingleNode(name);
			return (child == null) ? null : child.InnerText.Trim();
		}
	}
}
