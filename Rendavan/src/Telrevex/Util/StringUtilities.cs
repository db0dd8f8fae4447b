using System;
using System.Globalization;

namespace Telrevex.Util
{
	/// <summary>
	/// String helpers shared by the components.
	/// </summary>
	public class StringUtilities
	{
		private const char RETURN_CODE_SEPARATOR = ',';

		/// <summary>
		/// True when both strings are equal (ordinal), ignoring case if asked. Two nulls are equal.
		/// </summary>
		public static bool Compare(string a, string b, bool ignoreCase)
		{
			return string.Equals(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public static bool IsNullOrEmpty(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// True when the text is a list of return codes separated by commas, for example "0,3010",
		/// each a whole number.
		/// </summary>
		public static bool ValidateReturnCode(string returnCodes)
		{
			if (IsNullOrEmpty(returnCodes))
				return false;

			long code;
			foreach (string part in returnCodes.Split(RETURN_CODE_SEPARATOR))
				if (!long.TryParse(part.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out code))
					return false;
			return true;
		}

		/// <summary>
		/// The return codes of a comma separated list, such as "0,3010"; the list is expected to
		/// have passed ValidateReturnCode.
		/// </summary>
		public static long[] ExtractDataFromRCString(string returnCodes)
		{
			string[] parts = returnCodes.Split(RETURN_CODE_SEPARATOR);
			long[] codes = new long[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				codes[i] = long.Parse(parts[i].Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
			return codes;
		}
	}
}
