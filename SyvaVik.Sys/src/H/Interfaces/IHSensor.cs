/*
 * Sensor command contract covering sensors, insoles and the remote controller. It handles enabling
 * and disabling, configuration and display setup, LEDs, memory recording and formatting, EMG, IMU
 * and gyro offset calibration, RF channel, WiFi, fast sleep mode and system off.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.H.Definitions;

namespace SyvaVik.Sys.H.Interfaces
{
    public interface IHSensor : IDisposable
    {
        void Enable(int sensor);
        void Disable(int sensor);
        void EnableInsole(int insole);
        void DisableInsole(int insole);
        void EnableRemoteController();
        void DisableRemoteController();
        void Configure(ISensorConfiguration sensorConfiguration, int sensor);
        void ConfigureDisplay();
        ISensorConfiguration Configuration(int sensor);
        /// <summary>
        /// Impedance checking is split into Start and Check for one sensor, with Check returning
        /// SensorCheckReport entries, plus a Reset that takes no index; memory status and sensor
        /// info also have Start and Reset calls.
        /// </summary>
        void CheckElectrodeImpedance_Start(int sensor);
        SensorCheckReport[] CheckElectrodeImpedance_Check(int sensor);
        void CheckElectrodeImpedance_Reset();
        void GetMemoryStatus_Start(HStrobeCommandData strobeCommandData);
        void GetMemoryStatus_Reset();
        void GetSensorInfo_Start();
        void GetSensorInfo_Reset();
        void TurnLedOn(int sensor);
        void TurnAllLedsOff();
        void StartMemoryRecording();
        void StopMemoryRecording();
        void FormatMemory(int sensor);
        void CalibrateEmgOffset(int sensor);
        void CalibrateImuOffset(int sensor);
        void CalibrateGyroOffset(int sensor);
        void SaveMPStatus(int sensor);
        void ChangeSensorsRFChannel(RFChannel rfChannel);
        /// <summary>
        /// WiFi is enabled per sensor but disabled by one call with no index.
        /// </summary>
        void EnableWiFi(int sensor);
        void DisableWiFi();
        void EnableFastSleepMode();
        void DisableFastSleepMode();
        void GoToSystemOff(int sensor);
    }
}
