/*
 * Builds the process that downloads from an index repository at the given local path.
 * ApplicableUpdatesTask adds it only when the repository is not writable.
 */
using System;
using Rendavan.Environment;

namespace Rendavan.Engine 
{
	public class FactoryFileDownloader
	{

		private const String STR_SUPPORTCENTER = "SUPPORTCENTER";
		private const String LOCAL = "LOCAL";
	    private const String SUPPORTCENTER = "SUPPORTCENTER";

	    EnvironmentManager env = EnvironmentManager.Instance;
		public FactoryFileDownloader(){
		}

		public Process.IProcess GetFileDownloader(String strLocalRepository)
		{
			return new Process.IndexRepositoryDownloaderProcess(strLocalRepository);
		}
	}
}
