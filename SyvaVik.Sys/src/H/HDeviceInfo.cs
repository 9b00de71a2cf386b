/*
 * Carries the same thirteen byte properties as HDeviceBoardEEpromInfo but exposes them through
 * IHDeviceInfo, as a settable holder with no validation or behavior.
 */
using System;
using System.Timers;
using SyvaVik.Sys.H.Interfaces;

namespace SyvaVik.Sys.H
{
    /// <summary>
    /// Internal by default and constructor-free, so each value reads zero until populated.
    /// </summary>
    class HDeviceInfo : IHDeviceInfo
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
        /// Stored as a byte rather than bool, so nothing limits it to 0 or 1.
        /// </summary>
        public byte RemoteRecordingFlagAvailable { get; set; }
        public byte RemoteRecordingInProgress { get; set; }
    }
}
