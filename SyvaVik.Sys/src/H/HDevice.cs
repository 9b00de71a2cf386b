/*
 * Drives one USB bulk-transfer acquisition device through the CyUSB library: it finds the device,
 * initializes it, exposes its settings and sends commands to it. FindAndInitialize probes each
 * attached device by vendor/product ID and a mode query. It keeps the matching command and data
 * endpoints, creates the data-transfer objects and then runs InitializeDevice. Every command goes
 * through the same 183-byte frame: a command code, a parameter byte and a 181-byte payload, which
 * the device must echo back in its reply. Exchanges are serialized by _endPointAccessCodeLocher.
 * Public operations are gated on State through IsActionAllowed and throw DaqDeviceException when
 * refused or failed, while the internal helpers return a DeviceError. Remove tears the connection
 * down and resets the cached info, and Dispose releases the sub-objects.
 */
using CyUSB;
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Helpers;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.H.Definitions;
using SyvaVik.Sys.H.Helpers;
using SyvaVik.Sys.H.Interfaces;

namespace SyvaVik.Sys.H
{
    public class HDevice : IHDevice, IDisposable
    {
        #region CONSTANTS

        /// <summary>
        /// Payload length of an ordinary command frame; the device info, setup, config and loopback
        /// buffers are allocated with this size and copied into frame bytes 2 onward.
        /// </summary>
        internal const int DefaultBufferSize = 181;
        /// <summary>
        /// Full command frame length: the 181 payload bytes plus byte 0 for the command code and
        /// byte 1 for the parameter, so 181 + 2 = 183.
        /// </summary>
        internal const int BulkBufferSize = 183;
        /// <summary>
        /// Payload length used by the sensor memory status and sensor info commands; the matching
        /// frame adds the same two header bytes, giving 1332.
        /// </summary>
        internal const int SensorMemoryBufferSize = 1330;
        internal const int SensorMemoryBulkBufferSize = 1332;
        /// <summary>
        /// Assigned to CmdInEndPoint.TimeOut before each reply is read; SendCommand picks the WiFi
        /// value only for WIFI_ENABLE and the general value for every other command code.
        /// </summary>
        internal const uint GeneralCommandTimeout = 2000;
        internal const uint GeneralCommandWiFiTimeout = 5000;
        /// <summary>
        /// Sent in frame byte 1 of every command and required back unchanged in byte 1 of the
        /// reply; any other value makes the exchange fail with an execution error.
        /// </summary>
        internal const byte CommonCommandParameter = 0;

        /// <summary>
        /// Command codes go into frame byte 0. The reply must carry the same code in byte 0, which
        /// is how a reply is matched to its request.
        /// </summary>
        internal const byte WriteSetupCmd = 176;
        internal const byte ReadSetupCmd = 177;
        internal const byte READ_SENSORS_INFO_1 = 178;
        /// <summary>
        /// DeviceModeCmd and ReadDeviceBoardInfoCmd share the value 208. The same reply is
        /// therefore used both for the mode probe, which reads frame byte 27, and for the board
        /// info, which reads payload byte 25, the same position.
        /// </summary>
        internal const byte DeviceModeCmd = 208;
        internal const byte ReadDeviceBoardInfoCmd = 208;
        internal const byte WriteDeviceBoardInfoCmd = 209;
        internal const byte InternalFifoResetCmd = 213;
        internal const byte TestDeviceLoopbackCmd = 217;
        internal const byte SET_SYNC_SIGNAL = 220;
        internal const byte CheckFpgaFlashCmd = 223;
        internal const byte WriteDeviceConfigCmd = 225;
        internal const byte READ_SENSORS_MEMORY_STATUS = 227;
        internal const byte READ_DEVICE_SENSORS_NETWORK = 229;
        internal const byte WIFI_ENABLE = 230;
        internal const byte DISABLED_NETWORK = 231;
        internal const byte READ_SENSDET_COMMAND = 234;
        internal const byte ReadDeviceConfigCmd = 235;

        /// <summary>
        /// Raw channel codes found in payload byte 0 of the board info and device config replies.
        /// Only these four are recognized; any other byte is reported as
        /// WrongDeviceRFChannelFromDevice.
        /// </summary>
        internal const byte RFChannel_Device = 0x02;
        internal const byte RFChannel_2 = 0x12;
        internal const byte RFChannel_8 = 0x42;
        internal const byte RFChannel_9 = 0x50;

        /// <summary>
        /// Number of leading payload bytes filled with 0..9 by DeviceCommunicationTest and checked
        /// in the echoed reply.
        /// </summary>
        internal const int LoopbackSize = 10;
        /// <summary>
        /// Sensor count reported when the device type is accepted; SensorsId also reads this many
        /// model bytes from the sensor ID reply.
        /// </summary>
        internal const int AllInstallableSensors = 4;
        internal const int DefaultInstalledSensors = 0;

        /// <summary>
        /// Only USB devices with exactly this vendor and product ID are probed in
        /// IsDeviceConnected; all others are skipped.
        /// </summary>
        internal const int DefaultVendorId = 0x04B4;
        internal const int DefaultProductId = 0x00F1;
        /// <summary>
        /// USB endpoint addresses: bit 7 set marks an IN endpoint, so 0x81 and 0x82 are read from
        /// and 0x02 is written to.
        /// </summary>
        internal const byte CmdOutEndPointAddress = 0x02;
        internal const byte DataInEndPointAddress = 0x81;
        internal const byte CmdInEndPointAddress = 0x82;
        /// <summary>
        /// Value 2 in an endpoint's attributes is the USB bulk transfer type; endpoints with any
        /// other type are not accepted.
        /// </summary>
        internal const byte EndPointAttributes = 2;

        /// <summary>
        /// Mode codes compared against frame byte 27 of the mode reply: 0 maps to
        /// DeviceMode.Master, 1 to Slave and 2 to MasterSlave.
        /// </summary>
        internal const int DeviceRunModeCode = 0;
        internal const int DeviceSimulationModeCode = 1;
        internal const int DeviceAcquisitionOnlyModeCode = 2;

        /// <summary>
        /// Memory status layout: each of 5 channels has 35 two-byte slots, so the parser reads 5 ×
        /// 35 × 2 = 350 bytes of the 1330-byte payload.
        /// </summary>
        internal const int SensorChannels = 5;
        internal const int SensorMemoryTrialSlots = 35;
        /// <summary>
        /// Slot 33 of each channel holds usage, sensor model and battery data instead of a trial
        /// entry; the other 34 slots are treated as trials.
        /// </summary>
        internal const int SensorMemoryStatusSlot = 33;
        /// <summary>
        /// Upper bound on distinct trial IDs collected by GetSensorsMemoryStatus; once reached,
        /// later slots are skipped.
        /// </summary>
        internal const int MaximumMemoryTrials = 200;
        /// <summary>
        /// Value expected at offset 67 of a channel's block in the sensor info payload; it decides
        /// whether that channel's version bytes are taken.
        /// </summary>
        internal const byte SensorInfoEchoId = 7;
        /// <summary>
        /// Placeholder written into the mode and type fields when the device info is unknown or
        /// unreadable. Because it differs from the accepted type code 20, the later type checks
        /// report WrongDeviceTypeFromDevice.
        /// </summary>
        internal const byte UnknownDeviceValue = 255;

        #endregion

        #region EVENT

        public event EventHandler<CommandProgressEventArgs> CommandProgressChanged;

        #endregion

        #region LOCK VARIABLES

        /// <summary>
        /// Held for a whole request/reply exchange and while endpoints are replaced, so two
        /// commands cannot interleave their frames. The other lockers only guard single reads and
        /// writes of one field each.
        /// </summary>
        private readonly object _endPointAccessCodeLocher = new object();
        private readonly object _stateLocker = new object();
        private readonly object _modeLocker = new object();
        private readonly object _errorLocker = new object();
        private readonly object _remoteRecordingInProgressLocker = new object();
        private readonly object _dataEndPointLocker = new object();
        private readonly object _cmdInEndPointLocker = new object();
        private readonly object _cmdOutEndPointLocker = new object();
        private readonly object _isDisposingLocker = new object();

        #endregion

        #region CLASS VARIABLES

        /// <summary>
        /// Bulk endpoints of the connected device. They stay null when nothing is connected and are
        /// only assigned after a device passes the mode probe in IsDeviceConnected.
        /// </summary>
        private CyUSBEndPoint _dataEndPoint;
        private CyUSBEndPoint _cmdInEndPoint;
        private CyUSBEndPoint _cmdOutEndPoint;
        private DeviceState _state;
        private DeviceMode _mode;
        private DeviceError _error;
        private bool _remoteRecordingStatusAvailable;
        private bool _remoteRecordingInProgress;
        /// <summary>
        /// Session type last passed to FindAndInitialize.
        /// </summary>
        internal int _deviceReq;
        private int _installedSensors;
        private int _installedFootSwSensors;
        private int _fixedMemoryId;
        private DeviceExtendedType _extendedType;
        internal RFChannel _rfChannel;
        internal bool _analogOutputAvailable;
        private bool _isDisposing;
        /// <summary>
        /// Cached board information. ReadDeviceInfo fills it during initialization and
        /// ClearDeviceInfo resets it, and the version, type, RF channel and memory ID values are
        /// derived from it.
        /// </summary>
        internal readonly IHDeviceInfo _deviceInfo;
        internal DeviceConditionedFunctionalities _deviceConditionedFunctionalities;
        /// <summary>
        /// Raw 1330-byte payloads kept between the reading and the parsing calls. The _Read methods
        /// fill them from the device, and GetSensorsMemoryStatus / GetSensorsInfo only parse what
        /// is already stored, so the reads must come first.
        /// </summary>
        private byte[] _sensorMemoryTrialId;
        private byte[] _sensorMemoryTrialLen;
        private byte[] _sensorMemoryTrialProtocol;
        private byte[] _sensorInfo;

        #endregion

        #region IMPLEMENTACION IDISPOSABLE

        /// <summary>
        /// Becomes true only at the end of a Dispose(true) pass; repeated calls then do nothing.
        /// </summary>
        private bool _disposed;

        #endregion

        #region CLASS MEMBERS

        /// <summary>
        /// Sub-objects created by the constructor with a reference back to this device;
        /// initialization and Remove call into them directly.
        /// </summary>
        internal HCapture _capture;
        internal HSensor _sensor;
        internal HUtils _utils;

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Leaves the device NotConnected with Success as error, unknown type, no installed sensors
        /// and channel 0. No USB traffic happens until FindAndInitialize.
        /// </summary>
        public HDevice()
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
            _deviceInfo = new HDeviceInfo();
            _deviceConditionedFunctionalities = new DeviceConditionedFunctionalities();

            // The reset helpers run before the sub-objects exist and only touch cached fields, so
            // none of them needs Capture, Sensor or Utils.
            ClearDeviceInfo();
            ResetInstalledSensors();
            ResetDeviceType();
            ResetDeviceRfChannel();

            #region CLASS MEMBERS INSTANCE OBJECT

            // Each sub-object receives this instance; they are built after _deviceInfo and the
            // conditioned functionalities are assigned.
            Capture = new HCapture(this);
            Sensor = new HSensor(this);
            Utils = new HUtils(this);

            #endregion

            ///////////////////////
            // SENSORS INFO
            /////////////////////
            _sensorMemoryTrialId = new byte[SensorMemoryBufferSize];
            _sensorMemoryTrialLen = new byte[SensorMemoryBufferSize];
            _sensorMemoryTrialProtocol = new byte[SensorMemoryBufferSize];
            _sensorInfo = new byte[SensorMemoryBufferSize];
        }

        //--------------------------------------------------------------------------
        public void FindAndInitialize(USBDeviceList usbDevice, int deviceReq, out bool deviceEnabled)
        {
            // deviceEnabled starts false. It stays false when no device matches and when deviceReq
            // is none of the three session types, because the switch then leaves deviceConnected
            // false.
            _deviceReq = deviceReq;
            deviceEnabled = false;

            var deviceConnected = false;

            switch (deviceReq)
            {
                // A real device session tries run mode 0 first and falls back to acquisition-only
                // mode 2. A simulated session tries mode 1 and then 2, and a sensors session
                // accepts mode 1 only.
                case (int)SessionType.DeviceSession: // H DEVICE
                    deviceConnected = IsDeviceConnected(usbDevice, DeviceRunModeCode);
                    if (!deviceConnected)
                        deviceConnected = IsDeviceConnected(usbDevice, DeviceAcquisitionOnlyModeCode);
                    break;
                case (int)SessionType.SimulatedSession: // H SIMULATOR
                    deviceConnected = IsDeviceConnected(usbDevice, DeviceSimulationModeCode);
                    if (!deviceConnected)
                        deviceConnected = IsDeviceConnected(usbDevice, DeviceAcquisitionOnlyModeCode);
                    break;
                case (int)SessionType.SensorsSession: // SENSORS
                    deviceConnected = IsDeviceConnected(usbDevice, DeviceSimulationModeCode);
                    break;
            }

            // Dispositivo conectado y configuración lista.
            if (deviceConnected)
            {
                // deviceEnabled only reports that a matching device was found; a failing
                // initialization still leaves it true, and the outcome must be read from State and
                // Error.
                deviceEnabled = true;

                // Creando objeto de transferencia y ciclo de lectura datos.
                DataTransfer = new HDataTransfer(this);
                // Transfer objects are created on every successful find. Their events are wired to
                // the capture handlers here and unwired in Remove and Dispose.
                DataTransfer.DataAvailable += _capture.DataTransferDataAvailable;

                // 03-Septiembre-2.014: Gestión para la escritura de múltiples trials en la memoria de la testa
                SensorMemoryDataTransfer = new HSensorMemoryDataTransfer(this);
                SensorMemoryDataTransfer.MemoryDataAvailable += _capture.SensorMemoryDataTransferDataAvailable;

                InitializeDevice(false);
            }
        }

        //-----------------------------------------------------------------
        private void InitializeDevice(bool generateEvents)
        {
            // Runs every initialization step even after one fails, so later settings are still
            // attempted. Only the first failing step's code is kept. For example, if the loopback
            // test returns ReadingBackCommunicationTestData and ResetFIFO later fails too, Error
            // ends up as ReadingBackCommunicationTestData.
            try
            {
                DeviceError deviceError;
                var error = false;
                var tmpDeviceError = DeviceError.Success;

                // Limpiando los errores del dispositivo.
                Error = DeviceError.Success;

                // Nuevo estado del dispositivo tenemos USB.
                State = DeviceState.Initializing;

                // Chequeando comunicación con el dispositivo.
                if ((deviceError = DeviceCommunicationTest()) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // Obteniendo flag de situación de configuración de la FPGA.
                bool isConfigured;
                if ((deviceError = GetFPGAConfiguredFlag(out isConfigured)) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                if (!isConfigured)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // Leyendo información básica del dispositivo.
                if ((deviceError = ReadDeviceInfo(_deviceInfo)) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // Analog output is reported as unavailable; ReadDeviceBoardEEPROMInfo also stores
                // 0 for AnalogOutputs.
                _analogOutputAvailable = false;
                _remoteRecordingStatusAvailable = (_deviceInfo.RemoteRecordingFlagAvailable != 0);
                _fixedMemoryId = _deviceInfo.FixedMemoryId;

                // The in-progress flag only counts when the device reports that remote recording
                // is available at all.
                if ((_remoteRecordingStatusAvailable) && (_deviceInfo.RemoteRecordingInProgress != 0))
                    RemoteRecordingInProgress = true;
                else
                    RemoteRecordingInProgress = false;

                // Estableciendo modo de generación de Pulsos de Sincronismo
                if ((deviceError = SetSyncSignal()) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // Estableciendo los sensores instalados.
                if ((deviceError = SetInstalledSensors()) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // Estableciendo tipo de dispositivo.
                if ((deviceError = SetDeviceType()) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // Must follow SetDeviceType, because it consumes _extendedType, and
                // ReadDeviceInfo, because it builds the firmware version from _deviceInfo.
                _deviceConditionedFunctionalities.Initialize(_extendedType,
                    new Common.Definitions.Version(_deviceInfo.FwVersionMajor,
                        _deviceInfo.FwVersionMiddle,
                        _deviceInfo.FwVersionMinor),
                    _analogOutputAvailable, _remoteRecordingStatusAvailable);

                // Estableciendo canal RF.
                if ((deviceError = SetDeviceRfChannel()) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // 16-Abril-2.015: CORRECIÓN y MEJORAS: Habilitando todos los sensores instalados ANTES de mandar la configuración activa de la Captura
                if ((deviceError = _sensor.EnableAllTheInstalledSensors(_installedSensors)) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // Enviando configuración actual de la captura.
                if ((deviceError = _capture.SendCurrentConfiguration()) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // Reseteando FIFO.
                if ((deviceError = ResetFIFO()) != DeviceError.Success)
                {
                    if (!error)
                    {
                        tmpDeviceError = deviceError;
                    }
                    error = true;
                }

                // Any failure ends in InitializingError with the first error code; otherwise the
                // device becomes RemoteRecording when the device reported a recording in progress,
                // else Idle.
                if (error)
                {
                    Error = tmpDeviceError;
                    State = DeviceState.InitializingError;
                }
                else
                {
                    if (RemoteRecordingInProgress)
                        State = DeviceState.RemoteRecording;
                    else
                        State = DeviceState.Idle;
                }
            }
            catch
            {
                // Any exception ends initialization and leaves the hub in InitializingError.
                if (Error == DeviceError.Success)
                    Error = DeviceError.UnspecifiedError;
                State = DeviceState.InitializingError;
            }
        }

        //-----------------------------------------------------------------

        public bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality)
        {
            // Acción permitida en este estado del dispositivo ??
            if (IsActionAllowed(DeviceAction.GetDeviceDependentFunctAvailability))
            {
                // Answered from the functionalities initialized in InitializeDevice; no device
                // traffic is involved.
                return _deviceConditionedFunctionalities.IsAvailable(conditionedFunctionality);
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceDependentFunctAvailability,
                DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        //-----------------------------------------------------------------

        public DeviceState State
        {
            // Each of the state, mode, error and recording properties has its own lock. A single
            // read or write is atomic, but a read followed by a write is not.
            get
            {
                DeviceState result;
                lock (_stateLocker)
                {
                    result = _state;
                }
                return result;
            }
            internal set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }

        //-----------------------------------------------------------------
        public DeviceMode Mode
        {
            get
            {
                DeviceMode result;
                lock (_modeLocker)
                {
                    result = _mode;
                }
                return result;
            }
            internal set
            {
                lock (_modeLocker)
                {
                    _mode = value;
                }
            }
        }

        //-----------------------------------------------------------------
        public DeviceError Error
        {
            get
            {
                DeviceError result;
                lock (_errorLocker)
                {
                    result = _error;
                }
                return result;
            }
            internal set
            {
                lock (_errorLocker)
                {
                    _error = value;
                }
            }
        }

        //-----------------------------------------------------------------------------

        public bool RemoteRecordingInProgress
        {
            get
            {
                bool result;
                lock (_remoteRecordingInProgressLocker)
                {
                    result = _remoteRecordingInProgress;
                }
                return result;
            }
            internal set
            {
                lock (_remoteRecordingInProgressLocker)
                {
                    _remoteRecordingInProgress = value;
                }
            }
        }

        //-----------------------------------------------------------------

        public IVersion FirmwareVersion
        {
            get
            {
                // Acción permitida en este estado del dispositivo ??
                if (IsActionAllowed(DeviceAction.GetDeviceFirmwareVersion))
                {
                    // Built from the cached board info without contacting the device; it reads
                    // 0.0.0 until ReadDeviceInfo succeeds.
                    var result = new Common.Definitions.Version(_deviceInfo.FwVersionMajor, _deviceInfo.FwVersionMiddle,
                        _deviceInfo.FwVersionMinor);
                    return result;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetFirmwareVersion,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        //-----------------------------------------------------------------

        public IVersion HardwareVersion
        {
            get
            {
                // Acción permitida en este estado del dispositivo ??
                if (IsActionAllowed(DeviceAction.GetDeviceHardwareVersion))
                {
                    var result = new Common.Definitions.Version(_deviceInfo.HwVersionMajor, _deviceInfo.HwVersionMiddle,
                        _deviceInfo.HwVersionMinor);
                    return result;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetHardwareVersion,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        //-----------------------------------------------------------------

        public DeviceExtendedType ExtendedType
        {
            get
            {
                // Acción permitida en este estado del dispositivo ??
                if (IsActionAllowed(DeviceAction.GetDeviceType))
                {
                    var result = _extendedType;
                    return result;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceType,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set
            {
                _extendedType = value;
            }
        }

        //-----------------------------------------------------------------

        public RFChannel RfChannel
        {
            // Unlike SetDeviceRfChannel, this getter queries the device with ReadDeviceConfigCmd
            // on every call and refreshes _rfChannel from payload byte 0.
            get
            {
                // Acción permitida en este estado del dispositivo ??
                if (IsActionAllowed(DeviceAction.GetDeviceRFChannel))
                {
                    var tmpBuffer = new byte[HDevice.DefaultBufferSize];
                    DeviceError deviceError;
                    if ((deviceError = SendCommand(HDevice.ReadDeviceConfigCmd, ref tmpBuffer)) != DeviceError.Success)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel,
                            deviceError);
                    }

                    // Maps the raw code back to the enum, e.g. 0x42 gives RFChannel_8. An
                    // unrecognized byte throws before the cache is updated, so _rfChannel keeps
                    // its previous value.
                    switch (tmpBuffer[0])
                    {
                        case HDevice.RFChannel_Device:
                            _rfChannel = RFChannel.RFChannel_0;
                            break;
                        case HDevice.RFChannel_2:
                            _rfChannel = RFChannel.RFChannel_2;
                            break;
                        case HDevice.RFChannel_8:
                            _rfChannel = RFChannel.RFChannel_8;
                            break;
                        case HDevice.RFChannel_9:
                            _rfChannel = RFChannel.RFChannel_9;
                            break;
                        default:
                            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel,
                                DeviceError.WrongDeviceRFChannelFromDevice);
                    }

                    var result = _rfChannel;
                    return result;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            // Writes the cached value only; ResetDeviceRfChannel uses it without any device
            // exchange.
            private set
            {
                _rfChannel = value;
            }
        }

        //-----------------------------------------------------------------------------

        public int GetCurrentTrialId()
        {
            // Acción permitida en este estado del dispositivo ??
            if (IsActionAllowed(DeviceAction.GetDeviceCurrentTrialId))
            {
                var sensorsInfo = new byte[HDevice.DefaultBufferSize];
                DeviceError deviceError;

                // Sends ReadSetupCmd with an all-zero payload; the trial ID comes back in the
                // first two reply payload bytes.
                if ((deviceError = SendCommand(HDevice.ReadSetupCmd, ref sensorsInfo)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceCurrentTrialId, deviceError);
                }

                // Little-endian 16-bit value: bytes 0x34, 0x12 give 0x34 + 256 × 0x12 = 4660.
                int id = sensorsInfo[0] + 256 * sensorsInfo[1];
                // 0 and 0xFFFF are treated as no valid trial and raise
                // WrongDeviceCurrentTrialIdFromDevice instead of being returned.
                if ((id == 0) || (id == 0xFFFF))
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceCurrentTrialId,
                        DeviceError.WrongDeviceCurrentTrialIdFromDevice);

                return id;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceCurrentTrialId,
                DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        //-----------------------------------------------------------------------------

        public void SetUnderCalibrationSensor(int sensor)
        {
        }

        //-----------------------------------------------------------------------------

        public void EnableWiFi()
        {
            if (IsActionAllowed(DeviceAction.EnableDeviceWiFi))
            {
                DeviceError dE;
                byte[] dataBuffer = null;
                // A null buffer makes SendCommand send an all-zero payload and discard the reply
                // payload; WIFI_ENABLE is the one command that gets the longer reply timeout.
                if ((dE = SendCommand(HDevice.WIFI_ENABLE, ref dataBuffer)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableDeviceWiFi, dE);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableDeviceWiFi,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        public void DisableSensorsWiFi()
        {
            // Gated by the same DeviceAction.DisableWiFi as DisableWiFi, but sends
            // READ_DEVICE_SENSORS_NETWORK (229) with an all-zero payload.
            if (IsActionAllowed(DeviceAction.DisableWiFi))
            {
                byte[] dataBuffer = null;
                DeviceError deviceError;
                if ((deviceError = SendCommand(HDevice.READ_DEVICE_SENSORS_NETWORK, ref dataBuffer)) !=
                    DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorWiFi,
                        deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorWiFi,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        public void DisableWiFi()
        {
            if (IsActionAllowed(DeviceAction.DisableWiFi))
            {
                byte[] dataBuffer = null;
                DeviceError deviceError;
                // Sends DISABLED_NETWORK (231) with an all-zero payload; only the echo check
                // decides success.
                if ((deviceError = SendCommand(HDevice.DISABLED_NETWORK, ref dataBuffer)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableDeviceWiFi, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableDeviceWiFi,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        //-----------------------------------------------------------------

        public int InstalledSensors
        {
            get
            {
                // Acción permitida en este estado del dispositivo ??
                if (IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    // Returns the count cached by SetInstalledSensors: 4 for the accepted device
                    // type, 0 otherwise or after Remove.
                    var result = _installedSensors;
                    return result;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetInstalledSensors,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set
            {
                _installedSensors = value;
            }
        }

        //-----------------------------------------------------------------
        public int FixedMemoryId
        {
            get
            {
                // Acción permitida en este estado del dispositivo ??
                if (IsActionAllowed(DeviceAction.GetDeviceFixedMemoryId))
                {
                    var result = _fixedMemoryId;
                    return result;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetFixedMemoryId,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set
            {
                _fixedMemoryId = value;
            }
        }

        //-----------------------------------------------------------------
        public SensorModel[] SensorsId()
        {
            // Acción permitida en este estado del dispositivo ??
            if (IsActionAllowed(DeviceAction.GetDeviceSensorsId))
            {
                // Each of the four entries comes from one byte of the reply payload, in sensor
                // order, converted by SensorModelHelper.
                var result = new SensorModel[HDevice.AllInstallableSensors];
                for (var i = 0; i < HDevice.AllInstallableSensors; i++)
                    result[i] = SensorModel.Undefined;

                // The request payload is all zeros; GetSensorId overwrites the same buffer with
                // the reply payload.
                var buffer = new byte[HDevice.DefaultBufferSize];
                DeviceError tmpDeviceError;

                if ((tmpDeviceError = GetSensorId(ref buffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceSensorsId,
                        tmpDeviceError);

                for (var i = 0; i < HDevice.AllInstallableSensors; i++)
                    result[i] = SensorModelHelper.FromByteToSensorModel(buffer[i]);

                return result;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceSensorsId,
                DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Same frame exchange as SendCommand, but with READ_SENSDET_COMMAND and its own error
        /// codes. dataBuffer must hold at least 181 bytes; its contents are sent as the payload and
        /// then replaced by the reply payload.
        /// </summary>
        private DeviceError GetSensorId(ref byte[] dataBuffer)
        {
            if (State == DeviceState.NotConnected)
            {
                return DeviceError.DeviceNotConnected;
            }

            lock (_endPointAccessCodeLocher)
            {
                if (CmdOutEndPoint == null || CmdInEndPoint == null)
                {
                    return DeviceError.DeviceNotConnected;
                }

                var aux = new byte[HDevice.BulkBufferSize];
                var count = HDevice.BulkBufferSize;

                aux[0] = READ_SENSDET_COMMAND;
                aux[1] = HDevice.CommonCommandParameter;

                for (var i = 0; i < HDevice.DefaultBufferSize; i++)
                    aux[i + 2] = dataBuffer[i];

                // Only the IN endpoint's timeout is set here, which bounds the wait for the reply;
                // it is reset to the general value because SendCommand may have left the WiFi
                // timeout in place.
                CmdInEndPoint.TimeOut = HDevice.GeneralCommandTimeout;
                if (!CmdOutEndPoint.XferData(ref aux, ref count))
                {
                    // A failed transfer aborts and resets only the endpoint that failed, so the
                    // next exchange starts without a pending request on it.
                    CmdOutEndPoint.Abort();
                    CmdOutEndPoint.Reset();
                    return DeviceError.SendingSensorIdRequest;
                }

                if (!CmdInEndPoint.XferData(ref aux, ref count))
                {
                    CmdInEndPoint.Abort();
                    CmdInEndPoint.Reset();
                    return DeviceError.ReceivingSensorIdReply;
                }

                if ((aux[0] != READ_SENSDET_COMMAND) || (aux[1] != HDevice.CommonCommandParameter))
                {
                    return DeviceError.ExecutingSensorIdRequest;
                }

                for (var i = 0; i < HDevice.DefaultBufferSize; i++)
                    dataBuffer[i] = aux[i + 2];

                return DeviceError.Success;
            }
        }

        //-----------------------------------------------------------------
        public void GetEnabledSensorGroup(out bool emgSensorGroupEnabled, out bool imuSensorGroupEnabled,
            out bool emgImuSensorGroupEnabled)
        {
            emgSensorGroupEnabled = false;
            imuSensorGroupEnabled = false;
            emgImuSensorGroupEnabled = false;
        }

        //-----------------------------------------------------------------
        public void GetUsedSensorGroup(out bool emgSensorGroupUsed, out bool imuSensorGroupUsed,
            out bool emgImuSensorGroupUsed)
        {
            emgSensorGroupUsed = false;
            imuSensorGroupUsed = false;
            emgImuSensorGroupUsed = false;
        }

        //-------------------------------------------------------------------------------------

        // Private methods

        //-------------------------------------------------------------------------------------

        private DeviceError SetSyncSignal()
        {
            // Sends SET_SYNC_SIGNAL with an all-zero payload; the reply payload is not used.
            DeviceError deviceError;
            byte[] tmpBuffer = null;
            if ((deviceError = SendCommand(HDevice.SET_SYNC_SIGNAL, ref tmpBuffer)) != DeviceError.Success)
            {
                return deviceError;
            }
            return DeviceError.Success;
        }

        //----------------------------------------------------------------------
        private DeviceError SetInstalledSensors()
        {
            // Ningun sensor instalado.
            InstalledSensors = DefaultInstalledSensors;

            // Type code 20 is the only accepted value: it gives 4 installed sensors. Any other
            // type, including 255 from an unreadable board, leaves 0 and returns
            // WrongDeviceTypeFromDevice.
            const int H = 20;

            switch (_deviceInfo.Type)
            {
                case H:
                    InstalledSensors = HDevice.AllInstallableSensors;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }
            return DeviceError.Success;
        }

        //----------------------------------------------------------------------
        private void ResetInstalledSensors()
        {
            // Ningun sensor instalado.
            InstalledSensors = DefaultInstalledSensors;
        }

        //----------------------------------------------------------------------
        private DeviceError SetDeviceType()
        {
            // Starts at Undefined, so a rejected type code leaves the extended type Undefined for
            // the functionality initialization that follows.
            ExtendedType = DeviceExtendedType.Undefined;

            const int H = 20;

            switch (_deviceInfo.Type)
            {
                case H:
                    ExtendedType = DeviceExtendedType.HDsEmg; // Device.
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }
            return DeviceError.Success;
        }

        //----------------------------------------------------------------------
        private void ResetDeviceType()
        {
            ExtendedType = DeviceExtendedType.Undefined;
        }

        //----------------------------------------------------------------------
        private DeviceError SetDeviceRfChannel()
        {
            // Derives the channel from the cached board info byte without contacting the device.
            // An unknown code returns an error and leaves RFChannel_0 in the cache.
            _rfChannel = RFChannel.RFChannel_0;

            switch (_deviceInfo.RfChannel)
            {
                case RFChannel_Device:
                    _rfChannel = RFChannel.RFChannel_0;
                    break;
                case RFChannel_2:
                    _rfChannel = RFChannel.RFChannel_2;
                    break;
                case RFChannel_8:
                    _rfChannel = RFChannel.RFChannel_8;
                    break;
                case RFChannel_9:
                    _rfChannel = RFChannel.RFChannel_9;
                    break;
                default:
                    return DeviceError.WrongDeviceRFChannelFromDevice;
            }
            return DeviceError.Success;
        }

        //----------------------------------------------------------------------
        private void ResetDeviceRfChannel()
        {
            // Uses the private setter, which only stores the value; the public getter would send a
            // command.
            RfChannel = RFChannel.RFChannel_0;
        }

        //-----------------------------------------------------------------------
        // GetSensorsMemoryStatus
        //-----------------------------------------------------------------------
        public void GetSensorsMemoryStatus_Read(HStrobeCommandData strobeCommandData)
        {
            // Acción permitida en este estado del dispositivo ??
            if (IsActionAllowed(DeviceAction.GetSensorMemoryStatus))
            {
                DeviceError deviceError;

                // Each strobe value selects the array that receives the reply. The request frame
                // is the same in all three cases, and each array's current contents are sent as
                // its payload. Strobe values outside these three do nothing.
                switch (strobeCommandData)
                {
                    case HStrobeCommandData.TrialId:
                        if ((deviceError = GetSensorMemoryStatus(ref _sensorMemoryTrialId)) != DeviceError.Success)
                            throw new DaqDeviceException(
                                DaqDeviceExceptionType.unableToGetSensorMemoryStatus, deviceError);
                        break;
                    case HStrobeCommandData.TrialLen:
                        if ((deviceError = GetSensorMemoryStatus(ref _sensorMemoryTrialLen)) != DeviceError.Success)
                            throw new DaqDeviceException(
                                DaqDeviceExceptionType.unableToGetSensorMemoryStatus, deviceError);
                        break;
                    case HStrobeCommandData.TrialProtocol:
                        if ((deviceError = GetSensorMemoryStatus(ref _sensorMemoryTrialProtocol)) !=
                            DeviceError.Success)
                            throw new DaqDeviceException(
                                DaqDeviceExceptionType.unableToGetSensorMemoryStatus, deviceError);
                        break;
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        //-----------------------------------------------------------------------
        public void GetSensorsMemoryStatus(ref IHSensorMemoryStatus sensorMemoryStatus)
        {
            // Parses the three arrays filled by GetSensorsMemoryStatus_Read. sensorMemoryStatus
            // must not be null, because its trial list is cleared first and rebuilt from scratch.
            var memoryCount = 0;
            sensorMemoryStatus.SensorMemoryTrials.Clear();
            var idUsed = 0;

            for (var channel = 0; channel < SensorChannels; channel++)
            {
                for (var idx = 0; idx < SensorMemoryTrialSlots; idx++)
                {
                    // Entries are 2 bytes and laid out channel by channel: channel 1, slot 2 sits
                    // at (1 × 35 + 2) × 2 = 74. Its ID is byte 74 + 256 × byte 75, and the
                    // duration is built the same way from the length array.
                    var id = _sensorMemoryTrialId[memoryCount] + 256*_sensorMemoryTrialId[memoryCount + 1];
                    var tiempo = _sensorMemoryTrialLen[memoryCount] + 256*_sensorMemoryTrialLen[memoryCount + 1];
                    // The protocol is taken from the high byte of the entry only.
                    var protocol = _sensorMemoryTrialProtocol[memoryCount + 1];

                    if (idx != SensorMemoryStatusSlot)
                    {
                        switch (id)
                        {
                            // IDs 0 and 0xFFFF mark empty slots and are skipped without counting
                            // toward the trial limit.
                            case 0xFFFF:
                            case 0x0000:
                                break;
                            default:
                            {
                                // The limit check wraps both branches, so once 200 distinct IDs
                                // are collected, later slots neither add new trials nor update
                                // existing ones.
                                if (idUsed < MaximumMemoryTrials)
                                {
                                    int i;
                                    if (IsTrialIdAlreadyPresent(sensorMemoryStatus, id, out i))
                                    {
                                        // A trial ID found on several channels becomes one entry:
                                        // it keeps the longest duration seen and marks each
                                        // channel where it appears as used, with that channel's
                                        // protocol.
                                        if (sensorMemoryStatus.SensorMemoryTrials[i].Duration_sec < tiempo)
                                            sensorMemoryStatus.SensorMemoryTrials[i].Duration_sec = tiempo;

                                        sensorMemoryStatus.SensorMemoryTrials[i].UsedSensors[channel] = true;
                                        sensorMemoryStatus.SensorMemoryTrials[i].Protocol[channel] =
                                            MemoryTrialProtocolsHelper.FromByteToTrialProtocol(protocol);
                                    }
                                    else
                                    {
                                        IHSensorMemoryTrial trialToAdd = new HSensorMemoryTrial
                                        {
                                            Id = id,
                                            Duration_sec = tiempo
                                        };

                                        trialToAdd.Protocol[channel] = MemoryTrialProtocolsHelper
                                            .FromByteToTrialProtocol(protocol);

                                        trialToAdd.UsedSensors[channel] = true;
                                        sensorMemoryStatus.SensorMemoryTrials.Add(trialToAdd);
                                        idUsed++;
                                    }
                                }
                            }
                                break;
                        }
                    }
                    else
                    {
                        // The status slot's low byte in the ID array is the usage percentage;
                        // values outside 0..100 are stored as 0.
                        sensorMemoryStatus.SensorMemoryUsageInPercent[channel] = _sensorMemoryTrialId[memoryCount];
                        if (sensorMemoryStatus.SensorMemoryUsageInPercent[channel] < 0)
                            sensorMemoryStatus.SensorMemoryUsageInPercent[channel] = 0;
                        if (sensorMemoryStatus.SensorMemoryUsageInPercent[channel] > 100)
                            sensorMemoryStatus.SensorMemoryUsageInPercent[channel] = 0;

                        var sensorId = _sensorMemoryTrialProtocol[memoryCount];
                        sensorMemoryStatus.SensorIds[channel] = SensorModelHelper.FromByteToSensorModel(sensorId);
                        // The battery level is the low nibble of the status slot's low byte in the
                        // length array, e.g. 0x37 gives 7.
                        sensorMemoryStatus.SensorBatteryLevel[channel] = (_sensorMemoryTrialLen[memoryCount]) & 0x0F;
                    }
                    memoryCount += 2;
                }
            }
            // Sorting happens once, after all channels have been merged.
            sensorMemoryStatus.OrderByTrialId();
        }

        //-----------------------------------------------------------------------
        // GetSensorsInfo
        //-----------------------------------------------------------------------
        public void GetSensorsInfo_Read()
        {
            // Acción permitida en este estado del dispositivo ??
            if (IsActionAllowed(DeviceAction.GetSensorMemoryStatus))
            {
                DeviceError deviceError;

                if ((deviceError = GetSensorInfo(ref _sensorInfo)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        //-----------------------------------------------------------------------
        public void GetSensorsInfo(ref ISensorInfoData[] sensorInfoData)
        {
            // Replaces whatever array the caller passed with a new array of 5 entries, one per
            // channel, filled from the stored _sensorInfo payload.
            sensorInfoData = new ISensorInfoData[SensorChannels];

            for (var ii = 0; ii < SensorChannels; ii++)
            {
                sensorInfoData[ii] = new SensorInfoData();

                // Each channel's block starts 35 × 2 = 70 bytes after the previous one: channel 1
                // starts at 70 and is valid when byte 137 equals 7, and its firmware A version
                // comes from bytes 70, 72 and 74.
                var idx = ii*SensorMemoryTrialSlots*2;

                if (_sensorInfo[idx + 67] == SensorInfoEchoId)
                {
                    sensorInfoData[ii].FirmwareAVersion = new Common.Definitions.Version(_sensorInfo[idx],
                        _sensorInfo[idx + 2], _sensorInfo[idx + 4]);

                    sensorInfoData[ii].FirmwareBVersion = new Common.Definitions.Version(_sensorInfo[idx + 6],
                        _sensorInfo[idx + 8], _sensorInfo[idx + 10]);

                    sensorInfoData[ii].HardwareVersion = new Common.Definitions.Version(_sensorInfo[idx + 12],
                        _sensorInfo[idx + 14], _sensorInfo[idx + 16]);

                    sensorInfoData[ii].InfoAvailable = true;
                }
                else
                {
                    // A channel without the echo byte reports 0.0.0 for all three versions and
                    // InfoAvailable false.
                    sensorInfoData[ii].FirmwareAVersion = new Common.Definitions.Version(0, 0, 0);
                    sensorInfoData[ii].FirmwareBVersion = new Common.Definitions.Version(0, 0, 0);
                    sensorInfoData[ii].HardwareVersion = new Common.Definitions.Version(0, 0, 0);
                    sensorInfoData[ii].InfoAvailable = false;
                }
            }
        }

        //--------------------------------------------------------------------------

        private bool IsTrialIdAlreadyPresent(IHSensorMemoryStatus sensorMemoryStatus, int id, out int trialNum)
        {
            // Linear search. trialNum ends as the index of the first trial with a matching ID; it
            // has no meaning when the result is false.
            trialNum = 0;
            if (sensorMemoryStatus == null || sensorMemoryStatus.SensorMemoryTrials.Count <= 0)
                return false;
            foreach (var trial in sensorMemoryStatus.SensorMemoryTrials)
            {
                if (trial.Id == id)
                {
                    return true;
                }
                trialNum++;
            }
            return false;
        }

        //-----------------------------------------------------------------------
        public void ChangeRFChannel(RFChannel rfChannel)
        {
            // Acción permitida en este estado del dispositivo ??
            if (IsActionAllowed(DeviceAction.ChangeDeviceRFChannel))
            {
                var dataBuffer = new byte[HDevice.DefaultBufferSize];

                // Translates the enum into the raw code sent in payload byte 0 of
                // WriteDeviceConfigCmd, with the rest of the payload zero. The cached channel is
                // assigned before the command is sent, so it already holds the requested value
                // when the send throws.
                switch (rfChannel)
                {
                    case RFChannel.RFChannel_0:
                        dataBuffer[0] = HDevice.RFChannel_Device;
                        _rfChannel = RFChannel.RFChannel_0;
                        break;
                    case RFChannel.RFChannel_2:
                        dataBuffer[0] = HDevice.RFChannel_2;
                        _rfChannel = RFChannel.RFChannel_2;
                        break;
                    case RFChannel.RFChannel_8:
                        dataBuffer[0] = HDevice.RFChannel_8;
                        _rfChannel = RFChannel.RFChannel_8;
                        break;
                    case RFChannel.RFChannel_9:
                        dataBuffer[0] = HDevice.RFChannel_9;
                        _rfChannel = RFChannel.RFChannel_9;
                        break;
                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel,
                            DeviceError.WrongRFDeviceChannel);
                }

                DeviceError deviceError;
                if ((deviceError = SendCommand(HDevice.WriteDeviceConfigCmd, ref dataBuffer)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel,
                        deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        //-----------------------------------------------------------------------
        public IHCapture Capture
        {
            get { return _capture; }
            private set
            {
                // The casts require the concrete H types; the constructor passes those types.
                _capture = (HCapture)value;
            }
        }

        //-----------------------------------------------------------------------

        public IHSensor Sensor
        {
            get { return _sensor; }
            private set
            {
                _sensor = (HSensor)value;
            }
        }

        //-----------------------------------------------------------------------
        public IHUtils Utils
        {
            get { return _utils; }
            private set
            {
                _utils = (HUtils)value;
            }
        }

        //-----------------------------------------------------------------------
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        //-----------------------------------------------------------------------
        ~HDevice()
        {
            // With false, Dispose(bool) only sets IsDisposing; sub-objects and endpoints are not
            // touched from the finalizer.
            Dispose(false);
        }

        //-------------------------------------------------------------------------------------

        // Internal methods

        //-------------------------------------------------------------------------------------

        #region ENDPOINTS

        internal CyUSBEndPoint DataEndPoint
        {
            // Each endpoint property guards only its own field; code that needs all three
            // endpoints consistent also holds _endPointAccessCodeLocher.
            get
            {
                CyUSBEndPoint result;
                lock (_dataEndPointLocker)
                {
                    result = _dataEndPoint;
                }
                return result;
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
                CyUSBEndPoint result;
                lock (_cmdInEndPointLocker)
                {
                    result = _cmdInEndPoint;
                }
                return result;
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
                CyUSBEndPoint result;
                lock (_cmdOutEndPointLocker)
                {
                    result = _cmdOutEndPoint;
                }
                return result;
            }
            set
            {
                lock (_cmdOutEndPointLocker)
                {
                    _cmdOutEndPoint = value;
                }
            }
        }

        #endregion // Fin regiom ENDPOINTS

        /// <summary>
        /// Created in FindAndInitialize on a successful find; Remove disposes it and sets it back
        /// to null.
        /// </summary>
        internal HDataTransfer DataTransfer { get; private set; }
        internal HSensorMemoryDataTransfer SensorMemoryDataTransfer { get; private set; }

        //-------------------------------------------------------------------------------------
        public void Remove()
        {
            // Asignacion de variables globales.
            lock (_endPointAccessCodeLocher)
            {
                CmdOutEndPoint = null;
                CmdInEndPoint = null;
                DataEndPoint = null;
            }
            Mode = DeviceMode.Undefined;
            // With State set to NotConnected, SendCommand and the other exchange methods return
            // DeviceNotConnected before taking the lock.
            State = DeviceState.NotConnected;

            // Eliminación del objeto de transferencia de datos.
            if (DataTransfer != null)
            {
                // The handlers are detached before each transfer object is disposed, so a disposed
                // transfer object no longer calls into the capture.
                DataTransfer.DataAvailable -= _capture.DataTransferDataAvailable;
                DataTransfer.Dispose();
                DataTransfer = null;
            }

            if (SensorMemoryDataTransfer != null)
            {
                // 03-Septiembre-2.014: Gestión para la escritura de múltiples trials en la memoria de la testa
                SensorMemoryDataTransfer.MemoryDataAvailable -= _capture.SensorMemoryDataTransferDataAvailable;
                SensorMemoryDataTransfer.Dispose();
                SensorMemoryDataTransfer = null;
            }

            // Información de la captura.
            ClearDeviceInfo();
            ResetInstalledSensors();
            ResetDeviceType();
            ResetDeviceRfChannel();

            _capture.SetDefaultConfiguration();
            _sensor.DisableAllSensors();

            // Limpiando los errores del dispositivo.
            ClearDeviceError();

            // Disable all device dependent functionalities.
            _deviceConditionedFunctionalities.DisableAllFunctionalities();
        }

        //-----------------------------------------------------------------------
        private bool IsDeviceConnected(USBDeviceList usbDevice, int deviceMode)
        {
            // Probes devices while holding the exchange lock. The first device that has the right
            // IDs, three bulk endpoints, a valid echo and the requested mode is kept, and any
            // device failing a step is skipped.
            lock (_endPointAccessCodeLocher)
            {
                // Cleared first, so a probe that finds nothing leaves no endpoints or mode from an
                // earlier connection.
                CmdOutEndPoint = null;
                CmdInEndPoint = null;
                DataEndPoint = null;
                Mode = DeviceMode.Undefined;

                // Si no hay dispositivos USB conectados devolvemos... no dispositivo.
                if (usbDevice.Count == 0) return false;

                // Iteramos para todos los dispositivos conectados.
                foreach (CyUSBDevice device in usbDevice)
                {
                    // H
                    if ((device.VendorID != HDevice.DefaultVendorId) || (device.ProductID != HDevice.DefaultProductId)) continue;

                    CyBulkEndPoint dataInEndPoint = null;
                    CyBulkEndPoint cmdOutEndPoint = null;
                    CyBulkEndPoint cmdInEndPoint = null;
                    CyUSBEndPoint tmpEndPoint = device.EndPointOf(HDevice.CmdOutEndPointAddress);

                    if ((tmpEndPoint != null) && (tmpEndPoint.Attributes == HDevice.EndPointAttributes))
                    {
                        cmdOutEndPoint = tmpEndPoint as CyBulkEndPoint;
                    }

                    tmpEndPoint = device.EndPointOf(HDevice.DataInEndPointAddress);
                    if ((tmpEndPoint != null) && (tmpEndPoint.Attributes == HDevice.EndPointAttributes))
                    {
                        dataInEndPoint = tmpEndPoint as CyBulkEndPoint;
                    }

                    tmpEndPoint = device.EndPointOf(HDevice.CmdInEndPointAddress);
                    if ((tmpEndPoint != null) && (tmpEndPoint.Attributes == HDevice.EndPointAttributes))
                    {
                        cmdInEndPoint = tmpEndPoint as CyBulkEndPoint;
                    }

                    // A device is accepted only if all three bulk endpoints exist.
                    if ((cmdOutEndPoint == null) || (cmdInEndPoint == null) || (dataInEndPoint == null)) continue;

                    // Alternate setting 0 is selected, then pending transfers on each endpoint are
                    // aborted and the endpoint reset before the first request.
                    device.AltIntfc = 0;
                    cmdOutEndPoint.Abort();
                    cmdOutEndPoint.Reset();
                    cmdOutEndPoint.TimeOut = HDevice.GeneralCommandTimeout;
                    cmdInEndPoint.Abort();
                    cmdInEndPoint.Reset();
                    cmdInEndPoint.TimeOut = HDevice.GeneralCommandTimeout;
                    dataInEndPoint.Abort();
                    dataInEndPoint.Reset();
                    dataInEndPoint.TimeOut = HDevice.GeneralCommandTimeout;

                    var aux = new byte[HDevice.BulkBufferSize];
                    var count = HDevice.BulkBufferSize;

                    // Probe frame: DeviceModeCmd, the common parameter and an all-zero payload
                    // from the fresh array.
                    aux[0] = HDevice.DeviceModeCmd;
                    aux[1] = HDevice.CommonCommandParameter;

                    if (!cmdOutEndPoint.XferData(ref aux, ref count))
                    {
                        cmdOutEndPoint.Abort();
                        cmdOutEndPoint.Reset();
                        continue;
                    }

                    if (!cmdInEndPoint.XferData(ref aux, ref count))
                    {
                        cmdInEndPoint.Abort();
                        cmdInEndPoint.Reset();
                        continue;
                    }

                    if ((aux[0] != HDevice.DeviceModeCmd) || (aux[1] != HDevice.CommonCommandParameter)) continue;

                    // Frame byte 27 is payload byte 25, the byte ReadDeviceBoardEEPROMInfo stores
                    // as Mode. A device in a different mode is skipped, so the caller can retry
                    // with another code.
                    if (aux[27] != deviceMode) continue;

                    // Endpoints are published only after the device passed every check.
                    CmdOutEndPoint = cmdOutEndPoint;
                    CmdInEndPoint = cmdInEndPoint;
                    DataEndPoint = dataInEndPoint;

                    switch (deviceMode)
                    {
                        case DeviceRunModeCode:
                            Mode = DeviceMode.Master;
                            break;
                        case DeviceAcquisitionOnlyModeCode:
                            Mode = DeviceMode.MasterSlave;
                            break;
                        case DeviceSimulationModeCode:
                            Mode = DeviceMode.Slave;
                            break;
                    }
                    return true;
                }
                return false;
            }
        }

        //-------------------------------------------------------------------------------------

        internal bool IsDisposing
        {
            // Set at the start of Dispose(bool) for both the explicit and the finalizer path.
            get
            {
                bool result;
                lock (_isDisposingLocker)
                {
                    result = _isDisposing;
                }
                return result;
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }

        //-------------------------------------------------------------------------------------
        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        //-------------------------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                IsDisposing = true;

                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (!disposing) return;

                // Dispose managed resources.
                if ((DataTransfer != null) && (Capture != null))
                    DataTransfer.DataAvailable -= _capture.DataTransferDataAvailable;

                // 03-Septiembre-2.014: Gestión para la escritura de múltiples trials en la memoria de la testa
                if ((SensorMemoryDataTransfer != null) && (Capture != null))
                    SensorMemoryDataTransfer.MemoryDataAvailable -= _capture.SensorMemoryDataTransferDataAvailable;

                if (Capture != null)
                    Capture.Dispose();
                if (Sensor != null)
                    Sensor.Dispose();
                if (Utils != null)
                    Utils.Dispose();

                if (DataTransfer != null)
                    DataTransfer.Dispose();

                // 03-Septiembre-2.014: Gestión para la escritura de múltiples trials en la memoria de la testa
                if (SensorMemoryDataTransfer != null)
                    SensorMemoryDataTransfer.Dispose();


                // Cancelando transacciones actuales con la USB.
                if (State != DeviceState.NotConnected)
                {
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

                // Note disposing has been done.
                _disposed = true;
            }
        }

        //-----------------------------------------------------------------------
        internal DeviceError GetFPGAConfiguredFlag(out bool isConfigured)
        {
            // Sends CheckFpgaFlashCmd with an all-zero payload.
            var tmpBuffer = new byte[HDevice.DefaultBufferSize];
            isConfigured = false;
            DeviceError deviceError;

            if ((deviceError = SendCommand(HDevice.CheckFpgaFlashCmd, ref tmpBuffer)) != DeviceError.Success)
            {
                return deviceError;
            }

            // Only a reply byte equal to 1 counts as configured; 0, 2 or any other value leaves
            // isConfigured false while still returning Success.
            if (tmpBuffer[0] == 1) isConfigured = true;
            return DeviceError.Success;
        }

        //-----------------------------------------------------------------------
        internal DeviceError SendCommand(byte cmd, ref byte[] dataBuffer)
        {
            // Checked before taking the lock, so a disconnected device is refused without waiting
            // for a running exchange.
            if (State == DeviceState.NotConnected)
            {
                return DeviceError.DeviceNotConnected;
            }

            lock (_endPointAccessCodeLocher)
            {
                if (CmdOutEndPoint == null || CmdInEndPoint == null)
                {
                    return DeviceError.DeviceNotConnected;
                }

                byte[] aux;

                // Comandos con timeout mayor dado que requieren mucho tiempo de ejecución.
                switch (cmd)
                {
                    case HDevice.WIFI_ENABLE:
                        CmdInEndPoint.TimeOut = HDevice.GeneralCommandWiFiTimeout;
                        break;
                    default:
                        {
                            CmdInEndPoint.TimeOut = HDevice.GeneralCommandTimeout;
                            break;
                        }
                }

                aux = new byte[HDevice.BulkBufferSize];
                // A null buffer sends an all-zero payload and throws the reply payload away, which
                // suits commands that only need the echo.
                if (dataBuffer == null)
                {
                    var count = HDevice.BulkBufferSize;
                    aux[0] = cmd;
                    aux[1] = HDevice.CommonCommandParameter;
                    for (var i = 0; i < (HDevice.BulkBufferSize - 2); i++)
                        aux[i + 2] = 0;

                    if (!CmdOutEndPoint.XferData(ref aux, ref count))
                    {
                        CmdOutEndPoint.Abort();
                        CmdOutEndPoint.Reset();
                        return DeviceError.SendingCommand;
                    }

                    if (!CmdInEndPoint.XferData(ref aux, ref count))
                    {
                        CmdInEndPoint.Abort();
                        CmdInEndPoint.Reset();
                        return DeviceError.ReceivingCommandReply;
                    }

                    if ((aux[0] != cmd) || (aux[1] != HDevice.CommonCommandParameter))
                    {
                        return DeviceError.DeviceErrorExecutingCommand;
                    }
                }
                else
                {
                    // dataBuffer must hold at least 181 bytes. Those bytes are sent, and on
                    // success the first 181 bytes are overwritten with the reply payload; on a
                    // failed echo the buffer keeps the sent data.
                    var count = HDevice.BulkBufferSize;
                    aux[0] = cmd;
                    aux[1] = HDevice.CommonCommandParameter;
                    for (var i = 0; i < (HDevice.BulkBufferSize - 2); i++)
                        aux[i + 2] = dataBuffer[i];

                    if (!CmdOutEndPoint.XferData(ref aux, ref count))
                    {
                        CmdOutEndPoint.Abort();
                        CmdOutEndPoint.Reset();
                        return DeviceError.SendingCommand;
                    }

                    if (!CmdInEndPoint.XferData(ref aux, ref count))
                    {
                        CmdInEndPoint.Abort();
                        CmdInEndPoint.Reset();
                        return DeviceError.ReceivingCommandReply;
                    }

                    if ((aux[0] != cmd) || (aux[1] != HDevice.CommonCommandParameter))
                    {
                        return DeviceError.DeviceErrorExecutingCommand;
                    }

                    for (var i = 0; i < (HDevice.BulkBufferSize - 2); i++)
                        dataBuffer[i] = aux[i + 2];
                }
                return DeviceError.Success;
            }
        }

        //-----------------------------------------------------------------------
        //
        //   Desde la versión 2.5.0 de maquina de estados/firmware está habilitado el comando: READ_SENSORS_MEMORY_STATUS
        //
        //----------------------------------------------------------------------
        internal DeviceError GetSensorMemoryStatus(ref byte[] dataBuffer)
        {
            // Same exchange pattern as SendCommand, but with the 1332-byte frame. dataBuffer must
            // hold at least 1330 bytes, which are sent and then replaced by the reply.
            if (State == DeviceState.NotConnected)
            {
                return DeviceError.DeviceNotConnected;
            }

            lock (_endPointAccessCodeLocher)
            {
                if (CmdOutEndPoint == null || CmdInEndPoint == null)
                {
                    return DeviceError.DeviceNotConnected;
                }

                const int bulkBufferSize = HDevice.SensorMemoryBulkBufferSize;

                var aux = new byte[bulkBufferSize];
                var count = bulkBufferSize;

                aux[0] = READ_SENSORS_MEMORY_STATUS;
                aux[1] = HDevice.CommonCommandParameter;

                for (var i = 0; i < (bulkBufferSize - 2); i++)
                    aux[i + 2] = dataBuffer[i];

                CmdInEndPoint.TimeOut = HDevice.GeneralCommandTimeout;
                if (!CmdOutEndPoint.XferData(ref aux, ref count))
                {
                    CmdOutEndPoint.Abort();
                    CmdOutEndPoint.Reset();
                    return DeviceError.SendingSensorMemoryStatusRequest;
                }

                if (!CmdInEndPoint.XferData(ref aux, ref count))
                {
                    CmdInEndPoint.Abort();
                    CmdInEndPoint.Reset();
                    return DeviceError.ReceivingSensorMemoryStatusReply;
                }

                if ((aux[0] != READ_SENSORS_MEMORY_STATUS) || (aux[1] != HDevice.CommonCommandParameter))
                {
                    return DeviceError.ExecutingSensorMemoryStatusRequest;
                }

                for (var i = 0; i < (bulkBufferSize - 2); i++)
                    dataBuffer[i] = aux[i + 2];

                return DeviceError.Success;
            }
        }

        //-----------------------------------------------------------------------
        //
        //   Desde la versión 2.6.0 de maquina de estados/firmware está habilitado el comando: READ_SENSORS_INFO_1
        //
        //----------------------------------------------------------------------
        internal DeviceError GetSensorInfo(ref byte[] dataBuffer)
        {
            // Same 1332-byte exchange as GetSensorMemoryStatus, with READ_SENSORS_INFO_1 in byte
            // 0, and it reports failures with the memory status error codes.
            if (State == DeviceState.NotConnected)
            {
                return DeviceError.DeviceNotConnected;
            }

            lock (_endPointAccessCodeLocher)
            {
                if (CmdOutEndPoint == null || CmdInEndPoint == null)
                {
                    return DeviceError.DeviceNotConnected;
                }

                const int bulkBufferSize = HDevice.SensorMemoryBulkBufferSize;

                var aux = new byte[bulkBufferSize];
                var count = bulkBufferSize;

                aux[0] = READ_SENSORS_INFO_1;
                aux[1] = HDevice.CommonCommandParameter;

                for (var i = 0; i < (bulkBufferSize - 2); i++)
                    aux[i + 2] = dataBuffer[i];

                CmdInEndPoint.TimeOut = HDevice.GeneralCommandTimeout;
                if (!CmdOutEndPoint.XferData(ref aux, ref count))
                {
                    CmdOutEndPoint.Abort();
                    CmdOutEndPoint.Reset();
                    return DeviceError.SendingSensorMemoryStatusRequest;
                }

                if (!CmdInEndPoint.XferData(ref aux, ref count))
                {
                    CmdInEndPoint.Abort();
                    CmdInEndPoint.Reset();
                    return DeviceError.ReceivingSensorMemoryStatusReply;
                }

                if ((aux[0] != READ_SENSORS_INFO_1) || (aux[1] != HDevice.CommonCommandParameter))
                {
                    return DeviceError.ExecutingSensorMemoryStatusRequest;
                }

                for (var i = 0; i < (bulkBufferSize - 2); i++)
                    dataBuffer[i] = aux[i + 2];

                return DeviceError.Success;
            }
        }

        //-----------------------------------------------------------------------
        internal void ClearDeviceError()
        {
            Error = DeviceError.Success;
        }

        //-----------------------------------------------------------------------
        internal bool IsActionAllowed(DeviceAction action)
        {
            // The state is read once, so the decision uses a single snapshot even if another
            // thread changes State meanwhile.
            var currentState = State;
            return HDeviceActionAllowed.isActionAllowedInCurrentState(currentState, action);
        }

        //-----------------------------------------------------------------------
        private DeviceError DeviceCommunicationTest()
        {
            // Payload bytes 0..9 are set to 0..9 and the rest stay zero. Success needs both the
            // echoed header and these ten bytes back unchanged.
            var dataBuffer = new byte[HDevice.DefaultBufferSize];
            DeviceError deviceError;

            for (var i = 0; i < HDevice.LoopbackSize; i++)
                dataBuffer[i] = (byte)i;

            if ((deviceError = SendCommand(HDevice.TestDeviceLoopbackCmd, ref dataBuffer)) != DeviceError.Success)
                return deviceError;

            for (var i = 0; i < HDevice.LoopbackSize; i++)
            {
                if (dataBuffer[i] != i) return DeviceError.ReadingBackCommunicationTestData;
            }

            return DeviceError.Success;
        }

        //----------------------------------------------------------------------
        private DeviceError ResetFIFO()
        {
            byte[] tmpBuffer = null;
            // Sends InternalFifoResetCmd with an all-zero payload; it is the last step of
            // initialization.
            var dE = SendCommand(HDevice.InternalFifoResetCmd, ref tmpBuffer);
            return dE;
        }

        //----------------------------------------------------------------------
        private DeviceError ResetInternalTrigger()
        {
            return DeviceError.Success;
        }

        #region GUARDAR CONFIGURACION EN EEPROM

        //-----------------------------------------------------------------------
        public void SaveCurrentConfiguration()
        {
            // Acción permitida en este estado del dispositivo ??
            if (IsActionAllowed(DeviceAction.SaveConfigurationOnDevice))
            {
                // WriteSetupCmd is sent with an all-zero payload; only the echoed header decides
                // success.
                var dataBuffer = new byte[HDevice.DefaultBufferSize];
                DeviceError deviceError;

                if ((deviceError = SendCommand(HDevice.WriteSetupCmd, ref dataBuffer)) != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveConfigurationOnXDevice,
                        deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveConfigurationOnXDevice,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        #endregion

        /// <summary>
        /// Provides direct access to device EEPROM to obtain numerical and relevant information like firmware and hardware versions.
        /// </summary>
        internal DeviceError ReadDeviceInfo(IHDeviceInfo deviceInfo)
        {
            // Ponemos tipo dispositivo a valores que representan: Desconocido.
            deviceInfo.FwVersionMajor = 0;
            deviceInfo.FwVersionMiddle = 0;
            deviceInfo.FwVersionMinor = 0;

            deviceInfo.HwVersionMajor = 0;
            deviceInfo.HwVersionMiddle = 0;
            deviceInfo.HwVersionMinor = 0;
            deviceInfo.Mode = UnknownDeviceValue;
            deviceInfo.Type = UnknownDeviceValue; // ¿¿Dispositivo desconocido??
            deviceInfo.RfChannel = 0;
            deviceInfo.AnalogOutputs = 0; // Sin salidas analógicas.
            deviceInfo.FixedMemoryId = 0;
            deviceInfo.RemoteRecordingFlagAvailable = 0;
            deviceInfo.RemoteRecordingInProgress = 0;

            // The board info is read into a separate object, so on failure deviceInfo keeps the
            // unknown defaults set above and the error is returned.
            IHDeviceBoardEEpromInfo eeprom = new HDeviceBoardEEpromInfo();
            DeviceError deviceError;
            if ((deviceError = ReadDeviceBoardEEPROMInfo(eeprom)) != DeviceError.Success)
                return deviceError;

            // Every field is copied from the board info, including AnalogOutputs, which the reader
            // always sets to 0.
            deviceInfo.FwVersionMajor = eeprom.FwVersionMajor;
            deviceInfo.FwVersionMiddle = eeprom.FwVersionMiddle;
            deviceInfo.FwVersionMinor = eeprom.FwVersionMinor;

            deviceInfo.HwVersionMajor = eeprom.HwVersionMajor;
            deviceInfo.HwVersionMiddle = eeprom.HwVersionMiddle;
            deviceInfo.HwVersionMinor = eeprom.HwVersionMinor;
            deviceInfo.Type = eeprom.Type;
            deviceInfo.Mode = eeprom.Mode;
            deviceInfo.RfChannel = eeprom.RfChannel;
            deviceInfo.AnalogOutputs = eeprom.AnalogOutputs;
            deviceInfo.FixedMemoryId = eeprom.FixedMemoryId;
            deviceInfo.RemoteRecordingFlagAvailable = eeprom.RemoteRecordingFlagAvailable;
            deviceInfo.RemoteRecordingInProgress = eeprom.RemoteRecordingInProgress;

            return DeviceError.Success;
        }

        /// <summary>
        /// Provides direct access to device EEPROM to obtain numerical and relevant information like firmware and hardware versions.
        /// </summary>
        internal DeviceError ReadDeviceBoardEEPROMInfo(IHDeviceBoardEEpromInfo eepromInfo)
        {
            // The payload returned by ReadDeviceBoardInfoCmd is decoded at fixed offsets;
            // WriteDeviceBoardEEPROMInfo writes the same offsets.
            var tmpBuffer = new byte[HDevice.DefaultBufferSize];
            DeviceError deviceError;

            // On failure every field is set to the unknown values (0 or 255), so callers never see
            // partially decoded data.
            if ((deviceError = SendCommand(HDevice.ReadDeviceBoardInfoCmd, ref tmpBuffer)) != DeviceError.Success)
            {
                eepromInfo.HwVersionMajor = 0;
                eepromInfo.HwVersionMiddle = 0;
                eepromInfo.HwVersionMinor = 0;

                eepromInfo.FwVersionMajor = 0;
                eepromInfo.FwVersionMiddle = 0;
                eepromInfo.FwVersionMinor = 0;
                eepromInfo.Mode = UnknownDeviceValue;
                eepromInfo.Type = UnknownDeviceValue;
                eepromInfo.RfChannel = 0;
                eepromInfo.AnalogOutputs = 0;
                eepromInfo.FixedMemoryId = 0;
                eepromInfo.RemoteRecordingFlagAvailable = 0;
                eepromInfo.RemoteRecordingInProgress = 0;

                return deviceError;
            }

            // Byte 0 is the raw RF channel code. Any nonzero byte 12 means remote recording is
            // available and is stored as 1.
            eepromInfo.RfChannel = tmpBuffer[0];

            if (tmpBuffer[12] != 0) eepromInfo.RemoteRecordingFlagAvailable = 1;
            else eepromInfo.RemoteRecordingFlagAvailable = 0;

            // Bytes 19-21 are the hardware version and 22-24 the firmware version, each major,
            // middle, minor; byte 25 is the mode and byte 26 the type code.
            eepromInfo.HwVersionMajor = tmpBuffer[19];
            eepromInfo.HwVersionMiddle = tmpBuffer[20];
            eepromInfo.HwVersionMinor = tmpBuffer[21];

            eepromInfo.FwVersionMajor = tmpBuffer[22];
            eepromInfo.FwVersionMiddle = tmpBuffer[23];
            eepromInfo.FwVersionMinor = tmpBuffer[24];
            eepromInfo.Mode = tmpBuffer[25];
            eepromInfo.Type = tmpBuffer[26];

            eepromInfo.AnalogOutputs = 0;

            // Bit 1 of byte 27 means a recording is in progress; it only counts when byte 12
            // reports remote recording as available. For example, byte 12 = 1 and byte 27 = 0x02
            // give 1, while byte 12 = 0 gives 0.
            if ((tmpBuffer[12] != 0) && ((tmpBuffer[27] & 0x02) != 0)) eepromInfo.RemoteRecordingInProgress = 1;
            else eepromInfo.RemoteRecordingInProgress = 0;

            // Byte 28 is the fixed memory ID, later exposed through FixedMemoryId.
            eepromInfo.FixedMemoryId = tmpBuffer[28];

            return DeviceError.Success;
        }

        /// <summary>
        /// Provides direct access to device EEPROM to obtain numerical and relevant information like firmware and hardware versions.
        /// </summary>
        internal DeviceError WriteDeviceBoardEEPROMInfo(IHDeviceBoardEEpromInfo eepromInfo)
        {
            // Builds a payload with the layout the reader decodes; unlisted bytes stay zero.
            var tmpBuffer = new byte[HDevice.DefaultBufferSize];

            tmpBuffer[0] = eepromInfo.RfChannel;
            tmpBuffer[12] = eepromInfo.RemoteRecordingFlagAvailable;
            tmpBuffer[19] = eepromInfo.HwVersionMajor;
            tmpBuffer[20] = eepromInfo.HwVersionMiddle;
            tmpBuffer[21] = eepromInfo.HwVersionMinor;
            tmpBuffer[22] = eepromInfo.FwVersionMajor;
            tmpBuffer[23] = eepromInfo.FwVersionMiddle;
            tmpBuffer[24] = eepromInfo.FwVersionMinor;
            tmpBuffer[25] = eepromInfo.Mode;
            tmpBuffer[26] = eepromInfo.Type;
            // Byte 27 collects flags: bit 0 for analog outputs and bit 1 for a recording in
            // progress when recording is available. With both set, byte 27 becomes 0x01 | 0x02 =
            // 0x03.
            if (eepromInfo.AnalogOutputs != 0) tmpBuffer[27] = (byte)(tmpBuffer[27] | 0x01);
            if ((eepromInfo.RemoteRecordingInProgress != 0) && (eepromInfo.RemoteRecordingFlagAvailable != 0))
                tmpBuffer[27] = (byte)(tmpBuffer[27] | 0x02);
            tmpBuffer[28] = eepromInfo.FixedMemoryId;

            DeviceError deviceError;
            if ((deviceError = SendCommand(HDevice.WriteDeviceBoardInfoCmd, ref tmpBuffer)) != DeviceError.Success)
            {
                return deviceError;
            }
            return DeviceError.Success;
        }

        //-----------------------------------------------------------------------
        private void ClearDeviceInfo()
        {
            // Same defaults ReadDeviceInfo starts from: zero versions and channel, and 255 for
            // mode and type.
            _deviceInfo.RfChannel = 0;
            _deviceInfo.HwVersionMajor = 0;
            _deviceInfo.HwVersionMiddle = 0;
            _deviceInfo.HwVersionMinor = 0;
            _deviceInfo.FwVersionMajor = 0;
            _deviceInfo.FwVersionMiddle = 0;
            _deviceInfo.FwVersionMinor = 0;
            _deviceInfo.Mode = UnknownDeviceValue;
            _deviceInfo.Type = UnknownDeviceValue;
            _deviceInfo.RfChannel = 0;
            _deviceInfo.AnalogOutputs = 0;
            _deviceInfo.FixedMemoryId = 0;
            _deviceInfo.RemoteRecordingFlagAvailable = 0;
            _deviceInfo.RemoteRecordingInProgress = 0;
        }

        #endregion
    }
}
