/*
 * Gathers the scale factors, device codes and bit masks that turn raw ADC readings into physical
 * units and handle status words. Only the EMG microvolt factor is a writable static field.
 * Initialize rewrites it, together with the shared SyvaVikConstant EMG maximum, from the hardware
 * gain.
 */
using SyvaVik.Common.Definitions;


namespace SyvaVik.Sys.B.Definitions
{   
    public static class BConstant
    {
        #region constants definition

        //sensor devices
        internal const int DEVICE_TYPE_PICOBT_4EMG = 30;
        internal const int DEVICE_TYPE_UNDEFINED = 0xff;
        internal const int DEVICE_MODE_UNDEFINED = 0xff;


        /// <summary>
        /// The full-scale ADC value of 65535 maps to 12 here and to 1200 on the next line, so the
        /// two factors differ by 100.
        /// </summary>
        internal const double FSW_CHANNEL_ADC_UNIT_TO_HUNDREDTHVOLT = 12.0 / 0xFFFF; // 1/100 volt
        internal const double FSW_CHANNEL_ADC_UNIT_TO_VOLT = 1200.0 / 0xFFFF; // volt
        internal const int FSW_TRANSDUCER_ADC_MAX_VALUE = 255;


        internal const double ACCELEROMETER_CHANNEL_ADC_UNIT_TO_G = 3.0f / 1536.0f;//Pico-IMU
        internal const double IMU_ACCELEROMETER_CHANNEL_ADC_UNIT_TO_G = 1.0 / ((1 << 15) - 1); // 1/(2^15-1) g      //VideoBT-O
        internal const double IMU_GYROSCOPE_CHANNEL_ADC_UNIT_TO_DPS = 1.0 / ((1 << 15) - 1); // VideoBT-O
        internal const double IMU_MAGNETOMETER_CHANNEL_ADC_UNIT_TO_MICROTESLA = 0.15;

        /// <summary>
        /// This is not const, so that Initialize can change it. Until then it holds the 1000-gain
        /// value, about 0.1007 µV per ADC unit.
        /// </summary>
        internal static double EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 3300.0 / (1 << 15); // 3.3mV/(2^15) === 3300μV/(2^15)
        /// <summary>
        /// This equals 32768, half of 65536.
        /// </summary>
        internal const int EMG_CHANNELS_OFFSET = (1 << 15);

        public const int MAX_DEVICE_SENSORS_NUM = 4;  //The total PicoBT that can be connected

        internal const int BIT_MASK_SENSOR_DATA_RECEIVED_OR_SET = 0x0010;  //uint32 Set bit 4: PICOBT_STATUS_SENSOR_DATA_RECEIVED 
        /// <summary>
        /// This is the bitwise complement of the bit-4 mask within 16 bits. ANDing with it clears
        /// bit 4 and keeps the other bits.
        /// </summary>
        internal const int BIT_MASK_SENSOR_DATA_RECEIVED_AND_CLEAR = 0xFFEF;
        #endregion

        public static void Initialize(EmgHwGain emgHwGain)
        {
            // g_500 doubles the range to 6600 µV, about 0.2014 µV per unit. g_1000 and any other
            // value use 3300 µV.
            switch (emgHwGain)
            {
                case EmgHwGain.g_500:
                    BConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 6600.0 / (1 << 15); // 6.6mV/(2^15) === 6600μV/(2^15)
                    SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 6600;
                    break;
                case EmgHwGain.g_1000:
                    BConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 3300.0 / (1 << 15); // 3.3mV/(2^15) === 3300μV/(2^15)
                    SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300;
                    break;
                default:
                    BConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 3300.0 / (1 << 15); // 3.3mV/(2^15) === 3300μV/(2^15)
                    SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300;//==3.3mv*1000
                    break;
            }
                
        }
    }
}
