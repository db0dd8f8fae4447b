using System;
using System.Text.RegularExpressions;

using Rendavan.Util;

namespace Rendavan.Gur
{
	/// <summary>
	/// Matches the level, version, language and system values of the descriptor rules against the
	/// values of the host. A null host value never matches.
	/// </summary>
	public class LevelVersionParser
	{
		/// <summary>
		/// Marks a version pattern as a bound: "1.2^" accepts 1.2 or higher, "^1.2" accepts 1.2 or
		/// lower, and "1.2" accepts only 1.2.
		/// </summary>
		private const char BOUND = '^';

		private static readonly char[] VERSION_SEPARATOR = new char[]{'.'};

		/// <summary>
		/// A level is a pattern in which each '*' stands for any run of characters, so "WXP-PRO*"
		/// matches "WXP-PRO.SP2" and "*.SP1" matches "W2K.SP1". Case and surrounding spaces are
		/// ignored.
		/// </summary>
		public static bool parseLevel(string pattern, string level)
		{
			if (pattern == null || level == null)
				return false;
			string expression = "^" + Regex.Escape(pattern.Trim()).Replace("\\*", ".*") + "$";
			return Regex.IsMatch(level.Trim(), expression, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		/// <summary>
		/// Compares dotted versions part by part: digits as numbers of any length ("1.10" is
		/// above "1.9"), other parts as text ignoring case. A missing part counts as 0, so "1.2"
		/// equals "1.2.0".
		/// </summary>
		public static bool parseVersion(string pattern, string version)
		{
			if (pattern == null || version == null)
				return false;
			pattern = pattern.Trim();
			if (pattern.EndsWith(BOUND.ToString()))
				return CompareVersions(version, pattern.TrimEnd(BOUND)) >= 0;
			if (pattern.StartsWith(BOUND.ToString()))
				return CompareVersions(version, pattern.TrimStart(BOUND)) <= 0;
			return CompareVersions(version, pattern) == 0;
		}

		/// <summary>
		/// A descriptor language id matches the host language pack code (EN, JP, CHS...)
		/// ignoring case.
		/// </summary>
		public static bool parseOsLang(string pattern, string osLang)
		{
			if (pattern == null || osLang == null)
				return false;
			return String.Compare(pattern.Trim(), osLang.Trim(), true, System.Globalization.CultureInfo.InvariantCulture) == 0;
		}

		/// <summary>
		/// A supported system is a machine type ("2373") or a full machine type model
		/// ("2373A12"), either possibly with '*' wildcards; it matches the host MTM that starts
		/// with it.
		/// </summary>
		public static bool parseSypportedSystems(string pattern, string mtm)
		{
			if (pattern == null || mtm == null)
				return false;
			return parseLevel(pattern.Trim() + "*", mtm);
		}

		/// <summary>
		/// Returns 1, 0 or -1 as version a is above, equal to or below version b.
		/// </summary>
		private static int CompareVersions(string a, string b)
		{
			string[] aParts = a.Trim().Split(VERSION_SEPARATOR);
			string[] bParts = b.Trim().Split(VERSION_SEPARATOR);
			int count = Math.Max(aParts.Length, bParts.Length);
			for (int i = 0; i < count; i++) {
				string aPart = (i < aParts.Length) ? aParts[i].Trim() : "0";
				string bPart = (i < bParts.Length) ? bParts[i].Trim() : "0";
				int rc;
				if (StringUtil.IsNumeric(aPart) && StringUtil.IsNumeric(bPart))
					rc = StringUtil.CompareAsNumeric(aPart, bPart);
				else
					rc = Math.Sign(String.Compare(aPart, bPart, true, System.Globalization.CultureInfo.InvariantCulture));
				if (rc != 0)
					return rc;
			}
			return 0;
		}
	}
}
