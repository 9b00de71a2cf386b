/*
 * Generates test sensor packets from per-sensor counters kept in static arrays: accelerometer,
 * gyroscope, magnetometer and EMG values are written into one row of a caller-supplied ushort[,]
 * buffer and advanced as they are written, so successive samples and packets form rising ramps
 * that wrap. InitializeDataForTesting sets the starting values. The three Encode methods fill
 * columns 0..34 of row `sensor` according to an acquisition mode, and their default cases write
 * nothing. The Increment helpers step the counters. All encoders share the same per-sensor state,
 * so calls for one sensor continue the same ramps whichever encoder is used, and the sensor index
 * must be 0..17.
 */
using SyvaVik.Common;

namespace SyvaVik.Sys.X
{
	/// <summary>
	/// Shared static state: every array below is indexed by sensor number. Each slot holds the next
	/// value to be emitted for that sensor's channel, and nothing here is per-call or per-instance.
	/// </summary>
	internal static class DataSourceSym
	{
		//Acc X, Y, and Z (18 bit unsigned)
		static int[] _accX;
		static int[] _accY;
		static int[] _accZ;

		//Gyro X, Y, and Z (18 bit unsigned)
		static int[] _gyroX;
		static int[] _gyroY;
		static int[] _gyroZ;
		
		//Mag X, Y, and Z (16 bit unsigned);
		static int[] _magX;
		static int[] _magY;
		static int[] _magZ;

		//EMG (18 bit unsigned)
		static int[] _emg;
		
		/// <summary>
		/// Runs once, before the first member is touched. The runtime zero-fills the new arrays, so
		/// if InitializeDataForTesting is never called every channel starts at 0 and ramps upward
		/// from there. Length 18 fixes the valid sensor range to 0..17; an index outside it throws
		/// IndexOutOfRangeException in any method that reads the counters.
		/// </summary>
		static DataSourceSym()
		{
			//Initialize buffers
			_accX = new int[18];
			_accY = new int[18];	
			_accZ = new int[18];	
			
			_gyroX = new int[18];
			_gyroY = new int[18];	
			_gyroZ = new int[18];	

			_magX = new int[18];
			_magY = new int[18];	
			_magZ = new int[18];
			
			_emg = new int[18];
		}

		/// <summary>
		/// Resets every sensor's counters to their starting points, so calling it again mid-run
		/// restarts all ramps. It sets all 18 slots regardless of which sensors are later encoded.
		/// </summary>
		internal static void InitializeDataForTesting()
		{							
			// Each pass sets one sensor. Motion channels go to the 16-bit midpoint 32768, and EMG
			// goes to 32768 + i*1000: sensor 0 starts at 32768, sensor 2 at 34768 and sensor 17 at
			// 49768. This puts sensors on different points of the EMG ramp.
			for (int i=0; i<18; i++)
			{
				_accX[i] = 32768;	
				_accY[i] = 32768;	
				_accZ[i] = 32768;

				_gyroX[i] = 32768;	
				_gyroY[i] = 32768;	
				_gyroZ[i] = 32768;

				_magX[i] = 32768;	
				_magY[i] = 32768;	
				_magZ[i] = 32768;
				
				
				//Start evenly distributed EMGs so not saturated to begin with. Later incremented to 
				//	further increase spread
				_emg[i] = 32768+i*1000;	
			
			}
			
		}
		
		/// <summary>
		/// Advances one sensor's accelerometer and gyroscope by one step each. The encoders call
		/// this after each acc/gyro frame they write, so consecutive frames differ. The
		/// accelerometer steps by 100 and falls back to 20000 once it has reached 39900. The
		/// gyroscope steps by 50 and falls back to 25000 once it has reached 39950.
		/// </summary>
		internal static void IncrementAccGyroDataForTesting(int sensor)
		{
			// From 32768 the accelerometer climbs to 39868. One more step gives 39968, because
			// 39868 < 39900, and the next call resets it to 20000. After that it cycles 20000,
			// 20100, ..., 39900, 20000, a period of 200 calls.
			if (_accX[sensor] < 39900) _accX[sensor] = _accX[sensor] + 100; else _accX[sensor] = 20000;
			if (_accY[sensor] < 39900) _accY[sensor] = _accY[sensor] + 100; else _accY[sensor] = 20000;
			if (_accZ[sensor] < 39900) _accZ[sensor] = _accZ[sensor] + 100; else _accZ[sensor] = 20000;

			// From 32768 the gyroscope climbs to 39918, steps once more to 39968, then resets to
			// 25000. Thereafter it cycles from 25000 to 39950 in steps of 50, a period of 300
			// calls.
			if (_gyroX[sensor] < 39950) _gyroX[sensor] = _gyroX[sensor] + 50; else _gyroX[sensor] = 25000;
			if (_gyroY[sensor] < 39950) _gyroY[sensor] = _gyroY[sensor] + 50; else _gyroY[sensor] = 25000;
			if (_gyroZ[sensor] < 39950) _gyroZ[sensor] = _gyroZ[sensor] + 50; else _gyroZ[sensor] = 25000;
		}

		/// <summary>
		/// Advances one sensor's magnetometer channels by 20 each, falling back to 32000 once a
		/// value reaches 33980. Encoders call it after each magnetometer triple they emit, and the
		/// 500 Hz raw acc/gyro cases also call it once per packet.
		/// </summary>
		internal static void IncrementMagDataForTesting(int sensor)
		{
			// From 32768: 32768 + 60*20 = 33968 is still below 33980, so the next value is 33988,
			// then 32000. The steady cycle is 32000 to 33980 in steps of 20, 100 calls per period.
			if (_magX[sensor] < 33980) _magX[sensor] = _magX[sensor] + 20; else _magX[sensor] = 32000;
			if (_magY[sensor] < 33980) _magY[sensor] = _magY[sensor] + 20; else _magY[sensor] = 32000;
			if (_magZ[sensor] < 33980) _magZ[sensor] = _magZ[sensor] + 20; else _magZ[sensor] = 32000;
		}
		
		/// <summary>
		/// Advances one sensor's EMG value by 10, wrapping to 0 once it reaches 59990. The packet
		/// encoders call it after every EMG sample, so a packet of 20 samples moves the value by
		/// 200 unless a wrap falls inside it.
		/// </summary>
		internal static void IncrementEmgDataForTesting(int sensor)
		{
			// Sensor 0 starting at 32768 reaches 59988 after 2722 steps, then 59998, then 0. From
			// 0 the cycle is 0, 10, ..., 59990, 0, which is 6000 calls per period. The largest
			// value, 59998, still fits a ushort.
			if (_emg[sensor] < 59990) _emg[sensor] = _emg[sensor] + 10; else _emg[sensor] = 0;
		}

		
		/// <summary>
		/// Fills row `sensor` of the packet buffer with an EMG-only test packet, writing elements
		/// in place through the array reference. Only sensor 2 gets data; any other sensor has
		/// columns 0..34 zeroed. Layout for sensor 2: columns 0..2 are zero, 3..22 hold twenty
		/// consecutive EMG samples, and 23..31 are zero. Column 32 holds the status value 10, and
		/// 33..34 are two zero 16-bit cells covering the four timestamp bytes.
		/// </summary>
		internal static void EncodeEmgDataPacketForTesting(int sensor, ref ushort[,] sensorPacketBuffer)
		{
			#region FOR TESTING - EMG ACQ EMG ONLY

			// Encode data along predetermined test waveforms

			if (sensor == 2)
			{
				// Header - 0x38 0x35 0x31
				sensorPacketBuffer[sensor, 0] = 0;
				sensorPacketBuffer[sensor, 1] = 0;
				sensorPacketBuffer[sensor, 2] = 0;

				// EMG - AI0-19
				sensorPacketBuffer[sensor, 3] = (ushort)_emg[sensor];
				// Each column is read first, then the counter advances, so a packet's first sample
				// equals the value left by the previous packet. Example after
				// InitializeDataForTesting: sensor 2 writes 34768, 34778, ..., 34958 into columns
				// 3..22 and leaves _emg[2] at 34968 for the next packet.
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 4] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 5] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 6] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 7] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 8] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 9] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 10] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 11] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 12] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 13] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 14] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 15] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 16] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 17] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 18] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 19] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 20] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 21] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);
				sensorPacketBuffer[sensor, 22] = (ushort)_emg[sensor]; ;
				IncrementEmgDataForTesting(sensor);

				// ACC-GYRO - AI20-25 - IMU not enabled so stuff with padding
				sensorPacketBuffer[sensor, 23] = 0;
				sensorPacketBuffer[sensor, 24] = 0;
				sensorPacketBuffer[sensor, 25] = 0;
				sensorPacketBuffer[sensor, 26] = 0;
				sensorPacketBuffer[sensor, 27] = 0;
				sensorPacketBuffer[sensor, 28] = 0;
				sensorPacketBuffer[sensor, 29] = 0;
				sensorPacketBuffer[sensor, 30] = 0;
				sensorPacketBuffer[sensor, 31] = 0;

				// Status - DI0-7
				sensorPacketBuffer[sensor, 32] = 10;

				// Timestamp - 4 bytes
				sensorPacketBuffer[sensor, 33] = 0;
				sensorPacketBuffer[sensor, 34] = 0;

			}
			else
			{
				// This branch reads none of the counter arrays, so it needs only row `sensor` to
				// exist in the buffer. The counters for that sensor are left unchanged.
				for (int i = 0; i < 35; i++) sensorPacketBuffer[sensor, i] = 0;
			}

			#endregion

		}

		/// <summary>
		/// Fills row `sensor` with a test packet shaped for the given combined EMG/IMU acquisition
		/// mode. Each case writes that mode's channels from the shared counters, advancing them as
		/// it goes, and pads the other columns with 0 or the marker value 1. Every handled case
		/// ends with status 10 in column 32 and zeros in 33..34. Unlike
		/// EncodeEmgDataPacketForTesting, any sensor index receives data here.
		/// </summary>
		internal static void EncodeEmgImuDataPacketForTesting(int sensor, ref ushort[,] sensorPacketBuffer, Common.Definitions.EmgImuAcqXType emgImuAcqType)
		{
			#region FOR TESTING - ALL CONFIGS SUPPORTED - Increment values to get unique sample depending on test enhancement / mode

			// Counter movement per packet, by case. The EMG-only modes and the fused 100 Hz mode
			// advance EMG 20 steps. The raw 100 Hz case advances EMG 20 and acc/gyro 2. The raw
			// 200 Hz case advances EMG 20, acc/gyro 1 and mag 1. Raw 400 Hz advances acc/gyro 4
			// and mag 2, and raw 500 Hz acc/gyro 4 and mag 1. Mixed modes advance acc/gyro 2 and
			// mag 1, and the fused 400 Hz modes advance nothing.
			switch (emgImuAcqType)
			{
				// Both EMG-only rates produce the same layout as the sensor-2 packet of
				// EncodeEmgDataPacketForTesting: header columns zero, twenty EMG samples in 3..22,
				// and zeros in 23..31.
				case Common.Definitions.EmgImuAcqXType.Emg_2kHz:
				case Common.Definitions.EmgImuAcqXType.Emg_4kHz:
					// Header - 0x38 0x35 0x31
					sensorPacketBuffer[sensor, 0] = 0;
					sensorPacketBuffer[sensor, 1] = 0;
					sensorPacketBuffer[sensor, 2] = 0;

					// EMG - AI0-19
					sensorPacketBuffer[sensor, 3] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 4] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 5] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 6] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 7] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 8] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 9] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 10] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 11] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 12] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 13] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 14] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 15] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 16] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 17] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 18] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 19] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 20] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 21] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 22] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);

                    // ACC-GYRO - AI20-25 - IMU not enabled so stuff with padding
                    sensorPacketBuffer[sensor, 23] = 0;
                    sensorPacketBuffer[sensor, 24] = 0;
                    sensorPacketBuffer[sensor, 25] = 0;
                    sensorPacketBuffer[sensor, 26] = 0;
                    sensorPacketBuffer[sensor, 27] = 0;
                    sensorPacketBuffer[sensor, 28] = 0;
                    sensorPacketBuffer[sensor, 29] = 0;
                    sensorPacketBuffer[sensor, 30] = 0;
                    sensorPacketBuffer[sensor, 31] = 0; 

                    // Status - DI0-7
                    sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;
					break;

				// EMG plus acc/gyro at 100 Hz. Columns 3..22 take EMG and 23..28 one acc/gyro
				// frame. After one advance, 29..31 take the accelerometer triple and 0..2 the
				// gyroscope triple, so the second set of acc and gyro values lands in 29..31 and
				// 0..2. Columns 0..2 therefore get no zero header in this case. Magnetometer
				// counters are neither read nor advanced here.
				case Common.Definitions.EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz:

					// EMG - AI0-19
					sensorPacketBuffer[sensor, 3] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 4] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 5] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 6] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 7] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 8] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 9] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 10] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 11] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 12] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 13] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 14] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 15] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 16] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 17] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 18] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 19] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 20] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 21] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 22] = (ushort)_emg[sensor]; ;
					IncrementEmgDataForTesting(sensor);

					// ACC-GYRO  - AI20-25 
					sensorPacketBuffer[sensor, 23] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 24] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 25] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 26] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 27] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 28] = (ushort)_gyroZ[sensor];
					// Advancing here puts columns 29..31 and 0..2 one step past 23..28. Right
					// after initialization, accelerometer X is 32768 in column 23 and 32868 in
					// column 29, and gyroscope X is 32768 in column 26 and 32818 in column 0.
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 29] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 30] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 31] = (ushort)_accZ[sensor]; 
					
					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;

					// These are written after the status and timestamp columns. They must follow
					// the advance above to match the accelerometer values in 29..31.
					sensorPacketBuffer[sensor, 0] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 1] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 2] = (ushort)_gyroZ[sensor];
					// This second advance makes the next packet's values in 23..28 start one step
					// further on.
					IncrementAccGyroDataForTesting(sensor);
					
					break;
				
				// EMG with acc/gyro and magnetometer. There is a zero header, EMG in 3..22, one
				// acc/gyro frame in 23..28 and one magnetometer triple in 29..31. Each counter
				// group advances once per packet.
				case Common.Definitions.EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz:
				
					// Header - 0x38 0x35 0x31
					sensorPacketBuffer[sensor, 0] = 0;
					sensorPacketBuffer[sensor, 1] = 0;
					sensorPacketBuffer[sensor, 2] = 0;

					// EMG - AI0-19
					sensorPacketBuffer[sensor, 3] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 4] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 5] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 6] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 7] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 8] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 9] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 10] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 11] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 12] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 13] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 14] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 15] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 16] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 17] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 18] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 19] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 20] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 21] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 22] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);

					// ACC-GYRO  AI20-25 - 
					sensorPacketBuffer[sensor, 23] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 24] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 25] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 26] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 27] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 28] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					// MAG X, Y, Z AI26-28
					sensorPacketBuffer[sensor, 29] = (ushort)_magX[sensor];
					sensorPacketBuffer[sensor, 30] = (ushort)_magY[sensor];
					sensorPacketBuffer[sensor, 31] = (ushort)_magZ[sensor];					
					IncrementMagDataForTesting(sensor);
					

					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;
					break;

				
				// Fused 6-axis at 100 Hz with EMG. The EMG columns carry live ramps, while the IMU
				// area holds only the marker 1 in column 23 and zeros in 24..31. No motion
				// counters are read or advanced.
				case Common.Definitions.EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz:

					// Header - 0x38 0x35 0x31
					sensorPacketBuffer[sensor, 0] = 0;
					sensorPacketBuffer[sensor, 1] = 0;
					sensorPacketBuffer[sensor, 2] = 0;

					// EMG - AI0-19
					sensorPacketBuffer[sensor, 3] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 4] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 5] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 6] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 7] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 8] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 9] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 10] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 11] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 12] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 13] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 14] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 15] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 16] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 17] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 18] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 19] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 20] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 21] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);
					sensorPacketBuffer[sensor, 22] = (ushort)_emg[sensor];
					IncrementEmgDataForTesting(sensor);

					// ACC-GYRO  AI20-25 - small numbers to distinguish from NONE_EMG_USB_LONG, etc.
					sensorPacketBuffer[sensor, 23] = (ushort)1;
					sensorPacketBuffer[sensor, 24] = 0;
					sensorPacketBuffer[sensor, 25] = 0;
					sensorPacketBuffer[sensor, 26] = 0;
					sensorPacketBuffer[sensor, 27] = 0;
					sensorPacketBuffer[sensor, 28] = 0;

					sensorPacketBuffer[sensor, 29] = 0;
					sensorPacketBuffer[sensor, 30] = 0;
					sensorPacketBuffer[sensor, 31] = 0;

					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;
					break;

				// IMU only, raw acc/gyro/mag at 400 Hz. Four acc/gyro frames sit in 0..5, 9..14,
				// 15..20 and 23..28, with magnetometer triples in 6..8 and 29..31 and zeros in
				// 21..22. Each frame is read before the following advance, so the four frames
				// carry four successive ramp values.
				case Common.Definitions.EmgImuAcqXType.RawAccGyroMagData_400Hz:				
					
					// ACC-GYRO, MAG - AI0-8
					sensorPacketBuffer[sensor, 0] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 1] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 2] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 3] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 4] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 5] = (ushort)_gyroZ[sensor];
					sensorPacketBuffer[sensor, 6] = (ushort)_magX[sensor];
					sensorPacketBuffer[sensor, 7] = (ushort)_magY[sensor];
					sensorPacketBuffer[sensor, 8] = (ushort)_magZ[sensor];
					// Advancing the magnetometer here makes the triple in 29..31 one step past the
					// one in 6..8. After initialization, magnetometer X is 32768 and then 32788.
					IncrementAccGyroDataForTesting(sensor);
					IncrementMagDataForTesting(sensor);

					sensorPacketBuffer[sensor, 9] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 10] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 11] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 12] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 13] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 14] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 15] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 16] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 17] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 18] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 19] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 20] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					// Columns 21..22 sit between the third and fourth acc/gyro frames and are zero
					// in this mode.
					sensorPacketBuffer[sensor, 21] = 0; // EX_AI
					sensorPacketBuffer[sensor, 22] = 0; // EX_AI

					sensorPacketBuffer[sensor, 23] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 24] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 25] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 26] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 27] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 28] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					// MAG AI26-28
					sensorPacketBuffer[sensor, 29] = (ushort)_magX[sensor];
					sensorPacketBuffer[sensor, 30] = (ushort)_magY[sensor];
					sensorPacketBuffer[sensor, 31] = (ushort)_magZ[sensor]; 
					// This is the second magnetometer advance of the packet, so the next packet's
					// triple in 6..8 continues the ramp.
					IncrementMagDataForTesting(sensor);

					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;
					break;

				// IMU only, raw acc/gyro at 500 Hz. Five acc/gyro frames fill 0..29 with no
				// magnetometer columns, and 30..31 are zero. The counters advance after each of
				// the first four frames only, so acc/gyro moves four steps per packet.
				case Common.Definitions.EmgImuAcqXType.RawAccGyroData_500Hz:

					// ACC-GYRO - five frames
					sensorPacketBuffer[sensor, 0] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 1] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 2] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 3] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 4] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 5] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 6] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 7] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 8] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 9] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 10] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 11] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 12] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 13] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 14] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 15] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 16] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 17] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 18] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 19] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 20] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 21] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 22] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 23] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 24] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 25] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 26] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 27] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 28] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 29] = (ushort)_gyroZ[sensor];

					sensorPacketBuffer[sensor, 30] = 0; // EX_AI
					sensorPacketBuffer[sensor, 31] = 0; // EX_AI
					// The magnetometer counters advance once per packet even though this mode
					// writes none of them. This shifts the values that a later
					// magnetometer-carrying packet for this sensor will emit.
					IncrementMagDataForTesting(sensor);

					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;
					break;

				// The fused modes carry no counter data. The marker 1 is placed every eight
				// columns (0, 8, 16, 24), every other column up to 31 is zero, and no counters are
				// read or advanced, so these packets are identical on every call.
				case Common.Definitions.EmgImuAcqXType.Fused6xData_400Hz: 
				case Common.Definitions.EmgImuAcqXType.Fused9xData_400Hz:

					// Small markers at the start of each frame, rest zeroed
					sensorPacketBuffer[sensor, 0] = (ushort)1;
					sensorPacketBuffer[sensor, 1] = 0;
					sensorPacketBuffer[sensor, 2] = 0;
					sensorPacketBuffer[sensor, 3] = 0;
					sensorPacketBuffer[sensor, 4] = 0;
					sensorPacketBuffer[sensor, 5] = 0;
					sensorPacketBuffer[sensor, 6] = 0;
					sensorPacketBuffer[sensor, 7] = 0;
					sensorPacketBuffer[sensor, 8] = (ushort)1;
					sensorPacketBuffer[sensor, 9] = 0;
					sensorPacketBuffer[sensor, 10] = 0;
					sensorPacketBuffer[sensor, 11] = 0;
					sensorPacketBuffer[sensor, 12] = 0;
					sensorPacketBuffer[sensor, 13] = 0;
					sensorPacketBuffer[sensor, 14] = 0;
					sensorPacketBuffer[sensor, 15] = 0;
					sensorPacketBuffer[sensor, 16] = (ushort)1;
					sensorPacketBuffer[sensor, 17] = 0;
					sensorPacketBuffer[sensor, 18] = 0;
					sensorPacketBuffer[sensor, 19] = 0;
					sensorPacketBuffer[sensor, 20] = 0;
					sensorPacketBuffer[sensor, 21] = 0;
					sensorPacketBuffer[sensor, 22] = 0;
					sensorPacketBuffer[sensor, 23] = 0;
					sensorPacketBuffer[sensor, 24] = (ushort)1;
					sensorPacketBuffer[sensor, 25] = 0;
					sensorPacketBuffer[sensor, 26] = 0;
					sensorPacketBuffer[sensor, 27] = 0;
					sensorPacketBuffer[sensor, 28] = 0;
					sensorPacketBuffer[sensor, 29] = 0;
					sensorPacketBuffer[sensor, 30] = 0;
					sensorPacketBuffer[sensor, 31] = 0;

					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;
					break;

				// Mixed modes: a raw acc/gyro frame at 0..5, a marked block with 1 at columns 6
				// and 14 and zeros through 22, then a second raw acc/gyro frame at 23..28 and a
				// magnetometer triple at 29..31. The 6x and 9x variants produce the same packet,
				// magnetometer included.
				case Common.Definitions.EmgImuAcqXType.Mixed6xData_200Hz:
				case Common.Definitions.EmgImuAcqXType.Mixed9xData_200Hz:

					// ACC-GYRO - first frame
					sensorPacketBuffer[sensor, 0] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 1] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 2] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 3] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 4] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 5] = (ushort)_gyroZ[sensor];
					// Advancing between the two raw frames makes column 23 one step past column 0.
					// After initialization, accelerometer X is 32768 and then 32868.
					IncrementAccGyroDataForTesting(sensor);

					// Small markers in between
					sensorPacketBuffer[sensor, 6] = (ushort)1;
					sensorPacketBuffer[sensor, 7] = 0;
					sensorPacketBuffer[sensor, 8] = 0;
					sensorPacketBuffer[sensor, 9] = 0;
					sensorPacketBuffer[sensor, 10] = 0;
					sensorPacketBuffer[sensor, 11] = 0;
					sensorPacketBuffer[sensor, 12] = 0;
					sensorPacketBuffer[sensor, 13] = 0;
					sensorPacketBuffer[sensor, 14] = (ushort)1;
					sensorPacketBuffer[sensor, 15] = 0;
					sensorPacketBuffer[sensor, 16] = 0;
					sensorPacketBuffer[sensor, 17] = 0;
					sensorPacketBuffer[sensor, 18] = 0;
					sensorPacketBuffer[sensor, 19] = 0;
					sensorPacketBuffer[sensor, 20] = 0;
					sensorPacketBuffer[sensor, 21] = 0;
					sensorPacketBuffer[sensor, 22] = 0;

					// ACC-GYRO  AI20-25
					sensorPacketBuffer[sensor, 23] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 24] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 25] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 26] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 27] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 28] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					// MAG AI26-28
					sensorPacketBuffer[sensor, 29] = (ushort)_magX[sensor];
					sensorPacketBuffer[sensor, 30] = (ushort)_magY[sensor];
					sensorPacketBuffer[sensor, 31] = (ushort)_magZ[sensor];
					// The magnetometer advances once per mixed packet.
					IncrementMagDataForTesting(sensor);

					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;
					break;

				// Unhandled modes write nothing. The row keeps whatever the previous call put
				// there, and every counter stays unchanged.
				default:
					break;
			}
			#endregion

		}

		/// <summary>
		/// IMU-only counterpart keyed by ImuAcqXType. Each case writes the same columns in the same
		/// order as the like-named case of EncodeEmgImuDataPacketForTesting, drawing on and
		/// advancing the same per-sensor counters. Mixing calls to both methods for one sensor
		/// therefore continues one set of ramps.
		/// </summary>
		internal static void EncodeImuDataPacketForTesting(int sensor, ref ushort[,] sensorPacketBuffer, Common.Definitions.ImuAcqXType imuAcqType)
		{
			switch (imuAcqType)
			{
				// Four acc/gyro frames and two magnetometer triples, with zeros in columns 21..22.
				// Per packet, acc/gyro advances four steps and the magnetometer two.
				case Common.Definitions.ImuAcqXType.RawAccGyroMagData_400Hz:
					// Encode data along predetermined test waveforms

					// ACC-GYRO, MAG - AI0-8

					sensorPacketBuffer[sensor, 0] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 1] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 2] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 3] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 4] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 5] = (ushort)_gyroZ[sensor];
					sensorPacketBuffer[sensor, 6] = (ushort)_magX[sensor];
					sensorPacketBuffer[sensor, 7] = (ushort)_magY[sensor];
					sensorPacketBuffer[sensor, 8] = (ushort)_magZ[sensor];
					// For sensor 0 after initialization, accelerometer X lands as 32768, 32868,
					// 32968 and 33068 in columns 0, 9, 15 and 23. It is left at 33168 for the next
					// packet.
					IncrementAccGyroDataForTesting(sensor);
					IncrementMagDataForTesting(sensor);

					sensorPacketBuffer[sensor, 9] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 10] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 11] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 12] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 13] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 14] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 15] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 16] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 17] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 18] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 19] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 20] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 21] = 0; // EX_AI
					sensorPacketBuffer[sensor, 22] = 0; // EX_AI

					sensorPacketBuffer[sensor, 23] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 24] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 25] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 26] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 27] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 28] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					// This magnetometer triple is read after the single advance at the top of the
					// case, so it sits one step (20) past columns 6..8.
					sensorPacketBuffer[sensor, 29] = (ushort)_magX[sensor]; // EX_AI
					sensorPacketBuffer[sensor, 30] = (ushort)_magY[sensor]; // EX_AI
					sensorPacketBuffer[sensor, 31] = (ushort)_magZ[sensor]; // EX_AI

					IncrementMagDataForTesting(sensor);
					
					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;

					break;

				// Five six-column acc/gyro frames cover 0..29, columns 30..31 are zero, and no
				// magnetometer values are written. After initialization, accelerometer X runs
				// 32768, 32868, 32968, 33068, 33168 across the five frames.
				case Common.Definitions.ImuAcqXType.RawAccGyroData_500Hz:

					// Encode data along predetermined test waveforms

					// ACC-GYRO, MAG - AI0-8

					sensorPacketBuffer[sensor, 0] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 1] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 2] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 3] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 4] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 5] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 6] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 7] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 8] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 9] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 10] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 11] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 12] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 13] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 14] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 15] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 16] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 17] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 18] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 19] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 20] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 21] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 22] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 23] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					sensorPacketBuffer[sensor, 24] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 25] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 26] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 27] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 28] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 29] = (ushort)_gyroZ[sensor];

					sensorPacketBuffer[sensor, 30] = 0; // EX_AI
					sensorPacketBuffer[sensor, 31] = 0; // EX_AI
					// As in the 500 Hz case of the combined method, the magnetometer advances once
					// per packet without being written.
					IncrementMagDataForTesting(sensor);
					
					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;

					break;

				// A marker-only packet: 1 at columns 0, 8, 16 and 24, zeros elsewhere in 0..31,
				// and status 10. No counters change.
				case Common.Definitions.ImuAcqXType.Fused6xData_400Hz:
				case Common.Definitions.ImuAcqXType.Fused9xData_400Hz:
					// Small markers at the start of each frame, rest zeroed

					sensorPacketBuffer[sensor, 0] = (ushort)1;
					sensorPacketBuffer[sensor, 1] = (ushort)0;
					sensorPacketBuffer[sensor, 2] = (ushort)0;
					sensorPacketBuffer[sensor, 3] = (ushort)0;
					sensorPacketBuffer[sensor, 4] = (ushort)0;
					sensorPacketBuffer[sensor, 5] = (ushort)0;
					sensorPacketBuffer[sensor, 6] = (ushort)0;
					sensorPacketBuffer[sensor, 7] = (ushort)0;
					sensorPacketBuffer[sensor, 8] = (ushort)1;

					sensorPacketBuffer[sensor, 9] = (ushort)0;
					sensorPacketBuffer[sensor, 10] = (ushort)0;
					sensorPacketBuffer[sensor, 11] = (ushort)0;
					sensorPacketBuffer[sensor, 12] = (ushort)0;
					sensorPacketBuffer[sensor, 13] = (ushort)0;
					sensorPacketBuffer[sensor, 14] = (ushort)0;

					sensorPacketBuffer[sensor, 15] = (ushort)0;
					sensorPacketBuffer[sensor, 16] = (ushort)1;
					sensorPacketBuffer[sensor, 17] = (ushort)0;
					sensorPacketBuffer[sensor, 18] = (ushort)0;
					sensorPacketBuffer[sensor, 19] = (ushort)0;
					sensorPacketBuffer[sensor, 20] = (ushort)0;

					sensorPacketBuffer[sensor, 21] = (ushort)0; // EX_AI
					sensorPacketBuffer[sensor, 22] = (ushort)0; // EX_AI

					sensorPacketBuffer[sensor, 23] = (ushort)0;
					sensorPacketBuffer[sensor, 24] = (ushort)1;
					sensorPacketBuffer[sensor, 25] = (ushort)0;
					sensorPacketBuffer[sensor, 26] = (ushort)0;
					sensorPacketBuffer[sensor, 27] = (ushort)0;
					sensorPacketBuffer[sensor, 28] = (ushort)0;

					sensorPacketBuffer[sensor, 29] = (ushort)0; // EX_AI
					sensorPacketBuffer[sensor, 30] = (ushort)0; // EX_AI
					sensorPacketBuffer[sensor, 31] = (ushort)0; // EX_AI
					
					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;

					break;

				// Same layout as the mixed cases of the combined method: a raw frame at 0..5,
				// markers at 6 and 14, a raw frame at 23..28 and the magnetometer at 29..31. Per
				// packet, acc/gyro advances twice and the magnetometer once.
				case Common.Definitions.ImuAcqXType.Mixed6xData_200Hz:
				case Common.Definitions.ImuAcqXType.Mixed9xData_200Hz:

					// ACC-GYRO - first frame
					sensorPacketBuffer[sensor, 0] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 1] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 2] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 3] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 4] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 5] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					// Small markers in between
					sensorPacketBuffer[sensor, 6] = (ushort)1;
					sensorPacketBuffer[sensor, 7] = (ushort)0;
					sensorPacketBuffer[sensor, 8] = (ushort)0;
					sensorPacketBuffer[sensor, 9] = (ushort)0;
					sensorPacketBuffer[sensor, 10] = (ushort)0;
					sensorPacketBuffer[sensor, 11] = (ushort)0;
					sensorPacketBuffer[sensor, 12] = (ushort)0;
					sensorPacketBuffer[sensor, 13] = (ushort)0;
					sensorPacketBuffer[sensor, 14] = (ushort)1;
					sensorPacketBuffer[sensor, 15] = (ushort)0;
					sensorPacketBuffer[sensor, 16] = (ushort)0;
					sensorPacketBuffer[sensor, 17] = (ushort)0;
					sensorPacketBuffer[sensor, 18] = (ushort)0;
					sensorPacketBuffer[sensor, 19] = (ushort)0;
					sensorPacketBuffer[sensor, 20] = (ushort)0;
					sensorPacketBuffer[sensor, 21] = (ushort)0;
					sensorPacketBuffer[sensor, 22] = (ushort)0;

					// ACC-GYRO - last frame
					sensorPacketBuffer[sensor, 23] = (ushort)_accX[sensor];
					sensorPacketBuffer[sensor, 24] = (ushort)_accY[sensor];
					sensorPacketBuffer[sensor, 25] = (ushort)_accZ[sensor];
					sensorPacketBuffer[sensor, 26] = (ushort)_gyroX[sensor];
					sensorPacketBuffer[sensor, 27] = (ushort)_gyroY[sensor];
					sensorPacketBuffer[sensor, 28] = (ushort)_gyroZ[sensor];
					IncrementAccGyroDataForTesting(sensor);

					// MAG
					sensorPacketBuffer[sensor, 29] = (ushort)_magX[sensor];
					sensorPacketBuffer[sensor, 30] = (ushort)_magY[sensor];
					sensorPacketBuffer[sensor, 31] = (ushort)_magZ[sensor];
					IncrementMagDataForTesting(sensor);

					// Status - DI0-7
					sensorPacketBuffer[sensor, 32] = 10;

					// Timestamp - 4 bytes
					sensorPacketBuffer[sensor, 33] = 0;
					sensorPacketBuffer[sensor, 34] = 0;

					break;
					
				// Other modes leave the row and all counters untouched.
				default:
					break;
			}
		}
	}
}
