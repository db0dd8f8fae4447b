using System;


namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Summary description for NotEnoughDiskSpace
	/// </summary>
	public class NotEnoughDiskSpace : Exception
	{
		#region constructor
		/// <summary>
		///     Empty constructor
		/// </summary>
		public NotEnoughDiskSpace()
			: base()
		{
		}

		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="msg">A message describing the exception</param>
		public NotEnoughDiskSpace(string msg)
			: base(msg)
		{
		}

		/// <summary>
		///     Constroctor 
		/// </summary>
		/// <param name="msg">A message describing the exception</param>
		/// <param name="inner">A message describing the original exception that caused the NotEnoughDiskSpace</param>
		public NotEnoughDiskSpace(string msg, Exception inner)
			: base(msg, inner)
		{
		}
		#endregion
	}
}
