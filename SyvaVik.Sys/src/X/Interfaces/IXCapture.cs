/*
 * Declares data capture from either the sensors' ADC or sensor memory, each with its own
 * start/stop pair, reporting data through two events. Configure and Configuration set and read the
 * capture settings, and the internal trigger has separate on and off calls.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.X.Interfaces
{
    public interface IXCapture : IDisposable
    {
        void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod, SamplingRate samplingRate);
        void StopFromSensorADC();
        void StartFromSensorMemory(int trialId, SamplingRate outputRate);
        void StopFromSensorMemory(bool isFromRestartCall);
        void Configure(ICaptureConfiguration captureConfiguration);
        ICaptureConfiguration Configuration();
        void TurnInternalTrigger_ON();
        void TurnInternalTrigger_OFF();
        event EventHandler<DataAvailableEventArgs> DataAvailable;
        event EventHandler<WX_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;

    }
}
