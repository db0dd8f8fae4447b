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
				// Through the LAN proxy, as HttpDownloader downloads the file.
				Telrevex.Web.Proxy proxy = new Telrevex.Web.Proxy();
				if (proxy.IfLanProxyApplied((Telrevex.Win32.Wininet.ProxyTypes)Enum.Parse(typeof(Telrevex.Win32.Wininet.ProxyTypes), request.RequestUri.Scheme, true)))
				{
					WebProxy lanProxy = new WebProxy(request.RequestUri.Scheme == Uri.UriSchemeHttp ? "http://" + proxy.Http : "https://" + proxy.Https, true);
					lanProxy.Credentials = new NetworkCredential(Telrevex.Web.TelrevexCredentialCache.ProxyCred.Username, Telrevex.Web.TelrevexCredentialCache.ProxyCred.Password);
					request.Proxy = lanProxy;
				}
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
