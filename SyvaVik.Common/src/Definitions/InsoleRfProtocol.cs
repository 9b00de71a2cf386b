/*
 * Insole RF protocol choice: the proprietary protocol at 0 or Bluetooth at 1.
 */
namespace SyvaVik.Common.Definitions
{
    public enum InsoleRfProtocol
    {
        PROPRIETARY_PROTOCOL = 0,
        BT_PROTOCOL = 1
    }
}
