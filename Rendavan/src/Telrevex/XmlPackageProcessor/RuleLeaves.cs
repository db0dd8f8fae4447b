using System;
using System.Xml.Serialization;

namespace Telrevex.XmlPackageProcessor
{
	// The leaf checks of a rule tree, one per check of Rendavan.Gur.EgatherDetectionMethods
	// (Eval<Name>) and NoEgatherDetectionMethods (eval<Name>), holding the values the check takes.
	// Single values are attributes; lists are repeated child elements.

	/// <summary>EvalAddRemovePrograms: an installed product code.</summary>
	[Serializable]
	public class AddRemovePrograms : RuleElement
	{
		[XmlElement] public string[] ProductID;
	}

	/// <summary>EvalBiosByLevel.</summary>
	[Serializable]
	public class BiosByLevel : RuleElement
	{
		[XmlElement] public string[] Level;
	}

	/// <summary>EvalBiosByVersion.</summary>
	[Serializable]
	public class BiosByVersion : RuleElement
	{
		[XmlElement] public string[] Version;
	}

	/// <summary>EvalBiosDate: dates as yyyy-MM-dd.</summary>
	[Serializable]
	public class BiosDate : RuleElement
	{
		[XmlElement] public string[] Date;
	}

	/// <summary>EvalCPU.</summary>
	[Serializable]
	public class CPU : RuleElement
	{
		[XmlElement] public string[] AddressWidth;
	}

	/// <summary>EvalDriverByServiceNameByVersion; Date may be left out.</summary>
	[Serializable]
	public class DriverByServiceNameByVersion : RuleElement
	{
		[XmlAttribute] public string ServiceName;
		[XmlAttribute] public string Version;
		[XmlAttribute] public string Date;
	}

	/// <summary>EvalDriverByServiceNameByLevel; Date may be left out.</summary>
	[Serializable]
	public class DriverByServiceNameByLevel : RuleElement
	{
		[XmlAttribute] public string ServiceName;
		[XmlAttribute] public string Level;
		[XmlAttribute] public string Date;
	}

	/// <summary>EvalDriverByFileByVersion; Date may be left out.</summary>
	[Serializable]
	public class DriverByFileByVersion : RuleElement
	{
		[XmlAttribute] public string File;
		[XmlAttribute] public string Version;
		[XmlAttribute] public string Date;
	}

	/// <summary>EvalDriverByFileByLevel; Date may be left out.</summary>
	[Serializable]
	public class DriverByFileByLevel : RuleElement
	{
		[XmlAttribute] public string File;
		[XmlAttribute] public string Level;
		[XmlAttribute] public string Date;
	}

	/// <summary>EvalEmbeddedControllerVersionByVersion.</summary>
	[Serializable]
	public class EmbeddedControllerVersionByVersion : RuleElement
	{
		[XmlElement] public string[] Version;
	}

	/// <summary>EvalEmbeddedControllerVersionByLevel.</summary>
	[Serializable]
	public class EmbeddedControllerVersionByLevel : RuleElement
	{
		[XmlElement] public string[] Level;
	}

	/// <summary>EvalHDDByVersion: the firmware version of the disk Model.</summary>
	[Serializable]
	public class HDDByVersion : RuleElement
	{
		[XmlAttribute] public string Model;
		[XmlAttribute] public string Version;
	}

	/// <summary>EvalHDDByLevel: the firmware level of the disk Model.</summary>
	[Serializable]
	public class HDDByLevel : RuleElement
	{
		[XmlAttribute] public string Model;
		[XmlAttribute] public string Level;
	}

	/// <summary>EvalOs: operating system codes such as WIN7-PRO.</summary>
	[Serializable]
	public class Os : RuleElement
	{
		[XmlElement] public string[] Code;
	}

	/// <summary>EvalOsLangs: language pack codes such as EN.</summary>
	[Serializable]
	public class OsLangs : RuleElement
	{
		[XmlElement] public string[] Lang;
	}

	/// <summary>EvalOsNLangs: NativeLanguage names.</summary>
	[Serializable]
	public class OsNLangs : RuleElement
	{
		[XmlElement] public string[] NLang;
	}

	/// <summary>EvalPnPID: the start of a hardware or compatible id.</summary>
	[Serializable]
	public class PnPID : RuleElement
	{
		[XmlElement] public string[] Id;
	}

	/// <summary>EvalSupportedSystems: machine type models.</summary>
	[Serializable]
	public class SupportedSystems : RuleElement
	{
		[XmlElement] public string[] Mtm;
	}

	/// <summary>EvalSystemVendor.</summary>
	[Serializable]
	public class SystemVendor : RuleElement
	{
		[XmlElement] public string[] Vendor;
	}

	/// <summary>evalExternalDetection: a command line and its accepted return codes, comma-separated.</summary>
	[Serializable]
	public class ExternalDetection : RuleElement
	{
		[XmlAttribute] public string ExeFile;
		[XmlAttribute] public string ExpectedReturnCode;
	}

	/// <summary>
	/// evalFileDate: Operator GT, LT or EQ with one date (yyyy-mm-dd) and one time zone, BT with two
	/// of each.
	/// </summary>
	[Serializable]
	public class FileDate : RuleElement
	{
		[XmlAttribute] public string FilePath;
		[XmlAttribute] public string Operator;
		[XmlElement] public string[] Date;
		[XmlElement] public int[] TimeZone;
	}

	/// <summary>evalFileVersionByVersion.</summary>
	[Serializable]
	public class FileVersionByVersion : RuleElement
	{
		[XmlAttribute] public string File;
		[XmlAttribute] public string Version;
	}

	/// <summary>evalFileVersionByLevel.</summary>
	[Serializable]
	public class FileVersionByLevel : RuleElement
	{
		[XmlAttribute] public string File;
		[XmlAttribute] public string Level;
	}

	/// <summary>evalFileExists.</summary>
	[Serializable]
	public class FileExists : RuleElement
	{
		[XmlElement] public string[] File;
	}

	/// <summary>evalCoreqByVersion: a package Name among the candidates, with its version.</summary>
	[Serializable]
	public class CoreqByVersion : RuleElement
	{
		[XmlAttribute] public string Name;
		[XmlAttribute] public string Version;
	}

	/// <summary>evalCoreqByLevel: a package Name among the candidates, with its level.</summary>
	[Serializable]
	public class CoreqByLevel : RuleElement
	{
		[XmlAttribute] public string Name;
		[XmlAttribute] public string Level;
	}

	/// <summary>evalFreeSpace: Operator GT, LT or EQ; Space such as 500MB or 2GB.</summary>
	[Serializable]
	public class FreeSpace : RuleElement
	{
		[XmlAttribute] public string Operator;
		[XmlAttribute] public string Space;
	}

	/// <summary>evalMemDetect: Operator GT, LT or EQ; MemorySize such as 512MB or 2GB.</summary>
	[Serializable]
	public class MemDetect : RuleElement
	{
		[XmlAttribute] public string Operator;
		[XmlAttribute] public string MemorySize;
	}

	/// <summary>evalIoctl.</summary>
	[Serializable]
	public class Ioctl : RuleElement
	{
		[XmlElement] public DeviceQuery[] DeviceQuery;
	}

	/// <summary>
	/// One device probe of an Ioctl check.
	/// </summary>
	[Serializable]
	public class DeviceQuery
	{
		[XmlAttribute] public string deviceType;
		[XmlAttribute] public string index;
		[XmlAttribute] public string mask;
	}

	/// <summary>evalOpticalDrive: drive types such as CD-ROM or DVD-RAM, and device names.</summary>
	[Serializable]
	public class OpticalDrive : RuleElement
	{
		[XmlElement] public string[] Type;
		[XmlElement] public string[] DeviceName;
	}

	/// <summary>A registry key that must exist.</summary>
	[Serializable]
	public class RegistryKey : RuleElement
	{
		[XmlAttribute] public string Key;
	}

	/// <summary>A registry value of a key, with the data it must hold.</summary>
	[Serializable]
	public class RegistryKeyValue : RuleElement
	{
		[XmlAttribute] public string Key;
		[XmlAttribute] public string ValueName;
		[XmlAttribute] public string Value;
	}
}
