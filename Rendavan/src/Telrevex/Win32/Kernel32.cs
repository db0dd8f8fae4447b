using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Telrevex.Win32
{
	public class Kernel32
	{
		/// <summary>
		/// The fields are marshalled by hand in GetVolumeInformation, not passed as a struct, so
		/// field order does not matter.
		/// </summary>
		public struct VolumeInfomation 
		{
			public string			RootPathName;			// Lpcstr
			public StringBuilder	VolumeNameBuffer;		// Lpstr
			public UInt32			VolumeSerialNumber;//DWORD
			public UInt32			MaximumComponentLength;//DWORD
			public FileSystemFlags	FileSystemFlags;//DWORD
			public StringBuilder	FileSystemNameBuffer;//LPSTR
		}

		public enum FileSystemFlags
		{
			/// <summary>
			/// (0x00000001) The file system supports case-sensitive file names.
			/// </summary>
			CaseSensitiveSearch = 0x00000001,

			/// <summary>
			/// (0x00000002) The file system preserves the case of file names when
			/// it places a name on disk.
			/// </summary>
			CasePreservedNames = 0x00000002,

			/// <summary>
			///  (0x00000004) The file system supports Unicode in file names as they
			///  appear on disk.
			/// </summary>
			UnicodeOnDisk = 0x00000004,

			/// <summary>
			///  (0x00000008) The file system preserves and enforces access control
			///  lists (ACL).
			/// </summary>
			PersistentAcls = 0x00000008,

			/// <summary>
			///  (0x00000010) The file system supports file-based compression.
			/// </summary>
			FileCompression = 0x00000010,

			/// <summary>
			///  (0x00000020) The file system supports disk quotas.
			/// </summary>
			VolumeQuotas = 0x00000020,

			/// <summary>
			///  (0x00000040) The file system supports sparse files.
			/// </summary>
			SupportsSparseFiles = 0x00000040,

			/// <summary>
			///  (0x00000080) The file system supports re-parse points.
			/// </summary>
			SupportsReparsePoints = 0x00000080,

			/// <summary>
			///  (0x00000100) The file system supports remote storage.
			///  Returns TRUE if the file system supports the Remote Storage Service.
            ///  This service provides hierarchical storage management functionality.
			/// </summary>
			SupportsRemoteStorage = 0x00000100,

			/// <summary>
			///  (0x00008000) The specified volume is a compressed volume, for example,
			///  a DoubleSpace volume. Returns TRUE if the file system supports
			///  transparent compression of individual files.
			/// </summary>
			VolumeIsCompressed = 0x00008000,

			/// <summary>
			///  (0x00010000) The file system supports object identifiers.
			/// </summary>
			SupportsObjectIds = 0x00010000,

			/// <summary>
			///  (0x00020000) The file system supports the Encrypted File System
			///  (EFS).
			/// </summary>
			SupportsEncryption = 0x00020000,

			/// <summary>
			///  (0x00040000) The specified volume supports named streams.
			/// </summary>
			NamedStreams = 0x00040000,

			/// <summary>
			///  (0x00080000) The specified volume is read-only.
			///  Returns TRUE if the specified volume is read-only (write operations
			///  failed).
			/// </summary>
			ReadOnlyVolume = 0x00080000,

			/// <summary>
			///  (0x00100000) The specified volume supports a single sequential write.
			///  Returns TRUE if the specified volume is WORM (Write Once, Read Multiple
			///  access media).
			/// </summary>
			SequentialWriteOnce = 0x00100000,

			/// <summary>
			///  (0x00200000) The specified volume supports transactions.
			/// </summary>
			SupportsTransactions = 0x00200000,
			/// <summary>
			/// Values from the Win32 FILE_* file system flags.
			/// </summary>
			SupportsHardLinks = 0x00400000,
			SupportsExtendedAttributes = 0x00800000,
			SupportsOpenByFileId = 0x01000000,
			SupportsUsnJournal = 0x02000000,
		}

		
		/// <summary>
		/// Retrieves information about the file system and volume associated with the given root directory.
		/// </summary>
		/// <param name="lpRootPathName">
		/// Pointer to a null-terminated string that specifies the root directory of the volume 
		/// to return information about. A trailing backslash is required. If this parameter is NULL, 
		/// the function uses the root of the current directory.
		/// </param>
		/// <returns>true if the information was retrieved</returns>
		[DllImport("Kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern bool GetVolumeInformation(
			string lpRootPathName,
			StringBuilder lpVolumeNameBuffer,
			int nVolumeNameSize,
			out UInt32 lpVolumeSerialNumber,
			out UInt32 lpMaximumComponentLength,
			out FileSystemFlags lpFileSystemFlags,
			StringBuilder lpFileSystemNameBuffer,
			int nFileSystemNameSize);

		public static bool GetVolumeInformation(ref VolumeInfomation volume)
		{
			// 261 is MAX_PATH + 1, and Capacity is passed as the buffer size in characters.
			volume.VolumeNameBuffer = new StringBuilder(261);
			volume.FileSystemNameBuffer = new StringBuilder(261);
			// Only RootPathName must be set by the caller; the buffers are replaced with new ones
			// every time.
			return GetVolumeInformation(
				volume.RootPathName,
				volume.VolumeNameBuffer,
				volume.VolumeNameBuffer.Capacity,
				out volume.VolumeSerialNumber,
				out volume.MaximumComponentLength,
				out volume.FileSystemFlags,
				volume.FileSystemNameBuffer,
				volume.FileSystemNameBuffer.Capacity );
		}

		/// <summary>
		/// The order matches the Win32 DRIVE_* values, 0 through 6.
		/// </summary>
		public enum DriveTypes
		{
			Unknown = 0,
			NoRootDir,
			Removable,
			Fixed,
			Remote,
			Cdrom,
			Ramdisk,
		}

		[DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
		public static extern DriveTypes GetDriveTypeW(string lpRootPathName);

		/// <summary>
		/// Only fixed drives count as writable; removable, remote, RAM and unknown drives return
		/// false.
		/// </summary>
		public static bool IsWritableUnsafe(DriveTypes type)
		{
			return ( type == DriveTypes.Fixed );
		}

		public static bool IsWritableUnsafe(string rootPathName)
		{
			// GetDriveTypeW expects a root path with a trailing backslash, such as "C:\".
			return IsWritableUnsafe(GetDriveTypeW(rootPathName));
		}
	}
}
