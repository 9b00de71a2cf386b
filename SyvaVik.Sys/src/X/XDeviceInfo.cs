/*
 * Carries the same thirteen byte properties as the board EEPROM info class but implements the
 * device-info interface instead. Each is a plain auto-property with no checks, so values stay
 * exactly as assigned and default to zero.
 */
namespace SyvaVik.Sys.X
{
    internal class XDeviceInfo : Interfaces.IXDeviceInfo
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
        public byte FixedMemoryId { get; set; }
        public byte RemoteRecordingFlagAvailable { get; set; }
        public byte RemoteRecordingInProgress { get; set; }
    }
}
