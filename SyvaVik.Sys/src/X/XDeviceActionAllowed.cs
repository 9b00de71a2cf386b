/*
 * Answers permission questions for a device by looking up a two-dimensional bool table, with rows
 * indexed by state and columns by action, both converted to ushort through the helper classes. The
 * static constructor fills the table once and sets true only for the pairs listed in its four
 * state regions. Every other pair keeps the default false. The lookup method only reads the table,
 * so any caller can query it once the type has been touched.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;


namespace SyvaVik.Sys.X
{
    /// <summary>
    /// Static gate that answers whether a device in a given DeviceState may perform a given
    /// DeviceAction. The answer comes from one fixed table built once in the static constructor.
    /// Callers ask before acting and do not change the table at run time. Idle allows every
    /// command; capturing allows stopping, the trigger, the analog outputs and the readings;
    /// reading the sensor memory and remote recording allow their own stop and the readings.
    /// NotConnected, Initializing and InitializingError allow nothing.
    /// </summary>
    internal static class XDeviceActionAllowed
    {


        /// <summary>
        /// The runtime runs this constructor once, before the first call to the lookup, so no query
        /// can see a half-filled table.
        /// </summary>
        static XDeviceActionAllowed()
        {
            // The dimensions are the member counts of the two enums, and a new bool array starts
            // all false, so a state with no region below denies every action. Each converted index
            // must be below the matching count, or indexing throws IndexOutOfRangeException.
            _actionsAllowedTable = new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];

            #region Idle_DeviceState
            // Idle gets the widest list, including starting capture, reading or recording sensor
            // memory, updating firmware and accessing the EEPROM.
            foreach (var action in new[]
            {
                DeviceAction.StartCapturing,
                DeviceAction.StartReadingSensorMemory,
                DeviceAction.ConfigureCapture,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.ConfigureAnalogOutputs,
                DeviceAction.GetAnalogOutputsConfiguration,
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
                DeviceAction.EnableSensorWiFi,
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
                // An action listed twice for a state only sets the same cell to true again, so
                // order and duplicates in these lists do not change the result.
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion Idle_DeviceState

            #region Capturing_DeviceState
            // StartCapturing and ConfigureCapture are absent here. For example, Capturing with
            // StopCapturing yields true, while Capturing with StartCapturing stays false.
            foreach (var action in new[]
            {
                DeviceAction.StopCapturing,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.ConfigureAnalogOutputs,
                DeviceAction.GetAnalogOutputsConfiguration,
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
            // Beyond the shared version and ID queries, this list adds only its own stop action
            // and GetCaptureConfiguration. Sensor configuration reads are not included.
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
            // Remote recording allows its own stop and GetSensorMemoryStatus, and unlike the
            // reading list it has no GetCaptureConfiguration.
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
        /// Returns true only for pairs set in the static constructor, and false for any combination
        /// not listed there. The same rule on index ranges as in the table's construction applies
        /// to both arguments.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            return _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)] == true;
        }


        /// <summary>
        /// Assigned only in the static constructor. Readonly keeps the array reference fixed, and
        /// no other code in this class writes its cells, so the table stays as built.
        /// </summary>
        private static readonly bool[,] _actionsAllowedTable;

    }
}
