/*
 * Moves a sensor memory data stream from the device's USB bulk endpoint into per-channel sample
 * arrays and hands the arrays on after every 20 decoded packets. Start works only from Idle. It
 * sets the event hold length from the output rate and copies the gyroscope full scales. callStart
 * then allocates the buffers, resets every counter, starts a background thread and waits for it to
 * report that it is listening. Only after that does it send the trial id command. The thread keeps
 * a ring of overlapped reads queued. It copies each completed read into a circular word buffer and
 * cuts that buffer into 128-word packets. It decodes each packet by sensor, estimates lost packets
 * and filters event bits. Stop and Dispose clear the shared transfer flag, abort the endpoint and
 * the thread, and return State to Idle.
 */
using System;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;

using CyUSB;

using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Helpers;
using SyvaVik.Sys.H.Definitions;

namespace SyvaVik.Sys.H
{
    internal partial class HSensorMemoryDataTransfer : IDisposable
    {
        #region MEMBERS

        /// <summary>
        /// Supplies DataEndPoint for every read and SendCommand for the trial id; its State decides
        /// whether callStop touches the endpoint.
        /// </summary>
        private readonly HDevice _device;
        /// <summary>
        /// One lock object per shared value, so reading one flag never waits on a writer of
        /// another.
        /// </summary>
        private readonly object _isTransferInProgresLocker = new object();
        private readonly object _istListenInProgressLocker = new object();
        private readonly object _stateLocker = new object();
        /// <summary>
        /// Created anew in each callStart with a sample length of 640; the decoder calls it per
        /// packet and the counter check reads its DataPacketCounter.
        /// </summary>
        private HMemoryDataProcessing _memoryDataProcessing;
        /// <summary>
        /// Bytes requested per queued read: MaxPktSize * 32, for example 16384 bytes with a
        /// 512-byte endpoint.
        /// </summary>
        private Int32 _dataEndPointBufferSize;
        /// <summary>
        /// Ring of 16-bit words filled by XferData and drained in 128-word packets; with MaxPktSize
        /// 512 it holds 163840 words, the words of 20 full reads.
        /// </summary>
        private UInt16[] _circularBuffer;
        private Int32 _circularBufferSize;
        /// <summary>
        /// Write position in words; it moves 2 words per accepted 4-byte unit and wraps modulo
        /// _circularBufferSize.
        /// </summary>
        private Int64 _circularBufferIndex;
        /// <summary>
        /// Read position in words; it moves 128 words (256 bytes) per decoded packet and wraps the
        /// same way.
        /// </summary>
        private Int64 _monintoringBufferIndex;
        /// <summary>
        /// Receives one 128-word packet from the ring; only its first 128 of 640 words are filled.
        /// </summary>
        private UInt16[] _sensorPacketBuffer;
        /// <summary>
        /// EMG samples at index 10 * packetNumber + sample; 20 packets of 10 fill indices 0 to 199.
        /// </summary>
        private float[] _emgSamples;
        /// <summary>
        /// Event words written at the even index 2 * (10 * packetNumber + sample), so one group
        /// reaches index 398; the event filters read and rewrite this array in place.
        /// </summary>
        private UInt16[] _remoteControlEvents;
        private float[,] _footSwSamples;
        private float[,,] _footSwRawSamples;
        private float[,] _accelerometerSamples;
        private float[,] _gyroscopeSamples;
        private float[,] _magnetometerSamples;
        /// <summary>
        /// Four IMU rows; a start packet writes columns 20 * packetNumber + 0 to 5, and the
        /// lost-packet check reads column 19 of row 0 and column 20 * i of rows 1 to 3.
        /// </summary>
        private float[,] _imuSamples;
        private float[,] _insoleSamples;
        private float[,] _insoleImuSamples;
        private float[,] _insoleAccelerometerSamples;
        private float[,] _insoleGyroscopeSamples;
        private float[,] _insoleMagnetometerSamples;
        /// <summary>
        /// Value of each IMU row's checked column at the previous group start, compared at the next
        /// one.
        /// </summary>
        private float[] _imuSampleCheck;
        private Int64 _packetIndex;
        /// <summary>
        /// Packet count at the last hand-off; once it reaches the output rate's integer value,
        /// XferData sleeps after each read.
        /// </summary>
        private Int64 _newSamples;
        /// <summary>
        /// Packets taken from the ring since callStart, 1-based after its increment; (count - 1) %
        /// 20 is the packet's place in its group of 20.
        /// </summary>
        private Int64 _packetLengthCounter;
        /// <summary>
        /// DataPacketCounter value seen at the previous counter check.
        /// </summary>
        private Int32 _dataPacketCounterRef;
        /// <summary>
        /// Running estimate of lost packets, fed by both the IMU check and the counter check.
        /// </summary>
        private Int32 _lostDataPackets;
        private HDataTransferState _state;
        private bool _isTransferInProgress;
        /// <summary>
        /// Transfer thread; callStop aborts it, joins it and sets it to null.
        /// </summary>
        private Thread tListen = null;
        /// <summary>
        /// Volatile, and also read and written under its own lock through IstListenInProgress.
        /// </summary>
        private volatile bool _istListenInProgress = false;
        private bool _disposed = false;
        /// <summary>
        /// Number of overlapped reads kept queued; LockNLoad queues this many before the loop
        /// starts.
        /// </summary>
        private Int32 _endPointBufferQueueLen;
        /// <summary>
        /// Enables the 180 ms pause at the end of each read cycle.
        /// </summary>
        private bool _executeSleep;
        private Int32 _trialId;
        /// <summary>
        /// Three words from the stream compared with the start sequence constants while
        /// _dataPacketStartSeqIndex is 0.
        /// </summary>
        private UInt16[] _dataPacketStartSeqBuff;
        /// <summary>
        /// 0 while the start sequence is being searched for and 1 after it has been found; only
        /// callStart sets it back to 0.
        /// </summary>
        private Int32 _dataPacketStartSeqIndex;
        private Int32 _startSequenceCounter;
        private SamplingRate _outputRate;
        private DeviceError _deviceError;
        private Int64 _dataTransferredByte;
        private bool _dataInterpolationEnabled;
        private bool _magDataInterpolationEnabled;
        /// <summary>
        /// One OFF hold counter and two flags for each of the six internal event bits.
        /// </summary>
        private Int32[] _internalEventsOFFFilterCount;
        private bool[] _isInternalEventsFirstTimeActivated;
        private bool[] _isInternalEventsFirstTimeDeactivated;
        /// <summary>
        /// Same hold state for the single external trigger bit, 0x100.
        /// </summary>
        private Int32 _externalEventOFFFilterCount;
        /// <summary>
        /// Active level of the external trigger; 0 forces bit 0x100 set during the hold, and any
        /// other value writes it clear.
        /// </summary>
        private Int32 _externalEventActiveLevel;
        private bool _isExternalEventFirstTimeActivated;
        private bool _isExternalEventFirstTimeDeactivated;
        /// <summary>
        /// Hold length counted in processed packets; Start chooses it from the output rate.
        /// </summary>
        private Int32 _eventFilterScanDelay;

        /// <summary>
        /// Sensor index of the current packet; the decoder handles 0, 1 and 2, and any other value
        /// decodes nothing.
        /// </summary>
        private Int32 _sensor;
        /// <summary>
        /// Insole write positions, passed by ref to CalculateInsole; the decoder wraps the sample
        /// position to 0 once it passes 63.
        /// </summary>
        private Int32 _insoleSampleNumber;
        private Int32 _insoleImuSampleNumber;
        private GyroscopeFullScale _insoleGyroscopeFullScale;
        /// <summary>
        /// Five slots; Start copies only the first four.
        /// </summary>
        private GyroscopeFullScale[] _sensorGyroscopeFullScale; 
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Leaves the object Idle with default settings; the sample and ring buffers are allocated
        /// later by callStart, not here.
        /// </summary>
        internal HSensorMemoryDataTransfer(HDevice device)
        {
            _disposed = false;
            TransferInProgress = false;
            IstListenInProgress = false;
            State = HDataTransferState.Idle;

            // Fields initialization
            this._device = device;
            // Matches the delay of 21 that Start sets for Hz_1000.
            _outputRate = SamplingRate.Hz_1000;
            _eventFilterScanDelay = 21;
            _trialId = 0;
            _deviceError = DeviceError.Success;

            // Holds three words, the length of the start sequence that is compared.
            _dataPacketStartSeqBuff = new UInt16[3];
            _dataPacketStartSeqIndex = 0;

            // callStart sets the same queue length again before every transfer.
            _endPointBufferQueueLen = 128;
            _executeSleep = true;

            _dataTransferredByte = 0;
            _insoleSampleNumber = 0;
            _insoleImuSampleNumber = 0;

            _insoleGyroscopeFullScale = GyroscopeFullScale.dps_2000;
            _sensorGyroscopeFullScale = new GyroscopeFullScale[5];
        } 
        #endregion

        #region EVENTS
        internal event EventHandler<WH_SensorMemoryDataAvailableEventArgs> MemoryDataAvailable; 
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Shared between the caller and the transfer thread; XferData loops only while it is true,
        /// and Stop, Dispose and the thread's catch clear it.
        /// </summary>
        private bool TransferInProgress
        {
            get
            {
                bool value;
                lock (_isTransferInProgresLocker)
                {
                    value = _isTransferInProgress;
                }
                return value;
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
        /// Set true by XferData as it enters its loop; callStart polls it to learn that the thread
        /// is ready.
        /// </summary>
        private bool IstListenInProgress
        {
            get
            {
                bool value;

                lock (_istListenInProgressLocker)
                {
                    value = _istListenInProgress;
                }
                return value;
            }
            set
            {
                lock (_istListenInProgressLocker)
                {
                    _istListenInProgress = value;
                }
            }
        }

        /// <summary>
        /// Moves from Idle to Transfering once the thread is listening, and back to Idle from
        /// callStop or when the thread fails; Start is refused in any other state.
        /// </summary>
        internal HDataTransferState State
        {
            get
            {
                HDataTransferState value;
                lock (_stateLocker)
                {
                    value = _state;
                }
                return value;
            }
            set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        } 
        #endregion

        #region DESTRUCTORS
        /// <summary>
        /// On finalization only the transfer flag is cleared, which lets a running loop end; the
        /// endpoint and the thread are left as they are.
        /// </summary>
        ~HSensorMemoryDataTransfer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing once _disposed is set. The finalizer path returns before
        /// setting _disposed, while the disposing path also runs callStop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                TransferInProgress = false;

                if (!disposing)
                    return;

                callStop();

                _disposed = true;
            }
        } 
        #endregion

        #region PUBLIC or INTERNAL METHODS

        /// <summary>
        /// Start the transfer of data stream from device to host memory
        /// </summary>
        internal DeviceError Start(int trialId, Common.Definitions.SamplingRate outputRate, 
            int externalEventActiveLevel, SyvaVik.Common.Definitions.GyroscopeFullScale insoleGyroscopeFullScale,
            SyvaVik.Common.Definitions.GyroscopeFullScale[] sensorGyroscopeFullScale)
        {
            // Any state other than Idle returns ActionNotAllowedInTheCurrentDataTransferState and
            // changes nothing.
            if (State == HDataTransferState.Idle)
            {
                _trialId = trialId;
                _outputRate = outputRate;
                // The hold time for event filtering, counted in processed packets, is X's for the
                // same rate: 41 at 500, 11 at 2000, 3 at 200. A rate not listed keeps the
                // previous delay.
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

                _externalEventActiveLevel = externalEventActiveLevel;
                _insoleGyroscopeFullScale = insoleGyroscopeFullScale;

                DeviceError startError;
                // sensorGyroscopeFullScale must hold at least four entries; the fifth slot keeps
                // its default.
                for (int i = 0; i < 4; i++)
                    _sensorGyroscopeFullScale[i] = sensorGyroscopeFullScale[i];

                // Error codes from callStart are returned as they are, but a failed trial id
                // command surfaces as a DaqDeviceException instead.
                if ((startError = callStart()) != DeviceError.Success)
                    return startError;
            }
            else
                return DeviceError.ActionNotAllowedInTheCurrentDataTransferState;

            return DeviceError.Success;
        } 

        #endregion

        #region PRIVATE METHODS

        /* Start of data transfer with the fx2 controller board
		 */
        private DeviceError callStart()
        {
            // Sizes come from the endpoint's MaxPktSize, so they are recomputed on every start.
            _dataEndPointBufferSize = _device.DataEndPoint.MaxPktSize * 32;
            _endPointBufferQueueLen = 128;
            // Counted in words: MaxPktSize * 320 words is twice the bytes of 10 reads, that is 20
            // reads of data; the size is even, so a 2-word step never crosses the end.
            _circularBufferSize = _device.DataEndPoint.MaxPktSize * 32 * 10;
            // Sample length per channel (640), insole columns (20) and insole IMU columns (100).
            Int32 iSL = 640;
            Int32 iSLRC = 20;
            Int32 iSLINSOLE = 100;
            _executeSleep = true;

            // Variables initialization for data transfer   
            _circularBuffer = new UInt16[_circularBufferSize];
            _sensorPacketBuffer = new UInt16[640];
            _emgSamples = new float[iSL];
            _remoteControlEvents = new UInt16[iSL];
            _imuSamples = new float[4, iSL];
            _imuSampleCheck = new float[4];
            _accelerometerSamples = new float[3, iSL];
            _gyroscopeSamples = new float[3, iSL];
            _magnetometerSamples = new float[3, iSL];
            _footSwSamples = new float[2, iSL];
            // Only the inner indices 0 and 1 of the second dimension are written by the decoder.
            _footSwRawSamples = new float[2, 4, iSL];
            _insoleSamples = new float[64, iSLRC];
            _insoleImuSamples = new float[4, iSLINSOLE];
            _insoleAccelerometerSamples = new float[3, iSLINSOLE];
            _insoleGyroscopeSamples = new float[3, iSLINSOLE];
            _insoleMagnetometerSamples = new float[3, iSLINSOLE];


            //Event filtering variable initialization
            _internalEventsOFFFilterCount = new int[6];
            _isInternalEventsFirstTimeActivated = new bool[6];
            _isInternalEventsFirstTimeDeactivated = new bool[6];

            for (Int32 j = 0; j < 6; j++)
            {
                _internalEventsOFFFilterCount[j] = _eventFilterScanDelay;
                _isInternalEventsFirstTimeActivated[j] = true;
                _isInternalEventsFirstTimeDeactivated[j] = true;
            }

            _externalEventOFFFilterCount = _eventFilterScanDelay;
            _isExternalEventFirstTimeActivated = true;
            _isExternalEventFirstTimeDeactivated = true;

            // Rebuilt on every start, so decoding state from an earlier trial is not carried over.
            _memoryDataProcessing = new HMemoryDataProcessing(iSL);
            _circularBufferIndex = 0;
            _monintoringBufferIndex = 0;
            _packetIndex = 0;
            _newSamples = 0;
            _lostDataPackets = 0;
            _dataPacketStartSeqIndex = 0;
            _startSequenceCounter = 0;
            _deviceError = DeviceError.Success;
            _packetLengthCounter = 0;
            _dataPacketCounterRef = 0;
            _dataTransferredByte = 0;
            _insoleImuSampleNumber = 0;
            _insoleSampleNumber = 0;

            // Pending reads are aborted and the endpoint is reset before the new queue of reads is
            // issued.
            _device.DataEndPoint.XferSize = _dataEndPointBufferSize;
            _device.DataEndPoint.Abort();
            _device.DataEndPoint.Reset();

            // Set before the thread starts, because XferData would leave its loop at once if the
            // flag were false.
            TransferInProgress = true;
            // Cleared so the wait below sees only the new thread's signal.
            IstListenInProgress = false;

            // This thread is used to XferData from the USB device.
            tListen = new Thread(XferThread)
            {
                IsBackground = true,
                Priority = ThreadPriority.Highest
            };

            tListen.Start();

            // Polls every 10 ms for up to 200 tries, about 2 s; on timeout it returns an error and
            // State is not advanced.
            Int32 n = 0;
            while (!IstListenInProgress && n < 200)
            {
                Thread.Sleep(10);
                n++;
            }

            if (n >= 200)
                return DeviceError.DataTransferThreadStartingTimeout;

            // Transfering is set only after the thread has confirmed that it is listening.
            State = HDataTransferState.Transfering;

            // The 181-byte command payload carries the trial id little-endian in its first two
            // bytes; the rest are zero.
            byte[] dataPacket = new byte[181];
            dataPacket[0] = (byte)_trialId;                //Start trial
            dataPacket[1] = (byte)(_trialId >> (8 * 1));   //Start trial

            DeviceError iError;
            // Thrown rather than returned; by this point the thread is running and State is
            // already Transfering.
            if ((iError = _device.SendCommand(HCommand.CMD_SET_SENSOR_MEMORY_TRIAL_ID, ref dataPacket)) != DeviceError.Success)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryDataTransfer, iError);

            return DeviceError.Success;
        }

        /// <summary>
        /// Each queue slot owns a 38-byte command buffer, a data buffer of _dataEndPointBufferSize
        /// bytes and an overlap block sized by the endpoint.
        /// </summary>
        private void XferThread()
        {
            //If there are n queues, initially all of them are in the state of 
            // requesting for buffer. These buffers are tracked in the OvLap array.
            byte[][] cBufs = new byte[_endPointBufferQueueLen][];
            byte[][] xBufs = new byte[_endPointBufferQueueLen][];
            byte[][] oLaps = new byte[_endPointBufferQueueLen][];

            // Passed by ref through LockNLoad's recursion, so each level fills the next slot.
            Int32 queueIdx = 0;
            // Any exception ends the thread, clearing the transfer flag and returning the state to
            // Idle. A ThreadAbortException raised by callStop is still re-raised by the runtime at
            // the end of the catch.
            try
            {
                LockNLoad(ref queueIdx, cBufs, xBufs, oLaps);
            }
            catch
            {
                TransferInProgress = false;
                State = HDataTransferState.Idle;
            }
        }
        /// <summary>
        /// Fills slot j, pins its three buffers, gives it a Win32 event and begins its read, then
        /// recurses to j + 1. At the last slot it calls XferData while still inside every fixed
        /// block, so all queued buffers stay pinned for the whole transfer loop. The recursion is
        /// as deep as the queue, 128 levels.
        /// </summary>
        private unsafe void LockNLoad(ref Int32 j, byte[][] cBufs, byte[][] xBufs, byte[][] oLaps)
        {
            cBufs[j] = new byte[38];
            xBufs[j] = new byte[_dataEndPointBufferSize];
            oLaps[j] = new byte[_device.DataEndPoint.OverlapSignalAllocSize];

            fixed (byte* tP = oLaps[j], tB = cBufs[j], bO = xBufs[j])
            {
                OVERLAPPED* ovLapStatus = (OVERLAPPED*)tP;
                // Unnamed auto-reset event, initially not signaled, that the endpoint signals when
                // this slot's read completes.
                ovLapStatus->hEvent = PInvoke.CreateEvent(0, 0, 0, 0);

                // Requested length; BeginDataXfer takes it by ref.
                int iBytesReceived = _dataEndPointBufferSize;

                _device.DataEndPoint.BeginDataXfer(ref cBufs[j], ref xBufs[j], ref iBytesReceived, ref oLaps[j]);

                j = j + 1;
                if (j < _endPointBufferQueueLen)
                    LockNLoad(ref j, cBufs, xBufs, oLaps);//	Recursion! Acquire the next buffer to queue			
                else
                {
                    XferData(cBufs, xBufs, oLaps);
                }
            }
        }
        /// <summary>
        /// Serves the slots in order, 0 to 127 and then back to 0. Each pass waits for one read,
        /// moves its bytes into the ring, decodes every whole packet available, then re-queues the
        /// slot. The queue therefore stays full and the reads stay in order.
        /// </summary>
        private void XferData(Byte[][] commandsBuffer, Byte[][] XferBuffer, Byte[][] oLaps)
        {
            //Number of bytes finally transfered in this cycle
            Int32 bytesReceived = 0;
            // Bytes the slot's read received, as FinishDataXfer reports them
            Int32 xUses = 0;
            //Looping variables
            Int32 bufIdx = 0;
            // Reset per packet before decoding; the decoder raises it once per EMG sample.
            Int32 samplesNumber = 0;

            // Releases callStart's wait loop.
            IstListenInProgress = true;

            while (TransferInProgress)
            {
                unsafe
                {
                    //Grabs the oldest IN queue and BULK-XFERs it from the USB device
                    fixed (byte* tP = oLaps[bufIdx])
                    {
                        OVERLAPPED* ovLapStatus;
                        ovLapStatus = (OVERLAPPED*)tP;
                        // Waits 300 ms. On timeout the endpoint is aborted and the event is
                        // awaited for up to 1 s more, so the slot settles before FinishDataXfer
                        // reads its status.
                        if (!_device.DataEndPoint.WaitForXfer(ovLapStatus->hEvent, 300))
                        {
                            _device.DataEndPoint.Abort();
                            PInvoke.WaitForSingleObject(ovLapStatus->hEvent, 1000);
                        }

                        // Only a completed read is decoded, only the bytes it received, and only
                        // from the bulk endpoint type HDevice opens; otherwise the slot is
                        // re-queued unread.
                        if (_device.DataEndPoint.FinishDataXfer(ref commandsBuffer[bufIdx], ref XferBuffer[bufIdx], ref xUses, ref oLaps[bufIdx]) && _device.DataEndPoint.Attributes == HDevice.EndPointAttributes)
                        {
                            // A 16-bit view of the bytes received; the ring copies below read
                            // from it.
                            short[] dataPacketToDecode = new short[xUses/2];
                            // xUses bytes are copied into the 16-bit view; the unit loop below
                            // copies from this view at the same byte offsets.
                            Buffer.BlockCopy(XferBuffer[bufIdx], 0, dataPacketToDecode, 0, xUses);
                            #region DATA TRANSFER

                            //Copy Received buffer into a bigger circular buffer with a previde packet indentification
                            // One step per 4-byte unit, the size the start and filter marks are
                            // tested in.
                            for (Int32 i = 0; i < xUses/4; i++)
                            {
                                // Until the start sequence is found, each unit is only compared
                                // and nothing enters the ring.
                                if (_dataPacketStartSeqIndex == 0)
                                {
                                    // Up to 6 bytes, three words, are taken from the unit's
                                    // offset, and fewer near the end of the read.
                                    Buffer.BlockCopy(XferBuffer[bufIdx], (4 * i), _dataPacketStartSeqBuff, 0, Math.Min(6, xUses - 4 * i));
                                    if ((_dataPacketStartSeqBuff[0] == HConstant.MEMORY_DATA_PACKET_START_SEQ_W0) && (_dataPacketStartSeqBuff[1] == HConstant.MEMORY_DATA_PACKET_START_SEQ_W1) && (_dataPacketStartSeqBuff[2] == HConstant.MEMORY_DATA_PACKET_START_SEQ_W2))
                                    {
                                        _startSequenceCounter += 1;
                                        _dataPacketStartSeqIndex = 1;
                                        // The sequence's third word and the word after it fill the
                                        // next unit; the packets start after it.
                                        i++;
                                    }
                                    else
                                    {
                                        _dataPacketStartSeqIndex = 0;
                                    }
                                }
                                else
                                {
                                    // Units whose index within this read is a multiple of 3 (0, 3,
                                    // 6, ...) are dropped when they match the fixed four-byte
                                    // mark; every other unit is always copied.
                                    if ((i % 3) == 0)//Filter the reception of sequence start mark
                                    {
                                        if (!((XferBuffer[bufIdx][(4 * i) + 0] == 0xEF) && (XferBuffer[bufIdx][(4 * i) + 1] == 0xBE)
                                        && (XferBuffer[bufIdx][(4 * i) + 2] == 0xAD) && (XferBuffer[bufIdx][(4 * i) + 3] == 0xDE)))
                                        {
                                            Buffer.BlockCopy(dataPacketToDecode, (4 * i), _circularBuffer, (Int32)_circularBufferIndex * 2, 4);
                                            // With write index 163838 in a 163840-word ring, this
                                            // gives 0, so the next unit lands at the start of the
                                            // ring.
                                            _circularBufferIndex = (_circularBufferIndex + 2) % _circularBufferSize;
                                            bytesReceived += 4;

                                            // Counts only bytes that entered the ring, over the
                                            // whole transfer; bytesReceived does the same for this
                                            // call.
                                            _dataTransferredByte += 4;
                                        }
                                    }
                                    else
                                    {
                                        Buffer.BlockCopy(dataPacketToDecode, (4 * i), _circularBuffer, (Int32)_circularBufferIndex * 2, 4);
                                        _circularBufferIndex = (_circularBufferIndex + 2) % _circularBufferSize;
                                        bytesReceived += 4;

                                        _dataTransferredByte += 4;
                                    }
                                }
                            }

                            #endregion
                            
                            //DATA PROCESSES
                            while (((_circularBufferIndex + _circularBufferSize) - _monintoringBufferIndex) % _circularBufferSize >= 128)
                            {
                                #region DATA INTERPOLATION

                                // The first packet after start gets 1, so positions in a group run
                                // 1 to 20.
                                _packetLengthCounter++;

                                //Copy circular packet buffer into a temporary buffer
                                Buffer.BlockCopy(_circularBuffer, (Int32)_monintoringBufferIndex * 2, _sensorPacketBuffer, 0, 256);
                                // Every 20th packet opens a group: packets 1, 21 and 41 are start
                                // packets. packetNumber is the packet's place in its group, 0 to
                                // 19, and samplesNumber counts the packet's own samples, as X does.
                                _monintoringBufferIndex = (_monintoringBufferIndex + 128) % _circularBufferSize;
                                // Any sensor value other than 0 to 2 leaves the sample arrays
                                // untouched for this packet.
                                _sensor = HMemoryDataProcessing.SensorOf(_sensorPacketBuffer);
                                samplesNumber = 0;

                                //Decode data packet
                                if (((_packetLengthCounter - 1) % 20) == 0)
                                    SensorDataPacketDecoder(EmgImuAcqXType.SENSORDATA_START_PACKET, ((Int32)_packetLengthCounter - 1) % 20, _sensor, ref samplesNumber);
                                else
                                    SensorDataPacketDecoder(EmgImuAcqXType.SENSORDATA_MIDDLE_PACKET, ((Int32)_packetLengthCounter - 1) % 20, _sensor, ref samplesNumber);

                                #endregion

                                    #region CHECK IMU PACKETS LOST

                                // Runs at counts 21, 41, 61, and so on, which are group starts
                                // after the first group. A row whose checked value changed adds 20
                                // lost packets, or 10 when it is the current packet's own sensor
                                // row. For example, at count 21 with sensor 0 and only row 0
                                // changed, 10 is added.
                                if (((Int32)_packetLengthCounter - 1) % 20 == 0 && _packetLengthCounter > 19)
                                {
                                    int sampleIndexTmp = 0;

                                    for (int i = 0; i < 4; i++)
                                    {
                                        if (i == 0)
                                            sampleIndexTmp = 19;
                                        else
                                            sampleIndexTmp = 20 * i;

                                        if (_imuSampleCheck[i] != _imuSamples[i, sampleIndexTmp])
                                        {
                                            if (i != _sensor)
                                            {
                                                _lostDataPackets = _lostDataPackets + 20;
                                            }
                                            else
                                            {
                                                _lostDataPackets = _lostDataPackets + 10;
                                            }
                                        }
                                        _imuSampleCheck[i] = _imuSamples[i, sampleIndexTmp];
                                    }
                                }

                                #endregion

                                #region DATA PACKET COUNTER CHECK

                                
                                // Runs every rate / 50 packets: 1000 Hz gives a check every 20
                                // packets.
                                if (_packetLengthCounter % (SamplingRateHelper.ConvertEnumToUShort(_outputRate) / 50) == 0)
                                {
                                    Int32 dataPacketCounterAct = (Int32)_memoryDataProcessing.DataPacketCounter;
                                    Int32 dataPacketCounterDif = dataPacketCounterAct - _dataPacketCounterRef;
                                    _lostDataPackets = _lostDataPackets + dataPacketCounterDif - 1;
                                    _dataPacketCounterRef = (Int32)_memoryDataProcessing.DataPacketCounter;
                                }
                                #endregion

                                #region EVENTS FILTERING

                                // The filters test and rewrite the event word at index 20 * (count
                                // % 20); with count 5 that is index 100.
                                for (Int32 j = 0; j < 6; j++)
                                {
                                    // Each of the six low bits is held for _eventFilterScanDelay
                                    // scans. A set bit reloads its counter. A clear bit counts
                                    // down and is rewritten as set while the deactivated flag is
                                    // true. The scan where the counter is zero clears that flag,
                                    // so with delay 21, 21 clear scans are reported set and later
                                    // clear scans are reported clear until the bit is seen set.
                                    if ((_remoteControlEvents[20 * ((Int32)_packetLengthCounter % 20)] & (1 << j)) == (1 << j))
                                    {
                                        _internalEventsOFFFilterCount[j] = _eventFilterScanDelay;

                                        if (_isInternalEventsFirstTimeActivated[j] == true)
                                        {
                                            _isInternalEventsFirstTimeActivated[j] = false;
                                            _isInternalEventsFirstTimeDeactivated[j] = true;
                                        }

                                    }
                                    else
                                    {
                                        if (_internalEventsOFFFilterCount[j] == 0 && _isInternalEventsFirstTimeDeactivated[j] == true)
                                        {
                                            _isInternalEventsFirstTimeActivated[j] = true;
                                            _isInternalEventsFirstTimeDeactivated[j] = false;
                                        }
                                        else if (_isInternalEventsFirstTimeDeactivated[j] == true)
                                        {

                                            if (_internalEventsOFFFilterCount[j] > 0)
                                                _internalEventsOFFFilterCount[j] = _internalEventsOFFFilterCount[j] - 1;

                                            // ORs the bit back in, so consumers see the event as
                                            // still active during the hold.
                                            _remoteControlEvents[20 * ((Int32)_packetLengthCounter % 20)] = (UInt16)(_remoteControlEvents[20 * ((Int32)_packetLengthCounter % 20)] | (1 << j));
                                        }
                                    }

                                }

                                // The body does not use j, so each packet runs the external filter
                                // three times on the same word, and a clear trigger can count down
                                // by up to three per packet.
                                for (Int32 j = 0; j < 3; j++)
                                {
                                    //External trigger
                                    if ((_remoteControlEvents[20 * ((Int32)_packetLengthCounter % 20)] & 0x100) == 0x100)
                                    {
                                        _externalEventOFFFilterCount = _eventFilterScanDelay;

                                        if (_isExternalEventFirstTimeActivated == true)
                                        {
                                            _isExternalEventFirstTimeActivated = false;
                                            _isExternalEventFirstTimeDeactivated = true;
                                        }

                                    }
                                    else
                                    {
                                        if (_externalEventOFFFilterCount == 0 && _isExternalEventFirstTimeDeactivated == true)
                                        {
                                            _isExternalEventFirstTimeActivated = true;
                                            _isExternalEventFirstTimeDeactivated = false;
                                        }
                                        else if (_isExternalEventFirstTimeDeactivated == true)
                                        {
                                            if (_externalEventOFFFilterCount > 0)
                                                _externalEventOFFFilterCount = _externalEventOFFFilterCount - 1;

                                            // Bit 0x100 is forced set when the active level is 0;
                                            // otherwise the mask 0xFEFF writes it clear.
                                            if (_externalEventActiveLevel == 0)
                                                _remoteControlEvents[20 * ((Int32)_packetLengthCounter % 20)] = (UInt16)(_remoteControlEvents[20 * ((Int32)_packetLengthCounter % 20)] | (0x100));
                                            else
                                                _remoteControlEvents[20 * ((Int32)_packetLengthCounter % 20)] = (UInt16)(_remoteControlEvents[20 * ((Int32)_packetLengthCounter % 20)] & (0xFEFF));
                                        }
                                    }
                                }

                                #endregion

                                // Hands on the sample arrays once a group's last packet is decoded,
                                // before the next start packet writes over its first samples.
                                if (_packetLengthCounter % 20 == 0)
                                {
                                    OnSensorMemoryDataAvailable(_emgSamples, _imuSamples, _accelerometerSamples, _gyroscopeSamples, 
                                                    _magnetometerSamples, _remoteControlEvents, _footSwRawSamples, _footSwSamples, _insoleSamples,
                                                    _insoleImuSamples, _insoleAccelerometerSamples, _insoleGyroscopeSamples, _insoleMagnetometerSamples);
                                    // Records the count of the last hand-off; the sleep test at
                                    // the end of the cycle compares it with the rate.
                                    _newSamples = _packetLengthCounter;
                                }

                            }
                        }
                    }
                    //re-submit this queue element to keep the queue depth constant
                    //	-Essentially send it back to the "In" que
                    int ilen = _dataEndPointBufferSize;
                    // Re-queued whether or not the read succeeded, so the slot count never drops.
                    _device.DataEndPoint.BeginDataXfer(ref commandsBuffer[bufIdx], ref XferBuffer[bufIdx], ref ilen, ref oLaps[bufIdx]);

                    //	-Then increment the OvLap queue
                    bufIdx++;
                    if (bufIdx == _endPointBufferQueueLen) //Rotate
                        bufIdx = 0;

                    // Once _newSamples has reached the rate's integer value it never falls back,
                    // so every later read cycle ends with a 180 ms sleep.
                    if (_executeSleep && _newSamples >= (Int64)((Int32)_outputRate))
                        Thread.Sleep(180);

                }
              }
            // Reached only when the flag is cleared and the loop exits normally; an abort skips
            // it.
            IstListenInProgress = false;
        }

        /// <summary>
        /// Decodes one 128-word packet from _sensorPacketBuffer. All three sensors decode 10 EMG,
        /// event and foot switch samples per packet at base index 10 * packetNumber. IMU and MAG
        /// are computed only on start packets, whose packetNumber is 0, so they land at columns 0
        /// to 5 and column 0. Sensor 0 fills IMU row 0, sensor 1 row 2 and sensor 2 row 3.
        /// </summary>
        private void SensorDataPacketDecoder(EmgImuAcqXType acqXType, Int32 packetNumber, Int32 sensor, ref Int32 samplesNumber)
        {
            switch (sensor)
            {
                case 0:
                    {
                        // SENSOR 1
                        #region GetEMG_RController
                        for (int i = 0; i < 10; i++)
                        {
                            // Each EMG sample starts 12 words further into the packet: offsets 0,
                            // 12, ..., 108.
                            _memoryDataProcessing.CalculateEMG(_sensorPacketBuffer, 12 * i, ref _emgSamples[10 * packetNumber + samplesNumber]);

                            // Events use the even slot of each sample pair, for example packet 3
                            // sample 4 writes index 68.
                            _remoteControlEvents[2 * (10 * packetNumber + samplesNumber)] = _memoryDataProcessing.EventsAndDfp;

                            // FootSwRaw entries 1 to 4 feed the raw array; entry 0 is not read.
                            _footSwRawSamples[0, 0, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[1];
                            _footSwRawSamples[0, 1, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[2];
                            _footSwRawSamples[1, 0, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[3];
                            _footSwRawSamples[1, 1, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[4];

                            _footSwSamples[0, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSw[0];
                            _footSwSamples[1, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSw[1];

                            samplesNumber++;
                        }
                        #endregion

                        #region GetIMU_R

                        //START PACKET
                        if (acqXType == EmgImuAcqXType.SENSORDATA_START_PACKET)
                        {
                            // The processor keeps the IMU values computed here until the next
                            // start packet.
                            _memoryDataProcessing.CalculateIMU(_sensorPacketBuffer);

                            _imuSamples[0, 20 * packetNumber + 0] = (float)_memoryDataProcessing.IMU[0];
                            _imuSamples[0, 20 * packetNumber + 1] = (float)_memoryDataProcessing.IMU[1];
                            _imuSamples[0, 20 * packetNumber + 2] = (float)_memoryDataProcessing.IMU[2];
                            _imuSamples[0, 20 * packetNumber + 3] = (float)_memoryDataProcessing.IMU[3];
                            _imuSamples[0, 20 * packetNumber + 4] = (float)_memoryDataProcessing.IMU[4];
                            _imuSamples[0, 20 * packetNumber + 5] = (float)_memoryDataProcessing.IMU[5];
                        }
                        #endregion

                        #region Get IMU_L

                        // Rows 1 and 2 are written on every packet, start or middle, from IMU
                        // entries 6 to 17 as the processor last left them.
                        _imuSamples[1, 20 * packetNumber + 0] = (float)_memoryDataProcessing.IMU[6];
                        _imuSamples[1, 20 * packetNumber + 1] = (float)_memoryDataProcessing.IMU[7];
                        _imuSamples[1, 20 * packetNumber + 2] = (float)_memoryDataProcessing.IMU[8];
                        _imuSamples[1, 20 * packetNumber + 3] = (float)_memoryDataProcessing.IMU[9];
                        _imuSamples[1, 20 * packetNumber + 4] = (float)_memoryDataProcessing.IMU[10];
                        _imuSamples[1, 20 * packetNumber + 5] = (float)_memoryDataProcessing.IMU[11];

                        #endregion

                        #region Get IMU_C

                        _imuSamples[2, 20 * packetNumber + 0] = (float)_memoryDataProcessing.IMU[12];
                        _imuSamples[2, 20 * packetNumber + 1] = (float)_memoryDataProcessing.IMU[13];
                        _imuSamples[2, 20 * packetNumber + 2] = (float)_memoryDataProcessing.IMU[14];
                        _imuSamples[2, 20 * packetNumber + 3] = (float)_memoryDataProcessing.IMU[15];
                        _imuSamples[2, 20 * packetNumber + 4] = (float)_memoryDataProcessing.IMU[16];
                        _imuSamples[2, 20 * packetNumber + 5] = (float)_memoryDataProcessing.IMU[17];

                        #endregion

                        #region Get MAG_RController

                        if (acqXType == EmgImuAcqXType.SENSORDATA_START_PACKET)
                        {
                            _memoryDataProcessing.CalculateMAG(_sensorPacketBuffer);

                            _magnetometerSamples[0, 20 * packetNumber + 0] = (float)_memoryDataProcessing.MAG[0];
                            _magnetometerSamples[1, 20 * packetNumber + 0] = (float)_memoryDataProcessing.MAG[1];
                            _magnetometerSamples[2, 20 * packetNumber + 0] = (float)_memoryDataProcessing.MAG[2];
                        }
                        #endregion

                        #region Get Insole data

                        // The processor writes into the insole arrays and advances both insole
                        // positions through the refs.
                        _memoryDataProcessing.CalculateInsole(_sensorPacketBuffer, ref _insoleSamples, ref _insoleImuSamples,
                            ref _insoleAccelerometerSamples, ref _insoleGyroscopeSamples, ref _insoleMagnetometerSamples, 
                            ref _insoleSampleNumber, ref _insoleImuSampleNumber);

                        //check sample number without generate a break if there is insole samples
                        if (_insoleSampleNumber > 63)
                            _insoleSampleNumber = 0;

                        #endregion


                    } break;
                case 1:
                    {
                        // SENSOR 2
                        #region GetEMG_RController
                        for (int i = 0; i < 10; i++)
                        {
                            _memoryDataProcessing.CalculateEMG(_sensorPacketBuffer, 12 * i, ref _emgSamples[10 * packetNumber + samplesNumber]);

                            _remoteControlEvents[2 * (10 * packetNumber + samplesNumber)] = _memoryDataProcessing.EventsAndDfp;

                            _footSwRawSamples[0, 0, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[1];
                            _footSwRawSamples[0, 1, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[2];
                            _footSwRawSamples[1, 0, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[3];
                            _footSwRawSamples[1, 1, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[4];

                            _footSwSamples[0, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSw[0];
                            _footSwSamples[1, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSw[1];

                            samplesNumber++;
                        }
                        #endregion

                        #region GetIMU_C

                        //START PACKET
                        if (acqXType == EmgImuAcqXType.SENSORDATA_START_PACKET)
                        {
                            // Sensor 1's six IMU values go to row 2, the same row that sensor 0
                            // fills from IMU entries 12 to 17.
                            _memoryDataProcessing.CalculateIMU(_sensorPacketBuffer);

                            _imuSamples[2, 20 * packetNumber + 0] = (float)_memoryDataProcessing.IMU[0];
                            _imuSamples[2, 20 * packetNumber + 1] = (float)_memoryDataProcessing.IMU[1];
                            _imuSamples[2, 20 * packetNumber + 2] = (float)_memoryDataProcessing.IMU[2];
                            _imuSamples[2, 20 * packetNumber + 3] = (float)_memoryDataProcessing.IMU[3];
                            _imuSamples[2, 20 * packetNumber + 4] = (float)_memoryDataProcessing.IMU[4];
                            _imuSamples[2, 20 * packetNumber + 5] = (float)_memoryDataProcessing.IMU[5];
                        }
                        #endregion
                        #region GetMAG_C

                        //START PACKET
                        if (acqXType == EmgImuAcqXType.SENSORDATA_START_PACKET)
                        {
                            _memoryDataProcessing.CalculateMAG(_sensorPacketBuffer);

                            _magnetometerSamples[0, 20 * packetNumber + 0] = (float)_memoryDataProcessing.MAG[0];
                            _magnetometerSamples[1, 20 * packetNumber + 0] = (float)_memoryDataProcessing.MAG[1];
                            _magnetometerSamples[2, 20 * packetNumber + 0] = (float)_memoryDataProcessing.MAG[2];
                        }
                        #endregion

                        #region Get Insole data

                        _memoryDataProcessing.CalculateInsole(_sensorPacketBuffer, ref _insoleSamples, ref _insoleImuSamples,
                            ref _insoleAccelerometerSamples, ref _insoleGyroscopeSamples, ref _insoleMagnetometerSamples,
                            ref _insoleSampleNumber, ref _insoleImuSampleNumber);

                        //check sample number without generate a break if there is insole samples
                        if (_insoleSampleNumber > 63)
                            _insoleSampleNumber = 0;

                        #endregion
                    } break;
                case 2:
                    {
                        // SENSOR 3
                        #region GetEMG_RController
                        for (int i = 0; i < 10; i++)
                        {
                            _memoryDataProcessing.CalculateEMG(_sensorPacketBuffer, 12 * i, ref _emgSamples[10 * packetNumber + samplesNumber]);

                            _remoteControlEvents[2 * (10 * packetNumber + samplesNumber)] = _memoryDataProcessing.EventsAndDfp;

                            _footSwRawSamples[0, 0, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[1];
                            _footSwRawSamples[0, 1, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[2];
                            _footSwRawSamples[1, 0, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[3];
                            _footSwRawSamples[1, 1, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSwRaw[4];

                            _footSwSamples[0, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSw[0];
                            _footSwSamples[1, 10 * packetNumber + samplesNumber] = (float)_memoryDataProcessing.FootSw[1];

                            samplesNumber++;
                        }
                        #endregion

                        #region GetIMU_L
                        //START PACKET
                        if (acqXType == EmgImuAcqXType.SENSORDATA_START_PACKET)
                        {
                            // Sensor 2's IMU values go to row 3, the only row no other sensor
                            // writes.
                            _memoryDataProcessing.CalculateIMU(_sensorPacketBuffer);

                            _imuSamples[3, 20 * packetNumber + 0] = (float)_memoryDataProcessing.IMU[0];
                            _imuSamples[3, 20 * packetNumber + 1] = (float)_memoryDataProcessing.IMU[1];
                            _imuSamples[3, 20 * packetNumber + 2] = (float)_memoryDataProcessing.IMU[2];
                            _imuSamples[3, 20 * packetNumber + 3] = (float)_memoryDataProcessing.IMU[3];
                            _imuSamples[3, 20 * packetNumber + 4] = (float)_memoryDataProcessing.IMU[4];
                            _imuSamples[3, 20 * packetNumber + 5] = (float)_memoryDataProcessing.IMU[5];

                        }
                        #endregion
                        #region Get MAG_RController

                        if (acqXType == EmgImuAcqXType.SENSORDATA_START_PACKET)
                        {
                            _memoryDataProcessing.CalculateMAG(_sensorPacketBuffer);

                            _magnetometerSamples[0, 20 * packetNumber + 0] = (float)_memoryDataProcessing.MAG[0];
                            _magnetometerSamples[1, 20 * packetNumber + 0] = (float)_memoryDataProcessing.MAG[1];
                            _magnetometerSamples[2, 20 * packetNumber + 0] = (float)_memoryDataProcessing.MAG[2];
                        }
                        #endregion

                        #region Get Insole data

                        _memoryDataProcessing.CalculateInsole(_sensorPacketBuffer, ref _insoleSamples, ref _insoleImuSamples,
                            ref _insoleAccelerometerSamples, ref _insoleGyroscopeSamples, ref _insoleMagnetometerSamples,
                            ref _insoleSampleNumber, ref _insoleImuSampleNumber);

                        //check sample number without generate a break if there is insole samples
                        if (_insoleSampleNumber > 63)
                            _insoleSampleNumber = 0;

                        #endregion

                    } break;
            }


        }

        /* Stop of data transfer with the fx2 controller board
		 */
        internal void Stop()
        {
            // The flag is cleared first so the loop can leave on its own; callStop then aborts the
            // endpoint and the thread, and OnTrialEnd runs last.
            TransferInProgress = false;

            callStop();
            OnTrialEnd();
        }

        /// <summary>
        /// The endpoint is aborted before the thread, which completes pending waits. The thread is
        /// then aborted and joined so it has ended before State is set to Idle.
        /// </summary>
        private void callStop()
        {
            try
            {

                // The endpoint is touched only while the device is connected.
                if (_device.State != DeviceState.NotConnected)
                {
                    _device.DataEndPoint.Abort();
                    _device.DataEndPoint.Reset();
                }

                if (tListen != null)
                    if (tListen.IsAlive)
                    {
                        // Abort raises ThreadAbortException in XferData; XferThread's catch also
                        // sets Idle, and Join waits for the thread to exit.
                        tListen.Abort();
                        if (tListen != null) tListen.Join();
                        tListen = null;
                    }

                State = HDataTransferState.Idle;

            }
            catch
            {
                // Any exception here is ignored, so if one occurs before State is set, State keeps
                // its previous value.
                ;
            }
        } 
        #endregion
    }
}
