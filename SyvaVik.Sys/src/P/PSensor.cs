/*
 * Drives the sensors of a PDevice by building 38-byte command frames and exchanging them through
 * _device.SendCommand. The class keeps its own copy of the sensor settings: enabled flags, sensor
 * modes, accelerometer and gyroscope full scales, memory address and flags, and IMU acquisition
 * type. Commands are built by re-encoding that whole copy through the Encode helpers and then
 * adding the one flag bit the operation needs. Frames go out with SensorCommandCode, and the
 * echoed reply is checked by CompareSensorCommandBufferValues. Longer operations then poll with
 * SensorsCommandReportsCode, read per-sensor pass bits or memory status bits, and finish with
 * ResetSensorCommand, which resends the settings without the operation flag. Most public
 * operations first ask the device whether the action is allowed in its current state and report
 * failures as DaqDeviceException; once Dispose has run, frames sent with SensorCommandCode are
 * skipped.
 */
using System.Threading;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.P.Interfaces;

namespace SyvaVik.Sys.P
{
    internal class PSensor : IPSensor, System.IDisposable
    {
        /// <summary>
        /// Code passed to _device.SendCommand for frames that carry the encoded sensor settings.
        /// The reply comes back in the same array and is compared with what was sent, and the RF
        /// channel, firmware version and mode code are read from it.
        /// </summary>
        const byte SensorCommandCode = 0xD2;
        /// <summary>
        /// Code for the status poll. Its reply is read at byte 29 for memory status bits and at
        /// bytes 30 and 31 for one pass bit per sensor, as IsMemoryCommandProperlyExecuted and
        /// IsCommandProperlyExecuted decode them.
        /// </summary>
        const byte SensorsCommandReportsCode = 0xE0;

        /// <summary>
        /// Owning device; supplies the allowed-action checks, installed sensor counts, conditioned
        /// functionalities, the transport and the device state that the recording methods update.
        /// </summary>
        readonly PDevice _device;
        /// <summary>
        /// Read and written only through IsDisposing, under _isDisposingLocker. Once true,
        /// SendSensorCommandBuffer and ResetSensorCommand return Success without sending.
        /// </summary>
        bool _isDisposing;
        readonly object _isDisposingLocker = new object();
        /// <summary>
        /// Guards Dispose(bool) so its body runs only on the first call.
        /// </summary>
        bool _disposed;

        /// <summary>
        /// Slot i stands for sensor number i + 1. Public methods take 1-based sensor numbers, with
        /// 0 meaning all sensors. The flags are packed into bytes 1 and 2 of every frame, and they
        /// decide which sensors the poll results are checked for.
        /// </summary>
        internal readonly bool[] _enabledSensors;
        /// <summary>
        /// One flag for all foot switches, encoded as bit 0 of byte 3 by EncodeEnabledSensorBits.
        /// </summary>
        bool _enabledFootSwSensors;
        /// <summary>
        /// Per-sensor accelerometer full scale, packed two bits per sensor into bytes 4 to 7 by
        /// EncodeAccelerometerFsBits.
        /// </summary>
        internal readonly AccelerometerFullScale[] _accelerometerFullScale;
        /// <summary>
        /// Per-sensor gyroscope full scale, packed two bits per sensor into bytes 15 to 18 by
        /// EncodeGyroscopeFsBits.
        /// </summary>
        internal readonly GyroscopeFullScale[] _gyroscopeFullScale;
        /// <summary>
        /// Per-sensor mode, only stored and reported back by Configuration and GetSensorType; none
        /// of the Encode helpers put it into a frame.
        /// </summary>
        readonly SensorMode[] _sensorType;
        /// <summary>
        /// Encoded as bit 0x80 of byte 3. It stays true after StartMemoryReading until a later
        /// method clears it, so every frame built in between, including the ResetSensorCommand
        /// frame, carries the bit.
        /// </summary>
        internal bool _readDataFromMemory;
        /// <summary>
        /// Encoded as bit 0x10 of byte 3. Set by EnableSensorMemoryMode and cleared by most memory,
        /// calibration and RF-channel commands before they encode.
        /// </summary>
        internal bool _enableMemory;
        /// <summary>
        /// Page, sector and segment of the memory address, written raw into bytes 8, 9 and 10 of
        /// every frame. StartMemoryReading restores the constructor values, and
        /// StartSelectiveMemoryReading loads them from a trial row.
        /// </summary>
        internal byte _memorySelectedPage;
        internal byte _memorySelectedSector;
        internal byte _memorySelectedSegment;
        /// <summary>
        /// Derived from the acquisition type in SetIMU_AcqType and encoded as bit 0x10 of byte 14.
        /// </summary>
        internal bool _imuRawData;
        /// <summary>
        /// Derived from the acquisition type in SetIMU_AcqType and encoded as bit 0x20 of byte 14.
        /// </summary>
        internal bool _imuMagnetometerDisabled;
        /// <summary>
        /// Static, so every PSensor instance shares one value. Constructing any instance resets it,
        /// and the static EncodeImuAcqTypeBits reads it directly.
        /// </summary>
        internal static ImuAcqPType _imuAcqType;

        /// <summary>
        /// Sizes all per-sensor arrays to 16 slots and fills them with defaults. With these
        /// defaults bytes 4 to 7 of a frame encode as 0x00 and bytes 15 to 18 as 0xAA. Nothing is
        /// sent to the device here.
        /// </summary>
        internal PSensor(PDevice device)
        {
            _disposed = false;
            // Goes through the locked property, like every other access to the disposing flag.
            IsDisposing = false;
            _device = device;

            _enabledFootSwSensors = false;
            _enabledSensors = new bool[16];
            _sensorType = new SensorMode[16];
            _accelerometerFullScale = new AccelerometerFullScale[16];
            _gyroscopeFullScale = new GyroscopeFullScale[16];
            for (int i = 0; i < 16; i++)
            {
                _enabledSensors[i] = false;
                _sensorType[i] = SensorMode.EMG_ACC_SENSOR;
                _accelerometerFullScale[i] = AccelerometerFullScale.g_2;
                _gyroscopeFullScale[i] = GyroscopeFullScale.dps_1000;
            }

            _readDataFromMemory = false;
            _enableMemory = false;
            _memorySelectedPage = 16;
            _memorySelectedSector = 0;
            _memorySelectedSegment = 0;
            _imuRawData = false;
            _imuMagnetometerDisabled = false;
            // Resets the shared static acquisition type without touching _imuRawData or
            // _imuMagnetometerDisabled, which stay false until SetIMU_AcqType runs.
            _imuAcqType = ImuAcqPType.RawAccGyroMagData_284Hz;
        }

        /// <summary>
        /// Gated twice: first by the RF_FrequencySetting functionality here, then by the
        /// GetDeviceRFChannel action check inside GetDeviceRFChannel. Each read sends a frame to
        /// the device.
        /// </summary>
        public RFChannel DeviceRFChannel
        {
            get
            {
                if (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting) == false)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, DeviceError.FunctionNotAvailable);
                return GetDeviceRFChannel();
            }
        }

        /// <summary>
        /// Marks one sensor, or with 0 every installed sensor, as enabled and sends the full
        /// settings frame addressed to all sensors. Example: with 4 installed sensors, Enable(0)
        /// sets slots 0 to 3 and Enable(2) sets slot 1. A number below 0 or above InstalledSensors
        /// returns without sending or throwing. The local flag changes before the send, so after an
        /// exception the stored state already holds the new value.
        /// </summary>
        public void Enable(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    // Sensor 0 enables only slots below InstalledSensors; slots above keep their
                    // previous value.
                    if (sensor == 0)
                        for (int i = 0; i < tmpInstalledSensors; i++)
                            _enabledSensors[i] = true;
                    else
                        _enabledSensors[sensor - 1] = true;
                }
                else
                    return;
                // Fresh zeroed frame, addressed to all sensors (address bits 0), then filled with
                // the complete current settings. Each Encode helper writes its own bytes, so their
                // order does not matter here.
                byte[] tmpSensorCommandBuffer = new byte[38];
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                DeviceError deviceError;
                // SendSensorCommandBuffer also checks the echoed reply, so a mismatch surfaces
                // here as ReadingBackSensorCommandBuffer.
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Mirror of Enable with the same range rules. Disable(0) clears all 16 slots, not just the
        /// installed ones, and out-of-range numbers return silently.
        /// </summary>
        public void Disable(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                        for (int i = 0; i < 16; i++)
                            _enabledSensors[i] = false;
                    else
                        _enabledSensors[sensor - 1] = false;
                }
                else
                    return;
                byte[] tmpSensorCommandBuffer = new byte[38];
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Clears every sensor flag and the foot switch flag and sends the frame, without the
        /// IsActionAllowed check that Disable makes. A send failure is reported as
        /// unableToDisableSensor.
        /// </summary>
        public void DisableAllDeviceSensors()
        {
            for (int i = 0; i < 16; i++)
            {
                _enabledSensors[i] = false;
                _enabledFootSwSensors = false;
            }

            byte[] tmpSensorCommandBuffer = new byte[38];
            EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
            EncodeEnabledSensorBits(tmpSensorCommandBuffer);
            EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
            EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
            EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

            EncodeReadMemoryBit(tmpSensorCommandBuffer);
            EncodeEnableMemoryBit(tmpSensorCommandBuffer);
            EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
            EncodeImuDataTypeBit(tmpSensorCommandBuffer);
            EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, deviceError);
        }

        /// <summary>
        /// Sets the single foot switch flag only when the device reports at least one installed
        /// foot switch; with none installed it throws before changing any state.
        /// </summary>
        public void EnableFootSw()
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                int tmpInstalledFootSw = _device.InstalledFootSwSensors;
                if (tmpInstalledFootSw > 0)
                    _enabledFootSwSensors = true;
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableFootSwSensor, DeviceError.FootSwSensorNotInstalled);

                byte[] tmpSensorCommandBuffer = new byte[38];
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableFootSwSensor, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableFootSwSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Clears the foot switch flag without looking at how many foot switches are installed,
        /// then sends the settings frame.
        /// </summary>
        public void DisableFootSw()
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor))
            {
                _enabledFootSwSensors = false;

                byte[] tmpSensorCommandBuffer = new byte[38];
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableFootSwSensor, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableFootSwSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Stores a sensor mode and full scales for one sensor, or with 0 for all 16 slots, and
        /// sends the frame. Sensor 0 addresses all sensors, while sensor k puts k into the address
        /// bits of byte 0. All three enum values are checked before any state changes, so a bad
        /// configuration throws and leaves the stored settings untouched. A sensor number outside 0
        /// to InstalledSensors returns without sending or throwing.
        /// </summary>
        public void Configure(ISensorConfiguration sensorConfiguration, int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.ConfigureSensor))
            {
                // The frame is allocated before validation but nothing is sent if a check below
                // throws.
                byte[] tmpSensorCommandBuffer = new byte[38];

                // The empty cases act as a whitelist: only the listed modes pass, and any other
                // value throws WrongSensorConfigurationSensorType.
                switch (sensorConfiguration.SensorMode)
                {
                    case SensorMode.INERTIAL_SENSOR:
                        break;
                    case SensorMode.EMG_ACC_SENSOR:
                        break;
                    case SensorMode.EMG_INERTIAL_SENSOR:
                        break;
                    case SensorMode.EMG_SENSOR:
                        break;
                    case SensorMode.ANALOG_GP_SENSOR:
                        break;
                    default:
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.WrongSensorConfigurationSensorType);
                }
                // Same whitelist for the accelerometer full scale; only these four values have a
                // two-bit code in EncodeAccelerometerFsBits.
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
                // Same whitelist for the gyroscope full scale, matching the four codes in
                // EncodeGyroscopeFsBits.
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

                int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                    {
                        // Sensor 0 overwrites all 16 slots, including sensors that are not
                        // installed.
                        for (int i = 0; i < 16; i++)
                        {
                            _sensorType[i] = sensorConfiguration.SensorMode;
                            _accelerometerFullScale[i] = sensorConfiguration.AccelerometerFullScale;
                            _gyroscopeFullScale[i] = sensorConfiguration.GyroscopeFullScale;
                        }
                        EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                    }
                    else
                    {
                        _sensorType[sensor - 1] = sensorConfiguration.SensorMode;
                        _accelerometerFullScale[sensor - 1] = sensorConfiguration.AccelerometerFullScale;
                        _gyroscopeFullScale[sensor - 1] = sensorConfiguration.GyroscopeFullScale;
                        // Address by OR into a zeroed byte 0, for example sensor 5 gives 0x05.
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, sensor);
                    }
                }
                else
                    return;

                // The encoders run after the address, touch other bytes, and send the updated full
                // scales of every sensor, not just the addressed one.
                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Returns the stored settings for a sensor in 1 to InstalledSensors. Any other number,
        /// including 0, returns the fixed configuration built below instead of throwing.
        /// SensorModel is always MiniPicoImuWavePlus, because no per-sensor model is stored.
        /// </summary>
        public ISensorConfiguration Configuration(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.GetSensorConfiguration))
            {
                int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor > 0))
                {
                    // New object on each call, so changing it does not affect the stored arrays;
                    // Configure is the way to change them.
                    ISensorConfiguration tmpSensorConfiguration = new SensorConfiguration
                    {
                        SensorModel = SensorModel.MiniPicoImuWavePlus,
                        SensorMode = _sensorType[sensor - 1],
                        AccelerometerFullScale = _accelerometerFullScale[sensor - 1],
                        GyroscopeFullScale = _gyroscopeFullScale[sensor - 1]
                    };
                    return tmpSensorConfiguration;
                }
                else
                {
                    // Fixed values, not read from the stored arrays and not from the constructor
                    // defaults.
                    ISensorConfiguration tmpSensorConfiguration = new SensorConfiguration
                    {
                        SensorModel = SensorModel.MiniPicoImuWavePlus,
                        SensorMode = SensorMode.EMG_INERTIAL_SENSOR,
                        AccelerometerFullScale = AccelerometerFullScale.g_2,
                        GyroscopeFullScale = GyroscopeFullScale.dps_250
                    };
                    return tmpSensorConfiguration;
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// First step of the Start, Check and Reset sequence: sends the settings frame with bit
        /// 0x04 of byte 3 set and the sensor address. A number outside 0 to InstalledSensors throws
        /// WrongSensorNumber rather than returning silently as Enable does. The flag stays set on
        /// the device side of the exchange until a later frame without it, such as the one from
        /// DetectAccelerometerOffset_Reset, is sent.
        /// </summary>
        public void DetectAccelerometerOffset_Start(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableAccelerometerOffsetDetection))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

				// Safe to set after EncodeEnabledSensorBits because that helper clears only bit 0
				// of byte 3, and the memory helpers only OR their bits in.
				tmpSensorCommandBuffer[3] = (byte)(tmpSensorCommandBuffer[3] | 0x04);	// Start ACCELEROMETER Offset Detection

				int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                    {
                        // Keeps the top three bits of byte 0 and clears the five address bits, so
                        // address 0 means all sensors.
                        EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                    }
                    else
                    {
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, sensor);
                    }
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, DeviceError.WrongSensorNumber);

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// One poll of the status report: returns true when every checked sensor shows its pass
        /// bit. The checked sensors are all enabled sensors for 0, or just the given one if it is
        /// enabled. A disabled or unaddressed sensor is never checked, so with none enabled the
        /// result is true. On a transport error it sends the reset frame and then throws; the reset
        /// result is not checked.
        /// </summary>
        public bool DetectAccelerometerOffset_Check(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableAccelerometerOffsetDetection))
            {
                // Filled with NotExecuted first, so sensors that are not checked keep that value.
                SensorCheckReport[] tmpSensorCommandReports = new SensorCheckReport[16];
                byte[] tmpSensorCommandBuffer = new byte[38];

                for (int i = 0; i < 16; i++)
                    tmpSensorCommandReports[i] = SensorCheckReport.NotExecuted;

				DeviceError deviceError;
                // The reply arrives in the array passed by ref, and bytes 30 and 31 of it are
                // decoded next.
                if ((deviceError = _device.SendCommand(SensorsCommandReportsCode, ref tmpSensorCommandBuffer)) != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, deviceError);
                }
                // The sensor number is passed on as given; IsCommandProperlyExecuted reads slot
                // sensor - 1 whenever it is not 0.
                bool tmpIsCommandProperlyExecuted = IsCommandProperlyExecuted(tmpSensorCommandBuffer, sensor, tmpSensorCommandReports);
                return tmpIsCommandProperlyExecuted;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Ends the offset detection by sending the settings frame without the start flag, through
        /// ResetSensorCommand.
        /// </summary>
        public void DetectAccelerometerOffset_Reset()
        {
            if (_device.IsActionAllowed(DeviceAction.EnableDisableAccelerometerOffsetDetection))
            {
                DeviceError deviceError;
                if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Same pattern as DetectAccelerometerOffset_Start, but the flag is bit 0x20 of byte 0, and
        /// an out-of-range sensor throws WrongSensorNumber.
        /// </summary>
        public void CheckElectrodeImpedance_Start(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

				// Set before the address bits. EncodeAllSensorAddressBits keeps the top three bits
				// of byte 0 and EncodeOneSensorAddressBits only ORs, so the flag survives either
				// way.
				tmpSensorCommandBuffer[0] = (byte)(tmpSensorCommandBuffer[0] | 0x20);	// Start Check Electrode Impedance

				int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                    {
                        EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                    }
                    else
                    {
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, sensor);
                    }
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.WrongSensorNumber);

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Single poll like DetectAccelerometerOffset_Check, but it returns the per-sensor reports:
        /// Passed or Failed for enabled sensors that are checked, and NotExecuted for the rest. The
        /// summary bool is not used.
        /// </summary>
        public SensorCheckReport[] CheckElectrodeImpedance_Check(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {
                SensorCheckReport[] tmpSensorCommandReports = new SensorCheckReport[16];
                byte[] tmpSensorCommandBuffer = new byte[38];

                for (int i = 0; i < 16; i++)
                    tmpSensorCommandReports[i] = SensorCheckReport.NotExecuted;

				DeviceError deviceError;
                if ((deviceError = _device.SendCommand(SensorsCommandReportsCode, ref tmpSensorCommandBuffer)) != DeviceError.Success)
                {
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, deviceError);
                }
                IsCommandProperlyExecuted(tmpSensorCommandBuffer, sensor, tmpSensorCommandReports);
                return tmpSensorCommandReports;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sends the frame without bit 0x20 of byte 0 through ResetSensorCommand.
        /// </summary>
        public void CheckElectrodeImpedance_Reset()
        {
            if (_device.IsActionAllowed(DeviceAction.CheckSensorElectrodeImpedance))
            {
                DeviceError deviceError;
                if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCheckElectrodeImpedance, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Polls the status report exactly 30 times, 100 ms apart, so it always takes about 3 s.
        /// The loop does not stop early when all sensors pass. Each round overwrites the report of
        /// every checked sensor, so the array ends up holding the last poll. Returns the first
        /// transport error, and otherwise Success whatever the reports say.
        /// </summary>
        DeviceError CheckSensorsCommandReports(int sensor, SensorCheckReport[] sensorCommandReports)
        {
            // The same array is passed to every poll, so from the second round on it goes out
            // holding the previous reply.
            byte[] tmpSensorCommandBuffer = new byte[38]; 
            int trialsCounter = 0;
            bool continueLooping = true;

            for (int i = 0; i < 16; i++)
                sensorCommandReports[i] = SensorCheckReport.NotExecuted;

            do
            {
				DeviceError deviceError;
                if ((deviceError = _device.SendCommand(SensorsCommandReportsCode, ref tmpSensorCommandBuffer)) != DeviceError.Success)
                    return deviceError;
                // The pass or fail summary is not used; only sensorCommandReports is updated.
                IsCommandProperlyExecuted(tmpSensorCommandBuffer, sensor, sensorCommandReports);

                Thread.Sleep(100);
                trialsCounter++;
                if (trialsCounter >= 30)
                    continueLooping = false;
            }
            while (continueLooping);
            return DeviceError.Success;
        }

        /// <summary>
        /// Decodes one pass bit per sensor from a status reply: byte 30 bits 0 to 7 are sensors 1
        /// to 8 and byte 31 bits 0 to 7 are sensors 9 to 16. Example: sensor 0 with sensors 1 and 2
        /// enabled and byte 30 = 0x01 gives sensor 1 Passed, sensor 2 Failed, and false. A sensor
        /// number other than 0 must lie in 1 to 16, because it indexes slot sensor - 1.
        /// </summary>
        bool IsCommandProperlyExecuted(byte[] sensorCommandBuffer, int sensor, SensorCheckReport[] sensorCommandReports)
        {
            bool[] tmpEnabledSensors = new bool[16];

            for (int i = 0; i < 16; i++)
                tmpEnabledSensors[i] = false;

            // Sensor 0 checks every enabled sensor, while a specific number checks only that one,
            // and only if it is enabled.
            if (sensor == 0)
            {
                for (int i = 0; i < 16; i++)
                    tmpEnabledSensors[i] = _enabledSensors[i];
            }
            else
            {
                tmpEnabledSensors[sensor - 1] = _enabledSensors[sensor - 1];
            }

            byte bitMask = 0x01;
            bool isMyCommandProperlyExecuted = true;
            int iSensor = 0;
            // iSensor is not reset between the two loops, so the second loop continues at slot 8
            // for byte 31.
            for (int i = 0; i < 8; i++)
            {
                if (tmpEnabledSensors[iSensor])
                {
                    if ((sensorCommandBuffer[30] & bitMask) == 0)
                    {
                        isMyCommandProperlyExecuted = false;
                        sensorCommandReports[iSensor] = SensorCheckReport.Failed;
                    }
                    else
                        sensorCommandReports[iSensor] = SensorCheckReport.Passed;
                }
                bitMask <<= 1;
                iSensor++;
            }

            // Mask restarts at bit 0 for the second status byte.
            bitMask = 0x01;
            for (int i = 0; i < 8; i++)
            {
                if (tmpEnabledSensors[iSensor])
                {
                    if ((sensorCommandBuffer[31] & bitMask) == 0)
                    {
                        isMyCommandProperlyExecuted = false;
                        sensorCommandReports[iSensor] = SensorCheckReport.Failed;
                    }
                    else
                        sensorCommandReports[iSensor] = SensorCheckReport.Passed;
                }
                bitMask <<= 1;
                iSensor++;
            }

            return isMyCommandProperlyExecuted;
        }

        /// <summary>
        /// Sends the settings frame with bit 0x80 of byte 0 for one sensor, or with 0 for all. An
        /// out-of-range number returns without sending or throwing. The bit stays in effect until a
        /// frame without it is sent, for example by TurnAllLedsOff.
        /// </summary>
        public void TurnLedOn(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

				tmpSensorCommandBuffer[0] = (byte)(tmpSensorCommandBuffer[0] | 0x80);	// Enable LEDs

				int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                    {
                        EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                    }
                    else
                    {
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, sensor);
                    }
                }
                else
                    return;

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnSensorLedOn, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnSensorLedOn, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Foot switch variant: the range check uses InstalledFootSwSensors, and foot switch k is
        /// addressed as 16 + k. Example: foot switch 1 gives address 17 (0x11), and with the LED
        /// bit byte 0 becomes 0x91. Sensor 0 uses address 0x1F. An out-of-range number throws
        /// WrongFootSwSensorNumber.
        /// </summary>
        public void TurnFootSwLedOn(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

				tmpSensorCommandBuffer[0] = (byte)(tmpSensorCommandBuffer[0] | 0x80);   // Enable LEDs

				int tmpInstalledSensors = _device.InstalledFootSwSensors;	// Number of installed footsw sensors
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                    {
                        // turn on all the foot sw LEDs
                        EncodeAllFootSwSensorAddressBits(tmpSensorCommandBuffer);
                    }
                    else
                    {
                        // The offset of 16 moves the foot switch past the 16 sensor addresses in
                        // the five address bits.
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, 16 + sensor);
                    }
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnFootSwSensorLedOn, DeviceError.WrongFootSwSensorNumber);

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnFootSwSensorLedOn, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnFootSwSensorLedOn, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// No dedicated off command: ResetSensorCommand resends the settings without bit 0x80 of
        /// byte 0.
        /// </summary>
        public void TurnAllLedsOff()
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus))
            {
                DeviceError deviceError;
                if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnAllSensorLedsOff, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnAllSensorLedsOff, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sends the settings frame with bit 0x40 of byte 0, addressed to all sensors, and waits
        /// for the status bit through ExecuteStartMemoryRecordingCmd. It makes up to 5 attempts
        /// with 200 ms between them. The worst case is about 5 × 3 s of polling plus 0.8 s of
        /// pauses. The device state becomes RemoteRecording only after success.
        /// </summary>
        public void StartMemoryRecording()
        {
            if (_device.IsActionAllowed(DeviceAction.StartSensorMemoryRecording))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

				tmpSensorCommandBuffer[0] = (byte)(tmpSensorCommandBuffer[0] | 0x40);	// Start Memory Recording

				// Cleared so the recording frame and the following reset frame do not carry the
				// read-from-memory bit.
				_readDataFromMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);
                // Last on purpose is not needed: the all-sensors mask 0xE0 keeps the 0x40 flag set
                // above.
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);

                // The same array is resent on each attempt. The read-back comparison clears some
                // bits of it in place on every send, including the acquisition type bits of byte
                // 19.
                int numTrial = 0;
                DeviceError deviceError;
                do
                {
                    // Each attempt already includes its own polling and reset, so a failed attempt
                    // starts again from sending the frame.
                    deviceError = ExecuteStartMemoryRecordingCmd(tmpSensorCommandBuffer);
                    numTrial++;
                    if ((numTrial < 5) && (deviceError != DeviceError.Success))
                        Thread.Sleep(200);
                }
                while ((numTrial < 5) && (deviceError != DeviceError.Success));
                // Only the last attempt's error is reported; earlier ones are discarded.
                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, deviceError);
                // after the "Start Memory Recording" state -> "Main Menu State"
                _device.State = DeviceState.RemoteRecording;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sends the frame, then polls the status report until byte 29 bit 0 is set, up to 30 times
        /// 100 ms apart. A send or poll error returns at once, without sending a reset. On timeout
        /// the reset is sent, its result is ignored, and TimeoutExecutingSensorCommand is returned.
        /// On success the reset result becomes the return value.
        /// </summary>
        public DeviceError ExecuteStartMemoryRecordingCmd(byte[] sensorCommandBuffer)
        {
            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            byte[] tmpSensorCommandBuffer = new byte[38];
            bool stopTrials = false;
            int trialsCounter = 0;
            bool continueLooping = true;

            do
            {
                if ((deviceError = _device.SendCommand(SensorsCommandReportsCode, ref tmpSensorCommandBuffer)) != DeviceError.Success)
                    return deviceError;
                // When no sensor is enabled this is true at once, so the loop ends after one poll.
                bool isMyCommandProperlyExecuted = IsMemoryCommandProperlyExecuted(tmpSensorCommandBuffer,DeviceAction.StartSensorMemoryRecording);
                if (isMyCommandProperlyExecuted)
                    continueLooping = false;
                else
                {
                    // The pause is taken only after a negative poll, so a first positive poll
                    // returns without any delay.
                    Thread.Sleep(100);
                    trialsCounter++;
                    if (trialsCounter >= 30)
                    {
                        stopTrials = true;
                        continueLooping = false;
                    }
                }
            }
            while (continueLooping);
            if (stopTrials)
            {
                ResetSensorCommand();
                return DeviceError.TimeoutExecutingSensorCommand;
            }
            else
                if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

        /// <summary>
        /// Sends the settings frame with bit 0x20 of byte 3, addressed to all sensors, with the
        /// same 5 attempts and 200 ms pauses as StartMemoryRecording. The device state becomes Idle
        /// only after success.
        /// </summary>
        public void StopMemoryRecording()
        {
            if (_device.IsActionAllowed(DeviceAction.StopSensorMemoryRecording))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

				// Set before EncodeEnabledSensorBits, which touches only bit 0 of byte 3, so the
				// flag survives.
				tmpSensorCommandBuffer[3] = (byte)(tmpSensorCommandBuffer[3] | 0x20);	// Stop Memory Recording

				_readDataFromMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);

                int numTrial = 0;
                DeviceError deviceError;
                do
                {
                    deviceError = ExecuteStopMemoryRecordingCmd(tmpSensorCommandBuffer);
                    numTrial++;
                    if ((numTrial < 5) && (deviceError != DeviceError.Success))
                        Thread.Sleep(200);
                }
                while ((numTrial < 5) && (deviceError != DeviceError.Success));
                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, deviceError);
                //After the "Stop Memory Recording" state -> "Display Memory Idle State"
                _device.State = DeviceState.Idle;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Same send, poll and reset sequence as ExecuteStartMemoryRecordingCmd, but it waits for
        /// byte 29 bit 1.
        /// </summary>
        public DeviceError ExecuteStopMemoryRecordingCmd(byte[] sensorCommandBuffer)
        {
            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            byte[] tmpSensorCommandBuffer = new byte[38];
            bool stopTrials = false;
            int trialsCounter = 0;
            bool continueLooping = true;

            do
            {
                if ((deviceError = _device.SendCommand(SensorsCommandReportsCode, ref tmpSensorCommandBuffer)) != DeviceError.Success)
                    return deviceError;
                bool isMyCommandProperlyExecuted = IsMemoryCommandProperlyExecuted(tmpSensorCommandBuffer, DeviceAction.StopSensorMemoryRecording);
                if (isMyCommandProperlyExecuted)
                    continueLooping = false;
                else
                {
                    Thread.Sleep(100);
                    trialsCounter++;
                    if (trialsCounter >= 30)
                    {
                        stopTrials = true;
                        continueLooping = false;
                    }
                }
            }
            while (continueLooping);
            if (stopTrials)
            {
                ResetSensorCommand();
                return DeviceError.TimeoutExecutingSensorCommand;
            }
            else
                if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

        /// <summary>
        /// Decides whether a memory command has taken effect from status byte 29. Start needs bit
        /// 0x01, Stop needs bit 0x02, EnableSensorMemory needs bit 0x04 set, and
        /// DisableSensorMemory needs it clear. With no sensor enabled it returns true for any
        /// action without reading the buffer. Any other action returns false.
        /// </summary>
        bool IsMemoryCommandProperlyExecuted(byte[] sensorCommandBuffer, DeviceAction action)
        {
            // Despite its name, this counts enabled sensors, not installed ones.
            int installedSensors = 0;
            for (int i = 0; i < 16; i++)
                if (_enabledSensors[i])
                    installedSensors++;

            if (installedSensors == 0)
                return true;

            if (action == DeviceAction.StartSensorMemoryRecording)
            {
                // Start Memory Recording (Byte: 29/Bit: 0)
                if ((sensorCommandBuffer[29] & 0x01) != 0)
                    return true;
            }
            if (action == DeviceAction.StopSensorMemoryRecording)
            {
                // Stop Memory Recording (Byte: 29/Bit: 1)
                if ((sensorCommandBuffer[29] & 0x02) != 0)
                    return true;
            }
            if (action == DeviceAction.EnableSensorMemory)
            {
                // Sensor Memory mode entered (Byte: 29/Bit: 2 set)
                if ((sensorCommandBuffer[29] & 0x04) != 0)
                {
                    return true;
                }
            }
            if (action == DeviceAction.DisableSensorMemory)
            {
                // Sensor Memory mode exited (Byte: 29/Bit: 2 cleared)
                if ((sensorCommandBuffer[29] & 0x04) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the settings frame with bit 0x40 of byte 3, for one sensor or with 0 for all, and
        /// runs ExecuteClearMemoryCmd up to 5 times with 200 ms pauses. Both memory flags are
        /// cleared first, so the frame carries neither the read nor the enable bit. An out-of-range
        /// number returns without sending or throwing.
        /// </summary>
        public void ClearMemory(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.ClearSensorMemory))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];
				
				tmpSensorCommandBuffer[3] = (byte)(tmpSensorCommandBuffer[3] | 0x40);	// Clear memory

				// These cleared flags also stay cleared after the call, so later frames no longer
				// carry the memory read or enable bits.
				_readDataFromMemory = false;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                        EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                    else
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, sensor);
                }
                else
                    return;

                int numTrial = 0;
                DeviceError deviceError;
                do
                {
                    deviceError = ExecuteClearMemoryCmd(tmpSensorCommandBuffer, sensor);
                    numTrial++;
                    if ((numTrial < 5) && (deviceError != DeviceError.Success))
                        Thread.Sleep(200);
                }
                while ((numTrial < 5) && (deviceError != DeviceError.Success));

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToClearSensorMemory, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToClearSensorMemory, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sends the frame, waits through the fixed 30 polls of CheckSensorsCommandReports (about 3
        /// s), then sends the reset. The per-sensor reports are collected but not returned, so only
        /// transport errors and the reset result decide the outcome. A
        /// TimeoutExecutingSensorCommand from the poll is not treated as failure: the reset still
        /// runs and decides the result.
        /// </summary>
        DeviceError ExecuteClearMemoryCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            SensorCheckReport[] sensorCommandReports = new SensorCheckReport[16];

            if ((deviceError = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (deviceError != DeviceError.TimeoutExecutingSensorCommand)
                    return deviceError;
            }
            if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

        /// <summary>
        /// Same flow as ClearMemory, but the flag is bit 0x01 of byte 14, and each attempt also
        /// takes at least the 3 s of fixed polling.
        /// </summary>
        public void FormatMemory(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.FormatSensorMemory))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

				tmpSensorCommandBuffer[14] = (byte)(tmpSensorCommandBuffer[14] | 0x01);	// Erase SD card 
				_readDataFromMemory = false;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                        EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                    else
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, sensor);
                }
                else
                    return;

                int numTrial = 0;
                DeviceError deviceError;
                do
                {
                    deviceError = ExecuteFormatMemoryCmd(tmpSensorCommandBuffer, sensor);
                    numTrial++;
                    if ((numTrial < 5) && (deviceError != DeviceError.Success))
                        Thread.Sleep(200);
                }
                while ((numTrial < 5) && (deviceError != DeviceError.Success));

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Identical in sequence to ExecuteClearMemoryCmd; only the frame contents differ.
        /// </summary>
        DeviceError ExecuteFormatMemoryCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            SensorCheckReport[] sensorCommandReports = new SensorCheckReport[16];

            if ((deviceError = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (deviceError != DeviceError.TimeoutExecutingSensorCommand)
                    return deviceError;
            }
            if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

        /// <summary>
        /// Two frames, 200 ms apart. The first carries the settings with the read flag clear and
        /// the memory address restored to the constructor values. The second is identical except
        /// for the read bit 0x80 of byte 3. _readDataFromMemory is left true, so every later frame
        /// carries the read bit until StopMemoryReading or another method clears it. If the first
        /// send fails, the flag is still false when the exception leaves.
        /// </summary>
        public void StartMemoryReading()
        {
            if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

                // Same starting address as the constructor sets, so reading starts from that point
                // whatever a selective read left behind.
                _memorySelectedPage = 16;
                _memorySelectedSector = 0;
                _memorySelectedSegment = 0;
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);

                _readDataFromMemory = false;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

				// S I N C R O N I Z A T I O N    p h a s e
				DeviceError deviceError;
                // If this first send fails, nothing has been switched to reading yet.
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, deviceError);
                // Fixed pause between the two frames; nothing is polled in between.
                Thread.Sleep(200);

				// P h a s e    2
				tmpSensorCommandBuffer = new byte[38];
                // Built on a new zeroed array instead of the first one, whose bytes the read-back
                // comparison partly cleared.
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                // Set before encoding so EncodeReadMemoryBit adds bit 0x80 of byte 3 to this
                // second frame.
                _readDataFromMemory = true;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Like StartMemoryReading, but gated by the SelectiveMemoryReading functionality and
        /// starting at the page, sector and segment stored for the given trial. The trial number
        /// indexes the first dimension of _memoryTrialAddrPagSecSeg directly, so it must lie within
        /// that array. The loaded address stays in the fields for later frames until
        /// StartMemoryReading restores the defaults.
        /// </summary>
        public void StartSelectiveMemoryReading(int trial)
        {
            if (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading) == false)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, DeviceError.FunctionNotAvailable);

            if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

                // Columns 0, 1 and 2 of the trial row are page, sector and segment, in that order,
                // matching bytes 8, 9 and 10 of the frame.
                _memorySelectedPage = _device._capture._memoryTrialAddrPagSecSeg[trial, 0] ;
                _memorySelectedSector = _device._capture._memoryTrialAddrPagSecSeg[trial, 1];
                _memorySelectedSegment = _device._capture._memoryTrialAddrPagSecSeg[trial, 2];
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);

                _readDataFromMemory = false;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                // S I N C R O N I Z A T I O N    p h a s e
                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, deviceError);
                // Same fixed 200 ms gap between the two frames as in StartMemoryReading.
                Thread.Sleep(200);

                // P h a s e    2
                tmpSensorCommandBuffer = new byte[38];
                // Second frame on a new array, with the read bit set through _readDataFromMemory
                // below.
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                _readDataFromMemory = true;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Clears the read and enable flags and sends one settings frame to all sensors, so the
        /// frame no longer has bit 0x80 or 0x10 of byte 3. The memory address fields keep their
        /// values.
        /// </summary>
        public void StopMemoryReading()
        {
            if (_device.IsActionAllowed(DeviceAction.StopReadingSensorMemory))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);

                _readDataFromMemory = false;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sends a frame with bit 0x10 of byte 3, addressed to sensor 1 only, and runs
        /// ExecuteEnableSensorMemoryModeCmd up to 5 times with 200 ms pauses. If every attempt
        /// fails, the flag is cleared and a reset frame without it is sent before throwing, so the
        /// stored state does not keep memory mode on.
        /// </summary>
        public void EnableSensorMemoryMode()
        {
            if (_device.IsActionAllowed(DeviceAction.EnableSensorMemory))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

                // Sensor 1 only, unlike most commands, which address all sensors.
                EncodeOneSensorAddressBits(tmpSensorCommandBuffer, 1);

                // Set before encoding so EncodeEnableMemoryBit puts the bit into this frame and
                // into every frame built afterwards.
                _enableMemory = true;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                int numTrial = 0;
                DeviceError deviceError;
                do
                {
                    deviceError = ExecuteEnableSensorMemoryModeCmd(tmpSensorCommandBuffer);
                    numTrial++;
                    if ((numTrial < 5) && (deviceError != DeviceError.Success))
                        Thread.Sleep(200);
                }
                while ((numTrial < 5) && (deviceError != DeviceError.Success));
                if (deviceError != DeviceError.Success)
                {
                    _enableMemory = false;
                    // Its result is ignored; the exception reports the error from the last
                    // attempt.
                    ResetSensorCommand();
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorMemoryMode, deviceError);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorMemoryMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sends the frame and polls until byte 29 bit 0x04 is set or 30 polls have run. Unlike the
        /// recording commands, it sleeps 100 ms after every poll, including a successful one. On
        /// timeout it sends the reset, ignores its result and returns
        /// TimeoutExecutingSensorCommand.
        /// </summary>
        DeviceError ExecuteEnableSensorMemoryModeCmd(byte[] sensorCommandBuffer)
        {
            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            byte[] tmpSensorCommandBuffer = new byte[38];
            bool stopTrials = false;
            int trialsCounter = 0;
            bool continueLooping = true;

            do
            {
                if ((deviceError = _device.SendCommand(SensorsCommandReportsCode, ref tmpSensorCommandBuffer)) != DeviceError.Success)
                    return deviceError;
                bool isMyCommandProperlyExecuted = IsMemoryCommandProperlyExecuted(tmpSensorCommandBuffer, DeviceAction.EnableSensorMemory);
                Thread.Sleep(100);
                trialsCounter++;
                if (trialsCounter >= 30)
                    stopTrials = true;
                if ((isMyCommandProperlyExecuted) || (stopTrials))
                    continueLooping = false;
            }
            while (continueLooping);
            if (stopTrials)
            {
                ResetSensorCommand();
                return DeviceError.TimeoutExecutingSensorCommand;
            }
            else
                if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

        /// <summary>
        /// Clears the enable flag and sends a frame to sensor 1 without bit 0x10 of byte 3, then
        /// waits for the status bit to clear, with up to 5 attempts. On failure the stored flag is
        /// already false.
        /// </summary>
        public void DisableSensorMemoryMode()
        {
            if (_device.IsActionAllowed(DeviceAction.DisableSensorMemory))
            {
                byte[] tmpSensorCommandBuffer = new byte[38];

                EncodeOneSensorAddressBits(tmpSensorCommandBuffer, 1);

                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                int numTrial = 0;
                DeviceError deviceError;
                do
                {
                    deviceError = ExecuteDisableSensorMemoryModeCmd(tmpSensorCommandBuffer);
                    numTrial++;
                    if ((numTrial < 5) && (deviceError != DeviceError.Success))
                        Thread.Sleep(200);
                }
                while ((numTrial < 5) && (deviceError != DeviceError.Success));
                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorMemoryMode, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorMemoryMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Same polling as ExecuteEnableSensorMemoryModeCmd, but success means byte 29 bit 0x04 is
        /// clear.
        /// </summary>
        DeviceError ExecuteDisableSensorMemoryModeCmd(byte[] sensorCommandBuffer)
        {
            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            byte[] tmpSensorCommandBuffer = new byte[38];
            bool stopTrials = false;
            int trialsCounter = 0;
            bool continueLooping = true;

            do
            {
                if ((deviceError = _device.SendCommand(SensorsCommandReportsCode, ref tmpSensorCommandBuffer)) != DeviceError.Success)
                    return deviceError;
                bool isMyCommandProperlyExecuted = IsMemoryCommandProperlyExecuted(tmpSensorCommandBuffer, DeviceAction.DisableSensorMemory);
                Thread.Sleep(100);
                trialsCounter++;
                if (trialsCounter >= 30)
                    stopTrials = true;
                if ((isMyCommandProperlyExecuted) || (stopTrials))
                    continueLooping = false;
            }
            while (continueLooping);
            if (stopTrials)
            {
                ResetSensorCommand();
                return DeviceError.TimeoutExecutingSensorCommand;
            }
            else
                if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

        /// <summary>
        /// Allowed only for the six acquisition types that SetIMU_AcqType handles; any other value
        /// throws ImuCalibrationNotAvailable before anything is sent. Sends bit 0x40 of byte 14 to
        /// one sensor or all, and runs ExecuteCalibrateImuCmd up to 5 times with 200 ms pauses. An
        /// out-of-range sensor throws WrongSensorNumber.
        /// </summary>
        public void CalibrateImuOffset(int sensor)
        {
            if (_device.IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                if ((_imuAcqType != ImuAcqPType.Fused9xData_142Hz) &&
                    (_imuAcqType != ImuAcqPType.Fused6xData_284Hz) &&
                    (_imuAcqType != ImuAcqPType.Fused9xData_71Hz) &&
                    (_imuAcqType != ImuAcqPType.RawAccGyroMagData_284Hz) &&
                    (_imuAcqType != ImuAcqPType.Fused6xData_142Hz) &&
                    (_imuAcqType != ImuAcqPType.Mixed6xData_142Hz))
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.ImuCalibrationNotAvailable);

                byte[] tmpSensorCommandBuffer = new byte[38];

                tmpSensorCommandBuffer[14] = (byte)(tmpSensorCommandBuffer[14] | 0x40);	// IMU Calibration

                // Both memory flags are cleared, and stay cleared, so the calibration frame
                // carries no memory bits.
                _readDataFromMemory = false;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                        EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                    else
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, sensor);
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.WrongSensorNumber);

                int numTrial = 0;
                DeviceError deviceError;
                do
                {
                    deviceError = ExecuteCalibrateImuCmd(tmpSensorCommandBuffer, sensor);
                    numTrial++;
                    if ((numTrial < 5) && (deviceError != DeviceError.Success))
                        Thread.Sleep(200);
                }
                while ((numTrial < 5) && (deviceError != DeviceError.Success));

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Same send, fixed 30-poll wait and reset sequence as ExecuteClearMemoryCmd; the
        /// per-sensor reports are collected but not returned.
        /// </summary>
        DeviceError ExecuteCalibrateImuCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            SensorCheckReport[] sensorCommandReports = new SensorCheckReport[16];

            if ((deviceError = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (deviceError != DeviceError.TimeoutExecutingSensorCommand)
                    return deviceError;
            }
            if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

        /// <summary>
        /// Like CalibrateImuOffset, but it also needs the GyroscopeOffsetDetection functionality
        /// and uses bit 0x01 of byte 20. Permission comes from the CalibrateImuOffset action. Byte
        /// 20 lies past the 20 bytes that CompareSensorCommandBufferValues checks, so the echo of
        /// this flag is not verified.
        /// </summary>
        public void CalibrateGyroOffset(int sensor)
        {
            if (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.GyroscopeOffsetDetection) == false)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.FunctionNotAvailable);

            if (_device.IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                if ((_imuAcqType != ImuAcqPType.Fused9xData_142Hz) &&
                    (_imuAcqType != ImuAcqPType.Fused6xData_284Hz) &&
                    (_imuAcqType != ImuAcqPType.Fused9xData_71Hz) &&
                    (_imuAcqType != ImuAcqPType.RawAccGyroMagData_284Hz) &&
                    (_imuAcqType != ImuAcqPType.Fused6xData_142Hz) &&
                    (_imuAcqType != ImuAcqPType.Mixed6xData_142Hz))
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.ImuCalibrationNotAvailable);

                byte[] tmpSensorCommandBuffer = new byte[38];

                tmpSensorCommandBuffer[20] = (byte)(tmpSensorCommandBuffer[20] | 0x01);	// IMU Calibration

                _readDataFromMemory = false;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                        EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                    else
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, sensor);
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.WrongSensorNumber);

                int numTrial = 0;
                DeviceError deviceError;
                do
                {
                    deviceError = ExecuteCalibrateGyroCmd(tmpSensorCommandBuffer, sensor);
                    numTrial++;
                    if ((numTrial < 5) && (deviceError != DeviceError.Success))
                        Thread.Sleep(200);
                }
                while ((numTrial < 5) && (deviceError != DeviceError.Success));

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Same sequence as ExecuteCalibrateImuCmd.
        /// </summary>
        DeviceError ExecuteCalibrateGyroCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            SensorCheckReport[] sensorCommandReports = new SensorCheckReport[16];

            if ((deviceError = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (deviceError != DeviceError.TimeoutExecutingSensorCommand)
                    return deviceError;
            }
            if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

        /// <summary>
        /// Needs the MPLStatusSaving functionality and one of five acquisition types;
        /// RawAccGyroMagData_284Hz is accepted by the calibrations but not here. Sends bit 0x02 of
        /// byte 20, which is also outside the compared range, with the usual 5 attempts.
        /// </summary>
        public void SaveMPStatus(int sensor)
        {
            if (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.MPLStatusSaving) == false)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.FunctionNotAvailable);

            if (_device.IsActionAllowed(DeviceAction.SaveMPStatus))
            {
                if ((_imuAcqType != ImuAcqPType.Fused9xData_142Hz) &&
                    (_imuAcqType != ImuAcqPType.Fused6xData_284Hz) &&
                    (_imuAcqType != ImuAcqPType.Fused9xData_71Hz) &&
                    (_imuAcqType != ImuAcqPType.Fused6xData_142Hz) &&
                    (_imuAcqType != ImuAcqPType.Mixed6xData_142Hz))
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.SaveMPStatusNotAvailable);

                byte[] tmpSensorCommandBuffer = new byte[38];

                tmpSensorCommandBuffer[20] = (byte)(tmpSensorCommandBuffer[20] | 0x02);	// IMU Save MP Status

                _readDataFromMemory = false;
                _enableMemory = false;

                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                int tmpInstalledSensors = _device.InstalledSensors;
                if ((sensor <= tmpInstalledSensors) && (sensor >= 0))
                {
                    if (sensor == 0)
                        EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                    else
                        EncodeOneSensorAddressBits(tmpSensorCommandBuffer, sensor);
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.WrongSensorNumber);

                int numTrial = 0;
                DeviceError deviceError;
                do
                {
                    deviceError = ExecuteSaveMPStatusCmd(tmpSensorCommandBuffer, sensor);
                    numTrial++;
                    if ((numTrial < 5) && (deviceError != DeviceError.Success))
                        Thread.Sleep(200);
                }
                while ((numTrial < 5) && (deviceError != DeviceError.Success));

                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, deviceError);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Same sequence as the calibration helpers; only the flag in byte 20 differs.
        /// </summary>
        DeviceError ExecuteSaveMPStatusCmd(byte[] sensorCommandBuffer, int sensor)
        {
            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            SensorCheckReport[] sensorCommandReports = new SensorCheckReport[16];

            if ((deviceError = CheckSensorsCommandReports(sensor, sensorCommandReports)) != DeviceError.Success)
            {
                ResetSensorCommand();
                if (deviceError != DeviceError.TimeoutExecutingSensorCommand)
                    return deviceError;
            }
            if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

		/// <summary>
		/// Sends the plain settings frame and reads the channel from the low three bits of reply
		/// byte 28, where channel n is coded as 7 - n. For example, 0x05 gives RFChannel_2. When
		/// disposing, nothing is sent and the method ends in the
		/// ActionNotAllowedInTheCurrentDeviceState exception below.
		/// </summary>
		RFChannel GetDeviceRFChannel()
		{
			if (_device.IsActionAllowed(DeviceAction.GetDeviceRFChannel))
			{
				byte[] tmpSensorCommandBuffer = new byte[38];
				EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
				EncodeEnabledSensorBits(tmpSensorCommandBuffer);
				EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
				EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
				EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

				EncodeReadMemoryBit(tmpSensorCommandBuffer);
				EncodeEnableMemoryBit(tmpSensorCommandBuffer);
				EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
				EncodeImuDataTypeBit(tmpSensorCommandBuffer);
				EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

				if (IsDisposing == false)
				{
					// A copy is sent because SendCommand takes the array by ref and the reply is
					// read from it, while the original is kept for the comparison.
					byte[] tmpCommandBuffer = new byte[38];
					for (int i = 0; i < 38; i++)
					{
						tmpCommandBuffer[i] = tmpSensorCommandBuffer[i];
					}

					DeviceError deviceError;
					if ((deviceError = _device.SendCommand(SensorCommandCode, ref tmpCommandBuffer)) != DeviceError.Success)
						throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, deviceError);
					// Only bytes 0 to 19 are compared, so the channel in byte 28 is read without
					// being checked against anything.
					if ((deviceError = CompareSensorCommandBufferValues(tmpSensorCommandBuffer, tmpCommandBuffer)) != DeviceError.Success)
						throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, deviceError);
					// Three bits give the values 0 to 7, each mapped to one channel below.
					int tmpRFChannel = tmpCommandBuffer[28] & 0x07;
					switch (tmpRFChannel)
					{
						case 0x07:
							return RFChannel.RFChannel_0;
						case 0x06:
							return RFChannel.RFChannel_1;
						case 0x05:
							return RFChannel.RFChannel_2;
						case 0x04:
							return RFChannel.RFChannel_3;
						case 0x03:
							return RFChannel.RFChannel_4;
						case 0x02:
							return RFChannel.RFChannel_5;
						case 0x01:
							return RFChannel.RFChannel_6;
						case 0x00:
							return RFChannel.RFChannel_7;
						default:
							throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, DeviceError.WrongDeviceRFChannelFromDevice);
					}
				}
			}
			// Reached both when the action is not allowed and when IsDisposing is true.
			throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
		}

		/// <summary>
		/// Sends the plain settings frame and takes reply byte 27 as the major part of the version,
		/// with minor and patch set to 0. On a transport or read-back error, version stays 0.0.0
		/// and the error is returned. When disposing, nothing is sent and Success is returned with
		/// 0.0.0.
		/// </summary>
		internal DeviceError FirmwareVersion(out IVersion version)
		{
			version = new Version(0, 0, 0);
			
			byte[] tmpSensorCommandBuffer = new byte[38];
			EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
			EncodeEnabledSensorBits(tmpSensorCommandBuffer);
			EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
			EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
			EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

			EncodeReadMemoryBit(tmpSensorCommandBuffer);
			EncodeEnableMemoryBit(tmpSensorCommandBuffer);
			EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
			EncodeImuDataTypeBit(tmpSensorCommandBuffer);
			EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

			if (IsDisposing == false)
			{
				byte[] tmpCommandBuffer = new byte[38];
				for (int i = 0; i < 38; i++)
				{
					tmpCommandBuffer[i] = tmpSensorCommandBuffer[i];
				}

				DeviceError deviceError;
				if ((deviceError = _device.SendCommand(SensorCommandCode, ref tmpCommandBuffer)) != DeviceError.Success)
					return deviceError;
				if ((deviceError = CompareSensorCommandBufferValues(tmpSensorCommandBuffer, tmpCommandBuffer)) != DeviceError.Success)
					return deviceError;

				version = new Version(tmpCommandBuffer[27], 0, 0);
			}
			return DeviceError.Success;
		}

		/// <summary>
		/// Same exchange as FirmwareVersion, but it returns reply byte 26 as the mode code.
		/// modeCode stays 0xFF on error, and also when disposing, where the result is still
		/// Success.
		/// </summary>
		internal DeviceError GetModeCode(out int modeCode)
		{
			modeCode = 0xFF;

			byte[] tmpSensorCommandBuffer = new byte[38];
			EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
			EncodeEnabledSensorBits(tmpSensorCommandBuffer);
			EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
			EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
			EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

			EncodeReadMemoryBit(tmpSensorCommandBuffer);
			EncodeEnableMemoryBit(tmpSensorCommandBuffer);
			EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
			EncodeImuDataTypeBit(tmpSensorCommandBuffer);
			EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

			if (IsDisposing == false)
			{
				byte[] tmpCommandBuffer = new byte[38];
				for (int i = 0; i < 38; i++)
				{
					tmpCommandBuffer[i] = tmpSensorCommandBuffer[i];
				}

				DeviceError deviceError;
				if ((deviceError = _device.SendCommand(SensorCommandCode, ref tmpCommandBuffer)) != DeviceError.Success)
					return deviceError;
				if ((deviceError = CompareSensorCommandBufferValues(tmpSensorCommandBuffer, tmpCommandBuffer)) != DeviceError.Success)
					return deviceError;

				modeCode = tmpCommandBuffer[26];
			}
			return DeviceError.Success;
		}

		/// <summary>
		/// Puts 7 - n into the low three bits of byte 19 for RFChannel_n, for example RFChannel_3
		/// as 0x04, and sets bit 0x80 of byte 14. After that come the settings, addressed to all
		/// sensors. A value outside the eight cases sets no bits, which encodes the same as
		/// RFChannel_7. It makes one attempt with no status polling: send, then reset.
		/// </summary>
		public void ChangeDeviceRFChannel(RFChannel rfChannel)
		{
			if (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting) == false)
				throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel, DeviceError.FunctionNotAvailable);

			if (_device.IsActionAllowed(DeviceAction.ChangeDeviceRFChannel))
			{
				byte[] tmpSensorCommandBuffer = new byte[38];

				switch (rfChannel)
				{
					case RFChannel.RFChannel_0:	// 0x07
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x07);
						break;
					case RFChannel.RFChannel_1:	// 0x06
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x06);
						break;
					case RFChannel.RFChannel_2:	// 0x05
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x05);
						break;
					case RFChannel.RFChannel_3:	// 0x04
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x04);
						break;
					case RFChannel.RFChannel_4:	// 0x03
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x03);
						break;
					case RFChannel.RFChannel_5:	// 0x02
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x02);
						break;
					case RFChannel.RFChannel_6:	// 0x01
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x01);
						break;
					case RFChannel.RFChannel_7:	// 0x00
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x00);
						break;
				}

				// The acquisition type bits are ORed into the high nibble of byte 19 afterwards,
				// so they do not collide with the channel bits in the low three bits.
				tmpSensorCommandBuffer[14] = (byte)(tmpSensorCommandBuffer[14] | (byte)0x80);	//  Set RF Channel Mode

				_readDataFromMemory = false;
				_enableMemory = false;
				EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
				EncodeEnabledSensorBits(tmpSensorCommandBuffer);
				EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
				EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
				EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

				EncodeReadMemoryBit(tmpSensorCommandBuffer);
				EncodeEnableMemoryBit(tmpSensorCommandBuffer);
				EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
				EncodeImuDataTypeBit(tmpSensorCommandBuffer);
				EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

				DeviceError deviceError;
				if ((deviceError = ExecuteChangeDeviceRFChannelCmd(tmpSensorCommandBuffer)) != DeviceError.Success)
					throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel, deviceError);
			}
			else
				throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeDeviceRFChannel, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
		}

		/// <summary>
		/// No polling and no retry: any error from the send or from the reset is returned directly.
		/// </summary>
		DeviceError ExecuteChangeDeviceRFChannelCmd(byte[] sensorCommandBuffer)
		{
			DeviceError deviceError;
			if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
				return deviceError;
			if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
				return deviceError;
			return DeviceError.Success;
		}

		/// <summary>
		/// Same channel coding as ChangeDeviceRFChannel, plus bit 0x08 of byte 19 instead of the
		/// byte 14 flag. It is addressed to all sensors and checked through the fixed 30-poll wait
		/// over every enabled sensor, with up to 5 attempts. Example: RFChannel_2 with the
		/// RawAccGyroMagData_284Hz type gives byte 19 = 0x05 | 0x08 | 0x30 = 0x3D.
		/// </summary>
		public void ChangeSensorsRFChannel(RFChannel rfChannel)
		{
			if (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting) == false)
				throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, DeviceError.FunctionNotAvailable);

			if (_device.IsActionAllowed(DeviceAction.ChangeSensorRFChannel))
			{
				byte[] tmpSensorCommandBuffer = new byte[38];

				switch (rfChannel)
				{
					case RFChannel.RFChannel_0:	// 0x07
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x07);
						break;
					case RFChannel.RFChannel_1:	// 0x06
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x06);
						break;
					case RFChannel.RFChannel_2:	// 0x05
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x05);
						break;
					case RFChannel.RFChannel_3:	// 0x04
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x04);
						break;
					case RFChannel.RFChannel_4:	// 0x03
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x03);
						break;
					case RFChannel.RFChannel_5:	// 0x02
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x02);
						break;
					case RFChannel.RFChannel_6:	// 0x01
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x01);
						break;
					case RFChannel.RFChannel_7:	// 0x00
						tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x00);
						break;
				}

				// The read-back comparison masks only the high nibble of byte 19, so this flag and
				// the channel bits are compared against the echo.
				tmpSensorCommandBuffer[19] = (byte)(tmpSensorCommandBuffer[19] | (byte)0x08);	// Set Sensor RF Channel Mode

				_readDataFromMemory = false;
				_enableMemory = false;

				EncodeEnabledSensorBits(tmpSensorCommandBuffer);
				EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
				EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
				EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

				EncodeReadMemoryBit(tmpSensorCommandBuffer);
				EncodeEnableMemoryBit(tmpSensorCommandBuffer);
				EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
				EncodeImuDataTypeBit(tmpSensorCommandBuffer);
				EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);
				// Applied last; the mask 0xE0 leaves any flag in the top bits of byte 0 intact.
				EncodeAllSensorAddressBits(tmpSensorCommandBuffer);

				int numTrial = 0;
				DeviceError deviceError;
				do
				{
					deviceError = ExecuteChangeSensorsRFChannelCmd(tmpSensorCommandBuffer);
					numTrial++;
					if ((numTrial < 5) && (deviceError != DeviceError.Success))
						Thread.Sleep(200);
				}
				while ((numTrial < 5) && (deviceError != DeviceError.Success));

				if (deviceError != DeviceError.Success)
					throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, deviceError);
			}
			else
				throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
		}

		/// <summary>
		/// Uses sensor 0 for the poll, so every enabled sensor is checked; the resulting reports
		/// are not used beyond this call.
		/// </summary>
		DeviceError ExecuteChangeSensorsRFChannelCmd(byte[] sensorCommandBuffer)
		{
			DeviceError deviceError;
			if ((deviceError = SendSensorCommandBuffer(sensorCommandBuffer)) != DeviceError.Success)
				return deviceError;
			SensorCheckReport[] sensorCommandReports = new SensorCheckReport[16];

			if ((deviceError = CheckSensorsCommandReports(0, sensorCommandReports)) != DeviceError.Success)
			{
				ResetSensorCommand();
				if (deviceError != DeviceError.TimeoutExecutingSensorCommand)
					return deviceError;
			}
			if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
				return deviceError;
			return DeviceError.Success;
		}

		/// <summary>
		/// Copies all 16 flags into the caller's array, which must hold at least 16 entries.
		/// </summary>
		internal void GetEnabledSensors(bool[] enabledSensors)
        {
            for (int i = 0; i < 16; i++)
                enabledSensors[i] = _enabledSensors[i];
        }

        /// <summary>
        /// Copies all 16 stored sensor modes into the caller's array, which must hold at least 16
        /// entries.
        /// </summary>
        internal void GetSensorType(SensorMode[] sensorType)
        {
            for (int i = 0; i < 16; i++)
                sensorType[i] = _sensorType[i];
        }

        /// <summary>
        /// Stores the acquisition type in the shared static field, so it applies to every PSensor
        /// instance, and derives the two IMU flags from it. A value outside the six cases leaves
        /// both flags as they were. It then sends a reset frame carrying the new settings; on
        /// failure it throws, with the fields already changed.
        /// </summary>
        internal void SetIMU_AcqType(ImuAcqPType imuAcqType)
		{
			_imuAcqType = imuAcqType;
			switch (_imuAcqType)
			{
				case ImuAcqPType.RawAccGyroMagData_284Hz:
					_imuRawData = true;
					_imuMagnetometerDisabled = false;
					break;
				case ImuAcqPType.Fused9xData_142Hz:
					_imuRawData = false;
					_imuMagnetometerDisabled = false;
					break;
				case ImuAcqPType.Fused6xData_284Hz:
					_imuRawData = false;
					_imuMagnetometerDisabled = true;
					break;
				case ImuAcqPType.Fused9xData_71Hz:
					_imuRawData = false;
					_imuMagnetometerDisabled = false;
					break;
				case ImuAcqPType.Fused6xData_142Hz:
					_imuRawData = false;
					_imuMagnetometerDisabled = true;
					break;
				case ImuAcqPType.Mixed6xData_142Hz:
					_imuRawData = true;
					_imuMagnetometerDisabled = true;
					break;
			}
			DeviceError deviceError;
			if ((deviceError = ResetSensorCommand()) != DeviceError.Success)
				throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, deviceError);
		}

        #region Utility functions

        /// <summary>
        /// Lock-protected flag, because Dispose may run on another thread, for example from the
        /// finalizer, while commands are in progress.
        /// </summary>
        bool IsDisposing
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
        /// Sends a copy of the frame with SensorCommandCode and compares the reply with the
        /// original. When disposing, it returns Success without sending. The comparison clears
        /// masked bits in both arrays, so the caller's frame comes back altered.
        /// </summary>
        DeviceError SendSensorCommandBuffer(byte[] sensorCommandBuffer)
        {
            if (IsDisposing == false)
			{
                DeviceError deviceError;

                // A separate array is needed because the reply replaces the contents passed by
                // ref, and the original is kept for the comparison.
                byte[] tmpSensorCommandBuffer = new byte[38];
                for (int i = 0; i < 38; i++)
                    tmpSensorCommandBuffer[i] = sensorCommandBuffer[i];

                if ((deviceError = _device.SendCommand(SensorCommandCode, ref tmpSensorCommandBuffer)) != DeviceError.Success)
                    return deviceError;
                if ((deviceError = CompareSensorCommandBufferValues(sensorCommandBuffer, tmpSensorCommandBuffer)) != DeviceError.Success)
                    return deviceError;

                return DeviceError.Success;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Builds a frame with only the stored settings, addressed to all sensors and without any
        /// operation flag such as LED, impedance, recording, clear, format, calibration or RF
        /// channel, and sends it. Flags from stored state, like the memory read or enable bits, are
        /// still included. When disposing, it returns Success without sending.
        /// </summary>
        DeviceError ResetSensorCommand()
        {
            if (IsDisposing == false)
			{
                byte[] tmpSensorCommandBuffer = new byte[38];
                EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
                EncodeEnabledSensorBits(tmpSensorCommandBuffer);
                EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
                EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
                EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

                EncodeReadMemoryBit(tmpSensorCommandBuffer);
                EncodeEnableMemoryBit(tmpSensorCommandBuffer);
                EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
                EncodeImuDataTypeBit(tmpSensorCommandBuffer);
                EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

                DeviceError deviceError;
                if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                    return deviceError;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Clears, in both arrays, the bits the reply may legitimately differ in, then requires
        /// bytes 0 to 19 to match; bytes 20 to 37 are never compared. The masked bits are 0x02 and
        /// 0x08 of byte 3, all of bytes 11 to 13, the high nibble of byte 19, and 0x02, 0x04 and
        /// 0x08 of byte 14. Example: sent byte 19 = 0x3D and echoed 0x0D both become 0x0D and
        /// match. Both arrays are modified in place.
        /// </summary>
        static DeviceError CompareSensorCommandBufferValues(byte[] sensorCommandBuffer1, byte[] sensorCommandBuffer2)
        {
            sensorCommandBuffer1[3] = (byte)(sensorCommandBuffer1[3] & (~0x02));
            sensorCommandBuffer2[3] = (byte)(sensorCommandBuffer2[3] & (~0x02));
            sensorCommandBuffer1[3] = (byte)(sensorCommandBuffer1[3] & (~0x08));
            sensorCommandBuffer2[3] = (byte)(sensorCommandBuffer2[3] & (~0x08));

            sensorCommandBuffer1[11] = 0;
            sensorCommandBuffer1[12] = 0;
            sensorCommandBuffer1[13] = 0;
            sensorCommandBuffer2[11] = 0;
            sensorCommandBuffer2[12] = 0;
            sensorCommandBuffer2[13] = 0;
            sensorCommandBuffer1[19] = (byte)(sensorCommandBuffer1[19] & (~0xF0));
            sensorCommandBuffer2[19] = (byte)(sensorCommandBuffer2[19] & (~0xF0));
            sensorCommandBuffer1[14] = (byte)(sensorCommandBuffer1[14] & (~0x02));
            sensorCommandBuffer2[14] = (byte)(sensorCommandBuffer2[14] & (~0x02));
            sensorCommandBuffer1[14] = (byte)(sensorCommandBuffer1[14] & (~0x04));
            sensorCommandBuffer2[14] = (byte)(sensorCommandBuffer2[14] & (~0x04));
            sensorCommandBuffer1[14] = (byte)(sensorCommandBuffer1[14] & (~0x08));
            sensorCommandBuffer2[14] = (byte)(sensorCommandBuffer2[14] & (~0x08));

            // Stops at the first differing byte; the error does not say which byte or sensor
            // differed.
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
        /// Only ever sets the bit; callers start from zeroed frames, so a false flag leaves it
        /// clear.
        /// </summary>
        void EncodeReadMemoryBit(byte[] sensorCommandBuffer)
        {
            if (_readDataFromMemory)
            {
                // Set read from memory enable bit (Byte: 3/Bit: 7)
				sensorCommandBuffer[3] = (byte)(sensorCommandBuffer[3] | 0x80);
			}
		}

        /// <summary>
        /// Same OR-only rule as EncodeReadMemoryBit, on bit 0x10 of byte 3.
        /// </summary>
        void EncodeEnableMemoryBit(byte[] sensorCommandBuffer)
        {
            if (_enableMemory)
            {
                // Enable Sensor Memory mode (Byte: 3/Bit: 4)
                sensorCommandBuffer[3] = (byte)(sensorCommandBuffer[3] | 0x10);
            }
        }

        /// <summary>
        /// Raw byte copies with no range checks; these three bytes are part of the compared range,
        /// so the device must echo them unchanged.
        /// </summary>
        void EncodeMemorySelectedAddressBits(byte[] sensorCommandBuffer)
        {
            sensorCommandBuffer[8] = _memorySelectedPage;
            sensorCommandBuffer[9] = _memorySelectedSector;
            sensorCommandBuffer[10] = _memorySelectedSegment;
        }

        /// <summary>
        /// Static because it reads only the static _imuAcqType. It puts a code from 0x3 to 0x8 into
        /// the high nibble of byte 19 by OR, which relies on that nibble being zero beforehand. A
        /// type outside the six cases adds nothing.
        /// </summary>
        static void EncodeImuAcqTypeBits(byte[] sensorCommandBuffer)
        {
            switch (_imuAcqType)
            {
                case ImuAcqPType.RawAccGyroMagData_284Hz:
                    // Byte: 19/Bit: 4:7
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | 0x30);
                    break;
                case ImuAcqPType.Fused9xData_142Hz:
                    // Byte: 19/Bit: 4:7
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | 0x40);
                    break;
                case ImuAcqPType.Fused6xData_284Hz:
                    // Byte: 19/Bit: 4:7
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | 0x50);
                    break;
                case ImuAcqPType.Fused9xData_71Hz:
                    // Byte: 19/Bit: 4:7
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | 0x60);
                    break;
                case ImuAcqPType.Fused6xData_142Hz:
                    // Byte: 19/Bit: 4:7
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | 0x70);
                    break;
                case ImuAcqPType.Mixed6xData_142Hz:
                    // Byte: 19/Bit: 4:7
                    sensorCommandBuffer[19] = (byte)(sensorCommandBuffer[19] | 0x80);
                    break;
            }
        }

        /// <summary>
        /// Sets bit 0x10 of byte 14 only when raw data is selected, that is for
        /// RawAccGyroMagData_284Hz and Mixed6xData_142Hz.
        /// </summary>
        void EncodeImuDataTypeBit(byte[] sensorCommandBuffer)
        {
            if (_imuRawData)
            {
                // IMU data type raw (Byte: 14/Bit: 4)
                sensorCommandBuffer[14] = (byte)(sensorCommandBuffer[14] | 0x10);
            }
        }

        /// <summary>
        /// Sets bit 0x20 of byte 14 for the types that SetIMU_AcqType marks as magnetometer
        /// disabled: Fused6xData_284Hz, Fused6xData_142Hz and Mixed6xData_142Hz.
        /// </summary>
        void EncodeImuMagnetometerDisabledBit(byte[] sensorCommandBuffer)
        {
            if (_imuMagnetometerDisabled)
            {
                // Disable IMU magnetometer (Byte: 14/Bit: 5)
                sensorCommandBuffer[14] = (byte)(sensorCommandBuffer[14] | 0x20);
            }
        }

        /// <summary>
        /// Writes one bit per sensor: slots 0 to 7 go to byte 1 and slots 8 to 15 to byte 2, lowest
        /// slot in bit 0. Example: sensors 1, 3 and 10 enabled give byte 1 = 0x05 and byte 2 =
        /// 0x02. Bytes 1 and 2 are overwritten, but byte 3 only has bit 0 cleared and set, so flags
        /// already placed in byte 3 survive.
        /// </summary>
        void EncodeEnabledSensorBits(byte[] sensorCommandBuffer)
        {
            const byte bitMask = 0x01;
            byte selectionMask = bitMask;

            // Byte 1
            sensorCommandBuffer[1] = 0x00;
            for (int i = 0; i < 8; i++)
            {
                if (_enabledSensors[i])
                    sensorCommandBuffer[1] = (byte)(sensorCommandBuffer[1] | selectionMask);
                selectionMask <<= 1;
            }
            // Byte 2
            selectionMask = bitMask;
            sensorCommandBuffer[2] = 0x00;
            for (int i = 8; i < 16; i++)
            {
                if (_enabledSensors[i])
                    sensorCommandBuffer[2] = (byte)(sensorCommandBuffer[2] | selectionMask);
                selectionMask <<= 1;
            }
            // Byte 3
            selectionMask = bitMask;
            // Clears only the foot switch bit; the other bits of byte 3 belong to memory and
            // command flags.
            sensorCommandBuffer[3] = (byte)(sensorCommandBuffer[3] & (~bitMask));
            if (_enabledFootSwSensors)
                sensorCommandBuffer[3] = (byte)(sensorCommandBuffer[3] | selectionMask);
        }

        /// <summary>
        /// Packs two bits per sensor into bytes 4 to 7, four sensors per byte. Slot j goes to byte
        /// 4 + j / 4 at bit 2 × (j % 4). Example: slot 5 (sensor 6) at g_8 gives code 0x02 shifted
        /// by 2, which is 0x08 in byte 5. Each byte is zeroed first, and an unlisted value encodes
        /// as 0, the same as g_2.
        /// </summary>
        void EncodeAccelerometerFsBits(byte[] sensorCommandBuffer)
        {
            int i;
            int j = 0;
            byte bitsAccelerometerFs;
            sensorCommandBuffer[4] = 0x00;
            for (i = 0; i < 4; i++)
            {
                bitsAccelerometerFs = 0x00;
                switch (_accelerometerFullScale[j])
                {
                    case AccelerometerFullScale.g_2:
                        bitsAccelerometerFs = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        bitsAccelerometerFs = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        bitsAccelerometerFs = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        bitsAccelerometerFs = 0x03;
                        break;
                }
                // The shift stays within a byte: the largest value is 0x03 shifted by 6, which is
                // 0xC0.
                bitsAccelerometerFs <<= (i * 2);
                sensorCommandBuffer[4] = (byte)(sensorCommandBuffer[4] | bitsAccelerometerFs);
                // j is shared across the four loops, so each loop continues with the next four
                // sensors.
                j++;
            }

            sensorCommandBuffer[5] = 0x00;
            for (i = 0; i < 4; i++)
            {
                bitsAccelerometerFs = 0x00;
                switch (_accelerometerFullScale[j])
                {
                    case AccelerometerFullScale.g_2:
                        bitsAccelerometerFs = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        bitsAccelerometerFs = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        bitsAccelerometerFs = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        bitsAccelerometerFs = 0x03;
                        break;
                }
                bitsAccelerometerFs <<= (i * 2);
                sensorCommandBuffer[5] = (byte)(sensorCommandBuffer[5] | bitsAccelerometerFs);
                j++;
            }

            sensorCommandBuffer[6] = 0x00;
            for (i = 0; i < 4; i++)
            {
                bitsAccelerometerFs = 0x00;
                switch (_accelerometerFullScale[j])
                {
                    case AccelerometerFullScale.g_2:
                        bitsAccelerometerFs = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        bitsAccelerometerFs = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        bitsAccelerometerFs = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        bitsAccelerometerFs = 0x03;
                        break;
                }
                bitsAccelerometerFs <<= (i * 2);
                sensorCommandBuffer[6] = (byte)(sensorCommandBuffer[6] | bitsAccelerometerFs);
                j++;
            }

            sensorCommandBuffer[7] = 0x00;
            for (i = 0; i < 4; i++)
            {
                bitsAccelerometerFs = 0x00;
                switch (_accelerometerFullScale[j])
                {
                    case AccelerometerFullScale.g_2:
                        bitsAccelerometerFs = 0x00;
                        break;
                    case AccelerometerFullScale.g_4:
                        bitsAccelerometerFs = 0x01;
                        break;
                    case AccelerometerFullScale.g_8:
                        bitsAccelerometerFs = 0x02;
                        break;
                    case AccelerometerFullScale.g_16:
                        bitsAccelerometerFs = 0x03;
                        break;
                }
                bitsAccelerometerFs <<= (i * 2);
                sensorCommandBuffer[7] = (byte)(sensorCommandBuffer[7] | bitsAccelerometerFs);
                j++;
            }
        }

        /// <summary>
        /// Same packing as EncodeAccelerometerFsBits, in bytes 15 to 18: slot j goes to byte 15 + j
        /// / 4 at bit 2 × (j % 4). With the constructor default dps_1000, code 0x02, every one of
        /// these bytes becomes 0xAA.
        /// </summary>
        void EncodeGyroscopeFsBits(byte[] sensorCommandBuffer)
        {
            int i;
            int j = 0;
            byte bitsGyroscopeFs;

            sensorCommandBuffer[15] = 0x00;
            for (i = 0; i < 4; i++)
            {
                bitsGyroscopeFs = 0x00;
                switch (_gyroscopeFullScale[j])
                {
                    case GyroscopeFullScale.dps_250:
                        bitsGyroscopeFs = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        bitsGyroscopeFs = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        bitsGyroscopeFs = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        bitsGyroscopeFs = 0x03;
                        break;
                }
                bitsGyroscopeFs <<= (i * 2);
                sensorCommandBuffer[15] = (byte)(sensorCommandBuffer[15] | bitsGyroscopeFs);
                // j carries over between loops, so byte 16 starts at slot 4.
                j++;
            }

            sensorCommandBuffer[16] = 0x00;
            for (i = 0; i < 4; i++)
            {
                bitsGyroscopeFs = 0x00;
                switch (_gyroscopeFullScale[j])
                {
                    case GyroscopeFullScale.dps_250:
                        bitsGyroscopeFs = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        bitsGyroscopeFs = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        bitsGyroscopeFs = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        bitsGyroscopeFs = 0x03;
                        break;
                }
                bitsGyroscopeFs <<= (i * 2);
                sensorCommandBuffer[16] = (byte)(sensorCommandBuffer[16] | bitsGyroscopeFs);
                j++;
            }

            sensorCommandBuffer[17] = 0x00;
            for (i = 0; i < 4; i++)
            {
                bitsGyroscopeFs = 0x00;
                switch (_gyroscopeFullScale[j])
                {
                    case GyroscopeFullScale.dps_250:
                        bitsGyroscopeFs = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        bitsGyroscopeFs = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        bitsGyroscopeFs = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        bitsGyroscopeFs = 0x03;
                        break;
                }
                bitsGyroscopeFs <<= (i * 2);
                sensorCommandBuffer[17] = (byte)(sensorCommandBuffer[17] | bitsGyroscopeFs);
                j++;
            }

            sensorCommandBuffer[18] = 0x00;
            for (i = 0; i < 4; i++)
            {
                bitsGyroscopeFs = 0x00;
                switch (_gyroscopeFullScale[j])
                {
                    case GyroscopeFullScale.dps_250:
                        bitsGyroscopeFs = 0x00;
                        break;
                    case GyroscopeFullScale.dps_500:
                        bitsGyroscopeFs = 0x01;
                        break;
                    case GyroscopeFullScale.dps_1000:
                        bitsGyroscopeFs = 0x02;
                        break;
                    case GyroscopeFullScale.dps_2000:
                        bitsGyroscopeFs = 0x03;
                        break;
                }
                bitsGyroscopeFs <<= (i * 2);
                sensorCommandBuffer[18] = (byte)(sensorCommandBuffer[18] | bitsGyroscopeFs);
                j++;
            }
        }

        /// <summary>
        /// Clears the local flags only; nothing is sent until another command re-encodes the
        /// settings.
        /// </summary>
        internal void DisableAllSensors()
        {
            for (int i = 0; i < 16; i++)
            {
                _enabledSensors[i] = false;
                _enabledFootSwSensors = false;
            }
        }

        /// <summary>
        /// Sets the first installedSensors slots and the foot switch flag when any are installed,
        /// then sends the settings to all sensors. Slots at or above installedSensors keep their
        /// previous value. Errors are returned rather than thrown, and when disposing it returns
        /// Success without sending.
        /// </summary>
        internal DeviceError EnableAllTheInstalledSensors(int installedSensors, int installedFootSwSensors)
        {
            for (int i = 0; i < installedSensors; i++)
                _enabledSensors[i] = true;

            if (installedFootSwSensors > 0)
                _enabledFootSwSensors = true;

            byte[] tmpSensorCommandBuffer = new byte[38];

            EncodeAllSensorAddressBits(tmpSensorCommandBuffer);
            EncodeEnabledSensorBits(tmpSensorCommandBuffer);
            EncodeAccelerometerFsBits(tmpSensorCommandBuffer);
            EncodeGyroscopeFsBits(tmpSensorCommandBuffer);
            EncodeImuAcqTypeBits(tmpSensorCommandBuffer);

            EncodeReadMemoryBit(tmpSensorCommandBuffer);
            EncodeEnableMemoryBit(tmpSensorCommandBuffer);
            EncodeMemorySelectedAddressBits(tmpSensorCommandBuffer);
            EncodeImuDataTypeBit(tmpSensorCommandBuffer);
            EncodeImuMagnetometerDisabledBit(tmpSensorCommandBuffer);

            DeviceError deviceError;
            if ((deviceError = SendSensorCommandBuffer(tmpSensorCommandBuffer)) != DeviceError.Success)
                return deviceError;
            return DeviceError.Success;
        }

        /// <summary>
        /// ORs the sensor number into byte 0, so the five address bits must still be zero; callers
        /// use fresh frames. Numbers up to 31 fit the address bits, for example sensor 12 gives
        /// 0x0C and foot switch 2 gives 18 (0x12).
        /// </summary>
        static void EncodeOneSensorAddressBits(byte[] sensorCommandBuffer, int sensor)
        {
            // set the sensor address bits (Byte: 0/Bit: 0:4)
            byte selectionMask = (byte)sensor;
            sensorCommandBuffer[0] = (byte)(sensorCommandBuffer[0] | selectionMask);
        }

        /// <summary>
        /// Masking with 0xE0 clears the address while keeping the LED, memory recording and
        /// impedance flags in the top three bits.
        /// </summary>
        static void EncodeAllSensorAddressBits(byte[] sensorCommandBuffer)
        {
            // Set sensor address to zero (All Sensors) (Byte: 0/Bit: 0:4) 
            sensorCommandBuffer[0] = (byte)(sensorCommandBuffer[0] & 0xE0);
        }

        /// <summary>
        /// Address 0x1F (31) is the all-foot-switches address; the OR keeps any flag already in the
        /// top three bits.
        /// </summary>
        static void EncodeAllFootSwSensorAddressBits(byte[] sensorCommandBuffer)
        {
            // Set sensor address to all Foot Switches (Byte: 0/Bit: 0:4) 
            sensorCommandBuffer[0] = (byte)(sensorCommandBuffer[0] | 0x1F);
        }

        #endregion

        #region Dispose pattern

        /// <summary>
        /// Finalizer path; it only raises the disposing flag, so a command that starts afterwards
        /// skips its frames.
        /// </summary>
        ~PSensor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Marks the object as disposing and skips the finalizer, since nothing else is left to
        /// release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its body once, guarded by _disposed. It only sets IsDisposing, after which
        /// SendSensorCommandBuffer, ResetSensorCommand and the query methods stop sending; no
        /// resources are released and the device is not contacted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                IsDisposing = true;
                _disposed = true;
            }
        }
        #endregion
    }
}
