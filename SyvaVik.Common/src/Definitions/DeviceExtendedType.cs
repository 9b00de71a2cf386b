/*
 * Extended device kinds; Undefined at 0 is also the enum's default value.
 */
namespace SyvaVik.Common.Definitions
{
    public enum DeviceExtendedType
    {
        Undefined = 0,
        InsoleBT = 1,
        HDsEmg = 2,
        AnalogBoard = 3
    }
}
