/*
 * Exception type whose three constructors pass an optional message and inner cause straight to
 * System.Exception.
 */
using System;

namespace Rendavan.Environment
{
	public class EnvManRebootException : System.Exception
	{
		public EnvManRebootException ()
		{}

		public EnvManRebootException (string message) : base (message)
		{}

		public EnvManRebootException (string message, System.Exception cause) : base (message, cause)
		{}
	}
}
