using System;

namespace Telrevex.Mapping
{
	/// <summary>
	/// Languages answers queries for Language whose keys 
	/// are tla strings.
	/// </summary>
	public class Languages
	{
		private System.Collections.IDictionary table = null;

		/// <summary>
		/// Constructor gets the dictionary table.
		/// </summary>
		public Languages( System.Collections.IDictionary table )
		{
			// Kept as given, not copied, so later changes to the dictionary are seen here.
			this.table = table;
		}

		/// <summary>
		/// Indexer for Languages, gets a Language according to the tla.
		/// </summary>
		public Language this[string tla]
		{
			get
			{
				// An unknown tla throws NullReferenceException carrying the key, never a default
				// Language.
				if(table.Contains(tla))
					return (Language)table[tla];
				else
					throw new NullReferenceException("There is not entry for the key " + tla );
			}
		}

	}

	/// <summary>
	/// Holds per Language values for a Language.
	/// </summary>
	public struct Language
	{
		private string tla;
		private string stla;
		private string mtla;
		private string quest;
		private string nls;
		private string lps;

		public string TLA 
		{ 
			get {return tla;}
			set{tla = value;}
		}

		public string StrippedTLa
		{ 
			get {return stla;}
			set {stla = value;}
		}

		public string ModTLA
		{ 
			get {return mtla;}
			set {mtla = value;}
		}

		public string Quest
		{ 
			get {return quest;}
			set{ quest = value;}
		}

		public string NLS
		{
			get{return nls;}
			set{nls = value; }
		}

		public string LPS
		{
			get{return lps;}
			set{lps = value; }
		}
	}
}
