using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers {
    /// <summary>
    ///   Helper class for DataAvailableEventPeriod values.
    /// </summary>
    public static class DataAvailableEventPeriodHelper {
        /// <summary>
        ///   Convert a ushort value into an DataAvailableEventPeriod value.
        /// </summary>
        /// <param name="period">The ushort value to convert.</param>
        /// <returns>An DataAvailableEventPeriod value.</returns>
        public static DataAvailableEventPeriod ConvertUShortToEnum(UInt16 period) {
            // The protocol value is the period in milliseconds itself. Only 100, 50, 25 and 10 are
            // accepted. Anything else, including 0, throws a device exception with the
            // capture-configuration error.
            switch (period) {
                case 100: {
                        return DataAvailableEventPeriod.ms_100;
                    }

                case 50: {
                        return DataAvailableEventPeriod.ms_50;
                    }

                case 25: {
                        return DataAvailableEventPeriod.ms_25;
                    }

                case 10: {
                        return DataAvailableEventPeriod.ms_10;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationDataAvailableEventPeriod);
                    }
            }
        }

        /// <summary>
        ///   Convert an DataAvailableEventPeriod value into a ushort value.
        /// </summary>
        /// <param name="period">The DataAvailableEventPeriod value to convert.</param>
        /// <returns>A ushort value.</returns>
        public static UInt16 ConvertEnumToUShort(DataAvailableEventPeriod period) {
            // This is the inverse of ConvertUShortToEnum. It returns milliseconds, for example 25
            // for ms_25.
            switch (period) {
                case DataAvailableEventPeriod.ms_100: {
                        return 100;
                    }

                case DataAvailableEventPeriod.ms_50: {
                        return 50;
                    }

                case DataAvailableEventPeriod.ms_25: {
                        return 25;
                    }

                case DataAvailableEventPeriod.ms_10: {
                        return 10;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationDataAvailableEventPeriod);
                    }
            }
        }
    }
}
