using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.X.Helpers
{
    static class MemoryReadingErrorCodeHelper
    {
        /// <summary>
        /// Converts a raw memory-reading error code into a DeviceError. 0 means no error, and any
        /// code above 8 or below 0 becomes the generic reading failure.
        /// </summary>
        internal static DeviceError FromMemoryReadingErrorToDeviceErrorCode(int errCode)
        {
            switch (errCode)
            {
                case 0: return DeviceError.DeviceErrorNone;
                case 1: return DeviceError.DeviceErrorMemoryReadingSensorInfoFailed;
                case 2: return DeviceError.DeviceErrorMemoryReadingNotAvailable;
                case 3: return DeviceError.DeviceErrorMemoryReadingHeaderFailed;
                case 4: return DeviceError.DeviceErrorMemoryReadingHeaderWrongMarker;
                case 5: return DeviceError.DeviceErrorMemoryReadingTrialDataFailed;
                case 6: return DeviceError.DeviceErrorMemoryReadingTrialNumberChanged;
                case 7: return DeviceError.DeviceErrorMemoryReadingTrialDataWrongSize;
                case 8: return DeviceError.DeviceErrorMemoryReadingTrialDataTooMuch;
                default: return DeviceError.DeviceErrorMemoryReadingFailed;
            }
        }
    }
}
