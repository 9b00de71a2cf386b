/*
 * Translates the two analog acquisition modes between a numeric code, a display string and a
 * sample rate in hertz. Each conversion is a switch that pairs the two enum members with their
 * counterparts. Anything else, whether a code, a text or an out-of-range enum value, throws a
 * DaqDeviceException tagged WrongAnalogAcqType instead of being given a default.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers {
    public class AnalogAcqTypeHelper {
        /// <summary>
        /// Code 0 is the faster mode: 0 gives Analog_2kHz and 1 gives Analog_1kHz, which is the
        /// reverse of rate order. ConvertEnumToUShort must keep the same pairing so a value written
        /// and read back is unchanged.
        /// </summary>
        public static AnalogAcqType ConvertUShortToEnum(UInt16 value) {
            switch (value) {
                case 0: {
                        return AnalogAcqType.Analog_2kHz;
                    }

                case 1: {
                        return AnalogAcqType.Analog_1kHz;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongAnalogAcqType);
                    }
            }
        }

        public static UInt16 ConvertEnumToUShort(AnalogAcqType value) {
            switch (value) {
                case AnalogAcqType.Analog_2kHz: {
                        return 0;
                    }

                case AnalogAcqType.Analog_1kHz: {
                        return 1;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongAnalogAcqType);
                    }
            }
        }

        public static String ConvertEnumToString(AnalogAcqType value) {
            switch (value) {
                case AnalogAcqType.Analog_2kHz: {
                        return "Analog 2kHz";
                    }

                case AnalogAcqType.Analog_1kHz: {
                        return "Analog 1kHz";
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongAnalogAcqType);
                    }
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and a null string falls to the default and throws.
        /// The only texts accepted are the ones ConvertEnumToString returns.
        /// </summary>
        public static AnalogAcqType ConvertStringToEnum(String str) {
            switch (str) {
                case "Analog 2kHz": {
                        return AnalogAcqType.Analog_2kHz;
                    }

                case "Analog 1kHz": {
                        return AnalogAcqType.Analog_1kHz;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongAnalogAcqType);
                    }
            }
        }

        /// <summary>
        /// Returns samples per second, for example 2000 for Analog_2kHz and 1000 for Analog_1kHz.
        /// Unlike the 0 or 1 from ConvertEnumToUShort, this is a real rate that can be used in
        /// arithmetic.
        /// </summary>
        public static UInt16 GetAnalogSampleRateFromAnalogAcqType(AnalogAcqType analogAcqType) {
            switch (analogAcqType) {
                case AnalogAcqType.Analog_2kHz: {
                        return 2000;
                    }

                case AnalogAcqType.Analog_1kHz: {
                        return 1000;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongAnalogAcqType);
                    }
            }
        }
    }
}
