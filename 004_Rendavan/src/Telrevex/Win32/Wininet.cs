using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Telrevex.Win32
{
	/// <summary>
	/// Reads the proxy servers of the LAN settings through WinINet.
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

		private const int INTERNET_OPTION_PROXY = 38;
		private const int INTERNET_OPEN_TYPE_PROXY = 3;
		private const int ERROR_INSUFFICIENT_BUFFER = 122;

		[StructLayout(LayoutKind.Sequential)]
		private struct INTERNET_PROXY_INFO
		{
			public int		dwAccessType;		// DWORD
			public IntPtr	lpszProxy;			// LPCSTR
			public IntPtr	lpszProxyBypass;	// LPCSTR
		}

		[DllImport("wininet.dll", EntryPoint="InternetQueryOptionA", SetLastError=true)]
		private static extern bool InternetQueryOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, ref int lpdwBufferLength);

		/// <summary>
		/// Fills proxy with the server of each proxy type, as "host:port" keyed by "http" and
		/// "https", and bypass with the addresses that go without proxy. Both stay empty when
		/// the LAN settings use no proxy.
		/// </summary>
		public static void GetLanProxy(ref Hashtable proxy, ref ArrayList bypass)
		{
			int size = 0;
			// The first call only tells the size of the buffer that the proxy information needs.
			if (!InternetQueryOption(IntPtr.Zero, INTERNET_OPTION_PROXY, IntPtr.Zero, ref size)
				&& Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER)
				return;
			if (size <= 0)
				return;

			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				if (!InternetQueryOption(IntPtr.Zero, INTERNET_OPTION_PROXY, buffer, ref size))
					return;

				INTERNET_PROXY_INFO info = (INTERNET_PROXY_INFO)Marshal.PtrToStructure(buffer, typeof(INTERNET_PROXY_INFO));
				if (info.dwAccessType != INTERNET_OPEN_TYPE_PROXY)
					return;

				// The list is either one server for every scheme, "host:port", or one server per
				// scheme, "http=host:port https=host:port", separated by spaces or semicolons.
				string servers = (info.lpszProxy == IntPtr.Zero) ? null : Marshal.PtrToStringAnsi(info.lpszProxy);
				if (servers != null)
				{
					foreach (string entry in servers.Split(new char[] {' ', ';'}, StringSplitOptions.RemoveEmptyEntries))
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

				string bypassList = (info.lpszProxyBypass == IntPtr.Zero) ? null : Marshal.PtrToStringAnsi(info.lpszProxyBypass);
				if (bypassList != null)
					bypass.AddRange(bypassList.Split(new char[] {' ', ';'}, StringSplitOptions.RemoveEmptyEntries));
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}
}
