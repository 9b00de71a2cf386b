/*
 * Keeps a fixed-length delay line of doubles. Each ReadData call returns the last slot, shifts
 * every slot one place toward the end, and fills slot 0 with the value last given to WriteData, or
 * with -1e+06 if nothing arrived since the previous read. WriteData only stages one pending value,
 * so several writes between reads keep just the last one. WriteData and ReadData share one lock.
 */
namespace SyvaVik.Sys.P
{
    /// <summary>
    /// PDataArrayレベルでのデータ構造
    /// </summary>
    internal class PDataFifo
    {
        /// <summary>
        /// 保有バッファ
        /// </summary>
        private readonly double[] _buffer;
        /// <summary>
        /// バッファサイズ
        /// </summary>
        private readonly int _bufferSize;
        /// <summary>
        /// _newData
        /// </summary>
        private double _newData;
        /// <summary>
        /// _newDataAvailable
        /// </summary>
        private bool _newDataAvailable;
        /// <summary>
        /// クリティカルセクション ロッキング用オブジェクト
        /// </summary>
        private readonly object _bufferAccessCodeLocher = new object();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal PDataFifo(int bufferSize)
        {
            _bufferSize = bufferSize;
            _buffer = new double[_bufferSize];
            for (int i = 0; i < _bufferSize; i++) _buffer[i] = -1e+06;
            _newData = 0.0;
            // Marking the staged 0.0 as available means the first read after construction or Clear
            // feeds 0.0 into slot 0.
            _newDataAvailable = true;
        }

        /// <summary>
        /// データ追加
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
        /// FIFO
        /// </summary>
        internal double ReadData()
        {
            double ret;
            lock (_bufferAccessCodeLocher)
            {
                // With size 3, a value taken in on read 1 comes back from read 4. A bufferSize
                // below 1 makes this index throw.
                ret = _buffer[_bufferSize - 1];
                for (int i = _bufferSize - 1; i > 0; i--)
                {
                    _buffer[i] = _buffer[i - 1];
                }

                if (_newDataAvailable)
                {
                    _buffer[0] = _newData;
                    _newDataAvailable = false;
                }
                else
                {
                    _buffer[0] = -1e+06;
                }
            }

            return ret;
        }

        /// <summary>
        /// クリア
        /// </summary>
        internal void Clear()
        {
            for (int i = 0; i < _bufferSize; i++) _buffer[i] = -1e+06;
            _newData = 0.0;
            _newDataAvailable = true;
        }
    }
}
