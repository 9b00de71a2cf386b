/*
 * Gives each device state a fixed numeric code, from 0 for NotConnected to 6 for RemoteRecording,
 * in one direction only. Any other value throws a DaqDeviceException tagged WrongDeviceState.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers {
    /// <summary>
    ///   Helper class for DeviceState values.
    /// </summary>
    public static class DeviceStateHelper {
        /// <summary>
        ///   Convert an DeviceState value into a ushort value.
        /// </summary>
        /// <param name="value">The DeviceState value to convert.</param>
        /// <returns>A ushort value.</returns>
        public static UInt16 ConvertEnumToUShort(DeviceState value) {
            // The numbers follow the listed order. InitializingError (2) is kept apart from both
            // Initializing (1) and Idle (3), so an error during start-up has a code of its own.
            switch (value) {
                case DeviceState.NotConnected: {
                        return 0;
                    }

                case DeviceState.Initializing: {
                        return 1;
                    }

                case DeviceState.InitializingError: {
                        return 2;
                    }

                case DeviceState.Idle: {
                        return 3;
                    }

                case DeviceState.Capturing: {
                        return 4;
                    }

                case DeviceState.ReadingSensorMemory: {
                        return 5;
                    }

                case DeviceState.RemoteRecording: {
                        return 6;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongDeviceState);
                    }
            }
        }
    }
}
