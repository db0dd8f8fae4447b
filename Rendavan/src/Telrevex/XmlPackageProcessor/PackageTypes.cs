namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// How a package is installed: a command line, a command run through the shell, or an INF
	/// file matched to the machine's Plug and Play ids.
	/// </summary>
	public enum InstallType
	{
		cmd,
		inf,
		shell
	}

	/// <summary>
	/// How the manual install command of a package is run.
	/// </summary>
	public enum ManualInstallType
	{
		cmd,
		shell
	}

	/// <summary>
	/// Which list of return codes an install states: none, the codes of success (rc) or the codes
	/// of failure (rcfailure).
	/// </summary>
	public enum ReturnCodeType
	{
		nulltype,
		rc,
		rcfailure
	}

	/// <summary>
	/// What a package needs after its install.
	/// </summary>
	public enum RebootType
	{
		Default,
		RebootRequired,
		RebootForced,
		Shutdown
	}

	/// <summary>
	/// Where the installed version of a package is read from.
	/// </summary>
	public enum DetectVersionType
	{
		File,
		Inf,
		Registry
	}

	/// <summary>
	/// The kind of a file list: All and External lists are copied whole, Readme and License lists
	/// are chosen by language.
	/// </summary>
	public enum FileListType
	{
		All,
		External,
		Readme,
		License
	}

	/// <summary>
	/// The operator of a rule node; a leaf check has None.
	/// </summary>
	public enum LogicalOperator
	{
		None,
		And,
		Or,
		Not
	}
}
