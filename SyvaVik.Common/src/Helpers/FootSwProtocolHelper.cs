/*
 * Converts FootSwProtocol between its enum value and a ushort code, with a method for each
 * direction. Codes 0x00, 0x01 and 0x02 map to FullFoot, HalfFoot and QuarterFoot. Any other code
 * or enum value throws DaqDeviceException with WrongFootSwProtocol, so there is no default
 * protocol. The two switches must list the same pairs to stay inverse.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    public static class FootSwProtocolHelper
    {
        public static FootSwProtocol ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0x00:
                    return FootSwProtocol.FullFoot;
                case 0x01:
                    return FootSwProtocol.HalfFoot;
                case 0x02:
                    return FootSwProtocol.QuarterFoot;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongFootSwProtocol);
            }


        }
        /// <summary>
        /// For example ConvertEnumToUShort(HalfFoot) returns 0x01, which ConvertUShortToEnum turns
        /// back into HalfFoot.
        /// </summary>
        public static ushort ConvertEnumToUShort(FootSwProtocol value)
        {
            switch (value)
            {
                case FootSwProtocol.FullFoot:
                    return 0x00;
                case FootSwProtocol.HalfFoot:
                    return 0x01;
                case FootSwProtocol.QuarterFoot:
                    return 0x02;
                default:
                    throw new Exceptions.DaqDeviceException(Exceptions.DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongFootSwProtocol);
            }

        }
    }
}
