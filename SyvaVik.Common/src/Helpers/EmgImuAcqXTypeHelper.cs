/*
 * Converts the EMG and motion-sensor acquisition modes, along with two memory packet kinds,
 * between a numeric code and a display string. The work is done by two mirrored pairs of switches:
 * ConvertUShortToEnum with ConvertEnumToUShort for codes, and ConvertEnumToString with
 * ConvertStringToEnum for text. All four cover the same thirteen members and throw a
 * DaqDeviceException tagged WrongCaptureConfigurationEmgImuAcqXType for anything else, so a value
 * either survives a round trip unchanged or fails. Adding a mode means adding it to all four
 * switches with a matching code and text.
 */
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
            // the memory packet kinds. Code 13 and above throw. The code is a protocol value, so
            // existing codes must keep their
            // meaning. ConvertEnumToUShort must mirror this table exactly so a mode written and
            // read back is unchanged.
            switch (value) {
                // A code of 0 decodes to Emg_2kHz, the plain EMG mode with no motion data in its
                // name, rather than being rejected.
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
                        // Codes 5 to 10 are the modes whose names carry no Emg prefix.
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

                // Any code of 13 or above throws and there is no fallback mode. This differs from
                // AccelerometerFullScaleHelper.ConvertByteToEnum, which turns an unknown byte into
                // g_16.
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
            // Each member must return the code that ConvertUShortToEnum turns back into the same
            // member. For example Fused9xData_400Hz gives 8, and 8 decodes to Fused9xData_400Hz.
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

                // An integer cast to EmgImuAcqXType outside the thirteen listed members lands here
                // and throws, so an unknown mode is never encoded as 0.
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
            // These strings are the only texts ConvertStringToEnum accepts. Editing one here
            // without the same edit there breaks reading that mode back from text.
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

                // This text gives a second rate, RawMag 100Hz, though the member name shows only
                // 400Hz. ConvertStringToEnum expects this exact text for RawAccGyroMagData_400Hz.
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

                // A member outside the thirteen listed, such as an integer cast to the enum,
                // throws here, so no unnamed value is given a display string.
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
            // Matching is case-sensitive and compares the whole text. So "Emg 2kHz" gives Emg_2kHz
            // and is never matched as a prefix of "Emg 2kHz RawAccGyroMag 100Hz". A null string
            // falls to the default and throws.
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

                // Unknown text throws rather than falling back to Emg_2kHz, so a misspelled
                // setting fails rather than quietly choosing a mode.
                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgImuAcqXType);
                    }
            }
        }
    }
}
