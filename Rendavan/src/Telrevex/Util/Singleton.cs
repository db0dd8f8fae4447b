using System;
using System.IO;

namespace Telrevex.Util
{
	/// <summary>
	/// Lets only one copy of an application run on the machine: the first copy holds a lock on a
	/// file named after the application in the common application data folder until Dispose.
	/// </summary>
	public class Singleton
	{
		private static FileStream lockFile = null;

		/// <summary>
		/// True for the first running copy of the application; false while another process holds
		/// the lock.
		/// </summary>
		public static bool AmIFirst(string appName)
		{
			string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), appName + ".lock");
			FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			try
			{
				stream.Lock(0, 1);
			}
			catch (IOException)
			{
				stream.Close();
				return false;
			}
			lockFile = stream;
			return true;
		}

		/// <summary>
		/// Releases the lock this process holds, if any.
		/// </summary>
		public static void Dispose()
		{
			if (lockFile != null)
			{
				lockFile.Close();
				lockFile = null;
			}
		}
	}
}
