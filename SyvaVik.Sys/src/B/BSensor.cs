/*
 * Keeps the state of a wearable device's built-in IMUs in four-slot arrays: an enabled flag, a
 * sensor mode, an accelerometer full scale and a gyroscope full scale. Sensor n lives at index n -
 * 1. Most public operations first ask the owning BDevice whether the action is allowed in its
 * current state, and some also ask whether a conditioned functionality is available; if not, they
 * throw DaqDeviceException. Sensor numbers are 1-based, and 0 means all sensors. Numbers above the
 * device's InstalledSensors or below zero are silently ignored by some methods and rejected with
 * WrongSensorNumber by others. Internal methods let the device copy out the enabled flags and
 * modes and set the acquisition types, which are static and so shared by every instance.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.B.Interfaces;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Sys.B {
  /// <summary>
  /// Sensors means the IMU embedded inside the wearable device
  /// </summary>
  internal class BSensor : IBSensor, IDisposable {    
    #region private fields
    /// <summary>
    /// Size of every per-sensor array, so valid slot indexes are 0 to 3 and sensor numbers map to
    /// them as number minus one.
    /// </summary>
    private const int MaxIMUs = 4;
    /// <summary>
    /// Read and written only through IsDisposing, which takes _isDisposingLocker around each
    /// access; _disposed is not guarded by the lock.
    /// </summary>
    private bool _isDisposing;
    private bool _disposed;
    private readonly object _isDisposingLocker = new object();
    #endregion
       
    #region internal fields
    /// <summary>
    /// Enabled flag per IMU slot, copied out by GetEnabledSensors.
    /// </summary>
    internal readonly bool[] _enabledSensors;
    internal readonly AccelerometerFullScale[] _accelerometerFullScale;
    internal readonly GyroscopeFullScale[] _gyroscopeFullScale;
    /// <summary>
    /// Sensor mode per slot, copied out by GetSensorType and reported by Configuration.
    /// </summary>
    private readonly SensorMode[] _sensorType;
    #endregion 

    #region private readonly
    /// <summary>
    /// Owning device, consulted for IsActionAllowed, InstalledSensors and its conditioned
    /// functionalities before each gated operation.
    /// </summary>
    private readonly BDevice _device;
    #endregion

    #region ctor and dtor
    internal BSensor(BDevice device) {
      _disposed = false;
      IsDisposing = false;
      _device = device;

      _enabledSensors = new bool[MaxIMUs];

      _sensorType = new SensorMode[MaxIMUs];
      _accelerometerFullScale = new AccelerometerFullScale[MaxIMUs];
      _gyroscopeFullScale = new GyroscopeFullScale[MaxIMUs];

      // Every slot starts disabled, in EMG_SENSOR mode, at g_2 and dps_1000; Configuration reports
      // these values for an installed sensor until Configure changes them.
      for (int i = 0; i < MaxIMUs; i++) {
        _enabledSensors[i] = false;
        _sensorType[i] = SensorMode.EMG_SENSOR;
        _accelerometerFullScale[i] = AccelerometerFullScale.g_2;
        _gyroscopeFullScale[i] = GyroscopeFullScale.dps_1000;
      }

      // The acquisition types are static, so constructing any new BSensor resets them for all
      // instances to Emg_1kHz and RawAccGyroMagData_400Hz.
      _emgAcqType = EmgAcqBType.Emg_1kHz;
      
      _imuAcqType = ImuAcqBType.RawAccGyroMagData_400Hz;
    }
    
    /// <summary>
    /// Finalizer path: Dispose(false) sets the disposal flags, which is all the disposal logic this
    /// class has.
    /// </summary>
    ~BSensor() {
      Dispose(false);
    }
    #endregion
    #region public methods

    /// <summary>
    /// Enables the selected Sensor of the device.
    /// </summary>
    /// <param name="sensor">Selects one Sensor. 0:Enables all the device's Sensors.</param>
    public void Enable(int sensor) {
      // The permission check comes first, so a disallowed device state throws even when the sensor
      // number is out of range.
      if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor)) {
        var numberOfSensors = _device.InstalledSensors;
        // Out-of-range numbers return without an error; for example, with 2 installed sensors,
        // Enable(3) and Enable(-1) change nothing.
        if (sensor > numberOfSensors || sensor < 0)
          return;

        // 0 enables only slots 0 to InstalledSensors - 1; with 2 installed sensors, slots 2 and 3
        // keep their previous flag.
        if (sensor == 0) {
          for (var i = 0; i < numberOfSensors; ++i)
            _enabledSensors[i] = true;
        }
        else {
          _enabledSensors[sensor - 1] = true;
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Disables sensor for the device.
    /// </summary>
    /// <param name="sensor">Sensor which is assign by the device to disable</param>
    public void Disable(int sensor) {
      if (_device.IsActionAllowed(DeviceAction.EnableDisableSensor)) {
        var numberOfSensors = _device.InstalledSensors;
        if (sensor > numberOfSensors || sensor < 0)
          return;

        // Unlike Enable, 0 clears all four slots, not only the installed ones.
        if (sensor == 0) {
          for (var j = 0; j < MaxIMUs; ++j)
            _enabledSensors[j] = false;
        }
        else {
          _enabledSensors[sensor - 1] = false;
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Disables all the device's senors no matter what the number of detected sensors is.
    /// </summary>
    public void DisableAllDeviceSensors() {
      // Has no permission check and no device query, so it clears all four slots in any device
      // state, like the internal DisableAllSensors.
      for (int s = 0; s < MaxIMUs; ++s) {
        _enabledSensors[s] = false;
      }
    }

    /// <summary>
    /// Sets the configuration of the selected Sensor.
    /// </summary>
    /// <param name="sensorConfiguration">Struct which stores sensor's configuration</param>
    /// <param name="sensor">Sensor to set the configuration. 0:Sets the configuration to all the device's sensors</param>
    public void Configure(ISensorConfiguration sensorConfiguration, int sensor) {
      if (_device.IsActionAllowed(DeviceAction.ConfigureSensor)) {
        // All three fields are validated before the sensor number is looked at, so an enum value
        // outside the listed cases throws even when the sensor number would have been ignored.
        switch (sensorConfiguration.SensorMode) {
          case SensorMode.ANALOG_GP_SENSOR:
          case SensorMode.EMG_SENSOR:
          case SensorMode.EMG_ACC_SENSOR:
          case SensorMode.EMG_INERTIAL_SENSOR:
          case SensorMode.INERTIAL_SENSOR:
          case SensorMode.FSW_SENSOR:
          break;
          default:
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor,
              DeviceError.WrongSensorConfigurationSensorType);
        }

        switch (sensorConfiguration.AccelerometerFullScale) {
          case AccelerometerFullScale.g_2:
          case AccelerometerFullScale.g_4:
          case AccelerometerFullScale.g_8:
          case AccelerometerFullScale.g_16:
            break;
          default:
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor,
              DeviceError.WrongSensorConfigurationAccelerometerFullScale);
        }

        switch (sensorConfiguration.GyroscopeFullScale) {
          case GyroscopeFullScale.dps_250:
          case GyroscopeFullScale.dps_500:
          case GyroscopeFullScale.dps_1000:
          case GyroscopeFullScale.dps_2000:
            break;
          default:
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor,
              DeviceError.WrongSensorConfigurationGyroscopeFullScale);
        }

        var numberOfSensors = _device.InstalledSensors;
        // A valid configuration with an out-of-range sensor number returns without error and
        // stores nothing.
        if (sensor > numberOfSensors || sensor < 0)
          return;

        // 0 writes all four slots, including those beyond InstalledSensors, unlike Enable, which
        // stops at the installed count.
        if (sensor == 0) {
          for (var i = 0; i < MaxIMUs; ++i) {
            _sensorType[i] = sensorConfiguration.SensorMode;
            _accelerometerFullScale[i] = sensorConfiguration.AccelerometerFullScale;
            _gyroscopeFullScale[i] = sensorConfiguration.GyroscopeFullScale;
          }
        }
        else {
          _sensorType[sensor - 1] = sensorConfiguration.SensorMode;
          _accelerometerFullScale[sensor - 1] = sensorConfiguration.AccelerometerFullScale;
          _gyroscopeFullScale[sensor - 1] = sensorConfiguration.GyroscopeFullScale;
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureSensor, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Gets back the current Sensor's configuration.
    /// </summary>
    /// <param name="sensor">Sensor to be queried. Out of range values return a default configuration</param>
    /// <returns>Returns the sensor configuration</returns>
    public ISensorConfiguration Configuration(int sensor) {
      if (_device.IsActionAllowed(DeviceAction.GetSensorConfiguration)) {
        int numberOfInstalledSensors = _device.InstalledSensors;
        // Only 1 to InstalledSensors reads stored state; here 0 does not mean all sensors and
        // falls through to the default below.
        if (sensor <= numberOfInstalledSensors && sensor > 0) {
          ISensorConfiguration sensorConfiguration = new SensorConfiguration {
            SensorModel = SensorModel.Undefined,
            SensorMode = _sensorType[sensor - 1],
            AccelerometerFullScale = _accelerometerFullScale[sensor - 1],
            GyroscopeFullScale = _gyroscopeFullScale[sensor - 1]
          };
          return sensorConfiguration;
        }

        // Returned for 0 and for out-of-range numbers. Its mode and gyroscope scale
        // (EMG_ACC_SENSOR, dps_250) differ from the constructor's slot defaults (EMG_SENSOR,
        // dps_1000), so it does not describe any slot.
        ISensorConfiguration emptySensorConfiguration = new SensorConfiguration {
          SensorModel = SensorModel.Undefined,
          SensorMode = SensorMode.EMG_ACC_SENSOR,
          AccelerometerFullScale = AccelerometerFullScale.g_2,
          GyroscopeFullScale = GyroscopeFullScale.dps_250
        };
        return emptySensorConfiguration;
      }
      throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Turns the selected led on.
    /// </summary>
    /// <param name="sensor">Selects one Sensor to turn its led on. 0:Turns on all the device's leds.</param>
    public void TurnLedOn(int sensor) {
      // Applies the same range rule as Enable: out-of-range numbers return without error.
      if (_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          return;
        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnSensorLedOn, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Turns all the leds off independently on the number of Sensor the device has.
    /// </summary>
    public void TurnAllLedsOff() {
      // Depends only on the ChangeSensorLedStatus permission, not on InstalledSensors.
      if (_device.IsActionAllowed(DeviceAction.ChangeSensorLedStatus)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnAllSensorLedsOff, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Starts memory recording.
    /// </summary>
    public void StartMemoryRecording() {
      // A disallowed state raises unableToStartSensorMemoryRecording.
      if (_device.IsActionAllowed(DeviceAction.StartSensorMemoryRecording)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Stops memory recording.
    /// </summary>
    public void StopMemoryRecording() {
      if (_device.IsActionAllowed(DeviceAction.StopSensorMemoryRecording)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Formats the selected memory.
    /// </summary>
    /// <param name="sensor">Selects the memory to format. 0:Formats all the device's memories.</param>
    public void FormatMemory(int sensor) {
      // Out-of-range numbers return without error, and 0 selects every memory.
      if (_device.IsActionAllowed(DeviceAction.FormatSensorMemory)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          return;

        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Starts memory reading.
    /// </summary>
    public void StartMemoryReading() {
      if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Starts selective memory reading (the device's firmware must support the function)
    /// </summary>
    public void StartSelectiveMemoryReading(int trial) {      
        // Feature support is checked before device state, so a device without
        // SelectiveMemoryReading reports FeatureNotSupportedByTheDevice even if the action would
        // also be disallowed.
        if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading))
          throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, DeviceError.FeatureNotSupportedByTheDevice);

        // Uses the same StartReadingSensorMemory permission as StartMemoryReading.
        if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory)) {
          
        } else {
          throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }
      }

    /// <summary>
    /// Stops memory reading.
    /// </summary>
    public void StopMemoryReading() {
      // A disallowed state raises unableToStopSensorMemoryReading.
      if (_device.IsActionAllowed(DeviceAction.StopReadingSensorMemory)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Enables sensor memory mode
    /// </summary>
    public void EnableSensorMemoryMode() {
      // Enabling and disabling memory mode are gated by separate device actions,
      // EnableSensorMemory and DisableSensorMemory.
      if (_device.IsActionAllowed(DeviceAction.EnableSensorMemory)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToEnableSensorMemoryMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }
    
    /// <summary>
    /// Disables sensor memory mode
    /// </summary>
    public void DisableSensorMemoryMode() {
      if (_device.IsActionAllowed(DeviceAction.DisableSensorMemory)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisableSensorMemoryMode, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }
    
    /// <summary>
    /// Runs IMU Calibration Offsets process
    /// </summary>
    /// <param name="sensor">Selects the sensor. 0:All the device's sensors.</param>
    public void CalibrateImuOffset(int sensor) {
      // Calibration throws WrongSensorNumber on out-of-range numbers instead of returning silently
      // as Enable and Configure do.
      if (_device.IsActionAllowed(DeviceAction.CalibrateImuOffset)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.WrongSensorNumber);

        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Runs ACC Calibration Offsets process
    /// </summary>
    /// <param name="sensor">Selects the sensor. 0:All the device's sensors.</param>
    public void CalibrateAccOffset(int sensor) {
      // Shares the CalibrateImuOffset permission with IMU calibration but reports its own
      // exception type.
      if (_device.IsActionAllowed(DeviceAction.CalibrateImuOffset)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorAccelerometer, DeviceError.WrongSensorNumber);

        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorAccelerometer, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }
    
    /// <summary>
    /// Runs GYRO Calibration Offsets process
    /// </summary>
    /// <param name="sensor">Selects the sensor. 0:All the device's sensors.</param>
    public void CalibrateGyroOffset(int sensor) {
      // Checks feature availability first, then device state, then sensor range; each failure
      // carries unableToCalibrateSensorGyroscope with a different DeviceError.
      if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.GyroscopeOffsetDetection))
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.FeatureNotSupportedByTheDevice);

      if (_device.IsActionAllowed(DeviceAction.CalibrateImuOffset)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.WrongSensorNumber);

        if (sensor == 0) {
         
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Runs Save MotionProcessing Status process
    /// </summary>
    /// <param name="sensor">Selects the sensor. 0:All the device's sensors.</param>
    public void SaveMPStatus(int sensor) {
      // Requires the MPLStatusSaving functionality before the SaveMPStatus state check and the
      // sensor range check.
      if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.MPLStatusSaving))
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.FeatureNotSupportedByTheDevice);
      
      if (_device.IsActionAllowed(DeviceAction.SaveMPStatus)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.WrongSensorNumber);

        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSaveMPStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }

    /// <summary>
    /// Runs Change the Sensors RF Channel process
    /// </summary>
    /// <param name="rfChannel">RF channel to set</param>
    public void ChangeSensorsRFChannel(RFChannel rfChannel) {
      // The RF channel applies to the whole device, so there is no sensor number; feature support
      // is checked before device state.
      if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting))
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, DeviceError.FeatureNotSupportedByTheDevice);

      if (_device.IsActionAllowed(DeviceAction.ChangeSensorRFChannel)) {
        
      } else 
        throw new DaqDeviceException(DaqDeviceExceptionType.unableToChangeSensorRFChannel, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
    }
    #endregion
    #region internal methods
    /// <summary>
    /// The caller must pass an array of at least four elements. The flags are copied element by
    /// element, so later changes to the caller's array do not affect this object.
    /// </summary>
    internal void GetEnabledSensors(bool[] enabledSensors) {
      for (int s = 0; s < MaxIMUs; ++s)
        enabledSensors[s] = _enabledSensors[s];
    }

    /// <summary>
    /// The caller must pass an array of at least four elements; all four slots are copied,
    /// including those beyond InstalledSensors.
    /// </summary>
    internal void GetSensorType(SensorMode[] sensorType) {
      for (int s = 0; s < MaxIMUs; ++s)
        sensorType[s] = _sensorType[s];
    }

    /// <summary>
    /// Static, so one value is shared by every BSensor in the process; it is written by the
    /// constructor and by SetEmgImuAcqTypes.
    /// </summary>
    internal static ImuAcqBType _imuAcqType;
    internal static EmgAcqBType _emgAcqType;
    /// <summary>
    /// Overwrites the shared static values, so the most recent call from any instance, or the most
    /// recent construction, decides what all instances see.
    /// </summary>
    internal void SetEmgImuAcqTypes(EmgAcqBType emgAcqType, ImuAcqBType imuAcqType) {
      _emgAcqType = emgAcqType;
      _imuAcqType = imuAcqType;
    }
    #endregion
 
    #region private properties
    /// <summary>
    /// Each get and set takes _isDisposingLocker, so the flag can be written from Dispose or the
    /// finalizer and read elsewhere without a torn or stale read.
    /// </summary>
    private bool IsDisposing {
      get {
        bool isDisposing;
        lock (_isDisposingLocker) {
          isDisposing = _isDisposing;
        }
        return isDisposing;
      }
      set {
        lock (_isDisposingLocker) {
          _isDisposing = value;
        }
      }
    }
    #endregion

    #region internal methods

    /// <summary>
    /// Same effect as the public DisableAllDeviceSensors: it clears all four slots without a
    /// permission check.
    /// </summary>
    internal void DisableAllSensors() {
      for (var i = 0; i < MaxIMUs; ++i)
        _enabledSensors[i] = false;
    }

    /// <summary>
    /// Sets the first installedSensors slots to true, leaves the rest as they were and always
    /// returns Success; installedSensors above four would index past the array.
    /// </summary>
    internal DeviceError EnableAllTheInstalledSensors(int installedSensors, int installedFootSwSensors) {
      for (var i = 0; i < installedSensors; ++i)
        _enabledSensors[i] = true;
      return DeviceError.Success;
    }
    #endregion

    #region Dispose
    /// <summary>
    /// Suppresses finalization after an explicit dispose, so the finalizer does not run
    /// Dispose(false) again.
    /// </summary>
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The first call sets IsDisposing and _disposed, and later calls do nothing; the disposing
    /// argument does not change the outcome.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (_disposed) { } else {
        IsDisposing = true;
        _disposed = true;
      }
    }
    #endregion   
  }
}
