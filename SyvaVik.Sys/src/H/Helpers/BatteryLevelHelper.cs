namespace SyvaVik.Sys.H.Helpers
{
    /// <summary>
    /// Battery level.
    /// </summary>
    public static class BatteryLevelHelper
    {
        /// <summary>
        /// Get Battery Level: based on received value of the Batt_Level field, calculate the battery level
        /// in percent.
        /// </summary>
        /// <param name="level">the value of the Batt_Level field</param>
        /// <returns>the battery level, in percent </returns>
        public static int GetBatteryLevelInPercent(int level)
        {
            // The field spans 0 to 15, so 15 maps to 100 and 8 maps to 53.33. Values above 15
            // exceed 100 and negatives go below 0, since nothing clamps them.
            float value = level * 100.0f / 15.0f;
            // The cast truncates toward zero rather than rounding, so 14 gives 93 and not 94.
            int intValue = (int)value;
            return intValue;
        }
    }
}
