using System;
using System.Collections;
using System.IO;
using Telrevex.Nls;

namespace Rendavan.Nls
{
	/// <summary>
	/// One string table: lines of KEY=text read from a text resource of this assembly. Blank
	/// lines and lines starting with # are skipped. {0}, {1}... in a text are filled from the
	/// wildcards given to GetString.
	/// </summary>
	public class StringTable
	{
		private Hashtable strings = new Hashtable();

		/// <summary>
		/// Throws ResourceNotLoadedException when a line has no '='.
		/// </summary>
		public StringTable(TextReader reader)
		{
			string line;
			while ((line = reader.ReadLine()) != null) {
				if (line.Trim().Length == 0 || line.StartsWith("#"))
					continue;
				int pos = line.IndexOf('=');
				if (pos < 0)
					throw new ResourceNotLoadedException("Not a KEY=text line in the string table: " + line);
				strings[line.Substring(0, pos).Trim()] = line.Substring(pos + 1);
			}
		}

		/// <summary>
		/// A key the table does not hold comes back as the key itself.
		/// </summary>
		public string this[string key]
		{
			get { return GetString(key); }
		}

		public string GetString(string key, params string[] wildcards)
		{
			string text = (string) strings[key];
			if (text == null)
				return key;
			if (wildcards == null || wildcards.Length == 0)
				return text;
			return string.Format(text, wildcards);
		}
	}
}
