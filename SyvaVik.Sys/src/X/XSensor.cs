/*
 * Keeps the host-side configuration for 18 sensor slots, two insoles and a remote controller, and
 * turns it into a 181-byte sensor command buffer sent through the owning device with
 * CMD_CONFIGURE_SENSOR. Each public operation asks the device whether its action is allowed,
 * updates the shared state arrays, then rebuilds the whole buffer from zero with the Encode
 * helpers and sends it with SendSensorCommandBuffer, which compares the first 20 bytes the device
 * returns. Caller sensor numbers are 1-based with 0 meaning all sensors, while every array is
 * 0-based. The _commandEnabled flags choose which sensors a strobe command targets, and strobe
 * commands are released by ResetSensorCommand, either after a 2 s wait or through a separate
 * _Reset call. After Dispose, every send becomes a no-op that reports Success.
 */
using System;
using System.Threading;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.X.Definitions;
using SyvaVik.Common.Helpers;
using SyvaVik.Sys.H.Helpers;

namespace SyvaVik.Sys.X
{
    internal class XSensor : Interfaces.IXSensor, IDisposable
    {
        /// <summary>
        /// Owning device: supplies the permission check, the installed sensor count, the RF
        /// channel, the analog output setup and the raw SendCommand transport used by every send in
        /// this class.
        /// </summary>
        private readonly XDevice _device;
        /// <summary>
        /// Becomes true on the first Dispose and never goes back. While it is true,
        /// SendSensorCommandBuffer and ResetSensorCommand return Success without contacting the
        /// device. It is read and written only through IsDisposing, under _isDisposingLocker.
        /// </summary>
        private bool _isDisposing = false;
        private readonly object _isDisposingLocker = new object();
        /// <summary>
        /// Guards Dispose(bool) so that only the first call changes state; later calls find it true
        /// and do nothing.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Enable state of the 18 sensor slots, index = sensor number - 1. It feeds bytes 1-3
        /// (masked by _sensorUsedByInsole), bytes 22-24 (combined with _commandEnabledSensor), the
        /// display bytes and the report check. EnableInsole forces reserved slots to false here.
        /// </summary>
        internal bool[] _enabledSensor;
        /// <summary>
        /// Target mask for the current strobe command. A slot is set in bytes 22-24 only when both
        /// this flag and _enabledSensor are true, so a command can narrow its target to one sensor
        /// without changing which sensors are enabled. Methods that do not rebuild this mask send
        /// whatever the last command that rebuilt it left behind.
        /// </summary>
        private readonly bool[] _commandEnabledSensor;
        /// <summary>
        /// Strobe target flag for the remote controller; bit 2 of byte 24 needs both this and
        /// _enabledRemoteController.
        /// </summary>
        private bool _commandEnabledRemoteController;
        /// <summary>
        /// Enable state of the remote controller, written as bit 2 of byte 3 in every buffer. It
        /// starts true.
        /// </summary>
        private bool _enabledRemoteController;
        /// <summary>
        /// Accelerometer full scale per slot, packed two bits per slot into bytes 7-11 and, for
        /// unreserved slots, into display bytes 91-95.
        /// </summary>
        internal readonly AccelerometerFullScale[] _accelerometerFullScale;
        /// <summary>
        /// Gyroscope full scale per slot, packed two bits per slot into bytes 12-16 and, for
        /// unreserved slots, into display bytes 96-100.
        /// </summary>
        internal readonly GyroscopeFullScale[] _gyroscopeFullScale;
        /// <summary>
        /// Acquisition mode per slot. It becomes the 2-bit codes in bytes 25-29 and chooses which
        /// acquisition setting is shown for the slot in display bytes 81-89.
        /// </summary>
        private readonly SensorMode[] _sensorType;
        /// <summary>
        /// Model per slot, shown as a 4-bit nibble in display bytes 71-79 unless the slot is
        /// reserved by an insole.
        /// </summary>
        internal readonly SensorModel[] _sensorId;
        /// <summary>
        /// Acquisition settings shared by all sensors of a kind, set by
        /// SetCaptureConfigurationParameters and encoded as single bytes 4, 5 and 6.
        /// </summary>
        internal ImuAcqXType _imuAcqType;
        internal EmgAcqXType _emgAcqType;
        internal EmgImuAcqXType _emgImuAcqType;
        /// <summary>
        /// Enable state of insole 1 and insole 2. It sets bits 3 and 4 of byte 3 and decides which
        /// sensor slots the insoles reserve.
        /// </summary>
        private bool[] _enabledInsole;
        /// <summary>
        /// Strobe target flags for the two insoles; bits 3 and 4 of byte 24 need both this and the
        /// matching _enabledInsole entry.
        /// </summary>
        private readonly bool[] _commandEnabledInsole;
        /// <summary>
        /// Full scale shared by both insoles: written reversed into the top bits of bytes 11 and
        /// 16, and used for reserved slots in display bytes 91-100.
        /// </summary>
        internal AccelerometerFullScale _insoleAccelerometerFullScale;
        internal GyroscopeFullScale _insoleGyroscopeFullScale;
        internal readonly SensorModel[] _insoleId;
        /// <summary>
        /// Insole acquisition type: encoded in byte 34, shown for reserved slots in display bytes
        /// 81-89, and choosing how many slots each insole reserves.
        /// </summary>
        internal InsoleRfAcqType _insoleRfAcqType;
        /// <summary>
        /// Only PROPRIETARY_PROTOCOL makes insoles reserve sensor slots; with any other protocol
        /// the reservation map stays all false.
        /// </summary>
        private InsoleRfProtocol _insoleRfProtocol;
        /// <summary>
        /// Marks sensor slots reserved by an enabled insole. Reserved slots are left out of bytes
        /// 1-3, are shown as the Insole model on the display, and have commands redirected to their
        /// insole. It is rebuilt only by EnableInsole and SetCaptureConfigurationParameters.
        /// </summary>
        private bool[] _sensorUsedByInsole;

        /// <summary>
        /// When true, EncodeSleepModeBits sets bit 0 of byte 0 in every buffer built, not only in
        /// the fast-sleep command itself.
        /// </summary>
        private bool _fastSleepEnabled;

        /// <summary>
        /// Starts with every sensor and insole disabled, the remote controller enabled, no slot
        /// reserved and the BT insole protocol, so nothing is reserved until a capture
        /// configuration selects PROPRIETARY_PROTOCOL with an insole enabled. Arrays are sized 18
        /// and 2 here and never resized, so every loop bound in the class relies on these sizes.
        /// </summary>
        internal XSensor(XDevice device)
        {
            _disposed = false;
            IsDisposing = false;

            _device = device;

            _enabledSensor = new bool[18];
            _commandEnabledSensor = new bool[18];
            _enabledRemoteController = true;
            _commandEnabledRemoteController = false;
            _fastSleepEnabled = false;

            _sensorType = new SensorMode[18];
            _sensorId = new SensorModel[18];
            _accelerometerFullScale = new AccelerometerFullScale[18];
            _gyroscopeFullScale = new GyroscopeFullScale[18];

            _sensorUsedByInsole = new bool[18];

            // Per-slot defaults: EMG mode, Undefined model, g_2 accelerometer and dps_1000
            // gyroscope full scale, which encode as code 0 for the accelerometer and code 2 for
            // the gyroscope.
            for (int i = 0; i < 18; i++)
            {
                _enabledSensor[i] = false;
                _commandEnabledSensor[i] = false;
                _sensorType[i] = SensorMode.EMG_SENSOR;
                _sensorId[i] = SensorModel.Undefined;
                _accelerometerFullScale[i] = AccelerometerFullScale.g_2;
                _gyroscopeFullScale[i] = GyroscopeFullScale.dps_1000;
                _sensorUsedByInsole[i] = false;
            }

            _enabledInsole = new bool[2];
            _commandEnabledInsole = new bool[2];
            _insoleId = new SensorModel[2];

            for (int i = 0; i < 2; i++)
            {
                _enabledInsole[i] = false;
                _commandEnabledInsole[i] = false;
                _insoleId[i] = SensorModel.Undefined;
            }

            // Default shared acquisition types; they encode as 0x00 in byte 4, 0x05 in byte 5,
            // 0x02 in byte 6 and 0x00 in byte 34.
            _emgAcqType = EmgAcqXType.Emg_2kHz;
            _imuAcqType = ImuAcqXType.RawAccGyroMagData_400Hz;
            _emgImuAcqType = EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz;
            _insoleRfAcqType = InsoleRfAcqType.Insole_100Hz;
            _insoleAccelerometerFullScale = AccelerometerFullScale.g_2;
            _insoleGyroscopeFullScale = GyroscopeFullScale.dps_1000;
            _insoleRfProtocol = InsoleRfProtocol.BT_PROTOCOL;
        }

        /// <summary>
        /// Puts the sensor in "SYSTEM OFF" mode
        /// <para>In this mode the current consumption of the sensor drops to its minimum and most of the sensor components are turned off including the RF component (Bluetooth transceiver).
        /// All configuration parameters, however, are saved in a special memory area so that the full sensor configuration can be reloaded at wake-up.
        /// In order to exit this mode the user has to tap directly on the front of the sensor that will directly turn on the device
        /// or select the device of interest inside the Fast Sleep screen application and click the start button to wake up the device</para>
        /// <para>This method is only applicable to devices with a new specification</para>
        /// </summary>
        public void EnableFastSleepMode()
        {
            // The flag is stored before the send, so if the send fails it stays set and every
            // later buffer still carries the sleep bit. The strobe command is NoOperation, so
            // besides bit 0 of byte 0 the buffer only restates the current configuration.
            if (_device.IsActionAllowed(DeviceAction.SetSensorSleepMode))
            {
                _fastSleepEnabled = true;

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                // Each buffer starts as 181 zero bytes and each encoder writes only its own bytes
                // (0, 1-3, 4-6, 7-11, 12-16, 17-18, 22-24, 25-29, 34), so these calls do not
                // overlap. Bytes 22-24 come from the _commandEnabled flags as the last method that
                // rebuilt them left them.
                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // SendSensorCommandBuffer returns an error code instead of throwing; any
                // non-Success value, including a readback mismatch, is wrapped in a
                // DaqDeviceException that carries it.
                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetSensorSleepMode, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetSensorSleepMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Puts the device out of "SYSTEM OFF" mode
        /// <para>This method is intended to be used in conjunction with EnableFastSleep() method</para>
        /// <para>This method is only applicable to devices with a new specification</para>
        /// </summary>
        public void DisableFastSleepMode()
        {
            if (_device.IsActionAllowed(DeviceAction.SetSensorSleepMode))
            {
                // Clearing the flag only stops later buffers from setting bit 0 of byte 0; this
                // send is the one that carries the cleared bit to the device.
                _fastSleepEnabled = false;

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetSensorSleepMode, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetSensorSleepMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Enables the specified sensor or all the connected sensors
        /// <para>Method not applicable to footswitch devices</para>
        /// </summary>
        /// <param name="sensor">Sensor number. 0=All Sensors, x=only the xth sensor</param>
        public void Enable(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                // Accepted sensor numbers run from 0 to InstalledSensors. Anything else returns
                // without sending and without an exception, so a caller cannot tell an ignored
                // request from a successful one.
                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor <= installedSensors && sensor >= 0)
                {

                    if (sensor == 0)
                    {
                        // Sensor 0 covers only the installed slots, and a slot reserved by an
                        // insole gets false. Example: 18 installed, insole 1 enabled with
                        // InsoleHighRes_100Hz under the proprietary protocol, so indices 14 and 16
                        // are reserved: sensors 15 and 17 end up disabled and the other 16
                        // enabled.
                        for (int i = 0; i < installedSensors; i++)
                            _enabledSensor[i] = !_sensorUsedByInsole[i];
                    }
                    else
                    {
                        // A single sensor n writes index n - 1. If that slot is reserved the value
                        // written is false, so asking to enable a reserved sensor leaves it
                        // disabled.
                        _enabledSensor[sensor - 1] = !_sensorUsedByInsole[sensor - 1];
                    }
                }
                else
                {
                    return;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Disables the specified sensor or all the connected sensors
        /// </summary>
        /// <param name="sensor">Sensor number. 0=All Sensors, x=only the xth sensor</param>
        public void Disable(int sensor)
        {

            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor <= installedSensors && sensor >= 0)
                {

                    // Sensor 0 clears all 18 slots, not only the installed ones; a single sensor n
                    // clears index n - 1.
                    if (sensor == 0)
                    {
                        for (int i = 0; i < 18; i++)
                            _enabledSensor[i] = false;
                    }
                    else
                    {
                        _enabledSensor[sensor - 1] = false;
                    }
                }
                else
                {
                    return;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Enables the specified insole or both of them.
        /// <para>Only applicable to footswitch devices</para>
        /// </summary>
        /// <param name="insole">Insole: 0=All Insoles, 1=Left insole, 2=Right insole</param>
        public void EnableInsole(int insole)
        {
            // Insoles share the EnableDisableSensor permission with ordinary sensors. Accepted
            // values are 0 (both), 1 and 2; others return without sending.
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                //Verify Parameters
                if (insole <= 2 && insole >= 0)
                {

                    if (insole == 0)
                    {
                        for (int i = 0; i < 2; i++)
                            _enabledInsole[i] = true;
                    }
                    else
                    {
                        _enabledInsole[insole - 1] = true;
                    }
                }
                else
                {
                    return;
                }

                // The reservation map is rebuilt from scratch on every call, from the insole
                // enable flags plus the insole protocol and acquisition type last stored by
                // SetCaptureConfigurationParameters.
                for (int i = 0; i < 18; i++)
                    _sensorUsedByInsole[i] = false;

                if (_insoleRfProtocol == InsoleRfProtocol.PROPRIETARY_PROTOCOL)
                {
                    switch (_insoleRfAcqType)
                    {
                        // Insole_100Hz reserves one slot per insole: index 16 (sensor 17) for
                        // insole 1 and index 17 (sensor 18) for insole 2.
                        case InsoleRfAcqType.Insole_100Hz:
                            if (_enabledInsole[0])
                                _sensorUsedByInsole[16] = true;

                            if (_enabledInsole[1])
                                _sensorUsedByInsole[17] = true;
                            break;
                        // The other listed acquisition types reserve two slots per insole: insole
                        // 1 takes indices 14 and 16 (sensors 15 and 17), insole 2 takes 15 and 17
                        // (sensors 16 and 18). An acquisition type not listed reserves nothing.
                        case InsoleRfAcqType.InsoleHighRes_100Hz:
                        case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                        case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                        case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                            if (_enabledInsole[0])
                            {
                                _sensorUsedByInsole[14] = true;
                                _sensorUsedByInsole[16] = true;
                            }

                            if (_enabledInsole[1])
                            {
                                _sensorUsedByInsole[15] = true;
                                _sensorUsedByInsole[17] = true;
                            }
                            break;
                    }
                }

                // Reserved slots are switched off as ordinary sensors, so bytes 22-24 never target
                // them directly. While they stay reserved, Enable also writes false for them.
                for (int i = 0; i < 18; i++)
                {
                    if (_sensorUsedByInsole[i])
                        _enabledSensor[i] = false;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableInsole, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableInsole, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Disables the specified insole or both of them
        /// <para>Only applicable to footswitch devices</para>
        /// </summary>
        /// <param name="insole">Insole: 0=All Insoles, 1=Left insole, 2=Right insole</param>
        public void DisableInsole(int insole)
        {
            // Only the insole flags change. _sensorUsedByInsole keeps the slots reserved by the
            // last EnableInsole or SetCaptureConfigurationParameters, so those slots stay out of
            // bytes 1-3 and Enable keeps writing false for them until the map is rebuilt.
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                //Verify Parameters
                if (insole <= 2 && insole >= 0)
                {

                    if (insole == 0)
                    {
                        for (int i = 0; i < 2; i++)
                            _enabledInsole[i] = false;
                    }
                    else
                    {
                        _enabledInsole[insole - 1] = false;
                    }
                }
                else
                {
                    return;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableInsole, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableInsole, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Enables the connected remote controller that allow to launch a capture sessions using the sensor commands pair sequence.
        /// <para>Method not applicable to footswitch devices</para>
        /// </summary>
        public void EnableRemoteController()
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                // Sets bit 2 of byte 3 in this and every later buffer. Whether a strobe command
                // also targets the remote is decided separately by _commandEnabledRemoteController
                // in byte 24.
                _enabledRemoteController = true;

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableRemoteControl, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableRemoteControl, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Disables the connected remote controller so that the capture session start is controlled by the software application
        /// <para>Method not applicable to footswitch devices</para>
        /// </summary>
        public void DisableRemoteController()
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                // Clearing this also drops the remote from byte 24 in later commands, because that
                // bit needs both remote flags.
                _enabledRemoteController = false;

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableRemoteControl, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableRemoteControl, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Configures the display gadget to display the sensor signals of interest
        /// </summary>
        public void ConfigureDisplay()
        {
            // Uses the ConfigureSensor permission. The UpdateDisplayConfiguration strobe is sent
            // with bytes 70-180 filled, and no ResetSensorCommand follows, so the strobe stays in
            // the device buffer until the next send rewrites bytes 17-18.
            if (_device.IsActionAllowed(DeviceAction.ConfigureSensor))
            {
                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.UpdateDisplayConfiguration, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);
                // Only this command fills bytes 70-180; every other buffer leaves them zero. These
                // bytes lie outside the 20 bytes compared on readback, so a wrong display byte
                // does not cause a send error.
                EncodeStrobeCommandDisplayConfigurationBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

        }

        /// <summary>
        /// Sets the given sensor configuration
        /// <para>Method not applicable to footswitch devices</para>
        /// </summary>
        /// <param name="sensorConfiguration">Sensor Configuration</param>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        public void Configure(ISensorConfiguration sensorConfiguration, int sensor)
        {
            // The configuration object is checked and may be rewritten in place before anything is
            // stored, so the caller's object sees those changes even when the call later returns
            // early or throws.
            if (_device.IsActionAllowed(DeviceAction.ConfigureSensor))
            {
                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                //Set Sensor Model
                switch (sensorConfiguration.SensorModel)
                {
                    case SensorModel.Undefined:
                        break;
                    case SensorModel.PicoLite:
                        break;
                    case SensorModel.Pico_EmgImu:
                        break;
                    case SensorModel.Mini_EmgImu:
                        sensorConfiguration.SensorModel = SensorModel.Undefined;
                        break;
                    case SensorModel.Imu:
                        break;
                    case SensorModel.MiniPicoImuWavePlus:
                        break;
                    case SensorModel.Fsw:
                        break;
                    case SensorModel.Gp_Analog:
                        break;
                    case SensorModel.PicoBT_Emg:
                        sensorConfiguration.SensorModel = SensorModel.Undefined;
                        break;
                    case SensorModel.Insole:
                        break;
                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationSensorId);
                }


                // FSW_SENSOR is replaced by EMG_SENSOR on the caller's object, so FSW_SENSOR is
                // never stored as a slot mode through this method. Unlisted modes throw
                // WrongSensorConfigurationSensorType.
                switch (sensorConfiguration.SensorMode)
                {
                    case SensorMode.INERTIAL_SENSOR:
                        break;
                    case SensorMode.EMG_SENSOR:
                        break;
                    case SensorMode.FSW_SENSOR:
                        sensorConfiguration.SensorMode = SensorMode.EMG_SENSOR;
                        break;
                    case SensorMode.ANALOG_GP_SENSOR:
                        break;
                    case SensorMode.EMG_INERTIAL_SENSOR:
                        break;
                    case SensorMode.EMG_ACC_SENSOR:
                        break;
                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationSensorType);
                }

                // Only the four listed full scales pass, so values stored through this method
                // always map to one of the 2-bit codes 0-3 in the encoders.
                switch (sensorConfiguration.AccelerometerFullScale)
                {
                    case AccelerometerFullScale.g_2:
                        break;
                    case AccelerometerFullScale.g_4:
                        break;
                    case AccelerometerFullScale.g_8:
                        break;
                    case AccelerometerFullScale.g_16:
                        break;
                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationAccelerometerFullScale);
                }
                switch (sensorConfiguration.GyroscopeFullScale)
                {
                    case GyroscopeFullScale.dps_250:
                        break;
                    case GyroscopeFullScale.dps_500:
                        break;
                    case GyroscopeFullScale.dps_1000:
                        break;
                    case GyroscopeFullScale.dps_2000:
                        break;
                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationGyroscopeFullScale);
                }

                // The range check runs after validation: an out-of-range sensor returns without
                // storing or sending, but an invalid configuration still throws and may already
                // have had its model or mode rewritten.
                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor <= installedSensors && sensor >= 0)
                {

                    if (sensor == 0)
                    {
                        // Sensor 0 writes all 18 slots, including those above InstalledSensors; a
                        // single sensor n writes index n - 1.
                        for (int i = 0; i < 18; i++)
                        {
                            _sensorId[i] = sensorConfiguration.SensorModel;
                            _sensorType[i] = sensorConfiguration.SensorMode;
                            _accelerometerFullScale[i] = sensorConfiguration.AccelerometerFullScale;
                            _gyroscopeFullScale[i] = sensorConfiguration.GyroscopeFullScale;
                        }
                    }
                    else
                    {
                        _sensorId[sensor - 1] = sensorConfiguration.SensorModel;
                        _sensorType[sensor - 1] = sensorConfiguration.SensorMode;
                        _accelerometerFullScale[sensor - 1] = sensorConfiguration.AccelerometerFullScale;
                        _gyroscopeFullScale[sensor - 1] = sensorConfiguration.GyroscopeFullScale;
                    }

                }
                else
                {
                    return;
                }

                // The new values reach the device only through bytes 7-16 and 25-29. The model set
                // in _sensorId is not part of this buffer and appears only in the display bytes
                // that ConfigureDisplay sends.
                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Gets the given sensor configuration
        /// <para>Configuration parameters: SensorModel, SensorMode, AccelerometerFullScale, GyroscopeFullScale</para>
        /// <para>Method not applicable to footswitch devices</para>
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        /// <returns>Sensor Configuration</returns>
        public ISensorConfiguration Configuration(int sensor)
        {
            // Uses the separate GetSensorConfiguration permission and sends nothing; it reports
            // the host-side copy, not values read from the sensor.
            if (_device.IsActionAllowed(DeviceAction.GetSensorConfiguration))
            {
                int installedSensors = _device.InstalledSensors;

                // Unlike the setters, 0 is not accepted here: 0 and out-of-range numbers fall
                // through to the else branch.
                if (sensor <= installedSensors && sensor > 0)
                {
                    ISensorConfiguration sensorConfiguration = new SensorConfiguration
                    {
                        SensorModel = _sensorId[sensor - 1],
                        SensorMode = _sensorType[sensor - 1],
                        AccelerometerFullScale = _accelerometerFullScale[sensor - 1],
                        GyroscopeFullScale = _gyroscopeFullScale[sensor - 1]
                    };

                    return sensorConfiguration;
                }
                else
                {
                    // The fallback is a fixed record (Undefined, FSW_SENSOR, g_2, dps_250), not an
                    // exception, so callers must compare against it to detect a rejected sensor
                    // number.
                    ISensorConfiguration sensorConfiguration = new SensorConfiguration
                    {
                        SensorModel = SensorModel.Undefined,
                        SensorMode = SensorMode.FSW_SENSOR,
                        AccelerometerFullScale = AccelerometerFullScale.g_2,
                        GyroscopeFullScale = GyroscopeFullScale.dps_250
                    };
                    return sensorConfiguration;
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Starts the capture session elecrode impedance check
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        public void CheckElectrodeImpedance_Start(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {

            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sensor attachment check
        /// <para>Returns the sensor attachments report for the requested sensors</para>
        /// <para>Warning: the method can return unreliable results if the sensors are not attached directly to the skin over the muscle of interest and if the sensors are charging</para>
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        /// <returns>Each positon of the returned array is the attachment report for the associated sensor</returns>
        public SensorCheckReport[] CheckElectrodeImpedance_Check(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {
                //SyvaVik doesn't have the impedance check functionality so the only valid value for all the position of the array is SensorCheckReport.NoDetected (Higher than 700K ohms)
                SensorCheckReport[] sensorCommandReports = new SensorCheckReport[18];
                // Every one of the 18 entries is NotExecuted for any sensor argument, and no
                // command is sent.
                for (int i = 0; i < 18; i++)
                    sensorCommandReports[i] = SensorCheckReport.NotExecuted;

                return sensorCommandReports;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Ends the capture session electrode impedance check
        /// </summary>
        public void CheckElectrodeImpedance_Reset()
        {
            if (_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {

            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Polls the per-sensor report after a strobe command: exactly 30 reads of
        /// CMD_GET_SENSOR_CMD_REPORT, 100 ms apart, each passed to IsCommandProperlyExecuted, which
        /// overwrites the entries of the checked sensors. All 30 polls run whatever the results, so
        /// a call takes about 3 s. It returns early only with the transport error of a failed read,
        /// and otherwise Success. The caller's array must hold at least 18 entries.
        /// </summary>
        private DeviceError CheckSensorsCommandReports(int sensor, SensorCheckReport[] sensorCommandReports)
        {
            DeviceError digitalCommandDataReport;
            Byte[] sensorCommandBuffer = new byte[181];

            int attemps = 0;
            bool attemptSucceed = true;

            // Entries for slots that are never checked keep NotExecuted.
            for (int i = 0; i < 18; i++)
                sensorCommandReports[i] = SensorCheckReport.NotExecuted;

            do
            {
                // The same 181-byte array is passed by ref on each read, so each report replaces
                // the previous contents before they are checked.
                if ((digitalCommandDataReport = _device.SendCommand(XCommand.CMD_GET_SENSOR_CMD_REPORT, ref sensorCommandBuffer)) != DeviceError.Success)
                    return digitalCommandDataReport;

                // The bool result is not used here; the outcome is only what the call writes into
                // sensorCommandReports, and later polls overwrite earlier ones, so the array ends
                // with the results of the last poll.
                IsCommandProperlyExecuted(sensorCommandBuffer, sensor, sensorCommandReports);

                Thread.Sleep(100);

                attemps++;
                // attemps reaches 30 after the thirtieth poll and its sleep, which ends the loop.
                if (attemps >= 30) attemptSucceed = false;
            } while (attemptSucceed);

            return DeviceError.Success;
        }

        /// <summary>
        /// Reads acknowledgement bits from bytes 30 and 31 of a report and marks each checked slot
        /// Passed or Failed; it returns false when any checked slot failed. sensor must be 0 to 18,
        /// because 1 to 18 index the arrays directly with sensor - 1.
        /// </summary>
        private bool IsCommandProperlyExecuted(byte[] sensorCommandBuffer, int sensor, SensorCheckReport[] sensorCommandReports)
        {
            int i;
            bool[] sensorsChecked = new bool[18];

            for (i = 0; i < 18; i++)
                sensorsChecked[i] = false;

            // Sensor 0 checks every enabled slot; a number n checks only slot n - 1, and only when
            // that slot is enabled.
            if (sensor == 0)
            {
                for (i = 0; i < 18; i++)
                    sensorsChecked[i] = _enabledSensor[i];
            }
            else
            {
                sensorsChecked[sensor - 1] = _enabledSensor[sensor - 1];
            }

            byte bitToCheck = 0x01;
            bool isSended = true;
            int j = 0;

            // Byte 30 holds one bit per slot for indices 0-7, bit 0 for index 0. Example: index 3
            // checked and byte 30 = 0x05 means bit 0x08 is clear, so index 3 is Failed and the
            // result becomes false.
            for (i = 0; i < 8; i++)
            {
                if (sensorsChecked[j])
                {
                    if ((sensorCommandBuffer[30] & bitToCheck) == 0)
                    {
                        isSended = false;
                        sensorCommandReports[j] = SensorCheckReport.Failed;
                    }
                    else
                        sensorCommandReports[j] = SensorCheckReport.Passed;
                }

                bitToCheck <<= 1;
                j++;
            }

            bitToCheck = 0x01;

            // j continues from 8, so byte 31 covers indices 8-15. Indices 16 and 17 get no result
            // from this method and keep whatever the caller's array held.
            for (i = 0; i < 8; i++)
            {
                if (sensorsChecked[j])
                {
                    if ((sensorCommandBuffer[31] & bitToCheck) == 0)
                    {
                        isSended = false;
                        sensorCommandReports[j] = SensorCheckReport.Failed;
                    }
                    else
                        sensorCommandReports[j] = SensorCheckReport.Passed;
                }

                bitToCheck <<= 1;
                j++;
            }

            return isSended;
        }

        /// <summary>
        /// Starts the process to retrieve the memory status
        /// </summary>
        public void GetMemoryStatus_Start(XStrobeCommandData strobeCommandData)
        {
            // The targets are rebuilt from the current enable state: slots above InstalledSensors
            // are cleared first so they drop out of bytes 22-24, and the remote controller and
            // both insoles follow their enable flags.
            if (_device.IsActionAllowed(DeviceAction.GetSensorMemoryStatus))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                int installedSensors = _device.InstalledSensors;

                for (int i = 0; i < installedSensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);

                // Only TrialId, TrialLen and TrialProtocol produce a Memory strobe. Any other
                // value leaves bytes 17 and 18 at zero, and the buffer is still sent.
                switch (strobeCommandData)
                {
                    case XStrobeCommandData.TrialId:
                        EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.Memory, XStrobeCommandData.TrialId);
                        break;
                    case XStrobeCommandData.TrialLen:
                        EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.Memory, XStrobeCommandData.TrialLen);
                        break;
                    case XStrobeCommandData.TrialProtocol:
                        EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.Memory, XStrobeCommandData.TrialProtocol);
                        break;
                }

                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // No reset follows here: the Memory request stays in the buffer until
                // GetMemoryStatus_Reset sends the NoOperation buffer.
                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorMemoryStatus, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorMemoryStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Finishes the process to retrieve the memory status
        /// </summary>
        public void GetMemoryStatus_Reset()
        {
            if (_device.IsActionAllowed(DeviceAction.GetSensorMemoryStatus))
            {
                // ResetSensorCommand rebuilds the buffer from current state with a NoOperation
                // strobe and bytes 22-24 left zero, so after this call no sensor is targeted.
                var digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorMemoryStatus, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorMemoryStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Ask the sensors to send pair setup report
        /// </summary>
        public void GetSensorInfo_Start()
        {
            // Same target selection as GetMemoryStatus_Start: installed enabled sensors, the
            // remote if enabled and both insoles by their enable flags.
            if (_device.IsActionAllowed(DeviceAction.GetSensorInfo))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                int installedSensors = _device.InstalledSensors;

                for (int i = 0; i < installedSensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // The HwFwVersion strobe is sent without data and stays in effect until
                // GetSensorInfo_Reset replaces it.
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.HwFwVersion, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorInfo, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorInfo, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Finishes the process to retrieve the sensor pair setup report
        /// </summary>
        public void GetSensorInfo_Reset()
        {
            if (_device.IsActionAllowed(DeviceAction.GetSensorInfo))
            {
                // Sends the same NoOperation buffer as GetMemoryStatus_Reset; only the permission
                // checked and the exception type differ.
                var digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorInfo, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorInfo, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Tells the sensor to turn on its red led
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        public void TurnLedOn(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus))
            {

            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnSensorLedOn, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Tells the sensor to turn off its red led
        /// </summary>
        public void TurnAllLedsOff()
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus))
            {

            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnAllSensorLedsOff, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Starts recording data into sensors’ internal memory
        /// </summary>
        public void StartMemoryRecording()
        {
            // Targets every enabled installed sensor, the remote if enabled and both insoles by
            // their enable flags, then sends the StartRec Memory strobe.
            if (_device.IsActionAllowed(DeviceAction.StartSensorMemoryRecording))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                int installedSensors = _device.InstalledSensors;

                for (int i = 0; i < installedSensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.Memory, XStrobeCommandData.StartRec);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // Send, wait, reset pattern shared by the memory, system-off, calibration and RF
                // commands. On a send failure the strobe is reset at once and the original error
                // is thrown; the reset's own result is not checked. On success the command stays
                // in the buffer for 2 s before ResetSensorCommand replaces it with NoOperation.
                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, digitalCommandBuffReport);
                }

                // Blocks the calling thread for 2 s.
                Thread.Sleep(2000);

                digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, digitalCommandBuffReport);
                }

                // The device state changes only after both the command and the reset succeeded; if
                // either one throws, the state is left as it was.
                _device.State = DeviceState.RemoteRecording;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Stops recording data into sensors’ internal memory
        /// </summary>
        public void StopMemoryRecording()
        {
            // Same targets and sequence as StartMemoryRecording, with StopRec as the Memory data.
            if (_device.IsActionAllowed(DeviceAction.StopSensorMemoryRecording))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                int installedSensors = _device.InstalledSensors;

                for (int i = 0; i < installedSensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.Memory, XStrobeCommandData.StopRec);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, digitalCommandBuffReport);
                }

                Thread.Sleep(2000);

                digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, digitalCommandBuffReport);
                }

                // Idle is set only after both the stop command and its reset succeeded.
                _device.State = DeviceState.Idle;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Deletes data in sensors’ internal memory
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        public void FormatMemory(int sensor)
        {
            // All command targets start cleared, so a single-sensor format reaches only that
            // sensor, and only if it is enabled.
            if (_device.IsActionAllowed(DeviceAction.FormatSensorMemory))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor <= installedSensors && sensor >= 0)
                {

                    // Sensor 0 targets every enabled installed sensor, the remote if enabled and
                    // both insoles by their enable flags.
                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedSensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }

                        _commandEnabledRemoteController = _enabledRemoteController;

                        for (int i = 0; i < 2; i++)
                            _commandEnabledInsole[i] = _enabledInsole[i];
                    }
                    else
                    {
                        // Example: sensor 4 with index 3 enabled sets only bit 3 of byte 22. If
                        // index 3 is disabled, bytes 22-24 are all zero and the Format strobe is
                        // still sent, targeting nothing. The insoles stay untargeted on this
                        // branch.
                        if (_enabledSensor[sensor - 1])
                            _commandEnabledSensor[sensor - 1] = true;

                        _commandEnabledRemoteController = false;
                    }
                }
                else
                {
                    return;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.Memory, XStrobeCommandData.Format);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, digitalCommandBuffReport);
                }

                Thread.Sleep(2000);

                digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, digitalCommandBuffReport);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Puts the sensor in "SYSTEM OFF" mode
        /// <para>In this mode the current consumption of the sensor drops to its minimum and most of the sensor components are turned off including the RF component (Bluetooth transceiver).
        /// All configuration parameters, however, are saved in a special memory area so that the full sensor configuration can be reloaded at wake-up.
        /// In order to exit this mode the user has to tap directly on the front of the sensor that will directly turn on the device
        /// or select the device of interest inside the Fast Sleep screen application and click the start button to wake up the device</para>
        /// </summary>
        /// <param name="sensor">Sensor number. 0=All Sensors, x=only the xth sensor</param>
        public void GoToSystemOff(int sensor)
        {
            // Command targets start cleared, as in FormatMemory; out-of-range numbers return
            // without sending.
            if (_device.IsActionAllowed(DeviceAction.GoToSensorSystemOff))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor <= installedSensors && sensor >= 0)
                {

                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedSensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }

                        for (int i = 0; i < 2; i++)
                            _commandEnabledInsole[i] = _enabledInsole[i];

                        // Unlike FormatMemory, sensor 0 never targets the remote controller here;
                        // insoles follow their enable flags.
                        _commandEnabledRemoteController = false;
                    }
                    else
                    {
                        // A single sensor is targeted only if enabled; the insoles stay
                        // untargeted, even for a slot they reserve.
                        if (_enabledSensor[sensor - 1])
                            _commandEnabledSensor[sensor - 1] = true;

                        _commandEnabledRemoteController = false;
                    }
                }
                else
                {
                    return;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // The GoToSystemOff strobe follows the same 2 s send-then-reset sequence as the
                // memory commands.
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.GoToSystemOff, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGoToSensorSystemOff, digitalCommandBuffReport);
                }

                Thread.Sleep(2000);

                digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGoToSensorSystemOff, digitalCommandBuffReport);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGoToSensorSystemOff, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Calibrate EMG offset only applicable to IM sensors with EMG acquisition mode (IM)
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        public void CalibrateEmgOffset(int sensor)
        {
            // Targets follow the FormatMemory pattern, except for how the insoles are handled
            // below.
            if (_device.IsActionAllowed(DeviceAction.CalibrateEmgOffset))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor <= installedSensors && sensor >= 0)
                {

                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedSensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }

                        // Sensor 0 targets the remote if enabled, but the insoles stay untargeted
                        // because their flags are not copied on this branch.
                        _commandEnabledRemoteController = _enabledRemoteController;
                    }
                    else
                    {
                        if (_enabledSensor[sensor - 1])
                            _commandEnabledSensor[sensor - 1] = true;

                        _commandEnabledRemoteController = false;
                    }
                }
                else
                {
                    return;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // CalibrateEmg is sent without data and released with the usual 2 s
                // send-then-reset sequence.
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.CalibrateEmg, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorEmg, digitalCommandBuffReport);
                }

                Thread.Sleep(2000);

                digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorEmg, digitalCommandBuffReport);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorEmg, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Tells the specified sensor or all the connected sensors to enable the Wi-Fi interface so they act like Wi-Fi AP
        /// <para>Only method needed to enable the Wi-Fi interface, no method to disable it</para>
        /// <para>If one of the sensors have the Wi-Fi already enabled all the sensors won’t be able to enable the Wi-Fi</para>
        /// <para>Method not applicable to footswitch devices  trying to enable the Wi-Fi of one of the insoles but can be issued to the sensors interacting with the insole devices</para>
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor, 19=Remote controller</param>
        public void EnableWiFi(int sensor)
        {
            // Command targets start cleared. Sensor 19 is accepted here in addition to 0 to
            // InstalledSensors.
            if (_device.IsActionAllowed(DeviceAction.EnableSensorWiFi))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor <= installedSensors && sensor >= 0)
                {

                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedSensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }

                        // Sensor 0 targets every enabled installed sensor, the remote if enabled
                        // and both insoles by their enable flags.
                        _commandEnabledRemoteController = _enabledRemoteController;

                        for (int i = 0; i < 2; i++)
                            _commandEnabledInsole[i] = _enabledInsole[i];
                    }
                    else
                    {
                        //If sensor belongs to insole to enable Wi-Fi must send command using the insole
                        if (!_sensorUsedByInsole[sensor - 1])
                        {
                            if (_enabledSensor[sensor - 1])
                                _commandEnabledSensor[sensor - 1] = true;
                        }
                        else
                        {
                            // A reserved slot is reached through its insole: indices 14 and 16
                            // (sensors 15 and 17) map to insole 1, indices 15 and 17 map to insole
                            // 2. Example: sensor 17 reserved under Insole_100Hz sets
                            // _commandEnabledInsole[0]. The slot's own bit stays clear, and byte
                            // 24 shows the insole only if that insole is enabled.
                            if (sensor - 1 == 14 || sensor - 1 == 16)
                                _commandEnabledInsole[0] = true;

                            if (sensor - 1 == 15 || sensor - 1 == 17)
                                _commandEnabledInsole[1] = true;
                        }

                        _commandEnabledRemoteController = false;
                    }
                }
                else if (sensor == 19)
                {
                    // 19 is reached only after failing the range check above, and it targets just
                    // the remote controller, if enabled.
                    _commandEnabledRemoteController = _enabledRemoteController;
                }
                else
                {
                    return;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // The Wi-Fi request travels as a Memory strobe with EnableWiFi data and is not
                // reset here; DisableWiFi sends the NoOperation buffer that ends it.
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.Memory, XStrobeCommandData.EnableWiFi);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorWiFi, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorWiFi, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Finishes the process of telling the sensors to enable the Wi-Fi interface
        /// </summary>
        public void DisableWiFi()
        {
            if (_device.IsActionAllowed(DeviceAction.DisableWiFi))
            {
                // Uses the separate DisableWiFi permission and sends the same NoOperation buffer
                // as the other _Reset methods.
                var digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorWiFi, digitalCommandBuffReport);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorWiFi, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Calibrate accelerometer offset only applicable to IM sensors
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        public void CalibrateImuOffset(int sensor)
        {
            // Targets follow EnableWiFi: sensor 0 means every enabled installed sensor plus the
            // remote and insoles by their flags, and a reserved slot is redirected to its insole.
            if (_device.IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor <= installedSensors && sensor >= 0)
                {

                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedSensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }

                        _commandEnabledRemoteController = _enabledRemoteController;

                        for (int i = 0; i < 2; i++)
                            _commandEnabledInsole[i] = _enabledInsole[i];
                    }
                    else
                    {
                        //If sensor belongs to insole to calibrate must send command using the insole
                        if (!_sensorUsedByInsole[sensor - 1])
                        {
                            if (_enabledSensor[sensor - 1])
                                _commandEnabledSensor[sensor - 1] = true;
                        }
                        else
                        {
                            if (sensor - 1 == 14 || sensor - 1 == 16)
                                _commandEnabledInsole[0] = true;

                            if (sensor - 1 == 15 || sensor - 1 == 17)
                                _commandEnabledInsole[1] = true;
                        }

                        _commandEnabledRemoteController = false;
                    }
                }
                else
                {
                    return;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // CalibrateImu with TrialId data is what separates this from CalibrateGyroOffset,
                // which sends CalibrateImu with TrialLen; both check the CalibrateImuOffset
                // permission.
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.CalibrateImu, XStrobeCommandData.TrialId);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, digitalCommandBuffReport);
                }

                Thread.Sleep(2000);

                digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, digitalCommandBuffReport);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Calibrate gyroscope offset only applicable to IM sensors with full scale of the gyroscope on any other value other than 2000dps
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        public void CalibrateGyroOffset(int sensor)
        {
            // Same permission and target selection as CalibrateImuOffset, including the insole
            // redirection for reserved slots.
            if (_device.IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor <= installedSensors && sensor >= 0)
                {

                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedSensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }

                        _commandEnabledRemoteController = _enabledRemoteController;

                        for (int i = 0; i < 2; i++)
                            _commandEnabledInsole[i] = _enabledInsole[i];
                    }
                    else
                    {
                        //If sensor belongs to insole to calibrate must send command using the insole
                        if (!_sensorUsedByInsole[sensor - 1])
                        {
                            if (_enabledSensor[sensor - 1])
                                _commandEnabledSensor[sensor - 1] = true;
                        }
                        else
                        {
                            if (sensor - 1 == 14 || sensor - 1 == 16)
                                _commandEnabledInsole[0] = true;

                            if (sensor - 1 == 15 || sensor - 1 == 17)
                                _commandEnabledInsole[1] = true;
                        }

                        _commandEnabledRemoteController = false;
                    }
                }
                else
                {
                    return;
                }

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // TrialLen data selects the gyroscope variant of the CalibrateImu strobe; the 2 s
                // send-then-reset sequence is unchanged.
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.CalibrateImu, XStrobeCommandData.TrialLen);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, digitalCommandBuffReport);
                }

                Thread.Sleep(2000);

                digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, digitalCommandBuffReport);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Tells the device to persist its current EMG and IMU calibration status.
        /// </summary>
        /// <param name="sensor">Sensor number.0=All Sensors, x=only the xth sensor</param>
        public void SaveMPStatus(int sensor)
        {
            // Availability is checked before permission, so a device without MPLStatusSaving
            // reports FunctionNotAvailable even when the action would also be disallowed.
            if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.MPLStatusSaving))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.FunctionNotAvailable);

            if (_device.IsActionAllowed(DeviceAction.SaveMPStatus))
            {
                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                // The buffer is built once and reused for every retry. The _commandEnabled flags
                // are not rebuilt here, so bytes 22-24 target whatever the last command that
                // rebuilt them chose.
                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.FactoryCalibration, XStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // The range check runs after the buffer is built but before anything is sent.
                // Out-of-range numbers throw SaveMPStatusNotAvailable instead of returning quietly
                // as most other methods do.
                int installedSensors = _device.InstalledSensors;

                //Verify Parameters
                if (sensor > installedSensors || sensor < 0)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.SaveMPStatusNotAvailable);
                }

                DeviceError err;
                int intentos = 0;

                // Up to 5 attempts with a 200 ms pause after each failure except the last.
                // Example: failures on attempts 1-4 and success on 5 give four pauses and no
                // exception; five failures throw with the error of attempt 5. Each attempt spends
                // about 3 s polling reports, so the worst case is around 16 s.
                do
                {
                    err = ExecuteSaveMPStatusCmd(sensorCommandBuffer, sensor);

                    intentos++;

                    //Wait to try again
                    if ((intentos < 5) && (err != DeviceError.Success))
                    {
                        Thread.Sleep(200);
                    }
                } while (intentos < 5 && err != DeviceError.Success);

                if (err != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, err);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// One attempt: send the prepared buffer, poll the per-sensor reports for the given sensor,
        /// then send the NoOperation reset. The first send error is returned as is. A polling error
        /// forces an immediate reset before it is returned.
        /// </summary>
        private DeviceError ExecuteSaveMPStatusCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);

            if (digitalCommandBuffReport != DeviceError.Success)
                return digitalCommandBuffReport;

            SensorCheckReport[] sensorCommandReports = new SensorCheckReport[18];
            digitalCommandBuffReport = CheckSensorsCommandReports(sensor, sensorCommandReports);

            if (digitalCommandBuffReport != DeviceError.Success)
            {
                ResetSensorCommand();

                // CommandNotExecutedByAllTheSensors is not returned from here: it falls through to
                // the second reset, so the attempt ends as Success when that reset works.
                if (digitalCommandBuffReport != DeviceError.CommandNotExecutedByAllTheSensors)
                    return digitalCommandBuffReport;
            }

            digitalCommandBuffReport = ResetSensorCommand();

            if (digitalCommandBuffReport != DeviceError.Success)
                return digitalCommandBuffReport;

            return DeviceError.Success;
        }

        /// <summary>
        /// Sets the sensors RF frequency and the receiver (gadget or base station) RF frequency
        /// <para>The sensors read their last correct RF from their NV memories so setting this frequency will be available the next time we play around with the sensors</para>
        /// <para>Only applicable to devices with 16 bits sensors</para>
        /// </summary>
        /// <param name="rfChannel">Frequency to change</param>
        public void ChangeSensorsRFChannel(RFChannel rfChannel)
        {
            // Targets every enabled installed sensor, the remote if enabled and both insoles by
            // their enable flags, so the whole set moves to the new channel together.
            if (_device.IsActionAllowed(DeviceAction.ChangeSensorRFChannel))
            {
                //Verify Sensors Enabled
                for (int i = 0; i < 18; i++)
                    _commandEnabledSensor[i] = false;

                int installedSensors = _device.InstalledSensors;

                for (int i = 0; i < installedSensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                //Digital Command Sensor Buffer Build
                byte[] sensorCommandBuffer = new byte[181];

                // Byte 18 is written before the encoders run, and EncodeStrobeCommandBits leaves
                // it alone for DataAlreadySet. Byte 18 lies inside the 20 bytes checked on
                // readback. Any channel other than the four listed throws WrongRFChannel before
                // anything is sent.
                switch (rfChannel)
                {
                    case RFChannel.RFChannel_0:
                        sensorCommandBuffer[18] = 0x02;
                        break;
                    case RFChannel.RFChannel_2:
                        sensorCommandBuffer[18] = 0x12;
                        break;
                    case RFChannel.RFChannel_8:
                        sensorCommandBuffer[18] = 0x42;
                        break;
                    case RFChannel.RFChannel_9:
                        sensorCommandBuffer[18] = 0x50;
                        break;
                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, DeviceError.WrongRFChannel);
                }

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // The RfChange strobe uses the same 2 s send-then-reset sequence. The reset buffer
                // writes the NoData value back into byte 18.
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.RfChange, XStrobeCommandData.DataAlreadySet);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, digitalCommandBuffReport);
                }

                Thread.Sleep(2000);

                digitalCommandBuffReport = ResetSensorCommand();
                if (digitalCommandBuffReport != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, digitalCommandBuffReport);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Copies into a caller-owned array, which must hold at least 18 entries; the caller
        /// receives a snapshot, not the live array.
        /// </summary>
        internal void GetEnabledSensors(bool[] enabledSensors)
        {
            for (int i = 0; i < 18; i++)
                enabledSensors[i] = _enabledSensor[i];
        }

        /// <summary>
        /// Same copy rule as GetEnabledSensors: the target array must hold at least 18 entries.
        /// </summary>
        internal void GetSensorType(SensorMode[] sensorType)
        {
            for (int i = 0; i < 18; i++)
                sensorType[i] = _sensorType[i];
        }

        /// <summary>
        /// Stores the capture settings, rebuilds the insole reservation map the same way
        /// EnableInsole does, then pushes the new state with ResetSensorCommand (NoOperation, no
        /// targets). There is no permission check. Unlike EnableInsole it does not clear
        /// _enabledSensor for newly reserved slots; bytes 1-3 still leave them out because
        /// EncodeEnabledSensorAndInsoleBits masks reserved slots.
        /// </summary>
        internal void SetCaptureConfigurationParameters(ICaptureConfiguration captureConfiguration)
        {
            DeviceError digitalCommandDataReport;

            _emgAcqType = captureConfiguration.EMG_AcqXType;
            _imuAcqType = captureConfiguration.IMU_AcqXType;
            _emgImuAcqType = captureConfiguration.EMG_IMU_AcqXType;
            _insoleRfAcqType = captureConfiguration.Insole_RfAcqType;
            _insoleAccelerometerFullScale = captureConfiguration.Insole_AccelerometerFullScale;
            _insoleGyroscopeFullScale = captureConfiguration.Insole_GyroscopeFullScale;
            _insoleRfProtocol = captureConfiguration.Insole_RfProtocol;

            // EnabledInsole must hold at least two entries; the insole enable state is replaced
            // here without going through EnableInsole.
            for (int i = 0; i < 2; i++)
                _enabledInsole[i] = captureConfiguration.EnabledInsole[i];

            for (int i = 0; i < 18; i++)
                _sensorUsedByInsole[i] = false;

            // Same reservation rules as EnableInsole: one slot per insole for Insole_100Hz, two
            // for the other listed types, none outside the proprietary protocol.
            if (_insoleRfProtocol == InsoleRfProtocol.PROPRIETARY_PROTOCOL)
            {
                switch (_insoleRfAcqType)
                {
                    case InsoleRfAcqType.Insole_100Hz:
                        if (_enabledInsole[0])
                            _sensorUsedByInsole[16] = true;

                        if (_enabledInsole[1])
                            _sensorUsedByInsole[17] = true;
                        break;
                    case InsoleRfAcqType.InsoleHighRes_100Hz:
                    case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                    case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                    case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                        if (_enabledInsole[0])
                        {
                            _sensorUsedByInsole[14] = true;
                            _sensorUsedByInsole[16] = true;
                        }

                        if (_enabledInsole[1])
                        {
                            _sensorUsedByInsole[15] = true;
                            _sensorUsedByInsole[17] = true;
                        }
                        break;
                }
            }

            // This is the only send in the method; a failure is thrown after all the new values
            // are already stored.
            if ((digitalCommandDataReport = ResetSensorCommand()) != DeviceError.Success)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, digitalCommandDataReport);
        }

        /// <summary>
        /// The lock makes a value set by Dispose on one thread visible to sends on another. Each
        /// send reads it once at its start, so a send already past the check still completes after
        /// Dispose.
        /// </summary>
        private bool IsDisposing
        {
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

        /// <summary>
        /// Sends a copy because SendCommand takes the array by ref and writes the returned contents
        /// into it; the original is then compared with the returned copy. The buffer must hold at
        /// least 181 bytes.
        /// </summary>
        private DeviceError SendSensorCommandBuffer(byte[] sensorCommandBuffer)
        {
            if (!IsDisposing)
            {
                DeviceError digitalCommandDataReport;

                byte[] sensorCommandBufferReadBack = new byte[181];
                for (int i = 0; i < 181; i++)
                    sensorCommandBufferReadBack[i] = sensorCommandBuffer[i];

                if ((digitalCommandDataReport = _device.SendCommand(XCommand.CMD_CONFIGURE_SENSOR, ref sensorCommandBufferReadBack)) != DeviceError.Success)
                    return digitalCommandDataReport;

                digitalCommandDataReport = CompareSensorCommandBufferValues(sensorCommandBuffer, sensorCommandBufferReadBack);

                return digitalCommandDataReport;
            }
            else
                return DeviceError.Success;
        }

        /// <summary>
        /// Rebuilds the buffer from current state with a NoOperation strobe.
        /// EncodeStrobeCommandEnabledSensorBits is not called, so bytes 22-24 stay zero and no
        /// sensor is targeted. The fast-sleep, enable, full-scale and acquisition bytes still carry
        /// the current values, so a reset also pushes any state changed since the last send.
        /// </summary>
        private DeviceError ResetSensorCommand()
        {
            if (!IsDisposing)
            {
                DeviceError digitalCommandDataReport;

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);

                if ((digitalCommandDataReport = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                    return digitalCommandDataReport;
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// Only bytes 0-19 are compared: sleep, enable, acquisition, full-scale and strobe bytes.
        /// Bytes 22-24, 25-29, 34 and the display bytes 70-180 are not checked. The first differing
        /// byte returns ReadingBackSensorCommandBuffer.
        /// </summary>
        private DeviceError CompareSensorCommandBufferValues(byte[] sensorCommandBuffer1, byte[] sensorCommandBuffer2)
        {
            for (int i = 0; i < 20; i++)
            {
                if (sensorCommandBuffer1[i] != sensorCommandBuffer2[i])
                {
                    return DeviceError.ReadingBackSensorCommandBuffer;
                }
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// Changes local state only. Nothing is sent, so the device sees the change with the next
        /// buffer built by any method.
        /// </summary>
        internal void DisableAllSensors()
        {
            for (int i = 0; i < 18; i++)
                _enabledSensor[i] = false;

        }

        /// <summary>
        /// Same slot rule as Enable(0), without a permission check and returning the error code
        /// instead of throwing. installedSensors must not exceed 18.
        /// </summary>
        internal DeviceError EnableAllTheInstalledSensors(int installedSensors, int installedFootSwSensors)
        {
            for (int i = 0; i < installedSensors; i++)
                _enabledSensor[i] = !_sensorUsedByInsole[i];

            //Digital Command Sensor Buffer Build
            byte[] sensorCommandBuffer = new byte[181];

            EncodeSleepModeBits(sensorCommandBuffer);
            EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);

            EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
            EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
            EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
            EncodeStrobeCommandBits(sensorCommandBuffer, XStrobeCommand.NoOperation, XStrobeCommandData.NoData);
            EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

            DeviceError digitalCommandBuffReport = SendSensorCommandBuffer(sensorCommandBuffer);
            if (digitalCommandBuffReport != DeviceError.Success)
                return digitalCommandBuffReport;

            return DeviceError.Success;
        }

        //Bytes 17,18
        private void EncodeStrobeCommandBits(byte[] sensorCommandBuffer, XStrobeCommand strobeCommand, XStrobeCommandData strobeCommandData)
        {
            // 017 and 018 are plain decimal 17 and 18, because C# has no octal literals. The
            // command value goes into byte 17 and the data value into byte 18, each cast to a
            // byte.
            sensorCommandBuffer[017] = (byte)strobeCommand;

            // DataAlreadySet keeps whatever the caller wrote into byte 18 beforehand, as
            // ChangeSensorsRFChannel does for its channel value.
            if (strobeCommandData != XStrobeCommandData.DataAlreadySet)
                sensorCommandBuffer[018] = (byte)strobeCommandData;
        }

        //Byte 0
        private void EncodeSleepModeBits(byte[] sensorCommandBuffer)
        {
            // OR only sets the bit, so a cleared flag depends on the buffer starting at zero;
            // every caller passes a freshly allocated array.
            if (_fastSleepEnabled)
                sensorCommandBuffer[000] |= (byte)(1 << 0);
        }

        //Bytes 22,23,24
        private void EncodeStrobeCommandEnabledSensorBits(byte[] sensorCommandBuffer)
        {
            // Same bit layout as bytes 1-3, but a slot counts only when both its enable flag and
            // its command flag are set, and reserved slots are not masked here. Example: indices 0
            // and 9 enabled, command flag set for 9 only, remote on in both flags, insole 1
            // enabled and targeted: byte 22 = 0x00, byte 23 = 0x02, byte 24 = 0x04 | 0x08 = 0x0C.
            byte bitToSet = 0x01;

            sensorCommandBuffer[022] = 0x00;

            for (int i = 0; i < 8; i++)
            {
                if (_enabledSensor[i] && _commandEnabledSensor[i])
                    sensorCommandBuffer[022] |= bitToSet;

                bitToSet <<= 1;
            }

            bitToSet = 0x01;
            sensorCommandBuffer[023] = 0x00;

            for (int i = 8; i < 16; i++)
            {
                if (_enabledSensor[i] && _commandEnabledSensor[i])
                    sensorCommandBuffer[023] |= bitToSet;

                bitToSet <<= 1;
            }

            bitToSet = 0x01;
            sensorCommandBuffer[024] = 0x00;

            //Byte 24 bits 0 and 1 are sensors 17 and 18
            for (int i = 16; i < 18; i++)
            {
                if (_enabledSensor[i] && _commandEnabledSensor[i])
                    sensorCommandBuffer[024] |= bitToSet;

                bitToSet <<= 1;
            }

            //Byte 24 bit 2 is remote
            bitToSet = 0x04;
            // The remote bit needs both its enable and command flags, as the sensor bits do.
            if (_enabledRemoteController && _commandEnabledRemoteController)
                sensorCommandBuffer[024] |= bitToSet;

            //Byte 24 bit 3 is insole 1
            bitToSet = 0x08;
            // Bits 3 and 4 of byte 24 repeat the insole layout of byte 3, each gated by its
            // command flag.
            if (_enabledInsole[0] && _commandEnabledInsole[0])
                sensorCommandBuffer[024] |= bitToSet;

            //Byte 24 bit 4 is insole 2
            bitToSet = 0x10;
            if (_enabledInsole[1] && _commandEnabledInsole[1])
                sensorCommandBuffer[024] |= bitToSet;

        }


        //Bytes 70-180
        private void EncodeStrobeCommandDisplayConfigurationBits(byte[] sensorCommandBuffer)
        {
            // Fills display bytes 70-180 for ConfigureDisplay: RF and analog flags, per-slot model
            // nibbles, per-slot acquisition nibbles, full-scale codes and 40 analog output pairs.
            // A slot that is neither enabled nor reserved keeps zero nibbles because the buffer is
            // fresh.
            int channelByteStart = 70;
            byte temp;

            //First we need to get the SensorModel array to consider the special cases for Insoles and sensors forming an insole pair
            byte[] sensorType = new byte[18];
            for (int i = 0; i < 18; i++)
            {
                // Reserved slots are reported as the Insole model regardless of _sensorId.
                if (_sensorUsedByInsole[i])
                    sensorType[i] = SensorModelHelper.FromSensorModelToByte(SensorModel.Insole);
                else
                    sensorType[i] = SensorModelHelper.FromSensorModelToByte(_sensorId[i]);
            }


            // Byte 70: Remote Channel Link (msb: Length Detection, Band Channel, 0)
            sensorCommandBuffer[channelByteStart] = 0x00;
            // Byte 70 holds the channel value shifted left by one, with bit 0 set when analog
            // output is available. Example: a channel value of 4 with analog output gives (4 << 1)
            // | 1 = 0x09.
            sensorCommandBuffer[channelByteStart] = RFChannelHelper.ConvertEnumToUShort(_device._rfChannel);
            sensorCommandBuffer[channelByteStart] <<= 1;

            if (_device._analogOutputAvailable)
                sensorCommandBuffer[channelByteStart] |= 0x01;

            channelByteStart++;

            //2 sensors on each byte for bytes 71 to 79
            for (int i = 0; i < 9; i++)
            {
                //Get First Sensor
                if (_enabledSensor[i * 2] || _sensorUsedByInsole[i * 2])
                {
                    // Two slots per byte: index 2i in the low nibble, 2i+1 in the high nibble,
                    // with only the low 4 bits of the model byte kept. A slot is shown when
                    // enabled or reserved; otherwise its nibble stays zero. Example: index 9 is i
                    // = 4, the high nibble of byte 75.
                    temp = (byte)(sensorType[i * 2] & 0x0F);

                    sensorCommandBuffer[channelByteStart] = temp;
                }

                //Get Second Sensor
                if (_enabledSensor[(i * 2) + 1] || _sensorUsedByInsole[(i * 2) + 1])
                {
                    temp = (byte)(sensorType[(i * 2) + 1] & 0x0F);
                    // The odd slot is ORed in, so the even slot's low nibble written just before
                    // is kept.
                    temp <<= 4;
                    sensorCommandBuffer[channelByteStart] |= temp;
                }

                channelByteStart++;
            }

            // Byte 80: Unused
            sensorCommandBuffer[channelByteStart] = 0x01;
            channelByteStart++;

            //Bytes 81-89
            for (int i = 0; i < 9; i++)
            {
                if (_sensorUsedByInsole[i * 2]) // 0 2 4 6 8 10 12 14 16
                {
                    // Same nibble layout as bytes 71-79, filled with acquisition codes. The
                    // reserved check comes first, so a reserved slot always shows the insole
                    // acquisition type instead of a code chosen by its own mode.
                    temp = (byte)(InsoleRfAcqTypeHelper.ConvertEnumToUShort(_insoleRfAcqType) & 0x0F);
                    sensorCommandBuffer[channelByteStart] = temp;
                }
                else if (_enabledSensor[i * 2]) // 0 2 4 6 8 10 12 14 16
                {
                    temp = 0x00; //Default

                    // The mode picks which shared setting is shown: EMG, FSW, analog and EMG_ACC
                    // modes use the EMG type, INERTIAL uses the IMU type and EMG_INERTIAL the
                    // EMG-IMU type. An unlisted mode leaves 0.
                    switch (_sensorType[i * 2])
                    {
                        case SensorMode.EMG_SENSOR:
                            temp = (byte)(EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType) & 0x0F);
                            break;
                        case SensorMode.FSW_SENSOR:
                            temp = (byte)(EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType) & 0x0F);
                            break;
                        case SensorMode.ANALOG_GP_SENSOR:
                            temp = (byte)(EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType) & 0x0F);
                            break;
                        case SensorMode.INERTIAL_SENSOR:
                            temp = (byte)(ImuAcqXTypeHelper.ConvertEnumToUShort(_imuAcqType) & 0x0F);
                            break;
                        case SensorMode.EMG_INERTIAL_SENSOR:
                            temp = (byte)(EmgImuAcqXTypeHelper.ConvertEnumToUShort(_emgImuAcqType) & 0x0F);
                            break;
                        case SensorMode.EMG_ACC_SENSOR:
                            temp = (byte)(EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType) & 0x0F);
                            break;
                    }

                    sensorCommandBuffer[channelByteStart] = temp;
                }

                if (_sensorUsedByInsole[(i * 2) + 1]) // 1 3 5 7 9 11 13 15 17
                {
                    temp = (byte)(InsoleRfAcqTypeHelper.ConvertEnumToUShort(_insoleRfAcqType) & 0x0F);
                    temp <<= 4;
                    sensorCommandBuffer[channelByteStart] |= temp;
                }
                else if (_enabledSensor[(i * 2) + 1]) // 1 3 5 7 9 11 13 15 17
                {
                    temp = (byte)0x00; //Default

                    switch (_sensorType[(i * 2) + 1])
                    {
                        case SensorMode.EMG_SENSOR:
                            temp = (byte)(EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType) & 0x0F);
                            break;
                        case SensorMode.FSW_SENSOR:
                            temp = (byte)(EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType) & 0x0F);
                            break;
                        case SensorMode.ANALOG_GP_SENSOR:
                            temp = (byte)(EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType) & 0x0F);
                            break;
                        case SensorMode.INERTIAL_SENSOR:
                            temp = (byte)(ImuAcqXTypeHelper.ConvertEnumToUShort(_imuAcqType) & 0x0F);
                            break;
                        case SensorMode.EMG_INERTIAL_SENSOR:
                            temp = (byte)(EmgImuAcqXTypeHelper.ConvertEnumToUShort(_emgImuAcqType) & 0x0F);
                            break;
                        case SensorMode.EMG_ACC_SENSOR:
                            temp = (byte)(EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType) & 0x0F);
                            break;
                    }
                    // The odd slot goes into the high nibble and is ORed, keeping the even slot's
                    // low nibble.
                    temp <<= 4;
                    sensorCommandBuffer[channelByteStart] |= temp;
                }

                channelByteStart++;
            }

            // Byte 90: Unused
            sensorCommandBuffer[channelByteStart] = 0x01;
            channelByteStart++;

            //Bytes 91 to 95 and 96 to 100: Accelerometer & Gyroscope for displayed sensors
            EncodeAccelerometerFsBitsForDisplay(sensorCommandBuffer, 91);
            // Bytes 91-95 and 96-100 repeat the full-scale codes of bytes 7-16 for the display,
            // but with the insole full scale standing in for reserved slots.
            EncodeGyroscopeFsBitsForDisplay(sensorCommandBuffer, 96);

            //Bytes 101-180: Analog signals for displayed sensors + EMGs.
            IAnalogOutputsConfiguration analogConfiguration = _device.AnalogOutputs.Configuration();
            channelByteStart = 101;

            // 40 outputs times 2 bytes starting at byte 101 end at byte 180, the last byte of the
            // buffer. Configuration().AnalogOutputs must hold at least 40 entries.
            for (int i = 0; i < 40; i++)
            {

                // The sensor number is cast to a byte; the next byte packs channel type and axis
                // through DeviceDisplayConfigurationHelper.
                sensorCommandBuffer[channelByteStart] = (byte)analogConfiguration.AnalogOutputs[i].SensorNum;
                channelByteStart++;
                sensorCommandBuffer[channelByteStart] = DeviceDisplayConfigurationHelper.FromAnalogChannelTypeAndAxisToChannelData(analogConfiguration.AnalogOutputs[i].ChannelType, analogConfiguration.AnalogOutputs[i].ChannelAxis);
                channelByteStart++;
            }
        }

        //Bytes 1,2,3
        private void EncodeEnabledSensorAndInsoleBits(byte[] sensorCommandBuffer)
        {
            // Bytes 1 and 2 hold one bit per slot for indices 0-7 and 8-15, lowest index in bit 0;
            // byte 3 holds indices 16-17 in bits 0-1, the remote in bit 2 and the insoles in bits
            // 3-4. Reserved slots are left out. Example: indices 0, 1 and 9 enabled, none
            // reserved, remote on, insole 1 on: byte 1 = 0x03, byte 2 = 0x02, byte 3 = 0x04 | 0x08
            // = 0x0C.
            byte bitToSet = 0x01;

            sensorCommandBuffer[001] = 0x00;

            for (int i = 0; i < 8; i++)
            {
                if (_enabledSensor[i] && !_sensorUsedByInsole[i])
                    sensorCommandBuffer[001] |= bitToSet;

                bitToSet <<= 1;
            }

            bitToSet = 0x01;
            sensorCommandBuffer[002] = 0x00;

            for (int i = 8; i < 16; i++)
            {
                if (_enabledSensor[i] && !_sensorUsedByInsole[i])
                    sensorCommandBuffer[002] |= bitToSet;

                bitToSet <<= 1;
            }

            bitToSet = 0x01;
            sensorCommandBuffer[003] = 0x00;

            //Byte 3 bits 0 and 1 are sensors 17 and 18
            for (int i = 16; i < 18; i++)
            {
                if (_enabledSensor[i] && !_sensorUsedByInsole[i])
                    sensorCommandBuffer[003] |= bitToSet;

                bitToSet <<= 1;
            }

            //Byte 3 bit 2 is remote
            bitToSet = 0x04;
            // The remote bit depends only on its enable flag here; targeting for a strobe is
            // decided in byte 24.
            if (_enabledRemoteController)
                sensorCommandBuffer[003] |= bitToSet;

            //Byte 3 bits 3 and 4 are insoles 1 and 2
            bitToSet = 0x08;
            // bitToSet starts at 0x08 and shifts once per insole, so insole 1 is 0x08 and insole 2
            // is 0x10.
            for (int i = 0; i < 2; i++)
            {
                if (_enabledInsole[i])
                    sensorCommandBuffer[003] |= bitToSet;

                bitToSet <<= 1;
            }
        }

        //Bytes 91-95
        private void EncodeAccelerometerFsBitsForDisplay(byte[] sensorCommandBuffer, int startIndex)
        {
            // Same packing as bytes 7-11: two bits per slot, four slots per byte, lowest slot in
            // the lowest bits, with g_2 = 0 up to g_16 = 3. Reserved slots take the insole full
            // scale in this normal order, and byte 95 holds only indices 16 and 17. sensorPos runs
            // from 0 to 17 across the five blocks.
            int j;
            byte temp;
            AccelerometerFullScale sensorIMUFsAccel;
            int sensorPos = 0;

            #region  sensors 0_3

            sensorCommandBuffer[startIndex] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsAccel = _insoleAccelerometerFullScale;
                else
                    sensorIMUFsAccel = _accelerometerFullScale[sensorPos];

                switch (sensorIMUFsAccel)
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                // Example: j = 2 with g_8 gives 0x02 << 4 = 0x20 in the block's byte.
                temp <<= j * 2;
                sensorCommandBuffer[startIndex] |= temp;
                sensorPos++;
            }
            #endregion

            #region  sensors 4_7

            sensorCommandBuffer[startIndex + 1] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsAccel = _insoleAccelerometerFullScale;
                else
                    sensorIMUFsAccel = _accelerometerFullScale[sensorPos];

                switch (sensorIMUFsAccel)
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 1] |= temp;
                sensorPos++;
            }
            #endregion

            #region  sensors 8_11

            sensorCommandBuffer[startIndex + 2] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsAccel = _insoleAccelerometerFullScale;
                else
                    sensorIMUFsAccel = _accelerometerFullScale[sensorPos];

                switch (sensorIMUFsAccel)
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 2] |= temp;
                sensorPos++;
            }
            #endregion

            #region  sensors 12_15

            sensorCommandBuffer[startIndex + 3] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsAccel = _insoleAccelerometerFullScale;
                else
                    sensorIMUFsAccel = _accelerometerFullScale[sensorPos];

                switch (sensorIMUFsAccel)
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 3] |= temp;
                sensorPos++;
            }
            #endregion

            #region  sensors 16_17

            // Only two slots remain, so bits 4-7 of the fifth byte stay zero; unlike byte 11, no
            // separate insole field is added here.
            sensorCommandBuffer[startIndex + 4] = 0x00;
            for (j = 0; j < 2; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsAccel = _insoleAccelerometerFullScale;
                else
                    sensorIMUFsAccel = _accelerometerFullScale[sensorPos];

                switch (sensorIMUFsAccel)
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 4] |= temp;
                sensorPos++;
            }
            #endregion
        }

        //Bytes 96-100
        private void EncodeGyroscopeFsBitsForDisplay(byte[] sensorCommandBuffer, int startIndex)
        {
            // Gyroscope counterpart of the display accelerometer encoder, with dps_250 = 0 up to
            // dps_2000 = 3 and the insole full scale standing in for reserved slots.
            int j;
            byte temp;
            GyroscopeFullScale sensorIMUFsGyro;
            int sensorPos = 0;

            #region  sensors 0_3
            sensorCommandBuffer[startIndex] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsGyro = _insoleGyroscopeFullScale;
                else
                    sensorIMUFsGyro = _gyroscopeFullScale[sensorPos];

                switch (sensorIMUFsGyro)
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                // Example: slot at j = 3 with dps_2000 puts 0x03 << 6 = 0xC0 into the block's
                // byte.
                temp <<= j * 2;
                sensorCommandBuffer[startIndex] |= temp;
                sensorPos++;
            }
            #endregion

            #region  sensors 4_7

            sensorCommandBuffer[startIndex + 1] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsGyro = _insoleGyroscopeFullScale;
                else
                    sensorIMUFsGyro = _gyroscopeFullScale[sensorPos];

                switch (sensorIMUFsGyro)
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 1] |= temp;
                sensorPos++;
            }
            #endregion

            #region  sensors 8_11

            sensorCommandBuffer[startIndex + 2] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsGyro = _insoleGyroscopeFullScale;
                else
                    sensorIMUFsGyro = _gyroscopeFullScale[sensorPos];

                switch (sensorIMUFsGyro)
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 2] |= temp;
                sensorPos++;
            }
            #endregion

            #region  sensors 12_15

            sensorCommandBuffer[startIndex + 3] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsGyro = _insoleGyroscopeFullScale;
                else
                    sensorIMUFsGyro = _gyroscopeFullScale[sensorPos];

                switch (sensorIMUFsGyro)
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 3] |= temp;
                sensorPos++;
            }
            #endregion

            #region  sensors 16_17

            // The last byte covers indices 16 and 17 in bits 0-3; bits 4-7 stay zero.
            sensorCommandBuffer[startIndex + 4] = 0x00;
            for (j = 0; j < 2; j++)
            {
                temp = 0x00;

                if (_sensorUsedByInsole[sensorPos])
                    sensorIMUFsGyro = _insoleGyroscopeFullScale;
                else
                    sensorIMUFsGyro = _gyroscopeFullScale[sensorPos];

                switch (sensorIMUFsGyro)
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 4] |= temp;
                sensorPos++;
            }
            #endregion
        }

        //Bytes 7-11
        private void EncodeAccelerometerFsBits(byte[] sensorCommandBuffer, int startIndex)
        {
            // Packs every slot's own accelerometer full scale, reserved slots included, into
            // startIndex to startIndex + 4 (bytes 7-11 at every call site), with g_2 = 0, g_4 = 1,
            // g_8 = 2, g_16 = 3 and four slots per byte.
            int j;
            byte temp;

            int sensorPos = 0;

            //Byte 7: Acc Config sensor [03] 
            sensorCommandBuffer[startIndex] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_accelerometerFullScale[sensorPos])
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                // Example: indices 0-3 at g_4, g_2, g_16 and g_8 give 0x01 | 0x00 | (0x03 << 4) |
                // (0x02 << 6) = 0xB1.
                temp <<= j * 2;
                sensorCommandBuffer[startIndex] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 1] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_accelerometerFullScale[sensorPos])
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 1] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 2] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_accelerometerFullScale[sensorPos])
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 2] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 3] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_accelerometerFullScale[sensorPos])
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 3] |= temp;
                sensorPos++;
            }

            // The fifth byte holds only indices 16 and 17 in bits 0-3, leaving bits 4-5 for the
            // insole field below.
            sensorCommandBuffer[startIndex + 4] = 0x00;
            for (j = 0; j < 2; j++)
            {
                temp = 0x00;
                switch (_accelerometerFullScale[sensorPos])
                {
                    case AccelerometerFullScale.g_2:
                        temp = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        temp = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        temp = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 4] |= temp;
                sensorPos++;
            }

            temp = 0x00;
            // The insole full scale uses the reverse order, g_2 = 3 down to g_16 = 0, in bits 4-5
            // of the last byte. Example: indices 16 and 17 at g_8 and g_2 with insole g_2 give
            // 0x02 | 0x00 | (0x03 << 4) = 0x32.
            switch (_insoleAccelerometerFullScale)
            {
                case AccelerometerFullScale.g_2:
                    temp = 0x03;
                    break;
                case AccelerometerFullScale.g_4:
                    temp = 0x02;
                    break;
                case AccelerometerFullScale.g_8:
                    temp = 0x01;
                    break;
                case AccelerometerFullScale.g_16:
                    temp = 0x00;
                    break;
            }
            temp <<= 4;
            sensorCommandBuffer[startIndex + 4] |= temp;
        }

        //Bytes 12-16
        private void EncodeGyroscopeFsBits(byte[] sensorCommandBuffer, int startIndex)
        {
            // Gyroscope counterpart of EncodeAccelerometerFsBits, writing bytes 12-16 at every
            // call site with dps_250 = 0 up to dps_2000 = 3.
            int j;
            byte temp;

            int sensorPos = 0;

            //Byte 12: Gyr Config sensor[03] 
            sensorCommandBuffer[startIndex] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_gyroscopeFullScale[sensorPos])
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                // Example: indices 0-3 at dps_1000, dps_250, dps_500 and dps_2000 give 0x02 | 0x00
                // | (0x01 << 4) | (0x03 << 6) = 0xD2.
                temp <<= j * 2;
                sensorCommandBuffer[startIndex] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 1] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_gyroscopeFullScale[sensorPos])
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 1] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 2] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_gyroscopeFullScale[sensorPos])
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 2] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 3] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_gyroscopeFullScale[sensorPos])
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 3] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 4] = 0x00;
            for (j = 0; j < 2; j++)
            {
                temp = 0x00;
                switch (_gyroscopeFullScale[sensorPos])
                {
                    case GyroscopeFullScale.dps_250:
                        temp = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        temp = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        temp = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        temp = 0x03;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 4] |= temp;
                sensorPos++;
            }

            temp = 0x00;
            // As for the accelerometer, the insole gyroscope full scale is reversed, dps_250 = 3
            // down to dps_2000 = 0. Example: insole dps_500 puts 0x02 << 4 = 0x20 into byte 16.
            switch (_insoleGyroscopeFullScale)
            {
                case GyroscopeFullScale.dps_250:
                    temp = 0x03;
                    break;
                case GyroscopeFullScale.dps_500:
                    temp = 0x02;
                    break;
                case GyroscopeFullScale.dps_1000:
                    temp = 0x01;
                    break;
                case GyroscopeFullScale.dps_2000:
                    temp = 0x00;
                    break;
            }
            temp <<= 4;
            sensorCommandBuffer[startIndex + 4] |= temp;
        }

        //Bytes 4,5,6,25-29,34
        private void EncodeEmgImuInsoleAcqTypeBits(byte[] sensorCommandBuffer, int startIndex)
        {
            #region EMG ACQ TYPE for IM and EMG_IM sensors
            // Bytes 4, 5, 6 and 34 get fixed codes for each listed enum value; a value not listed
            // leaves its byte at zero. Bytes 4-6 fall inside the readback check, byte 34 does not.
            switch (_emgAcqType)
            {
                case EmgAcqXType.Emg_2kHz:
                    sensorCommandBuffer[004] = 0x00;
                    break;
                case EmgAcqXType.Emg_4kHz:
                    sensorCommandBuffer[004] = 0x01;
                    break;
            }
            #endregion

            #region IMU ACQ TYPE for only for IM sensors
            // Byte 5 uses codes 5 to 10 in the listed order; these match the codes of the
            // same-named cases in byte 6.
            switch (_imuAcqType)
            {
                case ImuAcqXType.RawAccGyroMagData_400Hz:
                    sensorCommandBuffer[005] = 0x05; //5 Default;
                    break;
                case ImuAcqXType.RawAccGyroData_500Hz:
                    sensorCommandBuffer[005] = 0x06; //6
                    break;
                case ImuAcqXType.Fused6xData_400Hz:
                    sensorCommandBuffer[005] = 0x07; //7
                    break;
                case ImuAcqXType.Fused9xData_400Hz:
                    sensorCommandBuffer[005] = 0x08; //8
                    break;
                case ImuAcqXType.Mixed6xData_200Hz:
                    sensorCommandBuffer[005] = 0x09; //9
                    break;
                case ImuAcqXType.Mixed9xData_200Hz:
                    sensorCommandBuffer[005] = 0x0A; //10
                    break;
            }
            #endregion

            #region EMG_IMU ACQ TYPE only for EMG_IM sensors
            // Byte 6 uses codes 0 to 10 in the order of the cases below.
            switch (_emgImuAcqType)
            {
                case EmgImuAcqXType.Emg_2kHz:
                    sensorCommandBuffer[006] = 0x00;
                    break;
                case EmgImuAcqXType.Emg_4kHz:
                    sensorCommandBuffer[006] = 0x01;
                    break;
                case EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz:
                    sensorCommandBuffer[006] = 0x02;
                    break;
                case EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz:
                    sensorCommandBuffer[006] = 0x03;
                    break;
                case EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz:
                    sensorCommandBuffer[006] = 0x04;
                    break;
                case EmgImuAcqXType.RawAccGyroMagData_400Hz:
                    sensorCommandBuffer[006] = 0x05;
                    break;
                case EmgImuAcqXType.RawAccGyroData_500Hz:
                    sensorCommandBuffer[006] = 0x06;
                    break;
                case EmgImuAcqXType.Fused6xData_400Hz:
                    sensorCommandBuffer[006] = 0x07;
                    break;
                case EmgImuAcqXType.Fused9xData_400Hz:
                    sensorCommandBuffer[006] = 0x08;
                    break;
                case EmgImuAcqXType.Mixed6xData_200Hz:
                    sensorCommandBuffer[006] = 0x09;
                    break;
                case EmgImuAcqXType.Mixed9xData_200Hz:
                    sensorCommandBuffer[006] = 0x0A;
                    break;
            }
            #endregion

            #region Insole RF acquisition type
            // Byte 34 is written at a fixed index, independent of startIndex.
            switch (_insoleRfAcqType)
            {
                case InsoleRfAcqType.Insole_100Hz:
                    sensorCommandBuffer[034] = 0x00;
                    break;
                case InsoleRfAcqType.InsoleHighRes_100Hz:
                    sensorCommandBuffer[034] = 0x01;
                    break;
                case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                    sensorCommandBuffer[034] = 0x02;
                    break;
                case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                    sensorCommandBuffer[034] = 0x03;
                    break;
                case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                    sensorCommandBuffer[034] = 0x04;
                    break;
            }
            #endregion

            #region Encode the current sensors/insoles acq mode

            int j;
            int sensorPos = 0;
            byte temp;

            //Byte Sensor[0_3] 
            sensorCommandBuffer[startIndex] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                // Mode codes per slot, four slots per byte from startIndex (bytes 25-29 at every
                // call site): EMG_INERTIAL = 2, INERTIAL = 1, every other listed mode 0. Example:
                // indices 0-3 as INERTIAL, EMG_INERTIAL, EMG, INERTIAL give 0x01 | (0x02 << 2) |
                // 0x00 | (0x01 << 6) = 0x49.
                switch (_sensorType[sensorPos])
                {
                    case SensorMode.EMG_SENSOR:
                        temp = 0x00;
                        break;
                    case SensorMode.INERTIAL_SENSOR:
                        temp = 0x01;
                        break;
                    case SensorMode.EMG_INERTIAL_SENSOR:
                        temp = 0x02;
                        break;
                    case SensorMode.FSW_SENSOR:
                        temp = 0x00;
                        break;
                    case SensorMode.ANALOG_GP_SENSOR:
                        temp = 0x00;
                        break;
                    case SensorMode.EMG_ACC_SENSOR:
                        temp = 0x00;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 1] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_sensorType[sensorPos])
                {
                    case SensorMode.EMG_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.INERTIAL_SENSOR:
                        temp = (byte)0x01;
                        break;
                    case SensorMode.EMG_INERTIAL_SENSOR:
                        temp = (byte)0x02;
                        break;
                    case SensorMode.FSW_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.ANALOG_GP_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.EMG_ACC_SENSOR:
                        temp = (byte)0x00;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 1] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 2] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_sensorType[sensorPos])
                {
                    case SensorMode.EMG_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.INERTIAL_SENSOR:
                        temp = (byte)0x01;
                        break;
                    case SensorMode.EMG_INERTIAL_SENSOR:
                        temp = (byte)0x02;
                        break;
                    case SensorMode.FSW_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.ANALOG_GP_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.EMG_ACC_SENSOR:
                        temp = (byte)0x00;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 2] |= temp;
                sensorPos++;
            }

            sensorCommandBuffer[startIndex + 3] = 0x00;
            for (j = 0; j < 4; j++)
            {
                temp = 0x00;
                switch (_sensorType[sensorPos])
                {
                    case SensorMode.EMG_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.INERTIAL_SENSOR:
                        temp = (byte)0x01;
                        break;
                    case SensorMode.EMG_INERTIAL_SENSOR:
                        temp = (byte)0x02;
                        break;
                    case SensorMode.FSW_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.ANALOG_GP_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.EMG_ACC_SENSOR:
                        temp = (byte)0x00;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 3] |= temp;
                sensorPos++;
            }

            // Only indices 16 and 17 remain, so bits 4-7 of the fifth byte stay zero.
            sensorCommandBuffer[startIndex + 4] = 0x00;
            for (j = 0; j < 2; j++)
            {
                temp = 0x00;
                switch (_sensorType[sensorPos])
                {
                    case SensorMode.EMG_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.INERTIAL_SENSOR:
                        temp = (byte)0x01;
                        break;
                    case SensorMode.EMG_INERTIAL_SENSOR:
                        temp = (byte)0x02;
                        break;
                    case SensorMode.FSW_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.ANALOG_GP_SENSOR:
                        temp = (byte)0x00;
                        break;
                    case SensorMode.EMG_ACC_SENSOR:
                        temp = (byte)0x00;
                        break;
                }

                temp <<= j * 2;
                sensorCommandBuffer[startIndex + 4] |= temp;
                sensorPos++;
            }
            #endregion
        }

        #region IDisposable Members

        /// <summary>
        /// Finalizer
        /// </summary>
        ~XSensor()
        {
            // The finalizer follows the same path as Dispose; Dispose(bool) only sets flags, so
            // both paths end in the same state.
            Dispose(false);
        }

        /// <summary>
        /// Releases all managed and unmanaged resources used by the device
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization after the explicit call keeps the finalizer from running
            // Dispose(false) a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Protected function called by Dispose or Finalizer in order to release all managed and unmanaged resources used by the device
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // After the first call IsDisposing stays true, which turns every later send and
                // reset into a no-op that returns Success. The disposing argument does not change
                // what happens.
                IsDisposing = true;
                _disposed = true;
            }
        }

        #endregion
    }
}
