/*
 * Analog trigger choices: no trigger at 0, then analog, then digital trigger.
 */
namespace SyvaVik.Common.Definitions
{
    public enum AnalogTriggerMode
    {
        NoTrigger = 0,
        AnalogTrigger = 1,
        DigitalTrigger = 2
    }
}
