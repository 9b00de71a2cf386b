/*
 * Holds the settings of one analog output channel; the constructor starts every instance at sensor
 * 0, axis 0 and an Undefined channel type.
 */
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    public class AnalogOutput : IAnalogOutput
    {
        public int SensorNum { get; set; }
        public int ChannelAxis { get; set; }
        public AnalogOutputChannelType ChannelType { get; set; }

        public AnalogOutput()
        {
            SensorNum = 0;
            ChannelAxis = 0;
            ChannelType = AnalogOutputChannelType.Undefined;
        }
    }
}
