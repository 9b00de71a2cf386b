/*
 * Capture contract with live ADC data through DataAvailable and sensor-memory data through
 * SensorMemoryDataAvailable. Memory reading starts from a ushort trial id and stops without a
 * restart flag.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.I.Interfaces
{
    public interface IICapture : IDisposable
    {
        void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod);
        void StopFromSensorADC();
        void StartFromSensorMemory(ushort trialId);
        void StopFromSensorMemory();
        ISensorInfoData[] SensorsInfoData();
        void Configure(ICaptureConfiguration captureConfiguration);
        /// <summary>
        /// Internal member of a public interface, so code outside this assembly cannot call it.
        /// </summary>
        internal void ConfigureToDefault();
        ICaptureConfiguration Configuration();
        void TurnInternalTrigger_ON();
        void TurnInternalTrigger_OFF();
        event EventHandler<DataAvailableEventArgs> DataAvailable;
        event EventHandler<WI_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;
    }
}
