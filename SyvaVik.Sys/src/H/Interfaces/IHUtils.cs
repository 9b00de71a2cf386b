/*
 * Utility contract reached through IHDevice.Utils: read or write board EEPROM info and update the
 * FPGA firmware.
 */
using System;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.H.Interfaces
{
    public interface IHUtils : IDisposable
    {
        void UpdateDeviceBoardEEPROMInfo(IHDeviceBoardEEpromInfo eepromInfo);
        IHDeviceBoardEEpromInfo GetDeviceBoardEEPROMInfo();
        void UpdateFPGAFirmware();
    }
}
