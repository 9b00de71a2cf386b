/*
 * Decodes a trial protocol byte into MemoryTrialProtocols. Codes 0 to 10 follow the order of
 * XConstant's EMG+IMU protocol masks. The insole protocols use 20 to 24, in the same order as
 * XConstant's insole masks 0 to 4, so an insole byte decoded here must carry the offset of 20.
 */
using SyvaVik.Sys.X.Definitions;

namespace SyvaVik.Sys.X.Helpers
{
    static class MemoryTrialProtocolsHelper
    {
        internal static MemoryTrialProtocols FromByteToTrialProtocol(byte protocolCode)
        {
            switch (protocolCode)
            {
                case 0: return MemoryTrialProtocols.Emg_2kHz;
                case 1: return MemoryTrialProtocols.Emg_4kHz;
                case 2: return MemoryTrialProtocols.Emg_2kHz_RawAccGyroMagData_100Hz;
                case 3: return MemoryTrialProtocols.Emg_2kHz_RawAccGyroData_200Hz;
                case 4: return MemoryTrialProtocols.Emg_2kHz_Fused6xData_100Hz;
                case 5: return MemoryTrialProtocols.RawAccGyroMagData_400Hz;
                case 6: return MemoryTrialProtocols.RawAccGyroData_500Hz;
                case 7: return MemoryTrialProtocols.Fused6xData_400Hz;
                case 8: return MemoryTrialProtocols.Fused9xData_400Hz;
                case 9: return MemoryTrialProtocols.Mixed6xData_200Hz;
                case 10: return MemoryTrialProtocols.Mixed9xData_200Hz;
                case 20: return MemoryTrialProtocols.Insole_100Hz;
                case 21: return MemoryTrialProtocols.InsoleHighRes_100Hz;
                case 22: return MemoryTrialProtocols.Insole_100Hz_RawAccGyroData_500Hz;
                case 23: return MemoryTrialProtocols.Insole_100Hz_Fused6xData_400Hz;
                case 24: return MemoryTrialProtocols.Insole_100Hz_Mixed6xData_200Hz;
                // Codes 11 to 19 and 25 and above also give Emg_2kHz, so after this call an
                // unknown code cannot be told apart from a real code 0.
                default: return MemoryTrialProtocols.Emg_2kHz;
            }
        }
    }
}
