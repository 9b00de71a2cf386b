/*
 * Represents one Bluetooth LE data acquisition sensor. It discovers the sensor's GATT services and
 * characteristics, tracks its connection state, and streams its notification packets into a
 * SensorDataFifo. Connect finds the sensor's data service and its battery service. The connection
 * handler then marks the sensor Connected and starts battery polling. Capture runs in a fixed
 * sequence: PrepareCapturing, then StartCapture, then PostStart, and StopCapture returns the
 * sensor to Connected. While capturing, Characteristic_ValueChanged puts packets in order and
 * fills numbering gaps with lost-packet entries. A 500 ms timer adds further lost-packet entries
 * whenever packets stop arriving. Shared fields are read and written through small per-property
 * locks, and most handlers return early once IsDisposing is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;

using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.Exceptions;

using Timer = System.Timers.Timer;
using WelvoRo.DaqSys.Helpers;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;
using WelvoRo.DaqSys.EventArgs;

namespace WelvoRo.DaqSys
{
    internal partial class Sensor : ISensor, IDisposable
    {
        #region Private fields
        private int _sensorNum;
        private int _batteryLevel;
        /// <summary>
        /// Carried between battery conversions: it goes into SensorDataHelper with each reading and
        /// is replaced by the helper's returned value. The constructor and Initialize reset it to
        /// 210.
        /// </summary>
        private int _oldBatteryLevel;

        /// <summary>
        /// Each property has its own lock object. A lock covers a single read or a single write, so
        /// a read followed by a write, such as SensorInfos++, is two separate locked steps.
        /// </summary>
        private readonly object _sensorNumLocker = new object();
        private readonly object _stateLocker = new object();
        private readonly object _sensorBatteryLevelLocker = new object();
        private readonly object _sensorInfosLocker = new object();
        private readonly object _isDisposingLocker = new object();

        private bool _isDisposing;
        private bool _disposed;

        private DeviceInformation _deviceInformation;
        private BluetoothLEDevice _bluetoothLeDevice;
        private List<GattDeviceService> _devicesServicesList;

        private GattDeviceService _emgSensorService;
        private GattDeviceService _batteryService;
        private GattCharacteristic _txCharacteristics;
        private GattCharacteristic _rxCharacteristics;

        private GattCharacteristic _batteryLevelCharacteristic;
        /// <summary>
        /// Created in PrepareCapturing but started only by Characteristic_ValueChanged. It
        /// therefore fires only after 500 ms pass with no packet following a previous packet.
        /// </summary>
        private Timer _incomingDataTimer;        
        private Timer _batteryReadingTimer;

        /// <summary>
        /// Replaced by a fresh FIFO on every PrepareCapturing, so each capture writes into a new
        /// queue.
        /// </summary>
        internal SensorDataFifo DataFifo;
        /// <summary>
        /// Number of the last packet accounted for, whether real data or a lost-packet placeholder.
        /// PrepareCapturing sets it to -1, so packet 0 counts as the expected first packet.
        /// </summary>
        private int _lastPacketIn;

        private int _sensorInfo;
        private SensorState _state;
        #endregion

        #region Public properties
        /// <summary>
        /// Sensor number
        /// </summary>
        public int SensorNumber
        {
            get
            {
                int sensorNum;
                lock (_sensorNumLocker)
                {
                    sensorNum = _sensorNum;
                }
                return sensorNum;
            }
            private set
            {
                lock (_sensorNumLocker)
                {
                    _sensorNum = value;
                }
            }
        }

        /// <summary>
        /// Sensor state
        /// </summary>
        public SensorState SensorState
        {
            get
            {
                SensorState state;
                lock (_stateLocker)
                {
                    state = _state;
                }

                return state;
            }
            private set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }

        /// <summary>
        /// Current sensor battery level
        /// </summary>
        public int BatteryLevel
        {
            get
            {
                int batteryLevel;
                lock (_sensorBatteryLevelLocker)
                {
                    batteryLevel = _batteryLevel;
                }

                return batteryLevel;
            }
            internal set
            {
                lock (_sensorBatteryLevelLocker)
                {
                    _batteryLevel = value;
                }
            }
        }
        #endregion

        #region Private events
        /// <summary>
        /// Sensor state changed event handling
        /// </summary>
        internal event EventHandler<SensorStateChangedEventArgs> StateChanged;
        #endregion

        #region Public events
        /// <summary>
        /// Sensor state changed event handling
        /// </summary>
        public event EventHandler<SensorStateChangedEventArgs> SensorStateChanged;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        internal Sensor()
        {
            _disposed = false;
            IsDisposing = false;
            SensorNumber = 0;
            BatteryLevel = 0;
            // Starts the value handed to the first battery conversion.
            _oldBatteryLevel = 210;
            SensorState = SensorState.NotConnected;

            // A FIFO exists from construction in the not-capturing state, so the disconnect paths
            // can call SensorDisconnected on it before any capture has run.
            DataFifo = new SensorDataFifo(DataFifoState.SensorNotCapturing);
        }

        /// <summary>
        /// Disconnect sensor
        /// </summary>
        internal void Disconnect()
        {
            // Battery polling is stopped before Dispose runs, so that no timer read overlaps the
            // teardown.
            _batteryReadingTimer?.Stop();

            // The object is still used after Dispose: the battery level, FIFO and state are reset,
            // and both events are raised afterwards.
            Dispose();
            BatteryLevel = 0;

            DataFifo?.SensorDisconnected();
            
            SensorState = SensorState.NotConnected;
            StateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
            // Both the internal StateChanged and the public SensorStateChanged are raised, each
            // with its own args object.
            SensorStateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
        }

        /// <summary>
        /// Discover all Gatt Services, Characteristics, Descriptors
        /// </summary>
        /// <returns></returns>
        internal async Task<DeviceError> Connect()
        {
            try
            {
                DeviceError deviceError;

                // Requires Initialize to have stored _deviceInformation first. A null value
                // throws, which the outer catch turns into DeviceError.Unknown.
                _bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(_deviceInformation.Id);
                if (_bluetoothLeDevice == null)
                {
                    return DeviceError.UnableToFindService;
                }

                // Uncached makes the services be read from the device rather than from the system
                // cache. All later GATT lookups here do the same.
                GattDeviceServicesResult serviceResult = await _bluetoothLeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                if (serviceResult.Status != GattCommunicationStatus.Success || serviceResult.Services.Count == 0)
                {
                    return DeviceError.UnableToGetServices;
                }

                // Each service is looked up by UUID. Both the data service and the battery service
                // must be present, or Connect fails before any characteristic is read.
                _devicesServicesList = serviceResult.Services.ToList();

                // EMG sensor Gatt service
                _emgSensorService = _devicesServicesList.FirstOrDefault(service => service.Uuid == new Guid(Constants.NUS_SERVICE_UUID));
                if (_emgSensorService == null)
                {
                    return DeviceError.UnableToGetServices;
                }
                
                // Battery service
                _batteryService = _devicesServicesList.FirstOrDefault(service => service.Uuid == new Guid(Constants.BATTERY_SERVICE_UUID));
                if (_batteryService == null)
                {
                    return DeviceError.UnableToGetServices;
                }
                
                // Get Gatt services characteristics

                #region EMG sensor Tx/Rx characteristics     
                                
                GattCharacteristicsResult emgSensorCharacteristicResult = await _emgSensorService.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                if (emgSensorCharacteristicResult.Status != GattCommunicationStatus.Success)
                {
                    return DeviceError.UnableToGetCharacteristics;
                }

                var emgSensorGattCharacteristic = emgSensorCharacteristicResult.Characteristics.ToList();

                /**********
                 * 
                 * TX = NOTIFY
                 **********/
                #region Tx GATT characteristics

                _txCharacteristics = emgSensorGattCharacteristic.FirstOrDefault(characteristic => characteristic.Uuid == new Guid(Constants.TX_CHARACTERISTIC_UUID));
                if (_txCharacteristics == null)
                {
                    return DeviceError.NoTxGattCharacteristicFound;
                }

                // The data characteristic must support Notify, because capture is started by
                // enabling notifications on it.
                if (!_txCharacteristics.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
                {
                    return DeviceError.NotifyGattCharacteristicPropertiesNotValid;
                }

                // The descriptor lists fetched here and below are only checked for a successful
                // status; their contents are not kept.
                GattDescriptorsResult txGattDescriptorsResult = await _txCharacteristics.GetDescriptorsAsync(BluetoothCacheMode.Uncached);
                if (txGattDescriptorsResult.Status != GattCommunicationStatus.Success)
                {
                    return DeviceError.UnableToGetDescriptors;
                }

                #endregion

                /**********
                 * 
                 * RX = WRITE
                 **********/
                #region Rx GATT characteristics
                _rxCharacteristics = emgSensorGattCharacteristic.FirstOrDefault(characteristic => characteristic.Uuid == new Guid(Constants.RX_CHARACTERISTIC_UUID));
                if (_rxCharacteristics == null)
                {
                    return DeviceError.NoRxGattCharacteristicFound;
                }
                // The command characteristic must support Write, because the LED frames are
                // written to it.
                if (!_rxCharacteristics.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write))
                {
                    return DeviceError.WriteGattCharacteristicPropertiesNotValid;
                }

                GattDescriptorsResult rxGattDescriptorsResult = await _rxCharacteristics.GetDescriptorsAsync(BluetoothCacheMode.Uncached);
                if (rxGattDescriptorsResult.Status != GattCommunicationStatus.Success)
                {
                    return DeviceError.UnableToGetDescriptors;
                }

                #endregion

                #endregion

                #region Battery characteristics
                GattCharacteristicsResult batteryCharacteristicResult = await _batteryService.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                if (batteryCharacteristicResult.Status != GattCommunicationStatus.Success)
                {
                    return DeviceError.UnableToGetCharacteristics;
                }

                var batteryGattCharacteristic = batteryCharacteristicResult.Characteristics.ToList();

                /**********
                 * 
                 * BATTERY LEVEL = READ
                 **********/
                #region Battery characteristics

                _batteryLevelCharacteristic = batteryGattCharacteristic.FirstOrDefault(characteristic => characteristic.Uuid == new Guid(Constants.BATTERY_LEVEL_CHARACTERISTIC_UUID));
                if (_batteryLevelCharacteristic == null)
                {
                    return DeviceError.BatteryLevelGattCharacteristicNotFound;
                }
                // The battery characteristic must support Read, because BatteryReadingTimerElapsed
                // polls it with ReadValueAsync.
                if (!_batteryLevelCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Read))
                {
                    return DeviceError.ReadGattCharacteristicPropertiesNotValid;
                }
                
                GattDescriptorsResult batteryLevelGattDescriptorsResult = await _batteryLevelCharacteristic.GetDescriptorsAsync(BluetoothCacheMode.Uncached);
                if (batteryLevelGattDescriptorsResult.Status != GattCommunicationStatus.Success)
                {
                    return DeviceError.UnableToGetDescriptors;
                }

                #endregion

                #endregion

                #region EventArgs
                // Subscribed only after every service and characteristic is found; an early return
                // leaves no handler attached. Connect does not set the state itself. Connected
                // comes from this handler, called here too when the discovery already connected.
                _bluetoothLeDevice.ConnectionStatusChanged += OnConnectionStatusChanged;                
                if (_bluetoothLeDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
                    OnConnectionStatusChanged(_bluetoothLeDevice, null);
                #endregion

                // Success means discovery and handler setup completed. The Connected state may
                // arrive later, through OnConnectionStatusChanged.
                return DeviceError.Success;
            }
            catch (Exception)
            {
                // Every exception, including a null _deviceInformation or a failed WinRT call, is
                // reduced to DeviceError.Unknown.
                return DeviceError.Unknown;
            }
        }

        /// <summary>
        /// Prepare sensor capturing
        /// </summary>
        internal void PrepareCapturing()
        {
            // Does nothing unless the sensor is Connected, so a capture cannot be prepared while
            // one is already running.
            if (SensorState != SensorState.Connected)
            {
                return;
            }

            // Repeats the Notify check from Connect and reports a failure as a DaqDeviceException
            // instead of a return code.
            if (!_txCharacteristics.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.UnableToPrepareCapturing, DeviceError.GattCharacteristicPropertiesNotifyNotAvailable);
            }

            DataFifo = new SensorDataFifo(DataFifoState.StartDataFiFo);
            _lastPacketIn = -1;
            // SensorInfos mirrors _lastPacketIn throughout a capture and starts here at -1.
            SensorInfos = _lastPacketIn;

            // Battery polling stops for the whole capture. During capture the battery level comes
            // from the data packets in Characteristic_ValueChanged. Requires _batteryReadingTimer
            // to exist.
            _batteryReadingTimer.Stop();
            _batteryReadingTimer.Elapsed -= BatteryReadingTimerElapsed;

            // The interval is 500 ms. The timer is not started here and its Elapsed handler is
            // attached only in PostStart.
            _incomingDataTimer = new Timer(500);
            // Attached before StartCapture enables notifications, so the first packet the sensor
            // sends already has a handler.
            _txCharacteristics.ValueChanged += Characteristic_ValueChanged;
        }

        /// <summary>
        /// Start sensor data capture
        /// </summary>
        internal async Task StartCapture()
        {
            // Must follow PrepareCapturing: that call attaches the ValueChanged handler, and this
            // one only asks the sensor to start sending.
            if (SensorState != SensorState.Connected)
            {
                return;
            }

            try
            {
                // Writing Notify to the client configuration descriptor makes the sensor start
                // sending data packets. Any failure here reaches the caller.
                var status = await _txCharacteristics.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                if (status != GattCommunicationStatus.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToStartCapturing, DeviceError.ErrorRegisteringForValueChanges);
                }
            }
            catch (Exception)
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.UnableToStartCapturing, DeviceError.ErrorRegisteringForValueChanges);
            }
        }

        /// <summary>
        /// Last step of starting a capture. It switches the state to Capturing and attaches the gap
        /// timer's handler. Requires PrepareCapturing to have created _incomingDataTimer.
        /// </summary>
        internal void PostStart()
        {
            if (SensorState != SensorState.Connected)
            {
                return;
            }

            SensorState = SensorState.Capturing;
            StateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
            SensorStateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));

            // Only the Elapsed handler is attached here. The timer itself first starts when a
            // packet arrives.
            _incomingDataTimer.Elapsed += IncomingDataTimerElapsed;            

            try
            {
                // Sets the LED through TurnSensorLedOn with red 0, green 30, blue 50, duty cycle
                // 100 and period 0 to show that capture is running.
                TurnSensorLedOn(0, 30, 50, 100, 0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fires each 500 ms interval that passes with no packet. Each firing records one
        /// placeholder for the next packet number. Example: with _lastPacketIn at 10 and 1.1 s of
        /// silence, two firings insert packets 11 and 12. A late real packet 11 is then ignored,
        /// and packet 13 is written normally.
        /// </summary>
        private void IncomingDataTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsDisposing)
            {
                return;
            }

            // SensorInfos is advanced alongside _lastPacketIn so the two stay equal.
            SensorInfos++;
            _lastPacketIn++;            
            DataFifo.InsertLostDataPacket(_lastPacketIn);
        }

        /// <summary>
        /// Polls the battery level while the sensor is Connected and not capturing. Read errors and
        /// non-success statuses leave the previous BatteryLevel unchanged.
        /// </summary>
        private async void BatteryReadingTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (IsDisposing)
            {
                return;
            }
            try
            {
                // A null characteristic gives a null task here, and awaiting it throws. That
                // exception ends in the catch below.
                var result = await _batteryLevelCharacteristic?.ReadValueAsync(BluetoothCacheMode.Uncached);
                if (result.Status != GattCommunicationStatus.Success)
                {
                    return;
                }

                // Converts the first byte of the read value. The helper returns the new level at
                // index 0 and the value to carry into the next conversion at index 1.
                int[] batteryLevel = SensorDataHelper.ComputeBatteryLevel(DataReader.FromBuffer(result.Value).ReadByte(), _oldBatteryLevel);
                BatteryLevel = batteryLevel[0];
                _oldBatteryLevel = batteryLevel[1];
            }
            catch(Exception)
            {
            }                        
        }

        /// <summary>
        /// Stop sensor data capture
        /// </summary>
        internal async Task StopCapture()
        {
            // Checks only IsDisposing, not SensorState, and requires PrepareCapturing to have set
            // up both the characteristic handler and the timer.
            if (IsDisposing)
            {
                return;
            }

            // The sensor goes back to Connected, with no more packets or placeholders taken and
            // battery polling resumed, so capture can start again.
            _txCharacteristics.ValueChanged -= Characteristic_ValueChanged;
            _incomingDataTimer.Elapsed -= IncomingDataTimerElapsed;
            _incomingDataTimer.Stop();
            // The state and events switch to Connected before the descriptor write below, so
            // listeners see Connected even if that write later fails.
            SensorState = SensorState.Connected;
            StartBatteryReading();
            StateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
            SensorStateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));

            try
            {
                // Writing None stops notifications.
                var status = await _txCharacteristics.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);
                if (status != GattCommunicationStatus.Success)
                {
                    // A failed or throwing write is ignored; the local state has already been
                    // returned to Connected.
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a 7-byte frame to the command characteristic: 0xAA, then red, green, blue and duty
        /// cycle as single bytes, then periodMs as a high byte and a low byte. Example: periodMs
        /// 1000 gives 3 and 232. Each value is cast to byte, so anything above 255 keeps only its
        /// low 8 bits.
        /// </summary>
        internal async void TurnSensorLedOn(int red, int green, int blue, int dutyCycle, int periodMs)
        {
            // Only sends when Connected or Capturing, because _rxCharacteristics is set during
            // Connect.
            if(SensorState != SensorState.Connected && SensorState != SensorState.Capturing)
            {
                return;
            }
            byte[] ledControlFrame = new byte[] { 0xAA, (byte)red, (byte)green, (byte)blue, (byte)dutyCycle, (byte)(periodMs / 256), (byte)(periodMs % 256) };
            // Because the method is async void and every exception, including the non-success
            // throw, ends in the empty catch, callers get no result and no error.
            try
            {
                DataWriter dataWriter = new DataWriter();
                dataWriter.WriteBytes(ledControlFrame);
                GattCommunicationStatus commStatus = await _rxCharacteristics.WriteValueAsync(dataWriter.DetachBuffer());
                if (commStatus != GattCommunicationStatus.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToTurnSensorLedOn, DeviceError.WriteOperationFailed);
                }
            }
            catch
            {
            }
        }

        internal async void TurnSensorLedOff()
        {
            if (SensorState != SensorState.Connected && SensorState != SensorState.Capturing)
            {
                return;
            }

            // The off frame is six bytes: 0xAA followed by five zero bytes.
            byte[] ledControlFrame = new byte[] { 0xAA, 0x00, 0x00, 0x00, 0x00, 0x00 };
            try
            {
                DataWriter dataWriter = new DataWriter();
                dataWriter.WriteBytes(ledControlFrame);
                GattCommunicationStatus commStatus = await _rxCharacteristics.WriteValueAsync(dataWriter.DetachBuffer());
                if (commStatus != GattCommunicationStatus.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToTurnSensorLedOff, DeviceError.WriteOperationFailed);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Initialize sensor object (when enumerated)
        /// </summary>
        /// <param name="deviceInformation"></param>
        /// <param name="sensorNum"></param>
        internal void Initialize(DeviceInformation deviceInformation, int sensorNum)
        {
            // Initialize must run before Connect, SensorUpdate or SensorRemoved, since all of them
            // use _deviceInformation.
            if (IsDisposing)
            {
                return;
            }
            
            _deviceInformation = deviceInformation;
            SensorNumber = sensorNum;
            BatteryLevel = 0;
            _oldBatteryLevel = 210;
            SensorState = SensorState.NotConnected;

            // Raises only the public SensorStateChanged, not the internal StateChanged.
            SensorStateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
        }

        /// <summary>
        /// Sensor update (if already enumerated)
        /// </summary>
        /// <param name="deviceInformationUpdate"></param>
        internal void SensorUpdate(DeviceInformationUpdate deviceInformationUpdate)
        {
            if (IsDisposing)
            {
                return;
            }
            // Merges the update into the stored DeviceInformation and marks the sensor Enumerated,
            // raising both events.
            _deviceInformation.Update(deviceInformationUpdate);
            SensorState = SensorState.Enumerated;

            StateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
            SensorStateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
        }

        /// <summary>
        /// Sensor removed
        /// </summary>
        /// <param name="deviceInformationUpdate"></param>
        internal void SensorRemoved(DeviceInformationUpdate deviceInformationUpdate)
        {
            if (IsDisposing)
            {
                return;
            }
            _deviceInformation.Update(deviceInformationUpdate);            
            // Sets NotConnected and raises only the public event. It does not stop timers or
            // detach GATT handlers; OnConnectionStatusChanged and Disconnect do that.
            SensorState = SensorState.NotConnected;

            SensorStateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
        }

        /// <summary>
        /// Drives the Connected and NotConnected states once Connect has attached it. Connect also
        /// calls it directly, with null args, when the device is already connected. A Connected
        /// status seen while IsDisposing is set falls into the disconnect branch.
        /// </summary>
        private void OnConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            if (sender.ConnectionStatus == BluetoothConnectionStatus.Connected && !IsDisposing)
            {                
                SensorState = SensorState.Connected;
                // Each Connected notification starts battery polling through StartBatteryReading.
                StartBatteryReading();
                StateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
                SensorStateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
            }
            else
            {
                // Stops whichever timer matches the current mode: the gap timer while capturing,
                // otherwise the battery timer. The other timer is not touched here.
                if (SensorState == SensorState.Capturing)
                {
                    // Uses _incomingDataTimer directly, without a null check. It is assumed to
                    // exist, because PostStart is the only shown path to Capturing and it relies
                    // on PrepareCapturing having created the timer.
                    _incomingDataTimer.Elapsed -= IncomingDataTimerElapsed;                    
                    _incomingDataTimer?.Stop();
                }
                else if (_batteryReadingTimer != null)
                {
                    _batteryReadingTimer.Stop();
                    _batteryReadingTimer.Elapsed -= BatteryReadingTimerElapsed;
                }

                // Teardown and the NotConnected events are skipped when disposal is already under
                // way, so a disconnect during Dispose raises no state change.
                if (!IsDisposing)
                {
                    Dispose();
                    BatteryLevel = 0;
                    DataFifo?.SensorDisconnected();

                    SensorState = SensorState.NotConnected;

                    StateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
                    SensorStateChanged?.Invoke(this, new SensorStateChangedEventArgs(SensorState));
                }
            }
        }

        /// <summary>
        /// Runs for every notification packet while capture is prepared. It decodes the packet,
        /// updates the battery level from it, and writes the samples in packet order with
        /// placeholders for any gaps.
        /// </summary>
        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            if (IsDisposing)
            {
                return;
            }

            // Stopped for the time the packet is handled, so the gap timer cannot insert a
            // placeholder halfway through. It is restarted at the end, which makes the 500 ms
            // count from the latest packet.
            _incomingDataTimer?.Stop();

            var reader = DataReader.FromBuffer(args.CharacteristicValue);
            // Copies every unread byte of the notification buffer into one array for
            // SensorDataHelper.ConvertDataBuffer.
            byte[] input = new byte[reader.UnconsumedBufferLength];
            reader.ReadBytes(input);

            var sensorDataRead = SensorDataHelper.ConvertDataBuffer(input, _oldBatteryLevel);

            BatteryLevel = sensorDataRead.BatteryLevel;
            _oldBatteryLevel = sensorDataRead.BatteryLevelOld;

            // Packets numbered at or below _lastPacketIn, such as duplicates or packets already
            // covered by timer placeholders, are dropped. SensorInfos is still updated and the
            // timer is still restarted for them.
            if (sensorDataRead.PacketNum > _lastPacketIn)
            {
                if (sensorDataRead.PacketNum == _lastPacketIn + 1)
                {               
                    DataFifo.WriteData(sensorDataRead.Samples, sensorDataRead.PacketNum);
                    _lastPacketIn = sensorDataRead.PacketNum;
                }
                else
                {               
                    // Example: with _lastPacketIn at 5 and packet 8 arriving, packetMissed is 2.
                    // Placeholders are inserted for 6 and 7, then the samples are written as 8 and
                    // _lastPacketIn becomes 8.
                    int packetMissed = sensorDataRead.PacketNum - _lastPacketIn - 1;

                    if (packetMissed == 0)
                    {
                        _lastPacketIn++;
                        DataFifo.InsertLostDataPacket(_lastPacketIn);
                    }
                    else
                    {
                        for (int i = 0; i < packetMissed; ++i)
                        {
                            _lastPacketIn++;
                            DataFifo.InsertLostDataPacket(_lastPacketIn);
                        }
                    }
                    DataFifo.WriteData(sensorDataRead.Samples, sensorDataRead.PacketNum);
                    _lastPacketIn = sensorDataRead.PacketNum;
                }
            }

            
            SensorInfos = _lastPacketIn;
            
            _incomingDataTimer?.Start();
        }

        /// <summary>
        /// Checked at the start of the handlers and entry points so that they return early once
        /// disposal has begun. The constructor sets it to false.
        /// </summary>
        private bool IsDisposing
        {
            get
            {
                bool isDisposing;
                lock (_isDisposingLocker)
                {
                    isDisposing = _isDisposing;
                }
                return isDisposing;
            }
            set 
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }

        /// <summary>
        /// Publicly readable copy of the last packet number accounted for during a capture, or -1
        /// before the first packet.
        /// </summary>
        public int SensorInfos
        {
            get
            {
                int sensorInfos;
                lock (_sensorInfosLocker)
                {
                    sensorInfos = _sensorInfo;
                }
                return sensorInfos;
            }
            internal set
            {
                lock (_sensorInfosLocker)
                {
                    _sensorInfo = value;
                }
            }
        }

        ~Sensor()
        {
            // Reached only when Dispose() has not run, because Dispose() suppresses finalization.
            // It passes false to the shared Dispose(bool).
            Dispose(false);
        }

        #region IDisposable        
        /// <summary>
        /// Public implementation of Dispose pattern callable by consumer
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization stops the finalizer from calling Dispose(false) again after
            // an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
