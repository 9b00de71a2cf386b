/*
 * Event data holding one DeviceState, fixed by the constructor and exposed through a read-only
 * property for handlers.
 */
using System;

namespace SyvaVik.Common.Definitions
{
    public class DeviceStateChangedEventArgs : EventArgs
    {
        private readonly DeviceState _state;

        public DeviceState State
        {
            get { return _state; }
        }

        public DeviceStateChangedEventArgs(DeviceState state)
        {
            this._state = state;
        }
    }
}
