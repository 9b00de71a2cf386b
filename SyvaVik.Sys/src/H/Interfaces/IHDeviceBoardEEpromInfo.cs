/*
 * Byte-valued board EEPROM record that IHUtils reads and writes: versions, mode, type, RF channel,
 * analog outputs, fixed memory id and two remote-recording members.
 */
namespace SyvaVik.Sys.H.Interfaces
{
     public interface IHDeviceBoardEEpromInfo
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
        /// <summary>
        /// Both remote-recording members are bytes, while IHDevice exposes
        /// RemoteRecordingInProgress as a bool.
        /// </summary>
        public byte RemoteRecordingFlagAvailable { get; set; }
        public byte RemoteRecordingInProgress { get; set; }
    }
}
