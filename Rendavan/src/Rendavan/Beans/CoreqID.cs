/*
 * Serializable class with no members beyond a public parameterless constructor.
 */
namespace Rendavan.Beans
{
	using System;
	using Telrevex.XmlPackageProcessor;
	using Telrevex.Util;

	[Serializable]
	public class CoreqID
	{
		public CoreqID()
		{
		}
	}
}
