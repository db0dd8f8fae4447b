using System;

namespace Rendavan.Gur
{
	/// <summary>
	/// How Wow64RegistryKey.QueryRegValue returns a value as bytes.
	/// </summary>
	public enum RegType
	{
		/// <summary>A string, in the ANSI code page.</summary>
		STRING,
		/// <summary>Strings in the ANSI code page, each ended by a NUL.</summary>
		STRINGARRAY,
		/// <summary>A DWORD, as the four bytes of a little-endian Int32.</summary>
		INT32,
		/// <summary>Binary data as stored.</summary>
		BYTEARRAY
	}
}
