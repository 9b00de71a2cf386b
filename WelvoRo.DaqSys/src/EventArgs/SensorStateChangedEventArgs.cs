/*
 * Payload of ISensor.SensorStateChanged, holding the SensorState passed to its constructor,
 * read-only afterwards.
 */
using System;
using WelvoRo.DaqSys.Definitions;

namespace WelvoRo.DaqSys.EventArgs
{
    public class SensorStateChangedEventArgs : System.EventArgs
    {
        public SensorStateChangedEventArgs(SensorState sensorState)
        {
            SensorState = sensorState;
        }

        public SensorState SensorState { get; }
    }
}
