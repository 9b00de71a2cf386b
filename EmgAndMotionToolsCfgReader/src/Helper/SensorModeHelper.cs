/*
 * Converts SensorMode values to and from the ushort codes 0 to 5 and to and from display labels
 * such as "Emg + IMU". ConvertUShortToEnum reverses ConvertEnumToUShort, and ConvertStringToEnum
 * reverses ConvertEnumToString, because each pair uses the same mapping. Any input outside these
 * six cases throws a plain Exception with no message.
 */
using System;

using SyvaVik.Common.Definitions;

namespace EmgAndMotionToolsCfgReader.Helper
{
    static class SensorModeHelper
    {
        /// <summary>
        /// For example, 4 gives EMG_INERTIAL_SENSOR, while 6 or any larger value matches no case
        /// and throws.
        /// </summary>
        internal static SensorMode ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0:
                    return SensorMode.EMG_ACC_SENSOR;
                case 1:
                    return SensorMode.INERTIAL_SENSOR;
                case 2:
                    return SensorMode.ANALOG_GP_SENSOR;
                case 3:
                    return SensorMode.FSW_SENSOR;
                case 4:
                    return SensorMode.EMG_INERTIAL_SENSOR;
                case 5:
                    return SensorMode.EMG_SENSOR;
            }
            throw new Exception();
        }

        /// <summary>
        /// These codes must match ConvertUShortToEnum case by case; changing one side alone breaks
        /// the round trip.
        /// </summary>
        internal static ushort ConvertEnumToUShort(SensorMode value)
        {
            switch (value)
            {
                case SensorMode.EMG_ACC_SENSOR:
                    return 0;
                case SensorMode.INERTIAL_SENSOR:
                    return 1;
                case SensorMode.ANALOG_GP_SENSOR:
                    return 2;
                case SensorMode.FSW_SENSOR:
                    return 3;
                case SensorMode.EMG_INERTIAL_SENSOR:
                    return 4;
                case SensorMode.EMG_SENSOR:
                    return 5;
            }
            throw new Exception();
        }

        /// <summary>
        /// ConvertStringToEnum matches these exact labels, so a label edited here must be edited
        /// there too.
        /// </summary>
        internal static string ConvertEnumToString(SensorMode value)
        {
            switch (value)
            {
                case SensorMode.EMG_ACC_SENSOR:
                    return "Emg + Acc";
                case SensorMode.INERTIAL_SENSOR:
                    return "IMU";
                case SensorMode.ANALOG_GP_SENSOR:
                    return "Analog";
                case SensorMode.FSW_SENSOR:
                    return "Fsw";
                case SensorMode.EMG_INERTIAL_SENSOR:
                    return "Emg + IMU";
                case SensorMode.EMG_SENSOR:
                    return "Emg";
            }
            throw new Exception();
        }

        internal static SensorMode ConvertStringToEnum(string str)
        {
            // The == comparison is ordinal and case-sensitive, so "emg", a label with extra
            // spaces, or null matches no case and reaches the throw.
            if (str == "Emg + Acc")
                return SensorMode.EMG_ACC_SENSOR;

            if (str == "IMU")
                return SensorMode.INERTIAL_SENSOR;

            if (str == "Analog")
                return SensorMode.ANALOG_GP_SENSOR;

            if (str == "Fsw")
                return SensorMode.FSW_SENSOR;

            if (str == "Emg + IMU")
                return SensorMode.EMG_INERTIAL_SENSOR;

            if (str == "Emg")
                return SensorMode.EMG_SENSOR;

            throw new Exception();
        }
    }
}
