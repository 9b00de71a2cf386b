/*
 * Data-available event periods; larger values mean shorter periods, from 100 ms at 0 down to 10 ms
 * at 3.
 */
namespace SyvaVik.Common.Definitions
{
    public enum DataAvailableEventPeriod
    {
        ms_100 = 0,
        ms_50 = 1,
        ms_25 = 2,
        ms_10 = 3
    }
}
