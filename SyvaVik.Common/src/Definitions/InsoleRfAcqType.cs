/*
 * Insole acquisition modes over the RF link; the names match InsoleBtAcqType but the values
 * differ, so Mixed6xData is 4 here and 2 there.
 */
namespace SyvaVik.Common.Definitions
{
    public enum InsoleRfAcqType
    {
        Insole_100Hz = 0,
        InsoleHighRes_100Hz = 1, 
        Insole_100Hz_RawAccGyroData_500Hz = 2,
        Insole_100Hz_Fused6xData_400Hz = 3,
        Insole_100Hz_Mixed6xData_200Hz = 4
    }
}
