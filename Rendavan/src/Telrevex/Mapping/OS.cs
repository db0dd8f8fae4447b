using System;

namespace Telrevex.Mapping
{
	/// <summary>
	/// OSs answers queries for OS whose keys 
	/// are OSeGatherer's.
	/// </summary>
	public class OSs
	{
		private System.Collections.IDictionary table = null;

		/// <summary>
		/// Constructor gets the dictionary table.
		/// </summary>
		public OSs( System.Collections.IDictionary table )
		{
			// The dictionary is kept as given, so later changes to it show up in lookups.
			this.table = table;
		}

		/// <summary>
		/// Indexer for OSs, gets an OS according to the  OSeGatherer.
		/// </summary>
		public OS this[OSeGatherer k]
		{
			get
			{
				// A missing key throws NullReferenceException naming the key, rather than
				// returning a default OS.
				if(table.Contains(k))
					return (OS)table[k];
				else
					throw new NullReferenceException("There is not entry for key " + k );
			}
		}

	}

	/// <summary>
	/// Mirrors the information contained in OS.xml.
	/// </summary>
	public struct OS
	{
		/// <summary>
		/// A struct, so the indexer hands back a copy. Setting properties on it leaves the table
		/// entry unchanged.
		/// </summary>
		private OSeGatherer oseg;
		private string ospcds;
		private string osq;

		public string OSPCDPackSpec 
		{ 
			get {return ospcds;} 
			set {ospcds = value;}
		}

		public string OSQuest 
		{ 
			get {return osq;} 
			set {osq = value;} 
		}

		public OSeGatherer OSeGatherer 
		{ 
			get {return oseg;} 
			set {oseg = value;} 
		}
	}

	/// <summary>
	/// OSeGatherer holds which data to be sent to the EI to determine 
	/// its actual OS.
	/// </summary>
	public struct OSeGatherer
	{
		private string osTvtia;

		/// <summary>
		/// Constructor's argument is the oseg.
		/// </summary>
		public OSeGatherer( string osTvtia )
		{
			this.osTvtia = osTvtia;
		}

		/// <summary>
		/// Property that gives back the osTvtia that
		/// determines the OS.
		/// </summary>
		public string OSTvtia
		{
			get{return osTvtia;}
			set{osTvtia = value;}
		}
	}
}
