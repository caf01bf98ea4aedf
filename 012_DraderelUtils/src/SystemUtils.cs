using System;

namespace Draderel.Utils
{
	public class SystemUtils
	{
		/// <summary>
		/// Share of total memory counted as held back; 1 - RESERVED leaves 0.25.
		/// </summary>
		const float RESERVED = 0.75f;
		private static readonly Microsoft.VisualBasic.Devices.ComputerInfo info = new Microsoft.VisualBasic.Devices.ComputerInfo();

		/// <summary>
		/// Memory that is available in the system
		/// </summary>
		public static int AvailableMemory
		{
			get
			{
				// 1048576 bytes = 1024 × 1024, so the value is in whole MiB.
				return (int) (info.AvailablePhysicalMemory / 1048576);
			}
		}

		/// <summary>
		/// Total memory in the system
		/// </summary>
		public static int TotalMemory
		{
			get
			{
				return (int) (info.TotalPhysicalMemory / 1048576);
			}
		}

		/// <summary>
		/// Percentual reserved memory based on total
		/// </summary>
		public static int LeftMemory
		{
			get
			{
				// Example: 16384 MiB total and 8000 available give 8000 - 4096 = 3904. The result
				// goes negative when less than a quarter of memory is available.
				return (int)(AvailableMemory - (TotalMemory * (1 - RESERVED)));
			}
		}
	}
}
