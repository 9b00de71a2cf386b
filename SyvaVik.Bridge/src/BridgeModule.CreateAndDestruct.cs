using System;
using System.Runtime.InteropServices;
using SyvaVik;

internal static unsafe partial class BridgeModule
{
    /// <summary>
    /// Allocates the block the other entry points take and stores a new DaqSystem in its slot.
    /// SyvaVik_Bridge_Destroy disposes the system and frees the block.
    /// </summary>
    internal static void* SyvaVik_Bridge_Create()
    {
        var bridge = (SyvaVik_DaqSystem*)Marshal.AllocHGlobal(sizeof(SyvaVik_DaqSystem));
        *bridge = default(SyvaVik_DaqSystem);
        SetDaqSystemSlot((DaqSystemSlot*)bridge, new DaqSystem());
        return bridge;
    }

    /// <summary>
    /// Disposes the system the block holds and frees its handle; the block itself stays.
    /// </summary>
    internal static void DestructDaqSystem(SyvaVik_DaqSystem* daqSystem)
    {
        var slot = (DaqSystemSlot*)daqSystem;
        ((IDisposable)GetDaqSystem(slot))?.Dispose();
        FreeDaqSystemSlot(slot);
    }
}
