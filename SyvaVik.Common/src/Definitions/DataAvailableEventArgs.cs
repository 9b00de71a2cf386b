/*
 * Carries one batch of acquired data to event handlers: sample arrays per signal type, sensor
 * states, trigger detections, transfer statistics, and separate insole and analog blocks, each
 * with its own scan number. Most members are public fields; only the scan numbers and the
 * lost-packet count are properties.
 */
using System;

namespace SyvaVik.Common.Definitions
{    
    public class DataAvailableEventArgs : EventArgs
    {
        public int ScanNumber { get; set; } 
        public float[,] EmgSamples;
        public float[,,] ImuSamples;
        public float[,,] AccelerometerSamples;
        public float[,,] GyroscopeSamples;
        public float[,,] MagnetometerSamples;
        public float[] SyncSamples;
        public short[] SensorStates;
        public float[,] FootSwSamples;
        public float[,,] FootSwRawSamples;
        public short[] FootSwSensorStates;
        public ushort[] RemoteControlEvents;
        public ushort RemoteControlState;
        /// <summary>
        /// Each stream (main, insole, insole IMU, analog) reports its start and stop triggers as a
        /// Detected flag paired with a scan index field.
        /// </summary>
        public bool StartTriggerDetected;
        public bool StopTriggerDetected;
        public int StartTriggerScan;
        public int StopTriggerScan;
        public bool StartInsoleTriggerDetected;
        public bool StopInsoleTriggerDetected;
        public int StartInsoleTriggerScan;
        public int StopInsoleTriggerScan;
        public bool StartInsoleImuTriggerDetected;
        public bool StopInsoleImuTriggerDetected;
        public int StartInsoleImuTriggerScan;
        public int StopInsoleImuTriggerScan;
        public bool StartAnalogTriggerDetected;
        public bool StopAnalogTriggerDetected;
        public int StartAnalogTriggerScan;
        public int StopAnalogTriggerScan;

        public int DataTransferRate;
        public int UsbLostPackets { get; set; }
        public bool UsbLowPerformance;
        public int[] Reserved_A;
        public int[] Reserved_B;

        /// <summary>
        /// Insole data travels beside the main batch and is counted by its own InsoleScanNumber and
        /// InsoleImuScanNumber rather than by ScanNumber.
        /// </summary>
        public float[,,] InsoleSamples;
        public float[,,] InsoleImuSamples;
        public float[,,] InsoleAccelerometerSamples;
        public float[,,] InsoleGyroscopeSamples;
        public short[] InsoleStates;
        public int InsoleScanNumber { get; set; }

        public int InsoleImuScanNumber { get; set; }

        public float[,] AnalogSamples;

        public short[] AnalogStates;
        public int AnalogScanNumber { get; set; }
    }
}
