using System;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// A logger the components write their messages through.
	/// </summary>
	public interface ILogger
	{
		void Log(Level level, string message);

		void Log(Level level, string message, Exception exception);

		/// <summary>
		/// Writes a heading line, whatever the current level.
		/// </summary>
		void LogHead(string message);

		/// <summary>
		/// True when a message of this level would be written.
		/// </summary>
		bool IsLoggeable(Level level);
	}
}
