using System.Collections;

namespace Rendavan.CommandLine
{
	/// <summary>
	/// Relevancy mode: reports which packages of the repository apply to this machine.
	/// </summary>
	public class RelevancyEntry
	{
		/// <summary>
		/// Every descriptor the repository search found: its folder (the update's ServerURL) to
		/// its file name.
		/// </summary>
		private static Hashtable allHash = new Hashtable();

		public RelevancyEntry()
		{
		}

		public static Hashtable AllHash
		{
			get { return allHash; }
			set { allHash = value; }
		}
	}
}
