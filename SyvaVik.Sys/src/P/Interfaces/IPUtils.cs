/*
 * Reads and writes the whole IPDeviceBoardEEpromInfo record. It is IDisposable, so callers must
 * dispose it.
 */
using System;

namespace SyvaVik.Sys.P.Interfaces
{
    public interface IPUtils : IDisposable
    {
        void UpdateDeviceBoardEEPROMInfo(IPDeviceBoardEEpromInfo eepromInfo);
        IPDeviceBoardEEpromInfo GetDeviceBoardEEPROMInfo();
    }
}
