using System;
using System.Threading;
using CyUSB;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;
using SyvaVik.Sys.P.Definitions;
using SyvaVik.Sys.P.Helpers;

namespace SyvaVik.Sys.P
{
    /// <summary>
    /// Owns the USB read thread for one device. It queues overlapped bulk reads, reassembles
    /// 89-word frames from a ring of words, decodes all sensor streams, tracks losses and triggers,
    /// and raises DataAvailable once per transfer.
    /// </summary>
    internal class PDataTransfer : IDisposable
    {
        #region Private fields

        /// <summary>
        /// Sixteen is tied to the frame layout: the EMG block and each of the three acceleration
        /// blocks carry one word per sensor, the on/off and validity mask pairs carry one bit per
        /// sensor, and each state word holds two sensors. Changing it alone would shift where every
        /// later word of the frame is read.
        /// </summary>
        private const int MaxNumberOfSensors = 16;
        /// <summary>
        /// A quaternion has four fixed-point components. They are kept as ints while they are
        /// assembled and committed, and as normalized floats once they are output.
        /// </summary>
        private const int QuaternionDim = 4;
        private const int AccelerometerGyroscopeDim = 3;
        private const int MagnetometerDim = 3;
        private const int InsoleStatesNumber = 2;
        private const int RemoteControlStatesNumber = 2;
        private const int FootSwSensorsNumber = 2;
        /// <summary>
        /// Each foot-switch input sends four raw samples per frame, one per word, so the two inputs
        /// together take eight consecutive words.
        /// </summary>
        private const int FootSwRawSamplesNumber = 4;
        private const int FootSwStatesNumber = 2;
        /// <summary>
        /// This is used as the number of sensor bits in the high byte of one mask word. The first
        /// mask word of each pair covers sensors 0 to 7, and the second continues from sensor 8.
        /// </summary>
        private const int StimulationSensorsNumber = 8;
        /// <summary>
        /// This is the upper bound of the second on/off loop, which starts at sensor 8. With 16 it
        /// fills entries 8 to 15 of the per-frame on/off array.
        /// </summary>
        private const int NumberOfSyvaVikPedalEmgChannels = 16;

        /// <summary>
        /// The device supplies the data endpoint, the command channel, the sensor modes read at
        /// each start, the capture configuration used by the foot-switch encoder, and the device
        /// state checked on stop.
        /// </summary>
        private readonly PDevice _device;
        /// <summary>
        /// It is recreated by callStart with the scan count of that start, so its sizes match the
        /// arrays allocated in the same call.
        /// </summary>
        private PDataProcessing _dataProcessing;

        /// <summary>
        /// It holds values written through SyncDataWrite until the decoder takes one per frame. It
        /// is created once and cleared at each start, so values written before a Start are dropped.
        /// </summary>
        private readonly PDataFifo _syncChannelDataFifo;

        private bool _disposed;
        private bool _isMemoryReading;
        /// <summary>
        /// It is true from callStart until the first batch that passes the event check. That first
        /// batch is dropped unless memory reading, and the flag is cleared either way.
        /// </summary>
        private bool _isFirstDataAvailableEvent;
        /// <summary>
        /// These are the bytes requested per read, the maximum packet size times the scans per
        /// event. The same value sizes every transfer buffer and is written to the endpoint's
        /// XferSize, so the three stay equal.
        /// </summary>
        private int _dataEndPointBufferSize;
        /// <summary>
        /// The ring holds ushort words. The writer index and the scan index below move through it
        /// independently and wrap at _circularBufferSize.
        /// </summary>
        private ushort[] _circularBuffer;
        /// <summary>
        /// It is counted in words, not bytes, and is the wrap point for the writer, scan and frame
        /// read indices.
        /// </summary>
        private int _circularBufferSize;
        /// <summary>
        /// The next word to be written from a finished transfer.
        /// </summary>
        private long _circularBufferIndex;
        /// <summary>
        /// The next word to be checked for a frame header. It trails the writer by at most one
        /// transfer.
        /// </summary>
        private long _monintoringBufferIndex;
        /// <summary>
        /// The layout is [sensor, scan]. EMG-mode sensors get scaled values in live acquisition and
        /// raw words in memory reading. Inertial sensors get their raw word, unscaled.
        /// </summary>
        private float[,] _emgSamples;
        /// <summary>
        /// These are the two encoded foot-switch channels, laid out as [channel, scan], produced by
        /// the encoder from both inputs' raw samples.
        /// </summary>
        private float[,] _footSwSamples;
        /// <summary>
        /// The layout is [input, sample within frame, scan], holding four inverted and scaled raw
        /// values per input per frame.
        /// </summary>
        private float[,,] _footSwRawSamples;
        /// <summary>
        /// The layout is [sensor, axis, scan]. EMG accelerometer sensors fill it every frame from
        /// the 10-bit words. Inertial sensors in raw or mixed mode fill it from IMU data or with
        /// the 100000 marker.
        /// </summary>
        private float[,,] _accelerometerSamples;
        private float[,,] _gyroscopeSamples;
        /// <summary>
        /// The layout is [sensor, axis, scan], with committed counts scaled by 0.15. Scans without
        /// a fresh value hold either the last committed value or the 100000 marker, depending on
        /// mode and group position.
        /// </summary>
        private float[,,] _magnetometerSamples;
        /// <summary>
        /// Each sensor's state comes from the last decoded frame of the transfer. It is then
        /// widened and flagged before it is sent.
        /// </summary>
        private short[] _sensorStates;
        private short[] _footSwSensorStates;
        private short[] _insoleStates;
        /// <summary>
        /// This is the 2-bit state that inertial sensors report inside their IMU data. It is copied
        /// into _sensorStates for those sensors.
        /// </summary>
        private short[] _imuCurrSensorStates;
        /// <summary>
        /// It is filled from the device at each callStart and read per sensor in every frame to
        /// choose how that sensor's words are decoded.
        /// </summary>
        internal SensorMode[] _sensorType;
        private float[,,] _imuSamples;
        /// <summary>
        /// This is the last normalized quaternion per sensor. It is output for each scan of an
        /// inertial sensor in the quaternion-producing modes, and it is replaced only when the
        /// committed raw quaternion is not all zero.
        /// </summary>
        private float[,] _imuSampleCheck;
        private ushort[] _remoteControlEvents;
        private ushort _remoteControlState;
        private float[] _syncSamples;
        /// <summary>
        /// This is the committed raw quaternion in fixed point with 30 fraction bits. Each
        /// quaternion output is computed from it.
        /// </summary>
        private int[,] _imuCurrSample;
        /// <summary>
        /// This quaternion is still being assembled. In fused modes it is the first of the two per
        /// group, and in mixed mode it is the only one.
        /// </summary>
        private int[,] _imuNewSample1;
        /// <summary>
        /// This is the second quaternion of a fused-mode group. Three components come from frames 8
        /// to 13, and the fourth from packed bits read at the next group's frame 0.
        /// </summary>
        private int[,] _imuNewSample2;
        /// <summary>
        /// These raw acceleration, gyro and magnetometer values are still being assembled. They are
        /// copied to the committed arrays only when enough loss-free frames have passed.
        /// </summary>
        private short[,] _imuNewAccSample;
        private short[,] _imuNewGyroSample;
        private short[,] _imuNewMagSample;
        /// <summary>
        /// These are the committed raw values. Each acc, gyro and magnetometer output that is not a
        /// marker is one of these times its scale factor.
        /// </summary>
        private short[,] _imuCurrAccSample;
        private short[,] _imuCurrGyroSample;
        private short[,] _imuCurrMagSample;
        /// <summary>
        /// These raw words are held between frames of a raw-mode group. Positions 6 and 7 come
        /// straight from the sensor word, and 14 and 15 are rebuilt at position 0 from packed
        /// acceleration and status bits.
        /// </summary>
        private short[] _imuMagData_6;
        private short[] _imuMagData_7;
        private short[] _imuMagData_14;
        private short[] _imuMagData_15;
        /// <summary>
        /// The full raw words of the three acceleration blocks and the state bytes are kept per
        /// sensor. The second per-sensor pass rebuilds packed words from their high bytes, their
        /// top two bits and the low status bits.
        /// </summary>
        private ushort[] _imuAccX;
        private ushort[] _imuAccY;
        private ushort[] _imuAccZ;
        private ushort[] _imuStatus;
        /// <summary>
        /// These are the raw sensor words of a mixed-mode group, indexed by group position.
        /// Positions 0 to 13 come straight from the sensor word, and 14 and 15 are rebuilt at
        /// position 0 from packed bits.
        /// </summary>
        private short[] _imuMixedData_0;
        private short[] _imuMixedData_1;
        private short[] _imuMixedData_2;
        private short[] _imuMixedData_3;
        private short[] _imuMixedData_4;
        private short[] _imuMixedData_5;
        private short[] _imuMixedData_6;
        private short[] _imuMixedData_7;
        private short[] _imuMixedData_8;
        private short[] _imuMixedData_9;
        private short[] _imuMixedData_10;
        private short[] _imuMixedData_11;
        private short[] _imuMixedData_12;
        private short[] _imuMixedData_13;
        private short[] _imuMixedData_14;
        private short[] _imuMixedData_15;
        /// <summary>
        /// Lost and received RF counts are kept per frame in the Samples arrays and divided by 14
        /// into the Packets arrays after each transfer. Example: 30 lost frames give 2 lost
        /// packets, because integer division drops the remainder.
        /// </summary>
        private int[] _sensorRFLostSamples;
        private int[] _sensorRFLostPackets;
        private long[] _sensorRFReceivedSamples;
        private long[] _sensorRFReceivedPackets;
        private long[] _remoteControlRFReceivedPackets;
        private int[] _remoteControlRFLostPackets;
        private bool[] _sensorDataReceived;
        /// <summary>
        /// These two counters drive the received flag's hysteresis. Each counter is reset by the
        /// opposite outcome.
        /// </summary>
        private int[] _sensorConsecutiveRFLostPackets;
        private int[] _sensorConsecutiveRFValidPackets;
        /// <summary>
        /// This counts frames decoded in the current transfer and is the scan index used by every
        /// per-scan array. It starts at 0 for each transfer and becomes the event's scan count.
        /// </summary>
        private int _samplesNumber;

        /// <summary>
        /// These per-sensor scale factors are computed at Start from the full-scale settings. The
        /// first applies to 10-bit EMG accelerometer counts, and the other two apply to 16-bit IMU
        /// counts.
        /// </summary>
        private double[] _accelerometerADCunitToG;
        private double[] _imuAccelerometerADCunitToG;
        private double[] _imuGyroscopeADCunitToDPS;
        /// <summary>
        /// The read position inside the frame being decoded. It starts at that frame's header and
        /// wraps with the ring.
        /// </summary>
        private long _packetIndex;
        /// <summary>
        /// This is the number of words written since the previous scan. The scan loop checks
        /// exactly this many words.
        /// </summary>
        private long _newSamples;
        /// <summary>
        /// Words seen since the last zero word, including that zero word.
        /// </summary>
        private long _packetLengthCounter;
        /// <summary>
        /// This is the 16-bit hardware frame counter of the frame being decoded, built from the
        /// high bytes of words 1 and 2.
        /// </summary>
        private int _hwCounter;
        /// <summary>
        /// The frame counter value expected next.
        /// </summary>
        private int _hwCounterRef;
        /// <summary>
        /// This counts frames missing from the hardware counter sequence since the last start. It
        /// is sent unchanged with each event.
        /// </summary>
        private int _USBlostPackets;

        /// <summary>
        /// The position within the current 14-frame IMU group.
        /// </summary>
        private int _imuDataPacketIndex;
        /// <summary>
        /// These are consecutive loss-free frame counts for IMU data. Each starts counting from a
        /// fixed group position and is compared with 7, 14 or 6 before a value is committed.
        /// </summary>
        private int[] _consecutiveIMUValidDataCounterR0;
        /// <summary>
        /// R0 is cleared at group position 0 in raw mode, and R7 at position 7 in raw and mixed
        /// modes. The quaternion counter is cleared at 7 and 0 in fused modes, and the Imu counter
        /// at 0 and 7 in raw mode. All four are also cleared on a frame-counter gap or an
        /// RF-invalid frame.
        /// </summary>
        private int[] _consecutiveIMUValidDataCounterR7;
        private int[] _consecutiveQuatValidDataCounter;
        private int[] _consecutiveImuValidDataCounter;
        /// <summary>
        /// This counts mixed-mode magnetometer byte steps. It is not touched by the per-frame
        /// increment or the loss resets. It is cleared after the final byte step, or when a
        /// position-7 or position-0 step fails its loss-free check.
        /// </summary>
        private int[] _consecutiveImuMixedMagValidDataCounter;

        /// <summary>
        /// It is sized per scan, cleared at start and passed as Reserved_A in each event.
        /// </summary>
        private int[] _reserved_A;

        internal int _sensorUnderCalibration;
        /// <summary>
        /// This is the last seen value of bit 15 of word 3. A change marks the first frame of a new
        /// IMU group.
        /// </summary>
        private int _imuSyncBitPrec;
        /// <summary>
        /// It is true until the first frame after start records the bit, so that first frame cannot
        /// count as a toggle.
        /// </summary>
        private bool _isFirstTimeImuSyncBit;
        private bool _isExternalTriggerEnabled;
        /// <summary>
        /// It is stored as 0 or 128 so it compares directly with the masked external trigger bit of
        /// word 1.
        /// </summary>
        private int _externalTriggerActiveLevel;
        private bool _isExternalTriggerStopDisabled;

        /// <summary>
        /// These are debounce counters. Each is reloaded to 28 by the opposite level and counted
        /// down to zero by its own level.
        /// </summary>
        private int _internalTriggerONFilterCount;
        private int _internalTriggerOFFFilterCount;
        private int _externalTriggerONFilterCount;
        private int _externalTriggerOFFFilterCount;

        /// <summary>
        /// These are alternating permissions. A start may fire while _isFirstTimeStart is true, and
        /// a stop only while _isFirstTimeStop is true and _isFirstTimeStart is false. Each reported
        /// edge flips both.
        /// </summary>
        private bool _isFirstTimeStart;
        private bool _isFirstTimeStop;
        /// <summary>
        /// It is set once the external line has been seen inactive. Until then neither external
        /// trigger branch runs.
        /// </summary>
        private bool _externalTriggerCheckEnabled;

        /// <summary>
        /// Static, so one instance's start affects whether another sends its run commands.
        /// </summary>
        private static bool _isStartCalled;

        /// <summary>
        /// Each shared flag below has its own lock object, so a read of one never waits on a write
        /// of another.
        /// </summary>
        private readonly object _isTransferInProgresLocker = new object();
        private bool _isTransferInProgress;
        private readonly object _stateLocker = new object();
        private PDataTransferState _state;

        /// <summary>
        /// This is the reader thread. It is replaced at each callStart, and callStop aborts and
        /// joins it.
        /// </summary>
        private Thread tListen;
        /// <summary>
        /// XferData sets it just before its loop begins, and callStart polls it to learn that all
        /// reads are queued. Being volatile keeps the polling thread from reading a stale value.
        /// </summary>
        private volatile bool _istListenInProgress;
        /// <summary>
        /// This marks the start of the current rate window. It moves forward each time a window of
        /// at least 2 s closes.
        /// </summary>
        private DateTime _time1;
        private DateTime _time2;
        private TimeSpan _elapsedTime;
        /// <summary>
        /// These are the bytes from successfully finished reads since the window start.
        /// </summary>
        private double _transferredBytes;
        /// <summary>
        /// It is set at Start to the expected bytes per millisecond, then overwritten with the
        /// measured value each time a window closes.
        /// </summary>
        private int _dataTransferRate;
        private int _datatransferRateThreshold;
        /// <summary>
        /// It is true when the last measured rate fell below the threshold.
        /// </summary>
        private bool _usbLowPerformance;

        private readonly object _externalTriggerEnabledLocker = new object();
        private readonly object _triggerActiveLevelLocker = new object();
        private readonly object _externalTriggerStopDisabledLocker = new object();

        private readonly object _isMemoryReadingLocker = new object();

        /// <summary>
        /// It selects the fused, raw or mixed IMU decoding for inertial sensors, and whether
        /// batches go through PDataProcessing.
        /// </summary>
        private ImuAcqPType _imuAcqType;

        /// <summary>
        /// This is the seconds since the debounced start trigger. It advances once per transfer and
        /// is used for relative sync values.
        /// </summary>
        private double _timeFromStartTriggerCounter;
        private bool _timeFromStartTriggerCounterEnabled;
        /// <summary>
        /// This is the seconds per scan, that is, 1 divided by the sampling rate.
        /// </summary>
        private double _scanRatePeriod;

        /// <summary>
        /// The latest SyncDataWrite sets it. True outputs queued values as they are, and false
        /// subtracts them from the trigger time.
        /// </summary>
        private bool _absoluteSyncValue;

        /// <summary>
        /// This is the number of reads kept queued, the number of buffer slots, and the recursion
        /// depth of LockNLoad.
        /// </summary>
        private int _endPointBufferQueueLen;

        /// <summary>
        /// It is true only for the ms_100 period and for values that match no case. It adds a 2 ms
        /// pause after each parsed transfer.
        /// </summary>
        private bool _executeSleep;

        /// <summary>
        /// When true, mixed-mode scans without a completed magnetometer sample get the 100000
        /// marker. When false, they repeat the last committed value.
        /// </summary>
        bool _magInterpolationInImuMixedAcq;

        #region gyro_inversion_patch

        /// <summary>
        /// This is the per-sensor latch: 0 passes values through, and 1 holds the last accepted
        /// value.
        /// </summary>
        private int[] _gyroXInversionPatchStatus;
        private int[] _gyroYInversionPatchStatus;
        private int[] _gyroZInversionPatchStatus;

        /// <summary>
        /// This is the previous raw input. It is updated on every call, whether or not the latch is
        /// set.
        /// </summary>
        private short[] _gyroXInversionPatchPrevVal;
        private short[] _gyroYInversionPatchPrevVal;
        private short[] _gyroZInversionPatchPrevVal;

        /// <summary>
        /// This is the value returned by the filter. It changes only when an input is accepted.
        /// </summary>
        private short[] _gyroXInversionPatchVal;
        private short[] _gyroYInversionPatchVal;
        private short[] _gyroZInversionPatchVal;


        /// <summary>
        /// These are the thresholds of the jump detector. Both sides must be crossed within one
        /// sample step.
        /// </summary>
        private const Int16 _gyroInversionPatchTopThreshold = 16768;
        private const Int16 _gyroInversionPatchDownThreshold = -16768;

        #endregion gyro_inversion_patch

        #region acc_inversion_patch
        /// <summary>
        /// The acceleration filters keep the same three arrays per axis as the gyro ones, so the
        /// acc and gyro filters of one sensor never share state.
        /// </summary>
        private int[] _accXInversionPatchStatus;
        private int[] _accYInversionPatchStatus;
        private int[] _accZInversionPatchStatus;

        private short[] _accXInversionPatchPrevVal;
        private short[] _accYInversionPatchPrevVal;
        private short[] _accZInversionPatchPrevVal;

        private short[] _accXInversionPatchVal;
        private short[] _accYInversionPatchVal;
        private short[] _accZInversionPatchVal;


        /// <summary>
        /// These thresholds equal the gyro ones, so both filter families latch on the same jump.
        /// </summary>
        private const Int16 _accInversionPatchTopThreshold = 16768;
        private const Int16 _accInversionPatchDownThreshold = -16768;

        #endregion acc_inversion_patch

        #endregion Private fields

        #region Internal methods

        /// <summary>
        /// Only defaults and the inversion filter arrays are set up here. The ring and the decoding
        /// arrays are allocated in callStart, which also starts the thread that reads them.
        /// </summary>
        internal PDataTransfer(PDevice device)
        {
            _disposed = false;
            TransferInProgress = false;
            _istListenInProgress = false;
            // State is set through its lock-guarded setter, so the first Start sees Idle.
            State = PDataTransferState.Idle;
            _device = device;

            // This default mode is replaced by Start before any frame is decoded.
            _imuAcqType = ImuAcqPType.Fused9xData_142Hz;

            // This placeholder is replaced in Start by 1 / sampling rate.
            _scanRatePeriod = 1.0 / 1;

            _absoluteSyncValue = false;
            _sensorUnderCalibration = 0;

            // The FIFO lives as long as this object. callStart clears it rather than replacing it.
            _syncChannelDataFifo = new PDataFifo(28);

            // This is a placeholder queue depth. callStart sets the real one before XferThread
            // reads it.
            _endPointBufferQueueLen = 100;

            _executeSleep = true;

            // This is a default for mixed-mode magnetometer gaps. Start sets it from the event
            // period.
            _magInterpolationInImuMixedAcq = true;
            #region gyro_inversion_patch
            // Each axis has its own status, previous-input and output arrays, indexed by sensor.
            // callStart sets the same zeros again at each start.
            _gyroXInversionPatchStatus = new int[MaxNumberOfSensors];
            _gyroYInversionPatchStatus = new int[MaxNumberOfSensors];
            _gyroZInversionPatchStatus = new int[MaxNumberOfSensors];

            _gyroXInversionPatchPrevVal = new Int16[MaxNumberOfSensors];
            _gyroYInversionPatchPrevVal = new Int16[MaxNumberOfSensors];
            _gyroZInversionPatchPrevVal = new Int16[MaxNumberOfSensors];

            _gyroXInversionPatchVal = new Int16[MaxNumberOfSensors];
            _gyroYInversionPatchVal = new Int16[MaxNumberOfSensors];
            _gyroZInversionPatchVal = new Int16[MaxNumberOfSensors];

            for (int i = 0; i < MaxNumberOfSensors; i++)
            {
                _gyroXInversionPatchStatus[i] = 0;
                _gyroYInversionPatchStatus[i] = 0;
                _gyroZInversionPatchStatus[i] = 0;

                _gyroXInversionPatchPrevVal[i] = 0;
                _gyroYInversionPatchPrevVal[i] = 0;
                _gyroZInversionPatchPrevVal[i] = 0;

                _gyroXInversionPatchVal[i] = 0;
                _gyroYInversionPatchVal[i] = 0;
                _gyroZInversionPatchVal[i] = 0;
            }
            #endregion gyro_inversion_patch

            #region acc_inversion_patch
            _accXInversionPatchStatus = new int[MaxNumberOfSensors];
            _accYInversionPatchStatus = new int[MaxNumberOfSensors];
            _accZInversionPatchStatus = new int[MaxNumberOfSensors];

            _accXInversionPatchPrevVal = new Int16[MaxNumberOfSensors];
            _accYInversionPatchPrevVal = new Int16[MaxNumberOfSensors];
            _accZInversionPatchPrevVal = new Int16[MaxNumberOfSensors];

            _accXInversionPatchVal = new Int16[MaxNumberOfSensors];
            _accYInversionPatchVal = new Int16[MaxNumberOfSensors];
            _accZInversionPatchVal = new Int16[MaxNumberOfSensors];

            for (int i = 0; i < MaxNumberOfSensors; i++)
            {
                _accXInversionPatchStatus[i] = 0;
                _accYInversionPatchStatus[i] = 0;
                _accZInversionPatchStatus[i] = 0;

                _accXInversionPatchPrevVal[i] = 0;
                _accYInversionPatchPrevVal[i] = 0;
                _accZInversionPatchPrevVal[i] = 0;

                _accXInversionPatchVal[i] = 0;
                _accYInversionPatchVal[i] = 0;
                _accZInversionPatchVal[i] = 0;
            }
            #endregion acc_inversion_patch
        }

        /// <summary>
        /// Stores the settings that the decoder reads, computes per-sensor scale factors and the
        /// expected transfer rate, then calls callStart. The state becomes Transfering only when
        /// callStart succeeds, and any callStart error is returned as is, with the settings below
        /// left stored.
        /// </summary>
        internal DeviceError Start(bool isExternalTriggerEnabled, int externalTriggerActiveLevel, bool isExternalTriggerStopDisabled, SamplingRate sampleRate, AccelerometerFullScale[] accelerometerFullScale, GyroscopeFullScale[] gyroscopeFullScale, bool isMemoryReading, ImuAcqPType imuAcqType, DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            // Start is accepted only from Idle. Any other state returns InternalError and leaves
            // all settings unchanged.
            if (State == PDataTransferState.Idle)
            {
                // It is set before the thread starts, so every frame of this run sees the same
                // memory-reading choice.
                IsMemoryReading = isMemoryReading;
                _imuAcqType = imuAcqType;

                // With the 1 and 5 periods, mixed-mode magnetometer gaps repeat the last value.
                // With other periods they get the 100000 marker.
                if (dataAvailableEventPeriod == DataAvailableEventPeriod.ms_10 || dataAvailableEventPeriod == DataAvailableEventPeriod.ms_25)
                {
                    // For the ms_10 and ms_25 periods the flag is cleared, so mixed-mode scans
                    // without a completed magnetometer sample repeat the last committed value. Any
                    // other period sets it, so those scans get the 100000 marker.
                    _magInterpolationInImuMixedAcq = false;
                }
                else
                {
                    _magInterpolationInImuMixedAcq = true;
                }

                // These properties are lock-guarded because the transfer thread reads them in
                // every frame.
                IsExternalTriggerEnabled = isExternalTriggerEnabled;

                // The level is normalized to 0 or 128 so it can be compared directly with bit 7 of
                // frame word 1.
                if (externalTriggerActiveLevel == 0)
                    ExternalTriggerActiveLevel = 0;
                else
                    ExternalTriggerActiveLevel = 128;

                IsExternalTriggerStopDisabled = isExternalTriggerStopDisabled;
                // Example: a rate of 2000 gives 0.0005 s per scan. This converts trigger scan
                // counts into seconds.
                _scanRatePeriod = 1.0 / (double)SamplingRateHelper.ConvertEnumToUShort(sampleRate);
                // New arrays are made for each start. The reader thread is not running yet, so
                // nothing reads them while they are replaced.
                _accelerometerADCunitToG = new double[MaxNumberOfSensors];
                _imuAccelerometerADCunitToG = new double[MaxNumberOfSensors];
                _imuGyroscopeADCunitToDPS = new double[MaxNumberOfSensors];
                // Both full-scale arrays must have at least 16 entries.
                for (int i = 0; i < MaxNumberOfSensors; i++)
                {
                    // Example: a range of 16 gives 16 / 512 = 0.03125 per count for the EMG
                    // accelerometer, so a count of 256 reads as 8. For the IMU it gives 16 / 32767
                    // per count, so 32767 reads as 16. Both arrays are indexed by sensor here, so
                    // a shorter array throws before anything is sent to the device.
                    ushort range = AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale[i]);
                    // A factor of 1/512 per count maps a 10-bit signed count to plus or minus
                    // range.
                    _accelerometerADCunitToG[i] = range * 0.001953125;
                    // A factor of 1/32767 per count maps a full 16-bit signed count to plus or
                    // minus range.
                    _imuAccelerometerADCunitToG[i] = range * 3.051850947599e-05;

                    // Example: a gyro range of 2000 gives about 0.061 per count, so a full count
                    // of 32767 reads as 2000.
                    range = GyroscopeFullScaleHelper.ConvertEnumToUShort(gyroscopeFullScale[i]);
                    _imuGyroscopeADCunitToDPS[i] = range * 3.051850947599e-05;
                }

                // The expected rate in bytes per millisecond is 178 bytes per scan times the scans
                // per millisecond. The threshold is 5% lower, using integer math. Example: a rate
                // of 2000 gives 356, minus 17, so 339.
                _dataTransferRate = 178 * (int)SamplingRateHelper.ConvertEnumToUShort(sampleRate) / 1000;
                // Integer division truncates both steps, so the threshold can come out slightly
                // below exactly 95 percent of the expected rate.
                _datatransferRateThreshold = _dataTransferRate - (((_dataTransferRate * 5) / 100));
                // It is cleared so that events report normal performance until the first 2 s
                // window has been measured.
                _usbLowPerformance = false;

                DeviceError ret = callStart(dataAvailableEventPeriod);
                if (ret != DeviceError.Success)
                {
                    return ret;
                }
            }
            else
            {
                // Any state other than Idle returns this value with no setting changed, including
                // Transfering after an earlier Start.
                return DeviceError.ActionNotAllowedInTheCurrentDataTransferState;
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// Sizes the queue and all per-scan arrays from the event period and the endpoint's maximum
        /// packet size, resets the counters and filters, readies the endpoint and starts the reader
        /// thread. It replaces arrays that XferData reads, and Start calls it only from the Idle
        /// state.
        /// </summary>
        private DeviceError callStart(DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            // These are the defaults for periods that match no case below: 70 scans per event, 100
            // queued reads and a 2 ms pause after each transfer.
            int scanNumberPerEvent = 70;
            _endPointBufferQueueLen = 100;
            _executeSleep = true;

            // A shorter event period means fewer scans per transfer and a deeper queue. Example: 7
            // scans with 1000 queued transfers for the 1 period, against 70 scans with 100 for the
            // 20 period. Unmatched values keep the 20-period defaults set above.
            switch (dataAvailableEventPeriod)
            {
                // ms_100 repeats the defaults. ms_50, ms_25 and ms_10 scale the scans down and the
                // queue up, so scans per event times queue length stays between 7000 and 7200.
                case DataAvailableEventPeriod.ms_100:
                    scanNumberPerEvent = 70;
                    _endPointBufferQueueLen = 100;
                    _executeSleep = true;
                    break;
                case DataAvailableEventPeriod.ms_50:
                    scanNumberPerEvent = 35;
                    _endPointBufferQueueLen = 200;
                    _executeSleep = false;
                    break;
                case DataAvailableEventPeriod.ms_25:
                    scanNumberPerEvent = 18;
                    _endPointBufferQueueLen = 400;
                    _executeSleep = false;
                    break;
                case DataAvailableEventPeriod.ms_10:
                    scanNumberPerEvent = 7;
                    _endPointBufferQueueLen = 1000;
                    _executeSleep = false;
                    break;
            }

            // This is the number of frames that fit in one transfer, plus one for the frame still
            // pending from the previous transfer. Every per-scan array is sized by it, and
            // _samplesNumber must stay below it. Example: MaxPktSize 512 with 70 scans per event
            // gives 35840 / 178 = 201, plus 1, so 202.
            int scanNumber = (_device.DataEndPoint.MaxPktSize * scanNumberPerEvent) / 178 + 1;

            // The buffer is counted in ushort words, but one transfer fills only half as many
            // words as it has bytes. The ring therefore holds 20 transfers. Example: 512 * 70 * 10
            // = 358400 words, while one 35840-byte transfer fills 17920 words. All words are
            // parsed on this same thread before the next transfer is copied in, so the writer
            // cannot overrun unparsed data.
            _circularBufferSize = _device.DataEndPoint.MaxPktSize * scanNumberPerEvent * 10;
            _circularBuffer = new ushort[_circularBufferSize];
            // Every per-scan array has scanNumber as its last dimension, so one _samplesNumber
            // indexes all of them in step.
            _emgSamples = new float[MaxNumberOfSensors, scanNumber];
            _imuSamples = new float[MaxNumberOfSensors, QuaternionDim, scanNumber];
            // The last normalized quaternion starts as the identity, set in the per-sensor reset
            // loop below.
            _imuSampleCheck = new float[MaxNumberOfSensors,QuaternionDim];
            _imuCurrSample = new int[MaxNumberOfSensors, QuaternionDim];
            _imuNewSample1 = new int[MaxNumberOfSensors, QuaternionDim];
            _imuNewSample2 = new int[MaxNumberOfSensors, QuaternionDim];
            _imuNewAccSample = new short[MaxNumberOfSensors, AccelerometerGyroscopeDim];
            _imuNewGyroSample = new short[MaxNumberOfSensors, AccelerometerGyroscopeDim];
            _imuNewMagSample = new short[MaxNumberOfSensors, MagnetometerDim];
            _imuCurrAccSample = new short[MaxNumberOfSensors, AccelerometerGyroscopeDim];
            _imuCurrGyroSample = new short[MaxNumberOfSensors, AccelerometerGyroscopeDim];
            _imuCurrMagSample = new short[MaxNumberOfSensors, MagnetometerDim];
            _imuMagData_6 = new short[MaxNumberOfSensors];
            _imuMagData_7 = new short[MaxNumberOfSensors];
            _imuMagData_14 = new short[MaxNumberOfSensors];
            _imuMagData_15 = new short[MaxNumberOfSensors];
            _imuMixedData_0 = new short[MaxNumberOfSensors];
            _imuMixedData_1 = new short[MaxNumberOfSensors];
            _imuMixedData_2 = new short[MaxNumberOfSensors];
            _imuMixedData_3 = new short[MaxNumberOfSensors];
            _imuMixedData_4 = new short[MaxNumberOfSensors];
            _imuMixedData_5 = new short[MaxNumberOfSensors];
            _imuMixedData_6 = new short[MaxNumberOfSensors];
            _imuMixedData_7 = new short[MaxNumberOfSensors];
            _imuMixedData_8 = new short[MaxNumberOfSensors];
            _imuMixedData_9 = new short[MaxNumberOfSensors];
            _imuMixedData_10 = new short[MaxNumberOfSensors];
            _imuMixedData_11 = new short[MaxNumberOfSensors];
            _imuMixedData_12 = new short[MaxNumberOfSensors];
            _imuMixedData_13 = new short[MaxNumberOfSensors];
            _imuMixedData_14 = new short[MaxNumberOfSensors];
            _imuMixedData_15 = new short[MaxNumberOfSensors];
            _accelerometerSamples = new float[MaxNumberOfSensors, AccelerometerGyroscopeDim, scanNumber];
            _gyroscopeSamples = new float[MaxNumberOfSensors, AccelerometerGyroscopeDim, scanNumber];
            _magnetometerSamples = new float[MaxNumberOfSensors, MagnetometerDim, scanNumber];
            _syncSamples = new float[scanNumber];
            _sensorStates = new short[MaxNumberOfSensors];
            _insoleStates = new short[InsoleStatesNumber];
            _imuCurrSensorStates = new short[MaxNumberOfSensors];
            _sensorRFLostSamples = new int[MaxNumberOfSensors];
            _sensorRFLostPackets = new int[MaxNumberOfSensors];
            _sensorRFReceivedSamples = new long[MaxNumberOfSensors];
            _sensorRFReceivedPackets = new long[MaxNumberOfSensors];
            _remoteControlRFLostPackets = new int[RemoteControlStatesNumber];
            _remoteControlRFReceivedPackets = new long[RemoteControlStatesNumber];
            _sensorDataReceived = new bool[MaxNumberOfSensors];
            _sensorConsecutiveRFLostPackets = new int[MaxNumberOfSensors];
            _sensorConsecutiveRFValidPackets = new int[MaxNumberOfSensors];
            _footSwSamples = new float[FootSwSensorsNumber, scanNumber];
            _footSwRawSamples = new float[FootSwSensorsNumber, FootSwRawSamplesNumber, scanNumber];
            _footSwSensorStates = new short[FootSwStatesNumber];
            _remoteControlEvents = new ushort[scanNumber];
            _consecutiveIMUValidDataCounterR0 = new int[MaxNumberOfSensors];
            _consecutiveIMUValidDataCounterR7 = new int[MaxNumberOfSensors];
            _consecutiveQuatValidDataCounter = new int[MaxNumberOfSensors];
            _consecutiveImuValidDataCounter = new int[MaxNumberOfSensors];
            _consecutiveImuMixedMagValidDataCounter = new int[MaxNumberOfSensors];
            _imuAccX = new ushort[MaxNumberOfSensors];
            _imuAccY = new ushort[MaxNumberOfSensors];
            _imuAccZ = new ushort[MaxNumberOfSensors];
            _imuStatus = new ushort[MaxNumberOfSensors];
            // A new array is made for each start. The device fills it further down, after the
            // other arrays exist.
            _sensorType = new SensorMode[MaxNumberOfSensors];

            // It is sized per scan and zeroed below, and goes out unchanged in each event.
            _reserved_A = new int[scanNumber];

            // It is built with this instance, the scan count and the device, after every array it
            // may need has been allocated.
            _dataProcessing = new PDataProcessing(this, scanNumber, _device);

            // Sync values written before this start are dropped here, so the new run consumes only
            // values written after it.
            _syncChannelDataFifo.Clear();

            // Sensor modes are read once per start. A mode change on the device is decoded
            // correctly only after a new Start.
            _device._sensor.GetSensorType(_sensorType);

            // The new ring starts zeroed, but the scan reads only words copied in by transfers, so
            // the initial zeros are never taken as headers.
            _circularBufferIndex = 0;
            _monintoringBufferIndex = 0;
            _packetIndex = 0;
            // Starting at zero makes the first finished transfer's word count equal its full
            // length.
            _newSamples = 0;
            // The loss total restarts at zero for each start.
            _USBlostPackets = 0;
            for (int i = 0; i < scanNumber; i++)
            {
                _reserved_A[i] = 0;
            }

            // The per-sensor loss and hysteresis counters and most IMU loss-free counters restart
            // at zero here.
            for (int i = 0; i < MaxNumberOfSensors; i++)
            {
                _sensorRFLostSamples[i] = 0;
                _sensorRFLostPackets[i] = 0;
                _sensorRFReceivedPackets[i] = 0;
                _sensorRFReceivedSamples[i] = 0;
                _sensorConsecutiveRFLostPackets[i] = 0;
                _sensorConsecutiveRFValidPackets[i] = 0;
                _sensorDataReceived[i] = false;
                _consecutiveIMUValidDataCounterR0[i] = 0;
                _consecutiveQuatValidDataCounter[i] = 0;
                _consecutiveImuValidDataCounter[i] = 0;
                _consecutiveImuMixedMagValidDataCounter[i] = 0;
                // The identity quaternion (1, 0, 0, 0) is what gets reported until the first
                // non-zero quaternion is committed.
                _imuSampleCheck[i, 0] = 1.0f;
                _imuSampleCheck[i, 1] = 0.0f;
                _imuSampleCheck[i, 2] = 0.0f;
                _imuSampleCheck[i, 3] = 0.0f;
            }

            // The remote control counters restart at zero.
            for (int i = 0; i < RemoteControlStatesNumber; i++)
            {
                _remoteControlRFLostPackets[i] = 0;
                _remoteControlRFReceivedPackets[i] = 0;
            }

            // Starting at 0 means the first header found cannot decode anything and only starts
            // the length count. Example: a header sets the count to 1, 88 non-zero words bring it
            // to 89, and the next header then decodes that frame.
            _packetLengthCounter = 0;

            // Both counters restart at zero, so the first decoded frame is compared with an
            // expected value of 0.
            _hwCounter = 0;
            _hwCounterRef = 0;

            // The group position and sync bit state restart. The first frame only records the bit,
            // and the group position counts up from zero until the first toggle.
            _imuDataPacketIndex = 0;
            _imuSyncBitPrec = 0;
            _isFirstTimeImuSyncBit = true;

            // Cleared here so that the next transfer thread sends the run commands again.
            _isStartCalled = false;

            // All trigger filters start full, so a level must hold for 28 frames after start
            // before it counts.
            _internalTriggerONFilterCount = 28;
            _internalTriggerOFFFilterCount = 28;
            _externalTriggerONFilterCount = 28;
            _externalTriggerOFFFilterCount = 28;
            // Start edges are allowed, and stop edges are not allowed until a start has fired.
            _isFirstTimeStart = true;
            _isFirstTimeStop = true;
            _externalTriggerCheckEnabled = false;
            // The trigger time stays at zero and does not advance until a start edge is detected.
            _timeFromStartTriggerCounter = 0;
            _timeFromStartTriggerCounterEnabled = false;

            // Marks the next event as the first one, which is then discarded unless memory
            // reading.
            _isFirstDataAvailableEvent = true;


            #region gyro_inversion_patch

            for (int i = 0; i < MaxNumberOfSensors; i++)
            {
                _gyroXInversionPatchStatus[i] = 0;
                _gyroYInversionPatchStatus[i] = 0;
                _gyroZInversionPatchStatus[i] = 0;

                _gyroXInversionPatchPrevVal[i] = 0;
                _gyroYInversionPatchPrevVal[i] = 0;
                _gyroZInversionPatchPrevVal[i] = 0;

                _gyroXInversionPatchVal[i] = 0;
                _gyroYInversionPatchVal[i] = 0;
                _gyroZInversionPatchVal[i] = 0;
            }
            #endregion gyro_inversion_patch

            #region acc_inversion_patch

            for (int i = 0; i < MaxNumberOfSensors; i++)
            {
                _accXInversionPatchStatus[i] = 0;
                _accYInversionPatchStatus[i] = 0;
                _accZInversionPatchStatus[i] = 0;

                _accXInversionPatchPrevVal[i] = 0;
                _accYInversionPatchPrevVal[i] = 0;
                _accZInversionPatchPrevVal[i] = 0;

                _accXInversionPatchVal[i] = 0;
                _accYInversionPatchVal[i] = 0;
                _accZInversionPatchVal[i] = 0;
            }
            #endregion acc_inversion_patch

            // One transfer is one event's worth of packets. Example: 512 * 35 = 17920 bytes for
            // the 10 period.
            _dataEndPointBufferSize = _device.DataEndPoint.MaxPktSize * scanNumberPerEvent;
            // XferSize gets the same value as each buffer, so every read asks for one event's
            // worth of packets.
            _device.DataEndPoint.XferSize = _dataEndPointBufferSize;
            // The endpoint is aborted and reset before the thread queues any reads, so no data
            // from an earlier run is left pending.
            _device.DataEndPoint.Abort();
            _device.DataEndPoint.Reset();

            // The transfer flag is set before the thread starts so the read loop does not exit at
            // once. The listen flag is cleared so the wait below sees only this thread's signal.
            TransferInProgress = true;
            _istListenInProgress = false;
            // The highest priority keeps the read loop ahead of the device, and the background
            // flag keeps it from holding the process open.
            tListen = new Thread(XferThread) { IsBackground = true, Priority = ThreadPriority.Highest };
            // The thread is started after all the array, counter and endpoint steps above, so it
            // begins with this start's settings.
            tListen.Start();

            // The wait is up to 200 * 10 ms = 2 s for XferData to start. If it doesn't, the state
            // stays Idle and UsbError is returned.
            int i1 = 0;
            while (!_istListenInProgress && i1 < 200)
            {
                Thread.Sleep(10);
                i1++;
            }

            if (i1 >= 200)
            {
                // This is returned without setting Transfering when the loop has not signalled
                // within about 2 s.
                return DeviceError.DataTransferThreadStartingTimeout;
            }

            // The state becomes Transfering only once the loop is confirmed running.
            State = PDataTransferState.Transfering;

            return DeviceError.Success;
        }

        /// <summary>
        /// This is the thread entry point. It allocates one buffer set per queue slot and runs the
        /// whole queue-and-read sequence inside one try.
        /// </summary>
        private void XferThread()
        {
            // These three parallel arrays are indexed by slot. Each slot has a command buffer, a
            // transfer buffer and an overlapped block, and LockNLoad fills all three.
            byte[][] commandsBuffer = new byte[_endPointBufferQueueLen][];
            byte[][] XferBuffer = new byte[_endPointBufferQueueLen][];
            byte[][] oLaps = new byte[_endPointBufferQueueLen][];

            // This slot counter is shared by reference with every recursion level. It ends equal
            // to the queue length.
            int n = 0;

            try
            {
                // Any exception that escapes the queueing or the read loop ends the thread after
                // clearing the transfer flag and returning the state to Idle. A
                // ThreadAbortException raised by callStop also passes through this catch, and the
                // runtime rethrows it at the end of the block.
                LockNLoad(ref n, commandsBuffer, XferBuffer, oLaps);
            }
            catch
            {
                TransferInProgress = false;
                State = PDataTransferState.Idle;
            }

        }

        /// <summary>
        /// Each recursion level queues one transfer inside its own fixed block, so all three
        /// buffers of that slot stay pinned while the driver writes into them. XferData is called
        /// from the innermost level, so every slot stays pinned for the whole read loop. The
        /// recursion depth equals _endPointBufferQueueLen, which is up to 1000 for
        /// DataAvailableEventPeriod.ms_10. Turning this into a plain loop would unpin the buffers
        /// while transfers are still pending.
        /// </summary>
        private unsafe void LockNLoad(ref int j, byte[][] cBufs, byte[][] xBufs, byte[][] oLaps)
        {
            // Fresh buffers are made for this slot: a 38-byte command buffer, a transfer buffer of
            // one event's bytes, and an overlapped block of the size the endpoint reports.
            cBufs[j] = new byte[38];
            xBufs[j] = new byte[_dataEndPointBufferSize];
            oLaps[j] = new byte[_device.DataEndPoint.OverlapSignalAllocSize];

            // prepare for the read loop.
            fixed (byte* pinnedBuffer = &oLaps[j][0], cBuf = &cBufs[j][0], xBuf = &xBufs[j][0])
            {
                byte* pCBuf = cBuf;
                pCBuf = xBuf;
                // The pinned bytes are treated as an OVERLAPPED structure. CreateEvent with all
                // zero arguments makes an unnamed, auto-reset event that starts unsignalled, and
                // XferData later reads its handle back from the same bytes.
                OVERLAPPED* ovLapStatus = (OVERLAPPED*)pinnedBuffer;
                ovLapStatus->hEvent = CyUSB.PInvoke.CreateEvent(0, 0, 0, 0);

                // The internal-trigger-off and FIFO-run commands are sent once per start, before the first
                // read is queued. The flag is static, so it is shared by every instance.
                if (!_isStartCalled)
                {
                    byte[] cmd = null;
                    _device.SendCommand(PCommand.CMD_INT_TRIGGER_OFF, ref cmd);
                    _device.SendCommand(PCommand.CMD_EXT_FIFO_RESET_DI, ref cmd);
                    // The flag is set only after both commands are sent, so an exception from
                    // either leaves it clear for the next thread.
                    _isStartCalled = true;
                }
                // The requested length is the full buffer. BeginDataXfer takes it by reference.
                int BytesXferred = _dataEndPointBufferSize;
                // The read is queued while its three buffers are pinned by this level's fixed
                // block.
                _device.DataEndPoint.BeginDataXfer(ref cBufs[j], ref xBufs[j], ref BytesXferred, ref oLaps[j]);

                // The counter advances before recursing, so the next level uses the next slot.
                j++;

                // Recursion continues until every slot is queued. Only the last level enters the
                // read loop, so none of the fixed blocks closes while reads are pending.
                if (j < _endPointBufferQueueLen)
                {
                    LockNLoad(ref j, cBufs, xBufs, oLaps);
                }
                else
                {
                    // loop for requesting more data.
                    XferData(cBufs, xBufs, oLaps);
                }
            }

        }

        /// <summary>
        /// Runs until TransferInProgress is cleared. For each slot in order, it waits for the read,
        /// finishes it, copies the bytes into the ring, decodes each complete frame, and updates
        /// triggers, rates and loss counts. It then raises the event and queues the same slot
        /// again.
        /// </summary>
        private unsafe void XferData(byte[][] commandsBuffer, byte[][] XferBuffer, byte[][] oLaps)
        {
            // This is the slot to wait on next. Slot 0 was queued first, so completions are taken
            // in queue order.
            int i = 0;
            // These are the on/off bits of the frame being decoded, reused for every frame. Only
            // inertial sensors read them.
            int[] sensorOnOffStatus = new int[MaxNumberOfSensors];
            int BytesXferred = 0;
            // The byte count and start time of the first rate window are set here.
            _transferredBytes = 0;

            _time1 = DateTime.Now;

            // This signals callStart only after the timer and byte count are set.
            _istListenInProgress = true;
            // The flag is read here, in the scan loop and before queueing a read again. A Stop
            // therefore ends the loop after the current wait, which takes two waits of up to 500
            // ms each at most.
            while (TransferInProgress)
            {
                fixed (byte* pinnedBuffer = &oLaps[i][0], cBuf = &commandsBuffer[i][0], xBuf = &XferBuffer[i][0])
                {
                    byte* pCBuf = cBuf;
                    pCBuf = xBuf;
                    OVERLAPPED ovLapStatus = new OVERLAPPED();
                    // The event handle is read from the overlapped block that LockNLoad created
                    // for this slot.
                    ovLapStatus = *((OVERLAPPED*)pinnedBuffer);

                    // Each wait is bounded at 500 ms. On timeout the endpoint is aborted and the
                    // event awaited once more, so FinishDataXfer never blocks on a stalled pipe.
                    if (!_device.DataEndPoint.WaitForXfer(ovLapStatus.hEvent, 500))
                    {
                        // Aborting the endpoint ends the pending read. The second wait on the
                        // event is also bounded at 500 ms.
                        _device.DataEndPoint.Abort();
                        CyUSB.PInvoke.WaitForSingleObject(ovLapStatus.hEvent, 500);
                    }
                }

                // If the finish fails, nothing is parsed for this slot, and counters and triggers
                // are left as they were.
                if (_device.DataEndPoint.FinishDataXfer(ref commandsBuffer[i], ref XferBuffer[i],
                                           ref BytesXferred, ref oLaps[i]))
                {
                    // Only bytes from successful finishes count toward the measured rate.
                    _transferredBytes = _transferredBytes + BytesXferred;
                    // Bytes arrive low byte first. Each pair becomes one word, for example 0x34,
                    // 0x12 becomes 0x1234.
                    for (int j = 0; j < BytesXferred; j = j + 2)
                    {
                        _circularBuffer[_circularBufferIndex] =
                            (ushort)((XferBuffer[i][(j + 1)] << 8) | XferBuffer[i][j]);
                        _circularBufferIndex++;
                        // The writer wraps to 0, so the ring reuses words whose frames were
                        // decoded during earlier transfers.
                        if (_circularBufferIndex == _circularBufferSize)
                            _circularBufferIndex = 0;
                    }

                    // This is the count of words written since the last scan, allowing for the
                    // index wrapping at _circularBufferSize. Example: size 1000, monitor at 990,
                    // writer wrapped to 20, gives (1000 - 990) + 20 = 30.
                    if (_circularBufferIndex >= _monintoringBufferIndex)
                        _newSamples = _circularBufferIndex - _monintoringBufferIndex;
                    else
                        _newSamples = (_circularBufferSize - _monintoringBufferIndex) + _circularBufferIndex;

                    // Scan indices restart for each transfer, so the frame left pending by the
                    // previous transfer becomes scan 0 of this one.
                    _samplesNumber = 0;

                    int k = 0;
                    // Trigger edges are reported per transfer. Their scan indices are relative to
                    // this transfer's first scan.
                    bool isStartTriggerEventDetected = false;
                    bool isStopTriggerEventDetected = false;
                    int startTriggerRelCounter = 0;
                    int stopTriggerRelCounter = 0;
                    // The loop checks exactly the words written since the last scan. When it ends
                    // normally, the scan index has caught up with the writer.
                    while (k < _newSamples && TransferInProgress)
                    {
                        // A zero word marks a frame header. A frame is decoded only when the next
                        // header arrives, so the last frame of each transfer waits for the
                        // following transfer. A zero anywhere restarts the length count. A header
                        // that is not followed by exactly 88 non-zero words before the next zero
                        // word is therefore skipped without being counted as lost.
                        if (_circularBuffer[_monintoringBufferIndex] == 0) // pkt head found;
                        {
                            // Frame length is 89 words, or 178 bytes, counted from the previous
                            // header. Every 178 and the 89 elsewhere in this class depend on this
                            // frame size.
                            if (_packetLengthCounter == 89)
                            {
                                // Each decoded frame counts as one loss-free frame for every
                                // sensor. Later checks in the same frame clear these counts on a
                                // counter gap or a cleared validity bit, before the group steps
                                // compare them with 7 or 14.
                                for (int l = 0; l < MaxNumberOfSensors; l++)
                                {
                                    _consecutiveIMUValidDataCounterR0[l]++;
                                    _consecutiveIMUValidDataCounterR7[l]++;
                                    _consecutiveQuatValidDataCounter[l]++;
                                    _consecutiveImuValidDataCounter[l]++;
                                }

                                // The frame read index sits on the header word, so one step
                                // reaches word 1.
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Word 1 of the frame carries two things. Its high byte is the low
                                // byte of the 16-bit hardware frame counter. Bit 5 (value 32) is
                                // the internal trigger, and bit 7 (value 128) is the external
                                // trigger line.
                                _hwCounter = _circularBuffer[_packetIndex] >> 8;

                                // The internal trigger bit drives starts and stops on its own only
                                // when the external trigger is disabled and the data is live.
                                if (!IsExternalTriggerEnabled && !IsMemoryReading)
                                {
                                    if ((_circularBuffer[_packetIndex] & 32) == 0)
                                    {
                                        // Debounce: a trigger level must persist for 28
                                        // consecutive frames before a start or stop is reported.
                                        // Any frame at the opposite level reloads the opposite
                                        // counter to 28. A stop is reported only after a start,
                                        // and the two alternate through _isFirstTimeStart and
                                        // _isFirstTimeStop.
                                        _internalTriggerONFilterCount = 28;

                                        // Each low frame counts the OFF filter down, stopping at
                                        // zero. Example: after a start, a bit that stays low for
                                        // 28 frames reports the stop on the 28th frame, with that
                                        // frame's scan index.
                                        if (_internalTriggerOFFFilterCount > 0)
                                            _internalTriggerOFFFilterCount--;

                                        if (_isFirstTimeStop && !_isFirstTimeStart)
                                            if (_internalTriggerOFFFilterCount == 0)
                                            {
                                                _isFirstTimeStop = false;
                                                _isFirstTimeStart = true;
                                                // This is the stop's scan index within this
                                                // transfer. The trigger time update after the loop
                                                // uses it.
                                                stopTriggerRelCounter = _samplesNumber;
                                                isStopTriggerEventDetected = true;
                                            }
                                    }

                                    if ((_circularBuffer[_packetIndex] & 32) != 0)
                                    {
                                        // A high frame reloads the OFF count, so any single high
                                        // frame restarts the low-level count.
                                        _internalTriggerOFFFilterCount = 28;

                                        if (_internalTriggerONFilterCount > 0)
                                            _internalTriggerONFilterCount--;

                                        // A start needs only _isFirstTimeStart, so the first start
                                        // of a run fires on the 28th consecutive high frame.
                                        if (_isFirstTimeStart)
                                            if (_internalTriggerONFilterCount == 0)
                                            {
                                                _isFirstTimeStart = false;
                                                _isFirstTimeStop = true;
                                                startTriggerRelCounter = _samplesNumber;
                                                isStartTriggerEventDetected = true;
                                                // Once enabled, the trigger time keeps advancing for
                                                // the rest of the run. A stop limits the advance
                                                // only within the transfer where it occurs.
                                                _timeFromStartTriggerCounterEnabled = true;
                                            }

                                    }
                                }

                                // External trigger edges are acted on only after the line has been
                                // seen at least once in its inactive state. A line that is already
                                // active when acquisition starts therefore does not count as a
                                // start. The flag is never cleared during a run.
                                if ((_circularBuffer[_packetIndex] & 128) != _externalTriggerActiveLevel)
                                    if (!_externalTriggerCheckEnabled)
                                        _externalTriggerCheckEnabled = true;

                                // Both external branches below run only after the line has been
                                // inactive at least once during this run.
                                if (_externalTriggerCheckEnabled)
                                {
                                    // With stop enabled, the external line can report both start
                                    // and stop. The internal bit can still report a stop, but it
                                    // cannot report a start here.
                                    if (IsExternalTriggerEnabled && !IsMemoryReading && !IsExternalTriggerStopDisabled)
                                    {
                                        // An inactive external line reloads the ON count and
                                        // counts down the OFF filter toward a stop.
                                        if ((_circularBuffer[_packetIndex] & 128) != _externalTriggerActiveLevel)
                                        {
                                            _externalTriggerONFilterCount = 28;

                                            if (_externalTriggerOFFFilterCount > 0)
                                                _externalTriggerOFFFilterCount--;


                                            if (_isFirstTimeStop && !_isFirstTimeStart)
                                                if (_externalTriggerOFFFilterCount == 0)
                                                {
                                                    _isFirstTimeStop = false;
                                                    _isFirstTimeStart = true;
                                                    stopTriggerRelCounter = _samplesNumber;
                                                    isStopTriggerEventDetected = true;
                                                }
                                        }

                                        // Here the internal bit only counts down its OFF filter,
                                        // and a high bit reloads it. The internal ON filter is not
                                        // touched, so the internal bit cannot start in this mode.
                                        if ((_circularBuffer[_packetIndex] & 32) == 0)
                                        {
                                            if (_internalTriggerOFFFilterCount > 0)
                                                _internalTriggerOFFFilterCount--;

                                            if (_isFirstTimeStop && !_isFirstTimeStart)
                                                if (_internalTriggerOFFFilterCount == 0)
                                                {
                                                    _isFirstTimeStop = false;
                                                    _isFirstTimeStart = true;
                                                    stopTriggerRelCounter = _samplesNumber;
                                                    isStopTriggerEventDetected = true;
                                                }
                                        }
                                        else
                                        {
                                            _internalTriggerOFFFilterCount = 28;
                                        }

                                        // An active external line reloads the OFF count and counts
                                        // down the ON filter toward a start.
                                        if ((_circularBuffer[_packetIndex] & 128) == _externalTriggerActiveLevel)
                                        {
                                            _externalTriggerOFFFilterCount = 28;

                                            if (_externalTriggerONFilterCount > 0)
                                                _externalTriggerONFilterCount--;

                                            if (_isFirstTimeStart)
                                                if (_externalTriggerONFilterCount == 0)
                                                {
                                                    _isFirstTimeStart = false;
                                                    _isFirstTimeStop = true;
                                                    startTriggerRelCounter = _samplesNumber;
                                                    isStartTriggerEventDetected = true;
                                                    _timeFromStartTriggerCounterEnabled = true;
                                                }
                                        }

                                    }

                                    // With stop disabled, the external line can only start. A stop
                                    // can come only from the internal bit going low for 28 frames.
                                    if (IsExternalTriggerEnabled && !IsMemoryReading && IsExternalTriggerStopDisabled)
                                    {

                                        // With stop disabled, the external OFF filter is never
                                        // counted, so only the internal bit's OFF filter can lead
                                        // to a stop.
                                        if ((_circularBuffer[_packetIndex] & 32) == 0)
                                        {
                                            if (_internalTriggerOFFFilterCount > 0)
                                                _internalTriggerOFFFilterCount--;

                                            if (_isFirstTimeStop && !_isFirstTimeStart)
                                                if (_internalTriggerOFFFilterCount == 0)
                                                {
                                                    _isFirstTimeStop = false;
                                                    _isFirstTimeStart = true;
                                                    stopTriggerRelCounter = _samplesNumber;
                                                    isStopTriggerEventDetected = true;
                                                }
                                        }
                                        else
                                        {
                                            _internalTriggerOFFFilterCount = 28;
                                        }

                                        // An active line counts the ON filter down. An inactive
                                        // frame reloads it in the else branch, so a start still
                                        // needs 28 consecutive active frames.
                                        if ((_circularBuffer[_packetIndex] & 128) == _externalTriggerActiveLevel)
                                        {
                                            if (_externalTriggerONFilterCount > 0)
                                                _externalTriggerONFilterCount--;

                                            if (_isFirstTimeStart)
                                                if (_externalTriggerONFilterCount == 0)
                                                {
                                                    _isFirstTimeStart = false;
                                                    _isFirstTimeStop = true;
                                                    startTriggerRelCounter = _samplesNumber;
                                                    isStartTriggerEventDetected = true;
                                                    _timeFromStartTriggerCounterEnabled = true;
                                                }
                                        }
                                        else
                                        {
                                            _externalTriggerONFilterCount = 28;

                                        }
                                    }
                                }

                                // One sync value is taken per decoded frame. -1000000 means the
                                // FIFO had nothing, and it is passed on unchanged as the sample
                                // value.
                                double syncData = _syncChannelDataFifo.ReadData();
                                // Values written through SyncDataWrite are consumed one per
                                // decoded frame, in write order. The sentinel is compared exactly.
                                if (!syncData.Equals(-1000000.0d))
                                {
                                    // In relative mode the sample is the time since the start
                                    // trigger minus the value written through SyncDataWrite.
                                    if (_absoluteSyncValue)
                                        _syncSamples[_samplesNumber] = (float)syncData;
                                    else
                                        _syncSamples[_samplesNumber] = (float)(_timeFromStartTriggerCounter - syncData);
                                }
                                else
                                {
                                    // Frames without a queued value carry the sentinel as their
                                    // sync sample, in both absolute and relative mode.
                                    _syncSamples[_samplesNumber] = -1000000.0f;
                                }

                                // This step reaches word 2.
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // The high byte of word 2 is the counter's high byte, which
                                // completes the 16-bit frame counter. Example: word 1 = 0x34xx and
                                // word 2 = 0x12xx give 0x1234.
                                int hwCounterMSB = _circularBuffer[_packetIndex] & 0xff00;
                                // The mask keeps the high byte in place at 0xFF00, so OR with the
                                // low byte needs no shift.
                                _hwCounter = _hwCounter | hwCounterMSB;

                                // _hwCounterRef holds the counter value expected next. A gap adds
                                // to the USB loss total and clears every IMU consecutive-valid
                                // counter, so values partly assembled across the gap are not
                                // committed. Example: expected 10, received 13, gives 3 lost.
                                if (_hwCounterRef != _hwCounter)
                                {
                                    int lostPackets;
                                    if (_hwCounter >= _hwCounterRef)
                                        lostPackets = _hwCounter - _hwCounterRef;
                                    else
                                        lostPackets = (0xffff - _hwCounterRef) + _hwCounter;
                                    // The expected value jumps to the received one, so a gap is
                                    // counted once and the following frames are compared with the
                                    // new sequence.
                                    _hwCounterRef = _hwCounter;

                                    // This total is cumulative for the run and is reset only in
                                    // callStart.
                                    _USBlostPackets = _USBlostPackets + lostPackets;

                                    for (int iu = 0; iu < MaxNumberOfSensors; iu++)
                                    {
                                        _consecutiveIMUValidDataCounterR0[iu] = 0;
                                        _consecutiveIMUValidDataCounterR7[iu] = 0;
                                        _consecutiveQuatValidDataCounter[iu] = 0;
                                        _consecutiveImuValidDataCounter[iu] = 0;
                                    }
                                }

                                // The expected counter advances by one per frame and wraps from
                                // 0xFFFF to 0.
                                if (_hwCounterRef == 0xFFFF)
                                    _hwCounterRef = 0;
                                else
                                    _hwCounterRef = _hwCounterRef + 1;

                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Bit 15 of word 3 toggles at the start of each IMU group. A
                                // change resets _imuDataPacketIndex to 0, so the group position
                                // counts frames since the last toggle. The first frame only
                                // records the bit.
                                if (_isFirstTimeImuSyncBit)
                                {
                                    // The first frame only stores the bit. Otherwise it would be
                                    // compared with the initial 0 and could reset the group
                                    // position.
                                    _imuSyncBitPrec = _circularBuffer[_packetIndex] & 0x8000;
                                    _isFirstTimeImuSyncBit = false;
                                }
                                else
                                {
                                    if ((_circularBuffer[_packetIndex] & 0x8000) != _imuSyncBitPrec)
                                    {
                                        // The group position restarts on either edge of the bit,
                                        // and the stored bit follows the new value.
                                        _imuDataPacketIndex = 0;
                                        _imuSyncBitPrec = _circularBuffer[_packetIndex] & 0x8000;
                                    }
                                }

                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Words 4 and 5 hold one on/off bit per sensor in their high
                                // bytes. Bit 8 is for sensor 0 in word 4 and sensor 8 in word 5,
                                // and the bits run upward from there.
                                ushort mask16 = _circularBuffer[_packetIndex];
                                // The mask starts at bit 8 because the sensor bits sit in the high
                                // byte.
                                ushort tmpMask = 0x0100;
                                int imX;
                                for (imX = 0; imX < StimulationSensorsNumber; imX++)
                                {
                                    // The per-frame on/off value is used below to zero the sensor
                                    // word of an inertial sensor before IMU decoding.
                                    sensorOnOffStatus[imX] = (mask16 & tmpMask) == 0 ? 0 : 1;
                                    tmpMask = (ushort)(tmpMask << 1);
                                }

                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                mask16 = _circularBuffer[_packetIndex];
                                tmpMask = 0x0100;
                                for (imX = StimulationSensorsNumber; imX < NumberOfSyvaVikPedalEmgChannels; imX++)
                                {
                                    sensorOnOffStatus[imX] = (mask16 & tmpMask) == 0 ? 0 : 1;
                                    tmpMask = (ushort)(tmpMask << 1);
                                }

                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;
                                // Words 6 and 7 hold one RF validity bit per sensor, laid out the
                                // same way. A cleared bit counts as a lost sample and also clears
                                // that sensor's IMU consecutive-valid counters.
                                ushort sensorValidityMask = _circularBuffer[_packetIndex];

                                tmpMask = 0x0100;
                                int imw;
                                for (imw = 0; imw < StimulationSensorsNumber; imw++)
                                {
                                    // Every frame counts as one received sample for all sensors,
                                    // whatever the validity bit says.
                                    ++_sensorRFReceivedSamples[imw];

                                    if ((sensorValidityMask & tmpMask) == 0)
                                    {
                                        // A lost sample also breaks the run of valid packets and
                                        // clears the IMU loss-free counters, so values partly
                                        // assembled before this frame are not committed.
                                        ++_sensorRFLostSamples[imw];

                                        _sensorConsecutiveRFValidPackets[imw] = 0;
                                        // This is hysteresis on the "data received" flag. It turns
                                        // off after 2000 consecutive lost scans and back on after
                                        // 40 consecutive valid scans. Both counters saturate at
                                        // those limits, so they cannot overflow.
                                        if (_sensorConsecutiveRFLostPackets[imw] < 2000)
                                            _sensorConsecutiveRFLostPackets[imw]++;

                                        // Once the count saturates, each further lost frame keeps
                                        // the flag false.
                                        if (_sensorConsecutiveRFLostPackets[imw] == 2000)
                                            _sensorDataReceived[imw] = false;



                                        _consecutiveIMUValidDataCounterR0[imw] = 0;
                                        _consecutiveIMUValidDataCounterR7[imw] = 0;
                                        _consecutiveQuatValidDataCounter[imw] = 0;
                                        _consecutiveImuValidDataCounter[imw] = 0;
                                    }
                                    else
                                    {
                                        _sensorConsecutiveRFLostPackets[imw] = 0;

                                        if (_sensorConsecutiveRFValidPackets[imw] < 40)
                                            _sensorConsecutiveRFValidPackets[imw]++;

                                        if (_sensorConsecutiveRFValidPackets[imw] == 40)
                                            _sensorDataReceived[imw] = true;
                                    }
                                    tmpMask = (ushort)(tmpMask << 1);
                                }

                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;
                                // Word 7 covers sensors 8 to 15, with the same bit order as word
                                // 6.
                                sensorValidityMask = _circularBuffer[_packetIndex];

                                tmpMask = 0x0100;
                                for (imw = StimulationSensorsNumber; imw < MaxNumberOfSensors; imw++)
                                {
                                    ++_sensorRFReceivedSamples[imw];

                                    if ((sensorValidityMask & tmpMask) == 0)
                                    {
                                        ++_sensorRFLostSamples[imw];

                                        _sensorConsecutiveRFValidPackets[imw] = 0;
                                        if (_sensorConsecutiveRFLostPackets[imw] < 2000)
                                            _sensorConsecutiveRFLostPackets[imw]++;

                                        if (_sensorConsecutiveRFLostPackets[imw] == 2000)
                                            _sensorDataReceived[imw] = false;

                                        _consecutiveIMUValidDataCounterR0[imw] = 0;
                                        _consecutiveIMUValidDataCounterR7[imw] = 0;
                                        _consecutiveQuatValidDataCounter[imw] = 0;
                                        _consecutiveImuValidDataCounter[imw] = 0;
                                    }
                                    else
                                    {
                                        _sensorConsecutiveRFLostPackets[imw] = 0;

                                        if (_sensorConsecutiveRFValidPackets[imw] < 40)
                                            _sensorConsecutiveRFValidPackets[imw]++;

                                        if (_sensorConsecutiveRFValidPackets[imw] == 40)
                                            _sensorDataReceived[imw] = true;
                                    }
                                    tmpMask = (ushort)(tmpMask << 1);
                                }

                                // Words 8 to 11 and 12 to 15 carry the two foot-switch inputs,
                                // four samples each, in their high bytes. The raw value is
                                // inverted. Example: 255 gives 0, and 0 gives 255 * 0.018310826,
                                // about 4.67.
                                short[] EMGs = new short[FootSwRawSamplesNumber];
                                // Only the high byte of each word is used, and the low byte is
                                // discarded.
                                for (int im = 0; im < FootSwRawSamplesNumber; im++)
                                {
                                    _packetIndex++;
                                    if (_packetIndex == _circularBufferSize)
                                        _packetIndex = 0;
                                    EMGs[im] = (short)(_circularBuffer[_packetIndex] >> 8);
                                    _footSwRawSamples[0, im, _samplesNumber] = (255 - EMGs[im]) * 0.018310826f;
                                }

                                // The second foot-switch input takes the next four words, in the
                                // same layout.
                                short[] EMGm = new short[FootSwRawSamplesNumber];
                                for (int im = 0; im < FootSwRawSamplesNumber; im++)
                                {
                                    _packetIndex++;
                                    if (_packetIndex == _circularBufferSize)
                                        _packetIndex = 0;
                                    EMGm[im] = (short)(_circularBuffer[_packetIndex] >> 8);
                                    _footSwRawSamples[1, im, _samplesNumber] = (255 - EMGm[im]) * 0.018310826f;
                                }

                                // The encoder combines both raw sets into two channels. The scale
                                // 0.0001831082627 is a hundredth of the raw one, so 10000 gives
                                // about 1.83.
                                PFootSwChannelsEncoder.Encode(EMGs, EMGm, out short M_S, out short M_L, _device.Capture.Configuration());

                                _footSwSamples[0, _samplesNumber] = (float)(M_S * 0.0001831082627);
                                _footSwSamples[1, _samplesNumber] = (float)(M_L * 0.0001831082627);

                                // Words 16 to 31 hold one word per sensor. How each word is read
                                // depends on that sensor's mode from _sensorType.
                                for (int sensor = 0; sensor < MaxNumberOfSensors; sensor++)
                                {
                                    // There is one word per sensor, in sensor order.
                                    _packetIndex++;
                                    if (_packetIndex == _circularBufferSize)
                                        _packetIndex = 0;

                                    if (_sensorType[sensor] == SensorMode.EMG_ACC_SENSOR || _sensorType[sensor] == SensorMode.EMG_SENSOR || _sensorType[sensor] == SensorMode.EMG_INERTIAL_SENSOR)
                                    {
                                        // In live mode the word is offset binary, with 32768 as
                                        // zero. So 33768 becomes 1000 counts before scaling, and
                                        // 32767 becomes -1. Memory reading keeps the raw word.
                                        if (!IsMemoryReading)
                                            _emgSamples[sensor, _samplesNumber] = (float)((_circularBuffer[_packetIndex] - 32768) * PConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                                        else
                                            _emgSamples[sensor, _samplesNumber] = _circularBuffer[_packetIndex];
                                    }

                                    // Inertial sensors are decoded only in the branches below, and
                                    // sensors in EMG modes never enter them.
                                    if (_sensorType[sensor] == SensorMode.INERTIAL_SENSOR)
                                    {
                                        // For IMU sensors the raw word is also exposed in the EMG
                                        // array, unscaled.
                                        _emgSamples[sensor, _samplesNumber] = _circularBuffer[_packetIndex];

                                        // When the sensor's on/off bit is set, its word is forced
                                        // to 0, so every IMU step for this frame reads zero for
                                        // this sensor.
                                        if (sensorOnOffStatus[sensor] == 1)
                                        {
                                            // The zero is written back into the ring, and the IMU
                                            // decoding below reads this zeroed word. The position
                                            // is already behind the scan index, so header
                                            // detection is not affected.
                                            _circularBuffer[_packetIndex] = 0;
                                        }

                                        // These are the four fused modes, which differ only in
                                        // name here and share one decoding.
                                        if ((_imuAcqType == ImuAcqPType.Fused9xData_142Hz) || (_imuAcqType == ImuAcqPType.Fused6xData_284Hz) || (_imuAcqType == ImuAcqPType.Fused9xData_71Hz) || (_imuAcqType == ImuAcqPType.Fused6xData_142Hz))
                                        {
                                            // In these modes each 14-frame group carries two
                                            // quaternions as 32-bit values split into 16-bit
                                            // halves, high half first. Frames 0 to 7 hold the four
                                            // components of the first quaternion. Frames 8 to 13
                                            // hold three components of the second, and its fourth
                                            // component is assembled at the next group's frame 0
                                            // below. Positions past 13 match no case.
                                            switch (_imuDataPacketIndex)
                                            {
                                                // The high half is stored first as a non-negative
                                                // int. Its sign appears only when the shift at the
                                                // next position moves it into the top bits.
                                                case 0:
                                                    _imuNewSample1[sensor, 0] = _circularBuffer[_packetIndex];
                                                    break;
                                                case 1:
                                                    // Example: a high half of 0xC000 and a low half of
                                                    // 0x0000 give 0xC0000000, which as an int is
                                                    // -1073741824 and scales to -1.0. A high half of
                                                    // 0x4000 gives +1.0.
                                                    _imuNewSample1[sensor, 0] = (_imuNewSample1[sensor, 0] << 16) | _circularBuffer[_packetIndex];
                                                    break;
                                                case 2:
                                                    _imuNewSample1[sensor, 1] = _circularBuffer[_packetIndex];
                                                    break;
                                                case 3:
                                                    _imuNewSample1[sensor, 1] = (_imuNewSample1[sensor, 1] << 16) | _circularBuffer[_packetIndex];
                                                    break;
                                                case 4:
                                                    _imuNewSample1[sensor, 2] = _circularBuffer[_packetIndex];
                                                    break;
                                                case 5:
                                                    _imuNewSample1[sensor, 2] = (_imuNewSample1[sensor, 2] << 16) | _circularBuffer[_packetIndex];
                                                    break;
                                                case 6:
                                                    _imuNewSample1[sensor, 3] = _circularBuffer[_packetIndex];
                                                    break;
                                                case 7:
                                                    _imuNewSample1[sensor, 3] = (_imuNewSample1[sensor, 3] << 16) | _circularBuffer[_packetIndex];
                                                    break;
                                                case 8:
                                                    _imuNewSample2[sensor, 0] = _circularBuffer[_packetIndex];
                                                    break;
                                                case 9:
                                                    _imuNewSample2[sensor, 0] = (_imuNewSample2[sensor, 0] << 16) | _circularBuffer[_packetIndex];
                                                    break;
                                                case 10:
                                                    _imuNewSample2[sensor, 1] = _circularBuffer[_packetIndex];
                                                    break;
                                                case 11:
                                                    _imuNewSample2[sensor, 1] = (_imuNewSample2[sensor, 1] << 16) | _circularBuffer[_packetIndex];
                                                    break;
                                                case 12:
                                                    _imuNewSample2[sensor, 2] = _circularBuffer[_packetIndex];
                                                    break;
                                                case 13:
                                                    _imuNewSample2[sensor, 2] = (_imuNewSample2[sensor, 2] << 16) | _circularBuffer[_packetIndex];
                                                    break;
                                            }


                                            // Position 7 ends the first quaternion. The counter is
                                            // cleared whether or not it committed, so the second
                                            // quaternion's check at the next frame 0 counts from
                                            // here.
                                            if (_imuDataPacketIndex == 7)
                                            {
                                                // _imuDataPacketIndex is 7 here, so this needs 7
                                                // loss-free frames since the reset at frame 0, that
                                                // is, frames 1 to 7 of this group. Otherwise the
                                                // previous committed quaternion is kept.
                                                if (_consecutiveQuatValidDataCounter[sensor] >= _imuDataPacketIndex)
                                                {
                                                    // The value is committed as raw ints. Normalization
                                                    // happens later, in the second per-sensor pass of
                                                    // each frame.
                                                    for (int i2 = 0; i2 < QuaternionDim; i2++)
                                                        _imuCurrSample[sensor, i2] = _imuNewSample1[sensor, i2];
                                                }

                                                _consecutiveQuatValidDataCounter[sensor] = 0;
                                            }
                                        }


                                        // In this mode acc and gyro are sent twice per group, at
                                        // frames 0 to 5 and 8 to 13. They are passed through the
                                        // inversion filters in sample order. They reach the output
                                        // only at frames 0 and 7, and every other frame gets the
                                        // 100000 marker.
                                        if (_imuAcqType == ImuAcqPType.RawAccGyroMagData_284Hz)
                                        {
                                            // The commit at frame 0 must run before the switch
                                            // below. Otherwise this frame's new X acceleration
                                            // would overwrite the value from frames 8 to 13 that
                                            // is being committed. It needs 7 loss-free frames
                                            // since the frame-7 reset.
                                            if (_imuDataPacketIndex == 0)
                                            {
                                                // This needs frames 8 to 13 and this frame 0 to be
                                                // loss-free since the frame-7 clear.
                                                if (_consecutiveImuValidDataCounter[sensor] >= 7)
                                                {
                                                    for (int i2 = 0; i2 < AccelerometerGyroscopeDim; i2++)
                                                    {
                                                        _imuCurrAccSample[sensor, i2] = _imuNewAccSample[sensor, i2];
                                                        _imuCurrGyroSample[sensor, i2] = _imuNewGyroSample[sensor, i2];
                                                    }
                                                }
                                                // It is cleared here so that the frame-7 commit
                                                // counts frames 1 to 7.
                                                _consecutiveImuValidDataCounter[sensor] = 0;
                                                // The output at frame 0 is the committed value,
                                                // possibly the one just committed, scaled per
                                                // sensor.
                                                for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                {
                                                    _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                    _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                }
                                            }

                                            switch (_imuDataPacketIndex)
                                            {
                                                case 0:
                                                    // The cast reinterprets the word as signed, so
                                                    // 0xFFFF becomes -1 before the inversion filter sees
                                                    // it.
                                                    _imuNewAccSample[sensor, 0] = AccXInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 1:
                                                    _imuNewAccSample[sensor, 1] = AccYInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 2:
                                                    _imuNewAccSample[sensor, 2] = AccZInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 3:
                                                    _imuNewGyroSample[sensor, 0] = GyroXInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 4:
                                                    _imuNewGyroSample[sensor, 1] = GyroYInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 5:
                                                    _imuNewGyroSample[sensor, 2] = GyroZInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 6:
                                                    // Positions 6 and 7 are stored raw for the
                                                    // magnetometer and state step at position 7.
                                                    _imuMagData_6[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 7:
                                                    _imuMagData_7[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 8:
                                                    _imuNewAccSample[sensor, 0] = AccXInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 9:
                                                    _imuNewAccSample[sensor, 1] = AccYInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 10:
                                                    _imuNewAccSample[sensor, 2] = AccZInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 11:
                                                    _imuNewGyroSample[sensor, 0] = GyroXInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 12:
                                                    _imuNewGyroSample[sensor, 1] = GyroYInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                                case 13:
                                                    _imuNewGyroSample[sensor, 2] = GyroZInversionPatch((short)_circularBuffer[_packetIndex], sensor);
                                                    break;
                                            }

                                            // Frames 6 and 7 carry the magnetometer data and the
                                            // sensor state. Bits 10 and 11 of frame 6 (mask 3072)
                                            // give a 0 to 3 battery state, which becomes the
                                            // sensor state for IMU sensors.
                                            if (_imuDataPacketIndex == 7)
                                            {
                                                // Example: a word of 0x0A12 has bits 10 and 11 equal
                                                // to 2, so the sensor state is 2.
                                                _imuCurrSensorStates[sensor] = (short)((_imuMagData_6[sensor] & 3072) >> 10);

                                                // This needs frames 1 to 7 to be loss-free since the
                                                // frame-0 clear.
                                                if (_consecutiveIMUValidDataCounterR0[sensor] >= 7)
                                                {
                                                    // Bits 8 and 9 of frame 6 tag which half of a
                                                    // magnetometer sample this is. 512 is the first
                                                    // half: the X high byte plus all of Y. 256 is the
                                                    // second half: the X low byte plus all of Z.
                                                    short switchVal = (short)(_imuMagData_6[sensor] & 768);
                                                    // Example: 0x0A12 is tagged 512, so its low byte
                                                    // becomes the X high byte, 0x1200. A later 0x0934 is
                                                    // tagged 256 and supplies the low byte, giving X =
                                                    // 0x1234.
                                                    switch (switchVal)
                                                    {
                                                        case 512:
                                                            // First half only: the output is the 100000 marker
                                                            // because the sample is incomplete.
                                                            _imuNewMagSample[sensor, 0] = (short)(_imuMagData_6[sensor] << 8 & 0xff00);
                                                            _imuNewMagSample[sensor, 1] = (short)(_imuMagData_7[sensor]);
                                                            for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(100000.0f);
                                                            break;
                                                        case 256:
                                                            // The second half is merged only after 14 loss-free
                                                            // frames since the previous frame-7 reset, so both
                                                            // halves come from one unbroken run. Otherwise the
                                                            // last committed value is repeated.
                                                            if (_consecutiveIMUValidDataCounterR7[sensor] >= 14)
                                                            {
                                                                // tmp1 holds the stored X high byte and tmp2 the new
                                                                // word. Masking tmp2 to its low byte keeps the tag
                                                                // and state bits out of X.
                                                                ushort tmp1 = (ushort)_imuNewMagSample[sensor, 0];
                                                                ushort tmp2 = (ushort)_imuMagData_6[sensor];
                                                                _imuNewMagSample[sensor, 0] = (short)(tmp1 | (tmp2 & 0x00ff));
                                                                _imuNewMagSample[sensor, 2] = (short)_imuMagData_7[sensor];
                                                                // A new sample is committed only if |x| + |y| + |z|,
                                                                // each scaled by 0.15, stays below 4912. Example:
                                                                // counts of 10000, 10000 and 13000 give 1500 + 1500
                                                                // + 1950 = 4950, so the sample is rejected and the
                                                                // previous one is kept.
                                                                if (((Math.Abs(_imuNewMagSample[sensor, 0] * 0.15)) + (Math.Abs(_imuNewMagSample[sensor, 1] * 0.15)) + (Math.Abs(_imuNewMagSample[sensor, 2] * 0.15))) < 4912.0d)
                                                                {
                                                                    // Axes are remapped on commit: output X is the
                                                                    // sensor's Y, output Y is the sensor's X, and Z is
                                                                    // negated.
                                                                    _imuCurrMagSample[sensor, 0] = _imuNewMagSample[sensor, 1];
                                                                    _imuCurrMagSample[sensor, 1] = _imuNewMagSample[sensor, 0];
                                                                    _imuCurrMagSample[sensor, 2] = (short)(-(_imuNewMagSample[sensor, 2]));
                                                                }
                                                                // The output is the committed value, which stays
                                                                // unchanged when the range check failed.
                                                                for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                    _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                            }
                                                            else
                                                            {
                                                                for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                    _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                            }

                                                            break;
                                                        default:
                                                            // A word tagged neither 512 nor 256 repeats the
                                                            // committed value.
                                                            for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    // When frames were lost in this half group, the last
                                                    // committed magnetometer value is repeated.
                                                    for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                        _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                }

                                                // It is cleared after the magnetometer step, so the
                                                // frame-0 step and the next 256 check count from
                                                // here.
                                                _consecutiveIMUValidDataCounterR7[sensor] = 0;
                                            }


                                            // The second acc/gyro commit takes the values read at
                                            // frames 0 to 5 of this group. It needs frames 1 to 7
                                            // to be loss-free since the frame-0 clear.
                                            if (_imuDataPacketIndex == 7)
                                            {
                                                if (_consecutiveImuValidDataCounter[sensor] >= 7)
                                                {
                                                    for (int i2 = 0; i2 < AccelerometerGyroscopeDim; i2++)
                                                    {
                                                        _imuCurrAccSample[sensor, i2] = _imuNewAccSample[sensor, i2];
                                                        _imuCurrGyroSample[sensor, i2] = _imuNewGyroSample[sensor, i2];
                                                    }
                                                }
                                                // It is cleared so that the next frame-0 commit
                                                // counts frames 8 to 13 plus that frame.
                                                _consecutiveImuValidDataCounter[sensor] = 0;
                                                for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                {
                                                    _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                    _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                }
                                            }

                                            // At frames other than 0 and 7 there is no fresh acc,
                                            // gyro or magnetometer value, so the marker 100000
                                            // fills those scans.
                                            if (_imuDataPacketIndex != 0 && _imuDataPacketIndex != 7)
                                                for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                {
                                                    // Every axis gets the marker at positions other than
                                                    // 0 and 7, including the magnetometer. At positions
                                                    // 0 and 7 the magnetometer is set by its own steps.
                                                    _accelerometerSamples[sensor, t, _samplesNumber] = 100000.0f;
                                                    _gyroscopeSamples[sensor, t, _samplesNumber] = 100000.0f;
                                                    _magnetometerSamples[sensor, t, _samplesNumber] = 100000.0f;
                                                }
                                        }

                                        // In mixed mode each frame's word is stored raw. Every 7
                                        // frames (at position 7 for words 0 to 6, and at position
                                        // 0 for words 8 to 15) it carries either a quaternion half
                                        // or an acc/gyro set. In both cases the magnetometer
                                        // arrives one byte at a time.
                                        if (_imuAcqType == ImuAcqPType.Mixed6xData_142Hz)
                                        {

                                            // Each position only stores the word. Decoding happens
                                            // at positions 7 and 0.
                                            switch (_imuDataPacketIndex)
                                            {
                                                case 0:
                                                    _imuMixedData_0[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 1:
                                                    _imuMixedData_1[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 2:
                                                    _imuMixedData_2[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 3:
                                                    _imuMixedData_3[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 4:
                                                    _imuMixedData_4[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 5:
                                                    _imuMixedData_5[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 6:
                                                    _imuMixedData_6[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 7:
                                                    _imuMixedData_7[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 8:
                                                    _imuMixedData_8[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 9:
                                                    _imuMixedData_9[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 10:
                                                    _imuMixedData_10[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 11:
                                                    _imuMixedData_11[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 12:
                                                    _imuMixedData_12[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                                case 13:
                                                    _imuMixedData_13[sensor] = (short)_circularBuffer[_packetIndex];
                                                    break;
                                            }

                                            // Position 7 decodes words 0 to 7 of this group.
                                            if (_imuDataPacketIndex == 7)
                                            {
                                                // The state comes from bits 10 and 11 of word 6, as
                                                // in raw mode.
                                                _imuCurrSensorStates[sensor] = (short)((_imuMixedData_6[sensor] & 3072) >> 10);

                                                // When this check fails, the else branch below
                                                // repeats the committed values and restarts the
                                                // magnetometer byte count.
                                                if (_consecutiveIMUValidDataCounterR0[sensor] >= 7)
                                                {
                                                    // Bits 13 to 15 of word 6 (mask 57344) say which
                                                    // magnetometer byte is carried. 8192 and 16384 are
                                                    // the X high and low bytes, 24576 and 32768 are Y,
                                                    // and 40960 and 49152 are Z. 49152 completes the
                                                    // sample.
                                                    int switchVal = _imuMixedData_6[sensor] & 57344;
                                                    // Each tag places one byte of one axis. Example:
                                                    // 0x20AB gives X = 0xAB00, then 0x40CD gives X =
                                                    // 0xABCD.
                                                    switch (switchVal)
                                                    {
                                                        case 8192:
                                                            _imuNewMagSample[sensor, 0] = (short)(_imuMixedData_6[sensor] << 8);
                                                            break;
                                                        case 16384:
                                                            // The low byte is masked before the OR so that its
                                                            // sign bits cannot overwrite the high byte placed
                                                            // earlier.
                                                            _imuNewMagSample[sensor, 0] = (short)(_imuNewMagSample[sensor, 0] | (short)(_imuMixedData_6[sensor] & 0x00ff));
                                                            break;
                                                        case 24576:
                                                            _imuNewMagSample[sensor, 1] = (short)(_imuMixedData_6[sensor] << 8);
                                                            break;
                                                        case 32768:
                                                            _imuNewMagSample[sensor, 1] = (short)(_imuNewMagSample[sensor, 1] | (short)(_imuMixedData_6[sensor] & 0x00ff));
                                                            break;
                                                        case 40960:
                                                            _imuNewMagSample[sensor, 2] = (short)(_imuMixedData_6[sensor] << 8);
                                                            break;
                                                        case 49152:
                                                            _imuNewMagSample[sensor, 2] = (short)(_imuNewMagSample[sensor, 2] | (short)(_imuMixedData_6[sensor] & 0x00ff));
                                                            break;
                                                    }
                                                    // This counts the byte steps received without a
                                                    // loss. A completed sample is committed only if all
                                                    // 6 steps arrived (count of at least 6), and the
                                                    // range check passes as in the other mode.
                                                    _consecutiveImuMixedMagValidDataCounter[sensor]++;

                                                    // Only the Z low-byte step completes a sample and
                                                    // may commit it.
                                                    if (switchVal == 49152)
                                                    {
                                                        // Six steps, one per half group, span three groups.
                                                        // A step that fails its loss-free check clears the
                                                        // count in the outer else branch, so a sample mixed
                                                        // across a gap is not committed.
                                                        if (_consecutiveImuMixedMagValidDataCounter[sensor] >= 6)
                                                        {
                                                            // This applies the same strict range bound and axis
                                                            // remap as the raw-mode position-7 step.
                                                            if (((Math.Abs(_imuNewMagSample[sensor, 0] * 0.15)) + (Math.Abs(_imuNewMagSample[sensor, 1] * 0.15)) + (Math.Abs(_imuNewMagSample[sensor, 2] * 0.15))) < 4912.0d)
                                                            {
                                                                _imuCurrMagSample[sensor, 0] = _imuNewMagSample[sensor, 1];
                                                                _imuCurrMagSample[sensor, 1] = _imuNewMagSample[sensor, 0];
                                                                _imuCurrMagSample[sensor, 2] = (short)(-(_imuNewMagSample[sensor, 2]));
                                                            }
                                                        }
                                                        // The output at the completing step is the committed
                                                        // value, which is the previous one if either check
                                                        // failed.
                                                        for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                            _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                        // This restarts the byte count for the next sample.
                                                        _consecutiveImuMixedMagValidDataCounter[sensor] = 0;
                                                    }
                                                    else
                                                    {
                                                        // The flag is cleared in Start for the 1 and 5 event
                                                        // periods. In that case scans without a complete
                                                        // magnetometer sample repeat the last value instead
                                                        // of the 100000 marker.
                                                        if (_magInterpolationInImuMixedAcq)
                                                        {
                                                            // The flag is true here, so the marker fills the gap
                                                            // scans.
                                                            for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                _magnetometerSamples[sensor, i2, _samplesNumber] = 100000.0f;
                                                        }
                                                        else
                                                        {
                                                            for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                        }
                                                    }

                                                    // Bits 8 and 9 select the payload: 512 carries
                                                    // quaternion X, Y, Z and the high half of W from
                                                    // words 0 to 5 and 7. 256 carries acc from words 0
                                                    // to 2, gyro from words 3 to 5, and the low half of
                                                    // W in word 7.
                                                    short switchVal3 = (short)(_imuMixedData_6[sensor] & 768);
                                                    // Example: a word with 0x0200 set selects the
                                                    // quaternion half, and one with 0x0100 set selects
                                                    // the acc/gyro half. Neither or both falls to the
                                                    // default.
                                                    switch (switchVal3)
                                                    {
                                                        case 512:
                                                            // The low half is cast to ushort so that a negative
                                                            // short does not sign-extend over the high half.
                                                            // Example: 0x0001 and 0x8000 give 0x00018000 with
                                                            // the cast, but 0xFFFF8000 without it.
                                                            _imuNewSample1[sensor, 0] = (_imuMixedData_0[sensor] << 16) | (ushort)_imuMixedData_1[sensor];
                                                            _imuNewSample1[sensor, 1] = (_imuMixedData_2[sensor] << 16) | (ushort)_imuMixedData_3[sensor];
                                                            _imuNewSample1[sensor, 2] = (_imuMixedData_4[sensor] << 16) | (ushort)_imuMixedData_5[sensor];
                                                            // Only the high half of W is stored here. The low
                                                            // half comes with the 256 step.
                                                            _imuNewSample1[sensor, 3] = (_imuMixedData_7[sensor] << 16);
                                                            // A quaternion step has no fresh acc or gyro, so
                                                            // both get the marker.
                                                            for (int i2 = 0; i2 < AccelerometerGyroscopeDim; i2++)
                                                            {
                                                                _accelerometerSamples[sensor, i2, _samplesNumber] = 100000.0f;
                                                                _gyroscopeSamples[sensor, i2, _samplesNumber] = 100000.0f;
                                                            }
                                                            break;
                                                        case 256:
                                                            // The quaternion and acc/gyro commit together only
                                                            // after 14 loss-free frames, so the W high half from
                                                            // the 512 step is in the same unbroken run.
                                                            if (_consecutiveIMUValidDataCounterR7[sensor] >= 14)
                                                            {
                                                                // W is completed here. The cast keeps a negative low
                                                                // half from overwriting the high half.
                                                                _imuNewSample1[sensor, 3] = _imuNewSample1[sensor, 3] | (ushort)_imuMixedData_7[sensor];
                                                                for (int i2 = 0; i2 < QuaternionDim; i2++)
                                                                    _imuCurrSample[sensor, i2] = _imuNewSample1[sensor, i2];



                                                                // The acc/gyro words go through the inversion
                                                                // filters only at commit, so each filter sees one
                                                                // value per committed step, in order.
                                                                _imuCurrAccSample[sensor, 0] = AccXInversionPatch(_imuMixedData_0[sensor], sensor);
                                                                _imuCurrAccSample[sensor, 1] = AccYInversionPatch(_imuMixedData_1[sensor], sensor);
                                                                _imuCurrAccSample[sensor, 2] = AccZInversionPatch(_imuMixedData_2[sensor], sensor);
                                                                _imuCurrGyroSample[sensor, 0] = GyroXInversionPatch(_imuMixedData_3[sensor], sensor);
                                                                _imuCurrGyroSample[sensor, 1] = GyroYInversionPatch(_imuMixedData_4[sensor], sensor);
                                                                _imuCurrGyroSample[sensor, 2] = GyroZInversionPatch(_imuMixedData_5[sensor], sensor);
                                                                for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                                {
                                                                    _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                                    _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // With too few loss-free frames, the quaternion and
                                                                // acc/gyro stay as committed, and the last committed
                                                                // acc/gyro is output.
                                                                for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                                {
                                                                    _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                                    _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                                }
                                                            }

                                                            break;
                                                        default:
                                                            // An untagged word repeats the committed acc and
                                                            // gyro.
                                                            for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                            {
                                                                _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                                _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                            }
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    // When frames were lost, the magnetometer byte
                                                    // sequence restarts from zero, and the last
                                                    // committed values are repeated.
                                                    _consecutiveImuMixedMagValidDataCounter[sensor] = 0;
                                                    // The committed acc, gyro and magnetometer values
                                                    // are repeated for this step.
                                                    for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                    {
                                                        _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                        _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                        _magnetometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrMagSample[sensor, t] * 0.15);
                                                    }
                                                }

                                                // Quaternion components are fixed point with 30
                                                // fraction bits. Example: 1073741824 gives 1.0, and
                                                // 536870912 gives 0.5.
                                                float x = (float)(_imuCurrSample[sensor, 0] * (1.0 / 1073741824.0));
                                                float y = (float)(_imuCurrSample[sensor, 1] * (1.0 / 1073741824.0));
                                                float z = (float)(_imuCurrSample[sensor, 2] * (1.0 / 1073741824.0));
                                                float w = (float)(_imuCurrSample[sensor, 3] * (1.0 / 1073741824.0));

                                                // An all-zero quaternion cannot be normalized, so
                                                // the last normalized value is kept. Before the
                                                // first commit this is the identity set up in
                                                // callStart.
                                                if (!(x == 0.0f && y == 0.0f && z == 0.0f && w == 0.0f))
                                                {
                                                    // Example: raw components of 1073741824, 0, 0 and
                                                    // 1073741824 give x = 1 and w = 1 with a norm of
                                                    // about 1.414, so both become about 0.7071.
                                                    float norm = (float)Math.Sqrt((double)(x * x + y * y + z * z + w * w));

                                                    _imuSampleCheck[sensor, 0] = x / norm;
                                                    _imuSampleCheck[sensor, 1] = y / norm;
                                                    _imuSampleCheck[sensor, 2] = z / norm;
                                                    _imuSampleCheck[sensor, 3] = w / norm;
                                                }

                                                // Each inertial scan gets a quaternion, the last
                                                // normalized one.
                                                for (int i2 = 0; i2 < QuaternionDim; i2++)
                                                    _imuSamples[sensor, i2, _samplesNumber] = _imuSampleCheck[sensor, i2];

                                                // It is cleared after this step so that the
                                                // position-0 step counts from here.
                                                _consecutiveIMUValidDataCounterR7[sensor] = 0;
                                            }

                                            // Between steps there are no fresh acc, gyro or
                                            // magnetometer values, but the quaternion is still
                                            // output from the committed value.
                                            if (_imuDataPacketIndex != 0 && _imuDataPacketIndex != 7)
                                            {
                                                for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                {
                                                    _accelerometerSamples[sensor, t, _samplesNumber] = 100000.0f;
                                                    _gyroscopeSamples[sensor, t, _samplesNumber] = 100000.0f;
                                                    _magnetometerSamples[sensor, t, _samplesNumber] = 100000.0f;
                                                }

                                                // This uses the same fixed-point scaling and
                                                // normalization as the position-7 step.
                                                float x = (float)(_imuCurrSample[sensor, 0] * (1.0 / 1073741824.0));
                                                float y = (float)(_imuCurrSample[sensor, 1] * (1.0 / 1073741824.0));
                                                float z = (float)(_imuCurrSample[sensor, 2] * (1.0 / 1073741824.0));
                                                float w = (float)(_imuCurrSample[sensor, 3] * (1.0 / 1073741824.0));

                                                if (!(x == 0.0f && y == 0.0f && z == 0.0f && w == 0.0f))
                                                {
                                                    float norm = (float)Math.Sqrt((double)(x * x + y * y + z * z + w * w));

                                                    _imuSampleCheck[sensor, 0] = x / norm;
                                                    _imuSampleCheck[sensor, 1] = y / norm;
                                                    _imuSampleCheck[sensor, 2] = z / norm;
                                                    _imuSampleCheck[sensor, 3] = w / norm;
                                                }

                                                for (int t = 0; t < QuaternionDim; t++)
                                                    _imuSamples[sensor, t, _samplesNumber] = _imuSampleCheck[sensor, t];
                                            }
                                        }
                                    }
                                }

                                // Words 32 to 79 hold X, Y and Z for all 16 sensors. For EMG and
                                // Mixed sensors the value is a signed 10-bit count in the top
                                // bits. For IMU sensors the same words carry extra IMU bits, which
                                // are kept raw in _imuAccX, _imuAccY and _imuAccZ.
                                for (int imx = 0; imx < MaxNumberOfSensors; imx++)
                                {
                                    // These are words 32 to 47, one X word per sensor.
                                    _packetIndex++;
                                    if (_packetIndex == _circularBufferSize)
                                        _packetIndex = 0;
                                    short accZ = (short)_circularBuffer[_packetIndex];
                                    // This is an arithmetic shift, so the sign survives. Example:
                                    // 0x4000 gives 256, which is half of full scale with the
                                    // range/512 factor. 0xFFC0 gives -1.
                                    accZ >>= 6;
                                    // Only these two modes output the 10-bit acceleration. For
                                    // other modes this block leaves the acceleration array
                                    // untouched, including values the IMU decoding wrote earlier
                                    // in this frame.
                                    if (_sensorType[imx] == SensorMode.EMG_ACC_SENSOR || _sensorType[imx] == SensorMode.EMG_INERTIAL_SENSOR)
                                        _accelerometerSamples[imx, 0, _samplesNumber] = (float)(accZ * _accelerometerADCunitToG[imx]);
                                    // The raw word is kept for each sensor, because the second
                                    // pass rebuilds packed values from it.
                                    _imuAccX[imx] = _circularBuffer[_packetIndex];
                                }

                                // Words 48 to 63 carry the Y axis, in the same format.
                                for (int imx = 0; imx < MaxNumberOfSensors; imx++)
                                {
                                    _packetIndex++;
                                    if (_packetIndex == _circularBufferSize)
                                        _packetIndex = 0;
                                    short accZ = (short)_circularBuffer[_packetIndex];
                                    accZ >>= 6;
                                    if (_sensorType[imx] == SensorMode.EMG_ACC_SENSOR || _sensorType[imx] == SensorMode.EMG_INERTIAL_SENSOR)
                                        _accelerometerSamples[imx, 1, _samplesNumber] = (float)(accZ * _accelerometerADCunitToG[imx]);
                                    _imuAccY[imx] = _circularBuffer[_packetIndex];
                                }

                                // Words 64 to 79 carry the Z axis, in the same format.
                                for (int imx = 0; imx < MaxNumberOfSensors; imx++)
                                {
                                    _packetIndex++;
                                    if (_packetIndex == _circularBufferSize)
                                        _packetIndex = 0;
                                    short accZ = (short)_circularBuffer[_packetIndex];
                                    accZ >>= 6;
                                    if (_sensorType[imx] == SensorMode.EMG_ACC_SENSOR || _sensorType[imx] == SensorMode.EMG_INERTIAL_SENSOR)
                                        _accelerometerSamples[imx, 2, _samplesNumber] = (float)(accZ * _accelerometerADCunitToG[imx]);
                                    _imuAccZ[imx] = _circularBuffer[_packetIndex];
                                }

                                // Words 80 to 87 each hold two states: the low byte for the even
                                // sensor and the high byte for the odd one. IMU sensors take their
                                // state from the IMU data instead. The low two bits of each byte
                                // are also kept for IMU words below.
                                for (int im = 0; im < MaxNumberOfSensors / 2; im++)
                                {
                                    // These are words 80 to 87, each holding two sensors.
                                    _packetIndex++;
                                    if (_packetIndex == _circularBufferSize)
                                        _packetIndex = 0;

                                    // Example: a word of 0x0302 gives state 2 for the even sensor
                                    // and 3 for the odd one.
                                    if (_sensorType[im * 2] == SensorMode.EMG_ACC_SENSOR || _sensorType[im * 2] == SensorMode.EMG_SENSOR || _sensorType[im * 2] == SensorMode.EMG_INERTIAL_SENSOR)
                                        _sensorStates[im * 2] = (short)(_circularBuffer[_packetIndex] & 0x00ff);

                                    // Inertial sensors report the IMU state. At position 0 in raw
                                    // and mixed mode that state is refreshed later in this frame,
                                    // so this frame reports the earlier value.
                                    if (_sensorType[im * 2] == SensorMode.INERTIAL_SENSOR)
                                        _sensorStates[im * 2] = _imuCurrSensorStates[im * 2];

                                    if (_sensorType[im * 2 + 1] == SensorMode.EMG_ACC_SENSOR || _sensorType[im * 2 + 1] == SensorMode.EMG_SENSOR || _sensorType[im * 2 + 1] == SensorMode.EMG_INERTIAL_SENSOR)
                                        _sensorStates[im * 2 + 1] = (short)(_circularBuffer[_packetIndex] >> 8);

                                    if (_sensorType[im * 2 + 1] == SensorMode.INERTIAL_SENSOR)
                                        _sensorStates[im * 2 + 1] = _imuCurrSensorStates[im * 2 + 1];

                                    // Both bytes are kept raw for each sensor. Only their low two
                                    // bits are used, in the packed values.
                                    _imuStatus[im * 2] = (ushort)(_circularBuffer[_packetIndex] & 0x00ff);
                                    _imuStatus[im * 2 + 1] = (ushort)(_circularBuffer[_packetIndex] >> 8);
                                }

                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Word 88, the last word of the frame, holds the two foot-switch
                                // states in its low and high bytes.
                                _footSwSensorStates[0] = (short)(_circularBuffer[_packetIndex] & 0x00ff);
                                // Only the last frame's foot-switch states reach the event.
                                _footSwSensorStates[1] = (short)(_circularBuffer[_packetIndex] >> 8);

                                // This second pass comes after words 32 to 87 are read, because
                                // the position-0 values are packed into the acceleration and state
                                // words.
                                for (int sensor = 0; sensor < MaxNumberOfSensors; sensor++)
                                {
                                    if (_sensorType[sensor] == SensorMode.INERTIAL_SENSOR)
                                    {
                                        if ((_imuAcqType == ImuAcqPType.Fused9xData_142Hz) || (_imuAcqType == ImuAcqPType.Fused6xData_284Hz) || (_imuAcqType == ImuAcqPType.Fused9xData_71Hz) || (_imuAcqType == ImuAcqPType.Fused6xData_142Hz))
                                        {
                                            if (_imuDataPacketIndex == 0)
                                            {
                                                // Word 3 of the second quaternion is spread across
                                                // the acc high bytes, their top two bits and the
                                                // status bits. Example: accX 0x12C0, accY 0x3440,
                                                // accZ 0x5680 and status 0x0002 give high 0x1234 and
                                                // low 0x56DA, so 0x123456DA.
                                                _imuNewSample2[sensor, QuaternionDim - 1] = (_imuAccX[sensor] & 0xff00) | ((_imuAccY[sensor] & 0xff00) >> 8);
                                                _imuNewSample2[sensor, QuaternionDim - 1] = (_imuNewSample2[sensor, QuaternionDim - 1] << 16) |
                                                                                             (_imuAccZ[sensor] & 0xff00) |
                                                                                             (_imuAccX[sensor] & 0x00c0) |
                                                                                             ((_imuAccY[sensor] & 0x00c0) >> 2) |
                                                                                             ((_imuAccZ[sensor] & 0x00c0) >> 4) |
                                                                                             (_imuStatus[sensor] & 0x0003);

                                                // This needs 7 loss-free frames since the frame-7
                                                // reset, that is, frames 8 to 13 plus this frame.
                                                // The counter is cleared afterwards, so the next
                                                // commit at frame 7 counts from here.
                                                if (_consecutiveQuatValidDataCounter[sensor] >= 7)
                                                {
                                                    // This commits the group's second quaternion if
                                                    // frames 8 to 13 and this frame were loss-free.
                                                    for (int i2 = 0; i2 < QuaternionDim; i2++)
                                                        _imuCurrSample[sensor, i2] = _imuNewSample2[sensor, i2];
                                                }
                                                // It is cleared so that the frame-7 check counts
                                                // frames 1 to 7.
                                                _consecutiveQuatValidDataCounter[sensor] = 0;

                                            }

                                            // This runs for every frame in fused modes, so each
                                            // scan gets a quaternion.
                                            float x = (float)(_imuCurrSample[sensor, 0] * (1.0 / 1073741824.0));
                                            float y = (float)(_imuCurrSample[sensor, 1] * (1.0 / 1073741824.0));
                                            float z = (float)(_imuCurrSample[sensor, 2] * (1.0 / 1073741824.0));
                                            float w = (float)(_imuCurrSample[sensor, 3] * (1.0 / 1073741824.0));

                                            if (!(x == 0.0f && y == 0.0f && z == 0.0f && w == 0.0f))
                                            {
                                                float norm = (float)Math.Sqrt((double)(x * x + y * y + z * z + w * w));

                                                _imuSampleCheck[sensor, 0] = x / norm;
                                                _imuSampleCheck[sensor, 1] = y / norm;
                                                _imuSampleCheck[sensor, 2] = z / norm;
                                                _imuSampleCheck[sensor, 3] = w / norm;
                                            }

                                            for (int i2 = 0; i2 < QuaternionDim; i2++)
                                                _imuSamples[sensor, i2, _samplesNumber] = _imuSampleCheck[sensor, i2];
                                        }

                                        // This is the raw-mode magnetometer step at position 0,
                                        // which mirrors the position-7 step using words 14 and 15.
                                        if (_imuAcqType == ImuAcqPType.RawAccGyroMagData_284Hz)
                                        {
                                            if (_imuDataPacketIndex == 0)
                                            {
                                                // Magnetometer words 14 and 15 use the same byte
                                                // packing as the quaternion word above. They carry
                                                // either half of a magnetometer sample, tagged by
                                                // bits 8 and 9 as at frame 7.
                                                _imuMagData_14[sensor] = (short)((_imuAccX[sensor] & 0xff00) | ((_imuAccY[sensor] & 0xff00) >> 8));
                                                // The state is refreshed from word 14 at position 0,
                                                // after _sensorStates was already filled for this
                                                // frame.
                                                _imuCurrSensorStates[sensor] = (short)((_imuMagData_14[sensor] & 3072) >> 10);

                                                // This needs frames 8 to 13 and this frame to be
                                                // loss-free since the frame-7 clear.
                                                if (_consecutiveIMUValidDataCounterR7[sensor] >= 7)
                                                {
                                                    _imuMagData_15[sensor] = (short)((_imuAccZ[sensor] & 0xff00) |
                                                                            (_imuAccX[sensor] & 0x00c0) |
                                                                            ((_imuAccY[sensor] & 0x00c0) >> 2) |
                                                                            ((_imuAccZ[sensor] & 0x00c0) >> 4) |
                                                                            (_imuStatus[sensor] & 0x0003));

                                                    short switchVal = (short)(_imuMagData_14[sensor] & 768);
                                                    switch (switchVal)
                                                    {
                                                        case 512:
                                                            // As at position 7, the low byte of word 14 becomes
                                                            // the X high byte, and word 15 becomes Y.
                                                            _imuNewMagSample[sensor, 0] = (short)(_imuMagData_14[sensor] << 8 & 0xff00);
                                                            _imuNewMagSample[sensor, 1] = (short)(_imuMagData_15[sensor]);
                                                            for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(100000.0f);
                                                            break;
                                                        case 256:
                                                            // The second half here needs 14 loss-free frames
                                                            // since the frame-0 reset, mirroring the frame-7
                                                            // rule above.
                                                            if (_consecutiveIMUValidDataCounterR0[sensor] >= 14)
                                                            {
                                                                ushort tmp1 = (ushort)_imuNewMagSample[sensor, 0];
                                                                ushort tmp2 = (ushort)_imuMagData_14[sensor];
                                                                _imuNewMagSample[sensor, 0] = (short)(tmp1 | (tmp2 & 0x00ff));
                                                                _imuNewMagSample[sensor, 2] = (short)_imuMagData_15[sensor];
                                                                // This check is inclusive, so a sum of exactly 4912
                                                                // is accepted here, while the other magnetometer
                                                                // checks reject it.
                                                                if (((Math.Abs(_imuNewMagSample[sensor, 0] * 0.15)) + (Math.Abs(_imuNewMagSample[sensor, 1] * 0.15)) + (Math.Abs(_imuNewMagSample[sensor, 2] * 0.15))) <= 4912.0d)
                                                                {
                                                                    _imuCurrMagSample[sensor, 0] = _imuNewMagSample[sensor, 1];
                                                                    _imuCurrMagSample[sensor, 1] = _imuNewMagSample[sensor, 0];
                                                                    _imuCurrMagSample[sensor, 2] = (short)(-(_imuNewMagSample[sensor, 2]));
                                                                }
                                                                for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                    _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                            }
                                                            else
                                                            {
                                                                for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                    _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                            }

                                                            break;
                                                        default:
                                                            // An untagged word repeats the committed value.
                                                            for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    // When frames were lost, the committed value is
                                                    // repeated.
                                                    for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                        _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);

                                                }



                                            }
                                            if (_imuDataPacketIndex == 0)
                                            {
                                                // The frame-0 counter restarts only after the
                                                // frame-0 magnetometer step has read it.
                                                _consecutiveIMUValidDataCounterR0[sensor] = 0;
                                            }
                                        }

                                        if (_imuAcqType == ImuAcqPType.Mixed6xData_142Hz)
                                        {
                                            if (_imuDataPacketIndex == 0)
                                            {
                                                // Mixed-mode words 14 and 15 come from the same
                                                // packed acc and status bits. The byte and half tags
                                                // work as at position 7, but act on words 8 to 13.
                                                _imuMixedData_14[sensor] = (short)((_imuAccX[sensor] & 0xff00) | ((_imuAccY[sensor] & 0xff00) >> 8));
                                                // The state comes from bits 10 and 11 of word 14.
                                                _imuCurrSensorStates[sensor] = (short)((_imuMixedData_14[sensor] & 3072) >> 10);
                                                // This needs frames 8 to 13 and this frame to be
                                                // loss-free since the position-7 clear.
                                                if (_consecutiveIMUValidDataCounterR7[sensor] >= 7)
                                                {
                                                    _imuMixedData_15[sensor] = (short)((_imuAccZ[sensor] & 0xff00) |
                                                                            (_imuAccX[sensor] & 0x00c0) |
                                                                            ((_imuAccY[sensor] & 0x00c0) >> 2) |
                                                                            ((_imuAccZ[sensor] & 0x00c0) >> 4) |
                                                                            (_imuStatus[sensor] & 0x0003));

                                                    // The same byte tags as at position 7 are taken here
                                                    // from word 14.
                                                    int switchVal = _imuMixedData_14[sensor] & 57344;
                                                    switch (switchVal)
                                                    {
                                                        case 8192:
                                                            _imuNewMagSample[sensor, 0] = (short)(_imuMixedData_14[sensor] << 8);
                                                            break;
                                                        case 16384:
                                                            _imuNewMagSample[sensor, 0] = (short)(_imuNewMagSample[sensor, 0] | (short)(_imuMixedData_14[sensor] & 0x00ff));
                                                            break;
                                                        case 24576:
                                                            _imuNewMagSample[sensor, 1] = (short)(_imuMixedData_14[sensor] << 8);
                                                            break;
                                                        case 32768:
                                                            _imuNewMagSample[sensor, 1] = (short)(_imuNewMagSample[sensor, 1] | (short)(_imuMixedData_14[sensor] & 0x00ff));
                                                            break;
                                                        case 40960:
                                                            _imuNewMagSample[sensor, 2] = (short)(_imuMixedData_14[sensor] << 8);
                                                            break;
                                                        case 49152:
                                                            _imuNewMagSample[sensor, 2] = (short)(_imuNewMagSample[sensor, 2] | (short)(_imuMixedData_14[sensor] & 0x00ff));
                                                            break;
                                                    }
                                                    // This step counts toward the six needed to commit.
                                                    _consecutiveImuMixedMagValidDataCounter[sensor]++;

                                                    if (switchVal == 49152)
                                                    {
                                                        if (_consecutiveImuMixedMagValidDataCounter[sensor] >= 6)
                                                        {
                                                            if (((Math.Abs(_imuNewMagSample[sensor, 0] * 0.15)) + (Math.Abs(_imuNewMagSample[sensor, 1] * 0.15)) + (Math.Abs(_imuNewMagSample[sensor, 2] * 0.15))) < 4912.0d)
                                                            {
                                                                _imuCurrMagSample[sensor, 0] = _imuNewMagSample[sensor, 1];
                                                                _imuCurrMagSample[sensor, 1] = _imuNewMagSample[sensor, 0];
                                                                _imuCurrMagSample[sensor, 2] = (short)(-(_imuNewMagSample[sensor, 2]));
                                                            }
                                                        }
                                                        for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                            _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                        _consecutiveImuMixedMagValidDataCounter[sensor] = 0;
                                                    }
                                                    else
                                                    {
                                                        if (_magInterpolationInImuMixedAcq)
                                                        {
                                                            for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                _magnetometerSamples[sensor, i2, _samplesNumber] = 100000.0f;
                                                        }
                                                        else
                                                        {
                                                            for (int i2 = 0; i2 < MagnetometerDim; i2++)
                                                                _magnetometerSamples[sensor, i2, _samplesNumber] = (float)(_imuCurrMagSample[sensor, i2] * 0.15);
                                                        }
                                                    }

                                                    // The same half tags as at position 7 apply. 512
                                                    // carries the quaternion in words 8 to 13 and the W
                                                    // high half in word 15. 256 carries acc and gyro in
                                                    // words 8 to 13 and the W low half.
                                                    short switchVal3 = (short)(_imuMixedData_14[sensor] & 768);
                                                    switch (switchVal3)
                                                    {
                                                        case 512:
                                                            _imuNewSample1[sensor, 0] = (_imuMixedData_8[sensor] << 16) | (ushort)_imuMixedData_9[sensor];
                                                            _imuNewSample1[sensor, 1] = (_imuMixedData_10[sensor] << 16) | (ushort)_imuMixedData_11[sensor];
                                                            _imuNewSample1[sensor, 2] = (_imuMixedData_12[sensor] << 16) | (ushort)_imuMixedData_13[sensor];
                                                            _imuNewSample1[sensor, 3] = (_imuMixedData_15[sensor] << 16);
                                                            for (int i2 = 0; i2 < AccelerometerGyroscopeDim; i2++)
                                                            {
                                                                _accelerometerSamples[sensor, i2, _samplesNumber] = 100000.0f;
                                                                _gyroscopeSamples[sensor, i2, _samplesNumber] = 100000.0f;
                                                            }
                                                            break;
                                                        case 256:
                                                            if (_consecutiveIMUValidDataCounterR0[sensor] >= 14)
                                                            {
                                                                // W is completed with the low half from word 15, and
                                                                // the quaternion is committed together with acc and
                                                                // gyro.
                                                                _imuNewSample1[sensor, 3] = _imuNewSample1[sensor, 3] | (ushort)_imuMixedData_15[sensor];
                                                                for (int i2 = 0; i2 < QuaternionDim; i2++)
                                                                    _imuCurrSample[sensor, i2] = _imuNewSample1[sensor, i2];



                                                                // These are the same per-axis filters as at position
                                                                // 7, so both halves of each group feed one filter
                                                                // state in order.
                                                                _imuCurrAccSample[sensor, 0] = AccXInversionPatch(_imuMixedData_8[sensor], sensor);
                                                                _imuCurrAccSample[sensor, 1] = AccYInversionPatch(_imuMixedData_9[sensor], sensor);
                                                                _imuCurrAccSample[sensor, 2] = AccZInversionPatch(_imuMixedData_10[sensor], sensor);
                                                                _imuCurrGyroSample[sensor, 0] = GyroXInversionPatch(_imuMixedData_11[sensor], sensor);
                                                                _imuCurrGyroSample[sensor, 1] = GyroYInversionPatch(_imuMixedData_12[sensor], sensor);
                                                                _imuCurrGyroSample[sensor, 2] = GyroZInversionPatch(_imuMixedData_13[sensor], sensor);

                                                                for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                                {
                                                                    _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                                    _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                                {
                                                                    _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                                    _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                                }

                                                            }

                                                            break;
                                                        default:

                                                            for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                            {
                                                                _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                                _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                            }
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    // Frames were lost, so the byte sequence restarts
                                                    // and the committed values are repeated.
                                                    _consecutiveImuMixedMagValidDataCounter[sensor] = 0;
                                                    for (int t = 0; t < AccelerometerGyroscopeDim; t++)
                                                    {
                                                        _accelerometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrAccSample[sensor, t] * _imuAccelerometerADCunitToG[sensor]);
                                                        _gyroscopeSamples[sensor, t, _samplesNumber] = (float)(_imuCurrGyroSample[sensor, t] * _imuGyroscopeADCunitToDPS[sensor]);
                                                        _magnetometerSamples[sensor, t, _samplesNumber] = (float)(_imuCurrMagSample[sensor, t] * 0.15);
                                                    }
                                                }

                                                // This is the quaternion output at position 0 in
                                                // mixed mode, computed after this step's possible
                                                // commit.
                                                float x = (float)(_imuCurrSample[sensor, 0] * (1.0 / 1073741824.0));
                                                float y = (float)(_imuCurrSample[sensor, 1] * (1.0 / 1073741824.0));
                                                float z = (float)(_imuCurrSample[sensor, 2] * (1.0 / 1073741824.0));
                                                float w = (float)(_imuCurrSample[sensor, 3] * (1.0 / 1073741824.0));

                                                if (!(x == 0.0f && y == 0.0f && z == 0.0f && w == 0.0f))
                                                {
                                                    float norm = (float)Math.Sqrt((double)(x * x + y * y + z * z + w * w));

                                                    _imuSampleCheck[sensor, 0] = x / norm;
                                                    _imuSampleCheck[sensor, 1] = y / norm;
                                                    _imuSampleCheck[sensor, 2] = z / norm;
                                                    _imuSampleCheck[sensor, 3] = w / norm;
                                                }

                                                for (int i2 = 0; i2 < QuaternionDim; i2++)
                                                    _imuSamples[sensor, i2, _samplesNumber] = _imuSampleCheck[sensor, i2];
                                            }
                                        }
                                    }
                                }
                                // Incremented for every decoded frame. It returns to 0 only when
                                // the IMU sync bit toggles.
                                _imuDataPacketIndex++;

                                // It must stay below the scan count set in callStart, whose extra
                                // slot takes the frame pending from the previous transfer.
                                _samplesNumber++;
                            }

                            // Setting the counter to 1 here counts the header itself. _packetIndex
                            // is moved to this header so that the next decode starts from it.
                            _packetLengthCounter = 1;
                            // The header position becomes the start of the next frame, and the
                            // length count restarts from it.
                            _packetIndex = _monintoringBufferIndex;
                        }
                        else
                        {
                            // Non-zero words extend the current frame, which decodes only when the
                            // count is exactly 89 at the next header.
                            _packetLengthCounter++;
                        }

                        // The scan index advances and wraps like the writer.
                        _monintoringBufferIndex++;
                        if (_monintoringBufferIndex == _circularBufferSize)
                            _monintoringBufferIndex = 0;

                        k++;
                    }
                    // Without a stop in this batch, the trigger time runs to the end of the batch.
                    // Example: a start at scan 10 of 35 at a period of 1/2000 s adds 25 * 0.0005 =
                    // 0.0125 s. The counter is updated only here, so all sync samples in a batch
                    // use the value from the batch start.
                    if (!isStopTriggerEventDetected)
                    {
                        // When a start and a stop fall in one batch, the advance is their scan
                        // difference times the scan period.
                        stopTriggerRelCounter = _samplesNumber;
                    }

                    if (_timeFromStartTriggerCounterEnabled)
                    {
                        // A batch without a start edge uses start index 0, so while enabled it
                        // adds its full length.
                        _timeFromStartTriggerCounter += ((stopTriggerRelCounter - startTriggerRelCounter) * _scanRatePeriod);
                    }



                    // The rate window is checked once per transfer.
                    _time2 = DateTime.Now;
                    _elapsedTime = _time2 - _time1;

                    // The rate is measured over windows of at least 2 s, in bytes per millisecond,
                    // to match the units of the threshold computed in Start.
                    if (_elapsedTime.TotalMilliseconds >= 2000)
                    {
                        // Example: 712000 bytes over 2000 ms gives 356, which passes a threshold
                        // of 339.
                        _dataTransferRate = (int)(_transferredBytes / _elapsedTime.TotalMilliseconds);
                        _usbLowPerformance = _dataTransferRate < _datatransferRateThreshold;
                        // The next window starts here.
                        _time1 = _time2;
                        _transferredBytes = 0;
                    }

                    // This runs once per transfer, after all frames, so the states come from the
                    // last frame only.
                    for (int ix = 0; ix < MaxNumberOfSensors; ix++)
                    {
                        // Loss and receive counts are kept per scan and reported per 14 scans.
                        _sensorRFLostPackets[ix] = _sensorRFLostSamples[ix] / 14;
                        _sensorRFReceivedPackets[ix] = _sensorRFReceivedSamples[ix] / 14;
                        // Only the state from the last frame of the batch is reported. The 4-level
                        // value is widened and then flagged as received.
                        _sensorStates[ix] = BatteryLevelHelper.ConvertFrom4To16Levels(_sensorStates[ix]);
                        _sensorStates[ix] = (short)(_sensorStates[ix] | PConstant.BIT_MASK_SENSOR_DATA_RECEIVED_OR_SET);
                    }

                    if ((_imuAcqType == ImuAcqPType.Fused9xData_142Hz) || (_imuAcqType == ImuAcqPType.Fused6xData_284Hz) || (_imuAcqType == ImuAcqPType.Fused9xData_71Hz) || (_imuAcqType == ImuAcqPType.Fused6xData_142Hz))
                        for (int ix = 0; ix < MaxNumberOfSensors; ix++)
                        {
                            if (_sensorType[ix] == SensorMode.INERTIAL_SENSOR)
                            {
                                // In quaternion modes, bits 0 to 4 of IMU sensor states are
                                // cleared.
                                _sensorStates[ix] = (short)(_sensorStates[ix] & 0xfff0);
                                _sensorStates[ix] = (short)(_sensorStates[ix] & 0xffef);
                            }
                        }
                    // The foot-switch states get the same widening and received flag.
                    _footSwSensorStates[0] = BatteryLevelHelper.ConvertFrom4To16Levels(_footSwSensorStates[0]);
                    _footSwSensorStates[1] = BatteryLevelHelper.ConvertFrom4To16Levels(_footSwSensorStates[1]);
                    _footSwSensorStates[0] = (short)(_footSwSensorStates[0] | PConstant.BIT_MASK_SENSOR_DATA_RECEIVED_OR_SET);
                    _footSwSensorStates[1] = (short)(_footSwSensorStates[1] | PConstant.BIT_MASK_SENSOR_DATA_RECEIVED_OR_SET);

                    // An event is raised for any batch with scans, and also for an empty batch
                    // that carries a trigger edge, so edges are never dropped.
                    if (DataAvailable != null && TransferInProgress && (_samplesNumber > 0 || isStartTriggerEventDetected || isStopTriggerEventDetected))
                    {

                        // The arrays are passed by reference, not copied. The insole and analog
                        // fields are null or zero.
                        var eventArgs = new DataAvailableEventArgs()
                        {
                            ScanNumber = _samplesNumber,
                            EmgSamples = _emgSamples,
                            ImuSamples = _imuSamples,
                            FootSwSamples = _footSwSamples,
                            FootSwRawSamples = _footSwRawSamples,
                            AccelerometerSamples = _accelerometerSamples,
                            GyroscopeSamples = _gyroscopeSamples,
                            MagnetometerSamples = _magnetometerSamples,
                            SyncSamples = _syncSamples,
                            SensorStates = _sensorStates,
                            FootSwSensorStates = _footSwSensorStates,
                            StartTriggerDetected = isStartTriggerEventDetected,
                            StopTriggerDetected = isStopTriggerEventDetected,
                            StartTriggerScan = startTriggerRelCounter,
                            StopTriggerScan = stopTriggerRelCounter,
                            StartInsoleTriggerDetected = false,
                            StopInsoleTriggerDetected = false,
                            StartInsoleTriggerScan = 0,
                            StopInsoleTriggerScan = 0,
                            StartInsoleImuTriggerDetected = false,
                            StopInsoleImuTriggerDetected = false,
                            StartInsoleImuTriggerScan = 0,
                            StopInsoleImuTriggerScan = 0,
                            StartAnalogTriggerDetected = false,
                            StopAnalogTriggerDetected = false,
                            StartAnalogTriggerScan = 0,
                            StopAnalogTriggerScan = 0,
                            DataTransferRate = _dataTransferRate,
                            UsbLowPerformance = _usbLowPerformance,
                            UsbLostPackets = _USBlostPackets,
                            Reserved_A = _reserved_A,
                            Reserved_B = null,
                            RemoteControlEvents = _remoteControlEvents,
                            RemoteControlState = _remoteControlState,
                            InsoleScanNumber = 0,
                            InsoleImuScanNumber = 0,
                            InsoleSamples = null,
                            InsoleImuSamples = null,
                            InsoleAccelerometerSamples = null,
                            InsoleGyroscopeSamples = null,
                            InsoleStates = _insoleStates,
                            AnalogScanNumber = 0,
                            AnalogSamples = null,
                            AnalogStates = null
                        };


                        // Except in memory reading, the first batch after Start is discarded.
                        if (IsMemoryReading || !_isFirstDataAvailableEvent)
                        {
                            // The raw and mixed IMU modes count as having IMU data, and the fused
                            // modes do not.
                            bool hasImu = _imuAcqType == ImuAcqPType.RawAccGyroMagData_284Hz || _imuAcqType == ImuAcqPType.Mixed6xData_142Hz;
                            // Live data, both acc/gyro IMU modes, and memory reading with an IMU
                            // in slot 0 go through PDataProcessing. A null result raises no event.
                            if (!_isMemoryReading || hasImu || (_isMemoryReading && (_sensorType[0] == SensorMode.INERTIAL_SENSOR)))
                            {
                                // The processor receives the event arguments and returns the ones
                                // to raise. A null return drops the event.
                                DataAvailableEventArgs eventArgsRet = _dataProcessing.ProcessData(eventArgs, hasImu, _isMemoryReading);
                                if (eventArgsRet != null)
                                    DataAvailable(this, eventArgsRet);
                            }
                            else
                            {
                                // These arguments reference the decoder's own arrays, which the
                                // next batch overwrites.
                                DataAvailable(this, eventArgs);
                            }

                        }

                        // It is cleared after the first batch that passes the check above, whether
                        // its event was raised or dropped.
                        _isFirstDataAvailableEvent = false;

                    }

                    // The 2 ms pause is enabled only for the 20 period. The shorter periods keep
                    // deeper queues and no pause.
                    if (_executeSleep)
                        Thread.Sleep(2);
                }

                // The slot is queued again even if the finish failed, so the queue depth stays
                // constant. Slots are used round-robin in the same order they were first queued.
                BytesXferred = _dataEndPointBufferSize;
                // No new read is queued once the flag is clear, so the loop ends with the
                // remaining queue draining.
                if (TransferInProgress)
                {
                    _device.DataEndPoint.BeginDataXfer(ref commandsBuffer[i], ref XferBuffer[i], ref BytesXferred, ref oLaps[i]);
                    // This is round-robin: the slot just queued goes to the back, and the next
                    // slot waited on is the oldest.
                    i++;
                    if (i == _endPointBufferQueueLen)
                    {
                        i = 0;
                    }
                }

            }

        }

        #region gyro_inversion_patch
        /// <summary>
        /// Inversion filter: a jump from at least 16768 straight to at most -16768 latches, and the
        /// last accepted value is repeated until a value above -16768 arrives. Example: 20000 then
        /// -20000 keeps returning 20000 until, say, -16000 arrives, which is returned and
        /// unlatches. Only this top-to-bottom jump is caught. The state is per sensor, so calls
        /// must come in sample order.
        /// </summary>
        private short GyroXInversionPatch(short currValue, int sensor)
        {
            // When not latched, a jump from at least 16768 to at most -16768 latches the filter,
            // and any other input is accepted as the output.
            if (_gyroXInversionPatchStatus[sensor] == 0)
            {
                if (_gyroXInversionPatchPrevVal[sensor] >= _gyroInversionPatchTopThreshold && currValue <= _gyroInversionPatchDownThreshold)
                    _gyroXInversionPatchStatus[sensor] = 1;
                else
                    _gyroXInversionPatchVal[sensor] = currValue;
            }

            // This also runs on the call that latched, where the input is at most -16768 and so
            // keeps the latch. A later input above -16768 releases it and is accepted.
            if (_gyroXInversionPatchStatus[sensor] == 1)
            {
                if (currValue > _gyroInversionPatchDownThreshold)
                {
                    _gyroXInversionPatchStatus[sensor] = 0;
                    _gyroXInversionPatchVal[sensor] = currValue;
                }
            }

            // It is updated on every call, so while latched the jump check compares against the
            // rejected input.
            _gyroXInversionPatchPrevVal[sensor] = currValue;

            return _gyroXInversionPatchVal[sensor];
        }


        /// <summary>
        /// This is the same latch as the X filter, using the Y state arrays.
        /// </summary>
        private short GyroYInversionPatch(short currValue, int sensor)
        {
            if (_gyroYInversionPatchStatus[sensor] == 0)
            {
                if (_gyroYInversionPatchPrevVal[sensor] >= _gyroInversionPatchTopThreshold && currValue <= _gyroInversionPatchDownThreshold)
                    _gyroYInversionPatchStatus[sensor] = 1;
                else
                    _gyroYInversionPatchVal[sensor] = currValue;
            }

            if (_gyroYInversionPatchStatus[sensor] == 1)
            {
                if (currValue > _gyroInversionPatchDownThreshold)
                {
                    _gyroYInversionPatchStatus[sensor] = 0;
                    _gyroYInversionPatchVal[sensor] = currValue;
                }
            }

            _gyroYInversionPatchPrevVal[sensor] = currValue;

            return _gyroYInversionPatchVal[sensor];
        }

        /// <summary>
        /// This is the same latch as the X filter, using the Z state arrays.
        /// </summary>
        private short GyroZInversionPatch(short currValue, int sensor)
        {
            if (_gyroZInversionPatchStatus[sensor] == 0)
            {
                if (_gyroZInversionPatchPrevVal[sensor] >= _gyroInversionPatchTopThreshold && currValue <= _gyroInversionPatchDownThreshold)
                    _gyroZInversionPatchStatus[sensor] = 1;
                else
                    _gyroZInversionPatchVal[sensor] = currValue;
            }

            if (_gyroZInversionPatchStatus[sensor] == 1)
            {
                if (currValue > _gyroInversionPatchDownThreshold)
                {
                    _gyroZInversionPatchStatus[sensor] = 0;
                    _gyroZInversionPatchVal[sensor] = currValue;
                }
            }

            _gyroZInversionPatchPrevVal[sensor] = currValue;

            return _gyroZInversionPatchVal[sensor];
        }

        #endregion gyro_inversion_patch


        #region acc_inversion_patch
        /// <summary>
        /// Same filter as the gyro one, with its own per-sensor state for acceleration.
        /// </summary>
        private short AccXInversionPatch(short currValue, int sensor)
        {
            // This is the same latch as the gyro X filter, using the acc X arrays and the acc
            // thresholds.
            if (_accXInversionPatchStatus[sensor] == 0)
            {
                if (_accXInversionPatchPrevVal[sensor] >= _accInversionPatchTopThreshold && currValue <= _accInversionPatchDownThreshold)
                    _accXInversionPatchStatus[sensor] = 1;
                else
                    _accXInversionPatchVal[sensor] = currValue;
            }

            if (_accXInversionPatchStatus[sensor] == 1)
            {
                if (currValue > _accInversionPatchDownThreshold)
                {
                    _accXInversionPatchStatus[sensor] = 0;
                    _accXInversionPatchVal[sensor] = currValue;
                }
            }

            _accXInversionPatchPrevVal[sensor] = currValue;

            return _accXInversionPatchVal[sensor];
        }


        /// <summary>
        /// This is the same latch, using the acc Y arrays.
        /// </summary>
        private short AccYInversionPatch(short currValue, int sensor)
        {
            if (_accYInversionPatchStatus[sensor] == 0)
            {
                if (_accYInversionPatchPrevVal[sensor] >= _accInversionPatchTopThreshold && currValue <= _accInversionPatchDownThreshold)
                    _accYInversionPatchStatus[sensor] = 1;
                else
                    _accYInversionPatchVal[sensor] = currValue;
            }

            if (_accYInversionPatchStatus[sensor] == 1)
            {
                if (currValue > _accInversionPatchDownThreshold)
                {
                    _accYInversionPatchStatus[sensor] = 0;
                    _accYInversionPatchVal[sensor] = currValue;
                }
            }

            _accYInversionPatchPrevVal[sensor] = currValue;

            return _accYInversionPatchVal[sensor];
        }

        /// <summary>
        /// This is the same latch, using the acc Z arrays.
        /// </summary>
        private short AccZInversionPatch(short currValue, int sensor)
        {
            if (_accZInversionPatchStatus[sensor] == 0)
            {
                if (_accZInversionPatchPrevVal[sensor] >= _accInversionPatchTopThreshold && currValue <= _accInversionPatchDownThreshold)
                    _accZInversionPatchStatus[sensor] = 1;
                else
                    _accZInversionPatchVal[sensor] = currValue;
            }

            if (_accZInversionPatchStatus[sensor] == 1)
            {
                if (currValue > _accInversionPatchDownThreshold)
                {
                    _accZInversionPatchStatus[sensor] = 0;
                    _accZInversionPatchVal[sensor] = currValue;
                }
            }

            _accZInversionPatchPrevVal[sensor] = currValue;

            return _accZInversionPatchVal[sensor];
        }

        #endregion acc_inversion_patch

        /// <summary>
        /// The value is queued for a later frame. The absolute/relative choice is global and
        /// applies to every value already queued.
        /// </summary>
        internal void SyncDataWrite(double data, bool absoluteValue)
        {
            // The transfer thread reads the FIFO, one value per decoded frame.
            _syncChannelDataFifo.WriteData(data);
            // The flag is read when each frame takes its value, so it also applies to values
            // already queued.
            _absoluteSyncValue = absoluteValue;
        }

        /// <summary>
        /// The flag is cleared first so the read loop stops before the endpoint is torn down.
        /// </summary>
        internal void Stop()
        {
            // The flag is cleared first, so the loop stops queueing new reads before callStop
            // aborts the endpoint.
            TransferInProgress = false;
            callStop();
        }

        /// <summary>
        /// Tears down acquisition for both Stop and Dispose. Any exception is swallowed, and when
        /// one occurs the state is not set to Idle.
        /// </summary>
        private void callStop()
        {
            try
            {
                // The FIFO reset (stop) is sent only while the device is not Idle. Aborting the endpoint
                // completes any pending waits.
                if (_device.State != DeviceState.Idle)
                {
                    // Aborting the endpoint ends any pending read, so the thread's current wait
                    // returns.
                    _device.DataEndPoint.Abort();
                    _device.DataEndPoint.Reset();

                    byte[] cmd = null;

                    // This command is sent after the endpoint reset, once the reader no longer
                    // queues reads.
                    _device.SendCommand(PCommand.CMD_EXT_FIFO_RESET_EN, ref cmd);
                }

                // The thread is aborted and joined so it cannot touch the buffers after Stop
                // returns. Any exception here is swallowed, and the state still ends as Idle when
                // no exception occurs.
                if (tListen != null)
                {
                    if (tListen.IsAlive)
                    {
                        // Thread.Abort raises ThreadAbortException in the reader, and Join waits
                        // until the thread ends. After that, the buffers and arrays are no longer
                        // used by it.
                        tListen.Abort();
                        tListen.Join();
                        tListen = null;
                    }
                }

                // Idle allows the next Start.
                State = PDataTransferState.Idle;
            }
            catch
            {

            }
        }
        #endregion Internal methods

        #region Internal events

        internal event EventHandler<DataAvailableEventArgs> DataAvailable;

        #endregion Internal events

        #region Private properties

        /// <summary>
        /// Each flag shared with the transfer thread has its own lock, so reads in the decode loop
        /// see values set by callers.
        /// </summary>
        private bool TransferInProgress
        {
            // XferData reads it several times per frame, so each read takes the lock.
            get
            {
                bool isTransferInProgress;
                lock (_isTransferInProgresLocker)
                {
                    isTransferInProgress = _isTransferInProgress;
                }
                return isTransferInProgress;
            }
            set
            {
                lock (_isTransferInProgresLocker)
                {
                    _isTransferInProgress = value;
                }
            }
        }

        /// <summary>
        /// It is lock-guarded because Start, callStart, the thread's catch and callStop all set it
        /// from different threads.
        /// </summary>
        internal PDataTransferState State
        {
            get
            {
                PDataTransferState currentState;
                lock (_stateLocker)
                {
                    currentState = _state;
                }
                return currentState;
            }
            set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }

        /// <summary>
        /// The trigger logic reads it every frame, and Start sets it before the thread starts.
        /// </summary>
        internal bool IsExternalTriggerEnabled
        {
            get
            {
                bool isExternalTriggerEnabled;
                lock (_externalTriggerEnabledLocker)
                {
                    isExternalTriggerEnabled = _isExternalTriggerEnabled;
                }
                return isExternalTriggerEnabled;
            }
            set
            {
                lock (_externalTriggerEnabledLocker)
                {
                    _isExternalTriggerEnabled = value;
                }
            }
        }

        internal int ExternalTriggerActiveLevel
        {
            get
            {
                int externalTriggerActiveLevel;
                lock (_triggerActiveLevelLocker)
                {
                    externalTriggerActiveLevel = _externalTriggerActiveLevel;
                }
                return externalTriggerActiveLevel;
            }
            set
            {
                lock (_triggerActiveLevelLocker)
                {
                    _externalTriggerActiveLevel = value;
                }
            }
        }

        internal bool IsExternalTriggerStopDisabled
        {
            get
            {
                bool isExternalTriggerStopDisabled;
                lock (_externalTriggerStopDisabledLocker)
                {
                    isExternalTriggerStopDisabled = _isExternalTriggerStopDisabled;
                }
                return isExternalTriggerStopDisabled;
            }
            set
            {
                lock (_externalTriggerStopDisabledLocker)
                {
                    _isExternalTriggerStopDisabled = value;
                }
            }
        }

        /// <summary>
        /// The decoder and the trigger logic read it every frame.
        /// </summary>
        private bool IsMemoryReading
        {
            get
            {
                bool isMemoryReading;
                lock (_isMemoryReadingLocker)
                {
                    isMemoryReading = _isMemoryReading;
                }
                return isMemoryReading;
            }
            set
            {
                lock (_isMemoryReadingLocker)
                {
                    _isMemoryReading = value;
                }
            }
        }

        #endregion Private properties

        #region Dispose pattern

        /// <summary>
        /// The finalizer path only clears the transfer flag.
        /// </summary>
        ~PDataTransfer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Dispose(true) stops the device. Suppressing finalization afterwards keeps the
            // finalizer from running again.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path only clears the transfer flag, without touching the device. Only
        /// Dispose stops the device and marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Once disposed, repeated calls do nothing. A finalizer call does not set the flag.
            if (!_disposed)
            {
                TransferInProgress = false;
                if (disposing)
                {
                    // The device is stopped before the object is marked disposed.
                    callStop();
                    _disposed = true;
                }
            }
        }

        #endregion Dispose pattern
    }
}
