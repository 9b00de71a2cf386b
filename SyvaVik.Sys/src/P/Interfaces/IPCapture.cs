/*
 * Capture contract with the same members as IBCapture, using its own memory status and
 * memory-event types, plus WriteSyncData. Live ADC data arrive through DataAvailable and memory
 * data through SensorMemoryDataAvailable. Configure takes a sampling rate along with the
 * configuration.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.P.Interfaces
{
    public interface IPCapture : IDisposable
    {
        void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod);
        void StopFromSensorADC();
        void StartFromSensorMemory(bool isFromRestartCall, bool isMemorySelectiveReading, int memorySelectiveTrial);
        void StopFromSensorMemory(bool isFromRestartCall);
        IPSensorMemoryStatus SensorsMemoryStatus();
        ISensorInfoData[] SensorsInfoData();
        void Configure(ICaptureConfiguration captureConfiguration, SamplingRate samplingRate);
        ICaptureConfiguration Configuration();
        void TurnInternalTrigger_ON();
        void TurnInternalTrigger_OFF();
        /// <summary>
        /// No other capture contract declares this; it takes a double value and an absoluteValue
        /// flag.
        /// </summary>
        void WriteSyncData(double data, bool absoluteValue);
        event EventHandler<DataAvailableEventArgs> DataAvailable;
        event EventHandler<WP_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;
    }
}
