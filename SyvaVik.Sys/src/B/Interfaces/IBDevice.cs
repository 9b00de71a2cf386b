/*
 * Device contract sharing state, error, mode, installed sensor count, capture, versions, Remove
 * and the two events with IADevice. It adds a device type, a foot-switch sensor count, sensor
 * model IDs, a Sensor object, reading and changing the RF channel, sensor disconnection and a
 * connected-sensor array, and its InitializeDevice takes a generateEvents flag.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.B.Interfaces
{
    public interface IBDevice : IDisposable
    {
        DeviceState State { get; }
        DeviceError Error { get; }
        DeviceMode Mode { get; }
        DeviceType Type { get; }
        int InstalledSensors { get; }
        int InstalledFootSwSensors { get; }
        SensorModel[] SensorsId();
        IBCapture Capture { get; }
        IBSensor Sensor { get; }
        IVersion FirmwareVersion { get; }
        IVersion HardwareVersion { get; }
        void ChangeRFChannel(RFChannel rfChannel);
        RFChannel RfChannel {get; }
        void InitializeDevice(bool generateEvents);
        bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality);
        /// <summary>
        /// Unlike IADevice, this returns a bool array besides the out flag and takes a search flag
        /// and a system id.
        /// </summary>
        bool[] FindAndInitialize(out bool device1Enabled, bool searchWelvoRoDevices, int systemId);
        void DisconnectSensors();
        bool[] GetConnectedSensors();
        void Remove();
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
    }
}
