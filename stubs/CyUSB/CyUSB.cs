// Stand-in for the Cypress USB library (CyUSB): only the members the project calls. A device is
// there only when a caller attaches one (USBDeviceList.Attach); the caller plays it through its
// endpoints: what the code writes to an OUT endpoint is recorded and handed to WriteReceived, and
// what the code reads from an IN endpoint comes from what the caller Supply-ed there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CyUSB
{
    public static class CyConst
    {
        public const byte DEVICES_CYUSB = 0x01;
    }

    /// <summary>
    /// The attached devices. DeviceAttached/DeviceRemoved are raised on every list still open when
    /// a device is attached or detached.
    /// </summary>
    public class USBDeviceList : IEnumerable, IDisposable
    {
        private static readonly List<CyUSBDevice> _attached = new List<CyUSBDevice>();
        private static readonly List<USBDeviceList> _open = new List<USBDeviceList>();

        public event EventHandler DeviceAttached;
        public event EventHandler DeviceRemoved;

        public USBDeviceList(byte deviceMask)
        {
            lock (_attached) _open.Add(this);
        }

        public static void Attach(CyUSBDevice device)
        {
            USBDeviceList[] lists;
            lock (_attached) { _attached.Add(device); lists = _open.ToArray(); }
            foreach (var list in lists) list.DeviceAttached?.Invoke(list, EventArgs.Empty);
        }

        public static void Detach(CyUSBDevice device)
        {
            USBDeviceList[] lists;
            lock (_attached) { _attached.Remove(device); lists = _open.ToArray(); }
            foreach (var list in lists) list.DeviceRemoved?.Invoke(list, EventArgs.Empty);
        }

        public int Count
        {
            get { lock (_attached) return _attached.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            lock (_attached) return _attached.ToArray().GetEnumerator();
        }

        public void Dispose()
        {
            lock (_attached) _open.Remove(this);
        }
    }

    public class CyUSBDevice
    {
        private readonly CyUSBEndPoint[] _endPoints;

        public CyUSBDevice(ushort vendorId, ushort productId, params CyUSBEndPoint[] endPoints)
        {
            VendorID = vendorId;
            ProductID = productId;
            _endPoints = endPoints;
        }

        public ushort VendorID { get; }
        public ushort ProductID { get; }
        public byte AltIntfc { get; set; }

        public CyUSBEndPoint EndPointOf(byte address)
        {
            return Array.Find(_endPoints, ep => ep.Address == address);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OVERLAPPED
    {
        public IntPtr Internal;
        public IntPtr InternalHigh;
        public int Offset;
        public int OffsetHigh;
        public IntPtr hEvent;
    }

    /// <summary>
    /// Managed equivalents of the Win32 event calls: a handle names an auto-reset event.
    /// </summary>
    public static class PInvoke
    {
        private static readonly List<AutoResetEvent> _events = new List<AutoResetEvent> { null };

        public static IntPtr CreateEvent(uint securityAttributes, uint manualReset, uint initialState, uint name)
        {
            lock (_events)
            {
                _events.Add(new AutoResetEvent(initialState != 0));
                return (IntPtr)(_events.Count - 1);
            }
        }

        internal static AutoResetEvent Event(IntPtr handle)
        {
            lock (_events) return _events[(int)handle];
        }

        public static uint WaitForSingleObject(IntPtr handle, uint milliseconds)
        {
            return Event(handle).WaitOne((int)milliseconds) ? 0u : 0x102u;
        }
    }

    /// <summary>
    /// An endpoint; bit 7 of the address marks an IN endpoint. Synchronous and queued transfers
    /// both go through what the caller supplied, in order.
    /// </summary>
    public class CyUSBEndPoint
    {
        private class Transfer
        {
            internal byte[] Overlapped;
            internal byte[] Buffer;
            internal IntPtr Event;
            internal int Length = -1;
        }

        private readonly Queue<byte[]> _supplied = new Queue<byte[]>();
        private readonly List<Transfer> _pending = new List<Transfer>();

        public CyUSBEndPoint(byte address, byte attributes, int maxPktSize)
        {
            Address = address;
            Attributes = attributes;
            MaxPktSize = maxPktSize;
            TimeOut = 10000;
        }

        public byte Address { get; }
        public byte Attributes { get; }
        public int MaxPktSize { get; }
        public int XferSize { get; set; }
        public uint TimeOut { get; set; }
        public int OverlapSignalAllocSize => Marshal.SizeOf(typeof(OVERLAPPED));

        /// <summary>Everything the code wrote to this endpoint, in order.</summary>
        public List<byte[]> Written { get; } = new List<byte[]>();

        /// <summary>Raised with each write, on the writing thread.</summary>
        public event Action<byte[]> WriteReceived;

        private bool IsIn => (Address & 0x80) != 0;

        /// <summary>Queues bytes the device sends on this endpoint.</summary>
        public void Supply(byte[] data)
        {
            lock (_supplied)
            {
                _supplied.Enqueue(data);
                Monitor.PulseAll(_supplied);
            }
            Complete();
        }

        public bool XferData(ref byte[] buffer, ref int length)
        {
            if (!IsIn)
            {
                var data = new byte[Math.Min(length, buffer.Length)];
                Array.Copy(buffer, data, data.Length);
                lock (Written) Written.Add(data);
                WriteReceived?.Invoke(data);
                return true;
            }
            byte[] reply;
            lock (_supplied)
            {
                var until = DateTime.UtcNow.AddMilliseconds(TimeOut);
                while (_supplied.Count == 0)
                {
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_supplied, left))
                    {
                        length = 0;
                        return false;
                    }
                }
                reply = _supplied.Dequeue();
            }
            length = Math.Min(reply.Length, buffer.Length);
            Array.Copy(reply, buffer, length);
            return true;
        }

        public unsafe bool BeginDataXfer(ref byte[] singleXfer, ref byte[] buffer, ref int length, ref byte[] ov)
        {
            IntPtr ev;
            fixed (byte* p = ov) ev = ((OVERLAPPED*)p)->hEvent;
            var o = ov;
            lock (_pending)
            {
                _pending.RemoveAll(x => x.Overlapped == o);
                _pending.Add(new Transfer { Overlapped = ov, Buffer = buffer, Event = ev });
            }
            Complete();
            return true;
        }

        /// <summary>Fills the oldest queued transfers with supplied data and signals them.</summary>
        private void Complete()
        {
            lock (_pending)
            {
                lock (_supplied)
                {
                    foreach (var t in _pending)
                    {
                        if (t.Length >= 0) continue;
                        if (_supplied.Count == 0) break;
                        var data = _supplied.Dequeue();
                        t.Length = Math.Min(data.Length, t.Buffer.Length);
                        Array.Copy(data, t.Buffer, t.Length);
                        PInvoke.Event(t.Event).Set();
                    }
                }
            }
        }

        public bool WaitForXfer(IntPtr ovEvent, uint milliseconds)
        {
            return PInvoke.Event(ovEvent).WaitOne((int)milliseconds);
        }

        public bool FinishDataXfer(ref byte[] singleXfer, ref byte[] buffer, ref int length, ref byte[] ov)
        {
            var o = ov;
            lock (_pending)
            {
                var t = _pending.Find(x => x.Overlapped == o);
                if (t == null) return false;
                _pending.Remove(t);
                length = Math.Max(t.Length, 0);
                return t.Length > 0;
            }
        }

        /// <summary>Cancels the queued transfers; each is signalled with nothing received.</summary>
        public bool Abort()
        {
            lock (_pending)
            {
                foreach (var t in _pending)
                {
                    if (t.Length < 0)
                    {
                        t.Length = 0;
                        PInvoke.Event(t.Event).Set();
                    }
                }
            }
            return true;
        }

        public bool Reset()
        {
            return true;
        }
    }

    public class CyBulkEndPoint : CyUSBEndPoint
    {
        public CyBulkEndPoint(byte address, int maxPktSize) : base(address, 2, maxPktSize)
        {
        }
    }

    public static class Util
    {
        public static int MaxFwSize { get; set; }

        /// <summary>
        /// Reads Intel HEX data records into buffer from the lowest address on: offset is that
        /// address and length the span written. False for a malformed line or a bad checksum.
        /// </summary>
        public static bool ParseHexData(ArrayList lines, byte[] buffer, ref ushort length, ref ushort offset)
        {
            var records = new List<byte[]>();
            int low = int.MaxValue, high = 0;
            foreach (string line in lines)
            {
                if (line.Trim().Length == 0) continue;
                if (line[0] != ':' || line.Length % 2 == 0) return false;
                var rec = new byte[(line.Length - 1) / 2];
                byte sum = 0;
                for (int i = 0; i < rec.Length; i++)
                {
                    rec[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
                    sum += rec[i];
                }
                if (sum != 0 || rec.Length < 5 || rec.Length != rec[0] + 5) return false;
                if (rec[3] == 0)
                {
                    int address = (rec[1] << 8) | rec[2];
                    low = Math.Min(low, address);
                    high = Math.Max(high, address + rec[0]);
                    records.Add(rec);
                }
            }
            if (records.Count == 0) return false;
            if (high - low > buffer.Length) return false;
            foreach (var rec in records)
            {
                Array.Copy(rec, 4, buffer, ((rec[1] << 8) | rec[2]) - low, rec[0]);
            }
            offset = (ushort)low;
            length = (ushort)(high - low);
            return true;
        }
    }
}
