/*
 * Pairs an OpenHardwareMonitor hardware type with one of its sensor types, held in two public
 * mutable fields set by the constructor.
 */
using OpenHardwareMonitor.Hardware;

namespace Draderel.Common.Utils
{
    public class HardwareSensor
    {
        public HardwareType hardware;
        public SensorType sensor;

        public HardwareSensor(HardwareType hardware, SensorType sensor) {
            this.hardware = hardware;
            this.sensor = sensor;
        }
    }
}
