/*
 * Wraps a Device object behind a locked, state-checked set of commands. Each public command takes
 * _codeLocker, asks the device whether the action is allowed in its current state, and then either
 * forwards the call or throws DaqDeviceException with ActionNotAllowedInTheCurrentDeviceState.
 * Public sensor numbers run from 1 to 4, with 0 meaning all four, and are shifted to the device's
 * zero-based indices before forwarding. The device's state and data events are re-raised with this
 * object as sender, but not while IsDisposing is set. Disposal unhooks those handlers and disposes
 * the device under the same command lock.
 */
using System;
using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.EventArgs;
using WelvoRo.DaqSys.Exceptions;
using WelvoRo.DaqSys.Helpers;


namespace WelvoRo.DaqSys
{
    public class WelvoRoDaq : IWelvoRoDaq, IDisposable
    {
        /// <summary>
        /// Serialises the commands, the State and Sensors reads, state-change forwarding and
        /// disposal, so none of them overlap across threads.
        /// </summary>
        private readonly object _codeLocker = new object();
        /// <summary>
        /// Held only by the data handler, so data forwarding does not wait behind a command that
        /// holds _codeLocker.
        /// </summary>
        private readonly object _dataAvailableHandlersLocker = new object();
        /// <summary>
        /// Guards _isDisposing on its own, so the data handler can read it without taking
        /// _codeLocker.
        /// </summary>
        private readonly object _isDisposingLocker = new object();
        /// <summary>
        /// Set to true at the end of Dispose(true); Dispose does nothing while it is true.
        /// </summary>
        private bool _disposed;
        private bool _isDisposing;
        private Device _device;

        public WelvoRoDaq()
        {
            // Holding the command lock here means a state change raised on another thread during
            // setup waits in DeviceOnStateChanged until the fields and handlers are in place.
            lock (_codeLocker)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Creates the device and hooks its StateChanged and CaptureDataSync.DataAvailable events,
        /// which are the two subscriptions Dispose(true) later removes. It also sets the static
        /// filter helper's sensor type to PicoType.WelvoRo.
        /// </summary>
        private void Initialize()
        {
            _disposed = false;
            IsDisposing = false;
            _device = new Device();
            _device.StateChanged += DeviceOnStateChanged;
            _device.CaptureDataSync.DataAvailable += Device_DataAvailable;
            BleDeviceFilterHelper.SetSensorType(PicoType.WelvoRo);
        }

        /// <summary>
        /// Runs on whatever thread raises the device's data event. It re-raises the same event args
        /// with this object as sender and drops them while IsDisposing is true, which covers the
        /// teardown window in Dispose(true).
        /// </summary>
        private void Device_DataAvailable(object sender, DataAvailableEventArgs e)
        {
            lock (_dataAvailableHandlersLocker)
            {
                if (!IsDisposing)
                    DataAvailable?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Follows the same pattern for state changes, but under _codeLocker, so a state event from
        /// another thread waits for any running command or dispose to finish. An event raised
        /// synchronously inside a command on the same thread re-enters the lock, because C# locks
        /// are reentrant.
        /// </summary>
        private void DeviceOnStateChanged(object sender, DaqSys.EventArgs.DeviceStateChangedEventArgs e)
        {
            lock (_codeLocker)
            {
                if (!IsDisposing)
                    StateChanged?.Invoke(this, e);
            }
        }
        #region Inheritance

        #region IWelvoRoDaq

        public event EventHandler<DaqSys.EventArgs.DeviceStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Takes the command lock, so the read waits for any running command to finish.
        /// </summary>
        public DeviceState State
        {
            get
            {
                lock (_codeLocker)
                {
                    return _device.State;
                }
            }
        }

        /// <summary>
        /// Returns the device's array as it stands; the lock covers only fetching the reference,
        /// not the caller's later use of it.
        /// </summary>
        public ISensor[] Sensors
        {
            get
            {
                ISensor[] retVal;

                lock (_codeLocker)
                {
                    retVal = _device.Sensors;
                }

                return retVal;
            }
        }

        /// <summary>
        /// The serial number is passed through unchanged, with no check here.
        /// </summary>
        public void SearchSensor(int systemSerialNum)
        {
            lock (_codeLocker)
            {
                if (_device.IsActionAllowed(DeviceAction.SearchSensor))
                {
                    _device.SearchSensor(systemSerialNum);
                }
                else
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToSearchSensors,
                        DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                }
            }
        }

        public void StopSearchingForSensors()
        {
            lock (_codeLocker)
            {
                if (_device.IsActionAllowed(DeviceAction.StopSearchingForSensors))
                {
                    _device.StopSearchingForSensors();
                }
                else
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToStopSearchingForSensors,
                        DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                }
            }
        }

        /// <summary>
        /// Accepted values are -1 for idle, 0 for all sensors, and 1 to 4 for one sensor mapped to
        /// index sensorNum - 1, so 3 becomes 2; values such as 5 or -2 throw WrongSensorNumber. The
        /// state check comes first, so a disallowed state throws
        /// ActionNotAllowedInTheCurrentDeviceState even for a bad number, -1 included.
        /// </summary>
        public void ConnectSensor(int sensorNum) // sensorNum = 0: connect all
        {
            lock (_codeLocker)
            {
                if (_device.IsActionAllowed(DeviceAction.ConnectSensor))
                {
                    // -1 puts the device back to idle and skips the branches below.
                    if (sensorNum == -1)
                    {
                        _device.GoToIdle();
                    }
                    else if (sensorNum == 0)
                    {
                        _device.ConnectAllSensors();
                    }
                    else if (sensorNum > 0 && sensorNum <= 4)
                    {
                        _device.ConnectSensor(sensorNum - 1);
                    }
                    else
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.UnableToConnectSensor,
                            DeviceError.WrongSensorNumber);
                    }
                }
                else
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToConnectSensor,
                        DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                }
                _disposed = false;
            }
        }

        /// <summary>
        /// Unlike ConnectSensor, -1 is not special here and throws WrongSensorNumber. For 0,
        /// indices 0 to 3 are disconnected one by one, so if one call throws, the later indices are
        /// not reached.
        /// </summary>
        public void DisconnectSensor(int sensorNum) // sensorNum = 0: disconnect all
        {
            lock (_codeLocker)
            {
                if (_device.IsActionAllowed(DeviceAction.DisconnectSensor))
                {
                    if (sensorNum == 0)
                    {
                        for (var i = 0; i < 4; i++)
                        {
                            _device.DisconnectSensor(i);
                        }
                    }
                    else if (sensorNum > 0 && sensorNum <= 4)
                    {
                        _device.DisconnectSensor(sensorNum - 1);
                    }
                    else
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.UnableToDisconnectSensor,
                            DeviceError.WrongSensorNumber);
                    }
                }
                else
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToDisconnectSensor,
                        DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                }
            }
        }

        /// <summary>
        /// Start and stop go to the device's CaptureDataSync, the same object whose DataAvailable
        /// event feeds Device_DataAvailable.
        /// </summary>
        public void StartCapturing()
        {
            lock (_codeLocker)
            {
                if (_device.IsActionAllowed(DeviceAction.StartCapturing))
                {
                    _device.CaptureDataSync.StartCapturing();
                }
                else
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToStartCapturing,
                        DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                }
            }
        }

        public void StopCapturing()
        {
            lock (_codeLocker)
            {
                if (_device.IsActionAllowed(DeviceAction.StopCapturing))
                {
                    _device.CaptureDataSync.StopCapturing();
                }
                else
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToStopCapturing,
                        DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                }
            }
        }

        public event EventHandler<DataAvailableEventArgs> DataAvailable;

        /// <summary>
        /// Builds the version from the assembly that holds this class, copying its major, minor,
        /// build and revision parts.
        /// </summary>
        public SwVersion SoftwareVersion
        {
            get
            {
                lock (_codeLocker)
                {
                    var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                    return new SwVersion(version.Major, version.Minor, version.Build, version.Revision);
                }
            }
        }

        /// <summary>
        /// The fixed 4 matches the 1 to 4 range and the 0 to 3 loops used by the sensor commands.
        /// </summary>
        public int InstalledSensors
        {
            get
            {
                lock (_codeLocker)
                {
                    return 4;
                }
            }
        }

        /// <summary>
        /// Colour, duty cycle and period are forwarded as given, with no range check here. Sensor 0
        /// applies them to indices 0 to 3, and 1 to 4 map to sensorNum - 1.
        /// </summary>
        public void TurnSensorLedOn(int sensorNum, int red, int green, int blue, int dutyCycle, int periodMs)
        {
            lock (_codeLocker)
            {
                if (_device.IsActionAllowed(DeviceAction.TurnSensorLedOn))
                {
                    if (sensorNum == 0)
                    {
                        for (var i = 0; i < 4; i++)
                        {
                            _device.TurnSensorLedOn(i, red, green, blue, dutyCycle, periodMs);
                        }
                    }
                    else if (sensorNum > 0 && sensorNum <= 4)
                    {
                        _device.TurnSensorLedOn(sensorNum - 1, red, green, blue, dutyCycle, periodMs);
                    }
                    else
                    {
                        throw new DaqDeviceException(
                            DaqDeviceExceptionType.UnableToTurnSensorLedOn,
                            DeviceError.WrongSensorNumber);
                    }
                }
                else
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToTurnSensorLedOn,
                        DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                }
            }
        }

        /// <summary>
        /// Uses the same numbering and the same order of checks as TurnSensorLedOn: the state is
        /// checked first, then the number.
        /// </summary>
        public void TurnSensorLedOff(int sensorNum)
        {
            lock (_codeLocker)
            {
                if (_device.IsActionAllowed(DeviceAction.TurnSensorLedOff))
                {
                    if (sensorNum == 0)
                    {
                        for (var i = 0; i < 4; i++)
                        {
                            _device.TurnSensorLedOff(i);
                        }
                    }
                    else if (sensorNum > 0 && sensorNum <= 4)
                    {
                        _device.TurnSensorLedOff(sensorNum - 1);
                    }
                    else
                    {
                        throw new DaqDeviceException(
                            DaqDeviceExceptionType.UnableToTurnSensorLedOff,
                            DeviceError.WrongSensorNumber);
                    }
                }
                else
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UnableToTurnSensorLedOff,
                        DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                }
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Read by the data and state handlers and written by Dispose, under a lock separate from
        /// _codeLocker.
        /// </summary>
        private bool IsDisposing
        {
			get
			{
                bool retVal;

				lock (_isDisposingLocker)
				{
                    retVal = _isDisposing;
				}
                return retVal;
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
        /// Suppressing finalization after the managed cleanup stops the finalizer from calling
        /// Dispose(false) later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Reached only when Dispose() was not called, since Dispose() suppresses finalization.
        /// </summary>
        ~WelvoRoDaq()
        {
            Dispose(false);
        }


        /// <summary>
        /// With disposing false, it only sets IsDisposing and returns, leaving the handlers hooked,
        /// the device not disposed and _disposed false. With disposing true, it unhooks the data
        /// and state handlers, disposes the device, clears IsDisposing and sets _disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                lock (_codeLocker)
                {
                    // Set before unhooking, so a data event already in flight on another thread is
                    // dropped instead of forwarded during teardown.
                    IsDisposing = true;

                    if (!disposing)
                        return;

                    _device.CaptureDataSync.DataAvailable -= Device_DataAvailable;
                    _device.StateChanged -= DeviceOnStateChanged;
                    _device.Dispose();

                    IsDisposing = false;
                    _disposed = true;
                }
            }
        }
        #endregion

        #endregion
    }
}
