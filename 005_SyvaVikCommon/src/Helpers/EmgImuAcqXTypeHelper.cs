using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers {
    /// <summary>
    ///   Helper class for EmgImuAcqXType values.
    /// </summary>
    public static class EmgImuAcqXTypeHelper {
        /// <summary>
        ///   Convert a ushort value into an EmgImuAcqXType value.
        /// </summary>
        /// <param name="value">The ushort value to convert.</param>
        /// <returns>An EmgImuAcqXType value.</returns>
        public static EmgImuAcqXType ConvertUShortToEnum(UInt16 value) {
            // Codes 0 to 10 map in order to the eleven EMG and motion-sensor modes, 11 and 12 to
            // the memory packet kinds, 13 on to DaqSystem's modes. Later codes throw. The code is a
            // protocol value, so
            // existing codes must keep their
            // meaning. ConvertEnumToUShort must mirror this table exactly so a mode written and
            // read back is unchanged.
            switch (value) {
                case 0: {
                        return EmgImuAcqXType.Emg_2kHz;
                    }

                case 1: {
                        return EmgImuAcqXType.Emg_4kHz;
                    }

                case 2: {
                        return EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz;
                    }

                case 3: {
                        return EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz;
                    }

                case 4: {
                        return EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz;
                    }

                case 5: {
                        return EmgImuAcqXType.RawAccGyroMagData_400Hz;
                    }

                case 6: {
                        return EmgImuAcqXType.RawAccGyroData_500Hz;
                    }

                case 7: {
                        return EmgImuAcqXType.Fused6xData_400Hz;
                    }

                case 8: {
                        return EmgImuAcqXType.Fused9xData_400Hz;
                    }

                case 9: {
                        return EmgImuAcqXType.Mixed6xData_200Hz;
                    }

                case 10: {
                        return EmgImuAcqXType.Mixed9xData_200Hz;
                    }

                case 11: {
                        return EmgImuAcqXType.SENSORDATA_START_PACKET;
                    }

                case 12: {
                        return EmgImuAcqXType.SENSORDATA_MIDDLE_PACKET;
                    }

                case 13: {
                        return EmgImuAcqXType.Emg500Hz_Imu__0Hz;
                    }

                case 14: {
                        return EmgImuAcqXType.Emg250Hz_Imu_500Hz;
                    }

                case 15: {
                        return EmgImuAcqXType.Emg1KHz_Imu_200Hz;
                    }

                case 16: {
                        return EmgImuAcqXType.Emg1KHz_ImuFiltered_200Hz;
                    }

                case 17: {
                        return EmgImuAcqXType.Emg500Hz_Imu_200Hz;
                    }

                case 18: {
                        return EmgImuAcqXType.Emg1KHz_Imu2KHz;
                    }

                case 19: {
                        return EmgImuAcqXType.Emg500Hz_Imu_2KHz;
                    }

                case 20: {
                        return EmgImuAcqXType.Emg1KHz_Imu1KHz;
                    }

                case 21: {
                        return EmgImuAcqXType.Emg500Hz_Imu_1KHz;
                    }

                case 22: {
                        return EmgImuAcqXType.Emg500Hz_Imu_25KHz;
                    }

                case 23: {
                        return EmgImuAcqXType.Emg500Hz_Imu_8KHz;
                    }

                case 24: {
                        return EmgImuAcqXType.EMG_X_Pm;
                    }

                case 25: {
                        return EmgImuAcqXType.EMG_X_Pf;
                    }

                case 26: {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf;
                    }

                case 27: {
                        return EmgImuAcqXType.EMG_X_Pm_IMU_B_Pf;
                    }

                case 28: {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_B_Ph;
                    }

                case 29: {
                        return EmgImuAcqXType.EMG_X_Pm_IMU_B_Ph;
                    }

                case 30: {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph;
                    }

                case 31: {
                        return EmgImuAcqXType.EMG_X_Pm_IMU_I_Ph;
                    }

                case 32: {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_Z_Ph;
                    }

                case 33: {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_M_Ph;
                    }

                case 34: {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_Ph;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgImuAcqXType);
                    }
            }
        }

        /// <summary>
        ///   Convert an EmgImuAcqXType value into a ushort value.
        /// </summary>
        /// <param name="value">The EmgImuAcqXType value to convert.</param>
        /// <returns>A ushort value.</returns>
        public static UInt16 ConvertEnumToUShort(EmgImuAcqXType value) {
            // This is the exact inverse of ConvertUShortToEnum. For example, Fused6xData_400Hz is
            // 7 in both directions.
            switch (value) {
                case EmgImuAcqXType.Emg_2kHz: {
                        return 0;
                    }

                case EmgImuAcqXType.Emg_4kHz: {
                        return 1;
                    }

                case EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz: {
                        return 2;
                    }

                case EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz: {
                        return 3;
                    }

                case EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz: {
                        return 4;
                    }

                case EmgImuAcqXType.RawAccGyroMagData_400Hz: {
                        return 5;
                    }

                case EmgImuAcqXType.RawAccGyroData_500Hz: {
                        return 6;
                    }

                case EmgImuAcqXType.Fused6xData_400Hz: {
                        return 7;
                    }

                case EmgImuAcqXType.Fused9xData_400Hz: {
                        return 8;
                    }

                case EmgImuAcqXType.Mixed6xData_200Hz: {
                        return 9;
                    }

                case EmgImuAcqXType.Mixed9xData_200Hz: {
                        return 10;
                    }

                case EmgImuAcqXType.SENSORDATA_START_PACKET: {
                        return 11;
                    }

                case EmgImuAcqXType.SENSORDATA_MIDDLE_PACKET: {
                        return 12;
                    }

                case EmgImuAcqXType.Emg500Hz_Imu__0Hz: {
                        return 13;
                    }

                case EmgImuAcqXType.Emg250Hz_Imu_500Hz: {
                        return 14;
                    }

                case EmgImuAcqXType.Emg1KHz_Imu_200Hz: {
                        return 15;
                    }

                case EmgImuAcqXType.Emg1KHz_ImuFiltered_200Hz: {
                        return 16;
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_200Hz: {
                        return 17;
                    }

                case EmgImuAcqXType.Emg1KHz_Imu2KHz: {
                        return 18;
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_2KHz: {
                        return 19;
                    }

                case EmgImuAcqXType.Emg1KHz_Imu1KHz: {
                        return 20;
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_1KHz: {
                        return 21;
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_25KHz: {
                        return 22;
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_8KHz: {
                        return 23;
                    }

                case EmgImuAcqXType.EMG_X_Pm: {
                        return 24;
                    }

                case EmgImuAcqXType.EMG_X_Pf: {
                        return 25;
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf: {
                        return 26;
                    }

                case EmgImuAcqXType.EMG_X_Pm_IMU_B_Pf: {
                        return 27;
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_B_Ph: {
                        return 28;
                    }

                case EmgImuAcqXType.EMG_X_Pm_IMU_B_Ph: {
                        return 29;
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph: {
                        return 30;
                    }

                case EmgImuAcqXType.EMG_X_Pm_IMU_I_Ph: {
                        return 31;
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_Z_Ph: {
                        return 32;
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_M_Ph: {
                        return 33;
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_Ph: {
                        return 34;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgImuAcqXType);
                    }
            }
        }

        /// <summary>
        ///   Convert an EmgImuAcqXType value into a string value.
        /// </summary>
        /// <param name="value">The EmgImuAcqXType value to convert.</param>
        /// <returns>A string value.</returns>
        public static String ConvertEnumToString(EmgImuAcqXType value) {
            // Display texts do not always follow the member names. RawAccGyroMagData_400Hz shows
            // as "RawAccGyro 400Hz RawMag 100Hz", and the Raw modes drop the "Data" word. This
            // text is the parse key in ConvertStringToEnum, so any change must be made in both
            // methods together.
            switch (value) {
                case EmgImuAcqXType.Emg_2kHz: {
                        return "Emg 2kHz";
                    }

                case EmgImuAcqXType.Emg_4kHz: {
                        return "Emg 4kHz";
                    }

                case EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz: {
                        return "Emg 2kHz RawAccGyroMag 100Hz";
                    }

                case EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz: {
                        return "Emg 2kHz RawAccGyro 200Hz";
                    }

                case EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz: {
                        return "Emg 2kHz Fused6xData 100Hz";
                    }

                case EmgImuAcqXType.RawAccGyroMagData_400Hz: {
                        return "RawAccGyro 400Hz RawMag 100Hz";
                    }

                case EmgImuAcqXType.RawAccGyroData_500Hz: {
                        return "RawAccGyro 500Hz";
                    }

                case EmgImuAcqXType.Fused6xData_400Hz: {
                        return "Fused6xData 400Hz";
                    }

                case EmgImuAcqXType.Fused9xData_400Hz: {
                        return "Fused9xData 400Hz";
                    }

                case EmgImuAcqXType.Mixed6xData_200Hz: {
                        return "Mixed6xData 200Hz";
                    }

                case EmgImuAcqXType.Mixed9xData_200Hz: {
                        return "Mixed9xData 200Hz";
                    }

                case EmgImuAcqXType.SENSORDATA_START_PACKET: {
                        return "Sensor data start packet";
                    }

                case EmgImuAcqXType.SENSORDATA_MIDDLE_PACKET: {
                        return "Sensor data middle packet";
                    }

                case EmgImuAcqXType.Emg500Hz_Imu__0Hz: {
                        return "Emg500Hz Imu 0Hz";
                    }

                case EmgImuAcqXType.Emg250Hz_Imu_500Hz: {
                        return "Emg250Hz Imu 500Hz";
                    }

                case EmgImuAcqXType.Emg1KHz_Imu_200Hz: {
                        return "Emg1KHz Imu 200Hz";
                    }

                case EmgImuAcqXType.Emg1KHz_ImuFiltered_200Hz: {
                        return "Emg1KHz ImuFiltered 200Hz";
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_200Hz: {
                        return "Emg500Hz Imu 200Hz";
                    }

                case EmgImuAcqXType.Emg1KHz_Imu2KHz: {
                        return "Emg1KHz Imu2KHz";
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_2KHz: {
                        return "Emg500Hz Imu 2KHz";
                    }

                case EmgImuAcqXType.Emg1KHz_Imu1KHz: {
                        return "Emg1KHz Imu1KHz";
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_1KHz: {
                        return "Emg500Hz Imu 1KHz";
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_25KHz: {
                        return "Emg500Hz Imu 25KHz";
                    }

                case EmgImuAcqXType.Emg500Hz_Imu_8KHz: {
                        return "Emg500Hz Imu 8KHz";
                    }

                case EmgImuAcqXType.EMG_X_Pm: {
                        return "EMG X Pm";
                    }

                case EmgImuAcqXType.EMG_X_Pf: {
                        return "EMG X Pf";
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf: {
                        return "EMG X Pf IMU B Pf";
                    }

                case EmgImuAcqXType.EMG_X_Pm_IMU_B_Pf: {
                        return "EMG X Pm IMU B Pf";
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_B_Ph: {
                        return "EMG X Pf IMU B Ph";
                    }

                case EmgImuAcqXType.EMG_X_Pm_IMU_B_Ph: {
                        return "EMG X Pm IMU B Ph";
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph: {
                        return "EMG X Pf IMU I Ph";
                    }

                case EmgImuAcqXType.EMG_X_Pm_IMU_I_Ph: {
                        return "EMG X Pm IMU I Ph";
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_Z_Ph: {
                        return "EMG X Pf IMU Z Ph";
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_M_Ph: {
                        return "EMG X Pf IMU Z I M Ph";
                    }

                case EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_Ph: {
                        return "EMG X Pf IMU Z I Ph";
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgImuAcqXType);
                    }
            }
        }

        /// <summary>
        ///   Convert a string value into an EmgImuAcqXType value.
        /// </summary>
        /// <param name="str">The string value to convert.</param>
        /// <returns>An EmgImuAcqXType value.</returns>
        public static EmgImuAcqXType ConvertStringToEnum(String str) {
            // Parsing is exact and case-sensitive against the texts from ConvertEnumToString. The
            // member name, such as "RawAccGyroMagData_400Hz", is not accepted. Null or unknown
            // text throws.
            switch (str) {
                case "Emg 2kHz": {
                        return EmgImuAcqXType.Emg_2kHz;
                    }

                case "Emg 4kHz": {
                        return EmgImuAcqXType.Emg_4kHz;
                    }

                case "Emg 2kHz RawAccGyroMag 100Hz": {
                        return EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz;
                    }

                case "Emg 2kHz RawAccGyro 200Hz": {
                        return EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz;
                    }

                case "Emg 2kHz Fused6xData 100Hz": {
                        return EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz;
                    }

                case "RawAccGyro 400Hz RawMag 100Hz": {
                        return EmgImuAcqXType.RawAccGyroMagData_400Hz;
                    }

                case "RawAccGyro 500Hz": {
                        return EmgImuAcqXType.RawAccGyroData_500Hz;
                    }

                case "Fused6xData 400Hz": {
                        return EmgImuAcqXType.Fused6xData_400Hz;
                    }

                case "Fused9xData 400Hz": {
                        return EmgImuAcqXType.Fused9xData_400Hz;
                    }

                case "Mixed6xData 200Hz": {
                        return EmgImuAcqXType.Mixed6xData_200Hz;
                    }

                case "Mixed9xData 200Hz": {
                        return EmgImuAcqXType.Mixed9xData_200Hz;
                    }

                case "Sensor data start packet": {
                        return EmgImuAcqXType.SENSORDATA_START_PACKET;
                    }

                case "Sensor data middle packet": {
                        return EmgImuAcqXType.SENSORDATA_MIDDLE_PACKET;
                    }

                case "Emg500Hz Imu 0Hz": {
                        return EmgImuAcqXType.Emg500Hz_Imu__0Hz;
                    }

                case "Emg250Hz Imu 500Hz": {
                        return EmgImuAcqXType.Emg250Hz_Imu_500Hz;
                    }

                case "Emg1KHz Imu 200Hz": {
                        return EmgImuAcqXType.Emg1KHz_Imu_200Hz;
                    }

                case "Emg1KHz ImuFiltered 200Hz": {
                        return EmgImuAcqXType.Emg1KHz_ImuFiltered_200Hz;
                    }

                case "Emg500Hz Imu 200Hz": {
                        return EmgImuAcqXType.Emg500Hz_Imu_200Hz;
                    }

                case "Emg1KHz Imu2KHz": {
                        return EmgImuAcqXType.Emg1KHz_Imu2KHz;
                    }

                case "Emg500Hz Imu 2KHz": {
                        return EmgImuAcqXType.Emg500Hz_Imu_2KHz;
                    }

                case "Emg1KHz Imu1KHz": {
                        return EmgImuAcqXType.Emg1KHz_Imu1KHz;
                    }

                case "Emg500Hz Imu 1KHz": {
                        return EmgImuAcqXType.Emg500Hz_Imu_1KHz;
                    }

                case "Emg500Hz Imu 25KHz": {
                        return EmgImuAcqXType.Emg500Hz_Imu_25KHz;
                    }

                case "Emg500Hz Imu 8KHz": {
                        return EmgImuAcqXType.Emg500Hz_Imu_8KHz;
                    }

                case "EMG X Pm": {
                        return EmgImuAcqXType.EMG_X_Pm;
                    }

                case "EMG X Pf": {
                        return EmgImuAcqXType.EMG_X_Pf;
                    }

                case "EMG X Pf IMU B Pf": {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf;
                    }

                case "EMG X Pm IMU B Pf": {
                        return EmgImuAcqXType.EMG_X_Pm_IMU_B_Pf;
                    }

                case "EMG X Pf IMU B Ph": {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_B_Ph;
                    }

                case "EMG X Pm IMU B Ph": {
                        return EmgImuAcqXType.EMG_X_Pm_IMU_B_Ph;
                    }

                case "EMG X Pf IMU I Ph": {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph;
                    }

                case "EMG X Pm IMU I Ph": {
                        return EmgImuAcqXType.EMG_X_Pm_IMU_I_Ph;
                    }

                case "EMG X Pf IMU Z Ph": {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_Z_Ph;
                    }

                case "EMG X Pf IMU Z I M Ph": {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_M_Ph;
                    }

                case "EMG X Pf IMU Z I Ph": {
                        return EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_Ph;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgImuAcqXType);
                    }
            }
        }
    }
}
