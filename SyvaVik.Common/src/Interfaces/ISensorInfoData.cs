/*
 * Version details for a sensor: the hardware version and two firmware versions, plus an
 * InfoAvailable flag.
 */
namespace SyvaVik.Common.Interfaces
{
    // Interfaccia ISensorInfoData
    public interface ISensorInfoData
    {
        IVersion    HardwareVersion { get; set; }
        IVersion    FirmwareAVersion { get; set; }
        IVersion    FirmwareBVersion { get; set; }
        bool        InfoAvailable { get; set; }
    }
}
