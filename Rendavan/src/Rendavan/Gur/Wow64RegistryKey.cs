using System;
using Microsoft.Win32;

namespace Rendavan.Gur
{
	/// <summary>
	/// Reads registry values. While this process has WOW64 redirection turned off on a 64-bit
	/// OS, the 64-bit view of the registry is read, otherwise the view of the process.
	/// </summary>
	public class Wow64RegistryKey
	{
		/// <summary>
		/// True if the key exists under the root ("HKEY_LOCAL_MACHINE" or "HKLM", ...) and holds
		/// the value named field; with a null field, true if the key exists.
		/// </summary>
		public static bool OpenRegKey(string root, string key, string field)
		{
			RegistryKey regKey = OpenKey(root, key);
			if (regKey == null)
				return false;
			try {
				return field == null || regKey.GetValue(field) != null;
			} finally {
				regKey.Close();
			}
		}

		/// <summary>
		/// Returns the value as the bytes the type names (see RegType), or null when the key or
		/// the value is missing.
		/// </summary>
		public static byte[] QueryRegValue(string root, string key, string field, RegType type)
		{
			RegistryKey regKey = OpenKey(root, key);
			if (regKey == null)
				return null;
			try {
				object value = regKey.GetValue(field);
				if (value == null)
					return null;
				switch (type) {
					case RegType.STRING:
						return System.Text.Encoding.Default.GetBytes(value.ToString());
					case RegType.STRINGARRAY:
						string[] strings = value as string[];
						if (strings == null)
							strings = new string[] { value.ToString() };
						return System.Text.Encoding.Default.GetBytes(String.Join("\0", strings) + "\0");
					case RegType.INT32:
						return BitConverter.GetBytes(Convert.ToInt32(value));
					default:
						return value as byte[];
				}
			} finally {
				regKey.Close();
			}
		}

		private static RegistryKey OpenKey(string root, string key)
		{
			RegistryHive hive;
			switch (root == null ? "" : root.ToUpper()) {
				case "HKEY_CLASSES_ROOT":
				case "HKCR":
					hive = RegistryHive.ClassesRoot;
					break;
				case "HKEY_CURRENT_USER":
				case "HKCU":
					hive = RegistryHive.CurrentUser;
					break;
				case "HKEY_LOCAL_MACHINE":
				case "HKLM":
					hive = RegistryHive.LocalMachine;
					break;
				case "HKEY_USERS":
				case "HKU":
					hive = RegistryHive.Users;
					break;
				case "HKEY_CURRENT_CONFIG":
				case "HKCC":
					hive = RegistryHive.CurrentConfig;
					break;
				default:
					return null;
			}
			RegistryView view = (Wow64.Is64bitOS && !Wow64.IsWow64RedirectionEnabled) ? RegistryView.Registry64 : RegistryView.Default;
			return RegistryKey.OpenBaseKey(hive, view).OpenSubKey(key);
		}
	}
}
