/*
 * Declares what users of the acquisition system can reach: events that push data, state and
 * command progress to subscribers, read-only properties describing the devices found and the
 * capture, and commands for capture, sensor setup, calibration, the WX, WB and WI families and
 * sensor memory. Because it extends IDisposable, callers such as the example program hold it in a
 * using block.
 */
using System;
using System.Collections.Generic;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Interfaces
{
    /// <summary>
    /// The acquisition system as its users see it: the devices it found, the capture, the sensors
    /// and their memory. DaqSystem implements it.
    /// </summary>
    public interface IDaqSystem : IDisposable
    {
        /// <summary>
        /// There are eight events. The five memory-data events each carry their own args type, per
        /// prefix WP, WX, WB, WI and WH, so a subscriber must attach to each prefix whose sensor
        /// memory it reads.
        /// </summary>
        event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
        event EventHandler<DeviceStateChangedEventArgs> StateChanged;
        event EventHandler<DataAvailableEventArgs> DataAvailable;
        event EventHandler<WP_SensorMemoryDataAvailableEventArgs> WP_SensorMemoryDataAvailable;
        event EventHandler<WX_SensorMemoryDataAvailableEventArgs> WX_SensorMemoryDataAvailable;
        event EventHandler<WB_SensorMemoryDataAvailableEventArgs> WB_SensorMemoryDataAvailable;
        event EventHandler<WI_SensorMemoryDataAvailableEventArgs> WI_SensorMemoryDataAvailable;
        /// <summary>
        /// HSensorMemoryDataTransfer fills the WH args in groups of 200 samples, and it raises the
        /// group still held after reading stops with TrialEnd set to true.
        /// </summary>
        event EventHandler<WH_SensorMemoryDataAvailableEventArgs> WH_SensorMemoryDataAvailable;

        /// <summary>
        /// The List properties are read as parallel per-device lists: the example indexes Type,
        /// Mode and FirmwareVersion with the same device number, bounded by Type.Count.
        /// </summary>
        DeviceState State { get; }
        DeviceError InitialError { get; }
        List<IVersion> FirmwareVersion { get; }
        List<IVersion> HardwareVersion { get; }
        IExtVersion SoftwareVersion { get; }
        List<DeviceMode> Mode { get; }
        List<DeviceType> Type { get; }
        List<DeviceExtendedType> ExtendedType { get; }
        List<IDeviceDependentFunctionalities> DeviceDependentFunctionalities { get; }
        List<IDeviceDependentFunctionalities> ExtendedDeviceDependentFunctionalities { get; }
        List<int> DeviceInstalledSensors { get; }
        List<int> ExtendedDeviceInstalledSensors { get; }
        int InstalledSensors { get; }
        int InstalledFootSwSensors { get; }
        List<int> FixedMemoryIds { get; }
        SamplingRate CaptureSampleRate { get; }
        List<IAnalogOutputsConfiguration> AnalogOutputsConfigurations { get; }

        /// <summary>
        /// The bridge's SyvaVik_CaptureConfigurationHelper.ToManaged builds the
        /// ICaptureConfiguration this takes from its native struct. It turns each non-zero flag
        /// byte into true.
        /// </summary>
        void ConfigureCapture(ICaptureConfiguration captureConfiguration);
        ICaptureConfiguration CaptureConfiguration();
        void StartCapturing(DataAvailableEventPeriod dataAvailableEventPeriod);
        void StopCapturing();
        void GenerateInternalStartTrigger();
        void GenerateInternalStopTrigger();
        void WriteSyncData(double data, bool absoluteValue);
        void CheckAndConfigureAnalogOutputs(List<IAnalogOutputsConfiguration> analogOutputsConfigurations);
        void SetDefaultAnalogOutputsConfiguration();

        /// <summary>
        /// Sensor calls take an int sensor index. SyvaVik_SensorConfigurationHelper.ToManaged
        /// builds the configuration from the native struct's four enum fields.
        /// </summary>
        void ConfigureSensor(ISensorConfiguration sensorConfiguration, int sensor);
        ISensorConfiguration SensorConfiguration(int sensor);
        void EnableSensor(int sensor);
        void DisableSensor(int sensor);
        void UpdateDisplay();
        void EnableInsole(int insole);
        void DisableInsole(int insole);
        void EnableFootSwSensors();
        void DisableFootSwSensors();
        void TurnSensorLedOn(int sensor);
        void TurnAllSensorLedsOff();
        void TurnAllSensorLedsOn();
        /// <summary>
        /// The RF channel calls take a device index rather than a sensor index.
        /// ChangeSensorsRFChannel, too, is addressed by device.
        /// </summary>
        RFChannel DeviceRFChannel(int device);
        void ChangeDeviceRFChannel(RFChannel rfChannel, int device);
        void ChangeSensorsRFChannel(RFChannel rfChannel, int device);
        ISensorInfoData[] SensorsInfoData();
        SensorModel[] SensorsModel();

        void DetectAccelerometerOffset(int sensor);
        SensorCheckReport[] CheckElectrodeImpedance(int sensor);
        void WX_CalibrateEmgOffset(int sensor);
        void CalibrateSensorImuOffset(int sensor);
        void CalibrateGyroscopeOffset(int sensor);
        void SaveMPStatus(int sensor);
        void WX_SaveCurrentRxConfiguration();

        void WX_EnableRxWiFi();
        void WX_EnableSensorWiFi(int sensor);
        void WX_DisableSensorsWiFiByStrobe();
        void WX_DisableSensorsWiFiByCommand();
        void WX_DisableRxWiFi();
        void WX_EnableSensorFastSleepMode();
        void WX_DisableSensorFastSleepMode();

        void WB_DisconnectSensors();
        bool[] WB_SearchAndConnectSensors(int systemId);
        bool[] WB_GetConnectedSensors();
        void WI_DisconnectSensors();
        bool[] WI_SearchAndConnectSensors(int systemId);
        bool[] WI_GetConnectedSensors();
        InsoleSize[] WI_GetSensorSize();

        /// <summary>
        /// Recording start and stop, clear and format are shared across families. Reading and
        /// status are split by prefix: WI selects a trial by ushort and WP by int, and each returns
        /// a status type from its own namespace.
        /// </summary>
        void StartSensorMemoryRecording();
        void StopSensorMemoryRecording();
        void ClearSensorMemory(int sensor);
        void FormatSensorMemory(int sensor);
        void WI_StartSensorMemorySelectiveReading(ushort trialId);
        void WI_StopSensorMemoryReading();
        SyvaVik.Sys.I.Interfaces.IInsoleMemoryStatus WI_GetSensorMemoryStatus();
        void WP_StartSensorMemoryReading();
        void WP_StartSensorMemorySelectiveReading(int trial);
        void WP_StopSensorMemoryReading();
        SyvaVik.Sys.P.Interfaces.IPSensorMemoryStatus WP_SensorsMemoryStatus();
    }
}
