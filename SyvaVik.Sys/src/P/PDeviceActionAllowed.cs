/*
 * Answers whether a device action may be performed in a given device state by reading a
 * two-dimensional bool table. The static constructor builds the table from four fixed lists of
 * actions, one list per state. The single query method only reads the table, so its contents never
 * change after type initialisation. Callers need no setup call, because the runtime runs the
 * static constructor before the first query.
 */
using System;

using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace SyvaVik.Sys.P
{
    /// <summary>
    /// Static lookup of which DeviceAction may run in each DeviceState, filled once in the static
    /// constructor and only read afterwards. Rows are states and columns are actions, both indexed
    /// by the ushort that the helper classes return for each enum member. An action is allowed in
    /// the states in which the P receiver's code issues it: the receiver's facts once it is
    /// initialised; commands, configuration and the starts while idle; stopping, triggers, sync
    /// data and the configuration the transfer reads while capturing; the memory reading's own stop
    /// and restart while reading; the end of a remote recording while recording.
    /// </summary>
    internal static class PDeviceActionAllowed {
        /// <summary>
        /// Every cell starts as false, so a pair is allowed only if one of the constructor's loops
        /// set it, and the answer is false for everything else.
        /// </summary>
        static readonly bool[,] _actionsAllowedTable;

        /// <summary>
        /// If anything in here throws, for example a helper returning an index outside the array,
        /// the type fails to initialise and every later query throws TypeInitializationException.
        /// </summary>
        static PDeviceActionAllowed() {
            #region Allocate memory

            // Sized by the number of names each enum declares, so a newly added enum member gets a
            // row or column of its own, but it stays all false until it is listed below.
            _actionsAllowedTable =
                new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];

            #endregion Allocate memory

            #region Idle_DeviceState
            // Each loop writes into a single row, and only ever writes true, so listing an action
            // twice, or in several blocks, does no harm.
            foreach (var action in new[]
            {
                DeviceAction.StartCapturing,
                DeviceAction.ConfigureCapture,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.StartReadingSensorMemory,
                DeviceAction.StopReadingSensorMemory,
                DeviceAction.EnableDisableSensor,
                DeviceAction.ConfigureSensor,
                DeviceAction.GetSensorConfiguration,
                DeviceAction.EnableDisableAccelerometerOffsetDetection,
                DeviceAction.CheckSensorElectrodeImpedance,
                DeviceAction.ChangeSensorLedStatus,
                DeviceAction.StartSensorMemoryRecording,
                DeviceAction.ClearSensorMemory,
                DeviceAction.FormatSensorMemory,
                DeviceAction.EnableSensorMemory,
                DeviceAction.DisableSensorMemory,
                DeviceAction.CalibrateImuOffset,
                DeviceAction.SaveMPStatus,
                DeviceAction.GetDeviceRFChannel,
                DeviceAction.ChangeDeviceRFChannel,
                DeviceAction.ChangeSensorRFChannel,
                DeviceAction.AccessDeviceEEPROM,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                // The row index stays the same for the whole loop; only the column changes with
                // each listed action.
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion Idle_DeviceState

            #region Capturing_DeviceState
            // Capturing keeps only one setter, the trigger status change, so ConfigureCapture is
            // refused here while GetCaptureConfiguration is still answered.
            foreach (var action in new[]
            {
                DeviceAction.StopCapturing,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.WriteSyncData,
                DeviceAction.GetSensorConfiguration,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion Capturing_DeviceState

            #region ReadingSensorMemory_DeviceState
            // StartReadingSensorMemory is listed both here and under Idle, so a start request is
            // accepted whether or not a read is already in progress.
            foreach (var action in new[]
            {
                DeviceAction.StartReadingSensorMemory,
                DeviceAction.StopReadingSensorMemory,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion ReadingSensorMemory_DeviceState

            #region RemoteRecording_DeviceState
            // This is the narrowest row: apart from the six device fact queries shared by all four
            // blocks, only StopSensorMemoryRecording is accepted.
            foreach (var action in new[]
            {
                DeviceAction.StopSensorMemoryRecording,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.RemoteRecording),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion RemoteRecording_DeviceState

        }

        /// <summary>
        /// Any state may be passed, not just the device's present one, and a state with no block
        /// above yields false for every action. For example, (Capturing, ConfigureCapture) finds a
        /// cell that was never set and returns false, while (Idle, ConfigureCapture) returns true.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action) {
            // Both conversions must return values below the enum member counts used at allocation;
            // otherwise the array access throws IndexOutOfRangeException instead of returning
            // false.
            return
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(state),
                    DeviceActionHelper.ConvertEnumToUShort(action)];
        }
    }
}
