/*
 * Drains five fixed-size ring buffers that are filled elsewhere (two combined X/P receiver
 * streams, insole, insole IMU and analog), copies their new scans into freshly allocated arrays,
 * and raises one DataAvailable event per pass carrying the samples, trigger positions and link
 * statistics. Each buffer has a write index advanced elsewhere, plus read, previous-write and
 * unread-count fields that only this file's sync method moves, all wrapping at 20000 scans. When
 * two receivers are active, the two X/P streams are held in step and aligned on their start
 * triggers before any scan is copied. The remaining public members take _codeLocker and pass
 * sensor-memory commands (recording, reading, clearing, formatting and status) to whichever
 * receivers are enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Interfaces;
using SyvaVik.Sys;
using X = SyvaVik.Sys.X;
using P = SyvaVik.Sys.P;
using B = SyvaVik.Sys.B;
using I = SyvaVik.Sys.I;



namespace SyvaVik {
    /// <summary>
    /// DAQ system
    /// </summary>
    public partial class DaqSystem : IDaqSystem, IDisposable {

        #region SynchronizeDataFromDevices

        /// <summary>
        /// On each call, measures how many scans every ring buffer received since the previous
        /// call, copies as many as can be consumed into new arrays, advances the read indices with
        /// wraparound, and raises DataAvailable if any stream had scans. It reads the write indices
        /// but never changes them. It throws DaqDeviceException with the matching overrun error
        /// when a buffer's unread count climbs above 20000. The trigger flags it clears, such as
        /// _startTriggerXP1Detected, are set elsewhere together with the buffer scan at which the
        /// trigger happened.
        /// </summary>
        private void SynchronizeDataFromDevices() {

            // Reused for every buffer to hold the number of scans written since the last call.
            Int32 available_scan;
            // Trigger results exist for this pass only. X positions are output column numbers
            // (scan). Insole, insole IMU and analog positions are loop indices into their own
            // arrays.
            bool start_trigger_x_detected = false;
            bool stop_trigger_x_detected = false;
            int start_trigger_x_scan = 0;
            int stop_trigger_x_scan = 0;
            bool start_trigger_i_detected = false;
            bool stop_trigger_i_detected = false;
            int start_trigger_i_scan = 0;
            int stop_trigger_i_scan = 0;
            bool start_trigger_imu_detected = false;
            bool stop_trigger_imu_detected = false;
            int start_trigger_imu_scan = 0;
            int stop_trigger_imu_scan = 0;
            bool start_trigger_a_detected = false;
            bool stop_trigger_a_detected = false;
            int start_trigger_a_scan = 0;
            int stop_trigger_a_scan = 0;

            #region Calculate AvailableScan

            // XP1.................................................................

            if (_dataSyncBufferXP1WriteIndex >= _dataSyncBufferXP1WritePrevIndex)
                available_scan = _dataSyncBufferXP1WriteIndex - _dataSyncBufferXP1WritePrevIndex;
            else
                available_scan = 20000 - _dataSyncBufferXP1WritePrevIndex + _dataSyncBufferXP1WriteIndex;

            // Moving Prev up to the current write index makes the next call count only newer
            // scans. The unread count accumulates instead of being reset, because alignment drops
            // and the min taken below can leave scans unconsumed. Example: prev 19990 and write 15
            // wrap, giving 20000 - 19990 + 15 = 25 new scans.
            _dataSyncBufferXP1WritePrevIndex = _dataSyncBufferXP1WriteIndex;
            _dataSyncBufferXP1AvailableScan += available_scan;
            // More than 20000 unread scans means the writer has gone a full lap past the reader,
            // so unread data has already been overwritten.
            if (_dataSyncBufferXP1AvailableScan > 20000) {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSynchronizeData, DeviceError.SyncBufferXP1Overrun);
            }

            // XP2.................................................................

            if (_dataSyncBufferXP2WriteIndex >= _dataSyncBufferXP2WritePrevIndex)
                available_scan = _dataSyncBufferXP2WriteIndex - _dataSyncBufferXP2WritePrevIndex;
            else
                available_scan = 20000 - _dataSyncBufferXP2WritePrevIndex + _dataSyncBufferXP2WriteIndex;

            _dataSyncBufferXP2WritePrevIndex = _dataSyncBufferXP2WriteIndex;
            _dataSyncBufferXP2AvailableScan += available_scan;
            if (_dataSyncBufferXP2AvailableScan > 20000) {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSynchronizeData, DeviceError.SyncBufferXP2Overrun);
            }

            // The number of loop iterations for the X/P streams. With a second receiver it is the
            // smaller unread count, so both buffers have a scan at every step. Example: XP1 has
            // 120 unread and XP2 has 95, giving 95, and the extra 25 XP1 scans wait for the next
            // call.
            int size;
            if (_xdevice2Enabled || _pdevice2Enabled)
                size = (_dataSyncBufferXP1AvailableScan >= _dataSyncBufferXP2AvailableScan) ? _dataSyncBufferXP2AvailableScan : _dataSyncBufferXP1AvailableScan;
            else
                size = _dataSyncBufferXP1AvailableScan;

            // I......................................................................

            if (_dataSyncBufferIWriteIndex >= _dataSyncBufferIWritePrevIndex) {
                // Same forward-or-wrapped distance as for XP1, here applied to the insole buffer.
                available_scan = _dataSyncBufferIWriteIndex - _dataSyncBufferIWritePrevIndex;
            } else {
                available_scan = 20000 - _dataSyncBufferIWritePrevIndex + _dataSyncBufferIWriteIndex;
            }
            _dataSyncBufferIWritePrevIndex = _dataSyncBufferIWriteIndex;
            _dataSyncBufferIAvailableScan += available_scan;
            if (_dataSyncBufferIAvailableScan > 20000) {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSynchronizeData, DeviceError.SyncBufferIOverrun);
            }
            // The insole, insole IMU and analog streams are consumed independently, each emptied
            // completely with its own count and not tied to size.
            int size_i = _dataSyncBufferIAvailableScan;

            // I IMU...................................................................

            if (_dataSyncBufferIImuWriteIndex >= _dataSyncBufferIImuWritePrevIndex) {
                // Same distance calculation, applied to the insole IMU buffer.
                available_scan = _dataSyncBufferIImuWriteIndex - _dataSyncBufferIImuWritePrevIndex;
            } else {
                available_scan = 20000 - _dataSyncBufferIImuWritePrevIndex + _dataSyncBufferIImuWriteIndex;
            }
            _dataSyncBufferIImuWritePrevIndex = _dataSyncBufferIImuWriteIndex;
            _dataSyncBufferIImuAvailableScan += available_scan;
            if (_dataSyncBufferIImuAvailableScan > 20000) {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSynchronizeData, DeviceError.SyncBufferIImuOverrun);
            }
            int size_imu = _dataSyncBufferIImuAvailableScan;

            // A......................................................................

            if (_dataSyncBufferAWriteIndex >= _dataSyncBufferAWritePrevIndex) {
                // Same distance calculation, applied to the analog buffer.
                available_scan = _dataSyncBufferAWriteIndex - _dataSyncBufferAWritePrevIndex;
            } else {
                available_scan = 20000 - _dataSyncBufferAWritePrevIndex + _dataSyncBufferAWriteIndex;
            }
            _dataSyncBufferAWritePrevIndex = _dataSyncBufferAWriteIndex;
            _dataSyncBufferAAvailableScan += available_scan;
            if (_dataSyncBufferAAvailableScan > 20000) {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSynchronizeData, DeviceError.SyncBufferAOverrun);
            }
            int size_a = _dataSyncBufferAAvailableScan;
            #endregion

            int underflow = 0;
            int channel = 0;
            // Every output array is allocated fresh on each pass, so event handlers receive arrays
            // that later passes do not reuse. The first dimension of 36 is the combined channel
            // index across both receivers. Columns are sized for size, but alignment drops can
            // leave trailing columns unfilled, and ScanNumber reports how many were written.
            float[,] samples = new float[36, size];
            float[,,] imu_samples = new float[36, 4, size];
            float[,,] acc_samples = new float[36, 3, size];
            float[,,] gyro_samples = new float[36, 3, size];
            float[,,] mag_samples = new float[36, 3, size];
            float[] rem_ctr_samples = new float[size];

            // One state per combined channel, taken once per pass rather than once per scan.
            short[] sensor_states = new short[36];
            int[] reserved_a = new int[size];
            
            // Two foot-switch channels per scan, read only from the first receiver.
            float[,] insole_samples = new float[2, size];
            float[,,] insole_imu_samples = new float[2, 4, size];
            short[] insole_states = new short[2];
            // One value per scan with the first receiver's event in the low byte and the second
            // receiver's in the high byte.
            ushort[] remote_control_event = new ushort[size];
            
            // Insole arrays are sized by the insole scan counts: 64 values per insole for pressure
            // and 4 for IMU.
            float[,,] insole_i_samples = new float[2, 64, size_i];
            float[,,] insole_imu_i_samples = new float[2, 4, size_imu];
            float[,,] acc_imu_i_samples = new float[2, 3, size_imu];
            float[,,] gyro_imu_i_samples = new float[2, 3, size_imu];
            short[] insole_i_states = new short[2];
            int[] reserved_b = new int[size_i];

            float[,,] hd_emg_samples = new float[4, 32, underflow];
            short[] hd_emg_states = new short[4];

            // 32 analog channels per scan, sized by the analog unread count.
            float[,] analog_samples = new float[32, size_a];
            short[] analog_states = new short[32];

            // Link counters: 36 per-sensor entries, 2 for the remote-control or insole links of
            // each receiver, and 4 for the HD EMG counters.
            int[] rem_lost = new int[36];
            int[] rem_ir_lost = new int[2];
            int[] rem_ir_lost2 = new int[2];
            int[] rem_hd_emg_lost = new int[4];

            // Received-packet counters that match, slot for slot, the lost-packet arrays above.
            long[] received_packets = new long[36];
            long[] received_ir_packets = new long[2];
            long[] received_ir_packets2 = new long[2];
            long[] received_hd_emg_packets = new long[4];

            // Counts output columns actually written. It falls behind i whenever an iteration only
            // discards a scan for alignment.
            int scan = 0;
            for (int i = 0; i < size; i++) {


                // False marks an alignment-only iteration. One scan is discarded from the stream
                // that is behind, and nothing is written to the output.
                bool available = true;

                // Trigger search on every samples

                if (_startTriggerXP1Detected) {
                    // When the XP1 read index reaches the buffer scan where its start trigger was
                    // seen, the trigger is only marked pending. It is reported once XP2 has also
                    // reached its own trigger scan, or at once with a single receiver.
                    if (_dataSyncBufferXP1ReadIndex == _startTriggerXP1SyncBufferScan) {
                        _startTriggerXP1Detected = false;
                        _startTriggerXP1TransferBufferDetected = true;
                    }
                }
                if (_stopTriggerXP1Detected) {
                    // A stop trigger needs no alignment, so it is reported at the current output
                    // column right away.
                    if (_dataSyncBufferXP1ReadIndex == _stopTriggerXP1SyncBufferScan) {
                        _stopTriggerXP1Detected = false;
                        stop_trigger_x_detected = true;
                        stop_trigger_x_scan = scan;
                    }
                }

                // With two receivers, the start trigger is reported only after both streams sit on
                // their trigger scans, so the first reported scan lines up across receivers.
                if (_xdevice2Enabled || _pdevice2Enabled) {
                    if (_startTriggerXP2Detected) {
                        if (_dataSyncBufferXP2ReadIndex == _startTriggerXP2SyncBufferScan) {
                            _startTriggerXP2Detected = false;
                            _startTriggerXP2TransferBufferDetected = true;
                        }
                    }

                    // XP2 is already at its trigger and XP1 is not. One XP1 scan is dropped per
                    // iteration while XP2's read index holds still. Example: XP1 is two scans
                    // short of its trigger, so two iterations drop XP1 scans, and on the third
                    // both are pending and copying resumes. Each drop uses up an iteration of
                    // size.
                    if (!_startTriggerXP1TransferBufferDetected && _startTriggerXP2TransferBufferDetected) {
                        _dataSyncBufferXP1ReadIndex++;
                        if (_dataSyncBufferXP1ReadIndex == 20000) {
                            _dataSyncBufferXP1ReadIndex = 0;
                        }
                        _dataSyncBufferXP1AvailableScan--;
                        available = false;
                    }
                    
                    // Mirror case: XP1 waits at its trigger while XP2 scans are dropped until XP2
                    // catches up.
                    if (_startTriggerXP1TransferBufferDetected && !_startTriggerXP2TransferBufferDetected) {
                        _dataSyncBufferXP2ReadIndex++;
                        if (_dataSyncBufferXP2ReadIndex == 20000) {
                            _dataSyncBufferXP2ReadIndex = 0;
                        }
                        _dataSyncBufferXP2AvailableScan--;
                        available = false;
                    }

                    // Both streams are at their trigger scans. The pending flags are cleared and
                    // the start trigger is reported at the column that this same iteration is
                    // about to fill.
                    if (_startTriggerXP1TransferBufferDetected && _startTriggerXP2TransferBufferDetected) {
                        _startTriggerXP1TransferBufferDetected = false;
                        _startTriggerXP2TransferBufferDetected = false;
                        start_trigger_x_detected = true;
                        start_trigger_x_scan = scan;
                    }
                } else {
                    // With a single receiver, a pending start trigger is reported on the same
                    // iteration it was detected.
                    if (_startTriggerXP1TransferBufferDetected) {
                        _startTriggerXP1TransferBufferDetected = false;
                        start_trigger_x_detected = true;
                        start_trigger_x_scan = scan;
                    }
                }

                if (available) {

                    channel = 0;
                    // The Reserved_A value of the scan being read, stored per output column.
                    reserved_a[scan] = _dataSyncBufferXP1.Reserved_A[_dataSyncBufferXP1ReadIndex];
                    // channel keeps counting into the second receiver's loop, so XP2 sensors
                    // follow XP1's. Example: with 16 sensors on XP1, the first XP2 sensor lands in
                    // channel 16.
                    for (int s = 0; s < _xpdevice1InstalledSensors; s++) {
                        samples[channel, scan] = _dataSyncBufferXP1.Samples[s, _dataSyncBufferXP1ReadIndex];
                        // Only the low 8 bits of the XP1 event are kept, so the high byte stays
                        // free for XP2.
                        remote_control_event[scan] = (ushort)((_dataSyncBufferXP1.RemoteControlEvents[_dataSyncBufferXP1ReadIndex]) & 0xFF);
                        for (int q = 0; q < 4; q++) {
                            imu_samples[channel, q, scan] = _dataSyncBufferXP1.ImuSamples[s, q, _dataSyncBufferXP1ReadIndex];
                        }
                        for (int q = 0; q < 3; q++) {
                            acc_samples[channel, q, scan] = _dataSyncBufferXP1.AccelerometerSamples[s, q, _dataSyncBufferXP1ReadIndex];
                        }
                        for (int q = 0; q < 3; q++) {
                            gyro_samples[channel, q, scan] = _dataSyncBufferXP1.GyroscopeSamples[s, q, _dataSyncBufferXP1ReadIndex];
                        }
                        for (int q = 0; q < 3; q++) {
                            mag_samples[channel, q, scan] = _dataSyncBufferXP1.MagnetometerSamples[s, q, _dataSyncBufferXP1ReadIndex];
                        }
                        channel++;
                    }

                    if (_xdevice2Enabled || _pdevice2Enabled) {
                        reserved_a[scan] = _dataSyncBufferXP2.Reserved_A[_dataSyncBufferXP2ReadIndex];
                        for (int s = 0; s < _xpdevice2InstalledSensors; s++) {
                            samples[channel, scan] = _dataSyncBufferXP2.Samples[s, _dataSyncBufferXP2ReadIndex];
                            // The XP2 event is masked to 8 bits and shifted into the high byte.
                            // Example: XP1 0x05 and XP2 0x03 combine to 0x0305.
                            ushort value = (ushort)((_dataSyncBufferXP2.RemoteControlEvents[_dataSyncBufferXP2ReadIndex]) & 0xFF);
                            value <<= 8;
                            remote_control_event[scan] |= value;
                            for (int q = 0; q < 4; q++) {
                                imu_samples[channel, q, scan] = _dataSyncBufferXP2.ImuSamples[s, q, _dataSyncBufferXP2ReadIndex];
                            }
                            for (int q = 0; q < 3; q++) {
                                acc_samples[channel, q, scan] = _dataSyncBufferXP2.AccelerometerSamples[s, q, _dataSyncBufferXP2ReadIndex];
                            }
                            for (int q = 0; q < 3; q++) {
                                gyro_samples[channel, q, scan] = _dataSyncBufferXP2.GyroscopeSamples[s, q, _dataSyncBufferXP2ReadIndex];
                            }
                            for (int q = 0; q < 3; q++) {
                                mag_samples[channel, q, scan] = _dataSyncBufferXP2.MagnetometerSamples[s, q, _dataSyncBufferXP2ReadIndex];
                            }
                            channel++;
                        }
                    }

                    // Foot-switch channels restart at 0 and come only from XP1, using the same
                    // read index as the sensor data.
                    channel = 0;
                    for (int s = 0; s < _xpdevice1InstalledFootSwSensors; s++) {
                        for (int q = 0; q < 4; q++) {
                            insole_imu_samples[channel, q, scan] = _dataSyncBufferXP1.FootSwRawSamples[s, q, _dataSyncBufferXP1ReadIndex];
                        }
                        insole_samples[channel, scan] = _dataSyncBufferXP1.FootSwSamples[s, _dataSyncBufferXP1ReadIndex];
                        channel++;
                    }

                    // Both receivers advance together only on copying iterations, which keeps them
                    // in lockstep after alignment. Each step wraps at 20000 and takes one scan off
                    // the unread count.
                    _dataSyncBufferXP1ReadIndex++;
                    if (_dataSyncBufferXP1ReadIndex == 20000) {
                        _dataSyncBufferXP1ReadIndex = 0;
                    }
                    _dataSyncBufferXP1AvailableScan--;

                    if (_xdevice2Enabled || _pdevice2Enabled) {
                        _dataSyncBufferXP2ReadIndex++;
                        if (_dataSyncBufferXP2ReadIndex == 20000) {
                            _dataSyncBufferXP2ReadIndex = 0;
                        }
                        _dataSyncBufferXP2AvailableScan--;
                    }

                    scan++;
                }
            }


            // Global sensor states.......
            channel = 0;
            // States are per-pass snapshots from each buffer, copied once in the same channel
            // order as the samples.
            for (int s = 0; s < _xpdevice1InstalledSensors; s++) {
                sensor_states[channel] = _dataSyncBufferXP1.SensorStates[s];
                channel++;
            }
            if (_xdevice2Enabled || _pdevice2Enabled) {
                for (int s = 0; s < _xpdevice2InstalledSensors; s++) {
                    sensor_states[channel] = _dataSyncBufferXP2.SensorStates[s];
                    channel++;
                }
            }
            // Foot-switch states are indexed by sensor number directly, from XP1 only.
            for (int s = 0; s < _xpdevice1InstalledFootSwSensors; s++) {
                insole_states[s] = _dataSyncBufferXP1.FootSwSensorStates[s];
            }

            // Drains every insole scan counted this pass. Trigger positions here are indices into
            // the insole arrays, not X/P output columns.
            for (int i = 0; i < size_i; i++) {

                // Trigger search on every samples

                if (_startTriggerIDetected) {
                    if (_dataSyncBufferIReadIndex == _startTriggerISyncBufferScan) {
                        _startTriggerIDetected = false;
                        start_trigger_i_detected = true;
                        start_trigger_i_scan = i;
                    }
                }
                if (_stopTriggerIDetected) {
                    if (_dataSyncBufferIReadIndex == _stopTriggerISyncBufferScan) {
                        _stopTriggerIDetected = false;
                        stop_trigger_i_detected = true;
                        stop_trigger_i_scan = i;
                    }
                }

                // Only enabled insoles are copied. A disabled insole keeps zeros in its slice.
                for (int j = 0; j < 2; j++) {
                    if (_enabledInsole[j]) {
                        for (int q = 0; q < 64; q++) {
                            insole_i_samples[j, q, i] = _dataSyncBufferI.InsoleSamples[j, q, _dataSyncBufferIReadIndex];
                        }
                    }
                }

                // One Reserved_B value per insole scan, copied whether or not an insole is
                // enabled.
                reserved_b[i] = _dataSyncBufferI.Reserved_B[_dataSyncBufferIReadIndex];
                
                // Advances with the same wrap at 20000 and unread-count decrement as the X/P
                // streams.
                _dataSyncBufferIReadIndex++;
                if (_dataSyncBufferIReadIndex == 20000) {
                    _dataSyncBufferIReadIndex = 0;
                }
                _dataSyncBufferIAvailableScan--;
            }
            // States are taken once after the loop and only for enabled insoles. A disabled insole
            // reports 0.
            for (int j = 0; j < 2; j++) {
                if (_enabledInsole[j]) {
                    insole_i_states[j] = _dataSyncBufferI.InsoleStates[j];
                }
            }

            // Drains every insole IMU scan, with triggers located the same way as for the insole
            // stream.
            for (int i = 0; i < size_imu; i++) {

                // Trigger search on every samples

                if (_startTriggerIImuDetected) {
                    if (_dataSyncBufferIImuReadIndex == _startTriggerIImuSyncBufferScan) {
                        _startTriggerIImuDetected = false;
                        start_trigger_imu_detected = true;
                        start_trigger_imu_scan = i;
                    }
                }
                if (_stopTriggerIImuDetected) {
                    if (_dataSyncBufferIImuReadIndex == _stopTriggerIImuSyncBufferScan) {
                        _stopTriggerIImuDetected = false;
                        stop_trigger_imu_detected = true;
                        stop_trigger_imu_scan = i;
                    }
                }


                // For each enabled insole: 4 IMU values, plus 3 accelerometer and 3 gyroscope
                // values per scan.
                for (int j = 0; j < 2; j++) {
                    if (_enabledInsole[j]) {
                        for (int q = 0; q < 4; q++) {
                            insole_imu_i_samples[j, q, i] = _dataSyncBufferIImu.InsoleImuSamples[j, q, _dataSyncBufferIImuReadIndex];
                        }
                        for (int q = 0; q < 3; q++) {
                            acc_imu_i_samples[j, q, i] = _dataSyncBufferIImu.InsoleAccelerometerSamples[j, q, _dataSyncBufferIImuReadIndex];
                            gyro_imu_i_samples[j, q, i] = _dataSyncBufferIImu.InsoleGyroscopeSamples[j, q, _dataSyncBufferIImuReadIndex];
                        }
                    }
                }

                // Same wrapping advance and unread-count decrement as the other streams.
                _dataSyncBufferIImuReadIndex++;
                if (_dataSyncBufferIImuReadIndex == 20000) {
                    _dataSyncBufferIImuReadIndex = 0;
                }
                _dataSyncBufferIImuAvailableScan--;
            }

            int channel_n = 0;
            for (int i = 0; i < underflow; i++) {

                for (int j = 0; j < 4; j++) {
                    // Trigger search on every samples
                    if (_startTriggerHDetected[j]) {
                        if (_dataSyncBufferHReadIndex[j] == _startTriggerHSyncBufferScan[j]) {
                            _startTriggerHDetected[j] = false;
                            _startTriggerHTransferBufferDetected[j] = true;
                        }
                    }
                    if (_stopTriggerHDetected[j]) {
                        if (_dataSyncBufferHReadIndex[j] == _stopTriggerHSyncBufferScan[j]) {
                            _stopTriggerHDetected[j] = false;
                        }
                    }
                }

                if (_startTriggerXP1TransferBufferDetected && _startTriggerXP2TransferBufferDetected) {
                    _startTriggerXP1TransferBufferDetected = false;
                    _startTriggerXP2TransferBufferDetected = false;
                    start_trigger_x_detected = true;
                    start_trigger_x_scan = scan;
                }
            }

            // Drains every analog scan. Trigger positions are indices into the analog arrays.
            for (int i = 0; i < size_a; i++) {

                // Trigger search on every samples

                if (_startTriggerADetected) {
                    if (_dataSyncBufferAReadIndex == _startTriggerASyncBufferScan) {
                        _startTriggerADetected = false;
                        start_trigger_a_detected = true;
                        start_trigger_a_scan = i;
                    }
                }
                if (_stopTriggerADetected) {
                    if (_dataSyncBufferAReadIndex == _stopTriggerASyncBufferScan) {
                        _stopTriggerADetected = false;
                        stop_trigger_a_detected = true;
                        stop_trigger_a_scan = i;
                    }
                }

                for (int j = 0; j < 32; j++) {
                    analog_samples[j, i] = _dataSyncBufferA.AnalogSamples[j, _dataSyncBufferAReadIndex];
                    // AnalogStates is not indexed by scan, so each pass through this loop rewrites
                    // the same values. If size_a is 0, the states stay zero.
                    analog_states[j] = _dataSyncBufferA.AnalogStates[j];
                }

                // Same wrapping advance and unread-count decrement as the other streams.
                _dataSyncBufferAReadIndex++;
                if (_dataSyncBufferAReadIndex == 20000) {
                    _dataSyncBufferAReadIndex = 0;
                }
                _dataSyncBufferAAvailableScan--;
            }
            // No event is raised, and no statistics are read, when every stream was empty this
            // pass. An event can still carry ScanNumber 0 if all X/P iterations were alignment
            // drops.
            if (size > 0 || size_a > 0 || underflow > 0 || size_imu > 0 || size_i > 0) {

                // Per-sensor RF counters use the same channel layout as the samples, with XP1
                // sensors first.
                channel = 0;
                for (int s = 0; s < _xpdevice1InstalledSensors; s++) {
                    rem_lost[channel] = _dataSyncBufferXP1.SensorRFLostPackets[s];
                    received_packets[channel] = _dataSyncBufferXP1.SensorRFReceivedPackets[s];
                    channel++;
                }
                rem_ir_lost[0] = _dataSyncBufferXP1.RemoteControlRFLostPackets[0];
                received_ir_packets[0] = _dataSyncBufferXP1.RemoteControlRFReceivedPackets[0];

                // Transfer rate and USB lost packets are summed across both receivers below, and
                // the low-performance flag is ORed.
                int data_rate = _dataSyncBufferXP1.DataTransferRate;
                int lost_length = _dataSyncBufferXP1.SensorUSBLostPackets;
                bool low_performance = _dataSyncBufferXP1.UsbLowPerformance;

                // XP1 remote-control state goes into the low byte, but only when the first X
                // device is enabled. A P device leaves it 0.
                ushort remote_control_state = 0;
                if (_xdevice1Enabled)
                    remote_control_state = (ushort)((_dataSyncBufferXP1.RemoteControlState) & 0xFF);

                // The high byte is filled only for the second X device. A second P device
                // contributes sensors and counters but no remote-control state.
                if (_xdevice2Enabled) {
                    ushort tmp = (ushort)((_dataSyncBufferXP2.RemoteControlState) & 0xFF);
                    tmp <<= 8;
                    remote_control_state |= tmp;
                }
                if (_xdevice2Enabled || _pdevice2Enabled) {
                    for (int s = 0; s < _xpdevice2InstalledSensors; s++) {
                        rem_lost[channel] = _dataSyncBufferXP2.SensorRFLostPackets[s];
                        received_packets[channel] = _dataSyncBufferXP2.SensorRFReceivedPackets[s];
                        channel++;
                    }
                    rem_ir_lost[1] = _dataSyncBufferXP2.RemoteControlRFLostPackets[0];
                    received_ir_packets[1] = _dataSyncBufferXP2.RemoteControlRFReceivedPackets[0];
                    data_rate += _dataSyncBufferXP2.DataTransferRate;
                    lost_length += _dataSyncBufferXP2.SensorUSBLostPackets;
                    low_performance = low_performance || _dataSyncBufferXP2.UsbLowPerformance;
                }

                // Both insole slots are read whether or not each insole is enabled.
                for (int i = 0; i < 2; i++) {
                    rem_ir_lost2[i] = _dataSyncBufferI.InsoleRFLostPackets[i];
                    received_ir_packets2[i] = _dataSyncBufferI.InsoleRFReceivedPackets[i];
                }

                // All four HD EMG counter slots are read on every event.
                for (int i = 0; i < 4; i++) {
                    rem_hd_emg_lost[i] = _dataSyncBufferH.HDsEmgRFLostPackets[i];
                    received_hd_emg_packets[i] = _dataSyncBufferH.HDsEmgRFReceivedPackets[i];
                }

                // ScanNumber is the count of filled X/P columns (scan), not size. The insole and
                // analog counts are the full drained amounts, so each group of arrays has its own
                // valid length.
                var ev = new DataAvailableEventArgs() {
                    ScanNumber = scan,
                    StartTriggerDetected = start_trigger_x_detected,
                    StopTriggerDetected = stop_trigger_x_detected,
                    StartTriggerScan = start_trigger_x_scan,
                    StopTriggerScan = stop_trigger_x_scan,

                    StartInsoleTriggerDetected = start_trigger_i_detected,
                    StopInsoleTriggerDetected = stop_trigger_i_detected,
                    StartInsoleTriggerScan = start_trigger_i_scan,
                    StopInsoleTriggerScan = stop_trigger_i_scan,
                    StartInsoleImuTriggerDetected = start_trigger_imu_detected,
                    StopInsoleImuTriggerDetected = stop_trigger_imu_detected,
                    StartInsoleImuTriggerScan = start_trigger_imu_scan,
                    StopInsoleImuTriggerScan = stop_trigger_imu_scan,
  
                    StartAnalogTriggerDetected = start_trigger_a_detected,
                    StopAnalogTriggerDetected = stop_trigger_a_detected,
                    StartAnalogTriggerScan = start_trigger_a_scan,
                    StopAnalogTriggerScan = stop_trigger_a_scan,

                    DataTransferRate = data_rate,
                    UsbLowPerformance = low_performance,

                    UsbLostPackets = lost_length,
                    EmgSamples = samples,
                    ImuSamples = imu_samples,
                    AccelerometerSamples = acc_samples,
                    GyroscopeSamples = gyro_samples,
                    MagnetometerSamples = mag_samples,
                    FootSwSamples = insole_samples,
                    FootSwRawSamples = insole_imu_samples,
                    SyncSamples = null,
                    SensorStates = sensor_states,
                    FootSwSensorStates = insole_states,
                    Reserved_A = reserved_a,
                    Reserved_B = reserved_b,
                    RemoteControlEvents = remote_control_event,
                    RemoteControlState = remote_control_state,
                    InsoleScanNumber = size_i,
                    InsoleImuScanNumber = size_imu,
                    InsoleSamples = insole_i_samples,
                    InsoleImuSamples = insole_imu_i_samples,
                    InsoleAccelerometerSamples = acc_imu_i_samples,
                    InsoleGyroscopeSamples = gyro_imu_i_samples,
                    InsoleStates = insole_i_states,
                    AnalogScanNumber = size_a,
                    AnalogSamples = analog_samples,
                    AnalogStates = analog_states
                };


                // The handler runs synchronously on this thread, so a slow handler delays the next
                // drain and lets the buffers fill toward overrun. No event is raised during
                // disposal.
                if (DataAvailable != null && !IsDisposing) {
                    DataAvailable(this, ev);
                }

            }
        }

        #endregion

        #region SensorAndRemoteControl Memory

        /// <summary>
        /// Start Sensor Memory Selective Reading.
        /// </summary>
        /// <param name="trialId">Trial ID</param>
        public void WI_StartSensorMemorySelectiveReading(UInt16 trialId) {
            // Passes the trial id to the insole device under the shared lock. If that device is
            // disabled, nothing happens.
            lock (_codeLocker) {
                if (_ideviceEnabled) {
                    Idevice.Capture.StartFromSensorMemory(trialId);
                }
            }
        }
        /// <summary>
        /// Stop Sensor Memory Reading.
        /// </summary>
        public void WI_StopSensorMemoryReading() {
            // Stops the insole device's memory reading. If that device is disabled, nothing
            // happens.
            lock (_codeLocker) {
                if (_ideviceEnabled) {
                    Idevice.Capture.StopFromSensorMemory();
                }
            }
        }
        /// <summary>
        /// Get Sensor Memory Status.
        /// </summary>
        public I.Interfaces.IInsoleMemoryStatus WI_GetSensorMemoryStatus() {
            // Returns an empty status object when the insole device is disabled. Otherwise it runs
            // the asynchronous read on the thread pool and blocks, while holding the lock, until
            // the read completes. GetResult rethrows the read's own exception rather than an
            // AggregateException.
            lock (_codeLocker) {
                I.Interfaces.IInsoleMemoryStatus insoleMemoryStatus = new I.Definitions.InsoleMemoryStatus();
                if (_ideviceEnabled) {
                    insoleMemoryStatus = Task.Run(() => Idevice.ReadInsoleMemoryStatus()).GetAwaiter().GetResult();
                }
                return insoleMemoryStatus;
            }
        }

        /// <summary>
        /// MWTIDs of devices not in private mode.
        /// </summary>
        public List<Int32> FixedMemoryIds {
            // One entry per enabled device, in the order X1, P1, X2, P2, B. Only X devices supply
            // a value read from the device; P and B devices add 0. With no device enabled, the
            // list is empty.
            get {
                lock (_codeLocker) {
                    List<Int32> memIds = new List<Int32>();
                    if (_xdevice1Enabled) {
                        memIds.Add(Xdevice1.FixedMemoryId);
                    }
                    if (_pdevice1Enabled) {
                        memIds.Add(0);
                    }
                    if (_xdevice2Enabled) {
                        memIds.Add(Xdevice2.FixedMemoryId);
                    }
                    if (_pdevice2Enabled) {
                        memIds.Add(0);
                    }
                    if (_bdeviceEnabled) {
                        memIds.Add(0);
                    }
                    return memIds;
                }
            }
        }

        /// <summary>
        /// Start sensors memory recording.
        /// </summary>
        public void StartSensorMemoryRecording() {
            // Devices are started in order, then GetStateAfterStartSensorMemoryRecording(true) is
            // asked for confirmation. If it returns false, every device started in this call is
            // told to stop, and a timeout exception is thrown.
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.Sensor.StartMemoryRecording();
                }
                if (_bdeviceEnabled) {
                    Bdevice.Sensor.StartMemoryRecording();
                }
                // WavePlusLight P devices have no sensor memory. By the time this check throws, the
                // receivers earlier in the sequence have already been told to start.
                if (_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight || _pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight) {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, DeviceError.FeatureNotSupportedByTheDevice);
                }
                if (_pdevice1Enabled) {
                    Pdevice1.Sensor.StartMemoryRecording();
                }
                if (_xdevice2Enabled) {
                    Xdevice2.Sensor.StartMemoryRecording();
                }
                if (_ideviceEnabled) {
                    Idevice.StartMemoryRecording();
                }
                if (!GetStateAfterStartSensorMemoryRecording(true)) {
                    if (_xdevice1Enabled) {
                        Xdevice1.Sensor.StopMemoryRecording();
                    }
                    if (_xdevice2Enabled) {
                        Xdevice2.Sensor.StopMemoryRecording();
                    }
                    if (_pdevice1Enabled) {
                        Pdevice1.Sensor.StopMemoryRecording();
                    }
                    if (_bdeviceEnabled) {
                        Bdevice.Sensor.StopMemoryRecording();
                    }
                    if (_ideviceEnabled) {
                        Idevice.StopMemoryRecording();
                    }
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryRecording, DeviceError.TimeoutWaitingForDeviceStateChange);
                } 
            }
        }

        /// <summary>
        /// Stop sensors memory recording.
        /// </summary>
        public void StopSensorMemoryRecording() {
            // Stops devices in the same order as the start. The WavePlusLight check runs after the
            // first X device and the B device have already been stopped. A failed confirmation
            // throws without restarting anything.
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.Sensor.StopMemoryRecording();
                }
                if (_bdeviceEnabled) {
                    Bdevice.Sensor.StopMemoryRecording();
                }
                if (_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight || _pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight) {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, DeviceError.FeatureNotSupportedByTheDevice);
                }
                if (_pdevice1Enabled) {
                    Pdevice1.Sensor.StopMemoryRecording();
                }
                if (_xdevice2Enabled) {
                    Xdevice2.Sensor.StopMemoryRecording();
                }
                if (_ideviceEnabled) {
                    Idevice.StopMemoryRecording();
                }
                if (!GetStateAfterStopSensorMemoryRecording(true)) {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryRecording, DeviceError.TimeoutWaitingForDeviceStateChange);
                }
            }
        }
        /// <summary>
        /// Clear sensor memory content.
        /// </summary>
        /// <param name="sensor">Sensor number</param>
        public void ClearSensorMemory(int sensor) {
            // The sensor number is passed through unchanged.
            lock (_codeLocker) {
                // WavePlusLight P devices cannot clear memory. The clear itself is sent only to the first
                // P device.
                if (_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight || _pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight) {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToClearSensorMemory, DeviceError.FeatureNotSupportedByTheDevice);
                }
                if (_pdevice1Enabled) {
                    Pdevice1.Sensor.ClearMemory(sensor);
                }
            }
        }
        /// <summary>
        /// Format sensors memory.
        /// </summary>
        /// <param name="sensor">0 for ALL, or sensor number</param>
        public void FormatSensorMemory(int sensor) {
            // Sensor 0 is sent as 0 to every enabled device. The WavePlusLight check runs only
            // after the X and B devices have been formatted, so they are formatted even when it
            // throws.
            lock (_codeLocker) {
                if (sensor == 0) {
                    if (_xdevice1Enabled) {
                        Xdevice1.Sensor.FormatMemory(sensor);
                    }
                    if (_xdevice2Enabled) {
                        Xdevice2.Sensor.FormatMemory(sensor);
                    }
                    if (_bdeviceEnabled) {
                        Bdevice.Sensor.FormatMemory(sensor);
                    }
                    if (_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight || _pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight) {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToFormatSensorMemory, DeviceError.FeatureNotSupportedByTheDevice);
                    }
                    if (_pdevice1Enabled) {
                        Pdevice1.Sensor.FormatMemory(sensor);
                    }
                    if (_ideviceEnabled) {
                        Idevice.FormatMemory(sensor);
                    }
                    return;
                } else {
                    // A nonzero sensor is a 1-based number across the receivers. Numbers up to the
                    // first device's installed count go to that device, and larger ones are
                    // shifted down for the second. Example: with 16 installed, sensor 20 becomes
                    // sensor 4 on the second X device.
                    if (_xdevice1Enabled) {
                        if (sensor <= Xdevice1.InstalledSensors) {
                            Xdevice1.Sensor.FormatMemory(sensor);
                        } else {
                            sensor = sensor - Xdevice1.InstalledSensors;
                            if (_xdevice2Enabled) {
                                Xdevice2.Sensor.FormatMemory(sensor);
                            }
                        }
                    }
                    // The same split, using the first P device's installed count.
                    if (_pdevice1Enabled) {
                        if (sensor <= Pdevice1.InstalledSensors) {
                            Pdevice1.Sensor.FormatMemory(sensor);
                        } else {
                            sensor = sensor - Pdevice1.InstalledSensors;
                            if (_xdevice2Enabled) {
                                Xdevice2.Sensor.FormatMemory(sensor);
                            }
                        }
                    }

                }
            }
        }

        #endregion

        #region PDevice

        /// <summary>
        /// Start Sensor Memory Reading.
        /// </summary>
        public void WP_StartSensorMemoryReading() {
            lock (_codeLocker) {
                // Reading sensor memory is refused for any WavePlusLight P device. The reading runs only
                // on the first P device, and its state is then confirmed.
                if (_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight || _pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight) {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorMemoryReading, DeviceError.FeatureNotSupportedByTheDevice);
                }
                if (_pdevice1Enabled) {
                    // Starts reading from sensor memory on the first P device, then asks for
                    // confirmation of the new state.
                    Pdevice1.Capture.StartFromSensorMemory(false,false,0);
                    this.WP_GetStateAfterStartSensorMemoryReading(true);
                }
            }
        }

        /// <summary>
        /// Start Sensor Memory Selective Reading.
        /// </summary>
        /// <param name="trial">Trial number</param>
        public void WP_StartSensorMemorySelectiveReading(int trial) {
            // The 1-based trial becomes a 0-based index (trial 1 becomes 0). A status query and a
            // 200 ms sleep come before the start, all inside the lock, so other locked calls wait
            // through the sleep.
            lock (_codeLocker) {
                if (_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight || _pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight) {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading, DeviceError.FeatureNotSupportedByTheDevice);
                }
                if (_pdevice1Enabled) {
                    Pdevice1.Capture.SensorsMemoryStatus();
                    System.Threading.Thread.Sleep(200);
                    Pdevice1.Capture.StartFromSensorMemory(false, true, trial - 1);
                    this.WP_GetStateAfterStartSensorMemoryReading(true);
                }
            }
        }
        /// <summary>
        /// Stop Sensor Memory Reading.
        /// </summary>
        public void WP_StopSensorMemoryReading() {
            // Sensor reading is stopped first, then the capture, then the new state is confirmed.
            // Nothing happens when the first P device is disabled.
            lock (_codeLocker) {
                if (_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight || _pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight) {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopSensorMemoryReading, DeviceError.FeatureNotSupportedByTheDevice);
                }
                if (_pdevice1Enabled) {
                    Pdevice1.Sensor.StopMemoryReading();
                    Pdevice1.Capture.StopFromSensorMemory(false);
                    this.WP_GetStateAfterStopSensorMemoryReading(true);
                }
            }
        }

        /// <summary>
        /// Get Sensor Memory Status.
        /// </summary>
        public P.Interfaces.IPSensorMemoryStatus WP_SensorsMemoryStatus() {
            // Returns null when the first P device is disabled, even if the second one is enabled.
            lock (_codeLocker) {
                if (_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight || _pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight) {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorMemoryStatus, DeviceError.FeatureNotSupportedByTheDevice);
                }
                if (_pdevice1Enabled) {
                    return Pdevice1.Capture.SensorsMemoryStatus();
                } else {
                    return null;
                }
            }
        }

        #endregion
    }
}
