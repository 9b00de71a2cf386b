/*
 * Capture contract with live ADC data through DataAvailable and sensor-memory data through
 * SensorMemoryDataAvailable, plus configuration and the internal trigger.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.H.Interfaces
{
    public interface IHCapture : IDisposable
    {
        void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod);
        void StopFromSensorADC();
        /// <summary>
        /// Memory reading starts for one trial id at a given output rate; unlike IBCapture,
        /// Configure takes no sampling rate.
        /// </summary>
        void StartFromSensorMemory(int trialId, SamplingRate outputRate);
        void StopFromSensorMemory(bool isFromRestartCall);
        void Configure(ICaptureConfiguration captureConfiguration);
        ICaptureConfiguration Configuration();
        void TurnInternalTrigger_ON();
        void TurnInternalTrigger_OFF();
        event EventHandler<DataAvailableEventArgs> DataAvailable;
        event EventHandler<WH_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;
    }
}
