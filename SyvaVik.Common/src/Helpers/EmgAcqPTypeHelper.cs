/*
 * Converts EmgAcqPType between its enum value, a ushort code and a display string, with a method
 * for each direction. Only one mapping exists: code 0x00 and the string "Emg 2kHz Acc 142Hz" both
 * stand for Emg_2kHz_Acc_142Hz. Any other input to any of the four methods throws
 * DaqDeviceException with unableToConvertParameter and WrongCaptureConfigurationEmgAcqPType, so
 * callers never get a fallback value. The methods share no state and can be called in any order.
 */
using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    public static class EmgAcqPTypeHelper
    {
        /// <summary>
        /// The ushort and enum methods are inverses, so
        /// ConvertEnumToUShort(ConvertUShortToEnum(0x00)) returns 0x00.
        /// </summary>
        public static EmgAcqPType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x00:
                    return EmgAcqPType.Emg_2kHz_Acc_142Hz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqPType);
            }


        }
        public static ushort ConvertEnumToUShort(EmgAcqPType value)
        {
            switch (value)
            {
                case EmgAcqPType.Emg_2kHz_Acc_142Hz:
                    return 0x00;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqPType);
            }

        }
        public static String ConvertEnumToString(EmgAcqPType value)
        {
            switch (value)
            {
                case EmgAcqPType.Emg_2kHz_Acc_142Hz:
                    return "Emg 2kHz Acc 142Hz";
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqPType);
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive, so "emg 2kHz acc 142Hz" throws; a null string also
        /// falls to the default branch and throws.
        /// </summary>
        public static EmgAcqPType ConvertStringToEnum(String str)
        {
            switch (str)
            {
                case "Emg 2kHz Acc 142Hz":
                    return EmgAcqPType.Emg_2kHz_Acc_142Hz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqPType);
            }
        }
    }
}
