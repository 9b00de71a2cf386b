using System;
using System.Collections.Generic;
using System.Linq;
using CyUSB;

namespace SyvaVik.Tests
{
    /// <summary>
    /// A USB receiver played through the CyUSB stand-in: each command frame written to the command
    /// endpoint is answered by Reply (null for no answer) on the reply endpoint; data packets are
    /// supplied on the data endpoint.
    /// </summary>
    internal class PlayedUsb : IDisposable
    {
        internal readonly CyBulkEndPoint CommandOut, CommandIn, Data;
        internal readonly CyUSBDevice Device;
        internal Func<byte[], byte[]> Reply;

        internal PlayedUsb(ushort productId, byte commandOut, byte commandIn, byte data)
        {
            CommandOut = new CyBulkEndPoint(commandOut, 512);
            CommandIn = new CyBulkEndPoint(commandIn, 512);
            Data = new CyBulkEndPoint(data, 512);
            CommandOut.WriteReceived += frame =>
            {
                var reply = Reply?.Invoke(frame);
                if (reply != null) CommandIn.Supply(reply);
            };
            Device = new CyUSBDevice(0x04B4, productId, CommandOut, CommandIn, Data);
            USBDeviceList.Attach(Device);
        }

        /// <summary>The command frames the code sent, by command code.</summary>
        internal List<byte[]> Sent(byte command)
        {
            lock (CommandOut.Written) return CommandOut.Written.Where(f => f[0] == command).ToList();
        }

        /// <summary>Little-endian 16-bit words, as the receiver streams them.</summary>
        internal void Stream(IEnumerable<ushort> words)
        {
            Data.Supply(words.SelectMany(w => new[] { (byte)w, (byte)(w >> 8) }).ToArray());
        }

        public void Dispose()
        {
            USBDeviceList.Detach(Device);
        }
    }
}
