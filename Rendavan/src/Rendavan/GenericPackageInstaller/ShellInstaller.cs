using Rendavan.Beans;
using Rendavan.Engine;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Installs a package of install type shell: as CmdInstaller, with the install command run
	/// through the shell.
	/// </summary>
	public class ShellInstaller : CmdInstaller
	{
		public ShellInstaller(Update update) : base(update)
		{
		}

		protected override int Execute(string directory)
		{
			return WindowsServiceInstaller.ExecuteShell(directory, cmd, args);
		}
	}
}
