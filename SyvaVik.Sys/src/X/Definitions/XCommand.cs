/*
 * Names the single-byte command codes for X devices as internal constants, visible only inside
 * this assembly, grouped by blank lines into three sets. The codes are not in numeric order and
 * nothing checks them for uniqueness, so a new constant must pick a byte not already listed. The
 * trailing comments repeat each value in decimal.
 */
namespace SyvaVik.Sys.X.Definitions
{
    static class XCommand
    {
        //  Commands
        internal const byte CMD_GET_DEVICE_INFO = 0xD0;	// 208
        internal const byte CMD_SET_DEVICE_INFO = 0xD1;	// 209
        internal const byte CMD_EXT_FIFO_RESET_EN = 0xD5;	// 213
        internal const byte CMD_EXT_FIFO_RESET_DI = 0xD6;	// 214
        internal const byte CMD_INT_TRIGGER_ON = 0xD7;	// 215
        internal const byte CMD_INT_TRIGGER_OFF = 0xD8;	// 216
        internal const byte CMD_COMMUNICATION_TEST = 0xD9;	// 217
        internal const byte CMD_EXT_TRIGGER_OUT_EN = 0xDA;	// 218
        internal const byte CMD_EXT_TRIGGER_IN_EN = 0xDB;	// 219
        internal const byte CMD_INT_SYNC_OUT_EN = 0xDC;	// 220
        internal const byte CMD_EXT_SYNC_IN_EN = 0xDD;	// 221
        internal const byte CMD_CONFIGURE_FPGA = 0xDE;	// 222
        internal const byte CMD_GET_FPGA_CONFIGURED_FLAG = 0xDF;	// 223
        internal const byte CMD_CHANGE_DEVICE_RF_CHANNEL = 0xE1;    // 225
        internal const byte CMD_CONFIGURE_ANALOG_OUTPUTS = 0xE2;    // 226
        internal const byte CMD_ENABLE_DEVICE_WIFI = 0xE6;	// 230
        internal const byte CMD_DISABLE_DEVICE_WIFI = 0xE7;	// 231
        internal const byte CMD_SET_DEVICE_DMA_BUFFER_SIZE = 0xE9;	// 233

        /// <summary>
        /// This group interleaves with the first: 0xD2 sits between 0xD1 and 0xD5, 0xE0 between
        /// 0xDF and 0xE1, and 0xE3–0xE5 between 0xE2 and 0xE6.
        /// </summary>
        internal const byte CMD_CONFIGURE_SENSOR = 0xD2;	// 210
        internal const byte CMD_GET_SENSOR_CMD_REPORT = 0xE0;    // 224
        internal const byte CMD_SET_SENSOR_MEMORY_TRIAL_ID = 0xE4;	// 228
        internal const byte CMD_DISABLE_SENSOR_WIFI = 0xE5;  // 229
        internal const byte CMD_GET_SENSOR_MEMORY_STATUS = 0xE3;	// 227
        internal const byte CMD_GET_SENSOR_ID = 0xEA; // 234
        internal const byte CMD_GET_DEVICE_RF_CHANNEL = 0xEB; // 235

        /// <summary>
        /// A separate 0xB0–0xB2 range, below every other code here.
        /// </summary>
        internal const byte CMD_SAVE_CURRENT_CONFIGURATION = 0xB0;  // 176
        internal const byte CMD_GET_DEVICE_CURRENT_TRIAL_ID = 0xB1; // 177
        internal const byte CMD_GET_SENSOR_INFO = 0xB2; // 178
    }
}
