/*
 * Converts EmgAcqXType between its enum value, a ushort code and a display string, with a method
 * for each direction. Two modes are mapped: code 0x00 with "Emg 2kHz" is Emg_2kHz, and code 0x01
 * with "Emg 4kHz" is Emg_4kHz. Any input outside these pairs throws DaqDeviceException with
 * WrongCaptureConfigurationEmgAcqXType rather than falling back to a default mode. The methods are
 * stateless.
 */
using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    public static class EmgAcqXTypeHelper
    {
        /// <summary>
        /// Codes are consecutive from zero, so ConvertUShortToEnum(2) throws and
        /// ConvertUShortToEnum(1) returns Emg_4kHz.
        /// </summary>
        public static EmgAcqXType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x00:
                    return EmgAcqXType.Emg_2kHz;
                case 0x01:
                    return EmgAcqXType.Emg_4kHz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqXType);
            }


        }
        /// <summary>
        /// This must stay the exact inverse of ConvertUShortToEnum; if a new enum member is added
        /// to one switch but not the other, round-tripping that member throws.
        /// </summary>
        public static ushort ConvertEnumToUShort(EmgAcqXType value)
        {
            switch (value)
            {
                case EmgAcqXType.Emg_2kHz:
                    return 0x00;
                case EmgAcqXType.Emg_4kHz:
                    return 0x01;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqXType);
            }

        }
        public static String ConvertEnumToString(EmgAcqXType value)
        {
            switch (value)
            {
                case EmgAcqXType.Emg_2kHz:
                    return "Emg 2kHz";
                case EmgAcqXType.Emg_4kHz:
                    return "Emg 4kHz";
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqXType);
            }
        }
        /// <summary>
        /// Only the exact strings produced by ConvertEnumToString are accepted, case-sensitive; a
        /// null string reaches the default branch and throws.
        /// </summary>
        public static EmgAcqXType ConvertStringToEnum(String str)
        {
            switch (str)
            {
                case "Emg 2kHz":
                    return EmgAcqXType.Emg_2kHz;
                case "Emg 4kHz":
                    return EmgAcqXType.Emg_4kHz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqXType);
            }
        }
    }
}
