/*
 * Holds the array of analog outputs, with a method that takes another configuration as its source.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Interfaces
{
    // Interfaccia IAnalogOutputsConfiguration
    public interface IAnalogOutputsConfiguration
    {
        IAnalogOutput[]      AnalogOutputs { get; set; }
        /// <summary>
        /// The interface does not say whether the array or its elements are shared or duplicated;
        /// that is left to each implementation.
        /// </summary>
        void CopyFromSource(IAnalogOutputsConfiguration sourceConfiguration);
    }
}
