/*
 * Builds a fixed table of which device actions may run in which device state, and answers lookups
 * against it. The static constructor fills the table one state at a time, marking each listed pair
 * true. It uses the helpers' ushort conversions of each enum as the row and column indexes. Every
 * pair not marked stays false, so an action is refused unless it is listed for that state. The
 * table is written only in the constructor, which the runtime runs once before the first lookup;
 * after that, isActionAllowedInCurrentState only reads it.
 */
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace SyvaVik.Sys.B
{
    /// <summary>
    /// An action is allowed in the states in which the sensors' code issues it: the search while
    /// not connected or after a failed one; every command while idle; stopping, disconnecting,
    /// the trigger, the configurations and the readings while capturing; the memory reading and
    /// the readings while reading the memory.
    /// </summary>
    internal static class BDeviceActionAllowed
    {
        /// <summary>
        /// Rows are states and columns are actions, sized by the number of values each enum
        /// declares. A lookup works only while ConvertEnumToUShort returns an index below that
        /// count; otherwise the array access throws IndexOutOfRangeException. A new bool array
        /// starts all false, which acts as the deny default.
        /// </summary>
        static readonly bool[,] _actionsAllowedTable = new bool[System.Enum.GetValues(typeof(DeviceState)).Length, System.Enum.GetValues(typeof(DeviceAction)).Length];
        
        
        static BDeviceActionAllowed()
        {
            #region NotConnected_DeviceState
            // Each region fills one row from its own list. Listing an action twice would just set
            // the same cell true again.
            foreach (var action in new[]
            {
                DeviceAction.SearchAndConnectSensors,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.NotConnected),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion NotConnected_DeviceState

            #region InitializingError_DeviceState
            foreach (var action in new[]
            {
                DeviceAction.SearchAndConnectSensors,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.InitializingError),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion InitializingError_DeviceState

            #region Idle_DeviceState
            // Idle is the only state whose row allows StartCapturing and the configuration
            // changes, such as ConfigureCapture, ConfigureSensor and FormatSensorMemory.
            foreach (var action in new[]
            {
                DeviceAction.SearchAndConnectSensors,
                DeviceAction.DisconnectBtSensors,
                DeviceAction.StartCapturing,
                DeviceAction.StartReadingSensorMemory,
                DeviceAction.ConfigureCapture,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.EnableDisableSensor,
                DeviceAction.ConfigureSensor,
                DeviceAction.GetSensorConfiguration,
                DeviceAction.ChangeSensorLedStatus,
                DeviceAction.StartSensorMemoryRecording,
                DeviceAction.StopSensorMemoryRecording,
                DeviceAction.FormatSensorMemory,
                DeviceAction.EnableSensorMemory,
                DeviceAction.DisableSensorMemory,
                DeviceAction.CalibrateImuOffset,
                DeviceAction.SaveMPStatus,
                DeviceAction.ChangeSensorRFChannel,
                DeviceAction.ChangeDeviceRFChannel,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceRFChannel,
                DeviceAction.GetDeviceInstalledSensors,
                DeviceAction.GetDeviceSensorsId,
                DeviceAction.GetDeviceDependentFunctAvailability,
            })
            {
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle),
                    DeviceActionHelper.ConvertEnumToUShort(action)] = true;
            }
            #endregion Idle_DeviceState

            #region Capturing_DeviceState
            // Only the Get configuration queries appear here, so configurations can be read but
            // not changed while capturing. StartCapturing is absent, so a second start is refused.
            foreach (var action in new[]
            {
                DeviceAction.StopCapturing,
                DeviceAction.DisconnectBtSensors,
                DeviceAction.GetCaptureConfiguration,
                DeviceAction.ChangeInternalTriggerStatus,
                DeviceAction.GetSensorConfiguration,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceRFChannel,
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
            // StartReadingSensorMemory stays allowed, so a new memory read may be issued while one
            // is running, unlike StartCapturing in the capturing row. DisconnectBtSensors is not
            // listed, so it is refused in this state.
            foreach (var action in new[]
            {
                DeviceAction.StopReadingSensorMemory,
                DeviceAction.StartReadingSensorMemory,
                DeviceAction.GetDeviceFirmwareVersion,
                DeviceAction.GetDeviceHardwareVersion,
                DeviceAction.GetDeviceType,
                DeviceAction.GetDeviceRFChannel,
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
        }
        
        
        /// <summary>
        /// Reads the cell for the given pair without changing anything. For example, Capturing with
        /// ConfigureSensor hits a cell the constructor never set and returns false, while Idle with
        /// ConfigureSensor returns true. The answer is only as current as the state the caller
        /// passes.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action) 
        {
            return (_actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)]);
        }
    }
}
