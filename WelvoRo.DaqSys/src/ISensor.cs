using System;
using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.EventArgs;

namespace WelvoRo.DaqSys
{
    /// <summary>
    /// One sensor of a system, numbered 1 to 4.
    /// </summary>
    public interface ISensor : IDisposable
    {
        SensorState SensorState { get; }

        int SensorNumber { get; }

        int BatteryLevel { get; }

        event EventHandler<SensorStateChangedEventArgs> SensorStateChanged;
    }
}
