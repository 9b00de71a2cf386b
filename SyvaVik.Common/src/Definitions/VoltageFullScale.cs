/*
 * Analog voltage full-scale choices; values rise as the range narrows, from 10 V at 0 to 1 V at 2.
 */
namespace SyvaVik.Common.Definitions
{
    public enum VoltageFullScale
    {
        volt_10 = 0,
        volt_5 = 1,
        volt_1 = 2
    }
}
