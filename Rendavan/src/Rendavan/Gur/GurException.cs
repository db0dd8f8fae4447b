using System;

namespace Rendavan.Gur
{
	/// <summary>
	/// Thrown when a GUR object cannot be set up for an update.
	/// </summary>
	public class GurException : Exception
	{
		public GurException(string msg) : base(msg)
		{
		}
	}
}
