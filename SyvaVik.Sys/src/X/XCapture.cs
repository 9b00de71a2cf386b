/*
 * Drives capture sessions on one device and keeps the capture settings the device was last given.
 * Each public operation first asks the device whether the action is allowed in its current state.
 * If it is, the operation sends a command with a byte payload, starts or stops the live or
 * sensor-memory data transfer, and moves the device to its new state. It throws a
 * DaqDeviceException, holding the device error, when the action is refused or the device reports a
 * failure. Data events from the transfers reach callers through two internal handlers, which go
 * quiet once disposal has begun. Settings are kept in one owned configuration object: it is filled
 * with defaults at construction, overwritten only after the device accepts a new configuration,
 * and handed out only as copies.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.X.Definitions;
using SyvaVik.Sys.X.Interfaces;

namespace SyvaVik.Sys.X
{
    /// <summary>
    /// Receives all device I/O, state checks and state changes from the XDevice passed in. It holds
    /// no connection of its own.
    /// </summary>
    internal class XCapture : IXCapture
    {
        /// <summary>
        /// Owning device, shared with the transfer objects and the sensor. Every command, state
        /// check and state change goes through it.
        /// </summary>
        private readonly XDevice _device;
        /// <summary>
        /// Backing field for IsDisposing. It is read and written only under _isDisposingLocker.
        /// </summary>
        private bool _isDisposing;
        /// <summary>
        /// The stored capture settings. The reference is readonly and never replaced. Configure and
        /// SetDefaultConfiguration only change its members, so any code holding this object sees
        /// those changes.
        /// </summary>
        private readonly ICaptureConfiguration _captureConfiguration;
        /// <summary>
        /// Makes Dispose run its body once. A second call, or the finalizer after an explicit
        /// Dispose, does nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Reusable 18-slot buffer handed to the sensor on each ADC capture start, so no new array
        /// is needed per start.
        /// </summary>
        private readonly bool[] _enabledSensors;
        /// <summary>
        /// Reusable 18-slot buffer for sensor modes, handed to the sensor on each ADC capture
        /// start.
        /// </summary>
        private readonly SensorMode[] _sensorType;

        /// <summary>
        /// Lock object for IsDisposing only. It is separate from any device lock, so event handlers
        /// never wait on device commands.
        /// </summary>
        private readonly object _isDisposingLocker = new object();

        internal XCapture(XDevice device)
        {
            // The order matters. _device must be set before SetDefaultConfiguration, which reads
            // _device._deviceReq, and _captureConfiguration must exist before defaults are written
            // into it.
            _disposed = false;
            IsDisposing = false;
            _device = device;
            _captureConfiguration = new CaptureConfiguration();
            SetDefaultConfiguration();

            _sensorType = new SensorMode[18];
            _enabledSensors = new bool[18];
        }

        /// <summary>
        /// <para>Starts data acquisition from sensors and ADC, sends the data to a buffer and optionally transfers the data to the computer.</para>
        /// <para>This method use default external trigger configuration.</para>
        /// </summary>
        /// <param name="dataAvailableEventPeriod"></param>
        /// <param name="samplingRate"></param>
        public void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod, SamplingRate samplingRate)
        {
            // The device decides from its current state whether capturing may start. A refusal
            // throws before any transfer is stopped or any command is sent.
            if (_device.IsActionAllowed(DeviceAction.StartCapturing))
            {
                // Both transfers are stopped first, so no earlier live or memory session is still
                // running when the new one starts.
                _device.DataTransfer.Stop();
                _device.SensorMemoryDataTransfer.Stop();

                // build command data to start the capture from the sensor direct configuration
                byte[] bff = new byte[181]; // wxe_cmd_CaptureFromSensorADC_t:181
                // Only the first payload byte is set, to the numeric value of the event period.
                // The remaining 180 bytes stay zero.
                bff[0] = (byte)dataAvailableEventPeriod;

                //send start command
                var deviceError = _device.SendCommand(XCommand.CMD_SET_DEVICE_DMA_BUFFER_SIZE, ref bff);
                // A failed command aborts the start before the data transfer runs, and the device
                // state is left unchanged.
                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing, deviceError);
                }

                // Refreshes the enabled-sensor flags and sensor modes from the sensor into the
                // reusable arrays before streaming begins.
                _device._sensor.GetEnabledSensors(_enabledSensors);
                _device._sensor.GetSensorType(_sensorType);

                // The live transfer is given the stored configuration and the sensor's current
                // accelerometer and gyroscope full scales, as they are at this moment. Settings
                // changed after this call do not reach the running transfer.
                var errorCodes = _device.DataTransfer.Start(_captureConfiguration, samplingRate, _device._sensor._accelerometerFullScale, _device._sensor._gyroscopeFullScale, dataAvailableEventPeriod);

                if (errorCodes != DeviceError.Success)
                {
                    throw new DaqDeviceException(0, errorCodes);
                }

                // The state becomes Capturing only after both the command and the transfer start
                // succeed. Any earlier failure throws and leaves the state as it was.
                _device.State = DeviceState.Capturing;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Stops the acquisition of the data from sensors and ADC previously started by StartFromSensorADC()
        /// </summary>
        public void StopFromSensorADC()
        {
            if (_device.IsActionAllowed(DeviceAction.StopCapturing))
            {
                // Only the live transfer is stopped here. A sensor-memory transfer is stopped by
                // StopFromSensorMemory. No command is sent to the device, and the state returns to
                // Idle.
                _device.DataTransfer.Stop();
                _device.State = DeviceState.Idle;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Starts data acquisition from sensor memory
        /// </summary>
        /// <param name="trialId"></param>
        /// <param name="outputRate"></param>
        public void StartFromSensorMemory(int trialId, SamplingRate outputRate)
        {
            if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                // Stops both transfers for the same reason as the ADC start, so only one session
                // is active.
                _device.DataTransfer.Stop();
                _device.SensorMemoryDataTransfer.Stop();

                // build command data to start the capture from sensor memory
                byte[] bff = new byte[181]; // wxe_cmd_CaptureFromSensorMem_t:181
                // The payload is the same 181-byte layout as the ADC start, but its first byte
                // holds the fixed value 0x04 instead of an event period.
                bff[0] = 0x04;

                //send start command
                var deviceError = _device.SendCommand(XCommand.CMD_SET_DEVICE_DMA_BUFFER_SIZE, ref bff);
                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCaptureDataTransfer, deviceError);
                }

                // Takes the external event level and the insole gyroscope scale from the stored
                // configuration, so a Configure call made beforehand affects how memory data is
                // read.
                var error = _device.SensorMemoryDataTransfer.Start(trialId, outputRate, _captureConfiguration.ExternalEventActiveLevel, _captureConfiguration.Insole_GyroscopeFullScale, _device._sensor._gyroscopeFullScale);

                if (error != DeviceError.Success) throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, error);
                // As with the live start, the state changes only after every step has succeeded.
                _device.State = DeviceState.ReadingSensorMemory;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Stops the acquisition of the data from device memory previously started by StartFromSensorMemory().
        /// ADC are not restarted
        /// </summary>
        /// <param name="isFromRestartCall"></param>
        public void StopFromSensorMemory(bool isFromRestartCall)
        {
            if (_device.IsActionAllowed(DeviceAction.StopReadingSensorMemory))
            {
                // Only the memory transfer is stopped, and the device returns to Idle. The
                // argument does not affect anything here.
                _device.SensorMemoryDataTransfer.Stop();
                _device.State = DeviceState.Idle;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// sets the configuration to be used on StartFromSensorADC() to generate data and on StartFromSensorMemory() to read data from memory
        ///to acquire data from the sensor memory
        /// </summary>
        /// <param name="captureConfiguration">See <see cref="CaptureConfiguration"/>"/> for a list of acquisition parameters</param>
        public void Configure(ICaptureConfiguration captureConfiguration)
        {
            if (_device.IsActionAllowed(DeviceAction.ConfigureCapture))
            {
                // The new settings go to the device first. The stored copy is updated only if the
                // device accepts them, so after a failure it still matches the last accepted
                // configuration.
                var error = SendConfiguration(captureConfiguration);

                if (error != DeviceError.Success) throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, error);

                // Values are copied member by member rather than storing the caller's object, so
                // later changes the caller makes to that object do not reach the stored settings.
                _captureConfiguration.ExternalTriggerEnabled = captureConfiguration.ExternalTriggerEnabled;
                _captureConfiguration.ExternalTriggerActiveLevel = captureConfiguration.ExternalTriggerActiveLevel;
                _captureConfiguration.ExternalTriggerStopDisabled = captureConfiguration.ExternalTriggerStopDisabled;
                _captureConfiguration.ExternalEventActiveLevel = captureConfiguration.ExternalEventActiveLevel;
                _captureConfiguration.FootSwProtocol = captureConfiguration.FootSwProtocol;

                _captureConfiguration.IMU_AcqXType = captureConfiguration.IMU_AcqXType;
                _captureConfiguration.EMG_AcqXType = captureConfiguration.EMG_AcqXType;
                _captureConfiguration.EMG_IMU_AcqXType = captureConfiguration.EMG_IMU_AcqXType;

                _captureConfiguration.IMU_AcqPType = captureConfiguration.IMU_AcqPType;
                _captureConfiguration.EMG_AcqPType = captureConfiguration.EMG_AcqPType;

                _captureConfiguration.IMU_AcqBType = captureConfiguration.IMU_AcqBType;
                _captureConfiguration.EMG_AcqBType = captureConfiguration.EMG_AcqBType;
                _captureConfiguration.Insole_BtAcqType = captureConfiguration.Insole_BtAcqType;
                _captureConfiguration.Insole_RfAcqType = captureConfiguration.Insole_RfAcqType;
                _captureConfiguration.Analog_AcqType = captureConfiguration.Analog_AcqType;

                _captureConfiguration.FootSwATransducerEnabled.T_A = captureConfiguration.FootSwATransducerEnabled.T_A;
                _captureConfiguration.FootSwATransducerEnabled.T_1 = captureConfiguration.FootSwATransducerEnabled.T_1;
                _captureConfiguration.FootSwATransducerEnabled.T_5 = captureConfiguration.FootSwATransducerEnabled.T_5;
                _captureConfiguration.FootSwATransducerEnabled.T_T = captureConfiguration.FootSwATransducerEnabled.T_T;
                
                _captureConfiguration.FootSwBTransducerEnabled.T_A = captureConfiguration.FootSwBTransducerEnabled.T_A;
                _captureConfiguration.FootSwBTransducerEnabled.T_1 = captureConfiguration.FootSwBTransducerEnabled.T_1;
                _captureConfiguration.FootSwBTransducerEnabled.T_5 = captureConfiguration.FootSwBTransducerEnabled.T_5;
                _captureConfiguration.FootSwBTransducerEnabled.T_T = captureConfiguration.FootSwBTransducerEnabled.T_T;
                
                _captureConfiguration.FootSwATransducerThreshold.T_A = captureConfiguration.FootSwATransducerThreshold.T_A;
                _captureConfiguration.FootSwATransducerThreshold.T_1 = captureConfiguration.FootSwATransducerThreshold.T_1;
                _captureConfiguration.FootSwATransducerThreshold.T_5 = captureConfiguration.FootSwATransducerThreshold.T_5;
                _captureConfiguration.FootSwATransducerThreshold.T_T = captureConfiguration.FootSwATransducerThreshold.T_T;

                _captureConfiguration.FootSwBTransducerThreshold.T_A = captureConfiguration.FootSwBTransducerThreshold.T_A;
                _captureConfiguration.FootSwBTransducerThreshold.T_1 = captureConfiguration.FootSwBTransducerThreshold.T_1;
                _captureConfiguration.FootSwBTransducerThreshold.T_5 = captureConfiguration.FootSwBTransducerThreshold.T_5;
                _captureConfiguration.FootSwBTransducerThreshold.T_T = captureConfiguration.FootSwBTransducerThreshold.T_T;
                _captureConfiguration.Insole_RfProtocol = captureConfiguration.Insole_RfProtocol;

                _captureConfiguration.Insole_AccelerometerFullScale = captureConfiguration.Insole_AccelerometerFullScale;
                _captureConfiguration.Insole_GyroscopeFullScale = captureConfiguration.Insole_GyroscopeFullScale;
                _captureConfiguration.Analog_TriggerMode = captureConfiguration.Analog_TriggerMode;
                _captureConfiguration.Analog_VoltageFullScale = captureConfiguration.Analog_VoltageFullScale;
                _captureConfiguration.Analog_ChannelDelay_ms = captureConfiguration.Analog_ChannelDelay_ms;

                // Copies exactly 2 insole flags and 32 analog channel flags. Both the caller's
                // arrays and the stored arrays must have at least that many elements, or indexing
                // throws IndexOutOfRangeException. That happens after the device has already
                // received the configuration.
                for (int i = 0; i < 2; i++)
                {
                    _captureConfiguration.EnabledInsole[i] = captureConfiguration.EnabledInsole[i];
                }
                for (int i = 0; i < 32; i++)
                {
                    _captureConfiguration.EnabledAnalogChannel[i] = captureConfiguration.EnabledAnalogChannel[i];

                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Retrieves the acquisition configuration parameters.
        /// </summary>
        /// <returns> See <see cref="CaptureConfiguration"/></returns>
        public ICaptureConfiguration Configuration()
        {
            if (_device.IsActionAllowed(DeviceAction.GetCaptureConfiguration))
            {
                // Builds a new object so the caller cannot change the stored settings. The nested
                // braces for the transducer members are nested object initializers. They set
                // properties on the sub-objects that the CaptureConfiguration constructor has
                // already created, and do not assign new ones, so those members must be non-null
                // after construction.
                ICaptureConfiguration capconf = new CaptureConfiguration()
                {
                    ExternalTriggerEnabled = _captureConfiguration.ExternalTriggerEnabled,
                    ExternalTriggerActiveLevel = _captureConfiguration.ExternalTriggerActiveLevel,
                    ExternalTriggerStopDisabled = _captureConfiguration.ExternalTriggerStopDisabled,
                    ExternalEventActiveLevel = _captureConfiguration.ExternalEventActiveLevel,
                    FootSwProtocol = _captureConfiguration.FootSwProtocol,
                    IMU_AcqPType = _captureConfiguration.IMU_AcqPType,
                    IMU_AcqXType = _captureConfiguration.IMU_AcqXType,
                    IMU_AcqBType = _captureConfiguration.IMU_AcqBType,
                    EMG_AcqPType = _captureConfiguration.EMG_AcqPType,
                    EMG_AcqXType = _captureConfiguration.EMG_AcqXType,
                    EMG_AcqBType = _captureConfiguration.EMG_AcqBType,
                    EMG_IMU_AcqXType = _captureConfiguration.EMG_IMU_AcqXType,
                    Insole_BtAcqType = _captureConfiguration.Insole_BtAcqType,
                    Insole_RfAcqType = _captureConfiguration.Insole_RfAcqType,
                    Analog_AcqType = _captureConfiguration.Analog_AcqType,
                    FootSwATransducerEnabled = {T_A = _captureConfiguration.FootSwATransducerEnabled.T_A, T_1 = _captureConfiguration.FootSwATransducerEnabled.T_1, T_5 = _captureConfiguration.FootSwATransducerEnabled.T_5, T_T = _captureConfiguration.FootSwATransducerEnabled.T_T},
                    FootSwBTransducerEnabled = { T_A = _captureConfiguration.FootSwBTransducerEnabled.T_A, T_1 = _captureConfiguration.FootSwBTransducerEnabled.T_1, T_5 = _captureConfiguration.FootSwBTransducerEnabled.T_5, T_T = _captureConfiguration.FootSwBTransducerEnabled.T_T },
                    FootSwATransducerThreshold = { T_A = _captureConfiguration.FootSwATransducerThreshold.T_A, T_1 = _captureConfiguration.FootSwATransducerThreshold.T_1, T_5 = _captureConfiguration.FootSwATransducerThreshold.T_5, T_T = _captureConfiguration.FootSwATransducerThreshold.T_T },
                    FootSwBTransducerThreshold = { T_A = _captureConfiguration.FootSwBTransducerThreshold.T_A, T_1 = _captureConfiguration.FootSwBTransducerThreshold.T_1, T_5 = _captureConfiguration.FootSwBTransducerThreshold.T_5, T_T = _captureConfiguration.FootSwBTransducerThreshold.T_T },
                    Analog_VoltageFullScale = _captureConfiguration.Analog_VoltageFullScale,
                    Analog_TriggerMode = _captureConfiguration.Analog_TriggerMode,
                    Analog_ChannelDelay_ms = _captureConfiguration.Analog_ChannelDelay_ms,
                    Insole_RfProtocol = _captureConfiguration.Insole_RfProtocol,
                    Insole_AccelerometerFullScale = _captureConfiguration.Insole_AccelerometerFullScale,
                    Insole_GyroscopeFullScale = _captureConfiguration.Insole_GyroscopeFullScale

                };

                // C# object initializers cannot fill array elements, so the 2 insole flags and 32
                // analog flags are copied in loops after construction.
                for (int i = 0; i < 2; i++)
                {
                    capconf.EnabledInsole[i] = _captureConfiguration.EnabledInsole[i];
                }

                for (int i = 0; i < 32; i++)
                {
                    capconf.EnabledAnalogChannel[i] = _captureConfiguration.EnabledAnalogChannel[i];
                }
                return capconf;
            }
            else throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Turns internal trigger OFF
        /// </summary>
        public void TurnInternalTrigger_OFF()
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                // The command has no payload, so a null buffer is passed by reference.
                byte[] bff = null;

                // Only a command is sent. No state or stored setting changes, so the stored
                // configuration does not record the internal trigger status.
                var eResult = _device.SendCommand(XCommand.CMD_INT_TRIGGER_OFF, ref bff);
                if (eResult != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, eResult);
            }
            else throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Turns internal trigger ON
        /// </summary>
        public void TurnInternalTrigger_ON()
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                byte[] bff = null;

                // Mirrors TurnInternalTrigger_OFF with the ON command and ON-specific error types.
                var eResult = _device.SendCommand(XCommand.CMD_INT_TRIGGER_ON, ref bff);
                if (eResult != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, eResult);
            }
            else throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Event that notifies the GUI with new acquired data.
        /// </summary>
        public event EventHandler<DataAvailableEventArgs> DataAvailable;

        /// <summary>
        /// Event that notifies GUI with new acquired data.
        /// </summary>
        public event EventHandler<WX_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;

        /// <summary>
        /// Forwards live data with this object as sender. It drops batches that contain neither
        /// sensor nor insole scans: for example ScanNumber 0 and InsoleScanNumber 3 is forwarded,
        /// while 0 and 0 is dropped. It also stops forwarding once disposal has begun.
        /// </summary>
        internal void DataTransferDataAvailable(object sender, DataAvailableEventArgs e)
        {
            if ((e.ScanNumber <= 0 && e.InsoleScanNumber <= 0) || IsDisposing) return;
            // Using the null-conditional invoke means nothing happens when no handler is
            // subscribed.
            DataAvailable?.Invoke(this, e);
        }
        /// <summary>
        /// Forwards memory-read data unchanged unless disposal has begun. There is no scan-count
        /// filter here.
        /// </summary>
        internal void SensorMemoryDataTransferDataAvailable(object sender, WX_SensorMemoryDataAvailableEventArgs e)
        {
            if (IsDisposing) return;
            SensorMemoryDataAvailable?.Invoke(this, e);
        }

        internal void SetDefaultConfiguration()
        {
            // The trigger defaults depend on _deviceReq. Value 0 disables the external trigger
            // with level 0. Values 1 or 2 enable it with level 1. Any other value leaves the three
            // trigger members at whatever CaptureConfiguration's constructor set.
            if (_device._deviceReq == 0)
            {
                _captureConfiguration.ExternalTriggerEnabled = false;
                _captureConfiguration.ExternalTriggerActiveLevel = 0;
                _captureConfiguration.ExternalTriggerStopDisabled = false;
            }
            if (_device._deviceReq == 1 || _device._deviceReq == 2)
            {
                _captureConfiguration.ExternalTriggerEnabled = true;
                _captureConfiguration.ExternalTriggerActiveLevel = 1;
                _captureConfiguration.ExternalTriggerStopDisabled = false;
            }
            // The defaults from here on are the same for every _deviceReq value.
            _captureConfiguration.ExternalEventActiveLevel = 1;
            _captureConfiguration.FootSwProtocol = FootSwProtocol.FullFoot;

            _captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;
            _captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
            _captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz;

            _captureConfiguration.IMU_AcqPType = ImuAcqPType.RawAccGyroMagData_284Hz;
            _captureConfiguration.EMG_AcqPType = EmgAcqPType.Emg_2kHz_Acc_142Hz;

            _captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroMagData_400Hz;
            _captureConfiguration.EMG_AcqBType = EmgAcqBType.Emg_1kHz;
            _captureConfiguration.Insole_BtAcqType = InsoleBtAcqType.Insole_100Hz;
            _captureConfiguration.Insole_RfAcqType = InsoleRfAcqType.Insole_100Hz;
            _captureConfiguration.Analog_AcqType = AnalogAcqType.Analog_2kHz;

            _captureConfiguration.FootSwATransducerEnabled.T_A = true;
            _captureConfiguration.FootSwATransducerEnabled.T_1 = true;
            _captureConfiguration.FootSwATransducerEnabled.T_5 = true;
            _captureConfiguration.FootSwATransducerEnabled.T_T = true;

            _captureConfiguration.FootSwBTransducerEnabled.T_A = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_1 = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_5 = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_T = true;

            // Every transducer threshold on both foot switches starts at 20. Each switch has four
            // transducers, and all of them start enabled.
            _captureConfiguration.FootSwATransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_T = 20;

            _captureConfiguration.FootSwBTransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_T = 20;
            _captureConfiguration.Insole_RfProtocol = InsoleRfProtocol.BT_PROTOCOL;

            _captureConfiguration.Insole_AccelerometerFullScale = AccelerometerFullScale.g_4;
            _captureConfiguration.Insole_GyroscopeFullScale = GyroscopeFullScale.dps_2000;
            _captureConfiguration.Analog_TriggerMode = AnalogTriggerMode.NoTrigger;
            _captureConfiguration.Analog_VoltageFullScale = VoltageFullScale.volt_5;
            _captureConfiguration.Analog_ChannelDelay_ms = 0;

            //We are not using insole or analog but if the configuration is not complete (no enable channels) the hardware will report error
            for (int i = 0; i < 2; i++)
            {
                _captureConfiguration.EnabledInsole[i] = false;
            }
            for (int i = 0; i < 32; i++)
            {
                _captureConfiguration.EnabledAnalogChannel[i] = false;
            }
        }
        /// <summary>
        /// Pushes the stored settings back to the device without changing them, and returns the
        /// device error instead of throwing.
        /// </summary>
        internal DeviceError SendCurrentConfiguration()
        {
            var errorCodes = SendConfiguration(_captureConfiguration);
            return errorCodes;
        }

        internal DeviceError SendConfiguration(ICaptureConfiguration captureConfiguration)
        {
            // The sensor receives the settings before any command is sent, so it holds them even
            // if the following command fails.
            _device._sensor.SetCaptureConfigurationParameters(captureConfiguration);

            DeviceError errorCodes;
            byte[] bff = null;
            // Exactly one of two commands is sent, both with a null payload. The trigger-input
            // command is sent when the external trigger is enabled, and the trigger-output command
            // otherwise. The first failing error is returned.
            if (captureConfiguration.ExternalTriggerEnabled)
            {
                errorCodes = _device.SendCommand(XCommand.CMD_EXT_TRIGGER_IN_EN, ref bff);
                if (errorCodes != DeviceError.Success) return errorCodes;
            }
            else
            {
                errorCodes = _device.SendCommand(XCommand.CMD_EXT_TRIGGER_OUT_EN, ref bff);
                if (errorCodes != DeviceError.Success) return errorCodes;
            }

            return 0;
        }

        /// <summary>
        /// The lock makes a value set by Dispose visible to event handlers running on any thread.
        /// </summary>
        private bool IsDisposing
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
        /// The finalizer passes false. Dispose(bool) treats both values alike, setting only flags.
        /// </summary>
        ~XCapture()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after an explicit Dispose keeps the finalizer from running
            // Dispose again.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposal only marks the object as disposing, which silences both event forwarders.
            // It does not stop transfers or change the device state.
            if (!_disposed)
            {
                IsDisposing = true;
                _disposed = true;
            }

        }
    }


}
