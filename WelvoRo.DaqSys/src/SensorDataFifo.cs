/*
 * Bounded ring of fixed-size sample packets, each slot tagged with the packet number it holds,
 * with locking so its methods can be called concurrently. WriteData stores decoded packets,
 * InsertLostDataPacket fills a gap by repeating the last written sample, and ReadData hands
 * packets out in ring order when the requested number matches. One lock guards the ring and its
 * count; the packet markers and state have their own locks so they can be polled separately.
 * SensorDisconnected empties everything into the not-capturing state.
 */
using WelvoRo.DaqSys.Definitions;

namespace WelvoRo.DaqSys
{
    internal class SensorDataFifo
    {
        /// <summary>
        /// Slot i holds one packet's samples, and _buffersIndex[i] the packet number stored there,
        /// -1 when empty.
        /// </summary>
        private readonly float[][] _buffers;
        private readonly object _bufferAccessCodeLocker = new object();
        private readonly int[] _buffersIndex;
        private readonly int _bufferSize;
        /// <summary>
        /// Filled-slot count: raised by writes, lowered by reads, reset on disconnect.
        /// </summary>
        private int _buffersCounter;
        private DataFifoState _dataFifoState;

        private readonly object _dataFifoStateLocker = new object();
        private int _lastPacketIn;
        private int _lastPacketOut;

        private readonly object _lastPacketInLocker = new object();

        private readonly object _lastPacketOutLocker = new object();

        /// <summary>
        /// Last value of the latest written packet, copied into gap packets and into cleared slots
        /// on disconnect.
        /// </summary>
        private float _lastSampleWritten;
        private int _readIndex;

        private int _writeIndex;

        internal SensorDataFifo(DataFifoState dataFifoState)
        {
            DataFifoState = dataFifoState;
            _lastSampleWritten = Constants.SYNC_NOT_SIGNIFICANT_SAMPLE;
            LastPacketIn = -1;
            LastPacketOut = -1;
            _readIndex = 0;
            _writeIndex = 0;
            _buffersCounter = 0;
            // Only a FIFO created in StartDataFiFo gets 500 slots; any other state gets one slot,
            // where 0 + 1 < 1 fails, so it accepts no data.
            _bufferSize = dataFifoState == DataFifoState.StartDataFiFo ? Constants.DATA_FIFO_DIM : 1;
            _buffers = new float[_bufferSize][];
            _buffersIndex = new int[_bufferSize];

            for (var i = 0; i < _bufferSize; i++)
            {
                _buffers[i] = new float[Constants.BLE_DATA_PACKET_SIZE];
                _buffersIndex[i] = -1;

                for (var j = 0; j < Constants.BLE_DATA_PACKET_SIZE; j++)
                {
                    _buffers[i][j] = Constants.SYNC_NOT_SIGNIFICANT_SAMPLE;
                }
            }
        }

        /// <summary>
        /// Packet number of the latest write or gap fill, -1 before any.
        /// </summary>
        internal int LastPacketIn
        {
            get
            {
                lock (_lastPacketInLocker)
                {
                    return _lastPacketIn;
                }
            }

            private set
            {
                lock (_lastPacketInLocker)
                {
                    _lastPacketIn = value;
                }
            }
        }

        /// <summary>
        /// Packet number last returned by a matching ReadData, -1 before any.
        /// </summary>
        internal int LastPacketOut
        {
            get
            {
                lock (_lastPacketOutLocker)
                {
                    return _lastPacketOut;
                }
            }

            private set
            {
                lock (_lastPacketOutLocker)
                {
                    _lastPacketOut = value;
                }
            }
        }

        internal DataFifoState DataFifoState
        {
            get
            {
                lock (_dataFifoStateLocker)
                {
                    return _dataFifoState;
                }
            }

            private set
            {
                lock (_dataFifoStateLocker)
                {
                    _dataFifoState = value;
                }
            }
        }

        internal void WriteData(float[] newData, int packetNum)
        {
            lock (_bufferAccessCodeLocker)
            {
                // Once the count would reach the slot count the packet is dropped and the state
                // becomes ErrorFullFifo, after which ReadData only returns slot 0.
                if (_buffersCounter + 1 < _bufferSize)
                {
                    _buffersCounter++;

                    // The caller's array itself is stored, so later changes to it show up in the
                    // slot.
                    _buffers[_writeIndex] = newData;

                    _buffersIndex[_writeIndex] = packetNum;
                    LastPacketIn = packetNum;
                    _lastSampleWritten = newData[newData.Length - 1];
                    if (_writeIndex + 1 >= _bufferSize)
                    {
                        _writeIndex = 0;
                    }
                    else
                    {
                        _writeIndex++;
                    }
                }
                else
                {
                    DataFifoState = DataFifoState.ErrorFullFifo;
                }
            }
        }

        internal void InsertLostDataPacket(int packetNum)
        {
            lock (_bufferAccessCodeLocker)
            {
                if (_buffersCounter + 1 < _bufferSize)
                {
                    _buffersCounter++;

                    _buffers[_writeIndex] = new float[Constants.BLE_DATA_PACKET_SIZE];
                    _buffersIndex[_writeIndex] = packetNum;
                    LastPacketIn = packetNum;

                    // The gap becomes BLE_DATA_PACKET_SIZE copies of the last written sample, e.g.
                    // fifty values of 12.5 after a packet ending in 12.5.
                    for (var i = 0; i < Constants.BLE_DATA_PACKET_SIZE; i++)
                    {
                        _buffers[_writeIndex][i] = _lastSampleWritten;
                    }

                    if (_writeIndex + 1 >= _bufferSize)
                    {
                        _writeIndex = 0;
                    }
                    else
                    {
                        _writeIndex++;
                    }
                }
                else
                {
                    DataFifoState = DataFifoState.ErrorFullFifo;
                }
            }
        }

        internal float[] ReadData(int packetNum)
        {
            float[] toReturn;
            lock (_bufferAccessCodeLocker)
            {
                if (DataFifoState == DataFifoState.StartDataFiFo)
                {
                    // A tag mismatch returns slot 0 and leaves LastPacketOut unchanged, yet the
                    // read position and count still advance, so one slot is consumed either way.
                    if (_buffersIndex[_readIndex] == packetNum)
                    {
                        toReturn = _buffers[_readIndex];
                        LastPacketOut = packetNum;
                    }
                    else
                    {
                        toReturn = _buffers[0];
                    }

                    if (_readIndex + 1 >= _bufferSize)
                    {
                        _readIndex = 0;
                    }
                    else
                    {
                        _readIndex++;
                    }
                    // The count follows the read index, under the same lock as WriteData.
                    _buffersCounter--;
                }
                else
                {
                    // Outside StartDataFiFo nothing is consumed.
                    toReturn = _buffers[0];
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Fresh slots are filled with the last written sample rather than
        /// SYNC_NOT_SIGNIFICANT_SAMPLE, and _lastSampleWritten is kept as it is.
        /// </summary>
        internal void SensorDisconnected()
        {
            DataFifoState = DataFifoState.SensorNotCapturing;
            LastPacketIn = -1;
            LastPacketOut = -1;
            _readIndex = 0;
            _writeIndex = 0;
            _buffersCounter = 0;
            for (var i = 0; i < _bufferSize; i++)
            {
                _buffers[i] = new float[Constants.BLE_DATA_PACKET_SIZE];
                _buffersIndex[i] = -1;

                for (var j = 0; j < Constants.BLE_DATA_PACKET_SIZE; j++)
                {
                    _buffers[i][j] = _lastSampleWritten;
                }
            }
        }
    }
}
