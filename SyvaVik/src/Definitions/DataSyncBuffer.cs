using System;

namespace SyvaVik
{
    /// <summary>
    /// One receiver's (or board's) share of the data DaqSystem synchronises: the sample rings,
    /// indexed by channel and then by scan, and the latest states and counters. DaqSystem
    /// allocates the arrays it uses and keeps the ring indexes itself.
    /// </summary>
    internal class DataSyncBuffer
    {
        public float[,] Samples;
        public float[,,] ImuSamples;
        public float[,,] AccelerometerSamples;
        public float[,,] GyroscopeSamples;
        public float[,,] MagnetometerSamples;
        public float[,] FootSwSamples;
        public float[,,] FootSwRawSamples;
        public short[] SensorStates;
        public short[] FootSwSensorStates;
        public int[] SensorRFLostPackets;
        public long[] SensorRFReceivedPackets;
        public int[] RemoteControlRFLostPackets;
        public long[] RemoteControlRFReceivedPackets;
        public int[] Reserved_A;
        public int[] Reserved_B;
        public UInt16[] RemoteControlEvents;
        public UInt16 RemoteControlState;
        public float[,,] InsoleSamples;
        public float[,,] InsoleImuSamples;
        public float[,,] InsoleAccelerometerSamples;
        public float[,,] InsoleGyroscopeSamples;
        public short[] InsoleStates;
        public int[] InsoleRFLostPackets;
        public long[] InsoleRFReceivedPackets;
        public float[,] AnalogSamples;
        public short[] AnalogStates;
        public float[,,] HDsEmgSamples;
        public short[] HDsEmgStates;
        public int[] HDsEmgRFLostPackets;
        public long[] HDsEmgRFReceivedPackets;
        public int SensorUSBLostPackets;
        public int DataTransferRate;
        public bool UsbLowPerformance;
    }

    /// <summary>
    /// Where the synchronisation of the H hubs stands; a capture starts before the start trigger.
    /// </summary>
    internal enum DaqHStatus
    {
        BeforeStartTrigger
    }
}
