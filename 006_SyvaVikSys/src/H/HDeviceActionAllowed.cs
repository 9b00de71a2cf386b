using System;
using System.Windows;
using CyUSB;
using SyvaVik.Common;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace SyvaVik.Sys.H
{
    /// <summary>
    /// Only the five states that have rows below can allow anything. Any other DeviceState value
    /// has an all-false row, so every action is refused in that state until rows are added for it.
    /// </summary>
    static class HDeviceActionAllowed
    {
        /// <summary>
        /// This table is the single source of the permission rules. It is filled once and only read
        /// afterwards.
        /// </summary>
        static readonly bool[,] _actionsAllowedTable;

        /// <summary>
        /// The runtime runs this constructor once, before the first use of the class, and
        /// guarantees that only one thread runs it. If any assignment below throws, the type is
        /// left unusable: every later call fails with TypeInitializationException.
        /// </summary>
        static HDeviceActionAllowed()
        {
            // The table has one row per DeviceState member and one column per DeviceAction member.
            // For example, 6 states and 50 actions give a 6 x 50 table of 300 cells. Indexing
            // assumes each helper's ConvertEnumToUShort returns a value from 0 to count minus 1.
            // If an enum member is added whose converted value reaches the count, or two members
            // convert to the same index, lookups will throw or share a cell. Every cell starts as
            // false, so any pair not set below is refused.
            _actionsAllowedTable = new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];

            // The DEVICE_OPEN rows are separate from the DEVICE_OPENED rows below. This state
            // allows only a small set of actions: stopping or starting the event-boundary actions,
            // unloading an analog waveform, stopping a task or DAQ task, and closing the device.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPEN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UNLOAD_ANALOG_WAVEFORM                 )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPEN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_GENERATION                         )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPEN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_BEGINNINGOFEVENTS                  )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPEN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_BEGINNINGOFEVENTS                 )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPEN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_ENDOFEVENTS                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPEN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_TASK                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPEN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_DAQTASK                          )] = true;
            // DEVICE_CLOSE and STOP_TASK are allowed in all five states that have rows, so the
            // device can always be closed and a task can always be stopped.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPEN), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_CLOSE                          )] = true;

            // DEVICE_OPENED is the most permissive state. It is the only one that allows
            // OPEN_DEVICE, and most configuration actions, such as domain, sizes, gradients, fixed
            // data and PCM data, are accepted only here or in DEVICE_ERROR.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.OPEN_DEVICE                                 )] = true;
            // LOAD_DEVICE_CONFIGURATION is allowed only in DEVICE_OPENED and DEVICE_READY.
            // POST_LOAD_DEVICE_CONFIGURATION is allowed only in DEVICE_OPENED and DEVICE_ERROR.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LOAD_DEVICE_CONFIGURATION              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.POST_LOAD_DEVICE_CONFIGURATION         )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LOAD_ANALOG_WAVEFORM                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VALIDATEANDPUSH_ANALOG_WAVEFORM        )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_GENERATION                        )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_ACQUISITION                      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CLEAR_LCD                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_LCD                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LOAD_WAVEFORM                          )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_LED                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_DIGITAL_INPUT                     )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_GENERATION                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_BEGINNINGOFEVENTS                 )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_BEGINNINGOFEVENTS                )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_DIGITAL_OUTPUT                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_OUTPUT_TRIGGER_PERIOD              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_OUTPUT_TRIGGER_PERIOD_AT_EOE       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UNLOAD_WAVEFORM                        )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UNLOAD_ANALOG_WAVEFORM                 )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_WAVEFORM_DOMAIN_AND_CYCLE_TYPE     )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RESET_REGENERATION_AND_PATCH_MODES     )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_WAVEFORM_SIZE_AND_REPETITIONS      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_CYCLE_TYPE                         )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.INITIALISE_REGEN_FIFO                  )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.PRELOAD_WAVEFORM                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TRIGGER_CHANGE_AT_ENDOFEVENTS          )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_TASK_INDEXES                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.INITIALISE_EIB                         )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SUSPEND                                )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TRIGGER_CHANGE_AT_ENDOFCYCLE           )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_GRADIENT_SIZE_AND_REPETITIONS      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_ENDOFEVENTS                      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_GRADIENT_FACTOR                    )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_FIXED_DATA                         )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_STATIC_DATA                        )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_DYNAMIC_DATA_BIT                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_UPDOWN_WORD_MODE                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_WAVEFORM_WITHOUT_ENDOFEVENTS       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.PUSH_DATA                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.END_WAVEFORM                           )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_PCM_DATA                           )] = true;
            // Setting a cell to true a second time changes nothing, so repeating a pair is
            // harmless. Removing a permission means deleting every line that sets that pair.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_TASK                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RESET_FIFO                             )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_AND_PUSH_DATA                      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_DAQTASK                           )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SCAN_FIXED_LINES                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_CLOSE                           )] = true;
            // DUMMY is allowed only in DEVICE_OPENED and DEVICE_READY.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DUMMY                                  )] = true;
            // ENABLE_SWITCH_MATRIX appears only in this row, so it is refused in every other
            // state.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_OPENED), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ENABLE_SWITCH_MATRIX                   )] = true;

            // In DEVICE_READY, configuration is narrowed to loading, static and dynamic data, and
            // output triggers. Generation, acquisition and digital I/O stay available.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LOAD_DEVICE_CONFIGURATION              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VALIDATEANDPUSH_ANALOG_WAVEFORM        )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_GENERATION                        )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_DIGITAL_INPUT                     )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_ACQUISITION                      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LOAD_WAVEFORM                          )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_GENERATION                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_BEGINNINGOFEVENTS                 )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_DIGITAL_OUTPUT                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_OUTPUT_TRIGGER_PERIOD              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_OUTPUT_TRIGGER_PERIOD_AT_EOE       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UNLOAD_WAVEFORM                        )] = true;
            // STOP_ACQUISITION is allowed only in DEVICE_READY, so requests to stop acquisition in
            // any other state are refused.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_ACQUISITION                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.INITIALISE_EIB                         )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SUSPEND                                )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_ENDOFEVENTS                      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_STATIC_DATA                        )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_DYNAMIC_DATA_BIT                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_LED                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_TASK                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SCAN_FIXED_LINES                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_CLOSE                           )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_READY), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DUMMY                                  )] = true;

            // While DEVICE_GENERATING, only actions that feed or steer the running output are
            // allowed, along with stopping and closing. These include pushing data, preloading,
            // ending the waveform, triggers, digital I/O and the regeneration FIFO. Loading a
            // configuration or setting waveform sizes is refused in this state.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VALIDATEANDPUSH_ANALOG_WAVEFORM    )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_GENERATION                    )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_DIGITAL_INPUT                 )] = true;
            // START_GENERATION is still allowed while generating, so a repeated start is not
            // refused here.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_GENERATION                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_BEGINNINGOFEVENTS             )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_DIGITAL_OUTPUT               )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_OUTPUT_TRIGGER_PERIOD          )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_OUTPUT_TRIGGER_PERIOD_AT_EOE   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UNLOAD_WAVEFORM                    )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.INITIALISE_REGEN_FIFO              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.PRELOAD_WAVEFORM                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_ENDOFEVENTS                  )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_DYNAMIC_DATA_BIT               )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_WAVEFORM_WITHOUT_ENDOFEVENTS   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.PUSH_DATA                          )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.END_WAVEFORM                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_PCM_DATA                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_TASK                          )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_GENERATING), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_CLOSE                       )] = true;

            // DEVICE_ERROR keeps most reconfiguration and generation actions available. It does
            // not allow LOAD_DEVICE_CONFIGURATION, OPEN_DEVICE or STOP_ACQUISITION.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.POST_LOAD_DEVICE_CONFIGURATION         )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LOAD_ANALOG_WAVEFORM                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VALIDATEANDPUSH_ANALOG_WAVEFORM        )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_GENERATION                        )] = true;
            // START_ACQUISITION is allowed in DEVICE_ERROR, as it is in DEVICE_OPENED and
            // DEVICE_READY.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_ACQUISITION                      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_LCD                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_LED                              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.READ_DIGITAL_INPUT                     )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_GENERATION                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_BEGINNINGOFEVENTS                 )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_BEGINNINGOFEVENTS                )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WRITE_DIGITAL_OUTPUT                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_OUTPUT_TRIGGER_PERIOD              )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_OUTPUT_TRIGGER_PERIOD_AT_EOE       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UNLOAD_WAVEFORM                        )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_WAVEFORM_DOMAIN_AND_CYCLE_TYPE     )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RESET_REGENERATION_AND_PATCH_MODES     )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TRIGGER_CHANGE_AT_ENDOFEVENTS          )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_TASK_INDEXES                       )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SUSPEND                                )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.START_ENDOFEVENTS                      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_DYNAMIC_DATA_BIT                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_UPDOWN_WORD_MODE                   )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SET_AND_PUSH_DATA                      )] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DEVICE_CLOSE                           )] = true;
            // This is the last assignment. Any pair not set by this point stays false for the life
            // of the process, because the table is not modified anywhere else in this class.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.DEVICE_ERROR), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.STOP_TASK                              )] = true;
        }

        /// <summary>
        /// Answers whether the action may be performed in the given state by reading a single cell
        /// of the table. Nothing is checked beforehand, so a state or action whose converted value
        /// is outside the table's bounds raises IndexOutOfRangeException rather than returning
        /// false.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            // The table is only read here and is never written after the static constructor
            // finishes, so concurrent callers can read it without locking.
            return _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)];
        }
    }
}
