using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Helper class to invert SamplingRate from/to ushort
    /// </summary>
    public static class SamplingRateHelper
    {
        /// <summary>
        /// To convert ushort value to SamplingRate enum
        /// </summary>
        /// <param name="value">ushort value to convert in enum</param>
        /// <returns>SamplingRate result</returns>
        public static SamplingRate ConvertUShortToEnum(ushort value)
        {
            // The ushort is the rate in hertz itself, not an index; only the six listed rates are
            // accepted.
            switch (value)
            {
                // 4000 Hz is the highest rate mapped.
                case 4000: return SamplingRate.Hz_4000;
                case 2000: return SamplingRate.Hz_2000;
                case 1000: return SamplingRate.Hz_1000;
                case 500: return SamplingRate.Hz_500;
                case 400: return SamplingRate.Hz_400;
                // 200 Hz is the lowest rate mapped.
                case 200: return SamplingRate.Hz_200;
            }
            // Any other number, 0 included, throws.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationSamplingRate);
        }

        /// <summary>
        /// To convert enum value to ushort value
        /// </summary>
        /// <param name="value">enum value to convert in ushort</param>
        /// <returns>ushort result</returns>
        public static ushort ConvertEnumToUShort(SamplingRate value)
        {
            // Must stay the inverse of ConvertUShortToEnum.
            switch (value)
            {
                // The enum value Hz_4000 encodes as 4000.
                case SamplingRate.Hz_4000: return 4000;
                case SamplingRate.Hz_2000: return 2000;
                case SamplingRate.Hz_1000: return 1000;
                case SamplingRate.Hz_500: return 500;
                case SamplingRate.Hz_400: return 400;
                case SamplingRate.Hz_200: return 200;
            }
            // An unmapped enum value throws rather than returning a default rate.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationSamplingRate);
        }
    }
}
