/*
 * Declares per-sensor control for X devices. It covers enabling sensors, insoles and the remote
 * controller, configuration and display, impedance checks, memory status and sensor info requests,
 * and LEDs. It also covers memory recording and formatting, offset calibration, RF channel, WiFi,
 * fast sleep mode and system off.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.X.Definitions;

namespace SyvaVik.Sys.X.Interfaces
{
    public interface IXSensor : IDisposable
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
        /// Reset takes no sensor index, unlike Start and Check.
        /// </summary>
        void CheckElectrodeImpedance_Start(int sensor);
        SensorCheckReport[] CheckElectrodeImpedance_Check(int sensor);
        void CheckElectrodeImpedance_Reset();

        /// <summary>
        /// Takes the public XStrobeCommandData, so that enum must stay public for this public
        /// interface to compile.
        /// </summary>
        void GetMemoryStatus_Start(XStrobeCommandData strobeCommandData);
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

        void EnableWiFi(int sensor);
        void DisableWiFi();

        void EnableFastSleepMode();
        void DisableFastSleepMode();

        void GoToSystemOff(int sensor);
    }
}
