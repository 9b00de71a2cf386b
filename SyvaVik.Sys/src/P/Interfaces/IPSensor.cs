/*
 * Declares sensor control for P devices. It covers enabling sensors and the foot switch,
 * configuration, offset and impedance checks, LEDs, memory recording and reading, calibration and
 * RF channel changes. Most methods take an int sensor index, and Dispose comes from IDisposable.
 */
using System;

namespace SyvaVik.Sys.P.Interfaces
{
    public interface IPSensor : IDisposable
    {
        void Enable(int sensor);
        void Disable(int sensor);
        void EnableFootSw();
        void DisableFootSw();
        void DisableAllDeviceSensors();

        void Configure(Common.Interfaces.ISensorConfiguration sensorConfiguration, int sensor);
        Common.Interfaces.ISensorConfiguration Configuration(int sensor);

        /// <summary>
        /// Start, Check and Reset form a trio: Check returns a bool, while Reset takes no sensor
        /// index.
        /// </summary>
        void DetectAccelerometerOffset_Start(int sensor);
        bool DetectAccelerometerOffset_Check(int sensor);
        void DetectAccelerometerOffset_Reset();

        void CheckElectrodeImpedance_Start(int sensor);
        /// <summary>
        /// Returns an array of SensorCheckReport, not a single result.
        /// </summary>
        Common.Definitions.SensorCheckReport[] CheckElectrodeImpedance_Check(int sensor);
        void CheckElectrodeImpedance_Reset();

        void TurnLedOn(int sensor);
        void TurnFootSwLedOn(int footSwSensor);
        void TurnAllLedsOff();

        void StartMemoryRecording();
        void StopMemoryRecording();
        void ClearMemory(int sensor);
        void FormatMemory(int sensor);
        void StartMemoryReading();
        void StartSelectiveMemoryReading(int trial);
        void StopMemoryReading();
        void EnableSensorMemoryMode();
        void DisableSensorMemoryMode();

        void CalibrateImuOffset(int sensor);
        void CalibrateGyroOffset(int sensor);
        void SaveMPStatus(int sensor);

        void ChangeDeviceRFChannel(Common.Definitions.RFChannel rfChannel);
        void ChangeSensorsRFChannel(Common.Definitions.RFChannel rfChannel);
        /// <summary>
        /// Has no setter on the interface, so callers go through ChangeDeviceRFChannel to alter it.
        /// </summary>
        Common.Definitions.RFChannel DeviceRFChannel { get; }
    }
}
