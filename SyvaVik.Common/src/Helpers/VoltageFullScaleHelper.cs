/*
 * Converts the three voltage full-scale ranges between a numeric code, a display string and a
 * range in volts. The code methods mirror each other, as do the string methods, while
 * ConvertEnumToDouble gives the magnitude for arithmetic. Every method throws a DaqDeviceException
 * tagged WrongVoltageFullScale for input outside its table.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers {
    public class VoltageFullScaleHelper {
        /// <summary>
        /// The code counts down the range: 0 is 10 V, 1 is 5 V and 2 is 1 V. So a larger code means
        /// a smaller range, and the code is not the voltage itself. Code 3 or above throws.
        /// </summary>
        public static VoltageFullScale ConvertUShortToEnum(UInt16 value) {
            switch (value) {
                case 0: {
                        return VoltageFullScale.volt_10;
                    }

                case 1: {
                        return VoltageFullScale.volt_5;
                    }

                case 2: {
                        return VoltageFullScale.volt_1;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongVoltageFullScale);
                    }
            }
        }

        /// <summary>
        /// Mirrors ConvertUShortToEnum. For example volt_5 gives 1 here but 5.0 from
        /// ConvertEnumToDouble, so mixing up the two methods yields a wrong number without any
        /// error.
        /// </summary>
        public static UInt16 ConvertEnumToUShort(VoltageFullScale value) {
            switch (value) {
                case VoltageFullScale.volt_10: {
                        return 0;
                    }

                case VoltageFullScale.volt_5: {
                        return 1;
                    }

                case VoltageFullScale.volt_1: {
                        return 2;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongVoltageFullScale);
                    }
            }
        }

        /// <summary>
        /// Each string puts the number first, then a space and "Volt". ConvertStringToEnum matches
        /// these same texts, so the two must change together.
        /// </summary>
        public static String ConvertEnumToString(VoltageFullScale value) {
            switch (value) {
                case VoltageFullScale.volt_10: {
                        return "10 Volt";
                    }

                case VoltageFullScale.volt_5: {
                        return "5 Volt";
                    }

                case VoltageFullScale.volt_1: {
                        return "1 Volt";
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongVoltageFullScale);
                    }
            }
        }

        /// <summary>
        /// Accepts only the exact texts from ConvertEnumToString, such as "10 Volt". Texts like
        /// "10V" or "10 volt", and null, all throw.
        /// </summary>
        public static VoltageFullScale ConvertStringToEnum(String str) {
            switch (str) {
                case "10 Volt": {
                        return VoltageFullScale.volt_10;
                    }

                case "5 Volt": {
                        return VoltageFullScale.volt_5;
                    }

                case "1 Volt": {
                        return VoltageFullScale.volt_1;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongVoltageFullScale);
                    }
            }
        }

        /// <summary>
        ///   Convert a VoltageFullScale value into a double value.
        /// </summary>
        /// <param name="value">The VoltageFullScale value to convert.</param>
        /// <returns>A double value.</returns>
        public static double ConvertEnumToDouble(VoltageFullScale value) {
            // Returns the range in volts as a double, for example 10.0 for volt_10 and 1.0 for
            // volt_1. The result can enter floating-point arithmetic without a cast, unlike the 0
            // to 2 code from ConvertEnumToUShort.
            switch (value) {
                case VoltageFullScale.volt_10: {
                        return 10.0;
                    }

                case VoltageFullScale.volt_5: {
                        return 5.0;
                    }

                case VoltageFullScale.volt_1: {
                        return 1.0;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongVoltageFullScale);
                    }
            }
        }
    }
}
