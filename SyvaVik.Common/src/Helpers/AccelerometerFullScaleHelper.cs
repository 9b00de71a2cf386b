using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers {
    /// <summary>
    ///   Helper class for AccelerometerFullScale values.
    /// </summary>
    public static class AccelerometerFullScaleHelper {
        /// <summary>
        ///   Convert a ushort value into an AccelerometerFullScale value.
        /// </summary>
        /// <param name="value">The ushort value to convert.</param>
        /// <returns>An AccelerometerFullScale value.</returns>
        public static AccelerometerFullScale ConvertUShortToEnum(UInt16 value) {
            // The ushort form is the range in g itself, so 2 maps to g_2 and 16 to g_16. Any other
            // value, including 0, is rejected with a device exception.
            switch (value) {
                case 2: {
                        return AccelerometerFullScale.g_2;
                    }

                case 4: {
                        return AccelerometerFullScale.g_4;
                    }

                case 8: {
                        return AccelerometerFullScale.g_8;
                    }

                case 16: {
                        return AccelerometerFullScale.g_16;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationAccelerometerFullScale);
                    }
            }
        }

        /// <summary>
        ///   Convert an AccelerometerFullScale value into a ushort value.
        /// </summary>
        /// <param name="value">The AccelerometerFullScale value to convert.</param>
        /// <returns>A ushort value.</returns>
        public static UInt16 ConvertEnumToUShort(AccelerometerFullScale value) {
            // This is the inverse of ConvertUShortToEnum. The two must stay paired so that a value
            // read back converts to the same range.
            switch (value) {
                case AccelerometerFullScale.g_2: {
                        return 2;
                    }

                case AccelerometerFullScale.g_4: {
                        return 4;
                    }

                case AccelerometerFullScale.g_8: {
                        return 8;
                    }

                case AccelerometerFullScale.g_16: {
                        return 16;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationAccelerometerFullScale);
                    }
            }
        }

        /// <summary>
        ///   Convert an AccelerometerFullScale value into a byte value.
        /// </summary>
        /// <param name="value">The AccelerometerFullScale value to convert.</param>
        /// <returns>A byte value.</returns>
        public static byte ConvertEnumToByte(AccelerometerFullScale value) {
            // The byte code runs opposite to the range: the smallest range, 2 g, is 3 and the
            // largest, 16 g, is 0. This code differs from the ushort form and the two must not be
            // mixed.
            switch (value) {
                case AccelerometerFullScale.g_2: {
                        return 3;
                    }

                case AccelerometerFullScale.g_4: {
                        return 2;
                    }

                case AccelerometerFullScale.g_8: {
                        return 1;
                    }

                case AccelerometerFullScale.g_16: {
                        return 0;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationAccelerometerFullScale);
                    }
            }
        }

        /// <summary>
        ///   Convert a byte value into an AccelerometerFullScale value.
        /// </summary>
        /// <param name="value">The byte value to convert.</param>
        /// <returns>An AccelerometerFullScale value.</returns>
        public static AccelerometerFullScale ConvertByteToEnum(byte value) {
            // Unlike the other converters this one never throws. Any byte outside 0 to 3 falls
            // back to g_16, the same result as code 0, so a bad byte cannot be told apart from a
            // real 16 g setting.
            switch (value) {
                case 3: {
                        return AccelerometerFullScale.g_2;
                    }

                case 2: {
                        return AccelerometerFullScale.g_4;
                    }

                case 1: {
                        return AccelerometerFullScale.g_8;
                    }

                case 0: {
                        return AccelerometerFullScale.g_16;
                    }

                default: {
                        return AccelerometerFullScale.g_16;
                    }
            }
        }
    }
}
