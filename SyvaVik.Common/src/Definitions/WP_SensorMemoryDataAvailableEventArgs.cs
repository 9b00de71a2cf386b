/*
 * Carries one batch of data read back from sensor memory, as EventArgs for an event handler:
 * sample arrays per signal type, per-sensor states, transfer progress counters, lost-packet counts
 * and an error code. All members are public and mutable with no checks, so the code raising the
 * event fills them and handlers read them.
 */
using System;

namespace SyvaVik.Common.Definitions
{
    public class WP_SensorMemoryDataAvailableEventArgs : EventArgs
    {
        public float[,]     EmgSamples;
        public float[,,]    ImuSamples;
        public float[,,]    AccelerometerSamples;
        public float[,,]    GyroscopeSamples;
        public float[,,]    MagnetometerSamples;
        public short[]      SensorStates;
        public float[,]     FootSwSamples;
        public float[,,]    FootSwRawSamples;
        public short[]      FootSwSensorStates;
        /// <summary>
        /// Only SamplesNumber and UsbLostPackets are properties; every other member is a field,
        /// which property-based reflection or data binding will not see.
        /// </summary>
        public bool         TrialEnd;
        public int          SavedTrialsNumber;
        public int          SavedTrialsExtendedNumber;
        public int          TransferredSamplesInPercent;
        public int          CurrentTrialTransferredSamplesInPercent;
        public int          CurrentTrial;
        public int          CurrentExtendedTrial;
        public int          DataTransferRate;
        public bool         UsbLowPerformance;
        public int[]        SensorRfLostPackets;
        public int[]        RemoteControlRfLostPackets;
        public int          SamplesNumber { get; set; }
        public int          UsbLostPackets { get; set; }
        public DeviceError  ErrorCode;
    }
}
