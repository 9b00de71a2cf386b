/*
 * Converts ImuAcqBType between its enum value, a ushort code and a display string, with a method
 * for each direction. Six modes use consecutive codes 0x00 to 0x05, in the order
 * RawAccGyroMagData_400Hz, RawAccGyroData_500Hz, Fused6xData_400Hz, Fused9xData_400Hz,
 * Mixed6xData_200Hz and Mixed9xData_200Hz. Each display string is the enum member name with its
 * underscore replaced by a space. Any input outside these pairs throws DaqDeviceException with
 * WrongCaptureConfigurationImuAcqBType, so callers never receive a default mode. The four switches
 * must list the same six members to stay inverse to each other.
 */
using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    public static class ImuAcqBTypeHelper
    {
        /// <summary>
        /// Codes are zero-based and contiguous; for example 0x03 returns Fused9xData_400Hz and 0x06
        /// throws.
        /// </summary>
        public static ImuAcqBType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x00:
                    return ImuAcqBType.RawAccGyroMagData_400Hz;
                case 0x01:
                    return ImuAcqBType.RawAccGyroData_500Hz;
                case 0x02:
                    return ImuAcqBType.Fused6xData_400Hz;
                case 0x03:
                    return ImuAcqBType.Fused9xData_400Hz;
                case 0x04:
                    return ImuAcqBType.Mixed6xData_200Hz;
                case 0x05:
                    return ImuAcqBType.Mixed9xData_200Hz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqBType);
            }


        }
        /// <summary>
        /// This is the inverse of ConvertUShortToEnum: ConvertEnumToUShort(Mixed6xData_200Hz)
        /// returns 0x04, which decodes back to Mixed6xData_200Hz.
        /// </summary>
        public static ushort ConvertEnumToUShort(ImuAcqBType value)
        {
            switch (value)
            {
                case ImuAcqBType.RawAccGyroMagData_400Hz:
                    return 0x00;
                case ImuAcqBType.RawAccGyroData_500Hz:
                    return 0x01;
                case ImuAcqBType.Fused6xData_400Hz:
                    return 0x02;
                case ImuAcqBType.Fused9xData_400Hz:
                    return 0x03;
                case ImuAcqBType.Mixed6xData_200Hz:
                    return 0x04;
                case ImuAcqBType.Mixed9xData_200Hz:
                    return 0x05;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqBType);
            }

        }
        /// <summary>
        /// For example RawAccGyroData_500Hz becomes "RawAccGyroData 500Hz"; ConvertStringToEnum
        /// accepts exactly these six strings back.
        /// </summary>
        public static String ConvertEnumToString(ImuAcqBType value)
        {
            switch (value)
            {
                case ImuAcqBType.RawAccGyroMagData_400Hz:
                    return "RawAccGyroMagData 400Hz";
                case ImuAcqBType.RawAccGyroData_500Hz:
                    return "RawAccGyroData 500Hz";
                case ImuAcqBType.Fused6xData_400Hz:
                    return "Fused6xData 400Hz";
                case ImuAcqBType.Fused9xData_400Hz:
                    return "Fused9xData 400Hz";
                case ImuAcqBType.Mixed6xData_200Hz:
                    return "Mixed6xData 200Hz";
                case ImuAcqBType.Mixed9xData_200Hz:
                    return "Mixed9xData 200Hz";
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqBType);
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive, so the underscore form "Fused6xData_400Hz" or a
        /// lowercase variant throws; a null string also reaches the default branch and throws.
        /// </summary>
        public static ImuAcqBType ConvertStringToEnum(String str)
        {
            switch (str)
            {
                case "RawAccGyroMagData 400Hz":
                    return ImuAcqBType.RawAccGyroMagData_400Hz;
                case "RawAccGyroData 500Hz":
                    return ImuAcqBType.RawAccGyroData_500Hz;
                case "Fused6xData 400Hz":
                    return ImuAcqBType.Fused6xData_400Hz;
                case "Fused9xData 400Hz":
                    return ImuAcqBType.Fused9xData_400Hz;
                case "Mixed6xData 200Hz":
                    return ImuAcqBType.Mixed6xData_200Hz;
                case "Mixed9xData 200Hz":
                    return ImuAcqBType.Mixed9xData_200Hz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqBType);
            }
        }
    }
}
