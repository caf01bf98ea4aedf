// Stand-in for OpenHardwareMonitorLib (not served by any registry): hardware types, sensor types and the sensor/hardware interfaces.
namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Mainboard,
        CPU,
        RAM,
        HDD
    }

    public enum SensorType
    {
        Temperature,
        Load
    }

    public interface ISensor
    {
        SensorType SensorType { get; }

        string Name { get; }

        /// <summary>
        /// Last reading: degrees Celsius for temperatures, percent for loads; null when none could be read.
        /// </summary>
        float? Value { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }

        ISensor[] Sensors { get; }

        IHardware[] SubHardware { get; }

        /// <summary>
        /// Reads the sensor values again.
        /// </summary>
        void Update();
    }
}
