/*
 * Runs a background loop that reads up to 200 bytes at a time from the device's serial input
 * stream and sorts each read by its first byte. Info packets (0xDF) go to the device. Sensor
 * packets (0xDD while capturing, 0xBD while downloading) for sensor 0 or 1 go into a 100-slot ring
 * per sensor, and gaps in the packet numbering are filled with placeholder slots.
 * TransferDataBuffer reads the rings in step, one slot per call, through the device's DataTransfer
 * reference. A Start method must rebuild the state before sensor packets are accepted, and
 * StartReadingThread must run for anything to arrive.
 */
using Windows.Storage.Streams;
using System;
using System.Threading;
using SyvaVik.Sys.I.Helper;

namespace SyvaVik.Sys.I
{
    public class IDataTransfer
    {
        #region data members

        /// <summary>
        /// Device that supplies the serial stream and receives 0xDF info packets;
        /// TransferDataBuffer also reads ring state through its DataTransfer reference.
        /// </summary>
        private readonly IDevice _device;

        /// <summary>
        /// Replaced on each loop pass; StopReadingThread cancels whichever one is current, which
        /// aborts the pending LoadAsync.
        /// </summary>
        private CancellationTokenSource _readCancellationTokenSource;

        private Thread _tReadSerialDataThread;

        private DataReader _dataReaderObject;

        /// <summary>
        /// Per sensor (index 0 or 1): the number of the last accepted packet, and the ring slot it
        /// went to.
        /// </summary>
        internal int[] LastPacketInNum;
        internal int[] LastPacketInIndex;
        /// <summary>
        /// Ring slot last handed out by TransferDataBuffer; it starts at -1 and is advanced before
        /// each read.
        /// </summary>
        internal int LastPacketOutIndex;
        /// <summary>
        /// Counts how often each sensor's write slot and the read slot wrapped from 99 to 0;
        /// CountResetIn is allocated only by the Start methods, and CountResetOut is never reset in
        /// this code.
        /// </summary>
        internal int[] CountResetIn;
        internal int CountResetOut;

        /// <summary>
        /// Indexed [sensor, slot] with 100 slots per sensor; an entry is a packet array, or null if
        /// never written. Writes do not consult LastPacketOutIndex, so a slot is replaced after 100
        /// further writes whether it was read or not.
        /// </summary>
        internal byte[,][] CircularBuffer;
        /// <summary>
        /// Per sensor, the array last stored in the ring, used as the template for gap
        /// placeholders; it starts as 200 zero bytes.
        /// </summary>
        internal byte[][] LastBufferArrived;
        /// <summary>
        /// Running count of packet numbers skipped per sensor.
        /// </summary>
        internal int[] LostPackets;

        internal long[] ReceivedPackets;

        private bool _capturingEnabled;
        private bool _downloadingEnabled;
        private bool _isReadSerialDataInProgress;

        /// <summary>
        /// Guards _isReadSerialDataInProgress only.
        /// </summary>
        private readonly object _isReadInfoInProgressLocker = new object();

        #endregion

        #region constructors

        /// <summary>
        /// Allocates the arrays so the fields are non-null before any start; CountResetIn stays
        /// null and the LastPacketInNum entries stay 0 until StartCapturing or
        /// StartMemoryDownloading runs.
        /// </summary>
        public IDataTransfer(IDevice device)
        {
            _device = device;

            LastPacketInNum = new int[2];
            LastPacketInIndex = new int[2];
            LastPacketOutIndex = -1;

            LostPackets = new int[2];

            ReceivedPackets = new long[2];

            CircularBuffer = new byte[2, 100][];
            LastBufferArrived = new byte[2][];
        }

        #endregion

        #region methods
        /// <summary>
        /// Replaces all ring and counter state with fresh arrays, so packets from an earlier
        /// session are dropped; the capture flag is set only after this rebuild.
        /// </summary>
        internal void StartCapturing()
        {
            LastPacketInNum = new int[2];
            LastPacketInIndex = new int[2];
            LastPacketOutIndex = -1;
            CountResetIn = new int[2];
            LostPackets = new int[2];
            ReceivedPackets = new long[2];

            CircularBuffer = new byte[2, 100][];
            LastBufferArrived = new byte[2][];

            for (var i = 0; i < 2; i++)
            {
                // A value of -1 makes packet number 0 the expected first packet; a first packet
                // numbered 3 would count 3 lost and fill three placeholder slots.
                LastPacketInNum[i] = -1;
                LastPacketInIndex[i] = -1;
                LastBufferArrived[i] = new byte[200];
                LostPackets[i] = 0;
                ReceivedPackets[i] = 0;
            }

            _capturingEnabled = true;
        }

        /// <summary>
        /// Only stops acceptance of 0xDD packets; the reading thread keeps running and the ring
        /// stays readable by TransferDataBuffer.
        /// </summary>
        internal void StopCapturing()
        {
            _capturingEnabled = false;
        }

        /// <summary>
        /// Performs the same reset as StartCapturing but enables 0xBD packets; both modes share one
        /// ring and set of counters, so starting either clears the other's data.
        /// </summary>
        internal void StartMemoryDownloading()
        {
            LastPacketInNum = new int[2];
            LastPacketInIndex = new int[2];
            LastPacketOutIndex = -1;
            CountResetIn = new int[2];
            LostPackets = new int[2];
            ReceivedPackets = new long[2];

            CircularBuffer = new byte[2, 100][];
            LastBufferArrived = new byte[2][];

            for (var i = 0; i < 2; i++)
            {
                LastPacketInNum[i] = -1;
                LastPacketInIndex[i] = -1;
                LastBufferArrived[i] = new byte[200];
                LostPackets[i] = 0;
                ReceivedPackets[i] = 0;
            }

            _downloadingEnabled = true;
        }

        internal void StopMemoryDownloading()
        {
            _downloadingEnabled = false;
        }

        /// <summary>
        /// The flag is set before Start so the loop condition holds on its first check; as a
        /// background thread it does not keep the process alive.
        /// </summary>
        internal void StartReadingThread()
        {
            try
            {
                _tReadSerialDataThread = new Thread(ReadSerialDataThread)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.AboveNormal
                };

                IsReadSerialDataInProgress = true;

                _tReadSerialDataThread.Start();
            }
            catch (OperationCanceledException)
            {

            }
        }

       /// <summary>
       /// The flag is cleared first so the loop ends on its next check if the abort does not stop
       /// it. The pending load is cancelled whether or not the thread is still alive, since the
       /// loop goes on past its first await on another thread. Any exception here is discarded.
       /// </summary>
       internal void StopReadingThread()
       {
           IsReadSerialDataInProgress = false;

           try
           {
               _readCancellationTokenSource?.Cancel();

               if (_tReadSerialDataThread != null)
               {
                   if (_tReadSerialDataThread.IsAlive)
                   {
                       _tReadSerialDataThread?.Abort();
                       _tReadSerialDataThread?.Join();
                       _tReadSerialDataThread = null;
                   }
               }
           }
           catch (Exception)
           {
           }
       }

        /// <summary>
        /// Loops while the flag is set, and each pass loads up to 200 bytes and dispatches them.
        /// Any exception, including the cancellation raised by StopReadingThread, ends the loop
        /// silently through the outer catch.
        /// </summary>
        async void ReadSerialDataThread()
        {
            try
            {
                if (_device.SerialDevice != null)
                {
                    while (IsReadSerialDataInProgress)
                    {
                        _dataReaderObject = null;
                        // Partial lets LoadAsync complete with whatever bytes are available, up to
                        // 200, instead of waiting for all 200.
                        _dataReaderObject = new DataReader(_device.SerialDevice.InputStream)
                        {
                            InputStreamOptions = InputStreamOptions.Partial
                        };

                        _readCancellationTokenSource = new CancellationTokenSource();
                        // The registered callback does nothing; cancellation takes effect by
                        // making the awaited load throw.
                        _readCancellationTokenSource.Token.Register(ReadSerialDataTimeout);

                        if (_readCancellationTokenSource.Token.IsCancellationRequested)
                            break;

                        await _dataReaderObject.LoadAsync(200).AsTask(_readCancellationTokenSource.Token);

                        // A load that returns no bytes skips dispatch and goes straight to the
                        // next pass.
                        if (_dataReaderObject.UnconsumedBufferLength != 0)
                        {
                            // Padded to 200 bytes so every stored packet has the same length, and
                            // header reads after a short load see zeros.
                            var dataBuffer = new byte[200];

                            // Packet type is read from byte 0, sensor from byte 1, packet number
                            // from bytes 2 to 4. Only the bytes loaded are read.
                            var loaded = new byte[Math.Min(200, _dataReaderObject.UnconsumedBufferLength)];
                            _dataReaderObject.ReadBytes(loaded);
                            loaded.CopyTo(dataBuffer, 0);

                            switch (dataBuffer[0])
                            {
                                // Info packets go to the device whether or not capturing or
                                // downloading is enabled.
                                case 0xDF:
                                    {
                                        _device.UpdateInfo(dataBuffer);

                                        break;
                                    }

                                case 0xDD:
                                    {
                                        if (_capturingEnabled)
                                        {
                                            var sensorNum = dataBuffer[1];
                                            // Only sensors 0 and 1 have ring rows; other sensor
                                            // values are dropped.
                                            if (sensorNum < 2)
                                            {
                                                var packetNum = SensorDataHelper.ExtractPacketNum(dataBuffer[2], dataBuffer[3], dataBuffer[4]);
                                                // A packet whose number is not above the last
                                                // accepted one, such as a repeat or an older packet,
                                                // is discarded.
                                                if (packetNum > LastPacketInNum[sensorNum])
                                                {
                                                    if (packetNum - LastPacketInNum[sensorNum] > 1)
                                                    {
                                                        // Example: last accepted 5 and new packet 8 give 2
                                                        // lost; the slots for 6 and 7 get placeholders, then
                                                        // 8 takes the slot after them.
                                                        var lostPacketNum = packetNum - LastPacketInNum[sensorNum] - 1;
                                                        LostPackets[sensorNum] += lostPacketNum;

                                                        for (var i = 0; i < lostPacketNum; i++)
                                                        {
                                                            // Advances the write slot, wrapping from 99 to 0 and
                                                            // counting the wrap.
                                                            if (LastPacketInIndex[sensorNum] < 99)
                                                                LastPacketInIndex[sensorNum]++;
                                                            else
                                                            {
                                                                CountResetIn[sensorNum]++;
                                                                LastPacketInIndex[sensorNum] = 0;
                                                            }

                                                            // The placeholder is a copy of the previous packet's
                                                            // buffer with its first byte overwritten to 0xAA, so
                                                            // the slot that holds that packet keeps its type.
                                                            LastBufferArrived[sensorNum] = (byte[])LastBufferArrived[sensorNum].Clone();
                                                            LastBufferArrived[sensorNum][0] = 0xAA;
                                                            CircularBuffer[sensorNum, LastPacketInIndex[sensorNum]] = LastBufferArrived[sensorNum];
                                                        }
                                                    }

                                                    // Same advance as for the placeholders, this time
                                                    // for the arriving packet itself.
                                                    if (LastPacketInIndex[sensorNum] < 99)
                                                        LastPacketInIndex[sensorNum]++;
                                                    else
                                                    {
                                                        CountResetIn[sensorNum]++;
                                                        LastPacketInIndex[sensorNum] = 0;
                                                    }
                                                    // The ring slot and LastBufferArrived now refer to
                                                    // this same array.
                                                    CircularBuffer[sensorNum, LastPacketInIndex[sensorNum]] = dataBuffer;
                                                    LastBufferArrived[sensorNum] = dataBuffer;
                                                    LastPacketInNum[sensorNum] = packetNum;

                                                    // Stores the packet number itself, so this holds the
                                                    // highest number accepted rather than a count of
                                                    // arrivals.
                                                    ReceivedPackets[sensorNum] = packetNum;
                                                }
                                            }
                                        }

                                        break;
                                    }

                                // Follows the same path as 0xDD but is gated by the download flag,
                                // and writes into the same ring and counters.
                                case 0xBD:
                                    {
                                        if (_downloadingEnabled)
                                        {
                                            var sensorNum = dataBuffer[1];
                                            if (sensorNum < 2)
                                            {
                                                var packetNum = SensorDataHelper.ExtractPacketNum(dataBuffer[2], dataBuffer[3], dataBuffer[4]);
                                                if (packetNum > LastPacketInNum[sensorNum])
                                                {
                                                    if (packetNum - LastPacketInNum[sensorNum] > 1)
                                                    {
                                                        var lostPacketNum = packetNum - LastPacketInNum[sensorNum] - 1;
                                                        LostPackets[sensorNum] += lostPacketNum;

                                                        for (var i = 0; i < lostPacketNum; i++)
                                                        {
                                                            if (LastPacketInIndex[sensorNum] < 99)
                                                                LastPacketInIndex[sensorNum]++;
                                                            else
                                                            {
                                                                CountResetIn[sensorNum]++;
                                                                LastPacketInIndex[sensorNum] = 0;
                                                            }

                                                            LastBufferArrived[sensorNum] = (byte[])LastBufferArrived[sensorNum].Clone();
                                                            LastBufferArrived[sensorNum][0] = 0xAA;
                                                            CircularBuffer[sensorNum, LastPacketInIndex[sensorNum]] = LastBufferArrived[sensorNum];
                                                        }
                                                    }

                                                    if (LastPacketInIndex[sensorNum] < 99)
                                                        LastPacketInIndex[sensorNum]++;
                                                    else
                                                    {
                                                        CountResetIn[sensorNum]++;
                                                        LastPacketInIndex[sensorNum] = 0;
                                                    }
                                                    CircularBuffer[sensorNum, LastPacketInIndex[sensorNum]] = dataBuffer;
                                                    LastBufferArrived[sensorNum] = dataBuffer;
                                                    LastPacketInNum[sensorNum] = packetNum;

                                                    ReceivedPackets[sensorNum] = packetNum;
                                                }
                                            }
                                        }

                                        break;
                                    }
                            }
                        }

                        // Detached so this reader gives up the stream, which the next pass wraps
                        // in a new DataReader.
                        _dataReaderObject.DetachStream();
                        _dataReaderObject = null;
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
            }
        }

        /// <summary>
        /// Empty callback registered on every token.
        /// </summary>
        void ReadSerialDataTimeout()
        {
        }

        /// <summary>
        /// Advances the read slot first, so the first call after a start reads slot 0, then returns
        /// both sensors' packets from that slot. A slot never written yields 200 zero bytes. The
        /// returned arrays are the ring's own arrays, not copies. Ring and index are reached
        /// through _device.DataTransfer, while CountResetOut belongs to this instance.
        /// </summary>
        internal byte[][] TransferDataBuffer()
        {
            if (_device.DataTransfer.LastPacketOutIndex < 99)
                _device.DataTransfer.LastPacketOutIndex++;
            else
            {
                CountResetOut++;
                _device.DataTransfer.LastPacketOutIndex = 0;
            }

            var packet = new byte[2][];
            for (var i = 0; i < 2; i++)
            {
                if (_device.DataTransfer.CircularBuffer[i, _device.DataTransfer.LastPacketOutIndex] != null)
                {
                    packet[i] = _device.DataTransfer.CircularBuffer[i, _device.DataTransfer.LastPacketOutIndex];
                }
                else
                {
                    packet[i] = new byte[200];
                }
            }

            return packet;
        }

	    #endregion

        #region properties

        /// <summary>
        /// Lock-protected because the reading loop and StopReadingThread use it from different
        /// threads.
        /// </summary>
        private bool IsReadSerialDataInProgress
        {
            get
            {
                bool isReadInProgress;
                lock (_isReadInfoInProgressLocker)
                {
                    isReadInProgress = _isReadSerialDataInProgress;
                }

                return isReadInProgress;
            }
            set
            {
                lock (_isReadInfoInProgressLocker)
                {
                    _isReadSerialDataInProgress = value;
                }
            }
        }

        #endregion

        #region implementation

        /// <summary>
        /// Clears both flags so new sensor packets are ignored at once, then stops the reader.
        /// </summary>
        public void Dispose()
        {
            _downloadingEnabled = false;
            _capturingEnabled = false;

            StopReadingThread();
        }

        #endregion
    }
}
