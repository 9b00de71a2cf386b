/*
 * Maps a one-byte protocol code to a MemoryTrialProtocols value through one switch. Codes 0 to 10
 * and 20 to 24 each select a distinct protocol, and any other byte returns the 2 kHz EMG protocol
 * instead of throwing.
 */
using SyvaVik.Sys.H.Definitions;

namespace SyvaVik.Sys.H.Helpers
{
    static class MemoryTrialProtocolsHelper
    {
        /// <summary>
        /// The result alone cannot show whether the input was a known code: 0, 11 and 255 all
        /// return Emg_2kHz.
        /// </summary>
        internal static MemoryTrialProtocols FromByteToTrialProtocol(byte protocolCode) 
        {
            switch(protocolCode)
            {
                case 0:
                    return MemoryTrialProtocols.Emg_2kHz;
                case 1:
                    return MemoryTrialProtocols.Emg_4kHz;
                case 2:
                    return MemoryTrialProtocols.Emg_2kHz_RawAccGyroMagData_100Hz;
                case 3:
                    return MemoryTrialProtocols.Emg_2kHz_RawAccGyroData_200Hz;
                case 4:
                    return MemoryTrialProtocols.Emg_2kHz_Fused6xData_100Hz;
                case 5:
                    return MemoryTrialProtocols.RawAccGyroMagData_400Hz;
                case 6:
                    return MemoryTrialProtocols.RawAccGyroData_500Hz;
                case 7:
                    return MemoryTrialProtocols.Fused6xData_400Hz;
                case 8:
                    return MemoryTrialProtocols.Fused9xData_400Hz;
                case 9:
                    return MemoryTrialProtocols.Mixed6xData_200Hz;
                case 10:
                    return MemoryTrialProtocols.Mixed9xData_200Hz;
                // Codes 11 through 19 match no case and reach the default branch, because the
                // insole protocols start at 20.
                case 20:
                    return MemoryTrialProtocols.Insole_100Hz;
                case 21:
                    return MemoryTrialProtocols.InsoleHighRes_100Hz;
                case 22:
                    return MemoryTrialProtocols.Insole_100Hz_RawAccGyroData_500Hz;
                case 23:
                    return MemoryTrialProtocols.Insole_100Hz_Fused6xData_400Hz;
                case 24:
                    return MemoryTrialProtocols.Insole_100Hz_Mixed6xData_200Hz;
                // Unknown codes map to the same value as code 0, so the method returns a valid
                // enum value for all 256 byte inputs.
                default:
                    return MemoryTrialProtocols.Emg_2kHz;
            }
        }
    }
}
