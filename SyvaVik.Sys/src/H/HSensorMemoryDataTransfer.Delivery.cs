using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.H
{
    internal partial class HSensorMemoryDataTransfer
    {
        /// <summary>
        /// Hands on one group of 20 decoded packets (10 samples each): the arrays go through the
        /// memory data processing, which fills the missing motion samples and returns the previous
        /// group, and that group is raised as MemoryDataAvailable. The group still held is raised
        /// by OnTrialEnd once the reading has stopped.
        /// </summary>
        private void OnSensorMemoryDataAvailable(float[] emgSamples, float[,] imuSamples, float[,] accelerometerSamples,
            float[,] gyroscopeSamples, float[,] magnetometerSamples, ushort[] remoteControlEvents, float[,,] footSwRawSamples,
            float[,] footSwSamples, float[,] insoleSamples, float[,] insoleImuSamples, float[,] insoleAccelerometerSamples,
            float[,] insoleGyroscopeSamples, float[,] insoleMagnetometerSamples)
        {
            var args = new WH_SensorMemoryDataAvailableEventArgs
            {
                SamplesNumber = 200,
                EmgSamples = emgSamples,
                ImuSamples = imuSamples,
                AccelerometerSamples = accelerometerSamples,
                GyroscopeSamples = gyroscopeSamples,
                MagnetometerSamples = magnetometerSamples,
                RemoteControlEvents = remoteControlEvents,
                FootSwRawSamples = footSwRawSamples,
                FootSwSamples = footSwSamples,
                InsoleSamples = insoleSamples,
                InsoleScanNumber = _insoleSampleNumber,
                InsoleImuSamples = insoleImuSamples,
                InsoleImuScanNumber = _insoleImuSampleNumber,
                InsoleAccelerometerSamples = insoleAccelerometerSamples,
                InsoleGyroscopeSamples = insoleGyroscopeSamples,
                TrialEnd = !TransferInProgress,
                TrialId = _trialId,
                SensorNumber = _sensor,
                InsoleSize = InsoleSize.Undefined,
                ErrorCode = _deviceError
            };

            var processed = _memoryDataProcessing.ProcessData(args, _magDataInterpolationEnabled, out _);
            if (processed != null)
                MemoryDataAvailable?.Invoke(this, processed);
        }

        /// <summary>
        /// Once the reading has stopped, raises the group the memory data processing still holds,
        /// as the trial's end. The processing goes with it, so the group is raised once; Start
        /// makes a new one.
        /// </summary>
        private void OnTrialEnd()
        {
            var processed = _memoryDataProcessing?.ProcessLastData(_magDataInterpolationEnabled);
            _memoryDataProcessing = null;
            if (processed == null)
                return;
            processed.TrialEnd = true;
            MemoryDataAvailable?.Invoke(this, processed);
        }
    }
}
