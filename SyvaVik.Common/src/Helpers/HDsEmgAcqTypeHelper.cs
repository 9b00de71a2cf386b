/*
 * Converts HDsEmgAcqType between its enum value, a ushort code and a display string, and also
 * gives the sample rate for an acquisition type. Only one type is mapped: code 0x00 and the string
 * "HDsEmg 2kHz" stand for HDsEmg_2kHz, with a rate of 2000. Every method throws DaqDeviceException
 * with WrongHDsEmgAcqType for any other input. The methods share no state.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    public class HDsEmgAcqTypeHelper
    {
        /// <summary>
        /// Any code other than 0x00 throws, so for example 1 is rejected.
        /// </summary>
        public static HDsEmgAcqType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x00:
                    return HDsEmgAcqType.HDsEmg_2kHz;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongHDsEmgAcqType);
            }
        }
        public static ushort ConvertEnumToUShort(HDsEmgAcqType value)
        {
            switch (value)
            {
                case HDsEmgAcqType.HDsEmg_2kHz:
                    return 0x00;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongHDsEmgAcqType);
            }
        }

        public static String ConvertEnumToString(HDsEmgAcqType value)
        {
            switch (value)
            {
                case HDsEmgAcqType.HDsEmg_2kHz:
                    return "HDsEmg 2kHz";
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongHDsEmgAcqType);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; null also reaches the default branch and throws.
        /// </summary>
        public static HDsEmgAcqType ConvertStringToEnum(String str)
        {
            switch (str)
            {
                case "HDsEmg 2kHz":
                    return HDsEmgAcqType.HDsEmg_2kHz;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongHDsEmgAcqType);
            }
        }

        /// <summary>
        /// Returns the rate as a plain number (2000 for HDsEmg_2kHz), so a new acquisition type
        /// needs a case added here as well as in the conversion methods, or asking for its rate
        /// throws.
        /// </summary>
        public static ushort GetHDsEmgSampleRateFromHDsEmgAcqType(HDsEmgAcqType hdsEmgAcqType)
        {
            switch (hdsEmgAcqType)
            {
                case HDsEmgAcqType.HDsEmg_2kHz:
                    return 2000;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongHDsEmgAcqType);
            }
        }
    }
}
