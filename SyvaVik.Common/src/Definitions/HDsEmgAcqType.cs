/*
 * High-density EMG acquisition choices; the single mode sits at 0, so it is also the default.
 */
namespace SyvaVik.Common.Definitions
{
    public enum HDsEmgAcqType
    {
        HDsEmg_2kHz = 0
    }
}
