/*
 * Plain mutable holder for a device's three-part hardware and firmware versions, mode, type, RF
 * channel and analog output count, all bytes, exposed through IPDeviceInfo without any validation.
 */
using SyvaVik.Sys.P.Interfaces;


namespace SyvaVik.Sys.P
{
    internal class PDeviceInfo : IPDeviceInfo
    {
        public byte HwVersionMajor { get; set; }
        public byte HwVersionMiddle { get; set; }
        public byte HwVersionMinor { get; set; }
        public byte FwVersionMajor { get; set; }
        public byte FwVersionMiddle { get; set; }
        public byte FwVersionMinor { get; set; }
        public byte Mode { get; set; }
        public byte Type { get; set; }
        public byte RfChannel { get; set; }
        public byte AnalogOutputs { get; set; }
    }
}
