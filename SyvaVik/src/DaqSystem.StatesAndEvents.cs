/*
 * Works out the combined system state from the states of the enabled devices, copies each incoming
 * block of device data into per-device ring buffers, and passes sensor-memory downloads on to the
 * public events. After a command, a GetStateAfter… method collects the states of the relevant
 * enabled devices and sets State when they all agree; StateChanged is then raised on a background
 * thread, but only when the state differs from the last one raised. The data handlers share
 * _dataAvailableHandlersLocker. Each writes scans at its own wrapping write index, records the
 * ring slot of any start or stop trigger, and may then call SynchronizeDataFromDevices. USB attach
 * or detach and accessory connection changes take _codeLocker and rebuild the device set in a
 * fixed order: remove the devices, search again, then recompute the state and raise the event.
 */
using System;
using System.Collections.Generic;
using SyvaVik.Common;
using SyvaVik.Common.Definitions;
using SyvaVik.Interfaces;
using System.Threading;
using CyUSB;
using SyvaVik.Sys;
using System.Windows.Forms;

namespace SyvaVik
{
    public partial class DaqSystem : IDaqSystem, IDisposable
    {
        #region Private declarations

        /// <summary>
        /// Filters and dispatches state notifications. The last state raised is kept in
        /// _prevDeviceState, so two calls in a row with Idle produce one event. Each real change
        /// starts its own background thread, so the caller returns without waiting for subscribers;
        /// it may be holding _codeLocker or a data lock.
        /// </summary>
        private void GenerateStateChangedEvent(DeviceState state)
        {
            // Makes the compare-and-update of _prevDeviceState atomic, so two threads reporting
            // the same new state at once cannot both get past the check and raise it twice.
            lock (GenerateStateChangedEventLocher)
            {
                // The comparison is against the last state raised, not against State. A State
                // assignment made with generateEvent false does not move _prevDeviceState, so a
                // later call with that same state still raises.
                if (state != this._prevDeviceState)
                {
                    // Updated before the thread starts, so a repeat call that arrives while the
                    // event is still pending is already filtered out.
                    this._prevDeviceState = state;

                    // call
                    Thread t1 = new Thread(TriggerDeviceStateChangedEvent);
                    // A background thread does not keep the process alive when the application
                    // exits during a pending notification.
                    t1.IsBackground = true;
                    t1.Priority = ThreadPriority.Normal;
                    // The state is boxed into the thread's object parameter and cast back in
                    // TriggerDeviceStateChangedEvent. Each change gets its own thread; the lock
                    // there lets only one thread call the handlers at a time, but it does not fix
                    // the order in which the threads reach it.
                    t1.Start(state);
                }
            }
        }

        #endregion

        #region State after commands

        /// <summary>
        /// The states of the devices the search enabled, in search order.
        /// </summary>
        private List<DeviceState> EnabledDeviceStates()
        {
            // The order of the list follows the device search order. The callers only use Contains
            // or Exists on it, so the order does not affect any result here.
            var states = new List<DeviceState>();
            if (_xdevice1Enabled) states.Add(Xdevice1.State);
            if (_xdevice2Enabled) states.Add(Xdevice2.State);
            if (_pdevice1Enabled) states.Add(Pdevice1.State);
            if (_pdevice2Enabled) states.Add(Pdevice2.State);
            if (_bdeviceEnabled) states.Add(Bdevice.State);
            if (_ideviceEnabled) states.Add(Idevice.State);
            if (_adeviceEnabled) states.Add(Adevice.State);
            if (_hdevice1Enabled) states.Add(Hdevice1.State);
            if (_hdevice2Enabled) states.Add(Hdevice2.State);
            // Returns an empty list when no device is enabled. ReachState then refuses the state,
            // and GetStateAfterSearchAndInitializing chooses NotConnected.
            return states;
        }

        /// <summary>
        /// The system takes the expected state when every given device has reached it, and keeps
        /// its state otherwise. No device reaches nothing.
        /// </summary>
        private bool ReachState(List<DeviceState> states, DeviceState expected, bool generateEvent)
        {
            // Exists returns true as soon as one state differs. Example: states {Capturing, Idle}
            // with expected Capturing finds Idle, so the method returns false, State stays as it
            // was and no event is raised. The Count check comes first because Exists on an empty
            // list is false, and without the check the system would take the state with no device
            // behind it.
            if (states.Count == 0 || states.Exists(s => s != expected))
                return false;
            // State is assigned whether or not an event is wanted; generateEvent only decides
            // whether a notification follows.
            State = expected;
            if (generateEvent)
                GenerateStateChangedEvent(expected);
            // True tells the caller that every device in the list reports the expected state.
            return true;
        }

        /// <summary>
        /// After a search the system is Idle when a device is ready, and NotConnected otherwise.
        /// </summary>
        private void GetStateAfterSearchAndInitializing(bool generateEvent)
        {
            // Unlike ReachState, one ready device is enough: X1 Idle with P1 NotConnected gives
            // Idle. State is assigned even when it is unchanged, and a repeat is then filtered by
            // _prevDeviceState inside GenerateStateChangedEvent.
            State = EnabledDeviceStates().Contains(DeviceState.Idle) ? DeviceState.Idle : DeviceState.NotConnected;
            if (generateEvent)
                GenerateStateChangedEvent(State);
        }

        /// <summary>
        /// Capturing is taken only when every enabled device, of all nine kinds, reports Capturing;
        /// otherwise the method returns false and State is left as it was.
        /// </summary>
        private bool GetStateAfterStartCapturing(bool generateEvent)
        {
            return ReachState(EnabledDeviceStates(), DeviceState.Capturing, generateEvent);
        }

        /// <summary>
        /// Idle after a stop is likewise taken only when every enabled device reports Idle. A
        /// single device still capturing keeps the previous system state.
        /// </summary>
        private bool GetStateAfterStopCapturing(bool generateEvent)
        {
            return ReachState(EnabledDeviceStates(), DeviceState.Idle, generateEvent);
        }

        /// <summary>
        /// Only the X and P receivers and the insole dongle have a recording state; the other
        /// devices are not asked.
        /// </summary>
        private List<DeviceState> RecordingDeviceStates()
        {
            // B, A, H1 and H2 are left out, so their states can neither block nor satisfy a
            // recording state. If only those are enabled the list is empty and recording states
            // are never reached.
            var states = new List<DeviceState>();
            if (_xdevice1Enabled) states.Add(Xdevice1.State);
            if (_xdevice2Enabled) states.Add(Xdevice2.State);
            if (_pdevice1Enabled) states.Add(Pdevice1.State);
            if (_pdevice2Enabled) states.Add(Pdevice2.State);
            if (_ideviceEnabled) states.Add(Idevice.State);
            return states;
        }

        /// <summary>
        /// RemoteRecording is reached only when all enabled X and P receivers and the insole dongle
        /// report it.
        /// </summary>
        private bool GetStateAfterStartSensorMemoryRecording(bool generateEvent)
        {
            return ReachState(RecordingDeviceStates(), DeviceState.RemoteRecording, generateEvent);
        }

        /// <summary>
        /// Stopping recording returns to Idle only when the same five possible devices are all Idle
        /// again.
        /// </summary>
        private bool GetStateAfterStopSensorMemoryRecording(bool generateEvent)
        {
            return ReachState(RecordingDeviceStates(), DeviceState.Idle, generateEvent);
        }

        /// <summary>
        /// The P receivers read the sensor memory.
        /// </summary>
        private List<DeviceState> PDeviceStates()
        {
            // An empty list, when neither P receiver is enabled, makes both reading checks return
            // false.
            var states = new List<DeviceState>();
            if (_pdevice1Enabled) states.Add(Pdevice1.State);
            if (_pdevice2Enabled) states.Add(Pdevice2.State);
            return states;
        }

        /// <summary>
        /// ReadingSensorMemory needs every enabled P receiver to report it. The X devices are not
        /// consulted, even when they are enabled.
        /// </summary>
        private bool WP_GetStateAfterStartSensorMemoryReading(bool generateEvent)
        {
            return ReachState(PDeviceStates(), DeviceState.ReadingSensorMemory, generateEvent);
        }

        /// <summary>
        /// Idle after reading is judged on the P receivers alone, so the system can become Idle
        /// while another device is in a different state.
        /// </summary>
        private bool WP_GetStateAfterStopSensorMemoryReading(bool generateEvent)
        {
            return ReachState(PDeviceStates(), DeviceState.Idle, generateEvent);
        }

        #endregion

        #region Event triggers

        /// <summary>
        /// Runs on the thread started by GenerateStateChangedEvent, so subscribers are called off
        /// the caller's thread and may need to marshal to the UI themselves.
        /// </summary>
        private void TriggerDeviceStateChangedEvent(object state)
        {
            // Serializes subscriber calls, so two pending state threads never run the handlers at
            // the same time.
            lock (TriggerDeviceStateChangedEventLocher)
            {
                //
                // Trigger event
                if ((StateChanged != null) && (!IsDisposing))
                {
                    // The boxed parameter is cast back to DeviceState. The IsDisposing check in
                    // the condition above drops a notification that arrives while the object is
                    // being torn down.
                    StateChanged(this, new DeviceStateChangedEventArgs((DeviceState)state));
                }

                // do events (needed before one can print inside call-backs, otherwise deadlock)
                Application.DoEvents();
            }
        }

        #endregion

        //
        // data available handlers

        #region 

        internal void DataAvailableHandlerXP1(object sender, DataAvailableEventArgs e)
        {
            // All data handlers share this lock, so blocks from different devices are copied one
            // at a time, and SynchronizeDataFromDevices never runs while another handler is
            // writing a ring.
            lock (_dataAvailableHandlersLocker)
            {
                // scans (2kHz)
                for (int scanIndex = 0; scanIndex < e.ScanNumber; scanIndex++)
                {
                    //////////////
                    // trigger if any
                    if (e.StartTriggerDetected && scanIndex == e.StartTriggerScan)
                    {
                        // The trigger is stored as the ring slot its scan is about to take.
                        // Example: write index 19998 and a trigger at scanIndex 3 gives 19998,
                        // 19999, wrap, 0, then 1, so slot 1 is recorded.
                        _startTriggerXP1SyncBufferScan = _dataSyncBufferXP1WriteIndex;
                        _startTriggerXP1Detected = true;
                    }
                    if (e.StopTriggerDetected && scanIndex == e.StopTriggerScan)
                    {
                        _stopTriggerXP1SyncBufferScan = _dataSyncBufferXP1WriteIndex;
                        // This handler only ever sets the detected flags to true; it never clears
                        // them.
                        _stopTriggerXP1Detected = true;
                    }
                    //////////////

                    // sensors (36, ENGINEERING_UNITS)
                    for (int sensorIndex = 0; sensorIndex < _xpdevice1MaxSensorsNum; sensorIndex++)
                    {
                        // Only the first _xpdevice1MaxSensorsNum sensor rows are written; rows
                        // above that count are not touched by this handler.
                        _dataSyncBufferXP1.Samples[sensorIndex, _dataSyncBufferXP1WriteIndex] = e.EmgSamples[sensorIndex, scanIndex];
                        // The IMU, accelerometer, gyroscope and magnetometer channels share the
                        // same write index as the EMG sample, so every channel array stays aligned
                        // scan by scan.
                        for (int imuIndex = 0; imuIndex < 4; imuIndex++)
                        {
                            _dataSyncBufferXP1.ImuSamples[sensorIndex, imuIndex, _dataSyncBufferXP1WriteIndex] = e.ImuSamples[sensorIndex, imuIndex, scanIndex];
                        }
                        for (int accelerometerIndex = 0; accelerometerIndex < 3; accelerometerIndex++)
                        {
                            _dataSyncBufferXP1.AccelerometerSamples[sensorIndex, accelerometerIndex, _dataSyncBufferXP1WriteIndex] = e.AccelerometerSamples[sensorIndex, accelerometerIndex, scanIndex];
                        }
                        for (int gyroIndex = 0; gyroIndex < 3; gyroIndex++)
                        {
                            _dataSyncBufferXP1.GyroscopeSamples[sensorIndex, gyroIndex, _dataSyncBufferXP1WriteIndex] = e.GyroscopeSamples[sensorIndex, gyroIndex, scanIndex];
                        }
                        for (int magnetometerIndex = 0; magnetometerIndex < 3; magnetometerIndex++)
                        {
                            _dataSyncBufferXP1.MagnetometerSamples[sensorIndex, magnetometerIndex, _dataSyncBufferXP1WriteIndex] = e.MagnetometerSamples[sensorIndex, magnetometerIndex, scanIndex];
                        }
                    }
                    // foot switches (2, ENGINEERING_UNITS)
                    _dataSyncBufferXP1.RemoteControlEvents[_dataSyncBufferXP1WriteIndex] = e.RemoteControlEvents[scanIndex];
                    // Written at the same slot as the remote control event, so per-scan flags line
                    // up with the sensor data.
                    _dataSyncBufferXP1.Reserved_A[_dataSyncBufferXP1WriteIndex] = e.Reserved_A[scanIndex];
                    // foot switch (2)
                    for (int footSwitchIndex = 0; footSwitchIndex < 2; footSwitchIndex++)
                    {
                        // Each of the two foot switches has four raw sensor channels plus one
                        // processed sample per scan.
                        for (int footSwitchSensorIndex = 0; footSwitchSensorIndex < 4; footSwitchSensorIndex++)
                        {
                            _dataSyncBufferXP1.FootSwRawSamples[footSwitchIndex, footSwitchSensorIndex, _dataSyncBufferXP1WriteIndex] = e.FootSwRawSamples[footSwitchIndex, footSwitchSensorIndex, scanIndex];
                        }
                        // The processed foot switch value sits at the same slot as its four raw
                        // values.
                        _dataSyncBufferXP1.FootSwSamples[footSwitchIndex, _dataSyncBufferXP1WriteIndex] = e.FootSwSamples[footSwitchIndex, scanIndex];
                    }

                    // update index for next fill
                    _dataSyncBufferXP1WriteIndex++;
                    // The write index is advanced once per scan, after all channels are written.
                    // It wraps after slot 19999, so the ring holds the latest 20000 scans and new
                    // data overwrites the oldest.
                    if (_dataSyncBufferXP1WriteIndex == 20000)
                    {
                        _dataSyncBufferXP1WriteIndex = 0;
                    }

                }
                // sensor states (36)
                for (int sensorIndex = 0; sensorIndex < _xpdevice1MaxSensorsNum; sensorIndex++)
                {
                    // States are copied once per block, not per scan, so only the values from the
                    // latest block are kept.
                    _dataSyncBufferXP1.SensorStates[sensorIndex] = e.SensorStates[sensorIndex];
                }
                // foot switch states (2)
                for (int footSwitchIndex = 0; footSwitchIndex < 2; footSwitchIndex++)
                {
                    // Foot switch states are likewise per block; the last block wins.
                    _dataSyncBufferXP1.FootSwSensorStates[footSwitchIndex] = e.FootSwSensorStates[footSwitchIndex];
                }

                // insole data (pressure sensors: 2kHz; imu: 500Hz)
                if (_insoleRFProtocol == InsoleRfProtocol.PROPRIETARY_PROTOCOL)
                {
                    // scans (2kHz)
                    for (int insoleScanIndex = 0; insoleScanIndex < e.InsoleScanNumber; insoleScanIndex++)
                    {
                        //////////////
                        // trigger if any
                        if (e.StartInsoleTriggerDetected && insoleScanIndex == e.StartInsoleTriggerScan)
                        {
                            // Under the proprietary protocol the insole data arrives inside this
                            // receiver's event and is written here, while DataAvailableHandlerI
                            // returns early for that protocol. Each protocol therefore has exactly
                            // one writer for the insole rings.
                            _startTriggerISyncBufferScan = _dataSyncBufferIWriteIndex;
                            _startTriggerIDetected = true;
                        }
                        if (e.StopInsoleTriggerDetected && insoleScanIndex == e.StopInsoleTriggerScan)
                        {
                            _stopTriggerISyncBufferScan = _dataSyncBufferIWriteIndex;
                            _stopTriggerIDetected = true;
                        }
                        //////////////
                        // sensors (left pressure, right pressure: 64 (16x4), ENGINEERING_UNITS)
                        for (int insoleIndex = 0; insoleIndex < 2; insoleIndex++)
                        {
                            for (int insoleSensorIndex = 0; insoleSensorIndex < 16 * 4; insoleSensorIndex++)
                            {
                                // Each insole carries 16*4 = 64 pressure channels per scan, copied
                                // for the left and right insole at the same slot.
                                _dataSyncBufferI.InsoleSamples[insoleIndex, insoleSensorIndex, _dataSyncBufferIWriteIndex] = e.InsoleSamples[insoleIndex, insoleSensorIndex, insoleScanIndex];
                            }
                        }
                        // Reserved_B follows the insole write index, not the XP1 index.
                        _dataSyncBufferI.Reserved_B[_dataSyncBufferIWriteIndex] = e.Reserved_B[insoleScanIndex];

                        // update index for next fill
                        _dataSyncBufferIWriteIndex++;
                        // The insole ring has its own index because its scans are counted by
                        // InsoleScanNumber, separately from the receiver's ScanNumber; it wraps at
                        // 20000 in the same way.
                        if (_dataSyncBufferIWriteIndex == 20000)
                        {
                            _dataSyncBufferIWriteIndex = 0;
                        }
                    }
                    // scan states (left, right)
                    for (int insoleIndex = 0; insoleIndex < 2; insoleIndex++)
                    {
                        // The left and right insole states are per block, overwritten by each new
                        // block.
                        _dataSyncBufferI.InsoleStates[insoleIndex] = e.InsoleStates[insoleIndex];
                    }
                    
                    // imu scans (500Hz)
                    for (int insoleImuScanIndex = 0; insoleImuScanIndex < e.InsoleImuScanNumber; insoleImuScanIndex++)
                    {
                        //////////////
                        // trigger if any
                        if (e.StartInsoleImuTriggerDetected && insoleImuScanIndex == e.StartInsoleImuTriggerScan)
                        {
                            // The insole IMU ring has its own index because IMU scans come at the
                            // lower rate counted by InsoleImuScanNumber, so its slots do not match
                            // the pressure ring's slots.
                            _startTriggerIImuSyncBufferScan = _dataSyncBufferIImuWriteIndex;
                            _startTriggerIImuDetected = true;
                        }
                        if (e.StopInsoleImuTriggerDetected && insoleImuScanIndex == e.StopInsoleImuTriggerScan)
                        {
                            _stopTriggerIImuSyncBufferScan = _dataSyncBufferIImuWriteIndex;
                            _stopTriggerIImuDetected = true;
                        }
                        //////////////

                        // imus (left: 16x4, right: 16x4, ENGINEERING_UNITS) & accels (x, y, z, ENGINEERING_UNITS) & gyros (x, y, z, ENGINEERING_UNITS)
                        for (int insoleIndex = 0; insoleIndex < 2; insoleIndex++)
                        {
                            for (int imuChannel = 0; imuChannel < 4; imuChannel++)
                            {
                                // Four IMU channels per insole are copied at the IMU write index.
                                _dataSyncBufferIImu.InsoleImuSamples[insoleIndex, imuChannel, _dataSyncBufferIImuWriteIndex] = e.InsoleImuSamples[insoleIndex, imuChannel, insoleImuScanIndex];
                            }
                            // acc. and gyr. axes (R,K)
                            for (int imuAxis = 0; imuAxis < 3; imuAxis++)
                            {
                                // The accelerometer and gyroscope share the axis loop and the IMU
                                // slot, keeping both sensors aligned with the IMU channels.
                                _dataSyncBufferIImu.InsoleAccelerometerSamples[insoleIndex, imuAxis, _dataSyncBufferIImuWriteIndex] = e.InsoleAccelerometerSamples[insoleIndex, imuAxis, insoleImuScanIndex];
                                _dataSyncBufferIImu.InsoleGyroscopeSamples[insoleIndex, imuAxis, _dataSyncBufferIImuWriteIndex] = e.InsoleGyroscopeSamples[insoleIndex, imuAxis, insoleImuScanIndex];
                            }
                        }
                        // update index for next fill
                        _dataSyncBufferIImuWriteIndex++;
                        // Wraps at 20000 independently of the pressure and receiver rings.
                        if (_dataSyncBufferIImuWriteIndex == 20000)
                        {
                            _dataSyncBufferIImuWriteIndex = 0;
                        }
                    }
                }

                ////////////
                // sensor utils
                this._dataSyncBufferXP1.SensorUSBLostPackets = e.UsbLostPackets;
                // The utility values are overwritten per block, so only the latest transfer rate
                // and loss counts remain.
                this._dataSyncBufferXP1.DataTransferRate = e.DataTransferRate;
                this._dataSyncBufferXP1.UsbLowPerformance = e.UsbLowPerformance;
                // All utility fields are set before SynchronizeDataFromDevices runs under the same
                // lock, so it sees this block's values.
                this._dataSyncBufferXP1.RemoteControlState = e.RemoteControlState;

                // sync
                SynchronizeDataFromDevices();
            }
        }

        /// <summary>
        /// Mirrors DataAvailableHandlerXP1 for the second receiver. It writes into
        /// _dataSyncBufferXP2 with its own write index and _xpdevice2MaxSensorsNum, and has no
        /// insole section.
        /// </summary>
        internal void DataAvailableHandlerXP2(object sender, DataAvailableEventArgs e)
        {
            // This is the same lock as XP1's, so the two receivers' blocks never interleave, and
            // neither can run SynchronizeDataFromDevices while the other is mid-copy.
            lock (_dataAvailableHandlersLocker)
            {

                // scans (2kHz)
                for (int scanIndex = 0; scanIndex < e.ScanNumber; scanIndex++)
                {
                    //////////////
                    // trigger if any
                    if (e.StartTriggerDetected && scanIndex == e.StartTriggerScan)
                    {
                        // Records the XP2 ring slot of the start trigger scan, worked out the same
                        // way as the XP1 example.
                        _startTriggerXP2SyncBufferScan = _dataSyncBufferXP2WriteIndex;
                        _startTriggerXP2Detected = true;
                    }
                    //////////////

                    // sensors (36, ENGINEERING_UNITS)
                    for (int sensorIndex = 0; sensorIndex < _xpdevice2MaxSensorsNum; sensorIndex++)
                    {
                        // Rows at or above _xpdevice2MaxSensorsNum are not written.
                        _dataSyncBufferXP2.Samples[sensorIndex, _dataSyncBufferXP2WriteIndex] = e.EmgSamples[sensorIndex, scanIndex];
                        for (int imuIndex = 0; imuIndex < 4; imuIndex++)
                        {
                            _dataSyncBufferXP2.ImuSamples[sensorIndex, imuIndex, _dataSyncBufferXP2WriteIndex] = e.ImuSamples[sensorIndex, imuIndex, scanIndex];
                        }
                        for (int accelerometerIndex = 0; accelerometerIndex < 3; accelerometerIndex++)
                        {
                            _dataSyncBufferXP2.AccelerometerSamples[sensorIndex, accelerometerIndex, _dataSyncBufferXP2WriteIndex] = e.AccelerometerSamples[sensorIndex, accelerometerIndex, scanIndex];
                        }
                        for (int gyroIndex = 0; gyroIndex < 3; gyroIndex++)
                        {
                            _dataSyncBufferXP2.GyroscopeSamples[sensorIndex, gyroIndex, _dataSyncBufferXP2WriteIndex] = e.GyroscopeSamples[sensorIndex, gyroIndex, scanIndex];
                        }
                        for (int magnetometerIndex = 0; magnetometerIndex < 3; magnetometerIndex++)
                        {
                            _dataSyncBufferXP2.MagnetometerSamples[sensorIndex, magnetometerIndex, _dataSyncBufferXP2WriteIndex] = e.MagnetometerSamples[sensorIndex, magnetometerIndex, scanIndex];
                        }
                    }
                    // foot switches (2, ENGINEERING_UNITS)
                    _dataSyncBufferXP2.RemoteControlEvents[_dataSyncBufferXP2WriteIndex] = e.RemoteControlEvents[scanIndex];
                    // Reserved_A is stored at the XP2 slot alongside the remote control event.
                    _dataSyncBufferXP2.Reserved_A[_dataSyncBufferXP2WriteIndex] = e.Reserved_A[scanIndex];
                    // foot switch (2)
                    for (int footSwitchIndex = 0; footSwitchIndex < 2; footSwitchIndex++)
                    {
                        // Four raw channels per foot switch, as in the XP1 copy.
                        for (int footSwitchSensorIndex = 0; footSwitchSensorIndex < 4; footSwitchSensorIndex++)
                        {
                            _dataSyncBufferXP2.FootSwRawSamples[footSwitchIndex, footSwitchSensorIndex, _dataSyncBufferXP2WriteIndex] = e.FootSwRawSamples[footSwitchIndex, footSwitchSensorIndex, scanIndex];
                        }
                        // The processed foot switch sample shares the slot of its raw values.
                        _dataSyncBufferXP2.FootSwSamples[footSwitchIndex, _dataSyncBufferXP2WriteIndex] = e.FootSwSamples[footSwitchIndex, scanIndex];
                    }

                    // update index for next fill
                    _dataSyncBufferXP2WriteIndex++;
                    // The XP2 ring also holds 20000 scans and wraps independently of XP1's, so the
                    // two indices only match if both have received the same number of scans.
                    if (_dataSyncBufferXP2WriteIndex == 20000)
                    {
                        _dataSyncBufferXP2WriteIndex = 0;
                    }

                }
                // sensor states (36)
                for (int sensorIndex = 0; sensorIndex < _xpdevice2MaxSensorsNum; sensorIndex++)
                {
                    // Per-block sensor states; the latest block wins.
                    _dataSyncBufferXP2.SensorStates[sensorIndex] = e.SensorStates[sensorIndex];
                }
                // foot switch states (2)
                for (int footSwitchIndex = 0; footSwitchIndex < 2; footSwitchIndex++)
                {
                    // The foot switch states for XP2 are also per block.
                    _dataSyncBufferXP2.FootSwSensorStates[footSwitchIndex] = e.FootSwSensorStates[footSwitchIndex];
                }

                ////////////
                // sensor utils
                this._dataSyncBufferXP2.SensorUSBLostPackets = e.UsbLostPackets;
                // As for XP1, the utility values are written before the sync call, under the lock.
                this._dataSyncBufferXP2.DataTransferRate = e.DataTransferRate;
                this._dataSyncBufferXP2.UsbLowPerformance = e.UsbLowPerformance;
                this._dataSyncBufferXP2.RemoteControlState = e.RemoteControlState;

                // sync
                SynchronizeDataFromDevices();
            }
        }

        /// <summary>
        /// Copies analog blocks into their own ring of 20000 scans. It ends without calling
        /// SynchronizeDataFromDevices.
        /// </summary>
        internal void DataAvailableHandlerA(object sender, DataAvailableEventArgs e)
        {
            // The shared lock keeps analog writes from overlapping the sync run by another
            // handler.
            lock (_dataAvailableHandlersLocker)
            {
                // analogs (500Hz)
                float[,] analogSamples = e.AnalogSamples;
                // scans (500Hz)
                for (int analogScanIndex = 0; analogScanIndex < e.AnalogScanNumber; analogScanIndex++)
                {
                    //////////////
                    // trigger if any
                    if (e.StartAnalogTriggerDetected && analogScanIndex == e.StartAnalogTriggerScan)
                    {
                        // Example: write index 19999 and a trigger at analogScanIndex 1 records
                        // slot 0, since the index wraps after the first scan.
                        _startTriggerASyncBufferScan = _dataSyncBufferAWriteIndex;
                        _startTriggerADetected = true;
                    }
                    if (e.StopAnalogTriggerDetected && analogScanIndex == e.StopAnalogTriggerScan)
                    {
                        _stopTriggerASyncBufferScan = _dataSyncBufferAWriteIndex;
                        _stopTriggerADetected = true;
                    }
                    //////////////
                    // analogs (16 local (4x4 L/R feet), 16 auxiliary(4x4), ENGINEERING_UNITS)
                    for (int analogChannelIndex = 0; analogChannelIndex < 32; analogChannelIndex++)
                    {
                        // All 32 channels of one scan go to the same slot; analogSamples is just a
                        // local reference to the event's array.
                        _dataSyncBufferA.AnalogSamples[analogChannelIndex, _dataSyncBufferAWriteIndex] = analogSamples[analogChannelIndex, analogScanIndex];
                    }
                    // update index for next fill
                    _dataSyncBufferAWriteIndex++;
                    // The analog ring wraps at 20000 like the others, but at its own scan rate.
                    if (_dataSyncBufferAWriteIndex == 20000)
                    {
                        _dataSyncBufferAWriteIndex = 0;
                    }
                }
                // analog scan states (32)
                for (int analogChannelIndex = 0; analogChannelIndex < 32; analogChannelIndex++)
                {
                    // One state per analog channel, replaced by each block.
                    _dataSyncBufferA.AnalogStates[analogChannelIndex] = e.AnalogStates[analogChannelIndex];
                }

            }
        }

        /// <summary>
        /// Handles insole data that arrives through the dongle's own event. It writes the same
        /// rings that DataAvailableHandlerXP1 fills under the proprietary protocol.
        /// </summary>
        internal void DataAvailableHandlerI(object sender, DataAvailableEventArgs e)
        {
            lock (_dataAvailableHandlersLocker)
            {
                // Under the proprietary protocol the insole data is written by
                // DataAvailableHandlerXP1, so this handler leaves at once to avoid writing the
                // same rings twice. Because the return is inside the lock statement, the lock is
                // released.
                if (_insoleRFProtocol == InsoleRfProtocol.PROPRIETARY_PROTOCOL)
                {
                    return;
                }
                // scans (2kHz)
                for (int insoleScanIndex = 0; insoleScanIndex < e.InsoleScanNumber; insoleScanIndex++)
                {
                    //////////////
                    // trigger if any
                    if (e.StartInsoleTriggerDetected && insoleScanIndex == e.StartInsoleTriggerScan)
                    {
                        // Records the insole ring slot of the start trigger before the scan is
                        // written.
                        _startTriggerISyncBufferScan = _dataSyncBufferIWriteIndex;
                        _startTriggerIDetected = true;
                    }
                    if (e.StopInsoleTriggerDetected && insoleScanIndex == e.StopInsoleTriggerScan)
                    {
                        // The stop trigger slot and flag, in the same way.
                        _stopTriggerISyncBufferScan = _dataSyncBufferIWriteIndex;
                        _stopTriggerIDetected = true;
                    }
                    //////////////
                    // sensors (left pressure, right pressure: 64 (16x4), ENGINEERING_UNITS)
                    for (int insoleIndex = 0; insoleIndex < 2; insoleIndex++)
                    {
                        for (int insoleSensorIndex = 0; insoleSensorIndex < 16 * 4; insoleSensorIndex++)
                        {
                            // Copies the 64 pressure channels of each insole at the insole write
                            // index.
                            _dataSyncBufferI.InsoleSamples[insoleIndex, insoleSensorIndex, _dataSyncBufferIWriteIndex] = e.InsoleSamples[insoleIndex, insoleSensorIndex, insoleScanIndex];
                        }
                    }
                    // Reserved_B shares the insole slot.
                    _dataSyncBufferI.Reserved_B[_dataSyncBufferIWriteIndex] = e.Reserved_B[insoleScanIndex];
                    // update index for next fill
                    _dataSyncBufferIWriteIndex++;
                    // Wraps the insole index at 20000.
                    if (_dataSyncBufferIWriteIndex == 20000)
                    {
                        _dataSyncBufferIWriteIndex = 0;
                    }

                }

                // imu scans (500Hz)
                for (int insoleImuScanIndex = 0; insoleImuScanIndex < e.InsoleImuScanNumber; insoleImuScanIndex++)
                {
                    //////////////
                    // trigger if any
                    if (e.StartInsoleImuTriggerDetected && insoleImuScanIndex == e.StartInsoleImuTriggerScan)
                    {
                        // IMU triggers are stored against the IMU ring's own index.
                        _startTriggerIImuSyncBufferScan = _dataSyncBufferIImuWriteIndex;
                        _startTriggerIImuDetected = true;
                    }
                    if (e.StopInsoleImuTriggerDetected && insoleImuScanIndex == e.StopInsoleImuTriggerScan)
                    {
                        // The stop trigger for the IMU ring.
                        _stopTriggerIImuSyncBufferScan = _dataSyncBufferIImuWriteIndex;
                        _stopTriggerIImuDetected = true;
                    }
                    //////////////
                    // imus (left: 16x4, right: 16x4, ENGINEERING_UNITS) & accels (x, y, z, ENGINEERING_UNITS) & gyros (x, y, z, ENGINEERING_UNITS)
                    for (int insoleIndex = 0; insoleIndex < 2; insoleIndex++)
                    {
                        for (int imuChannel = 0; imuChannel < 4; imuChannel++)
                        {
                            // Four IMU channels per insole at the IMU slot.
                            _dataSyncBufferIImu.InsoleImuSamples[insoleIndex, imuChannel, _dataSyncBufferIImuWriteIndex] = e.InsoleImuSamples[insoleIndex, imuChannel, insoleImuScanIndex];
                        }
                        // acc. and gyr. axes (R,K)
                        for (int imuAxis = 0; imuAxis < 3; imuAxis++)
                        {
                            // The accelerometer and gyroscope axes are written together so they
                            // stay on the same slot.
                            _dataSyncBufferIImu.InsoleAccelerometerSamples[insoleIndex, imuAxis, _dataSyncBufferIImuWriteIndex] = e.InsoleAccelerometerSamples[insoleIndex, imuAxis, insoleImuScanIndex];
                            _dataSyncBufferIImu.InsoleGyroscopeSamples[insoleIndex, imuAxis, _dataSyncBufferIImuWriteIndex] = e.InsoleGyroscopeSamples[insoleIndex, imuAxis, insoleImuScanIndex];
                        }
                    }
                    // update index for next fill
                    _dataSyncBufferIImuWriteIndex++;
                    // Wraps the IMU index at 20000.
                    if (_dataSyncBufferIImuWriteIndex == 20000)
                    {
                        _dataSyncBufferIImuWriteIndex = 0;
                    }
                }
                // scan states (left, right)
                for (int insoleIndex = 0; insoleIndex < 2; insoleIndex++)
                {
                    // Insole states are copied after both scan loops, once per block.
                    _dataSyncBufferI.InsoleStates[insoleIndex] = e.InsoleStates[insoleIndex];
                }

                // sync
                if (_xdevice1Enabled || _pdevice1Enabled)
                {
                    // When X1 or P1 is enabled, this handler skips the sync;
                    // DataAvailableHandlerXP1 calls SynchronizeDataFromDevices at the end of each
                    // of its blocks.
                    return;
                }
                else
                {
                    // Throttles the sync to one block in every _insoleSynchronizeCounterRef + 1.
                    // Example: with a reference value of 3, a call with the counter at 0 syncs and
                    // sets it to 3, the next three calls count down 3 to 0, and the fifth syncs
                    // again.
                    if (_insoleSynchronizeCounter > 0)
                    {
                        _insoleSynchronizeCounter--;
                    }
                    else
                    {
                        SynchronizeDataFromDevices();
                        // The counter is reloaded only after a sync, so the skipped blocks are
                        // still written into the rings above.
                        _insoleSynchronizeCounter = _insoleSynchronizeCounterRef;
                    }
                }
            }
        }
        internal void DataAvailableHandlerH1(object sender, DataAvailableEventArgs e)
        {
        }
        internal void DataAvailableHandlerH2(object sender, DataAvailableEventArgs e)
        {
        }
        #endregion

        //
        //  sensor memory
        //

        #region

        internal void WP_SensorMemoryDataAvailableHandler1(object sender, WP_SensorMemoryDataAvailableEventArgs e)
        {
            // The arrays are always sized for 36 sensors, whatever _xpdevice1MaxSensorsNum is, so
            // subscribers get a fixed shape. With 16 enabled sensors, rows 16 to 35 are zero.
            float[,] emgSamples = new float[36, e.SamplesNumber];
            float[,,] imuSamples = new float[36, 4, e.SamplesNumber];
            float[,,] accelerometerSamples = new float[36, 3, e.SamplesNumber];
            float[,,] gyroscopeSamples = new float[36, 3, e.SamplesNumber];
            float[,,] magnetometerSamples = new float[36, 3, e.SamplesNumber];
            float[,] footSwSamples = new float[2, e.SamplesNumber];
            float[,,] footSwRawSamples = new float[2, 4, e.SamplesNumber];

            // States and loss counts are per download block, not per sample.
            short[] sensorStates = new short[36];
            short[] footSwSensorStates = new short[2];
            int[] sensorRfLostPackets = new int[36];
            int[] remoteControlRfLostPackets = new int[2];

            // The outer loop runs over samples and the inner loop over sensors, so the per-block
            // sensorStates entries are rewritten with the same value on every sample.
            for (int i = 0; i < e.SamplesNumber; i++)
            {
                // pattern per sample (2kHz)
                for (int j = 0; j < 36; j++)
                {
                    // Sensors below the receiver's count copy their data; the else branch writes
                    // zeros for every channel of the remaining rows.
                    if (j < _xpdevice1MaxSensorsNum)
                    {
                        // emg (uV)
                        emgSamples[j, i] = e.EmgSamples[j, i];
                        // emg state
                        sensorStates[j] = e.SensorStates[j];
                        // imus (16x4 local channels)
                        for (int k = 0; k < 4; k++)
                        {
                            // Four IMU channels per sensor are copied for this sample.
                            imuSamples[j, k, i] = e.ImuSamples[j, k, i];
                        }
                        // acc. axes
                        for (int k = 0; k < 3; k++)
                        {
                            // Three accelerometer axes.
                            accelerometerSamples[j, k, i] = e.AccelerometerSamples[j, k, i];
                        }
                        // gyr. axes
                        for (int k = 0; k < 3; k++)
                        {
                            // Three gyroscope axes.
                            gyroscopeSamples[j, k, i] = e.GyroscopeSamples[j, k, i];
                        }
                        // mag. axes
                        for (int k = 0; k < 3; k++)
                        {
                            // Three magnetometer axes.
                            magnetometerSamples[j, k, i] = e.MagnetometerSamples[j, k, i];
                        }
                    }
                    else
                    {
                        // emg (uV)
                        emgSamples[j, i] = 0;
                        // emg state
                        sensorStates[j] = 0;
                        // imus (16x4 local channels)
                        for (int k = 0; k < 4; k++)
                        {
                            // Padding rows get zero IMU channels.
                            imuSamples[j, k, i] = 0;
                        }
                        // acc. axes
                        for (int k = 0; k < 3; k++)
                        {
                            accelerometerSamples[j, k, i] = 0;
                        }
                        // gyr. axes
                        for (int k = 0; k < 3; k++)
                        {
                            gyroscopeSamples[j, k, i] = 0;
                        }
                        // mag. axes
                        for (int k = 0; k < 3; k++)
                        {
                            magnetometerSamples[j, k, i] = 0;
                        }
                    }
                }
                // pattern per sample (2kHz)
                for (int j = 0; j < 2; j++)
                {
                    // foot swich raw
                    for (int k = 0; k < 4; k++)
                    {
                        // Foot switch data is copied for both switches with no count limit.
                        footSwRawSamples[j, k, i] = e.FootSwRawSamples[j, k, i];
                    }
                    // foot switch state
                    footSwSamples[j, i] = e.FootSwSamples[j, i];
                    // The foot switch state is per block, rewritten on each sample.
                    footSwSensorStates[j] = e.FootSwSensorStates[j];
                }
            }
            // sensor rf lost packets
            for (int i = 0; i < 36; i++)
            {
                // Lost-packet counts are padded like the samples: e.SensorRfLostPackets is read
                // only below _xpdevice1MaxSensorsNum, and the remaining entries are zero.
                sensorRfLostPackets[i] = (i < _xpdevice1MaxSensorsNum) ? e.SensorRfLostPackets[i] : 0;
            }
            // remote control rf lost packets (not supported)
            for (int i = 0; i < 2; i++)
            {
                remoteControlRfLostPackets[i] = 0;
            }
            //
            // create data object & fire data memory available event
            WP_SensorMemoryDataAvailableEventArgs data = new WP_SensorMemoryDataAvailableEventArgs()
            {
                SamplesNumber = e.SamplesNumber,
                EmgSamples = emgSamples,
                ImuSamples = imuSamples,
                AccelerometerSamples = accelerometerSamples,
                GyroscopeSamples = gyroscopeSamples,
                MagnetometerSamples = magnetometerSamples,
                SensorStates = sensorStates,
                FootSwSamples = footSwSamples,
                FootSwRawSamples = footSwRawSamples,
                FootSwSensorStates = footSwSensorStates,

                TrialEnd = e.TrialEnd,
                SavedTrialsNumber = e.SavedTrialsNumber,
                SavedTrialsExtendedNumber = e.SavedTrialsExtendedNumber,
                TransferredSamplesInPercent = e.TransferredSamplesInPercent,
                CurrentTrialTransferredSamplesInPercent = e.CurrentTrialTransferredSamplesInPercent,

                CurrentTrial = e.CurrentTrial,
                CurrentExtendedTrial = e.CurrentExtendedTrial,

                // sensor utils
                DataTransferRate = e.DataTransferRate,
                UsbLostPackets = e.UsbLostPackets,
                SensorRfLostPackets = sensorRfLostPackets,
                RemoteControlRfLostPackets = remoteControlRfLostPackets,
                ErrorCode = e.ErrorCode,
            };
            //
            // memory data available event
            if ((WP_SensorMemoryDataAvailable != null) && (!IsDisposing))
            {
                // Raised synchronously on the handler's calling thread and outside any lock,
                // unlike StateChanged, which gets its own thread.
                WP_SensorMemoryDataAvailable(this, data);
            }
        }

        /// <summary>
        /// Passes the X receiver's memory event arguments straight through; subscribers receive the
        /// same object, with this system as the sender.
        /// </summary>
        internal void WX_SensorMemoryDataAvailableHandler1(object sender, WX_SensorMemoryDataAvailableEventArgs e)
        {
            // Trigger event
            if ((WX_SensorMemoryDataAvailable != null) && (!IsDisposing))
            {
                WX_SensorMemoryDataAvailable(this, e);
            }
        }

        /// <summary>
        /// The insole memory data is forwarded in the same way, unless the object is disposing.
        /// </summary>
        internal void SensorMemoryDataAvailableHandlerI(object sender, WI_SensorMemoryDataAvailableEventArgs e)
        {
            // Trigger event
            if ((WI_SensorMemoryDataAvailable != null) && (!IsDisposing))
            {
                WI_SensorMemoryDataAvailable(this, e);
            }
        }

        /// <summary>
        /// The H memory data is forwarded unchanged.
        /// </summary>
        internal void SensorMemoryDataAvailableHandlerH(object sender, WH_SensorMemoryDataAvailableEventArgs e)
        {
            // Trigger event
            if ((WH_SensorMemoryDataAvailable != null) && (!IsDisposing))
            {
                WH_SensorMemoryDataAvailable(this, e);
            }
        }
        #endregion


        //
        // USB Detached
        //

        #region 

        private void usbDevices_DeviceRemoved(object sender, EventArgs e)
        {
            // _codeLocker serializes device-set rebuilds with the connection handlers, so two
            // rebuilds never overlap.
            lock (_codeLocker)
            {
                // USB events fire for any device, so the rebuild runs only when the number of
                // managed devices changes. Plugging in an unrelated USB device leaves the count
                // the same and does nothing.
                int currentManagedUsbDevicesNumber = ComputeManagedUsbDeviceNumber(_usbDevices);
                if (this._managedUsbDevicesPreviousNumber != currentManagedUsbDevicesNumber)
                {
                    // The new count is stored before rebuilding, so an event that arrives later
                    // with the same count is ignored.
                    this._managedUsbDevicesPreviousNumber = currentManagedUsbDevicesNumber;

                    // Order matters: the old device objects are removed before the search creates
                    // new ones, and the state is recomputed only after the search.
                    RemoveDevices();
                    FindAndInitializeDevices(false, false, 0);
                    // With generateEvent true, a rebuild that ends Idle or NotConnected is
                    // reported, unless it equals the last state raised.
                    GetStateAfterSearchAndInitializing(true);
                }
            }
        }

        /// <summary>
        /// Attach follows the same count check and rebuild sequence as removal.
        /// </summary>
        private void usbDevices_DeviceAttached(object sender, EventArgs e)
        {
            lock (_codeLocker)
            {
                // Only a change in the managed device count triggers the rebuild.
                int currentManagedUsbDevicesNumber = ComputeManagedUsbDeviceNumber(_usbDevices);
                if (this._managedUsbDevicesPreviousNumber != currentManagedUsbDevicesNumber)
                {
                    this._managedUsbDevicesPreviousNumber = currentManagedUsbDevicesNumber;

                    RemoveDevices();
                    FindAndInitializeDevices(false, false, 0);
                    GetStateAfterSearchAndInitializing(true);
                }
            }        
        }
        #endregion

        //
        // Accessory event handlers
        //

        #region

        //
        internal void ConnectionStateChangedHandlerB(object sender, ConnectionStateChangedEventArgs e)
        {
            // Any connection change on B rebuilds the whole device set; the event arguments are
            // not inspected.
            lock (_codeLocker)
            {
                RemoveDevices();
                FindAndInitializeDevices(false, false, 0);
                GetStateAfterSearchAndInitializing(true);
            }
        }
        /// <summary>
        /// A connection change on A triggers the same full rebuild under _codeLocker.
        /// </summary>
        internal void ConnectionStateChangedHandlerA(object sender, ConnectionStateChangedEventArgs e)
        {
            lock (_codeLocker)
            {
                RemoveDevices();
                FindAndInitializeDevices(false, false, 0);
                GetStateAfterSearchAndInitializing(true);
            }
        }
        internal void ConnectionStateChangedHandlerH(object sender, ConnectionStateChangedEventArgs e)
        {
            lock (_codeLocker)
            {
            }
        }
        /// <summary>
        /// A connection change on the insole dongle also rebuilds everything and recomputes the
        /// state.
        /// </summary>
        internal void ConnectionStateChangedHandlerI(object sender, ConnectionStateChangedEventArgs e)
        {
            lock (_codeLocker)
            {
                RemoveDevices();
                FindAndInitializeDevices(false, false, 0);
                GetStateAfterSearchAndInitializing(true);
            }
        }
        //
        internal void CommandProgressChangedHandlerX1(object sender, CommandProgressEventArgs e)
        {
        }
        internal void CommandProgressChangedHandlerP1(object sender, CommandProgressEventArgs e)
        {
        }
        internal void CommandProgressChangedHandlerX2(object sender, CommandProgressEventArgs e)
        {
        }
        internal void CommandProgressChangedHandlerP2(object sender, CommandProgressEventArgs e)
        {
        }
        internal void CommandProgressChangedHandlerA(object sender, CommandProgressEventArgs e)
        {
        }
        internal void CommandProgressChangedHandlerB(object sender, CommandProgressEventArgs e)
        {
            // B's progress percent is re-raised as the system's command progress; the sender is
            // not passed on.
            GenerateCommandProgressEvent(e.ProgressInPercent);
        }
        internal void CommandProgressChangedHandlerH1(object sender, CommandProgressEventArgs e)
        {

        }
        internal void CommandProgressChangedHandlerH2(object sender, CommandProgressEventArgs e)
        {

        }
        internal void CommandProgressChangedHandlerI(object sender, CommandProgressEventArgs e)
        {
            // The insole dongle's progress is forwarded in the same way.
            GenerateCommandProgressEvent(e.ProgressInPercent);
        }
        #endregion
    }
}
