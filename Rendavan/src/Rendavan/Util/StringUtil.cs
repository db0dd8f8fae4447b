/*
 * Offers static string helpers: ASCII digit and letter tests, truncation counted by non-whitespace
 * characters, numeric comparison of digit strings of any length, and a check of a file's CRC
 * against an expected value.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Telrevex.Util;

namespace Rendavan.Util
{
	public class StringUtil
	{
		public static string GetSubString(string src, int limits)
		{
			// Whitespace is copied but not counted, so "a b c" with limits 2 gives "a b"; a limit
			// of zero or less still returns the first character.
			StringBuilder sb = new StringBuilder();
			int countChar = 0;
			char[] srcs = src.ToCharArray();
			foreach (char x in srcs)
			{
				sb.Append(x);
				if(!Char.IsWhiteSpace(x))
					countChar++;
				if(countChar >= limits)
					break;
			}
			return sb.ToString();
		}
		
		public static bool IsNumeric(char c)
		{
			if(c >= '0' && c <= '9')
				return true;
			return false;
		}

		public static bool IsNumeric(string s)
		{
			int i;

			// An empty string counts as numeric, and likewise as alphabetic below.
			for (i=0; i < s.Length; i++)
				if (!IsNumeric(s[i]))
					return false;
			return true;
		}

		public static bool IsAlphabetic(char c)
		{
			if( (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z' ) ) 
				return true;
			return false;
		}

		public static bool IsAlphabetic(string s)
		{
			int i;

			for (i=0; i < s.Length; i++)
				if (!IsAlphabetic(s[i]))
					return false;
			return true;
		}

		public static bool IsAlphaNumeric(char c)
		{
			return (IsNumeric(c) || IsAlphabetic(c));
		}

		private static int FormatReturnCode(long rc)
		{
			if (rc > 0) 
				return 1;
			else if (rc < 0)
				return -1;
			else return 0;
		}

		/// <summary>
		/// The last chunk holds the remainder, so a nine-character string gives one chunk.
		/// </summary>
		private static string [] SplitString(string src, int length)
		{
			ArrayList arrayList = new ArrayList();
			int i;

			for (i=0; i+length < src.Length; i+=length)
				arrayList.Add(src.Substring(i, length));
			arrayList.Add(src.Substring(i, src.Length - i));
			return arrayList.ToArray(typeof(string)) as string[];
		}

		public static int CompareAsNumeric(string a, string b)
		{
			// This is defined as the largest number of digits that the
			// long data type could contain. However, the percision of a
			// can be up to LONG_WIDTH plus 2.  E.g. a = "021023232342123213".
			// We use digit chunking algorithm to solve this problem.
			int LONG_WIDTH = 9; 

			string [] a_chunks, b_chunks;
			int s;
			int rc;

			// filter off leading zeros
			a = a.TrimStart(new char[]{'0'});
			if (a == "") a = "0";
			b = b.TrimStart(new char[]{'0'});
			if (b == "") b = "0";

			// compare the length
			if (a.Length != b.Length) 
				return FormatReturnCode(a.Length - b.Length);
			else if (a.Length <= LONG_WIDTH)
			{
				return FormatReturnCode(long.Parse(a) - long.Parse(b));
			}
			else
			{
				// digit chunking algorithm
				a_chunks = SplitString(a, LONG_WIDTH);
				b_chunks = SplitString(b, LONG_WIDTH);
				for(s=0; s < a_chunks.Length; s++)
				{
					rc = CompareAsNumeric(a_chunks[s], b_chunks[s]);
					if (rc != 0) return rc;
				}
				return 0;
			}
		}

		public static bool CheckFileCRC(string fileName, string crcValue)
		{
			bool fileOk = false;
			try
			{
				// Returns false for a missing file, a CRC mismatch, or any exception while reading
				// or comparing.
				if(File.Exists(fileName))
				{
					string fileCrc = CrcGenerator.GetCrc(fileName);
					if (StringUtilities.Compare(crcValue, fileCrc, true))
						fileOk = true;
				}
			}
			catch(Exception)
			{
			}
			return fileOk;
		}

		public static bool IsNullOrEmpty(string value)
		{
			if (value == null)
				return true;
			return value.Length == 0;
		}
	}
}
