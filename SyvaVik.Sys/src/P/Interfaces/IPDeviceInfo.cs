/*
 * A read-write record of ten byte values: three-part hardware and firmware versions, mode, type,
 * radio channel and analog outputs. Each byte holds 0–255.
 */
using System;

namespace SyvaVik.Sys.P.Interfaces
{
    public interface IPDeviceInfo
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
    }
}
