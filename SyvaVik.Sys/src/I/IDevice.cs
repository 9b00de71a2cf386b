/*
 * Manages one insole dongle on a USB serial port. A device watcher passes arrivals and removals to
 * the dispatcher of the thread that built the object. That thread opens the port, checks a
 * handshake reply and starts DataTransfer's reader, or it disposes the port and the sensors.
 * Commands go out as 200-byte frames through SendCommand, serialized by a static semaphore that
 * ReadInsoleMemoryStatus also holds while it pauses the reader and trades frames directly.
 * UpdateInfo applies status frames to the two sensors and ends FindAndInitialize's scan wait.
 * InitializeDevice then fills the device info and moves State to Idle, and each public action is
 * checked against State first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Windows.Devices.Enumeration;
using Windows.Devices.SerialCommunication;
using Windows.Storage.Streams;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.I.Definitions;
using SyvaVik.Sys.I.Interfaces;

namespace SyvaVik.Sys.I
{
    public partial class IDevice : IIDevice, IDisposable
    {
        #region DeviceInfo
        /// <summary>
        /// Backing field for State; read and written only inside _stateLocker through the property.
        /// </summary>
        private DeviceState _state;
        /// <summary>
        /// Backing field for Mode, guarded by _modeLocker; set to Undefined in the constructor and
        /// in Remove.
        /// </summary>
        private DeviceMode _mode;
        /// <summary>
        /// Backing field for Error, guarded by _errorLocker; InitializeDevice writes the failing
        /// step's code into it and ClearDeviceError puts it back to Success.
        /// </summary>
        private DeviceError _error;
        /// <summary>
        /// Set to 2 only when the device type is 30, otherwise 0; read through InstalledInsoles
        /// without a lock.
        /// </summary>
        private int _installedInsoles;
        /// <summary>
        /// InsoleBT for device type 30, otherwise Undefined; InitializeDevice uses it to set up the
        /// conditioned functionalities.
        /// </summary>
        private DeviceExtendedType _extendedType;
        /// <summary>
        /// Backing field for IsDisposing, guarded by _isDisposingLocker.
        /// </summary>
        private bool _isDisposing;
        /// <summary>
        /// Holds the version and type fields: ReadDeviceInfo fills them during InitializeDevice,
        /// and ClearDeviceInfo zeroes them and sets Type and Mode to 0xff.
        /// </summary>
        internal readonly IIDeviceInfo _deviceInfo;
        /// <summary>
        /// Configured in InitializeDevice from the extended type and firmware version, switched off
        /// in Remove, and queried by GetDeviceDependentFunctionalityAvailability.
        /// </summary>
        internal DeviceConditionedFunctionalities _deviceConditionedFunctionalities;
        #endregion DeviceInfo
        private bool _disposed;
        /// <summary>
        /// Dispatcher of the thread that built this object; watcher callbacks queue connect and
        /// disconnect work on it, so the synchronous parts of that work run one at a time on that
        /// thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Watches for serial devices that match the USB id filter built in the constructor; it is
        /// started once and kept for the object's lifetime.
        /// </summary>
        private readonly DeviceWatcher _deviceWatcher;
        /// <summary>
        /// Last device reported by the watcher; ConnectDongle opens the port by its Id.
        /// </summary>
        private DeviceInformation _deviceInformation;
        #region read-write vars
        /// <summary>
        /// Shared writer slot: each frame gets a new DataWriter, which is detached and nulled
        /// afterwards. SendCommand and ReadInsoleMemoryStatus both use this slot, and only the
        /// static Semaphore keeps them from writing at the same time.
        /// </summary>
        private DataWriter _dataWriteObject;
        /// <summary>
        /// Reader slot used by the ConnectDongle handshake and by the reply reads in
        /// ReadInsoleMemoryStatus; each use creates, detaches and nulls it.
        /// </summary>
        private DataReader _dataReaderObject;
        /// <summary>
        /// Replaced before each read: ReadInsoleMemoryStatus gives it a 500 ms timeout, while the
        /// handshake in ConnectDongle uses one with no timeout.
        /// </summary>
        private CancellationTokenSource _readCancellationTokenSource;
        /// <summary>
        /// Replaced before each write with a 500 ms timeout.
        /// </summary>
        private CancellationTokenSource _writeCancellationTokenSource;
        #endregion read-write vars
        /// <summary>
        /// Always two entries, created in the constructor at index 0 and 1. Status bytes and reply
        /// byte 1 select an entry by this index.
        /// </summary>
        internal ISensor[] Sensors;
        /// <summary>
        /// Raised by FindAndInitialize before the scan command and lowered by UpdateInfo on reply
        /// code 161; a plain field with no lock.
        /// </summary>
        internal bool IsConnecting;
        /// <summary>
        /// Result of the last ReadInsoleMemoryStatus; each call replaces it with an empty status at
        /// its start.
        /// </summary>
        internal IInsoleMemoryStatus InsoleMemoryStatus;
        internal bool IsMemoryReading;

        /// <summary>
        /// Raised by FindAndInitialize on its own thread during the scan wait, ending with 100.
        /// </summary>
        public event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
        /// <summary>
        /// Raised here only with false, from CheckForDisconnections and from DisconnectDongle.
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        #region Locker Objects
        /// <summary>
        /// One lock per field, so reading State never waits on a Mode or Error write.
        /// </summary>
        private readonly object _stateLocker = new object();
        private readonly object _modeLocker = new object();
        private readonly object _errorLocker = new object();
        private readonly object _isDisposingLocker = new object();
        /// <summary>
        /// Guards only the SerialDevice reference, not the port's streams.
        /// </summary>
        private readonly object _serialDeviceLocker = new object();
        #endregion
        /// <summary>
        /// Backing field for Capture; the setter's cast lets only an ICapture be stored.
        /// </summary>
        private ICapture _capture;

        /// <summary>
        /// Sets every field to its not-connected default before it starts the watcher. After that
        /// it creates Capture, DataTransfer, the two sensors and the empty memory status.
        /// </summary>
        public IDevice()
        {
            // Watcher events are queued onto this dispatcher. If this thread runs a message loop,
            // they run only after the constructor returns, when Sensors and DataTransfer exist.
            // Without a loop, they never run.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _deviceInfo = new IDeviceInfo();
            _deviceConditionedFunctionalities = new DeviceConditionedFunctionalities();
            _disposed = false;
            IsDisposing = false;
            // These three resets are the same calls Remove makes, so a new object and a removed
            // one start from the same info, insole count and type.
            ClearDeviceInfo();
            ResetInstalledInsoles();
            ResetDeviceType();
            State = DeviceState.NotConnected;
            Mode = DeviceMode.Undefined;
            Error = DeviceError.Success;
            // Placeholder sources with no timeout; the connect and command paths replace them
            // before each use.
            _readCancellationTokenSource = new CancellationTokenSource();
            _writeCancellationTokenSource = new CancellationTokenSource();

            // Only serial devices with USB vendor id 6421 and product id 21018 are watched.
            string aqsFilter = SerialDevice.GetDeviceSelectorFromUsbVidPid(6421, 21018);
            // The watcher first reports devices already present through Added, and then later
            // arrivals and removals.
            _deviceWatcher = DeviceInformation.CreateWatcher(aqsFilter);
            _deviceWatcher.Added += OnDeviceAdded;
            _deviceWatcher.Removed += OnDeviceRemoved;
            // Added and Removed are subscribed before Start, so the initial enumeration is not
            // missed.
            _deviceWatcher.Start();

            // Capture receives this object before DataTransfer and the sensors exist.
            Capture = new ICapture(this);
            DataTransfer = new IDataTransfer(this);
            // Exactly two sensors, at index 0 and 1; every loop in the class is written for this
            // count.
            Sensors = new ISensor[2];
            for (int i = 0; i < 2; i++)
            {
                Sensors[i] = new ISensor(i);
            }
            InsoleMemoryStatus = new InsoleMemoryStatus();
        }
        /// <summary>
        /// Returns one found flag per sensor and sets deviceEnabled when any sensor is connected.
        /// For example, with only sensor 1 connected it returns {false, true}, sets deviceEnabled
        /// to true, and then runs InitializeDevice. With no open port it returns {false, false} at
        /// once.
        /// </summary>
        public bool[] FindAndInitialize(out bool deviceEnabled,
           bool searchInsole, int systemId)
        {
            deviceEnabled = false;
            bool[] foundA = new bool[2];
            try
            {
                // With no port, nothing is sent and InitializeDevice is not run.
                if (SerialDevice == null) return foundA;
                // With searchInsole false the scan is skipped and only sensors that are already
                // connected are reported.
                if (searchInsole)
                {
                    // Only the two low bytes of systemId are sent. On little-endian Windows,
                    // systemId 258 goes out as 2 then 1.
                    byte[] idBytes = BitConverter.GetBytes(systemId);
                    // These go out as the third and fourth bytes of the frame, after 171 and 1.
                    byte scanSet = 1;
                    byte scanValue = 1;
                    // Set before sending so a fast reply, which clears the flag in UpdateInfo, is
                    // not overwritten.
                    IsConnecting = true;
                    // SendCommand returns before the frame is written, so the wait below starts at
                    // once and also covers the write.
                    SendCommand(171, 1, scanSet, scanValue, idBytes[0], idBytes[1]);
                    int connectionRetrays = 0;
                    float actProg = 0;
                    // Waits at most 100 × 100 ms = 10 s; ends early once UpdateInfo sees reply
                    // code 161.
                    while (connectionRetrays < 100 && IsConnecting)
                    {
                        // Progress adds retries/100 on each pass: 0.45 after 10 passes, 49.5 after
                        // 100. The final 100 % is reported separately below.
                        actProg += (float)connectionRetrays / 100.0f;
                        // The cast truncates, so the first pass reports 0 and the second reports 0
                        // as well (0.01).
                        CommandProgressChanged?.Invoke(this, new CommandProgressEventArgs { ProgressInPercent = (int)actProg });
                        // Blocks the calling thread for each 100 ms step, so IsConnecting can only
                        // be cleared by UpdateInfo running on another thread.
                        Thread.Sleep(100);
                        connectionRetrays++;
                    }
                    // Reported whether the scan was answered or the 10 s ran out.
                    CommandProgressChanged?.Invoke(this, new CommandProgressEventArgs { ProgressInPercent = 100 });
                }
                // The result counts sensors connected when the wait ends; the device is
                // initialized only if at least one is connected.
                for (int i = 0; i < 2; ++i)
                {
                    // IsConnected is read only after the wait, so a sensor that answers later is
                    // not counted.
                    if (Sensors[i].IsConnected)
                    {
                        foundA[i] = true;
                        deviceEnabled = true;
                    }
                }
            }
            catch
            {
                // Any failure reports no sensors found.
                return new bool[2];
            }
            // InitializeDevice runs outside the try; its own catch turns failures into
            // InitializingError.
            if (deviceEnabled)
            {
                InitializeDevice();
            }
            return foundA;
        }

        /// <summary>
        /// Snapshot of each sensor's connection flag, index 0 then 1.
        /// </summary>
        public bool[] GetConnectedSensors()
        {
            bool[] arr = new bool[2];
            for (int i = 0; i < 2; i++)
            {
                arr[i] = Sensors[i].IsConnected;
            }
            return arr;
        }

        /// <summary>
        /// Counts connected sensors, 0 to 2; ReadInsoleMemoryStatus uses the count as the number of
        /// replies it reads.
        /// </summary>
        public int GetConnectedSensorsNum()
        {
            int num = 0;
            for (int i = 0; i < 2; i++)
            {
                if (Sensors[i].IsConnected)
                    num++;
            }
            return num;
        }

        /// <summary>
        /// Sends command 171 with 0 in byte 1 when State allows DisconnectBtSensors; otherwise it
        /// throws with ActionNotAllowedInTheCurrentDeviceState.
        /// </summary>
        public void DisconnectSensors()
        {
            if (IsActionAllowed(DeviceAction.DisconnectBtSensors))
            {
                try
                {
                    // Same command as the scan in FindAndInitialize, with second byte 0 instead of
                    // 1.
                    SendCommand(171, 0, 1, 1, 0, 0);
                }
                catch
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisconnectIDevice, DeviceError.SendingCommand);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToDisconnectIDevice, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Moves State to Initializing, then to Idle on success or to InitializingError at the
        /// first failing step.
        /// </summary>
        public void InitializeDevice()
        {
            // Device info must be read before the two Type switches, and both must succeed before
            // functionalities, which need the extended type and firmware version. The first error
            // sets Error and State.Error and stops. An exception also ends in InitializingError.
            try
            {
                State = DeviceState.Initializing;
                DeviceError err;
                if ((err = ReadDeviceInfo(_deviceInfo)) != DeviceError.Success)
                {
                    Error = err;
                    State = DeviceState.InitializingError;
                    return;
                }
                if ((err = SetInstalledInsoles()) != DeviceError.Success)
                {
                    Error = err;
                    State = DeviceState.InitializingError;
                    return;
                }
                if ((err = SetDeviceType()) != DeviceError.Success)
                {
                    Error = err;
                    State = DeviceState.InitializingError;
                    return;
                }
                // The version is built as major, middle, minor from the info just read, which is
                // 1.0.0 as ReadDeviceInfo fills it.
                _deviceConditionedFunctionalities.Initialize(_extendedType,
                    new Common.Definitions.Version(_deviceInfo.FwVersionMajor, _deviceInfo.FwVersionMiddle,
                    _deviceInfo.FwVersionMinor), false, false);
                // Capture is set to its default configuration only after the functionalities are
                // known.
                Capture.ConfigureToDefault();
                State = DeviceState.Idle;
            }
            catch
            {
                // Error is not cleared when InitializeDevice starts, so an exception keeps any
                // earlier non-Success Error; only a Success value is replaced by UnspecifiedError.
                if (Error == DeviceError.Success)
                    Error = DeviceError.UnspecifiedError;
                State = DeviceState.InitializingError;
            }
        }

        /// <summary>
        /// Pauses the transfer reader, then asks the dongle for both sensors' stored-trial previews
        /// in a fixed frame sequence with 1 s pauses. It merges the previews into one list of
        /// trials by id and returns the new InsoleMemoryStatus, or an empty one on failure.
        /// </summary>
        public async Task<IInsoleMemoryStatus> ReadInsoleMemoryStatus()
        {
            // The status is reset first, so on any failure, including a disallowed state, the
            // caller gets an empty status rather than an earlier one. The outer catch means this
            // method never throws.
            InsoleMemoryStatus = new InsoleMemoryStatus();
            // Alias for this; every port field below belongs to this object.
            IDevice insole = this;
            try
            {
                // This throw is outside the inner try, so it goes straight to the outer catch,
                // which returns the status that was just reset.
                if (!IsActionAllowed(DeviceAction.GetSensorMemoryStatus))
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                try
                {
                    // The transfer reader is stopped while this method reads InputStream directly,
                    // and restarted only after the semaphore is released.
                    DataTransfer.StopReadingThread();
                    insole.SendCommand(153, 0, 0, 0, 0, 0);
                    byte[][] readBufferId = new byte[2][];
                    byte[][] readBuffer = new byte[2][];
                    for (int i = 0; i < 2; i++)
                    {
                        // Old preview data is cleared before any reply can arrive, so only this
                        // exchange's replies are merged.
                        Sensors[i].ResetMemoryBuffers();
                    }
                    // Counted once here; if a sensor disconnects during the exchange, the loops
                    // still read the original number of replies.
                    int connectedSensorsNum = GetConnectedSensorsNum();
                    // Command 153 is sent fire-and-forget; SendCommand takes the free semaphore
                    // synchronously, so this wait ends only after that frame is written, and no
                    // other SendCommand can interleave with the exchange below.
                    await Semaphore.WaitAsync();
                    #region clear insole buffers
                    try
                    {
                        if (insole.SerialDevice != null)
                        {
                            // Same write pattern as SendCommand, done inline because this method
                            // already holds the semaphore and SendCommand would wait on it.
                            insole._dataWriteObject = null;
                            _ = insole._dataWriteObject = new DataWriter(insole.SerialDevice.OutputStream);
                            byte[] sendBuffer = new byte[200];
                            sendBuffer[0] = 187;
                            sendBuffer[1] = 1;
                            sendBuffer[2] = 1;
                            sendBuffer[3] = 0;
                            sendBuffer[4] = 0;
                            sendBuffer[5] = 0;
                            // A write slower than 500 ms is cancelled and throws, and the empty
                            // catch below takes the exception, skipping every later step of the
                            // exchange.
                            insole._writeCancellationTokenSource = new CancellationTokenSource(500);
                            insole._dataWriteObject.WriteBytes(sendBuffer);
                            _ = await insole._dataWriteObject.StoreAsync().AsTask(insole._writeCancellationTokenSource.Token);
                            insole._dataWriteObject?.DetachStream();
                            insole._dataWriteObject = null;
                            sendBuffer = null;
                        }
                        // Thread.Sleep blocks the whole thread, not just this method, for a second
                        // between steps while the semaphore is held.
                        Thread.Sleep(1000);
                        // Second frame: 186 with 1 in byte 1; the sensors' id replies are read
                        // right after it.
                        if (insole.SerialDevice != null)
                        {
                            insole._dataWriteObject = null;
                            _ = insole._dataWriteObject = new DataWriter(insole.SerialDevice.OutputStream);
                            byte[] sendBuffer = new byte[200];
                            sendBuffer[0] = 186;
                            sendBuffer[1] = 1;
                            sendBuffer[2] = 0;
                            sendBuffer[3] = 0;
                            sendBuffer[4] = 0;
                            sendBuffer[5] = 0;
                            insole._writeCancellationTokenSource = new CancellationTokenSource(500);
                            insole._dataWriteObject.WriteBytes(sendBuffer);
                            _ = await insole._dataWriteObject.StoreAsync().AsTask(insole._writeCancellationTokenSource.Token);
                            insole._dataWriteObject?.DetachStream();
                            insole._dataWriteObject = null;
                            sendBuffer = null;
                        }
                        // One reply is expected per connected sensor. An empty reply leaves a
                        // zeroed 200-byte buffer that is never passed to a sensor.
                        for (int i = 0; i < connectedSensorsNum; i++)
                        {
                            if (insole.SerialDevice != null)
                            {
                                // Partial mode lets LoadAsync finish with whatever bytes have
                                // arrived, up to 200, so each read takes one chunk as one sensor's
                                // reply.
                                insole._dataReaderObject = new DataReader(insole.SerialDevice.InputStream);
                                insole._dataReaderObject.InputStreamOptions = InputStreamOptions.Partial;
                                insole._readCancellationTokenSource = new CancellationTokenSource(500);
                                // No data within 500 ms cancels the load and ends the exchange
                                // through the empty catch.
                                _ = await insole._dataReaderObject.LoadAsync(200).AsTask(insole._readCancellationTokenSource.Token);
                                // This placeholder stays only when nothing arrived.
                                readBufferId[i] = new byte[200];
                                if (insole._dataReaderObject.UnconsumedBufferLength != 0)
                                {
                                    readBufferId[i] = new byte[insole._dataReaderObject.UnconsumedBufferLength];
                                    insole._dataReaderObject.ReadBytes(readBufferId[i]);
                                    var sSystemId = readBufferId[i][1];
                                    // Each reply is routed by its byte 1, not by loop order, so it
                                    // must be 0 or 1; any other value throws, and the empty catch
                                    // below ends the exchange with the semaphore still released.
                                    Sensors[sSystemId].InsertMemoryPreviewIdBuffer(readBufferId[i]);
                                }
                                // Detaching leaves InputStream open for the transfer reader, which
                                // is restarted later.
                                insole._dataReaderObject?.DetachStream();
                                insole._dataReaderObject = null;
                            }
                        }
                        // 186 with 0 in byte 1, sent after the id replies.
                        if (insole.SerialDevice != null)
                        {
                            insole._dataWriteObject = null;
                            _ = insole._dataWriteObject = new DataWriter(insole.SerialDevice.OutputStream);
                            byte[] sendBuffer = new byte[200];
                            sendBuffer[0] = 186;
                            sendBuffer[1] = 0;
                            sendBuffer[2] = 0;
                            sendBuffer[3] = 0;
                            sendBuffer[4] = 0;
                            sendBuffer[5] = 0;
                            insole._writeCancellationTokenSource = new CancellationTokenSource(500);
                            insole._dataWriteObject.WriteBytes(sendBuffer);
                            _ = await insole._dataWriteObject.StoreAsync().AsTask(insole._writeCancellationTokenSource.Token);
                            insole._dataWriteObject?.DetachStream();
                            insole._dataWriteObject = null;
                            sendBuffer = null;
                        }
                        Thread.Sleep(1000);
                        // 187 with 1 and 2 in bytes 1 and 2, followed by another 1 s pause.
                        if (insole.SerialDevice != null)
                        {
                            insole._dataWriteObject = null;
                            _ = insole._dataWriteObject = new DataWriter(insole.SerialDevice.OutputStream);
                            byte[] sendBuffer = new byte[200];
                            sendBuffer[0] = 187;
                            sendBuffer[1] = 1;
                            sendBuffer[2] = 2;
                            sendBuffer[3] = 0;
                            sendBuffer[4] = 0;
                            sendBuffer[5] = 0;
                            insole._writeCancellationTokenSource = new CancellationTokenSource(500);
                            insole._dataWriteObject.WriteBytes(sendBuffer);
                            _ = await insole._dataWriteObject.StoreAsync().AsTask(insole._writeCancellationTokenSource.Token);
                            insole._dataWriteObject?.DetachStream();
                            insole._dataWriteObject = null;
                            sendBuffer = null;
                        }
                        Thread.Sleep(1000);
                        // 186 with 1 again; the time and length replies are read after it.
                        if (insole.SerialDevice != null)
                        {
                            insole._dataWriteObject = null;
                            _ = insole._dataWriteObject = new DataWriter(insole.SerialDevice.OutputStream);
                            byte[] sendBuffer = new byte[200];
                            sendBuffer[0] = 186;
                            sendBuffer[1] = 1;
                            sendBuffer[2] = 0;
                            sendBuffer[3] = 0;
                            sendBuffer[4] = 0;
                            sendBuffer[5] = 0;
                            insole._writeCancellationTokenSource = new CancellationTokenSource(500);
                            insole._dataWriteObject.WriteBytes(sendBuffer);
                            _ = await insole._dataWriteObject.StoreAsync().AsTask(insole._writeCancellationTokenSource.Token);
                            insole._dataWriteObject?.DetachStream();
                            insole._dataWriteObject = null;
                            sendBuffer = null;
                        }
                        // Same routing as the id replies: byte 1 of each reply picks the sensor
                        // that stores the time and length data.
                        for (int i = 0; i < connectedSensorsNum; i++)
                        {
                            if (insole.SerialDevice != null)
                            {
                                insole._dataReaderObject = new DataReader(insole.SerialDevice.InputStream);
                                insole._dataReaderObject.InputStreamOptions = InputStreamOptions.Partial;
                                insole._readCancellationTokenSource = new CancellationTokenSource(500);
                                _ = await insole._dataReaderObject.LoadAsync(200).AsTask(insole._readCancellationTokenSource.Token);
                                // As with the id replies, this zero buffer remains only when
                                // nothing arrived.
                                readBuffer[i] = new byte[200];
                                if (insole._dataReaderObject.UnconsumedBufferLength != 0)
                                {
                                    readBuffer[i] = new byte[insole._dataReaderObject.UnconsumedBufferLength];
                                    insole._dataReaderObject.ReadBytes(readBuffer[i]);
                                    var sSystemId = readBuffer[i][1];
                                    Sensors[sSystemId].InsertMemoryPreviewTimeLengthBuffer(readBuffer[i]);
                                }
                                insole._dataReaderObject?.DetachStream();
                                insole._dataReaderObject = null;
                            }
                        }
                        // Closing 186 with 0, then a last 1 s pause before the semaphore is
                        // released.
                        if (insole.SerialDevice != null)
                        {
                            insole._dataWriteObject = null;
                            _ = insole._dataWriteObject = new DataWriter(insole.SerialDevice.OutputStream);
                            byte[] sendBuffer = new byte[200];
                            sendBuffer[0] = 186;
                            sendBuffer[1] = 0;
                            sendBuffer[2] = 0;
                            sendBuffer[3] = 0;
                            sendBuffer[4] = 0;
                            sendBuffer[5] = 0;
                            insole._writeCancellationTokenSource = new CancellationTokenSource(500);
                            insole._dataWriteObject.WriteBytes(sendBuffer);
                            _ = await insole._dataWriteObject.StoreAsync().AsTask(insole._writeCancellationTokenSource.Token);
                            insole._dataWriteObject?.DetachStream();
                            insole._dataWriteObject = null;
                            sendBuffer = null;
                        }
                        Thread.Sleep(1000);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Released on every path, including timeouts and bad reply bytes, so
                        // waiting SendCommand calls can proceed.
                        Semaphore.Release();
                    }
                    #endregion clear insole buffers
                    // The exchange's catch is empty, so the reader restarts and the merge below
                    // runs even after a timeout, using whatever buffers the sensors received.
                    insole.DataTransfer.StartReadingThread();
                    InsoleMemoryTrial[][] memoryPreviews = new InsoleMemoryTrial[2][];
                    List<int> idList = new List<int>();
                    int[] sensorBatteryLevel = new int[2];
                    int[] memoryOccupation = new int[2];
                    for (int i = 0; i < 2; ++i)
                    {
                        // Each sensor's preview is read whether or not the sensor is connected;
                        // the connection is checked per trial below.
                        memoryPreviews[i] = insole.Sensors[i].GetInsoleMemoryPreview();
                        sensorBatteryLevel[i] = insole.Sensors[i].BatteryLevel;
                        memoryOccupation[i] = insole.Sensors[i].MemoryOccupation;
                        foreach (var mem in memoryPreviews[i])
                        {
                            // Ids from both insoles are merged without duplicates, 0xffff is
                            // skipped, and the list is sorted ascending. Example: left ids {3, 5}
                            // and right ids {5, 7} give 3, 5, 7.
                            if (mem.Id != 0xffff && !idList.Contains(mem.Id))
                                idList.Add(mem.Id);
                        }
                    }
                    // Sorting makes the trial list ascending by id.
                    idList.Sort();
                    List<IInsoleMemoryTrial> memoryTrialList = new List<IInsoleMemoryTrial>();
                    foreach (int id in idList)
                    {
                        // Per-id accumulators; a sensor without this id keeps false and a default
                        // size and type.
                        bool[] usedSensors = new bool[2] { false, false };
                        InsoleSize[] trialInsoleSize = new InsoleSize[2];
                        InsoleBtAcqType[] trialBtAcqType = new InsoleBtAcqType[2];
                        int trialDurationInSec = 0;
                        for (int i = 0; i < 2; ++i)
                        {
                            // A sensor counts toward a trial only if it is connected now, so ids
                            // found only on a disconnected insole produce no trial.
                            if (insole.Sensors[i].IsConnected &&
                                memoryPreviews[i].ToList().Exists(x => x.Id == id))
                            {
                                // If a sensor lists the same id twice, Find returns the first
                                // preview.
                                var previewInsole = memoryPreviews[i].ToList().Find(x => x.Id == id);
                                usedSensors[i] = true;
                                // Only the first entry of the preview's InsoleSize is kept for
                                // this sensor.
                                trialInsoleSize[i] = previewInsole.InsoleSize[0];
                                trialBtAcqType[i] = previewInsole.InsoleBtAcq;
                                // The trial duration is the longer of the two insoles' durations,
                                // e.g. 118 s and 120 s give 120.
                                if (previewInsole.DurationSec > trialDurationInSec)
                                    trialDurationInSec = previewInsole.DurationSec;
                            }
                        }
                        // A trial on both insoles is listed only when both used the same
                        // acquisition type; otherwise it is dropped.
                        if (usedSensors.All(x => x))
                        {
                            // Example: both sensors hold id 5 with the same acquisition type, so
                            // one trial with both flags true is added. If the types differ, id 5
                            // is not listed at all.
                            if (trialBtAcqType[0] == trialBtAcqType[1])
                            {
                                memoryTrialList.Add(new InsoleMemoryTrial
                                {
                                    Id = id,
                                    DurationSec = trialDurationInSec,
                                    InsoleBtAcq = trialBtAcqType[0],
                                    InsoleSize = trialInsoleSize,
                                    UsedSensors = usedSensors
                                });
                            }
                        }
                        else
                        {
                            // A trial on one insole is listed with that insole's acquisition type,
                            // and the other entry of InsoleSize stays default.
                            if (usedSensors.ToList().Exists(x => x == true))
                            {
                                // The index of the single true flag selects the acquisition type;
                                // for example, only index 1 used gives trialBtAcqType[1].
                                int usedIndex = usedSensors.ToList().FindIndex(x => x == true);
                                memoryTrialList.Add(new InsoleMemoryTrial
                                {
                                    Id = id,
                                    DurationSec = trialDurationInSec,
                                    InsoleBtAcq = trialBtAcqType[usedIndex],
                                    InsoleSize = trialInsoleSize,
                                    UsedSensors = usedSensors
                                });
                            }
                        }
                    }
                    // Built only when the whole merge succeeds; on failure the empty status from
                    // the start of the call is returned.
                    insole.InsoleMemoryStatus = new InsoleMemoryStatus
                    {
                        SensorBatteryLevel = sensorBatteryLevel,
                        SensorMemoryUsageInPercent = memoryOccupation,
                        SensorMemoryTrials = memoryTrialList
                    };
                }
                catch (Exception)
                {
                    // Errors from stopping the reader, sending 153 or merging end here; the outer
                    // catch then drops the wrapped exception.
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, DeviceError.SendingCommand);
                }
            }
            catch
            {
                return insole.InsoleMemoryStatus;
            }
            return insole.InsoleMemoryStatus;
        }

        /// <summary>
        /// Sends 221 with 1 in byte 1 when State allows CalibrateImuOffset; otherwise it throws.
        /// </summary>
        public void CalibrateImuOffset(int sensor)
        {
            if (IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                try
                {
                    SendCommand(221, 1, 0, 0, 0, 0);
                }
                catch
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.SendingCommand);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorImu, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Sends 221 with 2 in byte 1; permission is checked with the same CalibrateImuOffset
        /// action as the IMU calibration, but failures report the gyroscope exception type.
        /// </summary>
        public void CalibrateGyroOffset(int sensor)
        {
            if (IsActionAllowed(DeviceAction.CalibrateImuOffset))
            {
                try
                {
                    SendCommand(221, 2, 0, 0, 0, 0);
                }
                catch
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.SendingCommand);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCalibrateSensorGyroscope, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Answers only in states that allow GetDeviceDependentFunctAvailability; otherwise it
        /// throws with deviceNotConnected.
        /// </summary>
        public bool GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities conditionedFunctionality)
        {
            if (IsActionAllowed(DeviceAction.GetDeviceDependentFunctAvailability))
                return _deviceConditionedFunctionalities.IsAvailable(conditionedFunctionality);
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.deviceNotConnected, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// State, Mode and Error each have their own lock, so reading two of them together is not
        /// atomic.
        /// </summary>
        public DeviceState State
        {
            get
            {
                DeviceState state;
                lock (_stateLocker)
                {
                    state = _state;
                }
                return state;
            }
            internal set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }

        public DeviceMode Mode
        {
            get
            {
                DeviceMode mode;
                lock (_modeLocker)
                {
                    mode = _mode;
                }
                return mode;
            }
            internal set
            {
                lock (_modeLocker)
                {
                    _mode = value;
                }
            }
        }

        /// <summary>
        /// InitializeDevice sets Error before State, so a reader can briefly see the new error
        /// while State is still Initializing.
        /// </summary>
        public DeviceError Error
        {
            get
            {
                DeviceError error;
                lock (_errorLocker)
                {
                    error = _error;
                }
                return error;
            }
            internal set
            {
                lock (_errorLocker)
                {
                    _error = value;
                }
            }
        }

        /// <summary>
        /// Readable only in states that allow it; otherwise throws DeviceNotInServiceMode.
        /// </summary>
        public Common.Interfaces.IVersion FirmwareVersion
        {
            // Builds a new Version on each read from the cached info: 1.0.0 after InitializeDevice
            // and 0.0.0 after ClearDeviceInfo.
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceFirmwareVersion))
                {
                    Common.Definitions.Version version = new Common.Definitions.Version(_deviceInfo.FwVersionMajor, _deviceInfo.FwVersionMiddle, _deviceInfo.FwVersionMinor);
                    return version;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetFirmwareVersion, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Works like FirmwareVersion but reads the hardware fields and checks
        /// GetDeviceHardwareVersion.
        /// </summary>
        public Common.Interfaces.IVersion HardwareVersion
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceHardwareVersion))
                {
                    Common.Definitions.Version version = new Common.Definitions.Version(_deviceInfo.HwVersionMajor, _deviceInfo.HwVersionMiddle, _deviceInfo.HwVersionMinor);
                    return version;
                }
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetHardwareVersion, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Returns the cached type set by SetDeviceType; throws when State does not allow
        /// GetDeviceType.
        /// </summary>
        public DeviceExtendedType ExtendedType
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceType))
                {
                    DeviceExtendedType type = _extendedType;
                    return type;
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceType, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set
            {
                _extendedType = value;
            }
        }

        /// <summary>
        /// Returns the cached count from SetInstalledInsoles, 2 for type 30 and 0 otherwise, when
        /// State allows GetDeviceInstalledSensors.
        /// </summary>
        public int InstalledInsoles
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    int insoles = _installedInsoles;
                    return insoles;
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetInstalledSensors, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set
            {
                _installedInsoles = value;
            }
        }

        /// <summary>
        /// When allowed, returns two entries that are both SensorModel.Undefined; nothing is asked
        /// of the device.
        /// </summary>
        public SensorModel[] SensorsId()
        {
            if (IsActionAllowed(DeviceAction.GetDeviceSensorsId))
            {
                SensorModel[] sets = new SensorModel[2];
                for (int i = 0; i < 2; i++)
                    sets[i] = SensorModel.Undefined;
                return sets;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceSensorsId, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }
        /// <summary>
        /// No state check: reads both sensors' sizes directly, index 0 then 1.
        /// </summary>
        public InsoleSize[] GetInsoleSize()
        {
            return new[] { Sensors[0].InsoleSize, Sensors[1].InsoleSize };
        }

        private DeviceError SetInstalledInsoles()
        {
            // Reset first so an unrecognized type leaves zero insoles.
            _installedInsoles = 0;
            // Type 30 is the only accepted value, and ReadDeviceInfo sets it.
            switch (_deviceInfo.Type)
            {
                case 30:
                    _installedInsoles = 2;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }
            return DeviceError.Success;
        }

        private void ResetInstalledInsoles()
        {
            _installedInsoles = 0;
        }

        private DeviceError SetDeviceType()
        {
            // Reset first so an unrecognized type leaves Undefined.
            _extendedType = DeviceExtendedType.Undefined;
            // Switches on the same Type field as SetInstalledInsoles, so both steps succeed or
            // fail together.
            switch (_deviceInfo.Type)
            {
                case 30:
                    _extendedType = DeviceExtendedType.InsoleBT;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }
            return DeviceError.Success;
        }

        private void ResetDeviceType()
        {
            _extendedType = DeviceExtendedType.Undefined;
        }

        public IICapture Capture
        {
            get
            {
                return _capture;
            }
            private set
            {
                // Only ICapture instances can be assigned; any other IICapture throws
                // InvalidCastException.
                _capture = (ICapture)value;
            }
        }
        /// <summary>
        /// Assigned once in the constructor; ConnectDongle and ReadInsoleMemoryStatus start and
        /// stop its reading thread.
        /// </summary>
        internal IDataTransfer DataTransfer { get; }

        /// <summary>
        /// Calls the Dispose overload with true, then stops the finalizer from running it again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer path: calls Dispose with false.
        /// </summary>
        ~IDevice()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Puts State, Mode, Error, device info, type, insole count, capture settings and
        /// functionalities back to their not-connected values. The port and the sensors are left as
        /// they are.
        /// </summary>
        public void Remove()
        {
            // The streaming check must come first, because State is overwritten on the next lines.
            if (State == DeviceState.Capturing)
                Capture.StopFromSensorADC();
            Mode = DeviceMode.Undefined;
            State = DeviceState.NotConnected;
            ClearDeviceInfo();
            ResetInstalledInsoles();
            ResetDeviceType();
            ((ICapture)Capture).SetDefaultConfiguration();
            ClearDeviceError();
            _deviceConditionedFunctionalities.DisableAllFunctionalities();
        }

        /// <summary>
        /// Sends 187 with 2 in byte 1 when State allows StartSensorMemoryRecording.
        /// </summary>
        public void StartMemoryRecording()
        {
            if (IsActionAllowed(DeviceAction.StartSensorMemoryRecording))
            {
                try
                {
                    // State is switched before sending, so it stays MemoryReadingPreview even if
                    // the send fails.
                    State = DeviceState.RemoteRecording;
                    SendCommand(187, 2, 0, 0, 0, 0);
                }
                catch
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, DeviceError.SendingCommand);
                }
            }
            else
            {
                // A disallowed start also forces State back to NotStreamingInMemoryMode.
                State = DeviceState.Idle;
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }
        /// <summary>
        /// Sends 187 with 3 in byte 1 and returns State to Idle.
        /// </summary>
        public void StopMemoryRecording()
        {
            if (IsActionAllowed(DeviceAction.StopSensorMemoryRecording))
            {
                try
                {
                    SendCommand(187, 3, 0, 0, 0, 0);
                    // Set once SendCommand returns, which happens at its first await, before the
                    // frame is written.
                    State = DeviceState.Idle;
                }
                catch
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, DeviceError.SendingCommand);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }
        /// <summary>
        /// Sends 187 with 4 in byte 1 when State allows FormatSensorMemory; the command carries no
        /// sensor index.
        /// </summary>
        public void FormatMemory(int sensor)
        {
            if (IsActionAllowed(DeviceAction.FormatSensorMemory))
            {
                try
                {
                    SendCommand(187, 4, 0, 0, 0, 0);
                }
                catch
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, DeviceError.SendingCommand);
                }
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Lock-guarded flag; the constructor sets it to false.
        /// </summary>
        internal bool IsDisposing
        {
            get
            {
                bool isDisposing;
                lock (_isDisposingLocker)
                {
                    isDisposing = _isDisposing;
                }
                return isDisposing;
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }
        /// <summary>
        /// Remove calls this to put Error back to Success.
        /// </summary>
        internal void ClearDeviceError()
        {
            Error = DeviceError.Success;
        }
        /// <summary>
        /// Whether an action is allowed depends only on the current State.
        /// </summary>
        internal bool IsActionAllowed(DeviceAction action)
        {
            // State is read once, so the check uses one value even if another thread changes State
            // during the call.
            DeviceState state = State;
            return IDeviceActionAllowed.IsActionAllowedInCurrentState(state, action);
        }

        /// <summary>
        /// Writes into the object passed in, which InitializeDevice passes as _deviceInfo; nothing
        /// is read from the port.
        /// </summary>
        internal DeviceError ReadDeviceInfo(IIDeviceInfo deviceInfo)
        {
            // Always fills fixed values with Type 30 and returns ErrNone, so the installed-insole
            // and device-type steps always succeed here.
            deviceInfo.FwVersionMajor = 1;
            deviceInfo.FwVersionMiddle = 0;
            deviceInfo.FwVersionMinor = 0;
            deviceInfo.HwVersionMajor = 1;
            deviceInfo.HwVersionMiddle = 0;
            deviceInfo.HwVersionMinor = 0;
            deviceInfo.Mode = 0xff;
            deviceInfo.Type = 30;
            deviceInfo.RfChannel = 0;
            deviceInfo.AnalogOutputs = 0;

            return DeviceError.Success;
        }

        /// <summary>
        /// Zeroes the version and counter fields; the constructor and Remove call it.
        /// </summary>
        private void ClearDeviceInfo()
        {
            _deviceInfo.HwVersionMajor = 0;
            _deviceInfo.HwVersionMiddle = 0;
            _deviceInfo.HwVersionMinor = 0;
            _deviceInfo.FwVersionMajor = 0;
            _deviceInfo.FwVersionMiddle = 0;
            _deviceInfo.FwVersionMinor = 0;
            _deviceInfo.Mode = 0xff;
            // Type 0xff matches no case in SetInstalledInsoles or SetDeviceType, so both report
            // ErrTypeNotRecognized until ReadDeviceInfo runs again.
            _deviceInfo.Type = 0xff;
            _deviceInfo.RfChannel = 0;
            _deviceInfo.AnalogOutputs = 0;
        }
        /// <summary>
        /// dataBuffer needs at least 6 bytes: bytes 2 and 4 go to sensor 0, bytes 3 and 5 to sensor
        /// 1.
        /// </summary>
        internal void UpdateInfo(byte[] dataBuffer)
        {
            // Example: with dataBuffer {x, 161, a, b, c, d}, sensor 0 gets (a, c), sensor 1 gets
            // (b, d), and a running scan ends.
            Sensors[0].SensorStatusChanged(dataBuffer[2], dataBuffer[4]);
            Sensors[1].SensorStatusChanged(dataBuffer[3], dataBuffer[5]);
            // Only code 161 in byte 1 ends the scan wait in FindAndInitialize; other codes leave
            // IsConnecting set.
            if ((161 == dataBuffer[1]) && IsConnecting)
                IsConnecting = false;
            // Checked on every status frame, so each frame with no connected sensor sets
            // NotConnected and raises the event again.
            CheckForDisconnections();
        }

        /// <summary>
        /// State drops to NotFoundOrAlreadyInUse and the event fires only when no sensor reports
        /// connected; the flag is true when any sensor is connected.
        /// </summary>
        private void CheckForDisconnections()
        {
            // Becomes true as soon as one sensor is connected.
            bool allDisconnected = false;
            for (int i = 0; i < 2; i++)
            {
                if (Sensors[i].IsConnected)
                {
                    allDisconnected = true;
                }
            }
            if (!allDisconnected)
            {
                State = DeviceState.NotConnected;
                ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(false));
            }
        }

        /// <summary>
        /// Runs on a watcher thread; the await resumes after DisconnectDongle has finished on the
        /// dispatcher thread.
        /// </summary>
        private async void OnDeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate deviceInformationUpdate)
        {
            try
            {
                // DisconnectDongle runs on the dispatcher thread, the same thread that
                // ConnectDongle uses.
                await _dispatcher.InvokeAsync(DisconnectDongle);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Hands the new device to the dispatcher thread, where its access status decides whether
        /// ConnectDongle runs.
        /// </summary>
        private async void OnDeviceAdded(DeviceWatcher sender, DeviceInformation deviceInformation)
        {
            try
            {
                await _dispatcher.InvokeAsync(() =>
                {
                    // Stored before the access check, so ConnectDongle reads this device's Id.
                    _deviceInformation = deviceInformation;
                    // Only Allowed access opens the dongle; every denied or unspecified status
                    // leaves it untouched.
                    switch (DeviceAccessInformation.CreateFromId(deviceInformation.Id).CurrentStatus)
                    {
                        case DeviceAccessStatus.Allowed:
                            ConnectDongle();
                            break;
                        case DeviceAccessStatus.DeniedBySystem:
                        case DeviceAccessStatus.DeniedByUser:
                        case DeviceAccessStatus.Unspecified:
                        default:
                            return;
                    }
                });
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread and resumes there after each await. Any exception disposes
        /// and clears the port.
        /// </summary>
        private async void ConnectDongle()
        {
            try
            {
                // FromIdAsync returns null when the port cannot be opened, and in that case
                // nothing else happens here.
                SerialDevice = await SerialDevice.FromIdAsync(_deviceInformation.Id);
                if (SerialDevice != null)
                {
                    // DTR is raised before the handshake frame is sent.
                    SerialDevice.IsDataTerminalReadyEnabled = true;
                    // Handshake: this frame is answered with up to 200 bytes. The dongle is kept
                    // only if the reply starts with 223, 0 and then the five AUTH_PASSWORD bytes;
                    // otherwise it is closed.
                    SendCommand(170, 0, 1, 2, 3, 4);
                    // The reader is set up once SendCommand returns, which happens before
                    // SendCommand's frame is written.
                    _dataReaderObject = new DataReader(SerialDevice.InputStream);
                    _readCancellationTokenSource = new CancellationTokenSource();
                    _dataReaderObject.InputStreamOptions = InputStreamOptions.Partial;
                    // This load has no timeout; it waits until the dongle sends something.
                    await _dataReaderObject.LoadAsync(200).AsTask(_readCancellationTokenSource.Token);
                    if (_dataReaderObject.UnconsumedBufferLength != 0)
                    {
                        var datas = new byte[_dataReaderObject.UnconsumedBufferLength];
                        _dataReaderObject.ReadBytes(datas);
                        // A one-byte reply makes datas[1] throw, and the catch below closes the
                        // port; a reply shorter than seven bytes fails SequenceEqual.
                        if (datas[0] == 223 &&
                            datas[1] == 0 &&
                            datas.Skip(2).Take(5).SequenceEqual(IConstants.AUTH_PASSWORD))
                        {
                        }
                        else
                        {
                            SerialDevice.Dispose();
                            SerialDevice = null;
                        }
                        datas = null;
                    }
                    else
                    {
                        // An empty reply also closes the dongle.
                        SerialDevice.Dispose();
                        SerialDevice = null;
                    }
                    // The reader is detached so the port's InputStream stays open for
                    // DataTransfer.
                    _readCancellationTokenSource.Dispose();
                    _dataReaderObject.DetachStream();
                    _dataReaderObject = null;
                    // Runs whether or not the port was kept.
                    DataTransfer.StartReadingThread();
                }
            }
            catch (Exception)
            {
                SerialDevice?.Dispose();
                SerialDevice = null;
            }
        }

        /// <summary>
        /// Closes the port, disposes both sensors, sets NotConnected and raises
        /// ConnectionStateChanged with false.
        /// </summary>
        private void DisconnectDongle()
        {
            // Sensors are disposed but the array is kept, so later calls still index two entries.
            SerialDevice?.Dispose();
            SerialDevice = null;
            foreach (ISensor sensor in Sensors)
            {
                sensor.Dispose();
            }
            State = DeviceState.NotConnected;
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(false));
        }

        /// <summary>
        /// Fire-and-forget: the caller resumes at the first await, before the bytes are written,
        /// and the DaqDeviceException below ends in the outer catch, so no write failure reaches
        /// callers.
        /// </summary>
        internal async void SendCommand(byte c1, byte c2, byte c3, byte c4,
            byte c5, byte c6)
        {
            // Every exception, including the wrapped one below, ends in the outer catch and is
            // dropped.
            try
            {
                // The semaphore is static, so writes from every IDevice instance are serialized,
                // and ReadInsoleMemoryStatus holding it holds off all commands.
                await Semaphore.WaitAsync();
                try
                {
                    // With no port, nothing is written and no error is raised.
                    if (SerialDevice != null)
                    {
                        _dataWriteObject = null;
                        _ = _dataWriteObject = new DataWriter(SerialDevice.OutputStream);
                        // Every frame is 200 bytes; only the first six carry the command and the
                        // rest stay zero.
                        var sendBuffer = new byte[200];
                        // Example: SendCommand(187, 3, 0, 0, 0, 0) writes 187, 3 and then 198 zero
                        // bytes.
                        sendBuffer[0] = c1;
                        sendBuffer[1] = c2;
                        sendBuffer[2] = c3;
                        sendBuffer[3] = c4;
                        sendBuffer[4] = c5;
                        sendBuffer[5] = c6;
                        _dataWriteObject.WriteBytes(sendBuffer);
                        // Each write is cancelled if it takes more than 500 ms.
                        _writeCancellationTokenSource = new CancellationTokenSource(500);
                        _ = await _dataWriteObject.StoreAsync().AsTask(_writeCancellationTokenSource.Token);
                        // DetachStream keeps the SerialDevice's OutputStream open when the writer
                        // is dropped; a new DataWriter is made for each frame.
                        _dataWriteObject?.DetachStream();
                        _dataWriteObject = null;
                        sendBuffer = null;
                    }
                }
                catch
                {
                    // Wraps any write or cancellation error; the finally releases the semaphore
                    // before the outer catch drops the exception.
                    throw new DaqDeviceException
                        (DaqDeviceExceptionType.UnableToSendCommandToDongle, DeviceError.SendingCommand);
                }
                finally
                {
                    // Released even after a failed write, so the next command is not blocked.
                    Semaphore.Release();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The lock makes each get and set atomic, but callers that test for null and then use the
        /// device do so outside the lock.
        /// </summary>
        internal SerialDevice SerialDevice
        {
            get
            {
                SerialDevice filter;
                lock (_serialDeviceLocker)
                {
                    filter = _serialDevice;
                }
                return filter;
            }
            private set
            {
                lock (_serialDeviceLocker)
                {
                    _serialDevice = value;
                }
            }
        }
        /// <summary>
        /// Count 1: at most one command or memory exchange writes at a time, across all instances.
        /// </summary>
        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Guarded by _serialDeviceLocker through the SerialDevice property.
        /// </summary>
        private SerialDevice _serialDevice;
    }
}
