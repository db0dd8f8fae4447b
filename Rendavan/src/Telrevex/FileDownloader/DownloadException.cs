using System;


namespace Telrevex.FileDownloader
{
	/// <summary>
	/// General exception that is thrown when an uptedRrtriever exception has occurred
	/// </summary>
    public class DownloadException : Exception
	{
		#region constructor
		/// <summary>
		///     Constructor for DownloadException
		/// </summary>
        public DownloadException()
			: base()
		{
		}

		/// <summary>
		///     Constructor for DownloadException
		/// </summary>
		/// <param name="msg">A message describing the exception</param>
        public DownloadException(string msg)
			: base(msg)
		{
		}

		/// <summary>
		///     Constroctor for DownloadException
		/// </summary>
		/// <param name="msg">A message describing the exception</param>
		/// <param name="inner">A message describing the original exception that caused the DownloadException</param>
        public DownloadException(string msg, Exception inner)
			: base(msg, inner)
		{
		}
		#endregion

	}
}
