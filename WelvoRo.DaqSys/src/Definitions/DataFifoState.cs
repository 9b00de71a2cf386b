namespace WelvoRo.DaqSys.Definitions
{
    /// <summary>
    ///     This enum describes the possible sensor fifo state.
    /// </summary>
    internal enum DataFifoState
    {
        SensorNotCapturing,

        StartDataFiFo,

        ErrorFullFifo,

        Error
    }
}
