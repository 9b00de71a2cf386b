/*
 * Sensor families; picks the address letter in BleDeviceFilterHelper.GetIdNumber.
 */
namespace WelvoRo.DaqSys.Definitions
{
    internal enum PicoType
    {
        WelvoRo,
        Myowise
    }
}
