/*
 * Builds a fixed boolean table, indexed by device state and device action, once, and answers
 * lookups from it. The static constructor gives the table one row per DeviceState value and one
 * column per DeviceAction value. It then sets true only for the actions listed under Idle,
 * Capturing, ReadingSensorMemory and RemoteRecording, and every other cell keeps the default
 * false. isActionAllowedInCurrentState reads a single cell, so a state with no list allows no
 * action. Filling and lookup both turn enums into indexes through the same helper conversions, so
 * the two stay consistent.
 */
using System;
using CyUSB;
using SyvaVik.Common;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace SyvaVik.Sys.H
{
    /// <summary>
    /// Fixed table of which DeviceAction the hub may perform in each DeviceState. An action is
    /// allowed in the states in which the hub's code issues it: every command while idle; stopping,
    /// the trigger, the configurations and the readings while capturing; the end of a memory
    /// download while downloading; the end of a memory recording while recording. NotConnected,
    /// Initializing and InitializingError allow nothing.
    /// </summary>
    static class HDeviceActionAllowed
    {
        /// <summary>
        /// Rows are DeviceState indexes and columns are DeviceAction indexes; the table is written
        /// only in the static constructor and only read afterwards.
        /// </summary>
        static readonly bool[,] _actionsAllowedTable;

        /// <summary>
        /// The runtime runs this once, before the first lookup; if it throws, every later use of
        /// the class fails with a TypeInitializationException.
        /// </summary>
        static HDeviceActionAllowed()
        {
            // Sizing by enum member count requires each converted enum value to be below that
            // count, or the assignments and lookups throw IndexOutOfRangeException.
            _actionsAllowedTable = new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];

            #region Idle_DeviceState
            foreach (var action in new[]
            {
                DeviceAction.StartCapturing,
                DeviceAction.StartReadingSensorMemory,
                DeviceAction.ConfigureCapture,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.EnableDisableSensor,
                DeviceAction.ConfigureSensor,
                DeviceAction.GetSensorConfiguration,
                DeviceAction.SetSensorSleepMode,
                DeviceAction.CheckSensorElectrodeImpedance,
                DeviceAction.GetSensorMemoryStatus,
                DeviceAction.GetSensorInfo,
                DeviceAction.ChangeSensorLedStatus,
                DeviceAction.StartSensorMemoryRecording,
                DeviceAction.FormatSensorMemory,
                DeviceAction.GoToSensorSystemOff,
                DeviceAction.CalibrateEmgOffset,
                DeviceAction.CalibrateImuOffset,
                DeviceAction.SaveMPStatus,
                DeviceAction.ChangeSensorRFChannel,
                DeviceAction.ChangeDeviceRFChannel,
                DeviceAction.EnableDeviceWiFi,
                DeviceAction.DisableWiFi,
                DeviceAction.AccessDeviceEEPROM,
                DeviceAction.UpDateDeviceFirmware,
                DeviceAction.SaveConfigurationOnDevice,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceRFChannel,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceFixedMemoryId,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceCurrentTrialId,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                // Only true is ever written, so listing an action twice is harmless and an action
                // left out stays forbidden.
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion Idle_DeviceState

            #region Capturing_DeviceState
            // Capturing allows a smaller set than Idle: ConfigureCapture is listed only under
            // Idle, so the cell for Capturing and ConfigureCapture stays false.
            foreach (var action in new[]
            {
                DeviceAction.StopCapturing,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.GetSensorConfiguration,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceRFChannel,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceFixedMemoryId,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceCurrentTrialId,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.Capturing),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion Capturing_DeviceState

            #region ReadingSensorMemory_DeviceState
            // While reading sensor memory, the only state-changing action is
            // StopReadingSensorMemory; the rest only query configuration or device information.
            foreach (var action in new[]
            {
                DeviceAction.StopReadingSensorMemory,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceRFChannel,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceFixedMemoryId,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceCurrentTrialId,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadingSensorMemory),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion ReadingSensorMemory_DeviceState

            #region RemoteRecording_DeviceState
            // RemoteRecording adds GetSensorMemoryStatus to the device queries, so the recording
            // can be checked while StartSensorMemoryRecording stays blocked until the state
            // changes.
            foreach (var action in new[]
            {
                DeviceAction.StopSensorMemoryRecording,
                DeviceAction.GetSensorMemoryStatus,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceRFChannel,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceFixedMemoryId,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceCurrentTrialId,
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
        /// Returns true only for pairs set in the constructor; for example, Capturing with
        /// StopCapturing gives true, and Idle with StopCapturing gives false.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            // The lookup uses the same conversions as the constructor, so a pair is found at
            // exactly the cell that was set for it.
            return _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)];
        }
    }
}
