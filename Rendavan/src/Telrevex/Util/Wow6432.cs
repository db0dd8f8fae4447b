using System;

namespace Telrevex.Util
{
	/// <summary>
	/// Tells a 32-bit Windows from a 64-bit one.
	/// </summary>
	public class Wow6432
	{
		/// <summary>
		/// "64" on a 64-bit operating system (also for a 32-bit process under WOW64), else "32".
		/// </summary>
		public static string detect3264()
		{
			return System.Environment.Is64BitOperatingSystem ? "64" : "32";
		}
	}
}
