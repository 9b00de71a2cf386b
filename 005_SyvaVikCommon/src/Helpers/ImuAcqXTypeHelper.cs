using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Maps the IMU acquisition mode to and from its device code and display text.
    /// </summary>
    public static class ImuAcqXTypeHelper
    {
        /// <summary>
        /// The codes run from 5 in enum order, so a code of 0 to 4 throws here. Codes 5 to 10 are
        /// offset by 5 from the B-type codes for the same modes.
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
                case 0x0B:
                    return ImuAcqXType.None;
                case 0x0C:
                    return ImuAcqXType.B;
                case 0x0D:
                    return ImuAcqXType.I;
                case 0x0E:
                    return ImuAcqXType.Z;
                case 0x0F:
                    return ImuAcqXType.Z_I_M;
                case 0x10:
                    return ImuAcqXType.Z_I;
                case 0x11:
                    return ImuAcqXType.ImuNoEmg_200Hz;
                case 0x12:
                    return ImuAcqXType.ImuNoEmg_1KHz;
                case 0x13:
                    return ImuAcqXType.ImuNoEmg_25Hz;
                case 0x14:
                    return ImuAcqXType.ImuNoEmg_2KHz;
                case 0x15:
                    return ImuAcqXType.ImuNoEmg_9KHz;
                case 0x16:
                    return ImuAcqXType.ImuNoEmg_25KHz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqXType);
            }


        }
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
                case ImuAcqXType.None:
                    return 0x0B;
                case ImuAcqXType.B:
                    return 0x0C;
                case ImuAcqXType.I:
                    return 0x0D;
                case ImuAcqXType.Z:
                    return 0x0E;
                case ImuAcqXType.Z_I_M:
                    return 0x0F;
                case ImuAcqXType.Z_I:
                    return 0x10;
                case ImuAcqXType.ImuNoEmg_200Hz:
                    return 0x11;
                case ImuAcqXType.ImuNoEmg_1KHz:
                    return 0x12;
                case ImuAcqXType.ImuNoEmg_25Hz:
                    return 0x13;
                case ImuAcqXType.ImuNoEmg_2KHz:
                    return 0x14;
                case ImuAcqXType.ImuNoEmg_9KHz:
                    return 0x15;
                case ImuAcqXType.ImuNoEmg_25KHz:
                    return 0x16;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqXType);
            }

        }
        /// <summary>
        /// The raw modes use text unlike their enum names; for example, RawAccGyroMagData_400Hz
        /// shows as "RawAccGyro 400Hz RawMag 100Hz". Keep each text identical to its
        /// ConvertStringToEnum case.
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
                case ImuAcqXType.None:
                    return "None";
                case ImuAcqXType.B:
                    return "B";
                case ImuAcqXType.I:
                    return "I";
                case ImuAcqXType.Z:
                    return "Z";
                case ImuAcqXType.Z_I_M:
                    return "Z I M";
                case ImuAcqXType.Z_I:
                    return "Z I";
                case ImuAcqXType.ImuNoEmg_200Hz:
                    return "ImuNoEmg 200Hz";
                case ImuAcqXType.ImuNoEmg_1KHz:
                    return "ImuNoEmg 1KHz";
                case ImuAcqXType.ImuNoEmg_25Hz:
                    return "ImuNoEmg 25Hz";
                case ImuAcqXType.ImuNoEmg_2KHz:
                    return "ImuNoEmg 2KHz";
                case ImuAcqXType.ImuNoEmg_9KHz:
                    return "ImuNoEmg 9KHz";
                case ImuAcqXType.ImuNoEmg_25KHz:
                    return "ImuNoEmg 25KHz";
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqXType);
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive; a null string throws. The B-type texts for the raw
        /// modes are not accepted here.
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
                case "None":
                    return ImuAcqXType.None;
                case "B":
                    return ImuAcqXType.B;
                case "I":
                    return ImuAcqXType.I;
                case "Z":
                    return ImuAcqXType.Z;
                case "Z I M":
                    return ImuAcqXType.Z_I_M;
                case "Z I":
                    return ImuAcqXType.Z_I;
                case "ImuNoEmg 200Hz":
                    return ImuAcqXType.ImuNoEmg_200Hz;
                case "ImuNoEmg 1KHz":
                    return ImuAcqXType.ImuNoEmg_1KHz;
                case "ImuNoEmg 25Hz":
                    return ImuAcqXType.ImuNoEmg_25Hz;
                case "ImuNoEmg 2KHz":
                    return ImuAcqXType.ImuNoEmg_2KHz;
                case "ImuNoEmg 9KHz":
                    return ImuAcqXType.ImuNoEmg_9KHz;
                case "ImuNoEmg 25KHz":
                    return ImuAcqXType.ImuNoEmg_25KHz;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqXType);
            }
        }
    }
}
