/*
 * Enumerates the protocols a recorded memory trial can use, in two numbered blocks.
 */
namespace SyvaVik.Sys.X.Definitions
{
    public enum MemoryTrialProtocols
    {
        Emg_2kHz,
        Emg_4kHz,
        Emg_2kHz_RawAccGyroMagData_100Hz,
        Emg_2kHz_RawAccGyroData_200Hz,
        Emg_2kHz_Fused6xData_100Hz,
        RawAccGyroMagData_400Hz,
        RawAccGyroData_500Hz,
        Fused6xData_400Hz,
        Fused9xData_400Hz,
        Mixed6xData_200Hz,
        Mixed9xData_200Hz,

        /// <summary>
        /// Pinned at 20, so the insole protocols run 20–24 and values 11–19 stay unused. Adding
        /// members before this line keeps these values, but adding enough to reach 20 would
        /// silently duplicate them.
        /// </summary>
        Insole_100Hz = 20,
        InsoleHighRes_100Hz,
        Insole_100Hz_RawAccGyroData_500Hz,
        Insole_100Hz_Fused6xData_400Hz,
        Insole_100Hz_Mixed6xData_200Hz,
    }
}
