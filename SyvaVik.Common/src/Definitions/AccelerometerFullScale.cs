/*
 * Accelerometer full-scale choices; each higher value doubles the named range, from 2 g up to 16
 * g.
 */
namespace SyvaVik.Common.Definitions
{
    public enum AccelerometerFullScale
    {
        g_2 = 0,
        g_4 = 1,
        g_8 = 2,
        g_16 = 3
    }
}
