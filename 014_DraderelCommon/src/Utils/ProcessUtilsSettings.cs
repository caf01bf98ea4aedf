/*
 * Holds process-wide CPU, RAM and thread-count tuning values as public static fields, plus the
 * last CPU and free-RAM readings that ProcessWMI caches here. Each live value starts equal to its
 * ...Default constant and can be changed by any caller. CheckAndThrottleCPU turns
 * CpuThrottleWaitTime into a sleep on the calling thread.
 */
using System;
using System.Collections.Generic;

namespace Draderel.Common.Utils
{
    public static class ProcessUtilsSettings
    {
        /// <summary>
        /// Blocks the caller for CpuThrottleWaitTime milliseconds when it is positive; zero or
        /// negative returns at once. The field is volatile, so a value set on another thread is
        /// seen here without locking.
        /// </summary>
        public static void CheckAndThrottleCPU()
        {
            if (CpuThrottleWaitTime > 0)
            {
                System.Threading.Thread.Sleep(CpuThrottleWaitTime);
            }
        }

		public static float MaxCpuUsagePercentAllowed = 70;
        public static int MaxCpuUsagePercentAllowedMinPossible = 40;
        public static int MaxCpuUsagePercentAllowedMaxPossible = 90;
        public const float MaxCpuUsagePercentAllowedDefault = 70;

        public static Single MaxCpuUsagePercentAllowedDecreaseThreads = 90;
        public static int MaxCpuUsagePercentAllowedDecreaseThreadsMinPossible = 70;
        public static int MaxCpuUsagePercentAllowedDecreaseThreadsMaxPossible = 95;
        public const float MaxCpuUsagePercentAllowedDecreaseThreadsDefault = 90;

        public static Single MinRamUsagePercentShould = 60;
        public static int MinRamUsagePercentShouldMinPossible = 20;
        public const float MinRamUsagePercentShouldDefault = 60;

        public static Single MaxRamUsagePercentAllowed = 70;
        public static int MaxRamUsagePercentAllowedMaxPossible = 90;
        public static int DistanceMinMaxRamUsageMinPossible = 5;
        public static int DistanceMinMaxRamUsageMaxPossible = 30;
        public const float MaxRamUsagePercentAllowedDefault = 70;

        public static Single ShutdownRamUsagePercent = 90;
        public static int ShutdownRamUsagePercentMinPossible = 70;
        public static int ShutdownRamUsagePercentMaxPossible = 95;
        public const float ShutdownRamUsagePercentDefault = 90;

        public static Single ShutdownRamUsageAbsolut = 500;
        public static int ShutdownRamUsageAbsolutMinPossible = 300;
        public const float ShutdownRamUsageAbsolutDefault = 500;

        public static Int32 IncreaseThreadCountRequestLimit = 6;
        public const int IncreaseThreadCountRequestLimitDefault = 6;
        public const int IncreaseThreadCountRequestLimitMaximumAllowed = 20;
        public static Int32 IncreaseUploadThreadCountRequestLimit = 6;
        public const int IncreaseUploadThreadCountRequestLimitDefault = 6;
        public const int IncreaseUploadThreadCountRequestLimitMaximumAllowed = 20;
        public static ThrottleType ThrottleAction = ThrottleType.Nothing;
        public const Int32 CheckProcessIntervallInSecondsDefault = 15;
        public const Int32 CheckProcessIntervallInSecondsMaximumAllowed = 90;
        /// <summary>
        /// Holds the last CPU percentage read by ProcessWMI.CpuUsage; 10 is returned until a first
        /// reading succeeds.
        /// </summary>
        public static float cpuUsage = 10;
        public static volatile Dictionary<String, DateTime> instanceShutdowns = new Dictionary<String, DateTime>();
        /// <summary>
        /// Holds the free memory in megabytes written by ProcessWMI.RamFreeMB; 512 is returned
        /// until a first reading succeeds.
        /// </summary>
        public static long ramUsage = 512;

        public static volatile int CpuThrottleWaitTime = 0;

		public static Single CpuOnCoreShutdown = -1;
		public static Single RamOnCoreShutdown = -1;

        /// <summary>
        /// ThreadCount and UploadThreadCount start at 8 and 3 and, unlike the constants, can be
        /// changed at run time.
        /// </summary>
        public const int DefaultThreadCount = 8;
        public static int ThreadCount = DefaultThreadCount;
        public const int DefaultUploadThreadCount = 3;
        public static int UploadThreadCount = DefaultUploadThreadCount;
    }
}
