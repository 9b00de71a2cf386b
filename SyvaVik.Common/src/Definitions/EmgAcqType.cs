/*
 * EMG acquisition, EMG hardware gain and combined EMG/IMU acquisition choices, with one enum per
 * receiver suffix.
 */
namespace SyvaVik.Common.Definitions
{
    public enum EmgAcqBType
    {
        Emg_1kHz = 0
    }

    public enum EmgAcqPType
    {
        Emg_2kHz_Acc_142Hz = 0,
    }

    public enum EmgAcqXType
    {
        Emg_2kHz = 0,
        Emg_4kHz = 1
    }

    public enum EmgHwGain
    {
        g_500 = 0,
        g_1000 = 1
    }

    /// <summary>
    /// The IMU-only members from 5 to 10 carry the same names as in ImuAcqXType but sit 5 higher,
    /// so RawAccGyroMagData_400Hz is 5 here and 0 there; converting by numeric value needs that
    /// offset.
    /// </summary>
    public enum EmgImuAcqXType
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
        Mixed6xData_200Hz = 9,
        Mixed9xData_200Hz = 10,
        SENSORDATA_START_PACKET = 11,
        SENSORDATA_MIDDLE_PACKET = 12
    }
}
