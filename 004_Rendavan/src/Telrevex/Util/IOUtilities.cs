using System;
using System.IO;

namespace Telrevex.Util
{
	/// <summary>
	/// File helpers shared by the components.
	/// </summary>
	public class IOUtilities
	{
		private const string SESSION_FOLDER = "session";

		public static bool IsFileExist(string path)
		{
			return File.Exists(path);
		}

		/// <summary>
		/// Deletes the session folder under EnvironmentUtilities.TargetDirectory with what it holds,
		/// when there is one.
		/// </summary>
		public static void CleanUpSessionDir()
		{
			string sessionDir = Path.Combine(EnvironmentUtilities.TargetDirectory, SESSION_FOLDER);
			if (Directory.Exists(sessionDir))
				Directory.Delete(sessionDir, true);
		}
	}
}
