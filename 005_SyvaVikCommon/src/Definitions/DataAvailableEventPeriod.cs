namespace SyvaVik.Common.Definitions
{
    /// <summary>
    /// Values 0 to 3 run from the longest period to the shortest, so ms_10 (3) gives the most
    /// frequent events of those; ms_200, ms_20 and ms_400 follow, and None asks for no periodic
    /// event.
    /// </summary>
    public enum DataAvailableEventPeriod
    {
        ms_100 = 0,
        ms_50 = 1,
        ms_25 = 2,
        ms_10 = 3,
        ms_200 = 4,
        ms_20 = 5,
        ms_400 = 6,
        None = 7
    }
}
