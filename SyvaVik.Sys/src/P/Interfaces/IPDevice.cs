/*
 * Device contract exposing state, error, mode, type, sensor and foot-switch counts, sensor IDs,
 * Capture, Sensor and Utils objects, versions, a functionality query, Remove and a
 * calibration-target setter. Its only event is CommandProgressChanged.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.P.Interfaces
{
    public interface IPDevice : IDisposable
    {
        DeviceState State { get; }
        DeviceError Error { get; }
        DeviceMode Mode { get; }
        DeviceType Type { get; }
        int InstalledSensors { get; }
        int InstalledFootSwSensors { get; }
        SensorModel[] SensorsId();
        IPCapture Capture { get; }
        IPSensor Sensor { get; }
        IPUtils Utils { get; }
        IVersion FirmwareVersion { get; }
        IVersion HardwareVersion { get; }
        bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality);
        /// <summary>
        /// Same signature as IHDevice.FindAndInitialize; this contract declares no separate
        /// InitializeDevice.
        /// </summary>
        void FindAndInitialize(CyUSB.USBDeviceList usbDevice, int deviceReq, out bool deviceEnabled);
        void SetUnderCalibrationSensor(int sensor);
        void Remove();
        event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
    }
}
