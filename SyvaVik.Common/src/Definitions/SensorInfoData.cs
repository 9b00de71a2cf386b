/*
 * Holds one hardware version and two firmware versions of a sensor, plus an InfoAvailable flag;
 * the version references start null.
 */
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    public class SensorInfoData : ISensorInfoData
    {
        public IVersion HardwareVersion { get; set; }
        public IVersion FirmwareAVersion { get; set; }
        public IVersion FirmwareBVersion { get; set; }
        public bool InfoAvailable { get; set; }
    }
}
