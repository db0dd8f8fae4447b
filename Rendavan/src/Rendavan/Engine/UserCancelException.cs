/*
 * Exception type with the three standard constructors and no added members.
 */
using System;

namespace Rendavan.Engine 
{
	public class UserCancelException : Exception
	{
		public UserCancelException() {}
		public UserCancelException(string msg) : base(msg) {}
		public UserCancelException(string msg, Exception inner) : base(msg, inner) {}
	}
}
