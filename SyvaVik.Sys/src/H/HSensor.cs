/*
 * Drives the sensors, insoles and remote controller of one base unit by keeping their whole
 * configuration in memory and re-sending all of it on each call. The cache covers four sensor
 * slots, two insoles and one remote controller. Every public method first asks the owning HDevice
 * whether its action is allowed, then updates the cached flags. It runs a fixed chain of encoders
 * into a fresh zero-filled 181-byte buffer and sends it, with the device's echo of the first 20
 * bytes checked against what was sent. Commands that act on units put a strobe in bytes 17 and 18
 * and a target mask built from separate command-enabled flags. Several of them hold that strobe
 * for two seconds and then clear it with a no-operation buffer, while others leave it set until a
 * later send. Refused or failed sends throw DaqDeviceException, and after Dispose sends are
 * skipped and reported as Success.
 */
using System;
using System.Threading;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Helpers;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.H.Definitions;
using SyvaVik.Sys.H.Interfaces;

namespace SyvaVik.Sys.H
{
    /// <summary>
    /// Driver for the sensors, insoles and remote controller reached through one base unit. Every
    /// operation rebuilds the whole 181-byte command buffer from the cached state in this class, so
    /// a command always carries the full current configuration along with its strobe. The cached
    /// arrays, not the hardware, are the source of truth between calls.
    /// </summary>
    internal class HSensor : IHSensor
    {
        #region Private

        /// <summary>
        /// The owning device supplies the action checks, the installed sensor count, the RF
        /// channel, the analog-output flag, the conditioned-functionality list and the transport.
        /// Every buffer leaves this class through it.
        /// </summary>
        readonly HDevice _device;

        /// <summary>
        /// Read and written only through the locked IsDisposing property. Once true,
        /// SendSensorCommandBuffer and ResetSensorCommand stop talking to the device and return
        /// Success.
        /// </summary>
        bool _isDisposing;
        readonly object _isDisposingLocker = new object();
        /// <summary>
        /// Guards Dispose(bool) so its body runs at most once, whether reached from Dispose or from
        /// the finalizer.
        /// </summary>
        bool _disposed;
		

        /// <summary>
        /// Enabled flags are the persistent per-slot state sent with every buffer. The
        /// command-enabled flags below select which units a strobe command targets, and they are
        /// rebuilt from scratch before each strobe.
        /// </summary>
        internal bool[] _enabledSensor;
        /// <summary>
        /// Paired with _enabledSensor in EncodeStrobeCommandEnabledSensorBits. A slot is addressed
        /// by a strobe only when both flags are true, so a command flag on a disabled slot has no
        /// effect on the buffer.
        /// </summary>
        private readonly bool[] _commandEnabledSensor;
        /// <summary>
        /// Same pairing as for sensors: bit 2 of byte 24 is set only when this flag and
        /// _enabledRemoteController are both true.
        /// </summary>
        private bool _commandEnabledRemoteController;
        /// <summary>
        /// Persistent flag written to bit 2 of byte 3 in every buffer, including reset buffers.
        /// </summary>
        private bool _enabledRemoteController;

        /// <summary>
        /// One entry per sensor slot. EncodeAccelerometerFsBits packs them two bits a slot into
        /// byte 7, and into byte 91 for the display configuration.
        /// </summary>
        internal readonly AccelerometerFullScale[] _accelerometerFullScale;
        /// <summary>
        /// One entry per sensor slot, packed two bits a slot into byte 12, and into byte 96 for the
        /// display configuration.
        /// </summary>
        internal readonly GyroscopeFullScale[] _gyroscopeFullScale;
        /// <summary>
        /// Per-slot mode. Only the inertial and EMG-plus-inertial modes add bits to byte 25, and
        /// the mode also picks which acquisition code AcquisitionTypeCode reports for the slot.
        /// </summary>
        readonly SensorMode[] _sensorType;
        /// <summary>
        /// Per-slot model. It is read back by Configuration and reaches the device only through the
        /// display nibbles written by ConfigureDisplay.
        /// </summary>
        internal readonly SensorModel[] _sensorId;

        /// <summary>
        /// The three acquisition codes are shared by all slots. They are assigned whole to byte 5
        /// (IMU), byte 4 (EMG) and byte 6 (EMG plus IMU) of every buffer, and
        /// SetCaptureConfigurationParameters replaces them.
        /// </summary>
        internal ImuAcqXType _imuAcqType;
        internal EmgAcqXType _emgAcqType;
        internal EmgImuAcqXType _emgImuAcqType;

        /// <summary>
        /// Persistent insole flags, bits 3 and 4 of byte 3. SetCaptureConfigurationParameters
        /// overwrites them from the capture configuration without sending an insole command.
        /// </summary>
        bool[] _enabledInsole;
        /// <summary>
        /// Strobe targets for the insoles, bits 3 and 4 of byte 24. They take effect only where the
        /// matching persistent insole flag is also true.
        /// </summary>
        private readonly bool[] _commandEnabledInsole;
        internal AccelerometerFullScale _insoleAccelerometerFullScale;
        internal GyroscopeFullScale _insoleGyroscopeFullScale;
        internal readonly SensorModel[] _insoleId;
        /// <summary>
        /// Insole rate. It is written to byte 34, decides how many slots EnableInsole reserves, and
        /// gives the display code for reserved slots.
        /// </summary>
        internal InsoleRfAcqType _insoleRfAcqType;

        /// <summary>
        /// Only PROPRIETARY_PROTOCOL makes EnableInsole reserve sensor slots. The constructor
        /// starts with BT_PROTOCOL, so nothing is reserved until SetCaptureConfigurationParameters
        /// sets another protocol and EnableInsole runs again.
        /// </summary>
        private InsoleRfProtocol _insoleRfProtocol;

        /// <summary>
        /// Slots taken over by insole streaming. Enable and EnableAllTheInstalledSensors keep these
        /// slots off, and only EnableInsole recomputes the set.
        /// </summary>
        private bool[] _sensorUsedByInsole;

        /// <summary>
        /// Drives the fast-sleep bit in byte 0. Because every buffer starts zero-filled, clearing
        /// this flag removes the bit from the next send without any explicit clearing step.
        /// </summary>
        bool _fastSleepEnabled;

        #endregion

        #region Constructor

        /// <summary>
        /// Defaults: all sensors and insoles disabled, the remote controller enabled but not
        /// targeted by any command, and fast sleep off.
        /// </summary>
        internal HSensor(HDevice device)
		{
			// Both disposal flags start false so sends reach the device. IsDisposing is set
			// through its locked setter like everywhere else.
			_disposed = false;
            IsDisposing = false;
			_device = device;
            // Four sensor slots and two insoles are fixed sizes. Every loop and encoder in this
            // class indexes these arrays with those bounds.
            _enabledSensor = new bool[4];
            _commandEnabledSensor = new bool[4];
		    // The remote controller's persistent bit in byte 3 is set from the first buffer on. No
		    // strobe addresses it until a strobe method copies this flag into
		    // _commandEnabledRemoteController.
		    _enabledRemoteController = true;
            _commandEnabledRemoteController = false;
            _fastSleepEnabled = false;

            _sensorType = new SensorMode[4];
            _sensorId = new SensorModel[4];
            _accelerometerFullScale = new AccelerometerFullScale[4];
            _gyroscopeFullScale=new GyroscopeFullScale[4];
            _sensorUsedByInsole = new bool[4];

            for (int i = 0; i < 4; i++)
            {
                _enabledSensor[i] = false;
                _commandEnabledSensor[i] = false;

                // EMG_SENSOR adds no bits to byte 25 and g_2 adds none to byte 7, so a fresh slot
                // contributes only its dps_1000 bits to byte 12.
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

            // Nothing is sent from the constructor. These defaults first reach the hardware inside
            // the next buffer any method builds.
            _emgAcqType = EmgAcqXType.Emg_2kHz;
            _imuAcqType = ImuAcqXType.RawAccGyroMagData_400Hz;			
            _emgImuAcqType = EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz;
            _insoleRfAcqType = InsoleRfAcqType.Insole_100Hz;
            _insoleAccelerometerFullScale = AccelerometerFullScale.g_2;
            _insoleGyroscopeFullScale = GyroscopeFullScale.dps_1000;
            _insoleRfProtocol = InsoleRfProtocol.BT_PROTOCOL;
        }

        #endregion


        #region Public

        /// <summary>
        /// The flag is set before the send and is not restored if the send fails. The next buffer
        /// built by any method therefore carries the new value even after an exception.
        /// </summary>
        public void EnableFastSleepMode()
        {
            // The action check comes before any state change, so a refused call leaves
            // _fastSleepEnabled untouched and throws ActionNotAllowedInTheCurrentDeviceState.
            if (_device.IsActionAllowed(DeviceAction.SetSensorSleepMode))
            {                
                _fastSleepEnabled = true;
                // A new array is zero-filled. The encoders rely on that, because they OR bits into
                // most bytes instead of clearing them, so a reused buffer would carry stale bits.
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // A NoOperation strobe with no data makes this buffer a configuration update only.
                // The target mask below still reflects whatever command flags the last strobe
                // method left.
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // A transport error is returned as is. A mismatch between the sent bytes and the
                // device's echo in bytes 0 to 19 comes back as ReadingBackSensorCommandBuffer and
                // is thrown below.
                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetSensorSleepMode, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetSensorSleepMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Gated by the same EnableFastSleepMode action as enabling.
        /// </summary>
        public void DisableFastSleepMode()
        {
            if (_device.IsActionAllowed(DeviceAction.SetSensorSleepMode))
            {                
                // Clearing the flag is enough. EncodeSleepModeBits only ever sets the bit, and the
                // new buffer starts at zero, so byte 0 goes out without it.
                _fastSleepEnabled = false;
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetSensorSleepMode, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetSensorSleepMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sensor 0 means all installed sensors, and 1..InstalledSensors means one sensor
        /// (1-based). Any other value returns without sending and without throwing. Slots reserved
        /// by insoles stay disabled.
        /// </summary>
        public void Enable(int sensor)
        {
            // A refused action throws before the sensor number is even looked at. An accepted
            // action then validates the number and may still return without sending.
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                // Read from the device on each call. Sensor numbers are 1-based, so number n maps
                // to slot n-1.
                int installedSensors = _device.InstalledSensors;

                // Example with 3 sensors installed: 0, 1, 2 and 3 pass, while 4 or -1 return here
                // before any buffer is built, with no exception and no state change.
                if (sensor <= installedSensors && sensor >= 0)
                {
                    if (sensor == 0)
                    {
                        // Only the first installedSensors slots change. With 3 installed, slot 3
                        // keeps whatever flag it had.
                        for (int i = 0; i < installedSensors; i++)
                            _enabledSensor[i] = !_sensorUsedByInsole[i]; 
                    }
                    else
                    {
                        // The flag changes before the send and is not rolled back if the send
                        // throws.
                        _enabledSensor[sensor - 1] = !_sensorUsedByInsole[sensor - 1];
                    }
                }
                else
                    return;

                // Built after the flag change, so bits 0-3 of byte 1 already carry the newly
                // enabled slot.
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sensor 0 clears all four slots, including any beyond the installed count. Out-of-range
        /// values return silently.
        /// </summary>
        public void Disable(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                int installedSensors = _device.InstalledSensors;

                // Same silent range rule as Enable. An out-of-range number leaves every flag as it
                // was and sends nothing.
                if (sensor <= installedSensors && sensor >= 0)
                {
                    if (sensor == 0)
                    {
                        // Unlike Enable with 0, this loop does not stop at the installed count, so
                        // slots beyond it are cleared too.
                        for (int i = 0; i < 4; i++)
                            _enabledSensor[i] = false;
                    }
                    else
                    {
                        _enabledSensor[sensor - 1] = false;
                    }
                }
                else
                    return;

                // The cleared slot disappears from byte 1. It also drops out of any strobe target
                // mask, because the target encoder requires the persistent flag.
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Insole 0 means both insoles, and 1 or 2 means one. Any other value returns silently. The
        /// reserved-slot set is rebuilt from nothing on every call, so the reservations always
        /// follow the current insole flags and rate.
        /// </summary>
        public void EnableInsole(int insole)
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                // Valid insole numbers are 0, 1 and 2 whatever the installed sensor count.
                // Anything else returns before the reservation set is touched.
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
                    return;

                // Cleared before recomputing, so a reservation made by an earlier call disappears
                // when the protocol, rate or insole flags no longer call for it.
                for (int i = 0; i < 4; i++)
                    _sensorUsedByInsole[i] = false;

                // Sensor slots are reserved only under SimpleStreaming. The 100 Hz rate reserves
                // one slot per enabled insole, and the higher rates reserve two.
                if (_insoleRfProtocol == InsoleRfProtocol.PROPRIETARY_PROTOCOL)
                {
                    // A rate not named in these cases leaves every slot unreserved.
                    switch (_insoleRfAcqType)
                    {
                        case InsoleRfAcqType.Insole_100Hz: 
                            {
                                if (_enabledInsole[0])
                                    _sensorUsedByInsole[16] = true;
                                if (_enabledInsole[1])
                                    _sensorUsedByInsole[17] = true;
                            }
                            break;
                        case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                        case InsoleRfAcqType.InsoleHighRes_100Hz:
                        case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                        case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                            {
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
                            }break;
                    }
                }

                // Reserved slots are forced off so a sensor and an insole never claim the same
                // slot in the buffer.
                for (int i = 0; i < 4; i++)
                {
                    // A slot forced off here cannot be turned back on by Enable or
                    // EnableAllTheInstalledSensors while it stays reserved, because both write the
                    // negated reservation flag.
                    if (_sensorUsedByInsole[i])
                        _enabledSensor[i] = false;
                }
          
                // The buffer carries the new insole bits in byte 3 and, through
                // EncodeEnabledSensorAndInsoleBits, leaves reserved slots out of byte 1.
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableInsole, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableInsole, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Reserved sensor slots are not released here. They stay reserved until EnableInsole runs
        /// again.
        /// </summary>
        public void DisableInsole(int insole)
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                // Same 0, 1, 2 rule as EnableInsole. Other values return without sending.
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
                    return;

                // The disabled insole drops out of bits 3-4 of byte 3 and out of any strobe mask.
                // Slots reserved earlier are still skipped in byte 1 and still shown as insoles by
                // the display encoder.
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableInsole, deviceError);

            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableInsole, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sets only the persistent remote-controller bit, bit 2 of byte 3. The remote is addressed
        /// by a strobe only after a later strobe method copies this flag into the command flag.
        /// </summary>
        public void EnableRemoteController()
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                _enabledRemoteController = true;
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableRemoteControl, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableRemoteControl, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Clearing the persistent flag also stops strobes from reaching the remote, since the
        /// target encoder needs both the persistent and the command flag.
        /// </summary>
        public void DisableRemoteController()
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                _enabledRemoteController = false;
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableRemoteControl, deviceError);

            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableRemoteControl, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// The only command that also encodes the display configuration after the target mask.
        /// </summary>
        public void ConfigureDisplay()
        {
            // Gated by the ConfigureSensor action, the same as Configure.
            if (_device.IsActionAllowed(DeviceAction.ConfigureSensor))
            {
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.UpdateDisplayConfiguration, HStrobeCommandData.NoData);
                // The target mask uses the command-enabled flags as the previous strobe method
                // left them. This method does not rebuild them, so the units addressed depend on
                // the last strobe command sent.
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);
                // Runs after the common encoders and writes only bytes 70 to 100, which they do
                // not touch. No reset follows, so the UpdateDisplayConfiguration strobe stays in
                // bytes 17 and 18 until the next buffer replaces it.
                EncodeStrobeCommandDisplayConfigurationBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, deviceError);

            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Validation runs before the sensor range check. Invalid enum values throw, but an
        /// out-of-range sensor number returns silently after the caller's object may already have
        /// been changed. The normalisations below are written back into the caller's configuration
        /// object.
        /// </summary>
        public void Configure(ISensorConfiguration sensorConfiguration, int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.ConfigureSensor))
            {
                // Allocated before validation, but nothing is encoded into it until the slot
                // arrays have been updated.
                byte[] sensorCommandBuffer = new byte[181];

                //Check sensor model parameter
                switch (sensorConfiguration.SensorModel)
                {
                    case SensorModel.Undefined: break;
                    case SensorModel.Pico_EmgImu: break;
                    case SensorModel.Gp_Analog: break;
                    // Stored and sent as SensorBasic. The same holds for SensorEmg8Ch below.
                    case SensorModel.Mini_EmgImu: sensorConfiguration.SensorModel = SensorModel.Undefined;  break;
                    case SensorModel.MiniPicoImuWavePlus: break;
                    case SensorModel.Fsw: break;
                    case SensorModel.Insole: break;
                    case SensorModel.PicoLite: break;
                    // Both PicoBT_Emg and Mini_EmgImu are rewritten to Undefined in the caller's
                    // object before any range check. That object stays changed even if the call
                    // later throws or returns silently.
                    case SensorModel.PicoBT_Emg: sensorConfiguration.SensorModel = SensorModel.Undefined; break;
                    case SensorModel.Imu: break;
                    // Any model outside the listed ones throws WrongSensorConfigurationSensorId
                    // before any cached slot changes.
                    default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationSensorId);
                }

                //Check sensor acquisition type parameter
                switch (sensorConfiguration.SensorMode)
                {
                    case SensorMode.EMG_INERTIAL_SENSOR: break;
                    case SensorMode.EMG_SENSOR: break;
                    // StaticSensors is never stored. Any mode read back from a configured slot is
                    // therefore not StaticSensors.
                    case SensorMode.FSW_SENSOR: sensorConfiguration.SensorMode = SensorMode.EMG_SENSOR; break;
                    case SensorMode.ANALOG_GP_SENSOR: break;
                    case SensorMode.EMG_ACC_SENSOR: break;
                    case SensorMode.INERTIAL_SENSOR: break;
                    // An unlisted mode throws here, before the full-scale checks run, so only the
                    // first bad field of the configuration is reported.
                    default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationSensorType);
                }

                //Check accelerometer full scale parameter
                switch (sensorConfiguration.AccelerometerFullScale)
                {
                    case AccelerometerFullScale.g_2: break;
                    case AccelerometerFullScale.g_4: break;
                    case AccelerometerFullScale.g_8: break;
                    case AccelerometerFullScale.g_16: break;
                    // All four accelerometer ranges pass. Only a value outside the enum's listed
                    // members reaches this throw.
                    default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationAccelerometerFullScale);
                }

                //Check gyroscope full scale parameter
                switch (sensorConfiguration.GyroscopeFullScale)
                {
                    case GyroscopeFullScale.dps_250: break;
                    case GyroscopeFullScale.dps_500: break;
                    case GyroscopeFullScale.dps_1000: break;
                    case GyroscopeFullScale.dps_2000: break;
                    // All four gyroscope ranges pass. An unlisted value throws before the cached
                    // arrays are touched.
                    default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationGyroscopeFullScale);
                }

                int installedSensors = _device.InstalledSensors;

                // Example with 2 sensors installed: sensor 3 passes every enum check above and
                // then returns here silently, with nothing cached and nothing sent.
                if (sensor <= installedSensors && sensor >= 0)
                {
                    if (sensor == 0)
                    {
                        // Sensor 0 writes all four slots, including any beyond the installed
                        // count.
                        for (int i = 0; i < 4; i++)
                        {
                            _sensorId[i] = sensorConfiguration.SensorModel;
                            _sensorType[i] = sensorConfiguration.SensorMode;
                            _accelerometerFullScale[i] = sensorConfiguration.AccelerometerFullScale;
                            _gyroscopeFullScale[i] = sensorConfiguration.GyroscopeFullScale;
                        }
                    }
                    else
                    {
                        // The four fields of a slot always change together. There is no path that
                        // updates one field of a slot alone.
                        _sensorId[sensor - 1] = sensorConfiguration.SensorModel;
                        _sensorType[sensor - 1] = sensorConfiguration.SensorMode;
                        _accelerometerFullScale[sensor - 1] = sensorConfiguration.AccelerometerFullScale;
                        _gyroscopeFullScale[sensor - 1] = sensorConfiguration.GyroscopeFullScale;
                    }
                }
                else
                    return;

                // The normal buffer carries the new mode bits (byte 25) and full scales (bytes 7
                // and 12). The model itself only reaches the device through ConfigureDisplay.
                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // If this send fails the cached slot values stay updated, so the next buffer from
                // any method carries them anyway.
                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);
                
                if(deviceError!=DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor,deviceError);

            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sensor 0 or an out-of-range number does not throw. It returns a fixed fallback instead.
        /// </summary>
        public ISensorConfiguration Configuration(int sensor)
        {
            // Reads only the cached arrays. Nothing is sent to the device, so the result shows
            // what this class last stored, not what the hardware reports.
            if (_device.IsActionAllowed(DeviceAction.GetSensorConfiguration))
            {
                int installedSensors = _device.InstalledSensors;

                // Unlike the other per-sensor methods, 0 is not accepted here. Both 0 and an
                // out-of-range number fall through to the fallback object below.
                if (sensor <= installedSensors && sensor > 0)
                {
                    // A new object is created on each call, so changing it does not touch the
                    // cached arrays.
                    ISensorConfiguration returnValue = new SensorConfiguration
                    {
                        SensorModel = _sensorId[sensor - 1],
                        SensorMode = _sensorType[sensor - 1],
                        AccelerometerFullScale = _accelerometerFullScale[sensor - 1],
                        GyroscopeFullScale =_gyroscopeFullScale[sensor - 1]
                    };

                    return returnValue;
                }

                // The fallback differs from the constructor defaults (StaticSensors and gyroscope
                // FullScaleSet1 against DynamicSensors and FullScaleSet3). Because Configure never
                // stores StaticSensors, that mode marks this result as the fallback.
                ISensorConfiguration returnValue2 = new SensorConfiguration
                {
                    SensorModel = SensorModel.Undefined,
                    SensorMode = SensorMode.FSW_SENSOR,
                    AccelerometerFullScale = AccelerometerFullScale.g_2,
                    GyroscopeFullScale = GyroscopeFullScale.dps_250
                };

                // Configure rewrites FSW_SENSOR to EMG_SENSOR, and the constructor starts every
                // slot at EMG_SENSOR. A stored slot therefore never reads back with FSW_SENSOR,
                // which sets this fallback apart, along with its dps_250 against the constructor's
                // dps_1000.
                return returnValue2;
            }
            // A refused action is the only case in which this method throws.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        public void CheckElectrodeImpedance_Start(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {
				
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

		/// <summary>
		/// Always reports NotAvailable for all four slots, whatever the sensor argument.
		/// </summary>
		public SensorCheckReport [] CheckElectrodeImpedance_Check(int sensor)
		{
			if(_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
			{
				// A new four-entry array is returned on each call, every entry NotExecuted,
				// whatever sensor number was passed.
				SensorCheckReport[] returnValue = new SensorCheckReport[4];
                for (int i = 0; i < 4; i++)
                    returnValue[i] = SensorCheckReport.NotExecuted;
				
				return returnValue;
			}
			else
				throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
		}

        public void CheckElectrodeImpedance_Reset()
        {
             if (_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {	
            }
             else
                 throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        

        /// <summary>
        /// Polls the base unit 30 times, 100 ms apart, so one call takes at least 3 seconds. It
        /// does not stop early when every sensor has acknowledged. It returns an error only when
        /// the transport fails. Per-sensor outcomes reach the caller only through the reports
        /// array, which is reset to NotAvailable first.
        /// </summary>
        DeviceError CheckSensorsCommandReports(int sensor, SensorCheckReport[] sensorCommandReports)
        {
            // Reused for every poll. SendCommand fills it by reference with the device's report,
            // and IsCommandProperlyExecuted reads its acknowledge bytes.
            byte[] sensorCommandBuffer = new byte[181];
            
            int i = 0;
            bool commandExecuted = true;

            // The caller's array must hold four entries. They are reset first, so slots that are
            // never selected finish as NotExecuted.
            for(int j=0;j< 4;j++)
                sensorCommandReports[j] = SensorCheckReport.NotExecuted;

            do
            {
                // A transport failure on any poll returns at once. The reports then hold whatever
                // the earlier polls wrote.
                var deviceError = _device.SendCommand(HCommand.CMD_GET_SENSOR_CMD_REPORT, ref sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    return deviceError;

                // The bool result is not used here. Each poll overwrites the report entries of
                // enabled slots, so the last poll decides what the caller sees.
                IsCommandProperlyExecuted(sensorCommandBuffer, sensor, sensorCommandReports);

                // The sleep follows every poll, including the last, so a full run sleeps 30 times.
                Thread.Sleep(100);

                i++;

                // After the 30th poll the loop ends. About 30 × 100 ms = 3000 ms of sleeping in
                // total.
                if (i >= 30)
                    commandExecuted = false;

            } while (commandExecuted);

            // Success means all 30 polls were delivered. Whether each sensor acknowledged can only
            // be read from the reports array.
            return DeviceError.Success;
        }

        /// <summary>
        /// Acknowledge bits are read least-significant first. Bit 0 of byte 30 belongs to the first
        /// slot, bit 1 to the second, and byte 31 continues where byte 30 ends. A set bit means Ok
        /// and a clear bit means Failed. Slots that are not selected keep whatever report they
        /// already held.
        /// </summary>
        private bool IsCommandProperlyExecuted(byte[] sensorCommandBuffer, int sensor, SensorCheckReport[] sensorCommandReports)
        {
            // Built fresh on each call and false everywhere except the slots to be checked.
            bool[] sensorEnabled = new bool[4];

            int i;

            for (i = 0; i < 4; i++)
                sensorEnabled[i] = false;

            // With sensor 0 every enabled slot is checked. Otherwise only the one requested slot
            // can be marked, and it is marked only if it is enabled.
            if (sensor == 0)
            {
                for (i = 0; i < 4; i++)
                    sensorEnabled[i] = _enabledSensor[i];
            }
            else
            {
                // The 1-based number maps to slot sensor-1. Only that slot can be marked, and only
                // if its persistent flag is set.
                sensorEnabled[sensor - 1] = _enabledSensor[sensor - 1];
            }

            // The mask restarts at 0x01 for the second byte, while j keeps counting, so slot
            // numbering runs on across both bytes.
            byte mask = 0x01; 
            bool returnValue = true;
            int j = 0;

            // Example: only sensors 1 and 3 enabled, byte 30 = 0x01. Slot 0 meets mask 0x01, the
            // bit is set, so it is Passed. Slot 2 meets mask 0x04, the bit is clear, so it is
            // Failed and the result is false. The length check keeps j inside the four slots.
            for (i = 0; i < 8; i++)
            {
                if (j < sensorEnabled.Length && sensorEnabled[j])
                {
                    if ((sensorCommandBuffer[30] & mask) == 0)
                    {
                        returnValue = false;
                        sensorCommandReports[j] = SensorCheckReport.Failed;
                    }
                    else
						sensorCommandReports[j] = SensorCheckReport.Passed;
                }
				
                // The mask shifts on every iteration whether or not the slot is selected, which
                // keeps the bit position equal to the slot index.
                mask <<= 1;
                j++;
            }

            mask = 0x01;

            for (i = 0; i < 8; i++)
            {
                if (j < sensorEnabled.Length && sensorEnabled[j])
                {
                    if ((sensorCommandBuffer[31] & mask) == 0)
                    {
                        returnValue = false;
                        sensorCommandReports[j] = SensorCheckReport.Failed;
                    }
                    else
						sensorCommandReports[j] = SensorCheckReport.Passed;
                }
                
                mask <<= 1;
                j++;
            }

            // False if any selected slot's bit was clear. True when every selected bit was set,
            // and also when no slot was selected at all.
            return returnValue;
        }     

        /// <summary>
        /// Leaves the Memory strobe active. The caller must follow with GetMemoryStatus_Reset to
        /// clear it. Only the three trial queries encode a strobe. Any other value sends the buffer
        /// with no strobe command set.
        /// </summary>
        public void GetMemoryStatus_Start(HStrobeCommandData strobeCommandData)
        {
            if (_device.IsActionAllowed(DeviceAction.GetSensorMemoryStatus))
            {
                // Cleared first so slots beyond the installed count are never targeted.
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                // Only installed slots are copied, and the target encoder also needs the
                // persistent flag, so only installed and enabled sensors are addressed.
                int installedSensors = _device.InstalledSensors;

                for (int i = 0; i < installedSensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                // The remote controller and both insoles are addressed whenever their persistent
                // flags are set, whatever the installed sensor count.
                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                switch (strobeCommandData)
                {
                    case HStrobeCommandData.TrialId: EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.Memory, HStrobeCommandData.TrialId); break;
                    case HStrobeCommandData.TrialLen: EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.Memory, HStrobeCommandData.TrialLen); break;
                    case HStrobeCommandData.TrialProtocol: EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.Memory, HStrobeCommandData.TrialProtocol); break;
                }
                // The target mask is built after the strobe bytes. The two are independent, so
                // their order among the encoders does not change the result.
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // No reset follows here, even on failure. Unlike the timed commands, the Memory
                // strobe is left set for GetMemoryStatus_Reset to clear.
                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Clears the pending strobe by sending the no-operation buffer.
        /// </summary>
        public void GetMemoryStatus_Reset()
        {
            if (_device.IsActionAllowed(DeviceAction.GetSensorMemoryStatus))
            {
                // The reset buffer carries no target mask and the current configuration, so it
                // also pushes any configuration change cached since the Start call.
                var deviceError = ResetSensorCommand();
                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Leaves the HwFwVersion strobe active until GetSensorInfo_Reset is called.
        /// </summary>
        public void GetSensorInfo_Start()
        {
            if (_device.IsActionAllowed(DeviceAction.GetSensorInfo))
            {
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                int installedSensors = _device.InstalledSensors;

                for (int i = 0; i < installedSensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                // Same targets as GetMemoryStatus_Start: installed and enabled sensors, the remote
                // when enabled, and enabled insoles.
                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // HwFwVersion strobe with no data byte. Like the memory query, it is cleared only
                // by GetSensorInfo_Reset or the next buffer sent.
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.HwFwVersion, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        public void GetSensorInfo_Reset()
        {
            if (_device.IsActionAllowed(DeviceAction.GetSensorInfo))
            {
                // The same no-operation reset as GetMemoryStatus_Reset, reported under the
                // sensor-info exception type.
                var deviceError = ResetSensorCommand();
                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        public void TurnLedOn(int sensor)
        {
            if (_device.IsActionAllowed (DeviceAction.ChangeSensorLedStatus))
            {
                
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnSensorLedOn, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        public void TurnAllLedsOff()
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus))
            {
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnAllSensorLedsOff, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Strobe, wait, reset. The strobe is held for 2000 ms so the sensors can act on it, and
        /// then it is cleared. The device state moves to MemoryOnWithData only when both sends
        /// succeed. If either one throws, the state is unchanged.
        /// </summary>
        public void StartMemoryRecording()        
        {
            if (_device.IsActionAllowed(DeviceAction.StartSensorMemoryRecording))
            {
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                int installedSensors = _device.InstalledSensors;

                // Targets are rebuilt from scratch: installed and enabled sensors, the remote when
                // enabled, and enabled insoles.
                for (int i = 0; i < installedSensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // Memory strobe with StartRec in byte 18. The same Memory strobe carries StopRec,
                // Format, Wi-Fi and the trial queries, told apart only by the data byte.
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.Memory, HStrobeCommandData.StartRec);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                {
                    // Best-effort clear. Its result is ignored so that the original send error is
                    // the one thrown.
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, deviceError);
                }

                // Blocks the calling thread for 2 seconds while the strobe stays active.
                Thread.Sleep(2000);

                // The reset has an empty target mask and a NoOperation strobe, so it replaces
                // StartRec in bytes 17 and 18.
                deviceError = ResetSensorCommand();

                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, deviceError);
                }

                // Reached only after both sends succeed, so a failure leaves the device state
                // unchanged. After disposal both sends report Success without sending, and the
                // state still changes after the 2 s wait.
                _device.State = DeviceState.RemoteRecording;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Same strobe, wait and reset sequence as StartMemoryRecording. The state becomes
        /// MemoryStandBy only after the reset succeeds.
        /// </summary>
        public void StopMemoryRecording()
        {
            if (_device.IsActionAllowed(DeviceAction.StopSensorMemoryRecording))
            {
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                int installedSensors = _device.InstalledSensors;

                for (int i = 0; i < installedSensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.Memory, HStrobeCommandData.StopRec);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // Same target rules as StartMemoryRecording, with StopRec in byte 18.
                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                {
                    // Best-effort clear whose result is ignored, so the first send's error is the
                    // one thrown.
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, deviceError);
                }

                Thread.Sleep(2000);

                deviceError = ResetSensorCommand();

                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, deviceError);
                }

                // The state becomes Idle only after the reset succeeds. A failed reset throws and
                // leaves the state unchanged.
                _device.State = DeviceState.Idle;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sensor 0 targets every enabled installed sensor, the remote controller and the enabled
        /// insoles. A single sensor number targets that sensor only, and only if it is enabled.
        /// Out-of-range values return silently.
        /// </summary>
        public void FormatMemory(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.FormatSensorMemory))
            {
                // Every command flag is cleared first, so targets chosen by an earlier strobe
                // method cannot leak into this mask.
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedSensors = _device.InstalledSensors;

                // Out-of-range numbers return here with the command flags already cleared, which
                // affects what ConfigureDisplay or SaveMPStatus would target next.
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
                        // Example with enabled {T,F,T,T}: sensor 2 maps to slot 1, which is
                        // disabled, so no flag is set. The buffer still goes out with an empty
                        // target mask, and the method still waits 2 s and resets.
                        if (_enabledSensor[sensor - 1])
                            _commandEnabledSensor[sensor - 1] = true;
                        // A single sensor number never adds the remote controller or the insoles.
                        _commandEnabledRemoteController = false;
                    }
                }
                else
                    return;

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.Memory, HStrobeCommandData.Format);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, deviceError);
                }

                // Blocks the calling thread for 2000 ms while the Format strobe stays set.
                Thread.Sleep(2000);

                deviceError = ResetSensorCommand();

                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }


        /// <summary>
        /// The remote controller is never targeted, whatever the sensor number. Sensor 0 adds the
        /// enabled insoles.
        /// </summary>
        public void GoToSystemOff(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.GoToSensorSystemOff))
            {
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedSensors = _device.InstalledSensors;

                if (sensor <= installedSensors && sensor >= 0)
                {
                    if (sensor == 0)
                    {
                        // With 0, every installed and enabled sensor is targeted, plus the enabled
                        // insoles below.
                        for (int i = 0; i < installedSensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }

                        for (int i = 0; i < 2; i++)
                            _commandEnabledInsole[i] = _enabledInsole[i];

                        // The remote controller stays untargeted on both branches, so
                        // GoToSystemOff never addresses it.
                        _commandEnabledRemoteController = false;
                    }
                    else
                    {
                        if (_enabledSensor[sensor - 1])
                            _commandEnabledSensor[sensor - 1] = true;

                        _commandEnabledRemoteController = false;
                    }
                }
                else
                    return;

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.GoToSystemOff, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGoToSensorSystemOff, deviceError);
                }

                // Blocks 2000 ms while the GoToSystemOff strobe is held, then clears it with the
                // no-operation reset.
                Thread.Sleep(2000);

                deviceError = ResetSensorCommand();

                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGoToSensorSystemOff, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGoToSensorSystemOff, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sensor 0 adds the remote controller but never the insoles. A single sensor number
        /// targets only that sensor.
        /// </summary>
        public void CalibrateEmgOffset(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.CalibrateEmgOffset))
            {
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedsensors = _device.InstalledSensors;

                if (sensor <= installedsensors && sensor >= 0)
                {
                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedsensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }
                        // With 0 the remote is added when enabled. The insole command flags,
                        // cleared above, stay false on both branches, so insoles are never
                        // calibrated here.
                        _commandEnabledRemoteController = _enabledRemoteController;
                    }
                    else
                    {
                        if (_enabledSensor[sensor - 1])
                            _commandEnabledSensor[sensor - 1] = true;
                        // A single sensor is targeted only if enabled. Otherwise the buffer is
                        // still sent and waited on with an empty mask.
                        _commandEnabledRemoteController = false;
                    }
                }
                else
                    return;

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.CalibrateEmg, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorEmg, deviceError);
                }

                Thread.Sleep(2000);

                deviceError = ResetSensorCommand();

                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorEmg, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorEmg, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

          

        /// <summary>
        /// Sensor 0 targets all enabled units. A reserved slot number targets the insole that owns
        /// it instead of the sensor. Unlike the other strobe commands, there is no wait and no
        /// reset, and a failed send is not followed by a reset. The Wi-Fi strobe stays in place
        /// until DisableWiFi sends the no-operation buffer.
        /// </summary>
        public void EnableWiFi(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDeviceWiFi))
            {
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedsensors = _device.InstalledSensors;

                if (sensor <= installedsensors && sensor >= 0)
                {
                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedsensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }
                     
                        // With 0, every enabled installed sensor, the remote when enabled and the
                        // enabled insoles are all targeted.
                        _commandEnabledRemoteController = _enabledRemoteController;

                        for (int i = 0; i < 2; i++)
                            _commandEnabledInsole[i] = _enabledInsole[i];
                    }
                    else
                    {
                        if (!_sensorUsedByInsole[sensor-1])
                        {
                            if (_enabledSensor[sensor - 1])
                                _commandEnabledSensor[sensor - 1] = true;
                        }
                        else
                        {
                            if ((sensor - 1) == 16 || (sensor - 1) == 14)
                                _commandEnabledInsole[0] = true;

                            if ((sensor - 1) == 17 || (sensor - 1) == 15)
                                _commandEnabledInsole[1] = true;
                        }
                        // A single sensor or insole request never includes the remote controller.
                        _commandEnabledRemoteController = false;
                    }
                }
                else if (sensor==5)
                {
                    // Reached only when 5 lies beyond the installed count. In that case only the
                    // remote controller is targeted.
                    _commandEnabledRemoteController = _enabledRemoteController;
                }
                else
                    return;

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // The Wi-Fi request travels as a Memory strobe with EnableWiFi data, not as a
                // strobe of its own.
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.Memory, HStrobeCommandData.EnableWiFi);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // Returns as soon as the send is confirmed. The strobe stays in bytes 17 and 18
                // until the next buffer, and any later NoOperation buffer, such as one from Enable
                // or Configure, also replaces it.
                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                {
                    // No reset is attempted on failure, unlike the timed strobe commands.
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorWiFi, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorWiFi, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Consists solely of the no-operation reset that replaces the EnableWiFi strobe.
        /// </summary>
        public void DisableWiFi()
        {
            if (_device.IsActionAllowed(DeviceAction.DisableWiFi))
            {
                // Gated by its own DisableWiFi action. It sends the configuration with a
                // NoOperation strobe and no target mask.
                var deviceError = ResetSensorCommand();

                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorWiFi, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorWiFi, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Shares the CalibrateImu strobe with gyroscope calibration. Only the data field (TrialId
        /// here, TrialLen there) tells the two apart. Sensor selection follows the same rules as
        /// EnableWiFi, without the remote controller case.
        /// </summary>
        public void CalibrateImuOffset(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedsensors = _device.InstalledSensors;

                if (sensor <= installedsensors && sensor >= 0)
                {
                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedsensors; i++)
                        {
                            if (_enabledSensor[i])
                                _commandEnabledSensor[i] = true;
                        }
                        // With 0 the remote controller is added when enabled, along with the
                        // enabled insoles below.
                        _commandEnabledRemoteController = _enabledRemoteController;

                        for (int i = 0; i < 2; i++)
                            _commandEnabledInsole[i] = _enabledInsole[i];
                    }
                    else
                    {
                        // A slot that is not reserved is targeted only when its persistent flag is
                        // set.
                        if (!_sensorUsedByInsole[sensor - 1])
                        {
                            if (_enabledSensor[sensor - 1])
                                _commandEnabledSensor[sensor - 1] = true;
                        }
                        else
                        {
                            if ((sensor - 1) == 16 || (sensor - 1) == 14)
                                _commandEnabledInsole[0] = true;

                            if ((sensor - 1) == 17 || (sensor - 1) == 15)
                                _commandEnabledInsole[1] = true;
                        }
                        _commandEnabledRemoteController = false;
                    }
                }
                else
                    return;

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // CalibrateImu with TrialId in byte 18, held for 2 s and then cleared.
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.CalibrateImu, HStrobeCommandData.TrialId);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, deviceError);
                }

                // Blocks 2000 ms, then the reset replaces the CalibrateImu strobe.
                Thread.Sleep(2000);

                deviceError = ResetSensorCommand();

                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Identical to CalibrateImuOffset except for the TrialLen data byte and its exception
        /// type. Both methods are gated by the CalibrateImuOffset action.
        /// </summary>
        public void CalibrateGyroOffset(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                _commandEnabledRemoteController = false;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = false;

                int installedsensors = _device.InstalledSensors;

                if (sensor <= installedsensors && sensor >= 0)
                {
                    if (sensor == 0)
                    {
                        for (int i = 0; i < installedsensors; i++)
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
                        if (!_sensorUsedByInsole[sensor - 1])
                        {
                            if (_enabledSensor[sensor - 1])
                                _commandEnabledSensor[sensor - 1] = true;
                        }
                        else
                        {
                            if ((sensor - 1) == 16 || (sensor - 1) == 14)
                                _commandEnabledInsole[0] = true;

                            if ((sensor - 1) == 17 || (sensor - 1) == 15)
                                _commandEnabledInsole[1] = true;
                        }
                        _commandEnabledRemoteController = false;
                    }
                }
                else
                    return;

                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // TrialLen selects gyroscope calibration within the CalibrateImu strobe.
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.CalibrateImu, HStrobeCommandData.TrialLen);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, deviceError);
                }

                Thread.Sleep(2000);

                deviceError = ResetSensorCommand();

                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// The conditioned-functionality check comes before the action check, so a unit without
        /// SensorRestore reports DeviceConditionedFunctionalityNotAvailable even when the action
        /// would otherwise be refused. Unlike the other per-sensor methods, an out-of-range sensor
        /// number throws here instead of returning silently.
        /// </summary>
        public void SaveMPStatus(int sensor)
        {
            // Runs before the action check, so a unit without MPLStatusSaving gets
            // FeatureNotSupportedByTheDevice even in a state where the action would be refused.
            if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.MPLStatusSaving))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.FeatureNotSupportedByTheDevice);

            if (_device.IsActionAllowed(DeviceAction.SaveMPStatus))
            {
                // Built once, before the range check, and reused for every attempt. The target
                // mask comes from the command flags the previous strobe method left, since this
                // method does not rebuild them.
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // FactoryCalibration strobe with no data byte. It is cleared after each attempt by
                // the reset inside ExecuteSaveMPStatusCmd.
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.FactoryCalibration, HStrobeCommandData.NoData);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                // The number is used only to choose which slots the acknowledge polling reads. It
                // does not change the buffer.
                var installedSensors = _device.InstalledSensors;

                // Range check only. Sensor 0 and single sensor numbers build the same buffer.
                if (sensor <= installedSensors && sensor >= 0)
                {
                    if (sensor == 0)
                    {
                        //All sensors
                    }
                    else
                    {
                        //Only one sensor
                    }
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.WrongSensorNumber);

                DeviceError deviceError;

                int count=0;

                // Up to 5 attempts with a 200 ms pause between them and none after the last. Each
                // attempt polls for at least 3 s, so the worst case is about 5 × 3000 + 4 × 200 =
                // 15800 ms.
                do
                {
                    // The same buffer goes out on every attempt. SendSensorCommandBuffer sends a
                    // clone, so the device's echo never alters the original between attempts.
                    deviceError = ExecuteSaveMPStatusCmd(sensorCommandBuffer, sensor);
                    count++;
                    // Sleeps only between failed attempts. If the third attempt succeeds, there
                    // are two 200 ms pauses, 400 ms in all, on top of the polling time.
                    if((count<5)&&(deviceError!=DeviceError.Success))
                        Thread.Sleep(200);

                } while ((count<5)&&deviceError!=DeviceError.Success);

                // Only the last attempt's error is thrown. Earlier errors are discarded.
                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, deviceError);

            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sends one SaveMPStatus attempt, polls for acknowledgements, then clears the strobe with
        /// a reset. A DeviceCommunicationFailed from polling is not returned. The reset is sent,
        /// the method goes on to the final reset, and it reports that outcome instead. Any other
        /// polling error is returned after a best-effort reset.
        /// </summary>
        private DeviceError ExecuteSaveMPStatusCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError deviceError=DeviceError.Success;

            // A failed send returns at once without a reset, and SaveMPStatus retries with the
            // same buffer.
            deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

            if (deviceError != DeviceError.Success)
                return deviceError;

            // A local four-entry array. The result of an attempt depends on the send, polling and
            // reset outcomes, and these per-slot reports are not returned.
            var sensorCommandReports = new SensorCheckReport[4];

            deviceError = CheckSensorsCommandReports(sensor, sensorCommandReports);

            if (deviceError != DeviceError.Success)
            {
                // Best-effort clear whose own result is ignored.
                ResetSensorCommand();
                // Only a communication failure falls through to the final reset; every other
                // polling error returns here.
                if(deviceError!=DeviceError.DeviceErrorExecutingCommand)
                    return deviceError;
            }

            // Reached after successful polling, or after DeviceErrorExecutingCommand. In that
            // second case two resets are sent, and this one decides the attempt's result.
            deviceError = ResetSensorCommand();

            if (deviceError != DeviceError.Success)
                return deviceError;

            return DeviceError.Success;
        }

        /// <summary>
        /// Only four channels are accepted. The command masks are copied before the channel is
        /// checked, so an invalid channel throws with the masks already updated but nothing sent.
        /// </summary>
        public void ChangeSensorsRFChannel(RFChannel rfChannel)
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeSensorRFChannel))
            {
                // Command flags are rebuilt before the channel is validated, so an invalid channel
                // still leaves them changed.
                for (int i = 0; i < 4; i++)
                    _commandEnabledSensor[i] = false;

                int installedsensors = _device.InstalledSensors;

                
                for (int i = 0; i < installedsensors; i++)
                    _commandEnabledSensor[i] = _enabledSensor[i];

                _commandEnabledRemoteController = _enabledRemoteController;

                for (int i = 0; i < 2; i++)
                    _commandEnabledInsole[i] = _enabledInsole[i];

                byte[] sensorCommandBuffer = new byte[181];

                // The channel code is written into byte 18 before the encoders run. The encoders
                // that follow must leave byte 18 as set.
                switch (rfChannel)
                {
                    case RFChannel.RFChannel_0: sensorCommandBuffer[18] = 0x02; break;
                    case RFChannel.RFChannel_2: sensorCommandBuffer[18] = 0x12; break;
                    case RFChannel.RFChannel_8: sensorCommandBuffer[18] = 0x42; break;
                    case RFChannel.RFChannel_9: sensorCommandBuffer[18] = 0x50;break;
                    // Throws before any encoder runs or anything is sent.
                    default: throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, DeviceError.WrongRFChannel);
                }

                // None of these encoders writes byte 18, and DataAlreadySet keeps the strobe
                // encoder from overwriting it, so the channel code survives into the sent buffer.
                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                // DataAlreadySet marks that the strobe payload was written directly into the
                // buffer above rather than by the strobe encoder.
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.RfChange, HStrobeCommandData.DataAlreadySet);
                EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, deviceError);
                }

                // The RfChange strobe is held for 2000 ms, then cleared by the reset.
                Thread.Sleep(2000);

                deviceError = ResetSensorCommand();

                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }
        #endregion

        #region Internal
        /// <summary>
        /// The caller's array must hold at least four entries.
        /// </summary>
        internal void GetEnabledSensors(bool[] enabledSensors)
        {
            // Copies the persistent flags, not the strobe targets, into the caller's array, which
            // must hold four entries.
            for (int i = 0; i < 4; i++)
                enabledSensors[i] = _enabledSensor[i];
        }

        internal void GetSensorType(SensorMode[] sensorType)
        {
            // Copies the cached modes. Slots never configured report the constructor's EMG_SENSOR,
            // and the caller's array needs four entries.
            for (int i = 0; i < 4; i++)
                sensorType[i] = _sensorType[i];
        }

        /// <summary>
        /// Keeps the acquisition types and insole settings of the capture configuration and sends
        /// them to the sensors with the reset buffer.
        /// </summary>
        internal void SetCaptureConfigurationParameters(ICaptureConfiguration captureConfiguration)
        {
            // No action check runs here. All values are replaced before the send, so they stay
            // cached even if the reset below fails.
            _emgAcqType = captureConfiguration.EMG_AcqXType;
            _imuAcqType = captureConfiguration.IMU_AcqXType;
            _emgImuAcqType = captureConfiguration.EMG_IMU_AcqXType;
            _insoleRfAcqType = captureConfiguration.Insole_RfAcqType;
            _insoleAccelerometerFullScale = captureConfiguration.Insole_AccelerometerFullScale;
            _insoleGyroscopeFullScale = captureConfiguration.Insole_GyroscopeFullScale;
            _insoleRfProtocol = captureConfiguration.Insole_RfProtocol;
            // EnabledInsole must hold at least two entries. Slot reservations are not recomputed
            // here; only EnableInsole does that, so they can lag behind the new protocol, rate and
            // insole flags.
            for (int i = 0; i < 2; i++)
                _enabledInsole[i] = captureConfiguration.EnabledInsole[i];

            DeviceError deviceError;
            // The reset sends the new codes and insole bits with a NoOperation strobe and no
            // target mask, so no unit is addressed by it.
            if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, deviceError);
        }
        #endregion

        #region Private
        /// <summary>
        /// Read and written under a lock so that Dispose or the finalizer, which may run on another
        /// thread, is seen by the send paths.
        /// </summary>
        private bool IsDisposing
        {
            set
            {
                // The lock makes a write from Dispose or the finalizer visible to sends running on
                // another thread.
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }

            get
            {
                bool returnValue;
                // The value is copied inside the lock and returned after it is released.
                lock (_isDisposingLocker)
                {
                    returnValue = _isDisposing;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Sends the buffer as command 210 and compares the hub's echo with it. Once disposing has
        /// begun nothing is sent and Success is returned.
        /// </summary>
        private DeviceError SendSensorCommandBuffer(byte[] sensorCommandBuffer)
        {
            // Checked once per send. A Dispose that starts after this point does not stop the send
            // already under way.
            if (!IsDisposing)
            {
                // The hub writes its view back into the buffer it gets, so a copy goes out and the
                // original is kept for the comparison.
                var sensorCommandBufferReadBack = (byte[])sensorCommandBuffer.Clone();
                DeviceError deviceError;
                // The device writes its reply into the clone by reference. A transport error is
                // returned as is, and no comparison is made.
                if ((deviceError = _device.SendCommand(HCommand.CMD_CONFIGURE_SENSOR, ref sensorCommandBufferReadBack)) != DeviceError.Success)
                    return deviceError;
                // Compares the untouched original with the echo. Only bytes 0 to 19 count.
                return CompareSensorCommandBufferValues(sensorCommandBuffer, sensorCommandBufferReadBack);
            }
            // After disposal Success is returned without contacting the device, so callers cannot
            // tell a skipped send from a real one.
            return DeviceError.Success;
        }

        /// <summary>
        /// Clears any pending strobe. No target mask is encoded, only the configuration and a
        /// NoOperation strobe. Once disposing has begun, nothing is built and DeviceNoError is
        /// returned.
        /// </summary>
        private DeviceError ResetSensorCommand()
        {
            if (!IsDisposing)
            {
                // Differs from the command buffers only in skipping
                // EncodeStrobeCommandEnabledSensorBits, so bytes 22 and 24 stay zero and no unit
                // is targeted.
                byte[] sensorCommandBuffer = new byte[181];

                EncodeSleepModeBits(sensorCommandBuffer);
                EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
                EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
                EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
                EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
                EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);

                var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

                if (deviceError != DeviceError.Success)
                    return deviceError;
            }
            // Also reached after disposal without anything built or sent.
            return DeviceError.Success;
        }

        /// <summary>
        /// Only the first 20 bytes are compared. Any difference there is reported as
        /// SensorMemoryOn.
        /// </summary>
        private DeviceError CompareSensorCommandBufferValues(byte[] sensorCommandBuffer1, byte[] sensorCommandBuffer2)
        {
            // Bytes 0 to 19 cover sleep (0), enables (1, 3), acquisition codes (4 to 6), full
            // scales (7, 12) and the strobe (17, 18). The target masks (22, 24), mode bits (25),
            // insole rate (34) and display bytes are not compared.
            for (int i = 0; i < 20; i++)
            {
                if (sensorCommandBuffer1[i] != sensorCommandBuffer2[i])
                {
                    // Returns at the first differing byte. Which byte differed is not reported.
                    return DeviceError.ReadingBackSensorCommandBuffer;
                }
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Changes only the cached flags. Nothing is sent.
        /// </summary>
        internal void DisableAllSensors()
        {
            // Nothing is sent. The cleared flags reach the device with the next buffer any method
            // builds, or are overwritten first by Enable or EnableAllTheInstalledSensors.
            for (int i = 0; i < 4; i++)
                _enabledSensor[i] = false;
        }

        /// <summary>
        /// Slots at or beyond installedSensors keep their current flags. Insole-reserved slots are
        /// left off.
        /// </summary>
        internal DeviceError EnableAllTheInstalledSensors(int installedSensors)
        {
            // Neither an action check nor a range check runs, and errors are returned instead of
            // thrown. The count comes from the caller, not from the device.
            for (int i = 0; i < installedSensors; i++)
                _enabledSensor[i] = !_sensorUsedByInsole[i];
          
            byte[] sensorCommandBuffer = new byte[181];

            EncodeSleepModeBits(sensorCommandBuffer);
            EncodeEnabledSensorAndInsoleBits(sensorCommandBuffer);
            EncodeAccelerometerFsBits(sensorCommandBuffer, 7);
            EncodeGyroscopeFsBits(sensorCommandBuffer, 12);
            EncodeEmgImuInsoleAcqTypeBits(sensorCommandBuffer, 25);
            EncodeStrobeCommandBits(sensorCommandBuffer, HStrobeCommand.NoOperation, HStrobeCommandData.NoData);
            EncodeStrobeCommandEnabledSensorBits(sensorCommandBuffer);

            // A NoOperation buffer with the current target flags. It only updates which sensors
            // are enabled.
            var deviceError = SendSensorCommandBuffer(sensorCommandBuffer);

            if (deviceError != DeviceError.Success)
                return deviceError;

            return DeviceError.Success;
        }

        //Bytes 17,18
        private void EncodeStrobeCommandBits(byte[] sensorCommandBuffer, HStrobeCommand strobeCommand, HStrobeCommandData strobeCommandData)
        {
            // The enum value is cast straight to the strobe byte, so the enum's numeric values are
            // the codes sent.
            sensorCommandBuffer[017] = (byte)strobeCommand;
            // DataAlreadySet keeps the byte 18 the caller wrote, such as the RF channel code.
            if (strobeCommandData != HStrobeCommandData.DataAlreadySet)
                sensorCommandBuffer[018] = (byte)strobeCommandData;
        }

        //Byte 0
        private void EncodeSleepModeBits(byte[] sensorCommandBuffer)
        {
            // Only ever sets the bit. Clearing relies on the buffer starting at zero.
            if (_fastSleepEnabled)
                sensorCommandBuffer[000] |= HConstant.BIT_MASK_SENSOR_FAST_SLEEP_ENABLED;
        }

        //Byte 22 bits 0-3: the sensors a strobe addresses; byte 24 bit 2 the remote controller, bits 3-4 the insoles
        private void EncodeStrobeCommandEnabledSensorBits(byte[] sensorCommandBuffer)
        {
            // Example: enabled {T,F,T,T} and command {T,T,T,F}. Only slots 0 and 2 have both
            // flags, so byte 22 = 0x01 | 0x04 = 0x05.
            for (int i = 0; i < 4; i++)
                if (_enabledSensor[i] && _commandEnabledSensor[i])
                    sensorCommandBuffer[022] |= (byte)(1 << i);
            if (_enabledRemoteController && _commandEnabledRemoteController)
                sensorCommandBuffer[024] |= 0x04;
            // Insole 0 shifts 0x08 by 0 and insole 1 shifts it by 1 to 0x10. With the remote, both
            // insoles give byte 24 = 0x1C.
            for (int i = 0; i < 2; i++)
                if (_enabledInsole[i] && _commandEnabledInsole[i])
                    sensorCommandBuffer[024] |= (byte)(0x08 << i);
        }

        //Bytes 70-100: the RF channel, then for each shown sensor its model (bytes 71-72) and its
        //acquisition type (bytes 81-82), a nibble each, and the full scales (bytes 91 and 96)
        void EncodeStrobeCommandDisplayConfigurationBits(byte[] sensorCommandBuffer)
        {
            // Example: if the helper returns 3 for the device's channel, 3 << 1 gives 0x06, and
            // available analog output makes it 0x07.
            sensorCommandBuffer[070] = (byte)(RFChannelHelper.ConvertEnumToUShort(_device._rfChannel) << 1);
            if (_device._analogOutputAvailable)
                sensorCommandBuffer[070] |= 0x01;
            for (int i = 0; i < 4; i++)
            {
                // A slot that is neither enabled nor reserved is skipped, leaving its model and
                // acquisition nibbles zero.
                if (!_enabledSensor[i] && !_sensorUsedByInsole[i])
                    continue;
                // A reserved slot is shown as an Insole even when its sensor flag is off.
                var model = _sensorUsedByInsole[i] ? SensorModel.Insole : _sensorId[i];
                // Slot i lands in byte 71 + i/2, in the low nibble for even i and the high nibble
                // for odd i. Slot 3, for example, goes to the high nibble of byte 72, and codes
                // are cut to their low four bits.
                sensorCommandBuffer[071 + i / 2] |= (byte)((SensorModelHelper.FromSensorModelToByte(model) & 0x0F) << (4 * (i % 2)));
                sensorCommandBuffer[081 + i / 2] |= (byte)((AcquisitionTypeCode(i) & 0x0F) << (4 * (i % 2)));
            }
            sensorCommandBuffer[080] = 0x01;
            sensorCommandBuffer[090] = 0x01;
            // The same two-bit-a-slot packing as bytes 7 and 12, written at bytes 91 and 96
            // through the wrappers below.
            EncodeAccelerometerFsBitsForDisplay(sensorCommandBuffer, 91);
            EncodeGyroscopeFsBitsForDisplay(sensorCommandBuffer, 96);
        }

        private int AcquisitionTypeCode(int sensor)
        {
            // Reserved slots report the insole rate whatever mode the slot holds.
            if (_sensorUsedByInsole[sensor])
                return InsoleRfAcqTypeHelper.ConvertEnumToUShort(_insoleRfAcqType);
            switch (_sensorType[sensor])
            {
                case SensorMode.INERTIAL_SENSOR: return ImuAcqXTypeHelper.ConvertEnumToUShort(_imuAcqType);
                case SensorMode.EMG_INERTIAL_SENSOR: return EmgImuAcqXTypeHelper.ConvertEnumToUShort(_emgImuAcqType);
                // Every mode other than the two inertial ones, including EMG_SENSOR, falls back to
                // the EMG acquisition code.
                default: return EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType);
            }
        }

        //Byte 1 bits 0-3: the enabled sensors; byte 3 bit 2 the remote controller, bits 3-4 the insoles
        private void EncodeEnabledSensorAndInsoleBits(byte[] sensorCommandBuffer)
        {
            // Example with no reservations: enabled {T,T,F,F} gives byte 1 = 0x03. A reserved slot
            // is left out even if its flag is true.
            for (int i = 0; i < 4; i++)
                if (_enabledSensor[i] && !_sensorUsedByInsole[i])
                    sensorCommandBuffer[001] |= (byte)(1 << i);
            // With the remote and only insole 1 enabled, byte 3 = 0x04 | 0x10 = 0x14.
            if (_enabledRemoteController)
                sensorCommandBuffer[003] |= 0x04;
            for (int i = 0; i < 2; i++)
                if (_enabledInsole[i])
                    sensorCommandBuffer[003] |= (byte)(0x08 << i);
        }

        /// <summary>
        /// Delegates to the byte-7 encoder with another start index, so the display byte packs the
        /// same values in the same way.
        /// </summary>
        void EncodeAccelerometerFsBitsForDisplay(byte[] sensorCommandBuffer, int startIndex)
        {
            EncodeAccelerometerFsBits(sensorCommandBuffer, startIndex);
        }

        /// <summary>
        /// Delegates to the byte-12 encoder with another start index.
        /// </summary>
        void EncodeGyroscopeFsBitsForDisplay(byte[] sensorCommandBuffer, int startIndex)
        {
            EncodeGyroscopeFsBits(sensorCommandBuffer, startIndex);
        }

        //Byte 7: two bits a sensor, sensor i at bit 2i
        private void EncodeAccelerometerFsBits(byte[] sensorCommandBuffer, int startIndex)
        {
            for (int i = 0; i < 4; i++)
            {
                // g_2 has no case, so it leaves the slot's two bits at zero. Slot 1 at g_8 ORs the
                // 8G mask shifted left by 2.
                switch (_accelerometerFullScale[i])
                {
                    case AccelerometerFullScale.g_4: sensorCommandBuffer[startIndex] |= (byte)(HConstant.BIT_MASK_ACCELEROMETER_FS_4G << (2 * i)); break;
                    case AccelerometerFullScale.g_8: sensorCommandBuffer[startIndex] |= (byte)(HConstant.BIT_MASK_ACCELEROMETER_FS_8G << (2 * i)); break;
                    case AccelerometerFullScale.g_16: sensorCommandBuffer[startIndex] |= (byte)(HConstant.BIT_MASK_ACCELEROMETER_FS_16G << (2 * i)); break;
                }
            }
        }

        //Byte 12: two bits a sensor, sensor i at bit 2i
        private void EncodeGyroscopeFsBits(byte[] sensorCommandBuffer, int startIndex)
        {
            for (int i = 0; i < 4; i++)
            {
                // dps_250 has no case and leaves the slot's bits at zero. The other three ranges
                // OR their mask shifted by twice the slot index.
                switch (_gyroscopeFullScale[i])
                {
                    case GyroscopeFullScale.dps_500: sensorCommandBuffer[startIndex] |= (byte)(HConstant.BIT_MASK_GYROSCOPE_FS_500DPS << (2 * i)); break;
                    case GyroscopeFullScale.dps_1000: sensorCommandBuffer[startIndex] |= (byte)(HConstant.BIT_MASK_GYROSCOPE_FS_1000DPS << (2 * i)); break;
                    case GyroscopeFullScale.dps_2000: sensorCommandBuffer[startIndex] |= (byte)(HConstant.BIT_MASK_GYROSCOPE_FS_2000DPS << (2 * i)); break;
                }
            }
        }

        //Bytes 4, 5, 6 and 34: the EMG, IMU, EMG+IMU and insole acquisition types; byte 25: two
        //bits a sensor for its mode
        private void EncodeEmgImuInsoleAcqTypeBits(byte[] sensorCommandBuffer, int startIndex)
        {
            // These four bytes are assigned rather than ORed, and the cast keeps only the low 8
            // bits of each ushort code.
            sensorCommandBuffer[004] = (byte)EmgAcqXTypeHelper.ConvertEnumToUShort(_emgAcqType);
            sensorCommandBuffer[005] = (byte)ImuAcqXTypeHelper.ConvertEnumToUShort(_imuAcqType);
            sensorCommandBuffer[006] = (byte)EmgImuAcqXTypeHelper.ConvertEnumToUShort(_emgImuAcqType);
            sensorCommandBuffer[034] = (byte)InsoleRfAcqTypeHelper.ConvertEnumToUShort(_insoleRfAcqType);
            for (int i = 0; i < 4; i++)
            {
                // Modes other than the two inertial ones leave the slot's two bits in the start
                // byte at zero.
                switch (_sensorType[i])
                {
                    case SensorMode.INERTIAL_SENSOR: sensorCommandBuffer[startIndex] |= (byte)(HConstant.BIT_MASK_SENSOR_MODE_INERTIAL << (2 * i)); break;
                    case SensorMode.EMG_INERTIAL_SENSOR: sensorCommandBuffer[startIndex] |= (byte)(HConstant.BIT_MASK_SENSOR_MODE_EMG_INERTIAL << (2 * i)); break;
                }
            }
        }
        #endregion


        #region IDisposable Members
        //Destructor
        ~HSensor()
		{
			// The finalizer path passes false. It ends up in the same once-only body that marks
			// the instance as disposing.
			Dispose(false);
		} 
	
		//Implements the Dispose method in the IDisposable interface
		public void Dispose()
		{
			// Marks the instance as disposing, then stops the finalizer from running later for
			// this object.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Runs its body once. Both Dispose and the finalizer set IsDisposing, after which reset
        /// commands are no longer built.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Set through the lock first. From then on, every method that sends returns
                // without reaching the device, and the timed commands still sleep their 2 s.
                IsDisposing = true;
                _disposed = true;
            }
        }
        #endregion
    }
}
