using System;
using System.Collections;
using Telrevex.Util.Log;
using Telrevex.FileDownloader;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// Holds the list of descriptors and the progress of a search.
	/// </summary>
	public class QuestResponse
	{
		#region variables
		/// <summary>
		/// Holds the Logger object for the logging.
		/// </summary>
		private ILogger logger;
		/// <summary>
		/// The list of Descriptor objects .
		/// </summary>
		static SortedList descriptors = new SortedList();

		/// <summary>
		/// Static, like descriptors: every QuestResponse reads and writes one shared list and one
		/// shared progress value.
		/// </summary>
		static int progress=0;
		
		/// <summary>
		/// this bean is used to retrieve the file downloaded details.
		/// </summary>
		private FileToDownloadBean downloadedFile = new FileToDownloadBean();
		#endregion
		#region constructors
		public QuestResponse()
		{ }
		#endregion
		#region methods 
		#region accessors mutators
		public ILogger Logger 
		{ 
			get {return logger;}
			set {logger= value;} 
		}

		/// <summary>
		/// Returns the shared static list itself, so entries added or removed by a caller are seen
		/// by every instance.
		/// </summary>
		public SortedList GetDescriptors()
		{
			return descriptors;
		}

		public int Progress
		{
			set{progress = value;}
			get{return progress;}
		}

		#endregion
		#region auxiliarys
		/// <summary> 
		/// Logs the descriptors.
		/// </summary>
		public void ShowDescriptors()
		{
			// Logger must be set before this is called. The list is built only when Info is
			// enabled.
			if( logger.IsLoggeable(Level.Info) )
			{
				logger.Log(Level.Info ,"\r\n"+
					"                           +--------------------+\r\n"+
					"                           ? Descriptors List  ? \r\n"+
					"                           +--------------------+\r\n");
			
				string contents="";
				for(int i= 0; i < descriptors.Count; i++ )
				{
					// Every value in the list must be a Descriptor or the cast throws. Entries
					// come out in key order.
					Descriptor descriptor = (Descriptor)descriptors.GetByIndex(i);		
					contents += "\n-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-> "+(i+1)+
						" <-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-o-"+
						"\r\nFileName: "+descriptor.FileName+
						"\r\nFileDescription: "+descriptor.FileDescription+
						"\r\nVersion: "+descriptor.Version+
						", ReleaseDate: "+descriptor.ReleaseDate+
						", Size: "+descriptor.Size+
						"\r\nUrl: "+descriptor.Url+
						", Mode: "+descriptor.Mode+"\r\n";
				}
				logger.Log(Level.Info,contents);
			}
		}
		#endregion
		#endregion

	}
}
