/*
 * Declares the top-level X device. Its state, identity, versions and sensor counts are read-only
 * properties, alongside the Capture, AnalogOutputs, Sensor and Utils sub-interfaces.
 * FindAndInitialize takes a CyUSB device list to locate the device. Memory status and sensor info
 * each come as a _Read call plus a getter that fills a caller's variable, and progress is reported
 * through CommandProgressChanged.
 */
using CyUSB;
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.X.Definitions;

namespace SyvaVik.Sys.X.Interfaces
{
    public interface IXDevice : IDisposable
    {
        DeviceState State { get; }
        DeviceError Error { get; }
        DeviceMode Mode { get; }
        DeviceType Type { get; }
        int InstalledSensors { get; }
        int FixedMemoryId { get; }
        int InstalledFootSwSensors { get; }
        bool RemoteRecordingInProgress { get; }
        SensorModel[] SensorsId();

        IXCapture Capture { get; }
        IXAnalogOutputs AnalogOutputs { get; }
        IXSensor Sensor { get; }
        IXUtils Utils { get; }

        IVersion FirmwareVersion { get; }
        IVersion HardwareVersion { get; }
        void ChangeRFChannel(RFChannel rfChannel);
        RFChannel RfChannel { get; }
        void SaveCurrentConfiguration();

        void GetSensorsMemoryStatus_Read(XStrobeCommandData strobeCommandData);
        /// <summary>
        /// ref requires the caller to pass an initialized variable, which the implementation may
        /// fill or replace.
        /// </summary>
        void GetSensorsMemoryStatus(ref IXSensorMemoryStatus sensorMemoryStatus);

        void GetSensorsInfo_Read();
        void GetSensorsInfo(ref ISensorInfoData[] sensorInfoData);
        int GetCurrentTrialId();
        /// <summary>
        /// All three flags are out parameters, so every implementation must assign each one before
        /// returning.
        /// </summary>
        void GetEnabledSensorGroup(out bool emgSensorGroupEnabled, out bool imuSensorGroupEnabled, out bool emgImuSensorGroupEnabled);
        void GetUsedSensorGroup(out bool emgSensorGroupUsed, out bool imuSensorGroupUsed, out bool emgImuSensorGroupUsed);
        void EnableWiFi();
        void DisableSensorsWiFi();
        void DisableWiFi();

        bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality);

        void FindAndInitialize(USBDeviceList usbDevice, int deviceReq, out bool deviceEnabled);
        void SetUnderCalibrationSensor(int sensor);
        void Remove();

        event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
    }
}
