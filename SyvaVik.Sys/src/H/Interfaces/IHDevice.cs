/*
 * Device contract exposing state, error, mode, extended type, sensor count, a fixed memory id, a
 * remote-recording flag, sensor IDs, and Capture, Sensor and Utils objects. It also covers the RF
 * channel, saving the current configuration, the current trial id, sensor-group queries, WiFi
 * switching and a calibration-target setter. Its only event is CommandProgressChanged.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.H.Definitions;

namespace SyvaVik.Sys.H.Interfaces
{
    public interface IHDevice : IDisposable
    {
        DeviceState State { get; }
        DeviceError Error { get; }
        DeviceMode Mode { get; }
        DeviceExtendedType ExtendedType { get; }
        int InstalledSensors { get; }
        /// <summary>
        /// An int here but a byte in IHDeviceInfo and IHDeviceBoardEEpromInfo;
        /// RemoteRecordingInProgress is likewise a bool here and a byte there.
        /// </summary>
        int FixedMemoryId { get; }
        bool RemoteRecordingInProgress { get; }
        SensorModel[] SensorsId();
        IHCapture Capture { get; }
        IHSensor Sensor { get; }
        IHUtils Utils { get; }
        IVersion FirmwareVersion { get; }
        IVersion HardwareVersion { get; }
        void ChangeRFChannel(RFChannel rfChannel);
        RFChannel RfChannel { get; }
        void SaveCurrentConfiguration();
        /// <summary>
        /// Memory status and sensor info each come as a void _Read call and a call that fills a ref
        /// argument. The memory-status read takes the same HStrobeCommandData type as
        /// IHSensor.GetMemoryStatus_Start.
        /// </summary>
        void GetSensorsMemoryStatus_Read(HStrobeCommandData strobeCommandData);
        void GetSensorsMemoryStatus(ref IHSensorMemoryStatus sensorMemoryStatus);
        void GetSensorsInfo_Read();
        void GetSensorsInfo(ref ISensorInfoData[] sensorInfoData);
        int GetCurrentTrialId();
        /// <summary>
        /// Both group queries return three flags through out parameters, named for EMG, IMU and
        /// combined EMG-IMU groups.
        /// </summary>
        void GetEnabledSensorGroup(out bool emgSensorGroupEnabled, out bool imuSensorGroupEnabled, out bool emgImuSensorGroupEnabled); 
        void GetUsedSensorGroup(out bool emgSensorGroupUsed, out bool imuSensorGroupUsed, out bool emgImuSensorGroupUsed);
        void EnableWiFi();
        void DisableSensorsWiFi();
        void DisableWiFi();
        bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality);
        /// <summary>
        /// Takes a CyUSB.USBDeviceList and an int deviceReq besides the out flag, and returns
        /// nothing.
        /// </summary>
        void FindAndInitialize(CyUSB.USBDeviceList usbDevice, int deviceReq, out bool deviceEnabled);
        void SetUnderCalibrationSensor(int sensor);
        void Remove();
        event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
    }
}
