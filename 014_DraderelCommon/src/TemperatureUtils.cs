/*
 * Reads hardware temperatures through one OpenHardwareMonitor Computer that is opened on first use
 * and kept in a static field. For CPU, RAM, HDD and mainboard, a Temps property scans the
 * top-level hardware list, refreshes the first item of that type that has sensors, and returns its
 * temperature readings above 0 keyed by sensor name. Each matching AverageTemp property calls its
 * Temps property, so every average triggers a fresh Update, and turns the readings into a mean. No
 * usable hardware gives a null dictionary and an average of 0.
 */
using System.Collections.Generic;
using Draderel.Utils;

namespace Draderel.Common
{
    public static class TemperatureUtils
    {
        #region private
        private static OpenHardwareMonitor.Hardware.Computer computerInternal { get; set; }
        private static OpenHardwareMonitor.Hardware.Computer computer
        {
            get
            {
                // Creation happens only while the field is null. If the constructor throws, the
                // field stays null and the next access tries again; if Open or an Enabled setter
                // throws, the object is already stored and is returned as it is from then on.
                if (computerInternal == null)
                {
                    try
                    {
                        computerInternal = new OpenHardwareMonitor.Hardware.Computer();
                        computerInternal.Open();
                        computerInternal.CPUEnabled = true;
                        computerInternal.HDDEnabled = true;
                        computerInternal.MainboardEnabled = true;
                        computerInternal.RAMEnabled = true;
                    }
                    catch
                    {

                    }
                }
                return computerInternal;
            }
        }
        #endregion
        public static Dictionary<string, float?> CpuTemps
        {
            get
            {
                // Null comes back when the computer could not be built, has no hardware, or has no
                // CPU item with sensors.
                if (computer != null && computer.Hardware != null && computer.Hardware.Length > 0)
                {
                    // Only the top-level list is searched, so sensors under an item's SubHardware
                    // are not read, and if several CPU items exist only the first one with sensors
                    // is read.
                    foreach (var comp in computer.Hardware)
                    {
                        if (comp.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.CPU)
                        {
                            // Update refreshes the sensor values before they are read; it runs
                            // outside the try below.
                            comp.Update();
                            if (comp.Sensors != null && comp.Sensors.Length > 0)
                            {
                                var dict = new Dictionary<string, float?>();
                                // A failure while walking the sensors ends the walk, and the
                                // readings collected up to then are still returned.
                                try
                                {
                                    foreach (var s in comp.Sensors)
                                    {
                                        // Sensors without a name, with no value, or with a value
                                        // of 0 or less are skipped, and a repeated name keeps its
                                        // first reading.
                                        if (s != null && s.SensorType == OpenHardwareMonitor.Hardware.SensorType.Temperature && s.Name.HasContent())
                                        {
                                            if (s.Value != null && s.Value > 0 && !dict.ContainsKey(s.Name))
                                            {
                                                dict.Add(s.Name, s.Value);
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                                return dict;
                            }
                        }
                    }
                }
                return null;
            }
        }
        public static float CpuAverageTemp
        {
            get
            {
                // Mean of the positive readings: 40, 50 and 60 give 150 / 3 = 50. One reading is
                // returned as is, and an empty or null dictionary gives 0, so 0 stands for no
                // reading.
                var cpuTemps = TemperatureUtils.CpuTemps;

                if (cpuTemps != null)
                {
                    float value = 0;
                    int count = 0;
                    foreach (var kv in cpuTemps)
                    {
                        if (kv.Value != null && kv.Value > 0)
                        {
                            count++;
                            value += kv.Value ?? 0;
                        }
                    }
                    // Dividing only when count is above 1 gives the same result as dividing by 1
                    // and keeps 0 / 0, which would be NaN for a float, from happening when nothing
                    // was summed.
                    if (count > 1)
                    {
                        return value / count;
                    }
                    else
                    {
                        return value;
                    }
                }

                return 0;
            }
        }

        public static Dictionary<string, float?> RamTemps
        {
            get
            {
                // Same search as CpuTemps but for the RAM type. A RAM item whose sensors include
                // no temperature yields an empty dictionary, not null, because a dictionary is
                // returned as soon as the item has any sensors.
                if (computer != null && computer.Hardware != null && computer.Hardware.Length > 0)
                {
                    foreach (var comp in computer.Hardware)
                    {
                        if (comp.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.RAM)
                        {
                            comp.Update();
                            if (comp.Sensors != null && comp.Sensors.Length > 0)
                            {
                                var dict = new Dictionary<string, float?>();

                                try
                                {
                                    foreach (var s in comp.Sensors)
                                    {
                                        if (s != null && s.SensorType == OpenHardwareMonitor.Hardware.SensorType.Temperature && s.Name.HasContent())
                                        {
                                            if (s.Value != null && s.Value > 0 && !dict.ContainsKey(s.Name))
                                            {
                                                dict.Add(s.Name, s.Value);
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }

                                return dict;
                            }
                        }
                    }
                }
                return null;
            }
        }
        public static float RamAverageTemp
        {
            get
            {
                // Reads RamTemps afresh, so each call updates the RAM item again.
                var ramTemps = TemperatureUtils.RamTemps;

                if (ramTemps != null)
                {
                    float value = 0;
                    int count = 0;
                    foreach (var kv in ramTemps)
                    {
                        if (kv.Value != null && kv.Value > 0)
                        {
                            count++;
                            value += kv.Value ?? 0;
                        }
                    }
                    // A single reading, e.g. 45, comes back as 45; two readings of 40 and 44 give
                    // 42.
                    if (count > 1)
                    {
                        return value / count;
                    }
                    else
                    {
                        return value;
                    }
                }

                return 0;
            }
        }
        public static Dictionary<string, float?> HddTemps
        {
            get
            {
                // Only the first HDD item with sensors is looked at, so with several drives the
                // readings of the later ones are not included.
                if (computer != null && computer.Hardware != null && computer.Hardware.Length > 0)
                {
                    foreach (var comp in computer.Hardware)
                    {
                        if (comp.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.HDD)
                        {
                            comp.Update();
                            if (comp.Sensors != null && comp.Sensors.Length > 0)
                            {
                                var hddTemps = new Dictionary<string, float?>();

                                try
                                {
                                    foreach (var s in comp.Sensors)
                                    {
                                        if (s != null && s.SensorType == OpenHardwareMonitor.Hardware.SensorType.Temperature && s.Name.HasContent())
                                        {
                                            // When two sensors share a name, the second reading is
                                            // dropped by the ContainsKey check.
                                            if (s.Value != null && s.Value > 0 && !hddTemps.ContainsKey(s.Name))
                                            {
                                                hddTemps.Add(s.Name, s.Value);
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }

                                return hddTemps;
                            }
                        }
                    }
                }
                return null;
            }
        }
        public static float HddAverageTemp
        {
            get
            {
                // Average over the first drive's readings only, since HddTemps covers a single HDD
                // item.
                var hddTemps = TemperatureUtils.HddTemps;

                if (hddTemps != null)
                {
                    float value = 0;
                    int count = 0;
                    foreach (var kv in hddTemps)
                    {
                        if (kv.Value != null && kv.Value > 0)
                        {
                            count++;
                            value += kv.Value ?? 0;
                        }
                    }
                    if (count > 1)
                    {
                        return value / count;
                    }
                    else
                    {
                        return value;
                    }
                }

                return 0;
            }
        }
        public static Dictionary<string, float?> BoardTemps
        {
            get
            {
                if (computer != null && computer.Hardware != null && computer.Hardware.Length > 0)
                {
                    foreach (var comp in computer.Hardware)
                    {
                        // Mainboard search as above; readings come from the board item's own
                        // Sensors only.
                        if (comp.HardwareType == OpenHardwareMonitor.Hardware.HardwareType.Mainboard)
                        {
                            comp.Update();
                            if (comp.Sensors != null && comp.Sensors.Length > 0)
                            {
                                var boardTemps = new Dictionary<string, float?>();

                                try
                                {
                                    foreach (var s in comp.Sensors)
                                    {
                                        if (s != null && s.SensorType == OpenHardwareMonitor.Hardware.SensorType.Temperature && s.Name.HasContent())
                                        {
                                            // Zero and negative values are left out here, so a
                                            // sensor reporting 0 does not pull the average down.
                                            if (s.Value != null && s.Value > 0 && !boardTemps.ContainsKey(s.Name))
                                            {
                                                boardTemps.Add(s.Name, s.Value);
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }

                                return boardTemps;
                            }
                        }
                    }
                }
                return null;
            }
        }
        public static float BoardAverageTemp
        {
            get
            {
                // An empty dictionary and a null one both give 0 here, so callers cannot tell a
                // missing board from one without readings.
                var boardTemps = TemperatureUtils.BoardTemps;

                if (boardTemps != null)
                {
                    float value = 0;
                    int count = 0;
                    foreach (var kv in boardTemps)
                    {
                        if (kv.Value != null && kv.Value > 0)
                        {
                            count++;
                            value += kv.Value ?? 0;
                        }
                    }
                    if (count > 1)
                    {
                        return value / count;
                    }
                    else
                    {
                        return value;
                    }
                }

                return 0;
            }
        }
    }
}
