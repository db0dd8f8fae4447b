using System;
using System.IO;

namespace Telrevex.Util
{
	/// <summary>
	/// Disk helpers.
	/// </summary>
	public class DiskUtilities
	{
		/// <summary>
		/// The bytes free to the current user on the disk of the given drive, such as "C:"; an
		/// empty drive means the disk of the current directory.
		/// </summary>
		public static long AvailableDiskSpace(string drive)
		{
			string root = Path.GetPathRoot(Path.GetFullPath(drive.Length == 0 ? "." : drive));
			return new DriveInfo(root).AvailableFreeSpace;
		}
	}
}
