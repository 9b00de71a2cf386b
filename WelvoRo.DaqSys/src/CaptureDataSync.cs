/*
 * Runs a capture session over the device's sensor slots. StartCapturing resets the packet counter,
 * starts a high-priority background watcher thread, and then prepares, starts and post-starts each
 * connected sensor in that order. The watcher polls every 2 ms. Once every capturing sensor's fifo
 * has reached the current packet number, it copies that packet from all slots into a DataAvailable
 * event and advances the counter. A fifo leaving its started state stops capture from the watcher
 * itself and ends the loop. StopCapturing and Dispose end the watcher through the shared
 * in-progress flag, and the counter and each flag sit behind their own lock.
 */
using System;
using System.Threading;
using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.EventArgs;
using WelvoRo.DaqSys.Exceptions;

namespace WelvoRo.DaqSys
{
    internal class CaptureDataSync
    {
        // Variables
        private int _currentPacket;
        private readonly Device _device;
        private Thread _tDataFifoWatcher;
        /// <summary>
        /// Loop condition of CheckDataFifo; clearing it is how the watcher thread is asked to end.
        /// </summary>
        private bool _isDataFifoWatcherInProgress;
        /// <summary>
        /// True only while Dispose(bool) stops the watcher, so an export that begins meanwhile is
        /// dropped.
        /// </summary>
        private bool _isDisposing;
        private bool _disposed;

        // Locker
        private readonly object _currentPacketLocker = new object();
        private readonly object _isDataFifoWatcherInProgressLocker = new object();
        private readonly object _isDisposingLocker = new object();

        // Events
        internal event EventHandler<DataAvailableEventArgs> DataAvailable;

        // Public methods
        internal CaptureDataSync(Device device)
        {
            _device = device;
            CurrentPacket = 0;
            IsDataFifoWatcherInProgress = false;
            _disposed = false;
            IsDisposing = false;
        }
        internal void StartCapturing()
        {
            // Reset before the watcher starts, so the first export waits for packet 0 from every
            // capturing sensor.
            CurrentPacket = 0;

            _tDataFifoWatcher = new Thread(CheckDataFifoThread)
            { IsBackground = true, Priority = ThreadPriority.Highest };
            // Set before Start so the loop's first check already sees true; otherwise the thread
            // could leave its loop at once.
            IsDataFifoWatcherInProgress = true;
            _tDataFifoWatcher.Start();

            // The watcher is already running, but it sleeps 10 ms first and only counts sensors in
            // Capturing, so it finds nothing to export while none is capturing yet.
            for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
            {
                if (_device.Sensors[i].SensorState == SensorState.Connected)
                    _device.Sensors[i].PrepareCapturing();
            }

            // Task.Wait rethrows a failed start wrapped in an AggregateException, which the catch
            // below receives as any Exception.
            try
            {
                // Each start is waited for on a pool thread, so a sensor that refuses
                // notifications ends the start before any sensor is marked Capturing.
                for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
                {
                    if (_device.Sensors[i].SensorState == SensorState.Connected)
                        System.Threading.Tasks.Task.Run(() => _device.Sensors[i].StartCapture()).Wait();
                }
            }
            catch (Exception)
            {
                // The prepared sensors and the watcher are stopped again, so a later start begins
                // afresh.
                for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
                {
                    if (_device.Sensors[i].SensorState == SensorState.Connected)
                        _device.Sensors[i].StopCapture();
                }
                CallStopThread();
                // Whichever sensor failed, the caller sees this one exception type with the
                // registration error code.
                throw new DaqDeviceException(DaqDeviceExceptionType.UnableToStartCapturing, DeviceError.ErrorRegisteringForValueChanges);
            }

            // Reached only when no start threw.
            for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
            {
                if (_device.Sensors[i].SensorState == SensorState.Connected)
                    _device.Sensors[i].PostStart();
            }
        }
        internal void StopCapturing()
        {
            // Only sensors in Capturing are stopped; connected but idle sensors are left alone.
            for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
            {
                if (_device.Sensors[i].SensorState == SensorState.Capturing)
                    _device.Sensors[i].StopCapture();
            }
            CallStopThread();
        }

        // Private methods
        private void CallStopThread()
        {
            // Cleared first, so even when an early return below is taken the watcher loop ends at
            // its next check.
            IsDataFifoWatcherInProgress = false;
            try
            {
                if (_tDataFifoWatcher == null)
                    return;

                // A thread that has already returned needs no abort or join.
                if (_tDataFifoWatcher.IsAlive == false)
                    return;

                // Called from the watcher itself: the cleared flag ends its loop, so it is not
                // aborted or joined from inside.
                if (_tDataFifoWatcher == Thread.CurrentThread)
                    return;

                // If Abort or Join throws, the catch below swallows it and the field keeps the old
                // thread reference.
                _tDataFifoWatcher?.Abort();
                _tDataFifoWatcher?.Join();
                _tDataFifoWatcher = null;
            }
            catch
            {
                // No action required.
            }
        }
        private void CheckDataFifoThread()
        {
            Thread.Sleep(10); // Sleep 10 ms to let the app fill the buffer.
            try
            {
                // A DaqDeviceException from the loop ends the thread here; other exception types
                // are not caught.
                CheckDataFifo();
            }
            catch (DaqDeviceException)
            {
                // Capture is already stopped; the fifo state on the sensor still holds the cause.
            }
        }
        private void CheckDataFifo()
        {
            while (IsDataFifoWatcherInProgress)
            {
                Thread.Sleep(2); // Wait for 2ms instead of checking continuously to lower the cpu use.
                var availableSensorNumber = 0;
                var availableSensorInNewPackageNumber = 0;
                for (var i = 0; i < Constants.MAX_BLE_SENSOR; i++)
                {
                    // Slots not in Capturing are skipped, so an empty or idle slot never holds
                    // back an export.
                    if (_device.Sensors[i].SensorState != SensorState.Capturing) continue;

                    // Any fifo state other than started ends the whole capture, not only this
                    // sensor's part.
                    if (_device.Sensors[i].DataFifo.DataFifoState != DataFifoState.StartDataFiFo)
                    {

                        // This runs on the watcher thread. CallStopThread sees the current thread,
                        // clears the flag and returns, so the throw below still runs and is caught
                        // in CheckDataFifoThread.
                        StopCapturing();
                        if (_device.Sensors[i].DataFifo.DataFifoState == DataFifoState.ErrorFullFifo)
                            throw new DaqDeviceException(
                                DaqDeviceExceptionType.UnableToAccessDataFiFo,
                                DeviceError.DataFifoIsFull);
                        throw new DaqDeviceException(
                            DaqDeviceExceptionType.UnableToAccessDataFiFo);
                    }
                    availableSensorNumber += 1;
                    // A fifo whose last packet is below the current number has not delivered that
                    // packet yet.
                    if (_device.Sensors[i].DataFifo.LastPacketIn < CurrentPacket) continue;
                    availableSensorInNewPackageNumber += 1;
                }

                // Example with two capturing sensors and CurrentPacket 5. LastPacketIn values of 5
                // and 4 give 2 available but 1 new, so nothing is exported. Once the second
                // reaches 5, both counts are 2 and packet 5 is exported. With no capturing sensor
                // both counts are 0, and the loop also skips.
                if (availableSensorNumber != availableSensorInNewPackageNumber || availableSensorNumber <= 0) continue;
                ExportData();
            }
        }
        private void ExportData()
        {
            if (IsDisposing)
                return;

            // The row index is the sensor slot and each row holds up to 50 samples, as many as the
            // packet carried; every slot is read, not just the capturing ones.
            var data = new float[Constants.MAX_BLE_SENSOR, 50];
            var batteryLevel = new int[Constants.MAX_BLE_SENSOR];
            for (var sensor = 0; sensor < Constants.MAX_BLE_SENSOR; sensor++)
            {
                // Battery levels are read at export time for every slot, whatever its state.
                batteryLevel[sensor] = _device.Sensors[sensor].BatteryLevel;

                var temp = _device.Sensors[sensor].DataFifo.ReadData(CurrentPacket);
                // Samples beyond 50 are dropped; a shorter packet leaves the rest of its row at 0.
                for (var i = 0; i < 50 && i < temp.Length; i++)
                {
                    data[sensor, i] = temp[i];
                }
            }

            // ScanNumber is fixed at 50 even when a row was filled with fewer samples.
            var eventUpdate = new DataAvailableEventArgs
            {
                BatteryLevel = batteryLevel,
                Samples = data,
                ScanNumber = 50
            };
            // The counter advances before the event is raised, so a handler reading CurrentPacket
            // already sees the next packet number.
            CurrentPacket += 1;
            DataAvailable?.Invoke(_device, eventUpdate);
        }

        // Getters and setters
        internal int CurrentPacket
        {
            get
            {
                lock (_currentPacketLocker)
                {
                    return _currentPacket;
                }
            }
            private set
            {
                lock (_currentPacketLocker)
                {
                    _currentPacket = value;
                }
            }
        }
        private bool IsDataFifoWatcherInProgress
        {
            get
            {
                lock (_isDataFifoWatcherInProgressLocker)
                {
                    return _isDataFifoWatcherInProgress;
                }
            }
            set
            {
                lock (_isDataFifoWatcherInProgressLocker)
                {
                    _isDataFifoWatcherInProgress = value;
                }
            }
        }
        private bool IsDisposing
        {
            get
            {
                lock (_isDisposingLocker)
                {
                    return _isDisposing;
                }
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }

        // Dispose
        ~CaptureDataSync()
        {
            // The finalizer path also stops the watcher thread, since Dispose(bool) does the same
            // work for both paths.
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // Set only around CallStopThread, so an ExportData that starts in that span returns
            // without exporting.
            IsDisposing = true;
            CallStopThread();
            IsDisposing = false;
            // Set last, so any later call returns at once.
            _disposed = true;
        }
    }
}
