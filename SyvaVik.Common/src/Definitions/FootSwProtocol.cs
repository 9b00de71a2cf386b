/*
 * Foot-switch protocol choices, stepping from full foot at 0 to quarter foot at 2.
 */
namespace SyvaVik.Common.Definitions
{
    public enum FootSwProtocol
    {
        FullFoot = 0,
        HalfFoot = 1,
        QuarterFoot = 2
    }
}
