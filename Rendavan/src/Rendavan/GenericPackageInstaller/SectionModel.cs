using System;
using System.Globalization;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// One decoration of an INF models section, NT[Architecture][.[OSMajorVersion][.[OSMinorVersion]
	/// [.[ProductType][.[SuiteMask]]]]], for example NTamd64.6.1; or, made without one, the running
	/// system in the same terms. A field the decoration leaves out is -1, the architecture "".
	/// </summary>
	public class SectionModel
	{
		private string architecture = "";
		private int majorVersion = -1;
		private int minorVersion = -1;
		private int productType = -1;
		private int suiteMask = -1;

		/// <summary>
		/// The running system.
		/// </summary>
		public SectionModel()
		{
			architecture = ArchitectureName(SystemArchitecture.Architecture());
			majorVersion = OperatingSystemInfo.OSMajorVersion();
			minorVersion = OperatingSystemInfo.OSMinorVersion();
			productType = OperatingSystemInfo.OSProductType();
			suiteMask = OperatingSystemInfo.OSSuiteMask();
		}

		public SectionModel(string decoration)
		{
			string[] fields = decoration.Trim().Split('.');
			if (fields[0].StartsWith("NT", StringComparison.OrdinalIgnoreCase))
				architecture = fields[0].Substring(2);
			majorVersion = Field(fields, 1);
			minorVersion = Field(fields, 2);
			productType = Field(fields, 3);
			suiteMask = Field(fields, 4);
		}

		public string Architecture
		{
			get { return architecture; }
		}

		public int MajorVersion
		{
			get { return majorVersion; }
		}

		public int MinorVersion
		{
			get { return minorVersion; }
		}

		public int ProductType
		{
			get { return productType; }
		}

		public int SuiteMask
		{
			get { return suiteMask; }
		}

		/// <summary>
		/// A number of the decoration, decimal or 0x-prefixed hexadecimal; -1 when left out.
		/// </summary>
		private static int Field(string[] fields, int index)
		{
			if (index >= fields.Length || fields[index].Trim() == "")
				return -1;
			string field = fields[index].Trim();
			if (field.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				return Convert.ToInt32(field.Substring(2), 16);
			return Int32.Parse(field, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The INF name of a GetSystemInfo processor architecture code.
		/// </summary>
		private static string ArchitectureName(uint code)
		{
			switch (code)
			{
				case 0: return "x86";
				case 5: return "arm";
				case 6: return "ia64";
				case 9: return "amd64";
				case 12: return "arm64";
				default: return "";
			}
		}
	}
}
