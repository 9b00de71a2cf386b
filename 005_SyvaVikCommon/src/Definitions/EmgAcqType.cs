namespace SyvaVik.Common.Definitions
{
    /// <summary>
    /// Emg_1kHz is the one B acquisition; EMG_B_Pm is the type DaqSystem's capture checks name.
    /// </summary>
    public enum EmgAcqBType
    {
        Emg_1kHz = 0,
        EMG_B_Pm = 1
    }

    public enum EmgAcqPType
    {
        Emg_2kHz_Acc_142Hz = 0,
        EMG_P_Pm = 1,
        Disabled = 2
    }

    /// <summary>
    /// The values match the first two members of EmgImuAcqXType, which have the same names.
    /// </summary>
    public enum EmgAcqXType
    {
        Emg_2kHz = 0,
        Emg_4kHz = 1,
        Emg500Hz_Imu__0Hz = 2,
        Emg1KHz_Imu__0Hz = 3,
        EMG_X_Pm = 4,
        EMG_X_Pf = 5
    }

    /// <summary>
    /// The enum order is from low gain to high gain.
    /// </summary>
    public enum EmgHwGain
    {
        g_500 = 0,
        g_1000 = 1
    }

    /// <summary>
    /// Members 5 to 10 use the same names as ImuAcqXType 0 to 5. A direct cast between the two
    /// types is off by 5.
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
        SENSORDATA_MIDDLE_PACKET = 12,
        Emg500Hz_Imu__0Hz = 13,
        Emg250Hz_Imu_500Hz = 14,
        Emg1KHz_Imu_200Hz = 15,
        Emg1KHz_ImuFiltered_200Hz = 16,
        Emg500Hz_Imu_200Hz = 17,
        Emg1KHz_Imu2KHz = 18,
        Emg500Hz_Imu_2KHz = 19,
        Emg1KHz_Imu1KHz = 20,
        Emg500Hz_Imu_1KHz = 21,
        Emg500Hz_Imu_25KHz = 22,
        Emg500Hz_Imu_8KHz = 23,
        EMG_X_Pm = 24,
        EMG_X_Pf = 25,
        EMG_X_Pf_IMU_B_Pf = 26,
        EMG_X_Pm_IMU_B_Pf = 27,
        EMG_X_Pf_IMU_B_Ph = 28,
        EMG_X_Pm_IMU_B_Ph = 29,
        EMG_X_Pf_IMU_I_Ph = 30,
        EMG_X_Pm_IMU_I_Ph = 31,
        EMG_X_Pf_IMU_Z_Ph = 32,
        EMG_X_Pf_IMU_Z_I_M_Ph = 33,
        EMG_X_Pf_IMU_Z_I_Ph = 34
    }
}
