/*
 * Decodes one sensor's packet from _sensorPacketBuffer into per-insole sample arrays, either as
 * orientation quaternions built from 32-bit fixed-point words or as accelerometer and gyroscope
 * readings from offset 16-bit words. Each decoder writes consecutive sample columns from
 * startImuInsoleSampleNumber: four for quaternions, five for raw readings. The last group in the
 * packet is always decoded from its own words. The earlier groups come from their own words when
 * the packet is valid, and otherwise from the last group or the first group, depending on
 * duplicateLastValue. The quaternion decoder keeps each normalized result in
 * insoleImuSampleChecked, which persists across calls and is reused whenever a decoded quaternion
 * is all zero.
 */
using System;
using SyvaVik.Common;

namespace SyvaVik.Sys.X
{
   internal partial class XDataTransfer: IDisposable
   {
      /// <summary>
      /// Insole Imu Sensor Packet Data Decoder
      /// </summary>
      /// <param name="sensor"></param>
      /// <param name="insole"></param>
      /// <param name="startImuInsoleSampleNumber"></param>
      /// <param name="isValidPacket"></param>
      /// <param name="duplicateLastValue"></param>
      /// <param name="insoleImuSamples"></param>
      private void InsoleImuFusedDataPacketDecoder(int sensor, int insole, int startImuInsoleSampleNumber, bool isValidPacket, bool duplicateLastValue, ref float[,,] insoleImuSamples, ref float[,] insoleImuSampleChecked)
      {
         // Reads four quaternions of four components each, every component taking two buffer
         // words, so each quaternion spans eight words at offsets 0, 8, 16 and 24. The buffer row
         // is chosen by sensor and the output row by insole, so the caller decides which sensor
         // feeds which insole. qValue holds each combined 32-bit word before scaling.
         int qValue;
         // Components stay in buffer order here and are only reordered when written out. With a
         // 30-bit fraction, raw / 2^30 spans about -2 to just under 2, and temp holds the vector
         // length used to divide them.
         float qUnitQuaternion1, qUnitQuaternion2, qUnitQuaternion3, qUnitQuaternion4, temp; // Q = 30 in F20P6.26 TDK,;
         // Offset added to startImuInsoleSampleNumber for the write column. It runs 0, 1, 2, 3
         // across the four quaternions, so one call fills columns start through start+3.
         int qVectorOvershootCounter = 0;  //normalize opr

         // For a valid packet, each of the four slots decodes its own eight words. The first slot
         // uses words 0 to 7.
         if (isValidPacket)
         {
            // The first word of each pair becomes the upper 16 bits of the 32-bit value.
            qValue = _sensorPacketBuffer[sensor, 0];
            // The second word is ORed into the lower 16 bits, so the pair reads high word first.
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 1];
            // Scaling example: words 0x4000 and 0x0000 give 0x40000000 = 2^30, which scales to
            // 1.0, and words 0x2000 and 0x0000 give 0.5. The product is computed in double and
            // then cast to float, which keeps about 24 significant bits, so the lowest bits of the
            // 32-bit value are rounded away.
            qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
            // The second component comes from words 2 and 3, with the same pairing and scale.
            qValue = _sensorPacketBuffer[sensor, 2];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 3];
            qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
            qValue = _sensorPacketBuffer[sensor, 4];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 5];
            qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
            qValue = _sensorPacketBuffer[sensor, 6];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 7];
            qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));
         }
         else
         {
            // Invalid packet with duplication requested: this slot takes words 24 to 31, the
            // packet's last quaternion. Those same words are also written unconditionally to
            // column start+3.
            if (duplicateLastValue)
            {
               // The same Q30 decode as the valid path, only reading from the last quaternion's
               // words.
               qValue = _sensorPacketBuffer[sensor, 24];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 25];
               qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 26];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 27];
               qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 28];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 29];
               qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 30];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 31];
               qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));
            }
            else
            {
               // Invalid packet without duplication: the slot reads words 0 to 7. For this first
               // slot, the result is therefore identical to the valid path.
               qValue = _sensorPacketBuffer[sensor, 0];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 1];
               qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 2];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 3];
               qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 4];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 5];
               qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 6];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 7];
               qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));
            }
         }
         // For safety, we normalize Quaternion 
         // Normalizing a four-dimensional vector (x, y, z, w) involves scaling it to have a magnitude of 1.
         // To normalize a quaternion, you calculate its magnitude`(length) and then divide each component of the quaternion by the magnitude.
         // Which resolve overshoot problem in e.g., 3D rotation in 3D displaying       
         if (!((qUnitQuaternion1 == 0) && (qUnitQuaternion2 == 0) && (qUnitQuaternion3 == 0)) || !(qUnitQuaternion4 == 0))
         {
            // Reached unless all four components are exactly zero. When they are all zero,
            // division by a zero magnitude is avoided and insoleImuSampleChecked keeps its earlier
            // values for this insole, possibly from a previous call. Example: components (1, 1, 0,
            // 0) give temp = sqrt(2) ≈ 1.414.
            temp = (float)Math.Sqrt(qUnitQuaternion1 * qUnitQuaternion1 + qUnitQuaternion2 * qUnitQuaternion2 +
                                 qUnitQuaternion3 * qUnitQuaternion3 + qUnitQuaternion4 * qUnitQuaternion4);
            // Dividing by the length gives unit length: (1, 1, 0, 0) becomes about (0.707, 0.707,
            // 0, 0). The values are stored per insole in buffer order, and they are what later
            // slots, or the next call, fall back to.
            insoleImuSampleChecked[insole, 0] = qUnitQuaternion1 / temp;
            insoleImuSampleChecked[insole, 1] = qUnitQuaternion2 / temp;
            insoleImuSampleChecked[insole, 2] = qUnitQuaternion3 / temp;
            insoleImuSampleChecked[insole, 3] = qUnitQuaternion4 / temp;
         }
         
         // Pack unit-scaled quaternion
         insoleImuSamples[insole, 0, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 0]; // shoe IMU q0
         // The output swaps the second and third stored components and negates the one placed in
         // slot 2, while slots 0 and 3 pass through unchanged. Example: stored (0.707, 0.5, 0.5,
         // 0) is written as (0.707, 0.5, -0.5, 0). A swap with one sign change keeps the vector at
         // unit length.
         insoleImuSamples[insole, 1, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 2]; // shoe IMU q1 in display, different from RT the system, C# Insole 1's q2 output is display at insole 2
         // The negation happens only on the way out. insoleImuSampleChecked keeps the unnegated
         // value, so a fallback reuse is reordered and negated exactly once again, not twice.
         insoleImuSamples[insole, 2, startImuInsoleSampleNumber + qVectorOvershootCounter] = -insoleImuSampleChecked[insole, 1]; // shoe IMU q1 in display, different from RT the system, C# Insole 1's q1 output is display at insole 2
         // The column start + counter must lie within the third dimension of insoleImuSamples.
         // Across the four writes, that dimension needs at least start+4 columns, or an
         // IndexOutOfRangeException is thrown midway, leaving earlier columns already written.
         insoleImuSamples[insole, 3, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 3]; // shoe IMU q0 in display, different from RT the system, same
         //increase unit quaternion array quatertion index
         qVectorOvershootCounter++;


         // Second slot: a valid packet supplies words 8 to 15.
         if (isValidPacket)
         {
            // Words 8 and 9 form the first component, paired and scaled as in the first slot.
            qValue = _sensorPacketBuffer[sensor, 8];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 9];
            qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
            qValue = _sensorPacketBuffer[sensor, 10];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 11];
            qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
            qValue = _sensorPacketBuffer[sensor, 12];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 13];
            qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
            qValue = _sensorPacketBuffer[sensor, 14];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 15];
            qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));
         }
         else
         {
            // Invalid with duplication: the second slot again takes the last quaternion, words 24
            // to 31.
            if (duplicateLastValue)
            {
               // The last quaternion's first component is decoded again here. Its value is the
               // same as at the other slots that copy it.
               qValue = _sensorPacketBuffer[sensor, 24];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 25];
               qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 26];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 27];
               qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 28];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 29];
               qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 30];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 31];
               qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));
            }
            else
            {
               // Invalid without duplication: words 0 to 7 are read instead of 8 to 15. Column
               // start+1 therefore repeats the first quaternion.
               qValue = _sensorPacketBuffer[sensor, 0];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 1];
               qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 2];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 3];
               qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 4];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 5];
               qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 6];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 7];
               qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));
            }
         }
         // For safety, we normalize Quaternion 
         // Normalizing a four-dimensional vector (x, y, z, w) involves scaling it to have a magnitude of 1.
         // To normalize a quaternion, you calculate its magnitude`(length) and then divide each component of the quaternion by the magnitude.
         // Which resolve overshoot problem in e.g., 3D rotation in 3D displaying       
         if (!((qUnitQuaternion1 == 0) && (qUnitQuaternion2 == 0) && (qUnitQuaternion3 == 0)) || !(qUnitQuaternion4 == 0))
         {
            // Same all-zero test as before. If this quaternion is all zero, the first slot's
            // normalized value is still stored and is written again at column start+1.
            temp = (float)Math.Sqrt(qUnitQuaternion1 * qUnitQuaternion1 + qUnitQuaternion2 * qUnitQuaternion2 +
                                 qUnitQuaternion3 * qUnitQuaternion3 + qUnitQuaternion4 * qUnitQuaternion4);
            // This overwrites the first slot's normalized value, which was already copied to its
            // column, so nothing earlier in this call is lost.
            insoleImuSampleChecked[insole, 0] = qUnitQuaternion1 / temp;
            insoleImuSampleChecked[insole, 1] = qUnitQuaternion2 / temp;
            insoleImuSampleChecked[insole, 2] = qUnitQuaternion3 / temp;
            insoleImuSampleChecked[insole, 3] = qUnitQuaternion4 / temp;

         }

         // Pack unit-scaled quaternion
         insoleImuSamples[insole, 0, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 0]; // shoe IMU q0
         // Writes column start+1 with the same component swap and sign change.
         insoleImuSamples[insole, 1, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 2]; // shoe IMU q1 in display, different from RT the system, C# Insole 1's q2 output is display at insole 2
         insoleImuSamples[insole, 2, startImuInsoleSampleNumber + qVectorOvershootCounter] = -insoleImuSampleChecked[insole, 1]; // shoe IMU q1 in display, different from RT the system, C# Insole 1's q1 output is display at insole 2
         insoleImuSamples[insole, 3, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 3]; // shoe IMU q0 in display, different from RT the system, same
         //increase unit quaternion array quatertion index
         qVectorOvershootCounter++;

         // Third slot: a valid packet supplies words 16 to 23.
         if (isValidPacket)
         {
            // Words 16 and 17 form the first component.
            qValue = _sensorPacketBuffer[sensor, 16];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 17];
            qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
            qValue = _sensorPacketBuffer[sensor, 18];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 19];
            qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
            qValue = _sensorPacketBuffer[sensor, 20];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 21];
            qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
            qValue = _sensorPacketBuffer[sensor, 22];
            qValue = qValue << 16 | _sensorPacketBuffer[sensor, 23];
            qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));
         }
         else
         {
            // Invalid with duplication: words 24 to 31 again, so with this branch columns start
            // through start+3 all hold the last quaternion.
            if (duplicateLastValue)
            {
               // Same Q30 decode of the last quaternion's first component.
               qValue = _sensorPacketBuffer[sensor, 24];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 25];
               qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 26];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 27];
               qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 28];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 29];
               qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 30];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 31];
               qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));
            }
            else
            {
               // Invalid without duplication: words 0 to 7 again, so with this branch the first
               // three columns all come from the first quaternion's words.
               qValue = _sensorPacketBuffer[sensor, 0];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 1];
               qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 2];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 3];
               qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 4];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 5];
               qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
               qValue = _sensorPacketBuffer[sensor, 6];
               qValue = qValue << 16 | _sensorPacketBuffer[sensor, 7];
               qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));
            }
         }
         // For safety, we normalize Quaternion 
         // Normalizing a four-dimensional vector (x, y, z, w) involves scaling it to have a magnitude of 1.
         // To normalize a quaternion, you calculate its magnitude`(length) and then divide each component of the quaternion by the magnitude.
         // Which resolve overshoot problem in e.g., 3D rotation in 3D displaying       
         if (!((qUnitQuaternion1 == 0) && (qUnitQuaternion2 == 0) && (qUnitQuaternion3 == 0)) || !(qUnitQuaternion4 == 0))
         {
            // Magnitude for the third quaternion. An all-zero value skips this block and reuses
            // the previous stored result.
            temp = (float)Math.Sqrt(qUnitQuaternion1 * qUnitQuaternion1 + qUnitQuaternion2 * qUnitQuaternion2 +
                                 qUnitQuaternion3 * qUnitQuaternion3 + qUnitQuaternion4 * qUnitQuaternion4);
            // Example: components (0, 0, 2, 0) give temp = 2 and a stored (0, 0, 1, 0). Values up
            // to nearly 2 are brought back to unit length.
            insoleImuSampleChecked[insole, 0] = qUnitQuaternion1 / temp;
            insoleImuSampleChecked[insole, 1] = qUnitQuaternion2 / temp;
            insoleImuSampleChecked[insole, 2] = qUnitQuaternion3 / temp;
            insoleImuSampleChecked[insole, 3] = qUnitQuaternion4 / temp;
         }

         // Pack unit-scaled quaternion
         insoleImuSamples[insole, 0, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 0]; // shoe IMU q0
         // Writes column start+2, again with the second and third components swapped and one
         // negated.
         insoleImuSamples[insole, 1, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 2]; // shoe IMU q1 in display, different from RT the system, C# Insole 1's q2 output is display at insole 2
         insoleImuSamples[insole, 2, startImuInsoleSampleNumber + qVectorOvershootCounter] = -insoleImuSampleChecked[insole, 1]; // shoe IMU q1 in display, different from RT the system, C# Insole 1's q1 output is display at insole 2
         insoleImuSamples[insole, 3, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 3]; // shoe IMU q0 in display, different from RT the system, same
         //increase unit quaternion array quatertion index
         qVectorOvershootCounter++;

         // The fourth quaternion, words 24 to 31, is decoded on every call with no validity or
         // duplication check. It is the source that the duplicating branches copied into the
         // earlier slots.
         qValue = _sensorPacketBuffer[sensor, 24];
         // Words 24 and 25 form the first component, the high word first.
         qValue = qValue << 16 | _sensorPacketBuffer[sensor, 25];
         qUnitQuaternion1 = (float)(qValue * (1.0 / (1 << 30)));
         qValue = _sensorPacketBuffer[sensor, 26];
         qValue = qValue << 16 | _sensorPacketBuffer[sensor, 27];
         qUnitQuaternion2 = (float)(qValue * (1.0 / (1 << 30)));
         qValue = _sensorPacketBuffer[sensor, 28];
         qValue = qValue << 16 | _sensorPacketBuffer[sensor, 29];
         qUnitQuaternion3 = (float)(qValue * (1.0 / (1 << 30)));
         qValue = _sensorPacketBuffer[sensor, 30];
         qValue = qValue << 16 | _sensorPacketBuffer[sensor, 31];
         // Words 30 and 31 form the fourth component. These are the last words this decoder reads.
         qUnitQuaternion4 = (float)(qValue * (1.0 / (1 << 30)));

         // For safety, we normalize Quaternion 
         // Normalizing a four-dimensional vector (x, y, z, w) involves scaling it to have a magnitude of 1.
         // To normalize a quaternion, you calculate its magnitude`(length) and then divide each component of the quaternion by the magnitude.
         // Which resolve overshoot problem in e.g., 3D rotation in 3D displaying       
         if (!((qUnitQuaternion1 == 0) && (qUnitQuaternion2 == 0) && (qUnitQuaternion3 == 0)) || !(qUnitQuaternion4 == 0))
         {
            // Normalizes the last quaternion unless it is all zero. In that case, the third slot's
            // stored value is kept.
            temp = (float)Math.Sqrt(qUnitQuaternion1 * qUnitQuaternion1 + qUnitQuaternion2 * qUnitQuaternion2 +
                                 qUnitQuaternion3 * qUnitQuaternion3 + qUnitQuaternion4 * qUnitQuaternion4);
            // What is stored here stays in insoleImuSampleChecked after the method returns. It is
            // the value reused by the next call if that call's first quaternion is all zero.
            insoleImuSampleChecked[insole, 0] = qUnitQuaternion1 / temp;
            insoleImuSampleChecked[insole, 1] = qUnitQuaternion2 / temp;
            insoleImuSampleChecked[insole, 2] = qUnitQuaternion3 / temp;
            insoleImuSampleChecked[insole, 3] = qUnitQuaternion4 / temp;
         }

         // Pack unit-scaled quaternion
         insoleImuSamples[insole, 0, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 0]; // shoe IMU q0
         // Writes the final column, start+3. After this, the call has filled exactly four columns
         // for this insole.
         insoleImuSamples[insole, 1, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 2]; // shoe IMU q1 in display, different from RT the system, C# Insole 1's q2 output is display at insole 2
         insoleImuSamples[insole, 2, startImuInsoleSampleNumber + qVectorOvershootCounter] = -insoleImuSampleChecked[insole, 1]; // shoe IMU q1 in display, different from RT the system, C# Insole 1's q1 output is display at insole 2
         insoleImuSamples[insole, 3, startImuInsoleSampleNumber + qVectorOvershootCounter] = insoleImuSampleChecked[insole, 3]; // shoe IMU q0 in display, different from RT the system, same

         qVectorOvershootCounter++;
      }

      /// <summary>
      /// Decode packet to fill sample data array
      /// </summary>
      /// <param name="sensor"></param>
      /// <param name="insole"></param>
      /// <param name="startImuInsoleSampleNumber"></param>
      /// <param name="isValidPacket"></param>
      /// <param name="insoleAccelerometerSamples"></param>
      /// <param name="insoleGyroscopeSamples"></param>
      private void InsoleImuRawDataPacketDecoder(int sensor, int insole, int startImuInsoleSampleNumber, bool isValidPacket, bool duplicateLastValue, ref float[,,] insoleAccelerometerSamples, ref float[,,] insoleGyroscopeSamples)
      {
         // Writes five samples per call at columns start through start+4, so both output arrays
         // need at least start+5 columns in their third dimension. Each sample is six words: three
         // accelerometer axes followed by three gyroscope axes. Unlike the quaternion decoder, it
         // keeps no state between calls and applies no zero check.
         int accelerometerAndGyroscopeOvershootCounter = 0;

         // Decode 24 bit of data, 6 sample matrix: acc (3) and gyr (3) 
         if (isValidPacket)
         {
            // Acc
            insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 0] - 32768) * _insoleAccelerometerADCunitToG);
            // Each word is offset binary: 32768 is subtracted before scaling, so 32768 maps to 0,
            // 0 to -32768 and 65535 to 32767. Example: word 36864 gives 4096 ×
            // _insoleAccelerometerADCunitToG. This second axis reads word 1.
            insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 1] - 32768) * _insoleAccelerometerADCunitToG);
            // The third accelerometer axis reads word 2, with the same offset and scale.
            insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 2] - 32768) * _insoleAccelerometerADCunitToG);
            // Gyr
            insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _insoleGyroscopeADCunitToDPS);
            // Gyroscope axes read words 3 to 5 with the same 32768 offset, but they are scaled by
            // _insoleGyroscopeADCunitToDPS instead.
            insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _insoleGyroscopeADCunitToDPS);
            // The third gyroscope axis comes from word 5, the last word of the first six-word
            // sample.
            insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _insoleGyroscopeADCunitToDPS);
         }
         else
         {
            // Words 24 to 29 are the packet's fifth sample. They are also decoded unconditionally
            // into column start+4, so this column ends up equal to that one.
            if (duplicateLastValue) // Duplicate the last value
            {
               // Acc
               insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 24] - 32768) * _insoleAccelerometerADCunitToG);
               // The accelerometer's second axis comes from word 25 in this branch.
               insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 25] - 32768) * _insoleAccelerometerADCunitToG);
               insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _insoleAccelerometerADCunitToG);
               // Gyr
               insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _insoleGyroscopeADCunitToDPS);
               // The gyroscope's second axis comes from word 28 in this branch.
               insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _insoleGyroscopeADCunitToDPS);
               insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _insoleGyroscopeADCunitToDPS);
            }
            else //All 0
            {
               // Acc
               insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 0] - 32768) * _insoleAccelerometerADCunitToG);
               // Neither valid nor duplicating: words 0 to 5 are decoded exactly as in the valid
               // path for the first sample.
               insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 1] - 32768) * _insoleAccelerometerADCunitToG);
               insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 2] - 32768) * _insoleAccelerometerADCunitToG);
               // Gyr
               insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _insoleGyroscopeADCunitToDPS);
               // The gyroscope's second axis reads word 4, as in the valid path.
               insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _insoleGyroscopeADCunitToDPS);
               insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _insoleGyroscopeADCunitToDPS);
            }
         }
         //increase acc/gyr array index
         accelerometerAndGyroscopeOvershootCounter++;

         // Second sample: a valid packet supplies words 6 to 11.
         if (isValidPacket)
         {
            // Acc
            insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 6] - 32768) * _insoleAccelerometerADCunitToG);
            // Words 7 and 8 hold the second and third accelerometer axes of the second sample.
            insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 7] - 32768) * _insoleAccelerometerADCunitToG);
            insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 8] - 32768) * _insoleAccelerometerADCunitToG);
            // Gyr
            insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 9] - 32768) * _insoleGyroscopeADCunitToDPS);
            // Words 9 to 11 hold the second sample's gyroscope axes, scaled by the gyroscope
            // factor.
            insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 10] - 32768) * _insoleGyroscopeADCunitToDPS);
            insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 11] - 32768) * _insoleGyroscopeADCunitToDPS);
         }
         else
         {
            // Invalid with duplication: column start+1 also takes the fifth sample's words, 24 to
            // 29.
            if (duplicateLastValue) // Duplicate the last value
            {
               // Acc
               insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 24] - 32768) * _insoleAccelerometerADCunitToG);
               // The accelerometer's second axis again comes from word 25.
               insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 25] - 32768) * _insoleAccelerometerADCunitToG);
               insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _insoleAccelerometerADCunitToG);
               // Gyr
               insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _insoleGyroscopeADCunitToDPS);
               // The gyroscope's second axis again comes from word 28.
               insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _insoleGyroscopeADCunitToDPS);
               insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _insoleGyroscopeADCunitToDPS);
            }
            else //All 0
            {
               // Acc
               insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 0] - 32768) * _insoleAccelerometerADCunitToG);
               // Invalid without duplication: words 0 to 5 are read instead of 6 to 11, so column
               // start+1 repeats the first sample.
               insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 1] - 32768) * _insoleAccelerometerADCunitToG);
               insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 2] - 32768) * _insoleAccelerometerADCunitToG);
               // Gyr
               insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _insoleGyroscopeADCunitToDPS);
               // The gyroscope's second axis reads word 4 here, not word 10.
               insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _insoleGyroscopeADCunitToDPS);
               insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _insoleGyroscopeADCunitToDPS);
            }
         }
         //increase acc/gyr array index
         accelerometerAndGyroscopeOvershootCounter++;

         // Third sample: a valid packet supplies words 12 to 17.
         if (isValidPacket)
         {
            // Acc
            insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 12] - 32768) * _insoleAccelerometerADCunitToG);
            // Words 13 and 14 hold the remaining accelerometer axes of the third sample.
            insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 13] - 32768) * _insoleAccelerometerADCunitToG);
            insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 14] - 32768) * _insoleAccelerometerADCunitToG);
            // Gyr
            insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 15] - 32768) * _insoleGyroscopeADCunitToDPS);
            // Words 15 to 17 hold its gyroscope axes.
            insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 16] - 32768) * _insoleGyroscopeADCunitToDPS);
            insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 17] - 32768) * _insoleGyroscopeADCunitToDPS);
         }
         else
         {
            // Invalid with duplication: column start+2 takes words 24 to 29 as well.
            if (duplicateLastValue) // Duplicate the last value
            {
               // Acc
               insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 24] - 32768) * _insoleAccelerometerADCunitToG);
               // The accelerometer's second axis comes from word 25.
               insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 25] - 32768) * _insoleAccelerometerADCunitToG);
               insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _insoleAccelerometerADCunitToG);
               // Gyr
               insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _insoleGyroscopeADCunitToDPS);
               // The gyroscope's second axis comes from word 28.
               insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _insoleGyroscopeADCunitToDPS);
               insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _insoleGyroscopeADCunitToDPS);
            }
            else //All 0
            {
               // Acc
               insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 0] - 32768) * _insoleAccelerometerADCunitToG);
               // Invalid without duplication: words 0 to 5 again, so columns start through start+2
               // all hold the first sample's values.
               insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 1] - 32768) * _insoleAccelerometerADCunitToG);
               insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 2] - 32768) * _insoleAccelerometerADCunitToG);
               // Gyr
               insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _insoleGyroscopeADCunitToDPS);
               // The gyroscope's second axis reads word 4 again.
               insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _insoleGyroscopeADCunitToDPS);
               insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _insoleGyroscopeADCunitToDPS);
            }
         }
         //increase acc/gyr array index
         accelerometerAndGyroscopeOvershootCounter++;

         // Fourth sample: a valid packet supplies words 18 to 23.
         if (isValidPacket)
         {
            // Acc
            insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 18] - 32768) * _insoleAccelerometerADCunitToG);
            // Words 19 and 20 hold the remaining accelerometer axes of the fourth sample.
            insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 19] - 32768) * _insoleAccelerometerADCunitToG);
            insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 20] - 32768) * _insoleAccelerometerADCunitToG);
            // Gyr
            insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 21] - 32768) * _insoleGyroscopeADCunitToDPS);
            // Words 21 to 23 hold its gyroscope axes. Word 23 is the last word that depends on
            // packet validity.
            insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 22] - 32768) * _insoleGyroscopeADCunitToDPS);
            insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 23] - 32768) * _insoleGyroscopeADCunitToDPS);
         }
         else
         {
            // Invalid with duplication: column start+3 also takes words 24 to 29. With this
            // branch, all five columns hold the same readings.
            if (duplicateLastValue) // Duplicate the last value
            {
               // Acc
               insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 24] - 32768) * _insoleAccelerometerADCunitToG);
               // The accelerometer's second axis comes from word 25.
               insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 25] - 32768) * _insoleAccelerometerADCunitToG);
               insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _insoleAccelerometerADCunitToG);
               // Gyr
               insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _insoleGyroscopeADCunitToDPS);
               // The gyroscope's second axis comes from word 28.
               insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _insoleGyroscopeADCunitToDPS);
               insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _insoleGyroscopeADCunitToDPS);
            }
            else //All 0
            {
               // Acc
               insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 0] - 32768) * _insoleAccelerometerADCunitToG);
               // Invalid without duplication: words 0 to 5 again, so the first four columns share
               // the first sample's readings and only column start+4 differs.
               insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 1] - 32768) * _insoleAccelerometerADCunitToG);
               insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 2] - 32768) * _insoleAccelerometerADCunitToG);
               // Gyr
               insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * _insoleGyroscopeADCunitToDPS);
               // The gyroscope's second axis reads word 4.
               insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 4] - 32768) * _insoleGyroscopeADCunitToDPS);
               insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 5] - 32768) * _insoleGyroscopeADCunitToDPS);
            }
         }
         //increase acc/gyr array index
         accelerometerAndGyroscopeOvershootCounter++;
         // Duplicate the last value
         insoleAccelerometerSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 24] - 32768) * _insoleAccelerometerADCunitToG);
         // The fifth sample, words 24 to 29, is decoded on every call regardless of isValidPacket
         // or duplicateLastValue, and it is written to column start+4. Words 30 and 31 are not
         // read by this decoder.
         insoleAccelerometerSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 25] - 32768) * _insoleAccelerometerADCunitToG);
         insoleAccelerometerSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 26] - 32768) * _insoleAccelerometerADCunitToG);
         // Gyr
         insoleGyroscopeSamples[insole, 0, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 27] - 32768) * _insoleGyroscopeADCunitToDPS);
         // The fifth sample's gyroscope axes come from words 27 to 29, offset and scaled like
         // every other gyroscope word.
         insoleGyroscopeSamples[insole, 1, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 28] - 32768) * _insoleGyroscopeADCunitToDPS);
         insoleGyroscopeSamples[insole, 2, startImuInsoleSampleNumber + accelerometerAndGyroscopeOvershootCounter] = (float)((_sensorPacketBuffer[sensor, 29] - 32768) * _insoleGyroscopeADCunitToDPS);
         //increase acc/gyr array index
         accelerometerAndGyroscopeOvershootCounter++;

      }
   }
}
