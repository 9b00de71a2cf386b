namespace WelvoRo.DaqSys.Definitions
{
    /// <summary>
    ///     This enum describes the possible device state.
    /// </summary>
    public enum DeviceState
    {
        NotConnected,

        SearchingDevices,

        DeviceAvailable,

        Connecting,

        Idle,

        Capturing,

        Error
    }
}
