/*
 * Holds thirteen byte-valued settings behind IHDeviceBoardEEpromInfo as a plain mutable record
 * with no logic, so callers set and read each value directly.
 */
using System;
using System.Timers;
using SyvaVik.Sys.H.Interfaces;

namespace SyvaVik.Sys.H
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly; with no constructor,
    /// every property reads zero until a caller assigns it.
    /// </summary>
    class HDeviceBoardEEpromInfo : IHDeviceBoardEEpromInfo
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
