using System;
namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Represents an interface that stores the necesary information to download a
	/// resource given by its path.
	/// </summary>
	public class FileToDownloadBean
	{
		#region constructor
		//No explicit constructor needed.  Implicit constructor is sufficient.
		#endregion

		#region properties
		#region ServerPath
		private string serverPath;
		/// <summary>
		/// Getter and Setter for the local path server path
		/// </summary>
		public string ServerPath
		{
			get { return serverPath; }
			set { serverPath = value; }
		}
		#endregion

		#region LocalPath
		private string localPath;
		/// <summary>
		/// Getter and Setter for the local path of the file
		/// </summary>
		public string LocalPath
		{
			get { return localPath; }
			set { localPath = value; }
		}
		#endregion

		#region DownloadStatus
		/// <summary>
		/// Until set, this holds the DownloadStatus value 0.
		/// </summary>
		private DownloadStatus status;
		/// <summary>
		/// Getter and Setter for the Download Status
		/// </summary>
		public DownloadStatus Status
		{
			get { return status; }
			set { status = value; }
		}
		#endregion

		#region CRC
		private string crc;
		/// <summary>
		/// Getter and Setter for the CRC of the file
		/// </summary>
		public string CRC
		{
			get { return crc; }
			set { crc = value; }
		}
		#endregion

		#region Size
		/// <summary>
		/// The setter stores any long, including zero or negative values, without a check.
		/// </summary>
		private long size;
		/// <summary>
		/// Getter and Setter for the Downloadong Size
		/// </summary>
		public long Size
		{
			get { return size; }
			set { size = value; }
		}
		#endregion

		#region RepositoryLocation
		/// <summary>
		/// Starts as an empty string, unlike the other string fields, which start as null.
		/// </summary>
		private string repositoryLocation = string.Empty;
		/// <summary>
		/// Getter and Setter for the "fake" folder from 
		/// where ha download process
		/// </summary>
		public string RepositoryLocation
		{
			get { return repositoryLocation; }
			set { repositoryLocation = value; }
		}
		#endregion
		#endregion
		#region methods
		#region ToString
		/// <summary>
		/// Retrieves all attributes in string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Null string fields print as empty text here, because string concatenation treats
			// null as empty. RepositoryLocation is left out of this text.
			return "URL: " + ServerPath + " , Local destination: " + LocalPath + " , Size: " + Size + " , CRC: " + CRC + " , Status: " + Status;
		}
		#endregion

		#region main
		/// <summary>
		/// Application entry point
		/// </summary>
		public static void Main()
		{
			FileToDownloadBean ftdb = new FileToDownloadBean();
			// This prints the defaults: empty text for each path and the CRC, and a size of 0.
			Console.WriteLine(ftdb);
			ftdb.ServerPath = "https://downloads.example/support/network/1tre622.xml";
			ftdb.LocalPath = "c:\\test\\1tre622\\1tre622.xml";
			Console.WriteLine(ftdb);
			ftdb.Size = 12387982;
			ftdb.CRC = "981728391737683279873981739817";
			ftdb.Status = DownloadStatus.Downloaded;
			Console.WriteLine(ftdb);
		}
		#endregion
		#endregion
	}
}
