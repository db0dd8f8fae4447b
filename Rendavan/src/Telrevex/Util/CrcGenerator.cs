using System;
using System.IO;

namespace Telrevex.Util
{
	/// <summary>
	/// The CRC-32 (IEEE 802.3, as in zip) of a file, as 8 upper-case hex digits. Callers compare it
	/// with the CRC of a descriptor ignoring case.
	/// </summary>
	public class CrcGenerator
	{
		private const uint POLYNOMIAL = 0xEDB88320;
		private static readonly uint[] table = BuildTable();

		private static uint[] BuildTable()
		{
			uint[] crcTable = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint crc = i;
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ POLYNOMIAL : crc >> 1;
				crcTable[i] = crc;
			}
			return crcTable;
		}

		public static string GetCrc(string path)
		{
			uint crc = 0xFFFFFFFF;
			byte[] buffer = new byte[65536];
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
					for (int i = 0; i < read; i++)
						crc = table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
			}
			return (crc ^ 0xFFFFFFFF).ToString("X8");
		}
	}
}
