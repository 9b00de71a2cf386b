/*
 * Streams sensor data from a device, either live from the sensors' ADC or by downloading a stored
 * trial from sensor memory, and republishes each packet as an event. A start method checks that
 * the device allows the action, resets the packet counter, starts a background watcher thread and
 * the device's data transfer, and then sends the streaming start command; the stop methods undo
 * these steps. The watcher polls the per-side packet numbers of the data transfer. Once every
 * connected side has a packet newer than the counter, it converts the buffers and raises
 * DataAvailable or SensorMemoryDataAvailable, chosen by the device state. Trigger requests,
 * configuration and disposal reach the watcher only through shared flags and the stored
 * configuration.
 */
using System;
using System.Threading;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Helpers;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.I.Helper;

namespace SyvaVik.Sys.I
{
    /// <summary>
    /// Owns one watcher thread at a time, held in _tDataFifoWatcher. Its public start and stop
    /// methods are gated by the device's IsActionAllowed check, and they move the device state
    /// between Idle, Capturing and ReadingSensorMemory.
    /// </summary>
    public class ICapture : Interfaces.IICapture, IDisposable
    {
        #region Fields

        /// <summary>
        /// The device supplies the sensors, the data transfer buffers, the command channel and the
        /// state that decides which export path the watcher takes.
        /// </summary>
        private readonly IDevice _device;
        /// <summary>
        /// Read and written only through IsDisposing under _isDisposingLocker, because the watcher
        /// thread reads it while Dispose may run on another thread.
        /// </summary>
        private bool _isDisposing;
        /// <summary>
        /// Created once in the constructor and only ever changed field by field, so the reference
        /// stays the same for the lifetime of the instance.
        /// </summary>
        private readonly ICaptureConfiguration _captureConfiguration;
        /// <summary>
        /// Each lock object guards exactly one field, through the property of the same name further
        /// down.
        /// </summary>
        private readonly Object _currentPacketLocker = new Object();
        private readonly Object _isDataFifoWatcherInProgressLocker = new Object();
        private readonly Object _isDisposingLocker = new Object();
        /// <summary>
        /// Stays true after the first Dispose call, so that any later Dispose call does nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Static, so every instance shares these trigger requests: a request made through one
        /// instance, or through the static external trigger methods, is consumed by whichever
        /// instance exports next. Constructing any instance clears both flags.
        /// </summary>
        private static bool _startTriggerReq;
        private static bool _stopTriggerReq;

        /// <summary>
        /// Null until the first start, and set back to null only when StopExportingThread finds the
        /// thread still alive.
        /// </summary>
        private Thread _tDataFifoWatcher;
        /// <summary>
        /// Progress of the memory trial download as a fraction, where 1.0 means complete.
        /// ExportMemoryData raises it on each packet and StartFromSensorMemory resets it.
        /// </summary>
        private float _memoryTrialExportingPercentage;
        /// <summary>
        /// Trial length reported by the insole memory status. It is the divisor for the per-packet
        /// progress step, and a value of zero or less cancels the download before anything is sent.
        /// </summary>
        private int _memoryTrialTimeLength;
        private int _memoryTrialId;
        /// <summary>
        /// Number of the last packet exported. It is -1 right after a start, so that packet number
        /// 0 counts as newer.
        /// </summary>
        private int _currentPacket;
        /// <summary>
        /// The watcher loop runs while this flag is true. Clearing it is how StopExportingThread
        /// and Dispose end the loop.
        /// </summary>
        private bool _isDataFifoWatcherInProgress;

        #endregion
        
        /// <summary>
        /// Resets the shared trigger flags and loads the default configuration into memory. Nothing
        /// is sent to the device here, so the device keeps its own settings until Configure is
        /// called.
        /// </summary>
        public ICapture(IDevice device)
        {
            _disposed = false;
            IsDisposing = false;

            _device = device;

            _startTriggerReq = false;
            _stopTriggerReq = false;

            _captureConfiguration = new CaptureConfiguration();
            SetDefaultConfiguration();
        }

        #region Methods

        /// <summary>
        /// Resets the packet counter, starts data capturing and starts the streaming from sensors ADC to PC
        /// </summary>
        public void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            // This check is made outside the try block, so the caller receives the specific
            // ActionNotAllowed error rather than the generic start failure.
            if (!_device.IsActionAllowed(DeviceAction.StartCapturing))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            // Clears any trigger requests made before this start, so that the first exported
            // packet carries no stale start or stop mark.
            _startTriggerReq = false;
            _stopTriggerReq = false;

            // Set before the watcher starts, because the watcher compares every side's last packet
            // number against this value.
            CurrentPacket = -1;

            try
            {
                // The watcher starts first, then the host-side capture, and only then the device
                // start command, so that the host is ready before any packet arrives. If any step
                // throws, the catch block stops the capture and the watcher and throws a generic
                // DaqDeviceException, and the original exception is not passed on.
                StartExportingThread();
                _device.DataTransfer.StartCapturing();
                _device.SendCommand(0xBA, DEVICE_STREAMING_STARTSTOP.ST_START, 0, 0, 0, 0);
            }
            catch
            {
                _device.DataTransfer.StopCapturing();
                StopExportingThread();
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing);
            }

            // The state changes only after all three steps have succeeded. Until then the watcher
            // sees a state other than Capturing, so it does not export, although it still advances
            // CurrentPacket whenever a full set of packets is present.
            _device.State = DeviceState.Capturing;
        }

        public void StopFromSensorADC()
        {
            if (!_device.IsActionAllowed(DeviceAction.StopCapturing))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            try
            {
                // The stop command and teardown run only while the device is actually capturing.
                // If the action is allowed but the state differs, the method just sets the state
                // to Idle.
                if (_device.State == DeviceState.Capturing)
                {
                    // The device is told to stop streaming before the host stops capturing and
                    // before the watcher is stopped, which is the reverse of the start order.
                    _device.SendCommand(0xBA, DEVICE_STREAMING_STARTSTOP.ST_STOP, 0, 0, 0, 0);
                    _device.DataTransfer.StopCapturing();
                    StopExportingThread();
                }
            }
            catch
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing);
            }

            // Reached only when the steps above did not throw. A failed stop leaves the state
            // unchanged and surfaces as unableToStopCapturing.
            _device.State = DeviceState.Idle;
        }

        /// <summary>
        /// Requests the trial from the sensors memory, then starts memory downloading and the streaming to PC
        /// </summary>
        public void StartFromSensorMemory(ushort trialId)
        {
            if (!_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            // The outer catch turns every failure into an UnspecifiedError, including the
            // DaqDeviceException thrown by the inner catch block, so callers cannot tell which
            // step failed.
            try
            {
                _memoryTrialId = trialId;
                _memoryTrialExportingPercentage = 0;
                // A trial length of zero or less skips the whole download. In that case the method
                // returns without an exception and without changing the device state.
                _memoryTrialTimeLength = _device.InsoleMemoryStatus.GetTrialTimeLength(trialId);

                if (_memoryTrialTimeLength > 0)
                {
                    // BitConverter uses the platform byte order, so on a little-endian machine
                    // trial 258 gives the bytes 2 and 1, and these are sent as the low and high
                    // command arguments.
                    byte[] trialIdBytes = BitConverter.GetBytes(trialId); // 2 bytes
                    _device.SendCommand(0xBB, 5, trialIdBytes[0], trialIdBytes[1], 0, 0);
                    
                    // Waits half a second after the trial request before the watcher and the
                    // downloading are started.
                    Thread.Sleep(500);
                    
                    try
                    {
                        // Reset here rather than at the top of the method, so that an early return
                        // for an empty trial leaves the counter untouched.
                        CurrentPacket = -1;
                        StartExportingThread();
                        // Downloading starts on the host before the device start command is sent,
                        // the same order that StartFromSensorADC uses for capturing.
                        _device.DataTransfer.StartMemoryDownloading();						
                        _device.SendCommand(0xBA, DEVICE_STREAMING_STARTSTOP.ST_START, 0, 0, 0, 0);
                    }
                    catch
                    {
                        // Undoes the start in reverse order before the exception is thrown, and
                        // the outer catch then replaces that exception with its own.
                        StopExportingThread();
                        _device.DataTransfer.StopMemoryDownloading();
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading);
                    }					

                    // Reached only when the request and all start steps succeeded. The state set
                    // here makes the watcher route packets to ExportMemoryData.
                    _device.State = DeviceState.ReadingSensorMemory;
                }
            }
            catch
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.UnspecifiedError);
            }
        }

        public void StopFromSensorMemory()
        {
            if (!_device.IsActionAllowed(DeviceAction.StopReadingSensorMemory))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            try
            {				
                // Unlike the ADC stop, this runs whatever the current state is, and it stops the
                // host downloading before sending the device stop command.
                _device.DataTransfer.StopMemoryDownloading();
				_device.SendCommand(0xBA, DEVICE_STREAMING_STARTSTOP.ST_STOP, 0, 0, 0, 0);
                StopExportingThread();

                // Waits half a second after stopping the watcher before the device is marked Idle.
                // If any earlier step throws, the state stays ReadingSensorMemory.
                Thread.Sleep(500);
                _device.State = DeviceState.Idle;
            }
            catch
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, DeviceError.UnspecifiedError);
            }
        }

        /// <summary>
        /// Both events are raised on the watcher thread, with the device as the sender. Handlers
        /// run synchronously inside the polling loop, so a slow handler delays the detection of the
        /// next packet.
        /// </summary>
        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        public event EventHandler<WI_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;

        #region Data Capturing

        /// <summary>
        /// Starts the background polling thread. Background status means the thread does not keep
        /// the process alive, and the highest priority favours it over other threads while it
        /// polls.
        /// </summary>
        private void StartExportingThread()
        {
            try
            {
                _tDataFifoWatcher = new Thread(CheckDataFifo)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Highest
                };
                // Set before Start, so that the loop condition is already true when CheckDataFifo
                // begins. Otherwise the thread could exit at once.
                IsDataFifoWatcherInProgress = true;
                _tDataFifoWatcher.Start();
            }
            catch
            {
                // A failure to create or start the thread runs both cleanup paths, including the
                // sensor-memory stop, and is not rethrown, so the calling start method continues
                // as if the watcher were running.
                StopExportingThread();
                StopFromSensorMemory();
            }
        }

        private void StopExportingThread()
        {
            // Clearing the flag first lets the loop end by itself at its next check, even if the
            // abort below fails.
            IsDataFifoWatcherInProgress = false;

            try
            {
                // The Abort and Join calls are made only while the thread is alive. Every
                // exception in this block is ignored, so stopping never throws, even during
                // cleanup paths that are already handling a failure.
                if (_tDataFifoWatcher != null)
                {
                    if (_tDataFifoWatcher.IsAlive)
                    {
                        _tDataFifoWatcher?.Abort();
                        _tDataFifoWatcher?.Join();
                        _tDataFifoWatcher = null;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the watcher thread until IsDataFifoWatcherInProgress is cleared, polling
        /// continuously with no wait between passes. A pass counts the connected sides and the
        /// connected sides that hold a packet newer than CurrentPacket.
        /// </summary>
        private void CheckDataFifo()
        {
            while (IsDataFifoWatcherInProgress)
            {
                // Both counters are reset on every pass, so a side that disconnects simply drops
                // out of the next comparison.
                int nPacket = 0;
                int nAvailableSensors = 0;

                for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
                {
                    if (_device.Sensors[nSide].IsConnected)
                    {
                        nAvailableSensors++;

                        // Example: with CurrentPacket -1, a left side at 0 and a right side at -1,
                        // only the left side counts, so nPacket is 1 of 2 and nothing is exported
                        // yet.
                        if ((_device.DataTransfer.LastPacketInNum[nSide] > CurrentPacket) && (_device.DataTransfer.LastPacketInNum[nSide] > -1))
                        {
                            nPacket++;
                        }
                    }
                }

                // An export happens only when every connected side has a newer packet. With no
                // sensor connected, the second test fails and the loop keeps polling without
                // exporting.
                if ((nPacket == nAvailableSensors) && (nAvailableSensors > 0))
                {
                    // The state is read twice, so at most one export path runs per pass. If the
                    // state is neither value, no event is raised.
                    if (_device.State == DeviceState.Capturing)
                    {
                        ExportData();
                    }

                    if (_device.State == DeviceState.ReadingSensorMemory)
                    {
                        ExportMemoryData();
                    }
                    // The counter advances by exactly one per complete set, even when nothing was
                    // exported. Continuing the example, once the right side also reaches 0 one
                    // export happens and CurrentPacket becomes 0.
                    CurrentPacket++;
                }
            }
        }

        /// <summary>
        /// Builds one DataAvailableEventArgs from the current transfer buffers. It holds a single
        /// pressure scan per side and nPacketImuSamples IMU samples per side, and sides that are
        /// not connected stay zero.
        /// </summary>
        private void ExportData()
        {
            // After disposal starts, no buffers are read and no event is raised, although the
            // watcher may still be looping.
            if (IsDisposing) return;

            int nPacketSamples = 1;
            // The IMU sample count comes from the stored configuration, so Configure changes the
            // size of every array below and of the event's IMU arrays.
            int nPacketImuSamples = SensorDataHelper.GetPacketImuSamplesNum(_captureConfiguration.Insole_BtAcqType);

            float[,] InsoleSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.MAX_INSOLE_SENSORS_NUM];
            float[,,] AccelerationSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.ACC_GYRO_MAG_AXES, nPacketImuSamples];
            float[,,] AngularVelocitySamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.ACC_GYRO_MAG_AXES, nPacketImuSamples];
            float[,,] QuaternionSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.IMU_DATA_DIM, nPacketImuSamples];

            Int16[] InsoleStates = new Int16[SyvaVikConstant.MAX_INSOLES_NUM];
            
            // If the first side's buffer is null, the packet is dropped without an event, and the
            // caller still advances CurrentPacket.
            var data = _device.DataTransfer.TransferDataBuffer();
            if (data[0] == null)
                return;

            for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
            {
                // Each connected side is converted on its own. If a side throws, the exception is
                // ignored, and that side's pressures, IMU values and state stay 0 in the event
                // that is still raised.
                if (_device.Sensors[nSide].IsConnected)
                {
                    try
                    {
                        // The sensor's current battery level is passed in with the buffer for the
                        // conversion.
                        var result = SensorDataHelper.ConvertDataBuffer(data[nSide], _device.Sensors[nSide].BatteryLevel);
                        
                        // This also updates the sensor's InsoleSize from every converted packet,
                        // as a side effect visible through _device.Sensors.
                        InsoleStates[nSide] = result.Status;
                        _device.Sensors[nSide].InsoleSize = result.Item8.Insole;

                        // This copy assumes MAX_INSOLE_SENSORS_NUM is at least 64 and that
                        // result.Pressure holds at least 64 values.
                        for (int i = 0; i < 64; i++)
                        {
                            InsoleSamples[nSide, i] = result.Pressure[i];
                        }

                        // IMU values are copied only when the packet reports IMU samples, and then
                        // for nPacketImuSamples samples taken from the configuration. A packet
                        // without IMU samples leaves its side's IMU slots at zero.
                        if (result.Item8.packetImuSamplesNum > 0)
                        {
                            for (int imu_sample = 0; imu_sample < nPacketImuSamples; imu_sample++)
                            {
                                for (int nAxis = 0; nAxis < SyvaVikConstant.ACC_GYRO_MAG_AXES; nAxis++)
                                {
                                    AccelerationSamples[nSide, nAxis, imu_sample] = result.Accel[nAxis, imu_sample];
                                    AngularVelocitySamples[nSide, nAxis, imu_sample] = result.GyroVel[nAxis, imu_sample];
                                }
                                for(int nQuaternion = 0; nQuaternion < SyvaVikConstant.IMU_DATA_DIM; nQuaternion++)
                                {
                                    QuaternionSamples[nSide, nQuaternion, imu_sample] = result.Quaternion[nQuaternion, imu_sample];
                                }
                            }
                        }

                    }
                    catch { }
                }
            }

            // The event arrays are new allocations filled from the local arrays below, so handlers
            // get arrays that this method does not write to again.
            var arg = new DataAvailableEventArgs
            {
                InsoleScanNumber = nPacketSamples,
                InsoleImuScanNumber = nPacketImuSamples,

                //Sensor data in 1 sample
                InsoleSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.MAX_INSOLE_SENSORS_NUM, nPacketSamples],
                //Imu data in nPacketImuSamples samples
                InsoleImuSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.IMU_DATA_DIM, nPacketImuSamples],
                InsoleAccelerometerSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.ACC_GYRO_MAG_AXES, nPacketImuSamples],
                InsoleGyroscopeSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.ACC_GYRO_MAG_AXES, nPacketImuSamples],

                //General data infos in 1 sample
                InsoleStates = new Int16[SyvaVikConstant.MAX_INSOLES_NUM],
                StartInsoleTriggerDetected = false,
                StartInsoleTriggerScan = 0,
                StopInsoleTriggerDetected = false,
                StopInsoleTriggerScan = 0,
                StartInsoleImuTriggerDetected = false,
                StartInsoleImuTriggerScan = 0,
                StopInsoleImuTriggerDetected = false,
                StopInsoleImuTriggerScan = 0,

                DataTransferRate = 1,
                UsbLowPerformance = false,
                UsbLostPackets = 0,
                Reserved_A = null,
                Reserved_B = new Int32[nPacketSamples]
            };

            // Each trigger request is consumed by exactly one exported packet, which receives the
            // mark and clears the shared flag.
            if (_startTriggerReq)
            {
                _startTriggerReq = false;
                arg.StartInsoleTriggerDetected = true;
                arg.StartInsoleImuTriggerDetected = true;

                // The mark goes on the last scan of the packet. With one pressure scan this is
                // index 0, and if the configuration gives 4 IMU samples the IMU mark lands on
                // index 3.
                arg.StartInsoleTriggerScan = nPacketSamples - 1;
                arg.StartInsoleImuTriggerScan = nPacketImuSamples - 1;
            }

            if (_stopTriggerReq)
            {
                _stopTriggerReq = false;
                arg.StopInsoleTriggerDetected = true;
                arg.StopInsoleImuTriggerDetected = true;

                arg.StopInsoleTriggerScan = nPacketSamples - 1;
                arg.StopInsoleImuTriggerScan = nPacketImuSamples - 1;
            }

            // Spreads each side's single pressure scan over nPacketSamples entries. With
            // nPacketSamples fixed at 1, this is a straight copy into index 0.
            for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
            {
                for (int nSample = 0; nSample < SyvaVikConstant.MAX_INSOLE_SENSORS_NUM; nSample++)
                {
                    for (int i = 0; i < nPacketSamples; i++)
                        arg.InsoleSamples[nSide, nSample, i] = InsoleSamples[nSide, nSample];
                }
            }

            for (int nSample = 0; nSample < nPacketImuSamples; nSample++)
            {
                for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
                {
                    for (int nAxis = 0; nAxis < SyvaVikConstant.ACC_GYRO_MAG_AXES; nAxis++)
                    {
                        arg.InsoleAccelerometerSamples[nSide, nAxis, nSample] = AccelerationSamples[nSide, nAxis, nSample];
                        arg.InsoleGyroscopeSamples[nSide, nAxis, nSample] = AngularVelocitySamples[nSide, nAxis, nSample];
                    }

                    for (int nQuaternion = 0; nQuaternion < SyvaVikConstant.IMU_DATA_DIM; nQuaternion++)
                    {
                        arg.InsoleImuSamples[nSide, nQuaternion, nSample] = QuaternionSamples[nSide, nQuaternion, nSample];
                    }
                }
            }

            for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
            {
                arg.InsoleStates[nSide] = InsoleStates[nSide];
            }

            DataAvailable?.Invoke(_device, arg);
        }

        /// <summary>
        /// Builds one memory-download event from the transfer buffers, using the same layout as
        /// ExportData, and adds the trial id, the trial-end flag and the download progress.
        /// </summary>
        private void ExportMemoryData()
        {
            if (IsDisposing) return;

            int nPacketSamples = 1;
            short[] quatInfoSamples = new short[SyvaVikConstant.MAX_INSOLES_NUM];
            bool TrialEnd = false;

            // If the first side's buffer is null, the packet is dropped without an event or a
            // progress update, while CurrentPacket still advances.
            var data = _device.DataTransfer.TransferDataBuffer();
            if (data[0] == null)
                return;

            // The IMU acquisition type is read from byte 7 of the first side's buffer rather than
            // from the configuration. This decides the IMU array sizes for every side in this
            // packet.
            InsoleBtAcqType InsoleBtAcqType = SensorDataHelper.ReadInsoleImuAcqType(data[0][7]);
            int nPacketImuSamples = SensorDataHelper.GetPacketImuSamplesNum(InsoleBtAcqType);

            float[,] InsoleSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.MAX_INSOLE_SENSORS_NUM];
            float[,,] AccelerationSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.ACC_GYRO_MAG_AXES, nPacketImuSamples];
            float[,,] AngularVelocitySamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.ACC_GYRO_MAG_AXES, nPacketImuSamples];
            float[,,] QuaternionSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.IMU_DATA_DIM, nPacketImuSamples];

            for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
            {
                if (_device.Sensors[nSide].IsConnected)
                {
                    try
                    {
                        var result = SensorDataHelper.ConvertMemoryDataBuffer(data[nSide], _device.Sensors[nSide].BatteryLevel);

                        // TrialEnd is overwritten by each connected side, so the value that counts
                        // comes from the last connected side whose conversion succeeded.
                        TrialEnd = result.Item8.isTrialEnd;

                        // A trial-end packet carries no samples. It keeps the state last stored on
                        // the sensor and leaves the pressures and IMU values at zero.
                        if (TrialEnd)
                        {
                            quatInfoSamples[nSide] = _device.Sensors[nSide].SensorInfos;
                        }
                        else
                        {
                            quatInfoSamples[nSide] = result.Status;
                            // The state is stored on the sensor, so that a later trial-end packet
                            // can report the last real state.
                            _device.Sensors[nSide].SensorInfos = quatInfoSamples[nSide];

                            for (int j = 0; j < 64; j++)
                            {
                                InsoleSamples[nSide, j] = result.Pressure[j];
                            }

                            if (result.Item8.packetImuSamplesNum > 0)
                            {
                                for (int imu_sample = 0; imu_sample < nPacketImuSamples; imu_sample++)
                                {
                                    for (int j = 0; j < SyvaVikConstant.ACC_GYRO_MAG_AXES; j++)
                                    {
                                        AccelerationSamples[nSide, j, imu_sample] = result.Accel[j, imu_sample];
                                        AngularVelocitySamples[nSide, j, imu_sample] = result.GyroVel[j, imu_sample];
                                    }

                                    for (int j = 0; j < SyvaVikConstant.IMU_DATA_DIM; j++)
                                    {
                                        QuaternionSamples[nSide, j, imu_sample] = result.Quaternion[j, imu_sample];
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            // Each packet adds 0.01 divided by the trial length. With a length of 10, each packet
            // adds 0.001, so about 1000 packets bring the fraction to 1.0. The cast to int below
            // truncates, so float rounding can leave the reported value at 99.
            _memoryTrialExportingPercentage += ((1.0f / 100) / _memoryTrialTimeLength);

            // TrialTransferredSamplesInPercent is the accumulated fraction times 100. For example,
            // 0.25 gives 25.
            var arg = new WI_SensorMemoryDataAvailableEventArgs
            {
                //Sensor data in 1 sample
                InsoleScanNumber = nPacketSamples,
                //Imu data in nPacketImuSamples samples
                InsoleImuScanNumber = nPacketImuSamples,
                InsoleSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.MAX_INSOLE_SENSORS_NUM, nPacketSamples],
                InsoleImuSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.IMU_DATA_DIM, nPacketImuSamples],
                InsoleAccelerometerSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.ACC_GYRO_MAG_AXES, nPacketImuSamples],
                InsoleGyroscopeSamples = new float[SyvaVikConstant.MAX_INSOLES_NUM, SyvaVikConstant.ACC_GYRO_MAG_AXES, nPacketImuSamples],
                //General data infos in 1 sample
                InsoleStates = new Int16[SyvaVikConstant.MAX_INSOLES_NUM],
                TrialEnd = TrialEnd,
                TrialId = _memoryTrialId,
                TrialTransferredSamplesInPercent = (int)(_memoryTrialExportingPercentage * 100.0f),
            };

            for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
            {
                for (int nSample = 0; nSample < SyvaVikConstant.MAX_INSOLE_SENSORS_NUM; nSample++)
                {
                    for (int i = 0; i < nPacketSamples; i++)
                        arg.InsoleSamples[nSide, nSample, i] = InsoleSamples[nSide, nSample];
                }
            }

            for (int sample = 0; sample < nPacketImuSamples; sample++)
            {

                for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
                {

                    for (int nQuaternion = 0; nQuaternion < SyvaVikConstant.IMU_DATA_DIM; nQuaternion++)
                    {
                        arg.InsoleImuSamples[nSide, nQuaternion, sample] = QuaternionSamples[nSide, nQuaternion, sample];
                    }

                    for (int nAxis = 0; nAxis < SyvaVikConstant.ACC_GYRO_MAG_AXES; nAxis++)
                    {
                        arg.InsoleAccelerometerSamples[nSide, nAxis, sample] = AccelerationSamples[nSide, nAxis, sample];
                        arg.InsoleGyroscopeSamples[nSide, nAxis, sample] = AngularVelocitySamples[nSide, nAxis, sample];
                    }
                }

            }

            // The states come from quatInfoSamples, so a trial-end packet reports the stored
            // sensor state instead of a freshly converted one.
            for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
            {
                arg.InsoleStates[nSide] = quatInfoSamples[nSide];
            }

            SensorMemoryDataAvailable?.Invoke(_device, arg);
        }

        #endregion
        #region Triggers

        /// <summary>
        ///  Requests a stop trigger mark on the next exported data packet.
        /// </summary>
        public void TurnInternalTrigger_OFF()
        {
            // Only sets the shared request flag. The mark appears on the next packet that
            // ExportData exports, and ExportMemoryData never reads the flag.
            if (!_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            _stopTriggerReq = true;
        }

        /// <summary>
        ///  Requests a start trigger mark on the next exported data packet.
        /// </summary>
        public void TurnInternalTrigger_ON()
        {
            // A second call before the next export has no extra effect, because the flag is
            // boolean and is consumed once.
            if (!_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            _startTriggerReq = true;
        }

        /// <summary>
        /// Does not check IsActionAllowed and is static, so the request is shared by every instance
        /// and is picked up by whichever one exports next.
        /// </summary>
        internal static void TurnExternalTrigger_ON()
        {
            _startTriggerReq = true;
        }
        internal static void TurnExternalTrigger_OFF()
        {
            _stopTriggerReq = true;
        }
        #endregion

        #region Configuration

        /// <summary>
        /// Configure the device capturing
        /// </summary> 
        /// <exception cref="DaqDeviceException"> 
        /// Thrown when the device can't be configured.
        /// </exception>
        public void Configure(ICaptureConfiguration captureConfiguration)
        {
            // Gated by the device state like the other public operations. The checks after it work
            // only on the stored configuration.
            if (!_device.IsActionAllowed(DeviceAction.ConfigureCapture))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            try
            {
                // The local copy is updated before the device command is sent. If the send throws,
                // the stored configuration already holds the new values while the caller receives
                // unableToSetCaptureConfiguration.
                _captureConfiguration.ExternalTriggerEnabled = captureConfiguration.ExternalTriggerEnabled;
                _captureConfiguration.ExternalTriggerActiveLevel = captureConfiguration.ExternalTriggerActiveLevel;
                _captureConfiguration.ExternalTriggerStopDisabled = captureConfiguration.ExternalTriggerStopDisabled;
                _captureConfiguration.ExternalEventActiveLevel = captureConfiguration.ExternalEventActiveLevel;

                _captureConfiguration.Insole_BtAcqType = captureConfiguration.Insole_BtAcqType;
                _captureConfiguration.Insole_RfAcqType = captureConfiguration.Insole_RfAcqType;
                _captureConfiguration.Insole_RfProtocol = captureConfiguration.Insole_RfProtocol;

                _captureConfiguration.Insole_AccelerometerFullScale = captureConfiguration.Insole_AccelerometerFullScale;
                _captureConfiguration.Insole_GyroscopeFullScale = captureConfiguration.Insole_GyroscopeFullScale;

                // Insole enable flags are copied only for the proprietary RF protocol. Under any
                // other protocol the previous flags are kept.
                if (captureConfiguration.Insole_RfProtocol == InsoleRfProtocol.PROPRIETARY_PROTOCOL)
                {
                    for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
                    {
                        _captureConfiguration.EnabledInsole[nSide] = captureConfiguration.EnabledInsole[nSide];
                    }
                }

                // Copies exactly 32 analog channel flags, so both configurations' arrays must hold
                // at least 32 entries. A shorter array throws, and the exception is reported as a
                // configuration failure.
                for (int ch = 0; ch < 32; ch++)
                    _captureConfiguration.EnabledAnalogChannel[ch] = captureConfiguration.EnabledAnalogChannel[ch];
				
                // The 0xCC command carries the insole acquisition type byte followed by the
                // accelerometer and gyroscope full-scale bytes, and that full-scale pair is sent
                // twice.
                _device.SendCommand(0xCC, InsoleBtAcqTypeHelper.ConvertEnumToByte(captureConfiguration.Insole_BtAcqType),
                    AccelerometerFullScaleHelper.ConvertEnumToByte(captureConfiguration.Insole_AccelerometerFullScale), GyroscopeFullScaleHelper.ConvertEnumToByte(captureConfiguration.Insole_GyroscopeFullScale),
                    AccelerometerFullScaleHelper.ConvertEnumToByte(captureConfiguration.Insole_AccelerometerFullScale), GyroscopeFullScaleHelper.ConvertEnumToByte(captureConfiguration.Insole_GyroscopeFullScale));

            }
            catch
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration);
            }
        }

        /// <summary>
        /// Returns a new configuration object, so changes made by the caller do not reach the
        /// stored configuration until they are passed to Configure.
        /// </summary>
        public ICaptureConfiguration Configuration()
        {
            if (!_device.IsActionAllowed(DeviceAction.GetCaptureConfiguration))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            // The nested initializers such as FootSwATransducerEnabled = { ... } assign into
            // objects that the CaptureConfiguration constructor already created. They do not
            // replace those objects, so they depend on the constructor allocating them.
            ICaptureConfiguration c = new CaptureConfiguration()
            {
                ExternalTriggerEnabled = _captureConfiguration.ExternalTriggerEnabled,
                ExternalTriggerActiveLevel = _captureConfiguration.ExternalTriggerActiveLevel,
                ExternalTriggerStopDisabled = _captureConfiguration.ExternalTriggerStopDisabled,
                ExternalEventActiveLevel = _captureConfiguration.ExternalEventActiveLevel,

                FootSwProtocol = _captureConfiguration.FootSwProtocol,
                IMU_AcqPType = _captureConfiguration.IMU_AcqPType,
                IMU_AcqXType = _captureConfiguration.IMU_AcqXType,
                IMU_AcqBType = _captureConfiguration.IMU_AcqBType,
                EMG_AcqPType = _captureConfiguration.EMG_AcqPType,
                EMG_AcqXType = _captureConfiguration.EMG_AcqXType,
                EMG_AcqBType = _captureConfiguration.EMG_AcqBType,
                EMG_IMU_AcqXType = _captureConfiguration.EMG_IMU_AcqXType,
                Insole_BtAcqType = _captureConfiguration.Insole_BtAcqType,
                Insole_RfAcqType = _captureConfiguration.Insole_RfAcqType,
                Analog_AcqType = _captureConfiguration.Analog_AcqType,

                FootSwATransducerEnabled =
                {
                    T_A = _captureConfiguration.FootSwATransducerEnabled.T_A,
                    T_1 = _captureConfiguration.FootSwATransducerEnabled.T_1,
                    T_5 = _captureConfiguration.FootSwATransducerEnabled.T_5,
                    T_T = _captureConfiguration.FootSwATransducerEnabled.T_T
                },
                FootSwBTransducerEnabled =
                {
                    T_A = _captureConfiguration.FootSwBTransducerEnabled.T_A,
                    T_1 = _captureConfiguration.FootSwBTransducerEnabled.T_1,
                    T_5 = _captureConfiguration.FootSwBTransducerEnabled.T_5,
                    T_T = _captureConfiguration.FootSwBTransducerEnabled.T_T
                },

                FootSwATransducerThreshold =
                {
                    T_A = _captureConfiguration.FootSwATransducerThreshold.T_A,
                    T_1 = _captureConfiguration.FootSwATransducerThreshold.T_1,
                    T_5 = _captureConfiguration.FootSwATransducerThreshold.T_5,
                    T_T = _captureConfiguration.FootSwATransducerThreshold.T_T
                },
                FootSwBTransducerThreshold =
                {
                    T_A = _captureConfiguration.FootSwBTransducerThreshold.T_A,
                    T_1 = _captureConfiguration.FootSwBTransducerThreshold.T_1,
                    T_5 = _captureConfiguration.FootSwBTransducerThreshold.T_5,
                    T_T = _captureConfiguration.FootSwBTransducerThreshold.T_T
                },

                Insole_RfProtocol = _captureConfiguration.Insole_RfProtocol,
                Insole_AccelerometerFullScale = _captureConfiguration.Insole_AccelerometerFullScale,
                Insole_GyroscopeFullScale = _captureConfiguration.Insole_GyroscopeFullScale,

                Analog_VoltageFullScale = _captureConfiguration.Analog_VoltageFullScale,
                Analog_TriggerMode = _captureConfiguration.Analog_TriggerMode,
                Analog_ChannelDelay_ms = _captureConfiguration.Analog_ChannelDelay_ms
            };

            // Array elements are copied one by one into the new object's arrays instead of passing
            // along the stored arrays.
            for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
                c.EnabledInsole[nSide] = _captureConfiguration.EnabledInsole[nSide];            
            for (int ch = 0; ch < 32; ch++)
                c.EnabledAnalogChannel[ch] = _captureConfiguration.EnabledAnalogChannel[ch];
			
            return c;
        }

        /// <summary>
        /// Reachable only through an IICapture reference. It skips the IsActionAllowed check and
        /// sends nothing to the device, so the device keeps its previous settings.
        /// </summary>
        void Interfaces.IICapture.ConfigureToDefault() => SetDefaultConfiguration();

        /// <summary>
        /// The insoles report no version information, so both entries read 0.0.0 with
        /// InfoAvailable false.
        /// </summary>
        public ISensorInfoData[] SensorsInfoData()
        {
            // Builds a new array with one entry per insole slot on every call.
            var sensorInfoData = new ISensorInfoData[SyvaVikConstant.MAX_INSOLES_NUM];
            for (int i = 0; i < sensorInfoData.Length; i++)
            {
                sensorInfoData[i] = new SensorInfoData
                {
                    FirmwareAVersion = new Common.Definitions.Version(0, 0, 0),
                    FirmwareBVersion = new Common.Definitions.Version(0, 0, 0),
                    HardwareVersion = new Common.Definitions.Version(0, 0, 0),
                    InfoAvailable = false
                };
            }
            return sensorInfoData;
        }

        /// <summary>
        /// Resets only the in-memory configuration and sends no command. The constructor calls it,
        /// and so does ConfigureToDefault.
        /// </summary>
        internal void SetDefaultConfiguration()
        {
            _captureConfiguration.ExternalTriggerEnabled = false;
            _captureConfiguration.ExternalTriggerActiveLevel = 0;
            _captureConfiguration.ExternalTriggerStopDisabled = false;
            _captureConfiguration.ExternalEventActiveLevel = 1;
            _captureConfiguration.FootSwProtocol = FootSwProtocol.FullFoot;

            _captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;
            _captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
            _captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz;
            _captureConfiguration.IMU_AcqPType = ImuAcqPType.RawAccGyroMagData_284Hz;
            _captureConfiguration.EMG_AcqPType = EmgAcqPType.Emg_2kHz_Acc_142Hz;
            _captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroMagData_400Hz;
            _captureConfiguration.EMG_AcqBType = EmgAcqBType.Emg_1kHz;
            // This default decides the IMU sample count that ExportData uses until Configure sets
            // another acquisition type.
            _captureConfiguration.Insole_BtAcqType = InsoleBtAcqType.Insole_100Hz;
            _captureConfiguration.Insole_RfAcqType = InsoleRfAcqType.Insole_100Hz;
            _captureConfiguration.Analog_AcqType = AnalogAcqType.Analog_2kHz;

            _captureConfiguration.FootSwATransducerEnabled.T_A = true;
            _captureConfiguration.FootSwATransducerEnabled.T_1 = true;
            _captureConfiguration.FootSwATransducerEnabled.T_5 = true;
            _captureConfiguration.FootSwATransducerEnabled.T_T = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_A = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_1 = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_5 = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_T = true;
            _captureConfiguration.FootSwATransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_T = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_T = 20;

            _captureConfiguration.Insole_RfProtocol = InsoleRfProtocol.PROPRIETARY_PROTOCOL;
            _captureConfiguration.Insole_AccelerometerFullScale = AccelerometerFullScale.g_16;
            _captureConfiguration.Insole_GyroscopeFullScale = GyroscopeFullScale.dps_1000;

            _captureConfiguration.Analog_TriggerMode = AnalogTriggerMode.NoTrigger;
            _captureConfiguration.Analog_VoltageFullScale = VoltageFullScale.volt_10;
            _captureConfiguration.Analog_ChannelDelay_ms = 0;

            // Every insole and every analog channel starts disabled. The 32-channel loop has the
            // same array length requirement as Configure.
            for (int nSide = 0; nSide < SyvaVikConstant.MAX_INSOLES_NUM; nSide++)
                _captureConfiguration.EnabledInsole[nSide] = false;
            for (int ch = 0; ch < 32; ch++)
                _captureConfiguration.EnabledAnalogChannel[ch] = false;
        }

        #endregion
        #endregion
        #region Props

        /// <summary>
        /// Guarded by a lock because the watcher thread reads and advances the counter while the
        /// start methods reset it from the caller's thread.
        /// </summary>
        internal int CurrentPacket
        {
            get
            {
                int res;
                lock (_currentPacketLocker)
                {
                    res = _currentPacket;
                }
                return res;
            }
            // The private setter means only this class can move the counter, while other classes
            // in the assembly can still read it.
            private set
            {
                lock (_currentPacketLocker)
                {
                    _currentPacket = value;
                }
            }
        }
        /// <summary>
        /// The watcher reads this flag on every pass of its loop, and other threads clear it
        /// through StopExportingThread and Dispose.
        /// </summary>
        private bool IsDataFifoWatcherInProgress
        {
            get
            {
                bool res;
                lock (_isDataFifoWatcherInProgressLocker)
                {
                    res = _isDataFifoWatcherInProgress;
                }
                return res;
            }
            set
            {
                lock (_isDataFifoWatcherInProgressLocker)
                {
                    _isDataFifoWatcherInProgress = value;
                }
            }
        }
        /// <summary>
        /// Read by both export methods before they touch the buffers, so that after Dispose no new
        /// event is raised.
        /// </summary>
        private bool IsDisposing
        {
            get
            {
                bool res;
                lock (_isDisposingLocker)
                {
                    res = _isDisposing;
                }
                return res;
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }
        #endregion

        #region Destructor/Dispose Methods

        /// <summary>
        /// The finalizer runs the same flag-setting path as Dispose, because Dispose(bool) does not
        /// use its argument.
        /// </summary>
        ~ICapture()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes of the managed resources allocated by this class. 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Dispose of managed resources.
        /// </summary>
        /// <param name="disposing"> If true, Dispose is being called by Dispose(). 
        /// If false, Dispose is being called by a destructor and references to other 
        /// objects should not be released. </param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposal sets the disposing flag, which makes both export methods return early, and
            // ends the watcher loop. Later calls do nothing.
            if (!_disposed)
            {
                // Only the flags change here. The device, its data transfer and the watcher thread
                // object are not touched, so any streaming keeps running until a stop method is
                // called.
                IsDisposing = true;
                IsDataFifoWatcherInProgress = false;

                _disposed = true;
            }
        }

        #endregion
    }
}
