using System;


namespace Telrevex.FileDownloader
{
	/// <summary>
	///     The Certificate Validation Exception is thrown when  e invalid certificase 
	///		is found.
	/// </summary>
	public class CertificateValidationException : Exception
	{
		#region constructor
		/// <summary>
		///     Empty constructor
		/// </summary>
		public CertificateValidationException() 
			:base()
		{
		}

		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="msg">A message describing the exception</param>
		public CertificateValidationException(string msg)
			:base(msg)
		{
		}

		/// <summary>
		///     Constroctor 
		/// </summary>
		/// <param name="msg">A message describing the exception</param>
		/// <param name="inner">A message describing the original exception that caused the DownloadException</param>
		public CertificateValidationException(string msg, Exception inner)
			:base(msg,inner)
		{
		}
		#endregion
	}
}
