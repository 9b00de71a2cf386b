/*
 * Sensor command contract. Ten members take an int sensor index to enable, disable, configure,
 * read the configuration of, light the LED of, format, calibrate or save the MP status of one
 * sensor. The other ten take no index: one takes a trial number, and they cover disabling all
 * sensors, turning all LEDs off, memory recording and reading, memory mode and the sensors' RF
 * channel.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.B.Interfaces
{
    public interface IBSensor : IDisposable
    {
        void Enable(int sensor);
        void Disable(int sensor);
        void DisableAllDeviceSensors();
        void Configure(ISensorConfiguration sensorConfiguration, int sensor);
        ISensorConfiguration Configuration(int sensor);
        void TurnLedOn(int sensor);
        void TurnAllLedsOff();
        void StartMemoryRecording();
        void StopMemoryRecording();
        void FormatMemory(int sensor);
        void StartMemoryReading();
        void StartSelectiveMemoryReading(int trial);
        void StopMemoryReading();
        void EnableSensorMemoryMode();
        void DisableSensorMemoryMode();
        void CalibrateImuOffset(int sensor);
        void CalibrateAccOffset(int sensor);
        void CalibrateGyroOffset(int sensor);
        void SaveMPStatus(int sensor);
        void ChangeSensorsRFChannel(RFChannel rfChannel);
    }  
}
