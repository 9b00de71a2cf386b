/*
 * Answers whether a device command may be issued in a given device state by looking up a
 * two-dimensional boolean table. The static constructor fills the table once, state by state, and
 * the lookup method only reads it. Any state and action pair that is not listed stays false, so a
 * state with no block here refuses every action.
 */
namespace SyvaVik.Sys.I
{
    using System;
    using SyvaVik.Common.Definitions;
    using SyvaVik.Common.Helpers;

    /// <summary>
    /// Fixed table of which DeviceAction commands may be sent in each DeviceState. The table is
    /// built once and then only read. An action is allowed in the states in which the insole
    /// dongle's code issues it: the dongle's facts once it is initialised; configuration, the
    /// starts, memory status and format, calibration and disconnection while idle; stopping,
    /// triggers and the configuration while capturing; the end of a memory download while
    /// downloading; the end of a memory recording while recording.
    /// </summary>
    internal static class IDeviceActionAllowed
    {
        #region Fields

        /// <summary>
        /// Rows are sized by the number of DeviceState values and columns by the number of
        /// DeviceAction values. Bool elements start false, so only the pairs the constructor sets
        /// become true.
        /// </summary>
        private static readonly bool[,] _actionsAllowedTable = new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];

        #endregion

        #region Constructors

        /// <summary>
        /// The runtime runs this once, before the first lookup, so callers never see a partly
        /// filled table.
        /// </summary>
        static IDeviceActionAllowed()
        {
            #region Idle_DeviceState
            // Idle has the widest set. It allows starting any of the three activities,
            // configuring, formatting, calibrating and disconnecting, plus the six
            // device-information queries that every populated state also allows.
            foreach (var action in new[]
            {
                DeviceAction.StartCapturing,
                DeviceAction.ConfigureCapture,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.StartReadingSensorMemory,
                DeviceAction.GetSensorMemoryStatus,
                DeviceAction.StartSensorMemoryRecording,
                DeviceAction.FormatSensorMemory,
                DeviceAction.CalibrateImuOffset,
                DeviceAction.DisconnectBtSensors,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                // The helper results are used directly as indices. A value at or past the table's
                // dimension would throw IndexOutOfRangeException here and make type initialisation
                // fail.
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion Idle_DeviceState

            #region Capturing_DeviceState
            // While capturing, StopCapturing is the only way to end the activity. The capture
            // configuration can be read and the internal trigger changed, but ConfigureCapture and
            // the other starts stay false.
            foreach (var action in new[]
            {
                DeviceAction.StopCapturing,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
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
            // Reading memory allows its own stop and reading the capture configuration, but not
            // changing the internal trigger.
            foreach (var action in new[]
            {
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
            // Remote recording has the narrowest set: its stop plus the device-information
            // queries. Even GetCaptureConfiguration is refused here.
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
        #endregion

        #region Internal Methods

        /// <summary>
        /// Example: (Capturing, StopCapturing) returns true, while (Idle, StopCapturing) and
        /// (Capturing, StartCapturing) return false because the constructor never set those cells.
        /// </summary>
        internal static bool IsActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            // Uses the same helper conversions as the constructor, so the row and column chosen
            // here match the cells it wrote.
            return _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)];
        }
        #endregion
    }
}
