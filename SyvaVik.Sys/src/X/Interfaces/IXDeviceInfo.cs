/*
 * The X device info record: thirteen byte properties tagged consecutively from 0xC0 to 0xCC. It
 * lists the same members as IXDeviceBoardEEpromInfo, but as a distinct type, so changing one does
 * not change the other.
 */
using System;

namespace SyvaVik.Sys.X.Interfaces
{
    public interface IXDeviceInfo
    {
        byte HwVersionMajor { get; set; } // 0xC0
        byte HwVersionMiddle { get; set; } // 0xC1
        byte HwVersionMinor { get; set; } // 0xC2

        byte FwVersionMajor { get; set; } // 0xC3
        byte FwVersionMiddle { get; set; } // 0xC4
        byte FwVersionMinor { get; set; } // 0xC5

        byte Mode { get; set; } // 0xC6
        byte Type { get; set; } // 0xC7
        
        byte RfChannel { get; set; } // 0xC8
        byte AnalogOutputs { get; set; } // 0xC9

        byte FixedMemoryId { get; set; } // 0xCA
        byte RemoteRecordingFlagAvailable { get; set; } // 0xCB
        byte RemoteRecordingInProgress { get; set; } // 0xCC
    }
}
