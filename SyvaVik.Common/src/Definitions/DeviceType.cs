/*
 * Device families; Undefined at 0 is what an unset field of this type holds.
 */
namespace SyvaVik.Common.Definitions
{
    public enum DeviceType
    {
        Undefined = 0,
        WavePlus = 1,
        WavePlusLight = 2,
        SyvaVik = 3,
        PicoBT = 4
    }
}
