/*
 * A read-write record of six byte values, version pairs plus mode and type, passed whole to and
 * from IPUtils.
 */
using System;

namespace SyvaVik.Sys.P.Interfaces
{
    public interface IPDeviceBoardEEpromInfo
    {
        byte HwVersionMajor { get; set; } // 0xC0
        byte HwVersionMinor { get; set; } // 0xC1

        byte FwVersionMajor { get; set; } // 0xC2
        byte FwVersionMinor { get; set; } // 0xC3

        byte Mode { get; set; } // 0xC6
        byte Type { get; set; } // 0xC7
    }
}
