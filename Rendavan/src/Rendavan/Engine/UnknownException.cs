/*
 * Exception type with the three standard constructors and no added members.
 */
using System;

namespace Rendavan.Engine 
{
	public class UnknownException : Exception
	{
		public UnknownException() {}
		public UnknownException(string msg) : base(msg) {}
		public UnknownException(string msg, Exception inner) : base(msg, inner) {}
	}
}
