/*
 * Wraps Windows CE coredll calls for managed code: reading free physical memory, scheduling an
 * application launch at a given time, powering off, resetting the idle timer and reading the
 * device ID. Each public static method fills a native structure or buffer, calls the matching
 * import and converts the result. GetDeviceID asks the kernel for a buffer, then uses offsets
 * stored near its start to format a preset ID part and a hex dump of the platform ID part.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace gps {
class PInvoke
{
	[DllImport("coredll.dll")]
	static extern void GlobalMemoryStatus(ref MEMORY_STATUS lpBuffer);
		
	[DllImport("coredll.dll")]
	static extern bool CeRunAppAtTime(String appname, ref SYSTEMTIME st);

	[DllImport("coredll.dll")]
	static extern void GwesPowerOffSystem();

	[DllImport("coredll.dll")]
	static extern void SystemIdleTimerReset();

	[DllImport("coredll.dll")]
 	static extern bool KernelIoControl(int IoControlCode,
 										IntPtr InputBuffer,
 										int InputBufferSize,
 										byte[] OutputBuffer,
 										int OutputBufferSize, 
 										ref int BytesReturned);
	
	
	public static uint GetAvailablePhysicalMemory()
	{
		MEMORY_STATUS status = new MEMORY_STATUS();
		// The struct holds eight 4-byte uint fields, so its size is 32 bytes.
		status.dwLength = 32;
		GlobalMemoryStatus(ref status);
		return status.dwAvailPhys;
	}
	
	public static bool RunAppAtTime(String appname, DateTime time)
	{
		
		// wDayOfWeek and wMilliseconds stay zero, so the launch time has whole-second precision.
		SYSTEMTIME st = new SYSTEMTIME();
		st.wYear = (short) time.Year;
		st.wMonth = (short) time.Month;
		st.wDay = (short) time.Day;
		st.wHour = (short) time.Hour;
		st.wMinute = (short) time.Minute;
		st.wSecond = (short) time.Second;
		
		if (CeRunAppAtTime(appname, ref st)){
			return true;
		}
		return false;
	}
	
	public static void PowerOffSystem()
	{
		GwesPowerOffSystem();
	}
	
	public static void IdleTimerReset()
	{
		SystemIdleTimerReset();
	}
	
	static int FILE_DEVICE_HAL = 0x101;
	static int FILE_ANY_ACCESS = 0;
	static int METHOD_BUFFERED = 0;
	/// <summary>
	/// With zero access and method bits this gives (0x101 &lt;&lt; 16) | (21 &lt;&lt; 2) =
	/// 0x01010054.
	/// </summary>
	static int IOCTL_HAL_GET_DEVICEID = (FILE_DEVICE_HAL <<  16)
											| (FILE_ANY_ACCESS << 14)
											| (METHOD_BUFFERED <<  0)
											| (21 << 2);

	public static string GetDeviceID()
	{
		// Offset and size definitions from http://msdn.microsoft.com/en-us/library/ms894695.aspx
		const int idOffset = 4;
		// These are byte positions of header fields: the preset ID offset is read at 4, the
		// platform ID offset at 12 and the platform ID size at 16.
		const int presetIDOffset = idOffset;
		const int platformIDOffset = presetIDOffset + 8;
		const int platformIDOffsetSize = platformIDOffset + 4;
		const int totalMemRequired = 256;

		// Get the device id buffer
		byte[] outBuf = new byte[totalMemRequired];
		int outBufSize = outBuf.Length;
		int bytesReturned = 0;
		
		bool retVal = KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, 
		                              outBuf, outBufSize, ref bytesReturned);
		// bytesReturned is not checked; success of the call alone decides whether parsing
		// proceeds.
		if (retVal == false) return null;

		// Use the start of the buffers to get the offsets.
		int presetIDOff = BitConverter.ToInt32(outBuf, presetIDOffset);
		int platformIDOff = BitConverter.ToInt32(outBuf, platformIDOffset);
		int platformIDSz = BitConverter.ToInt32(outBuf, platformIDOffsetSize);

		// The preset part is one 32-bit and three 16-bit values at presetIDOff, written as 8-4-4-4
		// hex digits plus a trailing dash.
		StringBuilder sb = new StringBuilder();

		// Structure is not byte tight.  Copy fields into string 
		sb.Append(String.Format("{0:X8}-{1:X4}-{2:X4}-{3:X4}-",
		 	BitConverter.ToInt32(outBuf, presetIDOff),
		 	BitConverter.ToInt16(outBuf, presetIDOff+4),
		 	BitConverter.ToInt16(outBuf, presetIDOff+6),
			BitConverter.ToInt16(outBuf, presetIDOff+8)));

		// Display the proprietary ID.
		for(int i = platformIDOff; i < (platformIDOff + platformIDSz); i++) 
		{
			// Each byte becomes two uppercase hex digits, so bytes 0x0A and 0xFF append "0AFF".
			sb.Append(String.Format("{0:X2}", outBuf[i]));	
		}

		return sb.ToString();
	}	

	/// <summary>
	/// Fields follow the native layout that GlobalMemoryStatus fills in; only dwAvailPhys is read.
	/// </summary>
	private struct MEMORY_STATUS
	{
		public uint dwLength;
          public uint dwMemoryLoad;
          public uint dwTotalPhys;
          public uint dwAvailPhys;
          public uint dwTotalPageFile;
          public uint dwAvailPageFile;
          public uint dwTotalVirtual;
          public uint dwAvailVirtual;
	};
	
	/// <summary>
	/// Eight 16-bit fields in native order, since CeRunAppAtTime reads this struct by reference.
	/// </summary>
	private struct SYSTEMTIME
	{
		public Int16 wYear;
          public Int16 wMonth;
          public Int16 wDayOfWeek;
          public Int16 wDay;
          public Int16 wHour;
          public Int16 wMinute;
          public Int16 wSecond;
          public Int16 wMilliseconds;
	};
}
}
