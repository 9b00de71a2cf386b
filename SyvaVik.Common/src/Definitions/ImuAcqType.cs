/*
 * IMU acquisition mode choices, with one enum per receiver suffix.
 */
namespace SyvaVik.Common.Definitions
{
    public enum ImuAcqBType
    {
        RawAccGyroMagData_400Hz = 0,
        RawAccGyroData_500Hz = 1,
        Fused6xData_400Hz = 2,
        Fused9xData_400Hz = 3,
        Mixed6xData_200Hz = 4,
        Mixed9xData_200Hz = 5
    }

    /// <summary>
    /// The B and X enums share both names and values, but this one has its own rates of 284, 142
    /// and 71 Hz and its own order.
    /// </summary>
    public enum ImuAcqPType
    {
        RawAccGyroMagData_284Hz = 0,
        Fused9xData_142Hz = 1,
        Fused6xData_284Hz = 2,
        Fused9xData_71Hz = 3,
        Fused6xData_142Hz	= 4,
        Mixed6xData_142Hz = 5
    }

    public enum ImuAcqXType
    {
        RawAccGyroMagData_400Hz = 0,
        RawAccGyroData_500Hz = 1,
        Fused6xData_400Hz = 2,
        Fused9xData_400Hz = 3,
        Mixed6xData_200Hz = 4,
        Mixed9xData_200Hz = 5
    }
}
