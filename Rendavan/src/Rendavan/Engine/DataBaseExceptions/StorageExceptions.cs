/*
 * Exception types for the update store. DataBase.GetUpdate throws UpdateNotFoundException when a
 * key is in neither table, and each type only passes its message and inner exception to Exception.
 */
using System;

namespace Rendavan.Engine.DataBaseExceptions
{
	public class UpdateNotFoundException : Exception
	{
		public UpdateNotFoundException() {}
		public UpdateNotFoundException(string msg) : base(msg) {}
		public UpdateNotFoundException(string msg, Exception inner) : base(msg, inner) {}
	}

	public class UpdateStatusNotSupportedException : Exception
	{
		public UpdateStatusNotSupportedException() {}
		public UpdateStatusNotSupportedException(string msg) : base(msg) {}
		public UpdateStatusNotSupportedException(string msg, Exception inner) : base(msg, inner) {}
	}
}
