/*
 * Holds a fixed permission table that decides which device actions may run in each device state.
 * The static constructor builds a bool grid with one row per DeviceState value and one column per
 * DeviceAction value, all false, and sets only the listed pairs to true. Each lookup then reads a
 * single cell.
 */
using System;
using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.Helpers;

namespace WelvoRo.DaqSys
{
    internal static class DeviceActionAllowed
    {
        /// <summary>
        /// Rows are states and columns are actions, at the indices the two helpers return; any pair
        /// not set below stays false.
        /// </summary>
        private static readonly Boolean[,] _actionsAllowedTable;

        static DeviceActionAllowed()
        {
            // Sized from the enum value counts, so a helper returning a value at or above its
            // count would make that lookup throw IndexOutOfRangeException.
            _actionsAllowedTable =
                new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.NotConnected),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SearchSensor)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.NotConnected),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetSoftwareVersion)] = true;

            // SearchingDevices permits only stopping the search.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.SearchingDevices),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopSearchingForSensors)] = true;

            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DeviceAvailable),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConnectSensor)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DeviceAvailable),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SearchSensor)] = true;

            // Idle permits the most actions: capture start, search, connect, disconnect, battery
            // reading and LED control.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartCapturing)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SearchSensor)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConnectSensor)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DisconnectSensor)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetBatteryLevel)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TurnSensorLedOn)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TurnSensorLedOff)] = true;

            // Capturing permits only StopCapturing. Connecting has no entry at all, so every
            // action is refused while connecting.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopCapturing)] = true;
        }

        internal static bool IsActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            // Example: (Idle, StartCapturing) is true, while (Capturing, StartCapturing) and any
            // action in Connecting read an unset cell and return false.
            return _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(state),
                DeviceActionHelper.ConvertEnumToUShort(action)];
        }
    }
}
