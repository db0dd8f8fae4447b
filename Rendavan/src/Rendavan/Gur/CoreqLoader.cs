using System;
using System.Collections;
using System.Xml;

using Telrevex.XmlPackageProcessor;

namespace Rendavan.Gur
{
	/// <summary>
	/// Reads the names of the co-requisite packages of a descriptor: the Name of each
	/// CoreqByVersion and CoreqByLevel rule in it, whatever rule holds them.
	/// </summary>
	public class CoreqLoader
	{
		private string[] coreqNames = null;

		/// <summary>
		/// Reads the descriptor at once; a missing or malformed file throws here.
		/// </summary>
		public CoreqLoader(string descriptorPath)
		{
			XmlDocument document = new XmlDocument();
			document.Load(descriptorPath);
			ArrayList names = new ArrayList();
			XmlNodeList nodes = document.SelectNodes("//" + typeof(CoreqByVersion).Name + "/@Name | //" + typeof(CoreqByLevel).Name + "/@Name");
			foreach (XmlNode node in nodes)
				if (names.IndexOf(node.Value) < 0)
					names.Add(node.Value);
			if (names.Count > 0)
				coreqNames = names.ToArray(typeof(string)) as string[];
		}

		/// <summary>
		/// The co-requisite package names in descriptor order, each once, or null when there are
		/// none.
		/// </summary>
		public string[] CoreqNames
		{
			get { return coreqNames; }
		}
	}
}
