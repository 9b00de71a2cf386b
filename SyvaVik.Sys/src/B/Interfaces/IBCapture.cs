/*
 * Capture contract with two data paths: live ADC sampling reported through DataAvailable, and
 * sensor memory reading reported through SensorMemoryDataAvailable. It also returns memory status
 * and per-sensor info. Unlike IACapture, its Configure takes a sampling rate along with the
 * configuration.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Sys.B.Interfaces
{
    public interface IBCapture : IDisposable
    {
        void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod);
        void StopFromSensorADC();
        /// <summary>
        /// Both memory calls take a restart flag; starting also takes a selective-reading flag and
        /// a trial number.
        /// </summary>
        void StartFromSensorMemory(bool isFromRestartCall, bool isMemorySelectiveReading, int memorySelectiveTrial);
        void StopFromSensorMemory(bool isFromRestartCall);
        IBSensorMemoryStatus SensorsMemoryStatus();
        ISensorInfoData[] SensorsInfoData();
        void Configure(ICaptureConfiguration captureConfiguration, SamplingRate samplingRate);
        ICaptureConfiguration Configuration();
        void TurnInternalTrigger_ON();
        void TurnInternalTrigger_OFF();        
        event EventHandler<DataAvailableEventArgs> DataAvailable;
        event EventHandler<WB_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;
    }
}
