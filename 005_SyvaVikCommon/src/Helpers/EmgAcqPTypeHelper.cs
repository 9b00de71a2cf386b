using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Maps the EMG-plus-accelerometer acquisition modes to and from their device codes and
    /// display text.
    /// </summary>
    public static class EmgAcqPTypeHelper
    {
        /// <summary>
        /// Only codes 0 to 2 are accepted. Any other code throws.
        /// </summary>
        public static EmgAcqPType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x00:
                    return EmgAcqPType.Emg_2kHz_Acc_142Hz;
                case 0x01:
                    return EmgAcqPType.EMG_P_Pm;
                case 0x02:
                    return EmgAcqPType.Disabled;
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
                case EmgAcqPType.EMG_P_Pm:
                    return 0x01;
                case EmgAcqPType.Disabled:
                    return 0x02;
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
                case EmgAcqPType.EMG_P_Pm:
                    return "EMG P Pm";
                case EmgAcqPType.Disabled:
                    return "Disabled";
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqPType);
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive; a null string throws.
        /// </summary>
        public static EmgAcqPType ConvertStringToEnum(String str)
        {
            switch (str)
            {
                case "Emg 2kHz Acc 142Hz":
                    return EmgAcqPType.Emg_2kHz_Acc_142Hz;
                case "EMG P Pm":
                    return EmgAcqPType.EMG_P_Pm;
                case "Disabled":
                    return EmgAcqPType.Disabled;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqPType);
            }
        }
    }
}
