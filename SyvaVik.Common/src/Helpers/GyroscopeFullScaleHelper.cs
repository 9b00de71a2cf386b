/*
 * Converts GyroscopeFullScale to and from two separate numeric encodings. In the ushort encoding
 * the code equals the dps value, so 0x00FA, 0x01F4, 0x03E8 and 0x07D0 are 250, 500, 1000 and 2000.
 * In the byte encoding the order is reversed, from 0x03 for dps_250 down to 0x00 for dps_2000. The
 * two encodings do not share any code values, so a value from one must not be decoded with the
 * other pair of methods. Unknown enum values throw DaqDeviceException with
 * WrongSensorConfigurationGyroscopeFullScale in both directions; unknown byte codes do not.
 */
using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    public static class GyroscopeFullScaleHelper
    {
        /// <summary>
        /// Accepts only the four dps values; for example 500 returns dps_500 and 3 throws, even
        /// though 3 is a valid byte-encoding code.
        /// </summary>
        public static GyroscopeFullScale ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x00FA:
                    return GyroscopeFullScale.dps_250;
                case 0x01F4:
                    return GyroscopeFullScale.dps_500;
                case 0x03E8:
                    return GyroscopeFullScale.dps_1000;
                case 0x07D0:
                    return GyroscopeFullScale.dps_2000;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationGyroscopeFullScale);
            }


        }
        public static ushort ConvertEnumToUShort(GyroscopeFullScale value)
        {
            switch (value)
            {
                case GyroscopeFullScale.dps_250:
                    return 0x00FA;
                case GyroscopeFullScale.dps_500:
                    return 0x01F4;
                case GyroscopeFullScale.dps_1000:
                    return 0x03E8;
                case GyroscopeFullScale.dps_2000:
                    return 0x07D0;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationGyroscopeFullScale);
            }
        }


        /// <summary>
        /// Despite the name this takes a ushort, and it never throws: any code other than 0x00 to
        /// 0x03, for example 7, falls into the default branch and returns dps_2000, the same result
        /// as 0x00.
        /// </summary>
        public static GyroscopeFullScale ConvertByteToEnum(ushort value)
        {
            switch (value)
            {
                case 0x03:
                    return GyroscopeFullScale.dps_250;
                case 0x02:
                    return GyroscopeFullScale.dps_500;
                case 0x01:
                    return GyroscopeFullScale.dps_1000;
                case 0x00:
                    return GyroscopeFullScale.dps_2000;
                default:
                    return GyroscopeFullScale.dps_2000;
            }


        }
        /// <summary>
        /// This is the inverse of ConvertByteToEnum for the four members:
        /// ConvertEnumToByte(dps_500) gives 0x02, and ConvertByteToEnum(0x02) gives dps_500 again.
        /// </summary>
        public static Byte ConvertEnumToByte(GyroscopeFullScale value)
        {
            switch (value)
            {
                case GyroscopeFullScale.dps_250:
                    return 0x03;
                case GyroscopeFullScale.dps_500:
                    return 0x02;
                case GyroscopeFullScale.dps_1000:
                    return 0x01;
                case GyroscopeFullScale.dps_2000:
                    return 0x00;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongSensorConfigurationGyroscopeFullScale);
            }
        }
    }
}
