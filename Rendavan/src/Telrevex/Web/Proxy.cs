using System;
using System.Collections;
using Telrevex.Win32;
using Telrevex.Util;

namespace Telrevex.Web
{
	/// <summary>
	/// This class provides the methods to retrieve the LAN Proxy(Servers) information.
	/// </summary>
	public class Proxy
	{
		private readonly Hashtable proxy;
		private readonly ArrayList bypass;
		
		public Proxy()
		{
			this.proxy = new Hashtable();
			this.bypass = new ArrayList();

			// The hashtable is filled with the LAN settings, keyed by proxy type name, for example
			// "http".
			Wininet.GetLanProxy(ref proxy, ref bypass);
		}

		/// <summary>
		/// If proxy for the given proxy type is set in the LAN setting.
		/// </summary>
		/// <param name="type">HTTP or HTTPS</param>
		/// <returns>yes if proxy is set. Otherwise no</returns>
		public bool IfLanProxyApplied( Wininet.ProxyTypes type )
		{
			// A type missing from the LAN settings, while other types are set, reads as null.
			if ( proxy.Count > 0 )
				return !StringUtilities.IsNullOrEmpty( (string)proxy[type.ToString()] );

			return false;
		}

		/// <summary>
		/// Gets the HTTP proxy server.
		/// </summary>
		public string Http
		{
			get
			{
				if ( proxy.Count > 0 && (proxy.Contains("http")) )
					return (string)proxy["http"];
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Gets the HTTPS proxy server.
		/// </summary>
		public string Https
		{
			get
			{
				if ( proxy.Count > 0 && (proxy.Contains("https")) )
					return (string)proxy["https"];
				else
					return string.Empty;
			}
		}
	}
}
