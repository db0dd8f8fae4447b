/*
 * Holds the outcome of an install for the results screen: the number installed, the updates that
 * failed, how many failed to download, and whether a reboot is needed. It is a plain mutable
 * holder whose setters do no checks, so a null FailedUpdates array is allowed.
 */
using Rendavan.Beans;

namespace Rendavan.Gui.Util
{
	public class ResultsInfo
	{
		private Update[] failedUpdates = null;
		private bool reboot = false;
		private int installed = 0;
		private int downloadFailed = 0; // To make difference between failed updates to install and failed to download

		/// <summary>
		/// Sets the same values as the field initializers.
		/// </summary>
		public ResultsInfo() {
			installed = 0;
			failedUpdates = null;
			downloadFailed = 0;
			reboot = false;
		}
		public ResultsInfo(int installedCount, Update[] failed, int downloadFailedCount, bool rebootNeeded) {
			installed = installedCount;
			failedUpdates = failed;
			downloadFailed = downloadFailedCount;
			reboot = rebootNeeded;
		}

		public int InstalledUpdates {
			get {return installed;}
			set {installed = value;}
		}

		public Update[] FailedUpdates {
			get {return failedUpdates;}
			set {failedUpdates = value;}
		}

		public int DownloadFailedUpdates {
			get {return downloadFailed;}
			set {downloadFailed = value;}
		}

		public bool RebootNeeded {
			get {return reboot;}
			set {reboot = value;}
		}
	}
}
