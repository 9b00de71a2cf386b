using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers {
    /// <summary>
    ///   Helper class for EmgAcqBType values.
    /// </summary>
    public static class EmgAcqBTypeHelper {
        /// <summary>
        ///   Convert a ushort value into an EmgAcqBType value.
        /// </summary>
        /// <param name="value">The ushort value to convert.</param>
        /// <returns>An EmgAcqBType value.</returns>
        public static EmgAcqBType ConvertUShortToEnum(UInt16 value) {
            // Only one mode exists. Code 0 is Emg_1kHz, and every other code throws with the
            // EmgAcqBType capture-configuration error.
            switch (value) {
                case 0: {
                        return EmgAcqBType.Emg_1kHz;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqBType);
                    }
            }
        }

        /// <summary>
        ///   Convert an EmgAcqBType value into a ushort value.
        /// </summary>
        /// <param name="value">The EmgAcqBType value to convert.</param>
        /// <returns>A ushort value.</returns>
        public static UInt16 ConvertEnumToUShort(EmgAcqBType value) {
            switch (value) {
                case EmgAcqBType.Emg_1kHz: {
                        return 0;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqBType);
                    }
            }
        }

        /// <summary>
        ///   Convert an EmgAcqBType value into a string value.
        /// </summary>
        /// <param name="value">The EmgAcqBType value to convert.</param>
        /// <returns>A string value.</returns>
        public static String ConvertEnumToString(EmgAcqBType value) {
            // Returns the one supported display text. It must match ConvertStringToEnum exactly
            // for a round trip to work.
            switch (value) {
                case EmgAcqBType.Emg_1kHz: {
                        return "Emg 1kHz";
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqBType);
                    }
            }
        }

        /// <summary>
        ///   Convert a string value into an EmgAcqBType value.
        /// </summary>
        /// <param name="str">The string value to convert.</param>
        /// <returns>An EmgAcqBType value.</returns>
        public static EmgAcqBType ConvertStringToEnum(String str) {
            // Only the exact text "Emg 1kHz" is accepted. Different case or a null string throws.
            switch (str) {
                case "Emg 1kHz": {
                        return EmgAcqBType.Emg_1kHz;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationEmgAcqBType);
                    }
            }
        }
    }
}
