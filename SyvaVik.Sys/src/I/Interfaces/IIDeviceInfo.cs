/*
 * Raw byte device info with the same members as IBDeviceInfo (versions, mode, type, RF channel and
 * analog outputs), declared as a separate type.
 */
namespace SyvaVik.Sys.I.Interfaces
{
     public interface IIDeviceInfo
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
