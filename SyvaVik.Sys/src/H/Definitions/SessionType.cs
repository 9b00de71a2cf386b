namespace SyvaVik.Sys.H.Definitions
{
    /// <summary>
    /// The deviceReq values HDevice.FindAndInitialize takes: a hub, a simulating hub, or the
    /// sensors alone.
    /// </summary>
    internal enum SessionType
    {
        DeviceSession = 0,
        SimulatedSession = 1,
        SensorsSession = 2
    }
}
