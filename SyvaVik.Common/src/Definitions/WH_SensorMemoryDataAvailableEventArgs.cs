/*
 * Carries a block of memory data tagged with SensorNumber and TrialId; most sample arrays have one
 * rank fewer than in the WB_ variant, though FootSwRawSamples keeps three. It also holds insole
 * blocks with their own scan numbers, remote control events, trial progress, start delay, insole
 * size and a DeviceError code.
 */
namespace SyvaVik.Common.Definitions
{
    public class WH_SensorMemoryDataAvailableEventArgs
    {
        public int SamplesNumber { get; set; }
        public float[] EmgSamples;
        public float[,] ImuSamples;
        public float[,] AccelerometerSamples;
        public float[,] GyroscopeSamples;
        public float[,] MagnetometerSamples;

        public float[,] FootSwSamples;
        public float[,,] FootSwRawSamples;

        public float[,] InsoleSamples;
        public int InsoleScanNumber { get; set; }
        public float[,] InsoleImuSamples;
        public int InsoleImuScanNumber { get; set; }
        public float[,] InsoleAccelerometerSamples;
        public float[,] InsoleGyroscopeSamples;

        public ushort[] RemoteControlEvents;
        public bool TrialEnd;
        public int TrialTransferredSamplesInPercent;
        public int TrialId;
        public int SensorNumber;
        public int TrialStartDelay;
        public InsoleSize InsoleSize;
        public DeviceError ErrorCode;

    }
}
