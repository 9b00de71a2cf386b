using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace SyvaVik.Sys.B
{
    internal static class BDeviceActionAllowed
    {
        /// <summary>
        /// The table has one row per DeviceState member and one column per DeviceAction member,
        /// sized from the declared member counts. Indexing relies on ConvertEnumToUShort giving
        /// values from zero up to the member count minus one, so the numeric values of both enums
        /// need to stay contiguous from zero. For example, 10 states and 40 actions give a 10 by 40
        /// table of 400 cells.
        /// </summary>
        static readonly bool[,] _actionsAllowedTable = new bool[System.Enum.GetValues(typeof(DeviceState)).Length, System.Enum.GetValues(typeof(DeviceAction)).Length];
        
        
        /// <summary>
        /// Every cell starts false, so any state and action pair not set below is denied. A member
        /// added to either enum is denied everywhere until it gets a line here. The CLR runs this
        /// once, before the first lookup, and this class writes the table nowhere else. If any
        /// index here is out of range, the exception surfaces as TypeInitializationException, and
        /// every later use of this class fails. Setting a cell twice has no further effect, so the
        /// order of these lines does not change the result.
        /// </summary>
        static BDeviceActionAllowed()
        {
            // This row permits POWER_UP and nothing else.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_DEVICE_OBJECT_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.POWER_UP)] = true;

            // POWERED_UP permits configuration, checks, test mode, count down and the two render
            // actions, but has no ARM, FIRE or POWER_DOWN entry.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.POWERED_UP), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHANGE_CONFIG)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.POWERED_UP), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.BYPASS_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.POWERED_UP), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.POWERED_UP), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TEST_MODE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.POWERED_UP), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.COUNT_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.POWERED_UP), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.POWER_UP)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.POWERED_UP), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RENDER_STANDBY)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.POWERED_UP), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RENDER_SAFE)] = true;

            // READY_BYPASS is the widest row. It includes ARM, FIRE, FIRMWARE_UPDATE, CALIBRATE
            // and CLEAR_LOG, so any change here changes what can be done while in this state.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.BYPASS_TIMEOUT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_BYPASS_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ARM)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISARM)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.FIRE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ABORT_FIRE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DATA_DOWNLOAD)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RESUME_COUNT_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_SELF_TEST)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.FAULT_CLEARED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.BYPASS_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TEST_MODE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WIRING_SHORT_EVENT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.COMMUNICATION_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GROUND_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHANGE_CONFIG)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SCAN_DEVICES)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.PROGRAM_DELAYS)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_LOG)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CLEAR_LOG)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.NEW_DM_INPUT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.NEW_FM_INPUT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_ADDED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_REMOVED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHARGE_STARTED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.NONE_USER_ACTION)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.FIRMWARE_UPDATE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CALIBRATE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.COUNT_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RESET_DEVICE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_TIME)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHARGE_FAILED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.POWER_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.POWER_UP)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RENDER_STANDBY)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.READY_BYPASS), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RENDER_SAFE)] = true;

            // This row permits FIRE and DISARM but not ARM, and it has no CHANGE_CONFIG entry.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_BYPASS_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISARM)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.FAULT_CLEARED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.FIRE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RESUME_COUNT_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.BYPASS_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WIRING_SHORT_EVENT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.COMMUNICATION_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GROUND_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHARGE_COMPLETE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHARGE_STARTED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.NONE_USER_ACTION)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.COUNT_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CHARGE_FAILED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.POWER_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_CHECKED_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_SELF_TEST)] = true;

            // While counting down, DISARM, fault events, new inputs and POWER_DOWN are permitted,
            // but there is no ARM or FIRE entry.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISARM)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.FAULT_CLEARED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.BYPASS_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WIRING_SHORT_EVENT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.COMMUNICATION_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GROUND_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.NEW_DM_INPUT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.NEW_FM_INPUT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.COUNT_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.COUNTING_DOWN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.POWER_DOWN)] = true;

            // ARM_ALL, DISARM_ALL and the two reserved actions are set only in this row, so they
            // are allowed only when the caller passes ANY_STATE. This row has no RENDER_STANDBY or
            // CHANGE_CONFIG entry.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ARM)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ARM_ALL)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISARM)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DISARM_ALL)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.FIRE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DATA_DOWNLOAD)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_SELF_TEST)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.FAULT_CLEARED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.BYPASS_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RUN_CHECK)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TEST_MODE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WIRING_SHORT_EVENT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.COMMUNICATION_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GROUND_FAULT)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SCAN_DEVICES)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.PROGRAM_DELAYS)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_ADDED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_REMOVED)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.NONE_USER_ACTION)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.COUNT_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.POWER_DOWN)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RENDER_SAFE)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RESERVED_USER_ACTION_2)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.ANY_STATE), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RESERVED_USER_ACTION_5)] = true;
        }
        
        
        /// <summary>
        /// Returns the stored flag for the pair. The state argument is whatever the caller
        /// supplies, and nothing here compares it with a device.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action) 
        {
            // Only the row for the exact state passed in is read. Nothing falls back to the
            // ANY_STATE, ANY_CHECKED_STATE or ANY_DEVICE_OBJECT_STATE rows, so those rows apply
            // only when the caller passes one of those values itself. If a state or action
            // converts to an index at or above its member count, such as an undeclared value cast
            // to the enum, this throws IndexOutOfRangeException instead of returning false.
            return (_actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)]);
        }
    }
}
