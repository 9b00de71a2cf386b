/*
 * Describes one analog output: a sensor number, an axis of that sensor's channel and the kind of
 * signal that feeds it.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Interfaces
{
    public interface IAnalogOutput
    {
        int  SensorNum    { get; set; }
        int  ChannelAxis  { get; set; }
        AnalogOutputChannelType ChannelType { get; set; }
    }
}
