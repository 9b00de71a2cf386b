/*
 * Drives one USB data-acquisition device through the CyUSB library. It finds the device by vendor
 * and product id, binds three bulk endpoints and runs an initialization command sequence. After
 * that it serves queries and commands for firmware data, RF channel, sensors, sensor memory and
 * Wi-Fi. Every command is a request frame written to the command-out endpoint, with the reply read
 * back on the command-in endpoint under one shared lock and its first two bytes checked. A
 * lifecycle state, checked through IsActionAllowed, gates the public operations. The capture,
 * analog-output, sensor and utility helpers get this instance and call its internal members;
 * Remove and Dispose undo the binding.
 */
using System;
using CyUSB;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Helpers;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.X.Definitions;
using SyvaVik.Sys.X.Helpers;
using SyvaVik.Sys.X.Interfaces;
using Version = SyvaVik.Common.Definitions.Version;

namespace SyvaVik.Sys.X
{
    /// <summary>
    /// Keeps the endpoint bindings, cached device information and lifecycle state for one device,
    /// and is the only place where command frames are built and exchanged for the helpers that hold
    /// a reference to it.
    /// </summary>
    public class XDevice : IXDevice, IDisposable
    {
        #region Variables

        /// <summary>
        /// Held for a whole request/reply exchange and while endpoints are bound or cleared, so
        /// that two commands never interleave frames on the shared endpoints and each reply is read
        /// by the thread that sent its request.
        /// </summary>
        private readonly object _endPointAccessCodeLocher = new object();
        /// <summary>
        /// Each of these lockers guards only one field's read or write; they do not keep a group of
        /// fields consistent with each other, so a reader can see State and Mode taken at different
        /// moments.
        /// </summary>
        private readonly object _stateLocker = new object();
        private readonly object _modeLocker = new object();
        private readonly object _errorLocker = new object();
        private readonly object _remoteRecordingInProgressLocker = new object();
        private readonly object _dataEndPointLocker = new object();
        private readonly object _cmdInEndPointLocker = new object();
        private readonly object _cmdOutEndPointLocker = new object();
        private readonly object _isDisposingLocker = new object();

        /// <summary>
        /// Bulk endpoints bound by IsDeviceConnected and cleared by Remove; they are reached
        /// through the locked properties further down, and null means no device is bound.
        /// </summary>
        private CyUSBEndPoint _dataEndPoint;
        private CyUSBEndPoint _cmdInEndPoint;
        private CyUSBEndPoint _cmdOutEndPoint;
        private DeviceState _state;
        private DeviceMode _mode;
        private DeviceError _error;
        /// <summary>
        /// Copied from the device info during initialization; RemoteRecordingInProgress can only
        /// become true when this availability flag is set.
        /// </summary>
        private bool _remoteRecordingStatusAvailable;
        private bool _remoteRecordingInProgress;
        /// <summary>
        /// Requested connection mode passed to FindAndInitialize (0, 1 or 2), which sets the order
        /// in which modes are tried during the search.
        /// </summary>
        internal int _deviceReq;
        /// <summary>
        /// Set by SetInstalledSensors from the device type and zeroed by ResetInstalledSensors; it
        /// bounds the sensor-group scans and the calibration range.
        /// </summary>
        private int _installedSensors;
        private int _installedFootSwSensors;
        private int _fixedMemoryId;
        private DeviceType _type;

        /// <summary>
        /// Cached RF channel, written during initialization from the device info, by the RfChannel
        /// getter after each device query, and by ChangeRFChannel.
        /// </summary>
        internal RFChannel _rfChannel;

        internal bool _analogOutputAvailable;

        private bool _isDisposing;

        /// <summary>
        /// Receives the last device-info reply; ClearDeviceInfo resets it to defaults on
        /// construction and on Remove.
        /// </summary>
        internal readonly IXDeviceInfo _deviceInfo;

        /// <summary>
        /// Answers GetDeviceDependentFunctionalityAvailability; InitializeDevice fills it from the
        /// device type, firmware version and the two availability flags, and Remove disables it.
        /// </summary>
        internal DeviceConditionedFunctionalities _deviceConditionedFunctionalities;

        /// <summary>
        /// Raw replies of the three memory-status reads, each
        /// COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN long. GetSensorsMemoryStatus_Read fills
        /// one per call and GetSensorsMemoryStatus decodes all three together, so all three reads
        /// must come first for a consistent result.
        /// </summary>
        private byte[] _sensorMemoryTrialId;
        private byte[] _sensorMemoryTrialLen;
        private byte[] _sensorMemoryTrialProtocol;

        /// <summary>
        /// Raw reply of GetSensorsInfo_Read, decoded later by GetSensorsInfo.
        /// </summary>
        private byte[] _sensorInfo;

        /// <summary>
        /// Set once the managed cleanup in Dispose(bool) has finished, which makes later Dispose
        /// calls do nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Concrete helper instances behind the interface-typed properties; each is built with a
        /// reference to this device.
        /// </summary>
        internal XCapture _capture;
        internal XAnalogOutputs _analogOutputs;
        internal XSensor _sensor;
        internal XUtils _utils;

        #endregion

        #region Events

        public event EventHandler<CommandProgressEventArgs> CommandProgressChanged;

        #endregion

        #region Constructors/Destructor

        /// <summary>
        /// Builds a disconnected device. State is NotConnected, so SendCommand and the other frame
        /// senders refuse to talk until FindAndInitialize binds endpoints and moves the state on.
        /// </summary>
        public XDevice()
        {
            _disposed = false;
            IsDisposing = false;
            _rfChannel = RFChannel.RFChannel_0;
            _analogOutputAvailable = false;
            RemoteRecordingInProgress = false;
            _remoteRecordingStatusAvailable = false;
            _fixedMemoryId = 0;
            State = DeviceState.NotConnected;
            Error = DeviceError.Success;

            // The info object must exist before ClearDeviceInfo writes into it below.
            _deviceInfo = new XDeviceInfo();
            _deviceConditionedFunctionalities = new DeviceConditionedFunctionalities();

            ClearDeviceInfo();
            ResetInstalledSensors();
            ResetDeviceType();
            ResetDeviceRfChannel();

            // Each helper receives this instance and reaches the internal command methods and
            // shared state through it; the property setters cast to the concrete classes, so only
            // these types fit.
            Capture = new XCapture(this);
            AnalogOutputs = new XAnalogOutputs(this);
            Sensor = new XSensor(this);
            Utils = new XUtils(this);

            // The memory-status buffers start zeroed, so decoding them before any read finds every
            // trial id equal to 0 and adds no trials.
            _sensorMemoryTrialId = new byte[XConstant.COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN];
            _sensorMemoryTrialLen = new byte[XConstant.COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN];
            _sensorMemoryTrialProtocol = new byte[XConstant.COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN];

            // Sized to the full sensor-info payload that GetSensorInfo copies back in place.
            _sensorInfo = new byte[XConstant.COMMAND_SENSOR_INFO_BUFFER_BYTES_LEN];
        }

        #endregion

        #region Public methods

        #region Find And Initialize

        /// <summary>
        /// Searches the USB list for a device in the requested mode and, if one is found, creates
        /// the data-transfer objects and runs initialization. deviceEnabled is true only when a
        /// device was bound; initialization failures leave it true and show up in State and Error
        /// instead.
        /// </summary>
        public void FindAndInitialize(USBDeviceList usbDevice, int deviceReq, out bool deviceEnabled)
        {
            deviceEnabled = false;
            var find = false;
            // The capture defaults depend on the request.
            _deviceReq = deviceReq;
            ((XCapture) Capture).SetDefaultConfiguration();

            // Request 0 tries mode 0 and then mode 2; request 1 tries mode 1 and then mode 2;
            // request 2 tries only mode 1. Any other request leaves find false, so nothing is
            // bound and deviceEnabled stays false.
            switch (deviceReq)
            {
                case 0:
                    find = IsDeviceConnected(usbDevice, 0, true);

                    if (!find)
                        find = IsDeviceConnected(usbDevice, 2, true);
                    break;

                case 1:
                    find = IsDeviceConnected(usbDevice, 1, false);

                    if (!find)
                        find = IsDeviceConnected(usbDevice, 2, false);

                    break;
                case 2:
                    find = IsDeviceConnected(usbDevice, 1, false);
                    break;
            }

            // Both transfer objects are created only after endpoints are bound, and their events
            // go to the capture helper; Remove and Dispose unsubscribe these same handlers.
            if (find)
            {
                deviceEnabled = true;

                // Create Datatransfer object

                DataTransfer = new XDataTransfer(this);
                DataTransfer.DataAvailable += ((XCapture) Capture).DataTransferDataAvailable;

                SensorMemoryDataTransfer = new XSensorMemoryDataTransfer(this);
                SensorMemoryDataTransfer.MemoryDataAvailable += ((XCapture) Capture).SensorMemoryDataTransferDataAvailable;

                // Initialization runs synchronously on the caller's thread, and its outcome is
                // reported only through State and Error.
                InitializeDevice(false);
            }
        }

        /// <summary>
        /// Runs the setup command sequence against the bound device. Every step runs even after an
        /// earlier one fails, and only the first failure code is kept in firstError. The state ends
        /// as InitializingError, RemoteRecording or Idle.
        /// </summary>
        private void InitializeDevice(bool generateEvents)
        {
            try
            {
                DeviceError res;
                var anyError = false;
                var firstError = DeviceError.Success;
                Error = DeviceError.Success;

                // The state must leave NotConnected before any command is sent, because
                // SendCommand returns DeviceNotConnected while the state is NotConnected.
                State = DeviceState.Initializing;

                // Echo check of the command channel; a failure here is recorded but does not stop
                // the later steps.
                if ((res = DeviceCommunicationTest()) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                var fpgaConfigured = false;
                // A failed query leaves fpgaConfigured false, so the check below counts it as
                // well; a successful query that reads any value other than 0x01 is also counted
                // there.
                if ((res = GetFPGAConfiguredFlag(out fpgaConfigured)) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                if (!fpgaConfigured)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                // Refreshes _deviceInfo; if this fails, ReadDeviceInfo leaves its reset defaults
                // in place, so the flags derived next come out false or 0.
                if ((res = ReadDeviceInfo(_deviceInfo)) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                // Example: AnalogOutputs 1 and RemoteRecordingFlagAvailable 0 make analog outputs
                // available and remote-recording status unavailable, and RemoteRecordingInProgress
                // is then false whatever the in-progress byte holds.
                _analogOutputAvailable = (_deviceInfo.AnalogOutputs != 0);
                _remoteRecordingStatusAvailable = (_deviceInfo.RemoteRecordingFlagAvailable != 0);

                _fixedMemoryId = _deviceInfo.FixedMemoryId;

                RemoteRecordingInProgress = ((_deviceInfo.RemoteRecordingFlagAvailable != 0) &&
                                             (_deviceInfo.RemoteRecordingInProgress != 0));

                if ((res = SetSyncSignal()) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                // Installed-sensor counts and device type both come from the same type byte, so an
                // unknown type makes both steps fail with WrongDeviceTypeFromDevice.
                if ((res = SetInstalledSensors()) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                if ((res = SetDeviceType()) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                // Must follow ReadDeviceInfo and SetDeviceType, because it takes the cached type,
                // firmware version and availability flags.
                _deviceConditionedFunctionalities.Initialize(_type,
                    new Version(_deviceInfo.FwVersionMajor, _deviceInfo.FwVersionMiddle, _deviceInfo.FwVersionMinor),
                    _analogOutputAvailable, _remoteRecordingStatusAvailable);

                if ((res = SetDeviceRfChannel()) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                // Uses the counts that SetInstalledSensors set just above; with an unknown type
                // both are 0.
                if ((res = ((XSensor) Sensor).EnableAllTheInstalledSensors(_installedSensors,
                    _installedFootSwSensors)) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                // Sends the configuration held by the capture helper, which FindAndInitialize
                // reset to defaults before the search.
                if ((res = ((XCapture) Capture).SendCurrentConfiguration()) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                // The FIFO reset and internal-trigger-off commands run last, after the sensor and
                // capture configuration has been sent.
                if ((res = ResetFIFO()) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                if ((res = ResetInternalTrigger()) != DeviceError.Success)
                {
                    if (!anyError)
                        firstError = res;
                    anyError = true;
                }

                // Example: if only SetDeviceRfChannel fails, Error becomes
                // WrongDeviceRFChannelFromDevice and State becomes InitializingError; with no
                // failure and RemoteRecordingInProgress true, State becomes RemoteRecording.
                if (anyError)
                {
                    Error = firstError;
                    State = DeviceState.InitializingError;
                }
                else
                {
                    State = RemoteRecordingInProgress ? DeviceState.RemoteRecording : DeviceState.Idle;
                }
            }
            catch
            {
                // Any exception ends initialization in InitializingError.
                if (Error == DeviceError.Success)
                    Error = DeviceError.UnspecifiedError;
                State = DeviceState.InitializingError;
            }
        }

        #endregion

        #region Conditioned Functionalities

        /// <summary>
        /// Answers from the table built in InitializeDevice, and throws a DaqDeviceException
        /// carrying WrongDeviceState when IsActionAllowed rejects the query in the current state.
        /// </summary>
        public bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality)
        {
            if (IsActionAllowed(DeviceAction.GetDeviceDependentFunctAvailability))
            {
                return _deviceConditionedFunctionalities.IsAvailable(conditionedFunctionality);
            }

            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceDependentFunctAvailability, DeviceError.WrongDeviceState);
        }

        #endregion

        #region State

        /// <summary>
        /// Lifecycle state read by IsActionAllowed and by every frame sender; only code in this
        /// assembly can change it.
        /// </summary>
        public DeviceState State
        {
            get
            {
                DeviceState res;
                lock (_stateLocker)
                {
                    res = _state;
                }

                return res;
            }
            internal set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }

        #endregion

        #region Mode

        /// <summary>
        /// Set by IsDeviceConnected from the matched mode, and reset to Undefined when a search
        /// starts and by Remove.
        /// </summary>
        public DeviceMode Mode
        {
            get
            {
                DeviceMode res;
                lock (_modeLocker)
                {
                    res = _mode;
                }

                return res;
            }
            internal set
            {
                lock (_modeLocker)
                {
                    _mode = value;
                }
            }
        }

        #endregion

        #region Error

        /// <summary>
        /// First failure of the last initialization; ClearDeviceError, and Remove through it, set
        /// it back to Success.
        /// </summary>
        public DeviceError Error
        {
            get
            {
                DeviceError res;
                lock (_errorLocker)
                {
                    res = _error;
                }

                return res;
            }
            internal set
            {
                lock (_errorLocker)
                {
                    _error = value;
                }
            }
        }

        #endregion

        #region RemoteRecordingInProgress

        /// <summary>
        /// Set from the device info during initialization; true only when the device reports both
        /// remote-recording availability and a recording in progress.
        /// </summary>
        public bool RemoteRecordingInProgress
        {
            get
            {
                bool res;
                lock (_remoteRecordingInProgressLocker)
                {
                    res = _remoteRecordingInProgress;
                }

                return res;
            }
            internal set
            {
                lock (_remoteRecordingInProgressLocker)
                {
                    _remoteRecordingInProgress = value;
                }
            }
        }

        #endregion

        #region Firmware Version

        /// <summary>
        /// Builds a new Version from the cached info on every call without talking to the device;
        /// after Remove the cached parts are all zero.
        /// </summary>
        public IVersion FirmwareVersion
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceFirmwareVersion))
                {
                    IVersion version = new Version(_deviceInfo.FwVersionMajor, _deviceInfo.FwVersionMiddle, _deviceInfo.FwVersionMinor);
                    return version;
                }

                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetFirmwareVersion, DeviceError.WrongDeviceState);
            }
        }

        #endregion

        #region Hardware Version

        /// <summary>
        /// Same pattern as FirmwareVersion, using the cached hardware version bytes.
        /// </summary>
        public IVersion HardwareVersion
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceHardwareVersion))
                {
                    IVersion version = new Version(_deviceInfo.HwVersionMajor, _deviceInfo.HwVersionMiddle, _deviceInfo.HwVersionMinor);
                    return version;
                }

                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetHardwareVersion, DeviceError.WrongDeviceState);
            }
        }

        #endregion

        #region DeviceType

        /// <summary>
        /// Returns the type cached by SetDeviceType without a device query; the private setter is
        /// also used by ResetDeviceType.
        /// </summary>
        public DeviceType Type
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceType))
                {
                    var res = _type;
                    return res;
                }

                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceType, DeviceError.WrongDeviceState);
            }

            private set { _type = value; }
        }

        #endregion

        #region RFChannel

        /// <summary>
        /// Unlike the other getters, this one sends a command on every call and overwrites the
        /// cached channel with the reply. Example: a reply byte equal to BIT_MASK_RF_CHAN_8 yields
        /// RFChannel_8, while a byte matching none of the four masks throws
        /// WrongDeviceRFChannelFromDevice and leaves the cache unchanged.
        /// </summary>
        public RFChannel RfChannel
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceRFChannel))
                {
                    byte[] dataBuffer = new byte[XConstant.COMMAND_BUFFER_BYTES_LEN];
                    DeviceError res;
                    // A transfer or echo failure is thrown with the code SendCommand returned.
                    if ((res = SendCommand(XCommand.CMD_GET_DEVICE_RF_CHANNEL, ref dataBuffer)) != DeviceError.Success)
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, res);

                    switch (dataBuffer[0])
                    {
                        case XConstant.BIT_MASK_RF_CHAN_0:
                            _rfChannel = RFChannel.RFChannel_0;
                            break;
                        case XConstant.BIT_MASK_RF_CHAN_2:
                            _rfChannel = RFChannel.RFChannel_2;
                            break;
                        case XConstant.BIT_MASK_RF_CHAN_8:
                            _rfChannel = RFChannel.RFChannel_8;
                            break;
                        case XConstant.BIT_MASK_RF_CHAN_9:
                            _rfChannel = RFChannel.RFChannel_9;
                            break;
                        default:
                            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, DeviceError.WrongDeviceRFChannelFromDevice);
                    }

                    var rfChannel = _rfChannel;

                    return rfChannel;
                }

                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, DeviceError.WrongDeviceState);
            }

            // Writes only the cache and sends no command; ResetDeviceRfChannel relies on this.
            private set { _rfChannel = value; }
        }

        #endregion

        #region CurrentTrialId

        /// <summary>
        /// Reads the device's current trial id as a little-endian 16-bit value from the first two
        /// reply bytes.
        /// </summary>
        public int GetCurrentTrialId()
        {
            if (IsActionAllowed(DeviceAction.GetDeviceCurrentTrialId))
            {
                byte[] dataBuffer = new byte[XConstant.COMMAND_BUFFER_BYTES_LEN];
                DeviceError res;
                if ((res = SendCommand(XCommand.CMD_GET_DEVICE_CURRENT_TRIAL_ID, ref dataBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceCurrentTrialId, res);

                // Example: reply bytes 0x34 and 0x12 give 0x34 + 0x12 * 256 = 4660. The values 0
                // and 0xFFFF throw, and these are the same two ids that GetSensorsMemoryStatus
                // skips.
                var id = (dataBuffer[0] + (dataBuffer[1] * 256));
                if ((id == 0) || (id == 0xFFFF))
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceCurrentTrialId, DeviceError.WrongDeviceCurrentTrialIdFromDevice);

                return id;
            }

            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceCurrentTrialId, DeviceError.WrongDeviceState);
        }

        #endregion

        /// <summary>
        /// Converts a 1-based sensor number to the 0-based index that DataTransfer keeps. Example:
        /// with 18 installed sensors, 1 stores 0 and 18 stores 17, while 0 or 19 are ignored.
        /// Before a device is bound DataTransfer is null and nothing happens; InstalledSensors can
        /// throw when the state forbids reading it.
        /// </summary>
        public void SetUnderCalibrationSensor(int sensor)
        {
            if (DataTransfer != null)
            {
                if (sensor > 0 && sensor <= InstalledSensors)
                    DataTransfer._sensorUnderCalibration = sensor-1;
            }
        }

        #region Wifi commands

        /// <summary>
        /// The Wi-Fi commands carry no payload: a null buffer makes SendCommand send zeros and drop
        /// the reply payload. Enabling Wi-Fi gets its own reply timeout inside SendCommand.
        /// </summary>
        public void EnableWiFi()
        {
            if (IsActionAllowed(DeviceAction.EnableDeviceWiFi))
            {
                DeviceError res;
                byte[] dataBuffer = null;
                if ((res = SendCommand(XCommand.CMD_ENABLE_DEVICE_WIFI, ref dataBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableDeviceWiFi, res);

                return;
            }

            throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableDeviceWiFi, DeviceError.WrongDeviceState);
        }

        /// <summary>
        /// Uses the same DisableWiFi action check as DisableWiFi but sends the sensor-side command
        /// and throws its own exception type.
        /// </summary>
        public void DisableSensorsWiFi()
        {
            if (IsActionAllowed(DeviceAction.DisableWiFi))
            {
                byte[] dataBuffer = null;
                DeviceError res;
                if ((res = SendCommand(XCommand.CMD_DISABLE_SENSOR_WIFI, ref dataBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorWiFi, res);

                return;
            }

            throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorWiFi, DeviceError.WrongDeviceState);
        }

        /// <summary>
        /// Device-side counterpart of DisableSensorsWiFi, sharing its action check.
        /// </summary>
        public void DisableWiFi()
        {
            if (IsActionAllowed(DeviceAction.DisableWiFi))
            {
                byte[] dataBuffer = null;
                DeviceError res;
                if ((res = SendCommand(XCommand.CMD_DISABLE_DEVICE_WIFI, ref dataBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableDeviceWiFi, res);

                return;
            }

            throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableDeviceWiFi, DeviceError.WrongDeviceState);
        }

        #endregion

        #region Installed Sensors

        /// <summary>
        /// Cached count from SetInstalledSensors, gated by the state table; it does not query the
        /// device.
        /// </summary>
        public int InstalledSensors
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    var res = _installedSensors;
                    return res;
                }

                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetInstalledSensors, DeviceError.WrongDeviceState);
            }
            private set
            {
                _installedSensors = value;
            }
        }

        #endregion

        #region Installed FootSwitch Sensors

        /// <summary>
        /// Shares the GetDeviceInstalledSensors action and the exception type with
        /// InstalledSensors.
        /// </summary>
        public int InstalledFootSwSensors
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    var res = _installedFootSwSensors;
                    return res;
                }

                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetInstalledSensors, DeviceError.WrongDeviceState);
            }
            private set
            {
                _installedFootSwSensors = value;
            }
        }
        
        #endregion

        #region FixedMemoryId

        /// <summary>
        /// Copied from the device info during initialization; it starts at 0 in the constructor.
        /// </summary>
        public int FixedMemoryId
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceFixedMemoryId))
                {
                    var res = _fixedMemoryId;
                    return res;
                }

                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetFixedMemoryId, DeviceError.WrongDeviceState);
            }
            private set
            {
                _fixedMemoryId = value;
            }
        }
        #endregion

        #region SensorsId

        /// <summary>
        /// Returns one model per device sensor slot, each decoded from one byte of a sensor-id
        /// reply. The array is prefilled with Undefined, but every entry is then overwritten from
        /// the reply, so this relies on COMMAND_BUFFER_BYTES_LEN being at least
        /// MAX_DEVICE_SENSORS_NUM.
        /// </summary>
        public SensorModel[] SensorsId()
        {
            if (IsActionAllowed(DeviceAction.GetDeviceSensorsId))
            {
                var devSensorId = new SensorModel[XConstant.MAX_DEVICE_SENSORS_NUM];
                for (var i = 0; i < XConstant.MAX_DEVICE_SENSORS_NUM; i++)
                    devSensorId[i] = SensorModel.Undefined;

                // The request payload is all zeros.
                var sensorIdData = new byte[XConstant.COMMAND_BUFFER_BYTES_LEN];

                DeviceError res;
                if ((res = GetSensorId(ref sensorIdData)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorId, res);

                for (var i = 0; i < XConstant.MAX_DEVICE_SENSORS_NUM; i++)
                    devSensorId[i] = SensorModelHelper.FromByteToSensorModel(sensorIdData[i]);

                return devSensorId;
            }

            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceSensorsId, DeviceError.WrongDeviceState);
        }

        #region Private 

        /// <summary>
        /// Same request/reply framing as SendCommand, but with sensor-id error codes and the
        /// default reply timeout. The caller's buffer supplies the payload and receives the reply
        /// payload in place.
        /// </summary>
        private DeviceError GetSensorId(ref byte[] dataBuffer)
        {
            // Checked before the lock so a disconnected device fails fast; the endpoint null test
            // inside the lock covers a Remove that ran in between.
            if (State == DeviceState.NotConnected)
                return DeviceError.DeviceNotConnected;

            lock (_endPointAccessCodeLocher)
            {
                if ((CmdOutEndPoint == null) || (CmdInEndPoint == null))
                    return DeviceError.DeviceNotConnected;

                // Frame layout: byte 0 is the command, byte 1 the terminator, and the payload
                // starts at USB_CMD_XFER_LEN_MIN; the same array is reused to receive the reply.
                var xmitbuffer = new byte[XConstant.USB_CMD_XFER_LEN];
                var xmitbuffer_length = XConstant.USB_CMD_XFER_LEN;
                xmitbuffer[0] = XCommand.CMD_GET_SENSOR_ID;
                xmitbuffer[1] = XConstant.CMD_TERMINATOR_SEQ;

                for (var ix = 0; ix < XConstant.COMMAND_BUFFER_BYTES_LEN; ix++)
                {
                    xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN] = dataBuffer[ix];
                }

                CmdInEndPoint.TimeOut = XConstant.ENDPOINT_TIMEOUT;
                // A failed transfer aborts and resets that endpoint so the next exchange starts
                // clean, and the method returns without reading further.
                if (!CmdOutEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                {
                    CmdOutEndPoint.Abort();
                    CmdOutEndPoint.Reset();
                    return DeviceError.SendingSensorIdRequest;
                }

                if (!CmdInEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                {
                    CmdInEndPoint.Abort();
                    CmdInEndPoint.Reset();
                    return DeviceError.ReceivingSensorIdReply;
                }

                // The reply must echo the command in byte 0 and carry 0 in byte 1; anything else
                // counts as a device-side failure and the payload is not copied.
                if ((xmitbuffer[0] != XCommand.CMD_GET_SENSOR_ID) || (xmitbuffer[1] != 0x00))
                    return DeviceError.ExecutingSensorIdRequest;

                for (var ix = 0; ix < XConstant.COMMAND_BUFFER_BYTES_LEN; ix++)
                {
                    dataBuffer[ix] = xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN];
                }

                return DeviceError.Success;
            }
        }

        #endregion

        #endregion

        #region EnabledSensorGroup

        /// <summary>
        /// Scans only the first InstalledSensors entries and sets a group flag when at least one
        /// enabled sensor has a type in that group. Example: sensors 0 and 1 enabled with types
        /// EMG_SENSOR and INERTIAL_SENSOR give true, true, false. Types outside the listed cases
        /// set nothing.
        /// </summary>
        public void GetEnabledSensorGroup(out bool emgSensorGroupEnabled, out bool imuSensorGroupEnabled, out bool emgImuSensorGroupEnabled)
        {
            emgSensorGroupEnabled = false;
            imuSensorGroupEnabled = false;
            emgImuSensorGroupEnabled = false;

            var enableSensors = new bool[XConstant.MAX_DEVICE_SENSORS_NUM];
            // The helper fills arrays sized to the device maximum, and only indexes below
            // InstalledSensors are read.
            _sensor.GetEnabledSensors(enableSensors);

            var sensorMode = new SensorMode[XConstant.MAX_DEVICE_SENSORS_NUM];
            _sensor.GetSensorType(sensorMode);

            // InstalledSensors is read again on every loop test through its gated getter, so the
            // loop can throw when the state forbids that read.
            for (var i = 0; i < InstalledSensors; i++)
            {
                if (enableSensors[i])
                {
                    switch (sensorMode[i])
                    {
                            case SensorMode.EMG_SENSOR:
                            case SensorMode.ANALOG_GP_SENSOR:
                            case SensorMode.EMG_ACC_SENSOR:
                            case SensorMode.FSW_SENSOR:

                                emgSensorGroupEnabled = true;
                                break;

                            case SensorMode.INERTIAL_SENSOR:
                                imuSensorGroupEnabled = true;
                                break;

                            case SensorMode.EMG_INERTIAL_SENSOR:
                                emgImuSensorGroupEnabled = true;
                                break;
                    }
                }
            }
        }

        #endregion

        #region UsedSensorGroup

        /// <summary>
        /// Like GetEnabledSensorGroup, but counts each sensor's configured type whether the sensor
        /// is enabled or not.
        /// </summary>
        public void GetUsedSensorGroup(out bool emgSensorGroupUsed, out bool imuSensorGroupUsed, out bool emgImuSensorGroupUsed)
        {
            emgSensorGroupUsed = false;
            imuSensorGroupUsed = false;
            emgImuSensorGroupUsed = false;

            var sensorMode = new SensorMode[XConstant.MAX_DEVICE_SENSORS_NUM];
            _sensor.GetSensorType(sensorMode);

            for (var i = 0; i < InstalledSensors; i++)
            {
                switch (sensorMode[i])
                {
                        case SensorMode.EMG_SENSOR:
                        case SensorMode.ANALOG_GP_SENSOR:
                        case SensorMode.EMG_ACC_SENSOR:
                        case SensorMode.FSW_SENSOR:

                            emgSensorGroupUsed = true;
                            break;

                        case SensorMode.INERTIAL_SENSOR:
                            imuSensorGroupUsed = true;
                            break;

                        case SensorMode.EMG_INERTIAL_SENSOR:
                            emgImuSensorGroupUsed = true;
                            break;
                }
            }
        }

        #endregion

        #region SetSyncSignal

        /// <summary>
        /// Sends the sync-out enable command with no payload and passes its result on.
        /// </summary>
        private DeviceError SetSyncSignal()
        {
            DeviceError res;
            byte[] dataBuffer = null;
            if ((res = SendCommand(XCommand.CMD_INT_SYNC_OUT_EN, ref dataBuffer)) != DeviceError.Success)
                return res;

            return DeviceError.Success;
        }

        #endregion

        #region SetInstalledSensors

        /// <summary>
        /// Maps the device type byte to sensor counts. Only DEVICE_TYPE_SYVAVIK_18CH is known,
        /// giving 18 sensors and no foot-switch sensors; any other type leaves both counts 0 and
        /// returns WrongDeviceTypeFromDevice.
        /// </summary>
        private DeviceError SetInstalledSensors()
        {
            _installedSensors = 0;
            _installedFootSwSensors = 0;

            switch (_deviceInfo.Type)
            {
                case XConstant.DEVICE_TYPE_SYVAVIK_18CH:
                    _installedSensors = 18;
                    _installedFootSwSensors = 0;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// Called by the constructor and by Remove.
        /// </summary>
        private void ResetInstalledSensors()
        {
            _installedSensors = 0;
            _installedFootSwSensors = 0;
        }

        #endregion

        #region SetDeviceType

        /// <summary>
        /// Starts from Undefined, so an unknown type byte leaves the type undefined when the error
        /// is returned.
        /// </summary>
        private DeviceError SetDeviceType()
        {
            Type = DeviceType.Undefined;
            switch (_deviceInfo.Type)
            {
                case XConstant.DEVICE_TYPE_SYVAVIK_18CH:
                    Type = DeviceType.SyvaVik;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }
            return DeviceError.Success;
        }

        private void ResetDeviceType()
        {
            Type = DeviceType.Undefined; 
        }

        #endregion

        #region SetDeviceRfChannel

        /// <summary>
        /// Maps the RF-channel byte from the device info to the enum; a byte matching none of the
        /// masks leaves RFChannel_0 in the cache and returns WrongDeviceRFChannelFromDevice.
        /// </summary>
        private DeviceError SetDeviceRfChannel()
        {
            _rfChannel = RFChannel.RFChannel_0;
            switch (_deviceInfo.RfChannel)
            {
                case XConstant.BIT_MASK_RF_CHAN_0:
                    _rfChannel = RFChannel.RFChannel_0;
                    break;
                case XConstant.BIT_MASK_RF_CHAN_2:
                    _rfChannel = RFChannel.RFChannel_2;
                    break;
                case XConstant.BIT_MASK_RF_CHAN_8:
                    _rfChannel = RFChannel.RFChannel_8;
                    break;
                case XConstant.BIT_MASK_RF_CHAN_9:
                    _rfChannel = RFChannel.RFChannel_9;
                    break;
                default:
                    return DeviceError.WrongDeviceRFChannelFromDevice;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Goes through the private RfChannel setter, which only writes the cache.
        /// </summary>
        private void ResetDeviceRfChannel()
        {
            RfChannel = RFChannel.RFChannel_0;
        }

        #endregion

        #region [Read] Sensors Memory Status
        /// <summary>
        /// Fetches one of the three memory-status tables into its cached buffer. The selector picks
        /// which buffer is sent as the request payload and then overwritten by the reply, so the
        /// payload is that buffer's previous content. A selector outside the three cases sends
        /// nothing and returns normally.
        /// </summary>
        public void GetSensorsMemoryStatus_Read(XStrobeCommandData strobeCommandData)
        {
            if (IsActionAllowed(DeviceAction.GetSensorMemoryStatus))
            {
                DeviceError res;
                switch (strobeCommandData)
                {
                    case XStrobeCommandData.TrialId:
                        if ((res = GetSensorMemoryStatus(ref _sensorMemoryTrialId)) != DeviceError.Success)
                            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, res);
                        break;
                    case XStrobeCommandData.TrialLen:
                        if ((res = GetSensorMemoryStatus(ref _sensorMemoryTrialLen)) != DeviceError.Success)
                            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, res);
                        break;
                    case XStrobeCommandData.TrialProtocol:
                        if ((res = GetSensorMemoryStatus(ref _sensorMemoryTrialProtocol)) != DeviceError.Success)
                            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, res);
                        break;
                }
                return;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, DeviceError.WrongDeviceState);

        }
        /// <summary>
        /// Decodes the three cached memory-status buffers into sensorMemoryStatus, replacing its
        /// trial list. Each of the SENSOR_MEMORY_STATUS_BLOCKS sensor blocks holds
        /// SENSOR_MEMORY_STATUS_SLOTS two-byte slots, read at the same offset in all three buffers.
        /// The slot at SENSOR_MEMORY_STATUS_USAGE_SLOT holds per-sensor usage, model and battery
        /// instead of a trial. The list is sorted by trial id at the end.
        /// </summary>
        public void GetSensorsMemoryStatus(ref IXSensorMemoryStatus sensorMemoryStatus)
        {
            var dataOffset = 0;

            sensorMemoryStatus.SensorMemoryTrials.Clear();

            var total_found_trials = 0;
            for (var sensorId = 0; sensorId < XConstant.SENSOR_MEMORY_STATUS_BLOCKS; sensorId++)
            {
                for (var trialNum = 0; trialNum < XConstant.SENSOR_MEMORY_STATUS_SLOTS; trialNum++)
                {
                    // Id and length are little-endian pairs, and the protocol is the slot's second
                    // byte. Example: id bytes 0x05, 0x00 and length bytes 0x2C, 0x01 give trial 5
                    // with length 300.
                    var id = _sensorMemoryTrialId[dataOffset] + (256*_sensorMemoryTrialId[dataOffset + 1]);
                    var len = _sensorMemoryTrialLen[dataOffset] + (256*_sensorMemoryTrialLen[dataOffset + 1]);
                    var protocol = _sensorMemoryTrialProtocol[dataOffset + 1];
                    if (trialNum != XConstant.SENSOR_MEMORY_STATUS_USAGE_SLOT)
                    {
                        // Ids 0 and 0xFFFF are skipped. Once
                        // SENSOR_MEMORY_MAX_TRIALS_EXTENDED_NUMBER trials have been found, later
                        // slots are ignored entirely, including slots of trials already listed.
                        if ((id != 0xFFFF) && (id != 0x0000) && (total_found_trials < XConstant.SENSOR_MEMORY_MAX_TRIALS_EXTENDED_NUMBER))
                        {
                            int trialNumber;
                            // A trial recorded by several sensors becomes one entry: the longest
                            // duration wins, and each sensor holding it is marked used with its
                            // own protocol. Example: trial 5 with length 300 on sensor 0 and 320
                            // on sensor 2 ends with duration 320 and sensors 0 and 2 marked.
                            if (IsTrialIdAlreadyPresent(sensorMemoryStatus, id, out trialNumber))
                            {
                                if (sensorMemoryStatus.SensorMemoryTrials[trialNumber].Duration_sec < len)
                                    sensorMemoryStatus.SensorMemoryTrials[trialNumber].Duration_sec = len;
                                sensorMemoryStatus.SensorMemoryTrials[trialNumber].UsedSensors[sensorId] = true;
                                sensorMemoryStatus.SensorMemoryTrials[trialNumber].Protocol[sensorId] = (MemoryTrialProtocolsHelper.FromByteToTrialProtocol(protocol));
                            }
                            else
                            {
                                // Only new trials count toward the limit checked above.
                                IXSensorMemoryTrial newTrial = new XSensorMemoryTrial {Id = id, Duration_sec = len};
                                 newTrial.Protocol[sensorId] = (MemoryTrialProtocolsHelper.FromByteToTrialProtocol(protocol));
                                newTrial.UsedSensors[sensorId] = true;
                                sensorMemoryStatus.SensorMemoryTrials.Add(newTrial);
                                total_found_trials++;
                            }
                        }
                    }
                    else
                    {
                        // Usage slot: the id buffer's first byte is the memory usage in percent,
                        // with values above 100 stored as 0. The protocol buffer's first byte is
                        // the sensor model, and the low four bits of the length buffer's first
                        // byte are the battery level, for example 0x37 gives 7.
                        sensorMemoryStatus.SensorMemoryUsageInPercent[sensorId] = _sensorMemoryTrialId[dataOffset];
                        if (sensorMemoryStatus.SensorMemoryUsageInPercent[sensorId] < 0)
                            sensorMemoryStatus.SensorMemoryUsageInPercent[sensorId] = 0;
                        if (sensorMemoryStatus.SensorMemoryUsageInPercent[sensorId] > 100)
                            sensorMemoryStatus.SensorMemoryUsageInPercent[sensorId] = 0;

                        var sensorId_temp = _sensorMemoryTrialProtocol[dataOffset];
                        sensorMemoryStatus.SensorIds[sensorId] = SensorModelHelper.FromByteToSensorModel(sensorId_temp);
                        sensorMemoryStatus.SensorBatteryLevel[sensorId] = _sensorMemoryTrialLen[dataOffset]&0x0F;
                    }
                    // Each slot is two bytes and offsets run continuously across blocks, so block
                    // b, slot s starts at (b * SENSOR_MEMORY_STATUS_SLOTS + s) * 2.
                    dataOffset += 2;
                }
            }
            sensorMemoryStatus.OrderByTrialId();
        }

        #endregion

        #region [Read] Sensors Info
        /// <summary>
        /// Fetches the sensor-info table into _sensorInfo, gated by the same GetSensorMemoryStatus
        /// action as the memory-status reads.
        /// </summary>
        public void GetSensorsInfo_Read()
        {
            if (IsActionAllowed(DeviceAction.GetSensorMemoryStatus))
            {
                DeviceError res;
                if ((res = GetSensorInfo(ref _sensorInfo)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo, res);

                return;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo, DeviceError.WrongDeviceState);
        }

        /// <summary>
        /// Replaces the caller's array with one new entry per sensor block, decoded from the cached
        /// info buffer, so GetSensorsInfo_Read must run first to get current data.
        /// </summary>
        public void GetSensorsInfo(ref ISensorInfoData[] sensorInfoData)
        {
            sensorInfoData = new ISensorInfoData[XConstant.SENSOR_MEMORY_STATUS_BLOCKS];
            for (var sensorId = 0; sensorId < XConstant.SENSOR_MEMORY_STATUS_BLOCKS; sensorId++)
            {
                sensorInfoData[sensorId] = new SensorInfoData();
                // Blocks use the same stride as the memory-status layout:
                // SENSOR_MEMORY_STATUS_SLOTS two-byte slots per sensor.
                var dataOffset = (sensorId)*(XConstant.SENSOR_MEMORY_STATUS_SLOTS)*2;
                // The byte at offset 67 of a block is compared with
                // DATA_SENSOR_INFO_STATUS_AVAILABLE. If it does not match, all versions are 0.0.0
                // and InfoAvailable is false.
                if (_sensorInfo[dataOffset + 67] == XConstant.DATA_SENSOR_INFO_STATUS_AVAILABLE)
                {
                    // Each version part sits on an even offset, so only the first byte of each
                    // two-byte slot is used: firmware A at offsets 0 to 4, firmware B at 6 to 10
                    // and hardware at 12 to 16.
                    sensorInfoData[sensorId].FirmwareAVersion = new Version(_sensorInfo[dataOffset], _sensorInfo[dataOffset + 2], _sensorInfo[dataOffset + 4]);
                    sensorInfoData[sensorId].FirmwareBVersion = new Version(_sensorInfo[dataOffset+6], _sensorInfo[dataOffset + 8], _sensorInfo[dataOffset + 10]);
                    sensorInfoData[sensorId].HardwareVersion = new Version(_sensorInfo[dataOffset+12], _sensorInfo[dataOffset + 14], _sensorInfo[dataOffset + 16]);
                    sensorInfoData[sensorId].InfoAvailable = true;
                }
                else
                {
                    sensorInfoData[sensorId].FirmwareAVersion = new Version(0, 0, 0);
                    sensorInfoData[sensorId].FirmwareBVersion = new Version(0, 0, 0);
                    sensorInfoData[sensorId].HardwareVersion = new Version(0, 0, 0);
                    sensorInfoData[sensorId].InfoAvailable = false;
                }
            }
        }

        #endregion

        #region Help methods Sensors Memory Status

        /// <summary>
        /// Linear search that returns the list index of the first trial with the given id. trialNum
        /// counts the entries passed, so it only means something when true is returned; a null
        /// status or an empty list returns false with index 0.
        /// </summary>
        private bool IsTrialIdAlreadyPresent(IXSensorMemoryStatus sensorMemoryStatus, int id, out int trialNum)
        {
            trialNum = 0;
            if ((sensorMemoryStatus != null) && (sensorMemoryStatus.SensorMemoryTrials.Count > 0))
            {
                foreach (var trial in sensorMemoryStatus.SensorMemoryTrials)
                {
                    if (trial.Id == id)
                    {
                        return true;
                    }
                    trialNum++;
                }
            }
            return false;
        }
        #endregion

        #region ChangeRFChannel

        /// <summary>
        /// Puts the channel's mask byte in the first payload byte and sends it. The cache is
        /// written before the command is sent, so it holds the requested channel even if
        /// SendCommand then fails. An enum value outside the four channels throws WrongRFChannel
        /// without sending.
        /// </summary>
        public void ChangeRFChannel(RFChannel rfChannel)
        {
            if (IsActionAllowed(DeviceAction.ChangeDeviceRFChannel))
            {
                var dataBuffer = new byte[XConstant.COMMAND_BUFFER_BYTES_LEN];
                switch (rfChannel)
                {
                    case RFChannel.RFChannel_0:
                        dataBuffer[0] = XConstant.BIT_MASK_RF_CHAN_0;
                        _rfChannel = RFChannel.RFChannel_0;
                        break;

                    case RFChannel.RFChannel_2:
                        dataBuffer[0] = XConstant.BIT_MASK_RF_CHAN_2;
                        _rfChannel = RFChannel.RFChannel_2;
                        break;

                    case RFChannel.RFChannel_8:
                        dataBuffer[0] = XConstant.BIT_MASK_RF_CHAN_8;
                        _rfChannel = RFChannel.RFChannel_8;
                        break;

                    case RFChannel.RFChannel_9:
                        dataBuffer[0] = XConstant.BIT_MASK_RF_CHAN_9;
                        _rfChannel = RFChannel.RFChannel_9;
                        break;

                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel, DeviceError.WrongRFChannel);
                }

                DeviceError res;
                if ((res = SendCommand(XCommand.CMD_CHANGE_DEVICE_RF_CHANNEL, ref dataBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel, res);

                return;
            }

            throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel, DeviceError.WrongDeviceState);
        }

        #endregion

        #region Capture Device

        /// <summary>
        /// Interface-typed accessors over the helper fields; the private setters cast, so assigning
        /// any other implementation would throw InvalidCastException.
        /// </summary>
        public IXCapture Capture
        {
            get { return _capture; }
            private set { _capture = (XCapture)value; }
        }

        #endregion

        #region AnalogOutputs Device

        public IXAnalogOutputs AnalogOutputs
        {
            get { return _analogOutputs; }
            private set { _analogOutputs = (XAnalogOutputs)value;}
        }

        #endregion

        #region Sensor Device

        public IXSensor Sensor
        {
            get { return _sensor; }
            private set { _sensor = (XSensor) value; }
        }

        #endregion

        #region Utils Device

        public IXUtils Utils
        {
            get { return _utils; }
            private set { _utils = (XUtils)value;}
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Standard dispose pattern: the managed cleanup runs, then finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path only sets IsDisposing and touches no managed objects.
        /// </summary>
        ~XDevice()
        {
            Dispose(false);
        }

        #endregion

        #endregion

        #region Internal methods

        #region Properties

        /// <summary>
        /// Endpoint references behind per-field locks; SendCommand and the other senders still take
        /// the shared endpoint locker for the whole exchange.
        /// </summary>
        internal CyUSBEndPoint DataEndPoint
        {
            get
            {
                CyUSBEndPoint res;
                lock (_dataEndPointLocker)
                {
                    res = _dataEndPoint;
                }

                return res;
            }
            set
            {
                lock (_dataEndPointLocker)
                {
                    _dataEndPoint = value;
                }
            }
        }

        internal CyUSBEndPoint CmdInEndPoint
        {
            get
            {
                CyUSBEndPoint res;
                lock (_cmdInEndPointLocker)
                {
                    res = _cmdInEndPoint;
                }

                return res;
            }
            set
            {
                lock (_cmdInEndPointLocker)
                {
                    _cmdInEndPoint = value;
                }
            }
        }

        internal CyUSBEndPoint CmdOutEndPoint
        {
            get
            {
                CyUSBEndPoint res;
                lock (_cmdOutEndPointLocker)
                {
                    res = _cmdOutEndPoint;
                }

                return res;
            }
            set
            {
                lock (_cmdOutEndPointLocker)
                {
                    _cmdOutEndPoint = value;
                }
            }
        }

        /// <summary>
        /// Created in FindAndInitialize when a device is found and set back to null by Remove, so
        /// it is null whenever no device is bound.
        /// </summary>
        internal XDataTransfer DataTransfer { get; private set; }

        internal XSensorMemoryDataTransfer SensorMemoryDataTransfer { get; private set; }

        #endregion

        #region Remove

        /// <summary>
        /// Unbinds the device and resets cached device data and helper configuration so
        /// FindAndInitialize can run again. Endpoints are cleared under the endpoint locker first,
        /// so a command already holding that lock finishes and later ones see null endpoints.
        /// </summary>
        public void Remove()
        {
            lock (_endPointAccessCodeLocher)
            {
                CmdOutEndPoint = null;
                CmdInEndPoint = null;
                DataEndPoint = null;
            }
            // Once the state is NotConnected, SendCommand and the other senders return
            // DeviceNotConnected.
            Mode = DeviceMode.Undefined;
            State = DeviceState.NotConnected;

            // The capture handlers are unsubscribed before each transfer object is disposed and
            // dropped.
            if (DataTransfer != null)
            {
                DataTransfer.DataAvailable -= ((XCapture)Capture).DataTransferDataAvailable;
                DataTransfer.Dispose();
                DataTransfer = null;
            }

            if (SensorMemoryDataTransfer != null)
            {
                SensorMemoryDataTransfer.MemoryDataAvailable -= ((XCapture)Capture).SensorMemoryDataTransferDataAvailable;
                SensorMemoryDataTransfer.Dispose();
                SensorMemoryDataTransfer = null;
            }

            // Cached info, sensor counts, type and channel go back to their constructor defaults,
            // and the helpers return to their default or cleared configuration.
            ClearDeviceInfo();
            ResetInstalledSensors();
            ResetDeviceType();
            ResetDeviceRfChannel();

            ((XCapture) Capture).SetDefaultConfiguration();
            ((XSensor) Sensor).DisableAllSensors();
            ((XAnalogOutputs) AnalogOutputs).ClearAnalogOutputs();

            // Error goes back to Success, and the functionality table is disabled until the next
            // initialization fills it again.
            ClearDeviceError();

            _deviceConditionedFunctionalities.DisableAllFunctionalities();
        }

        #endregion

        #region IsDeviceConnected

        /// <summary>
        /// Binds the first device in the list that has matching vendor and product ids, exposes the
        /// three bulk endpoints, and whose device-info reply carries deviceMode at byte 27.
        /// Endpoints and Mode are cleared first, so a failed search leaves nothing bound. The probe
        /// uses the candidate endpoints directly because SendCommand needs bound endpoints.
        /// </summary>
        private bool IsDeviceConnected(USBDeviceList usbDevice, int deviceMode, bool delayed)
        {
            lock (_endPointAccessCodeLocher)
            {
                CmdOutEndPoint = null;
                CmdInEndPoint = null;
                DataEndPoint = null;
                Mode = DeviceMode.Undefined;

                // An empty list returns false with the endpoints already cleared.
                if (usbDevice.Count == 0)
                    return false;

                foreach (CyUSBDevice device in usbDevice)
                {
                    if ((device.VendorID == XConstant.VENDOR_ID) &&
                        (device.ProductID == XConstant.PRODUCT_ID))
                    {
                        CyBulkEndPoint dataEPtr = null;
                        CyBulkEndPoint cmdInEPtr = null;
                        CyBulkEndPoint cmdOutEPtr = null;

                        var ept = device.EndPointOf(XConstant.USB_CMD_OUT_ENDPOINT);
                        // An endpoint attribute value of 2 is the USB bulk transfer type;
                        // endpoints of other types at these addresses are ignored.
                        if (ept != null && ept.Attributes == 2)
                        {
                            cmdOutEPtr = ept as CyBulkEndPoint;
                        }

                        ept = device.EndPointOf(XConstant.USB_DATA_IN_ENDPOINT);
                        if (ept != null && ept.Attributes == 2)
                        {
                            dataEPtr = ept as CyBulkEndPoint;
                        }

                        ept = device.EndPointOf(XConstant.USB_CMD_IN_ENDPOINT);
                        if (ept != null && ept.Attributes == 2)
                        {
                            cmdInEPtr = ept as CyBulkEndPoint;
                        }

                        if ((cmdOutEPtr != null) && (cmdInEPtr != null) && (dataEPtr != null))
                        {
                            // Before probing, alternate interface 0 is selected and each endpoint
                            // is aborted, reset and given a timeout of 2000 to clear any leftover
                            // transfer.
                            device.AltIntfc = 0;

                            cmdOutEPtr.Abort();
                            cmdOutEPtr.Reset();
                            cmdOutEPtr.TimeOut = 2000;

                            cmdInEPtr.Abort();
                            cmdInEPtr.Reset();
                            cmdInEPtr.TimeOut = 2000;

                            dataEPtr.Abort();
                            dataEPtr.Reset();
                            dataEPtr.TimeOut = 2000;

                            var xmitbuffer = new byte[XConstant.USB_CMD_XFER_LEN];
                            var xmitbuffer_length = XConstant.USB_CMD_XFER_LEN;
                            xmitbuffer[0] = XCommand.CMD_GET_DEVICE_INFO;
                            xmitbuffer[1] = XConstant.CMD_TERMINATOR_SEQ;

                            // A failed probe transfer resets that endpoint and the loop moves on
                            // to the next device instead of returning.
                            if (!cmdOutEPtr.XferData(ref xmitbuffer, ref xmitbuffer_length))
                            {
                                cmdOutEPtr.Abort();
                                cmdOutEPtr.Reset();
                            }
                            else
                            {
                                if (!cmdInEPtr.XferData(ref xmitbuffer, ref xmitbuffer_length))
                                {
                                    cmdInEPtr.Abort();
                                    cmdInEPtr.Reset();
                                }
                                else
                                {
                                    // Example: when asking for mode 2, a matching device is bound
                                    // only if byte 27 of its reply is 2, and Mode then becomes
                                    // MasterSlave; a device answering with another value is
                                    // skipped.
                                    if ((xmitbuffer[0] == XCommand.CMD_GET_DEVICE_INFO) && (xmitbuffer[1] == 0x00))
                                    {
                                        if (xmitbuffer[27] == deviceMode)
                                        {
                                            CmdOutEndPoint = cmdOutEPtr;
                                            CmdInEndPoint = cmdInEPtr;
                                            DataEndPoint = dataEPtr;

                                            switch (deviceMode)
                                            {
                                                case 0:
                                                    Mode = DeviceMode.Master;
                                                    break;
                                                case 2:
                                                    Mode = DeviceMode.MasterSlave;
                                                    break;
                                                case 1:
                                                    Mode = DeviceMode.Slave;
                                                    break;
                                            }

                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return false;
            }
        }

        #endregion

        #region IsDisposing

        /// <summary>
        /// Set at the start of Dispose(bool), on both the dispose and the finalizer path.
        /// </summary>
        internal bool IsDisposing
        {
            get
            {
                bool res;
                lock (_isDisposingLocker)
                {
                    res = _isDisposing;
                }

                return res;
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases the helpers and transfer objects and, while a device is still connected, aborts
        /// and resets the command endpoints. Event handlers are detached before the helpers and
        /// transfers are disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                IsDisposing = true;

                if (!disposing)
                    return;

                if (DataTransfer != null && Capture != null)
                    DataTransfer.DataAvailable -= ((XCapture)Capture).DataTransferDataAvailable;
                
                if (SensorMemoryDataTransfer != null && Capture != null)
                    SensorMemoryDataTransfer.MemoryDataAvailable -= ((XCapture)Capture).SensorMemoryDataTransferDataAvailable;

                if (Capture != null)
                    Capture.Dispose();

                if (AnalogOutputs != null)
                    AnalogOutputs.Dispose();

                if (Sensor != null)
                    Sensor.Dispose();

                if (Utils != null)
                    Utils.Dispose();

                if (DataTransfer != null)
                    DataTransfer.Dispose();

                if (SensorMemoryDataTransfer != null)
                    SensorMemoryDataTransfer.Dispose();
                
                // USB end points
                if (State != DeviceState.NotConnected)
                {
                    // The shared locker keeps this from running in the middle of a command
                    // exchange.
                    lock (_endPointAccessCodeLocher)
                    {
                        if (CmdInEndPoint != null)
                        {
                            CmdInEndPoint.Abort();
                            CmdInEndPoint.Reset();
                        }

                        if (CmdOutEndPoint != null)
                        {
                            CmdOutEndPoint.Abort();
                            CmdOutEndPoint.Reset();
                        }
                    }
                }

                _disposed = true;
            }
        }

        #endregion

        #region GetFPGAConfiguredFlag

        /// <summary>
        /// Only a first payload byte of exactly 0x01 counts as configured; if the send fails,
        /// isConfigured stays false and the error is returned.
        /// </summary>
        internal DeviceError GetFPGAConfiguredFlag(out bool isConfigured)
        {
            var dataBuffer = new byte[XConstant.COMMAND_BUFFER_BYTES_LEN];
            isConfigured = false;
            DeviceError res;
            if ((res = SendCommand(XCommand.CMD_GET_FPGA_CONFIGURED_FLAG, ref dataBuffer)) != DeviceError.Success)
                return res;

            if (dataBuffer[0] == 0x01)
                isConfigured = true;

            return DeviceError.Success;
        }

        #endregion

        #region SendCommand

        /// <summary>
        /// Central command exchange: it builds a USB_CMD_XFER_LEN frame, writes it, reads the reply
        /// into the same array and checks the echo. With a null buffer the payload is zeros and the
        /// reply payload is dropped. Otherwise the first COMMAND_BUFFER_BYTES_LEN bytes of
        /// dataBuffer are sent and then overwritten with the reply, so the buffer must be at least
        /// that long.
        /// </summary>
        internal DeviceError SendCommand(byte cmd, ref byte[] dataBuffer)
        {
            if (State == DeviceState.NotConnected)
                return DeviceError.DeviceNotConnected;

            lock (_endPointAccessCodeLocher)
            {
                if ((CmdOutEndPoint == null) || (CmdInEndPoint == null))
                    return DeviceError.DeviceNotConnected;

                byte[] xmitbuffer;

                // The reply timeout is set on every call, so the Wi-Fi enable timeout never
                // carries over to the next command.
                switch (cmd)
                {
                    case XCommand.CMD_ENABLE_DEVICE_WIFI:
                        CmdInEndPoint.TimeOut = XConstant.ENDPOINT_ENABLE_DEVICE_WIFI_TIMEOUT;
                        break;
                    default:
                        CmdInEndPoint.TimeOut = XConstant.ENDPOINT_TIMEOUT;
                        break;
                }

                xmitbuffer = new byte[XConstant.USB_CMD_XFER_LEN];

                if (dataBuffer == null)
                {
                    var xmitbuffer_length = XConstant.USB_CMD_XFER_LEN;
                    xmitbuffer[0] = cmd;
                    xmitbuffer[1] = XConstant.CMD_TERMINATOR_SEQ;
                    for (var ix = 0; ix < XConstant.COMMAND_BUFFER_BYTES_LEN; ix++)
                        xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN] = 0x00;

                    if (!CmdOutEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                    {
                        CmdOutEndPoint.Abort();
                        CmdOutEndPoint.Reset();
                        return DeviceError.SendingCommand;
                    }

                    if (!CmdInEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                    {
                        CmdInEndPoint.Abort();
                        CmdInEndPoint.Reset();
                        return DeviceError.ReceivingCommandReply;
                    }

                    // Example: sending command C succeeds only if the reply starts with C followed
                    // by 0x00; a nonzero second byte returns DeviceErrorExecutingCommand.
                    if ((xmitbuffer[0] != cmd) || (xmitbuffer[1] != 0x00))
                        return DeviceError.DeviceErrorExecutingCommand;
                }
                else
                {
                    var xmitbuffer_length = XConstant.USB_CMD_XFER_LEN;
                    xmitbuffer[0] = cmd;
                    xmitbuffer[1] = XConstant.CMD_TERMINATOR_SEQ;
                    for (var ix = 0; ix < XConstant.COMMAND_BUFFER_BYTES_LEN; ix++)
                        xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN] = dataBuffer[ix];

                    if (!CmdOutEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                    {
                        CmdOutEndPoint.Abort();
                        CmdOutEndPoint.Reset();
                        return DeviceError.SendingCommand;
                    }

                    if (!CmdInEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                    {
                        CmdInEndPoint.Abort();
                        CmdInEndPoint.Reset();
                        return DeviceError.ReceivingCommandReply;
                    }

                    if ((xmitbuffer[0] != cmd) || (xmitbuffer[1] != 0x00))
                        return DeviceError.DeviceErrorExecutingCommand;

                    for (var ix = 0; ix < XConstant.COMMAND_BUFFER_BYTES_LEN; ix++)
                        dataBuffer[ix] = xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN];
                }
                return DeviceError.Success;
            }
        }

        #endregion

        #region SendAnalogOutputsConfiguration

        /// <summary>
        /// Sends the analog-output configuration in a frame sized to the status and enable blocks
        /// plus the header, not the fixed command length. The buffer must hold
        /// DATA_ANALOG_OUTPUT_STATUS_LEN + DATA_ANALOG_OUTPUT_EN_LEN bytes and receives the reply
        /// payload in place.
        /// </summary>
        internal DeviceError SendAnalogOutputsConfiguration(ref byte[] dataBuffer)
        {
            if (State == DeviceState.NotConnected)
                return DeviceError.DeviceNotConnected;

            lock (_endPointAccessCodeLocher)
            {
                if ((CmdOutEndPoint == null) || (CmdInEndPoint == null))
                    return DeviceError.DeviceNotConnected;

                var xmitbuffer = new byte[XConstant.DATA_ANALOG_OUTPUT_STATUS_LEN+
                                          XConstant.DATA_ANALOG_OUTPUT_EN_LEN+
                                          XConstant.USB_CMD_XFER_LEN_MIN];
                var xmitbuffer_length = XConstant.DATA_ANALOG_OUTPUT_STATUS_LEN +
                                          XConstant.DATA_ANALOG_OUTPUT_EN_LEN +
                                          XConstant.USB_CMD_XFER_LEN_MIN;
                xmitbuffer[0] = XCommand.CMD_CONFIGURE_ANALOG_OUTPUTS;
                xmitbuffer[1] = XConstant.CMD_TERMINATOR_SEQ;

                for (var ix = 0; ix < XConstant.DATA_ANALOG_OUTPUT_STATUS_LEN + XConstant.DATA_ANALOG_OUTPUT_EN_LEN; ix++)
                {
                    xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN] = dataBuffer[ix];
                }

                CmdInEndPoint.TimeOut = XConstant.ENDPOINT_TIMEOUT;
                
                if (!CmdOutEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                {
                    CmdOutEndPoint.Abort();
                    CmdOutEndPoint.Reset();
                    return DeviceError.SendingAnalogOutputsConfiguration;
                }

                if (!CmdInEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                {
                    CmdInEndPoint.Abort();
                    CmdInEndPoint.Reset();
                    return DeviceError.ReceivingAnalogOutputsConfigurationReply;
                }

                if ((xmitbuffer[0] != XCommand.CMD_CONFIGURE_ANALOG_OUTPUTS) || (xmitbuffer[1] != 0x00))
                    return DeviceError.DeviceErrorSendingAnalogOutputsConfiguration;

                for (var ix = 0; ix < XConstant.DATA_ANALOG_OUTPUT_STATUS_LEN + XConstant.DATA_ANALOG_OUTPUT_EN_LEN; ix++)
                {
                    dataBuffer[ix] = xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN];
                }

                return DeviceError.Success;
            }
        }

        #endregion

        #region GetSensorMemoryStatus

        /// <summary>
        /// Same exchange with a frame sized for a memory-status table; the caller's buffer is sent
        /// as the payload and then overwritten with the reply.
        /// </summary>
        internal DeviceError GetSensorMemoryStatus(ref byte[] dataBuffer)
        {
            if (State == DeviceState.NotConnected)
                return DeviceError.DeviceNotConnected;

            lock (_endPointAccessCodeLocher)
            {
                if ((CmdOutEndPoint == null) || (CmdInEndPoint == null))
                    return DeviceError.DeviceNotConnected;

                var xmitbuffer = new byte[XConstant.COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN +
                                          XConstant.USB_CMD_XFER_LEN_MIN];
                var xmitbuffer_length = XConstant.COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN +
                                          XConstant.USB_CMD_XFER_LEN_MIN;
                xmitbuffer[0] = XCommand.CMD_GET_SENSOR_MEMORY_STATUS;
                xmitbuffer[1] = XConstant.CMD_TERMINATOR_SEQ;

                for (var ix = 0; ix < XConstant.COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN; ix++)
                {
                    xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN] = dataBuffer[ix];
                }
                CmdInEndPoint.TimeOut = XConstant.ENDPOINT_TIMEOUT;

                if (!CmdOutEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                {
                    CmdOutEndPoint.Abort();
                    CmdOutEndPoint.Reset();
                    return DeviceError.SendingSensorMemoryStatusRequest;
                }

                if (!CmdInEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                {
                    CmdInEndPoint.Abort();
                    CmdInEndPoint.Reset();
                    return DeviceError.ReceivingSensorMemoryStatusReply;
                }

                if ((xmitbuffer[0] != XCommand.CMD_GET_SENSOR_MEMORY_STATUS) || (xmitbuffer[1] != 0x00))
                    return DeviceError.ExecutingSensorMemoryStatusRequest;

                for (var ix = 0; ix < XConstant.COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN; ix++)
                {
                    dataBuffer[ix] = xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN];
                }

                return DeviceError.Success;
            }
        }
        #endregion

        #region GetSensorInfo

        /// <summary>
        /// Same exchange for the sensor-info table; failures are reported with the memory-status
        /// error codes.
        /// </summary>
        internal DeviceError GetSensorInfo(ref byte[] dataBuffer)
        {
            if (State == DeviceState.NotConnected)
                return DeviceError.DeviceNotConnected;

            lock (_endPointAccessCodeLocher)
            {
                if ((CmdOutEndPoint == null) || (CmdInEndPoint == null))
                    return DeviceError.DeviceNotConnected;

                var xmitbuffer = new byte[XConstant.COMMAND_SENSOR_INFO_BUFFER_BYTES_LEN +
                                          XConstant.USB_CMD_XFER_LEN_MIN];
                var xmitbuffer_length = XConstant.COMMAND_SENSOR_INFO_BUFFER_BYTES_LEN +
                                          XConstant.USB_CMD_XFER_LEN_MIN;
                xmitbuffer[0] = XCommand.CMD_GET_SENSOR_INFO;
                xmitbuffer[1] = XConstant.CMD_TERMINATOR_SEQ;

                for (var ix = 0; ix < XConstant.COMMAND_SENSOR_INFO_BUFFER_BYTES_LEN; ix++)
                {
                    xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN] = dataBuffer[ix];
                }
                CmdInEndPoint.TimeOut = XConstant.ENDPOINT_TIMEOUT;

                if (!CmdOutEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                {
                    CmdOutEndPoint.Abort();
                    CmdOutEndPoint.Reset();
                    return DeviceError.SendingSensorMemoryStatusRequest;
                }

                if (!CmdInEndPoint.XferData(ref xmitbuffer, ref xmitbuffer_length))
                {
                    CmdInEndPoint.Abort();
                    CmdInEndPoint.Reset();
                    return DeviceError.ReceivingSensorMemoryStatusReply;
                }

                if ((xmitbuffer[0] != XCommand.CMD_GET_SENSOR_INFO) || (xmitbuffer[1] != 0x00))
                    return DeviceError.ExecutingSensorMemoryStatusRequest;

                for (var ix = 0; ix < XConstant.COMMAND_SENSOR_INFO_BUFFER_BYTES_LEN; ix++)
                {
                    dataBuffer[ix] = xmitbuffer[ix + XConstant.USB_CMD_XFER_LEN_MIN];
                }

                return DeviceError.Success;
            }
        }
        #endregion

        #region Remove Error

        /// <summary>
        /// Called by Remove to return Error to Success.
        /// </summary>
        internal void ClearDeviceError()
        {
            Error = DeviceError.Success;
        }

        #endregion

        #region IsActionAllowed

        /// <summary>
        /// Takes one snapshot of State and checks it against XDeviceActionAllowed, so the answer
        /// can be out of date if another thread changes the state right after.
        /// </summary>
        internal bool IsActionAllowed(DeviceAction action)
        {
            var state = State;

            return XDeviceActionAllowed.isActionAllowedInCurrentState(state, action);
        }

        #endregion

        #endregion

        #region Private methods

        #region Device test

        /// <summary>
        /// Fills the first COMMUNICATION_TEST_BYTES_NUM payload bytes with 0, 1, 2 and so on, and
        /// expects them echoed back. Example: with 4 test bytes the payload is 00 01 02 03, and a
        /// reply of 00 01 07 03 returns ReadingBackCommunicationTestData.
        /// </summary>
        private DeviceError DeviceCommunicationTest()
        {
            var dataBuffer = new byte[XConstant.COMMAND_BUFFER_BYTES_LEN];
            for (var ix = 0; ix < XConstant.COMMUNICATION_TEST_BYTES_NUM; ix++)
                dataBuffer[ix] = (byte)ix;

            DeviceError res;
            if ((res = SendCommand(XCommand.CMD_COMMUNICATION_TEST, ref dataBuffer)) != DeviceError.Success)
                return res;

            for (var ix = 0; ix < XConstant.COMMUNICATION_TEST_BYTES_NUM; ix++)
            {
                if (dataBuffer[ix] != ix)
                    return DeviceError.ReadingBackCommunicationTestData;
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// No-payload commands whose SendCommand result is returned unchanged.
        /// </summary>
        private DeviceError ResetFIFO()
        {
            byte[] dataBuffer = null;

            var res = SendCommand(XCommand.CMD_EXT_FIFO_RESET_EN, ref dataBuffer);

            return res;
        }

        private DeviceError ResetInternalTrigger()
        {
            byte[] dataBuffer = null;

            var res = SendCommand(XCommand.CMD_INT_TRIGGER_OFF, ref dataBuffer);

            return res;
        }

        #endregion

        #region SaveCurrentConfiguration

        /// <summary>
        /// Sends a zeroed payload with the save-configuration command; failures throw with the code
        /// SendCommand returned.
        /// </summary>
        public void SaveCurrentConfiguration()
        {
            if (IsActionAllowed(DeviceAction.SaveConfigurationOnDevice))
            {
                var dataBuffer = new byte[XConstant.COMMAND_BUFFER_BYTES_LEN];

                DeviceError res;
                if ((res = SendCommand(XCommand.CMD_SAVE_CURRENT_CONFIGURATION, ref dataBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveConfigurationOnXDevice, res);

                return;
            }

            throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveConfigurationOnXDevice, DeviceError.WrongDeviceState);
        }

        #endregion

        #region Read DAQ Device Information

        /// <summary>
        /// Resets every field to defaults first, so after a failure the caller holds zeros and 0xFF
        /// for mode and type; on success the board info is copied over field by field.
        /// </summary>
        internal DeviceError ReadDeviceInfo(IXDeviceInfo deviceInfo)
        {
            deviceInfo.FwVersionMajor = 0;
            deviceInfo.FwVersionMiddle = 0;
            deviceInfo.FwVersionMinor = 0;

            deviceInfo.HwVersionMajor = 0;
            deviceInfo.HwVersionMiddle = 0;
            deviceInfo.HwVersionMinor = 0;

            deviceInfo.Mode = 0xFF;
            deviceInfo.Type = 0xFF;
            deviceInfo.RfChannel = 0;
            deviceInfo.AnalogOutputs = 0;
            deviceInfo.FixedMemoryId = 0;
            deviceInfo.RemoteRecordingFlagAvailable = 0;
            deviceInfo.RemoteRecordingInProgress = 0;

            var dbi = new XDeviceBoardEEpromInfo();
            var res = ReadDeviceBoardEEPROMInfo(dbi);
            if (res != DeviceError.Success)
                return res;

            deviceInfo.FwVersionMajor = dbi.FwVersionMajor;
            deviceInfo.FwVersionMiddle = dbi.FwVersionMiddle;
            deviceInfo.FwVersionMinor = dbi.FwVersionMinor;

            deviceInfo.HwVersionMajor = dbi.HwVersionMajor;
            deviceInfo.HwVersionMiddle = dbi.HwVersionMiddle;
            deviceInfo.HwVersionMinor = dbi.HwVersionMinor;

            deviceInfo.Type = dbi.Type;
            deviceInfo.Mode = dbi.Mode;
            deviceInfo.RfChannel = dbi.RfChannel;
            deviceInfo.AnalogOutputs = dbi.AnalogOutputs;
            deviceInfo.FixedMemoryId = dbi.FixedMemoryId;
            deviceInfo.RemoteRecordingFlagAvailable = dbi.RemoteRecordingFlagAvailable;
            deviceInfo.RemoteRecordingInProgress = dbi.RemoteRecordingInProgress;

            return DeviceError.Success;
        }

        /// <summary>
        /// Decodes the device-info reply at fixed indexes. The availability and analog-output flags
        /// are normalized to 0 or 1. RemoteRecordingInProgress is 1 only when the availability byte
        /// is nonzero and the in-progress bit is set in the capabilities byte. On failure every
        /// field gets the same defaults as ClearDeviceInfo.
        /// </summary>
        internal DeviceError ReadDeviceBoardEEPROMInfo(IXDeviceBoardEEpromInfo eepromInfo)
        {
            var dataBuffer = new byte[XConstant.COMMAND_BUFFER_BYTES_LEN];

            var res = SendCommand(XCommand.CMD_GET_DEVICE_INFO, ref dataBuffer);
            if (res != DeviceError.Success)
            {
                eepromInfo.HwVersionMajor = 0;
                eepromInfo.HwVersionMiddle = 0;
                eepromInfo.HwVersionMinor = 0;
                eepromInfo.FwVersionMajor = 0;
                eepromInfo.FwVersionMiddle = 0;
                eepromInfo.FwVersionMinor = 0;
                eepromInfo.Mode = 0xFF;
                eepromInfo.Type = 0xFF;
                eepromInfo.RfChannel = 0;
                eepromInfo.AnalogOutputs = 0;
                eepromInfo.FixedMemoryId = 0;
                eepromInfo.RemoteRecordingFlagAvailable = 0;
                eepromInfo.RemoteRecordingInProgress = 0;
                return res;
            }

            eepromInfo.RfChannel = dataBuffer[XConstant.EEPROM_RFCHANNEL_INDEX];
            if (dataBuffer[XConstant.EEPROM_REMOTE_RECORDING_FLAG_AVAILABLE_INDEX] != 0)
                eepromInfo.RemoteRecordingFlagAvailable = 1;
            else
                eepromInfo.RemoteRecordingFlagAvailable = 0;
            eepromInfo.HwVersionMajor = dataBuffer[XConstant.EEPROM_HW_VER_MAJOR_INDEX];
            eepromInfo.HwVersionMiddle = dataBuffer[XConstant.EEPROM_HW_VER_MIDDLE_INDEX];
            eepromInfo.HwVersionMinor = dataBuffer[XConstant.EEPROM_HW_VER_MINOR_INDEX];
            eepromInfo.FwVersionMajor = dataBuffer[XConstant.EEPROM_FW_VER_MAJOR_INDEX];
            eepromInfo.FwVersionMiddle = dataBuffer[XConstant.EEPROM_FW_VER_MIDDLE_INDEX];
            eepromInfo.FwVersionMinor = dataBuffer[XConstant.EEPROM_FW_VER_MINOR_INDEX];
            eepromInfo.Mode = dataBuffer[XConstant.EEPROM_MODE_INDEX];
            eepromInfo.Type = dataBuffer[XConstant.EEPROM_TYPE_INDEX];
            // Example: a capabilities byte with only the analog-output bit set gives AnalogOutputs
            // 1 and RemoteRecordingInProgress 0.
            if ((dataBuffer[XConstant.EEPROM_CAPABILITIES_INDEX] & XConstant.EEPROM_ANALOGOUTPUTS_INMASK) != 0)
                eepromInfo.AnalogOutputs = 1;
            else
                eepromInfo.AnalogOutputs = 0;
            if ((dataBuffer[XConstant.EEPROM_REMOTE_RECORDING_FLAG_AVAILABLE_INDEX] != 0) &&
                (dataBuffer[XConstant.EEPROM_CAPABILITIES_INDEX] & XConstant.EEPROM_REMOTE_RECORDING_IN_PROGRESS_MASK) != 0)
            eepromInfo.RemoteRecordingInProgress = 1;
            else
                eepromInfo.RemoteRecordingInProgress = 0;
            eepromInfo.FixedMemoryId = dataBuffer[XConstant.EEPROM_FIXED_MEMORY_ID_INDEX];

            return DeviceError.Success;
        }

        /// <summary>
        /// Encodes the info in the same layout and sends it with the set-device-info command. The
        /// capabilities byte starts at 0 in the new buffer and only gets bits ORed in, so a zero
        /// flag leaves its bit clear.
        /// </summary>
        internal DeviceError WriteDeviceBoardEEPROMInfo(IXDeviceBoardEEpromInfo eepromInfo)
        {
            var dataBuffer = new byte[XConstant.COMMAND_BUFFER_BYTES_LEN];

            dataBuffer[XConstant.EEPROM_RFCHANNEL_INDEX] = eepromInfo.RfChannel;
            dataBuffer[XConstant.EEPROM_REMOTE_RECORDING_FLAG_AVAILABLE_INDEX] = eepromInfo.RemoteRecordingFlagAvailable;
            dataBuffer[XConstant.EEPROM_HW_VER_MAJOR_INDEX] = eepromInfo.HwVersionMajor;
            dataBuffer[XConstant.EEPROM_HW_VER_MIDDLE_INDEX] = eepromInfo.HwVersionMiddle;
            dataBuffer[XConstant.EEPROM_HW_VER_MINOR_INDEX] = eepromInfo.HwVersionMinor;
            dataBuffer[XConstant.EEPROM_FW_VER_MAJOR_INDEX] = eepromInfo.FwVersionMajor;
            dataBuffer[XConstant.EEPROM_FW_VER_MIDDLE_INDEX] = eepromInfo.FwVersionMiddle;
            dataBuffer[XConstant.EEPROM_FW_VER_MINOR_INDEX] = eepromInfo.FwVersionMinor;
            dataBuffer[XConstant.EEPROM_MODE_INDEX] = eepromInfo.Mode;
            dataBuffer[XConstant.EEPROM_TYPE_INDEX] = eepromInfo.Type;
            if (eepromInfo.AnalogOutputs != 0)
                dataBuffer[XConstant.EEPROM_CAPABILITIES_INDEX] = (byte)((dataBuffer[XConstant.EEPROM_CAPABILITIES_INDEX])|(XConstant.EEPROM_ANALOGOUTPUTS_INMASK));
            // Save Info only if the RemoteRecording functionality is available
            if ((eepromInfo.RemoteRecordingInProgress != 0) && (eepromInfo.RemoteRecordingFlagAvailable != 0))
                dataBuffer[XConstant.EEPROM_CAPABILITIES_INDEX] = (byte)((dataBuffer[XConstant.EEPROM_CAPABILITIES_INDEX]) | (XConstant.EEPROM_REMOTE_RECORDING_IN_PROGRESS_MASK));
            dataBuffer[XConstant.EEPROM_FIXED_MEMORY_ID_INDEX] = eepromInfo.FixedMemoryId;

            DeviceError res;
            if ((res = SendCommand(XCommand.CMD_SET_DEVICE_INFO, ref dataBuffer)) != DeviceError.Success)
                return res;

            return DeviceError.Success;
        }

        /// <summary>
        /// Sets the same defaults as the reset in ReadDeviceInfo; called by the constructor and by
        /// Remove.
        /// </summary>
        private void ClearDeviceInfo()
        {
            _deviceInfo.RfChannel = 0;
            _deviceInfo.HwVersionMajor = 0;
            _deviceInfo.HwVersionMiddle = 0;
            _deviceInfo.HwVersionMinor = 0;
            _deviceInfo.FwVersionMajor = 0;
            _deviceInfo.FwVersionMiddle = 0;
            _deviceInfo.FwVersionMinor = 0;
            _deviceInfo.Mode = 0xFF;
            _deviceInfo.Type = 0xFF;
            _deviceInfo.RfChannel = 0;
            _deviceInfo.AnalogOutputs = 0;
            _deviceInfo.FixedMemoryId = 0;
            _deviceInfo.RemoteRecordingFlagAvailable = 0;
            _deviceInfo.RemoteRecordingInProgress = 0;
        }

        #endregion

        #endregion
    }
}
