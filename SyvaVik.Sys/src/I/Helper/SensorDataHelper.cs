/*
 * Decodes fixed-layout byte packets from an insole device into scaled sensor values: a 24-bit
 * packet counter, a battery estimate, a packed status word, 64 pressure samples, and a
 * mode-dependent number of accelerometer, gyroscope and quaternion samples. ConvertDataBuffer
 * handles streaming packets and ConvertMemoryDataBuffer handles packets read back from device
 * memory, which can also mark the end of a stored trial. Both read the header through
 * ExtractPacketNum, ComputeBatteryLevel and the readers of bytes 6 and 7, size their output arrays
 * with GetPacketImuSamplesNum, then walk the payload from byte 8. ReadMemStatusDataBuffers
 * separately decodes two status buffers into 48 stored-trial records. No state is kept between
 * calls except the previous battery reading that the caller passes in.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;
using SyvaVik.Sys.I.Definitions;

namespace SyvaVik.Sys.I.Helper
{
    /// <summary>
    /// The class has no fields, so each method's result depends only on its arguments, and the
    /// caller must carry the previous battery reading from one call to the next.
    /// </summary>
    internal static class SensorDataHelper
    {
        /// <summary>
        /// The method converts the streaming data buffer ready from the device via CyUSB into int/float: packet number, battery level, sensor status,
        /// acceleration axes, angle velocity axes, insole quaternions
        /// </summary>
        internal static (int PackNum, int[] BatteryLev, short Status, float[]? Pressure, float[,]? Accel, float[,]? GyroVel, float[,]? Quaternion, (int curPressSampleNum, int packetImuSamplesNum, InsoleSize Insole))
            ConvertDataBuffer(byte[] dataBuffer, int batteryLevOld)
        {
            // Checking data buffer
            if (dataBuffer == null) return (0, null, 0, null, null, null, null, (0, 0, InsoleSize.Undefined));
            // A null buffer returns zero counts and null arrays. A first byte of zero marks an
            // empty packet: the result carries a zeroed two-element battery array, a zeroed
            // 64-element pressure array, null IMU arrays and counts (64, 0). An empty array throws
            // here, and a buffer shorter than eight bytes throws on the header reads below, since
            // they sit outside the try block.
            if (dataBuffer[0] == 0) return (0, new int[2], 0, new float[64], null, null, null, (64, 0, InsoleSize.Undefined));

            // data buffer type, which id defines quantities of the data
            bool isQuaternionMode = dataBuffer[0] == 0xAA;

            // Computing packet num
            int packetNum = ExtractPacketNum(dataBuffer[2], dataBuffer[3], dataBuffer[4]);

            // battery level
            int[] batteryLevel = ComputeBatteryLevel(dataBuffer[5], batteryLevOld);

            // insole left/right and packet imu samples num
            byte firstInfoByte = dataBuffer[6];
            // Byte 7 packs three fields read by separate helpers: bits 0-1 select the IMU
            // acquisition type, bits 2-3 the accelerometer full scale and bits 4-5 the gyroscope
            // full scale; bits 6-7 are not read.
            byte secondInfoByte = dataBuffer[7];
            // Only the low three bits of byte 6 give the insole size; the whole byte is also
            // shifted into the status word below.
            var insoleSize = ReadInsoleSize(firstInfoByte);
            var imuAcqType = ReadInsoleImuAcqType(secondInfoByte);
            // Example: byte 7 = 0x26 (binary 0010 0110) gives acquisition bits 10, the mixed mode
            // with two IMU samples per packet, accelerometer bits 01 mapped to g_8 and gyroscope
            // bits 10 mapped to dps_500.
            var curSensConfig = ReadImuSamplingInfo(secondInfoByte);

            // number of pressure samples per single packet 
            int curPressSampleNum = 64;

            // condition for ware packed
            int strFlag = (insoleSize == InsoleSize.Undefined) ? 0x0010 : 0x0110;

            // packed insole status word
            short packedPressure = (short)((firstInfoByte << 5) | strFlag | (dataBuffer[5] >> 4));

            // comuting packeImuSamplesNum
            var packetImuSamplesNum = GetPacketImuSamplesNum(imuAcqType);

            // buffer inits 
            float[] strPressure = new float[(int)curPressSampleNum];
            // Each IMU array has one row per channel and one column per sample in this packet.
            // With the acquisition type Insole_100Hz the column count is zero, and arrays a mode
            // does not fill, such as accelerometer and gyroscope in the fused mode, come back as
            // zeros rather than null.
            float[,] accel = new float[3, packetImuSamplesNum];
            float[,] gyroVel = new float[3, packetImuSamplesNum];
            float[,] quaternion = new float[4, packetImuSamplesNum];
            
            // Here we compute accelerometer and gyroscope data
            try
            {
                // calculating pressure values
                int cntr = 8;
                // Any exception in this block, such as an index past the end of a buffer shorter
                // than the chosen layout, is caught and discarded, so the method still returns the
                // arrays with every value after the failure point left at zero. The 64 pressure
                // samples occupy bytes 8 to 135, two bytes each, high byte first.
                for (int i = 0; i < (int)curPressSampleNum; i++)
                {
                    float pressureInt = dataBuffer[cntr];
                    pressureInt = pressureInt * 256 + dataBuffer[cntr + 1];
                    // The factor equals 100/8192. Example: bytes 0x10, 0x00 give 4096, which
                    // scales to 50.0; the largest raw value, 65535, gives about 799.99.
                    strPressure[i] = (float)(pressureInt * 0.01220703125); // approx 0.0122
                    cntr = cntr + 2;
                }

                // The branch is chosen only by whether byte 0 is 0xAA; the other branch decodes
                // the payload with the same layouts and factors, so both packet types yield
                // identical results for the same bytes.
                if (isQuaternionMode == true)
                {
                    // handling all possible cases for acq_type

                    switch (imuAcqType)
                    {
                        // Raw mode: five samples of 12 bytes each starting at byte 136, so the
                        // packet must reach byte 195; each sample holds the three accelerometer
                        // axes and then the three gyroscope axes as 16-bit big-endian words.
                        case InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                            {
                                
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 12;
                                    for (int curChInPack = 0; curChInPack < 3; curChInPack++)
                                    {
                                        // Words are unsigned and centred on 32768 rather than
                                        // two's complement, so subtracting 32768 below turns 32768
                                        // into zero, 0 into -32768 and 65535 into 32767.
                                        int accelInt = dataBuffer[cntr] * 256 + dataBuffer[cntr + 1];
                                        // The gyroscope word for the same axis lies six bytes
                                        // after the accelerometer word, past the three
                                        // accelerometer axes.
                                        int gyroInt = dataBuffer[cntr + 6] * 256 + dataBuffer[cntr + 1 + 6];
                                        // Renesas converter
                                        accel[curChInPack, curPackSampl] = (float)((accelInt - 32768) * (AccelerometerFullScaleHelper.ConvertEnumToUShort(curSensConfig.AccelerometerFullScale) * 3.051850947599e-05));
                                        // The factor 3.051850947599e-05 equals 1/32767, so a word
                                        // of 65535 maps exactly to the full-scale value the helper
                                        // returns for the decoded setting, and 0 maps just past
                                        // its negative. Example: with a helper value of 8, a word
                                        // of 49152 gives 16384 × 8 / 32767, about 4.0.
                                        gyroVel[curChInPack, curPackSampl] = (float)((gyroInt - 32768) * (GyroscopeFullScaleHelper.ConvertEnumToUShort(curSensConfig.GyroscopeFullScale) * 3.051850947599e-05));
                                        // Advancing two bytes per axis places the x, y and z
                                        // accelerometer words at sample offsets 0, 2 and 4, and
                                        // the gyroscope words at 6, 8 and 10.
                                        cntr = cntr + 2;
                                    }
                                }

                                break;
                            }
                        // Mixed mode: two samples of 28 bytes each starting at byte 136 (bytes 136
                        // to 191), each with the same 12 bytes of accelerometer and gyroscope
                        // words as raw mode, followed by four 4-byte quaternion components.
                        case InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz:
                            {
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 28;
                                    for (int curChInPack = 0; curChInPack < 3; curChInPack++)
                                    {
                                        int accelInt = dataBuffer[cntr] * 256 + dataBuffer[cntr + 1];
                                        int gyroInt = dataBuffer[cntr + 6] * 256 + dataBuffer[cntr + 1 + 6];
                                        // Renesas converter
                                        accel[curChInPack, curPackSampl] = (float)((accelInt - 32768) * (AccelerometerFullScaleHelper.ConvertEnumToUShort(curSensConfig.AccelerometerFullScale) * 3.051850947599e-05));
                                        gyroVel[curChInPack, curPackSampl] = (float)((gyroInt - 32768) * (GyroscopeFullScaleHelper.ConvertEnumToUShort(curSensConfig.GyroscopeFullScale) * 3.051850947599e-05));
                                        cntr = cntr + 2;
                                    }

                                    // quaternion case
                                    cntr = 136 + curPackSampl * 28 + 12;
                                    // The quaternion starts 12 bytes into the sample, after the
                                    // six 16-bit motion words.
                                    for (int curChInPack = 0; curChInPack < 4; curChInPack++)
                                    {
                                        // Components are big-endian 32-bit values; shifting the
                                        // first byte into the top eight bits of an int makes the
                                        // result signed, so a first byte of 0x80 or higher gives a
                                        // negative component.
                                        int quatInt = (dataBuffer[cntr] << 24) | dataBuffer[cntr + 1] << 16 | dataBuffer[cntr + 2] << 8 | dataBuffer[cntr + 3];
                                        // Dividing by 2^30 reads the value as fixed point with 30
                                        // fractional bits. Example: 0x40000000 gives 1.0,
                                        // 0x20000000 gives 0.5 and 0xC0000000 gives -1.0.
                                        quaternion[curChInPack, curPackSampl] = (float)(quatInt * 1.0 / 1073741824);
                                        cntr = cntr + 4;
                                    }
                                    // The components are then reordered in place as (q0, q2, -q1,
                                    // q3): the second and third swap and the old second is
                                    // negated. Example: decoded (0.5, 0.1, 0.2, 0.3) is stored as
                                    // (0.5, 0.2, -0.1, 0.3). The temporaries are needed because
                                    // the writes overwrite entries that are still to be read.
                                    var temp0 = quaternion[0, curPackSampl];
                                    var temp2 = quaternion[2, curPackSampl];
                                    var temp1 = -quaternion[1, curPackSampl];
                                    var temp3 = quaternion[3, curPackSampl];
                                    quaternion[0, curPackSampl] = temp0;
                                    quaternion[1, curPackSampl] = temp2;
                                    quaternion[2, curPackSampl] = temp1;
                                    quaternion[3, curPackSampl] = temp3;
                                }
                                break;
                            }
                        // Fused mode: four samples of 16 bytes each starting at byte 136 (bytes
                        // 136 to 199), each holding only the four quaternion components, so the
                        // accelerometer and gyroscope arrays stay zero.
                        case InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz:
                            {
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 16;
                                    for (int curChInPack = 0; curChInPack < 4; curChInPack++)
                                    {
                                        var quatInt = (dataBuffer[cntr] << 24) | dataBuffer[cntr + 1] << 16 | dataBuffer[cntr + 2] << 8 | dataBuffer[cntr + 3];
                                        quaternion[curChInPack, curPackSampl] = (float)(quatInt * 1.0 / 1073741824);
                                        cntr = cntr + 4;
                                    }
                                    // Same reordering to (q0, q2, -q1, q3) as in the mixed mode.
                                    var temp0 = quaternion[0, curPackSampl];
                                    var temp2 = quaternion[2, curPackSampl];
                                    var temp1 = -quaternion[1, curPackSampl];
                                    var temp3 = quaternion[3, curPackSampl];
                                    quaternion[0, curPackSampl] = temp0;
                                    quaternion[1, curPackSampl] = temp2;
                                    quaternion[2, curPackSampl] = temp1;
                                    quaternion[3, curPackSampl] = temp3;
                                }
                                break;
                            }
                        // Reached for Insole_100Hz, whose sample count is zero, so only the
                        // pressure frame carries data.
                        default:
                            break;
                    }
                }
                else if (isQuaternionMode == false)
                {
                    // handling all possible cases for acq_type

                    switch (imuAcqType)
                    {
                        // Same raw-mode layout and scaling as the 0xAA branch.
                        case InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                            {
                                
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 12;
                                    for (int curChInPack = 0; curChInPack < 3; curChInPack++)
                                    {
                                        int accelInt = dataBuffer[cntr] * 256 + dataBuffer[cntr + 1];
                                        int gyroInt = dataBuffer[cntr + 6] * 256 + dataBuffer[cntr + 1 + 6];
                                        // Renesas converter
                                        accel[curChInPack, curPackSampl] = (float)((accelInt - 32768) * (AccelerometerFullScaleHelper.ConvertEnumToUShort(curSensConfig.AccelerometerFullScale) * 3.051850947599e-05));
                                        gyroVel[curChInPack, curPackSampl] = (float)((gyroInt - 32768) * (GyroscopeFullScaleHelper.ConvertEnumToUShort(curSensConfig.GyroscopeFullScale) * 3.051850947599e-05));
                                        cntr = cntr + 2;
                                    }
                                }

                                break;
                            }
                        // Same mixed-mode layout, scaling and quaternion reordering as the 0xAA
                        // branch.
                        case InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz:
                            {
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 28;
                                    for (int curChInPack = 0; curChInPack < 3; curChInPack++)
                                    {
                                        int accelInt = dataBuffer[cntr] * 256 + dataBuffer[cntr + 1];
                                        int gyroInt = dataBuffer[cntr + 6] * 256 + dataBuffer[cntr + 1 + 6];
                                        // Renesas converter
                                        accel[curChInPack, curPackSampl] = (float)((accelInt - 32768) * (AccelerometerFullScaleHelper.ConvertEnumToUShort(curSensConfig.AccelerometerFullScale) * 3.051850947599e-05));
                                        gyroVel[curChInPack, curPackSampl] = (float)((gyroInt - 32768) * (GyroscopeFullScaleHelper.ConvertEnumToUShort(curSensConfig.GyroscopeFullScale) * 3.051850947599e-05));
                                        cntr = cntr + 2;
                                    }

                                    // quaternion case
                                    cntr = 136 + curPackSampl * 28 + 12;
                                    for (int curChInPack = 0; curChInPack < 4; curChInPack++)
                                    {
                                        int quatInt = (dataBuffer[cntr] << 24) | dataBuffer[cntr + 1] << 16 | dataBuffer[cntr + 2] << 8 | dataBuffer[cntr + 3];
                                        quaternion[curChInPack, curPackSampl] = (float)(quatInt * 1.0 / 1073741824);
                                        cntr = cntr + 4;
                                    }
                                    var temp0 = quaternion[0, curPackSampl];
                                    var temp2 = quaternion[2, curPackSampl];
                                    var temp1 = -quaternion[1, curPackSampl];
                                    var temp3 = quaternion[3, curPackSampl];
                                    quaternion[0, curPackSampl] = temp0;
                                    quaternion[1, curPackSampl] = temp2;
                                    quaternion[2, curPackSampl] = temp1;
                                    quaternion[3, curPackSampl] = temp3;
                                }
                                break;
                            }
                        // Same fused-mode layout and reordering as the 0xAA branch.
                        case InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz:
                            {
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 16;
                                    for (int curChInPack = 0; curChInPack < 4; curChInPack++)
                                    {
                                        var quatInt = (dataBuffer[cntr] << 24) | dataBuffer[cntr + 1] << 16 | dataBuffer[cntr + 2] << 8 | dataBuffer[cntr + 3];
                                        quaternion[curChInPack, curPackSampl] = (float)(quatInt * 1.0 / 1073741824);
                                        cntr = cntr + 4;
                                    }
                                    var temp0 = quaternion[0, curPackSampl];
                                    var temp2 = quaternion[2, curPackSampl];
                                    var temp1 = -quaternion[1, curPackSampl];
                                    var temp3 = quaternion[3, curPackSampl];
                                    quaternion[0, curPackSampl] = temp0;
                                    quaternion[1, curPackSampl] = temp2;
                                    quaternion[2, curPackSampl] = temp1;
                                    quaternion[3, curPackSampl] = temp3;
                                }
                                break;
                            }
                        default:
                            break;
                    }

                }

                
            }
            catch { }

            // The status word is built as (byte 6 << 5) | flag | (byte 5 >> 4), where the flag is
            // 0x0010 for an undefined size and 0x0110 otherwise. Example: byte 6 = 0x02 (Medium)
            // and byte 5 = 200 give 0x40 | 0x0110 | 0x0C = 0x015C. The last element reports the
            // pressure count, the IMU sample count and the decoded insole size, which match the
            // array dimensions.
            return (packetNum, batteryLevel, packedPressure, strPressure, accel, gyroVel, quaternion, (curPressSampleNum, packetImuSamplesNum, insoleSize));
        }

        /// <summary>
        /// The method parses the data buffer from the device driver and returns several parameters, 
        /// such as streaming data (pressures, acceleration, angle velocity), battery level, and packet numbers
        /// </summary>
        /// <param name="dataBuffer">The data buffer to be converted</param>
        /// <returns>The parameters: packet number, battery level, insole status, pressures, acceleration, angle velocity, quaternions, flag protocol insole OP</returns>
        internal static (int PackNum, int[] BatteryLev, short Status, float[]? Pressure, float[,]? Accel, float[,]? GyroVel, float[,]? Quaternion, (int curPressSampleNum, int packetImuSamplesNum, InsoleSize Insole, bool isTrialEnd))
            ConvertMemoryDataBuffer(byte[] dataBuffer, int batteryLevOld)
        {
            // Checking data buffer
            if (dataBuffer == null) return (0, null, 0, null, null, null, null, (0, 0, InsoleSize.Undefined, true));
            // Null and zero-header buffers are handled as in ConvertDataBuffer, except that both
            // also report the trial as ended.
            if (dataBuffer[0] == 0) return (0, new int[2], 0, new float[64], null, null, null, (64, 0, InsoleSize.Undefined, true));

            // Evaluated before the header fields so that a trial-end packet returns with only its
            // packet number. A buffer of eight bytes or fewer counts as a trial end, since the
            // check then runs over an empty tail; one shorter than five bytes still throws on the
            // packet number read.
            bool isTrialEnd = CheckTrialEnd(dataBuffer);

            // data buffer type, which id defines quantities of the data
            bool isQuaternionMode = dataBuffer[0] == 0xAA;

            // packet number
            int packetNum = ExtractPacketNum(dataBuffer[2], dataBuffer[3], dataBuffer[4]);

            // For a trial-end packet only the packet number is kept; battery, status and arrays
            // are null or zero and both counts are zero.
            if (isTrialEnd == true) return (packetNum, null, 0, null, null, null, null, (0, 0, InsoleSize.Undefined, true));

            // battery level
            int[] batteryLevel = ComputeBatteryLevel(dataBuffer[5], batteryLevOld);

            // insole left/right and packet imu samples num
            byte firstInfoByte = dataBuffer[6];
            byte secondInfoByte = dataBuffer[7];
            // Insole size comes from the low three bits of byte 6, as in the streaming path.
            var insoleSize = ReadInsoleSize(firstInfoByte);

            // condition for ware packed
            short packedPressure = (short)((firstInfoByte << 5) | 0x0010 | (dataBuffer[5] >> 4));

            // Unlike ConvertDataBuffer, the status word just above always uses the flag 0x0010,
            // whatever the insole size. Example: byte 6 = 0x02 and byte 5 = 200 give 0x40 | 0x10 |
            // 0x0C = 0x005C.
            var imuAcqType = ReadInsoleImuAcqType(secondInfoByte);
            // Byte 7 is decoded as in the streaming path: bits 0-1 acquisition type, bits 2-3
            // accelerometer scale, bits 4-5 gyroscope scale.
            var curSensConfig = ReadImuSamplingInfo(secondInfoByte);

            // number of pressure samples per single packet 
            int curPressSampleNum = 64; 

            // comuting packetImuSamplesNum
            var packetImuSamplesNum = GetPacketImuSamplesNum(imuAcqType);
            
            // buffer inits 
            float[] strPressure = new float[(int)curPressSampleNum];
            // Arrays are sized from the acquisition type exactly as in ConvertDataBuffer.
            float[,] accel = new float[3, packetImuSamplesNum];
            float[,] gyroVel = new float[3, packetImuSamplesNum];
            float[,] quaternion = new float[4, packetImuSamplesNum];

            // Here we compute accelerometer and gyroscope data
            try
            {
                // calculating pressure values
                int cntr = 8;
                // From here the payload is decoded with the same layouts and scaling as
                // ConvertDataBuffer; an exception inside the try block is again swallowed, leaving
                // the remaining values at zero.
                for (int i = 0; i < (int)curPressSampleNum; i++)
                {
                    float pressureInt = dataBuffer[cntr];
                    pressureInt = pressureInt * 256 + dataBuffer[cntr + 1];
                    strPressure[i] = (float)(pressureInt * 0.01220703125); // approx 0.0122
                    cntr = cntr + 2;
                }

                if (isQuaternionMode == true)
                {
                    // handling all possible cases for acq_type

                    switch (imuAcqType)
                    {
                        // Raw mode: five 12-byte samples from byte 136.
                        case InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                            {

                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 12;
                                    for (int curChInPack = 0; curChInPack < 3; curChInPack++)
                                    {
                                        int accelInt = dataBuffer[cntr] * 256 + dataBuffer[cntr + 1];
                                        int gyroInt = dataBuffer[cntr + 6] * 256 + dataBuffer[cntr + 1 + 6];
                                        // Renesas converter
                                        accel[curChInPack, curPackSampl] = (float)((accelInt - 32768) * (AccelerometerFullScaleHelper.ConvertEnumToUShort(curSensConfig.AccelerometerFullScale) * 3.051850947599e-05));
                                        gyroVel[curChInPack, curPackSampl] = (float)((gyroInt - 32768) * (GyroscopeFullScaleHelper.ConvertEnumToUShort(curSensConfig.GyroscopeFullScale) * 3.051850947599e-05));
                                        cntr = cntr + 2;
                                    }
                                }

                                break;
                            }
                        // Mixed mode: two 28-byte samples from byte 136, with the quaternion 12
                        // bytes into each.
                        case InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz:
                            {
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 28;
                                    for (int curChInPack = 0; curChInPack < 3; curChInPack++)
                                    {
                                        int accelInt = dataBuffer[cntr] * 256 + dataBuffer[cntr + 1];
                                        int gyroInt = dataBuffer[cntr + 6] * 256 + dataBuffer[cntr + 1 + 6];
                                        // Renesas converter
                                        accel[curChInPack, curPackSampl] = (float)((accelInt - 32768) * (AccelerometerFullScaleHelper.ConvertEnumToUShort(curSensConfig.AccelerometerFullScale) * 3.051850947599e-05));
                                        gyroVel[curChInPack, curPackSampl] = (float)((gyroInt - 32768) * (GyroscopeFullScaleHelper.ConvertEnumToUShort(curSensConfig.GyroscopeFullScale) * 3.051850947599e-05));
                                        cntr = cntr + 2;
                                    }

                                    // quaternion case
                                    cntr = 136 + curPackSampl * 28 + 12;
                                    for (int curChInPack = 0; curChInPack < 4; curChInPack++)
                                    {
                                        int quatInt = (dataBuffer[cntr] << 24) | dataBuffer[cntr + 1] << 16 | dataBuffer[cntr + 2] << 8 | dataBuffer[cntr + 3];
                                        quaternion[curChInPack, curPackSampl] = (float)(quatInt * 1.0 / 1073741824);
                                        cntr = cntr + 4;
                                    }
                                    // Reorder to (q0, q2, -q1, q3), as in the streaming path.
                                    var temp0 = quaternion[0, curPackSampl];
                                    var temp2 = quaternion[2, curPackSampl];
                                    var temp1 = -quaternion[1, curPackSampl];
                                    var temp3 = quaternion[3, curPackSampl];
                                    quaternion[0, curPackSampl] = temp0;
                                    quaternion[1, curPackSampl] = temp2;
                                    quaternion[2, curPackSampl] = temp1;
                                    quaternion[3, curPackSampl] = temp3;
                                }
                                break;
                            }
                        // Fused mode: four 16-byte quaternion samples from byte 136.
                        case InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz:
                            {
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 16;
                                    for (int curChInPack = 0; curChInPack < 4; curChInPack++)
                                    {
                                        var quatInt = (dataBuffer[cntr] << 24) | dataBuffer[cntr + 1] << 16 | dataBuffer[cntr + 2] << 8 | dataBuffer[cntr + 3];
                                        quaternion[curChInPack, curPackSampl] = (float)(quatInt * 1.0 / 1073741824);
                                        cntr = cntr + 4;
                                    }
                                    var temp0 = quaternion[0, curPackSampl];
                                    var temp2 = quaternion[2, curPackSampl];
                                    var temp1 = -quaternion[1, curPackSampl];
                                    var temp3 = quaternion[3, curPackSampl];
                                    quaternion[0, curPackSampl] = temp0;
                                    quaternion[1, curPackSampl] = temp2;
                                    quaternion[2, curPackSampl] = temp1;
                                    quaternion[3, curPackSampl] = temp3;
                                }
                                break;
                            }
                        // Insole_100Hz: no IMU samples to decode.
                        default:
                            break;
                    }
                }
                else if (isQuaternionMode == false)
                {
                    // handling all possible cases for acq_type

                    switch (imuAcqType)
                    {
                        // The non-0xAA branch repeats the same three layouts.
                        case InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                            {

                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 12;
                                    for (int curChInPack = 0; curChInPack < 3; curChInPack++)
                                    {
                                        int accelInt = dataBuffer[cntr] * 256 + dataBuffer[cntr + 1];
                                        int gyroInt = dataBuffer[cntr + 6] * 256 + dataBuffer[cntr + 1 + 6];
                                        // Renesas converter
                                        accel[curChInPack, curPackSampl] = (float)((accelInt - 32768) * (AccelerometerFullScaleHelper.ConvertEnumToUShort(curSensConfig.AccelerometerFullScale) * 3.051850947599e-05));
                                        gyroVel[curChInPack, curPackSampl] = (float)((gyroInt - 32768) * (GyroscopeFullScaleHelper.ConvertEnumToUShort(curSensConfig.GyroscopeFullScale) * 3.051850947599e-05));
                                        cntr = cntr + 2;
                                    }
                                }

                                break;
                            }
                        case InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz:
                            {
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 28;
                                    for (int curChInPack = 0; curChInPack < 3; curChInPack++)
                                    {
                                        int accelInt = dataBuffer[cntr] * 256 + dataBuffer[cntr + 1];
                                        int gyroInt = dataBuffer[cntr + 6] * 256 + dataBuffer[cntr + 1 + 6];
                                        // Renesas converter
                                        accel[curChInPack, curPackSampl] = (float)((accelInt - 32768) * (AccelerometerFullScaleHelper.ConvertEnumToUShort(curSensConfig.AccelerometerFullScale) * 3.051850947599e-05));
                                        gyroVel[curChInPack, curPackSampl] = (float)((gyroInt - 32768) * (GyroscopeFullScaleHelper.ConvertEnumToUShort(curSensConfig.GyroscopeFullScale) * 3.051850947599e-05));
                                        cntr = cntr + 2;
                                    }

                                    // quaternion case
                                    cntr = 136 + curPackSampl * 28 + 12;
                                    for (int curChInPack = 0; curChInPack < 4; curChInPack++)
                                    {
                                        int quatInt = (dataBuffer[cntr] << 24) | dataBuffer[cntr + 1] << 16 | dataBuffer[cntr + 2] << 8 | dataBuffer[cntr + 3];
                                        quaternion[curChInPack, curPackSampl] = (float)(quatInt * 1.0 / 1073741824);
                                        cntr = cntr + 4;
                                    }
                                    var temp0 = quaternion[0, curPackSampl];
                                    var temp2 = quaternion[2, curPackSampl];
                                    var temp1 = -quaternion[1, curPackSampl];
                                    var temp3 = quaternion[3, curPackSampl];
                                    quaternion[0, curPackSampl] = temp0;
                                    quaternion[1, curPackSampl] = temp2;
                                    quaternion[2, curPackSampl] = temp1;
                                    quaternion[3, curPackSampl] = temp3;
                                }
                                break;
                            }
                        case InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz:
                            {
                                for (int curPackSampl = 0; curPackSampl < (int)packetImuSamplesNum; curPackSampl++)
                                {
                                    cntr = 136 + curPackSampl * 16;
                                    for (int curChInPack = 0; curChInPack < 4; curChInPack++)
                                    {
                                        var quatInt = (dataBuffer[cntr] << 24) | dataBuffer[cntr + 1] << 16 | dataBuffer[cntr + 2] << 8 | dataBuffer[cntr + 3];
                                        quaternion[curChInPack, curPackSampl] = (float)(quatInt * 1.0 / 1073741824);
                                        cntr = cntr + 4;
                                    }
                                    var temp0 = quaternion[0, curPackSampl];
                                    var temp2 = quaternion[2, curPackSampl];
                                    var temp1 = -quaternion[1, curPackSampl];
                                    var temp3 = quaternion[3, curPackSampl];
                                    quaternion[0, curPackSampl] = temp0;
                                    quaternion[1, curPackSampl] = temp2;
                                    quaternion[2, curPackSampl] = temp1;
                                    quaternion[3, curPackSampl] = temp3;
                                }
                                break;
                            }
                        default:
                            break;
                    }

                }


            }
            catch { }

            // Unlike the streaming result, the last element also carries the trial-end flag, which
            // is always false on this path because trial-end packets have already returned.
            return (packetNum, batteryLevel, packedPressure, strPressure, accel, gyroVel, quaternion, (curPressSampleNum, packetImuSamplesNum, insoleSize, isTrialEnd));
        }

        /// <summary>
        /// The method parses the data buffer taken from USB device to get all trial memory status blocks
        /// </summary>
        /// <param name="dataBuffer">The data buffer to be converted</param>
        /// <returns>The parameters: trial status, packet numbers</returns>
        internal static (InsoleMemoryTrial[] InsoleTrials, int Count, byte DevStatus) ReadMemStatusDataBuffers(byte[] idDataBuffer, byte[] secDataBuffer)
        {
            // The two buffers are read side by side: the first supplies trial ids, acquisition
            // types and the device status, the second durations, insole sizes and the trial count.
            // Any exception, such as a null or too-short buffer, falls to the catch below.
            try
            {
                // Always 48 slots, regardless of how many trials the count byte reports.
                InsoleMemoryTrial[] trials = new InsoleMemoryTrial[48];

                // The count is a raw byte (0 to 255) and is returned as is, without being limited
                // to the 48 slots.
                byte count = secDataBuffer[146];
                byte devStatus = idDataBuffer[146];

                // Per trial i, Id and DurationSec are 16-bit little-endian words at bytes 2 + 2i
                // and 3 + 2i of their buffers (bytes 2 to 97 over all 48), the acquisition type is
                // one byte at 98 + i of the id buffer, and the insole size is the byte at 98 + 2i
                // of the other buffer.
                for (int i = 0; i < 48; i++)
                {
                    // Example: id bytes 0x34, 0x12 give Id 0x1234 = 4660, and duration bytes 0x2C,
                    // 0x01 give 300 seconds. InsoleSize is wrapped in a one-element array.
                    trials[i] = new InsoleMemoryTrial
                    {
                        Id = (idDataBuffer[2 + i * 2]) + (idDataBuffer[2 + i * 2 + 1]) * 256,
                        DurationSec = (secDataBuffer[2 + i * 2]) + (secDataBuffer[2 + i * 2 + 1]) * 256,
                        InsoleBtAcq = InsoleBtAcqTypeHelper.ConvertUShortToEnum(idDataBuffer[i + 98]),
                        InsoleSize = new InsoleSize[1] { InsoleSizeHelper.ConvertUShortToEnum(secDataBuffer[i * 2 + 98]) }
                    };
                }
                return (trials, (int)count, devStatus);
            }
            catch
            {
                // On failure the caller gets a fresh 48-element array of default entries, a count
                // of zero and a device status of zero, so no partly filled trial array is
                // returned.
                return (new InsoleMemoryTrial[48], 0, 0x00);
            }
        }

        /// <summary>
        /// The method parses the data buffer to get battery level values (updated value and raw value)
        /// </summary>
        /// <param name="batteryLevel">The battery level raw value</param>
        /// <param name="batteryLevOld">The battery last updated value</param>
        /// <returns>The parameter array: batteryLevelUpd and batteryLevelRaw</returns>
        internal static int[] ComputeBatteryLevel(byte batteryLevel, int batteryLevOld)
        {
            // battery level
            int[] batteryLevels = new int[2];

            // The level follows a new reading only when it is lower than the previous one; an
            // equal or higher reading is ignored and the previous value is reported again. If the
            // caller feeds element 1 back as batteryLevOld, the reported level therefore never
            // rises. Seeding batteryLevOld with 0 keeps the result at [0, 0], since no byte is
            // below 0, whereas a seed above every reading, such as 255, lets the first reading
            // through.
            if (batteryLevel < batteryLevOld)
            {
                // Readings map to percentages in narrow bands: 207-209 gives 100, 204-206 gives
                // 90, down to 187-188 for 30, 184-186 for 20 and 182-183 for 5. Any reading of 210
                // or more, or 181 or less, leaves element 0 at 0. Example: old 255 and new 205
                // give [90, 205]; a next call with old 205 and new 208 gives [90, 205] again.
                if (batteryLevel < 210 & batteryLevel > 206) batteryLevels[0] = 100;
                else if (batteryLevel < 207 & batteryLevel > 203) batteryLevels[0] = 90;
                else if (batteryLevel < 204 & batteryLevel > 200) batteryLevels[0] = 80;
                else if (batteryLevel < 201 & batteryLevel > 197) batteryLevels[0] = 70;
                else if (batteryLevel < 198 & batteryLevel > 194) batteryLevels[0] = 60;
                else if (batteryLevel < 195 & batteryLevel > 191) batteryLevels[0] = 50;
                else if (batteryLevel < 192 & batteryLevel > 188) batteryLevels[0] = 40;
                else if (batteryLevel < 189 & batteryLevel > 186) batteryLevels[0] = 30;
                else if (batteryLevel < 187 & batteryLevel > 183) batteryLevels[0] = 20;
                else if (batteryLevel < 184 & batteryLevel > 181) batteryLevels[0] = 5;
                // Element 1 holds the raw reading that the percentage was taken from.
                batteryLevels[1] = (int)batteryLevel;
            }
            else
            {
                // updated value
                if (batteryLevOld < 210 & batteryLevOld > 206) batteryLevels[0] = 100;
                else if (batteryLevOld < 207 & batteryLevOld > 203) batteryLevels[0] = 90;
                else if (batteryLevOld < 204 & batteryLevOld > 200) batteryLevels[0] = 80;
                else if (batteryLevOld < 201 & batteryLevOld > 197) batteryLevels[0] = 70;
                else if (batteryLevOld < 198 & batteryLevOld > 194) batteryLevels[0] = 60;
                else if (batteryLevOld < 195 & batteryLevOld > 191) batteryLevels[0] = 50;
                else if (batteryLevOld < 192 & batteryLevOld > 188) batteryLevels[0] = 40;
                else if (batteryLevOld < 189 & batteryLevOld > 186) batteryLevels[0] = 30;
                else if (batteryLevOld < 187 & batteryLevOld > 183) batteryLevels[0] = 20;
                else if (batteryLevOld < 184 & batteryLevOld > 181) batteryLevels[0] = 5;
                // raw value
                batteryLevels[1] = batteryLevOld;
            }

            return batteryLevels;
        }

        /// <summary>
        /// Reports a trial end when every byte from index 8 onward alternates 0x80, 0x00, starting
        /// with 0x80. Example: a tail of 0x80 0x00 0x80 0x00 passes, while a single 0x81 or a
        /// nonzero odd-position byte fails. All returns true on an empty sequence, so a buffer of
        /// eight bytes or fewer also passes.
        /// </summary>
        private static bool CheckTrialEnd(byte[] dataBuffer)
        {
            bool isTrialEnd = dataBuffer.Skip(8).Where((_, idx) => idx % 2 == 0).All(x => x == 0x80) &&
                              dataBuffer.Skip(8).Where((_, idx) => idx % 2 != 0).All(x => x == 0x00);
            return isTrialEnd;
        }
        /// <summary>
        /// The method converts 24-bit LE uint to int wrapped around 2^24 value
        /// </summary>
        /// <param name="packetByte1">1st section of the packet number</param>
        /// <param name="packetByte2">2nd section of the packet number</param>
        /// <param name="packetByte3">3rd section of the packet number</param>
        /// <returns>The int packet number</returns>
        internal static int ExtractPacketNum(byte packetByte1, byte packetByte2, byte packetByte3)
        {
            // packet number, using 24-bit LE uint and convert it to int wrapped around 2^24 value
            int packetNum = packetByte1 + packetByte2 * 256 + packetByte3 * 65536;
            // The three bytes are little-endian, so the result ranges from 0 to 16,777,215 and is
            // never negative. Example: bytes 0x01, 0x02, 0x03 give 1 + 512 + 196,608 = 197,121.
            return packetNum;
        }
        /// <summary>
        /// The method converts enum into byte to return insole size
        /// </summary>
        /// <param name="sensorInfo">Byte input value to be converted</param>
        /// <returns>The insole size</returns>
        internal static InsoleSize ReadInsoleSize(byte sensorInfo)
        {
            InsoleSize insoleSize;
            // Only bits 0-2 are used, so bits 3-7 never affect the size; codes 5, 6 and 7 fall to
            // Undefined along with 0. Example: 0x1A has low bits 010 and gives Medium.
            switch (sensorInfo & 0x7)
            {
                case 0x0: { insoleSize = InsoleSize.Undefined; break; }
                case 0x1: { insoleSize = InsoleSize.Small; break; }
                case 0x2: { insoleSize = InsoleSize.Medium; break; }
                case 0x3: { insoleSize = InsoleSize.Large; break; }
                case 0x4: { insoleSize = InsoleSize.ExtraLarge; break; }
                default: { insoleSize = InsoleSize.Undefined; break; }
            }

            return insoleSize;
        }
        /// <summary>
        /// The method converts enum into byte to return insole IMU acq type
        /// </summary>
        /// <param name="sensorInfo">Byte input value to be converted</param>
        /// <returns>The insole IMU acq type</returns>
        internal static InsoleBtAcqType ReadInsoleImuAcqType(byte sensorInfo)
        {
            InsoleBtAcqType insoleImuAcqType;
            // With a two-bit mask every value is covered: 3, 2 and 1 select the IMU modes, and 0
            // falls to Insole_100Hz, which has no IMU samples.
            switch (sensorInfo & 0x03)
            {
                case 0x03: { insoleImuAcqType = InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz; break; }
                case 0x02: { insoleImuAcqType = InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz; break; }
                case 0x01: { insoleImuAcqType = InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz; break; }
                default: { insoleImuAcqType = InsoleBtAcqType.Insole_100Hz; break; }
            }

            return insoleImuAcqType;
        }
        /// <summary>
        /// The method converts enum into byte to return insole accelerometer and gyroscope settings
        /// </summary>
        /// <param name="sensorInfo">Byte input value to be converted</param>
        /// <returns>The insole accelerometer and gyroscope settings</returns>
        internal static SensorConfiguration ReadImuSamplingInfo(byte sensorInfo)
        {
            AccelerometerFullScale accelSampleRate;
            // Bits 2-3 pick the accelerometer full scale. The codes do not rise with the range: 0
            // gives g_2, 1 gives g_8, 2 gives g_4 and 3 gives g_16.
            switch ((sensorInfo & 0x0c) >> 2)
            {
                case 0x03: { accelSampleRate = AccelerometerFullScale.g_16; break; }
                case 0x02: { accelSampleRate = AccelerometerFullScale.g_4; break; }
                case 0x01: { accelSampleRate = AccelerometerFullScale.g_8; break; }
                default: { accelSampleRate = AccelerometerFullScale.g_2; break; }
            }

            GyroscopeFullScale gyroSampleRate;
            // Bits 4-5 pick the gyroscope full scale in falling order: 0 gives dps_2000, 1
            // dps_1000, 2 dps_500 and 3 dps_250.
            switch ((sensorInfo & 0x30) >> 4)
            {
                case 0x03: { gyroSampleRate = GyroscopeFullScale.dps_250; break; }
                case 0x02: { gyroSampleRate = GyroscopeFullScale.dps_500; break; }
                case 0x01: { gyroSampleRate = GyroscopeFullScale.dps_1000; break; }
                default: { gyroSampleRate = GyroscopeFullScale.dps_2000; break; }
            }

            // The resulting scales feed the accelerometer and gyroscope conversion factors in both
            // packet decoders.
            return new SensorConfiguration { AccelerometerFullScale = accelSampleRate, GyroscopeFullScale = gyroSampleRate };
        }
        /// <summary>
        /// The method converts available IMU sampling rates to int constant
        /// </summary>
        /// <param name="value">The packet IMU samples number value</param>
        /// <returns>The int constant</returns>
        public static int GetPacketImuSamplesNum(InsoleBtAcqType value)
        {
            // These counts fix both the IMU array widths and how many samples the decoders read
            // from byte 136 onward: raw mode reads 5 samples of 12 bytes, fused 4 of 16 and mixed
            // 2 of 28; Insole_100Hz and any other value give 0.
            return value switch
            {
                InsoleBtAcqType.Insole_100Hz => 0,
                InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz => 5,
                InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz => 4,
                InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz => 2,
                _ => 0,
            };
        }

    }
}
