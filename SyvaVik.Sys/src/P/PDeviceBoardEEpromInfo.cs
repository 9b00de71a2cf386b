/*
 * Plain mutable holder for a board's two-part hardware and firmware versions plus mode and type
 * bytes, exposed through IPDeviceBoardEEpromInfo with no logic.
 */
using SyvaVik.Sys.P.Interfaces;

namespace SyvaVik.Sys.P
{
    internal class PDeviceBoardEEpromInfo : IPDeviceBoardEEpromInfo
    {
        public byte HwVersionMajor { get; set; }
        public byte HwVersionMinor { get; set; }
        public byte FwVersionMajor { get; set; }
        public byte FwVersionMinor { get; set; }
        public byte Mode { get; set; }
        public byte Type { get; set; }
    }
}
