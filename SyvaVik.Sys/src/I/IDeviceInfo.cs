/*
 * Holds a device description as plain read-write byte properties, covering three-part hardware and
 * firmware versions, mode, type, RF channel and analog outputs, exposed through IIDeviceInfo with
 * no validation.
 */
using System;
using SyvaVik.Sys.I;

namespace SyvaVik.Sys.I
{
	class IDeviceInfo: Interfaces.IIDeviceInfo 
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
