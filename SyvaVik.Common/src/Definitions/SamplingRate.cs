/*
 * Sampling rates; values rise as the rate falls, from 4000 Hz at 0 to 200 Hz at 5.
 */
namespace SyvaVik.Common.Definitions
{
    public enum SamplingRate
    {
        Hz_4000 = 0,
        Hz_2000 = 1,
        Hz_1000 = 2,
        Hz_500 = 3,
        Hz_400 = 4,
        Hz_200 = 5
    }
}
