/*
 * Internal single-byte command codes from 208 to 224, with 212 unused.
 */
namespace SyvaVik.Sys.P.Definitions
{
    internal static class PCommand
    {
        internal const byte CMD_GET_DEVICE_INFO = 208;
        internal const byte CMD_SET_DEVICE_INFO = 209;
        internal const byte CMD_CONFIGURE_SENSOR = 210;
        /// <summary>
        /// The only code here with no HCommand counterpart; every other constant matches HCommand
        /// in both name and value.
        /// </summary>
        internal const byte CMD_SET_SAMPLING_RATE = 211;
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
        internal const byte CMD_GET_SENSOR_CMD_REPORT = 224;
    }
}
