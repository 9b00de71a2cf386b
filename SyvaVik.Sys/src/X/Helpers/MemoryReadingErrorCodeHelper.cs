/*
 * Translates a numeric memory-reading error code into a DeviceError. 0 is Success, 1 to 8 map to
 * the WiFi memory-reading error with the same number, and any other value, including negatives,
 * becomes UnspecifiedError.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.X.Helpers
{
    static class MemoryReadingErrorCodeHelper
    {
        internal static DeviceError FromMemoryReadingErrorToDeviceErrorCode(int errCode)
        {
            switch (errCode)
            {
                case 0: return DeviceError.Success;
                case 1: return DeviceError.WiFiMemoryReadingError1;
                case 2: return DeviceError.WiFiMemoryReadingError2;
                case 3: return DeviceError.WiFiMemoryReadingError3;
                case 4: return DeviceError.WiFiMemoryReadingError4;
                case 5: return DeviceError.WiFiMemoryReadingError5;
                case 6: return DeviceError.WiFiMemoryReadingError6;
                case 7: return DeviceError.WiFiMemoryReadingError7;
                case 8: return DeviceError.WiFiMemoryReadingError8;
                default: return DeviceError.UnspecifiedError;
            }
        }
    }
}
