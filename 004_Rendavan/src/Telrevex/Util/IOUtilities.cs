using System;
using System.IO;
using System.Net;

namespace Telrevex.Util
{
	/// <summary>
	/// File helpers shared by the components.
	/// </summary>
	public class IOUtilities
	{
		private const string SESSION_FOLDER = "session";

		/// <summary>
		/// A local file, or a web file (http or https) that its server answers for.
		/// </summary>
		public static bool IsFileExist(string path)
		{
			if (!path.ToUpper().StartsWith("HTTP"))
				return File.Exists(path);
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(path.Replace('\\', '/'));
				request.Method = "HEAD";
				request.Credentials = CredentialCache.DefaultCredentials;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					return response.StatusCode == HttpStatusCode.OK;
			}
			catch (WebException)
			{
				return false;
			}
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
