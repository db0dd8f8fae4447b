/*
 * Reads Windows version data. Major and minor version come from Environment.OSVersion, while suite
 * mask and product type come from GetVersionEx filling an OSVERSIONINFOEX struct. Each call builds
 * a fresh struct and sets its size field first.
 */
using System;
using System.Runtime.InteropServices;


namespace Rendavan.GenericPackageInstaller
{
	public class OperatingSystemInfo
	{
		[DllImport("kernel32.dll")]
		public static extern int GetVersionEx(ref OSVERSIONINFOEX info);

		[StructLayout(LayoutKind.Sequential)] 
		public struct OSVERSIONINFOEX {
			public int dwOSVersionInfoSize ;
			public int dwMajorVersion ;
			public int dwMinorVersion ;
			public int dwBuildNumber ;
			public int dwPlatformId ;
			/// <summary>
			/// With the default ANSI character set the import binds GetVersionExA, whose inline
			/// service-pack buffer is 128 characters.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)] 
			public string szCSDVersion ;
			public short wServicePackMajor;
			public short wServicePackMinor;
			public short wSuiteMask;
			public byte wProductType;
			public byte wReserved;
		}

		public static int OSMajorVersion()
		{
			return System.Environment.OSVersion.Version.Major;
		}

		public static int OSMinorVersion()
		{
			return System.Environment.OSVersion.Version.Minor;
		}

		public static int OSSuiteMask()
		{
			OSVERSIONINFOEX versioninfo = new OSVERSIONINFOEX();
			// The size field must equal the marshalled struct size, so the API fills the extended
			// fields such as suite mask and product type.
			versioninfo.dwOSVersionInfoSize = Marshal.SizeOf(versioninfo);
			GetVersionEx(ref versioninfo);
			return versioninfo.wSuiteMask;
		}

		public static int OSProductType()
		{
			OSVERSIONINFOEX versioninfo = new OSVERSIONINFOEX();
			versioninfo.dwOSVersionInfoSize = Marshal.SizeOf(versioninfo) ;
			GetVersionEx(ref versioninfo);
			return (versioninfo.wProductType);
		}
	}

}
