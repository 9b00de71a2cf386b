/*
 * Collects shared constants in one static class: custom form sizes, channel and sensor limits,
 * unit label strings and System.Drawing colours.
 */
using System.Drawing;

namespace EmgAndMotionToolsCfgReader.Definitions
{
    static class GlobalConstants
    {
        internal const int CUSTOM_FORM_TITLEBAR_HEIGHT = 26;
        internal const int CUSTOM_FORM_GRIPSIZE_WIDTH = 5;
        internal const int CUSTOM_FORM_GRIPSIZE_HEIGHT = 5;

        /// <summary>
        /// 38 equals MAX_SENSORS_NUM (36) plus MAX_INSOLES_NUM (2).
        /// </summary>
        internal const int MAX_TOT_SENSORS_NUM = 38;
        internal const int MAX_BFB_CHANNELS_NUM = 18;

        internal const int MAX_INSOLES_NUM = 2;
        internal const int ACC_GYRO_MAG_AXES = 3;

        internal const int IMU_DATA_DIM = 4;
        internal const int MAX_SENSORS_NUM = 36;
        internal const int MAX_SENSORS_OLD_NUM = 32;
        internal const int ANALOG_OUTPUTS_NUM = 40;
        internal const int INSOLES_FULL_SCALE = 800;

        internal const string UNIT_VOLT = "V";
        /// <summary>
        /// The micro sign is non-ASCII, so any text output of these labels needs an encoding that
        /// can hold it.
        /// </summary>
        internal const string UNIT_UVOLT = "μV";
        internal const string UNIT_GRAVITY = "g";
        internal const string UNIT_DEGREE_SEC = "D/s";
        internal const string UNIT_UTESLA = "μT";
        internal const string UNIT_KPASCAL = "kPa";

        /// <summary>
        /// These are static fields rather than const because Color is a struct; they are not
        /// readonly, so any code in the assembly can reassign them.
        /// </summary>
        internal static Color TransparencyKey = Color.Fuchsia;
        internal static Color DisabledLineColor = Color.FromArgb(255, 105, 105, 105);
        /// <summary>
        /// Each RGB component is one higher than in DisabledLineColor, so the two colours compare
        /// as different values.
        /// </summary>
        internal static Color DisabledLineColorM = Color.FromArgb(255, 106, 106, 106);
    }
}
