/*
 * Decodes raw sensor notification bytes into SensorDataAvailableEventArgs. ConvertDataBuffer reads
 * the 24-bit packet number from bytes 0–2 through ExtractPacketNum, passes byte 3 with the
 * caller's previous battery reading to ComputeBatteryLevel, and converts every following byte pair
 * into a scaled sample. Feeding the returned BatteryLevelOld into the next call makes the stored
 * reading only fall over a stream.
 */
using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.EventArgs;

namespace WelvoRo.DaqSys.Helpers
{
    internal static class SensorDataHelper
    {
        /// <summary>
        /// A buffer shorter than four bytes throws IndexOutOfRangeException; exactly four bytes
        /// gives zero samples, and an odd trailing byte is ignored.
        /// </summary>
        internal static SensorDataAvailableEventArgs ConvertDataBuffer(byte[] dataBuffer, int batteryLevOld)
        {
            var packetNum = ExtractPacketNum(dataBuffer[0], dataBuffer[1], dataBuffer[2]);
            int[] batteryLevelAndOld = ComputeBatteryLevel(dataBuffer[3], batteryLevOld);

            var totalBytes = dataBuffer.Length - Constants.BLE_DATA_PACKET_OFFSET;
            // Each sample takes two bytes, e.g. a 104-byte packet gives (104 − 4) / 2 = 50
            // samples, the BLE_DATA_PACKET_SIZE length.
            var scanNumber = totalBytes / 2;

            var samples = new float[scanNumber];
            var idxByte = Constants.BLE_DATA_PACKET_OFFSET;
            for (var j = 0; j < samples.Length; j++)
            {
                // Samples are big-endian unsigned 16-bit values: bytes 0x80, 0x01 give 32769,
                // minus 32768 is 1, times the scale factor about 0.1007.
                float channelData = dataBuffer[idxByte];
                channelData = channelData * 256 + dataBuffer[idxByte + 1];
                channelData = channelData - Constants.EMG_CHANNELS_OFFSET;
                channelData = channelData * Constants.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT;

                samples[j] = channelData;
                idxByte += 2;
            }

            return new SensorDataAvailableEventArgs
            {
                PacketNum = packetNum,
                BatteryLevel = batteryLevelAndOld[0],
                BatteryLevelOld = batteryLevelAndOld[1],
                Samples = samples,
                ScanNumber = scanNumber
            };
        }

        /// <summary>
        /// Bands of raw readings map to a percentage: 207–209 is 100, 204–206 is 90, and so on down
        /// to 182–183 as 5; a reading in no band, such as 210 and above or 181 and below, leaves 0.
        /// </summary>
        internal static int[] ComputeBatteryLevel(byte batteryLevel, int batteryLevOld)
        {
            var toReturn = new int[2];

            // A new reading is taken only when it is lower than the previous one; otherwise the
            // previous reading is kept and reported. Example: previous 205, new 203 gives 80 and
            // stores 203; new 206 instead keeps 205 and gives 90.
            if (batteryLevel < batteryLevOld)
            {
                if (batteryLevel < 210 && batteryLevel > 206)
                {
                    toReturn[0] = 100;
                }
                else if (batteryLevel < 207 && batteryLevel > 203)
                {
                    toReturn[0] = 90;
                }
                else if (batteryLevel < 204 && batteryLevel > 200)
                {
                    toReturn[0] = 80;
                }
                else if (batteryLevel < 201 && batteryLevel > 197)
                {
                    toReturn[0] = 70;
                }
                else if (batteryLevel < 198 && batteryLevel > 194)
                {
                    toReturn[0] = 60;
                }
                else if (batteryLevel < 195 && batteryLevel > 191)
                {
                    toReturn[0] = 50;
                }
                else if (batteryLevel < 192 && batteryLevel > 188)
                {
                    toReturn[0] = 40;
                }
                else if (batteryLevel < 189 && batteryLevel > 186)
                {
                    toReturn[0] = 30;
                }
                else if (batteryLevel < 187 && batteryLevel > 183)
                {
                    toReturn[0] = 20;
                }
                else if (batteryLevel < 184 && batteryLevel > 181)
                {
                    toReturn[0] = 5;
                }

                toReturn[1] = batteryLevel;
            }
            else
            {
                if (batteryLevOld < 210 && batteryLevOld > 206)
                {
                    toReturn[0] = 100;
                }
                else if (batteryLevOld < 207 && batteryLevOld > 203)
                {
                    toReturn[0] = 90;
                }
                else if (batteryLevOld < 204 && batteryLevOld > 200)
                {
                    toReturn[0] = 80;
                }
                else if (batteryLevOld < 201 && batteryLevOld > 197)
                {
                    toReturn[0] = 70;
                }
                else if (batteryLevOld < 198 && batteryLevOld > 194)
                {
                    toReturn[0] = 60;
                }
                else if (batteryLevOld < 195 && batteryLevOld > 191)
                {
                    toReturn[0] = 50;
                }
                else if (batteryLevOld < 192 && batteryLevOld > 188)
                {
                    toReturn[0] = 40;
                }
                else if (batteryLevOld < 189 && batteryLevOld > 186)
                {
                    toReturn[0] = 30;
                }
                else if (batteryLevOld < 187 && batteryLevOld > 183)
                {
                    toReturn[0] = 20;
                }
                else if (batteryLevOld < 184 && batteryLevOld > 181)
                {
                    toReturn[0] = 5;
                }

                toReturn[1] = batteryLevOld;
            }

            return toReturn;
        }

        private static int ExtractPacketNum(byte packetByte1, byte packetByte2, byte packetByte3)
        {
            // Little-endian 24-bit value: bytes 0x01, 0x02, 0x00 give 1 + 2 × 256 = 513.
            return packetByte1 + packetByte2 * (1 << 8) + packetByte3 * (1 << 16);
        }
    }
}
