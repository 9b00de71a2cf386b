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
            // The ushort is the rate in hertz itself, not an index; only the listed rates are
            // accepted.
            switch (value)
            {
                // 4000 Hz is the highest rate mapped.
                case 4000: return SamplingRate.Hz_4000;
                case 2000: return SamplingRate.Hz_2000;
                case 1000: return SamplingRate.Hz_1000;
                case 500: return SamplingRate.Hz_500;
                case 400: return SamplingRate.Hz_400;
                case 200: return SamplingRate.Hz_200;
                case 100: return SamplingRate.Hz_100;
                case 60: return SamplingRate.Hz_60;
                case 50: return SamplingRate.Hz_50;
                case 25: return SamplingRate.Hz_25;
                case 15: return SamplingRate.Hz_15;
                case 10: return SamplingRate.Hz_10;
                case 250: return SamplingRate.Hz_250;
                case 2500: return SamplingRate.Hz_2500;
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
                case SamplingRate.Hz_100: return 100;
                case SamplingRate.Hz_60: return 60;
                case SamplingRate.Hz_50: return 50;
                case SamplingRate.Hz_25: return 25;
                case SamplingRate.Hz_15: return 15;
                case SamplingRate.Hz_10: return 10;
                case SamplingRate.Hz_250: return 250;
                case SamplingRate.Hz_2500: return 2500;
            }
            // An unmapped enum value throws rather than returning a default rate.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationSamplingRate);
        }
    }
}
