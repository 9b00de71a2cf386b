/*
 * Device roles; MasterSlave at 3 is a role of its own, apart from Master and Slave.
 */
namespace SyvaVik.Common.Definitions
{
    public enum DeviceMode
    {
        Undefined = 0,
        Master = 1,
        Slave = 2,
        MasterSlave = 3
    }
}
