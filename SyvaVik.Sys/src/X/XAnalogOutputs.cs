/*
 * Builds the analog-output routing for a device and sends it. There are 40 output slots, and each
 * names a sensor, an axis and a channel type. They are encoded into a 1006-byte package: 10-bit
 * addresses come first, then two 18-bit flag fields. Each public entry point first asks the owning
 * XDevice whether the action is allowed. It then either validates a caller's configuration with
 * CheckConfiguration and copies it into the held configuration, or rebuilds a default with
 * SetDefaultAnalogOutputsConfiguration; both paths end in SendAnalogOutputsConfiguration. Enabled
 * sensors, sensor types and the capture configuration are re-read from the device into shared
 * arrays before each check, default build or encode. A package goes to the device only while the
 * object is not disposing, and the send's result is compared byte by byte with the built buffer.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.X.Interfaces;

namespace SyvaVik.Sys.X
{
    /// <summary>
    /// Holds one 40-slot analog-output configuration and the lookup state used to encode it. The
    /// arrays _sensorType and _enabledSensors are overwritten from the device before each use, so
    /// they act as scratch copies of device state rather than state owned here.
    /// </summary>
    internal class XAnalogOutputs : IXAnalogOutputs
    {
        /// <summary>
        /// Number of analog-output slots. Several loops in this class use the literal 40 instead of
        /// this constant, so changing the slot count means changing those loops as well.
        /// </summary>
        private const int SLOTS_TOTAL = 40;
        /// <summary>
        /// Count of 10-bit values each slot contributes to the package. 40 slots × 20 values = 800
        /// values, which pack into 1000 bytes at 8 values per 10 bytes.
        /// </summary>
        private const int BYTES_PER_SLOT = 20;
        /// <summary>
        /// Filler written to every value position before slots are mapped. 576 equals 18 × 32, one
        /// more than the largest address (575) the address table produces, so it never equals a
        /// real table entry; it also fits in the 10 bits each value is packed into.
        /// </summary>
        private const UInt16 DEFAULT_AO_VALUE = 576;
        /// <summary>
        /// First address-table column used by an Emg slot. Emg fills columns 3 through 22 (3 +
        /// position 0..19), one column per value position.
        /// </summary>
        private const int ADDRESS_TABLE_EMG_OFFSET = 3;
        /// <summary>
        /// Size of the whole package: 1000 bytes of packed values, then 3 bytes of sensor-type
        /// flags and 3 bytes of channel-type flags.
        /// </summary>
        private const int PACKAGE_LENGTH = 1006;

        /// <summary>
        /// The held configuration. Configuration() hands out this object itself, and
        /// CheckAndConfigure, SetDefaultAnalogOutputsConfiguration and ClearAnalogOutputs all
        /// change it in place.
        /// </summary>
        private IAnalogOutputsConfiguration _analogOutputsConfiguration;
        /// <summary>
        /// Owning device, used for permission checks, for reading sensor and capture settings, and
        /// for sending the finished package.
        /// </summary>
        private readonly XDevice _device;
        /// <summary>
        /// Per-sensor type, indexed 0..17, refreshed from _device._sensor at the start of
        /// SendAnalogOutputsConfiguration, CheckConfiguration and
        /// SetDefaultAnalogOutputsConfiguration. It drives both slot validation and the column
        /// choice when encoding.
        /// </summary>
        private readonly SensorMode[] _sensorType;
        /// <summary>
        /// Per-sensor enabled flag, refreshed together with _sensorType. It is consulted when
        /// validating and when building defaults, but not by the encoder itself.
        /// </summary>
        private readonly bool[] _enabledSensors;
        /// <summary>
        /// Accessed only through the IsDisposing property under _isDisposingLocker. Once true,
        /// SendAnalogOutputsConfiguration builds the package but no longer hands it to the device.
        /// </summary>
        private bool _isDisposing;
        /// <summary>
        /// Lets Dispose act only on its first call; within this class it is read nowhere else.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Address lookup of 18 sensors by 32 columns, where entry [s, c] = 32·s + c. Addresses
        /// therefore run 0..575, and each sensor owns a block of 32 consecutive addresses.
        /// </summary>
        private UInt16[,] _addressTable;
        private readonly object _isDisposingLocker = new object();

        /// <summary>
        /// Creates an empty configuration and builds the address table. No device calls are made
        /// here, so the sensor arrays hold default values until the first refresh.
        /// </summary>
        internal XAnalogOutputs(XDevice device)
        {
            _disposed = false;
            // Set through the property, so even this first write takes the same lock as every
            // later access.
            IsDisposing = false;
            _device = device;

            // 18 matches the first dimension of the address table and the sensor-index bound
            // checked in every slot loop.
            _sensorType = new SensorMode[18];
            _enabledSensors = new bool[18];

            _analogOutputsConfiguration = new AnalogOutputsConfiguration();
            _addressTable = new UInt16[18, 32];

            // Counting across rows fills the table row-major; for example, sensor 3, column 5 gets
            // 3 × 32 + 5 = 101. The counter finishes at 576, which is the filler value lying
            // outside the table.
            UInt16 addressCounter = 0;
            for (int sensor = 0; sensor < 18; sensor++)
            {
                for (int axis = 0; axis < 32; axis++)
                {
                    _addressTable[sensor, axis] = addressCounter;
                    addressCounter++;
                }
            }
        }

        /// <summary>
        /// Returns the live held configuration, not a copy, when the device allows it. Edits a
        /// caller makes to the returned object change the held state directly but bypass
        /// CheckConfiguration, and this method sends nothing.
        /// </summary>
        public IAnalogOutputsConfiguration Configuration()
        {
            if (_device.IsActionAllowed(DeviceAction.GetAnalogOutputsConfiguration))
            {
                return _analogOutputsConfiguration;
            }

            // Any state in which the device refuses the action ends in this exception rather than
            // a null return.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetAnalogOutputsConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Validation runs on the caller's own object. CheckConfiguration clears rejected slots in
        /// that object, so the caller sees its input altered, and only afterwards is it copied into
        /// the held configuration.
        /// </summary>
        public void CheckAndConfigure(IAnalogOutputsConfiguration analogOutputsConfiguration)
        {
            // Nothing is validated, copied or sent unless the device allows configuring in its
            // current state.
            if (_device.IsActionAllowed(DeviceAction.ConfigureAnalogOutputs))
            {
                CheckConfiguration(ref analogOutputsConfiguration);
                // The held configuration is updated before the send. If the device rejects the
                // package, the exception below leaves the new settings in place locally.
                _analogOutputsConfiguration.CopyFromSource(analogOutputsConfiguration);

                // Returns the send error itself, or the readback mismatch error, which the
                // exception then carries.
                DeviceError deviceError = SendAnalogOutputsConfiguration();
                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetAnalogOutputsConfiguration, deviceError);
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetAnalogOutputsConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Throws away the held configuration, rebuilds it from the enabled sensors and the current
        /// capture mode, then sends it. As with CheckAndConfigure, a failed send throws only after
        /// the local state has already changed.
        /// </summary>
        public void SetDefaultConfiguration()
        {
            if (_device.IsActionAllowed(DeviceAction.ConfigureAnalogOutputs))
            {
                // Rebuilds the held configuration but sends nothing; the send is a separate step
                // that follows.
                SetDefaultAnalogOutputsConfiguration();
                DeviceError deviceError = SendAnalogOutputsConfiguration();
                if (deviceError != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetAnalogOutputsConfiguration, deviceError);
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetAnalogOutputsConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }



        /// <summary>
        /// Encodes the held configuration and sends it in five steps. It refreshes sensor state,
        /// fills 800 value positions, and packs them into bytes 0..999. It then adds sensor-type
        /// flags in bytes 1000..1002 and channel-type flags in bytes 1003..1005, and finally sends
        /// and verifies. It returns the device's send error, a readback mismatch error, or Success;
        /// while disposing, it returns Success without sending.
        /// </summary>
        internal DeviceError SendAnalogOutputsConfiguration()
        {
            // Fresh reads keep the encoding in line with the device's current sensors. _sensorType
            // chooses the address columns for IMU slots and also sets the sensor-type flags below.
            _device._sensor.GetEnabledSensors(_enabledSensors);
            _device._sensor.GetSensorType(_sensorType);
            // The acquisition modes in this capture configuration decide which address-table
            // columns each IMU slot uses.
            ICaptureConfiguration captureConfiguration = _device._capture.Configuration();

            // aoValues is laid out position-major: value position p of slot s lives at index s +
            // 40·p. The first 40 entries hold position 0 of every slot, the next 40 hold position
            // 1, and so on, which is the order the packer below reads them in.
            byte[] Buff = null;
            // 40 slots x 20 values
            UInt16[] aoValues = new UInt16[SLOTS_TOTAL * BYTES_PER_SLOT + 2];
            //Sets all values to 576, which is default AO value
            for (int aoCounter = 0; aoCounter < SLOTS_TOTAL * BYTES_PER_SLOT; aoCounter++)
                aoValues[aoCounter] = DEFAULT_AO_VALUE;

            // Each slot is mapped on its own. A slot keeps the 576 filler in all 20 positions if
            // its sensor index is 18 or more, its axis is 3 or more, or no case below matches its
            // type, sensor type or acquisition mode.
            for (int configCounter = 0; configCounter < 40; configCounter++)
            {
                int sensorNum = _analogOutputsConfiguration.AnalogOutputs[configCounter].SensorNum;
                int channelAxis = _analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelAxis;
                AnalogOutputChannelType channelType = _analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelType;

                // Check the configuration is allowed
                if (sensorNum < 18 && channelAxis < 3)
                {
                    //Sets each AO with its corresponding value from address table
                    switch (channelType)
                    {
                        // Emg ignores both the axis and the sensor type and gives the slot 20
                        // distinct addresses from columns 3..22. For sensor 2 this yields 2 × 32 +
                        // 3 = 67 through 86 across positions 0..19.
                        case AnalogOutputChannelType.Emg:
                            for (int byteCounter = 0; byteCounter < 20; byteCounter++)
                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] =
                                    _addressTable[sensorNum, ADDRESS_TABLE_EMG_OFFSET + byteCounter];
                            break;
                        // IMU slots fill their 20 positions with a few addresses, each repeated in
                        // a run. The columns depend on the sensor type and its acquisition mode,
                        // and a sensor of any other type leaves the filler in place.
                        case AnalogOutputChannelType.ImuAccelerometer:
                            switch (_sensorType[sensorNum])
                            {
                                case SensorMode.INERTIAL_SENSOR:
                                    // Only the raw 400 Hz mode and the two mixed 200 Hz modes are
                                    // mapped for an inertial sensor. In any other mode the slot
                                    // keeps the filler.
                                    switch (captureConfiguration.IMU_AcqXType)
                                    {
                                        // Four runs of five positions, from columns axis, 9+axis,
                                        // 15+axis and 23+axis. For sensor 1, axis 2 this gives
                                        // addresses 34, 43, 49 and 57, five positions each.
                                        case ImuAcqXType.RawAccGyroMagData_400Hz:
                                            // byteCounter is the value position. It advances 0..19
                                            // across the four loops, while configCounter fixes the
                                            // slot, so each write lands at configCounter +
                                            // 40·byteCounter.
                                            int byteCounter = 0;
                                            UInt16 value = _addressTable[sensorNum, channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            // Second run: column 9+axis fills positions 5..9.
                                            value = _addressTable[sensorNum, 9 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            // Third run: column 15+axis fills positions 10..14.
                                            value = _addressTable[sensorNum, 15 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            // Last run: column 23+axis fills positions 15..19, so
                                            // all 20 positions of the slot are overwritten and
                                            // none keep the filler.
                                            value = _addressTable[sensorNum, 23 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                        // Two runs of ten positions, from columns axis and
                                        // 23+axis.
                                        case ImuAcqXType.Mixed6xData_200Hz:
                                        case ImuAcqXType.Mixed9xData_200Hz:
                                            // byteCounter and value were declared in the raw-mode
                                            // section above. All sections of a C# switch share one
                                            // scope, so here they are reassigned rather than
                                            // redeclared.
                                            byteCounter = 0;
                                            value = _addressTable[sensorNum, channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            // Positions 10..19 repeat column 23+axis. For sensor
                                            // 0, axis 1 this gives address 1 ten times, then 24
                                            // ten times.
                                            value = _addressTable[sensorNum, 23 + channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                    }
                                    break;
                                // The combined sensor uses the same columns as the inertial sensor
                                // in the shared modes. It adds the EMG 2 kHz mode, which uses a
                                // single column for the whole slot.
                                case SensorMode.EMG_INERTIAL_SENSOR:
                                    switch (captureConfiguration.EMG_IMU_AcqXType)
                                    {
                                        // Same as the inertial raw mode: columns axis, 9+axis,
                                        // 15+axis and 23+axis, five positions each.
                                        case EmgImuAcqXType.RawAccGyroMagData_400Hz:
                                            int byteCounter = 0;
                                            UInt16 value = _addressTable[sensorNum, channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 9 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 15 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 23 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                        case EmgImuAcqXType.Mixed6xData_200Hz:
                                        case EmgImuAcqXType.Mixed9xData_200Hz:
                                            // Reassigned, not redeclared, because this switch
                                            // section shares scope with the raw-mode section that
                                            // declared it.
                                            byteCounter = 0;
                                            value = _addressTable[sensorNum, channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 23 + channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                        // One address, from column 23+axis, repeated in all 20
                                        // positions.
                                        case EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz:
                                            byteCounter = 0;
                                            value = _addressTable[sensorNum, 23 + channelAxis];
                                            for (int byteAux = 0; byteAux < 20; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                    }
                                    break;
                            }
                            break;
                        // The gyroscope follows the accelerometer pattern shifted by three
                        // columns. Raw mode uses 3+axis, 12+axis, 18+axis and 26+axis; mixed modes
                        // use 3+axis and 26+axis; the EMG 2 kHz mode uses 26+axis alone.
                        case AnalogOutputChannelType.ImuGyroscope:
                            switch (_sensorType[sensorNum])
                            {
                                case SensorMode.INERTIAL_SENSOR:
                                    switch (captureConfiguration.IMU_AcqXType)
                                    {
                                        // For sensor 1, axis 2 this gives addresses 37, 46, 52 and
                                        // 60, five positions each.
                                        case ImuAcqXType.RawAccGyroMagData_400Hz:
                                            int byteCounter = 0;
                                            UInt16 value = _addressTable[sensorNum, 3 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            // Column 12+axis fills positions 5..9; columns 18+axis
                                            // and 26+axis follow in the next two runs.
                                            value = _addressTable[sensorNum, 12 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 18 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 26 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                        case ImuAcqXType.Mixed6xData_200Hz:
                                        case ImuAcqXType.Mixed9xData_200Hz:
                                            // Two runs of ten positions: 3+axis, then 26+axis.
                                            byteCounter = 0;
                                            value = _addressTable[sensorNum, 3 + channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 26 + channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                    }
                                    break;
                                case SensorMode.EMG_INERTIAL_SENSOR:
                                    switch (captureConfiguration.EMG_IMU_AcqXType)
                                    {
                                        // Identical to the inertial gyroscope raw mapping.
                                        case EmgImuAcqXType.RawAccGyroMagData_400Hz:
                                            int byteCounter = 0;
                                            UInt16 value = _addressTable[sensorNum, 3 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 12 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 18 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 26 + channelAxis];
                                            for (int byteAux = 0; byteAux < 5; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                        case EmgImuAcqXType.Mixed6xData_200Hz:
                                        case EmgImuAcqXType.Mixed9xData_200Hz:
                                            byteCounter = 0;
                                            value = _addressTable[sensorNum, 3 +
                                                                                channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 26 + channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                        // A single run of 20 positions from column 26+axis.
                                        case EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz:
                                            byteCounter = 0;
                                            value = _addressTable[sensorNum, 26 + channelAxis];
                                            for (int byteAux = 0; byteAux < 20; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                    }
                                    break;
                            }
                            break;
                        // The magnetometer uses only columns 6+axis and 29+axis. Its highest
                        // column, 29 + 2 = 31, is the last column of the table, so a larger axis
                        // would fall outside it; the axis < 3 check above prevents that.
                        case AnalogOutputChannelType.ImuMagnetometer:
                            switch (_sensorType[sensorNum])
                            {
                                case SensorMode.INERTIAL_SENSOR:
                                    switch (captureConfiguration.IMU_AcqXType)
                                    {
                                        // Raw mode gives ten positions from 6+axis, then ten from
                                        // 29+axis; for sensor 0, axis 1 that is address 7 ten
                                        // times, then 30 ten times.
                                        case ImuAcqXType.RawAccGyroMagData_400Hz:
                                            int byteCounter = 0;
                                            UInt16 value = _addressTable[sensorNum, 6
                                                                                    + channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 29 + channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                        // In the mixed modes, column 29+axis fills all 20
                                        // positions.
                                        case ImuAcqXType.Mixed6xData_200Hz:
                                        case ImuAcqXType.Mixed9xData_200Hz:
                                            byteCounter = 0;
                                            value = _addressTable[sensorNum, 29 + channelAxis];
                                            for (int byteAux = 0; byteAux < 20; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                    }
                                    break;
                                case SensorMode.EMG_INERTIAL_SENSOR:
                                    switch (captureConfiguration.EMG_IMU_AcqXType)
                                    {
                                        // Same as the inertial magnetometer raw mapping.
                                        case EmgImuAcqXType.RawAccGyroMagData_400Hz:
                                            int byteCounter = 0;
                                            UInt16 value = _addressTable[sensorNum, 6 + channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            value = _addressTable[sensorNum, 29 + channelAxis];
                                            for (int byteAux = 0; byteAux < 10; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                        case EmgImuAcqXType.Mixed6xData_200Hz:
                                        case EmgImuAcqXType.Mixed9xData_200Hz:
                                        // Here the EMG 2 kHz mode shares the mixed-mode mapping.
                                        // For the accelerometer and gyroscope it has its own case
                                        // instead.
                                        case EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz:
                                            byteCounter = 0;
                                            value = _addressTable[sensorNum, 29 + channelAxis];
                                            for (int byteAux = 0; byteAux < 20; byteAux++)
                                            {
                                                aoValues[configCounter + SLOTS_TOTAL * byteCounter] = value;
                                                byteCounter++;
                                            }
                                            break;
                                    }
                                    break;
                            }
                            break;
                        // These channel types have a case but write no addresses, so their slots
                        // go out as the filler.
                        case AnalogOutputChannelType.A6xAngles:
                        case AnalogOutputChannelType.A6xQuad:
                            break;
                    }
                }
            }
            //This section converts 800 values into 1000 bytes that need to be sent
            Buff = new byte[1006];
            // Packs the 800 values as one continuous 10-bit-per-field bit stream, most significant
            // bit first. Each pass turns 8 values (80 bits) into five 16-bit words written high
            // byte first, which is 10 bytes, and 100 passes produce bytes 0..999.
            int input_counter = 0;
            int output_counter = 0;
            // Only the low 10 bits of each value reach the package, because the casts to UInt16
            // and the masks drop anything above bit 9. All addresses (0..575) and the filler (576)
            // fit.
            int temp_corr;
            int byte1, byte2, byte3, byte4;
            UInt16 tempU1, tempU2;
            byte LowPart;
            byte HighPart;
            // 100 passes × 8 values = 800, exactly the 40 × 20 positions filled above.
            for (int counter = 0; counter < 100; counter++)
            {
                //Packs 8 values of 10 bits into 10 bytes
                temp_corr = aoValues[input_counter];
                // Word 1 holds value 0 in bits 15..6 and the top six bits of value 1 in bits 5..0.
                // With both values 576 (0x240): 0x240 << 6 = 0x9000 and 0x240 >> 4 = 0x24, giving
                // 0x9024, sent as 0x90 then 0x24.
                tempU1 = (UInt16) (temp_corr << 6);
                tempU1 &= 0xFFC0;
                temp_corr = aoValues[input_counter + 1];
                tempU2 = (UInt16) (temp_corr >> 4);
                tempU2 &= 0x003F;
                tempU1 |= tempU2;
                byte1 = tempU1;

                temp_corr = aoValues[input_counter + 1];
                // Word 2 holds the low four bits of value 1 in bits 15..12, all of value 2 in bits
                // 11..2, and the top two bits of value 3 in bits 1..0.
                tempU1 = (UInt16) (temp_corr << 12);
                tempU1 &= 0xF000;
                temp_corr = aoValues[input_counter + 2];
                tempU2 = (UInt16) (temp_corr << 2);
                tempU2 &= 0x0FFC;
                tempU1 |= tempU2;
                temp_corr = aoValues[input_counter + 3];
                tempU2 = (UInt16) (temp_corr >> 8);
                tempU2 &= 0x0003;
                tempU1 |= tempU2;
                byte2 = tempU1;

                temp_corr = aoValues[input_counter + 3];
                // Word 3 holds the low eight bits of value 3 in its high byte and the top eight
                // bits of value 4 in its low byte.
                tempU1 = (UInt16)(temp_corr << 8);
                tempU1 &= 0xFF00;
                temp_corr = aoValues[input_counter + 4];
                tempU2 = (UInt16)(temp_corr >> 2);
                tempU2 &= 0x00FF;
                tempU1 |= tempU2;
                byte3 = tempU1;

                temp_corr = aoValues[input_counter + 4];
                // Word 4 holds the low two bits of value 4 in bits 15..14, value 5 in bits 13..4,
                // and the top four bits of value 6 in bits 3..0.
                tempU1 = (UInt16)(temp_corr << 14);
                tempU1 &= 0xC000;
                temp_corr = aoValues[input_counter + 5];
                tempU2 = (UInt16)(temp_corr << 4);
                tempU2 &= 0x3FF0;
                tempU1 |= tempU2;
                temp_corr = aoValues[input_counter + 6];
                tempU2 = (UInt16)(temp_corr >> 6);
                tempU2 &= 0x000F;
                tempU1 |= tempU2;
                byte4 = tempU1;

                temp_corr = aoValues[input_counter + 6];
                // Word 5 holds the low six bits of value 6 in bits 15..10 and value 7 in bits
                // 9..0. This word stays in tempU1 instead of a byteN variable and is written last.
                tempU1 = (UInt16)(temp_corr << 10);
                tempU1 &= 0xFC00;
                temp_corr = aoValues[input_counter + 7];
                tempU2 = (UInt16)(temp_corr);
                tempU2 &= 0x03FF;
                tempU1 |= tempU2;

                // Each word goes out high byte first, so the byte stream carries the 10-bit fields
                // in order from the most significant bit.
                LowPart = (byte)byte1;
                HighPart = (byte)(byte1 >> 8);

                Buff[output_counter] = (byte) HighPart;
                Buff[output_counter + 1] = (byte) LowPart;

                LowPart = (byte) byte2;
                HighPart = (byte) (byte2 >> 8);

                Buff[output_counter + 2] = (byte) HighPart;
                Buff[output_counter + 3] = (byte) LowPart;

                LowPart = (byte) byte3;
                HighPart = (byte) (byte3 >> 8);

                Buff[output_counter + 4] = (byte) HighPart;
                Buff[output_counter + 5] = (byte) LowPart;

                LowPart = (byte) byte4;
                HighPart = (byte) (byte4 >> 8);

                Buff[output_counter + 6] = (byte) HighPart;
                Buff[output_counter + 7] = (byte) LowPart;

                LowPart = (byte) tempU1;
                HighPart = (byte) (tempU1 >> 8);

                Buff[output_counter + 8] = (byte) HighPart;
                Buff[output_counter + 9] = (byte) LowPart;
                // Each pass reads 8 values and writes 10 bytes. After the last pass input_counter
                // is 800 and output_counter is 1000, where the flag bytes begin.
                input_counter += 8;
                output_counter += 10;
            }
            //Add sensor type to buffer
            int valueBuffer = 0;
            // One flag bit per sensor, sensor 0 in bit 17 down to sensor 17 in bit 0, as the mask
            // moves right once per sensor. The bit is set for every inertial sensor, and for a
            // combined EMG-inertial sensor in the listed modes. Other sensor types and modes leave
            // it clear, and the enabled state is not consulted.
            int mask = 0x20000;
            for (int sensorCounter = 0; sensorCounter < 18; sensorCounter++)
            {
                switch (_sensorType[sensorCounter])
                {
                //Linear and EMG don't have this function
                    case SensorMode.ANALOG_GP_SENSOR:
                    case SensorMode.EMG_SENSOR:
                        break;
                //IMU has it by default
                    case SensorMode.INERTIAL_SENSOR:
                        valueBuffer |= mask;
                        break;
                //EMG_IMU
                    case SensorMode.EMG_INERTIAL_SENSOR:
                        // Combined-sensor modes not listed, such as Emg_4kHz, Emg_2kHz and
                        // Emg_2kHz_Fused6xData_100Hz, leave the bit clear.
                        switch (captureConfiguration.EMG_IMU_AcqXType)
                        {
                            case EmgImuAcqXType.RawAccGyroMagData_400Hz:
                            case EmgImuAcqXType.RawAccGyroData_500Hz:
                            case EmgImuAcqXType.Fused6xData_400Hz:
                            case EmgImuAcqXType.Fused9xData_400Hz:
                            case EmgImuAcqXType.Mixed6xData_200Hz:
                            case EmgImuAcqXType.Mixed9xData_200Hz:
                            case EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz:
                                valueBuffer |= mask;
                                break;
                        }
                        break;
                }
                // Shifting after each sensor ties bit position to sensor index; after 18 shifts
                // the mask from bit 17 has reached zero.
                mask = mask >> 1;
            }
            // The 18 bits are split as bits 17..10 into byte 1000, bits 9..2 into byte 1001, and
            // bits 1..0 into the top two bits of byte 1002, whose low six bits are zero. Shift
            // binds tighter than &, so the last line is (valueBuffer << 6) & 0xC0. With only
            // sensor 17 flagged (bit 0) the bytes are 0x00, 0x00, 0x40; with only sensor 0 (bit
            // 17) they are 0x80, 0x00, 0x00.
            Buff[1000] = (byte) (valueBuffer >> 10);
            Buff[1001] = (byte) (valueBuffer >> 2);
            Buff[1002] = (byte) (valueBuffer << 6 & 0xC0);

            //Add channel type to buffer
            valueBuffer = 0;
            // Same 18-bit layout, but indexed by slot rather than sensor. Slots 0..17 each get a
            // bit, set when the slot carries an accelerometer, gyroscope or magnetometer channel.
            // Slots 18..39 have no flag bit, and Emg, Undefined and the A6x types leave the bit
            // clear.
            mask = 0x20000;
            for (int counter = 0; counter < 18; counter++)
            {
                switch (_analogOutputsConfiguration.AnalogOutputs[counter].ChannelType)
                {
                    case AnalogOutputChannelType.Undefined:
                    case AnalogOutputChannelType.Emg:
                        break;
                    case AnalogOutputChannelType.ImuAccelerometer:
                    case AnalogOutputChannelType.ImuGyroscope:
                    case AnalogOutputChannelType.ImuMagnetometer:
                        valueBuffer |= mask;
                        break;
                }
                mask = mask >> 1;
            }
            // Packed into bytes 1003..1005 exactly as the sensor flags were packed into bytes
            // 1000..1002.
            Buff[1003] = (byte)(valueBuffer >> 10);
            Buff[1004] = (byte)(valueBuffer >> 2);
            Buff[1005] = (byte)(valueBuffer << 6 & 0xC0);
            

            // While disposing, the package is still built but is not sent, and the method reports
            // Success.
            if (!IsDisposing)
            {
                DeviceError deviceError;
                // A separate copy goes to the device by ref, so whatever the call leaves in that
                // array can be checked against the untouched Buff.
                byte[] aoConfigurationPackageValues = new byte[PACKAGE_LENGTH];
                for (int counter = 0; counter < PACKAGE_LENGTH; counter++)
                    aoConfigurationPackageValues[counter] = Buff[counter];

                deviceError = _device.SendAnalogOutputsConfiguration(ref aoConfigurationPackageValues);

                // A send error is returned as it is, and no comparison is made.
                if (deviceError != DeviceError.Success)
                    return deviceError;

                // Any byte that differs between what was built and what the array holds after the
                // call turns into ReadingBackAnalogOutputsConfiguration.
                deviceError = CompareAnalogOutputsConfigurationValues(Buff, aoConfigurationPackageValues);

                return deviceError;
            }
            // This path never reaches the device, so Success here does not mean a package was
            // delivered.
            return DeviceError.Success;
        }

        /// <summary>
        /// Formats each byte as two lowercase hex digits followed by a space, so {0x0A, 0xFF}
        /// becomes "0a ff " with a trailing space, and an empty array gives an empty string. The
        /// capacity of two characters per byte is only a starting size; the builder grows to fit
        /// the three characters each byte takes.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2} ", b);
            return hex.ToString();
        }

        /// <summary>
        /// Compares exactly the first PACKAGE_LENGTH bytes of both arrays and returns at the first
        /// difference. Both arrays must hold at least 1006 bytes, or indexing throws.
        /// </summary>
        private static DeviceError CompareAnalogOutputsConfigurationValues(byte[] configurationPackagedData1, byte[] configurationPackagedData2)
        {
            //Checks if config from device matches first package byte by byte
            for (int i = 0; i < PACKAGE_LENGTH; i++)
            {
                if (configurationPackagedData1[i] != configurationPackagedData2[i])
                {
                    // Failure
                    return DeviceError.ReadingBackAnalogOutputsConfiguration;
                }
            }
            //Success
            return DeviceError.Success;
        }

        /// <summary>
        /// Resets all 40 slots of the held configuration to sensor 0, axis 0, Undefined. Unlike the
        /// other public methods, it neither checks the device state nor sends anything to the
        /// device.
        /// </summary>
        public void ClearAnalogOutputs()
        {
            for (int counter = 0; counter < 40; counter++)
            {
                _analogOutputsConfiguration.AnalogOutputs[counter].ChannelAxis = 0;
                _analogOutputsConfiguration.AnalogOutputs[counter].ChannelType = AnalogOutputChannelType.Undefined;
                _analogOutputsConfiguration.AnalogOutputs[counter].SensorNum = 0;
            }
        }

        //This function checks that the analog configuration is right with every other config in device
        private void CheckConfiguration(ref IAnalogOutputsConfiguration analogOutputsConfiguration)
        {
            // Refreshes sensor state, then normalizes each of the 40 slots of the given
            // configuration in place. A slot that breaks any rule is reset to sensor 0, axis 0,
            // Undefined; nothing is thrown, and the argument object itself is modified.
            _device._sensor.GetEnabledSensors(_enabledSensors);
            _device._sensor.GetSensorType(_sensorType);
            ICaptureConfiguration captureConfiguration = _device._capture.Configuration();
            // Rules per slot: the sensor index is below 18 and the sensor is enabled, the slot is
            // allowed in that sensor's current acquisition mode, and the axis and channel type
            // suit the sensor. Each rule can only clear a slot, so several rules hitting one slot
            // do no harm.
            for (int configCounter = 0; configCounter < 40; configCounter++)
            {
                int sensorNum = analogOutputsConfiguration.AnalogOutputs[configCounter].SensorNum;
                int channelAxis = analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelAxis;
                AnalogOutputChannelType channelType = analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelType;

                // Check the configuration is allowed
                if (sensorNum < 18)
                {
                    // A slot on a disabled sensor is cleared whatever its type.
                    if (_enabledSensors[sensorNum])
                    {
                        // First check: the acquisition mode of the slot's sensor. Sensor types
                        // without a case here pass this check and are judged only by the
                        // channel-type check below.
                        switch (_sensorType[sensorNum])
                        {
                            case SensorMode.EMG_SENSOR:
                                // An EMG sensor loses its slot only in Emg_4kHz mode.
                                if (captureConfiguration.EMG_AcqXType == EmgAcqXType.Emg_4kHz)
                                {
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].SensorNum = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelAxis = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                }
                                break;
                            case SensorMode.INERTIAL_SENSOR:
                                // An inertial sensor loses its slot in RawAccGyroData_500Hz,
                                // Fused9xData_400Hz and Fused6xData_400Hz, none of which the
                                // encoder maps for inertial sensors.
                                if ((captureConfiguration.IMU_AcqXType == ImuAcqXType.RawAccGyroData_500Hz ||
                                      captureConfiguration.IMU_AcqXType == ImuAcqXType.Fused9xData_400Hz ) ||
                                    captureConfiguration.IMU_AcqXType == ImuAcqXType.Fused6xData_400Hz)
                                {
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].SensorNum = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelAxis = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                }
                                break;
                            case SensorMode.EMG_INERTIAL_SENSOR:
                                // The combined sensor has three rules. The fused, 500 Hz, Emg_4kHz
                                // and Emg_2kHz_Fused6xData_100Hz modes clear any slot. The mixed
                                // and raw 400 Hz modes clear only Emg slots. Emg_2kHz clears only
                                // IMU slots. So in Mixed6xData_200Hz an Emg slot is cleared, while
                                // an ImuGyroscope slot is kept.
                                if ((captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Fused6xData_400Hz ||
                                      captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Fused9xData_400Hz ||
                                      captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.RawAccGyroData_500Hz ||
                                      captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Emg_4kHz) ||
                                      captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz)
                                {
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].SensorNum = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelAxis = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                }

                                if ((captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Mixed6xData_200Hz ||
                                      captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Mixed9xData_200Hz) ||
                                      captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.RawAccGyroMagData_400Hz)
                                {
                                    if (channelType == AnalogOutputChannelType.Emg)
                                    {
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].SensorNum = 0;
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].ChannelAxis = 0;
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                    }
                                }

                                if (captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Emg_2kHz)
                                {
                                    if (channelType == AnalogOutputChannelType.ImuAccelerometer ||
                                        channelType == AnalogOutputChannelType.ImuGyroscope ||
                                        channelType == AnalogOutputChannelType.ImuMagnetometer)
                                    {
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].SensorNum = 0;
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].ChannelAxis = 0;
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                    }
                                }
                                break;
                        }

                        // This check uses channelType and channelAxis as read at the top of the
                        // loop, not the values possibly cleared above. A slot already cleared may
                        // therefore be cleared again, which changes nothing.
                        switch (channelType)
                        {
                            // Emg needs axis 0 and a sensor that is not INERTIAL_SENSOR or
                            // EMG_ACC_SENSOR; any nonzero axis clears the slot.
                            case AnalogOutputChannelType.Emg:
                                if (channelAxis == 0)
                                {
                                    if (_sensorType[sensorNum] == SensorMode.INERTIAL_SENSOR ||
                                        _sensorType[sensorNum] == SensorMode.EMG_ACC_SENSOR)
                                    {
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].SensorNum = 0;
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].ChannelAxis = 0;
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                    }
                                }
                                else
                                {
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].SensorNum = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelAxis = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                }
                                break;
                            // IMU channels need axis 0..2 and a sensor type outside EMG_ACC, EMG,
                            // FSW and ANALOG_GP. For example, ImuAccelerometer with axis 3 on an
                            // inertial sensor is cleared.
                            case AnalogOutputChannelType.ImuAccelerometer:
                            case AnalogOutputChannelType.ImuGyroscope:
                            case AnalogOutputChannelType.ImuMagnetometer:
                                if (channelAxis < 3)
                                {
                                    if ((_sensorType[sensorNum] == SensorMode.EMG_ACC_SENSOR ||
                                          _sensorType[sensorNum] == SensorMode.EMG_SENSOR ||
                                          _sensorType[sensorNum] == SensorMode.FSW_SENSOR) ||
                                          _sensorType[sensorNum] == SensorMode.ANALOG_GP_SENSOR)
                                    {
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].SensorNum = 0;
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].ChannelAxis = 0;
                                        analogOutputsConfiguration.AnalogOutputs
                                            [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                    }
                                }
                                else
                                {
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].SensorNum = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelAxis = 0;
                                    analogOutputsConfiguration.AnalogOutputs
                                        [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                }
                                break;
                            // Undefined slots are rewritten to the cleared form, so a stray sensor
                            // or axis number on an Undefined slot becomes 0. A6x types have no
                            // case here and pass unchanged.
                            case AnalogOutputChannelType.Undefined:
                                analogOutputsConfiguration.AnalogOutputs
                                    [configCounter].SensorNum = 0;
                                analogOutputsConfiguration.AnalogOutputs
                                    [configCounter].ChannelAxis = 0;
                                analogOutputsConfiguration.AnalogOutputs
                                    [configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                                break;
                        }
                    }
                    else
                    {
                        // The sensor is present in range but disabled.
                        analogOutputsConfiguration.AnalogOutputs[configCounter].SensorNum = 0;
                        analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelAxis = 0;
                        analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                    }
                }
                else
                {
                    // An out-of-range sensor index is cleared without touching the sensor arrays,
                    // which hold only 18 entries.
                    analogOutputsConfiguration.AnalogOutputs[configCounter].SensorNum = 0;
                    analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelAxis = 0;
                    analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelType = AnalogOutputChannelType.Undefined;
                }

            }
        }

        /// <summary>
        /// Rebuilds the held configuration from scratch in two passes over the sensors. The first
        /// pass adds one Emg slot per eligible EMG-capable sensor. The second adds nine IMU slots
        /// per eligible IMU-capable sensor: accelerometer, gyroscope and magnetometer, each on axes
        /// 0..2. Slots fill from 0 upward, and nothing is sent here.
        /// </summary>
        internal void SetDefaultAnalogOutputsConfiguration()
        {
            _device._sensor.GetEnabledSensors(_enabledSensors);
            _device._sensor.GetSensorType(_sensorType);
            ICaptureConfiguration captureConfiguration = _device._capture.Configuration();
            //Removes all configuration set in AO
            for (int configCounter = 0; configCounter < 40; configCounter++)
            {
                // Every slot is reset first, so slots not reassigned below stay Undefined and are
                // encoded as filler.
                _analogOutputsConfiguration.AnalogOutputs[configCounter].SensorNum = 0;
                _analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelAxis = 0;
                _analogOutputsConfiguration.AnalogOutputs[configCounter].ChannelType = AnalogOutputChannelType.Undefined;
            }

            // AOslot is the next free slot and is shared by both passes.
            int AOslot = 0;
            int sensorNumber = 0;
            // The first pass adds at most one slot per sensor, so it uses at most 18 of the 40
            // slots, and the AOslot bound never ends it early.
            while (AOslot < 40 && sensorNumber < 18)
            {
                //If sensor is enabled
                if (_enabledSensors[sensorNumber])
                {
                    //Introduces EMG as default
                    if (_sensorType[sensorNumber] == SensorMode.EMG_SENSOR)
                    {
                        // An EMG sensor gets an Emg slot in every mode except Emg_4kHz.
                        if (captureConfiguration.EMG_AcqXType != EmgAcqXType.Emg_4kHz)
                        {
                            _analogOutputsConfiguration.
                                AnalogOutputs[AOslot].SensorNum = sensorNumber;
                            _analogOutputsConfiguration.
                                AnalogOutputs[AOslot].ChannelAxis = 0;
                            _analogOutputsConfiguration.
                                AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.Emg;
                            AOslot++;
                        }
                    }

                    // Checked separately from the EMG case, but each sensor has one type, so at
                    // most one of the two blocks adds a slot for it.
                    if (_sensorType[sensorNumber] == SensorMode.EMG_INERTIAL_SENSOR)
                    {
                        // The combined sensor gets an Emg slot only in modes outside this list,
                        // such as Emg_2kHz or Emg_2kHz_RawAccGyroMagData_100Hz.
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Fused6xData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Fused9xData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Mixed6xData_200Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Mixed9xData_200Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.RawAccGyroData_500Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.RawAccGyroMagData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz
                            && captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_4kHz)
                        {
                            _analogOutputsConfiguration.
                                AnalogOutputs[AOslot].SensorNum = sensorNumber;
                            _analogOutputsConfiguration.
                                AnalogOutputs[AOslot].ChannelAxis = 0;
                            _analogOutputsConfiguration.
                                AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.Emg;
                            AOslot++;
                        }
                    }
                }
                // Move to the next sensor whether or not it took a slot.
                sensorNumber++;
            }

            //give default values to imu x, y, z axis of each enabled sensor
            sensorNumber = 0;
            // The second pass restarts at sensor 0 but continues from the slot where the first
            // pass stopped, so all Emg slots come before all IMU slots. Each of the nine
            // assignments has its own guard, so the last sensor reached may get only part of its
            // set. For example, with no Emg slots and five enabled inertial sensors, sensors 0..3
            // take slots 0..35, and sensor 4 gets only accelerometer x, y, z and gyroscope x in
            // slots 36..39.
            while (AOslot < 40 && sensorNumber < 18)
            {
                if (_enabledSensors[sensorNumber])
                {
                    if (_sensorType[sensorNumber] == SensorMode.INERTIAL_SENSOR)
                    {
                        // An inertial sensor gets IMU slots except in the 500 Hz raw and fused
                        // modes, the same modes CheckConfiguration rejects for it.
                        if (captureConfiguration.IMU_AcqXType != ImuAcqXType.RawAccGyroData_500Hz &&
                            captureConfiguration.IMU_AcqXType != ImuAcqXType.Fused9xData_400Hz &&
                            captureConfiguration.IMU_AcqXType != ImuAcqXType.Fused6xData_400Hz)
                        {
                            // One guard per assignment, so filling stops exactly after slot 39.
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 0;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuAccelerometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 1;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuAccelerometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 2;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuAccelerometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 0;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuGyroscope;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 1;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuGyroscope;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 2;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuGyroscope;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 0;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuMagnetometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 1;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuMagnetometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 2;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuMagnetometer;
                                AOslot++;
                            }
                        }
                    }
                    if (_sensorType[sensorNumber] == SensorMode.EMG_INERTIAL_SENSOR)
                    {
                        // For the combined sensor the excluded modes differ from the first pass.
                        // Emg_2kHz_RawAccGyroMagData_100Hz therefore gives the sensor both an Emg
                        // slot and nine IMU slots, Emg_2kHz gives only the Emg slot, and the mixed
                        // and raw 400 Hz modes give only IMU slots.
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Fused6xData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Fused9xData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.RawAccGyroData_500Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_4kHz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz && 
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz)
                        {
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 0;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuAccelerometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 1;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuAccelerometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 2;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuAccelerometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 0;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuGyroscope;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 1;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuGyroscope;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 2;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuGyroscope;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 0;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuMagnetometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 1;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuMagnetometer;
                                AOslot++;
                            }
                            if (AOslot < 40)
                            {
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].SensorNum = sensorNumber;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelAxis = 2;
                                _analogOutputsConfiguration.
                                    AnalogOutputs[AOslot].ChannelType = AnalogOutputChannelType.ImuMagnetometer;
                                AOslot++;
                            }
                        }
                    }
                }
                // Move to the next sensor whether or not it took slots.
                sensorNumber++;
            }
        }

        /// <summary>
        /// Both accessors take _isDisposingLocker, so a read on a thread that is sending and a
        /// write from Dispose on another thread are ordered by the same lock.
        /// </summary>
        private bool IsDisposing
        {
            get
            {
                bool temp;
                lock (_isDisposingLocker)
                {
                    temp = _isDisposing;
                }
                return temp;
            }

            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }

        #region Implementation of IDisposable
        /// <summary>
        /// Finalizer path; it does exactly what Dispose does, which is only setting the two flags.
        /// </summary>
        ~XAnalogOutputs()
        {
            Dispose(false);
        }

        /// <summary>
        /// Sets the flags, then removes the object from the finalizer queue so the finalizer will
        /// not run afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call sets IsDisposing and _disposed, and the disposing argument does not
        /// change what happens. Afterwards SendAnalogOutputsConfiguration stops handing packages to
        /// the device; the other methods do not check these flags.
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
