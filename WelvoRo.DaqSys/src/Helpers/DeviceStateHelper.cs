/*
 * Translates each DeviceState into a ushort code whose numbering differs from the enum's
 * declaration order, so the enum cannot simply be cast.
 */
using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.Exceptions;

namespace WelvoRo.DaqSys.Helpers
{
    /// <summary>
    ///     This static class helps to covert the DeviceState enum to a ushort that can be used in the value set.
    /// </summary>
    internal class DeviceStateHelper
    {
        /// <summary>
        /// Example: SearchingDevices, declared second (value 1), maps to 4, while DeviceAvailable,
        /// declared third, maps to 1; Connecting, declared fourth, gets the last code 6.
        /// </summary>
        internal static ushort ConvertEnumToUShort(DeviceState value)
        {
            switch (value)
            {
                case (DeviceState.NotConnected):
                    {
                        return 0;
                    }

                case (DeviceState.DeviceAvailable):
                    {
                        return 1;
                    }

                case (DeviceState.Idle):
                    {
                        return 2;
                    }

                case (DeviceState.Capturing):
                    {
                        return 3;
                    }

                case (DeviceState.SearchingDevices):
                    {
                        return 4;
                    }

                case (DeviceState.Error):
                    {
                        return 5;
                    }

                case (DeviceState.Connecting):
                    {
                        return 6;
                    }

                // should not arrive here
                default:
                    {
                        // All seven declared states have cases, so only an out-of-range cast value
                        // lands here, raising the library's own exception with WrongDeviceState.
                        throw new DaqDeviceException(DaqDeviceExceptionType.UnableToConvertParameter,
                            DeviceError.WrongDeviceState);
                    }
            }
        }
    }
}
