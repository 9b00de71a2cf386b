/*
 * Holds a device's hardware and firmware versions, each split into major, middle and minor bytes,
 * plus its mode, type, RF channel and analog output count. It exposes all of these through
 * IBDeviceInfo as settable properties.
 */
using SyvaVik.Sys.B.Interfaces;


namespace SyvaVik.Sys.B
{   
    internal class BDeviceInfo : IBDeviceInfo
    {
        #region Properties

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

        #endregion
    }
}
