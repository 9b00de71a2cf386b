namespace SyvaVik.Sys.P.Helpers
{
    /// <summary>
    /// Maps a 2-bit battery reading onto a 16-step scale; only the four reachable steps 0, 5, 10
    /// and 15 are used.
    /// </summary>
    internal static class BatteryLevelHelper
    {
        //the conversion rule is stated in the document "BatteryDescription_2_2_0"
        private static readonly short[] lookupTable = {0, 5, 10, 15};

        internal static short ConvertFrom4To16Levels(short inValue)
        {
            // Masking keeps the index within 0..3, so any input, including negative or larger
            // values, reads the table without going out of range; for example 6 (binary 110) gives
            // index 2 and returns 10.
            return lookupTable[inValue & 0x03];
        }
    }
}
