/*
 * Wraps a single data acquisition board reached through the DAQmx library: it finds it, fills in
 * fixed device information, tracks its state and reports when it is plugged in or unplugged. The
 * constructor resets every field, builds the capture object and, when the library is present,
 * starts a background loop. That loop self-tests the board once a second and raises
 * ConnectionStateChanged when the result changes. FindAndInitialize probes the first listed device
 * and then runs InitializeDevice, which moves State from Initializing to Idle or
 * InitializingError. Most public getters first check IsActionAllowed against the current State and
 * throw DaqDeviceException when the action is not allowed.
 */
using NationalInstruments.DAQmx;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.A.Interfaces;

namespace SyvaVik.Sys.A
{
    public class ADevice : IADevice, IDisposable
    {
        public event EventHandler<CommandProgressEventArgs> CommandProgressChanged;

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Written by the probe and by the polling loop, both of which can run at the same time, so
        /// the field is volatile rather than guarded by _stateLocker.
        /// </summary>
        private volatile bool _isConnected = false;
        /// <summary>
        /// Last connection result already reported by an event; it starts false, so the first poll
        /// that finds a working board raises a connected event.
        /// </summary>
        private volatile bool _lastStatus = false;
        /// <summary>
        /// Makes the compare, update and raise of a connection change one step, so each change is
        /// reported only once.
        /// </summary>
        private readonly object _lock = new object();

        public ADevice()
        {
            _disposed = false;
            IsDisposing = false;
            Mode = DeviceMode.Undefined;
            State = DeviceState.NotConnected;
            Error = DeviceError.Success;
            // deviceInfo must exist before ClearDeviceInfo runs on the next lines.
            deviceInfo = new ADeviceInfo();
            _deviceConditionedFunctionalities = new DeviceConditionedFunctionalities();
            ClearDeviceInfo();
            InstalledSensors = 0;
            ExtendedType = DeviceExtendedType.Undefined;
            Capture = new ACapture(this);
            // Polling is skipped entirely when the library is missing, so ConnectionStateChanged
            // never fires in that case.
            if (NiDaqLibFinder.NiDaqLibAvailable) StartCheckingStatus();
        }



        /// <summary>
        /// deviceEnabled is true only when the probe succeeded. It stays true even if
        /// InitializeDevice then fails, so callers should check State or Error.
        /// </summary>
        public void FindAndInitialize(out bool deviceEnabled)
        {
            deviceEnabled = false;
            bool isConnected = IsDeviceConnected();
            if (isConnected)
            {
                deviceEnabled = true;
                InitializeDevice();
            }
        }
        /// <summary>
        /// Each step runs only if the one before returned Success. On the first failure Error holds
        /// that step's code and State becomes InitializingError. Any exception is swallowed,
        /// leaving State at the last value set, such as Initializing.
        /// </summary>
        public void InitializeDevice()
        {
            try
            {
                State = DeviceState.Initializing;
                DeviceError error = ReadDeviceInfo(deviceInfo);
                if (error != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;
                    return;
                }
                error = SetInstalledSensors();
                if (error != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;
                    return;
                }
                error = SetDeviceType();
                if (error != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;
                    return;
                }
                // Capabilities are keyed on the board type and the firmware version just read,
                // which is 1.0.0 from ReadDeviceInfo.
                _deviceConditionedFunctionalities.Initialize(_extendedType, new Common.Definitions.Version(deviceInfo.FwVersionMajor, deviceInfo.FwVersionMiddle, deviceInfo.FwVersionMinor), false, false);
                State = DeviceState.Idle;
            }
            catch { }
        }
        /// <summary>
        /// Probes only the first device in the DAQmx list, records its external AI and DI channels
        /// and passes only if SelfTest does not throw.
        /// </summary>
        private bool IsDeviceConnected()
        {
            bool connected;
            try
            {
                var daqSystem = DaqSystem.Local;
                // Cleared before indexing, so an empty device list (the index throws, outer catch)
                // still returns false.
                _isConnected = false;

                string deviceID = daqSystem.Devices[0];
                deviceInfo.DeviceID = deviceID;

                try
                {
                    device = daqSystem.LoadDevice(deviceID);
                    deviceInfo.DeviceAnalogChannels = device.GetPhysicalChannels(PhysicalChannelTypes.AI, PhysicalChannelAccess.External);
                    deviceInfo.DeviceDigitalChannels = device.GetPhysicalChannels(PhysicalChannelTypes.DI, PhysicalChannelAccess.External);
                    // Example: a board exposing 8 external analog input channels gives 8 installed
                    // sensors.
                    _installedSensors = deviceInfo.DeviceAnalogChannels.Length;
                    device.SelfTest();
                    _isConnected = true;
                }
                catch
                {
                    // Writes the backing fields directly, bypassing the State setter and its lock.
                    _state = DeviceState.NotConnected;
                    _isConnected = false;
                }
            }
            catch (Exception)
            {
                _state = DeviceState.InitializingError;
            }

            connected = _isConnected;
            return connected;
        }
        /// <summary>
        /// Stops any running loop first, so calling this twice never leaves two loops polling.
        /// </summary>
        public async void StartCheckingStatus()
        {
            StopCheckingStatus();
            _statusCancellationToken = new CancellationTokenSource();
            var token = _statusCancellationToken.Token;
            _statusTask = Task.Run(() => CheckStatusLoop(token), token);
        }
        /// <summary>
        /// Blocks until the loop exits. Task.Delay is not given the token, so this can take up to
        /// one polling interval.
        /// </summary>
        public void StopCheckingStatus()
        {
            _statusCancellationToken?.Cancel();
            _statusTask?.Wait();
        }

        /// <summary>
        /// Runs on a thread pool thread, so ConnectionStateChanged handlers also run there and must
        /// marshal to a UI thread themselves.
        /// </summary>
        private async Task CheckStatusLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    DaqSystem localSystem = DaqSystem.Local;
                    bool currentStatus = false;
                    // Probar todos los dispositivos
                    foreach (string deviceName in localSystem.Devices)
                    {
                        try
                        {
                            device = localSystem.LoadDevice(deviceName);
                            device.SelfTest();
                            // Only a NotConnected state is lifted to Idle, so an error or
                            // initializing state is not overwritten by reconnection.
                            if (_state == DeviceState.NotConnected) _state = DeviceState.Idle;
                            currentStatus = true;
                            break;
                        }
                        catch
                        {
                            _state = DeviceState.NotConnected;
                        }
                    }
                    lock (_lock)
                    {
                        if (currentStatus != _lastStatus)
                        {
                            _isConnected = currentStatus;
                            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(_isConnected));
                            _lastStatus = _isConnected;
                        }
                    }
                }
                catch
                {
                    _state = DeviceState.InitializingError;
                    // A failure of the library itself stops polling: the loop sees the
                    // cancellation after its delay and exits.
                    _statusCancellationToken?.Cancel();
                }
                await Task.Delay(1000);
            }
        }
        /// <summary>
        /// Allowed only in states that ADeviceActionAllowed permits. Otherwise it throws with
        /// ActionNotAllowedInTheCurrentDeviceState instead of returning false.
        /// </summary>
        public bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality)
        {
            if (IsActionAllowed(DeviceAction.GetDeviceDependentFunctAvailability))
            {
                return _deviceConditionedFunctionalities.IsAvailable(conditionedFunctionality);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceDependentFunctAvailability, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        private DeviceState _state;
        private DeviceMode _mode;
        private DeviceError _error;
        private int _installedSensors;
        private DeviceExtendedType _extendedType;
        private bool _isDisposing;
        internal readonly IADeviceInfo deviceInfo;
        internal DeviceConditionedFunctionalities _deviceConditionedFunctionalities;
        private readonly object _stateLocker = new();
        private readonly object _modeLocker = new();
        private readonly object _errorLocker = new();
        private readonly object _isDisposingLocker = new();

        /// <summary>
        /// State, Mode and Error each have their own lock, so reading one never waits on another. A
        /// pair of reads is not a consistent snapshot.
        /// </summary>
        public DeviceState State
        {
            get
            {
                lock (_stateLocker)
                {
                    return _state;
                }
            }
            internal set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }
        public DeviceMode Mode
        {
            get
            {
                lock (_modeLocker)
                {
                    return _mode;
                }
            }
            internal set
            {
                lock (_modeLocker)
                {
                    _mode = value;
                }
            }

        }
        public DeviceError Error
        {
            get
            {
                lock (_errorLocker)
                {
                    return _error;
                }
            }
            internal set
            {
                lock (_errorLocker)
                {
                    _error = value;
                }
            }
        }

        /// <summary>
        /// Builds a new version object from the stored parts on each read. It is 1.0.0 after a
        /// successful initialization and 0.0.0 after Remove.
        /// </summary>
        public IVersion FirmwareVersion
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceFirmwareVersion))
                {
                    Common.Definitions.Version version = new(deviceInfo.FwVersionMajor, deviceInfo.FwVersionMiddle, deviceInfo.FwVersionMinor);
                    return version;
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetFirmwareVersion, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }
        public IVersion HardwareVersion
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceHardwareVersion))
                {
                    Common.Definitions.Version version = new(deviceInfo.HwVersionMajor, deviceInfo.HwVersionMiddle, deviceInfo.HwVersionMinor);
                    return version;
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetHardwareVersion, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }
        public DeviceExtendedType ExtendedType
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceType))
                {
                    DeviceExtendedType extendedType = _extendedType;
                    return extendedType;
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceType, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            // The private setter skips the state check, so it can be reset in any state, including
            // during construction.
            private set => _extendedType = value;
        }
        public int InstalledSensors
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    int installedSensors = _installedSensors;
                    return installedSensors;
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetInstalledSensors, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set => _installedSensors = value;
        }

        /// <summary>
        /// Type 100, set by ReadDeviceInfo, is the only accepted type. Any other type gives
        /// WrongDeviceTypeFromDevice with the count left at 0. If the analog channel array was
        /// never filled, the Length access throws and the method returns DeviceNotConnected.
        /// </summary>
        private DeviceError SetInstalledSensors()
        {
            try
            {
                InstalledSensors = 0;
                switch (deviceInfo.Type)
                {
                    case 100:
                        InstalledSensors = deviceInfo.DeviceAnalogChannels.Length;
                        break;
                    default:
                        return DeviceError.WrongDeviceTypeFromDevice;
                }
                return DeviceError.Success;
            }
            catch
            {
                InstalledSensors = 0;
                return DeviceError.DeviceNotConnected;
            }
        }
        /// <summary>
        /// Uses the same single accepted type as SetInstalledSensors, so both agree on which boards
        /// are supported.
        /// </summary>
        private DeviceError SetDeviceType()
        {
            ExtendedType = DeviceExtendedType.Undefined;
            switch (deviceInfo.Type)
            {
                case 100:
                    ExtendedType = DeviceExtendedType.AnalogBoard;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }
            return DeviceError.Success;
        }

        public IACapture Capture
        {
            get => _capture;
            // The cast means only an ACapture can be stored. The stored object is the concrete
            // type that Remove uses to restore defaults.
            private set => _capture = (ACapture)value;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~ADevice()
        {
            Dispose(false);
        }
        /// <summary>
        /// Returns the object to its constructor defaults and disables all capabilities, but leaves
        /// the polling loop running. A later poll that passes SelfTest moves State from
        /// NotConnected back to Idle.
        /// </summary>
        public void Remove()
        {
            Mode = DeviceMode.Undefined;
            State = DeviceState.NotConnected;
            ClearDeviceInfo();
            InstalledSensors = 0;
            ExtendedType = DeviceExtendedType.Undefined;
            _capture.SetDefaultConfiguration();
            Error = DeviceError.Success;
            _deviceConditionedFunctionalities.DisableAllFunctionalities();

        }
        internal bool IsDisposing
        {
            get
            {
                lock (_isDisposingLocker)
                    return _isDisposing;
            }
            set
            {
                lock (_isDisposingLocker)
                    _isDisposing = value;
            }
        }
        /// <summary>
        /// On the finalizer path only IsDisposing is set, and _disposed stays false. Only an
        /// explicit Dispose stops polling, disposes the capture and marks the object disposed, so a
        /// second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                IsDisposing = true;

                if (!disposing)
                    return;

                StopCheckingStatus();

                if (Capture != null)
                    Capture.Dispose();

                _disposed = true;
            }
        }
        /// <summary>
        /// Reads State once under its lock, so the check uses a single consistent value even if the
        /// loop changes State at the same moment.
        /// </summary>
        internal bool IsActionAllowed(DeviceAction action)
        {
            DeviceState state = State;

            return ADeviceActionAllowed.isActionAllowedInCurrentState(state, action);
        }
        /// <summary>
        /// Fills the passed object with fixed values instead of querying hardware, and always
        /// returns Success. The Type value it writes is the one SetInstalledSensors and
        /// SetDeviceType accept.
        /// </summary>
        internal DeviceError ReadDeviceInfo(IADeviceInfo deviceInfo)
        {
            deviceInfo.FwVersionMajor = 1;
            deviceInfo.FwVersionMiddle = 0;
            deviceInfo.FwVersionMinor = 0;

            deviceInfo.HwVersionMajor = 1;
            deviceInfo.HwVersionMiddle = 0;
            deviceInfo.HwVersionMinor = 0;

            deviceInfo.Mode = 255;
            deviceInfo.Type = 100;

            return DeviceError.Success;

        }
        /// <summary>
        /// Sets Type to 255, which both type checks reject, so getters and initialization depend on
        /// ReadDeviceInfo running again.
        /// </summary>
        void ClearDeviceInfo()
        {
            deviceInfo.HwVersionMajor = 0;
            deviceInfo.HwVersionMiddle = 0;
            deviceInfo.HwVersionMinor = 0;
            deviceInfo.FwVersionMajor = 0;
            deviceInfo.FwVersionMiddle = 0;
            deviceInfo.FwVersionMinor = 0;
            deviceInfo.Mode = 255;
            deviceInfo.Type = 255;
        }
        /// <summary>
        /// Reassigned by both the probe and the polling loop, so it refers to whichever device was
        /// loaded most recently.
        /// </summary>
        internal Device device;
        internal ACapture _capture;
        private bool _disposed;
        private CancellationTokenSource _statusCancellationToken;
        private Task _statusTask;
    }
}
