using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Telrevex.Util
{
	/// <summary>
	/// XML helpers.
	/// </summary>
	public class XmlEngine
	{
		/// <summary>
		/// True when the XML text is well formed and valid against the XML schema file.
		/// </summary>
		public static bool Validate(string xml, string xsdPath)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.Schema;
			settings.Schemas.Add(null, xsdPath);
			try
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
				{
					while (reader.Read())
					{
					}
				}
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
			catch (XmlSchemaValidationException)
			{
				return false;
			}
		}
	}
}
