/*
 * Same two values as HDataTransferState: Idle (0) and Transfering (1).
 */
namespace SyvaVik.Sys.P
{
    internal enum PDataTransferState
    {
        Idle = 0,
        Transfering = 1
    }
}
