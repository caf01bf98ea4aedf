// Stand-in for OpenHardwareMonitorLib (not served by any registry): Computer reads what Linux offers (/proc/stat, /proc/meminfo, /sys/class/hwmon); elsewhere it finds no hardware.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace OpenHardwareMonitor.Hardware
{
    /// <summary>
    /// The hardware of this machine, by group: CPU (total load from /proc/stat, temperatures of coretemp/k10temp),
    /// RAM (used memory in percent from /proc/meminfo), HDD (drivetemp/nvme temperatures) and mainboard (the other
    /// hwmon temperatures). A group is listed once it is enabled and the computer is open.
    /// </summary>
    public class Computer
    {
        private bool open;

        public bool CPUEnabled { get; set; }

        public bool RAMEnabled { get; set; }

        public bool HDDEnabled { get; set; }

        public bool MainboardEnabled { get; set; }

        public void Open()
        {
            open = true;
        }

        public IHardware[] Hardware
        {
            get
            {
                var hardware = new List<IHardware>();
                if (!open) return hardware.ToArray();
                if (CPUEnabled) hardware.Add(new LinuxHardware(HardwareType.CPU));
                if (RAMEnabled) hardware.Add(new LinuxHardware(HardwareType.RAM));
                if (HDDEnabled) hardware.Add(new LinuxHardware(HardwareType.HDD));
                if (MainboardEnabled) hardware.Add(new LinuxHardware(HardwareType.Mainboard));
                return hardware.ToArray();
            }
        }

        private class Sensor : ISensor
        {
            public SensorType SensorType { get; set; }

            public string Name { get; set; }

            public float? Value { get; set; }
        }

        private class LinuxHardware : IHardware
        {
            private static readonly string[] CpuChips = { "coretemp", "k10temp", "zenpower", "cpu_thermal" };
            private static readonly string[] DiskChips = { "drivetemp", "nvme" };
            private static readonly string[] RamChips = { "jc42", "spd5118" };

            public LinuxHardware(HardwareType hardwareType)
            {
                HardwareType = hardwareType;
                Sensors = new ISensor[0];
            }

            public HardwareType HardwareType { get; }

            public ISensor[] Sensors { get; private set; }

            public IHardware[] SubHardware => new IHardware[0];

            public void Update()
            {
                var sensors = Temperatures().ToList();
                if (HardwareType == HardwareType.CPU)
                    sensors.Add(new Sensor { SensorType = SensorType.Load, Name = "CPU Total", Value = CpuLoad() });
                if (HardwareType == HardwareType.RAM)
                    sensors.Add(new Sensor { SensorType = SensorType.Load, Name = "Memory", Value = MemoryLoad() });
                Sensors = sensors.Where(sensor => sensor.Value != null).ToArray();
            }

            private HardwareType Group(string chip)
            {
                if (CpuChips.Contains(chip)) return HardwareType.CPU;
                if (DiskChips.Contains(chip)) return HardwareType.HDD;
                return RamChips.Contains(chip) ? HardwareType.RAM : HardwareType.Mainboard;
            }

            /// <summary>
            /// The temperatures of the hwmon chips of this group; tempN_input holds millidegrees.
            /// </summary>
            private IEnumerable<ISensor> Temperatures()
            {
                const string root = "/sys/class/hwmon";
                if (!Directory.Exists(root)) yield break;
                foreach (string chipPath in Directory.GetDirectories(root))
                {
                    string chip = Read(Path.Combine(chipPath, "name"));
                    if (chip == null || Group(chip) != HardwareType) continue;
                    foreach (string input in Directory.GetFiles(chipPath, "temp*_input"))
                    {
                        string label = Read(input.Replace("_input", "_label")) ?? $"{chip} {Path.GetFileName(input).Replace("_input", string.Empty)}";
                        float? value = float.TryParse(Read(input), NumberStyles.Integer, CultureInfo.InvariantCulture, out float milli) ? milli / 1000f : (float?)null;
                        yield return new Sensor { SensorType = SensorType.Temperature, Name = label, Value = value };
                    }
                }
            }

            /// <summary>
            /// Busy share of all CPUs over 100 ms, from the first line of /proc/stat.
            /// </summary>
            private static float? CpuLoad()
            {
                long[] first = CpuTimes();
                if (first == null) return null;
                Thread.Sleep(100);
                long[] second = CpuTimes();
                long total = second.Sum() - first.Sum();
                long idle = second[3] + second[4] - first[3] - first[4];
                return total > 0 ? 100f * (total - idle) / total : (float?)null;
            }

            private static long[] CpuTimes()
            {
                string line = Read("/proc/stat")?.Split('\n').FirstOrDefault(l => l.StartsWith("cpu "));
                if (line == null) return null;
                long[] times = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
                return times.Length >= 5 ? times : null;
            }

            /// <summary>
            /// Used memory in percent: (MemTotal - MemAvailable) / MemTotal.
            /// </summary>
            private static float? MemoryLoad()
            {
                string[] lines = Read("/proc/meminfo")?.Split('\n');
                long Kb(string key) => long.Parse(lines.First(l => l.StartsWith(key + ":")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
                if (lines == null || !lines.Any(l => l.StartsWith("MemAvailable:"))) return null;
                long total = Kb("MemTotal");
                return total > 0 ? 100f * (total - Kb("MemAvailable")) / total : (float?)null;
            }

            private static string Read(string file)
            {
                try
                {
                    return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
                }
                catch (IOException)
                {
                    return null;
                }
                catch (UnauthorizedAccessException)
                {
                    return null;
                }
            }
        }
    }
}
