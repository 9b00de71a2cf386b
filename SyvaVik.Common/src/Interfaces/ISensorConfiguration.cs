/*
 * Per-sensor configuration: the model, the operating mode, and the accelerometer and gyroscope
 * ranges.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Interfaces
{
    // Interfaccia ISensorConfiguration
    public interface ISensorConfiguration
    {
        /// <summary>
        /// Model and mode are set independently, and nothing here checks that the pair fits
        /// together.
        /// </summary>
        SensorModel                 SensorModel { get; set; }
        SensorMode                  SensorMode { get; set; }
        AccelerometerFullScale      AccelerometerFullScale { get; set; }
        GyroscopeFullScale          GyroscopeFullScale { get; set; }
    }
}
