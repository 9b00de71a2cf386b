/*
 * Reads and writes the X board EEPROM record and, beyond IPUtils, updates FPGA firmware;
 * disposable.
 */
using System;

namespace SyvaVik.Sys.X.Interfaces
{
    public interface IXUtils : IDisposable
    {
        void UpdateDeviceBoardEEPROMInfo(IXDeviceBoardEEpromInfo eepromInfo);
        IXDeviceBoardEEpromInfo GetDeviceBoardEEPROMInfo();
        void UpdateFPGAFirmware();
    }
}
