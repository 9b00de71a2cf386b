using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace SyvaVik.Sys.A
{
    /// <summary>
    /// A deny-by-default permission matrix: an operation is allowed in a state only if its cell is
    /// set below. A new DeviceAction or DeviceState member gets a row or column automatically but
    /// is refused everywhere until a line here allows it. An action is allowed in the states in
    /// which the board's code issues it: starting, configuring, the trigger and the readings while
    /// idle; stopping, the trigger and the readings while capturing.
    /// </summary>
    internal static class ADeviceActionAllowed
    {
        /// <summary>
        /// Rows are DeviceState, columns are DeviceAction, each indexed by its helper's ushort
        /// conversion. The table is written only in the static constructor and read afterwards.
        /// </summary>
        private static readonly bool[,] _actionsAllowedTable;

        /// <summary>
        /// The CLR runs this once, before the first call to isActionAllowedInCurrentState. If it
        /// throws, for example because a conversion yields an index past the bounds, every later
        /// use of the class fails with TypeInitializationException.
        /// </summary>
        static ADeviceActionAllowed()
        {
            //initialize the truth table and set all elements to false
            _actionsAllowedTable = new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];


            #region Idle_DeviceState
            foreach (var action in new[]
            {
                DeviceAction.StartCapturing,
                DeviceAction.ConfigureCapture,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion Idle_DeviceState

            #region Capturing_DeviceState
            foreach (var action in new[]
            {
                DeviceAction.StopCapturing,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion Capturing_DeviceState
        }

        /// <summary>
        /// Returns true only for pairs set in the static constructor; every other pair is refused.
        /// Indexes come from the same helpers used to fill the table, so both sides must map a
        /// member to the same row or column. A value that maps outside the table throws
        /// IndexOutOfRangeException rather than returning false.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            // Each lookup costs two enum conversions and one array read, so callers can check
            // before every operation.
            return _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)];
        }
    }
}
