/*
 * Plain data holder of thirteen byte properties: hardware and firmware version parts, mode, type,
 * RF channel, analog outputs, a memory id and two remote-recording flags. None of them is
 * validated, so any byte value is kept exactly as set, and unset ones read zero.
 */
namespace SyvaVik.Sys.X
{
    class XDeviceBoardEEpromInfo : Interfaces.IXDeviceBoardEEpromInfo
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
