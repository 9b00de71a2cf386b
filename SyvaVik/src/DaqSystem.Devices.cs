/*
 * Builds and runs the DaqSystem's set of acquisition devices. Initialize resets the stream
 * counters, indexes and trigger flags, allocates the large sync buffers, creates each device
 * object, hooks its events, and runs a first search that does not connect.
 * FindAndInitializeDevices is the one search path: it clears every enabled flag, probes the
 * devices in a fixed order, and attaches data handlers only to devices it finds ready.
 * RemoveDevices undoes that: it detaches those handlers and removes each enabled device. The
 * public WB_ and WI_ methods take _codeLocker and call RemoveDevices before each new search, and
 * the public properties read the same enabled flags under that lock.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyUSB;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Interfaces;
using SyvaVik.Sys.A;
using SyvaVik.Sys.A.Interfaces;
using SyvaVik.Sys.B;
using SyvaVik.Sys.B.Interfaces;
using SyvaVik.Sys.H;
using SyvaVik.Sys.H.Interfaces;
using SyvaVik.Sys.I;
using SyvaVik.Sys.I.Interfaces;
using SyvaVik.Sys.P;
using SyvaVik.Sys.P.Interfaces;
using SyvaVik.Sys.X;
using SyvaVik.Sys.X.Interfaces;

namespace SyvaVik {
    public partial class DaqSystem : IDaqSystem, IDisposable {

        #region Device management

        /// <summary>
        /// Runs in a fixed order: counters and flags are reset, buffers are allocated, device
        /// objects are created and their events hooked, and only then does the first search run.
        /// The search reads _usbDevices and the device objects, so both must exist before it is
        /// called.
        /// </summary>
        private void Initialize() {
            _disposed = false;
            IsDisposing = false;
                        
            // Initialize the Daq static library finder
            NiDaqLibFinder.Initialize();

            // Init insoles RF protocol to default
            _insoleRFProtocol = InsoleRfProtocol.BT_PROTOCOL;
            // The insole and HDsEmg synchronize counters and their reference copies all start at
            // zero, so each pair begins equal.
            _insoleSynchronizeCounter = 0;
            _insoleSynchronizeCounterRef = 0;
            _hdsEmgSynchronizeCounter = 0;
            _hdsEmgSynchronizeCounterRef = 0;

            // We set the daq state to Disconnected
            State = DeviceState.NotConnected;
            // Seeded to the same value as State, so both the current and the previous state start
            // as NotConnected.
            _prevDeviceState = DeviceState.NotConnected;

            _enabledInsole = new bool[2];
            for (int i = 0; i < 2; i++) {
                _enabledInsole[i] = false;
            }

            // Four entries, matching the four-element H index and trigger arrays allocated below.
            _enabledHDsEmg = new bool[4];
            for (int i = 0; i < 4; i++) {
                _enabledHDsEmg[i] = false;
            }
                        
            _dataSyncBufferXP1 = new DataSyncBuffer();
            _dataSyncBufferXP2 = new DataSyncBuffer();
            _dataSyncBufferA = new DataSyncBuffer();
            _dataSyncBufferH = new DataSyncBuffer();
            _dataSyncBufferI = new DataSyncBuffer();
            _dataSyncBufferIImu = new DataSyncBuffer();

            // Per-H-stream bookkeeping: each of the four entries holds its own write index, read
            // index, previous write index, available-scan count and start/stop trigger state.
            _dataSyncBufferHWriteIndex = new int[4];
            _dataSyncBufferHReadIndex = new int[4];
            _dataSyncBufferHWritePrevIndex = new int[4];
            _dataSyncBufferHAvailableScan = new int[4];
            _startTriggerHDetected = new bool[4];
            _stopTriggerHDetected = new bool[4];
            _startTriggerHSyncBufferScan = new int[4];
            _stopTriggerHSyncBufferScan = new int[4];
            _startTriggerHTransferBufferDetected = new bool[4];
            _stopTriggerHTransferBufferDetected = new bool[4];

            // Every H entry starts at zero or false, so no stream begins with a stale index or a
            // trigger already detected.
            for (int i = 0; i < 4; i++) {
                _dataSyncBufferHWriteIndex[i] = 0;
                _dataSyncBufferHReadIndex[i] = 0;
                _dataSyncBufferHWritePrevIndex[i] = 0;
                _dataSyncBufferHAvailableScan[i] = 0;
                _startTriggerHDetected[i] = false;
                _stopTriggerHDetected[i] = false;
                _startTriggerHSyncBufferScan[i] = 0;
                _stopTriggerHSyncBufferScan[i] = 0;
                _startTriggerHTransferBufferDetected[i] = false;
                _stopTriggerHTransferBufferDetected[i] = false;
            }

            _dataSyncBufferXP1WriteIndex = 0;
            _dataSyncBufferXP2WriteIndex = 0;
            _dataSyncBufferXP1ReadIndex = 0;
            _dataSyncBufferXP2ReadIndex = 0;
            _dataSyncBufferXP1WritePrevIndex = 0;
            _dataSyncBufferXP2WritePrevIndex = 0;
            _dataSyncBufferXP1AvailableScan = 0;
            _dataSyncBufferXP2AvailableScan = 0;
            _dataSyncBufferAWriteIndex = 0;
            _dataSyncBufferAReadIndex = 0;
            _dataSyncBufferAWritePrevIndex = 0;
            _dataSyncBufferAAvailableScan = 0;
            _dataSyncBufferIWriteIndex = 0;
            _dataSyncBufferIReadIndex = 0;
            _dataSyncBufferIWritePrevIndex = 0;
            _dataSyncBufferIAvailableScan = 0;
            _dataSyncBufferIImuWriteIndex = 0;
            _dataSyncBufferIImuReadIndex = 0;
            _dataSyncBufferIImuWritePrevIndex = 0;
            _dataSyncBufferIImuAvailableScan = 0;

            // Trigger flags and the sync buffer scan positions where triggers were seen start
            // cleared for each single stream.
            _startTriggerXP1Detected = false;
            _stopTriggerXP1Detected = false;
            _startTriggerXP2Detected = false;
            _startTriggerIDetected = false;
            _startTriggerIImuDetected = false;
            _startTriggerADetected = false;
            _stopTriggerIDetected = false;
            _stopTriggerIImuDetected = false;
            _stopTriggerADetected = false;
            _startTriggerXP1SyncBufferScan = 0;
            _startTriggerXP2SyncBufferScan = 0;
            _stopTriggerXP1SyncBufferScan = 0;
            _startTriggerISyncBufferScan = 0;
            _stopTriggerISyncBufferScan = 0;
            _startTriggerIImuSyncBufferScan = 0;
            _stopTriggerIImuSyncBufferScan = 0;
            _startTriggerASyncBufferScan = 0;
            _stopTriggerASyncBufferScan = 0;
            _startTriggerXP1TransferBufferDetected = false;
            _startTriggerXP2TransferBufferDetected = false;

            // The H status starts at BeforeStartTrigger, and the data-available period takes its
            // default value.
            _daqHStatus = DaqHStatus.BeforeStartTrigger;
            _dataAvailableEventPeriod = default(DataAvailableEventPeriod);

            #region( Data sync buffer initialization )

            // The last dimension of every per-sample array is 20000 slots; XP sensor arrays have
            // 36 rows, foot switch and insole arrays have 2. For size, Samples is 36 × 20000 =
            // 720,000 floats, ImuSamples is 2,880,000 floats, and the XP1 float arrays together
            // total about 13.2 million floats, roughly 53 MB. XP2 repeats this.
            _dataSyncBufferXP1.Samples = new float[36, 20000]; 
            _dataSyncBufferXP1.ImuSamples = new float[36, 4, 20000];
            _dataSyncBufferXP1.AccelerometerSamples = new float[36, 3, 20000];
            _dataSyncBufferXP1.GyroscopeSamples = new float[36, 3, 20000]; 
            _dataSyncBufferXP1.MagnetometerSamples = new float[36, 3, 20000];
            _dataSyncBufferXP1.FootSwSamples = new float[2, 20000];
            _dataSyncBufferXP1.FootSwRawSamples = new float[2, 4, 20000];	// scan i ch[0..3] sample k
            _dataSyncBufferXP1.SensorStates = new short[36];
            _dataSyncBufferXP1.FootSwSensorStates = new short[2];
            _dataSyncBufferXP1.SensorRFLostPackets = new int[36];
            _dataSyncBufferXP1.RemoteControlRFLostPackets = new int[2];
            _dataSyncBufferXP1.Reserved_A = new int[20000];
            _dataSyncBufferXP1.Reserved_B = new int[20000];
            _dataSyncBufferXP1.RemoteControlEvents = new UInt16[20000];
            _dataSyncBufferXP1.InsoleSamples = new float[2, 64, 20000];
            _dataSyncBufferXP1.InsoleImuSamples = new float[2, 4, 20000];
            _dataSyncBufferXP1.InsoleAccelerometerSamples = new float[2, 3, 20000];
            _dataSyncBufferXP1.InsoleGyroscopeSamples = new float[2, 3, 20000];
            _dataSyncBufferXP1.InsoleStates = new short[2];
            _dataSyncBufferXP1.InsoleRFLostPackets = new int[2];
            _dataSyncBufferXP1.SensorRFReceivedPackets = new long[36];
            _dataSyncBufferXP1.RemoteControlRFReceivedPackets = new long[2];
            _dataSyncBufferXP1.InsoleRFReceivedPackets = new long[2];

            // Same shapes as XP1, so code that handles either stream can index both buffers alike.
            _dataSyncBufferXP2.Samples = new float[36, 20000]; 
            _dataSyncBufferXP2.ImuSamples = new float[36, 4, 20000];
            _dataSyncBufferXP2.AccelerometerSamples = new float[36, 3, 20000];
            _dataSyncBufferXP2.GyroscopeSamples = new float[36, 3, 20000]; 
            _dataSyncBufferXP2.MagnetometerSamples = new float[36, 3, 20000];
            _dataSyncBufferXP2.FootSwSamples = new float[2, 20000];
            _dataSyncBufferXP2.FootSwRawSamples = new float[2, 4, 20000];	// scan i ch[0..3] sample k
            _dataSyncBufferXP2.SensorStates =  new short[36];
            _dataSyncBufferXP2.FootSwSensorStates = new short[2];
            _dataSyncBufferXP2.SensorRFLostPackets = new int[36];
            _dataSyncBufferXP2.RemoteControlRFLostPackets = new int[2];
            _dataSyncBufferXP2.Reserved_A = new int[20000];
            _dataSyncBufferXP2.Reserved_B = new int[20000];
            _dataSyncBufferXP2.RemoteControlEvents = new UInt16[20000];
            _dataSyncBufferXP2.InsoleSamples = new float[2, 64, 20000];
            _dataSyncBufferXP2.InsoleImuSamples = new float[2, 4, 20000];
            _dataSyncBufferXP2.InsoleAccelerometerSamples = new float[2, 3, 20000];
            _dataSyncBufferXP2.InsoleGyroscopeSamples = new float[2, 3, 20000];
            _dataSyncBufferXP2.InsoleStates = new short[2];
            _dataSyncBufferXP2.InsoleRFLostPackets = new int[2];
            _dataSyncBufferXP2.SensorRFReceivedPackets = new long[36];
            _dataSyncBufferXP2.RemoteControlRFReceivedPackets = new long[2];
            _dataSyncBufferXP2.InsoleRFReceivedPackets = new long[2];

            // The A buffer holds 32 analog channels, each with 20000 slots.
            _dataSyncBufferA.AnalogSamples = new float[32, 20000];
            _dataSyncBufferA.AnalogStates = new short[32];
            _dataSyncBufferA.Reserved_B = new int[20000];

            // The H buffer has one 32-channel block per entry of the four-element H arrays above.
            _dataSyncBufferH.HDsEmgSamples = new float[4, 32, 20000];
            _dataSyncBufferH.HDsEmgStates = new short[4];
            _dataSyncBufferH.HDsEmgRFLostPackets = new int[4];
            _dataSyncBufferH.HDsEmgRFReceivedPackets = new long[4];
            _dataSyncBufferH.Reserved_B = new int[20000];

            _dataSyncBufferI.InsoleSamples = new float[2, 64, 20000];
            _dataSyncBufferI.InsoleStates = new short[2];
            _dataSyncBufferI.InsoleRFLostPackets = new int[2];
            _dataSyncBufferI.InsoleRFReceivedPackets = new long[2];
            _dataSyncBufferI.Reserved_B = new int[20000];

            _dataSyncBufferIImu.InsoleImuSamples = new float[2, 4, 20000]; 
            _dataSyncBufferIImu.InsoleAccelerometerSamples = new float[2, 3, 20000];
            _dataSyncBufferIImu.InsoleGyroscopeSamples = new float[2, 3, 20000];

            #endregion
                        
            // Lists devices of the CyConst.DEVICES_CYUSB class. The matching-device count is taken
            // before the attach and remove handlers are hooked, so it reflects the devices present
            // at start-up.
            _usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
            _managedUsbDevicesPreviousNumber = ComputeManagedUsbDeviceNumber(_usbDevices);
            _usbDevices.DeviceRemoved += usbDevices_DeviceRemoved;
            _usbDevices.DeviceAttached += usbDevices_DeviceAttached;

            // An X and a P object are both created for each of the two slots;
            // FindAndInitializeDevices decides which one, if either, is enabled.
            Xdevice1 = new XDevice();
            Pdevice1 = new PDevice();

            Xdevice2 = new XDevice();
            Pdevice2 = new PDevice();

            Bdevice = new BDevice();
            // We can only create the instance if the NIDAQmx.dll library can be found

            if (NiDaqLibFinder.NiDaqLibAvailable) {
                // Adevice stays null when the library is missing. Every later use in this file is
                // guarded by NiDaqLibAvailable or by _adeviceEnabled, and only the guarded search
                // call can set that flag true.
                Adevice = new ADevice();
            }

            Hdevice1 = new HDevice();
            Hdevice2 = new HDevice();
            Idevice = new IDevice();

            #region Register device events
            
            // Hooks are attached before the first search below, so progress raised while devices
            // are probed already reaches these handlers.
            Bdevice.CommandProgressChanged += CommandProgressChangedHandlerB;
            Idevice.CommandProgressChanged += CommandProgressChangedHandlerI;
            Hdevice1.CommandProgressChanged += CommandProgressChangedHandlerH1;
            Hdevice2.CommandProgressChanged += CommandProgressChangedHandlerH2;

            if (NiDaqLibFinder.NiDaqLibAvailable) {
                Adevice.CommandProgressChanged += CommandProgressChangedHandlerA;
            }

            Xdevice1.CommandProgressChanged += CommandProgressChangedHandlerX1;
            Xdevice2.CommandProgressChanged += CommandProgressChangedHandlerX2;

            Pdevice1.CommandProgressChanged += CommandProgressChangedHandlerP1;

            Pdevice2.CommandProgressChanged += CommandProgressChangedHandlerP2;

            Bdevice.ConnectionStateChanged += ConnectionStateChangedHandlerB;
            Idevice.ConnectionStateChanged += ConnectionStateChangedHandlerI;

            if (NiDaqLibFinder.NiDaqLibAvailable) {
                Adevice.ConnectionStateChanged += ConnectionStateChangedHandlerA;
            }
            #endregion
            
            // Search devices available (but we don't connect to them)			
            FindAndInitializeDevices(false, false, 0);
            // The initial search passes false for both search flags and systemId 0. It is then
            // followed by GetStateAfterSearchAndInitializing(true), the same argument the
            // search-and-connect methods pass; the disconnect methods pass false.
            GetStateAfterSearchAndInitializing(true);
        }


        /// <summary>
        /// Counts devices in _usbDevices that match any of three fixed vendor/product ID pairs. The
        /// pairs share a vendor ID and differ in product ID, so each device adds at most one. For
        /// example, two devices matching the first pair plus one unrelated device give 2.
        /// </summary>
        private int ComputeManagedUsbDeviceNumber(USBDeviceList usbDevice) {
            int managedDevicesNumber = 0;

            foreach (CyUSBDevice device in _usbDevices) {
                if ((device.VendorID == 0x04B4) && (device.ProductID == 0x01AA)) {
                    managedDevicesNumber++;
                }
                if ((device.VendorID == 0x04B4) && (device.ProductID == 0x1002)) {
                    managedDevicesNumber++;
                }
                if ((device.VendorID == 0x04B4) && (device.ProductID == 0x00F1)) {
                    managedDevicesNumber++;
                }
            }

            // Zero when the list is empty or nothing matches.
            return managedDevicesNumber;
        }


        /// <summary>
        //  Reinitialize the bdevice to search again for sensors
        /// </summary>		
        public void WB_DisconnectSensors() {
            // Bdevice disconnects its sensors first, then every enabled device is unhooked and
            // removed, and a non-connecting search rebuilds the device set. Holding _codeLocker
            // throughout keeps other locked members from seeing the half-rebuilt state.
            lock (_codeLocker) {
                Bdevice.DisconnectSensors();
                RemoveDevices();
                FindAndInitializeDevices(false, false, 0);
                GetStateAfterSearchAndInitializing(false);
            }
        }


        /// <summary>
        //  Set wireless configuration to default, search bdevice and connect to sensors
        /// </summary>		
        public bool[] WB_SearchAndConnectSensors(int systemId) {
            // RemoveDevices detaches the previous search's handlers before
            // FindAndInitializeDevices attaches new ones; skipping it would leave handlers
            // subscribed twice.
            lock (_codeLocker) {
                RemoveDevices();
                (bool[] bEnabledSensors, _) = FindAndInitializeDevices(true, false, systemId);
                GetStateAfterSearchAndInitializing(true);

                // Null when the B device was not searched, which happens whenever any X or P
                // device was enabled.
                return bEnabledSensors;
            }
        }


        /// <summary>
        //  Get connected sensors
        /// </summary>
        public bool[] WB_GetConnectedSensors() {
            lock (_codeLocker) {
                bool[] enabledSensors = null;

                // Returns null rather than an empty array when the last search did not enable B.
                if (_bdeviceEnabled) {
                    enabledSensors = Bdevice.GetConnectedSensors();
                }

                return enabledSensors;
            }
        }

        /// <summary>
        //  Reinitialize the Idevice to search again for insole
        /// </summary>		
        public void WI_DisconnectSensors() {
            lock (_codeLocker) {
                Idevice.DisconnectSensors();
                RemoveDevices();
                FindAndInitializeDevices(false, false, 0);
                GetStateAfterSearchAndInitializing(false);
            }
        }


        /// <summary>
        //  Set wireless configuration to default, search Idevice and connect to sensors
        /// </summary>		
        public bool[] WI_SearchAndConnectSensors(int systemId) {
            // Only the insole search flag is true. The returned array is the same result
            // FindAndInitializeDevices copied into _enabledInsole.
            lock (_codeLocker) {
                RemoveDevices();
                (_, bool[] iEnabledSensors) = FindAndInitializeDevices(false, true, systemId);
                GetStateAfterSearchAndInitializing(true);

                return iEnabledSensors;
            }
        }

        /// <summary>
        //  Get connected sensors
        /// </summary>
        public bool[] WI_GetConnectedSensors() {
            lock (_codeLocker) {
                bool[] enabledSensors = null;

                if (_ideviceEnabled) {
                    enabledSensors = Idevice.GetConnectedSensors();
                }

                return enabledSensors;
            }
        }


        public InsoleSize[] WI_GetSensorSize() {
            lock (_codeLocker) {
                InsoleSize[] insole = new InsoleSize[2];

                if (_insoleRFProtocol != InsoleRfProtocol.PROPRIETARY_PROTOCOL) {
                    // ProtocolInsole2 or ProtocolInsole1 & ProtocolInsole2
                    if (_ideviceEnabled) {
                        insole = Idevice.GetInsoleSize();
                    }
                }
                return insole;
            }
        }

        /// <summary>
        /// Remove all host object, event handling and so on
        /// </summary>
        private void RemoveDevices() {

            // Processes the pending window message queue before teardown, so queued UI work runs
            // here while the caller may still hold _codeLocker.
            Application.DoEvents();

            // Each block acts only if the last search set its flag, so devices never found are not
            // removed. A device can be enabled but not ready, so its handlers were never attached;
            // removing a handler that was never added leaves a C# event unchanged.
            if (_xdevice1Enabled) {
                // ReSharper disable once DelegateSubtraction
                Xdevice1.Capture.DataAvailable -= DataAvailableHandlerXP1;
                // ReSharper disable once DelegateSubtraction
                Xdevice1.Capture.SensorMemoryDataAvailable -= WX_SensorMemoryDataAvailableHandler1;
                Xdevice1.Remove();
            }

            if (_pdevice1Enabled) {
                // ReSharper disable once DelegateSubtraction
                Pdevice1.Capture.DataAvailable -= DataAvailableHandlerXP1;
                // ReSharper disable once DelegateSubtraction
                Pdevice1.Capture.SensorMemoryDataAvailable -= WP_SensorMemoryDataAvailableHandler1;
                Pdevice1.Remove();
            }

            // Second-slot devices only had DataAvailable attached, so only that handler is
            // detached.
            if (_xdevice2Enabled) {
                // ReSharper disable once DelegateSubtraction
                Xdevice2.Capture.DataAvailable -= DataAvailableHandlerXP2;
                Xdevice2.Remove();
            }

            if (_pdevice2Enabled) {
                // ReSharper disable once DelegateSubtraction
                Pdevice2.Capture.DataAvailable -= DataAvailableHandlerXP2;
                Pdevice2.Remove();
            }

            // B shares DataAvailableHandlerXP1 with X1 and P1.
            if (_bdeviceEnabled) {
                // ReSharper disable once DelegateSubtraction
                Bdevice.Capture.DataAvailable -= DataAvailableHandlerXP1;
                Bdevice.Remove();
            }

            if (_ideviceEnabled) {
                // ReSharper disable once DelegateSubtraction
                Idevice.Capture.DataAvailable -= DataAvailableHandlerI;
                // ReSharper disable once DelegateSubtraction
                Idevice.Capture.SensorMemoryDataAvailable -= SensorMemoryDataAvailableHandlerI;
                Idevice.Remove();
            }

            if (_adeviceEnabled) {
                // ReSharper disable once DelegateSubtraction
                Adevice.Capture.DataAvailable -= DataAvailableHandlerA;
                Adevice.Remove();
            }

            if (_hdevice1Enabled) {
                // ReSharper disable once DelegateSubtraction
                Hdevice1.Capture.DataAvailable -= DataAvailableHandlerH1;
                // ReSharper disable once DelegateSubtraction
                Hdevice1.Capture.SensorMemoryDataAvailable -= SensorMemoryDataAvailableHandlerH;
                Hdevice1.Remove();
            }

            if (_hdevice2Enabled) {
                // ReSharper disable once DelegateSubtraction
                Hdevice2.Capture.DataAvailable -= DataAvailableHandlerH2;
                Hdevice2.Remove();
            }

            // The enabled flags are left set here; the next FindAndInitializeDevices call clears
            // them.
            GenerateStateChangedEvent(DeviceState.NotConnected);
        }

        /// <summary>
        /// Scan for connected devices and initializes them.
        /// </summary>
        private (bool[] bEnabledSensors, bool[] iEnabledSensors) FindAndInitializeDevices(bool searchWelvoRoDevices, bool searchInsoles, int systemId) {
            //Init devices
            _pdevice1Enabled = false;
            // Every flag and count is cleared first, so a device missing from this search leaves
            // no stale flag from the previous one.
            _pdevice2Enabled = false;
            _xdevice1Enabled = false;
            _xdevice2Enabled = false;
            _bdeviceEnabled = false;
            _ideviceEnabled = false;
            _adeviceEnabled = false;
            _hdevice1Enabled = false;
            _hdevice2Enabled = false;

            // The sensor counts and installed masks are set again below only for devices found
            // ready.
            _xpdevice1MaxSensorsNum = 0;
            _xpdevice2MaxSensorsNum = 0;
            _xpdevice1InstalledSensors = 0x00;
            _xpdevice2InstalledSensors = 0x00;
            _xpdevice1InstalledFootSwSensors = 0x00;
            _hdevice1InstalledSensors = 0x00;
            _hdevice2InstalledSensors = 0x00;

            bool[] bEnabledSensors = null;
            bool[] iEnabledSensors = null;

            // Slot search rule: the first receiver is searched at index 0, and its mode picks the
            // index for the second one. Master gives index 1 and MasterSlave gives index 2; for
            // each index, X2 is tried first and P2 only if X2 reports Undefined. For example, X1
            // MasterSlave with X2 Undefined leads to P2 being searched at index 2.
            Xdevice1.FindAndInitialize(_usbDevices, 0, out _xdevice1Enabled);

            //Mod_0 --> X1 only
            if (Xdevice1.Mode == DeviceMode.Master) {
                Xdevice2.FindAndInitialize(_usbDevices, 1, out _xdevice2Enabled);
                if (Xdevice2.Mode == DeviceMode.Undefined)
                    Pdevice2.FindAndInitialize(_usbDevices, 1, out _pdevice2Enabled);
            }

            //Mod_1_2 --> X1 & X2
            if (Xdevice1.Mode == DeviceMode.MasterSlave) {
                Xdevice2.FindAndInitialize(_usbDevices, 2, out _xdevice2Enabled);
                if (Xdevice2.Mode == DeviceMode.Undefined)
                    Pdevice2.FindAndInitialize(_usbDevices, 2, out _pdevice2Enabled);
            }

            // P1 is searched only when X1 reports Undefined, and it follows the same index rule
            // for the second slot.
            if (Xdevice1.Mode == DeviceMode.Undefined) {

                Pdevice1.FindAndInitialize(_usbDevices, 0, out _pdevice1Enabled);

                //Mod_0 --> P1 only
                if (Pdevice1.Mode == DeviceMode.Master) {
                    Xdevice2.FindAndInitialize(_usbDevices, 1, out _xdevice2Enabled);
                    if (Xdevice2.Mode == DeviceMode.Undefined)
                        Pdevice2.FindAndInitialize(_usbDevices, 1, out _pdevice2Enabled);
                }

                //Mod_1_2 --> P1 & P2
                if (Pdevice1.Mode == DeviceMode.MasterSlave) {
                    Xdevice2.FindAndInitialize(_usbDevices, 2, out _xdevice2Enabled);
                    if (Xdevice2.Mode == DeviceMode.Undefined) {
                        Pdevice2.FindAndInitialize(_usbDevices, 2, out _pdevice2Enabled);
                    }
                }
            }

            // The H hubs are searched as the receivers are: hub 1 first, then hub 2 under the
            // index that hub 1's mode leaves for it.
            Hdevice1.FindAndInitialize(_usbDevices, 0, out _hdevice1Enabled);
            // If Hdevice1 reports neither Master nor MasterSlave, Hdevice2 is not searched and
            // _hdevice2Enabled stays false.
            if (Hdevice1.Mode == DeviceMode.Master)
                Hdevice2.FindAndInitialize(_usbDevices, 1, out _hdevice2Enabled);
            if (Hdevice1.Mode == DeviceMode.MasterSlave)
                Hdevice2.FindAndInitialize(_usbDevices, 2, out _hdevice2Enabled);

            iEnabledSensors = Idevice.FindAndInitialize(out _ideviceEnabled, searchInsoles, systemId);
            for (int k = 0; k < 2; k++)
                _enabledInsole[k] = iEnabledSensors[k];

            //If we are connected to X or P sensors, we need Adevice to sync the start and stop
            if (_xdevice1Enabled || _pdevice1Enabled) {
                // A is searched only when a first-slot X or P device is enabled; a second-slot
                // device alone does not trigger it.
                if (NiDaqLibFinder.NiDaqLibAvailable) {
                    Adevice.FindAndInitialize(out _adeviceEnabled);
                }
            }

            //If there are no X or P devices we need to search for wireless sensors
            if ((!_xdevice1Enabled) && (!_pdevice1Enabled) && (!_xdevice2Enabled) && (!_pdevice2Enabled)) {
                // B is searched only when all four X/P flags are false, so bEnabledSensors stays
                // null otherwise. This also keeps B's later writes to the _xpdevice1 fields from
                // overlapping X1 or P1.
                bEnabledSensors = Bdevice.FindAndInitialize(out _bdeviceEnabled, searchWelvoRoDevices, systemId);
            }

            // X devices are accepted as ready in Idle or RemoteRecording; the other devices only
            // in Idle. A device that is enabled but not ready keeps its flag true but gets no
            // handlers, and its sensor count stays 0.
            if (_xdevice1Enabled) {
                if ((_xdevice1.State == DeviceState.Idle) || (_xdevice1.State == DeviceState.RemoteRecording)) {
                    // First-slot sensor count: 18 for X, 16 for P, 4 for B.
                    _xpdevice1MaxSensorsNum = 18;
                    _xpdevice1InstalledSensors = Xdevice1.InstalledSensors;
                    _xpdevice1InstalledFootSwSensors = Xdevice1.InstalledFootSwSensors;
                    Xdevice1.Capture.DataAvailable += DataAvailableHandlerXP1;
                    Xdevice1.Capture.SensorMemoryDataAvailable += WX_SensorMemoryDataAvailableHandler1;
                }
            }

            if (_pdevice1Enabled) {
                if (_pdevice1.State == DeviceState.Idle) {
                    _xpdevice1MaxSensorsNum = 16;
                    _xpdevice1InstalledSensors = Pdevice1.InstalledSensors;
                    _xpdevice1InstalledFootSwSensors = Pdevice1.InstalledFootSwSensors;
                    Pdevice1.Capture.DataAvailable += DataAvailableHandlerXP1;
                    Pdevice1.Capture.SensorMemoryDataAvailable += WP_SensorMemoryDataAvailableHandler1;
                }
            }

            // The second slot records no foot switch mask and hooks only DataAvailable, which
            // matches what RemoveDevices detaches.
            if (_xdevice2Enabled) {
                if ((_xdevice2.State == DeviceState.Idle) || (_xdevice2.State == DeviceState.RemoteRecording)) {
                    _xpdevice2MaxSensorsNum = 18;
                    _xpdevice2InstalledSensors = Xdevice2.InstalledSensors;
                    Xdevice2.Capture.DataAvailable += DataAvailableHandlerXP2;
                }
            }

            if (_pdevice2Enabled) {
                if (_pdevice2.State == DeviceState.Idle) {
                    _xpdevice2MaxSensorsNum = 16;
                    _xpdevice2InstalledSensors = Pdevice2.InstalledSensors;
                    Pdevice2.Capture.DataAvailable += DataAvailableHandlerXP2;
                }
            }

            if (_ideviceEnabled) {
                if (_idevice.State == DeviceState.Idle) {
                    Idevice.Capture.DataAvailable += DataAvailableHandlerI;
                    Idevice.Capture.SensorMemoryDataAvailable += SensorMemoryDataAvailableHandlerI;
                }
            }

            // B fills the first-slot XP fields and feeds the XP1 handler.
            if (_bdeviceEnabled) {
                if (_bdevice.State == DeviceState.Idle) {
                    _xpdevice1MaxSensorsNum = 4;
                    _xpdevice1InstalledSensors = Bdevice.InstalledSensors;
                    Bdevice.Capture.DataAvailable += DataAvailableHandlerXP1;
                }
            }

            if (_adeviceEnabled) {
                if (_adevice.State == DeviceState.Idle) {
                    Adevice.Capture.DataAvailable += DataAvailableHandlerA;
                }
            }

            // Only Hdevice1 gets the sensor-memory handler; Hdevice2 receives only data events.
            if (_hdevice1Enabled) {
                if (_hdevice1.State == DeviceState.Idle) {
                    _hdevice1InstalledSensors = Hdevice1.InstalledSensors;
                    Hdevice1.Capture.DataAvailable += DataAvailableHandlerH1;
                    Hdevice1.Capture.SensorMemoryDataAvailable += SensorMemoryDataAvailableHandlerH;
                }
            }

            if (_hdevice2Enabled) {
                if (_hdevice2.State == DeviceState.Idle) {
                    _hdevice2InstalledSensors = Hdevice2.InstalledSensors;
                    Hdevice2.Capture.DataAvailable += DataAvailableHandlerH2;
                }
            }
            return (bEnabledSensors, iEnabledSensors);
        }

        #region Private properties (Device instance)

        /// <summary>
        /// Each property only wraps its field, and the code uses the two forms interchangeably,
        /// such as _xdevice1.State next to Xdevice1.Capture.
        /// </summary>
        private IXDevice Xdevice1 { get => _xdevice1; set => _xdevice1 = value; }

        private IXDevice Xdevice2 { get => _xdevice2; set => _xdevice2 = value; }

        private IPDevice Pdevice1 { get => _pdevice1; set => _pdevice1 = value; }

        private IPDevice Pdevice2 { get => _pdevice2; set => _pdevice2 = value; }

        private IBDevice Bdevice { get => _bdevice; set => _bdevice = value; }

        private IADevice Adevice { get => _adevice; set => _adevice = value; }

        private IHDevice Hdevice1 { get => _hdevice1; set => _hdevice1 = value; }

        private IHDevice Hdevice2 { get => _hdevice2; set => _hdevice2 = value; }

        private IIDevice Idevice { get => _idevice; set => _idevice = value; }

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// The getter takes _codeLocker but the private setter does not, so writes rely on the
        /// caller already holding the lock or running before other threads start.
        /// </summary>
        public DeviceState State {
            get {
                lock (_codeLocker) {
                    return _daqDeviceState;
                }
            }
            private set {
                _daqDeviceState = value;
            }
        }

        /// <summary>
        /// First-slot errors take precedence over second-slot ones. Within a slot, later checks
        /// override earlier ones, so B overrides P1, which overrides X1. For example, X1 with error
        /// E and X2 with error F returns E, and no enabled device returns Success.
        /// </summary>
        public DeviceError InitialError {
            get {
                lock (_codeLocker) {
                    DeviceError errorP1 = DeviceError.Success;
                    DeviceError errorP2 = DeviceError.Success;
                                        
                    if (_xdevice1Enabled) {
                        errorP1 = Xdevice1.Error;
                    }
                    if (_pdevice1Enabled) {
                        errorP1 = Pdevice1.Error;
                    }
                    if (_xdevice2Enabled) {
                        errorP2 = Xdevice2.Error;
                    }
                    if (_pdevice2Enabled) {
                        errorP2 = Pdevice2.Error;
                    }
                    if (_bdeviceEnabled) {
                        errorP1 = Bdevice.Error;
                    }

                    if (errorP1 != DeviceError.Success) 
                        return errorP1;

                    if (errorP2 != DeviceError.Success) 
                        return errorP2;
                    return DeviceError.Success;
                }
            }
        }

        public List<IVersion> FirmwareVersion {
            get {
                lock (_codeLocker) {
                    List<IVersion> versions = new List<IVersion>();

                    if (_xdevice1Enabled) {
                        versions.Add(Xdevice1.FirmwareVersion);
                    } 
                    if (_pdevice1Enabled) {
                        versions.Add(Pdevice1.FirmwareVersion);
                    } 
                    if (_xdevice2Enabled) {
                        versions.Add(Xdevice2.FirmwareVersion);
                    } 
                    if (_pdevice2Enabled) {
                        versions.Add(Pdevice2.FirmwareVersion);
                    } 
                    if (_bdeviceEnabled) {
                        versions.Add(Bdevice.FirmwareVersion);
                    }
                    if (_ideviceEnabled) {
                        versions.Add(Idevice.FirmwareVersion);
                    }
                    if (_adeviceEnabled) {
                        versions.Add(Adevice.FirmwareVersion);
                    }
                    if (_hdevice1Enabled) {
                        versions.Add(Hdevice1.FirmwareVersion);
                    }
                    if (_hdevice2Enabled) {
                        versions.Add(Hdevice2.FirmwareVersion);
                    }

                    // Empty when no device is enabled.
                    return versions;
                }
            }
        }

        #endregion
    }
}
