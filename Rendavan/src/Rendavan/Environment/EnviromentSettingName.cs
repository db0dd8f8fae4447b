using System;

namespace Rendavan.Environment
{
	/// <summary>
	/// The names of the settings read from ThinInstaller.exe.configuration; the environment
	/// manager keys its settings by them.
	/// </summary>
	public enum EnviromentSettingName
	{
		LanguageOverride,
		LocalRepositoryBlockSize,
		AskBeforeClosing,
		DisplayLicenseNotice,
		IgnoreLocalLicense,
		IgnoreRMLicCRCSize,
		DebugEnable,
		ContentMode,
		RepositoryPath,
		LogPath
	}
}
