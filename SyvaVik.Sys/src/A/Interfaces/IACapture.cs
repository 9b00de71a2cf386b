/*
 * Capture contract: start and stop ADC sampling with a chosen event period, set and read the
 * capture configuration, toggle the internal trigger, and receive data through DataAvailable.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.A.Interfaces
{
    public interface IACapture : IDisposable
    {
        void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod);
        void StopFromSensorADC();
        void Configure(ICaptureConfiguration captureConfiguration);
        ICaptureConfiguration Configuration();
        void TurnInternalTrigger_ON();
        void TurnInternalTrigger_OFF();
        event EventHandler<DataAvailableEventArgs> DataAvailable;
    }
}
