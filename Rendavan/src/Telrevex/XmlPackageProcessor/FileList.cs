using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// The file lists of a package; each list gets its kind from the element it is read from.
	/// </summary>
	[Serializable]
	public class FilesElement
	{
		private FileList installers;
		private FileList externals;
		private FileList readmes;
		private FileList licenses;

		public FileList Installers
		{
			get { return installers; }
			set { installers = Typed(value, FileListType.All); }
		}

		public FileList Externals
		{
			get { return externals; }
			set { externals = Typed(value, FileListType.External); }
		}

		public FileList Readmes
		{
			get { return readmes; }
			set { readmes = Typed(value, FileListType.Readme); }
		}

		public FileList Licenses
		{
			get { return licenses; }
			set { licenses = Typed(value, FileListType.License); }
		}

		private static FileList Typed(FileList list, FileListType type)
		{
			if (list != null)
				list.Type = type;
			return list;
		}
	}

	/// <summary>
	/// A list of files, read from File children. Writing at index Count appends.
	/// </summary>
	[Serializable]
	public class FileList : IEnumerable, IXmlSerializable
	{
		private FileListType type;
		private Language defaultLanguage;
		private ArrayList files = new ArrayList();

		public FileList()
		{
		}

		public FileList(FileListType type)
		{
			this.type = type;
		}

		public FileListType Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// The language whose files are used when none is in the readme language.
		/// </summary>
		public Language Default
		{
			get { return defaultLanguage; }
			set { defaultLanguage = value; }
		}

		public int Count
		{
			get { return files.Count; }
		}

		public FileElement this[int index]
		{
			get { return (FileElement)files[index]; }
			set
			{
				if (index == files.Count)
					files.Add(value);
				else
					files[index] = value;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return files.GetEnumerator();
		}

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			string defaultValue = reader.GetAttribute("Default");
			if (defaultValue != null)
				defaultLanguage = (Language)Enum.Parse(typeof(Language), defaultValue);

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			XmlSerializer fileReader = new XmlSerializer(typeof(FileElement), new XmlRootAttribute("File"));
			reader.ReadStartElement();
			reader.MoveToContent();
			while (reader.NodeType == XmlNodeType.Element)
			{
				files.Add(fileReader.Deserialize(reader));
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			throw new NotSupportedException("Package descriptors are only read.");
		}
	}

	/// <summary>
	/// One file of a package; Id is its language, used for readme and license files.
	/// </summary>
	[Serializable]
	public class FileElement
	{
		[XmlAttribute] public string Name;
		[XmlAttribute] public string CRC;
		[XmlAttribute] public long Size;
		[XmlAttribute] public Language Id;
	}

	/// <summary>
	/// Image files copied with the external files.
	/// </summary>
	[Serializable]
	public class ExtrasImagesElement
	{
		[XmlAttribute] public Language Default;
		[XmlElement("ImageFile")] public FileElement[] ImageFiles;
	}
}
