/*
 * Coordinates up to nine acquisition devices (two X, two P, two H, and one each of B, A and I).
 * Each public member checks per-device enabled flags and forwards configuration, capture, trigger
 * and sensor calls to the enabled devices in a fixed order. Every public member takes _codeLocker,
 * so none of these operations interleave on one instance. ConfigureCapture adjusts the caller's
 * configuration and gives Xdevice2, Pdevice2 and Hdevice2 derived copies whose external trigger is
 * always enabled. StartCapturing resets the synchronization-buffer bookkeeping, starts each
 * enabled device, and stops them all again if the state check after starting fails.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;
using CyUSB;
using SyvaVik.Sys;
using SyvaVik.Sys.X.Interfaces;
using SyvaVik.Sys.X.Definitions;
using SyvaVik.Sys.P.Interfaces;
using SyvaVik.Sys.P.Definitions;
using SyvaVik.Sys.B.Interfaces;
using SyvaVik.Sys.B.Definitions;
using SyvaVik.Sys.I.Interfaces;
using SyvaVik.Sys.I.Definitions;
using SyvaVik.Sys.H.Interfaces;
using SyvaVik.Sys.H.Definitions;
using SyvaVik.Sys.A.Interfaces;
using SyvaVik.Sys.A.Definitions;
using Microsoft.Win32.SafeHandles;

namespace SyvaVik
{
    /// <summary>
    /// A class representing the main class responsible for operating the data acquisition system.
    /// </summary>
    public partial class DaqSystem : Interfaces.IDaqSystem, IDisposable
    {
        #region Private members

        private bool _disposed = false;
        private bool _isDisposing = false;

        private CyUSB.USBDeviceList _usbDevices;
        private int _managedUsbDevicesPreviousNumber;
        /// <summary>
        /// Per-device enabled flags. Every public member here checks them before touching a device,
        /// so a false flag hides that device from configuration, capture, trigger and sensor calls,
        /// and StartCapturing returns at once when all nine are false.
        /// </summary>
        private bool _pdevice1Enabled;
        private bool _pdevice2Enabled;
        private bool _xdevice1Enabled;
        private bool _xdevice2Enabled;
        private bool _bdeviceEnabled;
        private bool _hdevice1Enabled;
        private bool _hdevice2Enabled;
        private bool _adeviceEnabled;
        private bool _ideviceEnabled;
        private SyvaVik.Common.Definitions.DeviceState _daqDeviceState = DeviceState.NotConnected;
        private SyvaVik.Common.Definitions.DeviceState _prevDeviceState = DeviceState.NotConnected;

        /// <summary>
        /// Cached sensor counts. ConfigureSensor and SensorConfiguration do not read these fields;
        /// they query each device's InstalledSensors property at call time.
        /// </summary>
        private int _xpdevice1MaxSensorsNum;
        private int _xpdevice1InstalledSensors;
        private int _xpdevice1InstalledFootSwSensors;
        private int _xpdevice2MaxSensorsNum;
        private int _xpdevice2InstalledSensors;
        private int _hdevice1InstalledSensors;
        private int _hdevice2InstalledSensors;

        private DataSyncBuffer _dataSyncBufferXP1;
        private DataSyncBuffer _dataSyncBufferXP2;
        private DataSyncBuffer _dataSyncBufferA;
        private DataSyncBuffer _dataSyncBufferH;
        private DataSyncBuffer _dataSyncBufferI;
        private DataSyncBuffer _dataSyncBufferIImu;

        private int _dataSyncBufferXP1WriteIndex;
        private int _dataSyncBufferXP2WriteIndex;
        private int _dataSyncBufferAWriteIndex;
        private int _dataSyncBufferIWriteIndex;
        private int _dataSyncBufferIImuWriteIndex;
        /// <summary>
        /// The H counters are arrays. StartCapturing resets entries 0 to 3, so each of these H
        /// arrays must already hold at least four elements when capture starts, or that loop throws
        /// IndexOutOfRangeException.
        /// </summary>
        private int[] _dataSyncBufferHWriteIndex;

        private int _dataSyncBufferXP1ReadIndex;
        private int _dataSyncBufferXP2ReadIndex;
        private int _dataSyncBufferAReadIndex;
        private int _dataSyncBufferIReadIndex;
        private int _dataSyncBufferIImuReadIndex;
        private int[] _dataSyncBufferHReadIndex;

        private int _dataSyncBufferXP1WritePrevIndex;
        private int _dataSyncBufferXP2WritePrevIndex;
        private int _dataSyncBufferAWritePrevIndex;
        private int _dataSyncBufferIWritePrevIndex;
        private int _dataSyncBufferIImuWritePrevIndex;
        private int[] _dataSyncBufferHWritePrevIndex;

        private int _dataSyncBufferXP1AvailableScan;
        private int _dataSyncBufferXP2AvailableScan;
        private int _dataSyncBufferAAvailableScan;
        private int _dataSyncBufferIAvailableScan;
        private int _dataSyncBufferIImuAvailableScan;
        private int[] _dataSyncBufferHAvailableScan;

        /// <summary>
        /// Start and stop trigger flags per stream, all cleared by StartCapturing. XP2 has
        /// start-trigger state only and no stop-trigger counterpart.
        /// </summary>
        private bool _startTriggerXP1Detected;
        private bool _startTriggerXP2Detected;
        private bool _startTriggerIDetected;
        private bool _startTriggerIImuDetected;
        private bool[] _startTriggerHDetected;
        private bool _startTriggerADetected;

        private bool _stopTriggerXP1Detected;
        private bool _stopTriggerIDetected;
        private bool _stopTriggerIImuDetected;
        private bool[] _stopTriggerHDetected;
        private bool _stopTriggerADetected;

        /// <summary>
        /// Sync-buffer scan positions recorded for the start and stop triggers, all zeroed by
        /// StartCapturing.
        /// </summary>
        private int _startTriggerXP1SyncBufferScan;
        private int _startTriggerXP2SyncBufferScan;
        private int _startTriggerISyncBufferScan;
        private int _startTriggerIImuSyncBufferScan;
        private int _startTriggerASyncBufferScan;
        private int[] _startTriggerHSyncBufferScan;

        private int _stopTriggerXP1SyncBufferScan;
        private int _stopTriggerISyncBufferScan;
        private int _stopTriggerIImuSyncBufferScan;
        private int[] _stopTriggerHSyncBufferScan;
        private int _stopTriggerASyncBufferScan;

        /// <summary>
        /// StartCapturing sets this to BeforeStartTrigger on every run.
        /// </summary>
        private DaqHStatus _daqHStatus;
        /// <summary>
        /// Transfer-buffer trigger flags, kept apart from the sync-buffer flags above and likewise
        /// cleared by StartCapturing.
        /// </summary>
        private bool  _startTriggerXP1TransferBufferDetected;
        private bool _startTriggerXP2TransferBufferDetected;
        private bool _startTriggerITransferBufferDetected;
        private bool _startTriggerIImuTransferBufferDetected;
        private bool[] _startTriggerHTransferBufferDetected;
        private bool _startTriggerATransferBufferDetected;
        private bool _stopTriggerITransferBufferDetected;
        private bool _stopTriggerIImuTransferBufferDetected;
        private bool[] _stopTriggerHTransferBufferDetected;
        private bool _stopTriggerATransferBufferDetected;

        private int _imuOffsetAndMpSaveProcessLen_ms = 500;
        private int _imuOffsetAndMpSaveProcessCurrLen_ms;

        /// <summary>
        /// Starts as BT_PROTOCOL. Each ConfigureCapture call overwrites it with the caller's
        /// Insole_RfProtocol.
        /// </summary>
        private InsoleRfProtocol _insoleRFProtocol = InsoleRfProtocol.BT_PROTOCOL;
        /// <summary>
        /// Exactly two insole flags. ConfigureCapture copies entries 0 and 1 from the caller's
        /// EnabledInsole into this array.
        /// </summary>
        private bool[] _enabledInsole = new bool[2];
        /// <summary>
        /// Restarted at zero by StartCapturing. Its reference value is chosen there from the
        /// data-available event period.
        /// </summary>
        private int _insoleSynchronizeCounter;
        private int _insoleSynchronizeCounterRef;
        /// <summary>
        /// Four HD-sEMG flags. Every ConfigureCapture call sets all of them to false, and no member
        /// here sets them to true.
        /// </summary>
        private bool[] _enabledHDsEmg = new bool[4];
        private int _hdsEmgSynchronizeCounter;
        private int _hdsEmgSynchronizeCounterRef;
        /// <summary>
        /// The period given to StartCapturing. It is stored so that every device start and both
        /// counter references use the same value.
        /// </summary>
        private DataAvailableEventPeriod _dataAvailableEventPeriod;

        /// <summary>
        /// The public members reach these devices through the Xdevice1, Pdevice1 and similarly
        /// named properties, not through the fields directly.
        /// </summary>
        private IXDevice _xdevice1;
        private IXDevice _xdevice2;
        private IPDevice _pdevice1;
        private IPDevice _pdevice2;
        private IBDevice _bdevice;
        private IADevice _adevice;
        private IHDevice _hdevice1;
        private IHDevice _hdevice2;
        private IIDevice _idevice;

        #endregion

        #region Public members

        /// <summary>
        /// A method that checks whether the analog outputs module is properly configured and sets the correct configuration if needed.
        /// </summary>
        /// <param name="analogOutputsConfigurations">A list of requested analog signal configurations.</param>
        public void CheckAndConfigureAnalogOutputs(List<IAnalogOutputsConfiguration> analogOutputsConfigurations)
        {
            // Index 0 of the list goes to Xdevice1 and index 1 to Xdevice2. A null list, or one
            // that is too short, skips the matching device; for example, a one-entry list
            // configures Xdevice1 only.
            lock (_codeLocker)
            {
                if (_xdevice1Enabled && (analogOutputsConfigurations != null) && (analogOutputsConfigurations.Count > 0))
                {
                    Xdevice1.AnalogOutputs.CheckAndConfigure(analogOutputsConfigurations[0]);
                }
                else
                {
                    // A skipped device still costs a 100 ms sleep while the lock is held. With
                    // neither X device configured, the call blocks for about 200 ms in total.
                    Thread.Sleep(100);
                }
                // Xdevice2 is always read from index 1, so configuring it needs a two-entry list
                // even when Xdevice1 is disabled and entry 0 goes unused.
                if (_xdevice2Enabled && (analogOutputsConfigurations != null) && (analogOutputsConfigurations.Count > 1))
                {
                    Xdevice2.AnalogOutputs.CheckAndConfigure(analogOutputsConfigurations[1]);
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// A method that sets the default analog output module configuration.
        /// </summary>
        public void SetDefaultAnalogOutputsConfiguration()
        {
            // Only the X devices take part in analog outputs. Each enabled X device is reset to
            // its defaults independently of the other.
            lock (_codeLocker)
            {
                if (_xdevice1Enabled)
                {
                    Xdevice1.AnalogOutputs.SetDefaultConfiguration();
                }
                if (_xdevice2Enabled)
                {
                    Xdevice2.AnalogOutputs.SetDefaultConfiguration();
                }
            }
        }

        /// <summary>
        /// A read-only property providing access to the analog output module configuration.
        /// </summary>
        public List<IAnalogOutputsConfiguration> AnalogOutputsConfigurations
        {
            get
            {
                lock (_codeLocker)
                {
                    // A new list is built on every read. Each entry is a freshly created
                    // AnalogOutputsConfiguration filled by CopyFromSource, so the caller receives
                    // new objects, not the ones the devices returned.
                    List<IAnalogOutputsConfiguration> aconfigurations = new List<IAnalogOutputsConfiguration>();

                    if (_xdevice1Enabled)
                    {
                        IAnalogOutputsConfiguration aconfig =
                            Xdevice1.AnalogOutputs.Configuration();
                        AnalogOutputsConfiguration aconfigCloned =
                            new AnalogOutputsConfiguration();
                        aconfigCloned.CopyFromSource(aconfig);
                        aconfigurations.Add(aconfigCloned);
                    }
                    // An entry is appended only for an enabled device. With Xdevice1 disabled,
                    // Xdevice2's configuration sits at index 0, whereas
                    // CheckAndConfigureAnalogOutputs reads Xdevice2's from index 1.
                    if (_xdevice2Enabled)
                    {
                        IAnalogOutputsConfiguration aconfig =
                            Xdevice2.AnalogOutputs.Configuration();
                        AnalogOutputsConfiguration aconfigCloned =
                            new AnalogOutputsConfiguration();
                        aconfigCloned.CopyFromSource(aconfig);
                        aconfigurations.Add(aconfigCloned);
                    }
                    return aconfigurations;
                }
            }
        }

        /// <summary>
        /// A method that configures the capture module.
        /// </summary>
        /// <param name="captureConfiguration">An interface to the capture module configuration.</param>
        public void ConfigureCapture(ICaptureConfiguration captureConfiguration)
        {
            // The caller's configuration is checked, cached and possibly rewritten before any
            // device sees it. Every device below is therefore configured from the adjusted object.
            lock (_codeLocker)
            {
                // The acquisition types are first checked against the connected systems, which
                // adjusts them in the caller's object or rejects them.
                if (captureConfiguration is CaptureConfiguration checkedConfiguration)
                {
                    // Only a concrete CaptureConfiguration goes through this check; other
                    // ICaptureConfiguration implementations skip it. Each X or P pair is reported
                    // as a single presence flag.
                    CheckCaptureAcqTypes(_xdevice1Enabled || _xdevice2Enabled, _pdevice1Enabled || _pdevice2Enabled, _bdeviceEnabled, ref checkedConfiguration);
                }
                // The protocol and the two insole flags are cached from the caller. The loop reads
                // exactly two entries, so EnabledInsole must have at least two.
                _insoleRFProtocol = captureConfiguration.Insole_RfProtocol;
                for (int i = 0; i < 2; i++ )
                {
                    _enabledInsole[i] = captureConfiguration.EnabledInsole[i];
                }
                // All four HD-sEMG flags are cleared on each call, whatever the caller requested.
                for (int i = 0; i < 4; i++)
                {
                    _enabledHDsEmg[i] = false;
                }

                // When any P device is enabled, EMG acquisition is forced to 2 kHz. This writes
                // into the caller's object, so the X devices configured afterwards get the same
                // rate, and the caller sees the change after the call returns.
                if (_pdevice1Enabled || _pdevice2Enabled)
                {
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
                    if(captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Emg_4kHz)
                    {
                        // Only a 4 kHz EMG/IMU setting is lowered. For example, Emg_4kHz becomes
                        // Emg_2kHz, and any other value is left as the caller set it.
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz;
                    }
                }
                // Xdevice1 and Pdevice1 take the caller's configuration unchanged. The P devices
                // are also given a fixed 1000 Hz sampling rate.
                if (_xdevice1Enabled)
                {
                    Xdevice1.Capture.Configure(captureConfiguration);
                }
                if (_pdevice1Enabled)
                {
                    Pdevice1.Capture.Configure(captureConfiguration,SamplingRate.Hz_1000);
                }
                if (_xdevice2Enabled)
                {
                    // Xdevice2 gets its own copy, so the caller's object keeps its trigger
                    // settings. The copy always enables the external trigger and takes the
                    // caller's active level only if the caller enabled its trigger; otherwise the
                    // level is 1. Example: a caller with ExternalTriggerEnabled false and level 0
                    // yields a copy with true and level 1.
                    CaptureConfiguration captureConfigurationDevice2 = new CaptureConfiguration();
                    captureConfigurationDevice2.Copy(captureConfiguration);
                    captureConfigurationDevice2.ExternalTriggerEnabled = true;
                    captureConfigurationDevice2.ExternalTriggerActiveLevel = (captureConfiguration.ExternalTriggerEnabled) ? (captureConfiguration.ExternalTriggerActiveLevel) : (1);
                    // Both insoles are disabled on Xdevice2's copy, so insoles are configured only
                    // through Xdevice1's configuration.
                    for(int j = 0; j < 2; j++)
                    {
                        captureConfigurationDevice2.EnabledInsole[j] = false;
                    }
                    Xdevice2.Capture.Configure(captureConfigurationDevice2);
                }
                if (_pdevice2Enabled)
                {
                    // Pdevice2 follows the same trigger rule as Xdevice2 but keeps the caller's
                    // insole flags.
                    CaptureConfiguration captureConfigurationDevice2 = new CaptureConfiguration();
                    captureConfigurationDevice2.Copy(captureConfiguration);
                    captureConfigurationDevice2.ExternalTriggerEnabled = true;
                    captureConfigurationDevice2.ExternalTriggerActiveLevel = (captureConfiguration.ExternalTriggerEnabled) ? (captureConfiguration.ExternalTriggerActiveLevel) : (1);
                    Pdevice2.Capture.Configure(captureConfigurationDevice2, SamplingRate.Hz_1000);
                }
                if (_bdeviceEnabled)
                {
                    // The B device receives the caller's configuration with a fixed 500 Hz
                    // sampling rate, half the rate given to the P devices.
                    Bdevice.Capture.Configure(captureConfiguration, SamplingRate.Hz_500);
                }

                if (_ideviceEnabled)
                {
                    Idevice.Capture.Configure(captureConfiguration);
                }

                if (_adeviceEnabled)
                {
                    Adevice.Capture.Configure(captureConfiguration);
                }

                if (_hdevice1Enabled)
                {
                    // Hdevice1 is switched to the external-trigger copy only when an X or P device
                    // is also enabled. Otherwise it keeps the caller's own trigger settings.
                    if (_xdevice1Enabled || _xdevice2Enabled || _pdevice1Enabled || _pdevice2Enabled)
                    {
                        CaptureConfiguration captureConfigurationHDevice1 = new CaptureConfiguration();
                        captureConfigurationHDevice1.Copy(captureConfiguration);
                        captureConfigurationHDevice1.ExternalTriggerEnabled = true;
                        captureConfigurationHDevice1.ExternalTriggerActiveLevel = (captureConfiguration.ExternalTriggerEnabled) ? (captureConfiguration.ExternalTriggerActiveLevel) : (1);
                        Hdevice1.Capture.Configure(captureConfigurationHDevice1);
                    }
                    else
                    {
                        Hdevice1.Capture.Configure(captureConfiguration);
                    }
                }
                if (_hdevice2Enabled)
                {
                    // Hdevice2 always gets the external-trigger copy, whatever else is enabled.
                    CaptureConfiguration captureConfigurationHDevice2 = new CaptureConfiguration();
                    captureConfigurationHDevice2.Copy(captureConfiguration);
                    captureConfigurationHDevice2.ExternalTriggerEnabled = true;
                    captureConfigurationHDevice2.ExternalTriggerActiveLevel = (captureConfiguration.ExternalTriggerEnabled) ? (captureConfiguration.ExternalTriggerActiveLevel) : (1);
                    Hdevice2.Capture.Configure(captureConfigurationHDevice2);
                }
            }
        }

        /// <summary>
        /// A method that returns an interface to read respective parameter from the capture module configuration.
        /// </summary>
        public ICaptureConfiguration CaptureConfiguration()
        {
            // Returns the configuration of the first enabled device in this order: Xdevice1,
            // Pdevice1, Bdevice, Idevice, Hdevice1, Adevice. The second X, P and H devices are
            // never consulted.
            lock (_codeLocker)
            {
                if (_xdevice1Enabled)
                {
                    return Xdevice1.Capture.Configuration();
                }
                else if (_pdevice1Enabled)
                {
                    return Pdevice1.Capture.Configuration();
                }
                else if (_bdeviceEnabled)
                {
                    return Bdevice.Capture.Configuration();
                }
                else if (_ideviceEnabled)
                {
                    return Idevice.Capture.Configuration();
                }
                else if (_hdevice1Enabled)
                {
                    return Hdevice1.Capture.Configuration();
                }
                else if (_adeviceEnabled)
                {
                    return Adevice.Capture.Configuration();
                }
                else
                {
                    // Reached when none of the six devices above is enabled. This includes setups
                    // where only Xdevice2, Pdevice2 or Hdevice2 are enabled.
                    return null;
                }
            }
        }

        /// <summary>
        /// A read-only property providing access to the capture module base sample rate.
        /// </summary>
        public SamplingRate CaptureSampleRate
        {
           get
           {
               lock (_codeLocker)
               {
                  // Uses the same GetSamplingRate call that StartCapturing uses to choose the rate
                  // passed to the X devices.
                  return GetSamplingRate();
               }
            }
        }

        /// <summary>
        /// A method that starts the capturing process.
        /// </summary>
        public void StartCapturing(DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            lock (_codeLocker)
            {
                // With no device enabled, the method returns before resetting anything. The buffer
                // counters and trigger flags then keep their values from the previous run.
                if (!_xdevice1Enabled && !_pdevice1Enabled && 
                    !_xdevice2Enabled && !_pdevice2Enabled &&
                    !_bdeviceEnabled && !_ideviceEnabled && 
                    !_adeviceEnabled && !_hdevice1Enabled && 
                    !_hdevice2Enabled)
                {
                    return;
                }

                // Every stream's bookkeeping restarts from zero: write, read and previous-write
                // indexes, available-scan counts, trigger flags and trigger scan positions. This
                // happens before any device is started.
                _dataSyncBufferXP1WriteIndex = 0;
                _dataSyncBufferXP1ReadIndex = 0;
                _dataSyncBufferXP1WritePrevIndex = 0;
                _dataSyncBufferXP1AvailableScan = 0;
                _startTriggerXP1Detected = false;
                _stopTriggerXP1Detected = false;
                _startTriggerIDetected = false;
                _startTriggerIImuDetected = false;
                _startTriggerADetected = false;
                _stopTriggerIDetected = false;
                _stopTriggerIImuDetected = false;
                _stopTriggerADetected = false;
                _startTriggerXP1SyncBufferScan = 0;
                _stopTriggerXP1SyncBufferScan = 0;
                _startTriggerISyncBufferScan = 0;
                _stopTriggerISyncBufferScan = 0;
                _startTriggerIImuSyncBufferScan = 0;
                _stopTriggerIImuSyncBufferScan = 0;
                _startTriggerASyncBufferScan = 0;
                _stopTriggerASyncBufferScan = 0;
                _startTriggerXP1TransferBufferDetected = false;
                _startTriggerISyncBufferScan = 0;
                _stopTriggerISyncBufferScan = 0;
                _startTriggerIImuSyncBufferScan = 0;
                _stopTriggerIImuSyncBufferScan = 0;
                _startTriggerASyncBufferScan = 0;
                _stopTriggerASyncBufferScan = 0;

                _dataSyncBufferIWriteIndex = 0;
                _dataSyncBufferIReadIndex = 0;
                _dataSyncBufferIWritePrevIndex = 0;
                _dataSyncBufferIAvailableScan = 0;
                _startTriggerIDetected = false;
                _stopTriggerIDetected = false;
                _startTriggerISyncBufferScan = 0;
                _stopTriggerISyncBufferScan = 0;
                _startTriggerITransferBufferDetected = false;
                _stopTriggerITransferBufferDetected = false;

                _dataSyncBufferIImuWriteIndex = 0;
                _dataSyncBufferIImuReadIndex = 0;
                _dataSyncBufferIImuWritePrevIndex = 0;
                _dataSyncBufferIImuAvailableScan = 0;
                _startTriggerIImuDetected = false;
                _stopTriggerIImuDetected = false;
                _startTriggerIImuSyncBufferScan = 0;
                _stopTriggerIImuSyncBufferScan = 0;
                _startTriggerIImuTransferBufferDetected = false;
                _stopTriggerIImuTransferBufferDetected = false;

                _dataSyncBufferAWriteIndex = 0;
                _dataSyncBufferAReadIndex = 0;
                _dataSyncBufferAWritePrevIndex = 0;
                _dataSyncBufferAAvailableScan = 0;
                _startTriggerADetected = false;
                _stopTriggerADetected = false;
                _startTriggerASyncBufferScan = 0;
                _stopTriggerASyncBufferScan = 0;
                _startTriggerATransferBufferDetected = false;
                _stopTriggerATransferBufferDetected = false;
                
                // XP2 has no stop-trigger fields, so only its start-trigger state is cleared.
                _dataSyncBufferXP2WriteIndex = 0;
                _dataSyncBufferXP2ReadIndex = 0;
                _dataSyncBufferXP2WritePrevIndex = 0;
                _dataSyncBufferXP2AvailableScan = 0;
                _startTriggerXP2Detected = false;
                _startTriggerXP2SyncBufferScan = 0;
                _startTriggerXP2TransferBufferDetected = false;

                // The shared H status goes back to BeforeStartTrigger. The per-channel H arrays
                // are then cleared entry by entry.
                _daqHStatus = DaqHStatus.BeforeStartTrigger;
                // Four channels are reset, so each H array must hold at least four elements.
                for (int i = 0; i < 4; i++)
                {
                    _startTriggerHSyncBufferScan[i] = 0;
                    _stopTriggerHSyncBufferScan[i] = 0;

                    _dataSyncBufferHWriteIndex[i] = 0;
                    _dataSyncBufferHReadIndex[i] = 0;
                    _dataSyncBufferHWritePrevIndex[i] = 0;
                    _dataSyncBufferHAvailableScan[i] = 0;
                    _startTriggerHDetected[i] = false;
                    _stopTriggerHDetected[i] = false;
                    _startTriggerHTransferBufferDetected[i] = false;
                    _stopTriggerHTransferBufferDetected[i] = false;
                }

                _dataAvailableEventPeriod = dataAvailableEventPeriod;
                _insoleSynchronizeCounter = 0;
                // The period sets the insole counter reference: 100 ms gives 0, 50 ms gives 1, 25
                // ms gives 4, and 10 ms or any other value gives 9. The counter itself restarts at
                // zero on every start.
                switch (_dataAvailableEventPeriod)
                {
                    case DataAvailableEventPeriod.ms_100:
                        _insoleSynchronizeCounterRef = 0;
                        break;
                    case DataAvailableEventPeriod.ms_50:
                        _insoleSynchronizeCounterRef = 1;
                        break;
                    case DataAvailableEventPeriod.ms_25:
                        _insoleSynchronizeCounterRef = 4;
                        break;
                    case DataAvailableEventPeriod.ms_10:
                        _insoleSynchronizeCounterRef = 9;
                        break;
                    default:
                        _insoleSynchronizeCounterRef = 9;
                        break;
                }
                _hdsEmgSynchronizeCounter = 0;
                // The HD-sEMG reference uses the same mapping as the insole reference above: 100
                // ms gives 0, 50 ms gives 1, 25 ms gives 4, and anything else gives 9.
                switch (_dataAvailableEventPeriod)
                {
                    case DataAvailableEventPeriod.ms_100:
                        _hdsEmgSynchronizeCounterRef = 0;
                        break;
                    case DataAvailableEventPeriod.ms_50:
                        _hdsEmgSynchronizeCounterRef = 1;
                        break;
                    case DataAvailableEventPeriod.ms_25:
                        _hdsEmgSynchronizeCounterRef = 4;
                        break;
                    case DataAvailableEventPeriod.ms_10:
                        _hdsEmgSynchronizeCounterRef = 9;
                        break;
                    default:
                        _hdsEmgSynchronizeCounterRef = 9;
                        break;

                }

                // The sampling rate is read once and passed only to the X devices. Every other
                // device starts from the event period alone.
                SamplingRate samplingRate = GetSamplingRate();

                // Each device is started first. If its stored configuration has the external
                // trigger enabled, its internal trigger is then turned on. After ConfigureCapture,
                // Xdevice2, Pdevice2 and Hdevice2 always have the external trigger enabled, so
                // their internal triggers are turned on here as well.
                if (_xdevice1Enabled)
                {
                    Xdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, samplingRate);

                    if (Xdevice1.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Xdevice1.Capture.TurnInternalTrigger_ON();
                    }
                }

                if (_pdevice1Enabled)
                {
                    Pdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod);

                    if (Pdevice1.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Pdevice1.Capture.TurnInternalTrigger_ON();
                    }
                }

                if (_xdevice2Enabled)
                {
                    Xdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, samplingRate);

                    if (Xdevice2.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Xdevice2.Capture.TurnInternalTrigger_ON();
                    }
                }

                if (_pdevice2Enabled)
                {
                    Pdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod);

                    if (Pdevice2.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Pdevice2.Capture.TurnInternalTrigger_ON();
                    }
                }

                if (_bdeviceEnabled)
                {
                    Bdevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod);

                    if (Bdevice.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Bdevice.Capture.TurnInternalTrigger_ON();
                    }
                }

                if (_ideviceEnabled)
                {
                    Idevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                }

                if (_adeviceEnabled)
                {
                    Adevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod);

                    if (Adevice.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Adevice.Capture.TurnInternalTrigger_ON();
                    }
                }

                if (_hdevice1Enabled)
                {
                    Hdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod);

                    if (Hdevice1.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Hdevice1.Capture.TurnInternalTrigger_ON();
                    }
                }
                if (_hdevice2Enabled)
                {
                    Hdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod);

                    if (Hdevice2.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Hdevice2.Capture.TurnInternalTrigger_ON();
                    }
                }

                // GetStateAfterStartCapturing decides whether the start succeeded. When it returns
                // false, every enabled device has StopFromSensorADC called, in the same order it
                // was started.
                if (!GetStateAfterStartCapturing(true))
                {
                    if (_xdevice1Enabled)
                    {
                        Xdevice1.Capture.StopFromSensorADC();
                    }

                    if (_pdevice1Enabled)
                    {
                        Pdevice1.Capture.StopFromSensorADC();
                    }

                    if (_xdevice2Enabled)
                    {
                        Xdevice2.Capture.StopFromSensorADC();
                    }

                    if(_pdevice2Enabled)
                    {
                        Pdevice2.Capture.StopFromSensorADC();
                    }

                    if (_bdeviceEnabled)
                    {
                        Bdevice.Capture.StopFromSensorADC();
                    }

                    if (_ideviceEnabled)
                    {
                        Idevice.Capture.StopFromSensorADC();
                    }

                    if (_adeviceEnabled)
                    {
                        Adevice.Capture.StopFromSensorADC();
                    }

                    if (_hdevice1Enabled)
                    {
                        Hdevice1.Capture.StopFromSensorADC();
                    }

                    if (_hdevice2Enabled)
                    {
                        Hdevice2.Capture.StopFromSensorADC();
                    }
                }
            }
        }

        /// <summary>
        /// A method that stops the capturing process.
        /// </summary>
        public void StopCapturing()
        {
            // Devices are stopped in the order they were started. For Xdevice1, Pdevice1, B, I, A
            // and Hdevice1, the internal trigger is turned off before the ADC stops whenever their
            // configuration has the external trigger enabled.
            lock (_codeLocker)
            {
                if (_xdevice1Enabled)
                {
                    if (Xdevice1.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Xdevice1.Capture.TurnInternalTrigger_OFF();
                    }
                    Xdevice1.Capture.StopFromSensorADC();
                }
                if (_pdevice1Enabled)
                {
                    if (Pdevice1.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Pdevice1.Capture.TurnInternalTrigger_OFF();
                    }
                    Pdevice1.Capture.StopFromSensorADC();
                }
                if (_xdevice2Enabled)
                {
                    Xdevice2.Capture.StopFromSensorADC();
                }
                if (_pdevice2Enabled)
                {
                    Pdevice2.Capture.StopFromSensorADC();
                }
                if (_bdeviceEnabled)
                {
                    if (Bdevice.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Bdevice.Capture.TurnInternalTrigger_OFF();
                    }
                    Bdevice.Capture.StopFromSensorADC();
                }
                if (_ideviceEnabled)
                {
                    if (Idevice.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Idevice.Capture.TurnInternalTrigger_OFF();
                    }
                    Idevice.Capture.StopFromSensorADC();
                }
                if (_adeviceEnabled)
                {
                    if (Adevice.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Adevice.Capture.TurnInternalTrigger_OFF();
                    }
                    Adevice.Capture.StopFromSensorADC();
                }
                if (_hdevice1Enabled)
                {
                    if (Hdevice1.Capture.Configuration().ExternalTriggerEnabled)
                    {
                        Hdevice1.Capture.TurnInternalTrigger_OFF();
                    }
                    Hdevice1.Capture.StopFromSensorADC();
                }
                if (_hdevice2Enabled)
                {
                    // Hdevice2, like Xdevice2 and Pdevice2, only has its ADC stopped here, with no
                    // trigger step.
                    Hdevice2.Capture.StopFromSensorADC();
                }
                // The state update runs last, after every enabled device has been told to stop,
                // and still under the lock.
                GetStateAfterStopCapturing(true);
            }
        }
        
        /// <summary>
        /// A method that generates the start trigger.
        /// </summary>
        public void GenerateInternalStartTrigger()
        {
            // The trigger is sent to Xdevice1, Pdevice1, B, I, A and both H devices, in that
            // order; Xdevice2 and Pdevice2 are not sent it. Unlike StartCapturing, these calls do
            // not depend on the external-trigger setting.
            lock (_codeLocker)
            {
                if (_xdevice1Enabled)
                {
                    Xdevice1.Capture.TurnInternalTrigger_ON();
                }

                if (_pdevice1Enabled)
                {
                    Pdevice1.Capture.TurnInternalTrigger_ON();
                }

                if (_bdeviceEnabled)
                {
                    Bdevice.Capture.TurnInternalTrigger_ON();
                }

                if (_ideviceEnabled)
                {
                    Idevice.Capture.TurnInternalTrigger_ON();
                }

                if (_adeviceEnabled)
                {
                    Adevice.Capture.TurnInternalTrigger_ON();
                }

                if (_hdevice1Enabled)
                {
                    Hdevice1.Capture.TurnInternalTrigger_ON();
                }

                if (_hdevice2Enabled)
                {
                    Hdevice2.Capture.TurnInternalTrigger_ON();
                }
            }
        }

        /// <summary>
        /// A method that clears the start trigger.
        /// </summary>
        public void GenerateInternalStopTrigger()
        {
            // Uses the same device set and order as GenerateInternalStartTrigger, turning each
            // internal trigger off.
            lock (_codeLocker)
            {
                if (_xdevice1Enabled)
                {
                    Xdevice1.Capture.TurnInternalTrigger_OFF();
                }

                if (_pdevice1Enabled)
                {
                    Pdevice1.Capture.TurnInternalTrigger_OFF();
                }

                if (_bdeviceEnabled)
                {
                    Bdevice.Capture.TurnInternalTrigger_OFF();
                }

                if (_ideviceEnabled)
                {
                    Idevice.Capture.TurnInternalTrigger_OFF();
                }

                if (_adeviceEnabled)
                {
                    Adevice.Capture.TurnInternalTrigger_OFF();
                }

                if (_hdevice1Enabled)
                {
                    Hdevice1.Capture.TurnInternalTrigger_OFF();
                }

                if (_hdevice2Enabled)
                {
                    Hdevice2.Capture.TurnInternalTrigger_OFF();
                }
            }
        }

        /// <summary>
        /// A method that copies the data to be saved for synchronization purpose.
        /// </summary>
        public void WriteSyncData(Double data, bool absoluteValue)
        {
            // Only Pdevice1 receives the value. With Pdevice1 disabled the call does nothing,
            // whatever other devices are enabled.
            lock (_codeLocker)
            {
                if (_pdevice1Enabled)
                {
                    Pdevice1.Capture.WriteSyncData( data, absoluteValue);
                }
            }
        }

        /// <summary>
        /// A method that configures the sensor module.
        /// </summary>
        /// <param name="sensorConfiguration">A sensor configuration interface.</param>
        /// <param name="sensor">Sensor address or zero for broadcast operation.</param>
        public void ConfigureSensor(ISensorConfiguration sensorConfiguration, int sensor)
        {
            lock (_codeLocker)
            {
                // Address 0 is broadcast to every enabled X, P and B device. The I, A and H
                // devices do not take part in sensor configuration.
                if (sensor == 0)
                {
                    // broadcast operation

                    if (_xdevice1Enabled)
                    {
                        Xdevice1.Sensor.Configure(sensorConfiguration, sensor);
                    }

                    if (_pdevice1Enabled)
                    {
                        Pdevice1.Sensor.Configure(sensorConfiguration, sensor);
                    }

                    if (_xdevice2Enabled)
                    {
                        Xdevice2.Sensor.Configure(sensorConfiguration, sensor);
                    }

                    if (_pdevice2Enabled)
                    {
                        Pdevice2.Sensor.Configure(sensorConfiguration, sensor);
                    }

                    if (_bdeviceEnabled)
                    {
                        Bdevice.Sensor.Configure(sensorConfiguration, sensor);
                    }
                }
                else
                {
                    // Non-zero addresses are counted across a first device and the second devices.
                    // Addresses up to the first device's InstalledSensors stay on it; larger ones
                    // are shifted down by that count and sent to each enabled second device.
                    // Example: with 8 sensors on Xdevice1, address 11 becomes sensor 3 on
                    // Xdevice2.
                    if (_xdevice1Enabled)
                    {
                        if (sensor <= Xdevice1.InstalledSensors)
                        {
                            Xdevice1.Sensor.Configure(sensorConfiguration, sensor);
                        }
                        else
                        {
                            // The shifted value is written back into sensor, so every check after
                            // this point uses the reduced address.
                            sensor -= Xdevice1.InstalledSensors;
                            if (_xdevice2Enabled)
                            {
                                Xdevice2.Sensor.Configure(sensorConfiguration, sensor);
                            }
                            if (_pdevice2Enabled)
                            {
                                Pdevice2.Sensor.Configure(sensorConfiguration, sensor);
                            }
                        }
                    }
                    if (_pdevice1Enabled)
                    {
                        if (sensor <= Pdevice1.InstalledSensors)
                        {
                            Pdevice1.Sensor.Configure(sensorConfiguration, sensor);
                        }
                        else
                        {
                            sensor -= Pdevice1.InstalledSensors;
                            if (_xdevice2Enabled)
                            {
                                Xdevice2.Sensor.Configure(sensorConfiguration, sensor);
                            }
                            if (_pdevice2Enabled)
                            {
                                Pdevice2.Sensor.Configure(sensorConfiguration, sensor);
                            }
                        }
                    }
                    // The B device is checked against its own installed count. An address above
                    // that count is not sent to it.
                    if (_bdeviceEnabled && (sensor <= Bdevice.InstalledSensors))
                    {
                        Bdevice.Sensor.Configure(sensorConfiguration, sensor);
                    }
                }
            }
        }

        /// <summary>
        /// A method that returns an interface to read respective parameter from the sensor module configuration.
        /// </summary>
        /// <param name="sensor">Sensor address or zero for broadcast operation.</param>
        public ISensorConfiguration SensorConfiguration(int sensor)
        {
            // Uses the same address shifting as ConfigureSensor but returns the first match.
            // Address 0 is not broadcast here; it is passed as is to the first enabled X or P
            // device.
            lock (_codeLocker)
            {
                if (_xdevice1Enabled)
                {
                    if (sensor <= Xdevice1.InstalledSensors)
                    {
                        return Xdevice1.Sensor.Configuration(sensor);
                    }
                    else
                    {
                        // If neither second device is enabled, the reduced address falls through
                        // to the checks that follow.
                        sensor -= Xdevice1.InstalledSensors;
                        if (_xdevice2Enabled)
                        {
                            return Xdevice2.Sensor.Configuration(sensor);
                        }
                        if (_pdevice2Enabled)
                        {
                            return Pdevice2.Sensor.Configuration(sensor);
                        }
                    }
                }
                if (_pdevice1Enabled)
                {
                    if (sensor <= Pdevice1.InstalledSensors)
                    {
                        return Pdevice1.Sensor.Configuration(sensor);
                    }
                    else
                    {
                        sensor -= Pdevice1.InstalledSensors;
                        if (_xdevice2Enabled)
                        {
                            return Xdevice2.Sensor.Configuration(sensor);
                        }
                        if (_pdevice2Enabled)
                        {
                            return Pdevice2.Sensor.Configuration(sensor);
                        }
                    }
                }
                if (_bdeviceEnabled && (sensor <= Bdevice.InstalledSensors))
                {
                    return Bdevice.Sensor.Configuration(sensor);
                }
                // Returned when no enabled device accepts the address.
                return null;
            }
        }

        #endregion
    }

}
