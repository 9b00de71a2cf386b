/*
 * Analog acquisition rate choices; the faster 2 kHz mode takes value 0.
 */
namespace SyvaVik.Common.Definitions
{
    public enum AnalogAcqType
    {
        Analog_2kHz = 0,
        Analog_1kHz = 1
    }
}
