/*
 * Adds or deletes one registry value through Advapi32 calls, directly via CreateRegKey and
 * DeleteRegKey or from a space-separated command parsed by ExecuteRegistryOperation. Shared static
 * state links the parts: on a 64-bit OS, DisableRedirection turns off WOW64 file-system
 * redirection and, when that succeeds, clears IsWow64RedirectionEnabled, which makes later
 * registry opens request the 64-bit view; EnableRedirection restores it with the saved token. So
 * DisableRedirection goes before the registry call and EnableRedirection after it.
 */
using System;
using System.Runtime.InteropServices;
using Rendavan.Util.Log;
using Telrevex.Util;

namespace Rendavan.Util
{
	public class RegistryUtil
	{
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct SECURITY_ATTRIBUTES
		{
			public int nLength;
			public System.IntPtr lpSecurityDescriptor;
			public int bInheritHandle;
		} 

		private const int KEY_ALL_ACCESS    = 0x3f; 
		private const int KEY_QUERY_VALUE	= 0x0001;
		private const int KEY_WOW64_64KEY = 0x0100;
		private const int KEY_ALL_WOW64 = KEY_QUERY_VALUE | KEY_WOW64_64KEY;
		private const string VALUE = "/value";
		private const string TYPE = "/type";
		private const string KEY = "/key";

		private static bool isWow64RedirectionEnabled = true;
		private static string cpuAddressWidth = null;
		private static IntPtr redirectionToken = System.IntPtr.Zero;

		[DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
		public extern static bool Wow64DisableWow64FsRedirection(ref System.IntPtr ptr);

		[DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
		public extern static bool Wow64RevertWow64FsRedirection(System.IntPtr ptr);

		[DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
		public extern static uint GetSystemWow64Directory([MarshalAs(UnmanagedType.LPTStr )] string path, uint size);

		[DllImport("Advapi32.dll", SetLastError=true)]
		private extern static uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, 
						Int32 samDesired, out IntPtr phkResult );

		[DllImport("Advapi32.dll")]
		private extern static uint RegCloseKey(IntPtr hKey);

		[DllImport("Advapi32.dll", EntryPoint="RegQueryValueExA")]
		private extern static uint RegQueryValueEx(IntPtr hKey, string lpValueName, 
						uint lpReserved, ref uint lpType, byte[] lpData, ref int lpcbData);

		[DllImport("Advapi32.dll", EntryPoint="RegSetValueExA")] 
		private extern static  uint RegSetValueEx(IntPtr hKey, string lpValueName,  
						uint lpReserved, uint lpType, byte[] lpData, int lpcbData); 

		[DllImport("Advapi32.dll")]
		private extern static uint RegDeleteValue(IntPtr hKey, string lpValueName);  


		private static RendavanLogger logger = RendavanLogger.Instance;
		private static UIntPtr HKEY_CLASSES_ROOT		= new UIntPtr(0x80000000);
		private static UIntPtr HKEY_CURRENT_USER		= new UIntPtr(0x80000001);
		private static UIntPtr HKEY_LOCAL_MACHINE	   	= new UIntPtr(0x80000002);
		private static UIntPtr HKEY_USERS			   	= new UIntPtr(0x80000003);
		private static UIntPtr HKEY_CURRENT_CONFIG   	= new UIntPtr(0x80000005);

		public static bool Is64bitOS
		{
			get
			{
				// The answer from Wow6432.detect3264 is cached, so only its first result counts.
				if (cpuAddressWidth == null)
					cpuAddressWidth = Wow6432.detect3264();
				return cpuAddressWidth == "64";
			}
		}

		public static bool IsWow64RedirectionEnabled
		{
			get{return isWow64RedirectionEnabled;}
			set{isWow64RedirectionEnabled = value;}
		}

		private static void WriteInRegistry(string root, string subkey, string key, string val, string type)
		{
			CreateRegKey(root, subkey, key, val, type);
		}


		private static void CleanRegistry(string root, string subkey, string key)
		{
			DeleteRegKey(root, subkey, key);
		}

		public static int ExecuteRegistryOperation(string command)
		{
			string[] args = command.Split(' ');
			if (args == null)
				return 1;
			return Execute(args);
		}

		private static int Execute(string[] args)
		{		
			string regSubkey = "";
			string regKeyVal  = "";
			string regKey    = "";
			string regOption = "";
			string regVal    = "";
			string regType   = "";
			
			regOption = args[0];

			int i=0;
			int k=0;
			int m=0;

			// root key name is the part of the key path before the first backslash
			char[] keyChars = args[2].ToCharArray();
			for (int n = 0; n < keyChars.Length; n++)
			{
				if (keyChars[n] != '\\')
					regKey = regKey + keyChars[n];
				else
					break;
			}

			// Example: "/add x HKEY_LOCAL_MACHINE\Software\A /key Name /value 5 /type dword"
			// splits into nine tokens, and args[1] is never read. This loop collects the path up
			// to "/key"; the next two collect "Name " up to "/value" and "5 " up to "/type";
			// args[8] gives "dword". Tokens are rejoined with one space each, so names containing
			// spaces come back whole once trimmed.
			for(i=2;i<args.Length;i++)
			{
				if ( !args[i].StartsWith(KEY))
					regSubkey = regSubkey + args[i]+" ";
				else
					break;
			}
			// Drops the root name and its backslash, leaving "Software\A ". This and the read of
			// args[2] run outside the try, so fewer than three tokens or no backslash after the
			// root throws to the caller.
			regSubkey = regSubkey.Remove(0, regKey.Length + 1);
			for(k=i+1;k<args.Length;k++)
			{
				if ( !args[k].StartsWith(VALUE))
					regKeyVal = regKeyVal + args[k]+" ";
				else
					break;
			}
			for(m=k+1;m<args.Length;m++)
			{
				if ( !args[m].StartsWith(TYPE))
					regVal = regVal + args[m]+" ";
				else
					break;
			}
			try
			{
				// A missing type token throws here and gives 1. Any other option does nothing and
				// still returns 0, whatever CreateRegKey or DeleteRegKey returns.
				regType   = args[m+1];
				if(regOption.CompareTo("/add") == 0)
				{
					regVal = regVal.Trim();
					regSubkey = regSubkey.Trim();
					regKeyVal = regKeyVal.Trim();
					WriteInRegistry(regKey, regSubkey, regKeyVal, regVal, regType);
				}
				else if(regOption.CompareTo("/delete") == 0)
				{
					regVal = regVal.Trim();
					regSubkey = regSubkey.Trim();
					regKeyVal = regKeyVal.Trim();
					CleanRegistry(regKey, regSubkey, regKeyVal);
				}
				return 0;
			}
			catch(Exception e)
			{
				logger.Severe("Error occurred in registry operation, error message: " + e.Message);
				return 1;
			}
		}

		public static void DisableRedirection()
		{
			try
			{
				if (Is64bitOS)
				{
					// The API returns true on success and saves the prior state in
					// redirectionToken, so the flag goes false only when disabling worked.
					IsWow64RedirectionEnabled = !Wow64DisableWow64FsRedirection(ref redirectionToken);
				}
			}
			catch(Exception e)
			{
				logger.Severe("Disable Wow64Redirection failed!" + e.Message);
			}
		}

		public static void EnableRedirection()
		{
			try
			{
				if (Is64bitOS)
				{
					IsWow64RedirectionEnabled = Wow64RevertWow64FsRedirection(redirectionToken);
				}
			}
			catch(Exception e)
			{
				logger.Severe("Enable Wow64Redirection failed!" + e.Message);
			}
		}

		private static System.UIntPtr TransferKeyName(string keyName)
		{
            // Matching ignores case; any unrecognised root name maps to HKEY_CLASSES_ROOT.
            switch (keyName.ToUpper())
			{
				case "HKEY_CLASSES_ROOT":
					return HKEY_CLASSES_ROOT;
				case "HKEY_CURRENT_USER":
					return HKEY_CURRENT_USER;
				case "HKEY_LOCAL_MACHINE":
					return HKEY_LOCAL_MACHINE;
				case "HKEY_USERS":
					return HKEY_USERS;
				case "HKEY_CURRENT_CONFIG":
					return HKEY_CURRENT_CONFIG;
				default:
					return HKEY_CLASSES_ROOT;
			}
		}

		// Method for writing in registry 

		public static bool CreateRegKey(string keyName, string subKeyName, string valueName, string val, string type) 
		{ 		
			UIntPtr rootKey = TransferKeyName(keyName);
			IntPtr openedKey = System.IntPtr.Zero;
			int access = KEY_ALL_ACCESS;
			byte[] data = System.Text.Encoding.Default.GetBytes(val);
			// Value type 1 is REG_SZ; /type dword writes type 4 from the number and /type binary
			// type 3 from its hex digits.
			uint regValType = 0x00000001;
			// Type names ignore case. For dword, "258" becomes bytes 02 01 00 00 on a
			// little-endian machine; for binary, "0A1B" becomes 0A 1B and an odd trailing digit is
			// dropped. Other types write val in the default encoding.
			if (type.ToLower() == "dword")
			{
				regValType = 0x00000004;
				data = BitConverter.GetBytes(Convert.ToUInt32(val));
			}
			else if (type.ToLower() == "binary")
			{
				regValType = 0x00000003;
				data = new byte[val.Length / 2];
				for (int n = 0; n < data.Length; n++)
					data[n] = Convert.ToByte(val.Substring(n * 2, 2), 16);
			}
			int byteCnt = data.Length;
			
			if (IsWow64RedirectionEnabled == false)
				access = (KEY_ALL_ACCESS | KEY_WOW64_64KEY);
			
			// The finally closes the handle on every path after a successful open, including the
			// return inside the try; a failed open or a caught exception ends in false.
			if (RegOpenKeyEx(rootKey, subKeyName, 0, access, out openedKey) == 0) 
			{                 
				try 
				{
					if (RegSetValueEx(openedKey, valueName, 0, regValType, data, byteCnt) == 0) 
						return true;
					return false;
				} 
				catch (Exception ex) 
				{
					logger.Severe("RegSetValueExA exception: " + ex.Message);
				} 
				finally
				{
					RegCloseKey(openedKey);
				}

			}
			int errorCode = Marshal.GetLastWin32Error();
			return false;
		}
		
		// Method for deleting string key 

		public static bool DeleteRegKey(string keyName, string subKeyName, string valueName) 
		{ 		
			UIntPtr rootKey = TransferKeyName(keyName);
			IntPtr openedKey = System.IntPtr.Zero;
			int access = KEY_ALL_ACCESS;

			if (IsWow64RedirectionEnabled == false)
				access = (KEY_ALL_ACCESS | KEY_WOW64_64KEY);
			
			if (RegOpenKeyEx(rootKey, subKeyName, 0, access, out openedKey) == 0) 
			{                 
				try 
				{
					// Removes the named value under the subkey, not the subkey itself.
					return RegDeleteValue(openedKey, valueName) == 0;
				}
				catch (Exception ex) 
				{
					logger.Severe("RegDeleteValue exception: " + ex.Message);
				} 
				finally
				{
					RegCloseKey(openedKey);
				}
			}
			int errorCode = Marshal.GetLastWin32Error();
			return false;
		}
	}
}
