using System;
using System.IO;

namespace Telrevex.Util
{
	/// <summary>
	/// Folder helpers.
	/// </summary>
	public class FileSystemUtilities
	{
		/// <summary>
		/// Creates the folder, with its parents, when it does not exist.
		/// </summary>
		public static void CreateFolder(DirectoryInfo folder)
		{
			if (!folder.Exists)
				folder.Create();
		}
	}
}
