/*
 * Groups a sensor's model, mode, and accelerometer and gyroscope full scales as settable
 * properties, with no validation between them.
 */
using SyvaVik.Common.Interfaces;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Definitions
{
    public class SensorConfiguration : ISensorConfiguration
    {
        public SensorModel SensorModel { get; set; }
        public SensorMode SensorMode { get; set; }
        public AccelerometerFullScale AccelerometerFullScale { get; set; }
        public GyroscopeFullScale GyroscopeFullScale { get; set; }
    }
}
