/*
 * Holds the fixed numbers used by the device layer: USB identifiers, endpoint addresses and
 * transfer buffer sizes, command frame and reply lengths, EEPROM field positions, bit masks for
 * sensor commands and protocols, ADC conversion factors, and the layout and header markers of
 * sensor memory. Every field except the EMG microvolt factor is a compile-time const. That factor
 * is a mutable static which Initialize overwrites, together with the shared EMG maximum in
 * SyvaVikConstant, according to the hardware gain. Some sizes are computed from others, such as
 * the command transfer length and the memory status block count, so editing a base value moves
 * them too.
 */
using System;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.X.Definitions
{
    public static class XConstant
    {
        internal const int ENDPOINT_TIMEOUT = 2000; //ms
        internal const int ENDPOINT_ENABLE_DEVICE_WIFI_TIMEOUT = 5000; //ms

        //DEVICE

        //General

        public const UInt16 VENDOR_ID = 0x04B4;
        /// <summary>
        /// VENDOR_ID above and this id are public consts, so any assembly that references them
        /// embeds the values when it is built and must be rebuilt if either changes.
        /// </summary>
        public const UInt16 PRODUCT_ID = 0x01AA;

        //Transfer

        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_100ms = 14;
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_50ms = 7;
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_25ms = 3;
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_10ms = 2;  //(mantained for backward compatibility)
        /// <summary>
        /// These queue lengths pair in order with the packet counts above: the two shortest buffers
        /// get 256 entries and the two longer ones get 128.
        /// </summary>
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_103ms = 128;
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_51ms = 128;
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_22ms = 256;
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_14ms = 256;  //(mantained for backward compatibility)

        //Memory Reading

        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_SENSOR_MEMORY_READING = 32;
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_SENSOR_MEMORY_READING = 128;

        //Data Packet

        internal const ushort DEVICE_PACKET_SYNC_WORD = 0x0000;
        /// <summary>
        /// 0xffff is ushort.MaxValue, the largest value a 16-bit counter field can carry.
        /// </summary>
        internal const ushort DEVICE_PACKET_HW_COUNTER_MAXVAL = 0xffff;
        
        //Commands

        internal const int COMMAND_BUFFER_BYTES_LEN = 181;
        /// <summary>
        /// Both reply buffers are 1330 bytes, which equals 19 blocks × 35 slots × 2 bytes from the
        /// block constants below. The numbers are not linked in code, so changing the sensor count
        /// or the slot count leaves these lengths unchanged.
        /// </summary>
        internal const int COMMAND_SENSOR_MEMORY_STATUS_BUFFER_BYTES_LEN = 1330;
        internal const int COMMAND_SENSOR_INFO_BUFFER_BYTES_LEN = 1330;

        /// <summary>
        /// Command frames, as the H hub's: the command, a terminator byte, then the payload from
        /// index 2 (COMMAND_BUFFER_BYTES_LEN bytes in an ordinary frame). The command endpoints and
        /// the data endpoint are at the H hub's addresses.
        /// </summary>
        internal const byte USB_CMD_OUT_ENDPOINT = 0x02;
        internal const byte USB_DATA_IN_ENDPOINT = 0x81;
        internal const byte USB_CMD_IN_ENDPOINT = 0x82;
        internal const byte CMD_TERMINATOR_SEQ = 0x00;
        internal const int USB_CMD_XFER_LEN_MIN = 2;
        /// <summary>
        /// The transfer is 2 + 181 = 183 bytes: the command byte and the terminator at indices 0
        /// and 1, then the 181-byte payload, whose last byte is at index 182.
        /// </summary>
        internal const int USB_CMD_XFER_LEN = USB_CMD_XFER_LEN_MIN + COMMAND_BUFFER_BYTES_LEN;
        /// <summary>
        /// The analog-output package: 1000 routing bytes and 6 flag bytes.
        /// </summary>
        internal const int DATA_ANALOG_OUTPUT_STATUS_LEN = 1000;
        internal const int DATA_ANALOG_OUTPUT_EN_LEN = 6;

        /// <summary>
        /// Memory status and sensor info replies: one block per sensor plus one, each of 35 two-byte
        /// slots; slot 33 holds the memory usage, and 7 at byte 67 of a block marks info present.
        /// </summary>
        internal const int SENSOR_MEMORY_STATUS_BLOCKS = MAX_DEVICE_SENSORS_NUM + 1;
        internal const int SENSOR_MEMORY_STATUS_SLOTS = 35;
        /// <summary>
        /// Slot 33 covers bytes 66 and 67 of a block, so the info-present byte at 67 is the second
        /// byte of the usage slot.
        /// </summary>
        internal const int SENSOR_MEMORY_STATUS_USAGE_SLOT = 33;
        internal const byte DATA_SENSOR_INFO_STATUS_AVAILABLE = 7;

        /// <summary>
        /// Positions in the board EEPROM payload: RF channel, remote-recording flag, hardware and
        /// firmware versions, mode, type, capability bits (analog outputs, recording in progress)
        /// and the fixed memory id.
        /// </summary>
        internal const int EEPROM_RFCHANNEL_INDEX = 0;
        internal const int EEPROM_REMOTE_RECORDING_FLAG_AVAILABLE_INDEX = 12;
        internal const int EEPROM_HW_VER_MAJOR_INDEX = 19;
        internal const int EEPROM_HW_VER_MIDDLE_INDEX = 20;
        internal const int EEPROM_HW_VER_MINOR_INDEX = 21;
        internal const int EEPROM_FW_VER_MAJOR_INDEX = 22;
        internal const int EEPROM_FW_VER_MIDDLE_INDEX = 23;
        internal const int EEPROM_FW_VER_MINOR_INDEX = 24;
        internal const int EEPROM_MODE_INDEX = 25;
        internal const int EEPROM_TYPE_INDEX = 26;
        internal const int EEPROM_CAPABILITIES_INDEX = 27;
        /// <summary>
        /// Both masks test the same capability byte at index 27; a value of 0x03 there has both
        /// bits set.
        /// </summary>
        internal const byte EEPROM_ANALOGOUTPUTS_INMASK = 0x01;
        internal const byte EEPROM_REMOTE_RECORDING_IN_PROGRESS_MASK = 0x02;
        internal const int EEPROM_FIXED_MEMORY_ID_INDEX = 28;
        internal const int SENSOR_COMMAND_BUFFER_BYTES_TO_COMPARE = 20; //time, data, device mode, RF channel

        //Common conversion Constant

        internal const int DEVICE_MODE_MASTER = 0x00;
        internal const int DEVICE_MODE_SLAVE = 0x01;
        internal const int DEVICE_MODE_MASTER_SLAVE = 0x02;
        /// <summary>
        /// These are the same three modes as the micro encodes them. Master stays 0, but slave and
        /// master-slave swap, so a micro value of 0x02 corresponds to DEVICE_MODE_SLAVE (0x01)
        /// above.
        /// </summary>
        internal const int DEVICE_MODE_MASTER_FROM_MICRO = 0x00;
        internal const int DEVICE_MODE_SLAVE_FROM_MICRO = 0x02;
        internal const int DEVICE_MODE_MASTER_SLAVE_FROM_MICRO = 0x01;
        internal const int DEVICE_MODE_UNDEFINED = 0xFF;
        internal const int DEVICE_TYPE_SYVAVIK_18CH = 0x14;
        internal const int DEVICE_TYPE_UNDEFINED = 0xFF;

        internal const double FSW_CHANNEL_ADC_UNIT_TO_HUNDREDTHVOLT = 1.831082627e-4;
        /// <summary>
        /// This factor is exactly 100 times the hundredth-volt factor above.
        /// </summary>
        internal const double FSW_CHANNEL_ADC_UNIT_TO_VOLT = 1.831082627e-2;
        internal const int FSW_TRANSDUCER_ADC_MAX_VALUE = 255; //Kg or Penta

        /// <summary>
        /// 3.051850947599e-5 is 1/32767, so a raw value of 32767 scales to 1 g. The gyroscope uses
        /// the same factor, so 32767 also scales to 1 dps.
        /// </summary>
        internal const double IMU_ACCELEROMETER_CHANNEL_ADC_UNIT_TO_G = 3.051850947599e-5;
        internal const double IMU_GYROSCOPE_CHANNEL_ADC_UNIT_TO_DPS = 3.051850947599e-5;
        internal const double IMU_MAGNETOMETER_CHANNEL_ADC_UNIT_TO_MICROTESLA = 0.15;

        /// <summary>
        /// 0.392156862745098 is 100/255, so an 8-bit reading of 255 gives 100 percent. The HR
        /// factor is 100/65535, which does the same for a 16-bit reading.
        /// </summary>
        internal const double INSOLE_TRANSDUCER_ADC_UNIT_TO_PERCENT = 0.392156862745098;
        internal const double INSOLE_TRANSDUCER_ADC_HR_UNIT_TO_PERCENT = 1.525902189e-3;

        /// <summary>
        /// The HR factor is 3.125/256, so one step of the plain 8-bit unit equals 256 HR steps.
        /// </summary>
        internal const double INSOLE_TRANSDUCER_ADC_UNIT_TO_KPA = 3.125;
        internal const double INSOLE_TRANSDUCER_ADC_HR_UNIT_TO_KPA = 1.220703125e-2;

        internal const int EMG_CHANNELS_OFFSET = 32768;
        internal const int IMU_CHANNELS_OFFSET = 32768;

        //Device Manager

        internal const int TRANSFER_THREAD_STARTING_TIMEOUT_VALUE = 200; //ms
        internal const int CAPTURING_STARTING_TIMEOUT_VALUE = 400; //ms
        internal const int CAPTURING_STOPPING_TIMEOUT_VALUE = 400; //ms

        ////Firmware Update

        internal const int FIRMWARE_IMAGE_MAX_SIZE = 65535;
        internal const int FW_TRANSFER_ENDPOINT_TIMEOUT_VALUE = 10000; //ms

        //FPGA
        internal const string FPGA_CONFIGURATION_FILE = @"\Cometa\WavePlus\WaveplusFpga.hex";
        internal const string FPGA_CONFIGURATION_FILE_EXT = @".hex";

        //Communication Test

        internal const int COMMUNICATION_TEST_BYTES_NUM = 10;

        //IMU Factory Calibration

        public const int IMU_FACTORY_CALIBRATION_STEPS = 15;
        public const int IMU_FACTORY_CALIBRATION_INVALID_PACKET = 0xF000;

        //SENSOR

        //General     

        internal const byte BIT_MASK_CH_TO_AUDIO_AMP = 0b00001100;
        internal const byte BIT_MASK_CH1_TO_AUDIO_AMP = 0b00000100;
        internal const byte BIT_MASK_CH2_TO_AUDIO_AMP = 0b00001000;
        internal const byte BIT_MASK_CH1_CH2_TO_AUDIO_AMP = 0b00001100;
        internal const byte BIT_MASK_SPEAKER_ENABLED = 0b00010000;

        //Command

        internal const byte BIT_MASK_SENSOR_LED_CMD = 0b10000000;
        internal const byte BIT_MASK_SENSOR_CHECK_CMD = 0b00100000;
        internal const byte BIT_MASK_SENSOR_OFFSET_CMD = 0b00000100;

        internal const byte BIT_MASK_SENSOR_START_RECORDING_CMD = 0b01000000;
        internal const byte BIT_MASK_SENSOR_STOP_RECORDING_CMD = 0b00100000;
        internal const byte BIT_MASK_SENSOR_CLEAR_MEMORY_CMD = 0b01000000;
        internal const byte BIT_MASK_SENSOR_READ_MEMORY_CMD = 0b10000000;
        internal const byte BIT_MASK_SENSOR_ENABLE_MEMORY_CMD = 0b00010000;

        /// <summary>
        /// The completion flags use the low three bits, one per command: start 0x01, stop 0x02,
        /// enable-memory 0x04.
        /// </summary>
        internal const byte BIT_MASK_SENSOR_START_RECORDING_CMD_DONE = 0b00000001;
        internal const byte BIT_MASK_SENSOR_STOP_RECORDING_CMD_DONE = 0b00000010;
        internal const byte BIT_MASK_SENSOR_ENABLE_MEMORY_CMD_DONE = 0b00000100;

        internal const byte BIT_MASK_SENSOR_FORMAT_MEMORY_CMD = 0b00000001;

        internal const byte BIT_MASK_SENSOR_CALIBRATE_IMU_CMD = 0b01000000;
        internal const byte BIT_MASK_SENSOR_CALIBRATE_GYRO_CMD = 0b00000001;
        internal const byte BIT_MASK_SENSOR_SAVE_MP_STATUS_CMD = 0b00000010;

        internal const byte BIT_MASK_SENSOR_IMU_DATA_TYPE_RAW = 0b00010000;
        internal const byte BIT_MASK_SENSOR_IMU_MAGNETOMETER_DISABLED = 0b00100000;

        internal const byte BIT_MASK_DEVICE_CHANGE_RF_CHAN = 0b10000000;
        internal const byte BIT_MASK_SENSOR_CHANGE_RF_CHAN = 0b00001000;
        /// <summary>
        /// Each channel value is a multi-bit pattern rather than a single flag, and the listed
        /// channel numbers are not contiguous.
        /// </summary>
        internal const byte BIT_MASK_RF_CHAN_13 = 0b00100010;
        internal const byte BIT_MASK_RF_CHAN_12 = 0b00110000;
        internal const byte BIT_MASK_RF_CHAN_11 = 0b01100011;
        internal const byte BIT_MASK_RF_CHAN_10 = 0b01011111;
        internal const byte BIT_MASK_RF_CHAN_9 = 0b01010000;
        internal const byte BIT_MASK_RF_CHAN_8 = 0b01000010;
        internal const byte BIT_MASK_RF_CHAN_2 = 0b00010010;
        internal const byte BIT_MASK_RF_CHAN_0 = 0b00000010;

        internal const byte BIT_MASK_EMG_PROTOCOL_EMG_2K = 0b00000000;
        internal const byte BIT_MASK_EMG_PROTOCOL_EMG_4K = 0b00000001;

        /// <summary>
        /// IMU codes 5 to 10 equal the EMG+IMU codes of the same names below. Those extend the EMG
        /// codes 0 and 1 with 2 to 4, and MemoryTrialProtocolsHelper maps the same 0 to 10 in the
        /// same order.
        /// </summary>
        internal const byte BIT_MASK_IMU_PROTOCOL_RAW_ACC_GYRO_MAG_400Hz = 0b00000101;
        internal const byte BIT_MASK_IMU_PROTOCOL_RAW_ACC_GYRO_500Hz = 0b00000110;
        internal const byte BIT_MASK_IMU_PROTOCOL_FUSED_6X_400Hz = 0b00000111;
        internal const byte BIT_MASK_IMU_PROTOCOL_FUSED_9X_400Hz = 0b00001000;
        internal const byte BIT_MASK_IMU_PROTOCOL_MIXED_6X_200Hz = 0b00001001;
        internal const byte BIT_MASK_IMU_PROTOCOL_MIXED_9X_200Hz = 0b00001010;

        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_2K = 0b00000000;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_4K = 0b00000001;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_2K_RAW_ACC_GYRO_MAG_100Hz = 0b00000010;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_2K_RAW_ACC_GYRO_200Hz = 0b00000011;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_EMG_2K_FUSED_6X_100Hz = 0b00000100;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_RAW_ACC_GYRO_MAG_400Hz = 0b00000101;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_RAW_ACC_GYRO_500Hz = 0b00000110;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_FUSED_6X_400Hz = 0b00000111;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_FUSED_9X_400Hz = 0b00001000;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_MIXED_6X_200Hz = 0b00001001;
        internal const byte BIT_MASK_EMG_IMU_PROTOCOL_MIXED_9X_200Hz = 0b00001010;

        /// <summary>
        /// Insole codes here run 0 to 4. MemoryTrialProtocolsHelper maps the insole trial
        /// protocols, in the same order, from 20 to 24.
        /// </summary>
        internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz = 0b00000000;
        internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz_HR = 0b00000001;
        internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz_RAW_ACC_GYRO_500Hz = 0b00000010;
        internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz_FUSED_6X_400Hz = 0b00000011;
        internal const byte BIT_MASK_INSOLE_PROTOCOL_100Hz_MIXED_6X_200Hz = 0b00000100;

        //Memory Reading

        internal const int SENSOR_MEMORY_CMD_REQ_PERIOD_ms = 1000;

        /// <summary>
        /// EMG/analog uses 0xFFFF and inertial uses 0x0000 both to mark the start of header data
        /// and to separate trials, so each sensor kind has one value for both roles.
        /// </summary>
        internal const UInt16 SENSOR_MEMORY_EMG_ANALOG_HEADER_DATA_BEGIN_MARKER = 0xFFFF;
        internal const UInt16 SENSOR_MEMORY_INERTIAL_HEADER_DATA_BEGIN_MARKER = 0x0000;
        internal const UInt16 SENSOR_MEMORY_HEADER_DATA_END_MARKER = 0x00AA;
        internal const UInt16 SENSOR_MEMORY_EMG_ANALOG_TRIAL_SEPARATOR_MARKER = 0xFFFF;
        internal const UInt16 SENSOR_MEMORY_INERTIAL_TRIAL_SEPARATOR_MARKER = 0x0000;
        internal const UInt16 SENSOR_MEMORY_HEADER_DATA_SEPARATOR_MARKER = 0x00F0;
        internal const UInt16 SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER1 = 0x00FE;
        internal const UInt16 SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER2 = 0x00FF;
        internal const UInt16 SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER3 = 0x00FD;
        internal const int SENSOR_MEMORY_HEADER_USED_SIZE_BYTE = 224;

        /// <summary>
        /// The two EMG/analog skip counts differ by 2 bytes, one 16-bit word; the inertial count
        /// equals the larger one.
        /// </summary>
        internal const int SENSOR_MEMORY_EMG_ANALOG_SKIPPED_BYTES_FROM_HEADER_BIGINNING_ISSUE_FIXED = 446;
        internal const int SENSOR_MEMORY_EMG_ANALOG_SKIPPED_BYTES_FROM_HEADER_BIGINNING = 448;
        internal const int SENSOR_MEMORY_INERTIAL_SKIPPED_BYTES_FROM_HEADER_BIGINNING = 448;

        /// <summary>
        /// The header offsets interleave: separators at 2, 4, 6 and 8 sit just before the page (3),
        /// sector (5), segment (7) and saved-trials count (9). The end marker follows at 10 and the
        /// first info data at 12.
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
        internal const int SENSOR_MEMORY_EMG_ANALOG_FIRST_TRIAL_ADDRESS_OFFSET = 28;
        internal const int SENSOR_MEMORY_INERTIAL_FIRST_TRIAL_ADDRESS_OFFSET = 20;

        /// <summary>
        /// Sizes nest by factors of 256: a 256-byte page × 256 pages = a 0x10000-byte sector, × 256
        /// sectors = a 0x1000000-byte segment, × 8 segments = 0x8000000 in total. So segment 1,
        /// sector 2, page 3 starts at byte 0x1020300.
        /// </summary>
        internal const int SENSOR_MEMORY_BYTE_PER_SEGMENT = 0x1000000;
        internal const int SENSOR_MEMORY_BYTE_PER_SECTOR = 0x10000;
        internal const int SENSOR_MEMORY_BYTE_PER_PAGE = 0x100;
        internal const int SENSOR_MEMORY_TOTAL_BYTE = 0x8000000;

        internal const int SENSOR_MEMORY_HEADER_READING_TIMEOUT = 20; //s
        internal const int SENSOR_MEMORY_REMOTE_RECORDING_TIMEOUT = 30; //s

        internal const int SENSOR_MEMORY_CMD_ATTEMPTS_DELAY_ms = 200; //ms
        internal const int SENSOR_CMD_ATTEMPTS_DELAY_ms = 200; //ms

        /// <summary>
        /// 4571.428 is one 256-byte page per 56 ms (SENSOR_MEMORY_TIME_msec_PER_PAGE): 256 / 0.056
        /// ≈ 4571.43 bytes per second.
        /// </summary>
        internal const double SENSOR_TRANSFER_RATE_BYTE_PER_SECOND = 4571.428;

        internal const int SENSOR_MEMORY_BYTE_PER_PACKET = 32;
        internal const int SENSOR_MEMORY_SCAN_PER_PACKET = 14;

        /// <summary>
        /// Data starts at page 0x10 of sector 0 in segment 0, which is byte 0x10 × 0x100 = 0x1000
        /// in the nesting above.
        /// </summary>
        internal const int SENSOR_MEMORY_FIRST_DATA_PAGE = 0x10;
        internal const int SENSOR_MEMORY_FIRST_DATA_SECTORS = 0x00;
        internal const int SENSOR_MEMORY_FIRST_DATA_SEGMENT = 0x00;
        internal const int SENSOR_MEMORY_PAGES_BETWEEN_TRIALS = 50;
        internal const int SENSOR_MEMORY_SCAN_BETWEEN_SEQ_AND_SUCC_TRIAL = 5936;
        internal const int SENSOR_MEMORY_SCAN_BETWEEN_HEADER_AND_FIRST_TRIAL_1_2 = 0;
        internal const int SENSOR_MEMORY_SCAN_BETWEEN_HEADER_AND_FIRST_TRIAL_1_1 = 2235;
        internal const int SENSOR_MEMORY_HEADER_SCAN_LEN_1_2 = 111; //number of header scan that need to be considered (in addition to the one corresponding to the trial)
        internal const int SENSOR_MEMORY_HEADER_SCAN_LEN_1_1 = 5; //number of header scan that need to be considered (in addition to the one corresponding to the trial)

        internal const int SENSOR_MEMORY_COMMAND_MAX_ATTEMPTS = 5;
        internal const int SENSOR_COMMAND_MAX_ATTEMPTS = 5;

        internal const int SENSOR_MEMORY_SEGMENT_NUM = 0x08;
        internal const int SENSOR_MEMORY_PAGES_PER_SEGMENT = 0x10000;
        internal const int SENSOR_MEMORY_PAGES_PER_SECTOR = 0x100;
        internal const int SENSOR_MEMORY_SECTORS_PER_SEGMENT = 0x100;
        internal const int SENSOR_MEMORY_TIME_msec_PER_PAGE = 56;

        /// <summary>
        /// These are the highest indices, one below the counts: 0xFF for 0x100 pages per sector and
        /// 0x100 sectors per segment, and 0x07 for 8 segments.
        /// </summary>
        internal const int SENSOR_MEMORY_MAX_PAGES_NUM = 0xFF;
        internal const int SENSOR_MEMORY_MAX_SECTORS_NUM = 0xFF;
        internal const int SENSOR_MEMORY_MAX_SEGMENT_NUM = 0x07;

        //Sensor Info

        internal const int SENSOR_INFO_DATA_BYTES_NUM = 8;
        internal const byte BIT_MASK_ALL_SENSORS_ADDRESS = 0xE0;

        internal const byte BIT_MASK_ACCELEROMETER_FS_2G = 0b00000000;
        internal const byte BIT_MASK_ACCELEROMETER_FS_4G = 0b00000001;
        internal const byte BIT_MASK_ACCELEROMETER_FS_8G = 0b00000010;
        internal const byte BIT_MASK_ACCELEROMETER_FS_16G = 0b00000011;

        internal const byte BIT_MASK_GYROSCOPE_FS_250DPS = 0b00000000;
        internal const byte BIT_MASK_GYROSCOPE_FS_500DPS = 0b00000001;
        internal const byte BIT_MASK_GYROSCOPE_FS_1000DPS = 0b00000010;
        internal const byte BIT_MASK_GYROSCOPE_FS_2000DPS = 0b00000011;

        /// <summary>
        /// Insole full-scale codes run in reverse: 0b11 is 2 g and 0 is 16 g, the opposite of the
        /// plain accelerometer masks above, and the gyroscope codes do the same. The same two bits
        /// therefore mean different ranges depending on the sensor kind.
        /// </summary>
        internal const byte BIT_MASK_INSOLE_ACCELEROMETER_FS_2G = 0b00000011;
        internal const byte BIT_MASK_INSOLE_ACCELEROMETER_FS_4G = 0b00000010;
        internal const byte BIT_MASK_INSOLE_ACCELEROMETER_FS_8G = 0b00000001;
        internal const byte BIT_MASK_INSOLE_ACCELEROMETER_FS_16G = 0b00000000;

        internal const byte BIT_MASK_INSOLE_GYROSCOPE_FS_250DPS = 0b00000011;
        internal const byte BIT_MASK_INSOLE_GYROSCOPE_FS_500DPS = 0b00000010;
        internal const byte BIT_MASK_INSOLE_GYROSCOPE_FS_1000DPS = 0b00000001;
        internal const byte BIT_MASK_INSOLE_GYROSCOPE_FS_2000DPS = 0b00000000;

        //Trigger

        internal const int TRIGGER_FILTER_SCAN_DELAY = 22; //pre delay for the filtering process 

        //Sync

        internal const float IMU_NOT_SIGNIFICANT_RAW_SAMPLE = 100000.0f;
        internal const float SYNC_NOT_SIGNIFICANT_SAMPLE = -1000000.0f;

        //Recordings Management

        internal const int SENSOR_MEMORY_MAX_TRIALS_NUMBER = 30;
        /// <summary>
        /// The extended limit of 200 equals SENSOR_MEMORY_MAX_TRIALS_NUM further down.
        /// </summary>
        internal const int SENSOR_MEMORY_MAX_TRIALS_EXTENDED_NUMBER = 200;

        //DEVICE

        public const int MAX_DEVICE_SENSORS_NUM = 18;

        /// <summary>
        /// 1384 bytes is 692 16-bit words × 2.
        /// </summary>
        internal const int DEVICE_PACKET_SIZE_WORD = 692;
        internal const int DEVICE_PACKET_SIZE_BYTE = 1384;

        internal const int DEVICE_SCAN_PER_PACKET = 20;
        /// <summary>
        /// Each sensor packet carries 3 words in addition to its 32 data words.
        /// </summary>
        internal const int SENSOR_PACKET_SIZE_WORD = 35;
        internal const int SENSOR_PACKET_DATA_SIZE_WORD = 32;

        internal const int MAX_DUPLICATED_PACKETS_PER_BUFFER = 5;

        internal const ushort ANALOG_OUTPUTS_NO_DATA_ADDRESS = 0x0240;
        internal const int ANALOG_CONFIGURATION_CODED_DATA_SIZE_W16 = 800;
        /// <summary>
        /// 1006 bytes is the 1000-byte routing block plus the 6 flag bytes,
        /// DATA_ANALOG_OUTPUT_STATUS_LEN + DATA_ANALOG_OUTPUT_EN_LEN.
        /// </summary>
        internal const int ANALOG_OUTPUTS_CONFIGURATION_PACKAGED_DATA_SIZE_BYTE = 1006;
        internal const int ANALOG_OUTPUTS_DC_AC_SWITCHABLE_CANNELS = 18;

        //Memory Reading

        internal const int SENSOR_MEMORY_PACKET_SAMPLES_SIZE_WORD = 640;

        /// <summary>
        /// 652 words, or 1304 bytes: the 640 sample words above plus 12 more.
        /// </summary>
        internal const int SENSOR_MEMORY_PACKET_SIZE_WORD = 652;
        internal const int SENSOR_MEMORY_PACKET_SIZE_BYTE = 1304;

        internal const int MAX_SCAN_PER_MEMORY_PACKET = 640;
        internal const int MAX_SCAN_PER_INSOLE_MEMORY_PACKET = 20;
        internal const int MAX_SCAN_PER_INSOLE_IMU_MEMORY_PACKET = 100;

        internal const int SENSOR_MEMORY_READING_DMA_BUFFER_SIZE = 4;
        internal const int SENSOR_MEMORY_MAX_TRIALS_NUM = 200;

        //Data Packet

        internal const int DATA_PACKET_START_SEQ_BUFF_SIZE = 3;
        internal const ushort DATA_PACKET_START_SEQ_W0 = 0x2211;
        internal const ushort DATA_PACKET_START_SEQ_W1 = 0xBBAA;
        internal const ushort DATA_PACKET_START_SEQ_W2 = 0x9016;

        internal const int MEMORY_DATA_PACKET_START_SEQ_BUFF_SIZE = 3;
        /// <summary>
        /// Each memory start word is the matching data-packet start word with its two bytes
        /// swapped: 0x2211 and 0x1122, 0xBBAA and 0xAABB, 0x9016 and 0x1690.
        /// </summary>
        internal const ushort MEMORY_DATA_PACKET_START_SEQ_W0 = 0x1122;
        internal const ushort MEMORY_DATA_PACKET_START_SEQ_W1 = 0xAABB;
        internal const ushort MEMORY_DATA_PACKET_START_SEQ_W2 = 0x1690;

        //Commands

        internal const byte SENSOR_CMD_NO_OPERATION = 0x00;
        internal const byte SENSOR_CMD_CHECK_IMPEDANCE = 0x01;
        internal const byte SENSOR_CMD_LED_ON = 0x02;
        internal const byte SENSOR_CMD_START_REC = 0x03;
        internal const byte SENSOR_CMD_STOP_REC = 0x04;
        internal const byte SENSOR_CMD_FORMAT_MEMORY = 0x05;
        internal const byte SENSOR_CMD_ACC_OFFSET = 0x06;
        internal const byte SENSOR_CMD_GYRO_OFFSET = 0x07;
        internal const byte SENSOR_CMD_IMU_OFFSET = 0x08;
        internal const byte SENSOR_CMD_SAVE_MPL_STATUS = 0x09;
        internal const byte SENSOR_CMD_CHANGE_RF_CHAN = 0x0A;

        internal const int SENSOR_CONSECUTIVE_LOST_PACKETS_THRESHOLD = 100;
        internal const int SENSOR_CONSECUTIVE_VALID_PACKETS_THRESHOLD = 2;

        /// <summary>
        /// These flag values do not overlap: data received is bit 4 (0x10), the size codes 1 to 4
        /// sit in bits 5 to 7 (0x20 to 0x80, i.e. size &lt;&lt; 5), and connected is bit 8 (0x100).
        /// </summary>
        internal const int BIT_MASK_SENSOR_DATA_RECEIVED_OR_SET = 0x00010;
        internal const int BIT_MASK_INSOLE_SENSORS_CONNECTED_OR_SET = 0x0100;

        internal const int BIT_MASK_INSOLE_UNDEFINED_SIZE_OR_SET = 0x0000;
        internal const int BIT_MASK_INSOLE_SMALL_SIZE_OR_SET = 0x0020;
        internal const int BIT_MASK_INSOLE_MEDIUM_SIZE_OR_SET = 0x0040;
        internal const int BIT_MASK_INSOLE_LARGE_SIZE_OR_SET = 0x0060;
        internal const int BIT_MASK_INSOLE_EXTRA_LARGE_SIZE_OR_SET = 0x0080;

        internal const byte BIT_MASK_SENSOR_MODE_EMG = 0b00000000;
        internal const byte BIT_MASK_SENSOR_MODE_INERTIAL = 0b00000001;
        internal const byte BIT_MASK_SENSOR_MODE_EMG_INERTIAL = 0b00000010;

        internal const byte BIT_MASK_SENSOR_FAST_SLEEP_ENABLED = 0b00000001;

        /// <summary>
        /// This is a static field, not a const, so Initialize can replace it. Until Initialize runs
        /// it holds the gain-1000 value, and each change applies process-wide to every later
        /// reader.
        /// </summary>
        internal static double EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 1.0070800781e-1;
        /// <summary>
        /// Gain 500 doubles both the factor and SyvaVikConstant's maximum (to 6600 µV). Gain 1000
        /// and any other value set the gain-1000 pair, so each call fully overwrites the previous
        /// setting of both.
        /// </summary>
        public static void Initialize(EmgHwGain emgHwGain)
        {
            switch (emgHwGain)
            {
                case EmgHwGain.g_500:
                    {
                        EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 2.0141601562e-1;
                        SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 6600;
                        break;
                    }
                case EmgHwGain.g_1000:
                    {
                        EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 1.0070800781e-1;
                        SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300;
                        break;
                    }
                default:
                    {
                        EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 1.0070800781e-1;
                        SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300;
                        break;
                    }
            }
        }
    }
}
