/*
 * Decodes insole packet words held in _sensorPacketBuffer into per-insole float arrays, and fills
 * in and publishes substitute data when transfer packets are lost. The mixed decoder turns two
 * accelerometer/gyroscope samples and two fixed-point quaternions from one slot into scaled values
 * and remapped unit quaternions. The high-resolution decoder joins two 32-channel slots (16 with
 * 14, 17 with 15) into one 64-channel insole frame plus a state word.
 * DuplicateAndPublishLastPackets first flushes the data already buffered in the class fields
 * through the DataAvailable event. Then, for each lost packet, it runs every enabled slot through
 * its decoder with the valid flag false and raises one event per packet, using arrays allocated
 * once per call. Which decoder owns slots 14 to 17 depends on _insoleRfProtocol, _insoleRfAcqType
 * and the _enabledInsole/_enabledSensor flags, and no event is raised while
 * _isFirstDataAvailableEvent is true.
 */
using System;
using SyvaVik.Common.Definitions;
using CyUSB;

namespace SyvaVik.Sys.X
{
    internal partial class XDataTransfer : IDisposable
    {
        /// <summary>
        /// Fills two consecutive IMU samples for one insole from one slot's words, at
        /// startImuInsoleSampleNumber and the next index. Accelerometer data sits in words 0-2 and
        /// 23-25, gyroscope data in 3-5 and 26-28, the first quaternion in 6-13 and the second in
        /// 14-21. Only the pairing of isValidPacket false with duplicateLastValue true changes the
        /// result: the first sample then copies the second sample's words, so a lost packet yields
        /// two identical samples. Every output array needs at least startImuInsoleSampleNumber + 2
        /// entries in its last dimension.
        /// </summary>
        private void InsoleImuMixedDataPacketDecoder(int sensor, int insole, int startImuInsoleSampleNumber, bool isValidPacket, bool duplicateLastValue,
                                                ref float[,,] insoleImuSamples, ref float[,] insoleImuSampleChecked, ref float[,,] insoleAccelerometerSamples, ref float[,,] insoleGyroscopeSamples)
        {
            // Holds one 32-bit quaternion component assembled from a high word and a low word.
            int counter;

            // feetQA to feetQD hold the four decoded components in packet order; modulo is their
            // Euclidean length, used to normalize them.
            float feetQA, feetQB, feetQC, feetQD, modulo;

            // Offset from startImuInsoleSampleNumber: 0 for the first sample of the pair and 1 for
            // the second. It is reset to 0 before the quaternion part reuses it.
            int sensorsScanCounter = 0;

            //--- IMU data ----
            if (isValidPacket)
            {
                // Subtracting 32768 maps the unsigned word onto a range centred on zero before
                // scaling. For example, a word of 33768 gives 1000 times
                // _insoleAccelerometerADCunitToG, a word of 32768 gives 0, and a word of 0 gives
                // -32768 times the factor.
                insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _insoleAccelerometerADCunitToG); ;
                insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _insoleAccelerometerADCunitToG); ;
                insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _insoleAccelerometerADCunitToG); ;
                // Gyroscope words 3 to 5 use the same 32768 offset but are scaled by
                // _insoleGyroscopeADCunitToDPS instead.
                insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _insoleGyroscopeADCunitToDPS); ;
                insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _insoleGyroscopeADCunitToDPS); ;
                insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _insoleGyroscopeADCunitToDPS); ;
            }
            else
            {
                // With the packet marked invalid and duplication requested, the first sample is
                // taken from the second sample's words 23 to 28, so both output samples carry the
                // same values.
                if (duplicateLastValue)
                {
                    insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _insoleAccelerometerADCunitToG); ;
                    insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _insoleAccelerometerADCunitToG); ;
                    insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _insoleAccelerometerADCunitToG); ;
                    insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _insoleGyroscopeADCunitToDPS); ;
                    insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _insoleGyroscopeADCunitToDPS); ;
                    insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _insoleGyroscopeADCunitToDPS); ;
                }
                else
                {
                    // An invalid packet without duplication decodes exactly like a valid one, from
                    // words 0 to 5.
                    insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _insoleAccelerometerADCunitToG); ;
                    insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _insoleAccelerometerADCunitToG); ;
                    insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _insoleAccelerometerADCunitToG); ;
                    insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _insoleGyroscopeADCunitToDPS); ;
                    insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _insoleGyroscopeADCunitToDPS); ;
                    insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _insoleGyroscopeADCunitToDPS); ;
                }
            }

            // Moves the write position to the second sample of the pair.
            sensorsScanCounter++;

            // The second sample always comes from words 23 to 28, whatever the valid and duplicate
            // flags are.
            insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _insoleAccelerometerADCunitToG); ;
            insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _insoleAccelerometerADCunitToG); ;
            insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _insoleAccelerometerADCunitToG); ;
            insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _insoleGyroscopeADCunitToDPS); ;
            insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _insoleGyroscopeADCunitToDPS); ;
            insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _insoleGyroscopeADCunitToDPS); ;

            sensorsScanCounter++;

            //--- Quaternions handling -------------------
            sensorsScanCounter = 0;
            // The first quaternion follows the same rule as the first IMU sample. Words 14 to 21
            // are used only for an invalid packet with duplication; otherwise words 6 to 13 are
            // used.
            if (isValidPacket)
            {
                counter = _sensorPacketBuffer[sensor, 6];
                // For a 16-bit high word, shifting by 16 puts its top bit into the int's sign bit,
                // so the pair reads as a signed 32-bit value. For example, high 0xFFFF with low
                // 0xFFFF gives -1, and high 0x4000 with low 0 gives 0x40000000.
                counter = (counter << 16) | _sensorPacketBuffer[sensor, 7];
                // Dividing by 2^30 (1073741824) in double arithmetic turns the fixed-point value
                // into a float, so 0x40000000 becomes 1.0 and 0xC0000000 becomes -1.0.
                feetQA = (float)((double)(counter * (double)1 / 1073741824));

                counter = _sensorPacketBuffer[sensor, 8];
                counter = (counter << 16) | _sensorPacketBuffer[sensor, 9];
                feetQB = (float)((double)(counter * (double)1 / 1073741824));

                counter = _sensorPacketBuffer[sensor, 10];
                counter = (counter << 16) | _sensorPacketBuffer[sensor, 11];
                feetQC = (float)((double)(counter * (double)1 / 1073741824));

                counter = _sensorPacketBuffer[sensor, 12];
                counter = (counter << 16) | _sensorPacketBuffer[sensor, 13];
                feetQD = (float)((double)(counter * (double)1 / 1073741824));
            }
            else
            {
                if (duplicateLastValue)
                {
                    // Duplicated case: the first quaternion repeats the second one, read from
                    // words 14 to 21.
                    counter = _sensorPacketBuffer[sensor, 14];
                    counter = (counter << 16) | _sensorPacketBuffer[sensor, 15];
                    feetQA = (float)((double)(counter * (double)1 / 1073741824));

                    counter = _sensorPacketBuffer[sensor, 16];
                    counter = (counter << 16) | _sensorPacketBuffer[sensor, 17];
                    feetQB = (float)((double)(counter * (double)1 / 1073741824));

                    counter = _sensorPacketBuffer[sensor, 18];
                    counter = (counter << 16) | _sensorPacketBuffer[sensor, 19];
                    feetQC = (float)((double)(counter * (double)1 / 1073741824));

                    counter = _sensorPacketBuffer[sensor, 20];
                    counter = (counter << 16) | _sensorPacketBuffer[sensor, 21];
                    feetQD = (float)((double)(counter * (double)1 / 1073741824));
                }
                else
                {
                    counter = _sensorPacketBuffer[sensor, 6];
                    counter = (counter << 16) | _sensorPacketBuffer[sensor, 7];
                    feetQA = (float)((double)(counter * (double)1 / 1073741824));

                    counter = _sensorPacketBuffer[sensor, 8];
                    counter = (counter << 16) | _sensorPacketBuffer[sensor, 9];
                    feetQB = (float)((double)(counter * (double)1 / 1073741824));

                    counter = _sensorPacketBuffer[sensor, 10];
                    counter = (counter << 16) | _sensorPacketBuffer[sensor, 11];
                    feetQC = (float)((double)(counter * (double)1 / 1073741824));

                    counter = _sensorPacketBuffer[sensor, 12];
                    counter = (counter << 16) | _sensorPacketBuffer[sensor, 13];
                    feetQD = (float)((double)(counter * (double)1 / 1073741824));
                }
            }

            //---- Normalize quaternion -------------------
            if (!((feetQA == 0) && (feetQB == 0) && (feetQC == 0)) || !(feetQD == 0))
            {
                // The guarding condition is false only when all four components are exactly zero.
                // In that case the division by a zero modulo is skipped and the previous contents
                // of insoleImuSampleChecked for this insole become the output. Example: components
                // 2, 0, 0, 0 give modulo 2 and become 1, 0, 0, 0, while 0.5, 0.5, 0.5, 0.5 give
                // modulo 1 and stay unchanged.
                modulo = (float)System.Math.Sqrt((feetQA * feetQA) + (feetQB * feetQB) + (feetQC * feetQC) + (feetQD * feetQD));
                // insoleImuSampleChecked belongs to the caller and keeps its values between calls,
                // so it acts as the last good quaternion for each insole row.
                insoleImuSampleChecked[insole, 0] = feetQA / modulo;
                insoleImuSampleChecked[insole, 1] = feetQB / modulo;
                insoleImuSampleChecked[insole, 2] = feetQC / modulo;
                insoleImuSampleChecked[insole, 3] = feetQD / modulo;
            }

            // Components are reordered on output. Checked values a, b, c, d are stored as a, c,
            // -b, d: index 1 takes the third component, index 2 takes the negated second, and
            // indices 0 and 3 stay in place.
            insoleImuSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = insoleImuSampleChecked[insole, 0];
            insoleImuSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = insoleImuSampleChecked[insole, 2];
            insoleImuSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = -insoleImuSampleChecked[insole, 1];
            insoleImuSamples[insole, 3, startImuInsoleSampleNumber + sensorsScanCounter] = insoleImuSampleChecked[insole, 3];

            sensorsScanCounter++;

            // The second quaternion always comes from words 14 to 21 and goes through the same
            // fixed-point conversion, zero check and normalization as the first.
            counter = _sensorPacketBuffer[sensor, 14];
            counter = (counter << 16) | _sensorPacketBuffer[sensor, 15];
            feetQA = (float)((double)(counter * (double)1 / 1073741824));

            counter = _sensorPacketBuffer[sensor, 16];
            counter = (counter << 16) | _sensorPacketBuffer[sensor, 17];
            feetQB = (float)((double)(counter * (double)1 / 1073741824));

            counter = _sensorPacketBuffer[sensor, 18];
            counter = (counter << 16) | _sensorPacketBuffer[sensor, 19];
            feetQC = (float)((double)(counter * (double)1 / 1073741824));

            counter = _sensorPacketBuffer[sensor, 20];
            counter = (counter << 16) | _sensorPacketBuffer[sensor, 21];
            feetQD = (float)((double)(counter * (double)1 / 1073741824));

            //---- Normalize quaternion -------------------
            if (!((feetQA == 0) && (feetQB == 0) && (feetQC == 0)) || !(feetQD == 0))
            {
                modulo = (float)System.Math.Sqrt((feetQA * feetQA) + (feetQB * feetQB) + (feetQC * feetQC) + (feetQD * feetQD));
                insoleImuSampleChecked[insole, 0] = feetQA / modulo;
                insoleImuSampleChecked[insole, 1] = feetQB / modulo;
                insoleImuSampleChecked[insole, 2] = feetQC / modulo;
                insoleImuSampleChecked[insole, 3] = feetQD / modulo;
            }

            // Same reordering as for the first sample. If the second quaternion was all zero, this
            // sample repeats the first sample's normalized quaternion, because
            // insoleImuSampleChecked was left unchanged.
            insoleImuSamples[insole, 0, startImuInsoleSampleNumber + sensorsScanCounter] = insoleImuSampleChecked[insole, 0];
            insoleImuSamples[insole, 1, startImuInsoleSampleNumber + sensorsScanCounter] = insoleImuSampleChecked[insole, 2];
            insoleImuSamples[insole, 2, startImuInsoleSampleNumber + sensorsScanCounter] = -insoleImuSampleChecked[insole, 1];
            insoleImuSamples[insole, 3, startImuInsoleSampleNumber + sensorsScanCounter] = insoleImuSampleChecked[insole, 3];

            sensorsScanCounter++;
        }
        /// <summary>
        /// Decodes one half of a high-resolution insole frame at the single sample index
        /// startInsoleSampleNumber. Slot 16 provides channels 0-31 and the state of insole 0, and
        /// slot 14 provides channels 32-63; slot 17 and slot 15 do the same for insole 1. A half is
        /// written only when both slots of its pair are flagged in isValidPackets, which is indexed
        /// by slot number and so needs at least 18 entries. Any other sensor value writes nothing
        /// and only clears the state.
        /// </summary>
        private void InsoleHrDataPacketDecoder(int sensor, int insole, int startInsoleSampleNumber, bool[] isValidPackets, ref float[,,] insoleSamples, ref short[] insoleStates)
        {
            // The state is cleared on every call, including calls for slots 14 and 15, which never
            // set it. For each insole, the call for slot 16 or 17 must therefore come after the
            // call for its partner slot, or the state it wrote is lost. The caller below uses the
            // order 14, 15, 16, 17.
            insoleStates[insole] = 0;
            int counter;
            switch (sensor)
            {
                case 16:
                    // Both slots of insole 0 (14 and 16) must be valid; otherwise nothing is
                    // written and the state stays 0.
                    if (isValidPackets[14] && isValidPackets[16])
                    {
                        counter = 0;
                        // counter tracks the destination channel (0 to 31 here) while
                        // sampleCounter tracks the source word.
                        for (int sampleCounter = 0; sampleCounter < 32; sampleCounter++)
                        {
                            // Each word is scaled by 5 * 10 / 4096, that is 50/4096: a word of
                            // 4096 gives 50.0, 2048 gives 25.0 and 0 gives 0.
                            insoleSamples[insole, counter, startInsoleSampleNumber] = (float)((_sensorPacketBuffer[sensor, sampleCounter]) * (double)5 * 10 / 4096);
                            counter++;
                        }

                        // The low four bits of word 32 form the base of the state, and bit 4
                        // (value 16) is always set for a decoded frame.
                        insoleStates[insole] = (short)((_sensorPacketBuffer[sensor, 32]) & 15);
                        insoleStates[insole] |= 16;

                        // Shift binds tighter than &, so this masks with 7 << 8 and then shifts
                        // right by 8. It reads bits 8 to 10 of word 33, the same field the slot 17
                        // branch reads as (word >> 8) & 7.
                        int sampleRate = ((_sensorPacketBuffer[sensor, 33]) & 7 << 8) >> 8;

                        // Rate codes 1 to 4 each set bit 8 (value 256). Codes 1 to 3 also place
                        // the code itself in bits 5 and 6, and code 4 sets bit 7. Code 0 adds
                        // nothing, and codes 5 to 7 match no case and add nothing. Example: word
                        // 32 = 5 and rate code 2 give 5 | 16 | 256 | 64 = 341.
                        switch (sampleRate)
                        {
                            case 0:
                                {
                                    insoleStates[insole] |= 0;
                                    break;
                                }
                            case 1:
                                {
                                    insoleStates[insole] |= 1 << 8;
                                    insoleStates[insole] |= 1 << 5;
                                    break;
                                }
                            case 2:
                                {
                                    insoleStates[insole] |= 1 << 8;
                                    insoleStates[insole] |= 1 << 6;
                                    break;
                                }
                            case 3:
                                {
                                    insoleStates[insole] |= 1 << 8;
                                    insoleStates[insole] |= (1 << 6 | 1 << 5);
                                    break;
                                }
                            case 4:
                                {
                                    insoleStates[insole] |= 1 << 8;
                                    insoleStates[insole] |= 1 << 7;
                                    break;
                                }
                        }
                    }
                    break;
                // Slot 14 fills channels 32 to 63 of insole 0 under the same validity pair as slot
                // 16, and leaves the state at 0.
                case 14:
                    if (isValidPackets[14] && isValidPackets[16])
                    {
                        // Starting at 32 places this slot's 32 words after the ones written for
                        // slot 16.
                        counter = 32;
                        for (int sampleCounter = 0; sampleCounter < 32; sampleCounter++)
                        {
                            insoleSamples[insole, counter, startInsoleSampleNumber] = (float)((_sensorPacketBuffer[sensor, sampleCounter]) * (double)5 * 10 / 4096);
                            counter++;
                        }
                    }
                    break;
                // Slot 17 is the insole 1 counterpart of slot 16, gated by slots 15 and 17, with
                // the same scaling and state encoding.
                case 17:
                    if (isValidPackets[15] && isValidPackets[17])
                    {
                        counter = 0;
                        for (int sampleCounter = 0; sampleCounter < 32; sampleCounter++)
                        {
                            insoleSamples[insole, counter, startInsoleSampleNumber] = (float)((_sensorPacketBuffer[sensor, sampleCounter]) * (double)5 * 10 / 4096);
                            counter++;
                        }
                        insoleStates[insole] = (short)((_sensorPacketBuffer[sensor, 32]) & 15);
                        insoleStates[insole] |= 16;

                        // Reads the same bits 8 to 10 of word 33 as the slot 16 branch, written
                        // here with the shift before the mask.
                        int sampleRate = ((_sensorPacketBuffer[sensor, 33]) >> 8) & 7;
                        switch (sampleRate)
                        {
                            case 0:
                                {
                                    insoleStates[insole] |= 0;
                                    break;
                                }
                            case 1:
                                {
                                    insoleStates[insole] |= 1 << 8;
                                    insoleStates[insole] |= 1 << 5;
                                    break;
                                }
                            case 2:
                                {
                                    insoleStates[insole] |= 1 << 8;
                                    insoleStates[insole] |= 1 << 6;
                                    break;
                                }
                            case 3:
                                {
                                    insoleStates[insole] |= 1 << 8;
                                    insoleStates[insole] |= (1 << 6 | 1 << 5);
                                    break;
                                }
                            case 4:
                                {
                                    insoleStates[insole] |= 1 << 8;
                                    insoleStates[insole] |= 1 << 7;
                                    break;
                                }
                        }
                    }
                    break;
                // Slot 15 fills channels 32 to 63 of insole 1 when slots 15 and 17 are both valid.
                case 15:
                    if (isValidPackets[15] && isValidPackets[17])
                    {
                        counter = 32;
                        for (int sampleCounter = 0; sampleCounter < 32; sampleCounter++)
                        {
                            insoleSamples[insole, counter, startInsoleSampleNumber] = (float)((_sensorPacketBuffer[sensor, sampleCounter]) * (double)5 * 10 / 4096);
                            counter++;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Receives the number of lost packets together with the pending trigger requests and their
        /// scan positions for the main, insole and insole IMU streams. Only the first flush event
        /// carries the triggers. The substitute events raised for the lost packets report no
        /// triggers, and they are raised only while a transfer is in progress and someone
        /// subscribes to DataAvailable.
        /// </summary>
        private void DuplicateAndPublishLastPackets(int lostPackets, bool isStartRequested, bool isStopRequested, int startTriggerScan, int stopTriggerScan,
                                                    int startTriggerInsoleScan, int stopTriggerInsoleScan, int startTriggerInsoleImuScan, int stopTriggerInsoleImuScan)
        {
            float[,] emgSamples;
            float[,] footSwSamples;

            float[,,] footSwRawSamples;
            float[,,] accelerometerSamples;
            float[,,] gyroscopeSamples;
            float[,,] magnetometerSamples;

            short[] sensorStates;
            short[] footSwSensorStates;

            // Insole data
            float[,,] insoleSamples;
            float[,,] insoleImuSamples;
            float[,,] insoleAccelerometerSamples;
            float[,,] insoleGyroscopeSamples;
            short[] insoleStates;

            int[] reserved_A;

            // Remote Control data
            ushort[] remoteControlEvents;
            ushort remoteControlState = 0;

            DataAvailableEventArgs dataAvailableEventArgs;

            // Publish last available data and sent Start Trigger Event
            if ((DataAvailable != null) && TransferInProgress && ((_samplesNumber > 0) | isStopRequested | isStartRequested))
            {
                // Publishes only when there is a subscriber, a transfer is running and there is
                // something to send: buffered scans (_samplesNumber above 0) or a pending start or
                // stop request. The event wraps the class's own buffer fields directly, with
                // insole counts from _insoleSamplesNumber and _insoleImuSamplesNumber. The same
                // start and stop flags are reported for the main, insole and insole IMU streams,
                // each with its own scan index, and the analog stream is reported as absent.
                dataAvailableEventArgs = new DataAvailableEventArgs
                {
                    ScanNumber = _samplesNumber,
                    EmgSamples = _emgSamples,
                    ImuSamples = _imuSamples,
                    FootSwSamples = _footSwSamples,
                    FootSwRawSamples = _footSwRawSamples,
                    AccelerometerSamples = _accelerometerSamples,
                    GyroscopeSamples = _gyroscopeSamples,
                    MagnetometerSamples = _magnetometerSamples,
                    SyncSamples = null,
                    SensorStates = _sensorStates,
                    FootSwSensorStates = _footSwSensorStates,
                    StartTriggerDetected = isStartRequested,
                    StopTriggerDetected = isStopRequested,
                    StartTriggerScan = startTriggerScan,
                    StopTriggerScan = stopTriggerScan,

                    StartInsoleTriggerDetected = isStartRequested,
                    StopInsoleTriggerDetected = isStopRequested,
                    StartInsoleTriggerScan = startTriggerInsoleScan,
                    StopInsoleTriggerScan = stopTriggerInsoleScan,

                    StartInsoleImuTriggerDetected = isStartRequested,
                    StopInsoleImuTriggerDetected = isStopRequested,
                    StartInsoleImuTriggerScan = startTriggerInsoleImuScan,
                    StopInsoleImuTriggerScan = stopTriggerInsoleImuScan,

                    StartAnalogTriggerDetected = false,
                    StopAnalogTriggerDetected = false,
                    StartAnalogTriggerScan = 0,
                    StopAnalogTriggerScan = 0,

                    DataTransferRate = _dataTransferRate,
                    UsbLostPackets = _USBlostPackets,
                    UsbLowPerformance = _usbLowPerformance,
                    Reserved_A = _reserved_A,
                    Reserved_B = _reserved_B,

                    // Remote Control Data
                    RemoteControlEvents = _remoteControlEvents,
                    RemoteControlState = _remoteControlState,

                    // Insole data
                    InsoleScanNumber = _insoleSamplesNumber,
                    InsoleImuScanNumber = _insoleImuSamplesNumber,
                    InsoleSamples = _insoleSamples,
                    InsoleImuSamples = _insoleImuSamples,
                    InsoleAccelerometerSamples = _insoleAccelerometerSamples,
                    InsoleGyroscopeSamples = _insoleGyroscopeSamples,
                    InsoleStates = _insoleStates,

                    AnalogScanNumber = 0,
                    AnalogSamples = null,
                    AnalogStates = null,
                };
                // While _isFirstDataAvailableEvent is true, the event is built but not raised.
                if (!_isFirstDataAvailableEvent)
                {
                    // With raw IMU acquisition on, the arguments pass through
                    // _dataProcessing.ProcessData and only a non-null result is raised; otherwise
                    // the arguments are raised unchanged.
                    if (_imuRawDataAcq)
                    {
                        var processedDataAvailableEventArgs = _dataProcessing.ProcessData(dataAvailableEventArgs, _imuRawDataAcq, false);
                        if (processedDataAvailableEventArgs != null)
                            if (DataAvailable != null) DataAvailable(this, processedDataAvailableEventArgs);
                    }
                    else
                    {
                        if (DataAvailable != null) DataAvailable(this, dataAvailableEventArgs);
                    }
                }
                isStartRequested = false;
                isStopRequested = false;
                // Cleared whether or not the event was raised, so running this flush once lets
                // every later event through.
                _isFirstDataAvailableEvent = false;
            }

            // --- Sensor data -------------------
            emgSamples = new float[18, _scanPerDevicePacket];
            // Substitute data arrays sized for 18 sensor slots, 2 foot switches and
            // _scanPerDevicePacket scans. They are allocated once for the whole call, so every
            // event raised in the loop below references these same objects, and the next iteration
            // writes into them again.
            footSwSamples = new float[2, _scanPerDevicePacket];
            footSwRawSamples = new float[2, 4, _scanPerDevicePacket];
            accelerometerSamples = new float[18, 3, _scanPerDevicePacket];
            gyroscopeSamples = new float[18, 3, _scanPerDevicePacket];
            magnetometerSamples = new float[18, 3, _scanPerDevicePacket];
            sensorStates = new short[18];
            footSwSensorStates = new short[2];

            //--- Sensor fused data ---
            float[,,] imuSamples = new float[18, 4, _scanPerDevicePacket];
            // Holds the last normalized quaternion per row between decoder calls. The insole IMU
            // decoders also receive this array and use rows 0 and 1 for insoles 0 and 1.
            float[,] imuSampleChecked = new float[18, 4];

            //--- Reserved ---
            reserved_A = new int[_scanPerDevicePacket];

            // Remote Control data
            remoteControlEvents = new ushort[_scanPerDevicePacket];
            remoteControlState = 0;

            // Insole data
            insoleSamples = new float[2, 64, _insoleScanPerDevicePacket];
            // Insole pressure arrays are 2 insoles by 64 channels by _insoleScanPerDevicePacket,
            // while the insole IMU arrays use _insoleImuScanPerDevicePacket. In mixed mode that
            // size must be at least 2, because the mixed decoder writes indices 0 and 1.
            insoleImuSamples = new float[2, 4, _insoleImuScanPerDevicePacket];
            insoleAccelerometerSamples = new float[2, 3, _insoleImuScanPerDevicePacket];
            insoleGyroscopeSamples = new float[2, 3, _insoleImuScanPerDevicePacket];
            insoleStates = new short[2];
            //---- Insole Hr Buffer  -------------------
            int[] insoleHrCheckedSamples = new int[_insoleScanPerDevicePacket];


            bool[] insoleHrIsValidPackets;

            // Every entry is false, so the high-resolution decoder called in this path writes no
            // channels and leaves each insole state at 0.
            insoleHrIsValidPackets = new bool[18];
            for (int ip = 0; ip < 18; ip++)
                insoleHrIsValidPackets[ip] = false;

            // Each iteration decodes from _sensorPacketBuffer with the valid flag false. The loop
            // itself reads no new transfer data, so the substitute packets are built from whatever
            // words the buffer holds. With lostPackets at 0 or below the body never runs, and only
            // the flush above can publish.
            for (int packetCounter = 0; packetCounter < lostPackets; packetCounter++)
            {
                // Outside the proprietary insole protocol, all 18 slots are ordinary sensors
                // decoded by DecodeSensorData, each only if enabled.
                if (_insoleRfProtocol != InsoleRfProtocol.PROPRIETARY_PROTOCOL)
                {
                    for (int sensorCounter = 0; sensorCounter < 18; sensorCounter++)
                    {
                        if (_enabledSensor[sensorCounter])
                            DecodeSensorData(sensorCounter, 0, false, false,
                                                ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                    ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);
                    }
                }
                else
                {
                    // Under the proprietary protocol, slots 0 to 13 are always ordinary sensors.
                    // Slots 14 to 17 go to an insole decoder when the matching insole is enabled,
                    // and otherwise fall back to DecodeSensorData when that sensor is enabled. An
                    // _insoleRfAcqType value not listed below decodes nothing in any slot for that
                    // packet.
                    switch (_insoleRfAcqType)
                    {
                        // Plain 100 Hz mode: slots 14 and 15 stay ordinary sensors, and only slots
                        // 16 and 17 carry insole data, for insoles 0 and 1.
                        case InsoleRfAcqType.Insole_100Hz:
                            {
                                for (int sensorCounter = 0; sensorCounter < 14; sensorCounter++)
                                {
                                    if (_enabledSensor[sensorCounter])
                                        DecodeSensorData(sensorCounter, 0, false, false,
                                                ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                    ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);
                                }

                                if (_enabledSensor[14])
                                    DecodeSensorData(14, 0, false, false,
                                                ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                    ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);


                                if (_enabledSensor[15])
                                    DecodeSensorData(15, 0, false, false,
                                                ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                    ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                // Start index 0 with the valid flag false: every substitute packet
                                // writes the first insole sample position, and
                                // insoleHrCheckedSamples is passed so the decoder can fill it for
                                // Reserved_B.
                                if (_enabledInsole[0])
                                    InsoleDataPacketDecoder(16, 0, 0, false,
                                                                        ref insoleSamples, ref insoleStates, ref insoleHrCheckedSamples);
                                else
                                {
                                    if (_enabledSensor[16])
                                        DecodeSensorData(16, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[1])
                                    InsoleDataPacketDecoder(17, 1, 0, false,
                                                                        ref insoleSamples, ref insoleStates, ref insoleHrCheckedSamples);
                                else
                                {
                                    if (_enabledSensor[17])
                                        DecodeSensorData(17, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }
                            }
                            break;

                        // Mixed mode: slots 14 and 15 carry insole IMU samples and quaternions
                        // through the mixed decoder. Duplication is on, so both of its output
                        // samples repeat the stored second sample.
                        case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                            {
                                for (int sensorCounter = 0; sensorCounter < 14; sensorCounter++)
                                {
                                    if (_enabledSensor[sensorCounter])
                                        DecodeSensorData(sensorCounter, 0, false, false,
                                                ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                    ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);
                                }

                                if (_enabledInsole[0])
                                    InsoleImuMixedDataPacketDecoder(14, 0, 0, false, true,
                                                ref insoleImuSamples, ref imuSampleChecked, ref insoleAccelerometerSamples, ref insoleGyroscopeSamples);
                                else
                                {
                                    if (_enabledSensor[14])
                                        DecodeSensorData(14, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[1])
                                    InsoleImuMixedDataPacketDecoder(15, 1, 0, false, true,
                                                ref insoleImuSamples, ref imuSampleChecked, ref insoleAccelerometerSamples, ref insoleGyroscopeSamples);
                                else
                                {
                                    if (_enabledSensor[15])
                                        DecodeSensorData(15, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[0])
                                    InsoleDataPacketDecoder(16, 0, 0, false,
                                                                        ref insoleSamples, ref insoleStates, ref insoleHrCheckedSamples);
                                else
                                {
                                    if (_enabledSensor[16])
                                        DecodeSensorData(16, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[1])
                                    InsoleDataPacketDecoder(17, 1, 0, false,
                                                                        ref insoleSamples, ref insoleStates, ref insoleHrCheckedSamples);
                                else
                                {
                                    if (_enabledSensor[17])
                                        DecodeSensorData(17, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }
                            }
                            break;

                        // Fused mode routes slots 14 and 15 to InsoleImuFusedDataPacketDecoder,
                        // which receives only the quaternion arrays, not the accelerometer and
                        // gyroscope ones.
                        case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                            {
                                for (int sensorCounter = 0; sensorCounter < 14; sensorCounter++)
                                {
                                    if (_enabledSensor[sensorCounter])
                                        DecodeSensorData(sensorCounter, 0, false, false,
                                                ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                    ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);
                                }

                                if (_enabledInsole[0])
                                    InsoleImuFusedDataPacketDecoder(14, 0, 0, false, true,
                                                ref insoleImuSamples, ref imuSampleChecked);
                                else
                                {
                                    if (_enabledSensor[14])
                                        DecodeSensorData(14, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[1])
                                    InsoleImuFusedDataPacketDecoder(15, 1, 0, false, true,
                                                ref insoleImuSamples, ref imuSampleChecked);
                                else
                                {
                                    if (_enabledSensor[15])
                                        DecodeSensorData(15, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[0])
                                    InsoleDataPacketDecoder(16, 0, 0, false,
                                                                        ref insoleSamples, ref insoleStates, ref insoleHrCheckedSamples);
                                else
                                {
                                    if (_enabledSensor[16])
                                        DecodeSensorData(16, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[1])
                                    InsoleDataPacketDecoder(17, 1, 0, false,
                                                                        ref insoleSamples, ref insoleStates, ref insoleHrCheckedSamples);
                                else
                                {
                                    if (_enabledSensor[17])
                                        DecodeSensorData(17, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }
                            }
                            break;

                        // Raw mode routes slots 14 and 15 to InsoleImuRawDataPacketDecoder, which
                        // receives only the accelerometer and gyroscope arrays.
                        case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                            {
                                for (int sensorCounter = 0; sensorCounter < 14; sensorCounter++)
                                {
                                    if (_enabledSensor[sensorCounter])
                                        DecodeSensorData(sensorCounter, 0, false, false,
                                                ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                    ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);
                                }

                                if (_enabledInsole[0])
                                    InsoleImuRawDataPacketDecoder(14, 0, 0, false, true,
                                                ref insoleAccelerometerSamples, ref insoleGyroscopeSamples);
                                else
                                {
                                    if (_enabledSensor[14])
                                        DecodeSensorData(14, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[1])
                                    InsoleImuRawDataPacketDecoder(15, 1, 0, false, true,
                                                ref insoleAccelerometerSamples, ref insoleGyroscopeSamples);
                                else
                                {
                                    if (_enabledSensor[15])
                                        DecodeSensorData(15, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[0])
                                    InsoleDataPacketDecoder(16, 0, 0, false,
                                                                        ref insoleSamples, ref insoleStates, ref insoleHrCheckedSamples);
                                else
                                {
                                    if (_enabledSensor[16])
                                        DecodeSensorData(16, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[1])
                                    InsoleDataPacketDecoder(17, 1, 0, false,
                                                                        ref insoleSamples, ref insoleStates, ref insoleHrCheckedSamples);
                                else
                                {
                                    if (_enabledSensor[17])
                                        DecodeSensorData(17, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }
                            }
                            break;

                        // High-resolution mode uses all four slots 14 to 17 for the pressure
                        // frame: 14 and 16 build insole 0, and 15 and 17 build insole 1. Slots 16
                        // and 17 are called last, so the state they set is not cleared by the
                        // partner call.
                        case InsoleRfAcqType.InsoleHighRes_100Hz:
                            {
                                for (int sensorCounter = 0; sensorCounter < 14; sensorCounter++)
                                {
                                    if (_enabledSensor[sensorCounter])
                                        DecodeSensorData(sensorCounter, 0, false, false,
                                                ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                    ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);
                                }

                                if (_enabledInsole[0])
                                    InsoleHrDataPacketDecoder(14, 0, 0, insoleHrIsValidPackets,
                                                                        ref insoleSamples, ref insoleStates);
                                else
                                {
                                    if (_enabledSensor[14])
                                        DecodeSensorData(14, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[1])
                                    InsoleHrDataPacketDecoder(15, 1, 0, insoleHrIsValidPackets,
                                                                        ref insoleSamples, ref insoleStates);
                                else
                                {
                                    if (_enabledSensor[15])
                                        DecodeSensorData(15, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[0])
                                    InsoleHrDataPacketDecoder(16, 0, 0, insoleHrIsValidPackets,
                                                                        ref insoleSamples, ref insoleStates);
                                else
                                {
                                    if (_enabledSensor[16])
                                        DecodeSensorData(16, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }

                                if (_enabledInsole[1])
                                    InsoleHrDataPacketDecoder(17, 1, 0, insoleHrIsValidPackets,
                                                                        ref insoleSamples, ref insoleStates);
                                else
                                {
                                    if (_enabledSensor[17])
                                        DecodeSensorData(17, 0, false, false,
                                                        ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples,
                                                            ref magnetometerSamples, ref imuSamples, ref imuSampleChecked, ref sensorStates, ref reserved_A);

                                }
                            }
                            break;
                    }
                }

                // Check for RemoteControlPacket
                RemoteControlDataPacketDecoder(18, 0, false, ref remoteControlEvents, ref remoteControlState);

                // Reached after remote control slot 18 has been decoded, which happens on every
                // iteration regardless of protocol. One event is raised per lost packet, and
                // _scanPerDevicePacket must be above 0, so an empty packet is never published.
                if ((DataAvailable != null) && TransferInProgress && (_scanPerDevicePacket > 0))
                {
                    // The substitute event reports a full packet of _scanPerDevicePacket scans
                    // with all triggers off, a stop scan at the packet end, and insole counts
                    // equal to the per-packet sizes. Reserved_B carries insoleHrCheckedSamples as
                    // filled by InsoleDataPacketDecoder.
                    dataAvailableEventArgs = new DataAvailableEventArgs
                    {
                        ScanNumber = _scanPerDevicePacket,
                        EmgSamples = emgSamples,
                        ImuSamples = imuSamples,
                        FootSwSamples = footSwSamples,
                        FootSwRawSamples = footSwRawSamples,
                        AccelerometerSamples = accelerometerSamples,
                        GyroscopeSamples = gyroscopeSamples,
                        MagnetometerSamples = magnetometerSamples,
                        SyncSamples = null,
                        SensorStates = sensorStates,
                        FootSwSensorStates = footSwSensorStates,
                        StartTriggerDetected = false,
                        StopTriggerDetected = false,
                        StartTriggerScan = 0,
                        StopTriggerScan = _scanPerDevicePacket,

                        StartInsoleTriggerDetected = false,
                        StopInsoleTriggerDetected = false,
                        StartInsoleTriggerScan = 0,
                        StopInsoleTriggerScan = 0,

                        StartInsoleImuTriggerDetected = false,
                        StopInsoleImuTriggerDetected = false,
                        StartInsoleImuTriggerScan = 0,
                        StopInsoleImuTriggerScan = 0,

                        StartAnalogTriggerDetected = false,
                        StopAnalogTriggerDetected = false,
                        StartAnalogTriggerScan = 0,
                        StopAnalogTriggerScan = 0,

                        DataTransferRate = _dataTransferRate,
                        UsbLostPackets = _USBlostPackets,
                        UsbLowPerformance = _usbLowPerformance,
                        Reserved_A = reserved_A,
                        Reserved_B = insoleHrCheckedSamples,

                        // Remote Control Data
                        RemoteControlEvents = remoteControlEvents,
                        RemoteControlState = remoteControlState,

                        // Insole data
                        InsoleScanNumber = _insoleScanPerDevicePacket,
                        InsoleImuScanNumber = _insoleImuScanPerDevicePacket,
                        InsoleSamples = insoleSamples,
                        InsoleImuSamples = insoleImuSamples,
                        InsoleAccelerometerSamples = insoleAccelerometerSamples,
                        InsoleGyroscopeSamples = insoleGyroscopeSamples,
                        InsoleStates = insoleStates,

                        AnalogScanNumber = 0,
                        AnalogSamples = null,
                        AnalogStates = null,
                    };

                    // Uses the same gating and processing path as the flush above. This loop never
                    // clears _isFirstDataAvailableEvent, so if the flush did not run and the flag
                    // is still set, every substitute event is dropped.
                    if (!_isFirstDataAvailableEvent)
                    {
                        if (_imuRawDataAcq)
                        {
                            var processedDataAvailableEventArgs = _dataProcessing.ProcessData(dataAvailableEventArgs, _imuRawDataAcq, false);
                            if (processedDataAvailableEventArgs != null)
                                if (DataAvailable != null) DataAvailable(this, processedDataAvailableEventArgs);
                        }
                        else
                        {
                            if (DataAvailable != null) DataAvailable(this, dataAvailableEventArgs);
                        }
                    }
                }
            }
        }
    }
}
