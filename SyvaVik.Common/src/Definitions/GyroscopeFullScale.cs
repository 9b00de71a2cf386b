/*
 * Gyroscope full-scale choices in degrees per second; each higher value doubles the range.
 */
namespace SyvaVik.Common.Definitions
{
    public enum GyroscopeFullScale
    {
        dps_250 = 0,
        dps_500 = 1,
        dps_1000 = 2,
        dps_2000 = 3
    }
}
