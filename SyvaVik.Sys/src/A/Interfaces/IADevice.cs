/*
 * Device contract exposing state, error, mode, extended type, installed sensor count, a capture
 * object and firmware and hardware versions. It also offers InitializeDevice, FindAndInitialize
 * with an out bool, Remove, a per-functionality availability query, and events for connection
 * state and command progress.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.A.Interfaces
{
    public interface IADevice : IDisposable
    {
        DeviceState State { get; }
        DeviceError Error { get; }
        DeviceMode Mode { get; }
        DeviceExtendedType ExtendedType { get; }
        int InstalledSensors { get; }
        IACapture Capture { get; }
        IVersion FirmwareVersion { get; }
        IVersion HardwareVersion { get; }
        void InitializeDevice();
        bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality);
        void FindAndInitialize(out bool deviceEnabled);
        void Remove();
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
    }
}
