/*
 * Checks and applies, reads back, or resets to default the analog outputs configuration;
 * disposable.
 */
using System;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.X.Interfaces
{
    public interface IXAnalogOutputs : IDisposable
    {
        void CheckAndConfigure(IAnalogOutputsConfiguration captureConfiguration);
        IAnalogOutputsConfiguration Configuration();
        void SetDefaultConfiguration();
    }
}
