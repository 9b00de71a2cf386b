/*
 * Decodes one sensor's packet words, read from the shared `_sensorPacketBuffer` row, into scaled
 * samples in the caller's EMG, accelerometer, gyroscope, magnetometer and orientation arrays. The
 * word layout depends on the `_emgImuAcqType` and `_samplingRate` fields. Raw 16-bit readings are
 * offset by 32768 and then scaled: by a class constant for EMG, by per-sensor factors for the
 * accelerometer and gyroscope, and by a fixed 0.15 for the magnetometer. Quaternions are built
 * from word pairs, scaled by 2^-30, normalised and re-ordered into the reference axes. Slots with
 * no reading in a mode are filled with 100000, so at Hz_1000 every handled mode fills 20
 * consecutive slots per stream it writes. The `isValidPacket` and `duplicateLastValue` flags pick
 * which words stand in for a packet that is not valid, and `sensorStates` is cleared on entry and
 * set from word 32 only for a valid packet.
 */
using System;

namespace SyvaVik.Sys.X
{
	internal partial class XDataTransfer : IDisposable
	{
/// <summary>
/// Writes one packet's worth of samples for `sensor`, starting at column `startSampleNumber` of
/// each output array. The arrays are passed by ref, but only their elements are written; the
/// references themselves are never reassigned. Each array's sample dimension must hold
/// `startSampleNumber` plus the block size of the active mode (20 at Hz_1000), or indexing throws
/// IndexOutOfRangeException. The `_sensorPacketBuffer` row is read up to index 32, so it must hold
/// at least 33 words. `imuSampleChecked` is read as well as written, because it carries the last
/// normalised quaternion from earlier calls.
/// </summary>
private void EmgImuSensorDataPacketDecoder(int sensor, 
			int startSampleNumber, 
			bool isValidPacket,
			bool duplicateLastValue,
			ref float[,] emgSamples,
			ref float[,,] accelerometerSamples,
			ref float[,,] gyroscopeSamples,
			ref float[,,] magnetometerSamples,
			ref float[,,] imuSamples,
			ref float[,] imuSampleChecked,
			ref short[] sensorStates,
			ref int[] reserved_A)
		{
			// Clears the state first, so an invalid packet, or a type and rate pair with no case
			// below, leaves 0 for this sensor. Only the valid-packet branch at the end sets it
			// again.
			sensorStates[sensor] = 0;

			// Offset within the current output block. It is reset to 0 before each new stream, so
			// every stream of a mode starts at `startSampleNumber`.
			int ibuffer = 0;
			// There is no default case here or in any inner switch. A mode or rate that is not
			// listed writes no samples at all and leaves the caller's arrays untouched.
			switch (_emgImuAcqType)
			{
			// EMG-only mode. Twenty EMG words sit at packet indices 3 through 22, and this mode is
			// decoded only at Hz_1000.
			case Common.Definitions.EmgImuAcqXType.Emg_2kHz:
				// Hz_1000 is the only handled rate. Any other rate falls through without writing
				// samples.
				switch (_samplingRate)
				{
				case Common.Definitions.SamplingRate.Hz_1000:
					// A valid packet maps words 3..22 one to one onto 20 output slots. An invalid
					// packet repeats a single word across all 20 slots.
					if (isValidPacket)
					{
						for (int t = 0; t < 20; t++)
						{
							// The word is taken as offset binary: subtracting 32768 centres it on
							// zero before scaling. For example, word 32868 gives 100 times
							// EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT, and 32768 gives 0. The read index
							// 3 + ibuffer tracks the output slot, so slot k reads word 3 + k.
							emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3 + ibuffer] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

							ibuffer++;
						}
					}
					else
					{
						// For an invalid packet, `duplicateLastValue` chooses between the last EMG
						// word (22) and the first one (3). That single value fills the whole block
						// so that the sample count stays 20.
						if (duplicateLastValue)
						{
							for (int t = 0; t < 20; t++)
							{
								// Word 22 is the last of the 20 EMG words (3 + 19), and it is
								// copied into every slot.
								emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 22] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

								ibuffer++;
							}
						}
						else
						{
							for (int t = 0; t < 20; t++)
							{
								// Without duplication, the first EMG word, index 3, is repeated
								// instead.
								emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

								ibuffer++;
							}
						}
					}
					break;
				}
				break;
			// EMG plus one raw accelerometer, gyroscope and magnetometer reading per packet. The
			// EMG part is identical to the EMG-only case above.
			case Common.Definitions.EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz:
				switch (_samplingRate)
				{
				case Common.Definitions.SamplingRate.Hz_1000:
					if (isValidPacket)
					{
						for (int t = 0; t < 20; t++)
						{
							emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3 + ibuffer] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

							ibuffer++;
						}
					}
					else
					{
						if (duplicateLastValue)
						{
							for (int t = 0; t < 20; t++)
							{
								emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 22] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

								ibuffer++;
							}
						}
						else
						{
							for (int t = 0; t < 20; t++)
							{
								emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

								ibuffer++;
							}
						}
					}

					// Resets the offset so the inertial arrays start at `startSampleNumber`, in
					// step with the 20 EMG slots just written. Without it, the inertial writes
					// would begin at slot 20.
					ibuffer = 0;
					// Words 23..25 (accelerometer), 26..28 (gyroscope) and 29..31 (magnetometer)
					// are read here whatever the value of `isValidPacket`. The accelerometer and
					// gyroscope use per-sensor factors indexed by `sensor`.
					accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					// The magnetometer uses a fixed 0.15 factor after the same 32768 offset,
					// unlike the per-sensor accelerometer and gyroscope factors. For example, word
					// 33768 gives 150.
					magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 29] - 32768) * 0.15);
					magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 30] - 32768) * 0.15);
					magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 31] - 32768) * 0.15);

					// The single reading occupies slot 0. The loop below fills slots 1..19 with
					// 100000, giving the 20-slot block that matches the EMG stream.
					ibuffer++;
					for (int t = 0; t < 19; t++)
					{
						// Filled slots carry 100000 on every axis instead of being left with
						// whatever the caller's array held before.
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;
						magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

						ibuffer++;
					}
					// The inner break leaves the rate switch and the outer break leaves the type
					// switch. Both are needed for C# switch sections.
					break;
				}
				break;
			// EMG plus two accelerometer and gyroscope readings per packet. They are placed at
			// slots 0 and 10 of a 20-slot block, with 9 fill slots after each.
			case Common.Definitions.EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz:
				switch (_samplingRate)
				{
				case Common.Definitions.SamplingRate.Hz_1000:
					if (isValidPacket)
					{
						for (int t = 0; t < 20; t++)
						{
							emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3 + ibuffer] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

							ibuffer++;
						}
					}
					else
					{
						if (duplicateLastValue)
						{
							for (int t = 0; t < 20; t++)
							{
								emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 22] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

								ibuffer++;
							}
						}
						else
						{
							for (int t = 0; t < 20; t++)
							{
								emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

								ibuffer++;
							}
						}
					}

					// Restarts at slot 0 for the inertial arrays after the EMG loop left the
					// offset at 20.
					ibuffer = 0;
					// The first reading comes from words 23..28. Only the duplicate path for an
					// invalid packet takes a different source.
					if (isValidPacket)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					}
					else
					{
						// When duplicating, slot 0 gets the second reading's words, so both real
						// slots of the block hold the same values.
						if (duplicateLastValue)
						{
							// The second reading's accelerometer words are 29..31. Its gyroscope
							// words continue at the start of the packet, indices 0..2, ahead of
							// the EMG words at 3..22.
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 29] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 30] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 31] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							// The gyroscope axes come from words 0, 1 and 2, the same words
							// written to slot 10 below.
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
						else
						{
							// The invalid, non-duplicate path reads the same words 23..28 as the
							// valid path.
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
					}

					// Slot 0 is done. The 9 fills cover slots 1..9, and the second reading then
					// lands at slot 10.
					ibuffer++;

					// Nine fill slots sit between the two readings: 1 + 9 + 1 + 9 = 20 slots in
					// total.
					for (int t = 0; t < 9; t++)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

						ibuffer++;
					}

					// The second reading is taken from words 29..31 and 0..2 without checking
					// `isValidPacket`.
					accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 29] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 30] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 31] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

					ibuffer++;
					// The trailing 9 fills cover slots 11..19 and complete the 20-slot block.
					for (int t = 0; t < 9; t++)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

						ibuffer++;
					}
					break;
				}
				break;
			// EMG plus one orientation quaternion per packet. The quaternion is held across all 20
			// EMG slots.
			case Common.Definitions.EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz:
				switch (_samplingRate)
				{
				case Common.Definitions.SamplingRate.Hz_1000:
					if (isValidPacket)
					{
						for (int t = 0; t < 20; t++)
						{
							emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3 + ibuffer] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

							ibuffer++;
						}
					}
					else
					{
						if (duplicateLastValue)
						{
							for (int t = 0; t < 20; t++)
							{
								emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 22] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

								ibuffer++;
							}
						}
						else
						{
							for (int t = 0; t < 20; t++)
							{
								emgSamples[sensor, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * Definitions.XConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);

								ibuffer++;
							}
						}
					}

					// Back to slot 0 for the orientation array. Only `imuSamples` and
					// `imuSampleChecked` are written after the EMG in this mode.
					ibuffer = 0;
					//The imu quaternion is in eEmgImuSensorSourceOrientationXyz. Convert to eEmgImuSensorReferenceOrientationXyz;

					int imuQuaternionW = (int)_sensorPacketBuffer[sensor, 23];
					// Each component is 32 bits split over two words: the first supplies the upper
					// 16 bits and the second the lower 16. For example, words 0x4000 and 0x0000
					// give 0x40000000. The shift is unchecked in C#, so a first word of 0x8000 or
					// more sets the sign bit and yields a negative component.
					imuQuaternionW = imuQuaternionW << 16 | (int)_sensorPacketBuffer[sensor, 24];

					int imuQuaternionX = (int)_sensorPacketBuffer[sensor, 25];
					imuQuaternionX = imuQuaternionX << 16 | (int)_sensorPacketBuffer[sensor, 26];
					int imuQuaternionY = (int)_sensorPacketBuffer[sensor, 27];
					imuQuaternionY = imuQuaternionY << 16 | (int)_sensorPacketBuffer[sensor, 28];
					int imuQuaternionZ = (int)_sensorPacketBuffer[sensor, 29];
					imuQuaternionZ = imuQuaternionZ << 16 | (int)_sensorPacketBuffer[sensor, 30];

					// Multiplying by 1/2^30 reads the 32-bit value as a fixed-point number with 30
					// fraction bits. Continuing the example, 0x40000000 becomes 1.0. The
					// reciprocal of 1 << 30 is exact in float.
					float imuSampleW = (float)((double)imuQuaternionW * (1f / (float)(1 << 30)));
					float imuSampleX = (float)((double)imuQuaternionX * (1f / (float)(1 << 30)));
					float imuSampleY = (float)((double)imuQuaternionY * (1f / (float)(1 << 30)));
					float imuSampleZ = (float)((double)imuQuaternionZ * (1f / (float)(1 << 30)));

					// An all-zero quaternion is skipped, which avoids dividing by a zero norm
					// (that would give NaN). The row keeps the values from an earlier call, so the
					// 20 slots repeat the last non-zero orientation for this sensor.
					if ((imuSampleX != 0) || (imuSampleY != 0) || (imuSampleZ != 0) || (imuSampleW != 0))
					{
						// Divides by the Euclidean length so the stored quaternion has unit norm.
						// For example, W = 1, X = 1, Y = Z = 0 has norm about 1.414 and becomes
						// about 0.707, 0.707, 0, 0.
						float normalizeFactor = (float)Math.Sqrt(imuSampleW * imuSampleW + imuSampleX * imuSampleX + imuSampleY * imuSampleY + imuSampleZ * imuSampleZ);

						imuSampleChecked[sensor, 0] = imuSampleW / normalizeFactor;
						imuSampleChecked[sensor, 1] = imuSampleX / normalizeFactor;
						imuSampleChecked[sensor, 2] = imuSampleY / normalizeFactor;
						imuSampleChecked[sensor, 3] = imuSampleZ / normalizeFactor;
					}

					// The same orientation is written into all 20 slots, since the packet carries
					// only one quaternion for 20 EMG samples.
					for (int t = 0; t < 20; t++)
					{
						imuSamples[sensor, 0, startSampleNumber + ibuffer] = imuSampleChecked[sensor, 0];
						// The output is re-ordered from source to reference axes. Output 1 takes
						// source Y and output 2 takes the negated source X, while W and Z keep
						// their places. `imuSampleChecked` itself stays in source order, so the
						// swap is applied only here.
						imuSamples[sensor, 1, startSampleNumber + ibuffer] = imuSampleChecked[sensor, 2];
						imuSamples[sensor, 2, startSampleNumber + ibuffer] = -imuSampleChecked[sensor, 1];
						imuSamples[sensor, 3, startSampleNumber + ibuffer] = imuSampleChecked[sensor, 3];

						ibuffer++;
					}
					break;
				}

				break;
			// Raw accelerometer and gyroscope at four readings per packet, with the magnetometer
			// at two. No EMG is written, so the acc/gyro groups can use words 0..28 and the
			// magnetometer words 6..8 and 29..31.
			case Common.Definitions.EmgImuAcqXType.RawAccGyroMagData_400Hz:
				switch (_samplingRate)
				{
				// At Hz_1000 the four acc/gyro readings land at slots 0, 5, 10 and 15, each
				// followed by 4 fills. The two magnetometer readings land at slots 0 and 10, each
				// followed by 9 fills, so both streams fill 20 slots.
				case Common.Definitions.SamplingRate.Hz_1000:
					// The first acc/gyro group is words 0..5. An invalid packet takes either words
					// 23..28 (duplicate) or this same first group.
					if (isValidPacket)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					}
					else
					{
						// Words 23..28 hold the packet's last acc/gyro group, the one written
						// unconditionally to slot 15 below.
						if (duplicateLastValue)
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
						else
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
					}

					// The offset steps to slot 1, and 4 fills take it to slot 5 for the second
					// reading.
					ibuffer++;

					for (int t = 0; t < 4; t++)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

						ibuffer++;
					}

					// The second group is words 9..14. Words 6..8 between the first and second
					// groups belong to the magnetometer.
					if (isValidPacket)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 9] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 10] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 11] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 12] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 13] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 14] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					}
					else
					{
						if (duplicateLastValue)
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
						else
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
					}

					ibuffer++;

					for (int t = 0; t < 4; t++)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

						ibuffer++;
					}

					// The third group is words 15..20. With the fills, it lands at slot 10.
					if (isValidPacket)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 15] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 16] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 17] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 18] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 19] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 20] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					}
					else
					{
						if (duplicateLastValue)
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
						else
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
					}

					ibuffer++;

					for (int t = 0; t < 4; t++)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

						ibuffer++;
					}

					// The fourth group, words 23..28, is read without checking validity and lands
					// at slot 15. Words 21 and 22 are not read in this mode.
					accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

					ibuffer++;

					// The last 4 fills cover slots 16..19.
					for (int t = 0; t < 4; t++)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

						ibuffer++;
					}

					// Restarts at slot 0 for the magnetometer, whose two readings are spread over
					// the same 20-slot block.
					ibuffer = 0;
					// The first magnetometer reading is words 6..8. The duplicate path for an
					// invalid packet takes the second reading's words 29..31 instead.
					if (isValidPacket)
					{
						magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 6] - 32768) * 0.15);
						magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 7] - 32768) * 0.15);
						magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 8] - 32768) * 0.15);
					}
					else
					{
						if (duplicateLastValue)
						{
							magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 29] - 32768) * 0.15);
							magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 30] - 32768) * 0.15);
							magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 31] - 32768) * 0.15);
						}
						else
						{
							magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 6] - 32768) * 0.15);
							magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 7] - 32768) * 0.15);
							magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 8] - 32768) * 0.15);
						}
					}

					ibuffer++;

					// Nine fills put the second magnetometer reading at slot 10.
					for (int t = 0; t < 9; t++)
					{
						magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

						ibuffer++;
					}

					// The second magnetometer reading is words 29..31 and is taken regardless of
					// `isValidPacket`.
					magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 29] - 32768) * 0.15);
					magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 30] - 32768) * 0.15);
					magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 31] - 32768) * 0.15);

					ibuffer++;
					// The trailing 9 fills cover slots 11..19.
					for (int t = 0; t < 9; t++)
					{
						magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
						magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
						magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

						ibuffer++;
					}
					break;
				// At Hz_400 the same word layout is decoded without fill slots. The four acc/gyro
				// readings occupy slots 0..3, and the magnetometer alternates reading, fill,
				// reading, fill over slots 0..3.
				case Common.Definitions.SamplingRate.Hz_400:
					// As at Hz_1000, the first group is words 0..5, with the same substitutes for
					// an invalid packet.
					if (isValidPacket)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					}
					else
					{
						if (duplicateLastValue)
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
						else
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
					}

					// No fills at this rate, so the next reading goes straight into slot 1.
					ibuffer++;

					// The second group is words 9..14, written to slot 1.
					if (isValidPacket)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 9] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 10] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 11] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 12] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 13] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 14] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					}
					else
					{
						if (duplicateLastValue)
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
						else
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
					}

					ibuffer++;

					// The third group is words 15..20, written to slot 2.
					if (isValidPacket)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 15] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 16] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 17] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 18] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 19] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 20] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					}
					else
					{
						if (duplicateLastValue)
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
						else
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
					}

					// Slot 3 receives the fourth group, words 23..28, unconditionally.
					ibuffer++;

					accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

					ibuffer++;

					// The magnetometer restarts at slot 0 once the four acc/gyro slots are done.
					// The increment just above has no effect on any write because of this reset.
					ibuffer = 0;
					// The first magnetometer reading is words 6..8, or words 29..31 when
					// duplicating for an invalid packet.
					if (isValidPacket)
					{
						magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 6] - 32768) * 0.15);
						magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 7] - 32768) * 0.15);
						magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 8] - 32768) * 0.15);
					}
					else
					{
						if (duplicateLastValue)
						{
							magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 29] - 32768) * 0.15);
							magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 30] - 32768) * 0.15);
							magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 31] - 32768) * 0.15);
						}
						else
						{
							magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 6] - 32768) * 0.15);
							magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 7] - 32768) * 0.15);
							magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 8] - 32768) * 0.15);
						}
					}
					ibuffer++;
					// A single fill slot (slot 1) separates the two magnetometer readings at this
					// rate.
					magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
					magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
					magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

					ibuffer++;
					// The second magnetometer reading, words 29..31, goes into slot 2 without a
					// validity check.
					magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 29] - 32768) * 0.15);
					magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 30] - 32768) * 0.15);
					magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 31] - 32768) * 0.15);

					ibuffer++;
					// Slot 3 is filled so the magnetometer block matches the 4 acc/gyro slots.
					magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
					magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
					magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

					ibuffer++;
					break;
				}

				break;
			// Raw accelerometer and gyroscope only: five 6-word groups at words 0, 6, 12, 18 and
			// 24. It is handled at Hz_1000 and Hz_4000.
			case Common.Definitions.EmgImuAcqXType.RawAccGyroData_500Hz:
				switch (_samplingRate)
				{
				case Common.Definitions.SamplingRate.Hz_1000:
				case Common.Definitions.SamplingRate.Hz_4000:
					// At Hz_1000 each reading is followed by 3 fills, so 5 × 4 = 20 slots. At
					// Hz_4000 there are no fills, and the five readings occupy slots 0..4.
					int inertialFillCount = (_samplingRate == Common.Definitions.SamplingRate.Hz_1000) ? 3 : 0;

					// One pass per 6-word group. The group picks the start word, and each pass
					// writes one reading plus its fills.
					for (int group = 0; group < 5; group++)
					{
						int firstIndex;
						// The last group always reads word 24. For an invalid packet with
						// duplication, every group reads word 24, so all five slots repeat the
						// final reading.
						if ((group == 4) || (!isValidPacket && duplicateLastValue))
						{
							firstIndex = 24;
						}
						else if (isValidPacket)
						{
							// A valid packet reads group g from word 6g, so group 2 reads words
							// 12..17.
							firstIndex = group * 6;
						}
						else
						{
							// An invalid packet without duplication repeats the first group, words
							// 0..5, for groups 0..3. Group 4 still reads from word 24 because of
							// the first branch.
							firstIndex = 0;
						}

						// The word order inside a group is accelerometer X, Y, Z, then gyroscope
						// X, Y, Z at `firstIndex` + 0..5.
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, firstIndex] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, firstIndex + 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, firstIndex + 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, firstIndex + 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, firstIndex + 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, firstIndex + 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

						ibuffer++;

						// With `inertialFillCount` 0 at Hz_4000 this loop does nothing and the
						// offset advances by one per group.
						for (int t = 0; t < inertialFillCount; t++)
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000;
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000;
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000;

							ibuffer++;
						}
					}
					break;
				}
				break;

			// Orientation-only modes: both 6x and 9x fused types share this decoding of four
			// 8-word quaternions at words 0, 8, 16 and 24.
			case Common.Definitions.EmgImuAcqXType.Fused6xData_400Hz:
			case Common.Definitions.EmgImuAcqXType.Fused9xData_400Hz:
				switch (_samplingRate)
				{
				case Common.Definitions.SamplingRate.Hz_1000:
				case Common.Definitions.SamplingRate.Hz_400:
					// At Hz_1000 each quaternion is repeated over 5 slots (4 × 5 = 20). At Hz_400
					// each takes one slot (4 slots).
					int quaternionSampleCount = (_samplingRate == Common.Definitions.SamplingRate.Hz_1000) ? 5 : 1;

					// One pass per quaternion. Each pass normalises into `imuSampleChecked` and
					// then writes its repeat count of slots.
					for (int group = 0; group < 4; group++)
					{
						int quaternionIndex;
						// The last quaternion always reads word 24. An invalid packet with
						// duplication makes all four passes use it.
						if ((group == 3) || (!isValidPacket && duplicateLastValue))
						{
							quaternionIndex = 24;
						}
						else if (isValidPacket)
						{
							// A valid packet reads quaternion g from word 8g, so quaternion 1
							// reads words 8..15.
							quaternionIndex = group * 8;
						}
						else
						{
							// An invalid packet without duplication repeats the first quaternion
							// for passes 0..2, while pass 3 still reads word 24.
							quaternionIndex = 0;
						}

						//The imu quaternion is in eEmgImuSensorSourceOrientationXyz. Convert to eEmgImuSensorReferenceOrientationXyz;
						int quaternionW = (int)_sensorPacketBuffer[sensor, quaternionIndex];
						// Same two-word assembly as the EMG-with-orientation mode: the high word
						// is shifted up 16 and combined with the low word into a 32-bit component.
						quaternionW = quaternionW << 16 | (int)_sensorPacketBuffer[sensor, quaternionIndex + 1];
						int quaternionX = (int)_sensorPacketBuffer[sensor, quaternionIndex + 2];
						quaternionX = quaternionX << 16 | (int)_sensorPacketBuffer[sensor, quaternionIndex + 3];
						int quaternionY = (int)_sensorPacketBuffer[sensor, quaternionIndex + 4];
						quaternionY = quaternionY << 16 | (int)_sensorPacketBuffer[sensor, quaternionIndex + 5];
						int quaternionZ = (int)_sensorPacketBuffer[sensor, quaternionIndex + 6];
						quaternionZ = quaternionZ << 16 | (int)_sensorPacketBuffer[sensor, quaternionIndex + 7];

						// The component is scaled by 2^-30, so 0x40000000 is 1.0 and 0xC0000000
						// (negative as an int) is -1.0.
						float sampleW = (float)((double)quaternionW * (1f / (float)(1 << 30)));
						float sampleX = (float)((double)quaternionX * (1f / (float)(1 << 30)));
						float sampleY = (float)((double)quaternionY * (1f / (float)(1 << 30)));
						float sampleZ = (float)((double)quaternionZ * (1f / (float)(1 << 30)));

						// A zero quaternion leaves `imuSampleChecked` as it was, so its slots
						// repeat the previous pass's orientation, or the one from an earlier call
						// on the first pass.
						if ((sampleW != 0) || (sampleX != 0) || (sampleY != 0) || (sampleZ != 0))
						{
							float normalizeFactor = (float)Math.Sqrt(sampleW * sampleW + sampleX * sampleX + sampleY * sampleY + sampleZ * sampleZ);

							imuSampleChecked[sensor, 0] = sampleW / normalizeFactor;
							imuSampleChecked[sensor, 1] = sampleX / normalizeFactor;
							imuSampleChecked[sensor, 2] = sampleY / normalizeFactor;
							imuSampleChecked[sensor, 3] = sampleZ / normalizeFactor;
						}

						// The repeat count stretches each quaternion over the slots between
						// readings instead of writing fill values. This differs from the raw
						// streams.
						for (int t = 0; t < quaternionSampleCount; t++)
						{
							imuSamples[sensor, 0, startSampleNumber + ibuffer] = imuSampleChecked[sensor, 0];
							// Same axis re-ordering as above: output 1 gets source Y and output 2
							// gets minus source X.
							imuSamples[sensor, 1, startSampleNumber + ibuffer] = imuSampleChecked[sensor, 2];
							imuSamples[sensor, 2, startSampleNumber + ibuffer] = -imuSampleChecked[sensor, 1];
							imuSamples[sensor, 3, startSampleNumber + ibuffer] = imuSampleChecked[sensor, 3];

							ibuffer++;
						}
					}
					break;
				}
				break;
			// Mixed modes carry two acc/gyro readings (words 0..5 and 23..28), two quaternions
			// (words 6..13 and 14..21) and one magnetometer reading (words 29..31) per packet.
			case Common.Definitions.EmgImuAcqXType.Mixed6xData_200Hz:
			case Common.Definitions.EmgImuAcqXType.Mixed9xData_200Hz:
				switch (_samplingRate)
				{
				case Common.Definitions.SamplingRate.Hz_1000:
				case Common.Definitions.SamplingRate.Hz_400:
				case Common.Definitions.SamplingRate.Hz_200:
					// These counts size every stream to the same block per rate: 2 × (1 +
					// imuFillCount) acc/gyro slots, 1 + magnetometerFillCount magnetometer slots
					// and 2 × orientationSampleCount orientation slots.
					int imuFillCount;
					int magnetometerFillCount;
					int orientationSampleCount;
					// Hz_1000: 2 × (1 + 9) = 20, 1 + 19 = 20 and 2 × 10 = 20 slots.
					if (_samplingRate == Common.Definitions.SamplingRate.Hz_1000)
					{
						imuFillCount = 9;
						magnetometerFillCount = 19;
						orientationSampleCount = 10;
					}
					else if (_samplingRate == Common.Definitions.SamplingRate.Hz_400)
					{
						// Hz_400: 2 × (1 + 1) = 4, 1 + 3 = 4 and 2 × 2 = 4 slots.
						imuFillCount = 1;
						magnetometerFillCount = 3;
						orientationSampleCount = 2;
					}
					else
					{
						// Hz_200, the only remaining case label: 2 × 1 = 2, 1 + 1 = 2 and 2 × 1 =
						// 2 slots.
						imuFillCount = 0;
						magnetometerFillCount = 1;
						orientationSampleCount = 1;
					}

					// The first acc/gyro reading is words 0..5. Only the duplicate path for an
					// invalid packet switches to the second reading's words 23..28.
					if (isValidPacket)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					}
					else 
					{
						if(duplicateLastValue)
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
						else
						{
							accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 0] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 1] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 2] - 32768) * _imuAccelerometerADCunitToG[sensor]);
							gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 3] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 4] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
							gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 5] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
						}
					}

					// Advances past the first reading. The fills that follow place the second
					// reading at slot 1 + imuFillCount.
					ibuffer++;

					for (int i = 0; i < imuFillCount; i++)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000f;
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000f;
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000f;
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000f;
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000f;
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000f;

						ibuffer++;
					}

					// The second acc/gyro reading, words 23..28, is written without checking
					// `isValidPacket`.
					accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 23] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 24] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 25] - 32768) * _imuAccelerometerADCunitToG[sensor]);
					gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 26] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 27] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);
					gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 28] - 32768) * _imuGyroscopeADCunitToDPS[sensor]);

					ibuffer++;

					// The trailing fills complete the 20, 4 or 2 slot block.
					for (int i = 0; i < imuFillCount; i++)
					{
						accelerometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000f;
						accelerometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000f;
						accelerometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000f;
						gyroscopeSamples[sensor, 0, startSampleNumber + ibuffer] = 100000f;
						gyroscopeSamples[sensor, 1, startSampleNumber + ibuffer] = 100000f;
						gyroscopeSamples[sensor, 2, startSampleNumber + ibuffer] = 100000f;

						ibuffer++;
					}

					// Restarts at slot 0 for the magnetometer stream.
					ibuffer = 0;
					// The single magnetometer reading, words 29..31, is taken regardless of
					// validity, with the same fixed 0.15 factor.
					magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 29] - 32768) * 0.15);
					magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 30] - 32768) * 0.15);
					magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = (float)(((int)_sensorPacketBuffer[sensor, 31] - 32768) * 0.15);

					ibuffer++;
					// The fills stretch one reading over the block: 19 at Hz_1000, 3 at Hz_400 and
					// 1 at Hz_200.
					for (int i = 0; i < magnetometerFillCount; i++)
					{
						magnetometerSamples[sensor, 0, startSampleNumber + ibuffer] = 100000f;
						magnetometerSamples[sensor, 1, startSampleNumber + ibuffer] = 100000f;
						magnetometerSamples[sensor, 2, startSampleNumber + ibuffer] = 100000f;

						ibuffer++;
					}

					// Restarts at slot 0 for the orientation stream.
					ibuffer = 0;
					for (int group = 0; group < 2; group++)
					{
						// The second quaternion always reads word 14, and the first reads word 6
						// unless an invalid packet asks for duplication, in which case both read
						// word 14. An invalid packet without duplication still reads word 6.
						int quaternionIndex = ((group == 1) || (!isValidPacket && duplicateLastValue)) ? 14 : 6;

						//The imu quaternion is in eEmgImuSensorSourceOrientationXyz. Convert to eEmgImuSensorReferenceOrientationXyz;
						int quaternionW = (int)_sensorPacketBuffer[sensor, quaternionIndex];
						quaternionW = quaternionW << 16 | (int)_sensorPacketBuffer[sensor, quaternionIndex + 1];
						int quaternionX = (int)_sensorPacketBuffer[sensor, quaternionIndex + 2];
						quaternionX = quaternionX << 16 | (int)_sensorPacketBuffer[sensor, quaternionIndex + 3];
						int quaternionY = (int)_sensorPacketBuffer[sensor, quaternionIndex + 4];
						quaternionY = quaternionY << 16 | (int)_sensorPacketBuffer[sensor, quaternionIndex + 5];
						int quaternionZ = (int)_sensorPacketBuffer[sensor, quaternionIndex + 6];
						quaternionZ = quaternionZ << 16 | (int)_sensorPacketBuffer[sensor, quaternionIndex + 7];

						float sampleW = (float)((double)quaternionW * (1f / (float)(1 << 30)));
						float sampleX = (float)((double)quaternionX * (1f / (float)(1 << 30)));
						float sampleY = (float)((double)quaternionY * (1f / (float)(1 << 30)));
						float sampleZ = (float)((double)quaternionZ * (1f / (float)(1 << 30)));

						// As in the other orientation paths, an all-zero quaternion keeps the
						// earlier normalised value rather than dividing by zero.
						if ((sampleW != 0) || (sampleX != 0) || (sampleY != 0) || (sampleZ != 0))
						{
							float normalizeFactor = (float)Math.Sqrt(sampleW * sampleW + sampleX * sampleX + sampleY * sampleY + sampleZ * sampleZ);

							imuSampleChecked[sensor, 0] = sampleW / normalizeFactor;
							imuSampleChecked[sensor, 1] = sampleX / normalizeFactor;
							imuSampleChecked[sensor, 2] = sampleY / normalizeFactor;
							imuSampleChecked[sensor, 3] = sampleZ / normalizeFactor;
						}

						// Each quaternion is held for `orientationSampleCount` slots: 10, 2 or 1
						// depending on the rate.
						for (int i = 0; i < orientationSampleCount; i++)
						{
							imuSamples[sensor, 0, startSampleNumber + ibuffer] = imuSampleChecked[sensor, 0];
							// The source-to-reference axis swap is applied again: Y into output 1
							// and negated X into output 2.
							imuSamples[sensor, 1, startSampleNumber + ibuffer] = imuSampleChecked[sensor, 2];
							imuSamples[sensor, 2, startSampleNumber + ibuffer] = -imuSampleChecked[sensor, 1];
							imuSamples[sensor, 3, startSampleNumber + ibuffer] = imuSampleChecked[sensor, 3];

							ibuffer++;
						}
					}
					break;
				}
				break;
			}

			// Only a valid packet sets a state. Every invalid packet leaves the 0 written at the
			// start, whatever mode was decoded.
			if (isValidPacket == true)
			{
				// Keeps the low 4 bits of word 32, the word after the 32 data words.
				sensorStates[sensor] = (short)(_sensorPacketBuffer[sensor, 32] & 0x0F);
				// Bit 0x10 is added on top of those 4 bits. For example, word 32 = 0x0037 gives
				// 0x07, and then 0x17, so a valid packet's state is never 0.
				sensorStates[sensor] |= 0x10;
			}
		}
	}

}
