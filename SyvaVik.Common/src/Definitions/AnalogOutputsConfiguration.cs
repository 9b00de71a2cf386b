/*
 * Keeps a fixed table of 40 analog output settings, created up front so that CopyFromSource can
 * overwrite their values in place instead of swapping in the source's objects.
 */
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    public class AnalogOutputsConfiguration : IAnalogOutputsConfiguration
    {
        public IAnalogOutput[] AnalogOutputs { get; set; }

        public AnalogOutputsConfiguration()
        {
            this.AnalogOutputs = new IAnalogOutput[40];
            for (int ch = 0; ch < 40; ch++)
            {
                this.AnalogOutputs[ch] = new AnalogOutput();
            }

        }

        /// <summary>
        /// Copies values, not references; the source must expose at least 40 non-null entries or
        /// the loop throws.
        /// </summary>
        public void CopyFromSource(IAnalogOutputsConfiguration sourceConfiguration)
        {
            for (int ch = 0; ch < 40; ch++)
            {
                this.AnalogOutputs[ch].ChannelAxis = sourceConfiguration.AnalogOutputs[ch].ChannelAxis;
                this.AnalogOutputs[ch].SensorNum = sourceConfiguration.AnalogOutputs[ch].SensorNum;
                this.AnalogOutputs[ch].ChannelType = sourceConfiguration.AnalogOutputs[ch].ChannelType;
            }
        }
    }
}
