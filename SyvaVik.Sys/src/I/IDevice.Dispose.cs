namespace SyvaVik.Sys.I
{
    public partial class IDevice
    {
        /// <summary>
        /// Stops watching for the dongle, ends the transfer and the capture, closes the serial port
        /// and releases the insoles. From the finalizer only the flags are set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            IsDisposing = true;
            if (disposing)
            {
                _deviceWatcher.Added -= OnDeviceAdded;
                _deviceWatcher.Removed -= OnDeviceRemoved;
                _deviceWatcher.Stop();
                DataTransfer.Dispose();
                _capture.Dispose();
                SerialDevice?.Dispose();
                SerialDevice = null;
                foreach (ISensor sensor in Sensors)
                {
                    sensor.Dispose();
                }
                _readCancellationTokenSource?.Dispose();
                _writeCancellationTokenSource?.Dispose();
            }
            _disposed = true;
        }
    }
}
