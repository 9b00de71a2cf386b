/*
 * Runs acquisition on a PDevice in two modes. In live capture, each batch from the device's data
 * transfer is passed on through DataAvailable unchanged. In a download of the sensors' on-board
 * memory, the same batches are parsed into a 224-byte status header, trial boundaries and transfer
 * percentages, which are raised through SensorMemoryDataAvailable. DataTransferDataAvailable
 * receives every batch and picks the path from IsMemoryReading. SensorsMemoryStatus has to succeed
 * before StartFromSensorMemory, because it fills the trial count, trial address table and
 * per-trial scan counts that the start check and the progress figures read. Flags touched by both
 * the data callback and callers each sit behind their own lock.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Helpers;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.P.Definitions;
using SyvaVik.Sys.P.Helpers;
using SyvaVik.Sys.P.Interfaces;

namespace SyvaVik.Sys.P
{
    /// <summary>
    /// Disposal releases nothing here; it raises IsDisposing, which the event-raising branches
    /// check before they raise anything.
    /// </summary>
    internal class PCapture : IPCapture, IDisposable
    {
        #region Private Stuff

        #region Fields
        // Managed objects fields
        private readonly PDevice _device;
        /// <summary>
        /// Each *Locker object guards only the one field next to it, through the matching property,
        /// so single reads and writes shared with the data callback are serialized; sequences
        /// spanning several properties are not made atomic by these locks.
        /// </summary>
        private readonly object _isDisposingLocker = new object();
        private bool _isDisposing;
        private readonly ICaptureConfiguration _captureConfiguration;
        private SamplingRate _samplingRate;

        // Value type fields
        private bool _disposed;

        // Reading fields
        private readonly bool[] _enabledSensors;
        private readonly object _isMemoryReadingLocker = new object();
        private bool _isMemoryReading;
        private readonly object _isMemoryStatusReadingLocker = new object();
        private bool _isMemoryStatusReading;
        private readonly object _isMemoryStatusAvailableLocker = new object();
        private bool _isMemoryStatusAvailable;
        /// <summary>
        /// Becomes true when sensor 0 shows the header start marker (0xFFFF for the EMG-type
        /// sensors, 0x0000 for INERTIAL_SENSOR); until then incoming scans in the header phase are
        /// skipped.
        /// </summary>
        private bool _memoryStatusBytesCounterStarted;
        /// <summary>
        /// Byte offset into the header, advanced by 2 per scan because each scan carries one 16-bit
        /// value per sensor. Offsets below 224 are stored, at 224 the status is evaluated, and at
        /// 448 (446 for a selective read of a trial above 0) the header ends.
        /// </summary>
        private int _memoryStatusBytesCounter;
        /// <summary>
        /// One row per sensor, 224 bytes each, filled by SensorMemoryDataProcess with each 16-bit
        /// value stored low byte first and high byte second; GetSensorsMemoryStatus and the
        /// trial-count lookups read mostly row 0.
        /// </summary>
        internal byte[,] _memoryStatusBuffer;
        private bool _isMemoryHeaderRead;
        /// <summary>
        /// Starts true so that end markers arriving before any data scan, or repeated end markers,
        /// raise no trial-end event; a data scan clears it and the first end marker after that sets
        /// it again.
        /// </summary>
        private bool _memoryEndOfTrialDetected;
        private readonly object _sensorMemoryHeaderReadingLostPacketsLocker = new object();
        /// <summary>
        /// The property locks only the array reference; element writes such as the zeroing loops go
        /// through the returned array without that lock.
        /// </summary>
        private int[] _memoryHeaderReadingLostPackets;
        /// <summary>
        /// Reset to Success by SensorMemoryDataProcessInitialize and copied into the ErrorCode of
        /// every trial-end and data event; no code in this class assigns it another value.
        /// </summary>
        private DeviceError _memoryReadingErrorCode;
        /// <summary>
        /// Counts data callbacks received during a real download while no status header is
        /// available; at 20 the download is restarted or, after five restarts, reported as timed
        /// out.
        /// </summary>
        private int _memoryHeaderReadingTimeoutCounter;
        /// <summary>
        /// Total scans expected for the whole download, derived from sensor 0's saved address once
        /// the header arrives; it is the denominator of TransferredSamplesInPercent, and 0 means no
        /// overall percentage is computed.
        /// </summary>
        private int _memoryScanToTransfer;
        /// <summary>
        /// Expected scans per trial, indexed by zero-based trial, filled by GetSensorsMemoryStatus
        /// from trial durations; it is the denominator of CurrentTrialTransferredSamplesInPercent.
        /// </summary>
        private readonly int[] _memoryTrialsScanToTransfer;
        /// <summary>
        /// _memoryTransferredScan counts data scans of the whole download;
        /// _memoryCurrentTrialTransferredScan counts those of the current trial and is cleared at
        /// each trial end.
        /// </summary>
        private int _memoryTransferredScan;
        private int _memoryCurrentTrialTransferredScan;
        /// <summary>
        /// Restarts used by the current download. It is reset only by a direct
        /// StartFromSensorMemory call, so the limit of five covers header timeouts and corrupted
        /// headers together.
        /// </summary>
        private int _memoryHeaderReadingAttempts;
        /// <summary>
        /// Cleared when a restart is scheduled, so batches arriving before the restart thread runs
        /// are ignored. SensorMemoryDataProcessInitialize, called from the restarted
        /// StartFromSensorMemory, sets it again.
        /// </summary>
        private bool _memoryDataProcessingEnabled;
        /// <summary>
        /// Chooses the default external trigger settings in SetDefaultConfiguration: 0 disables the
        /// trigger, 1 and 2 enable it with active level 1, and other values leave those fields as
        /// CaptureConfiguration starts them.
        /// </summary>
        private readonly int _deviceReq;

        // Memory trials fields
        private readonly object _isMemorySelectiveReadingLocker = new object();
        private bool _isMemorySelectiveReading;
        /// <summary>
        /// Set only by GetSensorsMemoryStatus when the device reports the SelectiveMemoryReading
        /// functionality; StartFromSensorMemory refuses a selective read while it is false.
        /// </summary>
        private bool _sensorSupportsSelectiveMemoryReading;
        private readonly object _memorySelectiveTrialLocker = new object();
        private int _memorySelectiveTrial;
        /// <summary>
        /// Start address of each saved trial, three bytes per row, indexed by trial. Rows are reset
        /// to 16, 0, 0. GetSensorsMemoryStatus writes rows 1 upward, while row 0 keeps its reset
        /// value and serves as the start of the first trial's duration.
        /// </summary>
        internal byte[,] _memoryTrialAddrPagSecSeg;
        private readonly object _memoryTrialsNumberLocker = new object();
        /// <summary>
        /// Trial count from the last status read, clamped to 0-27. StartFromSensorMemory accepts a
        /// trial index only below it, so it stays 0 until SensorsMemoryStatus succeeds.
        /// </summary>
        internal int _memoryTrialsNumber;
        /// <summary>
        /// Zero-based indices of the trial being downloaded, reported to handlers plus one. Both
        /// advance at each trial end. The trial index stops at 26 and the extended index at 199,
        /// which keeps the trial index inside the 28-entry per-trial tables.
        /// </summary>
        private int _memoryCurrentTrial;
        private int _memoryCurrentExtendedTrial;
        /// <summary>
        /// Type of each sensor, refreshed from the sensor object before every start. The type of
        /// sensor 0 decides the header start marker, the end-of-trial marker and the byte offsets
        /// used when parsing.
        /// </summary>
        private readonly SensorMode[] _sensorType;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves the capture idle, with the default configuration, an empty trial table and no
        /// status header. _deviceReq is stored before SetDefaultConfiguration runs because that
        /// method reads it to choose the trigger defaults.
        /// </summary>
        internal PCapture(PDevice device, int deviceReq)
        {
            // Initialize value type fields
            _disposed = false;
            IsDisposing = false;

            // Initialize managed object fields
            _device = device;
            _deviceReq = deviceReq;
            IsMemorySelectiveReading = false;
            _sensorSupportsSelectiveMemoryReading = false;
            MemorySelectiveTrial = 0;
            _memoryCurrentTrial = 0;
            _memoryCurrentExtendedTrial = 0;

            _captureConfiguration = new CaptureConfiguration();
            SetDefaultConfiguration();

            // Allocates the fixed tables: 16 sensors, 224 header bytes per sensor and 28 trial
            // rows, the sizes every loop in this class assumes.
            _memoryStatusBuffer = new byte[16, 224];
            _sensorType = new SensorMode[16];
            _memoryTrialsScanToTransfer = new int[28];
            _memoryTrialAddrPagSecSeg = new byte[28, 3];
            // Marks every trial row as unset (16, 0, 0) with no expected scans, the same reset
            // that GetSensorsMemoryStatus performs before each status read.
            for (int cnt = 0; cnt < 28; cnt++)
            {
                _memoryTrialAddrPagSecSeg[cnt, 0] = 16;
                _memoryTrialAddrPagSecSeg[cnt, 1] = 0;
                _memoryTrialAddrPagSecSeg[cnt, 2] = 0;
                _memoryTrialsScanToTransfer[cnt] = 0;
            }
            MemoryTrialsNumber = 0;

            IsMemoryStatusAvailable = false;
            _memoryStatusBytesCounterStarted = false;
            _isMemoryHeaderRead = false;
            // Starting with the end-of-trial flag set means an end marker before the first data
            // scan is not reported as a trial end.
            _memoryEndOfTrialDetected = true;
            _memoryScanToTransfer = 0;
            _memoryTransferredScan = 0;
            _memoryCurrentTrialTransferredScan = 0;

            _enabledSensors = new bool[16];
            SensorMemoryHeaderReadingLostPackets = new int[16];
        }
        #endregion
        #endregion

        #region IPCapture Members

        #region Write Sync Data
        /// <summary>
        /// Writes a sync value through the data transfer. Unlike the other actions, a disallowed
        /// call returns silently instead of throwing.
        /// </summary>
        public void WriteSyncData(double data, bool absoluteValue)
        {
            if (!_device.IsActionAllowed(DeviceAction.WriteSyncData)) return;
            _device.DataTransfer.SyncDataWrite(data, absoluteValue);
        }
        #endregion

        #region Start ADC Acquisition
        /// <summary>
        /// Starts live capture. It stops any running transfer, leaves memory mode, refreshes the
        /// sensor enable and type tables, and starts the transfer with the stored trigger settings,
        /// the sampling rate and the sensor's full scales. A nonzero result from Start throws and
        /// leaves the device state unchanged.
        /// </summary>
        public void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            if (!_device.IsActionAllowed(DeviceAction.StartCapturing))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            _device.DataTransfer.Stop();

            // Clearing both memory flags makes DataTransferDataAvailable forward batches through
            // DataAvailable instead of parsing them as memory data.
            IsMemoryReading = false;
            IsMemoryStatusReading = false;

            _device._sensor.GetEnabledSensors(_enabledSensors);
            _device._sensor.GetSensorType(_sensorType);

            // IsMemoryReading was just set false, so the transfer starts in live mode; the
            // caller's dataAvailableEventPeriod is passed only on this path, while memory starts
            // pass 0.
            DeviceError deviceError = _device.DataTransfer.Start(_captureConfiguration.ExternalTriggerEnabled, _captureConfiguration.ExternalTriggerActiveLevel, _captureConfiguration.ExternalTriggerStopDisabled, _samplingRate, _device._sensor._accelerometerFullScale, _device._sensor._gyroscopeFullScale, IsMemoryReading, _captureConfiguration.IMU_AcqPType, dataAvailableEventPeriod);
            if (deviceError != 0)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCaptureDataTransfer, deviceError);

            // The state changes only after Start succeeds, so a failed start leaves the earlier
            // state in place for IsActionAllowed.
            _device.State = DeviceState.Capturing;
        }
        #endregion

        #region Stop ADC Acquisition
        /// <summary>
        /// Stops live capture and returns to Idle; it leaves the memory flags alone, and the next
        /// start sets them again.
        /// </summary>
        public void StopFromSensorADC()
        {
            if (!_device.IsActionAllowed(DeviceAction.StopCapturing))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            _device.DataTransfer.Stop();
            _device.State = DeviceState.Idle;
        }
        #endregion

        #region Start Memory Reading
        /// <summary>
        /// Starts downloading the sensors' memory, either all of it or a single trial. A direct
        /// call needs a prior successful SensorsMemoryStatus, because the trial index is checked
        /// against the trial count that call stored, even when isMemorySelectiveReading is false. A
        /// restart call skips the check and reuses the stored selective settings.
        /// </summary>
        public void StartFromSensorMemory(bool isFromRestartCall, bool isMemorySelectiveReading, int memorySelectiveTrial)
        {
            if (!_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            if (isFromRestartCall == false)
            {
                // With MemoryTrialsNumber 3, indices 0, 1 and 2 pass and 3 fails. With 0 trials
                // every index fails, so a non-selective read also needs at least one saved trial.
                if (memorySelectiveTrial < 0 || memorySelectiveTrial >= MemoryTrialsNumber)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, DeviceError.WrongTrialNumber);

                IsMemorySelectiveReading = isMemorySelectiveReading;
                MemorySelectiveTrial = memorySelectiveTrial;
            }

            // Any running transfer is stopped before the parser state is reset and a new transfer
            // is started.
            _device.DataTransfer.Stop();
            IsMemoryReading = true;
            // IsMemoryStatusReading false means the header is checked for corruption and events
            // are raised, unlike the silent header capture done by SensorsMemoryStatus.
            IsMemoryStatusReading = false;
            // A selective read starts counting at the chosen trial, so events report it as
            // MemorySelectiveTrial + 1; a full read starts at trial 0.
            _memoryCurrentTrial = IsMemorySelectiveReading ? MemorySelectiveTrial : 0;
            _memoryCurrentExtendedTrial = IsMemorySelectiveReading ? MemorySelectiveTrial : 0;

            _device._sensor.GetEnabledSensors(_enabledSensors);
            _device._sensor.GetSensorType(_sensorType);
            for (int i = 0; i < 16; i++) SensorMemoryHeaderReadingLostPackets[i] = 0;

            // Parser state is reset before the transfer starts, so the first batch is parsed
            // against a zeroed header buffer with processing enabled; on a restart, this is the
            // step that re-enables processing.
            SensorMemoryDataProcessInitialize();
            // Memory downloads run with the external trigger disabled, trigger level 0 and an
            // event period of 0, whatever the stored configuration holds; only IMU_AcqPType is
            // taken from it.
            DeviceError deviceError = _device.DataTransfer.Start(false, 0, false, _samplingRate, _device._sensor._accelerometerFullScale, _device._sensor._gyroscopeFullScale, IsMemoryReading, _captureConfiguration.IMU_AcqPType, 0);
            if (deviceError != 0)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, deviceError);
            // The sensor is told what to send only after the transfer is running. A selective read
            // requires the support flag set by the last status read; otherwise
            // FunctionNotAvailable is thrown.
            if (IsMemorySelectiveReading)
            {
                if (_sensorSupportsSelectiveMemoryReading == false)
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.FunctionNotAvailable);
                _device.Sensor.StartSelectiveMemoryReading(MemorySelectiveTrial);
            }
            else _device.Sensor.StartMemoryReading();
            // Zeroed after the sensor command, so the 20-callback header watchdog counts from this
            // start.
            _memoryHeaderReadingTimeoutCounter = 0;

            // Only a direct call changes the state and resets the restart budget; a restart keeps
            // ReadingSensorMemory and the attempts already used.
            if (!isFromRestartCall)
            {
                _device.State = DeviceState.ReadingSensorMemory;
                _memoryHeaderReadingAttempts = 0;
            }
        }
        #endregion

        #region Stop Memory Reading
        /// <summary>
        /// Stops the transfer without sending the sensor a stop command. A restart call keeps the
        /// state, and a direct call returns it to Idle.
        /// </summary>
        public void StopFromSensorMemory(bool isFromRestartCall)
        {
            if (!_device.IsActionAllowed(DeviceAction.StopReadingSensorMemory))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            _device.DataTransfer.Stop();

            if (!isFromRestartCall)
                _device.State = DeviceState.Idle;
        }

        /// <summary>
        /// Runs on a background thread started by SensorMemoryDataProcess when the header times out
        /// or is corrupted. It stops the sensor's memory output and the transfer, waits 200 ms,
        /// then starts again with the same selective settings; isFromRestartCall true keeps the
        /// state and the attempt count.
        /// </summary>
        private void RestartSensorMemoryDataProcess()
        {
            _device.Sensor.StopMemoryReading();
            StopFromSensorMemory(true);
            System.Threading.Thread.Sleep(200);
            StartFromSensorMemory(true, IsMemorySelectiveReading, MemorySelectiveTrial);
        }
        #endregion

        #region Get Sensors Memory Status
        /// <summary>
        /// Reads the memory status header without raising events and returns the trial counts, used
        /// memory, remaining recording time and trial durations. The read is tried up to five
        /// times; a wrong trial address format returns what was filled so far, and other errors
        /// throw. IsMemoryReading and IsMemoryStatusReading are left true on return until the next
        /// start sets them.
        /// </summary>
        public IPSensorMemoryStatus SensorsMemoryStatus()
        {
            if (_device.IsActionAllowed(DeviceAction.StartReadingSensorMemory))
            {
                // Defaults returned if parsing stops early; each attempt replaces
                // SavedTrialsDuration_sec with a 28-entry array.
                IPSensorMemoryStatus sensorsMemoryStatus = new PSensorMemoryStatus
                {
                    ResidualRecTime_sec = 0,
                    SavedTrialsNumber = 0,
                    SavedTrialsExtendedNumber = 0,
                    UsedMemorySpaceInPercent = 0,
                    SavedTrialsDuration_sec = null,
                    SensorSupportsSelectiveMemoryReading = false
                };

                _device.DataTransfer.Stop();
                IsMemoryReading = true;
                // IsMemoryStatusReading makes SensorMemoryDataProcess collect the header without
                // the corruption check, the watchdog or any SensorMemoryDataAvailable event.
                IsMemoryStatusReading = true;

                _device._sensor.GetEnabledSensors(_enabledSensors);
                _device._sensor.GetSensorType(_sensorType);

                // Fresh arrays go to both the locals and the fields, so SensorsInfoData reflects
                // this call only; the arrays are shared across the retry attempts, so a sensor
                // that passed on an earlier attempt stays marked.
                byte[,] sensorsInfoDataBytes = _sensorsInfoDataBytes = new byte[16, 8];
                bool[] sensorInfoDataAvailable = _sensorInfoDataAvailable = new bool[16];
                DeviceError deviceError;
                int trial = 0;
                // Up to five attempts, with 200 ms between them and no pause after the last. For
                // example, failures on attempts 1 and 2 and success on attempt 3 return after two
                // pauses; five failures end the loop holding the last error.
                do
                {
                    deviceError = GetSensorsMemoryStatus(sensorsMemoryStatus, sensorsInfoDataBytes, sensorInfoDataAvailable);
                    trial++;

                    if (trial < 5 && deviceError != DeviceError.Success) System.Threading.Thread.Sleep(200);

                } while (trial < 5 && deviceError != DeviceError.Success);

                if (deviceError != DeviceError.Success)
                {
                    // A wrong trial address format still returns the status, with counts, usage
                    // and time already set, durations filled for the trials before the bad entry,
                    // and SensorSupportsSelectiveMemoryReading left false.
                    if (deviceError == DeviceError.SensorMemoryWrongTrialAddressFormat)
                    {
                        return sensorsMemoryStatus;
                    }
                    else
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorMemoryStatus, deviceError);
                }

                return sensorsMemoryStatus;
            }
            else throw new DaqDeviceException(DaqDeviceExceptionType.unableToReadSensorMemoryStatus, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Targets of the last SensorsMemoryStatus call; before any call they are all zero and
        /// every sensor is unavailable.
        /// </summary>
        private byte[,] _sensorsInfoDataBytes = new byte[16, 8];
        private bool[] _sensorInfoDataAvailable = new bool[16];

        /// <summary>
        /// The sensor info bytes the last SensorsMemoryStatus read from the sensor headers, in the
        /// order X sensors report them: firmware A in bytes 0-2, firmware B in bytes 3-5, hardware
        /// in bytes 6-7. A sensor whose header gave none has InfoAvailable false and 0.0.0.
        /// </summary>
        public ISensorInfoData[] SensorsInfoData()
        {
            var sensorInfoData = new ISensorInfoData[16];
            for (int i = 0; i < 16; i++)
            {
                bool available = _sensorInfoDataAvailable[i];
                // The lambda is invoked within the same iteration, so it reads the current i; an
                // unavailable sensor gets 0 for every part whatever the array holds.
                Func<int, int> b = index => available ? _sensorsInfoDataBytes[i, index] : 0;
                sensorInfoData[i] = new SensorInfoData
                {
                    FirmwareAVersion = new Common.Definitions.Version(b(0), b(1), b(2)),
                    FirmwareBVersion = new Common.Definitions.Version(b(3), b(4), b(5)),
                    HardwareVersion = new Common.Definitions.Version(b(6), b(7), 0),
                    InfoAvailable = available
                };
            }
            return sensorInfoData;
        }

        /// <summary>
        /// Performs one status read. It resets the trial tables, runs the transfer in memory mode
        /// while SensorMemoryDataProcess collects 224 header bytes per sensor, then parses sensor
        /// 0's row for the trial count, used memory and trial addresses, and each enabled sensor's
        /// row for version bytes. With sensor 0 disabled, time, usage, version data and trial
        /// counts stay 0.
        /// </summary>
        private DeviceError GetSensorsMemoryStatus(IPSensorMemoryStatus sensorsMemoryStatus, byte[,] sensorsInfoDataBytes, bool[] sensorInfoDataAvailable)
        {
            int mod1 = 0;
            int mod2 = 0;

            // mod1 and mod2 shift header offsets by sensor 0's type. With an EMG-type sensor 0,
            // inertial sensors are read 8 bytes further on (mod2 is 8); otherwise EMG-type sensors
            // are read 8 bytes earlier (mod1 is −8).
            if (((_sensorType[0] == SensorMode.EMG_ACC_SENSOR) ||
                (_sensorType[0] == SensorMode.ANALOG_GP_SENSOR) ||
                (_sensorType[0] == SensorMode.EMG_SENSOR)) ||
                (_sensorType[0] == SensorMode.EMG_INERTIAL_SENSOR))
                mod2 = 8;
            else
                mod1 = -8;

            // A new duration array per attempt and a full reset of trial state, so the trial
            // tables and durations carry nothing from an earlier attempt.
            sensorsMemoryStatus.SavedTrialsDuration_sec = new float[28];
            for (int i = 0; i < 16; i++) SensorMemoryHeaderReadingLostPackets[i] = 0;

            MemoryTrialsNumber = 0;
            _sensorSupportsSelectiveMemoryReading = false;
            for (int i = 0; i < 28; i++)
            {
                _memoryTrialAddrPagSecSeg[i, 0] = 16;
                _memoryTrialAddrPagSecSeg[i, 1] = 0;
                _memoryTrialAddrPagSecSeg[i, 2] = 0;
                _memoryTrialsScanToTransfer[i] = 0;
                sensorsMemoryStatus.SavedTrialsDuration_sec[i] = 0;
            }

            // Same order as a memory start: parser reset, transfer start, then the sensor command.
            // A transfer error is returned as is, for the caller's retry loop.
            SensorMemoryDataProcessInitialize();
            DeviceError generalError = _device.DataTransfer.Start(false, 0, false, _samplingRate, _device._sensor._accelerometerFullScale, _device._sensor._gyroscopeFullScale, IsMemoryReading, _captureConfiguration.IMU_AcqPType, 0);
            if (generalError != DeviceError.Success)
            {
                return generalError;
            }

            _device.Sensor.StartMemoryReading();
            _memoryHeaderReadingTimeoutCounter = 0;

            int retry = 0;
            // Polls every 100 ms, for up to 20 polls or about two seconds, for
            // SensorMemoryDataProcess to set IsMemoryStatusAvailable after the 224th header byte.
            while (IsMemoryStatusAvailable == false && retry < 20)
            {
                System.Threading.Thread.Sleep(100);
                retry++;
            }
            // Sensor output and the transfer are stopped whether or not the status arrived, before
            // the buffer is parsed.
            _device.Sensor.StopMemoryReading();
            _device.DataTransfer.Stop();

            // Reaching 20 means the flag was still false at each of the 20 checks.
            if (retry >= 20)
            {
                return DeviceError.TimeoutReadingSensorMemoryStatus;
            }

            // Sensor 0's header must hold 170 at bytes 10 and 11 and 240 at bytes 2, 4, 6 and 8;
            // any mismatch fails the attempt. A disabled sensor 0 skips the check.
            bool sensor0HeaderIsCorrupted = false;
            if (_enabledSensors[0])
            {
                if (_memoryStatusBuffer[0, 10] != 170) sensor0HeaderIsCorrupted = true;
                if (_memoryStatusBuffer[0, 11] != 170) sensor0HeaderIsCorrupted = true;
                if (_memoryStatusBuffer[0, 2] != 240) sensor0HeaderIsCorrupted = true;
                if (_memoryStatusBuffer[0, 4] != 240) sensor0HeaderIsCorrupted = true;
                if (_memoryStatusBuffer[0, 6] != 240) sensor0HeaderIsCorrupted = true;
                if (_memoryStatusBuffer[0, 8] != 240) sensor0HeaderIsCorrupted = true;
            }
            if (sensor0HeaderIsCorrupted)
            {
                return DeviceError.SensorMemoryHeaderCorrupted;
            }

            // Version bytes are taken only when sensor 0 is enabled, and then for each enabled
            // sensor according to its own type.
            if (_enabledSensors[0])
            {
                for (int sensorID = 0; sensorID < 16; sensorID++)
                {
                    if (_enabledSensors[sensorID])
                    {
                        if (_sensorType[sensorID] == SensorMode.INERTIAL_SENSOR)
                        {
                            // This flag begins true and any failed check clears it; it must still
                            // be true at the end for the bytes to be copied. Bytes 12 to 14
                            // (shifted by mod2) equal to 253, 254 or 255 also clear it.
                            bool sensorHeaderIsCorrupted = true;
                            if (_memoryStatusBuffer[sensorID, 10 + mod2] != 170) sensorHeaderIsCorrupted = false;
                            if (_memoryStatusBuffer[sensorID, 11 + mod2] != 170) sensorHeaderIsCorrupted = false;
                            if (_memoryStatusBuffer[sensorID, 2 + mod2] != 240) sensorHeaderIsCorrupted = false;
                            if (_memoryStatusBuffer[sensorID, 4 + mod2] != 240) sensorHeaderIsCorrupted = false;
                            if (_memoryStatusBuffer[sensorID, 6 + mod2] != 240) sensorHeaderIsCorrupted = false;
                            if (_memoryStatusBuffer[sensorID, 8 + mod2] != 240) sensorHeaderIsCorrupted = false;
                            if ((_memoryStatusBuffer[sensorID, 12 + mod2] == 254) ||
                                (_memoryStatusBuffer[sensorID, 12 + mod2] == 255) ||
                                (_memoryStatusBuffer[sensorID, 12 + mod2] == 253)) sensorHeaderIsCorrupted = false;
                            if ((_memoryStatusBuffer[sensorID, 13 + mod2] == 254) ||
                                (_memoryStatusBuffer[sensorID, 13 + mod2] == 255) ||
                                (_memoryStatusBuffer[sensorID, 13 + mod2] == 253)) sensorHeaderIsCorrupted = false;
                            if ((_memoryStatusBuffer[sensorID, 14 + mod2] == 254) ||
                                (_memoryStatusBuffer[sensorID, 14 + mod2] == 255) ||
                                (_memoryStatusBuffer[sensorID, 14 + mod2] == 253)) sensorHeaderIsCorrupted = false;
                            if (sensorHeaderIsCorrupted)
                            {
                                // Each 16-bit word was stored low byte first. Copying byte 12 to
                                // index 1, byte 13 to index 0 and so on therefore puts each word's
                                // high byte first in the info array.
                                sensorsInfoDataBytes[sensorID, 1] = _memoryStatusBuffer[sensorID, 12 + mod2];
                                sensorsInfoDataBytes[sensorID, 0] = _memoryStatusBuffer[sensorID, 13 + mod2];
                                sensorsInfoDataBytes[sensorID, 3] = _memoryStatusBuffer[sensorID, 14 + mod2];
                                sensorsInfoDataBytes[sensorID, 2] = _memoryStatusBuffer[sensorID, 15 + mod2];
                                sensorsInfoDataBytes[sensorID, 5] = _memoryStatusBuffer[sensorID, 16 + mod2];
                                sensorsInfoDataBytes[sensorID, 4] = _memoryStatusBuffer[sensorID, 17 + mod2];
                                sensorsInfoDataBytes[sensorID, 7] = _memoryStatusBuffer[sensorID, 18 + mod2];
                                sensorsInfoDataBytes[sensorID, 6] = _memoryStatusBuffer[sensorID, 19 + mod2];
                                sensorInfoDataAvailable[sensorID] = true;
                            }
                        }

                        if (((_sensorType[sensorID] == SensorMode.EMG_ACC_SENSOR) ||
                            (_sensorType[sensorID] == SensorMode.ANALOG_GP_SENSOR) ||
                            (_sensorType[sensorID] == SensorMode.EMG_SENSOR)) ||
                            (_sensorType[sensorID] == SensorMode.EMG_INERTIAL_SENSOR))
                        {
                            // Same rule for the EMG-type sensors using mod1, with two differences.
                            // Bytes 2, 4 and 6 are not checked when sensor 0 is INERTIAL_SENSOR,
                            // where mod1 is −8 and those offsets would fall below zero. Byte 12 is
                            // neither checked nor copied.
                            bool sensorHeaderIsCorrupted = true;
                            if (_memoryStatusBuffer[sensorID, 10 + mod1] != 170) sensorHeaderIsCorrupted = false;
                            if (_memoryStatusBuffer[sensorID, 11 + mod1] != 170) sensorHeaderIsCorrupted = false;
                            if (_sensorType[0] != SensorMode.INERTIAL_SENSOR)
                            {
                                if (_memoryStatusBuffer[sensorID, 2 + mod1] != 240) sensorHeaderIsCorrupted = false;
                                if (_memoryStatusBuffer[sensorID, 4 + mod1] != 240) sensorHeaderIsCorrupted = false;
                                if (_memoryStatusBuffer[sensorID, 6 + mod1] != 240) sensorHeaderIsCorrupted = false;
                            }
                            if (_memoryStatusBuffer[sensorID, 8 + mod1] != 240) sensorHeaderIsCorrupted = false;
                            if ((_memoryStatusBuffer[sensorID, 13 + mod1] == 254) ||
                                (_memoryStatusBuffer[sensorID, 13 + mod1] == 255) ||
                                (_memoryStatusBuffer[sensorID, 13 + mod1] == 253)) sensorHeaderIsCorrupted = false;
                            if ((_memoryStatusBuffer[sensorID, 14 + mod1] == 254) ||
                                (_memoryStatusBuffer[sensorID, 14 + mod1] == 255) ||
                                (_memoryStatusBuffer[sensorID, 14 + mod1] == 253)) sensorHeaderIsCorrupted = false;
                            if (sensorHeaderIsCorrupted)
                            {
                                // Index 1, the second part of firmware A in SensorsInfoData, is
                                // fixed at 0 for these sensor types.
                                sensorsInfoDataBytes[sensorID, 1] = 0;
                                sensorsInfoDataBytes[sensorID, 0] = _memoryStatusBuffer[sensorID, 13 + mod1];
                                sensorsInfoDataBytes[sensorID, 3] = _memoryStatusBuffer[sensorID, 14 + mod1];
                                sensorsInfoDataBytes[sensorID, 2] = _memoryStatusBuffer[sensorID, 15 + mod1];
                                sensorsInfoDataBytes[sensorID, 5] = _memoryStatusBuffer[sensorID, 16 + mod1];
                                sensorsInfoDataBytes[sensorID, 4] = _memoryStatusBuffer[sensorID, 17 + mod1];
                                sensorsInfoDataBytes[sensorID, 7] = _memoryStatusBuffer[sensorID, 18 + mod1];
                                sensorsInfoDataBytes[sensorID, 6] = _memoryStatusBuffer[sensorID, 19 + mod1];
                                sensorInfoDataAvailable[sensorID] = true;
                            }
                        }
                    }
                }
            }

            double time_sec;
            double usage;
            // Sensor 0's bytes 7, 5 and 3 form a saved address weighted by 16777216, 65536 and
            // 256. For example, byte 7 = 1 and bytes 5 and 3 = 0 give 16777216. Usage is then
            // 16777216 / 134217728 × 100 = 12.5, stored as 12, and remaining time is (134217728 −
            // 16777216) / 4571.428 ≈ 25690.1, stored as 25690.
            if (_enabledSensors[0])
            {
                int sensor0MemTrialIdx = _memoryStatusBuffer[0, 7];
                int sensor0MemTrialPag = _memoryStatusBuffer[0, 5];
                int sensor0MemTrialSec = _memoryStatusBuffer[0, 3];
                double sensor0MemTrialAddr = sensor0MemTrialSec * 256 + sensor0MemTrialPag * 65536 + sensor0MemTrialIdx * 16777216;
                time_sec = (134217728.0 - sensor0MemTrialAddr) / 4571.428;
                usage = sensor0MemTrialAddr / 134217728.0 * 100;
            }
            else
            {
                time_sec = 0;
                usage = 0;
            }

            // Set sensor memory status device application fields
            sensorsMemoryStatus.SavedTrialsNumber = CheckMemoryTrialsNumber(_memoryStatusBuffer[0, 9]);
            // Both counts come from sensor 0's byte 9, clamped to 27 and 200 respectively; a byte
            // of 40 gives 27 trials and 40 extended trials.
            sensorsMemoryStatus.SavedTrialsExtendedNumber = CheckMemoryTrialsExtendedNumber(_memoryStatusBuffer[0, 9]);

            //Set available trials numbers and available trials durations
            sensorsMemoryStatus.ResidualRecTime_sec = (int)time_sec;
            sensorsMemoryStatus.UsedMemorySpaceInPercent = (int)usage;
            // Stored for StartFromSensorMemory's index check and for the trial table loop below.
            MemoryTrialsNumber = sensorsMemoryStatus.SavedTrialsNumber;

            // The trial address table is filled only when the device has the
            // SelectiveMemoryReading functionality and at least one trial exists; otherwise
            // durations stay 0 and per-trial progress has no scan counts.
            if ((MemoryTrialsNumber > 0) && (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading)))
            {
                int address = 0;
                // Trial entries start at byte 28 for the three EMG types and at byte 20 for
                // INERTIAL_SENSOR; any other type of sensor 0 leaves address at 0.
                if ((_sensorType[0] == SensorMode.EMG_ACC_SENSOR) ||
                    (_sensorType[0] == SensorMode.ANALOG_GP_SENSOR) ||
                    (_sensorType[0] == SensorMode.EMG_SENSOR))
                    address = 28;
                if (_sensorType[0] == SensorMode.INERTIAL_SENSOR) address = 20;
                
                // Reads MemoryTrialsNumber + 1 six-byte entries, one more than the number of
                // trials, because each duration needs the next start. Each entry is laid out as
                // 240, page, 240, sector, 240, segment. With 2 trials and an EMG-type sensor 0,
                // the entries sit at bytes 28, 34 and 40.
                for (int trial = 0; trial < (MemoryTrialsNumber+1); trial++)
                {
                    if (_memoryStatusBuffer[0, address] != 240) return DeviceError.SensorMemoryWrongTrialAddressFormat;
                    if (_memoryStatusBuffer[0, address + 2] != 240) return DeviceError.SensorMemoryWrongTrialAddressFormat;
                    if (_memoryStatusBuffer[0, address + 4] != 240) return DeviceError.SensorMemoryWrongTrialAddressFormat;

                    byte page = _memoryStatusBuffer[0, address + 1];
                    byte sector = _memoryStatusBuffer[0, address + 3];
                    byte segment = _memoryStatusBuffer[0, address + 5];

                    // Entry 0 is checked but not stored; row 0 of the table keeps its reset value
                    // 16, 0, 0, so trial 1's duration runs from there to entry 1.
                    if (trial > 0)
                    {
                        if ((_sensorType[0] == SensorMode.EMG_ACC_SENSOR) ||
                            (_sensorType[0] == SensorMode.ANALOG_GP_SENSOR) ||
                            (_sensorType[0] == SensorMode.EMG_SENSOR))
                        {
                            // Subtract two pages
                            // (at the end of every Trial one of the two unused pages is always
                            // occupied, probably because the previous Trial has not been saved
                            // with the right number of bytes, so we must search the exact address
                            // of the end of the trial start.
                            DecreaseAddress(ref page, ref sector, ref segment, 2);
                        }

                        _memoryTrialAddrPagSecSeg[trial, 0] = page;
                        _memoryTrialAddrPagSecSeg[trial, 1] = sector;
                        _memoryTrialAddrPagSecSeg[trial, 2] = segment;


                        // Duration of the previous trial, from its start row to this row. For
                        // example, ComputeMemoryTrialSize(16, 0, 0, 67, 1, 0) gives about 14.221
                        // s, stored as 14.2, and at a rate converting to 1000 per second about
                        // 14221 expected scans.
                        float trialDuration = ComputeMemoryTrialSize(_memoryTrialAddrPagSecSeg[trial - 1, 0], 
                                                                     _memoryTrialAddrPagSecSeg[trial - 1, 1],
                                                                     _memoryTrialAddrPagSecSeg[trial - 1, 2],
                                                                     _memoryTrialAddrPagSecSeg[trial, 0],
                                                                     _memoryTrialAddrPagSecSeg[trial, 1],
                                                                     _memoryTrialAddrPagSecSeg[trial, 2]);

                        sensorsMemoryStatus.SavedTrialsDuration_sec[trial - 1] = (float)Math.Round(trialDuration, 1);
                        _memoryTrialsScanToTransfer[trial - 1] = (int)(trialDuration * SamplingRateHelper.ConvertEnumToUShort(_samplingRate));
                    }

                    address = address + 6;
                }
                sensorsMemoryStatus.SensorSupportsSelectiveMemoryReading = true;
                _sensorSupportsSelectiveMemoryReading = true;
            }

            // With no trials, selective reading is still reported as supported when the device has
            // the functionality, though StartFromSensorMemory rejects every index while the count
            // is 0.
            if ((MemoryTrialsNumber == 0) && (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading)))
            {
                sensorsMemoryStatus.SensorSupportsSelectiveMemoryReading = true;
                _sensorSupportsSelectiveMemoryReading = true;
            }
            return DeviceError.Success;
        }

        /// <summary>
        /// Steps an address back by the given number of pages, borrowing from sector and then from
        /// segment. For example, page 1, sector 3, segment 0 moved back by 2 gives page 0, then
        /// page 255 with sector 2. At 0, 0, 0, further steps leave it unchanged.
        /// </summary>
        private static void DecreaseAddress(ref byte page, ref byte sector, ref byte segment, int pages)
        {
            for (int i=0; i< pages; i++)
            {
                if (page > 0) page--;
                else
                {
                    if (sector > 0)
                    {
                        sector--;
                        page = 255;
                    }
                    else
                    {
                        if (segment > 0)
                        {
                            segment--;
                            sector = 255;
                            page = 255;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a start and end address into seconds. The start is moved forward 51 pages, and the
        /// distance weights page by 256, sector by 65536 and segment by 16777216. A fixed 491.42851
        /// is subtracted, the result is divided by 4571.428, 0.0075 is subtracted, and negatives
        /// become 0. For start 16, 0, 0 and end 67, 1, 0, the start becomes 67, 0, 0, the distance
        /// is 65536 − 491.43 = 65044.57, and 14.2285 − 0.0075 gives 14.221.
        /// </summary>
        private static float ComputeMemoryTrialSize(int firstPage, int firstSector, int firstSegment,
                                                    int lastPage, int lastSector, int lastSegment)
        {
            // Subtract the header size
            IncrementMemoryAddress(ref firstPage, ref firstSector, ref firstSegment, 51);

            int p = 0;
            int s = 0;
            int t = 0;
            p = lastPage - firstPage;
            s = lastSector - firstSector;
            t = lastSegment - firstSegment;

            double trialAddrDiff = p * 256 + s * 65536 + t * 16777216 - 491.42850999999996;

            double moreTime = -0.0075;
            double time = trialAddrDiff / 4571.428 + moreTime;

            if (time < 0)
                time = 0;
            return (float)time;
        }

        /// <summary>
        /// Steps an address forward one page at a time, carrying page 255→0 into sector and sector
        /// 255→0 into segment. Segment stops at 7, so from page 255, sector 255, segment 7 the next
        /// step gives 0, 0, 7.
        /// </summary>
        private static void IncrementMemoryAddress(ref int pag, ref int sec, ref int seg, int inc)
        {
            for (int i = 0; i < inc; i++)
            {
                if (pag < 255) pag++;
                else
                {
                    pag = 0;
                    if (sec < 255) sec++;
                    else
                    {
                        sec = 0;
                        if (seg < 7) seg++;
                    }
                }
            }
        }
        #endregion
        #region Configure Sensor
        /// <summary>
        /// Sends the trigger and IMU settings to the device first and stores them only if the send
        /// succeeds, so a failed send leaves the stored configuration and sampling rate unchanged.
        /// Values are copied field by field, including the nested transducer settings and the 2
        /// insole and 32 analog channel flags, so later changes to the caller's object have no
        /// effect here.
        /// </summary>
        public void Configure(ICaptureConfiguration captureConfiguration, SamplingRate samplingRate)
        {
            if (!_device.IsActionAllowed(DeviceAction.ConfigureCapture))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            DeviceError deviceError = DeviceError.Success;
            if ((deviceError = SendConfiguration(captureConfiguration)) != 0)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, deviceError);

            _samplingRate = samplingRate;

            _captureConfiguration.ExternalTriggerEnabled = captureConfiguration.ExternalTriggerEnabled;
            _captureConfiguration.ExternalTriggerActiveLevel = captureConfiguration.ExternalTriggerActiveLevel;
            _captureConfiguration.ExternalTriggerStopDisabled = captureConfiguration.ExternalTriggerStopDisabled;
            _captureConfiguration.ExternalEventActiveLevel = captureConfiguration.ExternalEventActiveLevel;
            _captureConfiguration.FootSwProtocol = captureConfiguration.FootSwProtocol;
            _captureConfiguration.IMU_AcqPType = captureConfiguration.IMU_AcqPType;
            _captureConfiguration.IMU_AcqXType = captureConfiguration.IMU_AcqXType;
            _captureConfiguration.IMU_AcqBType = captureConfiguration.IMU_AcqBType;
            _captureConfiguration.EMG_AcqPType = captureConfiguration.EMG_AcqPType;
            _captureConfiguration.EMG_AcqXType = captureConfiguration.EMG_AcqXType;
            _captureConfiguration.EMG_AcqBType = captureConfiguration.EMG_AcqBType;
            _captureConfiguration.EMG_IMU_AcqXType = captureConfiguration.EMG_IMU_AcqXType;
            _captureConfiguration.Insole_BtAcqType = captureConfiguration.Insole_BtAcqType;
            _captureConfiguration.Insole_RfAcqType = captureConfiguration.Insole_RfAcqType;
            _captureConfiguration.Analog_AcqType = captureConfiguration.Analog_AcqType;

            _captureConfiguration.FootSwATransducerEnabled.T_A = captureConfiguration.FootSwATransducerEnabled.T_A;
            _captureConfiguration.FootSwATransducerEnabled.T_1 = captureConfiguration.FootSwATransducerEnabled.T_1;
            _captureConfiguration.FootSwATransducerEnabled.T_5 = captureConfiguration.FootSwATransducerEnabled.T_5;
            _captureConfiguration.FootSwATransducerEnabled.T_T = captureConfiguration.FootSwATransducerEnabled.T_T;

            _captureConfiguration.FootSwBTransducerEnabled.T_A = captureConfiguration.FootSwBTransducerEnabled.T_A;
            _captureConfiguration.FootSwBTransducerEnabled.T_1 = captureConfiguration.FootSwBTransducerEnabled.T_1;
            _captureConfiguration.FootSwBTransducerEnabled.T_5 = captureConfiguration.FootSwBTransducerEnabled.T_5;
            _captureConfiguration.FootSwBTransducerEnabled.T_T = captureConfiguration.FootSwBTransducerEnabled.T_T;

            _captureConfiguration.FootSwATransducerThreshold.T_A = captureConfiguration.FootSwATransducerThreshold.T_A;
            _captureConfiguration.FootSwATransducerThreshold.T_1 = captureConfiguration.FootSwATransducerThreshold.T_1;
            _captureConfiguration.FootSwATransducerThreshold.T_5 = captureConfiguration.FootSwATransducerThreshold.T_5;
            _captureConfiguration.FootSwATransducerThreshold.T_T = captureConfiguration.FootSwATransducerThreshold.T_T;

            _captureConfiguration.FootSwBTransducerThreshold.T_A = captureConfiguration.FootSwBTransducerThreshold.T_A;
            _captureConfiguration.FootSwBTransducerThreshold.T_1 = captureConfiguration.FootSwBTransducerThreshold.T_1;
            _captureConfiguration.FootSwBTransducerThreshold.T_5 = captureConfiguration.FootSwBTransducerThreshold.T_5;
            _captureConfiguration.FootSwBTransducerThreshold.T_T = captureConfiguration.FootSwBTransducerThreshold.T_T;

            _captureConfiguration.Insole_RfProtocol = captureConfiguration.Insole_RfProtocol;
            _captureConfiguration.Insole_AccelerometerFullScale = captureConfiguration.Insole_AccelerometerFullScale;
            _captureConfiguration.Insole_GyroscopeFullScale = captureConfiguration.Insole_GyroscopeFullScale;

            _captureConfiguration.Analog_TriggerMode = captureConfiguration.Analog_TriggerMode;
            _captureConfiguration.Analog_VoltageFullScale = captureConfiguration.Analog_VoltageFullScale;
            _captureConfiguration.Analog_ChannelDelay_ms = captureConfiguration.Analog_ChannelDelay_ms;
            for (int i = 0; i < 2; i++) _captureConfiguration.EnabledInsole[i] = captureConfiguration.EnabledInsole[i];
            for (int i = 0; i < 32; i++) _captureConfiguration.EnabledAnalogChannel[i] = captureConfiguration.EnabledAnalogChannel[i];
        }
        #endregion Configure

        /// <summary>
        /// Returns a new copy of the stored configuration, so a caller's changes to it reach the
        /// device only through Configure.
        /// </summary>
        public ICaptureConfiguration Configuration()
        {
            if (!_device.IsActionAllowed(DeviceAction.GetCaptureConfiguration))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            // The nested FootSw initializers without new set members on the objects that the new
            // configuration's properties already return; they do not replace those objects.
            ICaptureConfiguration captureConfiguration = new CaptureConfiguration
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
                FootSwATransducerEnabled = { T_A = _captureConfiguration.FootSwATransducerEnabled.T_A,
                                            T_1 = _captureConfiguration.FootSwATransducerEnabled.T_1,
                                            T_5 = _captureConfiguration.FootSwATransducerEnabled.T_5,
                                             T_T = _captureConfiguration.FootSwATransducerEnabled.T_T },
                FootSwBTransducerEnabled = { T_A = _captureConfiguration.FootSwBTransducerEnabled.T_A,
                                            T_1 = _captureConfiguration.FootSwBTransducerEnabled.T_1,
                                            T_5 = _captureConfiguration.FootSwBTransducerEnabled.T_5,
                                             T_T = _captureConfiguration.FootSwBTransducerEnabled.T_T },
                FootSwATransducerThreshold = { T_A = _captureConfiguration.FootSwATransducerThreshold.T_A,
                                            T_1 = _captureConfiguration.FootSwATransducerThreshold.T_1,
                                            T_5 = _captureConfiguration.FootSwATransducerThreshold.T_5,
                                             T_T = _captureConfiguration.FootSwATransducerThreshold.T_T },
                FootSwBTransducerThreshold = { T_A = _captureConfiguration.FootSwBTransducerThreshold.T_A,
                                            T_1 = _captureConfiguration.FootSwBTransducerThreshold.T_1,
                                            T_5 = _captureConfiguration.FootSwBTransducerThreshold.T_5,
                                             T_T = _captureConfiguration.FootSwBTransducerThreshold.T_T },
                Analog_VoltageFullScale = _captureConfiguration.Analog_VoltageFullScale,
                Analog_TriggerMode = _captureConfiguration.Analog_TriggerMode,
                Analog_ChannelDelay_ms = _captureConfiguration.Analog_ChannelDelay_ms,
                Insole_RfProtocol = _captureConfiguration.Insole_RfProtocol,
                Insole_AccelerometerFullScale = _captureConfiguration.Insole_AccelerometerFullScale,
                Insole_GyroscopeFullScale = _captureConfiguration.Insole_GyroscopeFullScale
            };
            // Arrays are copied element by element, so the returned object shares no array with
            // the stored configuration.
            for (int i = 0; i < 2; i++) captureConfiguration.EnabledInsole[i] = _captureConfiguration.EnabledInsole[i];
            for (int i = 0; i < 32; i++) captureConfiguration.EnabledAnalogChannel[i] = _captureConfiguration.EnabledAnalogChannel[i];

            return captureConfiguration;
        }
        #region Turn Internal Trigger ON/OFF
        /// <summary>
        /// Sends the internal trigger off command with no parameters; a nonzero result throws with
        /// that error.
        /// </summary>
        public void TurnInternalTrigger_OFF()
        {
            if (!_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            byte[] parametersSentOverControlMessage = null;
            DeviceError deviceError = DeviceError.Success;
            if ((deviceError = _device.SendCommand(PCommand.CMD_INT_TRIGGER_OFF, ref parametersSentOverControlMessage)) != 0)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, deviceError);
        }

        /// <summary>
        /// Same as TurnInternalTrigger_OFF but with the on command.
        /// </summary>
        public void TurnInternalTrigger_ON()
        {
            if (!_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            byte[] parametersSentOverControlMessage = null;
            DeviceError deviceError = DeviceError.Success;
            if ((deviceError = _device.SendCommand(PCommand.CMD_INT_TRIGGER_ON, ref parametersSentOverControlMessage)) != 0)
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, deviceError);
        }
        #endregion
        #endregion

        #region Events
        // Public Events
        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        /// <summary>
        /// Raised with parsed memory data, trial ends and download errors; DataAvailable carries
        /// batches only while IsMemoryReading is false.
        /// </summary>
        public event EventHandler<WP_SensorMemoryDataAvailableEventArgs> SensorMemoryDataAvailable;
        #endregion

        #region Other Members

        #region Event Raising Methods
        /// <summary>
        /// Handler for the data transfer's batches. Empty batches and any batch after disposal
        /// starts are dropped. In memory mode the batch goes to the parser and DataAvailable is not
        /// raised; otherwise it is passed to DataAvailable as received.
        /// </summary>
        internal void DataTransferDataAvailable(object sender, DataAvailableEventArgs e)
        {
            if (e.ScanNumber <= 0 || IsDisposing) return;
            if (IsMemoryReading)
            {
                SensorMemoryDataProcess(e);
            }
            else if (DataAvailable != null)
                DataAvailable(this, e);
        }
        #endregion

        /// <summary>
        /// Resets the parser to wait for a fresh header: no status, counter stopped, header unread,
        /// end-of-trial set, transfer counts and error cleared, and processing enabled. The whole
        /// header buffer is zeroed, so bytes from an earlier read cannot satisfy the marker checks.
        /// </summary>
        internal void SensorMemoryDataProcessInitialize()
        {
            IsMemoryStatusAvailable = false;
            _memoryStatusBytesCounterStarted = false;
            _isMemoryHeaderRead = false;
            _memoryEndOfTrialDetected = true;
            _memoryScanToTransfer = 0;
            _memoryTransferredScan = 0;
            _memoryCurrentTrialTransferredScan = 0;
            _memoryReadingErrorCode = DeviceError.Success;
            _memoryDataProcessingEnabled = true;

            for (int cnt0 = 0; cnt0 < 16; cnt0++)
            {
                for (int i = 0; i < 224; i++) _memoryStatusBuffer[cnt0, i] = 0;
            }
        }

        /// <summary>
        /// Parses one batch in memory mode. Scans before the header end go into
        /// _memoryStatusBuffer. After the header, each scan is either data, copied into args with
        /// EMG converted, or an end-of-trial marker on sensor 0, which raises a trial-end event.
        /// Data left in args after the last scan is raised as one more event. While
        /// IsMemoryStatusReading is set, no events are raised and the header is only collected.
        /// </summary>
        internal void SensorMemoryDataProcess(DataAvailableEventArgs e)
        {
            if (!_memoryDataProcessingEnabled) return;

            // A fresh args object sized to this batch; samples are written at outputDataCount,
            // which advances only on data scans, so the arrays may be only partly filled.
            WP_SensorMemoryDataAvailableEventArgs args = new WP_SensorMemoryDataAvailableEventArgs
            {
                EmgSamples = new float[16, e.ScanNumber],
                ImuSamples = new float[16, 4, e.ScanNumber],
                AccelerometerSamples = new float[16, 3, e.ScanNumber],
                GyroscopeSamples = new float[16, 3, e.ScanNumber],
                MagnetometerSamples = new float[16, 3, e.ScanNumber],
                FootSwSamples = new float[2, e.ScanNumber],
                FootSwRawSamples = new float[2, 4, e.ScanNumber],
                SensorStates = new short[16],
                FootSwSensorStates = new short[2],
                SensorRfLostPackets = new int[16],
                RemoteControlRfLostPackets = new int[2]
            };

            // Header watchdog for a real download. Each batch without status counts once, and the
            // 21st such batch, arriving when the counter has reached 20, schedules a restart. Each
            // start zeroes the counter, whether it is a restart or not.
            if (!IsMemoryStatusAvailable && !IsMemoryStatusReading)
            {
                if (_memoryHeaderReadingTimeoutCounter >= 20)
                {
                    if (_memoryHeaderReadingAttempts < 5)
                    {
                        _memoryHeaderReadingAttempts++;
                        // Processing is disabled before the thread starts, so later batches are
                        // ignored until the restarted StartFromSensorMemory re-enables it; the
                        // batch in hand is dropped by the return.
                        _memoryDataProcessingEnabled = false;
                        System.Threading.Thread t = new System.Threading.Thread(RestartSensorMemoryDataProcess)
                        {
                            IsBackground = true,
                            Priority = System.Threading.ThreadPriority.Normal
                        };
                        t.Start();
                        return;
                    }
                    else
                    {
                        // After five restarts, each further batch without status raises an event
                        // carrying the raw batch arrays, zero progress and
                        // TimeoutReadingSensorMemoryStatus, then still runs through the scan loop
                        // below.
                        args.EmgSamples = e.EmgSamples;
                        args.ImuSamples = e.ImuSamples;
                        args.AccelerometerSamples = e.AccelerometerSamples;
                        args.GyroscopeSamples = e.GyroscopeSamples;
                        args.MagnetometerSamples = e.MagnetometerSamples;
                        args.SensorStates = e.SensorStates;
                        args.FootSwSamples = e.FootSwSamples;
                        args.FootSwRawSamples = e.FootSwRawSamples;
                        args.FootSwSensorStates = e.FootSwSensorStates;
                        args.TrialEnd = false;
                        args.TransferredSamplesInPercent = 0;
                        args.CurrentTrialTransferredSamplesInPercent = 0;
                        args.CurrentTrial = _memoryCurrentTrial + 1;
                        args.CurrentExtendedTrial = _memoryCurrentExtendedTrial + 1;
                        args.SamplesNumber = 0;
                        args.SavedTrialsNumber = 0;
                        args.SavedTrialsExtendedNumber = 0;
                        args.DataTransferRate = e.DataTransferRate;
                        args.UsbLowPerformance = e.UsbLowPerformance;
                        args.UsbLostPackets = e.UsbLostPackets;
                        args.ErrorCode = DeviceError.TimeoutReadingSensorMemoryStatus;

                        if (!IsDisposing)
                        {
                            if (!IsDisposing && (SensorMemoryDataAvailable != null))
                                SensorMemoryDataAvailable(this, args);
                        }
                    }
                }
                else _memoryHeaderReadingTimeoutCounter++;
            }

            // Number of data scans written into args since the last trial-end event in this batch.
            int outputDataCount = 0;
            for (int count = 0; count < e.ScanNumber; count++)
            {
                // Header phase: sensor 0's value, read as a 16-bit word, is watched for the start
                // marker, then each scan's word per sensor is stored until the header ends.
                if (_isMemoryHeaderRead == false)
                {
                    ushort emg8Timestamp = (ushort)e.EmgSamples[0, count];
                    if ((_sensorType[0] == SensorMode.EMG_ACC_SENSOR) ||
                        (_sensorType[0] == SensorMode.ANALOG_GP_SENSOR) ||
                        (_sensorType[0] == SensorMode.EMG_SENSOR))
                    {
                        // For an EMG-type sensor 0 the start marker is 0xFFFF, and the counter and
                        // both transfer counts restart on it. The marker scan itself is stored as
                        // header bytes 0 and 1.
                        if ((_memoryStatusBytesCounterStarted == false) && (emg8Timestamp == 0xFFFF))
                        {
                            _memoryStatusBytesCounterStarted = true;
                            _memoryStatusBytesCounter = 0;
                            _memoryTransferredScan = 0;
                            _memoryCurrentTrialTransferredScan = 0;
                        }
                    }
                    if (_sensorType[0] == SensorMode.INERTIAL_SENSOR)
                    {
                        // For INERTIAL_SENSOR the start marker is 0x0000. EMG_INERTIAL_SENSOR, or
                        // any other type of sensor 0, matches neither check, so the counter never
                        // starts and no header or data is produced.
                        if ((_memoryStatusBytesCounterStarted == false) && (emg8Timestamp == 0x0000))
                        {
                            _memoryStatusBytesCounterStarted = true;
                            _memoryStatusBytesCounter = 0;
                            _memoryTransferredScan = 0;
                            _memoryCurrentTrialTransferredScan = 0;
                        }
                    }

                    if (_memoryStatusBytesCounterStarted)
                    {
                        // Bytes 0 to 223 are stored, with the low byte of the word at the even
                        // offset and the high byte after it; disabled sensors get zeros. For
                        // example, word 0xF0AA stores 170 then 240.
                        if (_memoryStatusBytesCounter < 224)
                        {
                            for (int cnt0 = 0; cnt0 < 16; cnt0++)
                            {
                                if (_enabledSensors[cnt0])
                                {
                                    emg8Timestamp = (ushort)e.EmgSamples[cnt0, count];
                                    _memoryStatusBuffer[cnt0, _memoryStatusBytesCounter] = (byte)(emg8Timestamp % 256);
                                    _memoryStatusBuffer[cnt0, _memoryStatusBytesCounter + 1] = (byte)(emg8Timestamp / 256);
                                }
                                else
                                {
                                    _memoryStatusBuffer[cnt0, _memoryStatusBytesCounter] = 0;
                                    _memoryStatusBuffer[cnt0, _memoryStatusBytesCounter + 1] = 0;
                                }
                            }
                        }
                        // At offset 224, one scan after the last stored pair, the status is
                        // evaluated once and IsMemoryStatusAvailable is set, which ends
                        // GetSensorsMemoryStatus's polling and the header watchdog.
                        if (_memoryStatusBytesCounter == 224)
                        {
                            // In status-reading mode this block is skipped, and the buffer is left
                            // for GetSensorsMemoryStatus to parse.
                            if (IsMemoryStatusReading == false)
                            {
                                bool sensor0HeaderIsCorrupted = false;
                                if (_enabledSensors[0])
                                {
                                    // Same sensor 0 marker checks as GetSensorsMemoryStatus. A
                                    // failure schedules a restart as the watchdog does, or after
                                    // five restarts raises SensorMemoryHeaderCorrupted and then
                                    // carries on parsing.
                                    if (_memoryStatusBuffer[0, 10] != 170) sensor0HeaderIsCorrupted = true;
                                    if (_memoryStatusBuffer[0, 11] != 170) sensor0HeaderIsCorrupted = true;
                                    if (_memoryStatusBuffer[0, 2] != 240) sensor0HeaderIsCorrupted = true;
                                    if (_memoryStatusBuffer[0, 4] != 240) sensor0HeaderIsCorrupted = true;
                                    if (_memoryStatusBuffer[0, 6] != 240) sensor0HeaderIsCorrupted = true;
                                    if (_memoryStatusBuffer[0, 8] != 240) sensor0HeaderIsCorrupted = true;
                                }
                                if (sensor0HeaderIsCorrupted)
                                {
                                    if (_memoryHeaderReadingAttempts < 5)
                                    {
                                        _memoryHeaderReadingAttempts++;
                                        _memoryDataProcessingEnabled = false;
                                        System.Threading.Thread t = new System.Threading.Thread(RestartSensorMemoryDataProcess)
                                        {
                                            IsBackground = true,
                                            Priority = System.Threading.ThreadPriority.Normal
                                        };
                                        t.Start();
                                        return;
                                    }
                                    else
                                    {
                                        args.EmgSamples = e.EmgSamples;
                                        args.ImuSamples = e.ImuSamples;
                                        args.AccelerometerSamples = e.AccelerometerSamples;
                                        args.GyroscopeSamples = e.GyroscopeSamples;
                                        args.MagnetometerSamples = e.MagnetometerSamples;
                                        args.SensorStates = e.SensorStates;
                                        args.FootSwSamples = e.FootSwSamples;
                                        args.FootSwRawSamples = e.FootSwRawSamples;
                                        args.FootSwSensorStates = e.FootSwSensorStates;
                                        args.TrialEnd = false;
                                        args.TransferredSamplesInPercent = 0;
                                        args.CurrentTrialTransferredSamplesInPercent = 0;
                                        args.CurrentTrial = _memoryCurrentTrial + 1;
                                        args.CurrentExtendedTrial = _memoryCurrentExtendedTrial + 1;
                                        args.SamplesNumber = 0;
                                        args.SavedTrialsNumber = 0;
                                        args.SavedTrialsExtendedNumber = 0;
                                        args.DataTransferRate = e.DataTransferRate;
                                        args.UsbLowPerformance = e.UsbLowPerformance;
                                        args.UsbLostPackets = e.UsbLostPackets;
                                        args.ErrorCode = DeviceError.SensorMemoryHeaderCorrupted;

                                        if (!IsDisposing)
                                        {
                                            if (!IsDisposing && (SensorMemoryDataAvailable != null))
                                                SensorMemoryDataAvailable(this, args);
                                        }
                                    }
                                }
                                // A valid header reporting zero trials raises an immediate
                                // trial-end event with 100 percent transferred and no samples; the
                                // remaining scans are still parsed.
                                if (!sensor0HeaderIsCorrupted)
                                {
                                    if (CheckMemoryTrialsNumber(_memoryStatusBuffer[0, 9]) == 0)
                                    {
                                        args.EmgSamples = e.EmgSamples;
                                        args.ImuSamples = e.ImuSamples;
                                        args.AccelerometerSamples = e.AccelerometerSamples;
                                        args.GyroscopeSamples = e.GyroscopeSamples;
                                        args.MagnetometerSamples = e.MagnetometerSamples;
                                        args.SensorStates = e.SensorStates;
                                        args.FootSwSamples = e.FootSwSamples;
                                        args.FootSwRawSamples = e.FootSwRawSamples;
                                        args.FootSwSensorStates = e.FootSwSensorStates;
                                        args.TrialEnd = true;
                                        args.TransferredSamplesInPercent = 100;
                                        args.CurrentTrialTransferredSamplesInPercent = _device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading) ? 100 : 0;
                                        args.CurrentTrial = _memoryCurrentTrial + 1;
                                        args.CurrentExtendedTrial = _memoryCurrentExtendedTrial + 1;
                                        args.SamplesNumber = 0;
                                        args.SavedTrialsNumber = 0;
                                        args.SavedTrialsExtendedNumber = 0;
                                        args.DataTransferRate = e.DataTransferRate;
                                        args.UsbLowPerformance = e.UsbLowPerformance;
                                        args.UsbLostPackets = e.UsbLostPackets;
                                        args.ErrorCode = DeviceError.Success;

                                        if (!IsDisposing)
                                        {
                                            if (!IsDisposing && (SensorMemoryDataAvailable != null))
                                                SensorMemoryDataAvailable(this, args);
                                        }
                                    }
                                    // Total expected scans come from sensor 0's saved address:
                                    // subtract 4096 and 12800 per extended trial, clamp negatives
                                    // to 0, divide by 32 and multiply by 14. For example, address
                                    // 16777216 with 2 extended trials gives 16747520 / 32 × 14 =
                                    // 7327040 scans. A disabled sensor 0 leaves 0, so no overall
                                    // percentage is shown.
                                    if (_enabledSensors[0])
                                    {
                                        int memoryTrialsExtendedNumber = CheckMemoryTrialsExtendedNumber(_memoryStatusBuffer[0, 9]);
                                        int sensor0MemTrialIdx = _memoryStatusBuffer[0, 7];
                                        int sensor0MemTrialPag = _memoryStatusBuffer[0, 5];
                                        int sensor0MemTrialSec = _memoryStatusBuffer[0, 3];
                                        double sensor0MemTrialAddr = sensor0MemTrialSec * 256 + sensor0MemTrialPag * 65536 + sensor0MemTrialIdx * 16777216;

                                        double sensor0SavedExtendedTrialsSize = sensor0MemTrialAddr - 4096d - memoryTrialsExtendedNumber * 256 * 50;
                                        
                                        if (sensor0SavedExtendedTrialsSize < 0)
                                            sensor0SavedExtendedTrialsSize = 0;

                                        _memoryScanToTransfer = (int)(sensor0SavedExtendedTrialsSize / 32 * 14);
                                    }
                                    else
                                    {
                                        _memoryScanToTransfer = 0;
                                    }
                                }
                            }
                            IsMemoryStatusAvailable = true;
                        }

                        // The header ends at offset 448, which is 225 scans counting the start
                        // marker; a selective read of a trial above 0 ends at 446, one scan
                        // earlier. Data parsing starts with the next scan.
                        if ((_sensorType[0] == SensorMode.EMG_ACC_SENSOR) ||
                            (_sensorType[0] == SensorMode.ANALOG_GP_SENSOR) ||
                            (_sensorType[0] == SensorMode.EMG_SENSOR))
                        {
                            int memoryStatusBytesCounterMax;
                            if ((IsMemorySelectiveReading) && (MemorySelectiveTrial > 0)) memoryStatusBytesCounterMax = 446;
                            else memoryStatusBytesCounterMax = 448;
                            if (_memoryStatusBytesCounter == memoryStatusBytesCounterMax) _isMemoryHeaderRead = true;
                        }
                        // INERTIAL_SENSOR ends the header at 448 whether or not the read is
                        // selective.
                        if (_sensorType[0] == SensorMode.INERTIAL_SENSOR)
                        {
                            if (_memoryStatusBytesCounter == 448) _isMemoryHeaderRead = true;
                        }

                        // The counter advances after the checks, so each offset is handled by
                        // exactly one scan.
                        _memoryStatusBytesCounter += 2;
                    }
                }
                else
                {
                    if ((_sensorType[0] == SensorMode.EMG_ACC_SENSOR) ||
                        (_sensorType[0] == SensorMode.ANALOG_GP_SENSOR) ||
                        (_sensorType[0] == SensorMode.EMG_SENSOR))
                    {
                        // Data phase for the EMG types: any sensor 0 value other than 0xFFFF is a
                        // data scan, and 0xFFFF marks a trial end.
                        if (e.EmgSamples[0, count] != 0xFFFF)
                        {
                            _memoryEndOfTrialDetected = false;
                            for (int cnt0 = 0; cnt0 < 16; cnt0++)
                            {
                                // EMG is centred by subtracting 32768 and scaled by
                                // PConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT; the other streams
                                // are copied unchanged, and the state arrays keep the last data
                                // scan's values.
                                args.EmgSamples[cnt0, outputDataCount] = (float)((e.EmgSamples[cnt0, count] - 32768) * PConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                                for (int cnt1 = 0; cnt1 < 3; cnt1++) args.AccelerometerSamples[cnt0, cnt1, outputDataCount] = e.AccelerometerSamples[cnt0, cnt1, count];
                                for (int cnt1 = 0; cnt1 < 3; cnt1++) args.GyroscopeSamples[cnt0, cnt1, outputDataCount] = e.GyroscopeSamples[cnt0, cnt1, count];
                                for (int cnt1 = 0; cnt1 < 3; cnt1++) args.MagnetometerSamples[cnt0, cnt1, outputDataCount] = e.MagnetometerSamples[cnt0, cnt1, count];
                                args.SensorStates[cnt0] = e.SensorStates[cnt0];
                                for (int cnt1 = 0; cnt1 < 4; cnt1++) args.ImuSamples[cnt0, cnt1, outputDataCount] = e.ImuSamples[cnt0, cnt1, count];
                            }
                            for (int cnt1 = 0; cnt1 < 4; cnt1++)
                            {
                                args.FootSwRawSamples[0, cnt1, outputDataCount] = e.FootSwRawSamples[0, cnt1, count];
                                args.FootSwRawSamples[1, cnt1, outputDataCount] = e.FootSwRawSamples[1, cnt1, count];
                            }
                            args.FootSwSamples[0, outputDataCount] = e.FootSwSamples[0, count];
                            args.FootSwSamples[1, outputDataCount] = e.FootSwSamples[1, count];
                            args.FootSwSensorStates[0] = e.FootSwSensorStates[0];
                            args.FootSwSensorStates[1] = e.FootSwSensorStates[1];
                            outputDataCount++;
                            _memoryTransferredScan++;
                            _memoryCurrentTrialTransferredScan++;
                        }
                        else
                        {
                            // Only the first end marker after data raises the event. SamplesNumber
                            // counts the data scans of this batch since the previous event, so a
                            // trial spanning several batches was partly delivered by earlier
                            // end-of-batch events.
                            if (_memoryEndOfTrialDetected == false)
                            {
                                args.TrialEnd = true;
                                args.SamplesNumber = outputDataCount;
                                args.SavedTrialsNumber = CheckMemoryTrialsNumber(_memoryStatusBuffer[0, 9]);
                                args.SavedTrialsExtendedNumber = CheckMemoryTrialsExtendedNumber(_memoryStatusBuffer[0, 9]);
                                int memoryTrialsExtendedNumber = CheckMemoryTrialsExtendedNumber(_memoryStatusBuffer[0, 9]);
                                if (_memoryScanToTransfer > 0)
                                {
                                    // When the header's extended count shows this is the last
                                    // trial of a full read, overall progress is reported as 100
                                    // whatever the scan counts give.
                                    if ((memoryTrialsExtendedNumber == _memoryCurrentExtendedTrial + 1) && (!IsMemorySelectiveReading))
                                    {
                                        args.TransferredSamplesInPercent = 100;
                                    }
                                    else
                                    {
                                        // Overall percent is transferred × 100 / expected,
                                        // truncated and kept within 0 to 100; 3663520 of 7327040
                                        // gives 50.
                                        long usage = _memoryTransferredScan * 100;
                                        usage /= _memoryScanToTransfer;
                                        if (usage > 100) usage = 100;
                                        if (usage < 0) usage = 0;
                                        args.TransferredSamplesInPercent = (int)usage;
                                    }
                                    // At a trial end, per-trial progress is 100 when the device
                                    // has SelectiveMemoryReading and 0 otherwise.
                                    args.CurrentTrialTransferredSamplesInPercent = _device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading) ? 100 : 0;
                                }
                                else
                                {
                                    args.TransferredSamplesInPercent = 0;
                                    args.CurrentTrialTransferredSamplesInPercent = 0;
                                }
                                args.CurrentTrial = _memoryCurrentTrial + 1;
                                args.CurrentExtendedTrial = _memoryCurrentExtendedTrial + 1;
                                args.DataTransferRate = e.DataTransferRate;
                                args.UsbLowPerformance = e.UsbLowPerformance;
                                args.UsbLostPackets = e.UsbLostPackets;
                                args.ErrorCode = _memoryReadingErrorCode;
                                // The count restarts, so the next data scans fill args from index
                                // 0.
                                outputDataCount = 0;

                                if (!IsDisposing)
                                    if ((!IsMemoryStatusReading))
                                        if (SensorMemoryDataAvailable != null) SensorMemoryDataAvailable(this, args);

                                // The two trial indices advance together until the trial index
                                // stops at 26; after that they differ, and the per-trial
                                // percentage below reports 0.
                                if (_memoryCurrentTrial < 26) _memoryCurrentTrial++;
                                if (_memoryCurrentExtendedTrial < 199) _memoryCurrentExtendedTrial++;
                                _memoryCurrentTrialTransferredScan = 0;
                                _memoryEndOfTrialDetected = true;
                            }
                        }
                    }

                    // INERTIAL_SENSOR follows the same data and trial-end rules, with 0 as the end
                    // marker instead of 0xFFFF.
                    if (_sensorType[0] == SensorMode.INERTIAL_SENSOR)
                    {
                        if (e.EmgSamples[0, count] != 0)
                        {
                            _memoryEndOfTrialDetected = false;
                            for (int cnt0 = 0; cnt0 < 16; cnt0++)
                            {
                                args.EmgSamples[cnt0, outputDataCount] = (float)((e.EmgSamples[cnt0, count] - 32768) * PConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                                for (int cnt1 = 0; cnt1 < 3; cnt1++) args.AccelerometerSamples[cnt0, cnt1, outputDataCount] = e.AccelerometerSamples[cnt0, cnt1, count];
                                for (int cnt1 = 0; cnt1 < 3; cnt1++) args.GyroscopeSamples[cnt0, cnt1, outputDataCount] = e.GyroscopeSamples[cnt0, cnt1, count];
                                for (int cnt1 = 0; cnt1 < 3; cnt1++) args.MagnetometerSamples[cnt0, cnt1, outputDataCount] = e.MagnetometerSamples[cnt0, cnt1, count];
                                args.SensorStates[cnt0] = e.SensorStates[cnt0];
                                for (int cnt1 = 0; cnt1 < 4; cnt1++) args.ImuSamples[cnt0, cnt1, outputDataCount] = e.ImuSamples[cnt0, cnt1, count];
                            }
                            for (int cnt1 = 0; cnt1 < 4; cnt1++)
                            {
                                args.FootSwRawSamples[0, cnt1, outputDataCount] = e.FootSwRawSamples[0, cnt1, count];
                                args.FootSwRawSamples[1, cnt1, outputDataCount] = e.FootSwRawSamples[1, cnt1, count];
                            }
                            args.FootSwSamples[0, outputDataCount] = e.FootSwSamples[0, count];
                            args.FootSwSamples[1, outputDataCount] = e.FootSwSamples[1, count];
                            args.FootSwSensorStates[0] = e.FootSwSensorStates[0];
                            args.FootSwSensorStates[1] = e.FootSwSensorStates[1];
                            outputDataCount++;
                            _memoryTransferredScan++;
                            _memoryCurrentTrialTransferredScan++;
                        }
                        else
                        {
                            if (_memoryEndOfTrialDetected == false)
                            {
                                args.TrialEnd = true;
                                args.SamplesNumber = outputDataCount;
                                args.SavedTrialsNumber = CheckMemoryTrialsNumber(_memoryStatusBuffer[0, 9]);
                                args.SavedTrialsExtendedNumber = CheckMemoryTrialsExtendedNumber(_memoryStatusBuffer[0, 9]);
                                int memoryTrialsExtendedNumber = CheckMemoryTrialsExtendedNumber(_memoryStatusBuffer[0, 9]);
                                if (_memoryScanToTransfer > 0)
                                {
                                    if ((memoryTrialsExtendedNumber == _memoryCurrentExtendedTrial + 1) && (!IsMemorySelectiveReading))
                                    {
                                        args.TransferredSamplesInPercent = 100;
                                    }
                                    else
                                    {
                                        long usage = _memoryTransferredScan * 100;
                                        usage /= _memoryScanToTransfer;
                                        if (usage > 100) usage = 100;
                                        if (usage < 0) usage = 0;
                                        args.TransferredSamplesInPercent = (int)usage;
                                    }
                                    args.CurrentTrialTransferredSamplesInPercent = _device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SelectiveMemoryReading) ? 100 : 0;
                                }
                                else
                                {
                                    args.TransferredSamplesInPercent = 0;
                                    args.CurrentTrialTransferredSamplesInPercent = 0;
                                }
                                args.CurrentTrial = _memoryCurrentTrial + 1;
                                args.CurrentExtendedTrial = _memoryCurrentExtendedTrial + 1;
                                args.DataTransferRate = e.DataTransferRate;
                                args.UsbLowPerformance = e.UsbLowPerformance;
                                args.UsbLostPackets = e.UsbLostPackets;
                                args.ErrorCode = _memoryReadingErrorCode;
                                outputDataCount = 0;

                                if (!IsDisposing)
                                    if ((!IsMemoryStatusReading))
                                        if (SensorMemoryDataAvailable != null) SensorMemoryDataAvailable(this, args);

                                if (_memoryCurrentTrial < 26) _memoryCurrentTrial++;
                                if (_memoryCurrentExtendedTrial < 199) _memoryCurrentExtendedTrial++;
                                _memoryCurrentTrialTransferredScan = 0;
                                _memoryEndOfTrialDetected = true;
                            }
                        }
                    }
                }
            }

            // Data scans left after the last trial end in the batch are raised as one non-final
            // event; nothing is raised after disposal starts or for a batch without data scans.
            if ((outputDataCount > 0) && (!IsDisposing))
            {
                args.TrialEnd = false;
                args.SamplesNumber = outputDataCount;
                args.SavedTrialsNumber = CheckMemoryTrialsNumber(_memoryStatusBuffer[0, 9]);
                args.SavedTrialsExtendedNumber = CheckMemoryTrialsExtendedNumber(_memoryStatusBuffer[0, 9]);
                if (_memoryScanToTransfer > 0)
                {
                    long usage = _memoryTransferredScan * 100;
                    usage /= _memoryScanToTransfer;
                    if (usage > 100) usage = 100;
                    if (usage < 0) usage = 0;
                    args.TransferredSamplesInPercent = (int)usage;
                }
                else args.TransferredSamplesInPercent = 0;
                // Per-trial progress uses the current trial's scan count from the status read;
                // 7110 of 14221 gives 49. It is 0 when the two indices have diverged or no count
                // was stored, as on a device without selective support.
                if ((_memoryCurrentExtendedTrial == _memoryCurrentTrial) && (_memoryTrialsScanToTransfer[_memoryCurrentTrial] > 0))
                {
                    long usage = _memoryCurrentTrialTransferredScan * 100;
                    usage /= _memoryTrialsScanToTransfer[_memoryCurrentTrial];
                    if (usage > 100) usage = 100;
                    if (usage < 0) usage = 0;
                    args.CurrentTrialTransferredSamplesInPercent = (int)usage;
                }
                else args.CurrentTrialTransferredSamplesInPercent = 0;
                args.CurrentTrial = _memoryCurrentTrial + 1;
                args.CurrentExtendedTrial = _memoryCurrentExtendedTrial + 1;
                args.DataTransferRate = e.DataTransferRate;
                args.UsbLowPerformance = e.UsbLowPerformance;
                args.UsbLostPackets = e.UsbLostPackets;
                args.ErrorCode = _memoryReadingErrorCode;

                // Suppressed during a status read, like every event raised by this method.
                if ((!IsMemoryStatusReading) && (SensorMemoryDataAvailable != null)) SensorMemoryDataAvailable(this, args);
            }
        }

        /// <summary>
        /// Restores the construction defaults: the external trigger chosen by _deviceReq, fixed
        /// acquisition types per sensor family, every foot switch transducer enabled with threshold
        /// 20, SamplingRate.Hz_1000, no analog trigger with volt_10 full scale, and no insole or
        /// analog channel enabled. Only the stored values change; nothing is sent to the device.
        /// </summary>
        internal void SetDefaultConfiguration()
        {
            // _deviceReq 0 disables the external trigger, 1 and 2 enable it with active level 1,
            // and other values leave these three fields as they were.
            if (_deviceReq == 0)
            {
                _captureConfiguration.ExternalTriggerEnabled = false;
                _captureConfiguration.ExternalTriggerActiveLevel = 0;
                _captureConfiguration.ExternalTriggerStopDisabled = false;
            }
            if ((_deviceReq == 1) || (_deviceReq == 2))
            {
                _captureConfiguration.ExternalTriggerEnabled = true;
                _captureConfiguration.ExternalTriggerActiveLevel = 1;
                _captureConfiguration.ExternalTriggerStopDisabled = false;
            }
            _captureConfiguration.ExternalEventActiveLevel = 1;
            _captureConfiguration.FootSwProtocol = FootSwProtocol.FullFoot;
            _captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;
            _captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
            _captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz;
            _captureConfiguration.IMU_AcqPType = ImuAcqPType.RawAccGyroMagData_284Hz;
            _captureConfiguration.EMG_AcqPType = EmgAcqPType.Emg_2kHz_Acc_142Hz;
            _captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroMagData_400Hz;
            _captureConfiguration.EMG_AcqBType = EmgAcqBType.Emg_1kHz;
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
            _captureConfiguration.FootSwBTransducerThreshold.T_T =20;

            _samplingRate = SamplingRate.Hz_1000;
            _captureConfiguration.Insole_RfProtocol = InsoleRfProtocol.PROPRIETARY_PROTOCOL;
            _captureConfiguration.Insole_AccelerometerFullScale = AccelerometerFullScale.g_2;
            _captureConfiguration.Insole_GyroscopeFullScale = GyroscopeFullScale.dps_500;

            _captureConfiguration.Analog_TriggerMode = AnalogTriggerMode.NoTrigger;
            _captureConfiguration.Analog_VoltageFullScale = VoltageFullScale.volt_10;
            _captureConfiguration.Analog_ChannelDelay_ms = 0;
            for (int i = 0; i < 2; i++) _captureConfiguration.EnabledInsole[i] = false;
            for (int i = 0; i < 32; i++) _captureConfiguration.EnabledAnalogChannel[i] = false;
        }

        /// <summary>
        /// Resends the stored configuration through SendConfiguration and returns its error instead
        /// of throwing.
        /// </summary>
        internal DeviceError SendCurrentConfiguration()
        {
            DeviceError deviceError = SendConfiguration(_captureConfiguration);
            return deviceError;
        }

        /// <summary>
        /// Passes on the parts of a configuration handled here. The IMU acquisition type goes to
        /// the sensor object, and the external trigger flag selects between the trigger-in and
        /// trigger-out enable commands. A nonzero command result is returned; no other fields are
        /// sent.
        /// </summary>
        internal DeviceError SendConfiguration(ICaptureConfiguration captureConfiguration)
        {
            // Set IMU AcqType
            _device._sensor.SetIMU_AcqType(captureConfiguration.IMU_AcqPType);

            // Set external trigger
            DeviceError deviceError;
            byte[] parametersSentOverControlMessage = null;
            if (captureConfiguration.ExternalTriggerEnabled)
            {
                if ((deviceError = _device.SendCommand(PCommand.CMD_EXT_TRIGGER_IN_EN, ref parametersSentOverControlMessage)) != 0) return deviceError;
            }
            else
            {
                if ((deviceError = _device.SendCommand(PCommand.CMD_EXT_TRIGGER_OUT_EN, ref parametersSentOverControlMessage)) != 0) return deviceError;
            }
            return DeviceError.Success;
        }
        #endregion


        #region IDisposable Members
        // Properties with lock
        private bool IsDisposing
        {
            // Read by the data callback before raising events; set by Dispose and not cleared
            // afterwards.
            get
            {
                bool value;
                lock (_isDisposingLocker)
                {
                    value = _isDisposing;
                }
                return value;
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.

        /// <summary>
        /// Destructor - only safeguard.  The client should call dispose.
        /// </summary>
        ~PCapture()
        {
            // The finalizer takes the same path as Dispose; both only set the flags.
            Dispose(false);
        }
        /// <summary>
        /// Releases resources held by this class.  Calls corresponding method in
        /// base classes in the process.  Can safely be called multiple times.
        /// </summary>
        public void Dispose()
        {
            // After the flags are set, finalization is suppressed; a later Dispose(false) would
            // find _disposed set and do nothing.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources held by this class.  Calls corresponding base class method.
        /// </summary>
        /// <param name="disposing">Flag to determine whether this method was called by the
        /// class itself or by the destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The first call sets IsDisposing and _disposed, and later calls do nothing; disposing
            // is not read, so both callers behave the same.
            if (!_disposed)
            {
                IsDisposing = true;
                _disposed = true;
            }
        }
        #endregion

        #region Additional Globals
        #region IsMemoryReading Properties
        /// <summary>
        /// True while batches are parsed as memory data; set by both memory starts and by the
        /// status read, cleared by the live start.
        /// </summary>
        private bool IsMemoryReading
        {
            get { bool value;
                lock (_isMemoryReadingLocker)
                {
                    value = _isMemoryReading;
                }
                return value;
            }
            set { lock (_isMemoryReadingLocker)
                {
                    _isMemoryReading = value;
                }
            }
        }
        #endregion

        #region IsMemoryStatusReading Properties
        /// <summary>
        /// True while a status read collects the header; set by SensorsMemoryStatus and cleared by
        /// each start. It turns off the corruption check, the watchdog and every
        /// SensorMemoryDataAvailable event.
        /// </summary>
        private bool IsMemoryStatusReading
        {
            get
            {
                bool value;
                lock (_isMemoryStatusReadingLocker)
                {
                    value = _isMemoryStatusReading;
                }
                return value;
            }
            set
            {
                lock (_isMemoryStatusReadingLocker)
                {
                    _isMemoryStatusReading = value;
                }
            }
        }
        #endregion

        #region IsMemoryStatusAvailable Properties
        /// <summary>
        /// Set by the parser when the header reaches offset 224 and cleared by
        /// SensorMemoryDataProcessInitialize; GetSensorsMemoryStatus polls it from the caller's
        /// thread.
        /// </summary>
        private bool IsMemoryStatusAvailable
        {
            get
            {
                bool value;
                lock (_isMemoryStatusAvailableLocker)
                {
                    value = _isMemoryStatusAvailable;
                }
                return value;
            }
            set
            {
                lock (_isMemoryStatusAvailableLocker)
                {
                    _isMemoryStatusAvailable = value;
                }
            }
        }
        #endregion

        #region SensorMemoryHeaderReadingLostPackets Properties
        /// <summary>
        /// Zeroed by each memory start and each status read; no code in this class adds to the
        /// counts.
        /// </summary>
        private int[] SensorMemoryHeaderReadingLostPackets
        {
            get
            {
                int[] value;
                lock (_sensorMemoryHeaderReadingLostPacketsLocker)
                {
                    value = _memoryHeaderReadingLostPackets;
                }
                return value;
            }
            set
            {
                lock (_sensorMemoryHeaderReadingLostPacketsLocker)
                {
                    _memoryHeaderReadingLostPackets = value;
                }
            }
        }
        #endregion

        #region Memory Trials Selective Reading Properties
        /// <summary>
        /// The selective settings are written only by a direct StartFromSensorMemory call, and
        /// restarts reuse them.
        /// </summary>
        private bool IsMemorySelectiveReading
        {
            get
            {
                bool value;
                lock (_isMemorySelectiveReadingLocker)
                {
                    value = _isMemorySelectiveReading;
                }
                return value;
            }
            set
            {
                lock (_isMemorySelectiveReadingLocker)
                {
                    _isMemorySelectiveReading = value;
                }
            }
        }

        private int MemorySelectiveTrial
        {
            get
            {
                int value;
                lock (_memorySelectiveTrialLocker)
                {
                    value = _memorySelectiveTrial;
                }
                return value;
            }
            set
            {
                lock (_memorySelectiveTrialLocker)
                {
                    _memorySelectiveTrial = value;
                }
            }
        }
        #endregion

        #region Memory Trials Felds Properties
        private int MemoryTrialsNumber
        {
            get
            {
                int value;
                lock (_memoryTrialsNumberLocker)
                {
                    value = _memoryTrialsNumber;
                }
                return value;
            }
            set
            {
                lock (_memoryTrialsNumberLocker)
                {
                    _memoryTrialsNumber = value;
                }
            }
        }

        /// <summary>
        /// Clamps a trial count to 0-27, so the count plus the extra end entry fits the 28-row
        /// trial tables. It is called with a header byte, which as an int is never negative, so
        /// only the upper limit can act.
        /// </summary>
        private int CheckMemoryTrialsNumber(int trialsNumber)
        {
            if (trialsNumber < 0) trialsNumber = 0;
            if (trialsNumber > 27) trialsNumber = 27;
            return trialsNumber;
        }

        /// <summary>
        /// Clamps an extended trial count to 0-200; this count is not used as a table index, only
        /// in the progress rules and the reported totals.
        /// </summary>
        private int CheckMemoryTrialsExtendedNumber(int trialsNumber)
        {
            if (trialsNumber < 0) trialsNumber = 0;
            if (trialsNumber > 200) trialsNumber = 200;
            return trialsNumber;
        }
        #endregion
        #endregion
    }
}
