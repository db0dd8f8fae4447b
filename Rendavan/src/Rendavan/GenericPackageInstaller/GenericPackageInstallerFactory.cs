using Rendavan.Beans;
using System;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Factory to get an installer, with this it not matter the installation type
	/// cmd, inf, etc.
	/// </summary>
	public class GenericPackageInstallerFactory
	{
		/// <summary>
		/// return a CmdInstaller, ShellInstaller or InfInstaller
		/// </summary>
		public static GenericPackageInstaller GetInstaller(Update update)
		{
			// Chooses the installer from the package's install type. Types other than cmd, shell
			// and inf throw.
			InstallType type = update.Package.Install.Type;
			switch (type)
			{
				case InstallType.cmd:
					return new CmdInstaller(update);
				case InstallType.shell:
					return new ShellInstaller(update);
				case InstallType.inf:
					return new InfInstaller(update);
				default:
					throw new Exception(string.Format("Intallation {0} type is not supported",type));
			}
		}

		/// <summary>
		/// return an ManualInstaller
		/// </summary>
		public static GenericPackageInstaller GetManualInstaller(Update update)
		{
			return new ManualInstaller(update);
		}

	}
}
