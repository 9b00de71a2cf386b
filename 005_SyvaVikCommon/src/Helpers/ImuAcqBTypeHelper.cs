using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Maps the IMU acquisition mode to and from its device code and display text.
    /// </summary>
    public static class ImuAcqBTypeHelper
    {
        /// <summary>
        /// The codes run from 0 in enum order. ImuAcqXTypeHelper uses 5 to 10 for modes of the
        /// same names, so the two code spaces must not be mixed.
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
                case 0x06:
                    return ImuAcqBType.None;
                case 0x07:
                    return ImuAcqBType.B;
                case 0x08:
                    return ImuAcqBType.I;
                case 0x09:
                    return ImuAcqBType.Z;
                case 0x0A:
                    return ImuAcqBType.Z_I_M;
                case 0x0B:
                    return ImuAcqBType.Z_I;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqBType);
            }


        }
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
                case ImuAcqBType.None:
                    return 0x06;
                case ImuAcqBType.B:
                    return 0x07;
                case ImuAcqBType.I:
                    return 0x08;
                case ImuAcqBType.Z:
                    return 0x09;
                case ImuAcqBType.Z_I_M:
                    return 0x0A;
                case ImuAcqBType.Z_I:
                    return 0x0B;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqBType);
            }

        }
        /// <summary>
        /// The display text must match ConvertStringToEnum exactly. The texts here also differ from
        /// ImuAcqXTypeHelper for the raw modes, so text from one helper does not parse in the
        /// other.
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
                case ImuAcqBType.None:
                    return "None";
                case ImuAcqBType.B:
                    return "B";
                case ImuAcqBType.I:
                    return "I";
                case ImuAcqBType.Z:
                    return "Z";
                case ImuAcqBType.Z_I_M:
                    return "Z I M";
                case ImuAcqBType.Z_I:
                    return "Z I";
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqBType);
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive; a null string falls to the default branch and
        /// throws.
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
                case "None":
                    return ImuAcqBType.None;
                case "B":
                    return ImuAcqBType.B;
                case "I":
                    return ImuAcqBType.I;
                case "Z":
                    return ImuAcqBType.Z;
                case "Z I M":
                    return ImuAcqBType.Z_I_M;
                case "Z I":
                    return ImuAcqBType.Z_I;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqBType);
            }
        }
    }
}
