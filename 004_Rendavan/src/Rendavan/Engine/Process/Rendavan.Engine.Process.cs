using System;

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// Summary description for PackageContentServerProtocolException.
	/// </summary>
	public class PackageContentServerProtocolException : Exception
	{
		public PackageContentServerProtocolException() : base()
		{}
		
		public PackageContentServerProtocolException(string msg) : base(msg)
		{}
		
		public PackageContentServerProtocolException(string msg, Exception inner) : base(msg, inner)
		{}
	}
}
