using System;
using System.Xml.Serialization;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// One package descriptor: the root element Package of the descriptor file. Serializable,
	/// because updates.ser stores it inside each Update.
	/// </summary>
	[Serializable]
	[XmlRoot("Package")]
	public class PackageElement
	{
		[XmlAttribute] public string Id;
		[XmlAttribute] public string Name;
		[XmlAttribute] public string Version;
		/// <summary>
		/// "200" or "229" (2.29 schema), "230" or "230X".
		/// </summary>
		[XmlAttribute] public string PCDDescriptorVersion;
		[XmlAttribute] public bool Hide;
		/// <summary>
		/// Not in the descriptor: set by the descriptor loader, true for 2.29 descriptors.
		/// </summary>
		[XmlIgnore] public bool compatiblePackage;

		public TitleElement Title;
		public DescriptionElement Url;
		public DescriptionElement Summary;
		public SeverityElement Severity;
		public SeverityOverrideElement SeverityOverride;
		public DetectInstallElement DetectInstall;
		public DependenciesElement Dependencies;
		public DetectVersionElement DetectVersion;
		public DiskSpaceNeededElement DiskSpaceNeeded;
		public FilesElement Files;
		public ExtrasImagesElement ExtrasImages;
		public InstallElement Install;
		public ManualInstallElement ManualInstall;
		public ExtractCommandElement ExtractCommand;
		public RebootElement Reboot;
	}

	/// <summary>
	/// The package title in each language.
	/// </summary>
	[Serializable]
	public class TitleElement
	{
		[XmlAttribute] public Language Default;
		[XmlElement("Desc")] public TitleDescElement[] Descs;
	}

	[Serializable]
	public class TitleDescElement
	{
		[XmlAttribute] public Language Id;
		[XmlText] public string Value;
	}

	/// <summary>
	/// A text in each language: the package URL or summary.
	/// </summary>
	[Serializable]
	public class DescriptionElement
	{
		[XmlAttribute] public Language Default;
		[XmlElement("Desc")] public DescElement[] Descs;
	}

	[Serializable]
	public class DescElement
	{
		[XmlAttribute] public Language Id;
		[XmlText] public string Desc;
	}

	/// <summary>
	/// Type is a SeverityConstants.Type value: 1 critical, 2 recommended, 3 optional.
	/// </summary>
	[Serializable]
	public class SeverityElement
	{
		[XmlAttribute] public int Type;
		[XmlAttribute] public string SeverityOverridecomment;
	}

	[Serializable]
	public class DiskSpaceNeededElement
	{
		[XmlAttribute] public long Space;
	}

	[Serializable]
	public class ExtractCommandElement
	{
		[XmlText] public string Command;
	}

	[Serializable]
	public class RebootElement
	{
		[XmlAttribute] public RebootType Type;
	}

	/// <summary>
	/// How the installed version of the package is read; the entries of the list that matches
	/// Type are tried in order, and a found version is written back into the entry.
	/// </summary>
	[Serializable]
	public class DetectVersionElement
	{
		[XmlAttribute] public DetectVersionType Type;
		[XmlElement] public DetectFileVersion[] DetectFileVersion;
		[XmlElement] public DetectInfVersion[] DetectInfVersion;
		[XmlElement] public DetectRegistryVersion[] DetectRegistryVersion;
	}

	[Serializable]
	public class DetectFileVersion
	{
		[XmlAttribute] public string FilePath;
		[XmlAttribute] public string Version;
	}

	[Serializable]
	public class DetectInfVersion
	{
		[XmlAttribute] public string PnPID;
		[XmlAttribute] public string Version;
	}

	[Serializable]
	public class DetectRegistryVersion
	{
		[XmlAttribute] public string Key;
		[XmlAttribute] public string ValueName;
		[XmlAttribute] public string Version;
	}

	/// <summary>
	/// The install: a command line per language, or for Type inf an INF file per language.
	/// RC or RCfailure holds the comma-separated return codes that ReturnType names.
	/// </summary>
	[Serializable]
	public class InstallElement
	{
		[XmlAttribute] public InstallType Type;
		[XmlAttribute] public ReturnCodeType ReturnType;
		[XmlAttribute] public string RC;
		[XmlAttribute] public string RCfailure;
		[XmlAttribute] public Language Default;
		[XmlElement] public CmdlineElement[] Cmdline;
		[XmlElement] public INFCmdElement[] INFCmd;
	}

	[Serializable]
	public class ManualInstallElement
	{
		[XmlAttribute] public ManualInstallType Type;
		[XmlAttribute] public Language Default;
		[XmlElement] public CmdlineElement[] Cmdline;
	}

	[Serializable]
	public class CmdlineElement
	{
		[XmlAttribute] public Language Id;
		[XmlAttribute] public bool UserContext;
		[XmlText] public string Commad;
	}

	/// <summary>
	/// An INF file with the manufacturer and device descriptions to install from it.
	/// </summary>
	[Serializable]
	public class INFCmdElement
	{
		[XmlAttribute] public Language Id;
		[XmlAttribute] public string INFfile;
		[XmlAttribute] public string MFG;
		[XmlElement] public string[] DeviceDesc;
	}
}
