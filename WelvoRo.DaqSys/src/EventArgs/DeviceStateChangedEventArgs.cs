/*
 * Payload of IWelvoRoDaq.StateChanged, holding the DeviceState given to the constructor, fixed
 * afterwards.
 */
using System;
using WelvoRo.DaqSys.Definitions;

namespace WelvoRo.DaqSys.EventArgs
{
    public class DeviceStateChangedEventArgs : System.EventArgs
    {
        public DeviceStateChangedEventArgs(DeviceState state)
        {
            State = state;
        }

        public DeviceState State { get; }
    }
}
