namespace SyvaVik.Common.Definitions
{
    /// <summary>
    /// Same order as the Supported flags in IDeviceDependentFunctionalities. Keep the two in step
    /// when adding a member. SyncCombined, asked for only inside the P receiver, has no flag there.
    /// </summary>
    public enum ConditionedFunctionalities
    {
        RF_FrequencySetting = 0,
        SelectiveMemoryReading = 1,
        GyroscopeOffsetDetection = 2,
        MPLStatusSaving = 3,
        SensorInfoReading = 4,
        RemoteStartStopRecording = 5,
        SensorMemoryReading = 6,
        ImpedanceChecking = 7,
        AdvancedSetting = 8,
        AnalogOutputs = 9,
        RemoteRecordingStatus = 10,
        SyncCombined = 11
    }
}
