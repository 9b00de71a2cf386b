/*
 * Public FIFO state codes: not capturing, started, full-FIFO error, or another error.
 */
namespace SyvaVik.Sys.I.Definitions
{
    public enum DataFifoState
    {
        SensorNotCapturing = 0,
        StartDataFiFo = 1,
        ErrorFullFifo = 2,
        Error = 3
    }
}
