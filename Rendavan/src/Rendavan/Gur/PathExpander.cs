/*
 * Expands %NAME% tokens in a path or command line into real folders, environment values or
 * registry values, and can wrap the result in quotes. getExpandedPath finds the % signs and splits
 * the input into plain text and token slices. Each token goes to substitute, which maps it to a
 * folder and, where used, to its 8.3 short form through ConvertToShortPath. The slices are then
 * joined again and runs of backslashes are collapsed. Both the quoting branch and
 * ConvertToShortPath depend on EnvironmentManager.IsShortnameDisabled, and Main is a console
 * driver that prints sample expansions.
 */
using System;
using System.IO;
using System.Diagnostics;
using Telrevex.Util;

namespace Rendavan.Gur {
	/// <summary>
	/// Has only static members and keeps no state between calls, except what it reads from the
	/// process environment, the current directory and the registry.
	/// </summary>
	public class PathExpander {
		/// <summary>
		/// substitute compares these after upper-casing the token, so "%temp%" matches TEMP. MTM
		/// has no case of its own, so it goes to the default branch like any unknown name.
		/// </summary>
		public const string DESKTOP			= "%DESKTOP%";
		public const string MYDOCUMENTS		= "%MYDOCUMENTS%";
		public const string PROGRAMS		= "%PROGRAMS%";
		public const string PROGRAM_FILES	= "%PROGRAMFILES%";
		public const string STARTUP			= "%STARTUP%";
		public const string TEMP			= "%TEMP%";
		public const string WINDOWS			= "%WINDOWS%";
		public const string SYSTEM			= "%SYSTEM%";
		public const string ALLUSERS		= "%ALLUSERS%";
		public const string IBMTOOLS		= "%IBMTOOLS%";
		public const string PACKAGEPATH		= "%PACKAGEPATH%";
		public const string SWDISTAPP		= "%SWDISTAPP%";
		public const string MTM				= "%MTM%";
		/// <summary>
		/// Key under HKLM that the default branch of substitute reads when the process environment
		/// has no value for a name.
		/// </summary>
		private const string SYSTEM_VARIABLES_REGISTRY_PATH = "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment";

		[System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private static extern uint GetLongPathName(string shortname, System.Text.StringBuilder longnamebuff, uint buffersize);

		/// <summary>
		/// Win32 call that writes the 8.3 form of an existing path into shortPath. It returns the
		/// length written, the size needed if the buffer is too small, or 0 on failure.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int GetShortPathName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]string path,[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]System.Text.StringBuilder shortPath,int shortPathLength);

		/*
			getExpandedPath
		*/
		public static string getExpandedPath(string path) {
			// Passes bCMD false, so the quoting branch in the two-argument overload is never taken
			// from here.
			return getExpandedPath(path, false);
		} // End of getExpandedPath() //

		/// <summary>
		/// Splits the input at each pair of % signs into text slices and token slices, replaces
		/// each token through substitute, and joins the slices again. When bCMD is true, short
		/// names are off and the input has no "rundll32.exe", tokens are wrapped in quotes instead.
		/// </summary>
		public static string getExpandedPath(string path, bool bCMD) {
			try {
				bool longCMD = true;
				// The trimmed value is what comes back when the input has no % or when any step
				// throws.
				path = path.Trim();
				Console.WriteLine("\nReceived Path: {0}", path);
				int pCount = 0;

				// Two passes: the first counts the % signs to size iArr, the second records where
				// each one is.
				char[] charArr = path.ToCharArray();
				for (int i = 0; i < charArr.Length; i++) {
					if (charArr[i].Equals('%'))
						pCount++;
				}
				int[] iArr = new int[pCount];
				pCount = 0;
				for (int i = 0; i < charArr.Length; i++) {
					if (charArr[i] == '%') {
						iArr[pCount] = i;
						pCount++;
					}
				}
				// One slot per % plus one. For "a %X%\\b" that is 3 slots: the prefix "a ", the
				// token "%X%" and the tail "\\b".
				string[] subStrArr = new string[pCount + 1];
				// With no % the loop below does not run and the joining step is skipped, so the
				// trimmed input is returned as it is.
				if (pCount == 0) subStrArr[0] = path;

				bool nFirst = true;
				int cStrIndex = 0;
				// a moves by two each pass, here and at the a++ further down, so iArr[a] and
				// iArr[a+1] are the opening and closing % of one token. With an odd count,
				// iArr[1+a] goes out of range, and the catch returns the trimmed input unexpanded.
				for (int a = 0; a < iArr.Length; a++) {
					int extra = 0;
					// The text before the first % is stored once, and only when the input does not
					// start with %. nFirst stays true when there is no prefix slot, and the
					// joining step relies on that.
					if (iArr[0] > 0) {
						if (nFirst) {
							subStrArr[0] = path.Substring(0, iArr[a]);
							cStrIndex++;
							nFirst = false;
						} // End of if(nFirst)
					} // End of if(iArr[0]>0)
					// Takes the token with both % signs. For "a %TEMP%\\x" the signs are at 2 and
					// 7, so this is Substring(2, 6), which gives "%TEMP%".
					subStrArr[cStrIndex] = path.Substring(iArr[a], iArr[1 + a] - iArr[a] + 1);

					if (Environment.EnvironmentManager.IsShortnameDisabled() == true 
						&& bCMD != false
						&& path.ToLower().IndexOf("rundll32.exe") <= -1) {
						// start is the index just after the closing %, and tStr is that one
						// character, or empty when the token ends the input.
						int start = iArr[1 + a] + 1;
						int total = path.Length;
						string tStr = string.Empty;
						if (start < total)
							tStr = path.Substring(start, 1);
						// True whenever any character follows the token.
						if (tStr == (@"\") || tStr != null && tStr != "") {
							// A token at index 0 is left unquoted, so a leading program folder
							// stays bare. Only the first token can sit at index 0.
							if (longCMD == true && iArr[a] == 0)
								subStrArr[cStrIndex + 0] = substitute(subStrArr[cStrIndex + 0]);
							else {
								// Copies the text after the token up to the next space into the
								// quotes. extra counts those characters so the literal slice below
								// skips them. If substitute gives "D:\\T\\" and "\\a.exe -s"
								// follows, the slot becomes "\"D:\\T\\a.exe\"" and extra is 6.
								System.Text.StringBuilder temp = new System.Text.StringBuilder();
								while (start < total && path[start] != ' ') {
									temp.Append(path[start++]);
									extra++;
								}
								// Substring(0, len) drops the substituted folder's trailing
								// backslash, if it has one, before the closing quote is added.
								string sub = substitute(subStrArr[cStrIndex + 0]);
								int len = sub.EndsWith("\\") ? sub.Length - 1 : sub.Length;
								subStrArr[cStrIndex + 0] =
									"\"" + sub.Substring(0, len)
									+ temp.ToString() + "\"";
							}
						}
						else {
							// The token ends the input, so only the folder is quoted, without its
							// trailing backslash.
							string sub = substitute(subStrArr[cStrIndex + 0]);
							int len = sub.EndsWith("\\") ? sub.Length - 1 : sub.Length;
							subStrArr[cStrIndex + 0] = "\"" 
								+ sub.Substring(0, len) + "\"";
						}
						longCMD = false;
					}
					else
						subStrArr[cStrIndex + 0] = substitute(subStrArr[cStrIndex + 0]);

					// A null result or the literal text "null" becomes empty, so the token drops
					// out of the joined string.
					if (subStrArr[cStrIndex + 0] == null 
						|| subStrArr[cStrIndex + 0].Equals("null"))
						subStrArr[cStrIndex + 0] = "";
					cStrIndex++;
					// Moves a to the closing % of the token just handled.
					a++; 
					// Stores the text between this closing % and the next opening %, shifted past
					// the extra characters already placed inside quotes. Otherwise it stores
					// everything after the token. In "%A%x%B%y", the signs are at 0, 2, 4 and 6,
					// so the first slice here is "x" and the last is "y".
					if (cStrIndex < subStrArr.Length && a + 1 < iArr.Length) {
						subStrArr[cStrIndex + 0] = path.Substring(iArr[a] + 1 + extra, iArr[ 1 + a ] - iArr[a] - 1 - extra);
						cStrIndex++;
					} else {
						subStrArr[cStrIndex + 0] = path.Substring(iArr[a] + 1 + extra);
						cStrIndex++;
					}
				} //For closure
				
				// The joining step only runs when the input held a %, so an input without one is
				// returned as it was trimmed.
				if (path.IndexOf('%') != -1) {
					path = "";
					int length = subStrArr.Length;
					// With no prefix slot, only pCount slots were filled, so the last one is
					// skipped.
					if (nFirst) length--;
					for (int a = 0; a < length; a++)
						path += subStrArr[a];
					// Substituted folders end in "\\", and input usually adds another, as in
					// "%TEMP%\\x". Every run is collapsed to one backslash, except a run at the start
					// of the path or after a space or quote, which keeps a UNC prefix whole.
					path = System.Text.RegularExpressions.Regex.Replace(path, "(?<=[^\\s\"])\\\\{2,}", "\\");
				}
				
				// Together with the "Received Path" line above, this logs each call's input and
				// output to the console.
				Console.WriteLine("Return Path: \"" + path + "\"");
			}
			catch (Exception) {
			}

			return(path);

		} // End of getExpandedPath() //

		/// <summary>
		/// Maps one "%NAME%" token to its value. Known folders get a trailing "\\" and then go
		/// through ConvertToShortPath. If a folder lookup throws, the stack trace is printed and
		/// the token text itself is returned.
		/// </summary>
		private static string substitute(string subPath) {
			switch (subPath.ToUpper())	{
				/*
					Desktop
				*/
				case DESKTOP:
					try {
						subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\";
						subPath = ConvertToShortPath(subPath);
					}
					catch (Exception exc) {
						Console.WriteLine(exc.StackTrace);
					}
					break;
				/*
					MyDocuments
				*/
				case MYDOCUMENTS:
					try {
						subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\";
						subPath = ConvertToShortPath(subPath);
					}
					catch (Exception exc) {
						Console.WriteLine(exc.StackTrace);
					}
					break;
				/*
					Programs
				*/
				case PROGRAMS:
					try {
						subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs) + "\\";
						subPath = ConvertToShortPath(subPath);
					}
					catch (Exception exc) {
						Console.WriteLine(exc.StackTrace);
					}
					break;
				/*
					Program_Files
				*/
				case PROGRAM_FILES:
					try {						
						// The plain ProgramFiles folder is used unless this is a 64-bit OS with
						// redirection turned off. In that case redirection is switched back on
						// while the folder is read, and off again after.
						if (Wow64.Is64bitOS == false
							|| Wow64.Is64bitOS == true && Wow64.IsWow64RedirectionEnabled == true)
							subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\";
						else {
							Wow64.EnableRedirection();
							subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
							Wow64.DisableRedirection();
							// Removes the last six characters of the folder read while redirection
							// was enabled, then adds the backslash.
							subPath = subPath.Substring(0, subPath.Length - 6) + "\\";						
						}
						subPath = ConvertToShortPath(subPath);
					}
					catch (Exception exc) {
						Console.WriteLine(exc.StackTrace);
					}
					break;
				/*
					Startup
				*/
				case STARTUP:
					try {
						subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup) + "\\";
						subPath = ConvertToShortPath(subPath);
					}
					catch (Exception exc) {
						Console.WriteLine(exc.StackTrace);
					}
					break;
				/*
					Temp
				*/
				case TEMP:
					try {
						// GetTempPath already ends in a backslash, so this gives two. The regex in
						// getExpandedPath collapses them when the path is joined.
						subPath = Path.GetTempPath() + "\\";
						subPath = ConvertToShortPath(subPath);
					}
					catch (Exception exc) {
						Console.WriteLine(exc.StackTrace);
					}
					break;
				/*
					Windows
				*/
				case WINDOWS:
					try {
						// Reads windir from the environment. If it is unset, the concatenation
						// gives just "\\".
						subPath = System.Environment.GetEnvironmentVariable("windir") + "\\";
						subPath = ConvertToShortPath(subPath);
					}
					catch (Exception exc) {
						Console.WriteLine(exc.StackTrace);
					}
					break;
				/*
					System
				*/
				case SYSTEM:
					try {
						subPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\";
						subPath = ConvertToShortPath(subPath);
					}
					catch (Exception exc) {
						Console.WriteLine(exc.StackTrace);
					}
					break;
				/*
					ALLUSERS
				*/
				case ALLUSERS:
					System.Environment.SpecialFolder allUser = System.Environment.SpecialFolder.CommonApplicationData;
					try {
						subPath = System.Environment.GetFolderPath(allUser);
						// Cuts at the last backslash to get the parent of the common application
						// data folder. For example, "C:\\A\\B" becomes "C:\\A\\".
						subPath = subPath.Substring(0, subPath.LastIndexOf('\\')) + "\\";
						subPath = ConvertToShortPath(subPath);
					}
					catch (Exception exc) {
						Console.WriteLine(exc.StackTrace);
					}
					break;
				/*
					IBMTOOLS
				*/
				case IBMTOOLS:
					// A fixed folder that is not passed through ConvertToShortPath.
					subPath = "C:" + "\\IBMTOOLS\\";
					break;
				/*
					%PACKAGEPATH%
				*/
				case PACKAGEPATH:
					// Uses the process's working directory at the time of the call, so the result
					// depends on where the caller has changed the directory to.
					subPath = System.Environment.CurrentDirectory + "\\";
					subPath = ConvertToShortPath(subPath);
					break;
				/*
					%SWDISTAPP%
				*/
				case SWDISTAPP:
					subPath = 
						Rendavan.Util.InfoUtilities.ApplicationDirectory + "\\";
					subPath = ConvertToShortPath(subPath);
					break;
				default:
					// Strips the two % signs, so "%PATH%" becomes "PATH". An unset variable gives
					// null + "\\", which is "\\" with length 1, and that triggers the registry
					// lookup. A registry value gets no trailing backslash and no short-name
					// conversion.
					string temp = subPath.Substring(1, (subPath.Length - 2));
					subPath = System.Environment.GetEnvironmentVariable(temp) + "\\";
					if (subPath.Length <= 1)
						subPath = GetRegistryEnvironmentVariableValue(temp);
					break;
			}

			return (subPath);
		} // End of substitute() //

		private static string GetRegistryEnvironmentVariableValue(string variableName) {
			// Returns the value from the system environment key. It returns an empty string when
			// the value is missing or the read throws, so callers never get null.
			string returnValue = string.Empty;

			try {
				returnValue =
					RegistryUtilities
					.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKLM,
					SYSTEM_VARIABLES_REGISTRY_PATH, variableName);
				if (returnValue == null)
					returnValue = string.Empty;
			}

			catch (Exception err)
			{
				Console.WriteLine("Error: " + err.Message);
			}

			return returnValue;

		} // End of GetRegistryEnvironmentVariableValue() //


		/*
			ConvertToShortPath(string path)
		*/
		public static string ConvertToShortPath(string path)
		{
			// The same switch that picks the quoting branch in getExpandedPath. When short names
			// are off, the folder is returned unchanged.
			if (Environment.EnvironmentManager.IsShortnameDisabled() == true)
				return path;

			// The buffer is 255 characters. A failed or oversized lookup keeps the path as given.
			int MAX_PATH = 255;
			string returnValue = string.Empty;
			System.Text.StringBuilder sb = new System.Text.StringBuilder(MAX_PATH);

			try {
				int length = GetShortPathName(path,sb,MAX_PATH);

				returnValue = (length == 0 || length >= MAX_PATH) ? path : sb.ToString();
			}
			catch (Exception err)
			{
				// An exception gives an empty string, not the input, so the token disappears from
				// the expanded path.
				returnValue = "";
				Console.WriteLine("Error: " + err.Message);
			}

			return returnValue;

		} // End of ConvertToShortPath() //


		/*
			Main Method used for Debugging
		*/
		public static void Main (String[] args)
		{
			/* Test Begin */
			Console.WriteLine(System.IO.Path.GetTempPath());
			Console.WriteLine(System.IO.Path.GetFullPath(System.IO.Path.GetTempPath()));
			// Unknown names like these fall to the default branch: first the process environment,
			// then the registry, and otherwise empty.
			Console.WriteLine(getExpandedPath("%COCONUT%\\hola.txt"));
			Console.WriteLine(getExpandedPath("%PEACH%\\hola.txt"));
			Console.WriteLine(getExpandedPath("%grape%\\hola.txt"));
			Console.WriteLine(getExpandedPath("%Orange%\\hola.txt"));
			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "All Variables at the Begining" 
			+ "-o-o-o-o-o-o-o-o-" + "\n");
			// Each call here uses the one-argument overload, so no quoting is applied anywhere in
			// this driver.
			Console.WriteLine(getExpandedPath("%WINDOWS%\\TAPI.DLL"));
			Console.WriteLine(getExpandedPath(	"%MYDOCUMENTS%\\desktop"));
			Console.WriteLine(getExpandedPath("%IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS"));
			Console.WriteLine(getExpandedPath("%ALLUSERS%\\Just Do It!!!"));
			Console.WriteLine(getExpandedPath("%SYSTEM%\\It's Working =)"));
			Console.WriteLine(getExpandedPath("%TEMP%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("%PACKAGEPATH%\\Funciona!!! ;)"));
			Console.WriteLine(getExpandedPath("%DESKTOP%\\Funciona!!! ;)"));
			Console.WriteLine(getExpandedPath("%PROGRAM_FILES%\\Funciona!!! ;)"));
			Console.WriteLine(getExpandedPath("%PROGRAMS%\\Funciona!!! ;)"));
			Console.WriteLine(getExpandedPath("%SWDISTAPP%\\Funciona!!! ;)"));
			Console.WriteLine(getExpandedPath("%STARTUP%\\Funciona!!! ;)"));
			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "All Variables at the Begining"
			+ "-o-o-o-o-o-o-o-o-" + "\n");


			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "Variables in the Middle" 
			+ "-o-o-o-o-o-o-o-o-" + "\n");
			// Text before the first % goes into the prefix slot, and nFirst becomes false.
			Console.WriteLine(getExpandedPath("Hola checando la Funcion -> %WINDOWS%\\TAPI.DLL"));
			Console.WriteLine(getExpandedPath("Hola checando la Funcion -> %MYDOCUMENTS%\\desktop"));
			Console.WriteLine(getExpandedPath("Hola checando la Funcion -> %IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS"));
			Console.WriteLine(getExpandedPath("Hola checando la Funcion -> %ALLUSERS%\\Just Do It!!!"));
			Console.WriteLine(getExpandedPath("Hola checando la Funcion -> %SYSTEM%\\It's Working =)"));
			Console.WriteLine(getExpandedPath("Hola checando la Funcion -> %TEMP%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("Hola checando la Funcion -> %PACKAGEPATH%\\Funciona!!! ;)"));
			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "Variables in the Middle" 
			+ "-o-o-o-o-o-o-o-o-" + "\n");

			
			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "2 Variables" + "-o-o-o-o-o-o-o-o-" 
			+ "\n");
			// The trailing "\n" is removed by Trim before the % signs are scanned.
			Console.WriteLine(getExpandedPath(	"%WINDOWS%\\TAPI.DLL  ->  %MYDOCUMENTS%\\desktop" + "\n"));
			Console.WriteLine(getExpandedPath("%ALLUSERS%\\Just Do It!!! -> %MYDOCUMENTS%\\desktop"));
			Console.WriteLine(getExpandedPath("%IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo ;)"));
			// "%IBMTOOLSx%" does not match any constant, so it is looked up as an environment
			// variable named "IBMTOOLSx".
			Console.WriteLine(getExpandedPath("%IBMTOOLSx%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("%IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMPe%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("%IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMPe%%TEMP%"));
			
			
			Console.WriteLine(getExpandedPath("Hola %WINDOWS%\\TAPI.DLL  ->  %MYDOCUMENTS%\\desktop" + "\n"));
			Console.WriteLine(getExpandedPath("Hey %DC_HOME%\\Just Do It!!! -> %MYDOCUMENTS%\\desktop"));
			Console.WriteLine(getExpandedPath("Que onda %IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("Que pacho %PATH%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("Si o no? %IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMPe%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("Por que?%IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %ComSpec%%TEMP%"));
			Console.WriteLine(getExpandedPath("Ahi esta %PACKAGEPATH% <=> %SWDISTAPP%"));
			Console.WriteLine(getExpandedPath("hola campeon -a %PACKAGEPATH%"));
			Console.WriteLine(getExpandedPath("no que no campeon -una"));
			// The token is joined to the option text with no space, so the prefix slot holds
			// everything up to the first %.
			Console.WriteLine(getExpandedPath("1yf115us.exe -s -ex -f" + "%PACKAGEPATH%"));
			Console.WriteLine(getExpandedPath("pkgtool.exe -w -f -ex -s" + "%PACKAGEPATH%"));
			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "2 Variables" + "-o-o-o-o-o-o-o-o-"
			+ "\n");


			Console.WriteLine(getExpandedPath("%SWDISTAPP%\\si se quito???"));
			Console.WriteLine(getExpandedPath("%SWDISTAPP%\\sisisisi..."));
			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "3 Variables" + "-o-o-o-o-o-o-o-o-"
			+ "\n");


			Console.WriteLine(getExpandedPath("y ahora que? %SWDISTAPP%\\si se quito??? Hola %WINDOWS%\\TAPI.DLL  ->  %MYDOCUMENTS%\\desktop" + "\n"));
			Console.WriteLine(getExpandedPath("Hey %DC_HOME%\\Just Do It!!! -> %MYDOCUMENTS%\\desktop"));
			Console.WriteLine(getExpandedPath("Que onda %IBMTOOLS%\\DRIVERS\\Que onda %IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("Que onda %TEMP%\\DRIVERS\\Que pacho %PATH%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("Si o %MYDOCUMENTS%\\TAPI.DLL no? %IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMPe%\\Si Jalo ;)"));
			Console.WriteLine(getExpandedPath("%ALLUSERS%\\TAPI.DLL Por que?%IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %ComSpec%%TEMP%"));
			Console.WriteLine(getExpandedPath("Si %WINDOWS%\\TAPI.DLL Ahi esta %PACKAGEPATH% <=> %SWDISTAPP%"));
			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "3 Variables" + "-o-o-o-o-o-o-o-o-"
			+ "\n");


			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "Per2 Changes Begin" + "-o-o-o-o-o-o-o-o-"
			+ "\n");
			// Here the tokens are followed by text with no backslash, so the output depends on the
			// folder's own trailing backslash to separate the parts.
			Console.WriteLine(getExpandedPath("y ahora que? %SWDISTAPP%si se quito??? Hola %WINDOWS%TAPI.DLL  ->  %MYDOCUMENTS%\\desktop" + "\n")
			+ getExpandedPath("Hey %DC_HOME%\\Just Do It!!! -> %MYDOCUMENTS%desktop" + "\n")
			+ getExpandedPath("Que onda %IBMTOOLS%DRIVERS\\Que onda %IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo ;)" + "\n")
			+ getExpandedPath("Que onda %TEMP%DRIVERS\\Que pacho %PATH%\\DRIVERS\\UTILITY\\W98UTILS <-> %TEMP%\\Si Jalo )" + "\n")
			+ getExpandedPath("Si o %MYDOCUMENTS%TAPI.DLL no? %IBMTOOLS%DRIVERS\\UTILITY\\W98UTILS <-> %TEMPe%\\Si Jalo ;)" + "\n")
			+ getExpandedPath("%ALLUSERS%TAPI.DLL Por que?%IBMTOOLS%DRIVERS\\UTILITY\\W98UTILS <-> %ComSpec%%TEMP%" + "\n")
			+ getExpandedPath("Si %WINDOWS%\\TAPI.DLL Ahi esta %PACKAGEPATH% <=> %SWDISTAPP%"));
			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "Per2 Changes Begin 2nd Check" +
				"-o-o-o-o-o-o-o-o-"+ "\n");
			// Trim removes each trailing "\n\r", so the results of these calls are printed run
			// together.
			Console.WriteLine(getExpandedPath("%WINDOWS%\\TAPI.DLL\n\r")+
			getExpandedPath("%WINDOWS%TAPI.DLL\n\r")+
			getExpandedPath(				"%MYDOCUMENTS%\\desktop\n\r")+
			getExpandedPath(				"%MYDOCUMENTS%desktop\n\r")+
			getExpandedPath("%IBMTOOLS%\\DRIVERS\\UTILITY\\W98UTILS\n\r")+
			getExpandedPath("%IBMTOOLS%DRIVERS\\UTILITY\\W98UTILS\n\r")+
			getExpandedPath("%ALLUSERS%\\Just Do It!!!\n\r")+
			getExpandedPath("%ALLUSERS%Just Do It!!!\n\r")+
			getExpandedPath("%SYSTEM%\\It's Working =)\n\r")+
			getExpandedPath("%SYSTEM%It's Working =)\n\r")+
			getExpandedPath("%TEMP%\\Si Jalo ;)\n\r")+
			getExpandedPath("%TEMP%Si Jalo ;)\n\r")+
			getExpandedPath("%PACKAGEPATH%\\Funciona!!! ;)\n\r")+
			getExpandedPath("%PACKAGEPATH%Funciona!!! ;)\n\r")+
			getExpandedPath("%DESKTOP%\\Funciona!!! ;)\n\r")+
			getExpandedPath("%DESKTOP%Funciona!!! ;)\n\r")+
			getExpandedPath("%PROGRAMFILES%\\Funciona!!! ;)\n\r")+
			getExpandedPath("%PROGRAMFILES%Funciona!!! ;)\n\r")+
			getExpandedPath("%PROGRAMS%\\Funciona!!! ;)\n\r")+
			getExpandedPath("%PROGRAMS%Funciona!!! ;)\n\r")+
			getExpandedPath("%SWDISTAPP%\\Funciona!!! ;)\n\r")+
			getExpandedPath("%SWDISTAPP%Funciona!!! ;)\n\r")+
			getExpandedPath("%STARTUP%\\Funciona!!! ;)\n\r")+
			getExpandedPath("%STARTUP%Funciona!!! ;)"));
			Console.WriteLine("\n" + "-o-o-o-o-o-o-o-o-o-" + "Per2 Changes End"
			+ "-o-o-o-o-o-o-o-o-" + "\n");
			// Two tokens are followed by "\\Doble", which gives double backslashes after joining.
			// The regex collapses them.
			Console.WriteLine(getExpandedPath("Si %WINDOWS%\\TAPI.DLL Ahi esta %PACKAGEPATH%\\Doble <=> %SWDISTAPP%\\Doble"));
			// Keeps the console window open until Enter is pressed.
			Console.ReadLine();
			/* Test End */
		} // End of Main() //

	} // End of Class PathExpander //

} // End of namespace Rendavan.Gur //
