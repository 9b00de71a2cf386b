/*
 * Reports, read-only, which device this is and which optional features it supports. The eleven
 * Supported flags line up in declaration order with ConditionedFunctionalities values 0 to 10; for
 * example, AnalogOutputsSupported matches AnalogOutputs = 9. A new flag therefore needs a member
 * at the same position there.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Interfaces
{
    // Interfaccia IDeviceDependentFunctionalities
    public interface IDeviceDependentFunctionalities
    {
        DeviceType      DeviceType { get; }
        DeviceExtendedType   DeviceExtendedType { get;}
        bool            RfFrequencySettingSupported { get; }
        bool            SelectiveMemoryReadingSupported { get; }
        bool            GyroscopeOffsetDetectionSupported { get; }
        bool            MPLStatusSavingSupported { get; }
        bool            SensorInfoReadingSupported { get; }
        bool            RemoteStartStopRecordingSupported { get; }
        bool            SensorMemoryReadingSupported { get; }
        bool            ImpedanceCheckingSupported { get; }
        bool            AdvancedSettingSupported { get; }
        bool            AnalogOutputsSupported { get; }
        bool            RemoteRecordingStatusSupported { get; }
    }
}
