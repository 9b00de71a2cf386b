/*
 * Keeps one availability flag per ConditionedFunctionalities value for a connected device and
 * answers feature queries from that table. The constructor leaves every flag off. One of the two
 * Initialize overloads then rewrites all eleven listed flags from either a DeviceType or a
 * DeviceExtendedType, and for some kinds also from the firmware version and two caller-supplied
 * booleans. IsAvailable reads a flag by using the enum value as an array index.
 * DisableAllFunctionalities and both Initialize overloads write the same eleven slots, so the most
 * recent of those calls alone decides what IsAvailable reports for them.
 */
using System;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    /// <summary>
    /// Holds a table of feature flags indexed by the integer value of ConditionedFunctionalities.
    /// </summary>
    public class DeviceConditionedFunctionalities
    {
        /// <summary>
        /// One slot per enum member, indexed by the member's integer value, where true means the
        /// feature may be offered. The array is created once in the constructor, and afterwards
        /// only its contents change.
        /// </summary>
        private readonly bool[] _funcAvailableTable;

        public DeviceConditionedFunctionalities()
        {
            // The table is sized from the enum, so the enum values must stay contiguous from 0, or
            // indexing throws. Members not listed below still default to false.
            _funcAvailableTable = new bool[Enum.GetValues(typeof(ConditionedFunctionalities)).Length];
            // These are the same eleven members that every Initialize case and
            // DisableAllFunctionalities write. No code here sets any other member to true, so
            // IsAvailable on any member outside this list stays false for the whole life of the
            // object.
            _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
        }

        /// <summary>
        /// Clears every listed flag, leaving the same state as a freshly built object.
        /// </summary>
        public void DisableAllFunctionalities()
        {
            // Touches only the eleven listed slots, the same set each Initialize case writes.
            // Calling it after Initialize therefore fully undoes that call, and calling it again
            // changes nothing further.
            _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
            _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
        }

        /// <summary>
        /// Sets every flag for the device type. Every case writes all eleven flags, so the result
        /// never depends on any earlier call.
        /// </summary>
        public void Initialize(DeviceType deviceType, IVersion fwVersion, bool analogOutputsAvailable, bool remoteRecordingStatus)
        {
            // Only the WavePlus branch reads fwVersion. For WavePlus the argument must be
            // non-null, because the first property access would throw NullReferenceException.
            // Other device types accept any value for it, including null. Only the SyvaVik branch
            // reads the two bool parameters; every other case ignores them.
            switch (deviceType)
            {
                // Starts with everything but analog outputs and recording status enabled, then the
                // firmware rules below remove features.
                case DeviceType.WavePlus:
                    // All nine start true so that the firmware checks below only ever clear flags.
                    // None of those checks sets a flag back to true, so they can run in any order
                    // and still give the same table. A new rule that needs to enable a feature
                    // would break that property.
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;

                    // Any major or minor number above 200 turns off five features, whatever the
                    // other rules say. For example, 1.201 loses advanced_setting even though 1.1
                    // and later would otherwise keep it.
                    if (fwVersion.Major > 200 || fwVersion.Minor > 200)
                    {
                        // Worked case: firmware 3.250 has a minor above 200, so these five go off.
                        // SelectiveMemoryReading, SensorInfoReading, RemoteStartStopRecording and
                        // SensorMemoryReading are not part of this rule, and major 3 passes every
                        // later check, so those four stay true.
                        _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    }

                    // advanced_setting needs firmware 1.1 or later. For example, 0.9 and 1.0 turn
                    // it off, while 2.0 keeps it.
                    if (fwVersion.Major < 1)
                    {
                        // For major 0 this rule never looks at the minor number, so 0.9 and 0.250
                        // are treated alike here.
                        _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                    }
                    else
                    {
                        // The minor number matters only when the major is exactly 1. For any
                        // larger major the nested test is skipped, and the flag keeps whatever
                        // value the earlier steps left.
                        if (fwVersion.Major == 1)
                        {
                            if (fwVersion.Minor < 1)
                            {
                                // Reached only when the major is 1 and the minor is below 1, as
                                // with firmware 1.0.
                                _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                            }
                        }
                    }

                    // These three features need firmware 1.2 or later. For example, 1.1 turns them
                    // off, and any 2.x keeps them.
                    if (fwVersion.Major < 1)
                    {
                        // This uses the same nesting as the advanced_setting rule but a threshold
                        // of 1.2 instead of 1.1. Firmware 1.1 therefore keeps advanced_setting yet
                        // loses these three.
                        _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                    }
                    else
                    {
                        if (fwVersion.Major == 1)
                        {
                            // Worked case: firmware 1.2 passes this test and the advanced_setting
                            // test. The major-below-2 rule next still clears MPLStatusSaving and
                            // RF_FrequencySetting, which leaves seven of the eleven flags true.
                            if (fwVersion.Minor < 2)
                            {
                                _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                                _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                                _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                            }
                        }
                    }

                    // mpl_status and rf_frequency need major version 2 or later, whatever the
                    // minor number.
                    if (fwVersion.Major < 2)
                    {
                        // Worked case: firmware 0.5 fails every rule above as well as this one.
                        // Only SensorInfoReading, RemoteStartStopRecording and SensorMemoryReading
                        // stay on, because no WavePlus firmware rule touches those three.
                        _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
                        _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    }

                    break;

                // Of all the features, only sensor memory reading is available on this type.
                case DeviceType.WavePlusLight:
                    // No firmware rule applies to this type. A WavePlusLight therefore reports the
                    // same flags for every fwVersion, null included.
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
                    break;

                // There are no firmware checks for this type. Analog outputs and recording status
                // come from the caller's flags instead.
                case DeviceType.SyvaVik:
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = true;
                    // The caller's booleans pass straight through. In this overload, this is the
                    // only case where IsAvailable(AnalogOutputs) or
                    // IsAvailable(RemoteRecordingStatus) can become true. WavePlus, WavePlusLight,
                    // PicoBT and the default branch all write false to both.
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = analogOutputsAvailable;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = remoteRecordingStatus;
                    break;

                // PicoBT ends up with the same all-off table as the default branch below. A PicoBT
                // device offers none of the eleven features, not even the sensor memory reading
                // that WavePlusLight keeps.
                case DeviceType.PicoBT:
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
                    break;
                // Unknown device types get every feature turned off.
                default:
                    // Any DeviceType value without its own case lands here, and that includes
                    // integers cast to the enum that match no declared member.
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
                    break;
            }
        }

        /// <summary>
        /// This overload works from the extended type. The firmware version and both bool
        /// parameters are not consulted here.
        /// </summary>
        public void Initialize(DeviceExtendedType deviceType, IVersion fwVersion, bool analogOutputsAvailable, bool remoteRecordingStatus)
        {
            // Every case in this overload also writes all eleven flags. A call here fully replaces
            // whatever the DeviceType overload set, and the reverse holds too, so only the last
            // call counts whichever overload it used.
            switch (deviceType)
            {
                case DeviceExtendedType.AnalogBoard:
                    // AnalogBoard clears AnalogOutputs as well. This overload never reads
                    // analogOutputsAvailable, so that flag can only become true through the
                    // SyvaVik case of the DeviceType overload.
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
                    break;

                // Undefined gets the same all-off table as the default branch, so IsAvailable
                // returns false for every listed feature after this call.
                case DeviceExtendedType.Undefined:
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
                    break;

                // This is the only extended type that enables features: gyroscope offset, MPL
                // status, sensor info and remote start/stop.
                case DeviceExtendedType.InsoleBT:
                    // Worked case: after Initialize with InsoleBT,
                    // IsAvailable(SensorMemoryReading) is false while SensorInfoReading and
                    // RemoteStartStopRecording are true. That is the reverse of the WavePlusLight
                    // result from the other overload.
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = true;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
                    break;
                // HDsEmg turns off all eleven, giving the same table as AnalogBoard, Undefined and
                // the default branch.
                case DeviceExtendedType.HDsEmg:
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] =false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
                    break;
                // Extended type values with no case, including integers cast to the enum that
                // match no declared member, fall through to this all-off state.
                default:
                    _funcAvailableTable[(int)ConditionedFunctionalities.AdvancedSetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.GyroscopeOffsetDetection] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.MPLStatusSaving] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RF_FrequencySetting] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SelectiveMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorInfoReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteStartStopRecording] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.SensorMemoryReading] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.ImpedanceChecking] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.AnalogOutputs] = false;
                    _funcAvailableTable[(int)ConditionedFunctionalities.RemoteRecordingStatus] = false;
                    break;
            }
        }

        /// <summary>
        /// This reads whatever the last Initialize or DisableAllFunctionalities call left. Before
        /// any of those calls it returns false.
        /// </summary>
        public bool IsAvailable(ConditionedFunctionalities functionality)
        {
            // The enum value is used directly as the array index. A ConditionedFunctionalities
            // value cast from an integer outside the table's range throws IndexOutOfRangeException
            // instead of returning false. Declared members other than the eleven listed always
            // return false here.
            return _funcAvailableTable[(int)functionality];
        }
    }
}
