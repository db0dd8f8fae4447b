/*
 * Exception type whose three constructors pass an optional message and inner cause straight to
 * System.Exception.
 */
using System;

namespace Rendavan.Environment
{
	public class EnvManShutDownException : System.Exception
	{
		public EnvManShutDownException ()
		{}

		public EnvManShutDownException (string message) : base (message)
		{}

		public EnvManShutDownException (string message, System.Exception cause) : base (message, cause)
		{}
	}
}
