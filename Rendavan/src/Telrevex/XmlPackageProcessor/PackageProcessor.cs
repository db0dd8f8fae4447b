using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Reads a package descriptor file into a PackageElement, and checks descriptors against a
	/// PCD schema.
	/// </summary>
	public class PackageProcessor
	{
		private static XmlSerializer packageReader;

		/// <summary>
		/// The classes of the rule tree nodes (Rules.cs, RuleLeaves.cs).
		/// </summary>
		private static readonly Type[] RuleNodes = {
			typeof(And), typeof(Or), typeof(Not),
			typeof(AddRemovePrograms), typeof(BiosByLevel), typeof(BiosByVersion), typeof(BiosDate), typeof(CPU),
			typeof(DriverByServiceNameByVersion), typeof(DriverByServiceNameByLevel),
			typeof(DriverByFileByVersion), typeof(DriverByFileByLevel),
			typeof(EmbeddedControllerVersionByVersion), typeof(EmbeddedControllerVersionByLevel),
			typeof(HDDByVersion), typeof(HDDByLevel), typeof(Os), typeof(OsLangs), typeof(OsNLangs),
			typeof(PnPID), typeof(SupportedSystems), typeof(SystemVendor),
			typeof(ExternalDetection), typeof(FileDate), typeof(FileVersionByVersion), typeof(FileVersionByLevel),
			typeof(FileExists), typeof(CoreqByVersion), typeof(CoreqByLevel), typeof(FreeSpace), typeof(MemDetect),
			typeof(Ioctl), typeof(OpticalDrive), typeof(RegistryKey), typeof(RegistryKeyValue)
		};

		private string file;
		private string schema;
		private PackageElement package;

		/// <summary>
		/// The descriptor file to read.
		/// </summary>
		public string File
		{
			get { return file; }
			set { file = value; }
		}

		/// <summary>
		/// The schema file that LoadFromFile checks the descriptor against; none when not set.
		/// </summary>
		public string Schema
		{
			get { return schema; }
			set { schema = value; }
		}

		/// <summary>
		/// The package read by the last LoadFromFile.
		/// </summary>
		public PackageElement Package
		{
			get { return package; }
		}

		/// <summary>
		/// Reads File; a missing file or a descriptor that cannot be read throws.
		/// </summary>
		public void LoadFromFile()
		{
			using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
			using (XmlReader reader = XmlReader.Create(stream, ReaderSettings(schema)))
				package = (PackageElement)PackageReader.Deserialize(reader);
		}

		/// <summary>
		/// True when the descriptor at xmlPath is well formed and valid against the schema at
		/// xsdPath; false for any error, including a missing file.
		/// </summary>
		public static bool ValidateDescriptor(string xmlPath, string xsdPath)
		{
			try
			{
				using (FileStream stream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read))
				using (XmlReader reader = XmlReader.Create(stream, ReaderSettings(xsdPath)))
					while (reader.Read())
					{
					}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Settings that make a reader throw on the first schema error or warning (an element the
		/// schema does not declare is only a warning); no schema when xsdPath is null or empty.
		/// </summary>
		private static XmlReaderSettings ReaderSettings(string xsdPath)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			if (xsdPath != null && xsdPath.Length > 0)
			{
				using (FileStream stream = new FileStream(xsdPath, FileMode.Open, FileAccess.Read))
					settings.Schemas.Add(null, XmlReader.Create(stream));
				settings.ValidationType = ValidationType.Schema;
				settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
				settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e)
				{
					throw new XmlSchemaValidationException(e.Message);
				};
			}
			return settings;
		}

		/// <summary>
		/// The rule nodes are read by element name: every node class may be the child of a rule
		/// and of a logical node.
		/// </summary>
		private static XmlSerializer PackageReader
		{
			get
			{
				if (packageReader == null)
				{
					XmlAttributes ruleNodes = new XmlAttributes();
					foreach (Type type in RuleNodes)
						ruleNodes.XmlElements.Add(new XmlElementAttribute(type.Name, type));

					XmlAttributeOverrides overrides = new XmlAttributeOverrides();
					overrides.Add(typeof(RuleContainerElement), "Rule", ruleNodes);
					overrides.Add(typeof(LogicalRuleElement), "Rules", ruleNodes);
					packageReader = new XmlSerializer(typeof(PackageElement), overrides);
				}
				return packageReader;
			}
		}
	}
}
