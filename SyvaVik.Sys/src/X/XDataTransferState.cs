/*
 * Transfer state. The default value, and any unset field, is Idle (0).
 */
using CyUSB;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.X
{
    enum XDataTransferState
    {
        Idle,
        Transfering
    }
}
