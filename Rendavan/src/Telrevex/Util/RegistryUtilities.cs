using System;
using Microsoft.Win32;

namespace Telrevex.Util
{
	/// <summary>
	/// Reads values from the Windows registry.
	/// </summary>
	public class RegistryUtilities
	{
		public enum REGUTIL_KEYS
		{
			HKCU,
			HKLM
		}

		/// <summary>
		/// The string value valueName of subKey under the given root, or null when the key or the
		/// value is absent.
		/// </summary>
		public static string ReadSZ(REGUTIL_KEYS root, string subKey, string valueName)
		{
			RegistryKey rootKey = root == REGUTIL_KEYS.HKLM ? Registry.LocalMachine : Registry.CurrentUser;
			using (RegistryKey key = rootKey.OpenSubKey(subKey))
			{
				if (key == null)
					return null;
				object value = key.GetValue(valueName);
				return value == null ? null : value.ToString();
			}
		}
	}
}
