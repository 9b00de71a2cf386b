namespace SyvaVik.Sys.P.Definitions
{
    using System;
    using SyvaVik.Common.Definitions;

    /// <summary>
    /// Device constants, bit masks and sensor memory layout values, plus the EMG gain setting that
    /// Initialize changes at run time.
    /// </summary>
    public static class PConstant
    {
        /// <summary>
        /// Communication endpoint timeout (in ms).
        /// </summary>
        internal const int ENDPOINT_TIMEOUT = 2000;

        /// <summary>
        /// VENDOR_ID
        /// </summary>
        public const ushort VENDOR_ID = 0x04B4;

        /// <summary>
        /// PRODUCT_ID
        /// </summary>
        public const ushort PRODUCT_ID = 0x1002;

        /// <summary>
        /// USB packets per endpoint buffer (100 ms).
        /// </summary>
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_100ms = 70;

        /// <summary>
        /// USB packets per endpoint buffer (50 ms).
        /// </summary>
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_50ms = 35;

        /// <summary>
        /// USB packets per endpoint buffer (25 ms).
        /// </summary>
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_25ms = 18;

        /// <summary>
        /// USB packets per endpoint buffer (10 ms).
        /// </summary>
        internal const int USB_PACKETS_PER_ENDPOINT_BUFFER_10ms = 7;

        /// <summary>
        /// Endpoint buffer queue length (100 ms).
        /// </summary>
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_100ms = 100;

        /// <summary>
        /// Endpoint buffer queue length (50 ms).
        /// </summary>
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_50ms = 200;

        /// <summary>
        /// Endpoint buffer queue length (25 ms).
        /// </summary>
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_25ms = 400;

        /// <summary>
        /// Endpoint buffer queue length (10 ms).
        /// </summary>
        internal const int ENDPOINT_BUFFER_QUEUE_LEN_10ms = 1000;

        /// <summary>
        /// Device packet SYNC word.
        /// </summary>
        internal const ushort DEVICE_PACKET_SYNC_WORD = 0x0000;

        /// <summary>
        /// Device packet HW counter word max value.
        /// </summary>
        internal const ushort DEVICE_PACKET_HW_COUNTER_MAXVAL = 0xFFFF;

        /// <summary>
        /// Sensor command buffer bytes len (byte).
        /// </summary>
        internal const int COMMAND_BUFFER_BYTES_LEN = 38;
        /// <summary>
        /// A command frame: the command byte, an ID byte and the buffer.
        /// </summary>
        internal const int COMMAND_FRAME_BYTES_LEN = COMMAND_BUFFER_BYTES_LEN + 2;

        /// <summary>
        /// What FindAndInitialize is asked for, as the X receivers take it: 0 a master or else a
        /// master-slave, 1 a slave or else a master-slave, 2 a slave.
        /// </summary>
        internal const int DEVICEREQ_FORCED = 0;
        internal const int DEVICEREQ_FORCE_USB = 1;
        internal const int DEVICEREQ_FORCE_RS232 = 2;

        /// <summary>
        /// Sensor command buffer bytes to compare (byte).
        /// </summary>
        internal const int SENSOR_COMMAND_BUFFER_BYTES_TO_COMPARE = 20;

        //
        //  Device MODE definition.
        //
        /// <summary>
        /// DEVICE:OPERATING MASTER MODE
        /// </summary>
        internal const int DEVICE_MODE_MASTER = 0;

        /// <summary>
        /// DEVICE:OPERATING SLAVE MODE
        /// </summary>
        internal const int DEVICE_MODE_SLAVE = 0X01;

        /// <summary>
        /// DEVICE:OPERATING MASTER OR SLAVE MODE
        /// </summary>
        internal const int DEVICE_MODE_MASTER_SLAVE = 0X02;

        /// <summary>
        /// DEVICE:OPERATING MASTER MODE FROM MICRO
        /// </summary>
        internal const int DEVICE_MODE_MASTER_FROM_MICRO = 0X00;

        /// <summary>
        /// DEVICE:OPERATING SLAVE MODE FROM MICRO
        /// </summary>
        internal const int DEVICE_MODE_SLAVE_FROM_MICRO = 0X02;

        /// <summary>
        /// DEVICE:OPERATING MASTER OR SLAVE MODE FROM MICRO
        /// </summary>
        internal const int DEVICE_MODE_MASTER_SLAVE_FROM_MICRO = 0X01;

        /// <summary>
        /// DEVICE MODE: UNDEFINED
        /// </summary>
        internal const int DEVICE_MODE_UNDEFINED = 0xFF;

        /// <summary>
        /// EMGUSB DEVICE TYPE for WAVEPLUS (8 Emg 2 Fsw)
        /// </summary>
        internal const int DEVICE_TYPE_WAVEPLUS_8EMG_2FSW = 0x00;

        /// <summary>
        /// EMGUSB DEVICE TYPE for WAVEPLUS (16 Emg 2 Fsw)
        /// </summary>
        internal const int DEVICE_TYPE_WAVEPLUS_16EMG_2FSW = 0x01;

        /// <summary>
        /// EMGUSB DEVICE TYPE for WAVEPLUSLIGHT (4 Emg or Inertial)
        /// </summary>
        internal const int DEVICE_TYPE_WAVEPLUSLIGHT_4EMG_OR_INERTIAL = 0x0A;

        /// <summary>
        /// DEVICE TYPE: UNDEFINED
        /// </summary>
        internal const int DEVICE_TYPE_UNDEFINED = 0xFF;

        /// <summary> Constant to convert ADC Unit to Hundredth Volt </summary>
        internal const double FSW_CHANNEL_ADC_UNIT_TO_HUNDREDTHVOLT = 0.0001831082627;

        /// <summary> Constant to convert ADC Unit to Volt </summary>
        internal const double FSW_CHANNEL_ADC_UNIT_TO_VOLT          = 0.01831082627;

        /// <summary> FSW transducer ADC max value </summary>
        internal const int FSW_TRANSDUCER_ADC_MAX_VALUE = 0xFF;


        /// <summary> Constant to convert ADC Unit to g </summary>
        internal const double ACCELEROMETER_CHANNEL_ADC_UNIT_TO_G = 0.001953125;

        /// <summary> Constant to convert ADC Unit to g </summary>
        internal const double IMU_ACCELEROMETER_CHANNEL_ADC_UNIT_TO_G = 0.00003051850947599;

        /// <summary> Constant to convert ADC Unit to dps </summary>
        internal const double IMU_GYROSCOPE_CHANNEL_ADC_UNIT_TO_DPS = 0.00003051850947599;

        /// <summary> Constant to convert ADC Unit to microTeslas (uT) </summary>
        internal const double IMU_MAGNETOMETER_CHANNEL_ADC_UNIT_TO_MICROTESLA = 0.15;

        /// <summary>
        /// Not const, because Initialize overwrites it from the hardware gain; until then it holds
        /// the 3300 value, 3.3/32768*1e3.
        /// </summary>
        internal static double EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT       = 0.10070800781;

        /// <summary> EMG channels offset </summary>
        internal const int EMG_CHANNELS_OFFSET = 0x8000;        // 32768


        /// <summary>Thread starting timeout value </summary>
        internal const int TRANSFER_THREAD_STARTING_TIMEOUT_VALUE   =  200; // (ms)
        /// <summary>Capturing starting timeout value</summary>
        internal const int CAPTURING_STARTING_TIMEOUT_VALUE         = 400; // (ms)
        /// <summary>Capturing stopping timeout value</summary>
        internal const int CAPTURING_STOPPING_TIMEOUT_VALUE         = 400; // (ms)

        /// <summary> Firmware image max memory size </summary>
        internal const int FIRMWARE_IMAGE_MAX_SIZE   =  0xFFFF;
        /// <summary>Firmware transfer endpoint timeout value </summary>
        internal const int FW_TRANSFER_ENDPOINT_TIMEOUT_VALUE = 10000; // 10sec

        /// <summary>FPGA configuration file</summary>
        internal const string FPGA_CONFIGURATION_FILE   = @"\Cometa\WavePlus\WaveplusFpga.hex";
        /// <summary>FPGA configuration file extension</summary>
        internal const string FPGA_CONFIGURATION_FILE_EXT   = ".hex";

        /// <summary> Communication test: number of bytes to write/read </summary>
        internal const int COMMUNICATION_TEST_BYTES_NUM =  10;

        // -------------------------------------------------
        // Device Command: bit masks and values
        // -------------------------------------------------

        internal const byte BIT_MASK_CH_TO_AUDIO_AMP = 0x0C;   // 00001100
        /// <summary>
        /// The CH1 and CH2 bits combine by OR into the CH1_CH2 value, 0x04 | 0x08 = 0x0C, which
        /// matches BIT_MASK_CH_TO_AUDIO_AMP.
        /// </summary>
        internal const byte BIT_MASK_CH1_TO_AUDIO_AMP = 0x04;   // 00000100
        internal const byte BIT_MASK_CH2_TO_AUDIO_AMP = 0x08;   // 00001000
        internal const byte BIT_MASK_CH1_CH2_TO_AUDIO_AMP = 0x0C;   // 00001100


        // ANALOG AUDIO SIGNAL bit masks
        internal const byte BIT_MASK_SPEAKER_ENABLED = 0x10;   // 00010000

        // SAMPLING RATE bit masks
        internal const byte BIT_MASK_SAMPLING_RATE = 0x03;   // 00000011
        /// <summary>
        /// These rate values lie inside BIT_MASK_SAMPLING_RATE (0x03), so one rate is applied by
        /// clearing the two low bits and then ORing in the chosen value.
        /// </summary>
        internal const byte BIT_MASK_SAMPLING_RATE_500HZ   =  0x00;   // 00000000
        internal const byte BIT_MASK_SAMPLING_RATE_1000HZ  =  0x01;   // 00000001
        internal const byte BIT_MASK_SAMPLING_RATE_2000HZ  =  0x02;   // 00000010
        internal const byte BIT_MASK_SAMPLING_RATE_4000HZ  =  0x03;   // 00000011

        // SENSOR_LED_COMMAND bit masks
        internal const byte BIT_MASK_SENSOR_LED_CMD  = 0x80;   // 10000000

        // SENSOR_CHECK_CMD bit masks
        internal const byte BIT_MASK_SENSOR_CHECK_CMD  = 0x20;   // 00100000

        // SENSOR_OFFSET_CMD bit masks
        internal const byte BIT_MASK_SENSOR_OFFSET_CMD  = 0x04;   // 00000100

        // SENSOR_START_RECORDING_CMD bit masks
        internal const byte BIT_MASK_SENSOR_START_RECORDING_CMD  = 0x40;   // 01000000

        // SENSOR_STOP_RECORDING_CMD bit masks
        internal const byte BIT_MASK_SENSOR_STOP_RECORDING_CMD  = 0x20;   // 00100000

        // SENSOR_CLEAR_MEMORY_CMD bit masks
        internal const byte BIT_MASK_SENSOR_CLEAR_MEMORY_CMD  = 0x40;   // 01000000

        // SENSOR_READ_MEMORY_CMD bit masks
        internal const byte BIT_MASK_SENSOR_READ_MEMORY_CMD  = 0x80;   // 10000000

        // SENSOR_ENABLE_MEMORY_CMD bit masks
        internal const byte BIT_MASK_SENSOR_ENABLE_MEMORY_CMD = 0x10;   // 00010000

        // SENSOR_START_RECORDING_CMD DONE bit masks
        internal const byte BIT_MASK_SENSOR_START_RECORDING_CMD_DONE  = 0x01;   // 00000001

        // SENSOR_STOP_RECORDING_CMD DONE bit masks
        internal const byte BIT_MASK_SENSOR_STOP_RECORDING_CMD_DONE  = 0x02;   // 00000010

        // SENSOR_ENABLE_MEMORY_CMD DONE bit masks
        internal const byte BIT_MASK_SENSOR_ENABLE_MEMORY_CMD_DONE = 0x04;   // 00000100

        // SENSOR_FORMAT_MEMORY_CMD bit masks
        internal const byte BIT_MASK_SENSOR_FORMAT_MEMORY_CMD  = 0x01;   // 00000001

        // SENSOR_CALIBRATE_IMU_CMD bit masks
        internal const byte BIT_MASK_SENSOR_CALIBRATE_IMU_CMD  = 0x40;   // 01000000

        // SENSOR_STORECALIBRATE_IMU_CMD bit masks 
        internal const byte BIT_MASK_SENSOR_CALIBRATE_GYRO_CMD = 0x01;   // 00000001

        // SENSOR_SAVE_MP_STATUS_CMD bit masks
        internal const byte BIT_MASK_SENSOR_SAVE_MP_STATUS_CMD = 0x02;   // 00000010

        // SENSOR_IMU_DATA_TYPE_RAW bit masks
        internal const byte BIT_MASK_SENSOR_IMU_DATA_TYPE_RAW  = 0x10;   // 00010000

        // SENSOR_IMU_MAGNETOMETER_DISABLED bit masks
        internal const byte BIT_MASK_SENSOR_IMU_MAGNETOMETER_DISABLED  = 0x20;   // 00100000

        // DEVICE_CHANGE_RF_CHAN bit masks (FW3)
        internal const byte BIT_MASK_DEVICE_CHANGE_RF_CHAN  = 0x80;  // 10000000

        // SENSOR_CHANGE_RF_CHAN bit masks (FW6)
        internal const byte BIT_MASK_SENSOR_CHANGE_RF_CHAN = 0x08;   // 00001000

        // Radio channel ID
        internal const byte BIT_MASK_RF_CHAN_7 = 0x00;
        /// <summary>
        /// The channel numbering runs backwards against the value: channel n is written as 7 - n,
        /// so RF_CHAN_7 is 0 and RF_CHAN_0 is 7.
        /// </summary>
        internal const byte BIT_MASK_RF_CHAN_6 = 0x01;
        internal const byte BIT_MASK_RF_CHAN_5 = 0x02;
        internal const byte BIT_MASK_RF_CHAN_4 = 0x03;
        internal const byte BIT_MASK_RF_CHAN_3 = 0x04;
        internal const byte BIT_MASK_RF_CHAN_2 = 0x05;
        internal const byte BIT_MASK_RF_CHAN_1 = 0x06;
        internal const byte BIT_MASK_RF_CHAN_0 = 0x07;

        //
        // Individual defines for each command
        //
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_RAW_DATA            = 0x30; // 00110000  (Acqs accel(16 bit), gyro(16 bit), magn(16 bit)
        /// <summary>
        /// These acquisition types differ only in the high nibble, so the low nibble stays free for
        /// other command bits.
        /// </summary>
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_FUSED_9X_DATA       = 0x40; // 01000000  (Acqs accel(16 bit), gyro(16 bit), magn(16 bit), fusion(32 bit))
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_FUSED_6X_DATA       = 0x50; // 01010000  (Acqs accel(16 bit), gyro(16 bit), fusion(32 bit))
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_FUSED_9X_DATA_LP    = 0x60; // 01100000  (Acqs accel(16 bit), gyro(16 bit), magn(16 bit), fusion(32 bit)) @50Hz output rate
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_FUSED_6X_DATA_LP    = 0x70; // 01110000  (Acqs accel(16 bit), gyro(16 bit), fusion(32 bit)) @50Hz output rate
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_MIXED_6X_DATA       = 0x80; // 10000000  (Acqs accel(19 bit), gyro(19 bit)   
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_NO_DATA             = 0x90; // 10010000  (Acqs no data, only send EMG data)

        /// <summary>
        /// The values 0xA0 and 0xB0 are not defined in this series, so the calibration type comes
        /// straight after 0x90 at 0xC0.
        /// </summary>
        internal const byte BIT_MASK_SENSOR_IMU_ACQ_TYPE_CALIBRATION_DATA    = 0xC0;  // 11000000 (Acqs with no data, to calibrate the IMU)

        // Status bit masks
        //
        internal const int BIT_MASK_SENSOR_DATA_RECEIVED_OR_SET    = 0x0010;  // 0000 0000 0001 0000
        /// <summary>
        /// This is the bitwise complement of the RECEIVED_OR_SET mask in 16 bits, 0x0010 ^ 0xFFFF =
        /// 0xFFEF; AND with it to clear the same bit.
        /// </summary>
        internal const int BIT_MASK_SENSOR_DATA_RECEIVED_AND_CLEAR = 0xFFEF;  // 1111 1111 1110 1111

        /// <summary> Sensor Memory Command  Requests Period (msec)</summary>
        internal const int SENSOR_MEMORY_CMD_REQ_PERIOD_ms = 1000;

        //-----------------------------------------------
        //   Memory Parameters
        //-----------------------------------------------

        // SENSOR_MEMORY_HEADER_DATA_BEGIN_MARKER (0xFFFF for EMG Analog, and 0x0000 for Inertial)
        internal const ushort SENSOR_MEMORY_EMG_ANALOG_HEADER_DATA_BEGIN_MARKER    = 0xFFFF;   // vers 2.0
        /// <summary>
        /// EMG analog and inertial sensors use different begin markers, so a parser has to know the
        /// sensor kind before it can find the header.
        /// </summary>
        internal const ushort SENSOR_MEMORY_INERTIAL_HEADER_DATA_BEGIN_MARKER      = 0x0000;

        // SENSOR_MEMORY_HEADER_DATA_END_MARKER
        internal const ushort SENSOR_MEMORY_HEADER_DATA_END_MARKER        = 0x00AA;   // vers 2.0

        // SENSOR_MEMORY_TRIAL_SEPARATOR_MARKER (0xFFFF for EMG Analog and 0x0000 for Inertial)
        internal const ushort SENSOR_MEMORY_EMG_ANALOG_TRIAL_SEPARATOR_MARKER   = 0xFFFF;      // vers 2.0
        /// <summary>
        /// The inertial trial separator is 0x0000, the same value as the device packet sync word.
        /// </summary>
        internal const ushort SENSOR_MEMORY_INERTIAL_TRIAL_SEPARATOR_MARKER     = 0x0000;

        // SENSOR_MEMORY_HEADER_DATA_SEPARATOR_MARKER
        internal const ushort SENSOR_MEMORY_HEADER_DATA_SEPARATOR_MARKER  = 0x00F0;         // vers 2.0
        /// <summary>
        /// Any of these three marker values in a header info field means the data is not available.
        /// </summary>
        internal const ushort SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER1 = 0x00FE; // vers 2.0
        internal const ushort SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER2 = 0x00FF; // vers 2.0
        internal const ushort SENSOR_MEMORY_HEADER_INFO_DATA_NOT_AVAILABLE_MARKER3 = 0x00FD;

        // SENSOR_MEMORY_HEADER_USED_SIZE_BYTE
        internal const int SENSOR_MEMORY_HEADER_USED_SIZE_BYTE            = 0xE0;    // 0000 0000 1110 0000

        // SENSOR_MEMORY_SKIPPED_BYTES_FROM_HEADER_BIGINNING
        internal const int SENSOR_MEMORY_EMG_ANALOG_SKIPPED_BYTES_FROM_HEADER_BIGINNING_ISSUE_FIXED  = 446; // syncword = 0x0000
        /// <summary>
        /// The skip is 2 bytes shorter (446) when the sync word is 0x0000, and 448 when it is
        /// 0xFFFF.
        /// </summary>
        internal const int SENSOR_MEMORY_EMG_ANALOG_SKIPPED_BYTES_FROM_HEADER_BIGINNING              = 448; // syncword = 0xFFFF
        internal const int SENSOR_MEMORY_INERTIAL_SKIPPED_BYTES_FROM_HEADER_BIGINNING                = 448;
        /// <summary>
        /// The header ends at offset 10, just after the saved-trials field at offset 9.
        /// </summary>
        internal const int SENSOR_MEMORY_HEADER_DATA_END_OFFSET                                      =  10;

        //
        //  Sensor Memory Offsets
        //
        internal const int SENSOR_MEMORY_HEADER_SAVED_TRIALS_NUMBER_OFFSET = 9;
        /// <summary>
        /// The page, sector and segment fields sit at odd offsets, one after each separator at 2,
        /// 4, 6 and 8.
        /// </summary>
        internal const int SENSOR_MEMORY_HEADER_CURR_SEGMENT_OFFSET       = 7;
        internal const int SENSOR_MEMORY_HEADER_CURR_SECTOR_OFFSET        = 5;
        internal const int SENSOR_MEMORY_HEADER_CURR_PAGE_OFFSET          = 3;
        
        /// <summary>
        /// The separators sit at even offsets between the address fields; presumably each is
        /// expected to hold HEADER_DATA_SEPARATOR_MARKER.
        /// </summary>
        internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_1_OFFSET   = 2;
        internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_2_OFFSET   = 4;
        internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_3_OFFSET   = 6;
        internal const int SENSOR_MEMORY_HEADER_DATA_SEPARATOR_4_OFFSET   = 8;

        /// <summary>
        /// The first trial address starts at 28 for EMG analog but at 20 for inertial, so the
        /// sensor type chooses the offset.
        /// </summary>
        internal const int SENSOR_MEMORY_FIRST_INFO_DATA_OFFSET            = 12;
        internal const int SENSOR_MEMORY_EMG_ANALOG_FIRST_TRIAL_ADDRESS_OFFSET   = 28;
        internal const int SENSOR_MEMORY_INERTIAL_FIRST_TRIAL_ADDRESS_OFFSET     = 20;
        
        /// <summary>
        /// These sizes agree with the counts below: 256 bytes per page × 256 pages = 65536 bytes
        /// per sector, × 256 sectors = 16777216 bytes per segment, × 8 segments = 134217728 bytes
        /// in total.
        /// </summary>
        internal const int SENSOR_MEMORY_BYTE_PER_SEGMENT  = 16777216; // 16Mbyte
        internal const int SENSOR_MEMORY_BYTE_PER_SECTOR   =   65536;  // 64kbyte
        internal const int SENSOR_MEMORY_BYTE_PER_PAGE     =     256;  // 0x100 page = 256byte
        internal const int SENSOR_MEMORY_TOTAL_BYTE        = 134217728;
        /// <summary>
        /// These two timeouts carry no unit here, unlike the _ms constants.
        /// </summary>
        internal const int SENSOR_MEMORY_HEADER_READING_TIMEOUT =  20;
        internal const int SENSOR_MEMORY_REMOTE_RECORDING_TIMEOUT = 30;
        /// <summary>
        /// The memory command and the general command use the same 200 ms retry delay; the maximum
        /// attempts are also the same, 5 each.
        /// </summary>
        internal const int SENSOR_MEMORY_CMD_ATTEMPTS_DELAY_ms = 200;
        internal const int SENSOR_CMD_ATTEMPTS_DELAY_ms =  200;

        /// <summary>
        /// Estimated Sensor transfer rate (byte/sec)
        /// </summary>
        internal const double SENSOR_TRANSFER_RATE_BYTE_PER_SECOND = 4571.428; //65536 bytes/ 14.336 sec = 4571.428bytes/sec


        // *************************************************
        //    Sensor Memory Parameters
        // *************************************************
        //
        // These parameters are data used by the software to read the sensor memory
        //
        // 1. Number of Data Scan Per Packet
        internal const int SENSOR_MEMORY_BYTE_PER_PACKET = 32;
        /// <summary>
        /// A 32-byte memory packet carries 14 scans, the same as SENSOR_PACKET_SAMPLES_NUMBER.
        /// </summary>
        internal const int SENSOR_MEMORY_SCAN_PER_PACKET = 14;

        // 2. Sensor Memory Address PARAMETERS
        //

        // Direct Reading (e.g., for Debug)
        //
        // First Page: 16
        // First Sector: 0
        // First Segment: 0
        //
        internal const int SENSOR_MEMORY_FIRST_DATA_PAGE    = 16;
        /// <summary>
        /// Reading starts at page 16 of sector 0 in segment 0, which leaves pages 0 to 15 for the
        /// header.
        /// </summary>
        internal const int SENSOR_MEMORY_FIRST_DATA_SECTORS = 0;
        internal const int SENSOR_MEMORY_FIRST_DATA_SEGMENT = 0;

        //2a. Sensor Memory Ranges 
        //
        // Number of Sensor Memory Segments
        internal const int SENSOR_MEMORY_SEGMENT_NUM = 8;

        //
        // Number of Sensor Memory Pages per Segment
        internal const int SENSOR_MEMORY_PAGES_PER_SEGMENT = 65536;// 0x10000
        /// <summary>
        /// 256 pages per sector × 256 sectors = 65536 pages per segment, matching
        /// PAGES_PER_SEGMENT.
        /// </summary>
        internal const int SENSOR_MEMORY_PAGES_PER_SECTOR = 256;   // 0x100
        internal const int SENSOR_MEMORY_SECTORS_PER_SEGMENT = 256;

        //
        // Sensor Memory reading time per page
        internal const int SENSOR_MEMORY_TIME_msec_PER_PAGE = 56; // ms

        //
        // Maximum Number of Sensor Memory Pages
        internal const int SENSOR_MEMORY_MAX_PAGES_NUM = 0xFF;

        //
        // Maximum Number of Sensor Memory Sectors
        internal const int SENSOR_MEMORY_MAX_SECTORS_NUM = 0xFF;

        //
        // Maximum Number of Sensor Memory Segments
        internal const int SENSOR_MEMORY_MAX_SEGMENT_NUM = 7;


        //
        // Max Trial Number
        internal const int SENSOR_MEMORY_MAX_TRIALS_NUMBER = 27; // vers. 2.0

        // Max Trial Number extended
        internal const int SENSOR_MEMORY_MAX_TRIALS_EXTENDED_NUMBER = 200;

        //
        // 3. Error Checking Constants
        //

        // Sensor Info data
        internal const int SENSOR_INFO_DATA_BYTES_NUM = 8;

        // Number of Attemps, Scan and Tolerance Sequence between Trials

        internal const int SENSOR_MEMORY_PAGES_BETWEEN_TRIALS = 50;
        /// <summary>
        /// 28 × 212 = 5936.
        /// </summary>
        internal const int SENSOR_MEMORY_SCAN_BETWEEN_SEQ_AND_SUCC_TRIAL = 5936; // 28 * 212; 

        /// <summary>
        /// Suffixes _1_2 and _1_1 pair with the header scan lengths below; the 1_2 layout has no
        /// gap before the first trial.
        /// </summary>
        internal const int SENSOR_MEMORY_SCAN_BETWEEN_HEADER_AND_FIRST_TRIAL_1_2 = 0;
        /// <summary>
        /// The 1_1 layout puts 2235 scans between the header and the first trial.
        /// </summary>
        internal const int SENSOR_MEMORY_SCAN_BETWEEN_HEADER_AND_FIRST_TRIAL_1_1 = 2235;

        /// <summary>
        /// The header is 111 scans long in the 1_2 layout and 5 scans in the 1_1 layout.
        /// </summary>
        internal const int SENSOR_MEMORY_HEADER_SCAN_LEN_1_2 = 111;

        /// <summary>
        /// Header length, 5 scans, for the 1_1 layout.
        /// </summary>
        internal const int SENSOR_MEMORY_HEADER_SCAN_LEN_1_1 = 5;

        /// <summary>
        /// Maximum retries for memory commands; each retry is spaced by
        /// SENSOR_MEMORY_CMD_ATTEMPTS_DELAY_ms.
        /// </summary>
        internal const int SENSOR_MEMORY_COMMAND_MAX_ATTEMPTS = 5;
        /// <summary>
        /// Maximum retries for general sensor commands; each retry is spaced by
        /// SENSOR_CMD_ATTEMPTS_DELAY_ms.
        /// </summary>
        internal const int SENSOR_COMMAND_MAX_ATTEMPTS  = 5;

        // Sensor USB endpoint constants ************************************************
        internal const int SENSOR_PACKET_SAMPLES_NUMBER = 14;
        /// <summary>
        /// The byte and word sizes must change together: 178 bytes = 89 sixteen-bit words.
        /// </summary>
        internal const int DEVICE_PACKET_SIZE_BYTE      =178;       //  178
        internal const int DEVICE_PACKET_SIZE_WORD      = 89;       //  89

        /// <summary>
        /// Each device packet holds a single scan.
        /// </summary>
        internal const int DEVICE_SCAN_PER_PACKET = 1;

        /// <summary>
        /// The lost-packet threshold (2000) is far higher than the valid-packet threshold (40), so
        /// dropping a sensor takes much longer than accepting it.
        /// </summary>
        internal const int SENSOR_CONSECUTIVE_LOST_PACKETS_THRESHOLD    = 2000;
        /// <summary>
        /// 40 valid packets in a row are needed before a sensor counts as receiving again.
        /// </summary>
        internal const int SENSOR_CONSECUTIVE_VALID_PACKETS_THRESHOLD   = 40;

        /// <summary> Maximum IN-CHANNELS for all sensors </summary>
        public const int MAX_DEVICE_SENSORS_NUM   = 16;   // vers2.0



        #region IKA2.0    // 6 Ott 2014

        //
        //--------------------------------------------------------------
        // Sensor Identification
        //--------------------------------------------------------------
        //
        internal const byte BIT_MASK_ALL_SENSORS_ADDRESS  = 0xE0;  // 11100000

        /// <summary>
        /// This mask is the complement of BIT_MASK_ALL_SENSORS_ADDRESS (0xE0 ^ 0xFF = 0x1F); the
        /// two split one byte between the two sensor groups.
        /// </summary>
        internal const byte BIT_MASK_ALL_FOOT_SW_SENSORS_ADDRESS  = 0x1F;  // 00011111

        //
        //--------------------------------------------------------------
        // ACC Range
        //--------------------------------------------------------------
        //
        //          - 00  = 2g
        //          - 01  = 4g
        //          - 10  = 8g
        //          - 11  = 16g
        //
        internal const byte BIT_MASK_ACCELEROMETER_FS_2G  = 0x00;
        /// <summary>
        /// The accelerometer full-scale codes are two bits wide, 0 to 3.
        /// </summary>
        internal const byte BIT_MASK_ACCELEROMETER_FS_4G  = 0x01;
        internal const byte BIT_MASK_ACCELEROMETER_FS_8G  = 0x02;
        internal const byte BIT_MASK_ACCELEROMETER_FS_16G = 0x03;

        //
        //-------------------------------------------------------
        // Gyro Range
        //-------------------------------------------------------
        //
        //          - 00  = 250 dps
        //          - 01  = 500 dps
        //          - 10  = 1000 dps
        //          - 11  = 2000 dps
        //
        internal const byte BIT_MASK_GYROSCOPE_FS_250DPS   = 0x00;
        /// <summary>
        /// The gyroscope full-scale codes are two bits wide, 0 to 3.
        /// </summary>
        internal const byte BIT_MASK_GYROSCOPE_FS_500DPS   = 0x01;
        internal const byte BIT_MASK_GYROSCOPE_FS_1000DPS  = 0x02;
        internal const byte BIT_MASK_GYROSCOPE_FS_2000DPS  = 0x03;


        /// <summary>
        /// AND with these masks to force the reserved bit to zero and leave every other bit
        /// unchanged.
        /// </summary>
        internal const byte BIT_MASK_COM4_RESERVED_D1  = 0xFD;  // 11111101, bit 1 is reserved
        internal const byte BIT_MASK_COM4_RESERVED_D3  = 0xF7;  // 11110111, bit 3 is reserved

        // Bit { b1, b2, b3} are reserved
        internal const byte BIT_MASK_COM15_RESERVED_D1  = 0xFD;  // 11111101, bit 1 is reserved
        /// <summary>
        /// Each mask clears one reserved bit; AND all three together to clear bits 1 to 3 (0xF1).
        /// </summary>
        internal const byte BIT_MASK_COM15_RESERVED_D2  = 0xFB;  // 11111011, bit 2 is reserved
        internal const byte BIT_MASK_COM15_RESERVED_D3  = 0xF7;  // 11110111, bit 3 is reserved

        #endregion
        /// <summary>
        /// IKA2.0
        /// </summary>
        internal const byte BIT_MASK_DATA_PROTOCOL_INTERNAL_STOP_TRIGGER       = 0x20;  // 00100000
        /// <summary>
        /// IKA2.0
        /// </summary>
        internal const byte BIT_MASK_DATA_PROTOCOL_EXTERNAL_STOP_TRIGGER       = 0x80;  // 10000000
        /// <summary>
        /// IKA2.0
        /// </summary>
        internal const ushort BIT_MASK_DATA_PROTOCOL_IMU_SYNC_BIT               = 0x8000;

        /// <summary>
        /// IKA2.0
        /// </summary>
        internal const int TRIGGER_FILTER_SCAN_DELAY = 28;

        /// <summary>Define the default threshold to equalize the sync channel value in order to skip it from drawing operation</summary>
        internal const int	SYNC_CHANNEL_DATA_SCAN_DELAY   = 28;

        #region MaxTrigger

        // Not significant raw sample for an IMU channel (magnetometer unit: microTesla)
        internal const float IMU_NOT_SIGNIFICANT_RAW_SAMPLE = 100000f;
        // Not significant sample for an EMG channels and their FSW
        internal const float SYNC_NOT_SIGNIFICANT_SAMPLE = -1.0e+6f;

        #endregion


        #region InitializationFunction

        /// <summary>
        /// Sets the EMG scale factor and the shared microvolt maximum from the hardware gain. Call
        /// it before converting samples, because the factor is a mutable static.
        /// </summary>
        public static void Initialize(EmgHwGain emgHwGain)
        {
            // Each case writes a pair of values that must stay consistent: the factor is
            // max/32768/1000, for example 6600/32768/1000 = 0.2014.
            switch (emgHwGain)
            {
              // Doubling the gain range to 6600 doubles the microvolts per ADC unit.
              case EmgHwGain.g_500 :
                EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT         = 0.20141601562; //  (=6.6/32768*1e3)
                SyvaVik.Common.Definitions.SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 6600;
                break;
              case EmgHwGain.g_1000 :
                EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT         = 0.10070800781; //  (=3.3/32768*1e3)
                SyvaVik.Common.Definitions.SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300;
                break;
              // Any gain value other than the two handled falls back to the 3300 settings, the
              // same values as the field's initial value.
              default:
                EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT         = 0.10070800781; //  (=3.3/32768*1e3)
                SyvaVik.Common.Definitions.SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300;
                break;
            }

        }
        #endregion

    }
}
