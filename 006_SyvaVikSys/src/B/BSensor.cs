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
    /// This fixes the size of every per-sensor array. Index i holds sensor number i + 1, so sensor
    /// numbers run from 1 to 4.
    /// </summary>
    private const int MaxIMUs = 4;
    private bool _isDisposing;
    private bool _disposed;
    private readonly object _isDisposingLocker = new object();
    #endregion
       
    #region internal fields
    /// <summary>
    /// Index is the sensor number minus one. Enable, Disable and the internal helpers are the only
    /// writers shown.
    /// </summary>
    internal readonly bool[] _enabledSensors;
    internal readonly AccelerometerFullScale[] _accelerometerFullScale;
    internal readonly GyroscopeFullScale[] _gyroscopeFullScale;
    private readonly SensorMode[] _sensorType;
    #endregion 

    #region private readonly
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

      // Every slot starts disabled, in Detect mode, at 1.5 g and 1000 dps, whatever is installed.
      for (int i = 0; i < MaxIMUs; i++) {
        _enabledSensors[i] = false;
        _sensorType[i] = SensorMode.Detect;
        _accelerometerFullScale[i] = AccelerometerFullScale.AFS_1_5g;
        _gyroscopeFullScale[i] = GyroscopeFullScale.GFS_1000dps;
      }

      // These are static fields, so building any BSensor resets the EMG and IMU acquisition types
      // that every other instance reads too.
      _emgAcqType = EmgAcqBType.Matrix;
      
      _imuAcqType = ImuAcqBType.CommandSequentialReading;
    }
    
    ~BSensor() {
      // Runs only if Dispose() was never called, and passes false to mark the finalizer path.
      Dispose(false);
    }
    #endregion
    #region public methods

    /// <summary>
    /// Enables the selected Sensor of the device.
    /// </summary>
    /// <param name="sensor">Selects one Sensor. 0:Enables all the device's Sensors.</param>
    public void Enable(int sensor) {
      // Permission is checked before the sensor number, so a disallowed action throws even for an
      // invalid number.
      if (_device.IsActionAllowed(DeviceAction.SensorEnable)) {
        var numberOfSensors = _device.InstalledSensors;
        // Sensor numbers are 1-based and 0 means all. A number below 0 or above InstalledSensors
        // returns without an exception, unlike the calibration methods, which throw. With 3
        // installed, sensor 3 maps to index 2, and sensor 4 is ignored.
        if (sensor > numberOfSensors || sensor < 0)
          return;

        if (sensor == 0) {
          // Only the first InstalledSensors flags are set. With 2 installed, flags 2 and 3 keep
          // their previous value.
          for (var i = 0; i < numberOfSensors; ++i)
            _enabledSensors[i] = true;
        }
        else {
          _enabledSensors[sensor - 1] = true;
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.EnableSensorFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Disables sensor for the device.
    /// </summary>
    /// <param name="sensor">Sensor which is assign by the device to disable</param>
    public void Disable(int sensor) {
      // Disabling is governed by the SensorEnable permission, the same one Enable uses.
      if (_device.IsActionAllowed(DeviceAction.SensorEnable)) {
        var numberOfSensors = _device.InstalledSensors;
        if (sensor > numberOfSensors || sensor < 0)
          return;

        if (sensor == 0) {
          // Sensor 0 clears all MaxIMUs slots, while Enable(0) only sets the installed ones. With
          // 2 installed, Enable(0) sets flags 0 and 1, and Disable(0) clears flags 0 to 3.
          for (var j = 0; j < MaxIMUs; ++j)
            _enabledSensors[j] = false;
        }
        else {
          _enabledSensors[sensor - 1] = false;
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.DisableSensorFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Disables all the device's senors no matter what the number of detected sensors is.
    /// </summary>
    public void DisableAllDeviceSensors() {
      // There is no permission check here, unlike Disable(0), so this always clears all MaxIMUs
      // flags.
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
      if (_device.IsActionAllowed(DeviceAction.SensorConfigure)) {
        // All three settings are checked before the sensor number. A bad setting throws even when
        // the sensor number is out of range. A valid setting with an out-of-range sensor returns
        // quietly and changes nothing.
        switch (sensorConfiguration.SensorMode) {
          case SensorMode.LowPassFilter:
          case SensorMode.Detect:
          case SensorMode.Raw:
          case SensorMode.Calibrated:
          case SensorMode.MadgwickQuaternion:
          case SensorMode.GaitAnalysis:
          break;
          default:
            throw new DaqDeviceException(DaqDeviceExceptionType.BadConfiguration,
              DeviceError.InvalidSensorType);
        }

        switch (sensorConfiguration.AccelerometerFullScale) {
          case AccelerometerFullScale.AFS_1_5g:
          case AccelerometerFullScale.AFS_2g:
          case AccelerometerFullScale.AFS_4g:
          case AccelerometerFullScale.AFS_8g:
            break;
          default:
            throw new DaqDeviceException(DaqDeviceExceptionType.BadConfiguration,
              DeviceError.InvalidAccelerometerFullScale);
        }

        switch (sensorConfiguration.GyroscopeFullScale) {
          case GyroscopeFullScale.GFS_125dps:
          case GyroscopeFullScale.GFS_500dps:
          case GyroscopeFullScale.GFS_1000dps:
          case GyroscopeFullScale.GFS_2000dps:
            break;
          default:
            throw new DaqDeviceException(DaqDeviceExceptionType.BadConfiguration,
              DeviceError.InvalidGyroscopeFullScale);
        }

        var numberOfSensors = _device.InstalledSensors;
        if (sensor > numberOfSensors || sensor < 0)
          return;

        if (sensor == 0) {
          // Sensor 0 writes all MaxIMUs slots, not only the installed ones.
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
        throw new DaqDeviceException(DaqDeviceExceptionType.BadConfiguration, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Gets back the current Sensor's configuration.
    /// </summary>
    /// <param name="sensor">Sensor to be queried. Out of range values return a default configuration</param>
    /// <returns>Returns the sensor configuration</returns>
    public ISensorConfiguration Configuration(int sensor) {
      if (_device.IsActionAllowed(DeviceAction.SensorConfiguration)) {
        int numberOfInstalledSensors = _device.InstalledSensors;
        // Only sensors 1 to InstalledSensors return stored values. Sensor 0 and out-of-range
        // numbers get a fixed Raw, 1.5 g, 125 dps configuration, which is not the Detect, 1.5 g,
        // 1000 dps state a slot starts with.
        if (sensor <= numberOfInstalledSensors && sensor > 0) {
          // SensorModel is always Undefined here because this class stores no model per sensor.
          ISensorConfiguration sensorConfiguration = new SensorConfiguration {
            SensorModel = SensorModel.Undefined,
            SensorMode = _sensorType[sensor - 1],
            AccelerometerFullScale = _accelerometerFullScale[sensor - 1],
            GyroscopeFullScale = _gyroscopeFullScale[sensor - 1]
          };
          return sensorConfiguration;
        }

        ISensorConfiguration emptySensorConfiguration = new SensorConfiguration {
          SensorModel = SensorModel.Undefined,
          SensorMode = SensorMode.Raw,
          AccelerometerFullScale = AccelerometerFullScale.AFS_1_5g,
          GyroscopeFullScale = GyroscopeFullScale.GFS_125dps
        };
        return emptySensorConfiguration;
      }
      throw new DaqDeviceException(DaqDeviceExceptionType.InvalidConfiguration, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Turns the selected led on.
    /// </summary>
    /// <param name="sensor">Selects one Sensor to turn its led on. 0:Turns on all the device's leds.</param>
    public void TurnLedOn(int sensor) {
      if (_device.IsActionAllowed(DeviceAction.SensorLedOn)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          return;
        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.LedOnFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Turns all the leds off independently on the number of Sensor the device has.
    /// </summary>
    public void TurnAllLedsOff() {
      // This is governed by the SensorLedOn permission, the same one TurnLedOn uses.
      if (_device.IsActionAllowed(DeviceAction.SensorLedOn)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.LedsOffFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Starts memory recording.
    /// </summary>
    public void StartMemoryRecording() {
      if (_device.IsActionAllowed(DeviceAction.SensorMemoryRecordStart)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.StartMemoryRecordingFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Stops memory recording.
    /// </summary>
    public void StopMemoryRecording() {
      if (_device.IsActionAllowed(DeviceAction.SensorMemoryRecordStop)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.StopMemoryRecordingFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Formats the selected memory.
    /// </summary>
    /// <param name="sensor">Selects the memory to format. 0:Formats all the device's memories.</param>
    public void FormatMemory(int sensor) {
      if (_device.IsActionAllowed(DeviceAction.SensorMemoryFormat)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          return;

        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.FormatMemoryFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Starts memory reading.
    /// </summary>
    public void StartMemoryReading() {
      if (_device.IsActionAllowed(DeviceAction.SensorMemoryReadStart)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.StartMemoryReadingFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Starts selective memory reading (the device's firmware must support the function)
    /// </summary>
    public void StartSelectiveMemoryReading(int trial) {      
        // The firmware check runs before the permission check. Unsupported firmware therefore
        // reports InvalidFwVersion even when the action is also not allowed.
        if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReadSensor))
          throw new DaqDeviceException(DaqDeviceExceptionType.SelectiveReadingRecoverFwVersionNotValid, DeviceError.InvalidFwVersion);

        if (_device.IsActionAllowed(DeviceAction.SensorMemoryReadStart)) {
          
        } else {
          // This uses the same exception type as the firmware failure above, so only the
          // DeviceError tells the two causes apart.
          throw new DaqDeviceException(DaqDeviceExceptionType.SelectiveReadingRecoverFwVersionNotValid, DeviceError.ActionNotAllowed);
        }
      }

    /// <summary>
    /// Stops memory reading.
    /// </summary>
    public void StopMemoryReading() {
      if (_device.IsActionAllowed(DeviceAction.SensorMemoryReadStop)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.StopMemoryReadingFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Enables sensor memory mode
    /// </summary>
    public void EnableSensorMemoryMode() {
      if (_device.IsActionAllowed(DeviceAction.SensorMemoryModeEnable)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.SensorMemoryModeEnableFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }
    
    /// <summary>
    /// Disables sensor memory mode
    /// </summary>
    public void DisableSensorMemoryMode() {
      if (_device.IsActionAllowed(DeviceAction.SensorMemoryModeDisable)) {
        
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.SensorMemoryModeDisableFunctionNotAllowed, DeviceError.ActionNotAllowed);
    }
    
    /// <summary>
    /// Runs IMU Calibration Offsets process
    /// </summary>
    /// <param name="sensor">Selects the sensor. 0:All the device's sensors.</param>
    public void CalibrateImuOffset(int sensor) {
      if (_device.IsActionAllowed(DeviceAction.SensorsCalibration)) {
        var numberOfSensors = _device.InstalledSensors;

        // Unlike Enable, Disable and Configure, an out-of-range sensor number throws
        // InvalidSensorNumber here instead of returning quietly.
        if (sensor > numberOfSensors || sensor < 0)
          throw new DaqDeviceException(DaqDeviceExceptionType.CalibrateImuOffset, DeviceError.InvalidSensorNumber);

        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.CalibrateImuOffset, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Runs ACC Calibration Offsets process
    /// </summary>
    /// <param name="sensor">Selects the sensor. 0:All the device's sensors.</param>
    public void CalibrateAccOffset(int sensor) {
      if (_device.IsActionAllowed(DeviceAction.SensorsCalibration)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          throw new DaqDeviceException(DaqDeviceExceptionType.CalibrateAccOffset, DeviceError.InvalidSensorNumber);

        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.CalibrateAccOffset, DeviceError.ActionNotAllowed);
    }
    
    /// <summary>
    /// Runs GYRO Calibration Offsets process
    /// </summary>
    /// <param name="sensor">Selects the sensor. 0:All the device's sensors.</param>
    public void CalibrateGyroOffset(int sensor) {
      // The firmware check comes first, so InvalidFwVersion wins over ActionNotAllowed and over a
      // bad sensor number.
      if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.CalibrateGyroOffset))
        throw new DaqDeviceException(DaqDeviceExceptionType.CalibrateGyroOffset, DeviceError.InvalidFwVersion);

      if (_device.IsActionAllowed(DeviceAction.SensorsCalibration)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          throw new DaqDeviceException(DaqDeviceExceptionType.CalibrateGyroOffset, DeviceError.InvalidSensorNumber);

        if (sensor == 0) {
         
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.CalibrateGyroOffset, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Runs Save MotionProcessing Status process
    /// </summary>
    /// <param name="sensor">Selects the sensor. 0:All the device's sensors.</param>
    public void SaveMPStatus(int sensor) {
      if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SaveMPStatus))
        throw new DaqDeviceException(DaqDeviceExceptionType.SaveMPStatus, DeviceError.InvalidFwVersion);
      
      if (_device.IsActionAllowed(DeviceAction.SaveMPStatus)) {
        var numberOfSensors = _device.InstalledSensors;

        if (sensor > numberOfSensors || sensor < 0)
          throw new DaqDeviceException(DaqDeviceExceptionType.SaveMPStatus, DeviceError.InvalidSensorNumber);

        if (sensor == 0) {
          
        }
        else {
          
        }
      }
      else
        throw new DaqDeviceException(DaqDeviceExceptionType.SaveMPStatus, DeviceError.ActionNotAllowed);
    }

    /// <summary>
    /// Runs Change the Sensors RF Channel process
    /// </summary>
    /// <param name="rfChannel">RF channel to set</param>
    public void ChangeSensorsRFChannel(RFChannel rfChannel) {
      if (!_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.ChangeSensorsRFChannel))
        throw new DaqDeviceException(DaqDeviceExceptionType.MultiplePlayerFwVersionNotValid, DeviceError.InvalidFwVersion);

      if (_device.IsActionAllowed(DeviceAction.ChangeSensorsRFChannel)) {
        
      } else 
        throw new DaqDeviceException(DaqDeviceExceptionType.MultiplePlayerFwVersionNotValid, DeviceError.ActionNotAllowed);
    }
    #endregion
    #region internal methods
    /// <summary>
    /// The caller's array must hold at least MaxIMUs elements. Values are copied, so the caller
    /// cannot change the internal flags through it.
    /// </summary>
    internal void GetEnabledSensors(bool[] enabledSensors) {
      for (int s = 0; s < MaxIMUs; ++s)
        enabledSensors[s] = _enabledSensors[s];
    }

    /// <summary>
    /// Same rule as GetEnabledSensors: the target needs at least MaxIMUs elements and receives a
    /// copy.
    /// </summary>
    internal void GetSensorType(SensorMode[] sensorType) {
      for (int s = 0; s < MaxIMUs; ++s)
        sensorType[s] = _sensorType[s];
    }

    /// <summary>
    /// These are shared by all instances. SetEmgImuAcqTypes on one instance changes the value every
    /// other instance sees.
    /// </summary>
    internal static ImuAcqBType _imuAcqType;
    internal static EmgAcqBType _emgAcqType;
    internal void SetEmgImuAcqTypes(EmgAcqBType emgAcqType, ImuAcqBType imuAcqType) {
      _emgAcqType = emgAcqType;
      _imuAcqType = imuAcqType;
    }
    #endregion
 
    #region private properties
    /// <summary>
    /// Every read and write of the flag goes through the lock, so threads such as the finalizer
    /// thread see the latest value.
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

    internal void DisableAllSensors() {
      for (var i = 0; i < MaxIMUs; ++i)
        _enabledSensors[i] = false;
    }

    internal DeviceError EnableAllTheInstalledSensors(int installedSensors, int installedFootSwSensors) {
      // installedSensors must not exceed MaxIMUs, or indexing past slot 3 throws
      // IndexOutOfRangeException. Slots at or above installedSensors keep their previous flag. The
      // result is always Success.
      for (var i = 0; i < installedSensors; ++i)
        _enabledSensors[i] = true;
      return DeviceError.Success;
    }
    #endregion

    #region Dispose
    public void Dispose() {
      Dispose(true);
      // Suppressing finalization stops the finalizer from calling Dispose(false) again after an
      // explicit Dispose.
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      // A second call does nothing because _disposed stays true once set.
      if (_disposed) { } else {
        IsDisposing = true;
        _disposed = true;
      }
    }
    #endregion   
  }
}
