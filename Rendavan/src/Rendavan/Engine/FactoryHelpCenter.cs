/*
 * Builds the process that indexes a local repository for ApplicableUpdatesTask.
 */
using System;
using Rendavan.Environment;
using Telrevex.Helpcenter;

namespace Rendavan.Engine 
{
	public class FactoryHelpCenter
	{

		private const String STR_SUPPORTCENTER = "SUPPORTCENTER";
		private const String LOCAL = "LOCAL";
	    private const String SUPPORTCENTER = "SUPPORTCENTER";

		EnvironmentManager env = EnvironmentManager.Instance;


		public FactoryHelpCenter()
		{
		}

		/// <summary>
		/// Index and total are passed through unchanged, and ApplicableUpdatesTask passes 1 and 1.
		/// The delegate receives folder names while the repository is searched.
		/// </summary>
		public Process.IProcess GetHelpCenter(int index, int total, String strLocalRepository, Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate )
		{
			return new Rendavan.Engine.Process.HelpCenterIndexRepositoryProcess(index, total, strLocalRepository, sfDelegate );
		}
	}
}
