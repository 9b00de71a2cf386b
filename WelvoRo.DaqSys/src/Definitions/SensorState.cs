namespace WelvoRo.DaqSys.Definitions
{
    /// <summary>
    ///     This enum describes the possible sensor state.
    /// </summary>
    public enum SensorState
    {
        NotConnected,

        Enumerated,

        Connecting,

        Connected,

        Capturing
    }
}
