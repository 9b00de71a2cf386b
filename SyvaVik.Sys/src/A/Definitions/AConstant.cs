using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.A.Definitions
{
    public class AConstant
    {
        /// <summary>
        /// Caps the channel lists stored in ADeviceInfo.
        /// </summary>
        internal const int MAX_DEVICE_SENSORS_NUM = 32;   //max sensors supported on a device
        /// <summary>
        /// Mask 0x10 tests bit 4 of a status byte.
        /// </summary>
        internal const int BIT_MASK_SENSOR_DATA_RECEIVED_OR_SET = 0x10; //fifth bit set (counting from the right with 0-index)
        /// <summary>
        /// Marks an NI-DAQ board among device types.
        /// </summary>
        internal const int DEVICE_NI_DAQ_BOARD = 100;
        /// <summary>
        /// 255 is the byte maximum, used when the type is unknown.
        /// </summary>
        internal const int DEVICE_TYPE_UNDEFINED = 255;
        internal const int DEVICE_MODE_UNDEFINED = 255;

        public static void Initialize(EmgHwGain emgHwGain)
        {
            switch (emgHwGain)
            {
                case EmgHwGain.g_500:         //0
                    break;
                case EmgHwGain.g_1000:        //1
                    break;
            }
        }
    }
}
