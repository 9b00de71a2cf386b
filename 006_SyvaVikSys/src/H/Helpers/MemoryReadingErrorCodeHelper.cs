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
                    return DeviceError.OK;
                case 1:
                    return DeviceError.MemoryReadingTotalFileSizeError;
                case 2:
                    return DeviceError.MemoryReadingCurrentFileCorruptedError;
                case 3:
                    return DeviceError.MemoryReadingCRCChecksumError;
                case 4:
                    return DeviceError.MemoryReadingChunkSetChecksumError;
                case 5:
                    return DeviceError.MemoryReadingMissingChunkSetError;
                case 6:
                    return DeviceError.MemoryReadingIncompleteChunkSetError;
                case 7:
                    return DeviceError.MemoryReadingWrongEmgCalibrationDataLengthError;
                case 8:
                    return DeviceError.MemoryReadingWrongEmgCalibrationDataCrcChecksumError;
                default:
                    return DeviceError.UndefinedError;
            }
        }
    }
}
