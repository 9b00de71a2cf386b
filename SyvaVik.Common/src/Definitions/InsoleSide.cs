/*
 * Insole side; Undefined is 2, so default(InsoleSide) is Left, not Undefined.
 */
namespace SyvaVik.Common.Definitions
{
    public enum InsoleSide
    {
        Left = 0,
        Right = 1,
        Undefined = 2
    }
}
