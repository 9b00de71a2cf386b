/*
 * Outcome of a sensor check; Failed at 0 is the default, not NotExecuted.
 */
namespace SyvaVik.Common.Definitions
{
    public enum SensorCheckReport
    {
        Failed = 0,
        Passed = 1,
        NotExecuted = 2
    }
}
