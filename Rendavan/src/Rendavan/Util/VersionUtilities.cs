using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;

using Rendavan.Gur;
using Rendavan.Util.Log;

namespace Rendavan.Util
{
	/// <summary>
	/// Reads the installed version of a package from a file, a device driver or a registry
	/// value. Each method appends the version to outVersion and returns true, or returns false
	/// when no version is found.
	/// </summary>
	public class VersionUtilities
	{
		private static RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Reads the file version on a 64-bit OS: with is64View the file-system redirection is
		/// turned off while reading, so the 64-bit system folders are seen.
		/// </summary>
		public static bool GetVersionByFile64(bool is64View, string path, StringBuilder outVersion)
		{
			if (!is64View)
				return GetVersionByFile32(path, outVersion);
			Wow64.DisableRedirection();
			try {
				return GetVersionByFile32(path, outVersion);
			} finally {
				Wow64.EnableRedirection();
			}
		}

		/// <summary>
		/// Reads the version resource of the file as major.minor.build.private. A missing file or
		/// a file without a version gives false.
		/// </summary>
		public static bool GetVersionByFile32(string path, StringBuilder outVersion)
		{
			try {
				if (path == null || !File.Exists(path))
					return false;
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
				if (info.FileVersion == null || info.FileVersion.Trim().Length == 0)
					return false;
				outVersion.Append(info.FileMajorPart + "." + info.FileMinorPart + "." + info.FileBuildPart + "." + info.FilePrivatePart);
				return true;
			} catch (Exception e) {
				logger.Fine("GetVersionByFile failed for " + path + ": " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Reads the version of the signed driver of the first device whose hardware id starts
		/// with pnpId, ignoring case.
		/// </summary>
		public static bool GetVersionByPnPID(string pnpId, StringBuilder outVersion)
		{
			if (pnpId == null || pnpId.Trim().Length == 0)
				return false;
			try {
				ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT HardWareID, DriverVersion FROM Win32_PnPSignedDriver");
				foreach (ManagementObject driver in searcher.Get()) {
					object hardwareId = driver["HardWareID"];
					object driverVersion = driver["DriverVersion"];
					if (hardwareId != null && driverVersion != null
					    && hardwareId.ToString().ToUpper().StartsWith(pnpId.Trim().ToUpper())) {
						outVersion.Append(driverVersion.ToString());
						return true;
					}
				}
			} catch (Exception e) {
				logger.Fine("GetVersionByPnPID failed for " + pnpId + ": " + e.Message);
			}
			return false;
		}

		/// <summary>
		/// Reads the registry value valueName of key, a full path such as
		/// "HKEY_LOCAL_MACHINE\Software\...". With is64View the 64-bit view of the registry is
		/// read on a 64-bit OS.
		/// </summary>
		public static bool GetVersionByReg(string key, string valueName, bool is64View, StringBuilder outVersion)
		{
			if (key == null || key.IndexOf('\\') < 0)
				return false;
			string root = key.Substring(0, key.IndexOf('\\'));
			string subKey = key.Substring(key.IndexOf('\\') + 1);
			if (is64View)
				Wow64.DisableRedirection();
			try {
				byte[] value = Wow64RegistryKey.QueryRegValue(root, subKey, valueName, RegType.STRING);
				if (value == null)
					return false;
				string version = Encoding.Default.GetString(value).TrimEnd(new char[] { '\0' });
				if (version.Length == 0)
					return false;
				outVersion.Append(version);
				return true;
			} catch (Exception e) {
				logger.Fine("GetVersionByReg failed for " + key + " " + valueName + ": " + e.Message);
				return false;
			} finally {
				if (is64View)
					Wow64.EnableRedirection();
			}
		}
	}
}
