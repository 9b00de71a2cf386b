/*
 * Translates each DeviceAction into a fixed ushort code. The codes 0–10 follow the enum's
 * declaration order, but they are written out explicitly, so reordering or inserting enum members
 * leaves the codes already in use unchanged.
 */
using System;
using WelvoRo.DaqSys.Definitions;


namespace WelvoRo.DaqSys.Helpers
{
    /// <summary>
    /// This static class helps to covert the DeviceAction enum to a ushort that can be used in the value set.
    /// </summary>
    internal class DeviceActionHelper
    {
        /// <summary>
        /// Every declared member has a case; only a value cast from an integer outside the enum
        /// reaches the default branch.
        /// </summary>
        internal static ushort ConvertEnumToUShort(DeviceAction value)
        {
            switch (value)
            {
                case (DeviceAction.SearchSensor):
                    {
                        return 0;
                    }

                case (DeviceAction.StopSearchingForSensors):
                    {
                        return 1;
                    }

                case (DeviceAction.ConnectSensor):
                    {
                        return 2;
                    }

                case (DeviceAction.DisconnectSensor):
                    {
                        return 3;
                    }

                case (DeviceAction.StartCapturing):
                    {
                        return 4;
                    }

                case (DeviceAction.StopCapturing):
                    {
                        return 5;
                    }

                case (DeviceAction.GetSoftwareVersion):
                    {
                        return 6;
                    }

                case (DeviceAction.InstalledSensors):
                    {
                        return 7;
                    }

                case (DeviceAction.TurnSensorLedOn):
                    {
                        return 8;
                    }

                case (DeviceAction.TurnSensorLedOff):
                    {
                        return 9;
                    }

                // GetBatteryLevel holds the highest code, 10; a new action needs its own case
                // here, otherwise converting it throws.
                case (DeviceAction.GetBatteryLevel):
                    {
                        return 10;
                    }

                default:
                    {
                        // Unlike DeviceStateHelper, an unknown value raises
                        // ArgumentOutOfRangeException rather than DaqDeviceException.
                        throw new ArgumentOutOfRangeException(
                            nameof(value),
                            value,
                            null);
                    }
            }
        }
    }
}
