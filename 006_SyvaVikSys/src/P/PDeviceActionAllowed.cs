using System;

using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace SyvaVik.Sys.P
{
    /// <summary>
    /// Static lookup of which DeviceAction may run in each DeviceState, filled once in the static
    /// constructor and only read afterwards. Rows are states and columns are actions, both indexed
    /// by the ushort that the helper classes return for each enum member.
    /// </summary>
    internal static class PDeviceActionAllowed {
        /// <summary>
        /// Indexed [state, action]. A cell left unset keeps the bool default of false, so any pair
        /// not listed in the constructor is refused.
        /// </summary>
        static readonly bool[,] _actionsAllowedTable;

        /// <summary>
        /// Grants every permitted pair one cell at a time. Only true is ever written, so the order
        /// of the assignments has no effect and listing a pair twice changes nothing. To forbid a
        /// pair, delete its assignment rather than adding a false one.
        /// </summary>
        static PDeviceActionAllowed() {
            #region Allocate memory

            // The dimensions come from the number of enum members, not from their values. This
            // works only while ConvertEnumToUShort maps each member into 0..count-1. If a
            // DeviceState or DeviceAction member is given a value at or above the member count, or
            // two members share a value, an index here can fall outside the array and throw
            // IndexOutOfRangeException. That exception would surface as a
            // TypeInitializationException the first time the class is touched. Example: with 5
            // states and 40 actions the array is 5 by 40, so every converted state must be 0..4
            // and every converted action 0..39.
            _actionsAllowedTable =
                new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];

            #endregion Allocate memory

            #region AccuPulseCycling_DeviceState

            // ACCU_PULSE_CYCLING has the shortest list of any state shown. It allows only stopping
            // and reading, starting the accumulation variants listed here, measurement completion
            // and the lock check. All register, interrupt and configuration actions are refused in
            // this state.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.ACCU_PULSE_CYCLING),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_ACCUMULATION_AND_READ_MEASURE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.ACCU_PULSE_CYCLING),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.ACCU_PULSE_CYCLING),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO_WITH_PROCESSING)] = true;

            // In this state EXECUTE_ACCUMULATION_UNTIL_COUNT_IS is granted only in its plain form.
            // Its _WITH_PROCESSING variant is not listed for ACCU_PULSE_CYCLING, so it is refused
            // here.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.ACCU_PULSE_CYCLING),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_UNTIL_COUNT_IS)] = true;

            // MEASUREMENT_COMPLETED is granted in every state this table fills. The
            // allowed/refused answer is therefore the same for it no matter which of these states
            // the device is in.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.ACCU_PULSE_CYCLING),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.MEASUREMENT_COMPLETED)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.ACCU_PULSE_CYCLING),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHECK_PLL_LOCK)] = true;

            #endregion AccuPulseCycling_DeviceState

            #region Cleared_DeviceState

            // CLEARED has the widest list. It is the only state here that grants CLEAR,
            // DIRECT_OUTPUT_REGISTER_FILE_ACCESS, SET_MASTER_MODE, SET_SLAVE_MODE,
            // WRITE_CONFIGURATION and READ_CONFIGURATION. A mode or configuration change requested
            // in any other state is answered false.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CLEAR)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ENABLE_INTERRUPTS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISABLE_INTERRUPTS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISABLE_TRIGGER_RECEPTOR)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DIRECT_INPUT_REGISTER_FILE_ACCESS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DIRECT_OUTPUT_REGISTER_FILE_ACCESS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHECK_MANAGE_INTERRUPTS)] = true;

            // ENABLE_TRIGGER_RECEPTOR is granted only in CLEARED and CLEARED_MASTER.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ENABLE_TRIGGER_RECEPTOR)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_DEVICE_STATUS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_FREQ_COUNTER_MEASURE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_UNTIL_COUNT_IS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_UNTIL_COUNT_IS_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_ACCUMULATION_UNTIL_MEASURE_IS_READY)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_ACCUMULATION_UNTIL_MEASURE_IS_READY_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SINGLE_ACCUMULATION_WITH_PROCESSING)] = true;

            // Stopping an accumulation is granted here as well as in ACCU_PULSE_CYCLING. A request
            // to stop and read is therefore not refused just because no accumulation is running.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_ACCUMULATION_AND_READ_MEASURE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SINGLE_MEASUREMENT)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SINGLE_MEASUREMENT_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_SAMPLE_IS_READY)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_SAMPLE_IS_READY_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_TRIGGER_SAMPLE_IS_READY)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_TRIGGER_SAMPLE_IS_READY_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_GENLOCK_SAMPLE_IS_READY)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_GENLOCK_SAMPLE_IS_READY_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_MEASURE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO_AND_TAKE_NUMBER_OF_ACCUMULATIONS)] = true;

            // Both mode-setting actions are granted only from CLEARED. CLEARED_MASTER and
            // CLEARED_SLAVE grant neither, so a request to switch mode from either of them is
            // answered false.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_MASTER_MODE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_SLAVE_MODE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.MEASUREMENT_COMPLETED)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_CONFIGURATION)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_CONFIGURATION)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_ACCUMULATION_COUNT)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_MEASURE2)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHECK_PLL_LOCK)] = true;

            #endregion Cleared_DeviceState

            #region Cleared_Master_Mode_DeviceState

            // CLEARED_MASTER grants ENABLE_INTERRUPTS but not DISABLE_INTERRUPTS. Register access
            // is input-only here, since DIRECT_OUTPUT_REGISTER_FILE_ACCESS is not listed.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ENABLE_INTERRUPTS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISABLE_TRIGGER_RECEPTOR)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_FREQ_COUNTER_MEASURE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DIRECT_INPUT_REGISTER_FILE_ACCESS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ENABLE_TRIGGER_RECEPTOR)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO_WITH_PROCESSING)] = true;

            // The master state grants only the _WITH_PROCESSING form of the count-limited
            // accumulation. The plain EXECUTE_ACCUMULATION_UNTIL_COUNT_IS is refused here, and
            // likewise in CLEARED_SLAVE.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_UNTIL_COUNT_IS_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_ACCUMULATION_UNTIL_MEASURE_IS_READY)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_ACCUMULATION_UNTIL_MEASURE_IS_READY_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SINGLE_ACCUMULATION_WITH_PROCESSING)] = true;

            // This grants SINGLE_MEASURE_PROCESSING, which is a different member from the
            // SINGLE_MEASUREMENT_PROCESSING granted in CLEARED and MEASURED. Neither state grants
            // the other member, so each name is answered only for the states that list it.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SINGLE_MEASURE_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_MEASURE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO_AND_TAKE_NUMBER_OF_ACCUMULATIONS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.MEASUREMENT_COMPLETED)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_ACCUMULATION_COUNT)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_MEASURE2)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_MASTER),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_DEVICE_STATUS)] = true;

            #endregion Cleared_Master_Mode_DeviceState

            #region Cleared_Slave_Mode_DeviceState

            // CLEARED_SLAVE grants no interrupt actions, no register access and no status or
            // configuration reads. The only measurement runs it grants are the trigger-sample
            // ones, in both forms. Of the states shown, only CLEARED and CLEARED_SLAVE grant those
            // trigger-sample runs.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISABLE_TRIGGER_RECEPTOR)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_FREQ_COUNTER_MEASURE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_UNTIL_COUNT_IS_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_ACCUMULATION_UNTIL_MEASURE_IS_READY)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_ACCUMULATION_UNTIL_MEASURE_IS_READY_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SINGLE_ACCUMULATION_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_TRIGGER_SAMPLE_IS_READY)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_TRIGGER_SAMPLE_IS_READY_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.MEASUREMENT_COMPLETED)] = true;

            // The slave state grants READ_MEASURE2 but neither READ_MEASURE nor
            // READ_ACCUMULATION_COUNT.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.CLEARED_SLAVE),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_MEASURE2)] = true;

            #endregion Cleared_Slave_Mode_DeviceState

            #region Measured_DeviceState

            // MEASURED is the only state here that grants CLEAR_INTERRUPTS,
            // RESET_TRIGGER_RECEPTOR, READ_MEASURE_WITH_PROCESSING and EXPORT_MEASURE. It does not
            // grant READ_MEASURE or ENABLE_INTERRUPTS.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISABLE_INTERRUPTS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CLEAR_INTERRUPTS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISABLE_TRIGGER_RECEPTOR)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RESET_TRIGGER_RECEPTOR)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DIRECT_INPUT_REGISTER_FILE_ACCESS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHECK_MANAGE_INTERRUPTS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_DEVICE_STATUS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_FREQ_COUNTER_MEASURE)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_UNTIL_COUNT_IS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_UNTIL_COUNT_IS_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_ACCUMULATION_UNTIL_MEASURE_IS_READY)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_ACCUMULATION_UNTIL_MEASURE_IS_READY_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SINGLE_ACCUMULATION_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SINGLE_MEASUREMENT)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SINGLE_MEASUREMENT_PROCESSING)] = true;

            // In MEASURED only the genlock-sample runs are granted. The plain sample-ready runs
            // and the trigger-sample runs are not listed, so they are refused here.
            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_GENLOCK_SAMPLE_IS_READY)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CONTINUOUS_MEASUREMENT_UNTIL_GENLOCK_SAMPLE_IS_READY_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXECUTE_ACCUMULATION_TO_AND_TAKE_NUMBER_OF_ACCUMULATIONS)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.MEASUREMENT_COMPLETED)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_MEASURE2)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHECK_PLL_LOCK)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_MEASURE_WITH_PROCESSING)] = true;

            _actionsAllowedTable[
                DeviceStateHelper.ConvertEnumToUShort(DeviceState.MEASURED),
                DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EXPORT_MEASURE)] = true;

            #endregion Measured_DeviceState
        }

        /// <summary>
        /// Plain array lookup with no locking. The table is fully built before any caller can reach
        /// it, because the runtime runs the static constructor first, and it is never written
        /// again. Concurrent calls therefore only read it. Any state the constructor never mentions
        /// has a row that is entirely false. An enum value outside the range the table was sized
        /// for throws IndexOutOfRangeException here instead of returning false.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action) {
            return
                _actionsAllowedTable[
                    DeviceStateHelper.ConvertEnumToUShort(state),
                    DeviceActionHelper.ConvertEnumToUShort(action)];
        }
    }
}
