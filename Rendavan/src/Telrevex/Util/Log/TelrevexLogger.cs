using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace Telrevex.Util.Log
{
	/// <summary>
	/// Writes the log as text lines appended to one file: time, level, calling method and message.
	/// Messages below CurrentLevel are not written.
	/// </summary>
	public class TelrevexLogger : ILogger
	{
		private readonly string logFile;
		private readonly object fileLock = new object();
		private Level currentLevel = Level.Info;

		/// <summary>
		/// A relative logFile is fixed here against the current folder, which a search later
		/// changes to each package's folder.
		/// </summary>
		public TelrevexLogger(string logFile)
		{
			this.logFile = Path.GetFullPath(logFile);
		}

		public Level CurrentLevel
		{
			get { return currentLevel; }
			set { currentLevel = value; }
		}

		public bool IsLoggeable(Level level)
		{
			return level >= currentLevel;
		}

		public void Log(Level level, string message)
		{
			Write(level, message, null, 1);
		}

		public void Log(Level level, string message, Exception exception)
		{
			Write(level, message, exception, 1);
		}

		/// <summary>
		/// Logs on behalf of a wrapper: framesToSkip is the number of wrapper frames between the
		/// real caller and this method, so that the caller is the one named in the line.
		/// </summary>
		public void Log(Level level, string message, int framesToSkip)
		{
			Write(level, message, null, framesToSkip + 1);
		}

		public void Log(Level level, string message, Exception exception, int framesToSkip)
		{
			Write(level, message, exception, framesToSkip + 1);
		}

		public void LogHead(string message)
		{
			Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + System.Environment.NewLine);
		}

		private void Write(Level level, string message, Exception exception, int framesToSkip)
		{
			if (!IsLoggeable(level))
				return;

			StringBuilder line = new StringBuilder();
			line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			line.Append(" [").Append(level.ToString().ToUpper()).Append("] ");
			// frame 0 is this method, frame 1 the public Log overload, then the skipped wrappers
			MethodBase caller = new StackFrame(framesToSkip + 1, false).GetMethod();
			if (caller != null && caller.DeclaringType != null)
				line.Append(caller.DeclaringType.Name).Append('.').Append(caller.Name).Append(": ");
			line.Append(message);
			line.Append(System.Environment.NewLine);
			if (exception != null)
				line.Append(exception.ToString()).Append(System.Environment.NewLine);
			Append(line.ToString());
		}

		private void Append(string text)
		{
			lock (fileLock)
			{
				File.AppendAllText(logFile, text, Encoding.UTF8);
			}
		}
	}
}
