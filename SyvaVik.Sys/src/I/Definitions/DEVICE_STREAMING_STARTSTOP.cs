namespace SyvaVik.Sys.I
{
    /// <summary>
    /// The parameter of the streaming command (0xBA): 1 starts the insoles' live data, 0 stops it.
    /// </summary>
    internal static class DEVICE_STREAMING_STARTSTOP
    {
        internal const byte ST_START = 1;
        internal const byte ST_STOP = 0;
    }
}
