using System;

namespace Telrevex.Helpcenter.LocalRepositoryIndexProcessor
{
	/// <summary>
	/// Represents error events in the database, such as a connection or query error.
	/// </summary>
	public class LocalRepositoryDatabaseException : System.ApplicationException 
	{
		/// <summary>
		/// Initializes a new instance of the LocalRepositoryDatabaseException class.
		/// </summary>
		public LocalRepositoryDatabaseException()
		: base ()
		{
			// Left empty intentionally as no logic required
		}

		/// <summary>
		/// Initializes a new instance of the LocalRepositoryDatabaseException class with a specified error message.
		/// </summary>
		public LocalRepositoryDatabaseException(string message)
		: base (message)
		{
			// Left empty intentionally as no logic required
		}

		/// <summary>
		/// Initializes a new instance of the LocalRepositoryDatabaseException class with a specified error message and a
		/// reference to the inner exception that is the cause of this exception.
		/// </summary>
		public LocalRepositoryDatabaseException(string message, Exception cause)
		: base (message, cause)
		{
			// Left empty intentionally as no logic required
		}
	}
}
