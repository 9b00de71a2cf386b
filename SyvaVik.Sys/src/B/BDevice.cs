namespace SyvaVik.Sys.B
{
    #region usings

    using System;
    using System.Threading;
    using WelvoRo.DaqSys.EventArgs;
    using SyvaVik.Common.Definitions;
    using SyvaVik.Common.Exceptions;
    using SyvaVik.Common.Interfaces;
    using SyvaVik.Sys.B.Definitions;
    using SyvaVik.Sys.B.Interfaces;
    using IWelvoRo = WelvoRo.DaqSys.IWelvoRoDaq;
    using IPicoSensor = WelvoRo.DaqSys.ISensor;
    using WelvoRoDaq = WelvoRo.DaqSys.WelvoRoDaq;
    #endregion

    /// <summary>
    /// Wraps one WelvoRoDaq driver. It maps the driver's state events onto State and
    /// ConnectionStateChanged, and gates public members through BDeviceActionAllowed, throwing
    /// DaqDeviceException with ActionProhibitedInCurrentState when the current state forbids an
    /// action.
    /// </summary>
    public class BDevice : IBDevice
    {
        #region consts

        #endregion

        #region events

        public event EventHandler<ConnectionStateChangedEventArgs>
            ConnectionStateChanged;

        public event EventHandler<CommandProgressEventArgs>
            CommandProgressChanged;

        #endregion

        #region constructor

        public BDevice()
        {
            _disposed = false;
            IsDisposing = false;

            State = DeviceState.NotConnected;
            Error = DeviceError.Success;

            _deviceInfo = new BDeviceInfo();
            _deviceConditionedFunctionalities =
                new DeviceConditionedFunctionalities();
            _connectedSensors = new bool[MaxSensors];

            for (var i = 0; i < MaxSensors; i++)
                _connectedSensors[i] = false;

            // Starts with cleared info, zero sensors, Invalid type and Unavailable channel, the
            // same values Remove restores.
            ClearDeviceInfo();
            ResetInstalledSensors();
            ResetDeviceType();
            ResetDeviceRfChannel();
            _iWelvoRoDaq = new WelvoRoDaq();
            _iPicoSensors = new IPicoSensor[_iWelvoRoDaq.InstalledSensors];
            _iPicoSensors = _iWelvoRoDaq.Sensors;
            //
            // Set Default Configuration for Capture
            //
            Capture = new BCapture(this);
            Sensor = new BSensor(this);

            // Subscribed last, after Capture and Sensor exist. From here on driver state events
            // update State.
            _iWelvoRoDaq.StateChanged += WelvoRoStateChanged;

            return;
        }

        public bool[] FindAndInitialize(out bool device1Enabled,
                                        bool searchWelvoRoDevices,
                                        int systemId)
        {
            device1Enabled = false;
            double progress;

            // Flags are cleared before the state gate, so even a call that then throws leaves the
            // shared array all false.
            for (var i = 0; i < MaxSensors; i++)
                _connectedSensors[i] = false;

            if (IsActionAllowed(DeviceAction.SearchAndConnectSensors))
            {
                //
                // Se encontrará sensores asociados al Daq
                //
                if (searchWelvoRoDevices)
                {
                    // A failing search is swallowed. The wait loops still run and report progress,
                    // and the result reflects whatever state the sensors are then in.
                    try
                    {
                        _iWelvoRoDaq.SearchSensor(systemId);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    // Progress starts at 1 once the search call returns or fails.
                    progress = 1;

                    // se manda el valor de progreso
                    CommandProgressChanged?.Invoke(this, new CommandProgressEventArgs
                    {
                        ProgressInPercent = (int)progress
                    });

                    //
                    // Wait the establishment or refuse connection for set profile commands sended
                    // before Daq Device has the sensors state change to set profile commands completed asynchronous events
                    //
                    var i = 0;
                    int FreeSensors;
                    var gettingSensors = 0;

                    //We have to be consider diferent kind of sensors and wait until all of them were tried to be connected.
                    for (var j = 0; j < _iWelvoRoDaq.InstalledSensors; j++)
                    {
                        //count the sensors already getting data to discard them
                        if (_iPicoSensors[j].SensorState ==
                            WelvoRo.DaqSys.Definitions.SensorState.Connected)
                        {
                            gettingSensors++;
                        }
                    }

                    // First wait is at most 50 polls of 500 ms, about 25 s. Progress grows by 1
                    // per poll from 1 and reaches 51 on a full timeout. An early finish forces it
                    // to 50.
                    while (i < 50)
                    {
                        Thread.Sleep(500);
                        i++;
                        progress += 1;

                        FreeSensors = 0;

                        for (var j = 0; j < _iWelvoRoDaq.InstalledSensors; j++)
                        {
                            if (_iWelvoRoDaq.Sensors[j].SensorState ==
                                WelvoRo.DaqSys.Definitions.SensorState.Enumerated)
                            {
                                FreeSensors++;
                            }
                        }


                        // Sensors already Getting before the wait are left out of the target.
                        // Example: with 4 installed and 1 Getting, the wait ends once 3 are Free.
                        // gettingSensors is counted once, before this loop, and is not refreshed.
                        if (FreeSensors == (_iWelvoRoDaq.InstalledSensors - gettingSensors))
                        {
                            // Setting i to 50 ends the loop after this poll's progress report,
                            // which then shows 50.
                            i = 50;
                            progress = 50;
                        }

                        CommandProgressChanged?.Invoke(this,
                            new CommandProgressEventArgs { ProgressInPercent = (int)progress });
                    }
                    //
                    // More than 5 seconds is waiting for sensor state changes and more 
                    // than 2 seconds for all work done events establishments will be preferred  
                    //
                    if (_iWelvoRoDaq.State ==
                        WelvoRo.DaqSys.Definitions.DeviceState.SearchingDevices)
                    {
                        // Stopped here only when the driver still reports SearchingForSensors
                        // after the first wait, whether that wait ended early or timed out.
                        _iWelvoRoDaq.StopSearchingForSensors();
                    }
                    //
                    // Verify is there at less one sensor of 4 sensors free and if is poissible
                    // available invocation for set connect sensor  set profile commands
                    //
                    FreeSensors = 0;

                    // Free sensors are recounted after the stop, and this count decides both the
                    // connect command and whether the second wait runs.
                    for (var j = 0; j < _iWelvoRoDaq.InstalledSensors; j++)
                    {
                        if (_iWelvoRoDaq.Sensors[j].SensorState ==
                            WelvoRo.DaqSys.Definitions.SensorState.Enumerated)
                        {
                            FreeSensors++;
                        }
                    }

                    try
                    {
                        // ConnectSensor is issued only if the driver is WaitingSensorAnswer or
                        // WorkingOnCapturing after the search stop and at least one sensor is
                        // Free. Any exception from it is swallowed and the wait below still runs.
                        if ((_iWelvoRoDaq.State ==
                             WelvoRo.DaqSys.Definitions.DeviceState.DeviceAvailable ||
                             _iWelvoRoDaq.State ==
                             WelvoRo.DaqSys.Definitions.DeviceState.Idle) &&
                            FreeSensors
                            > 0) // there are sensors to activate
                        {
                            _iWelvoRoDaq.ConnectSensor(0);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    //
                    // More than 5 seconds is rest for to verify a set connect sensor command 
                    // sended has been accepted for the Daq Device till 5 seconds before
                    //
                    i = 0;
                    var attemptingsensors = 0;
                    var connectedsensores = 0;

                    // Second wait is skipped entirely when no sensor was Free. Otherwise it runs
                    // up to another 50 polls of 500 ms, and reaching WorkingOnCapturing ends it at
                    // 99. On a full timeout progress keeps counting from the first wait, e.g. 50
                    // becomes 100, until the final report sets 99.
                    while (i < 50 &&
                           FreeSensors > 0) //there are sensors to activate so we wait
                    {
                        i++;
                        Thread.Sleep(500);
                        progress += 1;

                        //
                        // Count attempting to connect sensors
                        //
                        for (var j = 0; j < _iWelvoRoDaq.InstalledSensors; j++)
                        {
                            if (_iPicoSensors[j].SensorState ==
                                WelvoRo.DaqSys.Definitions.SensorState.Connected)
                            {
                                attemptingsensors++;
                            }
                        }

                        //
                        // At least one sensor connected
                        //
                        if (_iWelvoRoDaq.State ==
                            WelvoRo.DaqSys.Definitions.DeviceState
                                .Idle)
                        {
                            i = 50;
                            // WorkingOnCapturing ends the wait, and setting i makes this poll's
                            // report 99 the last one of the loop.
                            progress = 99;
                        }

                        CommandProgressChanged?.Invoke(this, new CommandProgressEventArgs
                        {
                            ProgressInPercent = (int)progress
                        });
                    }

                    //
                    // Count the connected sensors
                    //
                    for (var j = 0; j < _iWelvoRoDaq.InstalledSensors; j++)
                    {
                        if (_iPicoSensors[j].SensorState ==
                            WelvoRo.DaqSys.Definitions.SensorState.Connected)
                        {
                            connectedsensores++;
                        }
                    }
                    //
                    // At least one sensor connected
                    // More than 5 seconds for the event succesful capture start 
                    // 
                    if (connectedsensores > 0)
                    {
                        // The extra 5 s pause happens only when at least one sensor reports
                        // Connected. Worst case the whole search takes about 25 s + 25 s + 5 s.
                        Thread.Sleep(5000);
                    }

                    progress = 99;

                    CommandProgressChanged?.Invoke(this, new CommandProgressEventArgs
                    {
                        ProgressInPercent = (int)progress
                    });
                }

                // Result flags come from the Getting state, not Connected. This loop also runs
                // when searchWelvoRoDevices is false, so a call without a search just reports the
                // sensors already Getting. Index i of the result is driver sensor i, so the
                // driver's InstalledSensors must not exceed MaxSensors or this indexing overruns
                // _connectedSensors.
                for (var i = 0; i < _iWelvoRoDaq.InstalledSensors; i++)
                {
                    if (_iPicoSensors[i].SensorState ==
                        WelvoRo.DaqSys.Definitions.SensorState.Connected)
                    {
                        _connectedSensors[i] = true;
                        device1Enabled = true;
                    }
                }

                // Initialization runs after every allowed call, with or without a search and
                // whatever the search outcome.
                InitializeDevice(false);
            }
            else
                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToFindAndInitializeBDevice,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            // The returned array is the _connectedSensors field itself, so every later call to
            // this method or to GetConnectedSensors overwrites what earlier callers hold.
            return _connectedSensors;
        }

        /// <summary>
        ///     This method gets the state of WelvoRo devices.
        /// </summary>
        public bool[] GetConnectedSensors()
        {
            // No state gate here, unlike most members. Only the first InstalledSensors entries are
            // refreshed, and the rest keep earlier values.
            for (var i = 0; i < _iWelvoRoDaq.InstalledSensors; i++)
            {
                _connectedSensors[i] =
                    _iPicoSensors[i].SensorState ==
                    WelvoRo.DaqSys.Definitions.SensorState.Connected;
            }

            return _connectedSensors;
        }

        public void DisconnectSensors()
        {
            // When not allowed this returns silently instead of throwing. The capturing check
            // reads the driver state again after any simulation stop.
            if (IsActionAllowed(DeviceAction.DisconnectBtSensors))
            {
                if (_iWelvoRoDaq.State ==
                    WelvoRo.DaqSys.Definitions.DeviceState
                        .Capturing)
                {
                    _iWelvoRoDaq.StopCapturing();
                }

                if (_iWelvoRoDaq.State ==
                    WelvoRo.DaqSys.Definitions.DeviceState.Idle)
                {
                    _iWelvoRoDaq.DisconnectSensor(0);
                }
            }
        }


        /// <summary>
        /// Steps run in order, and the first failure records its error, marks the device Defective
        /// and skips the rest. Device info must be read first because the sensor count and the type
        /// both switch on _deviceInfo.Type, and sensors are enabled last with the counts set
        /// earlier. Any exception is swallowed, leaving State as last set, e.g. Initializing.
        /// </summary>
        public void InitializeDevice(bool generateEvents)
        {
            try
            {
                State = DeviceState.Initializing;
                DeviceError error;
                //
                // Get device general information:
                //
                if ((error = ReadDeviceInfo(_deviceInfo)) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;
                }
                //
                // Select the number of sensors to set:
                //
                else if ((error = SetInstalledSensors()) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;
                }
                else if ((error = SetDeviceType()) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;
                }
                else
                {
                    // Needs _type from SetDeviceType and the firmware version from ReadDeviceInfo,
                    // so it must stay after both.
                    _deviceConditionedFunctionalities.Initialize(
                        _type,
                        new Common.Definitions.Version(_deviceInfo.FwVersionMajor,
                            _deviceInfo.FwVersionMiddle, _deviceInfo.FwVersionMinor),
                        false, false);

                    // SetDeviceRfChannel always resets the channel to Unavailable, so a value
                    // stored by ChangeRFChannel is lost on each initialization.
                    if ((error = SetDeviceRfChannel()) !=  DeviceError.Success)
                    {
                        Error = error;
                        State = DeviceState.InitializingError;
                    }
                    else if ((error = ((BSensor)Sensor).EnableAllTheInstalledSensors(_installedSensors, _installedFootSwSensors)) !=
                             DeviceError.Success)
                    {
                        Error = error;
                        State = DeviceState.InitializingError;
                    }
                    else
                    {
                        State = DeviceState.Idle;
                    }
                }
            }
            catch
            {
                if (Error == DeviceError.Success)
                    Error = DeviceError.UnspecifiedError;
                State = DeviceState.InitializingError;
            }
        }

        #endregion

        #region pico events treament

        /// <summary>
        /// Only Ready and WorkingOnCapturing change State, to NotConnected and Connected. The other
        /// listed driver states leave it as it was. A driver state not listed here throws
        /// ArgumentOutOfRangeException from this handler back to the code raising StateChanged.
        /// </summary>
        private void WelvoRoStateChanged(
            object sender, WelvoRo.DaqSys.EventArgs.DeviceStateChangedEventArgs e)
        {
            var iState = State;
            var bConnectionStateChanged = false;

            switch (e.State)
            {
                case WelvoRo.DaqSys.Definitions.DeviceState.NotConnected:

                    // The event fires only on a real transition, e.g. Ready while already
                    // NotConnected raises nothing.
                    bConnectionStateChanged = iState != DeviceState.NotConnected;
                    iState = DeviceState.NotConnected;
                    break;

                case WelvoRo.DaqSys.Definitions.DeviceState.SearchingDevices:

                    //
                    // WelvoRo Device u búsqueda de sensores conectados
                    //
                    break;
                case WelvoRo.DaqSys.Definitions.DeviceState.DeviceAvailable:

                    // entablar conexión con sensores
                    //
                    break;

                case WelvoRo.DaqSys.Definitions.DeviceState.Connecting:

                    // Ocupado capturando
                    break;

                case WelvoRo.DaqSys.Definitions.DeviceState
                    .Idle:

                    bConnectionStateChanged =
                        iState != DeviceState.Idle;
                    iState = DeviceState.Idle;
                    break;

                case WelvoRo.DaqSys.Definitions.DeviceState
                    .Capturing:
                    //
                    // El WelvoRo está trabajando en forma simulada 
                    break;

                case WelvoRo.DaqSys.Definitions.DeviceState.Error:

                    //
                    // El WelvoRo se encuentra en este estado antes de iniciar el programa
                    //
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            State = iState;

            if (bConnectionStateChanged)
                ConnectionStateChanged?.Invoke(this,
                    new ConnectionStateChangedEventArgs(iState ==
                                                        DeviceState.Idle)
                );
        }

        #endregion

        #region commands

        public bool GetDeviceDependentFunctionalityAvailability(
            ConditionedFunctionalities conditionedFunctionality)
        {
            if (IsActionAllowed(DeviceAction.GetDeviceDependentFunctAvailability))
            {
                return _deviceConditionedFunctionalities.IsAvailable(
                    conditionedFunctionality);
            }

            throw new DaqDeviceException(
                DaqDeviceExceptionType.unableToGetDeviceDependentFunctAvailability,
                DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        #endregion

        #region properties

        /// <summary>
        ///     This property gets the device state.
        /// </summary>
        /// <remarks>
        ///     No exception is fired.
        /// </remarks>
        /// <value> Daq device state.</value>
        public DeviceState State
        {
            get
            {
                DeviceState iValue;

                // Each field has its own lock, so a read gives one consistent value, but State,
                // Mode and Error are not read together atomically.
                lock (_stateLocker)
                {
                    iValue = _state;
                }

                return iValue;
            }
            internal set 
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }

        /// <summary>
        ///     This property retrieves the device mode.
        /// </summary>
        /// <remarks>
        ///     No exception is fired.
        /// </remarks>
        /// <value> Daq device mode.</value>
        public DeviceMode Mode
        {
            get
            {
                DeviceMode iValue;

                lock (_modeLocker)
                {
                    iValue = _mode;
                }

                return iValue;
            }
            internal set
            {
                lock (_modeLocker)
                {
                    _mode = value;
                }
            }
        }

        /// <summary>
        ///     This property retrieves the device error.
        /// </summary>
        /// <remarks>
        ///     No exception is fired.
        /// </remarks>
        /// <value> Daq device error.</value>
        public DeviceError Error
        {
            get
            {
                DeviceError iValue;

                lock (_errorLocker)
                {
                    iValue = _error;
                }

                return iValue;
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
        ///     This property retrieves the bluetooth device firmware version.
        /// </summary>
        /// <remarks>
        ///     No exception is fired.
        /// </remarks>
        /// <value> Bluetooth device firmware version.</value>
        public IVersion FirmwareVersion
        {
            get
            {
                if (
                    IsActionAllowed(
                        DeviceAction.GetDeviceFirmwareVersion))
                {
                    // Built from _deviceInfo, so it reads 1.0.0 after initialization and 0.0.0
                    // before it or after Remove.
                    var iValue =
                        new Common.Definitions.Version(_deviceInfo.FwVersionMajor,
                            _deviceInfo.FwVersionMiddle, _deviceInfo.FwVersionMinor);

                    return iValue;
                }

                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToGetFirmwareVersion,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        ///     This property retrieves the device hardware version.
        /// </summary>
        /// <remarks>
        ///     No exception is fired.
        /// </remarks>
        /// <value> Daq devive version.</value>
        public IVersion HardwareVersion
        {
            get
            {
                if (
                    IsActionAllowed(
                        DeviceAction.GetDeviceHardwareVersion))
                {
                    var iValue =
                        new Common.Definitions.Version(_deviceInfo.HwVersionMajor,
                            _deviceInfo.HwVersionMiddle, _deviceInfo.HwVersionMinor);

                    return iValue;
                }

                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToGetHardwareVersion,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        ///     This property retrieves the device code.
        /// </summary>
        /// <remarks>
        ///     This device code is not related with the Lorreren USB product code.
        ///     No exception is fired.
        /// </remarks>
        /// <value> Device type identification code .</value>
        public DeviceType Type
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceType))
                {
                    var iValue = _type;

                    return iValue;
                }

                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToGetDeviceType,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set => _type = value;
        }

        /// <summary>
        ///     This property retrieves the RF channel where the Daq device 
        ///     work is.
        /// </summary>
        /// <remarks>
        ///     No exceptions are fired.
        /// </remarks>
        /// <value> RF channel number, as announced in USB stick.</value>
        public RFChannel RfChannel
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceRFChannel))
                {
                    var iValue = _rfChannel;

                    return iValue;
                }

                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToGetDeviceRFChannel,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set => _rfChannel = value;
        }

        /// <summary>
        ///     This property gets the number of installed sensors.
        /// </summary>
        /// <value> Number of installed sensors.</value>
        public int InstalledSensors
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    var iValue = _installedSensors;

                    return iValue;
                }

                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToGetInstalledSensors,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set => _installedSensors = value;
        }

        /// <summary>
        ///     This property gets the number of installed sensors.
        /// </summary>
        /// <value> Number of installed sensors.</value>
        public int InstalledFootSwSensors
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    var iValue = _installedFootSwSensors;

                    return iValue;
                }

                throw new DaqDeviceException(
                    DaqDeviceExceptionType.unableToGetInstalledSensors,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set => _installedFootSwSensors = value;
        }

        public SensorModel[] SensorsId()
        {
            if (IsActionAllowed(DeviceAction.GetDeviceSensorsId))
            {
                // Always MaxSensors entries, all WelvoRo, whatever is actually connected.
                var sensorModels = new SensorModel[MaxSensors];

                for (var i = 0; i < MaxSensors; i++)
                    sensorModels[i] = SensorModel.PicoBT_Emg;

                return sensorModels;
            }

            throw new DaqDeviceException(
                DaqDeviceExceptionType.unableToGetDeviceSensorsId,
                DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        #endregion

        #region members

        internal IWelvoRo _iWelvoRoDaq;
        internal readonly IPicoSensor[] _iPicoSensors;
        private bool[] _connectedSensors;
        private DeviceState _state;
        private DeviceMode _mode;
        private DeviceError _error;
        internal readonly IBDeviceInfo _deviceInfo;
        private int _installedSensors;
        private int _installedFootSwSensors;
        private DeviceType _type;
        private RFChannel _rfChannel;
        private bool _isDisposing; // !< Set when dispose starts.

        internal DeviceConditionedFunctionalities
            _deviceConditionedFunctionalities;

        private readonly object _stateLocker = new object();
        private readonly object _modeLocker = new object();
        private readonly object _errorLocker = new object();
        private readonly object _isDisposingLocker = new object();
        private readonly object SetConnectionStateLocher = new object();

        #endregion

        #region internal methods

        private DeviceError SetSyncSignal()
        {
            return DeviceError.Success;
        }

        private DeviceError SetInstalledSensors()
        {
            // Counts are zeroed first so an unsupported type leaves both at 0 when
            // NotSupportedFunctionality is returned.
            InstalledSensors = 0;
            InstalledFootSwSensors = 0;
            switch (_deviceInfo.Type)
            {
                case 30:
                    // Type 30 gets all MaxSensors (4) sensors and no foot-switch sensors.
                    InstalledSensors = MaxSensors;
                    InstalledFootSwSensors = 0;
                    break;
                default:
                    return DeviceError.FeatureNotSupportedByTheDevice;
            }

            return DeviceError.Success;
        }

        private void ResetInstalledSensors()
        {
            InstalledSensors = 0;
            InstalledFootSwSensors = 0;
        }

        private DeviceError SetDeviceType()
        {
            // Set to Invalid first so an unsupported type leaves Type Invalid.
            Type = DeviceType.Undefined;

            switch (_deviceInfo.Type)
            {
                case 30:
                    Type = DeviceType.PicoBT;
                    break;
                default:
                    return DeviceError.FeatureNotSupportedByTheDevice;
            }

            return DeviceError.Success;
        }

        private void ResetDeviceType()
        {
            Type = DeviceType.Undefined;
        }

        private DeviceError SetDeviceRfChannel()
        {
            RfChannel = RFChannel.RFChannel_0;

            return DeviceError.Success;
        }

        private void ResetDeviceRfChannel()
        {
            RfChannel = RFChannel.RFChannel_0;
        }

        #endregion

        #region RFChange

        /// <summary>
        /// Only stores the value locally. Nothing is sent to the driver here, and the next
        /// InitializeDevice resets it to Unavailable.
        /// </summary>
        public void ChangeRFChannel(RFChannel rfChannel)
        {
            if (IsActionAllowed(DeviceAction.ChangeDeviceRFChannel))
            {
                RfChannel = rfChannel;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        #endregion

        #region subobjects

        /// <summary>
        ///     This property retrieves the Sensor container subobject.
        /// </summary>
        /// <value> Reference to the daq device sensor container subobject.</value>
        public IBCapture Capture
        {
            get => _capture;
            private set => _capture = (BCapture)value;
        }

        internal BCapture _capture;

        public IBSensor Sensor
        {
            get => _sensor;
            private set => _sensor = (BSensor)value;
        }

        internal BSensor _sensor;


        #endregion

        #region idisposable portion

        /// <summary>
        ///     This method handles the one of the dispose implementation.
        ///     template for dispose.
        /// </summary>
        /// <remarks>
        ///     This class calls the finalizer and removes itself from the
        ///     finalizing queue.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BDevice()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns the object to its constructed defaults plus BootLoader mode, resets Capture and
        /// Sensor and disables every conditioned functionality. The driver object and its
        /// StateChanged subscription are left as they are.
        /// </summary>
        public void Remove()
        {
            Mode = DeviceMode.Undefined; //! Daq device mode
            State = DeviceState.NotConnected; //! Daq device state
            ClearDeviceInfo();
            ResetInstalledSensors();
            ResetDeviceType();
            ResetDeviceRfChannel();

            ((BCapture)Capture).SetDefaultConfiguration();
            ((BSensor)Sensor).DisableAllSensors();
            ClearDeviceError();
            _deviceConditionedFunctionalities.DisableAllFunctionalities();
        }

        //!< Set when finalizing starts.
        internal bool IsDisposing
        {
            get
            {
                bool IsDisposing;

                lock (_isDisposingLocker)
                {
                    IsDisposing = _isDisposing;
                }

                return IsDisposing;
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
        ///     The virtual dispose method that allows
        ///     classes inherited from this one to dispose their resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // IsDisposing is raised on both paths, which silences SetConnectionState events.
            // _disposed is set only on the Dispose() path, so a finalizer run never marks the
            // object disposed. Capture and Sensor are disposed only from Dispose(), not from the
            // finalizer.
            if (!_disposed)
            {
                IsDisposing = true;

                if (disposing)
                {
                    if (Capture != null)
                        Capture.Dispose();

                    if (Sensor != null)
                        Sensor.Dispose();

                    _disposed = true;
                }
            }
        }

        //!< Flag: Has Dispose already been called?
        private bool _disposed;

        #endregion

        #region internal methods

        //------------------------------------------------------------------------------
        internal void SetConnectionState(bool connected, bool generateEvent)
        {
            // The event is raised while the lock is held, so handlers run serialized with other
            // calls here. It is dropped when generateEvent is false or disposal has started.
            lock (SetConnectionStateLocher)
            {
                if (generateEvent)
                    if (ConnectionStateChanged != null && !IsDisposing)
                    {
                        ConnectionStateChanged(this,
                            new ConnectionStateChangedEventArgs(connected));
                    }
            }
        }

        internal void ClearDeviceError()
        {
            Error = DeviceError.Success;
            return;
        }

        /// <summary>
        /// The decision uses a snapshot of State, and the state can change before the caller acts
        /// on the answer.
        /// </summary>
        internal bool IsActionAllowed(DeviceAction action)
        {
            var state = State;
            return BDeviceActionAllowed.isActionAllowedInCurrentState(state, action);
        }

        /// <summary>
        /// Fills fixed values instead of querying hardware: firmware and hardware 1.0.0 and type
        /// 30. It always returns NoError, so InitializeDevice never fails at this step. Type 30 is
        /// the only code SetInstalledSensors and SetDeviceType accept.
        /// </summary>
        internal DeviceError ReadDeviceInfo(IBDeviceInfo deviceInfo)
        {
            deviceInfo.FwVersionMajor = 1;
            deviceInfo.FwVersionMiddle = 0;
            deviceInfo.FwVersionMinor = 0;
            deviceInfo.HwVersionMajor = 1;
            deviceInfo.HwVersionMiddle = 0;
            deviceInfo.HwVersionMinor = 0;
            deviceInfo.Mode = 255; //!< Daq device mode
            deviceInfo.Type = (byte)30; //!< Device type
            deviceInfo.RfChannel = 0; //!< Selected RF channel
            deviceInfo.AnalogOutputs = 0; //!< Installed Analog Output
            return DeviceError.Success;
        }

        /// <summary>
        /// Type 255 is rejected by SetInstalledSensors and SetDeviceType, so initializing without
        /// ReadDeviceInfo first fails with NotSupportedFunctionality. Versions read 0.0.0 until
        /// ReadDeviceInfo runs.
        /// </summary>
        private void ClearDeviceInfo()
        {
            _deviceInfo.HwVersionMajor = 0; //!< Hardware version major
            _deviceInfo.HwVersionMiddle = 0; //!< Hardware version middle
            _deviceInfo.FwVersionMajor = 0;
            _deviceInfo.FwVersionMiddle = 0;
            _deviceInfo.FwVersionMinor = 0;
            _deviceInfo.HwVersionMinor = 0;
            _deviceInfo.Mode = 255; //!< Daq device mode
            _deviceInfo.Type = 255; //!< Device type
            _deviceInfo.RfChannel = 0; //!< Selected RF channel
            _deviceInfo.AnalogOutputs = 0; //!< Installed Analog Output
            return;
        }

        /// <summary>
        /// Sizes _connectedSensors and the SensorsId result, and is the sensor count given for type
        /// 30.
        /// </summary>
        internal const int MaxSensors = 4;

        #endregion
    }
}
