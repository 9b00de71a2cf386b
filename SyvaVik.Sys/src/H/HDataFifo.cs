/*
 * Delays a stream of double samples by a fixed number of reads: writers post a latest value under
 * a lock, and each ReadData call shifts the buffer one slot, returns the oldest slot and puts the
 * posted value (or a sentinel) at the front. Construction and Clear fill every slot with the
 * sentinel.
 */
namespace SyvaVik.Sys.H
{
    internal class HDataFifo
    {
        private readonly double[] _buffer;
        private readonly object _bufferAccessCodeLocher = new object();
        private readonly int _bufferSize;
        private double _newData;
        private bool _newDataAvailable;

        internal HDataFifo(int bufferSize)
        {
            _bufferSize = bufferSize;
            _buffer = new double[_bufferSize];
            for (int i = 0; i < _bufferSize; i++)
                _buffer[i] = -1000000.0; //init to an unreasonable value
            _newData = 0.0;
            // Marks the 0.0 above as pending, so the first read after construction or Clear pushes
            // 0.0 into the buffer.
            _newDataAvailable = true;
        }

        internal void WriteData(double newData)
        {
            lock (_bufferAccessCodeLocher)
            {
                // A second write before the next read replaces the first, so only the latest value
                // between reads enters the buffer.
                _newData = newData;
                _newDataAvailable = true;
            }
        }

        /// <summary>
        /// A value pushed on one read comes out bufferSize reads later; with bufferSize 3, a value
        /// pushed on read 2 is returned on read 5.
        /// </summary>
        internal double ReadData()
        {
            double oldData;
            lock (_bufferAccessCodeLocher)
            {
                oldData = _buffer[_bufferSize - 1];

                for (int i = (_bufferSize - 1); i > 0; i--)
                {
                    _buffer[i] = _buffer[i - 1];
                }
                if (_newDataAvailable == true)
                {
                    _buffer[0] = _newData;
                    _newDataAvailable = false;
                }
                else
                {
                    // Reads with no write since the previous read push the sentinel, so gaps stay
                    // in order.
                    _buffer[0] = -1000000.0; //init to an unreasonable value
                }
            }
            return oldData;
        }

        internal void Clear()
        {
            for (int i = 0; i < _bufferSize; i++)
                _buffer[i] = -1000000.0; //init to an unreasonable value
            _newData = 0.0;
            _newDataAvailable = true;
        }
    }
}
