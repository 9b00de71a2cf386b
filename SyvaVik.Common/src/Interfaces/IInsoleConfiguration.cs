/*
 * Insole accelerometer and gyroscope full-scale ranges, both readable and settable.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Interfaces
{
    public interface IInsoleConfiguration
    {
        AccelerometerFullScale       AccelerometerFullScale { get; set; }
        GyroscopeFullScale            GyroscopeFullScale { get; set; }
    }
}
