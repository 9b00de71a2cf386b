namespace SyvaVik.Common.Definitions
{
    // Constants
    public static class SyvaVikConstant
    {
        // Public constants
        public const int DEVICE_MASTER_MASTERSLAVE_REQ = 0;  // indica Master in sistema (1 Master + N Slave), devo attendere che anche i Slave siano pronti prima di partire dopo START_ACQ
        /// <summary>
        /// Master, slave and none request codes are 0 to 3 with no gaps, so they can double as an
        /// index.
        /// </summary>
        public const int DEVICE_SLAVE_MASTERSLAVE_REQ = 1;   // indica Slave in sistema (1 Master + N Slave), devono tutti comunicare pronti al Master prima che quest'ultimo riceva START_ACQ
        public const int DEVICE_SLAVE_REQ = 2;   // indica Slave in sistema (Master + Slave), Master attende pronto di tutti i Slave dopo START_ACQ
        public const int DEVICE_NONE_REQ = 3;    // indica configurazione spontanea, non richiede il "Pronto" di nessun Slave

        public const int ACC_GYRO_MAG_AXES = 3;  // ASSE X-Y-Z
        /// <summary>
        /// This is kept separate from ACC_GYRO_MAG_AXES (3), so IMU arrays must not be sized with
        /// the axis count.
        /// </summary>
        public const int IMU_DATA_DIM = 4;

        //****************************************
        //***** Piede Bt/Rf mini-sensore LT ******
        //****************************************
        public const int MAX_FSW_SENSORS_NUM = 2;
        public const int FSW_TRANSDUCERS_NUM = 4;
        public const int FSW_THRESHOLDS_NUM = 4;
        /// <summary>
        /// Default for each of the FSW_THRESHOLDS_NUM thresholds.
        /// </summary>
        public const double FSW_DEFAULT_THRESHOLD_VALUE = 20;

        //**************************************
        //***** canali analogici minisensore ***
        //**************************************
        public const float FSW_CHANNEL_MAX_VALUE_VOLT = 4.0f; // [V]
        public const float ANALOG_CHANNEL_MAX_VALUE_VOLT = 3.3f; // [V]
        public const float IMU_MAGNETOMETER_CHANNEL_MAX_VALUE_MICROTESLA = 4900.0f; // [microTesla]
        /// <summary>
        /// Set above the 4900 channel maximum, so a reading beyond full scale can be told apart
        /// from one at full scale.
        /// </summary>
        public const float IMU_MAGNETOMETER_3_CHANNELS_OVERFLOW_MICROTESLA = 4912.0f; // [microTesla] SW Overflow
        /// <summary>
        /// Declared static, not const, so it can be reassigned at run time. That change affects
        /// every reader, and the value cannot appear in a constant expression or a switch label.
        /// </summary>
        public static float EMG_CHANNEL_MAX_VALUE_MICROVOLT = 3300.0f; // [microVolt]

        //**************************************
        //***** Insole Bt/Rf mini-sensor LF ****
        //**************************************
        public const float INSOLE_MAX_VALUE_PERCENT = 100.0f;
        /// <summary>
        /// Insole data runs at this fixed rate whatever the EMG and IMU rates are. For example, 1 s
        /// of insole data is 100 samples.
        /// </summary>
        public const float INSOLE_SENSOR_SAMPLING_RATE = 100.0f; // Hz

        // Sensor Trials Number
        public const int SENSOR_MEMORY_MAX_TRIALS_NUMBER = 27; // 32 - (1 calib + 1 config + 3 log)

        // Mini/pico sensors Trials Extended Number
        public const int SENSOR_MEMORY_MAX_TRIALS_EXTENDED_NUMBER = 200;

        //*************************
        //***** Device Sensor *****
        //*************************
        public const int MAX_DEVICE_SENSORS_NUM = 18;
        /// <summary>
        /// Kept separate from MAX_DEVICE_SENSORS_NUM (18), so code that sizes per-device and
        /// system-wide arrays must pick the right one.
        /// </summary>
        public const int MAX_SENSORS_NUM = 36;

        //****************************
        //***** Analog Outputs *****
        //****************************
        public const int ANALOG_OUTPUTS_NUM = 40;

        //******************************************
        //***** Internal Trigger Events Types ******
        //******************************************
        public const int REMOTE_CONTROL_INTERNAL_EVENT_TYPES_NUMBER = 6;

        // Base Units
        public const int MAX_REMOTE_CONTROLLERS_NUM = 2;

        // Analog
        public const int MAX_ANALOG_CHANNELS_NUM = 32;

        // HDs-EMG
        public const int MAX_HDsEMGs_NUM = 4;
        public const int MAX_HDsEMG_SENSORS_NUM = 32;

        // Insoles
        public const int MAX_INSOLES_NUM = 2;
        /// <summary>
        /// This count is separate from MAX_INSOLES_NUM. Per-insole and per-sensor arrays use
        /// different limits.
        /// </summary>
        public const int MAX_INSOLE_SENSORS_NUM = 64;
    }
}
