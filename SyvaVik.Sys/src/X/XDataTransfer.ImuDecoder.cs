/*
 * Unpacks one sensor's packet words from _sensorPacketBuffer into that sensor's sample arrays. It
 * picks a word layout from _imuAcqType and then a slot grid from _samplingRate. Raw accelerometer
 * and gyroscope words are offset by 32768 and scaled by per-sensor factors, and magnetometer words
 * by a fixed 0.15. Word pairs are joined into 32-bit fixed-point quaternion components, which are
 * normalized before they are stored. Each packet fills a run of slots starting at
 * startSampleNumber, with 100000 in slots that carry no reading, so every stream lines up on one
 * grid. imuSampleChecked keeps the last accepted quaternion between calls, and sensorStates is
 * rebuilt on every call.
 */
using System;


using SyvaVik.Common;
using SyvaVik.Common.Definitions;


namespace SyvaVik.Sys.X
{
    partial class XDataTransfer : IDisposable
    {            
        /// <summary>
        /// Decodes the current packet row of one sensor. When isValidPacket is false, each reading
        /// is taken from one of two places. If duplicateLastValue is true it comes from the
        /// packet's last-reading words; otherwise it comes from the first-reading words. The row
        /// must hold at least 33 words when the packet is valid, and 32 otherwise. In the 1000 Hz
        /// layouts each output array needs at least startSampleNumber + 20 slots in its last
        /// dimension, or the writes throw IndexOutOfRangeException.
        /// </summary>
        private void ImuSensorDataPacketDecoder(int sensor, int startSampleNumber, bool isValidPacket, bool duplicateLastValue, ref float[,,] accelerometerSamples, ref float[,,] gyroscopeSamples, ref float[,,] magnetometerSamples, ref float[,,] imuSamples, ref float[,] imuSampleChecked, ref short[] sensorStates, ref Int32[] reserved_A)
        {
            //read the current buffer and decode to the reading buffers

            int q;
            // Holds one joined 32-bit value: the high word is shifted left by 16 and the low word
            // is ORed in, so high 8192 and low 0 give 536870912.
            Int32 int_32;
            // x, y, z and w are the four components of one quaternion before normalization, and
            // lengthQ is their Euclidean length used to scale them to unit length.
            float x, y, z, w, lengthQ;

            // Slot offset from startSampleNumber; each stream decoded from one packet resets it to
            // 0, so all streams of that packet start at the same slot.
            int i = 0;

            // Cleared first so that invalid packets, and acquisition types or rates with no
            // decoding branch, leave a state of 0; only the valid-packet step at the end sets it
            // again.
            sensorStates[sensor] = 0;

            // An acquisition type not listed below falls through the switch, writes no samples and
            // leaves only the cleared state.
            switch (_imuAcqType)
            {
                // In this layout, six-word groups at words 0-5, 9-14, 15-20 and 23-28 hold
                // accelerometer x, y, z and then gyroscope x, y, z; words 6-8 and 29-31 hold two
                // magnetometer readings.
                case ImuAcqXType.RawAccGyroMagData_400Hz:
                    // Hz_1000 spreads one packet over 20 slots with filler between readings,
                    // Hz_400 packs it into 4 slots, and Hz_500 or any unlisted rate writes
                    // nothing.
                    switch (_samplingRate)
                    {
                        // No samples are written for this rate, so the output slots keep whatever
                        // values the caller's arrays already held.
                        case SamplingRate.Hz_500:
                            break;

                        // Slot grid for this rate: accelerometer and gyroscope readings land on
                        // slots 0, 5, 10 and 15, magnetometer readings on slots 0 and 10, and
                        // every other slot up to 19 gets 100000.
                        case SamplingRate.Hz_1000:
                            //1st Sample
                            if (isValidPacket)
                            {
                                // Words are offset binary around 32768: a raw word of 40960
                                // becomes 8192 counts, and with a factor of 0.001 that gives
                                // 8.192. A raw 32768 gives 0, and a raw 24576 gives -8192 counts
                                // before scaling.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                // Gyroscope channels use the same offset of 32768 but their own
                                // per-sensor factor, _imuGyroscopeADCunitToDPS, so a raw 33792
                                // yields 1024 times that factor.
                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // For an invalid packet with duplication requested, the slot takes
                                // the last group, words 23-28, which is also what the 4th sample
                                // always uses. So the slot repeats the packet's final reading.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // For an invalid packet without duplication, the slot is
                                    // decoded from words 0-5, exactly as the first slot of a valid
                                    // packet would be.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i moves from slot 0 to slot 1, where the filler run begins.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (4); q++)
                            {
                                // The loop runs four times and writes 100000 into all six channels
                                // of slots 1 to 4, so the next real reading lands on slot 5.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            //2nd Sample
                            if (isValidPacket)
                            {
                                // The second valid reading comes from words 9-14, skipping the
                                // magnetometer words 6-8, and is stored in slot 5.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 9]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 10]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 11]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 12] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 13] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 14] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // Same fallback as the first slot: with duplication the invalid
                                // packet's slot repeats words 23-28.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication the fallback reads words 0-5 rather than
                                    // 9-14, so an invalid packet puts the first group into slots
                                    // 0, 5 and 10.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 6, the first slot of the second filler run.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (4); q++)
                            {
                                // Fills slots 6 to 9 with 100000 in all six channels, leaving i at
                                // 10 for the third reading.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            //3rd Sample
                            if (isValidPacket)
                            {
                                // The third valid reading comes from words 15-20 and is stored in
                                // slot 10.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 15]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 16]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 17]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 18] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 19] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 20] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication an invalid packet again takes the last group,
                                // words 23-28.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication the first group, words 0-5, is copied
                                    // into slot 10.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 11, the start of the third filler run.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (4); q++)
                            {
                                // Fills slots 11 to 14 with 100000, after which i is 15 for the
                                // final reading.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            //4th Sample
                            accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            // This 4th reading, whose x axis is written just above, always comes
                            // from words 23-28 whatever isValidPacket and duplicateLastValue are,
                            // and is stored in slot 15.
                            accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            // i becomes 16 for the last filler run.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (4); q++)
                            {
                                // Fills slots 16 to 19; i ends at 20, so one packet covers 20
                                // accelerometer and gyroscope slots.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            // Restarting at 0 makes the magnetometer stream cover the same 20
                            // slots as the accelerometer and gyroscope streams, beginning at
                            // startSampleNumber.
                            i = 0;

                            if (isValidPacket)
                            {
                                // Magnetometer words use the same 32768 offset but a fixed factor
                                // of 0.15 for every sensor: a raw 33768 becomes 1000 counts,
                                // giving 150.
                                magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 6]) - 32768) * 0.15);

                                magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 7]) - 32768) * 0.15);

                                magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 8]) - 32768) * 0.15);
                            }
                            else
                            {
                                // An invalid packet with duplication takes the second magnetometer
                                // reading, words 29-31, for slot 0 as well.
                                if (duplicateLastValue)
                                {
                                    magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 29]) - 32768) * 0.15);

                                    magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 30]) - 32768) * 0.15);

                                    magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 31]) - 32768) * 0.15);
                                }
                                else
                                {
                                    // Without duplication an invalid packet reads words 6-8, the
                                    // same words a valid packet uses.
                                    magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 6]) - 32768) * 0.15);

                                    magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 7]) - 32768) * 0.15);

                                    magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 8]) - 32768) * 0.15);
                                }
                            }

                            // i becomes 1, the first magnetometer filler slot.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (9); q++)
                            {
                                // Nine iterations fill slots 1 to 9 with 100000 in all three
                                // magnetometer channels, leaving i at 10.
                                magnetometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                magnetometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                magnetometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            // The second magnetometer reading always comes from words 29-31,
                            // regardless of packet validity, and goes into slot 10.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 29]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 30]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 31]) - 32768) * 0.15);

                            // i becomes 11, the start of the final magnetometer filler run.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (9); q++)
                            {
                                // Fills slots 11 to 19, so i ends at 20 and the magnetometer span
                                // matches the 20 accelerometer and gyroscope slots.
                                magnetometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                magnetometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                magnetometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }
                            // Leaves the rate switch; the state update after the outer switch
                            // still runs.
                            break;

                        // At this rate the four six-word groups fill slots 0 to 3 back to back
                        // with no filler, and the magnetometer stream gets 4 slots with filler in
                        // 1 and 3.
                        case SamplingRate.Hz_400:
                            //1st Sample
                            if (isValidPacket)
                            {
                                // Slot 0 takes words 0-5 for a valid packet, converted as in the
                                // 1000 Hz branch.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication an invalid packet's slot 0 repeats the final
                                // group, words 23-28.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 0 is decoded
                                    // from words 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 1; with no filler between readings, the next group goes
                            // straight into slot 1.
                            i++;

                            //2nd Sample
                            if (isValidPacket)
                            {
                                // Slot 1 takes words 9-14 for a valid packet.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 9]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 10]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 11]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 12] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 13] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 14] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication the invalid packet's slot 1 repeats words
                                // 23-28.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication slot 1 repeats words 0-5 instead of
                                    // 9-14.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 2.
                            i++;

                            //3rd Sample
                            if (isValidPacket)
                            {
                                // Slot 2 takes words 15-20 for a valid packet.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 15]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 16]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 17]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 18] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 19] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 20] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication slot 2 of an invalid packet repeats words
                                // 23-28.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication slot 2 of an invalid packet repeats
                                    // words 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 3 for the final group.
                            i++;

                            //4th Sample
                            accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            // Slot 3 always takes words 23-28, with the x axis set just above,
                            // whether or not the packet is valid.
                            accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            // i reaches 4, the number of slots this rate uses per packet, and is
                            // then reset for the magnetometer.
                            i++;

                            // Restarting at 0 aligns the magnetometer slots with the same four
                            // slots starting at startSampleNumber.
                            i = 0;

                            if (isValidPacket)
                            {
                                // Slot 0 takes magnetometer words 6-8 for a valid packet, scaled
                                // by the fixed 0.15.
                                magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 6]) - 32768) * 0.15);

                                magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 7]) - 32768) * 0.15);

                                magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 8]) - 32768) * 0.15);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {
                                    // With duplication an invalid packet uses the second reading,
                                    // words 29-31, for slot 0.
                                    magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 29]) - 32768) * 0.15);

                                    magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 30]) - 32768) * 0.15);

                                    magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 31]) - 32768) * 0.15);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 0 is decoded
                                    // from words 6-8.
                                    magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 6]) - 32768) * 0.15);

                                    magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 7]) - 32768) * 0.15);

                                    magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 8]) - 32768) * 0.15);
                                }
                            }

                            // i becomes 1.
                            i++;

                            // Slot 1 has no magnetometer reading and gets 100000 in all three
                            // channels.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                            i++;

                            // Slot 2 always takes words 29-31, independent of validity.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 29]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 30]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 31]) - 32768) * 0.15);

                            i++;

                            // Slot 3 gets 100000, completing a pattern of reading, filler,
                            // reading, filler.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                            // i ends at 4, matching the accelerometer and gyroscope span for this
                            // rate.
                            i++;
                            break;
                    }
                    // Ends the RawAccGyroMagData_400Hz case.
                    break;

                // This layout has five six-word groups at words 0-5, 6-11, 12-17, 18-23 and 24-29,
                // each accelerometer x, y, z then gyroscope x, y, z; the magnetometer array is not
                // written.
                case ImuAcqXType.RawAccGyroData_500Hz:
                    // Hz_1000 spreads five readings over 20 slots, Hz_4000 packs them into 5
                    // slots, and Hz_500 or any unlisted rate writes nothing.
                    switch (_samplingRate)
                    {
                        // No samples are written for this rate.
                        case SamplingRate.Hz_500:
                            break;

                        // Slot grid: real readings on slots 0, 4, 8, 12 and 16, each followed by
                        // three slots of 100000, for 20 slots in all.
                        case SamplingRate.Hz_1000:
                            //1st Sample
                            if (isValidPacket)
                            {
                                // Slot 0 takes words 0-5 for a valid packet; a raw 32768 in any of
                                // them decodes to 0.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {
                                    // Here the last group starts at word 24, not 23 as in the
                                    // magnetometer layouts, so an invalid packet with duplication
                                    // repeats words 24-29.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 0 is decoded
                                    // from words 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 1, the first of three filler slots.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (3); q++)
                            {
                                // Three iterations fill slots 1 to 3 with 100000 in all six
                                // channels, leaving i at 4.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            //2nd Sample
                            if (isValidPacket)
                            {
                                // The second group sits directly after the first at words 6-11 and
                                // goes into slot 4.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 6]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 7]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 8]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 9] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 10] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 11] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication an invalid packet's slot 4 repeats words 24-29.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 4 repeats words
                                    // 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 5.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (3); q++)
                            {
                                // Fills slots 5 to 7, leaving i at 8.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            //3rd Sample
                            if (isValidPacket)
                            {
                                // The third group, words 12-17, goes into slot 8.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 12]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 13]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 14]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 15] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 16] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 17] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication an invalid packet's slot 8 repeats words 24-29.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 8 repeats words
                                    // 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 9.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (3); q++)
                            {
                                // Fills slots 9 to 11, leaving i at 12.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            //4th Sample
                            if (isValidPacket)
                            {
                                // The fourth group, words 18-23, goes into slot 12.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 18]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 19]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 20]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 21] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 22] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 23] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication an invalid packet's slot 12 repeats words
                                // 24-29.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 12 repeats
                                    // words 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 13.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (3); q++)
                            {
                                // Fills slots 13 to 15, leaving i at 16.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            //5th Sample
                            accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            // The fifth group, with the x axis written just above, always comes
                            // from words 24-29 and goes into slot 16, whatever the packet's
                            // validity.
                            accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            // i becomes 17.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (3); q++)
                            {
                                // Fills slots 17 to 19; i ends at 20, the same per-packet span as
                                // the other 1000 Hz layouts.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }
                            // Ends the 1000 Hz branch of this layout.
                            break;

                        // At this rate the five groups fill slots 0 to 4 consecutively with no
                        // filler, so a packet spans 5 slots.
                        case SamplingRate.Hz_4000:
                            //1st Sample
                            if (isValidPacket)
                            {
                                // Slot 0 takes words 0-5 for a valid packet.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication an invalid packet's slot 0 repeats words 24-29.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 0 is decoded
                                    // from words 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 1.
                            i++;

                            //2nd Sample
                            if (isValidPacket)
                            {
                                // Slot 1 takes words 6-11 for a valid packet.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 6]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 7]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 8]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 9] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 10] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 11] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication an invalid packet's slot 1 repeats words 24-29.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 1 repeats words
                                    // 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 2.
                            i++;

                            //3rd Sample
                            if (isValidPacket)
                            {
                                // Slot 2 takes words 12-17 for a valid packet.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 12]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 13]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 14]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 15] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 16] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 17] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication an invalid packet's slot 2 repeats words 24-29.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 2 repeats words
                                    // 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 3.
                            i++;

                            //4th Sample
                            if (isValidPacket)
                            {
                                // Slot 3 takes words 18-23 for a valid packet.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 18]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 19]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 20]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 21] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 22] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 23] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                // With duplication an invalid packet's slot 3 repeats words 24-29.
                                if (duplicateLastValue)
                                {
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet's slot 3 repeats words
                                    // 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 4 for the last group.
                            i++;

                            //5th Sample
                            accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            // Slot 4 always takes words 24-29, with the x axis written just above.
                            accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 26]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            // i ends at 5, the slot count for this rate.
                            i++;
                            // Ends the rate switch for this layout.
                            break;
                    }
                    // Ends the RawAccGyroData_500Hz case.
                    break;

                // Both fused types share this decoding: words 0-7, 8-15, 16-23 and 24-31 each hold
                // one quaternion as four 32-bit components, x, y, z, w, of two words apiece.
                case ImuAcqXType.Fused6xData_400Hz:
                case ImuAcqXType.Fused9xData_400Hz:
                    // Hz_1000 holds each quaternion over five slots, Hz_400 writes each once, and
                    // Hz_500 or any unlisted rate writes nothing.
                    switch (_samplingRate)
                    {
                        // No samples are written for this rate.
                        case SamplingRate.Hz_500:
                            break;

                        // Slot grid: quaternions from the four word groups fill slots 0-4, 5-9,
                        // 10-14 and 15-19, so every one of the 20 slots carries a real orientation
                        // and no filler is used.
                        case SamplingRate.Hz_1000:
                            if (isValidPacket)
                            {
                                // The high word is cast to int first so the shift is done in 32
                                // bits.
                                int_32 = (int)_sensorPacketBuffer[sensor, 0];
                                // A shift into bit 31 is not checked in C#, so a high word of
                                // 49152 with low word 0 gives 0xC0000000, which is -1073741824.
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 1];
                                // Dividing by 1073741824, that is 2 to the 30th, reads the value
                                // as fixed point: 1073741824 gives 1.0, 536870912 gives 0.5, and
                                // -1073741824 gives -1.0.
                                x = (float)(int_32 * 1.0 / 1073741824.0);

                                // Words 2 and 3 form y the same way.
                                int_32 = (int)_sensorPacketBuffer[sensor, 2];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 3];
                                y = (float)(int_32 * 1.0 / 1073741824.0);

                                // Words 4 and 5 form z.
                                int_32 = (int)_sensorPacketBuffer[sensor, 4];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 5];
                                z = (float)(int_32 * 1.0 / 1073741824.0);

                                // Words 6 and 7 form w, completing the first quaternion.
                                int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                w = (float)(int_32 * 1.0 / 1073741824.0);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {

                                    // An invalid packet with duplication takes the last
                                    // quaternion, words 24-31, which is also the one always used
                                    // for slots 15-19.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 24];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 25];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 26];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 27];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 28];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 29];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 30];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 31];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                                else
                                {
                                    // Without duplication an invalid packet decodes words 0-7, the
                                    // same as a valid first quaternion.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 0];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 1];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 2];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 3];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 4];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 5];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                            }

                            // The condition is false only when all four components are zero. That
                            // case keeps the previous imuSampleChecked value, since a zero length
                            // would turn every component into NaN (0 divided by 0).
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Scales to unit length; for example, (1, 1, 1, 1) has length 2
                                // and becomes (0.5, 0.5, 0.5, 0.5), and (0, 0, 0, 2) becomes (0,
                                // 0, 0, 1).
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                // imuSampleChecked belongs to the caller and keeps this normalized
                                // quaternion across calls, which is what a later all-zero
                                // quaternion falls back on.
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (5); q++)
                            {
                                // Output order is x, z, -y, w. A checked (0.1, 0.2, 0.3, 0.9) is
                                // stored as (0.1, 0.3, -0.2, 0.9), and the five iterations repeat
                                // it in slots 0 to 4.
                                imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                                imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                                imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                                imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                                // After this loop i is 5.
                                i++;
                            }

                            if (isValidPacket)
                            {
                                // The second quaternion of a valid packet comes from words 8-15.
                                int_32 = (int)_sensorPacketBuffer[sensor, 8];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 9];
                                x = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 10];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 11];
                                y = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 12];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 13];
                                z = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 14];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 15];
                                w = (float)(int_32 * 1.0 / 1073741824.0);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {

                                    // With duplication an invalid packet uses words 24-31 again.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 24];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 25];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 26];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 27];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 28];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 29];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 30];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 31];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                                else
                                {
                                    // Without duplication the fallback reads words 0-7 rather than
                                    // 8-15, so an invalid packet repeats the first quaternion
                                    // here.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 0];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 1];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 2];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 3];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 4];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 5];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                            }

                            // Skips only an all-zero quaternion, which keeps the previous
                            // normalized value for these slots.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the second quaternion to unit length.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (5); q++)
                            {
                                // Stores the remapped quaternion (x, z, -y, w) in slots 5 to 9.
                                imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                                imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                                imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                                imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                                i++;
                            }


                            if (isValidPacket)
                            {
                                // The third quaternion of a valid packet comes from words 16-23.
                                int_32 = (int)_sensorPacketBuffer[sensor, 16];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 17];
                                x = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 18];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 19];
                                y = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 20];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 21];
                                z = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 22];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 23];
                                w = (float)(int_32 * 1.0 / 1073741824.0);

                            }
                            else
                            {
                                if (duplicateLastValue)
                                {

                                    // With duplication an invalid packet again uses words 24-31.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 24];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 25];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 26];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 27];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 28];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 29];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 30];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 31];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                                else
                                {
                                    // Without duplication an invalid packet repeats words 0-7.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 0];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 1];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 2];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 3];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 4];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 5];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                            }

                            // An all-zero third quaternion leaves imuSampleChecked as it was.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the third quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (5); q++)
                            {
                                // Stores the remapped quaternion in slots 10 to 14.
                                imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                                imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                                imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                                imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                                i++;
                            }                            

                            // The fourth quaternion always comes from words 24-31, whatever
                            // isValidPacket and duplicateLastValue are.
                            int_32 = (int)_sensorPacketBuffer[sensor, 24];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 25];
                            x = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 26];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 27];
                            y = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 28];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 29];
                            z = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 30];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 31];
                            w = (float)(int_32 * 1.0 / 1073741824.0);

                            // An all-zero value here repeats whatever quaternion was last
                            // accepted.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the fourth quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < (5); q++)
                            {
                                // Fills slots 15 to 19; i ends at 20.
                                imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                                imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                                imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                                imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                                i++;
                            }

                            // Ends the 1000 Hz branch of the fused layouts.
                            break;

                        // At this rate the four quaternions go into slots 0 to 3, one slot each.
                        case SamplingRate.Hz_400:
                            if (isValidPacket)
                            {
                                // Words 0-7 give the first quaternion of a valid packet.
                                int_32 = (int)_sensorPacketBuffer[sensor, 0];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 1];
                                x = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 2];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 3];
                                y = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 4];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 5];
                                z = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                w = (float)(int_32 * 1.0 / 1073741824.0);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {

                                    // With duplication an invalid packet takes words 24-31.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 24];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 25];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 26];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 27];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 28];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 29];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 30];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 31];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                                else
                                {
                                    // Without duplication an invalid packet decodes words 0-7.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 0];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 1];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 2];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 3];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 4];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 5];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                            }

                            // An all-zero quaternion keeps the previous normalized value.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the first quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Slot 0 gets the remapped quaternion (x, z, -y, w) once, with no
                            // repetition.
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            // i becomes 1.
                            i++;

                            if (isValidPacket)
                            {
                                // Words 8-15 give the second quaternion of a valid packet.
                                int_32 = (int)_sensorPacketBuffer[sensor, 8];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 9];
                                x = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 10];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 11];
                                y = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 12];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 13];
                                z = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 14];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 15];
                                w = (float)(int_32 * 1.0 / 1073741824.0);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {

                                    // With duplication an invalid packet takes words 24-31.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 24];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 25];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 26];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 27];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 28];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 29];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 30];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 31];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                                else
                                {
                                    // Without duplication an invalid packet repeats words 0-7.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 0];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 1];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 2];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 3];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 4];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 5];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                            }

                            // An all-zero second quaternion keeps the previous value.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the second quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Slot 1 gets the remapped second quaternion.
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            // i becomes 2.
                            i++;

                            if (isValidPacket)
                            {
                                // Words 16-23 give the third quaternion of a valid packet.
                                int_32 = (int)_sensorPacketBuffer[sensor, 16];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 17];
                                x = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 18];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 19];
                                y = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 20];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 21];
                                z = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 22];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 23];
                                w = (float)(int_32 * 1.0 / 1073741824.0);

                            }
                            else
                            {
                                if (duplicateLastValue)
                                {

                                    // With duplication an invalid packet takes words 24-31.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 24];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 25];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 26];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 27];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 28];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 29];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 30];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 31];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                                else
                                {
                                    // Without duplication an invalid packet repeats words 0-7.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 0];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 1];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 2];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 3];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 4];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 5];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);

                                }
                            }

                            // An all-zero third quaternion keeps the previous value.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the third quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Slot 2 gets the remapped third quaternion.
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            // i becomes 3.
                            i++;

                            // The fourth quaternion always comes from words 24-31, independent of
                            // validity.
                            int_32 = (int)_sensorPacketBuffer[sensor, 24];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 25];
                            x = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 26];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 27];
                            y = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 28];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 29];
                            z = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 30];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 31];
                            w = (float)(int_32 * 1.0 / 1073741824.0);

                            // An all-zero fourth quaternion keeps the previous value.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the fourth quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Slot 3 gets the remapped fourth quaternion.
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            // i ends at 4, the slot count for this rate.
                            i++;

                            // Ends the 400 Hz branch of the fused layouts.
                            break;
                    }
                    // Ends the fused case.
                    break;

                // Both mixed types share this layout. Words 0-5 and 23-28 hold two accelerometer
                // and gyroscope groups, 6-13 and 14-21 hold two quaternions, and 29-31 hold one
                // magnetometer reading.
                case ImuAcqXType.Mixed6xData_200Hz:
                case ImuAcqXType.Mixed9xData_200Hz:
                    // Hz_1000 spreads the readings over 20 slots, Hz_400 over 4 and Hz_200 over 2;
                    // Hz_500 or any unlisted rate writes nothing.
                    switch (_samplingRate)
                    {
                        // No samples are written for this rate.
                        case SamplingRate.Hz_500:
                            break;

                        // Slot grid: accelerometer and gyroscope readings on slots 0 and 10,
                        // magnetometer on slot 0 only, and the two quaternions held over slots 0-9
                        // and 10-19.
                        case SamplingRate.Hz_1000:
                            if (isValidPacket)
                            {
                                // Slot 0 takes words 0-5 for a valid packet.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {
                                    // With duplication an invalid packet repeats the second group,
                                    // words 23-28.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet is decoded from words
                                    // 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 1.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < 9; q++)
                            {
                                // Nine iterations fill slots 1 to 9 with 100000 in all six
                                // channels, leaving i at 10.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            // The second reading always comes from words 23-28 and goes into slot
                            // 10, whatever the packet's validity.
                            accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            // i becomes 11.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < 9; q++)
                            {
                                // Fills slots 11 to 19; i ends at 20.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }


                            // Restarting at 0 aligns the magnetometer with the same 20 slots.
                            i = 0;

                            // The single magnetometer reading always comes from words 29-31, with
                            // the fixed factor 0.15, and goes into slot 0, even for an invalid
                            // packet.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 29]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 30]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 31]) - 32768) * 0.15);

                            // i becomes 1.
                            i++;

                            //Additional delay to match the readings to the dsr packets
                            for (q = 0; q < 19; q++)
                            {
                                // Nineteen iterations fill slots 1 to 19 with 100000, so this
                                // layout has one magnetometer reading per 20 slots.
                                magnetometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                                magnetometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                                magnetometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                                i++;
                            }

                            // Restarting at 0 aligns the quaternion stream with the same slots.
                            i = 0;

                            if (isValidPacket)
                            {
                                // The first quaternion of a valid packet comes from words 6-13,
                                // joined and scaled as in the fused layouts.
                                int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                x = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 8];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 9];
                                y = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 10];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 11];
                                z = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 12];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 13];
                                w = (float)(int_32 * 1.0 / 1073741824.0);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {
                                    // With duplication an invalid packet uses the second
                                    // quaternion, words 14-21, so both halves of the span carry
                                    // the same orientation.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 14];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 15];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 16];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 17];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 18];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 19];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 20];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 21];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);
                                }
                                else
                                {
                                    // Without duplication an invalid packet decodes words 6-13 as
                                    // a valid one would.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 8];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 9];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 10];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 11];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 12];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 13];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);
                                }
                            }

                            // An all-zero quaternion leaves the previously accepted orientation in
                            // imuSampleChecked.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the first quaternion to unit length.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Ten iterations store the remapped quaternion (x, z, -y, w) in slots
                            // 0 to 9.
                            for (q = 0; q < 10; q++)
                            {
                                imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                                imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                                imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                                imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                                i++;
                            }

                            // The second quaternion always comes from words 14-21, independent of
                            // validity.
                            int_32 = (int)_sensorPacketBuffer[sensor, 14];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 15];
                            x = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 16];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 17];
                            y = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 18];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 19];
                            z = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 20];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 21];
                            w = (float)(int_32 * 1.0 / 1073741824.0);

                            // An all-zero second quaternion keeps the first one, or an older one,
                            // for the remaining slots.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the second quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Stores it in slots 10 to 19; i ends at 20.
                            for (q = 0; q < 10; q++)
                            {
                                imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                                imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                                imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                                imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                                i++;
                            }
                            // Ends the 1000 Hz branch of the mixed layouts.
                            break;

                        // Slot grid: accelerometer and gyroscope on slots 0 and 2 with filler in 1
                        // and 3, magnetometer on slot 0 with filler in 1 to 3, and quaternions in
                        // slots 0-1 and 2-3.
                        case SamplingRate.Hz_400:
                            if (isValidPacket)
                            {
                                // Slot 0 takes words 0-5 for a valid packet.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {
                                    // With duplication an invalid packet repeats words 23-28.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet is decoded from words
                                    // 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 1.
                            i++;

                            // Slot 1 gets 100000 in all six channels.
                            accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                            accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                            accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                            gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                            gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                            gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                            i++;

                            // Slot 2 always takes words 23-28.
                            accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            // i becomes 3.
                            i++;

                            // Slot 3 gets 100000 in all six channels.
                            accelerometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                            accelerometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                            accelerometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                            gyroscopeSamples[sensor, 0, startSampleNumber + i] = 100000;

                            gyroscopeSamples[sensor, 1, startSampleNumber + i] = 100000;

                            gyroscopeSamples[sensor, 2, startSampleNumber + i] = 100000;

                            // i reaches 4, the per-packet span at this rate.
                            i++;

                            // Restarting at 0 aligns the magnetometer with the four slots.
                            i = 0;

                            // Slot 0 always takes magnetometer words 29-31, scaled by 0.15.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 29]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 30]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 31]) - 32768) * 0.15);

                            // i becomes 1.
                            i++;

                            // Slots 1, 2 and 3 get 100000, written one after another instead of in
                            // a loop.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                            i++;

                            // Second magnetometer filler slot, slot 2.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                            i++;

                            // Third magnetometer filler slot, slot 3.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                            // i reaches 4.
                            i++;

                            // Restarting at 0 aligns the quaternion stream with the four slots.
                            i = 0;

                            if (isValidPacket)
                            {
                                // The first quaternion of a valid packet comes from words 6-13.
                                int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                x = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 8];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 9];
                                y = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 10];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 11];
                                z = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 12];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 13];
                                w = (float)(int_32 * 1.0 / 1073741824.0);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {
                                    // With duplication an invalid packet uses words 14-21, the
                                    // second quaternion.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 14];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 15];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 16];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 17];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 18];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 19];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 20];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 21];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);
                                }
                                else
                                {
                                    // Without duplication an invalid packet decodes words 6-13.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 8];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 9];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 10];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 11];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 12];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 13];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);
                                }
                            }

                            // An all-zero quaternion keeps the previously accepted value.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the first quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Slot 0 gets the remapped first quaternion.
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            i++;

                            // Slot 1 repeats it, so each quaternion covers two of the four slots.
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            // i becomes 2.
                            i++;

                            // The second quaternion always comes from words 14-21.
                            int_32 = (int)_sensorPacketBuffer[sensor, 14];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 15];
                            x = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 16];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 17];
                            y = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 18];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 19];
                            z = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 20];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 21];
                            w = (float)(int_32 * 1.0 / 1073741824.0);

                            // An all-zero second quaternion keeps the previous value.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the second quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Slot 2 gets the remapped second quaternion.
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            i++;

                            // Slot 3 repeats it.
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            // i ends at 4.
                            i++;
                            // Ends the 400 Hz branch of the mixed layouts.
                            break;

                        // Slot grid: two slots per packet, with accelerometer and gyroscope in
                        // both, magnetometer in slot 0 with filler in slot 1, and one quaternion
                        // per slot.
                        case SamplingRate.Hz_200:
                            if (isValidPacket)
                            {
                                // Slot 0 takes words 0-5 for a valid packet.
                                accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {
                                    // With duplication an invalid packet repeats words 23-28.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                                else
                                {
                                    // Without duplication an invalid packet is decoded from words
                                    // 0-5.
                                    accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 0]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 1]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 2]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                                    gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                                    gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
                                }
                            }

                            // i becomes 1.
                            i++;

                            // Slot 1 always takes words 23-28, with no filler between the two
                            // readings.
                            accelerometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 23]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 24]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            accelerometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 25]) - 32768) * _imuAccelerometerADCunitToG[sensor]);

                            gyroscopeSamples[sensor, 0, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 1, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            gyroscopeSamples[sensor, 2, startSampleNumber + i] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

                            // i reaches 2.
                            i++;

                            // Restarting at 0 aligns the magnetometer with the two slots.
                            i = 0;

                            // Slot 0 always takes magnetometer words 29-31, scaled by 0.15.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 29]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 30]) - 32768) * 0.15);

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = (float)(((_sensorPacketBuffer[sensor, 31]) - 32768) * 0.15);

                            // i becomes 1.
                            i++;

                            // Slot 1 gets 100000 in all three magnetometer channels.
                            magnetometerSamples[sensor, 0, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 1, startSampleNumber + i] = 100000;

                            magnetometerSamples[sensor, 2, startSampleNumber + i] = 100000;

                            // i reaches 2.
                            i++;

                            // Restarting at 0 aligns the quaternion stream with the two slots.
                            i = 0;

                            if (isValidPacket)
                            {
                                // The first quaternion of a valid packet comes from words 6-13.
                                int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                x = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 8];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 9];
                                y = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 10];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 11];
                                z = (float)(int_32 * 1.0 / 1073741824.0);

                                int_32 = (int)_sensorPacketBuffer[sensor, 12];
                                int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 13];
                                w = (float)(int_32 * 1.0 / 1073741824.0);
                            }
                            else
                            {
                                if (duplicateLastValue)
                                {
                                    // With duplication an invalid packet uses words 14-21.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 14];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 15];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 16];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 17];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 18];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 19];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 20];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 21];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);
                                }
                                else
                                {
                                    // Without duplication an invalid packet decodes words 6-13.
                                    int_32 = (int)_sensorPacketBuffer[sensor, 6];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 7];
                                    x = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 8];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 9];
                                    y = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 10];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 11];
                                    z = (float)(int_32 * 1.0 / 1073741824.0);

                                    int_32 = (int)_sensorPacketBuffer[sensor, 12];
                                    int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 13];
                                    w = (float)(int_32 * 1.0 / 1073741824.0);
                                }
                            }

                            // An all-zero quaternion keeps the previously accepted value.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the first quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Slot 0 gets the remapped first quaternion (x, z, -y, w).
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            // i becomes 1.
                            i++;

                            // The second quaternion always comes from words 14-21.
                            int_32 = (int)_sensorPacketBuffer[sensor, 14];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 15];
                            x = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 16];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 17];
                            y = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 18];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 19];
                            z = (float)(int_32 * 1.0 / 1073741824.0);

                            int_32 = (int)_sensorPacketBuffer[sensor, 20];
                            int_32 = (int_32 << 16) | (int)_sensorPacketBuffer[sensor, 21];
                            w = (float)(int_32 * 1.0 / 1073741824.0);

                            // An all-zero second quaternion keeps the previous value.
                            if (!(x == 0.0 && y == 0.0 && z == 0.0)
                                ||
                                !(w == 0.0))
                            {
                                // Normalizes the second quaternion.
                                lengthQ = (float)System.Math.Sqrt((x * x) + (y * y) + (z * z) + (w * w));
                                imuSampleChecked[sensor, 0] = x / lengthQ;
                                imuSampleChecked[sensor, 1] = y / lengthQ;
                                imuSampleChecked[sensor, 2] = z / lengthQ;
                                imuSampleChecked[sensor, 3] = w / lengthQ;
                            }

                            // Slot 1 gets the remapped second quaternion.
                            imuSamples[sensor, 0, startSampleNumber + i] = imuSampleChecked[sensor, 0];
                            imuSamples[sensor, 1, startSampleNumber + i] = imuSampleChecked[sensor, 2];
                            imuSamples[sensor, 2, startSampleNumber + i] = -imuSampleChecked[sensor, 1];
                            imuSamples[sensor, 3, startSampleNumber + i] = imuSampleChecked[sensor, 3];

                            // i ends at 2.
                            i++;
                            // Ends the 200 Hz branch of the mixed layouts.
                            break;
                    }
                    // Ends the mixed case.
                    break;
            }

            // Only a valid packet updates the state; otherwise it stays at the 0 written at the
            // start.
            if (isValidPacket)
            {
                // Keeps the low four bits of word 32; for example, a word of 499 gives 499 AND 15
                // = 3.
                sensorStates[sensor] = (short)(_sensorPacketBuffer[sensor, 32] & 15);
                // Sets bit 4 on top of those four bits, so the 3 above becomes 19, and any valid
                // packet yields a state from 16 to 31.
                sensorStates[sensor] = (short)(sensorStates[sensor] | 16);                    
            }
        }      
    }
}
