/*
 * Moves device data from a USB bulk endpoint into sample buffers, using a background thread. Start
 * rejects any state other than Idle, copies the capture configuration, and works out the scans per
 * packet, filter delays and ADC conversion factors. callStart then sizes and allocates every
 * buffer, resets the counters, sets up the endpoint and launches XferThread. It waits up to about
 * two seconds for that thread to report that it is listening, and only then sets State to
 * Transfering. The thread keeps a ring of asynchronous transfers queued through the recursive
 * LockNLoad and then passes every buffer to XferData. The caller and the thread share the transfer
 * flag, the state and the listening flag.
 */
using System;
using System.Threading;
using CyUSB;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.X
{
    internal partial class XDataTransfer : IDisposable
    {
        private readonly XDevice _device;
        /// <summary>
        /// Created again in every callStart, after all buffers exist, with the three sample counts
        /// computed there and with this instance.
        /// </summary>
        private XDataProcessing _dataProcessing;
        /// <summary>
        /// Byte size of each queued transfer: endpoint MaxPktSize times scanPerEvent. callStart
        /// also writes it to the endpoint's XferSize, and LockNLoad uses it to size each xBufs
        /// slot.
        /// </summary>
        private int _dataEndPointBufferSize;
        /// <summary>
        /// Starting value for the event OFF filter counters. Start sets it to scans per device
        /// packet plus one; at 1000 Hz that is 20 + 1 = 21, the same as the constructor default.
        /// </summary>
        private int _eventFilterScanDelay;

        // DATA BUFFERS
        private UInt16[] _circularBuffer;
        /// <summary>
        /// Length in ushort elements, not bytes, of _circularBuffer: MaxPktSize × scanPerEvent ×
        /// 10. That is ten transfer sizes counted as ushort slots.
        /// </summary>
        private int _circularBufferSize;
        private Int64 _circularBufferIndex; // incremental index (0..2^64) used to copy sample in 
                                            // _sensorPacketBuffer from _circularBuffer
        private Int64 _monintoringBufferIndex;
        /// <summary>
        /// Fixed 19 × 35 array that callStart reallocates; its size does not depend on the sampling
        /// settings.
        /// </summary>
        private UInt16[,] _sensorPacketBuffer;

        // DATA SAMPLES BUFFERS
        private float[,] _emgSamples;
        private float[,] _footSwSamples;
        private float[,,] _footSwRawSamples;
        /// <summary>
        /// The per-sensor IMU arrays are indexed [sensor 0..17, axis, sample]. Their last dimension
        /// is numOfEMGsamples, so they have the same sample capacity as the EMG buffer.
        /// </summary>
        private float[,,] _accelerometerSamples;
        private float[,,] _gyroscopeSamples;
        private float[,,] _magnetometerSamples;
        private Int16[] _sensorStates;			   // sensor is working
        private Int16[] _footSwSensorStates;       // rf connection with sensor is ok
        private Int16[] _insoleStates;
        private float[,,] _imuSamples;
        // INSOLE DATA SAMPLES BUFFERS
        private float[,,] _insoleSamples;
        /// <summary>
        /// Insole IMU arrays have a first dimension of 2. Their sample length is
        /// numOfInsoleImuSamples, which becomes zero when the insole IMU scan count is 0.
        /// </summary>
        private float[,,] _insoleImuSamples;
        private float[,,] _insoleAccelerometerSamples;
        private float[,,] _insoleGyroscopeSamples;
        private float[,,] _insoleMagnetometerSamples;
        /// <summary>
        /// Four entries per sensor, reset to 1, 0, 0, 0 on every start; _insoleImuSampleChecked
        /// gets the same reset for its two rows.
        /// </summary>
        private float[,] _imuSampleChecked;
        private ushort[] _remoteControlEvents;
        private ushort _remoteControlState;

        // LOST PACKETS COUNTERS
        private Int32[] _sensorRFLostPackets;
        /// <summary>
        /// Insole lost and received counters have four slots and the remote-control ones have two;
        /// callStart zeroes all of them.
        /// </summary>
        private Int32[] _insoleRFLostPackets;
        private Int64[] _sensorReceivedRFPackets;
        private Int64[] _remoteControlRFReceivedPackets;
        private Int64[] _insoleRFReceivedPackets;
        private Int32[] _remoteControlRFLostPackets;

        // FLAGS / COUNTERS
        private bool[] _sensorDataReceived;
        private int[] _sensorConsecutiveRFLostPackets;
        private int[] _sensorConsecutiveRFValidPackets;
        private bool _remoteControlDataReceived;
        private int _remoteControlConsecutiveRFLostPackets;
        private int _remoteControlConsecutiveRFValidPackets;
        private int _samplesNumber;
        private int _insoleSamplesNumber;
        private int _insoleImuSamplesNumber;
        private float[,] _insoleImuSampleChecked;

        // ADC FULL SCALES
        private Double[] _imuAccelerometerADCunitToG;
        /// <summary>
        /// Conversion factors, one per sensor (18 entries), equal to the full-scale multiplier
        /// divided by 32767, the largest Int16. One ADC unit therefore maps to a fraction of the
        /// full scale.
        /// </summary>
        private Double[] _imuGyroscopeADCunitToDPS;
        private Double _insoleAccelerometerADCunitToG;
        private Double _insoleGyroscopeADCunitToDPS;

        private Int64 _packetIndex;               // incremental packet index
        private Int64 _newSamples;             // number of samples in _sensorPacketBuffer
        private Int64 _packetLengthCounter;       // counter of received bytes
        private Int32 _hwCounter;				  // counter of the hardware board
        private Int32 _hwCounterRef;				  // counter of the hardware board
        private Int32 _USBlostPackets;
        private Int32 _imuDataPacketIndex;
        private Int32[] _reserved_A;
        private Int32[] _reserved_B;
        internal int _sensorUnderCalibration;
        
        private bool _isExternalTriggerEnabled;
        private int _externalTriggerActiveLevel;
        private bool _isExternalTriggerStopDisabled;
        
        /// <summary>
        /// callStart loads all four trigger filter counters with 22.
        /// </summary>
        private int _internalTriggerONFilterCount;
        private int _internalTriggerOFFFilterCount;
        private int _externalTriggerONFilterCount;
        private int _externalTriggerOFFFilterCount;
        private bool _isFirstTimeStart;
        private bool _isFirstTimeStop;
        private bool _externalTriggerCheckEnabled;

        // EVENTS
        // Internal events (w.r.t. PB) - activation / deactivation
        private int[] _internalEventsOFFFilterCount;
        /// <summary>
        /// Six internal event slots. callStart loads each OFF counter with _eventFilterScanDelay
        /// and sets both first-time flags to true.
        /// </summary>
        private bool[] _isInternalEventsFirstTimeActivated;
        private bool[] _isInternalEventsFirstTimeDeactivated;
        // External event
        private int _externalEventOFFFilterCount;
        private int _externalEventActiveLevel;
        private bool _isExternalEventFirstTimeActivated;
        private bool _isExternalEventFirstTimeDeactivated;

        /// <summary>
        /// Static, so every instance shares it. callStart clears it, and the first LockNLoad level
        /// sends the stream stop/start pair and sets it, so the remaining queue slots skip those
        /// commands.
        /// </summary>
        private static bool _isStartCalled = false;

        private XDataTransferState _state;
        private bool _isTransferInProgress;

        private Thread tListen;
        /// <summary>
        /// Volatile because callStart polls it from the calling thread while the transfer thread
        /// runs.
        /// </summary>
        private volatile bool _istListenInProgress;

        private DateTime _time1;
        private DateTime _time2;
        private TimeSpan _elapsedTime;
        private double _transferredBytes;
        /// <summary>
        /// Start computes _dataTransferRate and its threshold from the sampling rate and the scans
        /// per packet, and clears _usbLowPerformance at the same time.
        /// </summary>
        private int _dataTransferRate;
        private int dataTransferRateThreshold;
        private bool _usbLowPerformance;
        private bool _disposed;
        private bool _isFirstDataAvailableEvent;
        private bool _isFirstPacketCounterCheck;
        internal bool[] _enabledSensor;
        internal SensorMode[] _sensorType;
        private EmgAcqXType _emgAcqType;
        private ImuAcqXType _imuAcqType;
        private EmgImuAcqXType _emgImuAcqType;
        private InsoleRfProtocol _insoleRfProtocol;
        private InsoleRfAcqType _insoleRfAcqType;
        private InsoleBtAcqType _insoleBtAcqType;
        internal bool[] _enabledInsole;
        private bool[] _enabledSensorForInsoleRfTransmission;
        private double _timeFromStartTriggerCounter;
        private bool _timeFromStartTriggerCounterEnabled;
        private double _scanRatePeriod;
        private bool _absoluteSyncValue;
        /// <summary>
        /// Number of asynchronous transfers kept queued. It sizes the three buffer arrays in
        /// XferThread and sets the LockNLoad recursion depth: 128 for the 100 ms and 50 ms periods,
        /// 256 for 25 ms and 10 ms.
        /// </summary>
        private int _endPointBufferQueueLen;
        /// <summary>
        /// True only for the 100 ms event period, which is also the fallback for period values the
        /// switch does not list.
        /// </summary>
        private bool _executeSleep;
        /// <summary>
        /// Start clears it for the 25 ms and 10 ms event periods and sets it for every other
        /// period.
        /// </summary>
        private bool _magInterpolationInImuMixedAcq;
        /// <summary>
        /// True when either the IMU or the EMG+IMU acquisition type is one of the raw or mixed
        /// modes tested in callStart.
        /// </summary>
        private bool _imuRawDataAcq;
        /// <summary>
        /// Three-entry ushort buffer; callStart resets it together with its index and its packet
        /// counter.
        /// </summary>
        private ushort[] _dataPacketStartSeqBuff;
        private int _dataPacketStartSeqIndex;
        private int _dataPacketCounter;
        /// <summary>
        /// Set per sampling rate in Start: 500 Hz → 40, 1000 → 20, 2000 → 10, 4000 → 5, 400 → 4,
        /// 200 → 2.
        /// </summary>
        private int _scanPerDevicePacket;
        /// <summary>
        /// Insole scans per packet; Start sets it to 1 for every insole RF type it lists.
        /// </summary>
        private int _insoleScanPerDevicePacket;
        private int _insoleImuScanPerDevicePacket;
        private SamplingRate _samplingRate;

        private readonly object _isTransferInProgresLocker = new object();
        private readonly object _stateLocker = new object();
        private readonly object _externalTriggerEnabledLocker = new object();
        private readonly object _triggerActiveLevelLocker = new object();
        private readonly object _externalTriggerStopDisabledLocker = new object();

        /// <summary>
        /// Fills in defaults so that fields read before Start have values. The acquisition types
        /// below last only until Start, which overwrites all six from the configuration.
        /// </summary>
        internal XDataTransfer(XDevice device)
        {
            _disposed = false;

            TransferInProgress = false;
            _istListenInProgress = false;
            State = XDataTransferState.Idle;
            _device = device;

            _imuAcqType = ImuAcqXType.RawAccGyroData_500Hz;
            _emgAcqType = EmgAcqXType.Emg_2kHz;
            _emgImuAcqType = EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz;
            _insoleRfProtocol = InsoleRfProtocol.PROPRIETARY_PROTOCOL;
            _insoleRfAcqType = InsoleRfAcqType.Insole_100Hz;
            _insoleBtAcqType = InsoleBtAcqType.Insole_100Hz;

            _scanRatePeriod = 1d;
            _absoluteSyncValue = false;
            // 20 scans per packet with a filter delay of 21 are the same values Start picks for
            // 1000 Hz.
            _scanPerDevicePacket = 20;
            _eventFilterScanDelay = 21;

            _insoleScanPerDevicePacket = 1;
            _insoleImuScanPerDevicePacket = 2;

            _samplingRate = SamplingRate.Hz_1000;

            _dataPacketStartSeqBuff = new ushort[3];
            _dataPacketStartSeqIndex = 0;
            _dataPacketCounter = 0;

            _endPointBufferQueueLen = 128; //in case of 1536*128 then IN-packet-time=6ms (queue time = 0.768 s ~ = 128x6ms). Used for timeout and Xfer buffers allocation!
            _executeSleep = true;

            _magInterpolationInImuMixedAcq = true;
            _imuRawDataAcq = false;

            _sensorUnderCalibration = 0;
        }

        /// <summary>
        /// Needs an Idle state. It copies the configuration, derives the per-rate and per-type
        /// values, builds the conversion factors, then calls callStart and returns its error code.
        /// </summary>
        internal DeviceError Start(ICaptureConfiguration captureConfiguration, SamplingRate sampleRate,
            AccelerometerFullScale[] accelerometerFullScale, GyroscopeFullScale[] gyroscopeFullScale,
            DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            // Any state other than Idle is rejected before a single field changes.
            if (State != XDataTransferState.Idle)
            {
                return DeviceError.ActionNotAllowedInTheCurrentDataTransferState;
            }

            _emgAcqType = captureConfiguration.EMG_AcqXType;
            _imuAcqType = captureConfiguration.IMU_AcqXType;
            _emgImuAcqType = captureConfiguration.EMG_IMU_AcqXType;
            _insoleRfProtocol = captureConfiguration.Insole_RfProtocol;
            _insoleRfAcqType = captureConfiguration.Insole_RfAcqType;
            _insoleBtAcqType = captureConfiguration.Insole_BtAcqType;
            _samplingRate = sampleRate;

            // Exactly two entries are read, so EnabledInsole needs at least two elements.
            _enabledInsole = new bool[2];
            for (int i = 0; i < 2; i++)
            {
                _enabledInsole[i] = captureConfiguration.EnabledInsole[i];
            }

            // All eighteen slots start false. Only the proprietary protocol sets any of them, and
            // only slots 14 to 17.
            _enabledSensorForInsoleRfTransmission = new bool[18];
            for (int i = 0; i < 18; i++)
                _enabledSensorForInsoleRfTransmission[i] = false;

            if (_insoleRfProtocol == InsoleRfProtocol.PROPRIETARY_PROTOCOL)
            {
                // The four types that carry insole IMU data turn on slots 14 and 16 for insole 0
                // and slots 15 and 17 for insole 1. Insole_100Hz turns on only 16 and 17, and any
                // other type leaves every slot false.
                switch (_insoleRfAcqType)
                {
                    case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                    case InsoleRfAcqType.InsoleHighRes_100Hz:
                    case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                    case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                        if (_enabledInsole[0])
                        {
                            _enabledSensorForInsoleRfTransmission[14] = true;
                            _enabledSensorForInsoleRfTransmission[16] = true;
                        }
                        if (_enabledInsole[1])
                        {
                            _enabledSensorForInsoleRfTransmission[15] = true;
                            _enabledSensorForInsoleRfTransmission[17] = true;
                        }
                        break;
                    case InsoleRfAcqType.Insole_100Hz:
                        if (_enabledInsole[0])
                            _enabledSensorForInsoleRfTransmission[16] = true;
                        if (_enabledInsole[1])
                            _enabledSensorForInsoleRfTransmission[17] = true;
                        break;
                }
            }

            // A rate not listed here keeps the previous _scanPerDevicePacket and
            // _eventFilterScanDelay, from the constructor or an earlier Start. The delay is always
            // scans + 1; for example, 500 Hz gives 40 and 41.
            switch (sampleRate)
            {
                case SamplingRate.Hz_500:
                    _scanPerDevicePacket = 40;
                    _eventFilterScanDelay = (_scanPerDevicePacket + 1);
                    break;
                case SamplingRate.Hz_1000:
                    _scanPerDevicePacket = 20;
                    _eventFilterScanDelay = (_scanPerDevicePacket + 1);
                    break;
                case SamplingRate.Hz_2000:
                    _scanPerDevicePacket = 10;
                    _eventFilterScanDelay = (_scanPerDevicePacket + 1);
                    break;
                case SamplingRate.Hz_4000:
                    _scanPerDevicePacket = 5;
                    _eventFilterScanDelay = (_scanPerDevicePacket + 1);
                    break;
                case SamplingRate.Hz_400:
                    _scanPerDevicePacket = 4;
                    _eventFilterScanDelay = (_scanPerDevicePacket + 1);
                    break;
                case SamplingRate.Hz_200:
                    _scanPerDevicePacket = 2;
                    _eventFilterScanDelay = (_scanPerDevicePacket + 1);
                    break;
            }

            // Switches on the configured insole type even when the protocol is not proprietary. An
            // insole IMU count of 0 for the plain types makes the insole IMU buffers zero length
            // in callStart. Unlisted types keep their earlier values.
            switch (captureConfiguration.Insole_RfAcqType)
            {
                case InsoleRfAcqType.InsoleHighRes_100Hz:
                case InsoleRfAcqType.Insole_100Hz:
                    _insoleScanPerDevicePacket = 1;
                    _insoleImuScanPerDevicePacket = 0;
                    break;
                case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                    _insoleScanPerDevicePacket = 1;
                    _insoleImuScanPerDevicePacket = 5;
                    break;
                case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                    _insoleScanPerDevicePacket = 1;
                    _insoleImuScanPerDevicePacket = 2;
                    break;
                case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                    _insoleScanPerDevicePacket = 1;
                    _insoleImuScanPerDevicePacket = 4;
                    break;
            }

            // Magnetometer interpolation in mixed IMU acquisition is off only for the two shortest
            // event periods.
            if (dataAvailableEventPeriod == DataAvailableEventPeriod.ms_25 || dataAvailableEventPeriod == DataAvailableEventPeriod.ms_10)
                _magInterpolationInImuMixedAcq = false;
            else
                _magInterpolationInImuMixedAcq = true;

            IsExternalTriggerEnabled = captureConfiguration.ExternalTriggerEnabled;
            ExternalTriggerActiveLevel = captureConfiguration.ExternalTriggerActiveLevel;
            IsExternalTriggerStopDisabled = captureConfiguration.ExternalTriggerStopDisabled;
            _externalEventActiveLevel = captureConfiguration.ExternalEventActiveLevel;

            // At 1000 Hz this is 1 / 1000 = 0.001 s. The division is done in double, so a zero
            // from the helper would give infinity rather than an exception.
            _scanRatePeriod = 1d / SamplingRateHelper.ConvertEnumToUShort(sampleRate);

            // Both arrays are indexed 0 to 17, so each full-scale array passed in needs at least
            // 18 entries. For example, a multiplier of 16 gives 16 / 32767 ≈ 0.000488 per ADC
            // unit.
            _imuAccelerometerADCunitToG = new double[18];
            _imuGyroscopeADCunitToDPS = new double[18];
            for (int i = 0; i < 18; i++)
            {
                ushort adcFullScaleMultiplier;
                adcFullScaleMultiplier = AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale[i]);
                _imuAccelerometerADCunitToG[i] = (double) adcFullScaleMultiplier/32767;

                adcFullScaleMultiplier = GyroscopeFullScaleHelper.ConvertEnumToUShort(gyroscopeFullScale[i]);
                _imuGyroscopeADCunitToDPS[i] = (double) adcFullScaleMultiplier/32767;
            }

            // The insoles use a single accelerometer factor and a single gyroscope factor, built
            // by the same full-scale / 32767 rule.
            ushort insoleAccelerometerADCmultiplier = AccelerometerFullScaleHelper.ConvertEnumToUShort(captureConfiguration.Insole_AccelerometerFullScale);
            _insoleAccelerometerADCunitToG = (double) insoleAccelerometerADCmultiplier/32767;

            ushort insoleGyroscopeADCmultiplier = GyroscopeFullScaleHelper.ConvertEnumToUShort(captureConfiguration.Insole_GyroscopeFullScale);
            _insoleGyroscopeADCunitToDPS = (double) insoleGyroscopeADCmultiplier/32767;

            // the threshold for low performance is a calculation from the max usb bandwidth vs the target bandwidth
            // calculation is done with and extra 8% margin
            _dataTransferRate = (1384 * SamplingRateHelper.ConvertEnumToUShort(sampleRate)) / (_scanPerDevicePacket *1000);
            dataTransferRateThreshold = _dataTransferRate - ((_dataTransferRate*8)/100);
            _usbLowPerformance = false;

            var error = callStart(dataAvailableEventPeriod);
            if (error != DeviceError.Success)
                return error;

            return DeviceError.Success;
        }

        /// <summary>
        /// Picks the event period settings, sizes and allocates every per-run buffer, resets all
        /// counters and flags, prepares the endpoint, then starts the transfer thread and waits for
        /// it before setting State to Transfering.
        /// </summary>
        private DeviceError callStart(DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            // The defaults before the switch equal the 100 ms case, so an unlisted period behaves
            // like 100 ms.
            int scanPerEvent = 14;
            _endPointBufferQueueLen = 128;
            _executeSleep = true;
            switch (dataAvailableEventPeriod)
            {
                case DataAvailableEventPeriod.ms_100:
                    scanPerEvent = 14;
                    _endPointBufferQueueLen = 128;
                    _executeSleep = true;
                    break;
                case DataAvailableEventPeriod.ms_50:
                    scanPerEvent = 7;
                    _endPointBufferQueueLen = 128;
                    _executeSleep = false;
                    break;
                case DataAvailableEventPeriod.ms_25:
                    scanPerEvent = 3;
                    _endPointBufferQueueLen = 256;
                    _executeSleep = false;
                    break;
                case DataAvailableEventPeriod.ms_10:
                    scanPerEvent = 2;
                    _endPointBufferQueueLen = 256;
                    _executeSleep = false;
                    break;
            }

            int numOfSamples;
            // The one added to the truncated quotient gives headroom. With a MaxPktSize of 1536
            // and 14 scans: 21504 / 1384 = 15 after truncation, plus 1 is 16. At 20 scans per
            // packet, numOfEMGsamples is then 320.
            numOfSamples = (_device.DataEndPoint.MaxPktSize*scanPerEvent)/1384 + 1;

            int numOfEMGsamples = numOfSamples*_scanPerDevicePacket;
            int numOfFootSwSamples = numOfSamples*_insoleScanPerDevicePacket;
            int numOfInsoleImuSamples = numOfSamples*_insoleImuScanPerDevicePacket;

            // With the same figures, 1536 × 14 × 10 = 215040 ushort elements.
            _circularBufferSize = _device.DataEndPoint.MaxPktSize*scanPerEvent*10;
            _circularBuffer = new UInt16[_circularBufferSize];

            // sensor packet buffer:
            // sensor status (1 ushort), 12 emg (12 ushort), 2 sensors x 4 imu(8 ushort), 1 step (1 ushort), 1 reserved (1 ushort),
            // 2 sensors x 9 insole imu(18 ushort), 1 reserved (1 ushot), 2 sensors x 32 insole emg (64 ushort)
            _sensorPacketBuffer = new ushort[19,35];
            // Every per-run buffer is replaced here, so each start drops the samples and counters
            // of the previous run.
            _emgSamples = new float[18, numOfEMGsamples];
            _imuSamples = new float[18, 4, numOfEMGsamples];
            _imuSampleChecked = new float[18, 4];
            _accelerometerSamples = new float[18, 3, numOfEMGsamples];
            _gyroscopeSamples = new float[18, 3, numOfEMGsamples];
            _magnetometerSamples = new float[18, 3, numOfEMGsamples];
            _insoleSamples = new float[2, 64, numOfFootSwSamples];
            _insoleImuSamples = new float[2, 4, numOfInsoleImuSamples];
            _insoleAccelerometerSamples = new float[2, 3, numOfInsoleImuSamples];
            _insoleGyroscopeSamples = new float[2, 3, numOfInsoleImuSamples];
            _insoleMagnetometerSamples = new float[2, 3, numOfInsoleImuSamples];
            _insoleImuSampleChecked = new float[2, 4];
            _sensorStates = new short[18];
            _insoleStates = new short[2];
            _remoteControlEvents = new ushort[numOfEMGsamples];
            _sensorRFLostPackets = new Int32[18];
            _sensorReceivedRFPackets = new Int64[18];

            _insoleRFLostPackets = new Int32[4];
            _insoleRFReceivedPackets = new Int64[4];
            _remoteControlRFLostPackets = new Int32[2];
            _remoteControlRFReceivedPackets = new Int64[2];
            _sensorDataReceived = new bool[18];
            _sensorConsecutiveRFLostPackets = new Int32[18];
            _sensorConsecutiveRFValidPackets = new Int32[18];

            // The foot-switch buffers use the EMG sample count, not the insole count.
            _footSwSamples = new float[2, numOfEMGsamples];
            _footSwRawSamples = new float[2, 4, numOfEMGsamples];
            _footSwSensorStates = new short[2];

            // Allocated empty here; they are handed to the device's sensor object further down,
            // after _dataProcessing is created.
            _sensorType = new SensorMode[18];
            _enabledSensor = new bool[18];
            _reserved_A = new Int32[numOfEMGsamples];
            _reserved_B = new Int32[numOfFootSwSamples];

            _internalEventsOFFFilterCount = new int[6];
            _isInternalEventsFirstTimeActivated = new bool[6];
            _isInternalEventsFirstTimeDeactivated = new bool[6];

            bool imuRawDataAcq = false, emgImuRawDataAcq = false;

            if (_imuAcqType == ImuAcqXType.RawAccGyroMagData_400Hz ||
                _imuAcqType == ImuAcqXType.RawAccGyroData_500Hz ||
                _imuAcqType == ImuAcqXType.Mixed6xData_200Hz ||
                _imuAcqType == ImuAcqXType.Mixed9xData_200Hz)
                imuRawDataAcq = true;

            if (_emgImuAcqType == EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz ||
                _emgImuAcqType == EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz ||
                _emgImuAcqType == EmgImuAcqXType.RawAccGyroMagData_400Hz ||
                _emgImuAcqType == EmgImuAcqXType.RawAccGyroData_500Hz ||
                _emgImuAcqType == EmgImuAcqXType.Mixed6xData_200Hz)
                emgImuRawDataAcq = true;

            _imuRawDataAcq = imuRawDataAcq || emgImuRawDataAcq;

            // Built only after every buffer above exists, and it receives the three sample counts
            // computed at the top.
            _dataProcessing = new XDataProcessing(this, numOfEMGsamples, numOfFootSwSamples, numOfInsoleImuSamples);
            _device._sensor.GetSensorType(_sensorType);
            _device._sensor.GetEnabledSensors(_enabledSensor);

            // Stream indices and counters start from zero for each run.
            _circularBufferIndex = 0;
            _monintoringBufferIndex = 0;
            _packetIndex = 0;
            _newSamples = 0;
            _USBlostPackets = 0;
            _dataPacketStartSeqIndex = 0;
            _dataPacketCounter = 0;

            for (int i = 0; i < numOfEMGsamples; i++)
                _reserved_A[i] = 0;

            for (int i = 0; i < numOfFootSwSamples; i++)
                _reserved_B[i] = 0;

            for (int i = 0; i < 18; i++)
            {
                _sensorRFLostPackets[i] = 0;
                _sensorReceivedRFPackets[i] = 0;
                _sensorConsecutiveRFLostPackets[i] = 0;
                _sensorConsecutiveRFValidPackets[i] = 0;
                _sensorDataReceived[i] = false;
                _imuSampleChecked[i, 0] = 1;
                _imuSampleChecked[i, 1] = 0;
                _imuSampleChecked[i, 2] = 0;
                _imuSampleChecked[i, 3] = 0;
            }
            
            for (int i = 0; i < 2; i++)
            {
                _insoleImuSampleChecked[i, 0] = 1;
                _insoleImuSampleChecked[i, 1] = 0;
                _insoleImuSampleChecked[i, 2] = 0;
                _insoleImuSampleChecked[i, 3] = 0;
            }

            for (int i = 0; i < 4; i++)
            {
                _insoleRFLostPackets[i] = 0;
                _insoleRFReceivedPackets[i] = 0;
            }

            for (int i = 0; i < 2; i++)
            {
                _remoteControlRFLostPackets[i] = 0;
                _remoteControlRFReceivedPackets[i] = 0;
            }
            _remoteControlDataReceived = false;
            _remoteControlConsecutiveRFLostPackets = 0;
            _remoteControlConsecutiveRFValidPackets = 0;

            _packetLengthCounter = 0;
            _hwCounter = 0;
            _hwCounterRef = 0;
            _imuDataPacketIndex = 0;
            // Cleared so that the first LockNLoad level of the new thread sends the stream
            // stop/start commands again.
            _isStartCalled = false;

            _internalTriggerONFilterCount = 22;
            _internalTriggerOFFFilterCount = 22;
            _externalTriggerONFilterCount = 22;
            _externalTriggerOFFFilterCount = 22;
            _isFirstTimeStart = true;
            _isFirstTimeStop = true;
            _externalTriggerCheckEnabled = false;
            _timeFromStartTriggerCounter = 0;
            _timeFromStartTriggerCounterEnabled = false;
            _isFirstDataAvailableEvent = true;
            _isFirstPacketCounterCheck = true;

            // Each internal and external event filter starts loaded with the delay, so, for
            // example, at 1000 Hz the OFF counters start at 21.
            for (int i = 0; i < 6; i++)
            {
                _internalEventsOFFFilterCount[i] = _eventFilterScanDelay;
                _isInternalEventsFirstTimeActivated[i] = true;
                _isInternalEventsFirstTimeDeactivated[i] = true;
            }

            _externalEventOFFFilterCount = _eventFilterScanDelay;
            _isExternalEventFirstTimeActivated = true;
            _isExternalEventFirstTimeDeactivated = true;

            // XferSize is set to the same size LockNLoad uses for every xBufs slot, so each queued
            // transfer asks for one whole buffer.
            _dataEndPointBufferSize =  _device.DataEndPoint.MaxPktSize*scanPerEvent;
            _device.DataEndPoint.XferSize = _dataEndPointBufferSize;

            // The endpoint is aborted and reset before the new thread queues anything, so it holds
            // no earlier transfers when queuing starts.
            _device.DataEndPoint.Abort();
            _device.DataEndPoint.Reset();
            
            // The transfer flag is set and the listening flag cleared before the thread starts, so
            // the wait below can only be ended by this new thread.
            TransferInProgress = true;
            _istListenInProgress = false;
            tListen = new Thread(XferThread);
            // As a background thread it does not keep the process alive when the foreground
            // threads end.
            tListen.IsBackground = true;
            tListen.Priority = ThreadPriority.Highest;
            tListen.Start();

            int x;
            x = 0;
            // Polls every 10 ms, up to 200 times, which is about two seconds. On timeout the error
            // is returned and State is not set to Transfering.
            while (!_istListenInProgress && x < 200)
            {
                System.Threading.Thread.Sleep(10); x++;
            }
            if (x >= 200) return DeviceError.DataTransferThreadStartingTimeout;

            State = XDataTransferState.Transfering;
            return DeviceError.Success;
        }

        /// <summary>
        /// Exceptions thrown while queuing or streaming are swallowed here; the thread then clears
        /// the transfer flag and returns the state to Idle. Only the caller's start-up wait can
        /// notice a thread that never signals it is listening.
        /// </summary>
        private void XferThread()
        {
            // Queues and start up macros
            byte[][] cBufs = new byte[_endPointBufferQueueLen][];		// Non-overlapped cBufs
            // Three parallel arrays with one slot per queued transfer: 38-byte control buffers,
            // data buffers and overlap buffers. Each LockNLoad level fills slot j.
            byte[][] xBufs = new byte[_endPointBufferQueueLen][];		// Non-overlapped transfer buffer
            byte[][] oLaps = new byte[_endPointBufferQueueLen][];		// Overlap signal buffer

            // Counts the slots filled so far; it is passed by ref so every recursion level
            // advances the same counter.
            int j = 0;
            try
            {
                //Pre-load the queues
                LockNLoad(ref j, cBufs, xBufs, oLaps);
            }
            catch
            {
                // Any exception from queuing or streaming ends here: the transfer flag is cleared
                // and the state goes back to Idle.
                TransferInProgress = false;
                State = XDataTransferState.Idle;
            }
        }

        // By queueing up a number of transfer buffers at the start of the program, 
        // we can assure that the host PC can always accept data at the highest speed the device is able
        // to source it. Without this queue, there will be a small delay between successive device transferrs
        // and that opens the possiblity that the device may have data to TX, but the USB host PC is not ready
        // to accept it--resulting in lost data. 
        private unsafe void LockNLoad(ref int j, byte[][] cBufs, byte[][] xBufs, byte[][] oLaps)
        {
            // The overlap buffer size comes from the endpoint, so it fits the structure the
            // asynchronous call expects.
            cBufs[j] = new byte[38];					// Each cBufs is xx bytes
            xBufs[j] = new byte[_dataEndPointBufferSize];								// Each xBufs is xxxx bytes
            oLaps[j] = new byte[_device.DataEndPoint.OverlapSignalAllocSize];		// Each oLap is xx bytes for Async transfers

            // The fixed block pins slot j's three arrays and stays open while the deeper calls
            // run, because the recursion and XferData both happen inside it. Every queued buffer
            // therefore stays pinned until XferData returns and the levels unwind; a plain loop
            // would unpin each slot while its asynchronous transfer was still pending.
            fixed (byte* pcBuf = cBufs[j], pxBuf = xBufs[j], pOvLap = oLaps[j])
            {
                OVERLAPPED* ol = (OVERLAPPED*)pOvLap;
                // In Win32 CreateEvent terms, all-zero arguments make an unnamed, auto-reset event
                // that starts non-signaled.
                ol->hEvent = PInvoke.CreateEvent(0, 0, 0, 0);

                // Because the flag is static and was cleared in callStart, only the first level
                // sends the stop/start pair.
                if (!_isStartCalled)
                {
                    byte[] buf = null;
                    _device.SendCommand(0xD8 /*VR_STOP_STREAM*/, ref buf); // stop usb streaming
                    _device.SendCommand(0xD6 /*VR_START_STREAM*/, ref buf); // start usb streaming
                    _isStartCalled = true;
                }

                int ctrlXferDataLen;
                // Set to the full buffer size before every call, because BeginDataXfer takes it by
                // ref.
                ctrlXferDataLen = _dataEndPointBufferSize;

                _device.DataEndPoint.BeginDataXfer(ref cBufs[j], ref xBufs[j], ref ctrlXferDataLen, ref oLaps[j]);

                j++;

                // The recursion depth equals _endPointBufferQueueLen (128 or 256), so stack use
                // grows with the queue length. Once every slot is queued, control passes to
                // XferData with all three arrays.
                if (j < _endPointBufferQueueLen)
                {	// Go back to pre-load the queues
                    LockNLoad(ref j, cBufs, xBufs, oLaps);
                }
                else //Queues are loaded, go round-robin--Wait for something to complete, then requeue it
                {
                    // Xfer Loop
                    XferData(cBufs, xBufs, oLaps);
                }
            }
        }
    }
}
