/*
 * Delays a stream of doubles by a fixed number of reads. A writer stores one pending value under a
 * lock, and each read shifts the buffer toward its last slot. The read returns the value that
 * falls off the end and moves the pending value, or the NoData marker, into slot zero. The
 * constructor and Clear seed a pending 0, so the first read inserts 0.
 */
#region


#endregion

// ReSharper disable once CheckNamespace
namespace SyvaVik.Sys.X
{
    internal class XDataFifo
    {
        internal XDataFifo(int bufferSize)
        {
            _bufferSize = bufferSize;
            _buffer = new double[_bufferSize];
            for (var i = 0; i < _bufferSize; i++) _buffer[i] = NoData;
            _newData = 0;
            _newDataAvailable = true;
        }

        /// <summary>
        /// Only the last value written between two reads survives.
        /// </summary>
        internal void WriteData(double newData)
        {
            lock (_bufferAccessCodeLocher)
            {
                _newData = newData;
                _newDataAvailable = true;
            }
        }

        /// <summary>
        /// A value moved into slot zero is returned bufferSize reads later; with size 3, a value
        /// inserted on read 2 comes back on read 5.
        /// </summary>
        internal double ReadData()
        {
            double returnValue;
            lock (_bufferAccessCodeLocher)
            {
                returnValue = _buffer[_bufferSize - 1];
                for (var i = _bufferSize - 1; i > 0; i--)
                {
                    _buffer[i] = _buffer[i - 1];
                }
                // A read with nothing written since the last one inserts NoData.
                if (_newDataAvailable)
                {
                    _buffer[0] = _newData;
                    _newDataAvailable = false;
                }
                else
                {
                    _buffer[0] = NoData;
                }
            }
            return returnValue;
        }

        internal void Clear()
        {
            for (var i = 0; i < _bufferSize; i++) _buffer[i] = NoData;
            _newData = 0;
            _newDataAvailable = true;
        }

        #region private

        private readonly double[] _buffer;
        private readonly int _bufferSize;
        private const double NoData = -1000000;
        private readonly object _bufferAccessCodeLocher = new object();
        private double _newData;
        private bool _newDataAvailable;

        #endregion
    }
}
