using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Helper class to invert InsoleRfProtocol from/to ushort or string
    /// </summary>
    public class InsoleRfProtocolHelper
    {
        /// <summary>
        /// Invert UShort to <see cref="InsoleRfProtocol"/>
        /// </summary>
        /// <param name="value">ushort value to invert</param>
        /// <returns><see cref="InsoleRfProtocol"/> result</returns>
        public static InsoleRfProtocol ConvertUShortToEnum(ushort value)
        {
            // Only 0 and 1 are valid; any other code throws.
            switch (value)
            {
                case 0: return InsoleRfProtocol.PROPRIETARY_PROTOCOL;
                case 1: return InsoleRfProtocol.BT_PROTOCOL;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongInsoleRFProtocol);
        }

        /// <summary>
        /// Invert <see cref="InsoleRfProtocol"/> to ushort value
        /// </summary>
        /// <param name="value"><see cref="InsoleRfProtocol"/> value to invert</param>
        /// <returns>ushort result</returns>
        public static ushort ConvertEnumToUShort(InsoleRfProtocol value)
        {
            // Must stay the inverse of ConvertUShortToEnum.
            switch (value)
            {
                case InsoleRfProtocol.PROPRIETARY_PROTOCOL: return 0;
                case InsoleRfProtocol.BT_PROTOCOL: return 1;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongInsoleRFProtocol);
        }

        /// <summary>
        /// Invert <see cref="InsoleRfProtocol"/> to string value
        /// </summary>
        /// <param name="value"><see cref="InsoleRfProtocol"/> value to invert</param>
        /// <returns>string result</returns>
        public static string ConvertEnumToString(InsoleRfProtocol value)
        {
            // These labels are also the keys that ConvertStringToEnum accepts.
            switch (value)
            {
                case InsoleRfProtocol.PROPRIETARY_PROTOCOL: return "Proprietary RF protocol";
                case InsoleRfProtocol.BT_PROTOCOL: return "Bluetooth protocol";
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongInsoleRFProtocol);
        }

        /// <summary>
        /// <see cref="string"/> to <see cref="InsoleRfProtocol"/> value
        /// </summary>
        /// <param name="str">string value to invert</param>
        /// <returns><see cref="InsoleRfProtocol"/> result</returns>
        public static InsoleRfProtocol ConvertStringToEnum(string str)
        {
            // Matching is exact and case sensitive; any other text throws.
            switch (str)
            {
                case "Proprietary RF protocol": return InsoleRfProtocol.PROPRIETARY_PROTOCOL;
                case "Bluetooth protocol": return InsoleRfProtocol.BT_PROTOCOL;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongInsoleRFProtocol);
        }
    }
}
