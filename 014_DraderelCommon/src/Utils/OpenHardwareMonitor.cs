/*
 * Reads hardware sensors through the OpenHardwareMonitor library and exposes per-sensor readings
 * and their means for CPU, RAM, hard disk and mainboard temperatures and for CPU and RAM load.
 * Every public property goes through GetValues. GetValues lazily opens one shared Computer,
 * refreshes the hardware of the requested type and collects its positive named readings of the
 * requested sensor type. Results are cached per hardware/sensor pair for one second, in two
 * dictionaries guarded by valueLocker. GetAverageValues reduces such a dictionary to one mean,
 * where 0 means no usable reading.
 */
using OpenHardwareMonitor.Hardware;
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Utils;

namespace Draderel.Common.Utils
{
    /// <summary>
    /// Implementation mit OpenHardwareMonitor
    /// </summary>
    public static class OpenHardwareMonitor
    {
        /// <summary>
        /// Time of the last stored read for each hardware/sensor pair; it is written together with
        /// typeLastCheckResults and only under valueLocker.
        /// </summary>
        private static Dictionary<HardwareSensor, DateTime> typeLastCheck = new Dictionary<HardwareSensor, DateTime>();

        /// <summary>
        /// Cached readings keyed by sensor name for each pair. The stored dictionary is handed out
        /// directly, so callers share the same instance until the next refresh.
        /// </summary>
        private static Dictionary<HardwareSensor, Dictionary<string, float?>> typeLastCheckResults = new Dictionary<HardwareSensor, Dictionary<string, float?>>();


        private static readonly object computerLocker = new object();

        private static readonly object valueLocker = new object();

        private static Computer computerInternal { get; set; }

        private static Computer computer
        {
            get
            {
                lock (computerLocker)
                {
                    if (computerInternal == null)
                    {
                        // Any exception is swallowed; if the constructor itself throws, the field
                        // stays null and the next access tries again.
                        try
                        {
                            // http://www.codeproject.com/Articles/26610/How-to-use-WMI-with-C
                            computerInternal = new Computer();
                            if (computerInternal != null)
                            {
                                computerInternal.Open();
                                computerInternal.CPUEnabled = true;
                                computerInternal.HDDEnabled = true;
                                computerInternal.MainboardEnabled = true;
                                computerInternal.RAMEnabled = true;
                            }
                        }
                        catch { }
                    }

                    return computerInternal;
                }
            }
        }

        /// <summary>
        /// Returns readings of one sensor type from the first hardware of the given type that has
        /// any sensors, including its sub-hardware, or null when nothing matches. The whole read
        /// runs under valueLocker, so concurrent callers wait for each other.
        /// </summary>
        private static Dictionary<string, float?> GetValues(HardwareType hardwarType, SensorType sensorType)
        {
            lock (valueLocker)
            {
                // A new key is built on every call, so the cache only hits if HardwareSensor
                // instances with the same pair compare equal.
                HardwareSensor currentHardwareSensor = new HardwareSensor(hardwarType, sensorType);

                if (typeLastCheck.ContainsKey(currentHardwareSensor) && typeLastCheckResults.ContainsKey(currentHardwareSensor))
                {
                    // One-second window: a read stored at 12:00:00.300 is reused by a call at
                    // 12:00:01.100, because the stored time is later than 12:00:00.100.
                    if (typeLastCheck[currentHardwareSensor] > DateTime.Now.AddSeconds(-1))
                    {
                        // no need to do it resource wasting all over again
                        return typeLastCheckResults[currentHardwareSensor];
                    }
                }

                var hardwares = computer?.Hardware;
                if (hardwares?.Length > 0)
                {
                    foreach (var hardware in hardwares)
                    {
                        if (hardware.HardwareType == hardwarType)
                        {
                            // Update refreshes the sensor values before they are read;
                            // sub-hardware is refreshed separately so that its sensors are current
                            // too.
                            hardware.Update();
                            var subHardwares = hardware.SubHardware ?? new IHardware[0];
                            foreach (var subHardware in subHardwares)
                            {
                                subHardware?.Update();
                            }

                            // Merges the hardware's own sensors with those of non-null
                            // sub-hardware, treating null sensor arrays as empty.
                            var sensors = (hardware.Sensors ?? new ISensor[0])
                                .Concat(subHardwares.Where(s => s != null).SelectMany(s => s.Sensors ?? new ISensor[0]))
                                .ToArray();

                            // A matching hardware without sensors is skipped and the loop moves
                            // on. The first one with sensors ends the search, so further hardware
                            // of the same type is never read.
                            if (sensors.Length > 0)
                            {
                                Dictionary<string, float?> results = new Dictionary<string, float?>();

                                // If reading a sensor throws, the names gathered so far are still
                                // cached and returned.
                                try
                                {
                                    foreach (var sensor in sensors)
                                    {
                                        // Only named sensors of the requested type count, and
                                        // readings of zero or below are dropped; when two sensors
                                        // share a name, the first one wins.
                                        if (sensor != null && sensor.SensorType == sensorType && sensor.Name.HasContent())
                                        {
                                            if (sensor.Value != null && sensor.Value > 0)
                                            {
                                                if (!results.ContainsKey(sensor.Name))
                                                {
                                                    results.Add(sensor.Name, sensor.Value);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch { }

                                // Only this path stores anything; the null result at the end is
                                // not cached, so a failed read is retried on the next call.
                                typeLastCheckResults[currentHardwareSensor] = results;
                                typeLastCheck[currentHardwareSensor] = DateTime.Now;

                                return results;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Mean of the positive readings, or 0 when GetValues returns null or no reading is
        /// positive; for 40, 50 and 60 the sum 150 is divided by 3 to give 50.
        /// </summary>
        private static float GetAverageValues(HardwareType hardwarType, SensorType sensorType)
        {
            var values = GetValues(hardwarType, sensorType);
            if (values != null)
            {
                float result = 0;
                int counter = 0;
                foreach (var value in values)
                {
                    if (value.Value != null && value.Value > 0)
                    {
                        counter++;
                        result += value.Value ?? 0;
                    }
                }

                // With a single reading the sum already equals it, so division only matters from
                // two readings on.
                if (counter > 1)
                {
                    // for different drives and samples from the same source, meaned should be enough and save the appeal of bigger/smaller in differents
                    result = result / counter;
                }

                return result;
            }

            return 0;
        }

        /// <summary>
        /// Gets the last temperature from the cpu
        /// </summary>
        public static Dictionary<string, float?> CpuTemps
        {
            get
            {
                return GetValues(HardwareType.CPU, SensorType.Temperature);
            }
        }

        public static float CpuAverageTemp
        {
            get
            { 
                return GetAverageValues(HardwareType.CPU, SensorType.Temperature);
            }
        }

        /// <summary>
        /// Gets the last temperature from the RAM
        /// </summary>
        public static Dictionary<string, float?> RamTemps
        {
            get
            {
                return GetValues(HardwareType.RAM, SensorType.Temperature);
            }
        }

        public static float RamAverageTemp
        {
            get
            {
                return GetAverageValues(HardwareType.RAM, SensorType.Temperature);
            }
        }

        /// <summary>
        /// Gets the last temperature from the HDD
        /// </summary>
        public static Dictionary<string, float?> HddTemps
        {
            get
            {
                return GetValues(HardwareType.HDD, SensorType.Temperature);
            }
        }

        public static float HddAverageTemp
        {
            get
            {
                return GetAverageValues(HardwareType.HDD, SensorType.Temperature);
            }
        }

        /// <summary>
        /// Gets the last temperature from the board/pc (top environment around the pc components)
        /// </summary>
        public static Dictionary<string, float?> BoardTemps
        {
            get
            {
                return GetValues(HardwareType.Mainboard, SensorType.Temperature);
            }
        }

        public static float BoardAverageTemp
        {
            get
            {
                return GetAverageValues(HardwareType.Mainboard, SensorType.Temperature);
            }
        }

        /// <summary>
        /// Gets the last load(percent) from the cpu
        /// </summary>
        public static Dictionary<string, float?> CpuLoads
        {
            get
            {
                return GetValues(HardwareType.CPU, SensorType.Load);
            }
        }

        /// <summary>
        /// Mean CPU load in percent; Wrapper.CpuUsage treats 0 as a missing sensor and falls back
        /// to WMI.
        /// </summary>
        public static float CpuAverageLoad
        {
            get
            {
                return GetAverageValues(HardwareType.CPU, SensorType.Load);
            }
        }

        /// <summary>
        /// Gets the last load(percent) from the ram
        /// </summary>
        public static Dictionary<string, float?> RamLoads
        {
            get
            {
                return GetValues(HardwareType.RAM, SensorType.Load);
            }
        }

        /// <summary>
        /// Mean RAM load in percent, used by Wrapper.RamFreeMB to derive free memory.
        /// </summary>
        public static float RamAverageLoad
        {
            get
            {
                return GetAverageValues(HardwareType.RAM, SensorType.Load);
            }
        }
    }
}
