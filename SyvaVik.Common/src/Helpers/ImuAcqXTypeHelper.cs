/*
 * Converts ImuAcqXType between its enum value, a ushort code and a display string, with a method
 * for each direction. The six modes have the same member names as ImuAcqBType but use codes 0x05
 * to 0x0A instead of 0x00 to 0x05. So a code decoded with the wrong helper gives a different mode
 * or throws: 0x05 is RawAccGyroMagData_400Hz here but Mixed9xData_200Hz in ImuAcqBTypeHelper. The
 * first two display strings also differ from the B variant, while the last four are the same. Any
 * input outside the mapped pairs throws DaqDeviceException with
 * WrongCaptureConfigurationImuAcqXType.
 */
using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    public static class ImuAcqXTypeHelper
    {
        /// <summary>
        /// Codes below 0x05 are rejected, so 0x00 throws here although it is valid for ImuAcqBType;
        /// 0x07 returns Fused6xData_400Hz.
        /// </summary>
        public static ImuAcqXType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x05:
                    return ImuAcqXType.RawAccGyroMagData_400Hz;
                case 0x06:
                    return ImuAcqXType.RawAccGyroData_500Hz;
                case 0x07:
                    return ImuAcqXType.Fused6xData_400Hz;
                case 0x08:
                    return ImuAcqXType.Fused9xData_400Hz;
                case 0x09:
                    return ImuAcqXType.Mixed6xData_200Hz;
                case 0x0A:
                    return ImuAcqXType.Mixed9xData_200Hz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqXType);
            }


        }
        /// <summary>
        /// This must stay the inverse of ConvertUShortToEnum: Mixed9xData_200Hz encodes to 0x0A and
        /// 0x0A decodes back to Mixed9xData_200Hz.
        /// </summary>
        public static ushort ConvertEnumToUShort(ImuAcqXType value)
        {
            switch (value)
            {
                case ImuAcqXType.RawAccGyroMagData_400Hz:
                    return 0x05;
                case ImuAcqXType.RawAccGyroData_500Hz:
                    return 0x06;
                case ImuAcqXType.Fused6xData_400Hz:
                    return 0x07;
                case ImuAcqXType.Fused9xData_400Hz:
                    return 0x08;
                case ImuAcqXType.Mixed6xData_200Hz:
                    return 0x09;
                case ImuAcqXType.Mixed9xData_200Hz:
                    return 0x0A;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqXType);
            }

        }
        /// <summary>
        /// The two raw modes use strings that are not built from the member name, "RawAccGyro 400Hz
        /// RawMag 100Hz" and "RawAccGyro 500Hz", while the four fused and mixed modes use the
        /// member name with a space.
        /// </summary>
        public static String ConvertEnumToString(ImuAcqXType value)
        {
            switch (value)
            {
                case ImuAcqXType.RawAccGyroMagData_400Hz:
                    return "RawAccGyro 400Hz RawMag 100Hz";
                case ImuAcqXType.RawAccGyroData_500Hz:
                    return "RawAccGyro 500Hz";
                case ImuAcqXType.Fused6xData_400Hz:
                    return "Fused6xData 400Hz";
                case ImuAcqXType.Fused9xData_400Hz:
                    return "Fused9xData 400Hz";
                case ImuAcqXType.Mixed6xData_200Hz:
                    return "Mixed6xData 200Hz";
                case ImuAcqXType.Mixed9xData_200Hz:
                    return "Mixed9xData 200Hz";
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqXType);
            }
        }
        /// <summary>
        /// Only the strings produced by ConvertEnumToString are accepted, case-sensitive; for
        /// example "RawAccGyroMagData 400Hz" from ImuAcqBTypeHelper throws here, and so does a null
        /// string.
        /// </summary>
        public static ImuAcqXType ConvertStringToEnum(String str)
        {
            switch (str)
            {
                case "RawAccGyro 400Hz RawMag 100Hz":
                    return ImuAcqXType.RawAccGyroMagData_400Hz;
                case "RawAccGyro 500Hz":
                    return ImuAcqXType.RawAccGyroData_500Hz;
                case "Fused6xData 400Hz":
                    return ImuAcqXType.Fused6xData_400Hz;
                case "Fused9xData 400Hz":
                    return ImuAcqXType.Fused9xData_400Hz;
                case "Mixed6xData 200Hz":
                    return ImuAcqXType.Mixed6xData_200Hz;
                case "Mixed9xData 200Hz":
                    return ImuAcqXType.Mixed9xData_200Hz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqXType);
            }
        }
    }
}
