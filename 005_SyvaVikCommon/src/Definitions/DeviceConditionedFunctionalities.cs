using System;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    /// <summary>
    /// Holds a table of feature flags indexed by the integer value of ConditionedFunctionalities.
    /// </summary>
    public class DeviceConditionedFunctionalities
    {
        private readonly bool[] _funcAvailableTable;

        public DeviceConditionedFunctionalities()
        {
            // The table is sized from the enum, so the enum values must stay contiguous from 0, or
            // indexing throws. Members not listed below still default to false.
            _funcAvailableTable = new bool[Enum.GetValues(typeof(ConditionedFunctionalities)).Length];
            _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
        }

        /// <summary>
        /// Clears every listed flag, leaving the same state as a freshly built object.
        /// </summary>
        public void DisableAllFunctionalities()
        {
            _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
        }

        /// <summary>
        /// Sets every flag for the device type. Every case writes all eleven flags, so the result
        /// never depends on any earlier call.
        /// </summary>
        public void Initialize(DeviceType deviceType, IVersion fwVersion, bool analogOutputsAvailable, bool remoteRecordingStatus)
        {
            switch (deviceType)
            {
                // Starts with everything but analog outputs and recording status enabled, then the
                // firmware rules below remove features.
                case DeviceType.WavePlus:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;

                    // Any major or minor number above 200 turns off five features, whatever the
                    // other rules say. For example, 1.201 loses advanced_setting even though 1.1
                    // and later would otherwise keep it.
                    if (fwVersion.Major > 200 || fwVersion.Minor > 200)
                    {
                        _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    }

                    // advanced_setting needs firmware 1.1 or later. For example, 0.9 and 1.0 turn
                    // it off, while 2.0 keeps it.
                    if (fwVersion.Major < 1)
                    {
                        _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                    }
                    else
                    {
                        if (fwVersion.Major == 1)
                        {
                            if (fwVersion.Minor < 1)
                            {
                                _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                            }
                        }
                    }

                    // These three features need firmware 1.2 or later. For example, 1.1 turns them
                    // off, and any 2.x keeps them.
                    if (fwVersion.Major < 1)
                    {
                        _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                    }
                    else
                    {
                        if (fwVersion.Major == 1)
                        {
                            if (fwVersion.Minor < 2)
                            {
                                _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                                _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                                _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                            }
                        }
                    }

                    // mpl_status and rf_frequency need major version 2 or later, whatever the
                    // minor number.
                    if (fwVersion.Major < 2)
                    {
                        _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    }

                    break;

                // Of all the features, only sensor memory reading is available on this type.
                case DeviceType.WavePlusLight:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
                    break;

                // There are no firmware checks for this type. Analog outputs and recording status
                // come from the caller's flags instead.
                case DeviceType.SyvaVik:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = analogOutputsAvailable;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = remoteRecordingStatus;
                    break;

                case DeviceType.PicoBT:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
                    break;
                // Unknown device types get every feature turned off.
                default:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
                    break;
            }
        }

        /// <summary>
        /// This overload works from the extended type. The firmware version and both bool
        /// parameters are not consulted here.
        /// </summary>
        public void Initialize(DeviceExtendedType deviceType, IVersion fwVersion, bool analogOutputsAvailable, bool remoteRecordingStatus)
        {
            switch (deviceType)
            {
                case DeviceExtendedType.AnalogBoard:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
                    break;

                case DeviceExtendedType.Undefined:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
                    break;

                // This is the only extended type that enables features: gyroscope offset, MPL
                // status, sensor info and remote start/stop.
                case DeviceExtendedType.InsoleBT:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
                    break;
                case DeviceExtendedType.HDsEmg:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] =false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
                    break;
                default:
                    _funcAvailableTable[(int)ConditionedFunctionalities.advanced_setting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.dyroscop_offset] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.mpl_status] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.rf_frequency] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.selective_memory_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_info_load] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_startstop] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.sensor_memory_read] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.checking_impedance] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.analog_outputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.remote_recording_status] = false;
                    break;
            }
        }

        /// <summary>
        /// This reads whatever the last Initialize or DisableAllFunctionalities call left. Before
        /// any of those calls it returns false.
        /// </summary>
        public bool IsAvailable(ConditionedFunctionalities functionality)
        {
            return _funcAvailableTable[(int)functionality];
        }
    }
}
