// Stand-in for Windows.Storage.Streams: byte buffers, the serial streams and the reader and writer
// over them.
using System;
using System.Collections.Generic;
using System.Threading;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    /// <summary>
    /// This interface has no members. The Windows IBuffer exposes Capacity and Length.
    /// </summary>
    public interface IBuffer
    {
    }

    public interface IInputStream
    {
    }

    public interface IOutputStream
    {
    }

    /// <summary>
    /// There is no ReadAhead member, unlike the Windows enumeration, and LoadAsync only tells
    /// Partial apart from the rest.
    /// </summary>
    public enum InputStreamOptions
    {
        None,
        Partial
    }

    internal class ByteBuffer : IBuffer
    {
        internal readonly byte[] Bytes;
        internal ByteBuffer(byte[] bytes) { Bytes = bytes; }
    }

    /// <summary>Bytes the played device sends, taken by readers in order.</summary>
    internal class InputStream : IInputStream
    {
        private readonly Queue<byte> _bytes = new Queue<byte>();

        internal void Supply(byte[] data)
        {
            lock (_bytes)
            {
                foreach (var b in data) _bytes.Enqueue(b);
                Monitor.PulseAll(_bytes);
            }
        }

        /// <summary>Waits for at least one byte (all count unless partial), then takes up to count.</summary>
        internal byte[] Take(uint count, bool partial, CancellationToken token)
        {
            lock (_bytes)
            {
                while (_bytes.Count == 0 || (!partial && _bytes.Count < count))
                {
                    token.ThrowIfCancellationRequested();
                    Monitor.Wait(_bytes, 20);
                }
                var data = new byte[Math.Min(count, (uint)_bytes.Count)];
                for (int i = 0; i < data.Length; i++) data[i] = _bytes.Dequeue();
                return data;
            }
        }
    }

    /// <summary>Everything the code writes, recorded and handed to the caller.</summary>
    internal class OutputStream : IOutputStream
    {
        internal readonly List<byte[]> Written = new List<byte[]>();
        internal event Action<byte[]> WriteReceived;

        internal void Write(byte[] data)
        {
            lock (Written) Written.Add(data);
            WriteReceived?.Invoke(data);
        }
    }

    public class DataReader
    {
        private readonly InputStream _stream;
        private readonly Queue<byte> _loaded = new Queue<byte>();

        public DataReader(IInputStream inputStream)
        {
            _stream = (InputStream)inputStream;
        }

        private DataReader(byte[] bytes)
        {
            foreach (var b in bytes) _loaded.Enqueue(b);
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            return new DataReader(((ByteBuffer)buffer).Bytes);
        }

        public InputStreamOptions InputStreamOptions { get; set; }

        public uint UnconsumedBufferLength
        {
            get { lock (_loaded) return (uint)_loaded.Count; }
        }

        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            return new AsyncOperation<uint>(token =>
            {
                var data = _stream.Take(count, InputStreamOptions == InputStreamOptions.Partial, token);
                lock (_loaded) foreach (var b in data) _loaded.Enqueue(b);
                return (uint)data.Length;
            });
        }

        public byte ReadByte()
        {
            lock (_loaded) return _loaded.Dequeue();
        }

        public void ReadBytes(byte[] value)
        {
            lock (_loaded) for (int i = 0; i < value.Length; i++) value[i] = _loaded.Dequeue();
        }

        public IInputStream DetachStream()
        {
            return _stream;
        }
    }

    public class DataWriter
    {
        private readonly OutputStream _stream;
        private readonly List<byte> _bytes = new List<byte>();

        public DataWriter()
        {
        }

        public DataWriter(IOutputStream outputStream)
        {
            _stream = (OutputStream)outputStream;
        }

        public void WriteBytes(byte[] value)
        {
            _bytes.AddRange(value);
        }

        public IBuffer DetachBuffer()
        {
            var buffer = new ByteBuffer(_bytes.ToArray());
            _bytes.Clear();
            return buffer;
        }

        public IAsyncOperation<uint> StoreAsync()
        {
            var data = _bytes.ToArray();
            _bytes.Clear();
            return new AsyncOperation<uint>(token =>
            {
                _stream.Write(data);
                return (uint)data.Length;
            });
        }

        public IOutputStream DetachStream()
        {
            return _stream;
        }
    }
}
