/*
 * Two-value transfer state: Idle (0) or Transfering (1).
 */
namespace SyvaVik.Sys.H
{
    internal enum HDataTransferState
    {
        Idle = 0,
        Transfering = 1
    }
}
