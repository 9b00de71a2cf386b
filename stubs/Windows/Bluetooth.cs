// Stand-in for Windows.Devices.Bluetooth and its GenericAttributeProfile: a BLE device the caller
// builds from services and characteristics and plays. Writes are recorded and handed to
// WriteReceived, reads return the Value the caller set, and Notify raises ValueChanged while the
// code has notifications enabled. The caller sets ConnectionStatus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode
    {
        Cached,
        Uncached
    }

    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected
    }

    public class BluetoothLEDevice : IDisposable
    {
        private readonly GattDeviceService[] _services;
        private BluetoothConnectionStatus _connectionStatus;

        public BluetoothLEDevice(params GattDeviceService[] services)
        {
            _services = services;
        }

        /// <summary>
        /// Returns a Task here, where Windows returns an IAsyncOperation&lt;BluetoothLEDevice&gt;.
        /// </summary>
        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            return Task.Run(() => DeviceInformation.Find(deviceId) as BluetoothLEDevice);
        }

        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        /// <summary>
        /// Settable in this stub, unlike Windows, where ConnectionStatus is read-only; each set
        /// raises ConnectionStatusChanged, even when the value does not change.
        /// </summary>
        public BluetoothConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                _connectionStatus = value;
                ConnectionStatusChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// The cache mode is ignored and the result always reports Success, unlike Windows, which
        /// can also report a failure such as Unreachable.
        /// </summary>
        public Task<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            return Task.Run(() => new GattDeviceServicesResult(_services));
        }

        /// <summary>
        /// Does nothing in this stub; the device's services and characteristics stay usable after
        /// it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success,
        Unreachable
    }

    [Flags]
    public enum GattCharacteristicProperties
    {
        None = 0,
        Read = 2,
        Write = 8,
        Notify = 16
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1
    }

    public class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattDeviceService[] services) { Services = services; }
        public GattCommunicationStatus Status => GattCommunicationStatus.Success;
        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCharacteristic[] characteristics) { Characteristics = characteristics; }
        public GattCommunicationStatus Status => GattCommunicationStatus.Success;
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public class GattDescriptorsResult
    {
        public GattCommunicationStatus Status => GattCommunicationStatus.Success;
    }

    public class GattReadResult
    {
        internal GattReadResult(byte[] value)
        {
            Status = value == null ? GattCommunicationStatus.Unreachable : GattCommunicationStatus.Success;
            Value = value == null ? null : new ByteBuffer(value);
        }

        public GattCommunicationStatus Status { get; }
        public IBuffer Value { get; }
    }

    public class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value) { CharacteristicValue = value; }
        public IBuffer CharacteristicValue { get; }
    }

    public class GattDeviceService : IDisposable
    {
        private readonly GattCharacteristic[] _characteristics;

        public GattDeviceService(Guid uuid, params GattCharacteristic[] characteristics)
        {
            Uuid = uuid;
            _characteristics = characteristics;
        }

        public Guid Uuid { get; }

        public Task<GattCharacteristicsResult> GetCharacteristicsAsync(BluetoothCacheMode cacheMode)
        {
            return Task.Run(() => new GattCharacteristicsResult(_characteristics));
        }

        public void Dispose()
        {
        }
    }

    public class GattCharacteristic
    {
        public GattCharacteristic(Guid uuid, GattCharacteristicProperties properties)
        {
            Uuid = uuid;
            CharacteristicProperties = properties;
        }

        public Guid Uuid { get; }
        public GattCharacteristicProperties CharacteristicProperties { get; }

        /// <summary>What a read returns; null makes the read fail.</summary>
        public byte[] Value { get; set; }

        /// <summary>The client configuration the code last wrote.</summary>
        public GattClientCharacteristicConfigurationDescriptorValue ClientConfiguration { get; private set; }

        /// <summary>Everything the code wrote, in order.</summary>
        public List<byte[]> Written { get; } = new List<byte[]>();

        public event Action<byte[]> WriteReceived;

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        /// <summary>Sends a notification, if the code has enabled them.</summary>
        public void Notify(byte[] value)
        {
            if (ClientConfiguration == GattClientCharacteristicConfigurationDescriptorValue.Notify)
                ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(value)));
        }

        public Task<GattDescriptorsResult> GetDescriptorsAsync(BluetoothCacheMode cacheMode)
        {
            return Task.Run(() => new GattDescriptorsResult());
        }

        /// <summary>What a client configuration write answers; only Success takes the value.</summary>
        public GattCommunicationStatus ConfigurationStatus { get; set; } = GattCommunicationStatus.Success;

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            return Task.Run(() =>
            {
                if (ConfigurationStatus == GattCommunicationStatus.Success)
                    ClientConfiguration = clientCharacteristicConfigurationDescriptorValue;
                return ConfigurationStatus;
            });
        }

        /// <summary>
        /// Takes only a ByteBuffer, so any other IBuffer throws InvalidCastException, and always
        /// answers Success; Windows accepts any IBuffer and can report a failure status.
        /// </summary>
        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            var data = ((ByteBuffer)value).Bytes;
            lock (Written) Written.Add(data);
            return Task.Run(() =>
            {
                WriteReceived?.Invoke(data);
                return GattCommunicationStatus.Success;
            });
        }

        public Task<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode)
        {
            return Task.Run(() => new GattReadResult(Value));
        }
    }
}
