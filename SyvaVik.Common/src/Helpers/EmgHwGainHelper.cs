/*
 * Converts EmgHwGain between its enum value and a ushort code. The code is the gain factor itself:
 * 0x01F4 (500) maps to g_500 and 0x03E8 (1000) maps to g_1000. Any other code or enum value throws
 * DaqDeviceException with WrongEmgHwGain.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    public class EmgHwGainHelper
    {
        /// <summary>
        /// Passing the decimal gain works directly, for example ConvertUShortToEnum(1000) returns
        /// g_1000, while 750 throws.
        /// </summary>
        public static EmgHwGain ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x01F4:
                    return EmgHwGain.g_500;
                case 0x03E8:
                    return EmgHwGain.g_1000;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongEmgHwGain);
            }


        }
        public static ushort ConvertEnumToUShort(EmgHwGain value)
        {
            switch (value)
            {
                case EmgHwGain.g_500:
                    return 0x01F4;
                case EmgHwGain.g_1000:
                    return 0x03E8;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongEmgHwGain);
            }
        }
    }
}
