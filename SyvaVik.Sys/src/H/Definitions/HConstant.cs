/*
 * Holds the fixed values the H device code shares: USB identity and endpoint timing, buffer and
 * packet sizes, command codes and bit masks, the sensor memory layout, and protocol and full-scale
 * codes. Every member is a compile-time constant except EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT and
 * Initialize. Derived constants, such as DEVICE_PACKET_SIZE_BYTE or SENSOR_MEMORY_MAX_PAGES_NUM,
 * are computed from others here, so changing a base value moves them too. The only state is that
 * static field, which Initialize rewrites together with
 * SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT from the hardware gain.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.H.Definitions
{
	public static class HConstant
	{
		internal const int ENDPOINT_TIMEOUT = 2000;

		/// <summary>
		/// Enabling the device Wi-Fi gets a longer endpoint limit than ENDPOINT_TIMEOUT: 5000
		/// against 2000, in the same units.
		/// </summary>
		internal const int ENDPOINT_ENABLE_DEVICE_WIFI_TIMEOUT = 5000;

		public const ushort VENDOR_ID = 1204;

		public const ushort PRODUCT_ID = 241;

		/// <summary>
		/// By their suffixes these packet counts pair in order with the queue lengths below: 14
		/// with the 103ms queue, 7 with 51ms, 3 with 22ms and 2 with 14ms.
		/// </summary>
		internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_100ms = 14;

		internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_50ms = 7;

		internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_25ms = 3;

		internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_10ms = 2;

		/// <summary>
		/// Smaller buffers get the longer queues: 256 entries for the 22ms and 14ms sizes, against
		/// 128 for 103ms and 51ms.
		/// </summary>
		internal const int ENDPOINT_BUFFER_QUEUE_LEN_103ms = 128;

		internal const int ENDPOINT_BUFFER_QUEUE_LEN_51ms = 128;

		internal const int ENDPOINT_BUFFER_QUEUE_LEN_22ms = 256;

		internal const int ENDPOINT_BUFFER_QUEUE_LEN_14ms = 256;

		internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_SENSOR_MEMORY_READING = 32;

		internal const int ENDPOINT_BUFFER_QUEUE_LEN_SENSOR_MEMORY_READING = 128;

		internal const ushort DEVICE_PACKET_SYNC_WORD = 0;

		/// <summary>
		/// 65535 is ushort.MaxValue, the full range of a 16-bit counter.
		/// </summary>
		internal const ushort DEVICE_PACKET_HW_COUNTER_MAXVAL = 65535;

		internal const int COMMAND_BUFFER_BYTES_LEN = 181;

		internal const int COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN = 1330;

		internal const int COMMAND_SENSOR_INFO_BUFFER_BYTES_LEN = 1330;

		internal const int SENSOR_COMMAND_BUFFER_BYTES_TO_COMPARE = 20;

		/// <summary>
		/// These mode numbers differ from the *_FROM_MICRO codes below. Slave is 1 here but 2 from
		/// the micro, and master-slave is 2 here but 1 there, so a mode code read from the device
		/// needs mapping, not a direct cast.
		/// </summary>
		internal const int DEVICE_MODE_MASTER = 0;

		internal const int DEVICE_MODE_SLAVE = 1;

		internal const int DEVICE_MODE_MASTER_SLAVE = 2;

		internal const int DEVICE_MODE_MASTER_FROM_MICRO = 0;

		internal const int DEVICE_MODE_SLAVE_FROM_MICRO = 2;

		internal const int DEVICE_MODE_MASTER_SLAVE_FROM_MICRO = 1;

		internal const int DEVICE_MODE_UNDEFINED = 255;

		internal const int DEVICE_TYPE_HDS_EMG_4SENS = 0x14;

		internal const int DEVICE_TYPE_UNDEFINED = 255;

		/// <summary>
		/// 2 &lt;&lt; 14 is 32768.
		/// </summary>
		internal const int EMG_CHANNELS_OFFSET = 2 << 14;

		internal const int TRANSFER_THREAD_STARTING_TIMEOUT_VALUE = 200;

		internal const int CAPTURING_STARTING_TIMEOUT_VALUE = 400;

		internal const int CAPTURING_STOPPING_TIMEOUT_VALUE = 400;

		/// <summary>
		/// Its extension is the same text as FPGA_CONFIGURATION_FILE_EXT, so the two must change
		/// together.
		/// </summary>
		internal const string FPGA_CONFIGURATION_FILE = "\\Cyvemex\\WavePlus\\WaveplusFpga.hex";

		internal const string FPGA_CONFIGURATION_FILE_EXT = ".hex";

		internal const int COMMUNICATION_TEST_BYTES_NUM = 10;

		public const int IMU_FACTORY_CALIBRATION_STEPS = 15;

		public const int IMU_FACTORY_CALIBRATION_INVALID_PACKET = 61440;

		/// <summary>
		/// 12 is the CH1 bit (4) and the CH2 bit (8) together, the same value as
		/// BIT_MASK_CH1_CH2_TO_AUDIO_AMP.
		/// </summary>
		internal const byte BIT_MASK_CH_TO_AUDIO_AMP = 12;

		internal const byte BIT_MASK_CH1_TO_AUDIO_AMP = 4;

		internal const byte BIT_MASK_CH2_TO_AUDIO_AMP = 8;

		internal const byte BIT_MASK_CH1_CH2_TO_AUDIO_AMP = 12;

		internal const byte BIT_MASK_SPEAKER_ENABLED = 16;

		/// <summary>
		/// The sensor command masks are single bits but reuse values. 32 stands for check and stop
		/// recording; 64 for start recording, clear memory and calibrate IMU; 128 for LED and read
		/// memory; 4 for offset and enable-memory-done. A bit value alone therefore does not
		/// identify a command.
		/// </summary>
		internal const byte BIT_MASK_SENSOR_LED_CMD = 128;

		internal const byte BIT_MASK_SENSOR_CHECK_CMD = 32;

		internal const byte BIT_MASK_SENSOR_OFFSET_CMD = 4;

		internal const byte BIT_MASK_SENSOR_START_RECORDING_CMD = 64;

		internal const byte BIT_MASK_SENSOR_STOP_RECORDING_CMD = 32;

		internal const byte BIT_MASK_SENSOR_CLEAR_MEMORY_CMD = 64;

		internal const byte BIT_MASK_SENSOR_READ_MEMORY_CMD = 128;

		internal const byte BIT_MASK_SENSOR_ENABLE_MEMORY_CMD = 16;

		/// <summary>
		/// The *_DONE masks 1, 2 and 4 are distinct low bits, so all three can be tested in one
		/// status byte.
		/// </summary>
		internal const byte BIT_MASK_SENSOR_START_RECORDING_CMD_DONE = 1;

		internal const byte BIT_MASK_SENSOR_STOP_RECORDING_CMD_DONE = 2;

		internal const byte BIT_MASK_SENSOR_ENABLE_MEMORY_CMD_DONE = 4;

		internal const byte BIT_MASK_SENSOR_FORMAT_MEMORY_CMD = 1;

		//{ IMU calibration
		internal const byte BIT_MASK_SENSOR_CALIBRATE_IMU_CMD = 64;
		internal const byte BIT_MASK_SENSOR_CALIBRATE_GYRO_CMD = 1;
		internal const byte BIT_MASK_SENSOR_SAVE_MP_STATUS_CMD = 2;
		//}

		//{ IMU raw data type
		internal const byte BIT_MASK_SENSOR_IMU_DATA_TYPE_RAW = 16;
		//}

		//{ IMU mag disable
		internal const byte BIT_MASK_SENSOR_IMU_MAGNETOMETER_DISABLED = 32;
		//}

		internal const byte BIT_MASK_DEVICE_CHANGE_RF_CHAN = 128;

		internal const byte BIT_MASK_SENSOR_CHANGE_RF_CHAN = 8;

		/// <summary>
		/// The RF channel values are neither single bits nor ordered by channel (channel 11 is 99,
		/// channel 13 is 34). They cannot be combined with | or computed from the channel number.
		/// </summary>
		internal const byte BIT_MASK_RF_CHAN_13 = 34;

		internal const byte BIT_MASK_RF_CHAN_12 = 48;

		internal const byte BIT_MASK_RF_CHAN_11 = 99;

		internal const byte BIT_MASK_RF_CHAN_10 = 95;

		internal const byte BIT_MASK_RF_CHAN_9 = 80;

		internal const byte BIT_MASK_RF_CHAN_8 = 66;

		internal const byte BIT_MASK_RF_CHAN_2 = 18;

		internal const byte BIT_MASK_RF_CHAN_0 = 2;

		internal const byte BIT_MASK_EMG_PROTOCOL_EMG_2K = 0;

		internal const byte BIT_MASK_EMG_PROTOCOL_EMG_4K = 1;

		internal const byte BIT_MASK_IMU_PROTOCOL_RAW_ACC_GYRO_MAG_400Hz = 5;

		internal const byte BIT_MASK_IMU_PROTOCOL_RAW_ACC_GYRO_500Hz = 6;

		internal const byte BIT_MASK_IMU_PROTOCOL_FUSED_6X_400Hz = 7;

		internal const byte BIT_MASK_IMU_PROTOCOL_FUSED_9X_400Hz = 8;

		internal const byte BIT_MASK_IMU_PROTOCOL_MIXED_6X_200Hz = 9;

		internal const byte BIT_MASK_IMU_PROTOCOL_MIXED_9X_200Hz = 10;

		/// <summary>
		/// The EMG+IMU set reuses the EMG values 0 and 1 and the IMU values 5 to 10 unchanged, and
		/// fills 2 to 4 with combined EMG 2K plus IMU modes.
		/// </summary>
		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_2K = 0;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_4K = 1;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_2K_RAW_ACC_GYRO_MAG_100Hz = 2;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_2K_RAW_ACC_GYRO_200Hz = 3;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_2K_FUSED_6X_100Hz = 4;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_RAW_ACC_GYRO_MAG_400Hz = 5;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_RAW_ACC_GYRO_500Hz = 6;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_FUSED_6X_400Hz = 7;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_FUSED_9X_400Hz = 8;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_MIXED_6X_200Hz = 9;

		internal const byte BIT_MASK_EMG_IMU_PROTOCOL_MIXED_9X_200Hz = 10;

		/// <summary>
		/// Insole protocol codes 0 to 4 overlap the EMG and IMU codes by value with other meanings.
		/// For example, 2 here is an insole raw mode but above it is EMG 2K with IMU at 100Hz.
		/// </summary>
		internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz = 0;

		internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz_HR = 1;

		internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz_RAW_ACC_GYRO_500Hz = 2;

		internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz_FUSED_6X_400Hz = 3;

		internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz_MIXED_6X_200Hz = 4;

		internal const int SENSOR_MEMORY_CMD_REQ_PERIOD_ms = 1000;

		/// <summary>
		/// EMG/analog memory uses 65535 and inertial memory uses 0, both to begin header data and
		/// to separate trials. The end, separator and not-available markers are shared by both.
		/// </summary>
		internal const ushort SENSOR_MEMORY_EMG_ANALOG_HEADER_DATA_BEGIN_MARKER = 65535;

		internal const ushort SENSOR_MEMORY_INERTIAL_HEADER_DATA_BEGIN_MARKER = 0;

		internal const ushort SENSOR_MEMORY_HEADER_DATA_END_MARKER = 170;

		internal const ushort SENSOR_MEMORY_EMG_ANALOG_TRIAL_SEPARATOR_MARKER = 65535;

		internal const ushort SENSOR_MEMORY_INERTIAL_TRIAL_SEPARATOR_MARKER = 0;

		internal const ushort SENSOR_MEMORY_HEADER_DATA_SEPARATOR_MARKER = 240;

		/// <summary>
		/// Three distinct values, 253 to 255, all mark info data as not available, so a check must
		/// accept each of them.
		/// </summary>
		internal const ushort SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER1 = 254;

		internal const ushort SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER2 = 255;

		internal const ushort SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER3 = 253;

		internal const int SENSOR_MEMORY_HEADER_USED_SIZE_BYTE = 224;

		internal const int SENSOR_MEMORY_EMG_ANALOG_SKIPPED_BYTES_FROM_HEADER_BIGINNING_ISSUE_FIXED = 446;

		internal const int SENSOR_MEMORY_EMG_ANALOG_SKIPPED_BYTES_FROM_HEADER_BIGINNING = 448;

		internal const int SENSOR_MEMORY_INERTIAL_SKIPPED_BYTES_FROM_HEADER_BIGINNING = 448;

		/// <summary>
		/// Header offsets alternate separator and field. Separators sit at 2, 4, 6 and 8; the page
		/// is at 3, the sector at 5, the segment at 7, the saved trial count at 9 and the end
		/// marker at 10; info data starts at 12.
		/// </summary>
		internal const int SENSOR_MEMORY_HEADER_DATA_END_OFFSET = 10;

		internal const int SENSOR_MEMORY_HEADER_SAVED_TRIALS_NUMBER_OFFSET = 9;

		internal const int SENSOR_MEMORY_HEADER_CURR_SEGMENT_OFFSET = 7;

		internal const int SENSOR_MEMORY_HEADER_CURR_SECTOR_OFFSET = 5;

		internal const int SENSOR_MEMORY_HEADER_CURR_PAGE_OFFSET = 3;

		internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_1_OFFSET = 2;

		internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_2_OFFSET = 4;

		internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_3_OFFSET = 6;

		internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_4_OFFSET = 8;

		internal const int SENSOR_MEMORY_FIRST_INFO_DATA_OFFSET = 12;

		/// <summary>
		/// The first trial address sits at 28 for EMG/analog but at 20 for inertial, 16 and 8 bytes
		/// past the first info data at 12.
		/// </summary>
		internal const int SENSOR_MEMORY_EMG_ANALOG_FIRST_TRIAL_ADDRESS_OFFSET = 28;

		internal const int SENSOR_MEMORY_INERTIAL_FIRST_TRIAL_ADDRESS_OFFSET = 20;

		/// <summary>
		/// The geometry multiplies out: 256 bytes per page × 256 pages = 65536 per sector; × 256
		/// sectors = 16777216 per segment; × 8 segments = 134217728 in total. Changing one size
		/// means changing the products with it.
		/// </summary>
		internal const int SENSOR_MEMORY_BYTE_PER_SEGMENT = 16777216;

		internal const int SENSOR_MEMORY_BYTE_PER_SECTOR = 65536;

		internal const int SENSOR_MEMORY_BYTE_PER_PAGE = 256;

		internal const int SENSOR_MEMORY_TOTAL_BYTE = 134217728;

		internal const int SENSOR_MEMORY_HEADER_READING_TIMEOUT = 20;

		internal const int SENSOR_MEMORY_REMOTE_RECORDING_TIMEOUT = 30;

		internal const int SENSOR_MEMORY_CMD_ATTEMPTS_DELAY_ms = 200;

		internal const int SENSOR_CMD_ATTEMPTS_DELAY_ms = 200;

		/// <summary>
		/// 4571.428 bytes per second equals one 256-byte page per SENSOR_MEMORY_TIME_msec_PER_PAGE
		/// of 56 ms: 256 / 0.056 ≈ 4571.43.
		/// </summary>
		internal const double SENSOR_TRANSFER_RATE_BYTE_PER_SECOND = 4571.428; 

		internal const int SENSOR_MEMORY_BYTE_PER_PACKET = 32;

		internal const int SENSOR_MEMORY_SCAN_PER_PACKET = 14;

		/// <summary>
		/// With sector and segment 0, page 16 puts the first data at byte 16 × 256 = 4096.
		/// </summary>
		internal const int SENSOR_MEMORY_FIRST_DATA_PAGE = 16;

		internal const int SENSOR_MEMORY_FIRST_DATA_SECTORS = 0;

		internal const int SENSOR_MEMORY_FIRST_DATA_SEGMENT = 0;

		/// <summary>
		/// 50 pages are 50 × 256 = 12800 bytes.
		/// </summary>
		internal const int SENSOR_MEMORY_PAGES_BETWEEN_TRIALS = 50;

		internal const int SENSOR_MEMORY_SCAN_BETWEEN_SEQ_AND_SUCC_TRIAL = 5936;

		internal const int SENSOR_MEMORY_SCAN_BETWEEN_HEADER_AND_FIRST_TRIAL_1_2 = 0;

		internal const int SENSOR_MEMORY_SCAN_BETWEEN_HEADER_AND_FIRST_TRIAL_1_1 = 2235;

		internal const int SENSOR_MEMORY_HEADER_SCAN_LEN_1_2 = 111;

		internal const int SENSOR_MEMORY_HEADER_SCAN_LEN_1_1 = 5;

		internal const int SENSOR_MEMORY_COMMAND_MAX_ATTEMPTS = 5;

		internal const int SENSOR_COMMAND_MAX_ATTEMPTS = 5;

		internal const int SENSOR_MEMORY_SEGMENT_NUM = 8;

		internal const int SENSOR_MEMORY_PAGES_PER_SEGMENT = 65536;

		internal const int SENSOR_MEMORY_PAGES_PER_SECTOR = 256;

		internal const int SENSOR_MEMORY_SECTORS_PER_SEGMENT = 256;

		internal const int SENSOR_MEMORY_TIME_msec_PER_PAGE = 56;

		/// <summary>
		/// Each maximum is the count minus one, the highest zero-based index: 255 pages, 255
		/// sectors and 7 segments.
		/// </summary>
		internal const int SENSOR_MEMORY_MAX_PAGES_NUM = SENSOR_MEMORY_PAGES_PER_SECTOR - 1;

		internal const int SENSOR_MEMORY_MAX_SECTORS_NUM = SENSOR_MEMORY_SECTORS_PER_SEGMENT - 1;

		internal const int SENSOR_MEMORY_MAX_SEGMENT_NUM = SENSOR_MEMORY_SEGMENT_NUM - 1;

		internal const int SENSOR_INFO_DATA_BYTES_NUM = 8;
		/// <summary>
		/// 7 &lt;&lt; 5 is 224, bits 5 to 7 set.
		/// </summary>
		internal const byte BIT_MASK_ALL_SENSORS_ADDRESS = 7 << 5;

		internal const byte BIT_MASK_ACCELEROMETER_FS_2G = 0;
		internal const byte BIT_MASK_ACCELEROMETER_FS_4G = 1;
		internal const byte BIT_MASK_ACCELEROMETER_FS_8G = 2;
		internal const byte BIT_MASK_ACCELEROMETER_FS_16G = 3;
		internal const byte BIT_MASK_GYROSCOPE_FS_250DPS = 0;
		internal const byte BIT_MASK_GYROSCOPE_FS_500DPS = 1;
		internal const byte BIT_MASK_GYROSCOPE_FS_1000DPS = 2;
		internal const byte BIT_MASK_GYROSCOPE_FS_2000DPS = 3;

		/// <summary>
		/// Insole full-scale codes run opposite to the generic ones above. 2G is 3 here but 0
		/// there, and 2000 dps is 0 here but 3 there, so using the wrong table selects the opposite
		/// range.
		/// </summary>
		internal const byte BIT_MASK_INSOLE_ACCELEROMETER_FS_2G = 3;
		internal const byte BIT_MASK_INSOLE_ACCELEROMETER_FS_4G = 2;
		internal const byte BIT_MASK_INSOLE_ACCELEROMETER_FS_8G = 1;
		internal const byte BIT_MASK_INSOLE_ACCELEROMETER_FS_16G = 0;
		internal const byte BIT_MASK_INSOLE_GYROSCOPE_FS_250DPS = 3;
		internal const byte BIT_MASK_INSOLE_GYROSCOPE_FS_500DPS = 2;
		internal const byte BIT_MASK_INSOLE_GYROSCOPE_FS_1000DPS = 1;
		internal const byte BIT_MASK_INSOLE_GYROSCOPE_FS_2000DPS = 0;

		internal const int TRIGGER_FILTER_SCAN_DELAY = 22;

		internal const float IMU_NOT_SIGNIFICANT_RAW_SAMPLE = 1e5f;

		internal const float SYNC_NOT_SIGNIFICANT_SAMPLE = -1e6f;

		/// <summary>
		/// This limit is 30; the extended one is 200, matching SENSOR_MEMORY_MAX_TRIALS_NUM.
		/// </summary>
		internal const int SENSOR_MEMORY_MAX_TRIALS_NUMBER = 30;

		internal const int SENSOR_MEMORY_MAX_TRIALS_EXTENDED_NUMBER = 200;

		/// <summary>
		/// The arrays in HSensorMemoryStatus and HSensorMemoryTrial are sized
		/// MAX_DEVICE_SENSORS_NUM + 15, which is 19 slots.
		/// </summary>
		public const int MAX_DEVICE_SENSORS_NUM = 4;

		internal const int DEVICE_PACKET_SIZE_WORD = 692;

		/// <summary>
		/// 2 × 692 = 1384 bytes, carrying DEVICE_SCAN_PER_PACKET = 20 scans.
		/// </summary>
		internal const int DEVICE_PACKET_SIZE_BYTE = 2 * DEVICE_PACKET_SIZE_WORD;

		internal const int DEVICE_SCAN_PER_PACKET = 20;

		/// <summary>
		/// This uses SENSOR_PACKET_DATA_SIZE_WORD, declared after it, which C# constants allow: 32
		/// + 3 = 35 words.
		/// </summary>
		internal const int SENSOR_PACKET_SIZE_WORD = SENSOR_PACKET_DATA_SIZE_WORD + 3;
		
		internal const int SENSOR_PACKET_DATA_SIZE_WORD = 32;

		internal const int MAX_DUPLICATED_PACKETS_PER_BUFFER = 5; // Indicates the maximum number of duplications within a buffer scan packets, might be a problem in some cases
		
		/// <summary>
		/// 9 &lt;&lt; 6 is 576.
		/// </summary>
		internal const ushort ANALOG_OUTPUTS_NO_DATA_ADDRESS = 9 << 6;

		/// <summary>
		/// 50 × 16 = 800 sixteen-bit words.
		/// </summary>
		internal const int ANALOG_CONFIGURATION_CODED_DATA_SIZE_W16 = 50 * 16;

		internal const int ANALOG_OUTPUTS_CONFIGURATION_PACKAGED_DATA_SIZE_BYTE = 1006; 

		internal const int ANALOG_OUTPUTS_DC_AC_SWITCHABLE_CANNELS = 18;

		internal const int SENSOR_MEMORY_PACKET_SAMPLES_SIZE_WORD = 64 * 10;

		/// <summary>
		/// 640 sample words plus 12 give 652 words, which is 1304 bytes; the 640 equals
		/// MAX_SCAN_PER_MEMORY_PACKET.
		/// </summary>
		internal const int SENSOR_MEMORY_PACKET_SIZE_WORD = SENSOR_MEMORY_PACKET_SAMPLES_SIZE_WORD + 12;

		internal const int SENSOR_MEMORY_PACKET_SIZE_BYTE = 2 * SENSOR_MEMORY_PACKET_SIZE_WORD;

		internal const int MAX_SCAN_PER_MEMORY_PACKET = 64 * 10;

		internal const int MAX_SCAN_PER_INSOLE_MEMORY_PACKET = 20;

		internal const int MAX_SCAN_PER_INSOLE_IMU_MEMORY_PACKET = 100;


		/**************************************************************************************************/
		/*                             S E N S O R    M E M O R Y     D M A    B U F F E R                 */
		/**************************************************************************************************/

		internal const int SENSOR_MEMORY_READING_DMA_BUFFER_SIZE = 4;              //{NOTE 4 WORDS CONTENTS: 1 - READING FAIL MASK 2 - CURRENT ADDRESS, 3,4 - FREE FOR ANYTHING

		internal const int SENSOR_MEMORY_MAX_TRIALS_NUM = 200;


		/**************************************************************************************************/
		/*                            D A T A    P A C K E T    S T A R T   S E Q U E N C E                */
		/**************************************************************************************************/

		internal const int DATA_PACKET_START_SEQ_BUFF_SIZE = 3;

		/// <summary>
		/// Each start sequence is three words, matching its *_BUFF_SIZE of 3. The data and memory
		/// sequences differ in every word.
		/// </summary>
		internal const ushort DATA_PACKET_START_SEQ_W0 = 8721;

		internal const ushort DATA_PACKET_START_SEQ_W1 = 48042;

		internal const ushort DATA_PACKET_START_SEQ_W2 = 36886;

		internal const int MEMORY_DATA_PACKET_START_SEQ_BUFF_SIZE = 3;

		internal const ushort MEMORY_DATA_PACKET_START_SEQ_W0 = 4386;

		internal const ushort MEMORY_DATA_PACKET_START_SEQ_W1 = 43707;

		internal const ushort MEMORY_DATA_PACKET_START_SEQ_W2 = 5776;


		/// <summary>
		/// Command codes are consecutive values 0 to 10, one per command, unlike the single-bit
		/// BIT_MASK_SENSOR_*_CMD masks.
		/// </summary>
		internal const byte SENSOR_CMD_NO_OPERATION = (byte)0;

		internal const byte SENSOR_CMD_CHECK_IMPEDANCE = (byte)1;

		internal const byte SENSOR_CMD_LED_ON = (byte)2;

		internal const byte SENSOR_CMD_START_REC = (byte)3;

		internal const byte SENSOR_CMD_STOP_REC = (byte)4;

		internal const byte SENSOR_CMD_FORMAT_MEMORY = (byte)5;

		//{ IMU calibration commands

		internal const byte SENSOR_CMD_ACC_OFFSET = (byte)6;

		internal const byte SENSOR_CMD_GYRO_OFFSET = (byte)7;

		internal const byte SENSOR_CMD_IMU_OFFSET = (byte)8;

		internal const byte SENSOR_CMD_SAVE_MPL_STATUS = (byte)9;
		//}

		internal const byte SENSOR_CMD_CHANGE_RF_CHAN = (byte)10;

		internal const int SENSOR_CONSECUTIVE_LOST_PACKETS_THRESHOLD = (byte)100;

		internal const int SENSOR_CONSECUTIVE_VALID_PACKETS_THRESHOLD = (byte)2;

		/// <summary>
		/// These are ints because BIT_MASK_INSOLE_SENSORS_CONNECTED_OR_SET is 256, which does not
		/// fit in a byte.
		/// </summary>
		internal const int BIT_MASK_SENSOR_DATA_RECEIVED_OR_SET = 16;

		internal const int BIT_MASK_INSOLE_SENSORS_CONNECTED_OR_SET = 256;

		internal const int BIT_MASK_INSOLE_UNDEFINED_SIZE_OR_SET = 0;

		/// <summary>
		/// Insole sizes are values of a multi-bit field, not separate bits. Large is 96 = 32 | 64
		/// and undefined is 0, so a single-bit test cannot tell large apart from small or medium.
		/// </summary>
		internal const int BIT_MASK_INSOLE_SMALL_SIZE_OR_SET = 32;

		internal const int BIT_MASK_INSOLE_MEDIUM_SIZE_OR_SET = 64;

		internal const int BIT_MASK_INSOLE_LARGE_SIZE_OR_SET = 96;

		internal const int BIT_MASK_INSOLE_EXTRA_LARGE_SIZE_OR_SET = 128;


		/// <summary>
		/// Sensor modes 0 to 2 are values, not bits. EMG is 0, so a test with &amp; cannot detect
		/// it.
		/// </summary>
		internal const byte BIT_MASK_SENSOR_MODE_EMG = (byte)0;

		internal const byte BIT_MASK_SENSOR_MODE_INERTIAL = (byte)1;

		internal const byte BIT_MASK_SENSOR_MODE_EMG_INERTIAL = (byte)2;

		internal const byte BIT_MASK_SENSOR_FAST_SLEEP_ENABLED = (byte)1;
		
		/// <summary>
		/// Sets the ADC-to-microvolt factor and the full-scale limit for the hardware gain. Gain
		/// x16 doubles the factor and the limit compared with x32: 0.2014 against 0.1007, and 6600
		/// against 3300. Any other gain falls back to the x32 values. Call this before converting
		/// samples. Until it is called, the field keeps its x32 start value while SyvaVikConstant
		/// keeps whatever it holds.
		/// </summary>
		public static void Initialize(EmgHwGain emgHwGain)
		{
			switch (emgHwGain)
			{
				case EmgHwGain.g_500:
					EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 0.20141601562;
					// This writes a static on SyvaVikConstant, so the limit changes for every user
					// of that class.
					SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 6600f;
					break;

				case EmgHwGain.g_1000:
					EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 0.10070800781;
					SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300f;
					break;

				default:
					EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 0.10070800781;
					SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300f;
					break;

			}

		}

		/// <summary>
		/// This field is static and writable rather than const, so Initialize can change it for all
		/// callers, and the last call wins. Its start value is the one g_1000 sets.
		/// </summary>
		internal static double EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 0.10070800781;

	}
}
