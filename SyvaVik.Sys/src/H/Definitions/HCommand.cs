/*
 * Internal single-byte command codes, with values in 176–178 and 208–235, not declared in numeric
 * order; 211, 212 and 232 are unused in the upper range.
 */
namespace SyvaVik.Sys.H.Definitions
{
    internal static class HCommand
    {
        /// <summary>
        /// Every PCommand code except CMD_SET_SAMPLING_RATE (211) appears here with the same name
        /// and value.
        /// </summary>
        internal const byte CMD_GET_DEVICE_INFO = 208;
        internal const byte CMD_SET_DEVICE_INFO = 209;
        internal const byte CMD_EXT_FIFO_RESET_EN = 213;
        internal const byte CMD_EXT_FIFO_RESET_DI = 214;
        internal const byte CMD_INT_TRIGGER_ON = 215;
        internal const byte CMD_INT_TRIGGER_OFF = 216;
        internal const byte CMD_COMMUNICATION_TEST = 217;
        internal const byte CMD_EXT_TRIGGER_OUT_EN = 218;
        internal const byte CMD_EXT_TRIGGER_IN_EN = 219;
        internal const byte CMD_INT_SYNC_OUT_EN = 220;
        internal const byte CMD_EXT_SYNC_IN_EN = 221;
        internal const byte CMD_CONFIGURE_FPGA = 222;
        internal const byte CMD_GET_FPGA_CONFIGURED_FLAG = 223;
        internal const byte CMD_CHANGE_DEVICE_RF_CHANNEL = 225;
        internal const byte CMD_CONFIGURE_ANALOG_OUTPUTS = 226;
        internal const byte CMD_ENABLE_DEVICE_WIFI = 230;
        internal const byte CMD_DISABLE_DEVICE_WIFI = 231;
        internal const byte CMD_SET_DEVICE_DMA_BUFFER_SIZE = 233;
        /// <summary>
        /// Declared out of numeric order: 210 and 224 belong to the 208–224 block shared with
        /// PCommand.
        /// </summary>
        internal const byte CMD_CONFIGURE_SENSOR = 210;
        internal const byte CMD_GET_SENSOR_CMD_REPORT = 224;
        internal const byte CMD_SET_SENSOR_MEMORY_TRIAL_ID = 228;
        internal const byte CMD_DISABLE_SENSOR_WIFI = 229;
        internal const byte CMD_GET_SENSOR_MEMORY_STATUS = 227;
        internal const byte CMD_GET_SENSOR_ID = 234;
        internal const byte CMD_GET_DEVICE_RF_CHANNEL = 235;
        /// <summary>
        /// C# accepts two byte constants with the same value, so check any new code against this
        /// whole list by hand.
        /// </summary>
        internal const byte CMD_SAVE_CURRENT_CONFIGURATION = 176;
        internal const byte CMD_GET_DEVICE_CURRENT_TRIAL_ID = 177;
        internal const byte CMD_GET_SENSOR_INFO = 178;
    }
}
