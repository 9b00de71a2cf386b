/*
 * Plain settable record of a device's identity: three-byte hardware and firmware versions, mode
 * and type bytes, an ID string, channel name lists and a voltage range.
 */
using System.Linq;
using SyvaVik.Sys.A.Interfaces;

namespace SyvaVik.Sys.A
{
    internal class ADeviceInfo : IADeviceInfo
    {
        private string[] _deviceAnalogChannels;
        private string[] _deviceDigitalChannels;
        public byte HwVersionMajor { get; set; }
        public byte HwVersionMiddle { get; set; }
        public byte HwVersionMinor { get; set; }
        public byte FwVersionMajor { get; set; }
        public byte FwVersionMiddle { get; set; }
        public byte FwVersionMinor { get; set; }
        public byte Mode { get; set; }
        public byte Type { get; set; }
        public string DeviceID { get; set; }
        public string[] DeviceAnalogChannels
        {
            get { return _deviceAnalogChannels; }
            // Stores a new array holding at most the first 32 names (MAX_DEVICE_SENSORS_NUM), so
            // 40 names become 32 and 10 stay 10; null stays null.
            set { _deviceAnalogChannels = value?.Take(SyvaVik.Sys.A.Definitions.AConstant.MAX_DEVICE_SENSORS_NUM).ToArray(); }
        }
        public string[] DeviceDigitalChannels
        {
            get { return _deviceDigitalChannels; }
            // Same 32-name cap as the analog list.
            set { _deviceDigitalChannels = value?.Take(SyvaVik.Sys.A.Definitions.AConstant.MAX_DEVICE_SENSORS_NUM).ToArray(); }
        }
        public double[] VoltageRange { get; set; }
    }
}
