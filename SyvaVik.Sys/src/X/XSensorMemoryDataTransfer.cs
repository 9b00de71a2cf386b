/*
 * Downloads one recorded trial from a device's sensor memory and turns its packets into
 * MemoryDataAvailable events. Start fixes the trial settings and calls callStart, which resets
 * every buffer and counter and starts a listener thread. That thread queues 128 pinned reads
 * through the LockNLoad recursion, and callStart sends the trial id only after XferData reports
 * that the queue is full. XferData appends each completed read to a word ring, finds packets by
 * the distance between markers, reads each header and hands the payload to one of three decoders,
 * which all overwrite the same shared sample arrays. Stop and Dispose clear TransferInProgress and
 * then abort the thread.
 */
using System;
using System.Linq;
using System.Threading;
using SyvaVik.Common;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.X.Definitions;
using CyUSB;
using SyvaVik.Common.Helpers;
using SyvaVik.Sys.X.Helpers;

namespace SyvaVik.Sys.X
{
    /// <summary>
    /// Reads a trial back from sensor memory over the CyUSB data endpoint. A background thread
    /// keeps 128 reads queued and copies each completed read into a ring of 16-bit words. It finds
    /// packets by a three-word start marker and decodes the 640-word payload by sensor and rate. It
    /// then raises MemoryDataAvailable on that same thread. Only one transfer runs at a time: Start
    /// is refused unless State is Idle, and Stop or Dispose return it to Idle.
    /// </summary>
    internal class XSensorMemoryDataTransfer : IDisposable
    {

        /// <summary>
        /// Lock object used only by the TransferInProgress property. The receive loop on the
        /// listener thread reads the flag through it once per scanned word, while Start, Stop,
        /// Dispose and the thread's own catch block write it. Each access is a short lock around
        /// one bool, so a writer on another thread never waits long behind the reader.
        /// </summary>
        private readonly object _isTransferInProgresLocker = new object();
        /// <summary>
        /// The device whose data endpoint carries every read and whose command channel starts the
        /// download. callStart reads the endpoint's MaxPktSize and, through LockNLoad, its
        /// OverlapSignalAllocSize anew on each start, so every buffer size follows the endpoint in
        /// use. callStop checks the device's State before it touches the endpoint at all.
        /// </summary>
        private readonly XDevice _device;
        /// <summary>
        /// Created anew by callStart with a 640-slot size, so nothing it holds carries from one
        /// trial into the next. Only packets whose layout sets _dataInterpolationEnabled pass
        /// through it. For those layouts, listeners receive what ProcessData and ProcessLastData
        /// return, not the args built in the receive loop.
        /// </summary>
        private XMemoryDataProcessing _memoryDataProcessing;
        /// <summary>
        /// Bytes per read request: 32 endpoint packets.
        /// </summary>
        private int _dataEndPointBufferSize;
        /// <summary>
        /// Ring of 16-bit words built from the endpoint bytes. It is sized to 20 complete reads
        /// (MaxPktSize * 320 words, against MaxPktSize * 16 words per read), so a 652-word packet
        /// stays whole until its decode.
        /// </summary>
        private ushort[] _circularBuffer;
        /// <summary>
        /// Length of _circularBuffer in words. _circularBufferIndex, _monintoringBufferIndex and
        /// _packetIndex each wrap to 0 when they reach this value, so all three must be compared
        /// against this same number. Changing the ring size means changing only this value and the
        /// allocation in callStart.
        /// </summary>
        private int _circularBufferSize;
        /// <summary>
        /// The next ring slot the receive loop writes.
        /// </summary>
        private long _circularBufferIndex;
        /// <summary>
        /// The next ring slot the marker scan reads. It trails _circularBufferIndex, and the gap
        /// between them is _newSamples.
        /// </summary>
        private long _monintoringBufferIndex;
        /// <summary>
        /// One packet payload copied out of the ring: 640 words, read as 20 subpackets of 32 words
        /// or 32 subpackets of 20, depending on layout.
        /// </summary>
        private ushort[] _sensorPacketBuffer;
        /// <summary>
        /// EMG values per output slot, in the unit of EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT, after the
        /// 32768 offset is removed. The 32-subpacket raw EMG layout fills up to 640 slots and the
        /// 20-subpacket layouts fill up to 400. Slots beyond what a packet writes keep whatever an
        /// earlier packet left there.
        /// </summary>
        private float[] _emgSamples;
        /// <summary>
        /// One flag word per output slot; bit n is set when event bit n was reported in that slot.
        /// </summary>
        private ushort[] _remoteControlEvents;
        /// <summary>
        /// Allocated as [2, 640] in callStart and handed to listeners as FootSwSamples in every
        /// event that the receive loop builds.
        /// </summary>
        private float[,] _footSwSamples;
        /// <summary>
        /// Allocated as [2, 4, 640] in callStart and handed to listeners as FootSwRawSamples in
        /// every event that the receive loop builds.
        /// </summary>
        private float[,,] _footSwRawSamples;
        /// <summary>
        /// Accelerometer values in g, indexed [axis, slot]. Depending on layout and rate, the
        /// decoders write real readings at some slots and the 100000 placeholder at the slots
        /// between them. The scale comes from the range code in each packet's header, so two
        /// packets of one trial can use different factors.
        /// </summary>
        private float[,] _accelerometerSamples;
        /// <summary>
        /// Gyroscope values, indexed [axis, slot] and scaled by the per-packet factor derived from
        /// the gyroscope range. In every layout that writes them, they share slot positions and
        /// placeholders with _accelerometerSamples, because each reading writes both arrays at the
        /// same index.
        /// </summary>
        private float[,] _gyroscopeSamples;
        /// <summary>
        /// Magnetometer values, indexed [axis, slot], at 0.15 per count from the 32768 mid-point.
        /// Their slot pattern is laid out separately from the accelerometer's, so in one subpacket
        /// the two arrays can have readings at different slots, for example 10 apart for the
        /// magnetometer against 5 apart for the accelerometer.
        /// </summary>
        private float[,] _magnetometerSamples;

        /// <summary>
        /// Unit quaternions per output slot, indexed [component, slot]. One decoded quaternion is
        /// often repeated over several slots, for example all 20 slots of a subpacket in the
        /// EMG-plus-quaternion layout at 1000 Hz. This array never receives placeholders.
        /// </summary>
        private float[,] _imuSamples;

        /// <summary>
        /// [64, 20]
        /// </summary>
        private float[,] _insoleSamples; 
        /// <summary>
        /// Insole quaternions indexed [component, IMU scan]. Only the insole modes that carry
        /// quaternions write them, at the running _insoleImuSampleNumber, and they use the same
        /// component order as _imuSamples.
        /// </summary>
        private float[,] _insoleImuSamples;
        /// <summary>
        /// Insole accelerometer values indexed [axis, IMU scan]. The two insole modes with raw
        /// motion readings write them, and InsoleImuScanNumber in the event tells how many scans of
        /// this packet are valid.
        /// </summary>
        private float[,] _insoleAccelerometerSamples;
        /// <summary>
        /// Insole gyroscope values, indexed like _insoleAccelerometerSamples and written in the
        /// same statements at the same scan index, so the two arrays always line up scan by scan.
        /// </summary>
        private float[,] _insoleGyroscopeSamples;
        /// <summary>
        /// Allocated as [3, 100] by callStart, the same shape as the other insole IMU arrays.
        /// </summary>
        private float[,] _insoleMagnetometerSamples;
        /// <summary>
        /// The last normalised quaternion, repeated when a decoded quaternion is all zero. It is
        /// reallocated as zeros on each start.
        /// </summary>
        private float[] _imuSampleCheck;
        /// <summary>
        /// Ring position of the third word of the last detected start marker; the header fields are
        /// read forward from it.
        /// </summary>
        private long _packetIndex;
        /// <summary>
        /// Words appended by the latest read, which is the scan length for this round.
        /// </summary>
        private long _newSamples;
        /// <summary>
        /// Words seen since the last detected marker, counting that marker's third word as 1. When
        /// the next marker is found, this equals the marker-to-marker distance.
        /// </summary>
        private long _packetLengthCounter;
        /// <summary>
        /// The packet counter value expected next.
        /// </summary>
        private int _dataPacketCounterRef;
        /// <summary>
        /// Running total since start; it never decreases.
        /// </summary>
        private int _lostDataPackets;
        /// <summary>
        /// Backing field of State. Every read and write goes through _stateLocker, so a caller
        /// polling State from another thread sees either Idle or Transfering and nothing in
        /// between.
        /// </summary>
        private XDataTransferState _state;
        /// <summary>
        /// Lock object used only by the State property.
        /// </summary>
        private readonly object _stateLocker = new object();
        /// <summary>
        /// Backing field of TransferInProgress. While it is true, XferData keeps waiting, scanning
        /// and requeuing. Once it is false, the scan loop breaks at its next word, no slot is
        /// queued again, and the outer loop ends after the current read.
        /// </summary>
        private bool _isTransferInProgress;
        /// <summary>
        /// Listener thread of the current transfer. callStart replaces it on each start, and
        /// callStop aborts and joins it while it is alive and then sets it to null.
        /// </summary>
        private Thread tListen;
        /// <summary>
        /// Lock object used only by the IstListenInProgress property.
        /// </summary>
        private readonly object _istListenInProgressLocker = new object();
        /// <summary>
        /// Backing field of IstListenInProgress. It is marked volatile and is also read and written
        /// only under _istListenInProgressLocker.
        /// </summary>
        private volatile bool _istListenInProgress;
        /// <summary>
        /// Set by Dispose(true) so that a second Dispose does nothing. Stop leaves it unchanged, so
        /// an instance that was only stopped can be started again.
        /// </summary>
        private bool _disposed;


        #region Temporary Variables

        /// <summary>
        /// Number of reads kept queued on the endpoint at once.
        /// </summary>
        int _endPointBufferQueueLen; // By default
        /// <summary>
        /// Controls the 2 ms pause after each processed read in XferData. The constructor sets it
        /// true, and every callStart sets it true again.
        /// </summary>
        private bool _executeSleep;
        /// <summary>
        /// Trial to download, as passed to Start. Only its low 16 bits reach the device in the
        /// start command. The id reported in each event is read from that packet's header instead,
        /// so the two are never compared here.
        /// </summary>
        int _trialId;
        
        /// <summary>
        /// Sliding window over the last three scanned words, used for marker matching.
        /// </summary>
        ushort[] _dataPacketStartSeqBuff;
        /// <summary>
        /// Counts up to 3 while the window fills.
        /// </summary>
        int _dataPacketStartSeqIndex;
        /// <summary>
        /// Number of markers matched since the last start. It counts every match, whether or not
        /// the packet before it was decoded, and callStart resets it to 0.
        /// </summary>
        int _startSequenceCounter;

        /// <summary>
        /// Rate passed to Start. It selects the event filter delay, the scaling of the trigger
        /// delay, how many output slots each subpacket fills in every decoder, and the word stride
        /// in the remote control decoder. A mismatch between this rate and the recorded data
        /// therefore changes slot layout, not just labels.
        /// </summary>
        SamplingRate _outputRate;
        /// <summary>
        /// Code placed in each event's ErrorCode. Every decoded packet first overwrites it from its
        /// own header error byte. Once _lostDataPackets is above 0, DataPacketLost replaces that
        /// value for this and every later packet of the trial.
        /// </summary>
        private DeviceError _deviceError;
        /// <summary>
        /// Payload bytes accounted so far across all packets of the transfer; this drives the
        /// percentage in each event.
        /// </summary>
        private long _dataTransferredByte;
        /// <summary>
        /// True when the current packet's layout writes 100000 placeholders. It routes that
        /// packet's event through _memoryDataProcessing instead of straight to listeners, and it is
        /// cleared again before each packet's layout is chosen.
        /// </summary>
        private bool _dataInterpolationEnabled;
        /// <summary>
        /// Passed to ProcessData and ProcessLastData with the packet's event. Each layout sets it,
        /// and it is true only where that layout also writes magnetometer slots with placeholders.
        /// </summary>
        private bool _magDataInterpolationEnabled;
        /// <summary>
        /// For each of the 6 internal event bits, the off scans left before that bit may be
        /// reported again.
        /// </summary>
        private int[] _internalEventsOFFFilterCount;
        /// <summary>
        /// Per internal bit, true while the bit is armed, meaning that its next on scan will be
        /// reported as a flag.
        /// </summary>
        private bool[] _isInternalEventsFirstTimeActivated;
        /// <summary>
        /// Per internal bit, true after a report until enough consecutive off scans re-arm it.
        /// </summary>
        private bool[] _isInternalEventsFirstTimeDeactivated;
        /// <summary>
        /// Off scans left before the external input may be reported again. The rules are the same
        /// as for the internal bits, but there is one counter instead of six.
        /// </summary>
        private int _externalEventOFFFilterCount;
        /// <summary>
        /// Bit value that counts as on for the external input. Start sets it, and
        /// RemoteControlDataPacketDecoder compares bit 6 of each scanned word with it.
        /// </summary>
        private int _externalEventActiveLevel;
        /// <summary>
        /// True while the external input is armed, meaning its next on scan will be reported.
        /// </summary>
        private bool _isExternalEventFirstTimeActivated;
        /// <summary>
        /// True after an external report, until enough off scans re-arm the input.
        /// </summary>
        private bool _isExternalEventFirstTimeDeactivated;
        /// <summary>
        /// Consecutive off scans needed before a reported event bit can be reported again; set from
        /// the output rate in Start.
        /// </summary>
        private int _eventFilterScanDelay;
        /// <summary>
        /// Sensor number of the packet being decoded, copied from the header. Values 1 to
        /// MAX_DEVICE_SENSORS_NUM select the sensor and insole decoders, and MAX_DEVICE_SENSORS_NUM
        /// + 1 selects the remote control decoder. For sensor packets it also picks the gyroscope
        /// range slot used for code 0. It keeps its value after the packet until the next decode.
        /// </summary>
        private int _sensor;
        /// <summary>
        /// Insole scans written for the current packet, reported as InsoleScanNumber.
        /// </summary>
        private int _insoleSampleNumber;
        /// <summary>
        /// IMU scans written for the current insole packet, reported as InsoleImuScanNumber. It is
        /// also the write index into the insole IMU arrays, so it must be reset before each insole
        /// packet, which the insole layouts do.
        /// </summary>
        private int _insoleImuSampleNumber;
        /// <summary>
        /// Gyroscope range for insole packets whose header gyroscope code is 0. Start sets it, and
        /// the constructor gives it a default before any start.
        /// </summary>
        GyroscopeFullScale _insoleGyroscopeFullScale;
        /// <summary>
        /// Per-sensor gyroscope ranges used when a sensor packet's gyroscope code is 0. Sensor
        /// number n reads slot n - 1.
        /// </summary>
        GyroscopeFullScale[] _sensorGyroscopeFullScale;

        #endregion
        #region Constructor

        /// <summary>
        /// Sets defaults only. No buffer is allocated, no endpoint is touched and no thread starts
        /// until Start, so every sample array stays null until the first callStart.
        /// </summary>
        internal XSensorMemoryDataTransfer(XDevice device)
        {
            // A new instance is not yet disposed, so its first Dispose(true) will run callStop.
            _disposed = false;
            // The flags are set through their locked properties even here, the same way every
            // other path sets them.
            TransferInProgress = false;
            IstListenInProgress = false;
            // Idle is the only state in which Start goes on to callStart.
            State = XDataTransferState.Idle;
            _device = device;

            // Default rate, overwritten by every Start before any decoding happens.
            _outputRate = SamplingRate.Hz_1000;
            // 21 is the delay Start uses for 1000 Hz, matching the default rate above.
            _eventFilterScanDelay = 21;
            // Placeholder id until Start stores the requested trial.
            _trialId = 0;
            // Events report this until a packet header or a lost packet changes it.
            _deviceError = DeviceError.Success;

            // Marker window. callStart resets only the fill count, so a new transfer refills slots
            // 0 to 2 before any marker test, whatever values are left here from before.
            _dataPacketStartSeqBuff = new ushort[] { 0, 0, 0 };
            _dataPacketStartSeqIndex = 0;

            // callStart sets the same depth again before the listener thread sizes its slot arrays
            // from it, so this value only matters if read before the first start.
            _endPointBufferQueueLen = 128;
            _executeSleep = true;
            // Progress counter starts at 0; callStart resets it for every transfer as well.
            _dataTransferredByte = 0;
            _insoleSampleNumber = 0;
            _insoleImuSampleNumber = 0;
            // Default insole range, replaced by each Start.
            _insoleGyroscopeFullScale = GyroscopeFullScale.dps_1000;
            // One slot per sensor number, where sensor n uses slot n - 1; Start writes only the
            // first SENSORS_NUMBER slots.
            _sensorGyroscopeFullScale = new GyroscopeFullScale[Definitions.XConstant.MAX_DEVICE_SENSORS_NUM + 1];
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Stores the trial settings and starts the download. This works only from Idle; otherwise
        /// it returns DE_ERROR_DEVICE_ALREADY_IN_USE and changes nothing. sensorGyroscopeFullScale
        /// needs at least SENSORS_NUMBER entries, or the copy below throws.
        /// externalEventActiveLevel is compared with a single bit, so only 0 or 1 can ever match.
        /// </summary>
        internal DeviceError Start(int trialId, SamplingRate outputRate, int externalEventActiveLevel, GyroscopeFullScale insoleGyroscopeFullScale, GyroscopeFullScale[] sensorGyroscopeFullScale)
        {
            // Only an Idle transfer proceeds. callStart sets Transfering, and callStop or the
            // listener thread's catch block sets it back to Idle, so a second Start during a
            // download is refused without touching the running thread.
            if (State == XDataTransferState.Idle)
            {
                // Stored first, because callStart puts _trialId into the start command payload.
                _trialId = trialId;
                // Stored before callStart, so the filter delay below and the decoders use the new
                // rate from the first packet on.
                _outputRate = outputRate;
                // Filter delay in scans for each rate: 500 Hz 41, 1000 Hz 21, 2000 Hz 11, 4000 Hz
                // 6, 400 Hz 5, 200 Hz 3. A rate not listed keeps the previous delay.
                switch (_outputRate)
                {
                    case SamplingRate.Hz_500:
                        _eventFilterScanDelay = 41;
                        break;

                    case SamplingRate.Hz_1000:
                        _eventFilterScanDelay = 21;
                        break;

                    case SamplingRate.Hz_2000:
                        _eventFilterScanDelay = 11;
                        break;

                    case SamplingRate.Hz_4000:
                        _eventFilterScanDelay = 6;
                        break;

                    case SamplingRate.Hz_400:
                        _eventFilterScanDelay = 5;
                        break;

                    case SamplingRate.Hz_200:
                        _eventFilterScanDelay = 3;
                        break;
                }
                // RemoteControlDataPacketDecoder compares bit 6 of each scanned word with this
                // value, so 1 means the input is on when the bit is set and 0 means it is on when
                // the bit is clear.
                _externalEventActiveLevel = externalEventActiveLevel;
                // Used for insole packets, request numbers 20 to 24, whose header gyroscope code
                // is 0.
                _insoleGyroscopeFullScale = insoleGyroscopeFullScale;

                // Copies the caller's ranges into slots 0 to MAX_DEVICE_SENSORS_NUM - 1. The extra
                // slot that the constructor allocated is not written here.
                for (int i = 0; i < XConstant.MAX_DEVICE_SENSORS_NUM; i++) _sensorGyroscopeFullScale[i] = sensorGyroscopeFullScale[i];
                // callStart returns Success or DataTransferThreadStartingTimeout, or throws
                // DaqDeviceException if the trial id command fails. That exception is not caught
                // here and passes through Start to its caller.
                var deviceError = callStart();
                if (deviceError != DeviceError.Success) return deviceError;
            }
            else return DeviceError.ActionNotAllowedInTheCurrentDataTransferState;
            // Reached after a successful callStart, when State already reads Transfering.
            return DeviceError.Success;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Sizes the buffers from the endpoint and resets all counters for this transfer. It then
        /// starts the listener thread and, once every read is queued, sends the start command.
        /// Returns DE_MEMORY_DATA_TRANSFER_ERROR if the listener is not ready within about 2 s.
        /// Throws DaqDeviceException if the start command fails.
        /// </summary>
        private DeviceError callStart()
        {
            // Each read asks for 32 endpoint packets. With a 512-byte MaxPktSize that is 16384
            // bytes, or 8192 words.
            _dataEndPointBufferSize = (int)(_device.DataEndPoint.MaxPktSize * 32);

            // Set again here because XferThread sizes its three slot arrays from this field as
            // soon as the new thread runs.
            _endPointBufferQueueLen = 128;
            // Ten times the read size in bytes, taken as a count of words. Example: a 512-byte
            // MaxPktSize gives 512 * 32 * 10 = 163840 words, which is 20 reads of 8192 words. That
            // is far longer than one 652-word packet, so a packet's words are still in the ring
            // when its decode runs.
            _circularBufferSize = (int)(_device.DataEndPoint.MaxPktSize * 32 * 10);
            // 640 = 32 subpackets * 20 samples, the most output slots any decoder fills from one
            // packet.
            int arrayLength = 20 * 32;
            // At most 20 insole scans per packet: one per 32-word subpacket in the 8-bit mode.
            int insoleArrayLength = 20;
            // Insole IMU slots: the accelerometer/gyroscope mode writes 5 per IMU subpacket over
            // 10 IMU subpackets, so 50 are used.
            int insoleImuArrayLength = 100;
            // Every transfer pauses 2 ms after each processed read.
            _executeSleep = true;

            // A fresh ring of zeros on each start, so no word from an earlier trial can complete a
            // marker or be read as a header field.
            _circularBuffer = new ushort[_circularBufferSize];
            // Receives the 640 payload words that the packet loop copies out of the ring, so each
            // decoder can index the payload from 0 even when the packet wraps around the ring end.
            _sensorPacketBuffer = new ushort[20 * 32];
            _emgSamples = new float[arrayLength];
            // Flag words per output slot. RemoteControlDataPacketDecoder clears the slots of each
            // subpacket it handles before it ORs flags into them.
            _remoteControlEvents = new ushort[arrayLength];
            _imuSamples = new float[4, arrayLength];
            // Fallback quaternion shared by the sensor decoder and the insole decoder. The last
            // valid quaternion of either kind is therefore what the next all-zero quaternion
            // repeats.
            _imuSampleCheck = new float[4];
            // Three axes by 640 slots, the most that any layout writes in one packet.
            _accelerometerSamples = new float[3, arrayLength];
            _gyroscopeSamples = new float[3, arrayLength];
            _magnetometerSamples = new float[3, arrayLength];
            _footSwSamples = new float[2, arrayLength];
            _footSwRawSamples = new float[2, 4, arrayLength];
            // 64 channels by 20 scans, enough for one scan per subpacket in the 8-bit insole mode.
            _insoleSamples = new float[64, insoleArrayLength];
            _insoleImuSamples = new float[4, insoleImuArrayLength];
            _insoleAccelerometerSamples = new float[3, insoleImuArrayLength];
            _insoleGyroscopeSamples = new float[3, insoleImuArrayLength];
            _insoleMagnetometerSamples = new float[3, insoleImuArrayLength];
            // One entry for each of the internal event bits 0 to 5.
            _internalEventsOFFFilterCount = new int[6];
            _isInternalEventsFirstTimeActivated = new bool[6];
            _isInternalEventsFirstTimeDeactivated = new bool[6];

            // All six internal event bits start armed, with a full off delay.
            for (int i = 0; i < 6; i++)
            {
                _internalEventsOFFFilterCount[i] = _eventFilterScanDelay;
                _isInternalEventsFirstTimeActivated[i] = true;
                _isInternalEventsFirstTimeDeactivated[i] = true;
            }

            // The external input starts armed with a full off delay, like the internal bits, so
            // its first on scan after a start is reported.
            _externalEventOFFFilterCount = _eventFilterScanDelay;
            _isExternalEventFirstTimeActivated = true;
            _isExternalEventFirstTimeDeactivated = true;

            // A new instance for each start, so nothing held from a previous trial carries over.
            _memoryDataProcessing = new XMemoryDataProcessing(20 * 32);

            // All ring positions restart at 0 to match the fresh ring.
            _circularBufferIndex = 0;
            _monintoringBufferIndex = 0;
            // Overwritten at the first detected marker, before any decode can read forward from
            // it.
            _packetIndex = 0;
            _newSamples = 0;
            // The loss count restarts, so DataPacketLost from an earlier trial does not carry over
            // into this one.
            _lostDataPackets = 0;

            // The marker window refills from empty, so the first three words of the stream are
            // only stored before the first test.
            _dataPacketStartSeqIndex = 0;
            _startSequenceCounter = 0;

            // Events of this trial report Success until a header error byte or a lost packet sets
            // another code.
            _deviceError = DeviceError.Success;
            // 0 cannot equal 652, so nothing is decoded until two markers exactly 652 words apart
            // have been seen.
            _packetLengthCounter = 0;
            // The first packet is expected to carry counter 0.
            _dataPacketCounterRef = 0;
            // Progress restarts at 0 percent.
            _dataTransferredByte = 0;
            _insoleImuSampleNumber = 0;
            _insoleSampleNumber = 0;

            // Set the request size before any read is queued; LockNLoad passes the same length to
            // BeginDataXfer.
            _device.DataEndPoint.XferSize =_dataEndPointBufferSize;

            // Abort and Reset drop any reads still pending from before, so the new queue starts
            // empty.
            _device.DataEndPoint.Abort();
            // Resets the endpoint after the abort and before any new read is queued.
            _device.DataEndPoint.Reset();

            // This must be true before the thread starts, because XferData loops only while it
            // holds.
            TransferInProgress = true;
            // Cleared so that the wait below reacts only to this new thread's XferData.
            IstListenInProgress = false;

            // Background so it cannot keep the process alive, and highest priority so the endpoint
            // is drained promptly.
            tListen = new Thread(XferThread);
            tListen.IsBackground = true;
            tListen.Priority = ThreadPriority.Highest;
            // The new thread runs XferThread, which recurses through LockNLoad 128 times and then
            // enters XferData from the deepest call.
            tListen.Start();

            // Number of 10 ms polls done so far.
            int cnt = 0;
            // Wait up to 200 * 10 ms for XferData to report that all reads are queued.
            while (!IstListenInProgress && (cnt < 200))
            {
                Thread.Sleep(10);
                cnt++;
            }
            // cnt is below 200 only if the flag was seen before the limit, so 200 means the thread
            // never reported that its reads were queued.
            if (cnt < 200)
            {
                // Set before the command is sent, so State already reads Transfering when data
                // starts to flow.
                State = XDataTransferState.Transfering;

                // Command payload: the trial id as little-endian 16 bits in bytes 0 and 1, with
                // the rest zero. Only the low 16 bits of the id are sent.
                byte[] data = new byte[181];
                // Example: trial id 4660 (0x1234) gives data[0] = 0x34 and data[1] = 0x12. An id
                // of 70000 sends 4464, its low 16 bits.
                data[0] = (byte)_trialId;
                data[1] = (byte)(_trialId >> 8);

                DeviceError deviceError;
                // A failed start command throws rather than returning its code, and by then State
                // is already Transfering.
                if (DeviceError.Success != (deviceError = _device.SendCommand(XCommand.CMD_SET_SENSOR_MEMORY_TRIAL_ID, ref data)))
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryDataTransfer, deviceError);
                // The thread is now draining the endpoint, and State already reads Transfering.
                return DeviceError.Success;
            }
            else return DeviceError.DataTransferThreadStartingTimeout;
        }

        /// <summary>
        /// Listener thread body. All reads are queued and processed inside LockNLoad. Stop ends
        /// this thread with Thread.Abort. The catch lets that abort, or any other exception, end
        /// the thread without it reaching the caller.
        /// </summary>
        private void XferThread()
        {
            // Per slot: a command buffer, a data buffer and OVERLAPPED storage for one outstanding
            // read.
            byte[][] cBufs = new byte[_endPointBufferQueueLen][];
            // LockNLoad gives each slot a data buffer of _dataEndPointBufferSize bytes.
            byte[][] xBufs = new byte[_endPointBufferQueueLen][];
            // OVERLAPPED storage per slot, sized by the endpoint inside LockNLoad.
            byte[][] oLaps = new byte[_endPointBufferQueueLen][];
            // Number of slots queued so far. It is passed by reference, so each recursion level
            // queues the next slot and the deepest level sees the full count.
            int j = 0;
            try
            {
                // Returns only after XferData's loop ends and every LockNLoad frame has unwound,
                // unless an exception ends it first.
                LockNLoad(ref j, cBufs, xBufs, oLaps);
            }
            catch
            {
                // Cleared so that no later code treats the transfer as running.
                TransferInProgress = false;
                // The abort from callStop also lands in this catch block, so State is set to Idle
                // on this thread before callStop sets it again.
                State = XDataTransferState.Idle;
                return;
            }
        }

        /// <summary>
        /// Queues one read per call and then recurses for the next slot. Each buffer stays pinned
        /// by its own open fixed blocks for as long as the driver holds its address. XferData runs
        /// from inside the innermost call, because returning from it would unpin the buffers of
        /// reads that may still be pending. The recursion depth equals _endPointBufferQueueLen
        /// (128).
        /// </summary>
        private void LockNLoad(ref int j, byte[][] cBufs, byte[][] xBufs, byte[][] oLaps)
        {
            /////// Presetting the queue and then staring things.																	 
            cBufs[j] = new byte[38];

            // Each slot gets its own data buffer of the full request size, so pending reads never
            // share memory.
            xBufs[j] = new byte[_dataEndPointBufferSize];

            // The size of the OVERLAPPED storage comes from the endpoint, not from a fixed struct
            // size.
            oLaps[j] = new byte[_device.DataEndPoint.OverlapSignalAllocSize];

            unsafe
            {

                // Pinned for this slot: the OVERLAPPED bytes, the command buffer, then the data
                // buffer. They stay fixed until this frame returns, which happens only after
                // XferData has ended.
                fixed (byte* tP = &oLaps[j][0])
                {
                    fixed (byte* pcBuf0 = &cBufs[j][0])
                    {
                        fixed (byte* xmp = &xBufs[j][0])
                        {

                            byte* pcBuf = pcBuf0;
                            pcBuf = xmp;

                            // The OVERLAPPED structure is laid over the pinned byte array, so its
                            // event handle is set in place inside the same storage that the
                            // endpoint uses for this read.
                            OVERLAPPED* ov = (OVERLAPPED*)tP;
                            // An auto-reset, initially unsignalled event that the driver signals
                            // when this slot's read completes.
                            ov->hEvent = PInvoke.CreateEvent(0, 0, 0, 0);

                            // Local copy of the request size, because BeginDataXfer takes the
                            // length by reference.
                            int bLen2 = _dataEndPointBufferSize;
                            // Queues the read on the endpoint; the data arrives later and is
                            // collected in XferData.
                            _device.DataEndPoint.BeginDataXfer(ref cBufs[j], ref xBufs[j], ref bLen2, ref oLaps[j]);
                            // j now counts this slot as queued, so the depth test below compares
                            // the number of queued slots with the queue length.
                            j++;
                            // Only when j reaches the queue length are all slots queued;
                            // processing then starts on this deepest frame.
                            if (j < _endPointBufferQueueLen)
                                LockNLoad(ref j, cBufs, xBufs, oLaps);
                            else
                            {
                                // Starts the receive loop from the deepest frame, with all 128
                                // slots pinned in the frames above it.
                                XferData(cBufs, xBufs, oLaps);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Receive loop. Slots are waited on round robin in the order they were queued, so data
        /// reaches the ring in order. Each completed read is appended to the ring, and every new
        /// word is scanned for packet markers. The slot is then queued again while
        /// TransferInProgress holds.
        /// </summary>
        private void XferData(byte[][] commandsBuffer, byte[][] XferBuffer, byte[][] oLaps)
        {
            // k is the slot waited on next. It starts at 0, the first slot queued, and follows the
            // queue order so the ring receives data in the order it was requested.
            int k = 0;
            // Set by FinishDataXfer to the bytes actually received for the slot.
            int bLen = 0;

            // Tells callStart that all reads are queued and the start command may be sent.
            IstListenInProgress = true;


            // Checked once per completed read here, and again for every scanned word below.
            while (TransferInProgress)
            {
                unsafe
                {
                    // The same buffers are pinned again for the wait, while the LockNLoad frames
                    // under this call keep them pinned as well.
                    fixed (byte* tP = &oLaps[k][0])
                    {
                        fixed (byte* pcBuf0 = &commandsBuffer[k][0])
                        {
                            fixed (byte* xmp = &XferBuffer[k][0])
                            {
                                byte* pcBuf = pcBuf0;
                                pcBuf = xmp;
                                // The wait below uses the event handle stored in this slot's
                                // OVERLAPPED storage.
                                OVERLAPPED* ov = (OVERLAPPED*)tP;

                                // On a 500 ms timeout the read is aborted, and its event is then
                                // awaited for up to another 500 ms. This lets FinishDataXfer below
                                // work on a request the driver has finished with. The slot is
                                // requeued afterwards like any other.
                                if (!_device.DataEndPoint.WaitForXfer(ov->hEvent, 500))
                                {
                                    _device.DataEndPoint.Abort();
                                    PInvoke.WaitForSingleObject(ov->hEvent, 500);
                                }
                            }
                        }
                    }
                }

                // When FinishDataXfer returns false, nothing is appended or scanned for this slot,
                // and the slot is requeued below like any other.
                if (_device.DataEndPoint.FinishDataXfer(ref commandsBuffer[k], ref XferBuffer[k], ref bLen, ref oLaps[k]))
                {
                    // Bytes arrive low then high, so bLen bytes give bLen / 2 words.
                    for (int i = 0; i < bLen; i += 2)
                    {
                        // 16 bit count
                        _circularBuffer[_circularBufferIndex] = (ushort)(((XferBuffer[k][i + 1]) << 8) + (byte)(XferBuffer[k][i]));

                        // The write position moves one word at a time and wraps at the ring end.
                        _circularBufferIndex++;

                        if (_circularBufferIndex == _circularBufferSize)
                            _circularBufferIndex = 0;
                    }

                    // Words appended this round. The ring holds 20 reads and all new words are
                    // scanned before the next read is appended, so the scan does not fall a full
                    // lap behind while running.
                    if (_circularBufferIndex >= _monintoringBufferIndex)
                        _newSamples = _circularBufferIndex - _monintoringBufferIndex;
                    else
                        _newSamples = _circularBufferSize - _monintoringBufferIndex + _circularBufferIndex;

                    // Scan length for this round. Example with a 163840-word ring: write index
                    // 1000 and scan index 155000 give 163840 - 155000 + 1000 = 9840 words. Equal
                    // indexes give 0, so nothing is scanned.
                    for (int n = 0; n < _newSamples; n++)
                    {
                        // A stop request leaves the remaining words unscanned.
                        if (!TransferInProgress)
                            break;

                        // Data packet start sequence detection process
                        bool isStartSequenceDetected = false;
                        // Once three words are held, each new word slides the window. The marker
                        // is tested as soon as the window is full, so a stream that begins with
                        // it keeps its first packet.
                        if (_dataPacketStartSeqIndex == 3)
                        {
                            // Slide the window: the oldest word drops out and this word becomes
                            // the newest.
                            _dataPacketStartSeqBuff[0] = _dataPacketStartSeqBuff[1];
                            _dataPacketStartSeqBuff[1] = _dataPacketStartSeqBuff[2];
                            _dataPacketStartSeqBuff[2] = _circularBuffer[_monintoringBufferIndex];
                        }
                        else
                        {
                            // Fill phase after a start: the words go into slots 0, 1 and 2 in
                            // order.
                            _dataPacketStartSeqBuff[_dataPacketStartSeqIndex] = _circularBuffer[_monintoringBufferIndex];
                            _dataPacketStartSeqIndex++;
                        }

                        // This is the fixed three-word packet start marker, compared in arrival
                        // order. A match is tested on every scanned word, so the same words inside
                        // a payload would also count as a marker.
                        if ((_dataPacketStartSeqIndex == 3) && (_dataPacketStartSeqBuff[0] == 4386) && (_dataPacketStartSeqBuff[1] == 43707) && (_dataPacketStartSeqBuff[2] == 5776))
                        {
                            isStartSequenceDetected = true;
                            // Counts every match, whether or not the packet before it gets
                            // decoded.
                            _startSequenceCounter++;
                        }

                        // Controlling data packet length
                        if (isStartSequenceDetected)
                        {
                            // A packet is decoded only if the previous marker was exactly 652
                            // words back: 3 marker words, 8 header words, 640 payload words and 1
                            // counter word. Any other spacing drops the words in between without
                            // decoding them, and the packet after it resynchronises on this
                            // marker. Because of this, a packet is decoded only when the marker of
                            // the next packet arrives.
                            if (_packetLengthCounter == 652)
                            {
                                // The header words follow the marker's third word in order. Every
                                // step advances one word and wraps at the ring end, because a
                                // packet may straddle it.
                                _packetIndex++;
                                // The wrap check follows each step; the same two lines come before
                                // every header field read below.
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Sensor Number            
                                byte sensorNumber = (byte)(_circularBuffer[_packetIndex]);
                                // Kept in the field because the decoders and the gyroscope range
                                // choice read _sensor, not this local.
                                _sensor = sensorNumber;

                                // Request Number
                                byte requestNumber = (byte)(_circularBuffer[_packetIndex] >> 8);
                                // Next header word: the trial id.
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Trial Id
                                byte trialId_L = (byte)(_circularBuffer[_packetIndex]);                                
                                // Example: a word of 0x1234 has low byte 0x34 and high byte 0x12,
                                // which gives 18 * 256 + 52 = 4660.
                                byte trialId_H = (byte)(_circularBuffer[_packetIndex] >> 8);
                                // The trial id is stored low byte first within its word.
                                int trialId = trialId_H * 256 + trialId_L;

                                // Next header word: the range codes in the high byte and the end
                                // flag in bit 0 of the low byte.
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Full Scales
                                byte fullScaleByte = (byte)(_circularBuffer[_packetIndex] >> 8);
                                // High byte of this word: bits 0-1 are the accelerometer range
                                // code and bits 5-7 the gyroscope code. Bit 0 of the low byte of
                                // the same word is the end flag; it is read before the index moves
                                // on and passed on as TrialEnd.
                                byte rawByte_L = (byte)(fullScaleByte & 3);
                                // Example: a high byte of 0x62 gives accelerometer code 2 and
                                // gyroscope code 3.
                                byte rawByte_M = (byte)((fullScaleByte >> 5) & 7);

                                // Defaults kept when a code matches no case below: 2 g for the
                                // accelerometer and 1000 dps for the gyroscope.
                                AccelerometerFullScale acclrmFullScale = AccelerometerFullScale.g_2;
                                GyroscopeFullScale gyroFullScale = GyroscopeFullScale.dps_1000;
                                // Request numbers 20-24 use the insole tables. There the
                                // accelerometer codes run in the opposite order to the other
                                // sensors, and gyroscope code 0 means the insole range passed to
                                // Start.
                                switch (requestNumber)
                                {
                                    // All insole request numbers share one range table.
                                    case 20:
                                    case 21:
                                    case 22:
                                    case 23:
                                    case 24:
                                        {
                                            switch (rawByte_L)
                                            {
                                                // Insole code 0 means 16 g, whereas the same code
                                                // means 2 g in the table for other requests.
                                                case 0:
                                                    acclrmFullScale = AccelerometerFullScale.g_16;
                                                    break;

                                                case 1:
                                                    acclrmFullScale = AccelerometerFullScale.g_8;
                                                    break;

                                                case 2:
                                                    acclrmFullScale = AccelerometerFullScale.g_4;
                                                    break;

                                                case 3:
                                                    acclrmFullScale = AccelerometerFullScale.g_2;
                                                    break;
                                            }

                                            // Gyroscope codes 5-7 match no case and leave the
                                            // range at 500 dps.
                                            switch (rawByte_M)
                                            {
                                                // Code 0 takes the insole range passed to Start.
                                                case 0:
                                                    gyroFullScale = _insoleGyroscopeFullScale;
                                                    break;

                                                case 4:
                                                    gyroFullScale = GyroscopeFullScale.dps_250;
                                                    break;

                                                case 3:
                                                    gyroFullScale = GyroscopeFullScale.dps_500;
                                                    break;

                                                case 2:
                                                    gyroFullScale = GyroscopeFullScale.dps_1000;
                                                    break;

                                                case 1:
                                                    gyroFullScale = GyroscopeFullScale.dps_2000;
                                                    break;
                                            }
                                            break;
                                        }
                                    // Any request number outside 20 to 24 uses this table.
                                    default:
                                        {
                                            switch (rawByte_L)
                                            {
                                                case 0:
                                                    acclrmFullScale = AccelerometerFullScale.g_2;
                                                    break;

                                                case 1:
                                                    acclrmFullScale = AccelerometerFullScale.g_4;
                                                    break;

                                                case 2:
                                                    acclrmFullScale = AccelerometerFullScale.g_8;
                                                    break;

                                                case 3:
                                                    acclrmFullScale = AccelerometerFullScale.g_16;
                                                    break;
                                            }

                                            switch (rawByte_M)
                                            {
                                                case 0:
                                                    // Code 0 takes the range passed to Start for this
                                                    // sensor. For sensor numbers outside
                                                    // 1..SENSORS_NUMBER it stays at 500 dps.
                                                    if ((_sensor > 0) && (_sensor <= Definitions.XConstant.MAX_DEVICE_SENSORS_NUM))
                                                        gyroFullScale = _sensorGyroscopeFullScale[_sensor - 1];
                                                    break;

                                                // Here codes 1 to 4 run upward from 250 to 2000 dps;
                                                // the insole table uses codes 4 down to 1 for the
                                                // same ranges.
                                                case 1:
                                                    gyroFullScale = GyroscopeFullScale.dps_250;
                                                    break;

                                                case 2:
                                                    gyroFullScale = GyroscopeFullScale.dps_500;
                                                    break;

                                                case 3:
                                                    gyroFullScale = GyroscopeFullScale.dps_1000;
                                                    break;

                                                case 4:
                                                    gyroFullScale = GyroscopeFullScale.dps_2000;
                                                    break;
                                            }
                                            break;
                                        }
                                }

                                ushort conversionMultiplier;
                                // The accelerometer multiplier comes from the chosen range; the
                                // same local then holds the gyroscope multiplier.
                                conversionMultiplier = AccelerometerFullScaleHelper.ConvertEnumToUShort(acclrmFullScale);
                                // 3.051850947599e-05 is 1/32767, so a reading 32767 counts away
                                // from the 32768 mid-point scales to the full range. Example: if
                                // the helper returns 4 for 4 g, a raw 49152 gives (49152 - 32768)
                                // * 4 / 32767, about 2.0 g.
                                double imuAccelerometerAdcUnitToG = conversionMultiplier * 3.051850947599e-05;

                                conversionMultiplier = GyroscopeFullScaleHelper.ConvertEnumToUShort(gyroFullScale);
                                // Example: if the helper returns 2000 for 2000 dps, a raw 49152
                                // gives 16384 * 2000 / 32767, about 1000 deg/s.
                                double imuGyroscopeAdcUnitToDPS = conversionMultiplier * 3.051850947599e-05;

                                // Is RSSI
                                bool isSensorForceMemoryRSSI = ((_circularBuffer[_packetIndex] & 0x0001) != 0);
                                // The end flag was taken from the full-scale word before this
                                // step. When it is set, each layout below takes its subpacket
                                // count from arrayIndex instead of the full count.
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Next header word. Only the combined arrayIndex built from it is
                                // used, and only when the end flag is set.
                                byte memoryConfigByte_L = (byte)(_circularBuffer[_packetIndex]);                                
                                byte memoryConfigByte_M = (byte)(_circularBuffer[_packetIndex] >> 8);
                                // Unlike the trial id, this field, the two length words and the
                                // packet counter are stored high byte first. A word whose low byte
                                // is 0x01 and high byte is 0x02 reads as 0x0102 = 258.
                                int arrayIndex = memoryConfigByte_L * 256 + memoryConfigByte_M;

                                // Next header word: the low 16 bits of the trial size in bytes.
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Example: a word 0x1000 has low byte 0x00 and high byte 0x10, so
                                // this half reads as 16.
                                byte dataLength_L = (byte)(_circularBuffer[_packetIndex]);
                                byte dataLength_H = (byte)(_circularBuffer[_packetIndex] >> 8);
                                // Computed as uint so that the combined total below can use all 32
                                // bits.
                                uint dataFullTransferLengthInByte = dataLength_L * 256u + dataLength_H;
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Next header word: the upper 16 bits of the trial size,
                                // byte-swapped the same way.
                                dataLength_L = (byte)(_circularBuffer[_packetIndex]);
                                dataLength_H = (byte)(_circularBuffer[_packetIndex] >> 8);
                                uint dataFullTransferLengthInByte_H = dataLength_L * 256u + dataLength_H;
                                // Total trial size in bytes: the upper 16 bits come from the
                                // second length word. Both words are byte-swapped as above, so
                                // 0x0100 and 0x0000 give 1.
                                dataFullTransferLengthInByte = dataFullTransferLengthInByte_H * 65536u + dataFullTransferLengthInByte;

                                // Next header word: the error code.
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // The error code is the high byte; the low byte of this word is
                                // not used.
                                int errorCode = ((_circularBuffer[_packetIndex] & 0xFF00) >> 8);
                                // This is overwritten by DE_MEMORY_DATA_PACKETS_LOST further down
                                // once any packet has been lost.
                                _deviceError = MemoryReadingErrorCodeHelper.FromMemoryReadingErrorToDeviceErrorCode(errorCode);

                                // Next header word: the trigger delay and the insole size.
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                byte triggerDelay_L = (byte)(_circularBuffer[_packetIndex]);                                
                                byte triggerDelay_H = (byte)(_circularBuffer[_packetIndex] >> 8);
                                // The high byte is the trigger delay and the low byte is the
                                // insole size code.
                                int trialStartDelay = triggerDelay_H;
                                // The insole size comes from every packet's low byte, whatever the
                                // sensor, and every event reports it.
                                InsoleSize insoleSize = InsoleSizeHelper.ConvertUShortToEnum(triggerDelay_L);
                                // For sensors, the delay byte is scaled up by a factor for each
                                // rate, so a byte of 3 at 1000 Hz becomes 60.
                                if ((_sensor > 0) && (_sensor <= Definitions.XConstant.MAX_DEVICE_SENSORS_NUM))
                                {
                                    // Example: a delay byte of 12 gives 480 at 500 Hz, 60 at 4000
                                    // Hz and 24 at 200 Hz. A rate without a case keeps the raw
                                    // byte.
                                    switch (_outputRate)
                                    {
                                        case SamplingRate.Hz_500:
                                            trialStartDelay = trialStartDelay * 40;
                                            break;

                                        case SamplingRate.Hz_1000:
                                            trialStartDelay = trialStartDelay * 20;
                                            break;

                                        case SamplingRate.Hz_2000:
                                            trialStartDelay = trialStartDelay * 10;
                                            break;

                                        case SamplingRate.Hz_4000:
                                            trialStartDelay = trialStartDelay * 5;
                                            break;

                                        case SamplingRate.Hz_400:
                                            trialStartDelay = trialStartDelay * 4;
                                            break;

                                        case SamplingRate.Hz_200:
                                            trialStartDelay = trialStartDelay * 2;
                                            break;
                                    }
                                }
                                // For the remote control, the delay byte is rescaled to the rate
                                // instead: x2 at 500 Hz, unchanged at 1000 Hz, then /2, /4, /5 and
                                // /10. Math.Round rounds halves to even, so a byte of 5 at 2000 Hz
                                // gives 2 and a byte of 7 gives 4.
                                if (_sensor == Definitions.XConstant.MAX_DEVICE_SENSORS_NUM + 1)
                                {
                                    // A double copy so the divisions below round instead of
                                    // truncating. The 500 Hz case multiplies the int directly.
                                    double trialStartDelayd = trialStartDelay;
                                    switch (_outputRate)
                                    {
                                        case SamplingRate.Hz_500:
                                            trialStartDelay = trialStartDelay * 2;
                                            break;

                                        case SamplingRate.Hz_1000:
                                            break;

                                        case SamplingRate.Hz_2000:
                                            trialStartDelay = (int)Math.Round(trialStartDelayd / 2);
                                            break;

                                        case SamplingRate.Hz_4000:
                                            // Example: a byte of 10 gives 2.5, which rounds to 2.
                                            trialStartDelay = (int)Math.Round(trialStartDelayd / 4);
                                            break;

                                        case SamplingRate.Hz_400:
                                            // Example: a byte of 12 gives 2.4, so 2.
                                            trialStartDelay = (int)Math.Round(trialStartDelayd / 5);
                                            break;

                                        case SamplingRate.Hz_200:
                                            // Example: 25 gives 2.5, rounded to 2, and 35 gives
                                            // 3.5, rounded to 4.
                                            trialStartDelay = (int)Math.Round(trialStartDelayd / 10);
                                            break;
                                    }
                                }

                                // Copy the 640-word payload out of the ring, wrapping at its end,
                                // so the decoders can index it from 0.
                                for (int j = 0; j < 20 * 32; j++)
                                {
                                    // Pre-increment, so the first payload word is the one after
                                    // the trigger delay word.
                                    _packetIndex++;
                                    if (_packetIndex == _circularBufferSize)
                                        _packetIndex = 0;

                                    _sensorPacketBuffer[j] = _circularBuffer[_packetIndex];
                                }

                                // One more step reaches the packet counter word, the last word
                                // before the next marker.
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // Example: low byte 0x00 and high byte 0x05 give a counter of 5.
                                byte dataPacketCounter_L = (byte)_circularBuffer[_packetIndex];
                                byte dataPacketCounter_H = (byte)(_circularBuffer[_packetIndex] >> 8);
                                // The packet counter is stored high byte first, like the length
                                // fields.
                                int dataPacketCounter = dataPacketCounter_L * 256 + dataPacketCounter_H;

                                // Output slots per channel, summed over all decoded subpackets;
                                // this becomes SamplesNumber.
                                int decodedSamplesNumber = 0;
                                // Out value of each decoder call: the output slots per channel for
                                // that subpacket.
                                int imuSamplesLength = 0;

                                // Cleared for each packet; the selected layout sets them.
                                _dataInterpolationEnabled = false;
                                _magDataInterpolationEnabled = false;
                                // Subpackets to decode: the layout's full count, or fewer when the
                                // end flag is set.
                                int samplesNumber = 0;
                                // Sensor numbers 1..SENSORS_NUMBER carry muscle, motion or insole
                                // data, and SENSORS_NUMBER + 1 is the remote control. Any other
                                // number decodes nothing. Such a packet still counts toward loss
                                // tracking and still raises an event with zero samples.
                                if ((_sensor > 0) && (_sensor <= Definitions.XConstant.MAX_DEVICE_SENSORS_NUM))
                                {
                                    // The layout is the protocol the request number carries,
                                    // as for the full scales above.
                                    switch (requestNumber)
                                    {
                                        // Request 0 dispatches Emg_2kHz: 32 subpackets of 20 words
                                        // each.
                                        case 0: // EMG0_IMU0
                                            {
                                                samplesNumber = 32;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    // When the end flag is set, only part of the payload
                                                    // holds data: (arrayIndex - 22) / 40 subpackets,
                                                    // capped at 32. Example: 662 gives 16. arrayIndex
                                                    // cannot be negative, and any value below 62 gives
                                                    // 0, so nothing is decoded and no progress bytes are
                                                    // added.
                                                    samplesNumber = (arrayIndex - 22) / (20 + 20);     // size of emg + size of event array
                                                    if (samplesNumber > 32)
                                                        samplesNumber = 32;
                                                }
                                                // At 1000 Hz, call j fills EMG slots j*20 to
                                                // j*20+19. At the other rates this layout writes
                                                // nothing and returns 0.
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    SensorDataPacketDecoder(EmgImuAcqXType.Emg_2kHz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    // At 1000 Hz each call adds 20, so a full packet
                                                    // reports 640.
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                // Raw EMG values have no placeholders, so this event
                                                // goes straight to listeners.
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false; 

                                                // Example: 32 subpackets add 40 * 32 = 1280 bytes,
                                                // the full 640-word payload.
                                                _dataTransferredByte += (20 + 20) * samplesNumber;
                                                break;
                                            }

                                        // Request 1 dispatches Emg_4kHz, with the same subpacket
                                        // count and progress rules as request 0.
                                        case 1: // EMG1_IMU1
                                            {
                                                samplesNumber = 32;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / (20 + 20);     // size of emg + size of event array
                                                    if (samplesNumber > 32)
                                                        samplesNumber = 32;
                                                }
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    SensorDataPacketDecoder(EmgImuAcqXType.Emg_4kHz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false; 

                                                // Progress counts 40 bytes per subpacket, as for
                                                // request 0.
                                                _dataTransferredByte += (20 + 20) * samplesNumber;
                                                break;
                                            }

                                        // Request 2 dispatches Emg_2kHz_RawAccGyroMagData_100Hz:
                                        // 20 subpackets of 32 words each.
                                        case 2: // EMG0_IMU_AccMag
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    // The cap here uses 64-byte subpackets: 662 gives
                                                    // (662 - 22) / 64 = 10, out of at most 20. Progress
                                                    // likewise adds 64 bytes per subpacket.
                                                    samplesNumber = (arrayIndex - 22) / (20 + 12 + 12 + 20);     // size of emg + size of event array
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }
                                                // At 1000 Hz, call j fills slots j*20 to j*20+19
                                                // with 20 EMG values, one motion reading at the
                                                // first slot and placeholders after it.
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    SensorDataPacketDecoder(EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    // At 1000 Hz each call adds 20, so a full packet
                                                    // reports 400.
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                // This layout leaves placeholder slots between
                                                // readings, so interpolation is switched on.
                                                // Magnetometer interpolation is switched on only in
                                                // layouts that write magnetometer slots.
                                                _dataInterpolationEnabled = true;
                                                _magDataInterpolationEnabled = true;

                                                // Example: 20 subpackets add 64 * 20 = 1280 bytes,
                                                // the same total as a full 32-subpacket packet.
                                                _dataTransferredByte += (20 + 20 + 12 + 12) * samplesNumber;
                                                break;
                                            }

                                        // Request 3 dispatches Emg_2kHz_RawAccGyroData_200Hz: EMG
                                        // plus two motion readings per subpacket.
                                        case 3: // EMG1_IMU_AccOnly
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / (20 + 12 + 12 + 20);     // size of emg + size of event array
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    SensorDataPacketDecoder(EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                // Placeholders are written but no magnetometer
                                                // slots, so only the motion data is interpolated.
                                                _dataInterpolationEnabled = true;
                                                _magDataInterpolationEnabled = false; 

                                                _dataTransferredByte += (20 + 20 + 12 + 12) * samplesNumber;
                                                break;
                                            }

                                        // Request 4 dispatches the EMG-plus-quaternion layout.
                                        case 4: // EMG0_IMUOnly
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / (20 + 12 + 12 + 20);     // size of emg + size of event array
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    SensorDataPacketDecoder(EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                // Quaternions fill every slot, so no interpolation
                                                // is needed.
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false;

                                                _dataTransferredByte += (20 + 20 + 12+12) * samplesNumber;
                                                break;
                                            }

                                        // Request 5 dispatches RawAccGyroMagData_400Hz, which the
                                        // decoder handles at 1000 Hz and at 400 Hz.
                                        case 5: // EMG1_IMU
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / (20 + 12 + 12 + 20);     // size of emg + size of event array
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // Per subpacket: 20 slots at 1000 Hz, 4 at 400 Hz.
                                                    SensorDataPacketDecoder(EmgImuAcqXType.RawAccGyroMagData_400Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                _dataInterpolationEnabled = true;
                                                _magDataInterpolationEnabled = true;

                                                _dataTransferredByte += (20 + 20 + 12 + 12) * samplesNumber;
                                                break;
                                            }

                                        // Request 6 dispatches RawAccGyroData_500Hz, handled at
                                        // 1000 Hz and at 4000 Hz.
                                        case 6: // EMG0_IMU_AccOnly
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / (20 + 12 + 12 + 20);     // size of emg + size of event array
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // Per subpacket: 20 slots at 1000 Hz, 5 at 4000 Hz.
                                                    SensorDataPacketDecoder(EmgImuAcqXType.RawAccGyroData_500Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                _dataInterpolationEnabled = true;
                                                _magDataInterpolationEnabled = false;

                                                _dataTransferredByte += (20 + 20 + 12 + 12) * samplesNumber;
                                                break;
                                            }

                                        // Request 7 dispatches Fused6xData_400Hz, handled at 1000
                                        // Hz and at 400 Hz.
                                        case 7: // EMG1_IMUOnly
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / (20 + 12 + 12 + 20);     // size of emg + size of event array                                             
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    SensorDataPacketDecoder(EmgImuAcqXType.Fused6xData_400Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false;

                                                _dataTransferredByte += (20 + 20 + 12 + 12) * samplesNumber;
                                                break;
                                            }

                                        // Request 8 dispatches Fused9xData_400Hz.
                                        case 8: // IMUOnly
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / (20 + 12 + 12 + 20);     // size of emg + size of event array                                             
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // Fused9xData_400Hz shares the Fused6xData_400Hz
                                                    // branch in the decoder, so both read four
                                                    // quaternions per subpacket the same way.
                                                    SensorDataPacketDecoder(EmgImuAcqXType.Fused9xData_400Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false;

                                                _dataTransferredByte += (20 + 20 + 12 + 12) * samplesNumber;
                                                break;
                                            }

                                        // Request 9 dispatches Mixed6xData_200Hz, handled at 1000,
                                        // 400 and 200 Hz.
                                        case 9: // EMG0_IMU_AccMag_MagGyr2
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / (20 + 12 + 12 + 20);     // size of emg + size of event array                                             
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // Per subpacket: 20 slots at 1000 Hz, 4 at 400 Hz
                                                    // and 2 at 200 Hz.
                                                    SensorDataPacketDecoder(EmgImuAcqXType.Mixed6xData_200Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                _dataInterpolationEnabled = true;
                                                _magDataInterpolationEnabled = true;

                                                _dataTransferredByte += (20 + 20 + 12 + 12) * samplesNumber;
                                                break;
                                            }

                                        // Request 10 dispatches Mixed9xData_200Hz.
                                        case 10: // EMG1_IMU_AccMag_MagGyr2
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / (20 + 12 + 12 + 20);     // size of emg + size of event array 
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // Mixed9xData_200Hz shares the Mixed6xData_200Hz
                                                    // branch in the decoder.
                                                    SensorDataPacketDecoder(EmgImuAcqXType.Mixed9xData_200Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS, out imuSamplesLength);
                                                    decodedSamplesNumber += imuSamplesLength;
                                                }
                                                _dataInterpolationEnabled = true;
                                                _magDataInterpolationEnabled = true;

                                                _dataTransferredByte += (20 + 20 + 12 + 12) * samplesNumber;
                                                break;
                                            }

                                        // Request 20: 8-bit insole data, one 64-channel scan per
                                        // subpacket.
                                        case 20: // Insole
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    // Example: with the end flag set and arrayIndex 662,
                                                    // (662 - 22) / 64 = 10 subpackets.
                                                    samplesNumber = (arrayIndex - 22) / 64;     // size of insole 
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }

                                                // The insole counters restart for each packet. They
                                                // index the insole arrays and are reported as the
                                                // scan counts.
                                                _insoleSampleNumber = 0;
                                                _insoleImuSampleNumber = 0;
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // The insole decoders do not add to
                                                    // decodedSamplesNumber, so SamplesNumber stays 0 for
                                                    // insoles. Listeners read InsoleScanNumber and
                                                    // InsoleImuScanNumber instead.
                                                    InsoleDataPacketDecoder(InsoleRfAcqType.Insole_100Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS);                                                    
                                                }
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false;

                                                // 64 bytes per subpacket, so 1280 bytes for a full
                                                // packet.
                                                _dataTransferredByte += (20 + 20 + 20 + 4) * samplesNumber;
                                                break;
                                            }

                                        // Request 21: 12-bit insole data, two subpackets per scan.
                                        case 21: // Insole (12 bit)
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / 64;     // size of insole 
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }

                                                _insoleSampleNumber = 0;
                                                _insoleImuSampleNumber = 0;
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // A full packet gives 10 scans. With an odd
                                                    // subpacket count, the last half-scan is written but
                                                    // not counted.
                                                    InsoleDataPacketDecoder(InsoleRfAcqType.InsoleHighRes_100Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS);
                                                }
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false;

                                                _dataTransferredByte += (20 + 20 + 20 + 4) * samplesNumber;
                                                break;
                                            }

                                        // Request 22: pressure scans in even subpackets and raw
                                        // motion readings in odd ones.
                                        case 22: // Insole + IMU
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / 64;     // size of insole 
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }

                                                _insoleSampleNumber = 0;
                                                _insoleImuSampleNumber = 0;
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // A full packet gives 10 pressure scans and 50 IMU
                                                    // scans.
                                                    InsoleDataPacketDecoder(InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS);
                                                }
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false;

                                                _dataTransferredByte += (20 + 20 + 20 + 4) * samplesNumber;
                                                break;
                                            }

                                        // Request 23: pressure scans and quaternions.
                                        case 23: // Insole + Q
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / 64;     // size of insole 
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }

                                                _insoleSampleNumber = 0;
                                                _insoleImuSampleNumber = 0;
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // A full packet gives 10 pressure scans and 40
                                                    // quaternion scans.
                                                    InsoleDataPacketDecoder(InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS);
                                                }
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false;

                                                _dataTransferredByte += (20 + 20 + 20 + 4) * samplesNumber;
                                                break;
                                            }

                                        // Request 24: pressure scans and paired
                                        // motion-plus-quaternion readings.
                                        case 24: // Insole + IMU + Q
                                            {
                                                samplesNumber = 20;
                                                if (isSensorForceMemoryRSSI)
                                                {
                                                    samplesNumber = (arrayIndex - 22) / 64;     // size of insole 
                                                    if (samplesNumber > 20)
                                                        samplesNumber = 20;
                                                }

                                                _insoleSampleNumber = 0;
                                                _insoleImuSampleNumber = 0;
                                                for (int j = 0; j < samplesNumber; j++)
                                                {
                                                    // A full packet gives 10 pressure scans and 20 IMU
                                                    // scans.
                                                    InsoleDataPacketDecoder(InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz, j, imuAccelerometerAdcUnitToG, imuGyroscopeAdcUnitToDPS);
                                                }
                                                _dataInterpolationEnabled = false;
                                                _magDataInterpolationEnabled = false;

                                                _dataTransferredByte += (20 + 20 + 20 + 4) * samplesNumber;
                                                break;
                                            }
                                    }
                                }
                                // Remote control: 32 subpackets of 20 words each, with the same
                                // 40-byte partial-payload rule as the first sensor layout.
                                if (_sensor == Definitions.XConstant.MAX_DEVICE_SENSORS_NUM + 1)
                                {
                                    // Full payload: 32 subpackets of 20 words each.
                                    samplesNumber = 32;
                                    if (isSensorForceMemoryRSSI)
                                    {
                                        samplesNumber = (arrayIndex - 22) / (20 + 20);     // size of emg + size of event array
                                        if (samplesNumber > 32)
                                            samplesNumber = 32;
                                    }
                                    for (int j = 0; j < samplesNumber; j++)
                                    {
                                        // Each call returns the flag slots for one subpacket: 20
                                        // at 1000 Hz down to 2 at 200 Hz, and 0 at 500 Hz.
                                        RemoteControlDataPacketDecoder(j, out imuSamplesLength);
                                        decodedSamplesNumber += imuSamplesLength;
                                    }
                                    _dataInterpolationEnabled = false;
                                    _magDataInterpolationEnabled = false;

                                    // Progress counts 40 bytes per subpacket, as for the raw EMG
                                    // layout.
                                    _dataTransferredByte += (20 + 20) * samplesNumber;
                                }

                                // Stays 0 when the header gives no total.
                                int trialTransferredSamplesInPercent = 0;
                                // There is no percentage while the total length is 0. Otherwise it
                                // is bytes so far * 100 / total, clamped to 0..100. Example: 6400
                                // of 64000 bytes gives 10. The byte count spans every packet since
                                // Start, whatever the sensor.
                                if (dataFullTransferLengthInByte != 0)
                                {
                                    // Example: 1280 bytes so far of 128000 gives 1. The cast
                                    // truncates toward zero, so 99.9 reads as 99.
                                    trialTransferredSamplesInPercent = (int)((float)(_dataTransferredByte * 100.0f) / (float)dataFullTransferLengthInByte);
                                    if (trialTransferredSamplesInPercent < 0) trialTransferredSamplesInPercent = 0;
                                    // The clamp matters because _dataTransferredByte grows with
                                    // every packet of every sensor, while the total comes from
                                    // this one header.
                                    if (trialTransferredSamplesInPercent > 100) trialTransferredSamplesInPercent = 100;
                                }

                                // Controlling total lost data packets
                                if (_dataPacketCounterRef != dataPacketCounter)
                                {
                                    // The counter differs from the expected value, so the gap is
                                    // added to the lost count and the expectation is re-based on
                                    // the value received. Example: expected 10, received 13 gives
                                    // 3 lost, and the next expected value is 14.
                                    int diffDataPacketCounter;
                                    if (dataPacketCounter >= _dataPacketCounterRef)
                                        diffDataPacketCounter = dataPacketCounter - _dataPacketCounterRef;
                                    else
                                        diffDataPacketCounter = 65535 - _dataPacketCounterRef + dataPacketCounter;
                                    _dataPacketCounterRef = dataPacketCounter;
                                    // An in-order packet leaves the loss count unchanged.
                                    _lostDataPackets +=  diffDataPacketCounter;
                                }

                                // The expectation advances by one per packet and wraps from 65535
                                // to 0. It starts at 0, so if the first packet carries any other
                                // counter, that difference is already counted as lost.
                                if (_dataPacketCounterRef == 65535)
                                    _dataPacketCounterRef = 0;
                                else
                                    _dataPacketCounterRef++;

                                // _lostDataPackets never decreases. From the first loss on, every
                                // event reports this code in place of the error code read from the
                                // packet header.
                                if (_lostDataPackets > 0)
                                    _deviceError = DeviceError.DataPacketLost;

                                // Raising memory data available event
                                if (MemoryDataAvailable != null && TransferInProgress)
                                {
                                    // The args hand out the decoder's own arrays, not copies. They
                                    // are overwritten when the next packet decodes, and slots past
                                    // the reported counts still hold data from earlier packets. A
                                    // handler that keeps samples must copy them before returning.
                                    // The event is raised synchronously on the listener thread,
                                    // and no more words are scanned until every handler returns.
                                    WX_SensorMemoryDataAvailableEventArgs eventArgs = new WX_SensorMemoryDataAvailableEventArgs();
                                    {
                                        // This is 0 for insole packets, and the total of flag
                                        // slots for the remote control.
                                        eventArgs.SamplesNumber = decodedSamplesNumber;

                                        eventArgs.EmgSamples = _emgSamples;
                                        eventArgs.ImuSamples = _imuSamples;
                                        eventArgs.FootSwSamples = _footSwSamples;
                                        eventArgs.FootSwRawSamples = _footSwRawSamples;
                                        eventArgs.AccelerometerSamples = _accelerometerSamples;
                                        eventArgs.GyroscopeSamples = _gyroscopeSamples;
                                        eventArgs.MagnetometerSamples = _magnetometerSamples;

                                        // Only insole layouts reset these counters, so a
                                        // non-insole packet reports the counts left by the last
                                        // insole packet.
                                        eventArgs.InsoleScanNumber = _insoleSampleNumber;
                                        eventArgs.InsoleImuScanNumber = _insoleImuSampleNumber;
                                        eventArgs.InsoleSamples = _insoleSamples;
                                        eventArgs.InsoleImuSamples = _insoleImuSamples;
                                        eventArgs.InsoleAccelerometerSamples = _insoleAccelerometerSamples;
                                        eventArgs.InsoleGyroscopeSamples = _insoleGyroscopeSamples;

                                        // Only this packet's decoded slots were cleared; other
                                        // slots keep flags from earlier remote control packets.
                                        eventArgs.RemoteControlEvents = _remoteControlEvents;

                                        // TrialEnd is the same header flag that switched the
                                        // decode to the partial sample count.
                                        eventArgs.TrialEnd = isSensorForceMemoryRSSI;
                                        // 0 whenever the header gives a total of 0.
                                        eventArgs.TrialTransferredSamplesInPercent = trialTransferredSamplesInPercent;
                                        // Trial id from this packet's header; it is not compared
                                        // with the id requested in Start.
                                        eventArgs.TrialId = trialId;
                                        // The raw header byte, including sensor numbers that
                                        // decode nothing.
                                        eventArgs.SensorNumber = sensorNumber;
                                        // Scaled for sensors and for the remote control; for any
                                        // other sensor number it is the raw header byte.
                                        eventArgs.TrialStartDelay = trialStartDelay;
                                        // The header's error code, or DataPacketLost once any
                                        // packet has been lost.
                                        eventArgs.ErrorCode = _deviceError;
                                        eventArgs.InsoleSize = insoleSize;
                                    };

                                    // Interpolating layouts go through _memoryDataProcessing. It
                                    // may hold data back and return null, in which case no event
                                    // is raised for this packet. It may also report a remainder,
                                    // which ProcessLastData returns as a second event.
                                    if (_dataInterpolationEnabled)
                                    {
                                        WX_SensorMemoryDataAvailableEventArgs processedEventArgs;
                                        bool isHaveRemainData;
                                        // ProcessData gets the args with the placeholders still in
                                        // place, plus whether the magnetometer slots need the same
                                        // treatment.
                                        processedEventArgs = _memoryDataProcessing.ProcessData(eventArgs, _magDataInterpolationEnabled, out isHaveRemainData);
                                        if (processedEventArgs != null)
                                            MemoryDataAvailable(this, processedEventArgs);

                                        if (isHaveRemainData)
                                        {
                                            // Called right after ProcessData, with the same
                                            // magnetometer setting.
                                            processedEventArgs = _memoryDataProcessing.ProcessLastData(_magDataInterpolationEnabled);
                                            if (processedEventArgs != null)
                                                MemoryDataAvailable(this, processedEventArgs);
                                        }
                                    }
                                    else
                                    {
                                        // Layouts without placeholders, and packets that decoded
                                        // nothing, go to listeners unchanged.
                                        MemoryDataAvailable(this, eventArgs);
                                    }
                                }

                            }

                            // Restart the distance count at this marker, whether or not the
                            // previous packet was decoded.
                            _packetLengthCounter = 1;
                            // This must come after the decode. The decode read forward from the
                            // previous marker's position, and this marker's third word becomes the
                            // base for the next packet. Moving it earlier would make the header
                            // reads start inside the packet that has not arrived yet.
                            _packetIndex = _monintoringBufferIndex;
                        }
                        else
                            _packetLengthCounter++;

                        // The scan position moves one word per iteration and wraps at the ring
                        // end.
                        _monintoringBufferIndex++;
                        if (_monintoringBufferIndex == _circularBufferSize)
                            _monintoringBufferIndex = 0;
                    }
                    // Pause 2 ms after each processed read; the other queued reads stay pending
                    // meanwhile.
                    if (_executeSleep) Thread.Sleep(2);
                }

                // Requeue with the full request size, because FinishDataXfer left bLen at the byte
                // count received.
                bLen = _dataEndPointBufferSize;

                // Once stopping, slots are no longer requeued.
                if (TransferInProgress)
                {
                    // Requeues the same slot and buffers, which stay pinned by the LockNLoad
                    // frames under this call.
                    _device.DataEndPoint.BeginDataXfer(ref commandsBuffer[k], ref XferBuffer[k], ref bLen, ref oLaps[k]);

                    k++;
                    // Move to the next slot in queue order.
                    if (k == _endPointBufferQueueLen)
                        k = 0;
                }
            }
        }

        /// <summary>
        /// Decodes subpacket packetNumber of _sensorPacketBuffer into the shared sample arrays at
        /// the output slots that belong to that subpacket. samplesNumber returns how many slots per
        /// channel it covers. Raw values are offset binary around 32768. For a mode and rate pair
        /// without a branch here, nothing is written and samplesNumber is 0.
        /// </summary>
        private void SensorDataPacketDecoder(EmgImuAcqXType acqXType, int packetNumber, double imuAccelerometerAdcUnitToG, double imuGyroscopeAdcUnitToDPS, out int samplesNumber)
        {
            // Quaternion components of the current reading, scaled from 32-bit fixed point.
            float imuQ0, imuQ1, imuQ2, imuQ3;
            float imuQLenght;

            // Offset within this subpacket's output slots. A section that writes another array
            // sets it back to 0, and its final value becomes samplesNumber.
            int acquisitionDataIndex = 0;
            
            samplesNumber = 0;
            // Word offset of the subpacket in _sensorPacketBuffer.
            int startIndex = 0;
            // First output slot of the subpacket. It depends on both the subpacket number and the
            // rate.
            int startIndex2 = 0;

            switch (acqXType)
            {
                #region Write EMG0_IMU0

                case EmgImuAcqXType.Emg_2kHz:
                    {
                        switch (_outputRate)
                        {
                            // Only the 1000 Hz case writes for this layout.
                            case SamplingRate.Hz_500:
                                break;

                            case SamplingRate.Hz_1000:
                                {
                                    // This layout uses 20-word subpackets, so 32 of them fill the
                                    // 640 EMG slots.
                                    startIndex2 = packetNumber * 20;
                                    // Example: subpacket 3 reads words 60 to 79 into slots 60 to
                                    // 79.
                                    startIndex = packetNumber * 20;
                                    for (int j = 0; j < 20; j++)
                                    {
                                        // Offset binary: a raw 32768 decodes to 0.
                                        _emgSamples[startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + acquisitionDataIndex] - 32768) * XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                                        acquisitionDataIndex++;
                                    }
                                    break;
                                }
                            case SamplingRate.Hz_2000:
                                break;

                            case SamplingRate.Hz_4000:
                                break;

                            case SamplingRate.Hz_400:
                                break;

                            case SamplingRate.Hz_200:
                                break;
                        }
                        break;
                    }
                #endregion
                #region Write EMG1_IMU1

                case EmgImuAcqXType.Emg_4kHz:
                    {
                        switch (_outputRate)
                        {
                            case SamplingRate.Hz_500:
                                break;

                            case SamplingRate.Hz_1000:
                                break;

                            case SamplingRate.Hz_2000:
                                break;

                            case SamplingRate.Hz_4000:
                                break;

                            case SamplingRate.Hz_400:
                                break;

                            case SamplingRate.Hz_200:
                                break;
                        }
                        break;
                    }
                #endregion
                #region Write EMG0_IMU_AccMag

                case EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz:
                    {
                        switch (_outputRate)
                        {
                            case SamplingRate.Hz_500:
                                break;

                            case SamplingRate.Hz_1000:
                                {
                                    // Example: subpacket 2 reads words 64 to 95 and writes slots
                                    // 40 to 59.
                                    startIndex2 = packetNumber * 20;
                                    // Each 32-word subpacket holds 20 EMG samples in words 3-22
                                    // and one motion reading in words 23-31.
                                    startIndex = packetNumber * 32;
                                    for (int j = 0; j < 20; j++)
                                    {
                                        // Example: a raw 32868 gives 100 times the EMG constant.
                                        _emgSamples[startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3 + acquisitionDataIndex] - 32768) * XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                                        acquisitionDataIndex++;
                                    }
                                    // Motion readings use the same 20 slots as the EMG, starting
                                    // again at the subpacket's first slot.
                                    acquisitionDataIndex = 0;
                                    // Example: if imuAccelerometerAdcUnitToG is 2 / 32767, a raw
                                    // 16384 gives about -1.0 g.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                    // Gyroscope words 26 to 28 share slot 0 with the accelerometer
                                    // reading.
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    // Magnetometer values are 0.15 per count from the 32768
                                    // mid-point.
                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * 0.15);
                                    // Example: a raw 33768 gives 1000 * 0.15 = 150.
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 30] - 32768) * 0.15);
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 31] - 32768) * 0.15);

                                    // Slot 0 now holds the reading, so placeholders fill slots 1
                                    // to 19.
                                    acquisitionDataIndex++;
                                    // One reading per 20 output slots; the other 19 get the
                                    // placeholder.
                                    for (int j = 0; j < 19; j++)
                                    {
                                        // 100000 marks an output slot without a reading. Every
                                        // layout that writes it sets _dataInterpolationEnabled, so
                                        // these arrays pass through ProcessData before listeners
                                        // see them.
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;

                                        _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }
                                    break;
                                }
                            case SamplingRate.Hz_2000:
                                break;

                            case SamplingRate.Hz_4000:
                                break;

                            case SamplingRate.Hz_400:
                                break;

                            case SamplingRate.Hz_200:
                                break;
                        }
                        break;
                    }
                #endregion
                #region Write EMG1_IMU_AccOnly

                case EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz:
                    {
                        switch (_outputRate)
                        {
                            case SamplingRate.Hz_500:
                                break;

                            case SamplingRate.Hz_1000:
                                {
                                    startIndex2 = packetNumber * 20;
                                    // Example: subpacket 1 reads words 32 to 63 and writes slots
                                    // 20 to 39.
                                    startIndex = packetNumber * 32;
                                    for (int j = 0; j < 20; j++)
                                    {
                                        _emgSamples[startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3 + acquisitionDataIndex] - 32768) * XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                                        acquisitionDataIndex++;
                                    }
                                    // The EMG part is done; motion readings are indexed again from
                                    // slot 0 of this subpacket.
                                    acquisitionDataIndex = 0;
                                    // The first reading goes to slot 0: accelerometer from words
                                    // 23 to 25, gyroscope from words 26 to 28.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    // Two readings per 20 slots, at slots 0 and 10, with
                                    // placeholders between.
                                    for (int j = 0; j < 9; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // The second reading wraps within the subpacket: the
                                    // accelerometer comes from words 29-31 and the gyroscope from
                                    // words 0-2 of the same subpacket.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 30] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 31] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    // Slot 10 is written; placeholders fill slots 11 to 19.
                                    acquisitionDataIndex++;
                                    for (int j = 0; j < 9; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }
                                    break;
                                }
                            case SamplingRate.Hz_2000:
                                break;

                            case SamplingRate.Hz_4000:
                                break;

                            case SamplingRate.Hz_400:
                                break;

                            case SamplingRate.Hz_200:
                                break;
                        }
                        break;
                    }
                #endregion
                #region Write EMG0_IMU - Q

                case EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz:
                    {
                        switch (_outputRate)
                        {
                            case SamplingRate.Hz_500:
                                break;

                            case SamplingRate.Hz_1000:
                                {
                                    startIndex2 = packetNumber * 20;
                                    // Example: subpacket 4 reads words 128 to 159 and writes slots
                                    // 80 to 99.
                                    startIndex = packetNumber * 32;
                                    for (int j = 0; j < 20; j++)
                                    {
                                        _emgSamples[startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3 + acquisitionDataIndex] - 32768) * XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                                        acquisitionDataIndex++;
                                    }

                                    acquisitionDataIndex = 0;
                                    // Each component is a signed 32-bit value, high word first,
                                    // divided by 2^30. The ushort is promoted to int before the
                                    // shift, so a high word of 0x8000 or more lands in the sign
                                    // bit. For example, words 0x4000,0x0000 give 1.0 and words
                                    // 0xC000,0x0000 give -1.0.
                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 23] << 16 | _sensorPacketBuffer[startIndex + 24]) / 1073741824.0);
                                    // The other components use words 25-26, 27-28 and 29-30 the
                                    // same way.
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 25] << 16 | _sensorPacketBuffer[startIndex + 26]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 27] << 16 | _sensorPacketBuffer[startIndex + 28]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 29] << 16 | _sensorPacketBuffer[startIndex + 30]) / 1073741824.0);
                                    // A quaternion with all four components zero carries no
                                    // orientation, and dividing by its zero length would give NaN.
                                    // In that case the last normalised quaternion is kept and
                                    // repeated. Right after a start that is all zeros.
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        // Example: 0.5, 0.5, 0.5, 0.5 has length 1 and is kept as
                                        // it is; 2, 0, 0, 0 becomes 1, 0, 0, 0.
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));

                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    // The single quaternion in this subpacket fills all 20 output
                                    // slots.
                                    for (int j = 0; j < 20; j++)
                                    {
                                        // The quaternion is stored as q0, q2, -q1, q3. Every
                                        // quaternion branch in this file, the insole decoder
                                        // included, writes the same order and sign, so listeners
                                        // see one convention.
                                        _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                        _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                        _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                        _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                        acquisitionDataIndex++;
                                    }
                                    break;
                                }
                            case SamplingRate.Hz_2000:
                                break;

                            case SamplingRate.Hz_4000:
                                break;

                            case SamplingRate.Hz_400:
                                break;

                            case SamplingRate.Hz_200:
                                break;
                        }
                        break;
                    }
                #endregion
                #region Write EMG1_IMU - AG + M

                case EmgImuAcqXType.RawAccGyroMagData_400Hz:
                    {
                        switch (_outputRate)
                        {
                            case SamplingRate.Hz_500:
                                break;

                            case SamplingRate.Hz_1000:
                                {
                                    // Each 32-word subpacket holds four accelerometer/gyroscope
                                    // readings (words 0-5, 9-14, 15-20 and 23-28) and two
                                    // magnetometer readings (words 6-8 and 29-31).
                                    startIndex = packetNumber * 32;
                                    // Example: subpacket 1 reads words 32 to 63 and writes slots
                                    // 20 to 39.
                                    startIndex2 = packetNumber * 20;
                                    // Reading 1 goes to slot 0: accelerometer from words 0 to 2,
                                    // gyroscope from words 3 to 5.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 4] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 5] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    // At 1000 Hz the four readings land in slots 0, 5, 10 and 15 of
                                    // the 20, with placeholders between.
                                    for (int j = 0; j < 4; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Reading 2 goes to slot 5, from words 9 to 14.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 9] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 10] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 11] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 12] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 13] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 14] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    for (int j = 0; j < 4; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Reading 3 goes to slot 10, from words 15 to 20.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 15] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 16] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 17] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 18] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 19] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 20] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    for (int j = 0; j < 4; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Reading 4 goes to slot 15, from words 23 to 28.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    for (int j = 0; j < 4; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Magnetometer slots restart at 0: two readings, at slots 0
                                    // and 10.
                                    acquisitionDataIndex = 0;
                                    // Magnetometer reading 1 goes to slot 0, from words 6 to 8.
                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 6] - 32768) * 0.15);
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 7] - 32768) * 0.15);
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 8] - 32768) * 0.15);
                                    acquisitionDataIndex++;
                                    for (int j = 0; j < 9; j++)
                                    {
                                        _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Magnetometer reading 2 goes to slot 10, from words 29 to 31.
                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * 0.15);
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 30] - 32768) * 0.15);
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 31] - 32768) * 0.15);
                                    acquisitionDataIndex++;
                                    for (int j = 0; j < 9; j++)
                                    {
                                        _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }
                                    break;
                                }

                            case SamplingRate.Hz_2000:
                                break;

                            case SamplingRate.Hz_4000:
                                break;

                            case SamplingRate.Hz_400:
                                {
                                    startIndex = packetNumber * 32;
                                    // At 400 Hz each subpacket maps to 4 output slots, with no
                                    // accelerometer or gyroscope placeholders.
                                    startIndex2 = packetNumber * 4;
                                    // Slots 0 to 3 get the four readings from words 0-5, 9-14,
                                    // 15-20 and 23-28. Example: subpacket 5 writes slots 20 to 23.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 4] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 5] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 9] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 10] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 11] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 12] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 13] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 14] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 15] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 16] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 17] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 18] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 19] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 20] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    // Magnetometer readings go to slots 0 and 2, and placeholders
                                    // to slots 1 and 3.
                                    acquisitionDataIndex = 0;
                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 6] - 32768) * 0.15);
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 7] - 32768) * 0.15);
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 8] - 32768) * 0.15);
                                    acquisitionDataIndex++;

                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                    acquisitionDataIndex++;

                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * 0.15);
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 30] - 32768) * 0.15);
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 31] - 32768) * 0.15);
                                    acquisitionDataIndex++;

                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                    acquisitionDataIndex++;
                                    break;
                                }

                            case SamplingRate.Hz_200:
                                break;
                        }
                        break;
                    }
                #endregion
                #region Write EMG0_IMU_AccOnly - AG

                case EmgImuAcqXType.RawAccGyroData_500Hz:
                    {
                        switch (_outputRate)
                        {
                            case SamplingRate.Hz_500:
                                break;

                            case SamplingRate.Hz_1000:
                                {
                                    // Five accelerometer/gyroscope readings are packed back to
                                    // back in words 0-29.
                                    startIndex = packetNumber * 32;
                                    // Example: subpacket 4 reads words 128 to 159 and writes slots
                                    // 80 to 99.
                                    startIndex2 = packetNumber * 20;
                                    // Reading 1 goes to slot 0, from words 0 to 5.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 4] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 5] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    // At 1000 Hz the readings land in slots 0, 4, 8, 12 and 16, and
                                    // slots 17-19 get placeholders.
                                    for (int j = 0; j < 3; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Reading 2 goes to slot 4, from words 6 to 11.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 6] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 7] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 8] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 9] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 10] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 11] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    for (int j = 0; j < 3; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Reading 3 goes to slot 8, from words 12 to 17.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 12] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 13] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 14] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 15] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 16] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 17] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    for (int j = 0; j < 3; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Reading 4 goes to slot 12, from words 18 to 23.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 18] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 19] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 20] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 21] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 22] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    for (int j = 0; j < 3; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Reading 5 goes to slot 16, from words 24 to 29.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    for (int j = 0; j < 3; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }
                                    break;
                                }
                            case SamplingRate.Hz_2000:
                                break;

                            case SamplingRate.Hz_4000:
                                {
                                    startIndex = packetNumber * 32;
                                    // At 4000 Hz the five readings fill 5 slots per subpacket, so 20
                                    // subpackets give 100.
                                    startIndex2 = packetNumber * 5;
                                    // The readings go to consecutive slots with no placeholders.
                                    // Example: subpacket 3 writes slots 15 to 19.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 4] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 5] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 6] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 7] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 8] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 9] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 10] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 11] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 12] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 13] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 14] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 15] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 16] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 17] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 18] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 19] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 20] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 21] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 22] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;
                                    break;
                                }
                            case SamplingRate.Hz_400:
                                break;

                            case SamplingRate.Hz_200:
                                break;
                        }
                        break;
                    }
                #endregion
                #region Write IMU - Q

                case EmgImuAcqXType.Fused6xData_400Hz:
                case EmgImuAcqXType.Fused9xData_400Hz:
                    {
                        switch (_outputRate)
                        {
                            case SamplingRate.Hz_500:
                                break;

                            case SamplingRate.Hz_1000:
                                {
                                    // Four quaternions per subpacket, in words 0-7, 8-15, 16-23
                                    // and 24-31. At 1000 Hz each is repeated over 5 of the 20 slots;
                                    // at 400 Hz each fills one of 4 slots.
                                    startIndex = packetNumber * 32;
                                    // Example: subpacket 2 reads words 64 to 95 and writes slots
                                    // 40 to 59.
                                    startIndex2 = packetNumber * 20;
                                    // Quaternion 1, from words 0 to 7, fills slots 0 to 4.
                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 0] << 16 | _sensorPacketBuffer[startIndex + 1]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 2] << 16 | _sensorPacketBuffer[startIndex + 3]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 4] << 16 | _sensorPacketBuffer[startIndex + 5]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 6] << 16 | _sensorPacketBuffer[startIndex + 7]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));

                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    for (int j = 0; j < 5; j++)
                                    {
                                        _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                        _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                        _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                        _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                        acquisitionDataIndex++;
                                    }

                                    // Quaternion 2, from words 8 to 15, fills slots 5 to 9.
                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 8] << 16 | _sensorPacketBuffer[startIndex + 9]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 10] << 16 | _sensorPacketBuffer[startIndex + 11]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 12] << 16 | _sensorPacketBuffer[startIndex + 13]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 14] << 16 | _sensorPacketBuffer[startIndex + 15]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    for (int j = 0; j < 5; j++)
                                    {
                                        _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                        _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                        _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                        _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                        acquisitionDataIndex++;
                                    }

                                    // Quaternion 3, from words 16 to 23, fills slots 10 to 14.
                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 16] << 16 | _sensorPacketBuffer[startIndex + 17]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 18] << 16 | _sensorPacketBuffer[startIndex + 19]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 20] << 16 | _sensorPacketBuffer[startIndex + 21]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 22] << 16 | _sensorPacketBuffer[startIndex + 23]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) ||  imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    for (int j = 0; j < 5; j++)
                                    {
                                        _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                        _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                        _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                        _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                        acquisitionDataIndex++;
                                    }

                                    // Quaternion 4, from words 24 to 31, fills slots 15 to 19.
                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 24] << 16 | _sensorPacketBuffer[startIndex + 25]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 26] << 16 | _sensorPacketBuffer[startIndex + 27]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 28] << 16 | _sensorPacketBuffer[startIndex + 29]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 30] << 16 | _sensorPacketBuffer[startIndex + 31]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    for (int j = 0; j < 5; j++)
                                    {
                                        _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                        _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                        _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                        _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                        acquisitionDataIndex++;
                                    }
                                    break;
                                }
                            case SamplingRate.Hz_2000:
                                break;

                            case SamplingRate.Hz_4000:
                                break;

                            case SamplingRate.Hz_400:
                                {
                                    startIndex = packetNumber * 32;
                                    // Example: subpacket 5 writes slots 20 to 23, one quaternion
                                    // per slot.
                                    startIndex2 = packetNumber * 4;

                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 0] << 16 | _sensorPacketBuffer[startIndex + 1]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 2] << 16 | _sensorPacketBuffer[startIndex + 3]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 4] << 16 | _sensorPacketBuffer[startIndex + 5]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 6] << 16 | _sensorPacketBuffer[startIndex + 7]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));

                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;

                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 8] << 16 | _sensorPacketBuffer[startIndex + 9]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 10] << 16 | _sensorPacketBuffer[startIndex + 11]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 12] << 16 | _sensorPacketBuffer[startIndex + 13]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 14] << 16 | _sensorPacketBuffer[startIndex + 15]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;

                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 16] << 16 | _sensorPacketBuffer[startIndex + 17]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 18] << 16 | _sensorPacketBuffer[startIndex + 19]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 20] << 16 | _sensorPacketBuffer[startIndex + 21]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 22] << 16 | _sensorPacketBuffer[startIndex + 23]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;

                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 24] << 16 | _sensorPacketBuffer[startIndex + 25]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 26] << 16 | _sensorPacketBuffer[startIndex + 27]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 28] << 16 | _sensorPacketBuffer[startIndex + 29]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 30] << 16 | _sensorPacketBuffer[startIndex + 31]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;

                                    break;
                                }
                            case SamplingRate.Hz_200:
                                break;
                        }
                        break;
                    }
                #endregion
                #region Write IMU - AG + M + Q

                case EmgImuAcqXType.Mixed6xData_200Hz:
                case EmgImuAcqXType.Mixed9xData_200Hz:
                    {
                        switch (_outputRate)
                        {
                            case SamplingRate.Hz_500:
                                break;

                            case SamplingRate.Hz_1000:
                                {
                                    startIndex = packetNumber * 32;
                                    // Layout: words 0-5 and 23-28 are accelerometer/gyroscope,
                                    // 6-13 and 14-21 are quaternions, and 29-31 is the
                                    // magnetometer.
                                    startIndex2 = packetNumber * 20;
                                    // Example: subpacket 1 reads words 32 to 63 and writes slots
                                    // 20 to 39.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 4] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 5] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    // At 1000 Hz the two motion readings go to slots 0 and 10.
                                    for (int j = 0; j < 9; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // The second motion reading goes to slot 10, from words 23 to
                                    // 28.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    for (int j = 0; j < 9; j++)
                                    {
                                        _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Magnetometer: one reading at slot 0, with placeholders in
                                    // the other 19.
                                    acquisitionDataIndex = 0;
                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * 0.15);
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 30] - 32768) * 0.15);
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 31] - 32768) * 0.15);
                                    acquisitionDataIndex++;
                                    for (int j = 0; j < 19; j++)
                                    {
                                        _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                        _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                        _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                        acquisitionDataIndex++;
                                    }

                                    // Quaternions restart at slot 0, and at 1000 Hz each one covers
                                    // 10 slots.
                                    acquisitionDataIndex = 0;
                                    // Quaternion 1, from words 6 to 13, fills slots 0 to 9.
                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 6] << 16 | _sensorPacketBuffer[startIndex + 7]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 8] << 16 | _sensorPacketBuffer[startIndex + 9]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 10] << 16 | _sensorPacketBuffer[startIndex + 11]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 12] << 16 | _sensorPacketBuffer[startIndex + 13]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    for (int j = 0; j < 10; j++)
                                    {
                                        _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                        _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                        _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                        _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                        acquisitionDataIndex++;
                                    }

                                    // Quaternion 2, from words 14 to 21, fills slots 10 to 19.
                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 14] << 16 | _sensorPacketBuffer[startIndex + 15]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 16] << 16 | _sensorPacketBuffer[startIndex + 17]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 18] << 16 | _sensorPacketBuffer[startIndex + 19]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 20] << 16 | _sensorPacketBuffer[startIndex + 21]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    for (int j = 0; j < 10; j++)
                                    {
                                        _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                        _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                        _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                        _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                        acquisitionDataIndex++;
                                    }
                                    break;
                                }
                            case SamplingRate.Hz_2000:
                                break;

                            case SamplingRate.Hz_4000:
                                break;

                            case SamplingRate.Hz_400:
                                {
                                    startIndex = packetNumber * 32;
                                    // Motion readings go to slots 0 and 2, with placeholders at
                                    // slots 1 and 3. Example: subpacket 3 writes slots 12 to 15.
                                    startIndex2 = packetNumber * 4;
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 4] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 5] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                    acquisitionDataIndex++;

                                    // The magnetometer reading goes to slot 0, with placeholders
                                    // in slots 1 and 2.
                                    acquisitionDataIndex = 0;
                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * 0.15);
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 30] - 32768) * 0.15);
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 31] - 32768) * 0.15);
                                    acquisitionDataIndex++;

                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                    acquisitionDataIndex++;

                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                    acquisitionDataIndex++;

                                    // Each quaternion fills two of the four slots: words 6 to 13
                                    // fill slots 0 and 1, and words 14 to 21 fill slots 2 and 3.
                                    acquisitionDataIndex = 0;
                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 6] << 16 | _sensorPacketBuffer[startIndex + 7]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 8] << 16 | _sensorPacketBuffer[startIndex + 9]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 10] << 16 | _sensorPacketBuffer[startIndex + 11]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 12] << 16 | _sensorPacketBuffer[startIndex + 13]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;

                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 14] << 16 | _sensorPacketBuffer[startIndex + 15]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 16] << 16 | _sensorPacketBuffer[startIndex + 17]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 18] << 16 | _sensorPacketBuffer[startIndex + 19]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 20] << 16 | _sensorPacketBuffer[startIndex + 21]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;
                                    break;
                                }
                            case SamplingRate.Hz_200:
                                {
                                    startIndex = packetNumber * 32;
                                    // At 200 Hz each subpacket maps to 2 output slots.
                                    startIndex2 = packetNumber * 2;
                                    // Slot 0 comes from words 0 to 5 and slot 1 from words 23 to
                                    // 28, with no placeholders. Example: subpacket 7 writes slots
                                    // 14 and 15.
                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 3] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 4] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 5] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    _accelerometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                    _accelerometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                    _gyroscopeSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    _gyroscopeSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                    acquisitionDataIndex++;

                                    // The magnetometer reading goes to slot 0, with a placeholder
                                    // in slot 1.
                                    acquisitionDataIndex = 0;
                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * 0.15);
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 30] - 32768) * 0.15);
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = (float)((_sensorPacketBuffer[startIndex + 31] - 32768) * 0.15);
                                    acquisitionDataIndex++;

                                    _magnetometerSamples[0, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[1, startIndex2 + acquisitionDataIndex] = 100000;
                                    _magnetometerSamples[2, startIndex2 + acquisitionDataIndex] = 100000;
                                    acquisitionDataIndex++;

                                    // One quaternion per slot: words 6 to 13 go to slot 0, and
                                    // words 14 to 21 to slot 1.
                                    acquisitionDataIndex = 0;
                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 6] << 16 | _sensorPacketBuffer[startIndex + 7]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 8] << 16 | _sensorPacketBuffer[startIndex + 9]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 10] << 16 | _sensorPacketBuffer[startIndex + 11]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 12] << 16 | _sensorPacketBuffer[startIndex + 13]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;

                                    imuQ0 = (float)((_sensorPacketBuffer[startIndex + 14] << 16 | _sensorPacketBuffer[startIndex + 15]) / 1073741824.0);
                                    imuQ1 = (float)((_sensorPacketBuffer[startIndex + 16] << 16 | _sensorPacketBuffer[startIndex + 17]) / 1073741824.0);
                                    imuQ2 = (float)((_sensorPacketBuffer[startIndex + 18] << 16 | _sensorPacketBuffer[startIndex + 19]) / 1073741824.0);
                                    imuQ3 = (float)((_sensorPacketBuffer[startIndex + 20] << 16 | _sensorPacketBuffer[startIndex + 21]) / 1073741824.0);
                                    if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                    {
                                        imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                        _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                        _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                        _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                        _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                    }
                                    _imuSamples[0, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[0];
                                    _imuSamples[1, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[2];
                                    _imuSamples[2, startIndex2 + acquisitionDataIndex] = -_imuSampleCheck[1];
                                    _imuSamples[3, startIndex2 + acquisitionDataIndex] = _imuSampleCheck[3];
                                    acquisitionDataIndex++;
                                    break;
                                }
                        }
                        break;
                    }
                #endregion
            }

            // The count is the index after the last section written. Sections reset the index to
            // 0, so the count reflects only the branch's final section.
            samplesNumber = acquisitionDataIndex;
        }

        /// <summary>
        /// Decodes insole subpacket packetNumber (32 words) into _insoleSamples and the insole IMU
        /// arrays. It writes at the running _insoleSampleNumber and _insoleImuSampleNumber, which
        /// advance as scans complete and are reset per packet by the caller. In the mixed modes,
        /// even subpackets hold pressure data and odd ones hold IMU data.
        /// </summary>
        private void InsoleDataPacketDecoder(InsoleRfAcqType insoleRfAcqType, int packetNumber, double imuAccelerometerAdcUnitToG, double imuGyroscopeAdcUnitToDPS)
        {
            int temp;
            int i;
            float imuQ0, imuQ1, imuQ2, imuQ3;
            float imuQLenght;

            // Word offset of the subpacket. The output index comes from the running scan counters
            // instead.
            int startIndex;
            switch (insoleRfAcqType)
            {
                case InsoleRfAcqType.Insole_100Hz:
                    {
                        // Example: subpacket 3 reads words 96 to 127.
                        startIndex = packetNumber * 32;
                        int j = 0;
                        for (i = 0; i < 32; i++)
                        {
                            // Each word holds two 8-bit channels, high byte first, at 3.125 per
                            // count. 32 words give all 64 channels, and a full count of 255 gives
                            // 796.875.
                            temp = (byte)(_sensorPacketBuffer[startIndex + i] >> 8);
                            // Example: word 0 fills channels 0 and 1, and word 31 fills channels
                            // 62 and 63.
                            _insoleSamples[j, _insoleSampleNumber] = (float)(temp * 3.125);
                            j++;

                            temp = (byte)(_sensorPacketBuffer[startIndex + i]);
                            _insoleSamples[j, _insoleSampleNumber] = (float)(temp * 3.125);
                            j++;
                        }
                        // One scan per subpacket, so a full packet gives 20.
                        _insoleSampleNumber++;
                        break;
                    }
                case InsoleRfAcqType.InsoleHighRes_100Hz:
                    {
                        startIndex = packetNumber * 32;
                        // The 12-bit mode spreads one 64-channel scan over two subpackets. Even
                        // subpackets hold channels 0-31 and odd ones hold 32-63, and the scan is
                        // counted only after the odd half. If the payload ends after an even
                        // subpacket, that half is written but not counted.
                        switch (packetNumber % 2)
                        {
                            case 0: // First half of the channels
                                int j = 0;
                                // Channels 0 to 31 come from words 0 to 31 of the even subpacket.
                                for (i = 0; i < 32; i++)
                                {
                                    // 0.01220703125 per count, so 4095 gives about 49.99.
                                    _insoleSamples[j, _insoleSampleNumber] = (float)(_sensorPacketBuffer[startIndex + i] * 0.01220703125);
                                    j++;
                                }
                                break;

                            case 1: // Second half of the channels
                                // Channels 32 to 63 come from words 0 to 31 of the odd subpacket.
                                j = 32;
                                for (i = 0; i < 32; i++)
                                {
                                    _insoleSamples[j, _insoleSampleNumber] = (float)(_sensorPacketBuffer[startIndex + i] * 0.01220703125);
                                    j++;
                                }
                                // The scan is counted after its second half, which gives 10 per
                                // full packet.
                                _insoleSampleNumber++;
                                break;
                        }
                        break;
                    }
                case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                    {
                        startIndex = packetNumber * 32;
                        // Parity picks the content: even subpackets carry pressure data and odd
                        // ones carry IMU data.
                        switch (packetNumber % 2)
                        {
                            case 0: // Insole
                                int j = 0;
                                for (i = 0; i < 32; i++)
                                {
                                    temp = (byte)(_sensorPacketBuffer[startIndex + i] >> 8);
                                    _insoleSamples[j, _insoleSampleNumber] = (float)(temp * 3.125);
                                    j++;

                                    temp = (byte)(_sensorPacketBuffer[startIndex + i]);
                                    _insoleSamples[j, _insoleSampleNumber] = (float)(temp * 3.125);
                                    j++;
                                }
                                // One pressure scan per even subpacket, so 10 per full packet.
                                _insoleSampleNumber++;
                                break;

                            case 1: // IMU
                                // Five accelerometer/gyroscope readings sit back to back in words
                                // 0-29, each one a new IMU scan. Ten odd subpackets give 50,
                                // within the 100 allotted.
                                _insoleAccelerometerSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuAccelerometerAdcUnitToG);
                                // Scan 1 of this subpacket, from words 0 to 5.
                                _insoleAccelerometerSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleGyroscopeSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 3] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 4] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 5] - 32768) * imuGyroscopeAdcUnitToDPS);
                                // Each reading advances the IMU scan index, five times per odd
                                // subpacket.
                                _insoleImuSampleNumber++;

                                // Scan 2, from words 6 to 11.
                                _insoleAccelerometerSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 6] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 7] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 8] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleGyroscopeSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 9] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 10] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 11] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleImuSampleNumber++;

                                // Scan 3, from words 12 to 17.
                                _insoleAccelerometerSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 12] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 13] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 14] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleGyroscopeSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 15] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 16] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 17] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleImuSampleNumber++;

                                // Scan 4, from words 18 to 23.
                                _insoleAccelerometerSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 18] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 19] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 20] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleGyroscopeSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 21] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 22] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleImuSampleNumber++;

                                // Scan 5, from words 24 to 29.
                                _insoleAccelerometerSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleGyroscopeSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 29] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleImuSampleNumber++;
                                break;
                        }
                        break;
                    }
                case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                    {
                        startIndex = packetNumber * 32;
                        switch (packetNumber % 2)
                        {
                            case 0: // Insole
                                int j = 0;
                                for (i = 0; i < 32; i++)
                                {
                                    temp = (byte)(_sensorPacketBuffer[startIndex + i] >> 8);
                                    _insoleSamples[j, _insoleSampleNumber] = (float)(temp * 3.125);
                                    j++;

                                    temp = (byte)(_sensorPacketBuffer[startIndex + i]);
                                    _insoleSamples[j, _insoleSampleNumber] = (float)(temp * 3.125);
                                    j++;
                                }
                                _insoleSampleNumber++;
                                break;

                            case 1: // IMU
                                // Four quaternions per subpacket, one IMU scan each, decoded and
                                // reordered as in the sensor decoder.
                                imuQ0 = (float)((_sensorPacketBuffer[startIndex + 0] << 16 | _sensorPacketBuffer[startIndex + 1]) / 1073741824.0);
                                // The 32-bit composition and the 2^30 scale are the same as in the
                                // sensor decoder; words 0 to 7 form the first quaternion.
                                imuQ1 = (float)((_sensorPacketBuffer[startIndex + 2] << 16 | _sensorPacketBuffer[startIndex + 3]) / 1073741824.0);
                                imuQ2 = (float)((_sensorPacketBuffer[startIndex + 4] << 16 | _sensorPacketBuffer[startIndex + 5]) / 1073741824.0);
                                imuQ3 = (float)((_sensorPacketBuffer[startIndex + 6] << 16 | _sensorPacketBuffer[startIndex + 7]) / 1073741824.0);
                                // The zero fallback uses _imuSampleCheck, which the sensor decoder
                                // also writes.
                                if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                {
                                    imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));

                                    _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                    _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                    _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                    _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                }
                                // The same q0, q2, -q1, q3 order as in the sensor decoder.
                                _insoleImuSamples[0, _insoleImuSampleNumber] = _imuSampleCheck[0];
                                _insoleImuSamples[1, _insoleImuSampleNumber] = _imuSampleCheck[2];
                                _insoleImuSamples[2, _insoleImuSampleNumber] = -_imuSampleCheck[1];
                                _insoleImuSamples[3, _insoleImuSampleNumber] = _imuSampleCheck[3];
                                _insoleImuSampleNumber++;

                                // Quaternion 2, from words 8 to 15.
                                imuQ0 = (float)((_sensorPacketBuffer[startIndex + 8] << 16 | _sensorPacketBuffer[startIndex + 9]) / 1073741824.0);
                                imuQ1 = (float)((_sensorPacketBuffer[startIndex + 10] << 16 | _sensorPacketBuffer[startIndex + 11]) / 1073741824.0);
                                imuQ2 = (float)((_sensorPacketBuffer[startIndex + 12] << 16 | _sensorPacketBuffer[startIndex + 13]) / 1073741824.0);
                                imuQ3 = (float)((_sensorPacketBuffer[startIndex + 14] << 16 | _sensorPacketBuffer[startIndex + 15]) / 1073741824.0);
                                if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                {
                                    imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                    _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                    _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                    _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                    _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                }
                                _insoleImuSamples[0, _insoleImuSampleNumber] = _imuSampleCheck[0];
                                _insoleImuSamples[1, _insoleImuSampleNumber] = _imuSampleCheck[2];
                                _insoleImuSamples[2, _insoleImuSampleNumber] = -_imuSampleCheck[1];
                                _insoleImuSamples[3, _insoleImuSampleNumber] = _imuSampleCheck[3];
                                _insoleImuSampleNumber++;

                                // Quaternion 3, from words 16 to 23.
                                imuQ0 = (float)((_sensorPacketBuffer[startIndex + 16] << 16 | _sensorPacketBuffer[startIndex + 17]) / 1073741824.0);
                                imuQ1 = (float)((_sensorPacketBuffer[startIndex + 18] << 16 | _sensorPacketBuffer[startIndex + 19]) / 1073741824.0);
                                imuQ2 = (float)((_sensorPacketBuffer[startIndex + 20] << 16 | _sensorPacketBuffer[startIndex + 21]) / 1073741824.0);
                                imuQ3 = (float)((_sensorPacketBuffer[startIndex + 22] << 16 | _sensorPacketBuffer[startIndex + 23]) / 1073741824.0);
                                if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                {
                                    imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                    _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                    _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                    _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                    _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                }
                                _insoleImuSamples[0, _insoleImuSampleNumber] = _imuSampleCheck[0];
                                _insoleImuSamples[1, _insoleImuSampleNumber] = _imuSampleCheck[2];
                                _insoleImuSamples[2, _insoleImuSampleNumber] = -_imuSampleCheck[1];
                                _insoleImuSamples[3, _insoleImuSampleNumber] = _imuSampleCheck[3];
                                _insoleImuSampleNumber++;

                                // Quaternion 4, from words 24 to 31.
                                imuQ0 = (float)((_sensorPacketBuffer[startIndex + 24] << 16 | _sensorPacketBuffer[startIndex + 25]) / 1073741824.0);
                                imuQ1 = (float)((_sensorPacketBuffer[startIndex + 26] << 16 | _sensorPacketBuffer[startIndex + 27]) / 1073741824.0);
                                imuQ2 = (float)((_sensorPacketBuffer[startIndex + 28] << 16 | _sensorPacketBuffer[startIndex + 29]) / 1073741824.0);
                                imuQ3 = (float)((_sensorPacketBuffer[startIndex + 30] << 16 | _sensorPacketBuffer[startIndex + 31]) / 1073741824.0);
                                if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                {
                                    imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                    _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                    _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                    _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                    _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                }
                                _insoleImuSamples[0, _insoleImuSampleNumber] = _imuSampleCheck[0];
                                _insoleImuSamples[1, _insoleImuSampleNumber] = _imuSampleCheck[2];
                                _insoleImuSamples[2, _insoleImuSampleNumber] = -_imuSampleCheck[1];
                                _insoleImuSamples[3, _insoleImuSampleNumber] = _imuSampleCheck[3];
                                _insoleImuSampleNumber++;
                                // Four IMU scans per odd subpacket, so 40 per full packet.
                                break;
                        }
                        break;
                    }
                case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                    {
                        startIndex = packetNumber * 32;
                        switch (packetNumber % 2)
                        {
                            case 0: // Insole
                                int j = 0;
                                for (i = 0; i < 32; i++)
                                {
                                    temp = (byte)(_sensorPacketBuffer[startIndex + i] >> 8);
                                    _insoleSamples[j, _insoleSampleNumber] = (float)(temp * 3.125);
                                    j++;

                                    temp = (byte)(_sensorPacketBuffer[startIndex + i]);
                                    _insoleSamples[j, _insoleSampleNumber] = (float)(temp * 3.125);
                                    j++;
                                }
                                _insoleSampleNumber++;
                                break;

                            case 1: // IMU
                                // Each subpacket carries two readings, each pairing an
                                // accelerometer/gyroscope sample with a quaternion under one scan
                                // index: words 0-5 with 6-13, then 23-28 with 14-21. The index
                                // advances only after the quaternion is written, so both arrays
                                // share it.
                                _insoleAccelerometerSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 0] - 32768) * imuAccelerometerAdcUnitToG);
                                // Reading 1: accelerometer from words 0 to 2 and gyroscope from
                                // words 3 to 5, at the current scan index.
                                _insoleAccelerometerSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 1] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 2] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleGyroscopeSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 3] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 4] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 5] - 32768) * imuGyroscopeAdcUnitToDPS);

                                // Its quaternion, from words 6 to 13, is written at the same
                                // index.
                                imuQ0 = (float)((_sensorPacketBuffer[startIndex + 6] << 16 | _sensorPacketBuffer[startIndex + 7]) / 1073741824.0);
                                imuQ1 = (float)((_sensorPacketBuffer[startIndex + 8] << 16 | _sensorPacketBuffer[startIndex + 9]) / 1073741824.0);
                                imuQ2 = (float)((_sensorPacketBuffer[startIndex + 10] << 16 | _sensorPacketBuffer[startIndex + 11]) / 1073741824.0);
                                imuQ3 = (float)((_sensorPacketBuffer[startIndex + 12] << 16 | _sensorPacketBuffer[startIndex + 13]) / 1073741824.0);
                                if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                {
                                    imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                    _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                    _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                    _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                    _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                }
                                _insoleImuSamples[0, _insoleImuSampleNumber] = _imuSampleCheck[0];
                                _insoleImuSamples[1, _insoleImuSampleNumber] = _imuSampleCheck[2];
                                _insoleImuSamples[2, _insoleImuSampleNumber] = -_imuSampleCheck[1];
                                _insoleImuSamples[3, _insoleImuSampleNumber] = _imuSampleCheck[3];
                                // The index advances only now, after the paired quaternion.
                                _insoleImuSampleNumber++;

                                // Reading 2: words 23 to 28, at the next index.
                                _insoleAccelerometerSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 23] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 24] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleAccelerometerSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 25] - 32768) * imuAccelerometerAdcUnitToG);
                                _insoleGyroscopeSamples[0, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 26] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[1, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 27] - 32768) * imuGyroscopeAdcUnitToDPS);
                                _insoleGyroscopeSamples[2, _insoleImuSampleNumber] = (float)((_sensorPacketBuffer[startIndex + 28] - 32768) * imuGyroscopeAdcUnitToDPS);

                                // Its quaternion, from words 14 to 21.
                                imuQ0 = (float)((_sensorPacketBuffer[startIndex + 14] << 16 | _sensorPacketBuffer[startIndex + 15]) / 1073741824.0);
                                imuQ1 = (float)((_sensorPacketBuffer[startIndex + 16] << 16 | _sensorPacketBuffer[startIndex + 17]) / 1073741824.0);
                                imuQ2 = (float)((_sensorPacketBuffer[startIndex + 18] << 16 | _sensorPacketBuffer[startIndex + 19]) / 1073741824.0);
                                imuQ3 = (float)((_sensorPacketBuffer[startIndex + 20] << 16 | _sensorPacketBuffer[startIndex + 21]) / 1073741824.0);
                                if (!(imuQ0 == 0 && imuQ1 == 0 && imuQ2 == 0) || imuQ3 != 0)
                                {
                                    imuQLenght = (float)Math.Sqrt((imuQ0 * imuQ0) + (imuQ1 * imuQ1) + (imuQ2 * imuQ2) + (imuQ3 * imuQ3));
                                    _imuSampleCheck[0] = imuQ0 / imuQLenght;
                                    _imuSampleCheck[1] = imuQ1 / imuQLenght;
                                    _imuSampleCheck[2] = imuQ2 / imuQLenght;
                                    _imuSampleCheck[3] = imuQ3 / imuQLenght;
                                }
                                _insoleImuSamples[0, _insoleImuSampleNumber] = _imuSampleCheck[0];
                                _insoleImuSamples[1, _insoleImuSampleNumber] = _imuSampleCheck[2];
                                _insoleImuSamples[2, _insoleImuSampleNumber] = -_imuSampleCheck[1];
                                _insoleImuSamples[3, _insoleImuSampleNumber] = _imuSampleCheck[3];
                                // Two IMU scans per odd subpacket, so 20 per full packet.
                                _insoleImuSampleNumber++;
                                break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Turns remote control subpacket packetNumber (20 words) into event flags, one flag word
        /// per output slot. Bits 0-5 of each word are internal events, and bit 6 is the external
        /// input, compared against _externalEventActiveLevel. A bit is reported once when it turns
        /// on. It is reported again only after it has stayed off for _eventFilterScanDelay
        /// consecutive scans. This filter state carries over between packets and is reset only by a
        /// new start. samplesNumber is the slot count for the rate; 500 Hz writes nothing and
        /// returns 0.
        /// </summary>
        private void RemoteControlDataPacketDecoder(int packetNumber, out int samplesNumber)
        {
            // Subpacket j starts at word j*20, so 32 subpackets cover the 640-word payload.
            int startIndex = packetNumber * 20;
            int startIndex2 = 0;

            switch (_outputRate)
            {
                // Nothing is cleared or written at 500 Hz.
                case SamplingRate.Hz_500:
                    break;

                case SamplingRate.Hz_1000:
                    // Output slots are cleared first, because flags are OR-ed into them below.
                    startIndex2 = packetNumber * 20;
                    // Example: subpacket 2 clears slots 40 to 59.
                    for (int j = 0; j < 20; j++) _remoteControlEvents[startIndex2 + j] = 0;
                    break;

                case SamplingRate.Hz_2000:
                    // Example: subpacket 2 uses slots 20 to 29.
                    startIndex2 = packetNumber * 10;
                    for (int j = 0; j < 10; j++) _remoteControlEvents[startIndex2 + j] = 0;
                    break;

                case SamplingRate.Hz_4000:
                    // Example: subpacket 2 uses slots 10 to 14.
                    startIndex2 = packetNumber * 5;
                    for (int j = 0; j < 5; j++) _remoteControlEvents[startIndex2 + j] = 0;
                    break;

                case SamplingRate.Hz_400:
                    // Example: subpacket 2 uses slots 8 to 11.
                    startIndex2 = packetNumber * 4;
                    for (int j = 0; j < 4; j++) _remoteControlEvents[startIndex2 + j] = 0;
                    break;

                case SamplingRate.Hz_200:
                    // Example: subpacket 2 uses slots 4 and 5.
                    startIndex2 = packetNumber * 2;
                    for (int j = 0; j < 2; j++) _remoteControlEvents[startIndex2 + j] = 0;
                    break;
            }

            int tempIndex;
            ushort mask;
            int rcVal;
            
            tempIndex = 0;
            samplesNumber = 0;
            switch (_outputRate)
            {
                case SamplingRate.Hz_500:
                    break;

                case SamplingRate.Hz_1000:
                    // Bit 0 comes first; the mask moves up one bit per pass.
                    mask = 0x0001;
                    // j indexes the per-bit filter arrays.
                    for (int j = 0; j < 6; j++)
                    {
                        // Each bit pass reads the subpacket again from its first word.
                        tempIndex = 0;
                        // At 1000 Hz every word is one scan and one output slot. The other rates
                        // below read every 2nd, 4th, 5th or 10th word, giving 10, 5, 4 or 2 slots.
                        for (int k = 0; k < 20; k++)
                        {
                            // rcVal is 1 when this scan has the bit set.
                            rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                            if (rcVal == 0)
                            {
                                // Off scan: count down. When the count reaches 0 after a report,
                                // the bit is re-armed. Example at 1000 Hz: 21 consecutive off scans
                                // re-arm it, and one on scan in between restarts the count.
                                if (_internalEventsOFFFilterCount[j] > 0) _internalEventsOFFFilterCount[j]--;
                                // Re-arming needs a previous report, shown by the activated flag
                                // being false, and the off count at 0.
                                if (_isInternalEventsFirstTimeDeactivated[j] && !_isInternalEventsFirstTimeActivated[j] && (_internalEventsOFFFilterCount[j] == 0))
                                {
                                    _isInternalEventsFirstTimeDeactivated[j] = false;
                                    _isInternalEventsFirstTimeActivated[j] = true;
                                }
                            }
                            if (rcVal != 0)
                            {
                                // On scan: restart the off count. The bit is reported only if it
                                // is armed, and reporting it disarms it, so a bit held on yields a
                                // single flag.
                                _internalEventsOFFFilterCount[j] = _eventFilterScanDelay;
                                if (_isInternalEventsFirstTimeActivated[j])
                                {
                                    _isInternalEventsFirstTimeActivated[j] = false;
                                    _isInternalEventsFirstTimeDeactivated[j] = true;
                                    // The flag marks the slot of the scan where the bit turned on.
                                    // Several bits can share one slot word.
                                    _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                                }
                            }
                            tempIndex++;
                        }
                        // Move to the next internal event bit; six shifts cover bits 0-5.
                        mask <<= 1;
                    }

                    // Bit 6 is the external input, with its own counter and flags.
                    mask = 0x0040;
                    tempIndex = 0;
                    for (int k = 0; k < 20; k++)
                    {
                        rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                        // For the external input, "on" means the bit equals the configured active
                        // level, so an active-low input is handled by passing 0. rcVal is only
                        // ever 0 or 1, so any other level makes every scan count as off.
                        if (rcVal != _externalEventActiveLevel)
                        {
                            // Example at 200 Hz with a delay of 3: three consecutive off scans
                            // re-arm the input.
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;
                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated && (_externalEventOFFFilterCount == 0))
                            {
                                _isExternalEventFirstTimeDeactivated = false;
                                _isExternalEventFirstTimeActivated = true;
                            }
                        }
                        if (rcVal == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;
                                // Bit 6 marks the slot where the input reached its active level.
                                _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                            }
                        }
                        tempIndex++;
                    }
                    // A full packet at 1000 Hz gives 32 * 20 = 640 slots.
                    samplesNumber = 20;
                    break;

                case SamplingRate.Hz_2000:
                    mask = 0x0001;
                    for (int j = 0; j < 6; j++)
                    {
                        tempIndex = 0;
                        // Every second word is a scan: words 0, 2, ..., 18.
                        for (int k = 0; k < 10; k++)
                        {
                            rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                            if (rcVal == 0)
                            {
                                if (_internalEventsOFFFilterCount[j] > 0) _internalEventsOFFFilterCount[j]--;
                                if (_isInternalEventsFirstTimeDeactivated[j] && !_isInternalEventsFirstTimeActivated[j] && (_internalEventsOFFFilterCount[j] == 0))
                                {
                                    _isInternalEventsFirstTimeDeactivated[j] = false;
                                    _isInternalEventsFirstTimeActivated[j] = true;
                                }
                            }
                            if (rcVal != 0)
                            {
                                _internalEventsOFFFilterCount[j] = _eventFilterScanDelay;
                                if (_isInternalEventsFirstTimeActivated[j])
                                {
                                    _isInternalEventsFirstTimeActivated[j] = false;
                                    _isInternalEventsFirstTimeDeactivated[j] = true;
                                    _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                                }
                            }
                            tempIndex += 2;
                        }
                        mask <<= 1;
                    }

                    mask = 0x0040;
                    tempIndex = 0;
                    for (int k = 0; k < 10; k++)
                    {
                        rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                        if (rcVal != _externalEventActiveLevel)
                        {
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;
                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated && (_externalEventOFFFilterCount == 0))
                            {
                                _isExternalEventFirstTimeDeactivated = false;
                                _isExternalEventFirstTimeActivated = true;
                            }
                        }
                        if (rcVal == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;
                                _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                            }
                        }
                        tempIndex += 2;
                    }
                    // A full packet at 2000 Hz gives 320 slots.
                    samplesNumber = 10;
                    break;

                case SamplingRate.Hz_4000:
                    mask = 0x0001;
                    for (int j = 0; j < 6; j++)
                    {
                        tempIndex = 0;
                        // Scans at words 0, 4, 8, 12 and 16.
                        for (int k = 0; k < 5; k++)
                        {
                            rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                            if (rcVal == 0)
                            {
                                if (_internalEventsOFFFilterCount[j] > 0) _internalEventsOFFFilterCount[j]--;
                                if (_isInternalEventsFirstTimeDeactivated[j] && !_isInternalEventsFirstTimeActivated[j] && (_internalEventsOFFFilterCount[j] == 0))
                                {
                                    _isInternalEventsFirstTimeDeactivated[j] = false;
                                    _isInternalEventsFirstTimeActivated[j] = true;
                                }
                            }
                            if (rcVal != 0)
                            {
                                _internalEventsOFFFilterCount[j] = _eventFilterScanDelay;
                                if (_isInternalEventsFirstTimeActivated[j])
                                {
                                    _isInternalEventsFirstTimeActivated[j] = false;
                                    _isInternalEventsFirstTimeDeactivated[j] = true;
                                    _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                                }
                            }
                            tempIndex += 4;
                        }
                        mask <<= 1;
                    }

                    mask = 0x0040;
                    tempIndex = 0;
                    for (int k = 0; k < 5; k++)
                    {
                        rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                        if (rcVal != _externalEventActiveLevel)
                        {
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;
                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated && (_externalEventOFFFilterCount == 0))
                            {
                                _isExternalEventFirstTimeDeactivated = false;
                                _isExternalEventFirstTimeActivated = true;
                            }
                        }
                        if (rcVal == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;
                                _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                            }
                        }
                        tempIndex += 4;
                    }
                    // A full packet at 4000 Hz gives 160 slots.
                    samplesNumber = 5;
                    break;

                case SamplingRate.Hz_400:
                    mask = 0x0001;
                    for (int j = 0; j < 6; j++)
                    {
                        tempIndex = 0;
                        // Scans at words 0, 5, 10 and 15.
                        for (int k = 0; k < 4; k++)
                        {
                            rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                            if (rcVal == 0)
                            {
                                if (_internalEventsOFFFilterCount[j] > 0) _internalEventsOFFFilterCount[j]--;
                                if (_isInternalEventsFirstTimeDeactivated[j] && !_isInternalEventsFirstTimeActivated[j] && (_internalEventsOFFFilterCount[j] == 0))
                                {
                                    _isInternalEventsFirstTimeDeactivated[j] = false;
                                    _isInternalEventsFirstTimeActivated[j] = true;
                                }
                            }
                            if (rcVal != 0)
                            {
                                _internalEventsOFFFilterCount[j] = _eventFilterScanDelay;
                                if (_isInternalEventsFirstTimeActivated[j])
                                {
                                    _isInternalEventsFirstTimeActivated[j] = false;
                                    _isInternalEventsFirstTimeDeactivated[j] = true;
                                    _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                                }
                            }
                            tempIndex += 5;
                        }
                        mask <<= 1;
                    }

                    mask = 0x0040;
                    tempIndex = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                        if (rcVal != _externalEventActiveLevel)
                        {
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;
                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated && (_externalEventOFFFilterCount == 0))
                            {
                                _isExternalEventFirstTimeDeactivated = false;
                                _isExternalEventFirstTimeActivated = true;
                            }
                        }
                        if (rcVal == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;
                                _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                            }
                        }
                        tempIndex += 5;
                    }
                    // A full packet at 400 Hz gives 128 slots.
                    samplesNumber = 4;
                    break;

                case SamplingRate.Hz_200:
                    mask = 0x0001;
                    for (int j = 0; j < 6; j++)
                    {
                        tempIndex = 0;
                        // Scans at words 0 and 10.
                        for (int k = 0; k < 2; k++)
                        {
                            rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                            if (rcVal == 0)
                            {
                                if (_internalEventsOFFFilterCount[j] > 0) _internalEventsOFFFilterCount[j]--;
                                if (_isInternalEventsFirstTimeDeactivated[j] && !_isInternalEventsFirstTimeActivated[j] && (_internalEventsOFFFilterCount[j] == 0))
                                {
                                    _isInternalEventsFirstTimeDeactivated[j] = false;
                                    _isInternalEventsFirstTimeActivated[j] = true;
                                }
                            }
                            if (rcVal != 0)
                            {
                                _internalEventsOFFFilterCount[j] = _eventFilterScanDelay;
                                if (_isInternalEventsFirstTimeActivated[j])
                                {
                                    _isInternalEventsFirstTimeActivated[j] = false;
                                    _isInternalEventsFirstTimeDeactivated[j] = true;
                                    _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                                }
                            }
                            tempIndex += 10;
                        }
                        mask <<= 1;
                    }

                    mask = 0x0040;
                    tempIndex = 0;
                    for (int k = 0; k < 2; k++)
                    {
                        rcVal = ((_sensorPacketBuffer[startIndex + tempIndex] & mask) == 0 ? 0 : 1);
                        if (rcVal != _externalEventActiveLevel)
                        {
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;
                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated && (_externalEventOFFFilterCount == 0))
                            {
                                _isExternalEventFirstTimeDeactivated = false;
                                _isExternalEventFirstTimeActivated = true;
                            }
                        }
                        if (rcVal == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;
                                _remoteControlEvents[startIndex2 + k] = (ushort)(_remoteControlEvents[startIndex2 + k] | mask);
                            }
                        }
                        tempIndex += 10;
                    }
                    // A full packet at 200 Hz gives 64 slots.
                    samplesNumber = 2;
                    break;
            }
        }

        /// <summary>
        /// Clears TransferInProgress first, so the loop stops requeuing and skips the remaining
        /// words, then tears down the endpoint and the thread.
        /// </summary>
        internal void Stop()
        {
            TransferInProgress = false;
            // Tears down the endpoint and the thread; Dispose runs the same step.
            callStop();
        }

        /// <summary>
        /// Aborts pending reads (only while the device State is non-zero), then aborts and joins
        /// the listener thread and returns State to Idle. Any exception in here is swallowed.
        /// </summary>
        private void callStop()
        {
            try
            {
                // The endpoint is aborted only when the device State is non-zero; otherwise only
                // the thread is stopped.
                if (_device.State != 0)
                {
                    // Pending reads are aborted before the thread is.
                    _device.DataEndPoint.Abort();
                    _device.DataEndPoint.Reset();
                }
                // tListen is null before the first start and after a completed callStop.
                if (tListen != null)
                {
                    // A thread that has already ended needs no abort.
                    if (tListen.IsAlive)
                    {
                        // The listener may be blocked in WaitForXfer for up to 500 ms. Abort
                        // interrupts it, and Join waits until it has unwound out of the pinned
                        // LockNLoad frames.
                        tListen.Abort();
                        if (tListen != null)
                            tListen.Join();
                        // Cleared so that a later callStop skips the thread part.
                        tListen = null;
                    }
                }
                // Also reached when the thread had already ended, so State returns to Idle either
                // way.
                State = XDataTransferState.Idle;
            }
            catch
            {
                // An exception before the State line leaves State as it was.
                return;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised on the listener thread, not on the caller's thread.
        /// </summary>
        internal event EventHandler<WX_SensorMemoryDataAvailableEventArgs> MemoryDataAvailable; 

        #endregion

        #region Properties

        /// <summary>
        /// Read by the listener thread for every scanned word, and written by Start, Stop and
        /// Dispose from other threads.
        /// </summary>
        private bool TransferInProgress
        {
            get
            {
                bool value;
                // The value is copied under the lock and returned after it.
                lock (_isTransferInProgresLocker) { value = _isTransferInProgress; }
                return value;
            }
            set { lock (_isTransferInProgresLocker) { _isTransferInProgress = value; } }
        }

        /// <summary>
        /// XferData sets this true once all reads are queued, and callStart polls it every 10 ms.
        /// callStart clears it before starting a new thread.
        /// </summary>
        private bool IstListenInProgress
        {
            get
            {
                bool value;
                lock (_istListenInProgressLocker) { value = _istListenInProgress; }
                return value;
            }
            set { lock (_istListenInProgressLocker) { _istListenInProgress = value; } }
        }

        /// <summary>
        /// Idle or Transfering. Start checks it, callStart sets Transfering and callStop sets Idle.
        /// </summary>
        internal XDataTransferState State
        {
            // Read by Start and by other callers; written by callStart, callStop and the listener
            // thread's catch block.
            get { lock (_stateLocker) { return _state; } }
            set { lock (_stateLocker) { _state = value; } }
        }

        #endregion
        #region Dispose & Close

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~XSensorMemoryDataTransfer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is no longer needed once callStop has run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// From the finalizer, only the stop flag is cleared; the endpoint and the thread are
        /// touched only when disposing. _disposed is set only on that path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Cleared on both paths, so any running receive loop stops requeuing.
                TransferInProgress = false;

                if (!disposing)
                    return;

                // Dispose all managed resources.
                callStop();
                // Marks the instance as done, so later Dispose calls return at once.
                _disposed = true;
            }
        }

        #endregion
    }
}
