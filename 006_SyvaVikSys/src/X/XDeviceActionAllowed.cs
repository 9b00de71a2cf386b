using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;


namespace SyvaVik.Sys.X
{
    /// <summary>
    /// Static gate that answers whether a device in a given DeviceState may perform a given
    /// DeviceAction. The answer comes from one fixed table built once in the static constructor.
    /// Callers ask before acting and do not change the table at run time.
    /// </summary>
    internal static class XDeviceActionAllowed
    {


        /// <summary>
        /// The CLR runs this once, before the first call to isActionAllowedInCurrentState. If
        /// building the table throws here, every later use of the class throws
        /// TypeInitializationException, not the original error. So each new entry must use an
        /// action and a state the helpers can convert.
        /// </summary>
        static XDeviceActionAllowed()
        {

            // One row per DeviceState and one column per DeviceAction, sized from the number of
            // declared enum values. Adding an enum member grows the table by itself, but the
            // member is denied everywhere until a line below marks it. A new bool array starts all
            // false, so any pair not listed here is refused.
            _actionsAllowedTable = new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];
            // x holds the row (state) and y the column (action). Each block sets x once and then
            // changes only y. A line moved between blocks therefore grants the action to a
            // different state.
            ushort x, y;

            // Detected grants only the acknowledge, aggregate and state-machine wait or read
            // steps. None of the write, streaming, reset or upgrade commands is granted here, so
            // those are refused until the device reaches a state that lists them.
            x = DeviceStateHelper.ConvertEnumToUShort(DeviceState.Detected);
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForAckAll);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Aggregate);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInGetLastEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInSUpgSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterDataAddrsUpgadeCompleteSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitOnSetEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInExecuteRemoteFunctionCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterFromFPGAAfterUpgVerifyFPGASetStateMachine);
            _actionsAllowedTable[x, y] = true;


            // ReadyToCommunicate is the widest row. It is the only state that grants Dispose,
            // HardReset, ResetForStreaming, ExecuteStopScanCommand, ExecuteResetUsbBusCommand,
            // ExecuteAnalogU20DACCommand, ExecuteGetTimeStampCommand, SetEvent and the
            // ReadRegisterUpgadeFirstSetStateMachine step. Removing an entry from this block can
            // leave that action with no state that permits it.
            x = DeviceStateHelper.ConvertEnumToUShort(DeviceState.ReadyToCommunicate);
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Dispose);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceInformation);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DigitalLineWrite);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DigitalLineWriteWithTimeStamp);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultiWrite);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultiWriteWithTimeStamp);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EventNotification);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DigitalWrite);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DigitalMultiLineWrite);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteBoot);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteUpgrade);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterWrite);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Aggregate);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInGetLastEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInSUpgSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultipleMultiWrite);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EventCounterAddressWrite);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetLastEventForAnyDevice);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.I2CWithoutRegisterDataWrite);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForAckAll);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetForStreaming);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SoftReset);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.HardReset);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetForStreaming);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopStreaming);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteStreamingCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteStreamingStartCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteCalibrateCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteNonStreamingStartCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteNonStreamingCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteStopScanCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteResetUsbBusCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterDataAddrsUpgadeCompleteSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteAnalogU20DACCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteGetTimeStampCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SendRemoteFunctionCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteRemoteFunctionCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetDirectionAll);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetDirection);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetDirectionPerFpgaRestart);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetDirectionPerFpgaRestartAll);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetEvent);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitOnSetEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetEvent);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UpgradeVerifyFPGA);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInExecuteRemoteFunctionCommand);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteRegisterUpgadeCompleteSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterFromFPGAAfterUpgVerifyFPGASetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteRegisterUpgadeFirstSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterUpgadeFirstSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            // After a communication failure, register writes, boot, upgrade, device information
            // and the non-streaming commands stay available. Streaming, resets and direction
            // changes are not granted in this row. WaitForAck is granted in this row, while the
            // Detected and ReadyToCommunicate rows grant WaitForAckAll.
            x = DeviceStateHelper.ConvertEnumToUShort(DeviceState.CommunicationFailureOccurred);
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceInformation);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultiWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultiWriteWithTimeStamp);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EventNotification);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteBoot);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Aggregate);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInGetLastEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultipleMultiWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EventCounterAddressWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetLastEventForAnyDevice);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.I2CWithoutRegisterDataWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForAck);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteNonStreamingStartCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteNonStreamingCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterDataAddrsUpgadeCompleteSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SendRemoteFunctionCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteRemoteFunctionCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteUpgrade);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitOnSetEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteRegisterUpgadeCompleteSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterFromFPGAAfterUpgVerifyFPGASetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteRegisterUpgadeFirstSetStateMachine);
            _actionsAllowedTable[x, y] = true;

            // OtherOperationOccurred keeps register writes, StopStreaming,
            // ExecuteStreamingCommand, event reads and the per-line direction settings. Start
            // commands, boot, upgrade and device-information requests are not granted in this row.
            x = DeviceStateHelper.ConvertEnumToUShort(DeviceState.OtherOperationOccurred);
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultiWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultiWriteWithTimeStamp);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Aggregate);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInGetLastEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultipleMultiWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EventCounterAddressWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetLastEventForAnyDevice);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.I2CWithoutRegisterDataWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopStreaming);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteStreamingCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterDataAddrsUpgadeCompleteSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteRemoteFunctionCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetDirection);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetDirectionPerFpgaRestart);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetDirectionPerFpgaRestartAll);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetEvent);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitOnSetEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterFromFPGAAfterUpgVerifyFPGASetStateMachine);
            _actionsAllowedTable[x, y] = true;

            // DeviceInfoListProvided allows digital and register writes, the start of streaming
            // and non-streaming commands, calibration, SoftReset, SetDirectionAll and the
            // upgrade-verify steps. It does not grant Dispose, HardReset or GetDeviceInformation.
            x = DeviceStateHelper.ConvertEnumToUShort(DeviceState.DeviceInfoListProvided);
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DigitalLineWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DigitalLineWriteWithTimeStamp);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultiWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultiWriteWithTimeStamp);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EventNotification);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DigitalMultiLineWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteUpgrade);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Aggregate);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInGetLastEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitForWaitInSUpgSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RegisterMultipleMultiWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EventCounterAddressWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetLastEventForAnyDevice);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.I2CWithoutRegisterDataWrite);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetForStreaming);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SoftReset);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteStreamingStartCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteCalibrateCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteNonStreamingCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterDataAddrsUpgadeCompleteSetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ExecuteRemoteFunctionCommand);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetDirectionAll);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UpgradeVerifyFPGA);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadRegisterFromFPGAAfterUpgVerifyFPGASetStateMachine);
            _actionsAllowedTable[x, y] = true;
            y = DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WaitOnSetEventSetStateMachine);
            _actionsAllowedTable[x, y] = true;
        }

        /// <summary>
        /// Returns true only for pairs marked in the static constructor, and false for every other
        /// pair. The method itself never changes the table, so repeated calls with the same
        /// arguments give the same answer.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            // Both enums pass through their helpers before indexing. A value the helper maps to a
            // number at or above the enum's declared count falls outside the array and raises
            // IndexOutOfRangeException instead of returning false.
            return _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)] == true;
        }


        /// <summary>
        /// The field is readonly, but only the array reference is fixed. This constructor is the
        /// only code shown that writes its cells.
        /// </summary>
        private static readonly bool[,] _actionsAllowedTable;

    }
}
