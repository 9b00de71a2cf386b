/*
 * Holds one batch of data read back from a sensor memory trial, marked by TrialId and
 * SensorNumber. It carries EMG, IMU, foot-switch, insole and remote-control event samples, plus
 * transfer progress and an error code. Unlike the WP class, it does not derive from EventArgs, and
 * its EMG and IMU arrays have one rank fewer.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Definitions
{
    public class WX_SensorMemoryDataAvailableEventArgs
    {
        public float[]            EmgSamples;
        public float[,]            ImuSamples;
        public float[,]           AccelerometerSamples;
        public float[,]           GyroscopeSamples;
        public float[,]           MagnetometerSamples;
        public float[,]           FootSwSamples;
        public float[,,]          FootSwRawSamples;
        public float[,]           InsoleSamples;
        public float[,]           InsoleImuSamples;
        public float[,]           InsoleAccelerometerSamples;
        public float[,]           InsoleGyroscopeSamples;
        public ushort[]           RemoteControlEvents;
        public bool               TrialEnd;
        public int                TrialTransferredSamplesInPercent;
        public int                TrialId;
        public int                SensorNumber;
        /// <summary>
        /// SamplesNumber, InsoleScanNumber and InsoleImuScanNumber are the only properties; every
        /// other member is a public field.
        /// </summary>
        public int                SamplesNumber { get; set; }
        public int                InsoleScanNumber { get; set; }
        public int                InsoleImuScanNumber { get; set; }
        public int                TrialStartDelay;
        public InsoleSize         InsoleSize;
        public DeviceError        ErrorCode;
    }
}
