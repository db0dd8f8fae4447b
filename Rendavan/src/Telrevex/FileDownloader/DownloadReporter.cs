using System.Windows.Forms;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// It is responsible for reporting the downloaded size to the user interface
	/// </summary>
	public class DownloadReporter
	{
		protected downloadingDelegate downDelegate = null;

		public DownloadReporter()
		{}

		protected void ReturnDownloadedSize(long size)
		{
			if (downDelegate != null)
			{
				downDelegate(size);
			}
		}
	}
}
