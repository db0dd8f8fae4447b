/*
 * Gets the processor architecture code through GetSystemInfo. SYSTEM_INFO mirrors the native
 * struct, and the union at its start overlays the 32-bit dwOemId with the 16-bit architecture and
 * reserved halves. Architecture returns the raw code, widened to uint.
 */
using System.Runtime.InteropServices;

namespace Rendavan.GenericPackageInstaller
{
	public class  SystemArchitecture
	{

		[DllImport("kernel32.dll")]
		private static extern void GetSystemInfo(ref SYSTEM_INFO pSI);

		//------------------------------------------------------------

		[StructLayout(LayoutKind.Explicit)]
		public struct _PROCESSOR_INFO_UNION
		{ 
			/// <summary>
			/// dwOemId and wProcessorArchitecture share offset 0, and wReserved sits at offset 2,
			/// so the union takes four bytes like the native one.
			/// </summary>
			[FieldOffset(0)]
			internal uint dwOemId;
			[FieldOffset(0)]
			internal ushort wProcessorArchitecture;
			[FieldOffset(2)]
			internal ushort wReserved;
		}; 
		//------------------------------------------------------------

		public struct SYSTEM_INFO
		{
			
			internal _PROCESSOR_INFO_UNION uProcessorInfo;
			public uint dwPageSize;
			/// <summary>
			/// The address and mask fields are pointer-sized, so the layout matches the native
			/// structure in a 32-bit and a 64-bit process.
			/// </summary>
			public System.IntPtr lpMinimumApplicationAddress;
			public System.IntPtr lpMaximumApplicationAddress;
			public System.UIntPtr dwActiveProcessorMask;
			public uint dwNumberOfProcessors;
			public uint dwProcessorType;
			public uint dwAllocationGranularity;
			/// <summary>
			/// Native processor level and revision are 16-bit values, so both fields are ushort to
			/// keep the struct size.
			/// </summary>
			public ushort dwProcessorLevel;
		
			public ushort dwProcessorRevision;
		};

		//------------------------------------------------------------

		public static uint Architecture()
		{
			SYSTEM_INFO lpSysInfo = new SYSTEM_INFO();
			GetSystemInfo(ref lpSysInfo);
			// The code is returned as reported, with no mapping to names.
			return lpSysInfo.uProcessorInfo.wProcessorArchitecture;
		}
	
	}
}
