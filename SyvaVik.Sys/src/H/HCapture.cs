/*
 * Controls data capture on an HDevice in two ways: live streaming through the device's
 * DataTransfer, and reading back a recorded trial through its SensorMemoryDataTransfer. Each
 * public operation first asks the device whether the action is allowed in its current state and
 * throws a DaqDeviceException with ActionNotAllowedInTheCurrentDeviceState if not; starts and
 * stops also move the device State between Idle, Capturing and ReadingSensorMemory. A private
 * capture configuration starts out with defaults, is replaced field by field by Configure after it
 * has been pushed to the sensor, and is read back as a copy by Configuration. Two internal
 * handlers re-raise incoming data batches as this object's own events until disposal begins, and
 * the flag that stops them is read and written under a lock.
 */
#region Using Directives

using System;

using SyvaVik.Common.Definitions;

using SyvaVik.Common.Exceptions;

using SyvaVik.Common.Interfaces;

using SyvaVik.Sys.H.Definitions;

using SyvaVik.Sys.H.Interfaces;

#endregion

namespace SyvaVik.Sys.H
{
    /// <summary>
    /// Uses the owning device's DataTransfer, SensorMemoryDataTransfer and _sensor objects rather
    /// than holding its own, and Dispose calls nothing on any of them.
    /// </summary>
    internal class HCapture : IHCapture

    {
        #region Private Fields

        /// <summary>
        /// Every operation goes through this device for its state check, its transfers and its
        /// sensor; it is set once in the constructor.
        /// </summary>
        private readonly HDevice _device;

        /// <summary>
        /// Guards _isDisposing, which is reached only through the IsDisposing property.
        /// </summary>
        private readonly object _isDisposingLocker = new object();

        private bool _isDisposing = default(bool);

        /// <summary>
        /// The reference is readonly but its contents change in place through Configure and
        /// SetDefaultConfiguration, which is why Configuration hands out a copy instead of this
        /// object.
        /// </summary>
        private readonly ICaptureConfiguration _captureConfiguration;

        /// <summary>
        /// Makes the body of Dispose(bool) run once; unlike _isDisposing, it is not read or written
        /// under the lock.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Four-entry buffers that the sensor refills on each StartFromSensorADC call; nothing else
        /// in this class reads them.
        /// </summary>
        private readonly bool[] _enabledSensors;

        private readonly SensorMode[] _sensorType;

        #endregion




        /// <summary>
        /// SetDefaultConfiguration writes into _captureConfiguration, so it must run after that
        /// object is created; the sensor buffers are not used there and can be allocated
        /// afterwards.
        /// </summary>
        internal HCapture(HDevice device)

        {
            _disposed = false;

            IsDisposing = false;

            _device = device;

            _captureConfiguration = new CaptureConfiguration();

            SetDefaultConfiguration();

            _sensorType = new SensorMode[4];

            _enabledSensors = new bool[4];
        }




        #region IHCapture Members

        /// <summary>
        /// Both transfers are stopped first so that only the ADC stream runs after the start. If
        /// the start fails, both transfers stay stopped and the device State is left as it was.
        /// </summary>
        public void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            if (_device.IsActionAllowed(DeviceAction.StartCapturing))
            {
                _device.DataTransfer.Stop();
                _device.SensorMemoryDataTransfer.Stop();

                // Takes a fresh snapshot of which sensors are enabled and of their types, filling
                // the existing arrays in place.
                _device._sensor.GetEnabledSensors(_enabledSensors);
                _device._sensor.GetSensorType(_sensorType);

                // Streams with the stored configuration as it stands, so any change has to go
                // through Configure before this call.
                DeviceError result = _device.DataTransfer.Start(_captureConfiguration, dataAvailableEventPeriod);
                if (result != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing, result);
                }

                _device.State = DeviceState.Capturing;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Stops only the live DataTransfer; the sensor-memory transfer is left as it is.
        /// </summary>
        public void StopFromSensorADC()
        {
            if (_device.IsActionAllowed(DeviceAction.StopCapturing))
            {
                _device.DataTransfer.Stop();

                _device.State = DeviceState.Idle;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }





        /// <summary>
        /// Besides the trial id and output rate, the memory read receives the stored external-event
        /// level, the configured insole gyroscope full scale and the sensor's own gyroscope full
        /// scale. As with the ADC start, both transfers are stopped first, and the device state
        /// changes only after a successful start.
        /// </summary>
        public void StartFromSensorMemory(int trialId, SamplingRate outputRate)
        {
            if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                _device.DataTransfer.Stop();
                _device.SensorMemoryDataTransfer.Stop();

                DeviceError result = _device.SensorMemoryDataTransfer.Start(
                                                                                trialId,
                                                                                outputRate,
                                                                                _captureConfiguration.ExternalEventActiveLevel,
                                                                                _captureConfiguration.Insole_GyroscopeFullScale,
                                                                                _device._sensor._gyroscopeFullScale
                                                                            );

                if (result != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, result);
                }

                _device.State = DeviceState.ReadingSensorMemory;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }



        /// <summary>
        /// The isFromRestartCall argument is not read here; stopping works the same way in every
        /// case.
        /// </summary>
        public void StopFromSensorMemory(bool isFromRestartCall)
        {
            if (_device.IsActionAllowed(DeviceAction.StopReadingSensorMemory))
            {
                _device.SensorMemoryDataTransfer.Stop();

                _device.State = DeviceState.Idle;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }





        /// <summary>
        /// The new configuration is sent to the sensor first, and the stored copy is updated only
        /// after the send returns Success. The values are copied one by one rather than by keeping
        /// a reference, so later changes to the caller's object do not reach the stored
        /// configuration.
        /// </summary>
        public void Configure(ICaptureConfiguration captureConfiguration)
        {
            if (_device.IsActionAllowed(DeviceAction.ConfigureCapture))
            {
                DeviceError result = SendConfiguration(captureConfiguration);

                if (result != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, result);
                }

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

                // The nested enabled and threshold objects are updated member by member inside the
                // stored configuration's existing instances, not replaced.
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

                // The caller's EnabledInsole must hold at least 2 entries and EnabledAnalogChannel
                // at least 32, or the indexing fails after the sensor has already received the
                // configuration.
                for (int i = 0; i < 2; i++)
                    _captureConfiguration.EnabledInsole[i] = captureConfiguration.EnabledInsole[i];

                for (int i = 0; i < 32; 
                    i++)
                    _captureConfiguration.EnabledAnalogChannel[i] = captureConfiguration.EnabledAnalogChannel[i];
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Returns a new CaptureConfiguration filled from the stored values, so editing the result
        /// changes nothing until it is passed back to Configure.
        /// </summary>
        public ICaptureConfiguration Configuration()
        {

            if (_device.IsActionAllowed(DeviceAction.GetCaptureConfiguration))
            {
                ICaptureConfiguration cc = new CaptureConfiguration();

                cc.ExternalTriggerEnabled = _captureConfiguration.ExternalTriggerEnabled;
                cc.ExternalTriggerActiveLevel = _captureConfiguration.ExternalTriggerActiveLevel;
                cc.ExternalTriggerStopDisabled = _captureConfiguration.ExternalTriggerStopDisabled;
                cc.ExternalEventActiveLevel = _captureConfiguration.ExternalEventActiveLevel;
                cc.FootSwProtocol = _captureConfiguration.FootSwProtocol;
                cc.IMU_AcqPType = _captureConfiguration.IMU_AcqPType;
                cc.IMU_AcqXType = _captureConfiguration.IMU_AcqXType;
                cc.IMU_AcqBType = _captureConfiguration.IMU_AcqBType;
                cc.EMG_AcqPType = _captureConfiguration.EMG_AcqPType;
                cc.EMG_AcqXType = _captureConfiguration.EMG_AcqXType;
                cc.EMG_AcqBType = _captureConfiguration.EMG_AcqBType;
                cc.EMG_IMU_AcqXType = _captureConfiguration.EMG_IMU_AcqXType;
                cc.Insole_BtAcqType = _captureConfiguration.Insole_BtAcqType;
                cc.Insole_RfAcqType = _captureConfiguration.Insole_RfAcqType;
                cc.Analog_AcqType = _captureConfiguration.Analog_AcqType;
                cc.FootSwATransducerEnabled.T_A = _captureConfiguration.FootSwATransducerEnabled.T_A;
                cc.FootSwATransducerEnabled.T_1 = _captureConfiguration.FootSwATransducerEnabled.T_1;
                cc.FootSwATransducerEnabled.T_5 = _captureConfiguration.FootSwATransducerEnabled.T_5;
                cc.FootSwATransducerEnabled.T_T = _captureConfiguration.FootSwATransducerEnabled.T_T;
                cc.FootSwBTransducerEnabled.T_A = _captureConfiguration.FootSwBTransducerEnabled.T_A;
                cc.FootSwBTransducerEnabled.T_1 = _captureConfiguration.FootSwBTransducerEnabled.T_1;
                cc.FootSwBTransducerEnabled.T_5 = _captureConfiguration.FootSwBTransducerEnabled.T_5;
                cc.FootSwBTransducerEnabled.T_T = _captureConfiguration.FootSwBTransducerEnabled.T_T;
                cc.FootSwATransducerThreshold.T_A = _captureConfiguration.FootSwATransducerThreshold.T_A;
                cc.FootSwATransducerThreshold.T_1 = _captureConfiguration.FootSwATransducerThreshold.T_1;
                cc.FootSwATransducerThreshold.T_5 = _captureConfiguration.FootSwATransducerThreshold.T_5;
                cc.FootSwATransducerThreshold.T_T = _captureConfiguration.FootSwATransducerThreshold.T_T;
                cc.FootSwBTransducerThreshold.T_A = _captureConfiguration.FootSwBTransducerThreshold.T_A;
                cc.FootSwBTransducerThreshold.T_1 = _captureConfiguration.FootSwBTransducerThreshold.T_1;
                cc.FootSwBTransducerThreshold.T_5 = _captureConfiguration.FootSwBTransducerThreshold.T_5;
                cc.FootSwBTransducerThreshold.T_T = _captureConfiguration.FootSwBTransducerThreshold.T_T;
                cc.Analog_VoltageFullScale = _captureConfiguration.Analog_VoltageFullScale;
                cc.Analog_TriggerMode = _captureConfiguration.Analog_TriggerMode;
                cc.Analog_ChannelDelay_ms = _captureConfiguration.Analog_ChannelDelay_ms;
                cc.Insole_RfProtocol = _captureConfiguration.Insole_RfProtocol;
                cc.Insole_AccelerometerFullScale = _captureConfiguration.Insole_AccelerometerFullScale;
                cc.Insole_GyroscopeFullScale = _captureConfiguration.Insole_GyroscopeFullScale;

                // These are the same fixed counts that Configure uses: 2 insoles and 32 analog
                // channels.
                for (int i = 0; i < 2; i++)
                    cc.EnabledInsole[i] = _captureConfiguration.EnabledInsole[i];

                for (int i = 0; i < 32; i++)
                    cc.EnabledAnalogChannel[i] = _captureConfiguration.EnabledAnalogChannel[i];

                return cc;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

        }




        /// <summary>
        /// Only raises a stop-request flag on the DataTransfer; unlike TurnInternalTrigger_ON, it
        /// sends no device command from here.
        /// </summary>
        public void TurnInternalTrigger_OFF()
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                _device.DataTransfer._isStopTriggerRequested = true;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// The start-request flag is set before CMD_INT_TRIGGER_ON is sent, and it stays set even
        /// when the command returns an error and this method throws.
        /// </summary>
        public void TurnInternalTrigger_ON()
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                _device.DataTransfer._isStartTriggerRequested = true;

                byte[] inDataBuffer = null;

                DeviceError result = _device.SendCommand(HCommand.CMD_INT_TRIGGER_ON, ref inDataBuffer);

                if (result != DeviceError.Success)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, result);
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }





        #endregion

        #region IDisposable Members

        /// <summary>
        /// Raised by DataTransferDataAvailable with this HCapture as the sender.
        /// </summary>
        public event EventHandler<DataAvailableEventArgs> DataAvailable;

        /// <summary>
        /// Raised by SensorMemoryDataTransferDataAvailable with this HCapture as the sender.
        /// </summary>
        public event EventHandler<WH_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;



        /// <summary>
        /// Batches without scans, and all batches once disposal has begun, are dropped.
        /// </summary>
        internal void DataTransferDataAvailable(object sender, DataAvailableEventArgs e)
        {
            if (e.ScanNumber <= 0 || IsDisposing)
                return;
            // With no subscribers, the null-conditional call makes the batch simply disappear.
            DataAvailable?.Invoke(this, e);
        }

        /// <summary>
        /// Unlike the live handler, this one forwards a batch whatever it contains, and drops it
        /// only once disposal has begun.
        /// </summary>
        internal void SensorMemoryDataTransferDataAvailable(object sender, WH_SensorMemoryDataAvailableEventArgs e)
        {
            if (IsDisposing)
                return;


            if (SensorMemoryDataAvailable != null)
                SensorMemoryDataAvailable(this, e);
        }








        /// <summary>
        /// Resets only the stored copy; the sensor is not told until SendCurrentConfiguration or
        /// Configure runs. By default every foot-switch transducer is enabled with a threshold of
        /// 20, while both insoles and all 32 analog channels are disabled.
        /// </summary>
        internal void SetDefaultConfiguration()
        {
            _captureConfiguration.ExternalTriggerEnabled = false;
            _captureConfiguration.ExternalTriggerActiveLevel = 0;
            _captureConfiguration.ExternalTriggerStopDisabled = false;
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

            _captureConfiguration.FootSwATransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_T = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_T = 20;

            _captureConfiguration.Insole_RfProtocol = InsoleRfProtocol.BT_PROTOCOL;
            _captureConfiguration.Insole_AccelerometerFullScale = AccelerometerFullScale.g_2;
            _captureConfiguration.Insole_GyroscopeFullScale = GyroscopeFullScale.dps_250;

            _captureConfiguration.Analog_TriggerMode = AnalogTriggerMode.NoTrigger;
            _captureConfiguration.Analog_VoltageFullScale = VoltageFullScale.volt_5;
            _captureConfiguration.Analog_ChannelDelay_ms = 0;

            for (int i = 0; i < 2; i++)
                _captureConfiguration.EnabledInsole[i] = false;

            for (int i = 0; i < 32; i++)
                _captureConfiguration.EnabledAnalogChannel[i] = false;
        }

        /// <summary>
        /// Pushes the stored configuration as it stands, for example after SetDefaultConfiguration
        /// has reset it.
        /// </summary>
        internal DeviceError SendCurrentConfiguration()
        {
            DeviceError result = SendConfiguration(_captureConfiguration);

            return result;
        }


        /// <summary>
        /// Hands the whole configuration to the sensor and reports Success whenever that call
        /// returns; an exception from the sensor call propagates to the caller.
        /// </summary>
        internal DeviceError SendConfiguration(ICaptureConfiguration captureConfiguration)
        {
            _device._sensor.SetCaptureConfigurationParameters(captureConfiguration);

            return DeviceError.Success;
        }








        /// <summary>
        /// Reads and writes go through the lock, so the data handlers see the value that Dispose
        /// sets even when they run on another thread.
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
        /// The finalizer and Dispose() take the same path, because Dispose(bool) does not act on
        /// its disposing argument.
        /// </summary>
        ~HCapture()
        {
            Dispose(false);
        }

        /// <summary>
        /// Finalization is suppressed only after Dispose(true) has set the flags.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting IsDisposing makes both data handlers stop forwarding batches, and _disposed
        /// turns any later call into a no-op. Event subscribers are not detached, and the transfers
        /// are not stopped here.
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
