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

	/// <summary>
	/// The mapping file could not be read, or it has no entry for the system language.
	/// </summary>
	public class MappingInterfaceException : Exception
	{
		public MappingInterfaceException(string msg, Exception inner) : base(msg, inner)
		{}
	}

	/// <summary>
	/// The machine type or the operating system could not be read from the system.
	/// </summary>
	public class EgatherException : Exception
	{
		public EgatherException(string msg, Exception inner) : base(msg, inner)
		{}
	}

	/// <summary>
	/// The HelloProcess could not read the system properties.
	/// </summary>
	public class HelloProcessException : Exception
	{
		public HelloProcessException(string msg, Exception inner) : base(msg, inner)
		{}
	}
}
