/*
 * Converts a battery level to percent with 15 as 100, truncating: 7 gives 46.
 */
namespace SyvaVik.Sys.X.Helpers
{
    public static class BatteryLevelHelper
    {
        public static int GetBatteryLevelInPercent(int level)
        {
            float percentLevel = ((level * 100f) / 15f);
            return (int)percentLevel;
        }
    }
}
