using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Maps the EMG acquisition mode between its device code, its enum value and its display text.
    /// Every direction throws a DaqDeviceException of kind unableToConvertParameter on an unmapped
    /// input.
    /// </summary>
    public static class EmgAcqXTypeHelper
    {
        /// <summary>
        /// Device code 0 selects 2 kHz and 1 selects 4 kHz; any other code is rejected rather than
        /// defaulted.
        /// </summary>
        public static EmgAcqXType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x00:
                    return EmgAcqXType.Emg_2kHz;
                case 0x01:
                    return EmgAcqXType.Emg_4kHz;
                case 0x02:
                    return EmgAcqXType.Emg500Hz_Imu__0Hz;
                case 0x03:
                    return EmgAcqXType.Emg1KHz_Imu__0Hz;
                case 0x04:
                    return EmgAcqXType.EMG_X_Pm;
                case 0x05:
                    return EmgAcqXType.EMG_X_Pf;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqXType);
            }


        }
        public static ushort ConvertEnumToUShort(EmgAcqXType value)
        {
            switch (value)
            {
                case EmgAcqXType.Emg_2kHz:
                    return 0x00;
                case EmgAcqXType.Emg_4kHz:
                    return 0x01;
                case EmgAcqXType.Emg500Hz_Imu__0Hz:
                    return 0x02;
                case EmgAcqXType.Emg1KHz_Imu__0Hz:
                    return 0x03;
                case EmgAcqXType.EMG_X_Pm:
                    return 0x04;
                case EmgAcqXType.EMG_X_Pf:
                    return 0x05;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqXType);
            }

        }
        /// <summary>
        /// The display text must match ConvertStringToEnum exactly, so that text written here reads
        /// back as the same value.
        /// </summary>
        public static String ConvertEnumToString(EmgAcqXType value)
        {
            switch (value)
            {
                case EmgAcqXType.Emg_2kHz:
                    return "Emg 2kHz";
                case EmgAcqXType.Emg_4kHz:
                    return "Emg 4kHz";
                case EmgAcqXType.Emg500Hz_Imu__0Hz:
                    return "Emg500Hz Imu 0Hz";
                case EmgAcqXType.Emg1KHz_Imu__0Hz:
                    return "Emg1KHz Imu 0Hz";
                case EmgAcqXType.EMG_X_Pm:
                    return "EMG X Pm";
                case EmgAcqXType.EMG_X_Pf:
                    return "EMG X Pf";
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqXType);
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive; a null string falls to the default branch and
        /// throws.
        /// </summary>
        public static EmgAcqXType ConvertStringToEnum(String str)
        {
            switch (str)
            {
                case "Emg 2kHz":
                    return EmgAcqXType.Emg_2kHz;
                case "Emg 4kHz":
                    return EmgAcqXType.Emg_4kHz;
                case "Emg500Hz Imu 0Hz":
                    return EmgAcqXType.Emg500Hz_Imu__0Hz;
                case "Emg1KHz Imu 0Hz":
                    return EmgAcqXType.Emg1KHz_Imu__0Hz;
                case "EMG X Pm":
                    return EmgAcqXType.EMG_X_Pm;
                case "EMG X Pf":
                    return EmgAcqXType.EMG_X_Pf;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqXType);
            }
        }
    }
}
