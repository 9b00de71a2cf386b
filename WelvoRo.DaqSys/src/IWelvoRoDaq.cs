using System;
using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.EventArgs;

namespace WelvoRo.DaqSys
{
    /// <summary>
    /// Controls one system of up to four sensors found by serial number.
    /// </summary>
    public interface IWelvoRoDaq : IDisposable
    {
        DeviceState State { get; }

        ISensor[] Sensors { get; }

        /// <summary>
        /// Takes the system serial number used to build the sensor addresses.
        /// </summary>
        void SearchSensor(int systemSerialNum);

        void StopSearchingForSensors();

        void ConnectSensor(int sensorNum);

        void DisconnectSensor(int sensorsNum);

        void StartCapturing();

        void StopCapturing();

        SwVersion SoftwareVersion { get; }

        int InstalledSensors { get; }

        void TurnSensorLedOn(int sensorNum, int red, int green, int blue, int dutyCycle, int periodMs);

        void TurnSensorLedOff(int sensorNum);

        event EventHandler<DeviceStateChangedEventArgs> StateChanged;

        event EventHandler<DataAvailableEventArgs> DataAvailable;
    }
}
