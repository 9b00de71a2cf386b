/*
 * Represents the sensor system as a fixed array of sensor slots, fills those slots from a BLE
 * association-endpoint watcher, and reduces the per-sensor states plus the watcher status into one
 * DeviceState. Each action that can change things recomputes State through CheckDeviceState and
 * raises StateChanged, and each sensor's own StateChanged event does the same. Capture is
 * delegated to a CaptureDataSync that reads Sensors back through this object. IsDisposing
 * short-circuits most actions while Dispose runs. IsActionAllowed checks an action against the
 * static table for the current State.
 */
using Windows.Devices.Enumeration;
using System;
using System.Threading;
using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.EventArgs;
using WelvoRo.DaqSys.Exceptions;
using WelvoRo.DaqSys.Helpers;

namespace WelvoRo.DaqSys
{
    internal class Device : IDisposable
    {
        // Sensors
        internal Sensor[] Sensors;

        // Device capture data (sync)
        internal CaptureDataSync CaptureDataSync;

        // Variables
        private bool _isDisposing;
        /// <summary>
        /// Set at the end of a full Dispose. ConnectSensor and ConnectAllSensorThread set it back
        /// to false, so the device can be disposed again after reconnecting.
        /// </summary>
        private bool _disposed;

        // Device watcher
        private DeviceWatcher _deviceWatcher;

        // Threads
        private Thread _tConnectAllSensor;

        // State
        private DeviceState _state;
        /// <summary>
        /// While true, CheckDeviceState reports Connecting whatever the sensors' states are.
        /// </summary>
        private bool _isConnectionInProgress;

        // Locker
        private readonly object _stateLocker = new object();
        private readonly object _isDataFifoWatcherInProgressLocker = new object();
        private readonly object _isDisposingLocker = new object();

        // Events
        internal event EventHandler<DeviceStateChangedEventArgs> StateChanged;

        // Public methods
        internal Device()
        {
            State = DeviceState.NotConnected;
            IsConnectionInProgress = false;
            // Created before Sensors is filled. This order works because CaptureDataSync only
            // stores the device here and reads Sensors when capture starts.
            CaptureDataSync = new CaptureDataSync(this);
            Sensors = new Sensor[Constants.MAX_BLE_SENSOR];
            for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
            {
                Sensors[i] = new Sensor();
                // Each sensor's state change recomputes State and forwards it to this object's
                // listeners.
                Sensors[i].StateChanged += SensorStateChanged;
            }
        }
        private void SensorStateChanged(object sender, SensorStateChangedEventArgs e)
        {
            // During Dispose the state is not recomputed while sensors disconnect, but the event
            // is still raised with the last State.
            if (IsDisposing == false)
            {
                State = CheckDeviceState();
            }
            StateChanged?.Invoke(this, new DeviceStateChangedEventArgs(State));
        }
        internal void GoToIdle()
        {
            // Any sensor in Connected then forces Idle over whatever was computed. A sensor in
            // Connecting, or in any other state not listed, reaches the default and throws.
            State = CheckDeviceState();
            for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
            {
                switch (Sensors[i].SensorState)
                {
                    case SensorState.NotConnected:
                        break;
                    case SensorState.Enumerated:
                        break;
                    case SensorState.Capturing:
                        break;
                    case SensorState.Connected:
                        State = DeviceState.Idle;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            StateChanged?.Invoke(this, new DeviceStateChangedEventArgs(State));
        }
        internal async void ConnectSensor(int sensorNum)
        {
            if (IsDisposing)
                return;

            // Only a sensor in Enumerated is connected; any other state goes straight to the state
            // refresh.
            if (Sensors[sensorNum].SensorState == SensorState.Enumerated)
            {
                var result = await Sensors[sensorNum].Connect();
                // The method is async void, so an exception thrown after the await does not reach
                // the caller of ConnectSensor.
                if (result != DeviceError.DisposingError && result != DeviceError.GattCommunicationError)
                {
                    throw new DaqDeviceException(
                        DaqDeviceExceptionType.UnableToConnectSensor, result);
                }
            }
            _disposed = false;
            State = CheckDeviceState();
            StateChanged?.Invoke(this, new DeviceStateChangedEventArgs(State));
        }
        internal void ConnectAllSensors()
        {
            if (IsDisposing)
                return;

            // The connect sequence runs on its own background thread, so ConnectAllSensors returns
            // before any sensor is connected.
            _tConnectAllSensor = new Thread(ConnectAllSensorThread)
            { IsBackground = true, Priority = ThreadPriority.Highest };
            // Set before Start, so State reads Connecting for the whole connect sequence.
            IsConnectionInProgress = true;
            _tConnectAllSensor.Start();
        }
        private void ConnectAllSensorThread()
        {
            // Checked once at thread start. A Dispose that clears the flag before this point skips
            // the connects, but one that comes later does not stop them.
            if (IsConnectionInProgress)
            {
                try
                {
                    // Slots 0 to 3 are connected one after another, each waited on before the next
                    // starts.
                    Sensors[0].Connect().Wait();
                    Sensors[1].Connect().Wait();
                    Sensors[2].Connect().Wait();
                    Sensors[3].Connect().Wait();

                    // Cleared before the state check; otherwise CheckDeviceState would still
                    // return Connecting.
                    IsConnectionInProgress = false;
                    _disposed = false;
                    State = CheckDeviceState();
                    StateChanged?.Invoke(this, new DeviceStateChangedEventArgs(State));
                }
                catch (Exception)
                {
                    // Any connect failure, including an AggregateException from Wait, becomes this
                    // one exception, raised on the connect thread rather than to the caller of
                    // ConnectAllSensors.
                    throw new DaqDeviceException(
                        DaqDeviceExceptionType.UnableToConnectSensor);
                }
            }
        }
        internal void DisconnectSensor(int sensorNum)
        {
            if (IsDisposing)
                return;

            // Only a sensor in Connected is disconnected; a capturing sensor is left as it is.
            if (Sensors[sensorNum].SensorState == SensorState.Connected)
                Sensors[sensorNum].Disconnect();
        }
        internal void TurnSensorLedOn(int sensor, int red, int green, int blue, int dutyCycle, int periodMs)
        {
            if (IsDisposing)
                return;

            Sensors[sensor].TurnSensorLedOn(red, green, blue, dutyCycle, periodMs);
        }
        internal void TurnSensorLedOff(int sensor)
        {
            if (IsDisposing)
                return;

            Sensors[sensor].TurnSensorLedOff();
        }
        /// <summary>
        /// Watches for the four sensors of the system with a BLE association-endpoint watcher;
        /// the handlers below place them in their slots as they are reported.
        /// </summary>
        internal void SearchSensor(int systemSerialNum)
        {
            if (IsDisposing)
                return;

            // Any earlier watcher is detached and stopped first, so its late events fail the
            // sender check in the handlers.
            StopWatcher();
            _deviceWatcher = DeviceInformation.CreateWatcher(BleDeviceFilterHelper.GetAqsString(systemSerialNum),
                Constants.RequestedProperties, DeviceInformationKind.AssociationEndpoint);
            _deviceWatcher.Added += DeviceWatcher_Added;
            _deviceWatcher.Updated += DeviceWatcher_Updated;
            _deviceWatcher.Removed += DeviceWatcher_Removed;
            _deviceWatcher.Stopped += DeviceWatcher_Stopped;
            _deviceWatcher.Start();
            // The new watcher is now started, so State becomes SearchingDevices unless a connect
            // sequence is in progress or a sensor is capturing.
            State = CheckDeviceState();
            StateChanged?.Invoke(this, new DeviceStateChangedEventArgs(State));
        }
        internal void StopSearchingForSensors()
        {
            if (IsDisposing)
                return;

            StopWatcher();
            State = CheckDeviceState();
            StateChanged?.Invoke(this, new DeviceStateChangedEventArgs(State));
        }
        private void StopWatcher()
        {
            if (_deviceWatcher == null)
                return;

            // Handlers are detached before Stop, so events raised while stopping reach no handler;
            // the field is kept and only its status changes.
            _deviceWatcher.Added -= DeviceWatcher_Added;
            _deviceWatcher.Updated -= DeviceWatcher_Updated;
            _deviceWatcher.Removed -= DeviceWatcher_Removed;
            _deviceWatcher.Stopped -= DeviceWatcher_Stopped;
            _deviceWatcher.Stop();
        }

        // Device watcher
        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInformation)
        {
            // All three watcher handlers lock on this object, so they never run against the slots
            // at the same time.
            lock (this)
            {
                // Events from a watcher that SearchSensor has since replaced are ignored.
                if (sender == _deviceWatcher)
                {
                    var DaqSysSensorNumber = BluetoothLeDeviceHelper.FindBluetoothSensorNumber(deviceInformation.Id);
                    // Sensor numbers start at 1. For example, number 3 lands in Sensors[2], while
                    // 0 or a number above MAX_BLE_SENSOR is ignored.
                    if ((DaqSysSensorNumber > 0) && (DaqSysSensorNumber <= Constants.MAX_BLE_SENSOR))
                    {
                        // Only a not-connected or enumerated slot is initialized again; a
                        // connecting, connected or capturing sensor keeps its current device
                        // information.
                        if (Sensors[DaqSysSensorNumber - 1].SensorState == SensorState.NotConnected
                            || Sensors[DaqSysSensorNumber - 1].SensorState == SensorState.Enumerated)
                        {
                            Sensors[DaqSysSensorNumber - 1].Initialize(deviceInformation, DaqSysSensorNumber);
                        }
                    }
                }
            }
        }
        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInformationUpdate)
        {
            lock (this)
            {
                if (sender == _deviceWatcher)
                {
                    var DaqSysSensorNumber = BluetoothLeDeviceHelper.FindBluetoothSensorNumber(deviceInformationUpdate.Id);

                    // Updates apply only to slots still in NotConnected, and only when the update
                    // carries the connectable property key; the property's value is not read.
                    if ((DaqSysSensorNumber > 0) &&
                        (DaqSysSensorNumber <= Constants.MAX_BLE_SENSOR) &&
                        (Sensors[DaqSysSensorNumber - 1].SensorState == SensorState.NotConnected) &&
                        (deviceInformationUpdate.Properties.TryGetValue(
                            Constants.CONNECTABLE_STRING, out var propertyValue)))
                    {
                        Sensors[DaqSysSensorNumber - 1].SensorUpdate(deviceInformationUpdate);
                    }
                }
            }
        }
        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInformationUpdate)
        {
            lock (this)
            {
                if (sender == _deviceWatcher)
                {
                    var DaqSysSensorNumber = BluetoothLeDeviceHelper.FindBluetoothSensorNumber(deviceInformationUpdate.Id);

                    // Removal applies only to an Enumerated slot, so a sensor that is connecting,
                    // connected or capturing stays in place.
                    if ((DaqSysSensorNumber > 0) &&
                        (DaqSysSensorNumber <= Constants.MAX_BLE_SENSOR) &&
                        (Sensors[DaqSysSensorNumber - 1].SensorState == SensorState.Enumerated))
                    {
                        Sensors[DaqSysSensorNumber - 1].SensorRemoved(deviceInformationUpdate);
                    }
                }
            }
        }
        private void DeviceWatcher_Stopped(DeviceWatcher sender, object e)
        {
        }

        // Private methods
        internal bool IsActionAllowed(DeviceAction action)
        {
            // The answer depends only on the current State and the table in DeviceActionAllowed.
            return DeviceActionAllowed.IsActionAllowedInCurrentState(State, action);
        }
        private bool CheckDeviceWatcherStatus()
        {
            if (_deviceWatcher == null)
                return false;

            // Only Created and Started count as searching. EnumerationCompleted counts as not
            // searching, so State leaves SearchingDevices once the first enumeration pass ends
            // even though the watcher was not stopped.
            switch (_deviceWatcher.Status)
            {
                case DeviceWatcherStatus.Created:
                    return true;
                case DeviceWatcherStatus.Started:
                    return true;
                case DeviceWatcherStatus.Stopped:
                    return false;
                case DeviceWatcherStatus.Aborted:
                    return false;
                case DeviceWatcherStatus.EnumerationCompleted:
                    return false;
                case DeviceWatcherStatus.Stopping:
                    return false;
                default:
                    return false;
            }
        }
        /// <summary>
        /// The result goes by priority. A connect in progress gives Connecting, then any capturing
        /// sensor gives Capturing, then an active watcher gives SearchingDevices, then any
        /// connecting sensor gives Connecting. Otherwise a connected sensor gives Idle, enumerated
        /// sensors alone give DeviceAvailable, and no sensor gives NotConnected.
        /// </summary>
        private DeviceState CheckDeviceState()
        {
            var atLeastOneSensorIsAvailable = false;
            var atLeastOneSensorIsConnecting = false;
            var atLeastOneSensorIsConnected = false;
            var atLeastOneSensorIsCapturing = false;
            // Check Capturing status.
            for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
            {
                switch (Sensors[i].SensorState)
                {
                    case SensorState.NotConnected:
                        break;
                    case SensorState.Enumerated:
                        atLeastOneSensorIsAvailable = true;
                        break;
                    case SensorState.Connecting:
                        atLeastOneSensorIsConnecting = true;
                        break;
                    case SensorState.Connected:
                        atLeastOneSensorIsConnected = true;
                        break;
                    case SensorState.Capturing:
                        atLeastOneSensorIsCapturing = true;
                        break;
                    default:
                        // An unlisted sensor state ends the scan at once with NotConnected,
                        // ignoring the other slots and the in-progress flag.
                        return DeviceState.NotConnected;
                }
            }

            // Checked after the scan but before any sensor result, so it outranks even Capturing.
            if (IsConnectionInProgress)
                return DeviceState.Connecting;
            if (atLeastOneSensorIsAvailable || atLeastOneSensorIsConnected || atLeastOneSensorIsCapturing)
            {
                if (atLeastOneSensorIsAvailable)
                {
                    if (atLeastOneSensorIsCapturing == false)
                    {
                        if (atLeastOneSensorIsConnected == false)
                        {
                            if (CheckDeviceWatcherStatus())
                            {
                                return DeviceState.SearchingDevices;
                            }
                            else
                            {
                                if (atLeastOneSensorIsConnecting)
                                {
                                    return DeviceState.Connecting;
                                }
                                else
                                {
                                    return DeviceState.DeviceAvailable;
                                }
                            }
                        }
                        else
                        {
                            // Example: slots Enumerated, Connected, NotConnected and NotConnected,
                            // with the watcher stopped and none connecting, reach this branch and
                            // give Idle.
                            if (CheckDeviceWatcherStatus())
                            {
                                return DeviceState.SearchingDevices;
                            }
                            else
                            {
                                if (atLeastOneSensorIsConnecting)
                                {
                                    return DeviceState.Connecting;
                                }
                                else
                                {
                                    return DeviceState.Idle;
                                }
                            }
                        }
                        
                    }
                    else
                    {
                        return DeviceState.Capturing;
                    }
                }
                else
                {
                    // No sensor is enumerated, so only connected, capturing or connecting ones
                    // decide the state.
                    if (!atLeastOneSensorIsCapturing)
                    {
                        if (CheckDeviceWatcherStatus())
                        {
                            return DeviceState.SearchingDevices;
                        }
                        else
                        {
                            if (atLeastOneSensorIsConnecting)
                            {
                                return DeviceState.Connecting;
                            }
                            else
                            {
                                return DeviceState.Idle;
                            }
                        }
                    }
                    else
                    {
                        return DeviceState.Capturing;
                    }
                }
            }
            else
            {
                // No sensor is enumerated, connected or capturing; at most some are connecting.
                if (CheckDeviceWatcherStatus())
                {
                    return DeviceState.SearchingDevices;
                }
                else
                {
                    if (atLeastOneSensorIsConnecting)
                    {
                        return DeviceState.Connecting;
                    }
                    else
                    {
                        return DeviceState.NotConnected;
                    }
                }
            }
        }

        // Getters and setters
        public DeviceState State
        {
            get
            {
                lock (_stateLocker)
                {
                    return _state;
                }
            }
            // Written from action methods, GoToIdle and sensor events, which may run on watcher,
            // connect or sensor threads; the lock covers each single read or write.
            internal set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }
        private bool IsConnectionInProgress
        {
            get
            {
                lock (_isDataFifoWatcherInProgressLocker)
                {
                    return _isConnectionInProgress;
                }
            }
            set
            {
                lock (_isDataFifoWatcherInProgressLocker)
                {
                    _isConnectionInProgress = value;
                }
            }
        }
        internal bool IsDisposing
        {
            get
            {
                lock (_isDisposingLocker)
                {
                    return _isDisposing;
                }
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }

        // Dispose
        public void Dispose()
        {
            // Cleared before disposing, so a connect thread that has not yet checked the flag
            // skips its connects and CheckDeviceState stops reporting Connecting.
            IsConnectionInProgress = false;
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~Device()
        {
            Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            // Set before the finalizer check, so on the finalizer path only this flag changes and
            // capture and sensors are left as they are.
            IsDisposing = true;

            if (disposing == false) return;

            // Capture is stopped only when State says Capturing; CaptureDataSync.Dispose then ends
            // its watcher thread in either case.
            if (State == DeviceState.Capturing)
            {
                CaptureDataSync.StopCapturing();
            }
            CaptureDataSync.Dispose();

            for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
            {
                // Sensors are disconnected only when the device as a whole is Idle, and then
                // Disconnect is called on every slot, whatever its own state.
                if (State == DeviceState.Idle)
                    Sensors[i].Disconnect();
            }

            // Actions check only IsDisposing, not _disposed, so they are accepted again from this
            // point on.
            IsDisposing = false;
            _disposed = true;
        }
    }
}
