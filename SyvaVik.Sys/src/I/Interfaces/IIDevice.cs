/*
 * Insole device contract: state, error, mode, extended type, installed insole count, sensor IDs,
 * insole sizes, a capture object and versions. Unlike IBDevice it has no Sensor object, so memory
 * recording, formatting and IMU and gyro calibration are called on the device itself.
 */
using System;
using System.Threading.Tasks;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.I.Interfaces
{
    public interface IIDevice : IDisposable
    {
        DeviceState State { get; }
        DeviceError Error { get; }
        DeviceMode Mode { get; }
        DeviceExtendedType ExtendedType { get; }
        int InstalledInsoles { get; }
        SensorModel[] SensorsId();
        InsoleSize[] GetInsoleSize();
        IICapture Capture { get; }
        IVersion FirmwareVersion { get; }
        IVersion HardwareVersion { get; }
        void InitializeDevice();
        bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality);
        /// <summary>
        /// Returns a bool array like IBDevice.FindAndInitialize and takes an insole-search flag and
        /// a system id.
        /// </summary>
        bool[] FindAndInitialize(out bool deviceEnabled, bool searchInsoles, int systemId);
        void DisconnectSensors();
        bool[] GetConnectedSensors();
        void Remove();
        void StartMemoryRecording();
        void StopMemoryRecording();
        void FormatMemory(int sensor);
        /// <summary>
        /// The only asynchronous member: the status arrives as the result of a Task.
        /// </summary>
        Task<IInsoleMemoryStatus> ReadInsoleMemoryStatus();
        void CalibrateImuOffset(int sensor);
        void CalibrateGyroOffset(int sensor);
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
    }
}
