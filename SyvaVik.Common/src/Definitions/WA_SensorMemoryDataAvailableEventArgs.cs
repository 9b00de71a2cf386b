/*
 * Declares no members and no EventArgs base, so its instances carry no data.
 */
namespace SyvaVik.Common.Definitions
{
    public class WA_SensorMemoryDataAvailableEventArgs
    {
    }
}
