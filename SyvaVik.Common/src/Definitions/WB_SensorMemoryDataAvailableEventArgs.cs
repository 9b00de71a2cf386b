/*
 * Carries one block of data read back from sensor memory. It holds sample arrays per signal type
 * and sensor states, plus trial counters, overall and per-trial percentages, transfer rate,
 * per-sensor RF lost packets and a DeviceError code.
 */
namespace SyvaVik.Common.Definitions
{
    public class WB_SensorMemoryDataAvailableEventArgs
    {
        public int SamplesNumber { get; set; }
        public float[,] EmgSamples;
        public float[,,] ImuSamples;
        public float[,,] AccelerometerSamples;
        public float[,,] GyroscopeSamples;
        public float[,,] MagnetometerSamples;

        public short[] SensorStates;


        public int UsbLostPackets { get; set; }

        public float[,] FootSwSamples;
        public float[,,] FootSwRawSamples;        
        public short[] FootSwSensorStates;

        /// <summary>
        /// TrialEnd, the trial counters and the percentages are plain fields; only SamplesNumber
        /// and UsbLostPackets are properties.
        /// </summary>
        public bool TrialEnd;
        public int SavedTrialsNumber;
        public int SavedTrialsExtendedNumber;
        public int TransferredSamplesInPercent;
        public int CurrentTrialTransferredSamplesInPercent;
        public int CurrentTrial;
        public int CurrentExtendedTrial;
        public int DataTransferRate;
        public bool UsbLowPerformance;
        public int[] SensorRfLostPackets;
        public DeviceError ErrorCode; 
    }
}
