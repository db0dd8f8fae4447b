using System;

namespace Rendavan.Sdk.Exceptions
{
	/// <summary>
	/// This Exception pretends to handle the scenario which
	/// another instance of the application is running when the user tries to start
	/// one.
	/// </summary>
	public class AnotherInstanceRunningException : Exception
	{
		/// <summary>
		/// Thrown when a second copy of the application is started while another one is already
		/// running.
		/// </summary>
		public AnotherInstanceRunningException()
		{
		}
		public AnotherInstanceRunningException(string msg) : base(msg)
		{
		}
		public AnotherInstanceRunningException(string msg, Exception inner) : base(msg, inner)
		{
		}

	}
}
