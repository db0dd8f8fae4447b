using System;
using System.Collections;
using Microsoft.Win32;

namespace Telrevex.Win32
{
	/// <summary>
	/// Reads the proxy servers of the LAN settings, which WinINet keeps in the user's Internet
	/// Settings key of the registry.
	/// </summary>
	public class Wininet
	{
		/// <summary>
		/// The names are the URI schemes, so that a scheme parses to its type and a type's name
		/// is the key of its proxy server.
		/// </summary>
		public enum ProxyTypes
		{
			http,
			https
		}

		private const string INTERNET_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

		/// <summary>
		/// Fills proxy with the server of each proxy type, as "host:port" keyed by "http" and
		/// "https", and bypass with the addresses that go without proxy. Both stay empty when
		/// the LAN settings use no proxy.
		/// </summary>
		public static void GetLanProxy(ref Hashtable proxy, ref ArrayList bypass)
		{
			RegistryKey settings = Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS);
			if (settings == null)
				return;

			try
			{
				object enable = settings.GetValue("ProxyEnable");
				if (enable == null || Convert.ToInt32(enable) == 0)
					return;

				// The list is either one server for every scheme, "host:port", or one server per
				// scheme, "http=host:port;https=host:port", separated by semicolons or spaces.
				string servers = settings.GetValue("ProxyServer") as string;
				if (servers != null)
				{
					foreach (string entry in servers.Split(new char[] {';', ' '}, StringSplitOptions.RemoveEmptyEntries))
					{
						int equal = entry.IndexOf('=');
						if (equal < 0)
						{
							foreach (string type in Enum.GetNames(typeof(ProxyTypes)))
								if (!proxy.Contains(type))
									proxy[type] = entry;
						}
						else
						{
							string type = entry.Substring(0, equal).ToLower();
							if (Enum.IsDefined(typeof(ProxyTypes), type))
								proxy[type] = entry.Substring(equal + 1);
						}
					}
				}

				string bypassList = settings.GetValue("ProxyOverride") as string;
				if (bypassList != null)
					bypass.AddRange(bypassList.Split(new char[] {';', ' '}, StringSplitOptions.RemoveEmptyEntries));
			}
			finally
			{
				settings.Close();
			}
		}
	}
}
