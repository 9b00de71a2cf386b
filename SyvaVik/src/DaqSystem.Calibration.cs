/*
 * Runs on-demand calibration and checks for the DaqSystem, each call serialized on _codeLocker.
 * Accelerometer offset detection and IMU offset calibration first record which enabled devices are
 * capturing and stop them. They then do the per-device work and, in a finally block, zero the
 * shared sync-buffer indices and trigger flags and restart only the devices that had been
 * capturing. Electrode impedance checking and EMG offset calibration run without stopping capture.
 * Sensor numbers count from 1 across the system, 0 meaning all sensors, and a number above the
 * first device's count is shifted down by that count for the second device of a pair.
 */
using System;
using System.Threading;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Interfaces;
using SyvaVik.Sys.B;
using SyvaVik.Sys.H;
using SyvaVik.Sys.I;
using SyvaVik.Sys.X;
using SyvaVik.Sys.P;
using SyvaVik.Sys.A;

namespace SyvaVik
{
    public partial class DaqSystem: IDaqSystem, IDisposable 
    {
        #region " Calibration & Detect Method "
        public void DetectAccelerometerOffset(int sensor) // '演算加速計 offset (bai-Level) 值
        {
            // The lock is held through the stop, about 3 s of polling and the restart, so any
            // other call taking _codeLocker waits until capture is running again.
            lock (_codeLocker)
            {
                // Accelerometer offset detection is rejected up front when either enabled P slot
                // holds a WavePlusLight device. This check runs before any capture is stopped, so a
                // rejected call leaves capture untouched.
                if ((_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight) || (_pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight))
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToDetectAccelerometerOffset,DeviceError.FeatureNotSupportedByTheDevice);
                }
                // Capturing state is recorded for every enabled device before anything is stopped.
                // These flags alone decide what the finally block restarts, so a device that was
                // enabled but idle stays idle afterwards.
                var xdevice1IsRunning = (_xdevice1Enabled && Xdevice1.State == DeviceState.Capturing);
                var xdevice2IsRunning = (_xdevice2Enabled && Xdevice2.State == DeviceState.Capturing);
                var pdevice1IsRunning = (_pdevice1Enabled && Pdevice1.State == DeviceState.Capturing);
                var pdevice2IsRunning = (_pdevice2Enabled && Pdevice2.State == DeviceState.Capturing);
                var bdeviceIsRunning = (_bdeviceEnabled && Bdevice.State == DeviceState.Capturing);
                var ADeviceIsRunning = (_adeviceEnabled && Adevice.State == DeviceState.Capturing);
                var IDeviceIsRunning = (_ideviceEnabled && Idevice.State == DeviceState.Capturing);
                var Hdevice1IsRunning = (_hdevice1Enabled && Hdevice1.State == DeviceState.Capturing);
                var Hdevice2IsRunning = (_hdevice2Enabled && Hdevice2.State == DeviceState.Capturing);
                // The stop calls sit outside the try block, so if one of them throws, the finally
                // block with its buffer reset and restart does not run.
                if (xdevice1IsRunning)
                {
                    Xdevice1.Capture.StopFromSensorADC();
                }
                if (xdevice2IsRunning)
                {
                    Xdevice2.Capture.StopFromSensorADC();
                }
                if (pdevice1IsRunning)
                {
                    Pdevice1.Capture.StopFromSensorADC();
                }
                if (pdevice2IsRunning)
                {
                    Pdevice2.Capture.StopFromSensorADC();
                }
                if (bdeviceIsRunning)
                {
                    Bdevice.Capture.StopFromSensorADC();
                }
                if (ADeviceIsRunning)
                {
                    Adevice.Capture.StopFromSensorADC();
                }
                if (IDeviceIsRunning)
                {
                    Idevice.Capture.StopFromSensorADC();
                }
                if (Hdevice1IsRunning)
                {
                    Hdevice1.Capture.StopFromSensorADC();
                }
                if (Hdevice2IsRunning)
                {
                    Hdevice2.Capture.StopFromSensorADC();
                }
                try
                {
                    // Pdevice1 is chosen when sensor is 0 or within its own InstalledSensors
                    // count. The same condition guards Start, Check and Reset, so each device that
                    // was started is also polled and reset.
                    if (_pdevice1Enabled)
                    {
                        if ((sensor == 0 || sensor <= Pdevice1.InstalledSensors))
                        {
                            Pdevice1.Sensor.DetectAccelerometerOffset_Start(sensor);
                        }
                    }
                    // Pdevice2 runs for all sensors when sensor is 0, and also for any sensor past
                    // the first device's range.
                    if (_pdevice2Enabled && sensor == 0)
                    {
                        Pdevice2.Sensor.DetectAccelerometerOffset_Start(sensor);
                    }
                    // A sensor past _xpdevice1InstalledSensors is translated to Pdevice2's local
                    // number, e.g. sensor 20 with 16 on the first device becomes 4.
                    if (_pdevice2Enabled && sensor > _xpdevice1InstalledSensors)
                    {
                        Pdevice2.Sensor.DetectAccelerometerOffset_Start(sensor - _xpdevice1InstalledSensors);
                    }

                    // The Check calls are polled a fixed 30 times with a 100 ms sleep each, about
                    // 3 s in all. Their results are not read and the loop never ends early.
                    int looptimes = 0;
                    bool gDoLoop = true;
                    do
                    {
                        if (_pdevice1Enabled)
                        {
                            if ((sensor == 0 || sensor <= Pdevice1.InstalledSensors))
                            {
                                Pdevice1.Sensor.DetectAccelerometerOffset_Check(sensor);
                            }
                        }

                        if (_pdevice2Enabled && sensor == 0)
                        {
                            Pdevice2.Sensor.DetectAccelerometerOffset_Check(sensor);
                        }
                        if (_pdevice2Enabled && sensor > _xpdevice1InstalledSensors)
                        {
                            Pdevice2.Sensor.DetectAccelerometerOffset_Check(sensor - _xpdevice1InstalledSensors);
                        }

                        Thread.Sleep(100);
                        looptimes++;
                        if (looptimes >= 30)
                        {
                            gDoLoop = false;
                        }

                    } while (gDoLoop);

                    // Reset goes to the same devices that received Start, once polling has
                    // finished.
                    if (_pdevice1Enabled)
                    {
                        if ((sensor == 0 || sensor <= Pdevice1.InstalledSensors))
                        {
                            Pdevice1.Sensor.DetectAccelerometerOffset_Reset();
                        }
                    }
                    if (_pdevice2Enabled && sensor == 0)
                    {
                        Pdevice2.Sensor.DetectAccelerometerOffset_Reset();
                    }
                    if (_pdevice2Enabled && sensor > _xpdevice1InstalledSensors)
                    {
                        Pdevice2.Sensor.DetectAccelerometerOffset_Reset();
                    }
                }
                finally
                {
                    // This block runs even if Start, Check or Reset throws. Zeroing the write,
                    // read and previous-write indices and the available-scan counts makes each
                    // sync buffer read as empty. Clearing the trigger flags and scan marks makes
                    // start/stop trigger detection begin over once capture resumes.
                    _dataSyncBufferXP1WriteIndex = 0;
                    _dataSyncBufferXP2WriteIndex = 0;
                    _dataSyncBufferXP1ReadIndex = 0;
                    _dataSyncBufferXP2ReadIndex = 0;
                    _dataSyncBufferXP1WritePrevIndex = 0;
                    _dataSyncBufferXP2WritePrevIndex = 0;
                    _dataSyncBufferXP1AvailableScan = 0;
                    _dataSyncBufferXP2AvailableScan = 0;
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

                    // Same reset for the I-device sync buffer, including its transfer-buffer
                    // trigger flags.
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

                    // Same reset for the IImu sync buffer.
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

                    // Same reset for the A-device sync buffer.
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

                    // The H status returns to BeforeStartTrigger. The loop clears per-slot H
                    // buffer state for four slots, indices 0 to 3, so each H array must hold at
                    // least four entries.
                    _daqHStatus = DaqHStatus.BeforeStartTrigger;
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

                    // Only devices that were capturing before the call are restarted. X devices
                    // also receive the current GetSamplingRate value; every other device takes
                    // only _dataAvailableEventPeriod.
                    if (xdevice1IsRunning)
                    {
                        var rate= this.GetSamplingRate();
                        Xdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, rate );
                    }
                    if (xdevice2IsRunning)
                    {
                        var rate = this.GetSamplingRate();
                        Xdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, rate);
                    }
                    if (pdevice1IsRunning)
                    {
                        // P devices resume with the event period alone, whether or not they took
                        // part in the offset detection.
                        Pdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                    }
                    if (pdevice2IsRunning)
                    {
                        Pdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                    }
                    if (bdeviceIsRunning)
                    {
                        Bdevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                    }
                    if (ADeviceIsRunning)
                    {
                        Adevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                    }
                    if (IDeviceIsRunning)
                    {
                        Idevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                    }
                    if (Hdevice1IsRunning)
                    {
                        Hdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                    }
                    if (Hdevice2IsRunning)
                    {
                        Hdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                    }

                }
            }
        }

        /**
 * The method is used to check the system electrode impedance and contact quality.
 * 
 * @param sensor is an interger
 */
        public SensorCheckReport[] CheckElectrodeImpedance(int sensor)
        {
            // Runs the Start, poll, Reset sequence for electrode impedance on the selected P
            // devices without stopping capture. It then merges the reports into one 36-entry array
            // in system sensor order.
            lock (_codeLocker)
            {
                if (_pdevice1Enabled)
                {
                    if ((sensor == 0 || sensor <= Pdevice1.InstalledSensors))
                    {
                        Pdevice1.Sensor.CheckElectrodeImpedance_Start(sensor);
                    }
                }
                if (_pdevice2Enabled && sensor == 0)
                {
                    Pdevice2.Sensor.CheckElectrodeImpedance_Start(sensor);
                }
                if (_pdevice2Enabled && sensor > _xpdevice1InstalledSensors)
                {
                    Pdevice2.Sensor.CheckElectrodeImpedance_Start(sensor - _xpdevice1InstalledSensors);
                }

                // Each poll overwrites these, so only the report from the 30th Check is used. A
                // variable stays null for a device that was not selected, which leaves that
                // device's slots at NotExecuted.
                SensorCheckReport[] pdevice1_reportFlag=null;
                SensorCheckReport[] pdevice2_reportFlag=null;
                // The loop runs a fixed 30 rounds of 100 ms each, about 3 s, with no early exit
                // even if a report is already complete.
                int looptimes = 0;
                bool gDoLoop = true;
                do
                {
                    if (_pdevice1Enabled)
                    {
                        if ((sensor == 0 || sensor <= Pdevice1.InstalledSensors))
                        {
                            // Pdevice1 is queried with the system sensor number unchanged, or 0
                            // for all of its sensors.
                            pdevice1_reportFlag = Pdevice1.Sensor.CheckElectrodeImpedance_Check(sensor);
                        }
                    }
                    if (_pdevice2Enabled && sensor == 0)
                    {
                        pdevice2_reportFlag = Pdevice2.Sensor.CheckElectrodeImpedance_Check(sensor);
                    }
                    if (_pdevice2Enabled && sensor > _xpdevice1InstalledSensors)
                    {
                        // Pdevice2 is queried with the local number, e.g. sensor 20 with 16 on the
                        // first device asks for sensor 4.
                        pdevice2_reportFlag = Pdevice2.Sensor.CheckElectrodeImpedance_Check(sensor - _xpdevice1InstalledSensors);
                    }


                    Thread.Sleep(100);
                    looptimes++;
                    if (looptimes >= 30)
                    {
                        gDoLoop = false;
                    }

                } while (gDoLoop);

                // Reset goes to the same devices that were started, after the last poll.
                if (_pdevice1Enabled)
                {
                    if ((sensor == 0 || sensor <= Pdevice1.InstalledSensors))
                    {
                        Pdevice1.Sensor.CheckElectrodeImpedance_Reset();
                    }
                }
                if (_pdevice2Enabled && sensor == 0)
                {
                    Pdevice2.Sensor.CheckElectrodeImpedance_Reset();
                }
                if (_pdevice2Enabled && sensor > _xpdevice1InstalledSensors)
                {
                    Pdevice2.Sensor.CheckElectrodeImpedance_Reset();
                }

                // Every slot starts as NotExecuted, so unchecked sensors and indices past the
                // installed counts report that value.
                SensorCheckReport[] reportFlag = new SensorCheckReport[36];
                for (int i = 0; i < 36; i++)
                {
                    reportFlag[i] = SensorCheckReport.NotExecuted;
                }

                // Pdevice1 results fill indices 0 to InstalledSensors-1. A checked device's whole
                // InstalledSensors range is copied, so its returned array must be at least that
                // long.
                if (_pdevice1Enabled && pdevice1_reportFlag!=null)
                {
                    for (int i = 0; i < Pdevice1.InstalledSensors; i++)
                    {
                        reportFlag[i] = pdevice1_reportFlag[i];
                    }
                }

                if (_pdevice2Enabled && pdevice2_reportFlag != null)
                {
                    for (int i = 0; i < Pdevice2.InstalledSensors; i++)
                    {
                        // Pdevice2 results follow at offset _xpdevice1InstalledSensors, e.g. with
                        // 16 on the first device, Pdevice2 index 0 lands in slot 16.
                        reportFlag[_xpdevice1InstalledSensors + i] = pdevice2_reportFlag[i];
                    }
                }

                // Exceptions from the device calls are not caught here and leave the method before
                // the merge.
                return reportFlag;
            }

        }

        /// <summary>
        /// Sends EMG offset calibration to the X devices without pausing capture or resetting any
        /// sync buffer.
        /// </summary>
        public void WX_CalibrateEmgOffset(int sensor)
        {
            lock (_codeLocker)
            {
                // Sensor 0 goes to every enabled X device, and the method returns at once.
                if (sensor == 0)
                {
                    if (_xdevice1Enabled)
                    {
                        Xdevice1.Sensor.CalibrateEmgOffset(sensor);
                    }
                    if (_xdevice2Enabled)
                    {
                        Xdevice2.Sensor.CalibrateEmgOffset(sensor);
                    }
                    return;
                }
                // For a nonzero sensor with Xdevice1 enabled, numbers up to its InstalledSensors
                // go to Xdevice1. Larger numbers are shifted down by that count and go to Xdevice2
                // if enabled, e.g. 8 installed and sensor 11 gives Xdevice2 sensor 3.
                if (_xdevice1Enabled)
                {
                    if (sensor <= Xdevice1.InstalledSensors)
                    {
                        Xdevice1.Sensor.CalibrateEmgOffset(sensor);
                    }
                    else
                    {
                        // sensor is reassigned in place, so the check that follows sees the
                        // shifted number.
                        sensor = sensor - Xdevice1.InstalledSensors;
                        if (_xdevice2Enabled)
                        {
                            Xdevice2.Sensor.CalibrateEmgOffset(sensor);
                        }
                    }

                }
                if (_pdevice1Enabled && sensor > Pdevice1.InstalledSensors)
                {
                    sensor = sensor - Pdevice1.InstalledSensors;
                    if (_xdevice2Enabled)
                    {
                        Xdevice2.Sensor.CalibrateEmgOffset(sensor);
                    }
                }
            }
        }

        public void CalibrateSensorImuOffset(int sensor)
        {
            lock (_codeLocker)
            {
                // As in accelerometer offset detection, these recorded flags decide which devices
                // are stopped now and restarted in the finally block.
                var xdevice1IsRunning = (_xdevice1Enabled && Xdevice1.State == DeviceState.Capturing);
                var xdevice2IsRunning = (_xdevice2Enabled && Xdevice2.State == DeviceState.Capturing);
                var pdevice1IsRunning = (_pdevice1Enabled && Pdevice1.State == DeviceState.Capturing);
                var pdevice2IsRunning = (_pdevice2Enabled && Pdevice2.State == DeviceState.Capturing);
                var bdeviceIsRunning = (_bdeviceEnabled && Bdevice.State == DeviceState.Capturing);
                var ADeviceIsRunning = (_adeviceEnabled && Adevice.State == DeviceState.Capturing);
                var IDeviceIsRunning = (_ideviceEnabled && Idevice.State == DeviceState.Capturing);
                var Hdevice1IsRunning = (_hdevice1Enabled && Hdevice1.State == DeviceState.Capturing);
                var Hdevice2IsRunning = (_hdevice2Enabled && Hdevice2.State == DeviceState.Capturing);
                if (xdevice1IsRunning)
                {
                    Xdevice1.Capture.StopFromSensorADC();
                }
                if (xdevice2IsRunning)
                {
                    Xdevice2.Capture.StopFromSensorADC();
                }
                if (pdevice1IsRunning)
                {
                    Pdevice1.Capture.StopFromSensorADC();
                }
                if (pdevice2IsRunning)
                {
                    Pdevice2.Capture.StopFromSensorADC();
                }
                if (bdeviceIsRunning)
                {
                    Bdevice.Capture.StopFromSensorADC();
                }
                if (ADeviceIsRunning)
                {
                    Adevice.Capture.StopFromSensorADC();
                }
                if (IDeviceIsRunning)
                {
                    Idevice.Capture.StopFromSensorADC();
                }
                if (Hdevice1IsRunning)
                {
                    Hdevice1.Capture.StopFromSensorADC();
                }
                if (Hdevice2IsRunning)
                {
                    Hdevice2.Capture.StopFromSensorADC();
                }

                this._imuOffsetAndMpSaveProcessLen_ms = 0;
                this._imuOffsetAndMpSaveProcessCurrLen_ms = 0;
                if (this._pdevice1Enabled)
                {
                    this._imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                if (this._pdevice2Enabled)
                {
                    this._imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                if (this._xdevice1Enabled)
                {
                    this._imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                if (this._xdevice2Enabled)
                {
                    this._imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                if (this._ideviceEnabled)
                {
                    this._imuOffsetAndMpSaveProcessLen_ms += 2000;
                }

                if (this._pdevice1Enabled || this._pdevice2Enabled)
                {
                    // The 5000 matches the five 1 s waits in the finally block and the 2000 the
                    // step after ForceImuSensorReconfig. Without a P device, the 2000 matches the
                    // two 1 s waits.
                    this._imuOffsetAndMpSaveProcessLen_ms += 5000;

                    this._imuOffsetAndMpSaveProcessLen_ms += 2000;
                }
                else
                {
                    this._imuOffsetAndMpSaveProcessLen_ms += 2000;
                }

                double currentProcessPercent;
                try
                {
                    // Sensor 0, or a number within _xpdevice1InstalledSensors, targets the first
                    // pair, P1 and X1, with the number unchanged.
                    if (sensor == 0 || sensor <= this._xpdevice1InstalledSensors)
                    {
                        if (this._pdevice1Enabled)
                        {
                            Pdevice1.Sensor.CalibrateImuOffset(sensor);

                        }
                        if (this._xdevice1Enabled)
                        {
                            Xdevice1.Sensor.CalibrateImuOffset(sensor);
                        }

                        if (this._pdevice1Enabled || this._xdevice1Enabled)
                        {
                            // One 2000 ms step is credited for the whole pair, not per device. In
                            // the 11000 example this reaches 2000/11000 = 18.2%.
                            this._imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                            currentProcessPercent = (double)this._imuOffsetAndMpSaveProcessCurrLen_ms / (double)this._imuOffsetAndMpSaveProcessLen_ms * 100;
                            GenerateCommandProgressEvent(currentProcessPercent);
                        }
                    }

                    // Sensor 0 also targets the second pair with sensor 0. In the example, this
                    // step raises progress to 4000/11000 = 36.4%.
                    if (sensor == 0)
                    {
                        if (this._pdevice2Enabled)
                        {
                            Pdevice2.Sensor.CalibrateImuOffset(sensor);
                        }
                        if (this._xdevice2Enabled)
                        {
                            Xdevice2.Sensor.CalibrateImuOffset(sensor);
                        }

                        if (this._pdevice2Enabled || this._xdevice2Enabled)
                        {
                            this._imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                            currentProcessPercent = (double)this._imuOffsetAndMpSaveProcessCurrLen_ms / (double)this._imuOffsetAndMpSaveProcessLen_ms * 100;
                            GenerateCommandProgressEvent(currentProcessPercent);
                        }
                    }

                    // A sensor past the first range goes to P2 and X2 as a local number, e.g. 20
                    // with 16 on the first pair becomes 4.
                    if (sensor > this._xpdevice1InstalledSensors)
                    {
                        if (this._pdevice2Enabled)
                        {
                            Pdevice2.Sensor.CalibrateImuOffset(sensor - this._xpdevice1InstalledSensors);
                        }
                        if (this._xdevice2Enabled)
                        {
                            Xdevice2.Sensor.CalibrateImuOffset(sensor - this._xpdevice1InstalledSensors);
                        }

                        if (this._pdevice2Enabled || this._xdevice2Enabled)
                        {
                            this._imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                            currentProcessPercent = (double)this._imuOffsetAndMpSaveProcessCurrLen_ms / (double)this._imuOffsetAndMpSaveProcessLen_ms * 100;
                            GenerateCommandProgressEvent(currentProcessPercent);
                        }
                    }

                    if (this._ideviceEnabled)
                    {
                        Idevice.CalibrateImuOffset(sensor);

                        this._imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                        currentProcessPercent = (double)this._imuOffsetAndMpSaveProcessCurrLen_ms / (double)this._imuOffsetAndMpSaveProcessLen_ms * 100;
                        GenerateCommandProgressEvent(currentProcessPercent);
                    }

                }
                finally
                {
                    if (this._pdevice1Enabled || this._pdevice2Enabled || this._ideviceEnabled)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            Thread.Sleep(1000);
                            this._imuOffsetAndMpSaveProcessCurrLen_ms += 1000;
                            currentProcessPercent = (double)this._imuOffsetAndMpSaveProcessCurrLen_ms / (double)this._imuOffsetAndMpSaveProcessLen_ms * 100;
                            GenerateCommandProgressEvent(currentProcessPercent);
                        }

                        // Reconfiguration receives the caller's original sensor number, since this
                        // method never reassigns it.
                        this.ForceImuSensorReconfig(sensor);

                        this._imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
                        currentProcessPercent = (double)this._imuOffsetAndMpSaveProcessCurrLen_ms / (double)this._imuOffsetAndMpSaveProcessLen_ms * 100;
                        GenerateCommandProgressEvent(currentProcessPercent);
                    }
                    else
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            Thread.Sleep(1000);
                            this._imuOffsetAndMpSaveProcessCurrLen_ms += 1000;
                            currentProcessPercent = (double)this._imuOffsetAndMpSaveProcessCurrLen_ms / (double)this._imuOffsetAndMpSaveProcessLen_ms * 100;
                            GenerateCommandProgressEvent(currentProcessPercent);
                        }
                    }

                    // Same sync-buffer and trigger reset as in accelerometer offset detection, so
                    // restarted capture begins from empty buffers with no stale trigger state.
                    _dataSyncBufferXP1WriteIndex = 0;
                    _dataSyncBufferXP2WriteIndex = 0;
                    _dataSyncBufferXP1ReadIndex = 0;
                    _dataSyncBufferXP2ReadIndex = 0;
                    _dataSyncBufferXP1WritePrevIndex = 0;
                    _dataSyncBufferXP2WritePrevIndex = 0;
                    _dataSyncBufferXP1AvailableScan = 0;
                    _dataSyncBufferXP2AvailableScan = 0;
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

                    // The H status and the four H slots are cleared as well; the arrays must hold
                    // at least four entries.
                    _daqHStatus = DaqHStatus.BeforeStartTrigger;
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

                    // The rate is read once and shared by both X devices. Restart order here is
                    // X1, P1, X2, P2, B, I, A, H1, H2.
                    SamplingRate rate;
                    rate = this.GetSamplingRate();
                    if (xdevice1IsRunning)
                    {
                        Xdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, rate);
                        // After an X, P, B or H restart, a device whose capture configuration has
                        // ExternalTriggerEnabled also receives TurnInternalTrigger_ON.
                        if (Xdevice1.Capture.Configuration().ExternalTriggerEnabled)
                        {
                            Xdevice1.Capture.TurnInternalTrigger_ON();
                        }
                    }
                    if (pdevice1IsRunning)
                    {
                        Pdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                        if (Pdevice1.Capture.Configuration().ExternalTriggerEnabled)
                        {
                            Pdevice1.Capture.TurnInternalTrigger_ON();
                        }
                    }
                    if (xdevice2IsRunning)
                    {
                        Xdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, rate);
                        if (Xdevice2.Capture.Configuration().ExternalTriggerEnabled)
                        {
                            Xdevice2.Capture.TurnInternalTrigger_ON();
                        }
                    }
                    if (pdevice2IsRunning)
                    {
                        Pdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                        if (Pdevice2.Capture.Configuration().ExternalTriggerEnabled)
                        {
                            Pdevice2.Capture.TurnInternalTrigger_ON();
                        }
                    }
                    if (bdeviceIsRunning)
                    {
                        Bdevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                        if (Bdevice.Capture.Configuration().ExternalTriggerEnabled)
                        {
                            Bdevice.Capture.TurnInternalTrigger_ON();
                        }
                    }
                    if (IDeviceIsRunning)
                    {
                        Idevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                    }
                    if (ADeviceIsRunning)
                    {
                        Adevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                    }
                    if (Hdevice1IsRunning)
                    {
                        Hdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                        if (Hdevice1.Capture.Configuration().ExternalTriggerEnabled)
                        {
                            Hdevice1.Capture.TurnInternalTrigger_ON();
                        }
                    }
                    if (Hdevice2IsRunning)
                    {
                        Hdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod);
                        if (Hdevice2.Capture.Configuration().ExternalTriggerEnabled)
                        {
                            Hdevice2.Capture.TurnInternalTrigger_ON();
                        }
                    }

                }
            }
        }
        #endregion

    }
}
