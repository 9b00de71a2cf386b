namespace SyvaVik.Sys.I.Definitions
{
    /// <summary>
    /// Protocol, buffer-layout and timing constants. Several ids share a byte value: BUFFER_INFO_ID
    /// and DATA_PACKET are both 0xDD, BUFFER_DATA_ID and INFO_PACKET are both 0xDF, and
    /// LOST_MARKER_PACKET matches PASSWORD_COMMAND at 0xAA. The meaning depends on the direction
    /// and context.
    /// </summary>
    public class IConstants
    {
        /// <value>
        /// Insole Id command argument for buffer info
        /// </value>
        internal const byte BUFFER_INFO_ID = 0xDD;
        /// <value>
        /// Insole Id command argument for buffer data
        /// </value>
        internal const byte BUFFER_DATA_ID = 0xDF;
        /// <value>
        /// Return the mask for data sample transmission or sensor setting set into the status device event parameter
        /// </value>
        internal const int BIT_MASK_SENSOR_DATA_RECEIVED_OR_SET = 0b0001_0000;
        /// <value>
        /// DEVICE TYPE INSOLEBT
        /// </value>
        internal const int DEVICE_TYPE_INSOLEBT = 30;
        /// <value>
        /// DEVICE TYPE UNDEFINED
        /// </value>
        internal const int DEVICE_TYPE_UNDEFINED = 0xFF;

        /// <value>
        /// DEVICE MODE UNDEFINED
        /// </value>
        internal const int DEVICE_MODE_UNDEFINED = 0xFF;

        /// <value>
        /// The data fifo dimension define the number of double data sensor registered
        /// </value>
        internal const int DATA_FIFO_DIM = 100;
        /// <value>
        /// The transfer thread timeout into ms
        /// </value>
        internal const int TRANSFER_THREAD_STARTING_TIMEOUT_VALUE = 1;
        /// <value>
        /// The data receiving thread when into sleep state timeout into ms
        /// </value>
        internal const int THREAD_SLEEP_WAITING_DATA_TIME = 8;
        /// <value>
        /// The time out timer for a packet sensor routine
        /// </value>
        internal const int SENSOR_PACKET_WAITING_TIME_OUT_TIMER = 200;
        /// <value>
        /// Battery level reading timeout
        /// </value>
        internal const int PARAM_BATTERY_READING_TIME = 1000;
        /// <value>
        /// WaveINS BT not significant timing for sync packet
        /// </value>
        internal const int SYNC_NOT_SIGNIFICANT_SAMPLE = 3333;

        //DEVICE PACKET///////////////////////////////////////
        //Convert ADC unit to unsigned value
        internal const int CHANNELS_OFFSET = 32768;
        //WAVEINS DEVICE ADC MAX VALUES
        internal const int ADC_MAX = 65536;
        /// <value>
        /// Buffer raw values to physical one conversion constant
        /// </value>
        internal const double INSOLE_TRANSDUCER_ADC_HR_UNIT_TO_KPA = 0.01220703125;
        /// <summary>
        /// This factor is 1/32767, so a full-scale signed reading of 32767 maps to 1.0 g.
        /// </summary>
        internal const double IMU_ACCELEROMETER_CHANNEL_ADC_UNIT_TO_G = 3.051850947599e-05;
        /// <summary>
        /// The same 1/32767 factor as the accelerometer, so full scale maps to 1.0 dps before any
        /// range scaling.
        /// </summary>
        internal const double IMU_GYROSCOPE_CHANNEL_ADC_UNIT_TO_DPS = 3.051850947599e-05;
        /// <value>
        /// Max recording in memory
        /// </value>
        internal const byte MAX_MEMORY_RECORDINGS = 48;
        /// <value>
        /// Sensor parameters memory recordings
        /// </value>
        internal const byte SENSOR_PARAMETER_MEMORY_RECORDINGS = 48;
        /// <value>
        /// Sensor parameters memory occupation reading timeout
        /// </value>
        internal const byte SENSOR_MEMORY_OCCUPATION_BATTERY_POS = 0x90;
        /// <value>
        /// Sensor memory status buffer length
        /// </value>
        internal const byte MEMORY_STATUS_HEADER_BUFFER_DIM = 0x92;
        /// <value>
        /// Memory status buffer receiving battery position
        /// </value>
        internal const byte MEMORY_BUFFER_BATTERY_POS = 146;

        /// <value>
        /// Remove IMU acc-gyr offset to the device's own offset
        /// </value>
        internal const byte REMOVE_ACC_GYRO_OFFSET_COMMAND = 1;
        /// <value>
        /// Remove gyro offset to the device's own offset
        /// </value>
        internal const byte REMOVE_GYRO_OFFSET_COMMAND = 2;
        /// <value>
        /// Data send id packet
        /// </value>
        internal const byte DATA_PACKET = 0xDD;
        /// <value>
        /// Info receiving packet
        /// </value>
        internal const byte INFO_PACKET = 0xDF;
        /// <value>
        /// Memory data receiving packet
        /// </value>
        internal const byte MEMORY_DATA_PACKET = 0xBD;
        /// <value>
        /// Memory last download receiving packet
        /// </value>
        internal const byte MEMORY_PREVIEW_ID_PACKET = 0xBE;
        /// <value>
        /// Memory acquisition preview time pack
        /// </value>
        internal const byte MEMORY_PREVIEW_TIME_PACKET = 0xBF;
        /// <value>
        /// Lost marker packet byte id
        /// </value>
        internal const byte LOST_MARKER_PACKET = 0xAA;
        /// <value>
        /// Info 2nd byte for weight transmission decodification
        /// </value>
        internal const byte INFO_POS_2 = 1;
        /// <value>
        /// Info byte for supplier activation
        /// </value>
        internal const byte INFO_BYTE = 0xA1;

        /// <value>
        /// Buffer position status
        /// </value>
        internal const int LEFT_STATUS_BUFFER_POS = 2;
        /// <summary>
        /// Each right-side position is one more than the matching left-side position, so the
        /// per-side value sits at LEFT_..._POS plus the side index.
        /// </summary>
        internal const int RIGHT_STATUS_BUFFER_POS = 3;
        /// <value>
        /// Buffer position battery level
        /// </value>
        internal const int LEFT_BATTERY_LEVEL_BUFFER_POS = 4;
        /// <summary>
        /// The battery bytes follow the status bytes: left status 2, right status 3, left battery
        /// 4, right battery 5.
        /// </summary>
        internal const int RIGHT_BATTERY_LEVEL_BUFFER_POS = 5;
        /// <value>
        /// max number of recordings
        /// </value>
        internal const int MEMORY_BUFFER_OFFSET = 2;

        /// <value>
        /// Serial communication write timeout
        /// </value>
        internal const int WRITE_TIMEOUT_DELAY_MS = 500;
        /// <value>
        /// Serial communication read status timeout
        /// </value>
        internal const int READ_STATUS_TIMEOUT_DELAY_MS = 10000;
        /// <value>
        /// Serial communication read data timeout
        /// </value>
        internal const int READ_DATA_TIMEOUT_DELAY_MS = 1000;
        /// <value>
        /// Serial communication buffer lenght
        /// </value>
        internal const int SERIAL_IO_BUFFER_LENGHT = 200;

        /// <value>
        /// Insole Ble communication lenght
        /// </value>
        # region Ble

        internal const int BLE_DATA_PACKET_EXPORT_NUM = 1;
        /// <summary>
        /// The per-packet sample counts below match their _SAMPLE_NUM twins (64, 5, 2, 4). Change
        /// both together.
        /// </summary>
        internal const int BLE_FSW_SENSOR_NUM_DATA_BYTE_LENGTH = 64;
        /// <summary>
        /// Bytes per protocol are samples times sample size. Raw is 5 x 12 = 60, mixed is 2 x 28 =
        /// 56, and fused is 4 x 16 = 64.
        /// </summary>
        internal const int IMU_SAMPLES_NUM_RAW_PROTOCOL = 5;
        internal const int IMU_SAMPLES_NUM_MIXED_PROTOCOL = 2;
        internal const int IMU_SAMPLES_NUM_FUSED_PROTOCOL = 4;
        /// <summary>
        /// The packet number uses three bytes, at positions 2 through 4, just before battery,
        /// insole info and protocol info at 5 through 7.
        /// </summary>
        internal const int BLE_DATA_PACKET_NUM_POS1 = 2;
        internal const int BLE_DATA_PACKET_NUM_POS2 = 3;
        internal const int BLE_DATA_PACKET_NUM_POS3 = 4;
        internal const int BLE_DATA_BATTERY_LEVEL = 5;
        internal const int BLE_DATA_INSOLE_INFO = 6;
        internal const int BLE_DATA_PROTOCOL_INFO = 7;
        /// <summary>
        /// IMU data starts at byte 136, which is the 8-byte header plus 2 x 64 pressure bytes: 8 +
        /// 128 = 136.
        /// </summary>
        internal const int BLE_DATA_IMU_OFFSET = 136;
        internal const int BLE_DATA_PACKET_OFFSET = 8;
        internal const int BLE_DATA_IMU_RAW_SAMPLE_BYTE_DIM = 12;
        internal const int BLE_DATA_IMU_MIXED_SAMPLE_BYTE_DIM = 28;
        internal const int BLE_DATA_IMU_FUSED_SAMPLE_BYTE_DIM = 16;

        internal const int BLE_DATA_INSOLE_SAMPLE_NUM = 64;
        internal const int BLE_DATA_RAW_SAMPLE_NUM = 5;
        internal const int BLE_DATA_MIXED_SAMPLE_NUM = 2;
        internal const int BLE_DATA_FUSED_SAMPLE_NUM = 4;
        # endregion

        /// <value>
        /// An password sent to activate the wifi supplier is required each time the device disable/enable the wifi module
        /// </value>
        internal static readonly byte[] AUTH_PASSWORD = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04 };
        /// <value>
        /// Connections steps
        /// </value>
        internal const int CONNECTIONS_STEPS = 100;

        public static void Initialize()
        {
        }
    }
}
