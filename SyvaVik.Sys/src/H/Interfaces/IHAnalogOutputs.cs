/*
 * Analog output contract: check and apply a configuration, read the current one back, or reset to
 * the default; it is disposable.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.H.Interfaces
{
    public interface IHAnalogOutputs : IDisposable
    {
        void CheckAndConfigure(IAnalogOutputsConfiguration captureConfiguration);
        IAnalogOutputsConfiguration Configuration();
        void SetDefaultConfiguration();
    }
}
