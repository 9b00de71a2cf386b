/*
 * Extends the device info set with three more bytes, tagged 0xCA–0xCC. Its members and tags match
 * IXDeviceInfo one for one, yet the two are separate types, so a value of one converts to the
 * other only if its class implements both.
 */
using System;

namespace SyvaVik.Sys.X.Interfaces
{
    public interface IXDeviceBoardEEpromInfo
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
