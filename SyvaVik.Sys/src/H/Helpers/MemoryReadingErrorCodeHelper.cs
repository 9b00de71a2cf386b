/*
 * Turns an integer status code from a memory read into a DeviceError, with one case per known code
 * and a catch-all for the rest.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.H.Helpers
{
    static class MemoryReadingErrorCodeHelper
    {
        /// <summary>
        /// An error code of 0 means success. Any code outside 0 to 8, including a negative one,
        /// maps to UndefinedError.
        /// </summary>
        internal static DeviceError FromMemoryReadingErrorToDeviceErrorCode(int errCode) 
        {
            switch (errCode)
            {
                case 0:
                    return DeviceError.Success;
                // Codes 1 to 8 each map to the WiFiMemoryReadingError value with the same number,
                // so 3 gives WiFiMemoryReadingError3.
                case 1:
                    return DeviceError.WiFiMemoryReadingError1;
                case 2:
                    return DeviceError.WiFiMemoryReadingError2;
                case 3:
                    return DeviceError.WiFiMemoryReadingError3;
                case 4:
                    return DeviceError.WiFiMemoryReadingError4;
                case 5:
                    return DeviceError.WiFiMemoryReadingError5;
                case 6:
                    return DeviceError.WiFiMemoryReadingError6;
                case 7:
                    return DeviceError.WiFiMemoryReadingError7;
                case 8:
                    return DeviceError.WiFiMemoryReadingError8;
                // Every other code, such as 9 or -1, returns UnspecifiedError, so a new code needs
                // its own case to be told apart.
                default:
                    return DeviceError.UnspecifiedError;
            }
        }
    }
}
