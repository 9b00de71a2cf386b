/*
 * Insole acquisition modes over Bluetooth; each pairs the 100 Hz insole stream with an optional
 * IMU stream.
 */
namespace SyvaVik.Common.Definitions
{
    public enum InsoleBtAcqType
    {
        Insole_100Hz = 0,
        Insole_100Hz_RawAccGyroData_500Hz = 1,
        Insole_100Hz_Mixed6xData_200Hz = 2,
        Insole_100Hz_Fused6xData_400Hz = 3
    }
}
