/*
 * Contract behind ADeviceInfo: settable three-byte hardware and firmware versions, mode and type
 * bytes, an ID string, analog and digital channel name arrays and a voltage range.
 */
namespace SyvaVik.Sys.A.Interfaces
{
     public interface IADeviceInfo
     {
        public byte HwVersionMajor { get; set; }
        public byte HwVersionMiddle { get; set; }
        public byte HwVersionMinor { get; set; }
        public byte FwVersionMajor { get; set; }
        public byte FwVersionMiddle { get; set; }
        public byte FwVersionMinor { get; set; }
        public byte Mode { get; set; }
        public byte Type { get; set; }
        public string DeviceID { get; set; }
        public string[] DeviceAnalogChannels { get; set; }
        public string[] DeviceDigitalChannels { get; set; }
        public double[] VoltageRange { get; set; }
    }
}
