// Stand-in for Windows.Devices.SerialCommunication: a serial port the caller plays. What the code
// writes to OutputStream is recorded and handed to WriteReceived; what it reads from InputStream is
// what the caller supplied.
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.SerialCommunication
{
    public class SerialDevice : IDisposable
    {
        private readonly InputStream _input = new InputStream();
        private readonly OutputStream _output = new OutputStream();

        public SerialDevice()
        {
            _output.WriteReceived += data => WriteReceived?.Invoke(data);
        }

        public static string GetDeviceSelectorFromUsbVidPid(ushort vendorId, ushort productId)
        {
            return "System.DeviceInterface.Serial.UsbVendorId:=" + vendorId + " AND System.DeviceInterface.Serial.UsbProductId:=" + productId;
        }

        public static IAsyncOperation<SerialDevice> FromIdAsync(string deviceId)
        {
            return new AsyncOperation<SerialDevice>(token => DeviceInformation.Find(deviceId) as SerialDevice);
        }

        public bool IsDataTerminalReadyEnabled { get; set; }
        public IInputStream InputStream => _input;
        public IOutputStream OutputStream => _output;

        /// <summary>Everything the code wrote, in order.</summary>
        public List<byte[]> Written => _output.Written;

        public event Action<byte[]> WriteReceived;

        /// <summary>Queues bytes the device sends.</summary>
        public void Supply(byte[] data)
        {
            _input.Supply(data);
        }

        public void Dispose()
        {
        }
    }
}
