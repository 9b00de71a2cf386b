/*
 * Raw byte fields for a device: hardware and firmware versions, mode, type, RF channel and analog
 * outputs.
 */
namespace SyvaVik.Sys.B.Interfaces
{
     public interface IBDeviceInfo
     {
        public byte HwVersionMajor { get; set; }
        public byte HwVersionMiddle { get; set; }
        public byte HwVersionMinor { get; set; }
        public byte FwVersionMajor { get; set; }
        public byte FwVersionMiddle { get; set; }
        public byte FwVersionMinor { get; set; }
        public byte Mode { get; set; }
        public byte Type { get; set; }
        /// <summary>
        /// A byte here, while IBDevice exposes RfChannel as the RFChannel type.
        /// </summary>
        public byte RfChannel { get; set; }
        public byte AnalogOutputs { get; set; }
    }
}
