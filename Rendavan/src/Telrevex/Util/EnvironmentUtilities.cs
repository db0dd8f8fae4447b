using System;
using System.Security.Principal;

namespace Telrevex.Util
{
	/// <summary>
	/// The folders and modes of the running application, set once at startup, and the rights of
	/// the current user.
	/// </summary>
	public class EnvironmentUtilities
	{
		private static string appDirectory = string.Empty;
		private static string targetDirectory = string.Empty;
		private static string contentMode = string.Empty;

		/// <summary>
		/// True when the current Windows user is in the Administrators role.
		/// </summary>
		public static bool IsAdministrator
		{
			get
			{
				WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}

		/// <summary>
		/// The folder of the application, ending with a backslash.
		/// </summary>
		public static string AppDirectory
		{
			get { return appDirectory; }
			set { appDirectory = value; }
		}

		/// <summary>
		/// The folder that working copies (such as database.xml) are written to, ending with a
		/// backslash.
		/// </summary>
		public static string TargetDirectory
		{
			get { return targetDirectory; }
			set { targetDirectory = value; }
		}

		/// <summary>
		/// The content mode of the settings, for example "Active" or "Test".
		/// </summary>
		public static string ContentMode
		{
			get { return contentMode; }
			set { contentMode = value; }
		}
	}
}
