/*
 * Holds one package's metadata as plain settable properties with no checks; RepositoryFolderSearch
 * fills only FileName, Size and Url, so the rest stay null there.
 */
using System;
using System.Text;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// This class ,<code>Descriptor</code>, holds the information that is going to be uploaded or
	/// downloaded to or from the repository.
	/// </summary>
	public class Descriptor
	{
		#region instace variables
		private string fileName;
		private string fileDescription;
		private string version;
		private string releaseDate;
		private int size;
		private string url;
		private string mode;
		/// <summary>
		/// Starts as "Display" instead of null, and ToString leaves it out.
		/// </summary>
		private string displayLicense = "Display";
		#endregion

		#region methods
		#region accessors
		public Descriptor()
		{}

		public string FileDescription
		{
			set{fileDescription= value;}
			get{return fileDescription;}
		}

		public string FileName
		{
			set{fileName = value;}
			get{return fileName;}
		}

		public string Mode
		{
			set{mode = value;}
			get{return mode;}
		}
		
		public string ReleaseDate
		{
			set{releaseDate = value;}
			get{return releaseDate;}
		}

		/// <summary>
		/// RepositoryFolderSearch casts the file length to int to store it here.
		/// </summary>
		public int Size
		{
			set{size = value;}
			get{return size;}
		}

		/// <summary>
		/// FindFile stores the lowercased path relative to the share, starting with a backslash,
		/// e.g. "\pkg\pkg1.xml"; GetFiles stores the full lowercased path.
		/// </summary>
		public string Url
		{
			set{url = value;}
			get{return url;}
		}

		public string Version
		{
			set{version = value;}
			get{return version;}
		}
		public string DisplayLicense
		{
			set{displayLicense = value;}
			get{return displayLicense;}
		}
		#endregion

		/// <summary>
		/// Every label is preceded by a newline, so the result starts with one; null fields print
		/// as empty text.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append("\nFileName: "+ FileName);
			buffer.Append("\nFileDescription: "+ FileDescription);
			buffer.Append("\nMode: "+Mode);
			buffer.Append("\nReleaseDate: "+ ReleaseDate);
			buffer.Append("\nSize: "+ Size);
			buffer.Append("\nUrl: "+ Url);
			buffer.Append("\nVersion: "+ Version);
			return buffer.ToString();
		}
		#endregion
	}
}
