/*
 * Adapts an acquisition driver's data events and device-state checks to the system's capture
 * interface, for a device that handles four sensor channels. Every public action first asks the
 * owning device object whether it is allowed in the current state, and throws a DaqDeviceException
 * if it is not. Start and stop calls drive the driver and then update the device state. A
 * configuration object is held privately, filled with defaults at construction, overwritten field
 * by field by Configure and handed out only as copies. Each sample batch from the driver is
 * repacked into the system's larger event format, together with pending internal trigger requests
 * and battery-derived sensor states, and batches are no longer forwarded once disposal has begun.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.B.Interfaces;
using WelvoRo.DaqSys;
using SyvaVik.Common.Interfaces;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Sys.B
{
    /// <summary>
    /// Works together with its BDevice: the device object decides which actions are allowed and
    /// holds the state that these methods change, while this class does the capture work and raises
    /// the data events.
    /// </summary>
    internal class BCapture : IBCapture, IDisposable
    {
        /// <summary>
        /// Guards only _isDisposing, through the IsDisposing property, so the flag set by Dispose
        /// and read by the data handler is never accessed without the lock.
        /// </summary>
        private readonly object _isDisposingLocker = new object();
        private readonly BDevice _device;
        /// <summary>
        /// Once set to true, the driver's data handler returns at once and no further DataAvailable
        /// events are raised.
        /// </summary>
        private bool _isDisposing;
        private readonly ICaptureConfiguration _captureConfiguration;
        private SamplingRate _samplingRate;
        private bool _disposed;
        /// <summary>
        /// Four entries, one per sensor channel. The array is allocated once and handed to the
        /// device's sensor object each time capture or memory reading starts.
        /// </summary>
        private readonly bool[] _enabledSensors;
        private readonly SensorMode[] _sensorType;
        /// <summary>
        /// Set by TurnInternalTrigger_ON and cleared by the data handler when the next batch
        /// arrives, so one request marks exactly one batch with a start trigger.
        /// </summary>
        private bool _internalTriggerOnReq;
        /// <summary>
        /// Works like the start request, but marks the next batch with a stop trigger. Both
        /// requests can be consumed by the same batch.
        /// </summary>
        private bool _internalTriggerOffReq;
        /// <summary>
        /// Per-channel packet counters. They are zeroed whenever capture or sensor memory reading
        /// starts.
        /// </summary>
        private int[] _sensorRFLostPackets;
        private long[] _sensorRFReceivedPackets;

        #region Con-destructor & dispose implementation

        internal BCapture(BDevice device)
        {
            // The configuration object must exist before SetDefaultConfiguration runs, because
            // that method writes into it.
            _disposed = false;
            IsDisposing = false;
            _device = device;
            _internalTriggerOnReq = false;
            _internalTriggerOffReq = false;
            _captureConfiguration = new CaptureConfiguration();
            // Also sets the default sampling rate of 1000 Hz, which is kept alongside the
            // configuration.
            SetDefaultConfiguration();
            _sensorType = new SensorMode[4];
            _enabledSensors = new bool[4];
            _sensorRFLostPackets = new int[4];
            _sensorRFReceivedPackets = new long[4];

            // The handler is attached last, after the trigger flags and the disposal flag have
            // been initialised, because it reads both as soon as the driver raises its first
            // batch.
            _device._iWelvoRoDaq.DataAvailable += WelvoRoDaq_DataAvailable;
        }

        #endregion

        #region Interface implementation

        public void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            // The device object decides whether capture may start from its current state. If it
            // may not, nothing is changed and the else branch throws.
            if (_device.IsActionAllowed(Common.Definitions.DeviceAction.StartCapturing))
            {
                // Channel enable flags and sensor types are fetched again on every start, so they
                // reflect the sensor setup at that moment.
                _device._sensor.GetEnabledSensors(_enabledSensors);                
                _device._sensor.GetSensorType(_sensorType);
                // Any trigger request made before capture starts is dropped, so the first batch of
                // a new capture is never marked by a leftover request.
                _internalTriggerOnReq = false;
                _internalTriggerOffReq = false;               

                for (int i = 0; i < 4; i++)
                {
                    _sensorRFLostPackets[i] = 0;
                    _sensorRFReceivedPackets[i] = 0;
                }

                try
                {
                    // Any driver failure is replaced by a DaqDeviceException without the inner
                    // exception. Because the throw comes first, the device state stays as it was.
                    _device._iWelvoRoDaq.StartCapturing();
                }
                catch (Exception)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing);
                }

                // The state becomes Capturing only after the driver has started, so later
                // IsActionAllowed checks see the new state.
                _device.State = DeviceState.Capturing;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        public void StopFromSensorADC()
        {
            if (_device.IsActionAllowed(Common.Definitions.DeviceAction.StopCapturing))
            {
                try
                {
                    // If the driver fails to stop, the exception is rethrown as
                    // unableToStopCapturing and the state stays Capturing.
                    _device._iWelvoRoDaq.StopCapturing();
                }
                catch (Exception)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing);
                }                              

                _device.State = DeviceState.Idle;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        public void StartFromSensorMemory(bool isFromRestartCall, bool isMemorySelectiveReading, int memorySelectiveTrial)
        {
            // No driver call is made here. Starting a memory read only resets the counters,
            // refreshes the sensor setup and moves the device into the ReadingSensorMemory state.
            if (_device.IsActionAllowed(Common.Definitions.DeviceAction.StartReadingSensorMemory))
            {
                for (int i = 0; i < 4; i++)
                {
                    _sensorRFLostPackets[i] = 0;
                    _sensorRFReceivedPackets[i] = 0;
                }

                _device._sensor.GetEnabledSensors(_enabledSensors);
                _device._sensor.GetSensorType(_sensorType);                

                _device.State = DeviceState.ReadingSensorMemory;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        public void StopFromSensorMemory(bool isFromRestartCall)
        {
            // Leaving memory reading only returns the device state to Idle.
            if (_device.IsActionAllowed(Common.Definitions.DeviceAction.StopReadingSensorMemory))
            {
                _device.State = DeviceState.Idle;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        public IBSensorMemoryStatus SensorsMemoryStatus()
        {
            // Uses the same permission as starting a memory read, so the status can be queried
            // only in the states where a read could begin.
            if (!_device.IsActionAllowed(Common.Definitions.DeviceAction.StartReadingSensorMemory))
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

            // Returns a fresh status object with all counts zero and no trial durations, whatever
            // the sensors hold.
            IBSensorMemoryStatus sensorsMemoryStatus = new Definitions.BSensorMemoryStatus
            {
                ResidualRecTime_sec = 0,
                SavedTrialsNumber = 0,
                SavedTrialsExtendedNumber = 0,
                UsedMemorySpaceInPercent = 0,
                SavedTrialsDuration_sec = null,
                SensorSupportsSelectiveMemoryReading = false
            };

            return sensorsMemoryStatus;
        }

        /// <summary>
        /// The BLE sensors report no hardware or firmware versions, so the entry of each sensor
        /// the device holds says that no information is available.
        /// </summary>
        public ISensorInfoData[] SensorsInfoData()
        {
            // A new array with new entries is built on each call, sized by the device's sensor
            // maximum rather than by the four local channels.
            var sensorsInfoData = new ISensorInfoData[BDevice.MaxSensors];
            for (int i = 0; i < sensorsInfoData.Length; i++)
            {
                sensorsInfoData[i] = new SensorInfoData
                {
                    HardwareVersion = new Common.Definitions.Version(0, 0, 0),
                    FirmwareAVersion = new Common.Definitions.Version(0, 0, 0),
                    FirmwareBVersion = new Common.Definitions.Version(0, 0, 0),
                    InfoAvailable = false
                };
            }
            return sensorsInfoData;
        }

        public void Configure(ICaptureConfiguration captureConfiguration, SamplingRate samplingRate)
        {
            // Configuration is accepted only in device states that allow ConfigureCapture.
            // Otherwise the stored values stay unchanged and the method throws.
            if (_device.IsActionAllowed(DeviceAction.ConfigureCapture))
            {
                // The sampling rate is stored separately from the configuration object and is not
                // part of what Configuration returns.
                this._samplingRate = samplingRate;
                // Values are copied into the held instance rather than keeping the caller's
                // reference, so later changes the caller makes to its own object do not reach this
                // class. A null argument throws NullReferenceException at this first read.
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
                // Assumes the caller's EnabledInsole has at least two entries.
                for (int i = 0; i < 2; i++)
                {
                    _captureConfiguration.EnabledInsole[i] = captureConfiguration.EnabledInsole[i];
                }
                // The analog channel flags are reset rather than copied from the argument, so
                // after Configure the stored flags are all false whatever the caller passed.
                for (int i = 0; i < 32; i++)
                {
                    _captureConfiguration.EnabledAnalogChannel[i] = false;
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        public ICaptureConfiguration Configuration()
        {
            if (_device.IsActionAllowed(DeviceAction.GetCaptureConfiguration))
            {
                // Builds a copy, so a caller that edits the returned object does not change the
                // stored configuration. The nested initializers for the transducer groups carry no
                // new, so C# sets properties on the objects that CaptureConfiguration's
                // constructor already created. If those were null, this would throw.
                ICaptureConfiguration captureConfiguration = new CaptureConfiguration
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
                    FootSwATransducerEnabled =
                    {
                        T_A = _captureConfiguration.FootSwATransducerEnabled.T_A,
                        T_1 = _captureConfiguration.FootSwATransducerEnabled.T_1,
                        T_5 = _captureConfiguration.FootSwATransducerEnabled.T_5,
                        T_T = _captureConfiguration.FootSwATransducerEnabled.T_T
                    },
                    FootSwBTransducerEnabled =
                    {
                        T_A = _captureConfiguration.FootSwBTransducerEnabled.T_A,
                        T_1 = _captureConfiguration.FootSwBTransducerEnabled.T_1,
                        T_5 = _captureConfiguration.FootSwBTransducerEnabled.T_5,
                        T_T = _captureConfiguration.FootSwBTransducerEnabled.T_T
                    },
                    FootSwATransducerThreshold =
                    {
                        T_A = _captureConfiguration.FootSwATransducerThreshold.T_A,
                        T_1 = _captureConfiguration.FootSwATransducerThreshold.T_1,
                        T_5 = _captureConfiguration.FootSwATransducerThreshold.T_5,
                        T_T = _captureConfiguration.FootSwATransducerThreshold.T_T
                    },
                    FootSwBTransducerThreshold =
                    {
                        T_A = _captureConfiguration.FootSwBTransducerThreshold.T_A,
                        T_1 = _captureConfiguration.FootSwBTransducerThreshold.T_1,
                        T_5 = _captureConfiguration.FootSwBTransducerThreshold.T_5,
                        T_T = _captureConfiguration.FootSwBTransducerThreshold.T_T
                    },
                    Analog_VoltageFullScale = _captureConfiguration.Analog_VoltageFullScale,
                    Analog_TriggerMode = _captureConfiguration.Analog_TriggerMode,
                    Analog_ChannelDelay_ms = _captureConfiguration.Analog_ChannelDelay_ms,
                    Insole_RfProtocol = _captureConfiguration.Insole_RfProtocol,
                    Insole_AccelerometerFullScale = _captureConfiguration.Insole_AccelerometerFullScale,
                    Insole_GyroscopeFullScale = _captureConfiguration.Insole_GyroscopeFullScale
                };
                // The two insole flags and thirty-two analog flags are copied element by element
                // into the new object's own arrays.
                for (int i = 0; i < 2; i++)
                {
                    captureConfiguration.EnabledInsole[i] = _captureConfiguration.EnabledInsole[i];
                }
                for (int i = 0; i < 32; i++)
                {
                    captureConfiguration.EnabledAnalogChannel[i] = _captureConfiguration.EnabledAnalogChannel[i];
                }
                return captureConfiguration;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Only records the request. The stop trigger is reported in the next data batch, at its
        /// last scan.
        /// </summary>
        public void TurnInternalTrigger_OFF()
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                _internalTriggerOffReq = true;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
                
        }

        /// <summary>
        /// Only records the request. The start trigger is reported in the next data batch, at scan
        /// 0. Repeated calls before that batch collapse into a single request.
        /// </summary>
        public void TurnInternalTrigger_ON()
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                _internalTriggerOnReq = true;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }                
        }

        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        public event EventHandler<WB_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;

        /// <summary>
        /// Runs for each batch the driver raises. It converts the batch into the system's event
        /// format and raises DataAvailable, or does nothing when the batch is empty or disposal has
        /// started.
        /// </summary>
        private void WelvoRoDaq_DataAvailable(object sender, WelvoRo.DaqSys.EventArgs.DataAvailableEventArgs picoEventArgs)
        {
            // A zero or negative scan count would give unusable array sizes, so such batches are
            // dropped without raising an event.
            if (picoEventArgs.ScanNumber <= 0 || IsDisposing)
                return;

            int scanNumber = picoEventArgs.ScanNumber;
            
            // Arrays are sized for 18 sensors and for the full scan count. Only the first four EMG
            // rows and sensor states are filled below, so the other rows keep their default zeros.
            // StopTriggerScan points at the last scan, for example 99 for a batch of 100, and is
            // reported only when StopTriggerDetected is set.
            DataAvailableEventArgs daqCaptureEventArgs = new DataAvailableEventArgs
            {
                ScanNumber = scanNumber,
                EmgSamples = new float[18, scanNumber],
                AccelerometerSamples = new float[18, 3, scanNumber],
                ImuSamples = new float[18, 4, scanNumber],
                GyroscopeSamples = new float[18, 3, scanNumber],
                MagnetometerSamples = new float[18, 3, scanNumber],
                FootSwSamples = new float[2, scanNumber],
                FootSwRawSamples = new float[2, 4, scanNumber],
                FootSwSensorStates = new short[2],
                DataTransferRate = 1,
                SyncSamples = new float[scanNumber],
                UsbLowPerformance = false,
                StartTriggerDetected = false,
                StartTriggerScan = 0,
                StopTriggerDetected = false,
                StopTriggerScan = scanNumber - 1,
                StartInsoleTriggerDetected = false,
                StopInsoleTriggerDetected = false,
                StartInsoleTriggerScan = 0,
                StopInsoleTriggerScan = 0,
                StartInsoleImuTriggerDetected = false,
                StopInsoleImuTriggerDetected = false,
                StartInsoleImuTriggerScan = 0,
                StopInsoleImuTriggerScan = 0,
                StartAnalogTriggerDetected = false,
                StopAnalogTriggerDetected = false,
                StartAnalogTriggerScan = 0,
                StopAnalogTriggerScan = 0,
                UsbLostPackets = 0,
                SensorStates = new short[18],
                Reserved_A = new int[scanNumber],
                Reserved_B = null,
                RemoteControlEvents = new UInt16[scanNumber],
                RemoteControlState = 0,
                InsoleScanNumber = 0,
                InsoleImuScanNumber = 0,
                InsoleSamples = null,
                InsoleImuSamples = null,
                InsoleAccelerometerSamples = null,
                InsoleGyroscopeSamples = null,
                InsoleStates = null,
                AnalogScanNumber = 0,
                AnalogSamples = null,
                AnalogStates = null
            };            

            // Each pending request is consumed by the batch that sees it. Its flag is cleared
            // before the event is raised, so the trigger appears in one batch only.
            if (_internalTriggerOnReq)
            {
                _internalTriggerOnReq = false;
                daqCaptureEventArgs.StartTriggerDetected = true;                
            }
            if (_internalTriggerOffReq)
            {
                _internalTriggerOffReq = false;
                daqCaptureEventArgs.StopTriggerDetected = true;               
            }
            for (int i = 0; i < 4; i++)
            {
                // Copies driver row i into EMG row i for every scan of the batch. The driver's
                // Samples array must have at least four rows and ScanNumber columns.
                for (int j = 0; j < picoEventArgs.ScanNumber; j++)
                {
                    daqCaptureEventArgs.EmgSamples[i, j] = picoEventArgs.Samples[i, j];
                }
                // The battery level takes the low four bits (0 to 15), and bit value 16 is then
                // set on top. For example, a battery reading of 70 gives level 11, and 11 | 16 =
                // 27.
                daqCaptureEventArgs.SensorStates[i] = ConvertBatteryValue(picoEventArgs.BatteryLevel[i]);
                daqCaptureEventArgs.SensorStates[i] |= 16;
            }
            // Raised synchronously on the thread that delivered the driver event. If nobody
            // subscribes, the batch is built and then discarded.
            DataAvailable?.Invoke(this, daqCaptureEventArgs);
        }

        internal void SensorMemoryDataProcessInitialize()
        {          
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets the configuration and sampling rate to their defaults. The constructor calls it,
        /// and Configure later overwrites the same fields.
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

            // The sampling rate lives in its own field, not in the configuration object.
            _samplingRate = SamplingRate.Hz_1000;
            _captureConfiguration.Insole_RfProtocol = InsoleRfProtocol.BT_PROTOCOL;
            _captureConfiguration.Insole_AccelerometerFullScale = AccelerometerFullScale.g_2;
            _captureConfiguration.Insole_GyroscopeFullScale = GyroscopeFullScale.dps_250;            
            _captureConfiguration.Analog_TriggerMode = AnalogTriggerMode.NoTrigger;
            _captureConfiguration.Analog_VoltageFullScale = VoltageFullScale.volt_5;
            _captureConfiguration.Analog_ChannelDelay_ms = 0;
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
        /// Maps a battery reading to one of sixteen equal bands of 6.25 across 0 to 100. Because
        /// the input is an int, 6 gives 0, 7 gives 1, 50 gives 8 and 100 or more gives 15. Negative
        /// values give 0, and values above 100 give 15.
        /// </summary>
        private short ConvertBatteryValue(int batteryVal)
        {
            short level;

            // The first bound is a double literal and the rest are floats. In either case the int
            // is widened before the comparison, so the result is the same.
            if (batteryVal < 6.25) { level = 0;}
            else if (batteryVal < 12.5f) { level = 1; }
            else if (batteryVal < 18.75f) { level = 2; }
            else if (batteryVal < 25f) { level = 3; }
            else if (batteryVal < 31.25f) { level = 4; }
            else if (batteryVal < 37.5f) { level = 5;}
            else if (batteryVal < 43.75f) { level = 6;}
            else if (batteryVal < 50f) { level = 7; }
            else if (batteryVal < 56.25f) { level = 8; }
            else if (batteryVal < 62.5f) { level = 9; }
            else if (batteryVal < 68.75f) { level = 10; }
            else if (batteryVal < 75f) {level = 11;}
            else if (batteryVal < 81.25f) {level = 12; }
            else if (batteryVal < 87.5f) { level = 13; }
            else if (batteryVal < 93.75f) { level = 14; }
            else { level = 15; }

            return level;
        }
        #endregion

        #region IDisposing interface implementation

        /// <summary>
        /// Read by the data handler and written by Dispose, with every access under
        /// _isDisposingLocker.
        /// </summary>
        private bool IsDisposing
        {
            get
            {
                lock (_isDisposingLocker)
                {
                    return _isDisposing;
                }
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
        /// The finalizer takes the same path as Dispose, so the data handler stops forwarding even
        /// if Dispose was never called.
        /// </summary>
        ~BCapture()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Once Dispose has run, the finalizer is not needed, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs only once. Later calls, or the finalizer after an explicit Dispose, find
            // _disposed set and do nothing. The disposing argument does not change what is done.
            if (!_disposed)
            {
                // Setting this flag is what makes the data handler drop batches that arrive after
                // disposal.
                IsDisposing = true;
                _disposed = true;
            }
        }

        #endregion
    }
}
