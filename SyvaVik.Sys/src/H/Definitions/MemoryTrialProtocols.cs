/*
 * Named memory trial protocol codes, used as arrays in IHSensorMemoryTrial.Protocol.
 */
namespace SyvaVik.Sys.H.Definitions
{
    public enum MemoryTrialProtocols
    {
        Emg_2kHz = 0,
        Emg_4kHz = 1,
        Emg_2kHz_RawAccGyroMagData_100Hz = 2,
        Emg_2kHz_RawAccGyroData_200Hz = 3,
        Emg_2kHz_Fused6xData_100Hz = 4,
        RawAccGyroMagData_400Hz = 5,
        RawAccGyroData_500Hz = 6,
        Fused6xData_400Hz = 7,
        Fused9xData_400Hz = 8,
        Mixed6xData_200Hz =9,
        Mixed9xData_200Hz = 10,
        /// <summary>
        /// Values jump from 10 to 20, so casting any of 11–19 gives an enum value with no name.
        /// </summary>
        Insole_100Hz = 20,
        InsoleHighRes_100Hz = 21,
        Insole_100Hz_RawAccGyroData_500Hz = 22,
        Insole_100Hz_Fused6xData_400Hz = 23,
        Insole_100Hz_Mixed6xData_200Hz = 24,
    }
}
