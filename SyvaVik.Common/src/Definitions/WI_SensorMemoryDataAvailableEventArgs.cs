/*
 * Carries insole-only memory data: three-rank insole, IMU, accelerometer and gyroscope arrays,
 * insole states, two scan counters, and the trial's end flag, progress and TrialId.
 */
namespace SyvaVik.Common.Definitions
{
    public class WI_SensorMemoryDataAvailableEventArgs
    {        
        public float[,,] InsoleSamples;
        public int InsoleScanNumber { get; set; }
        public float[,,] InsoleImuSamples;
        public int InsoleImuScanNumber { get; set; }
        public float[,,] InsoleAccelerometerSamples;
        public float[,,] InsoleGyroscopeSamples;
        public short[] InsoleStates;
        public bool TrialEnd;
        public int TrialTransferredSamplesInPercent;
        public int TrialId;
    }
}
