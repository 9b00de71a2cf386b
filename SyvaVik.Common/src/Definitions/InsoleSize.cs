/*
 * Insole sizes from Small to ExtraLarge; Undefined at 0 is the default.
 */
namespace SyvaVik.Common.Definitions
{
    public enum InsoleSize
    {
        Undefined = 0,
        Small = 1,
        Medium = 2,
        Large = 3,
        ExtraLarge = 4
    }
}
