using System;

using SyvaVik.Common.Definitions;

namespace EmgAndMotionToolsCfgReader.Helper
{
    /// <summary>
    /// Keeps the stored ushort codes, the display strings and SensorMode in step. A mode added to
    /// one converter must be added to all four.
    /// </summary>
    static class SensorModeHelper
    {
        /// <summary>
        /// Maps a stored code to its mode. For example, 4 gives EmgImu. Any code above 5 throws, so
        /// an unknown mode stops the read instead of falling back to a default.
        /// </summary>
        internal static SensorMode ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0:
                    return SensorMode.EmgAccelerometer;
                case 1:
                    return SensorMode.Imu;
                case 2:
                    return SensorMode.Analog;
                case 3:
                    return SensorMode.Fsw;
                case 4:
                    return SensorMode.EmgImu;
                case 5:
                    return SensorMode.Emg;
            }
            // Reached only for codes outside 0 to 5.
            throw new Exception();
        }

        /// <summary>
        /// Exact inverse of ConvertUShortToEnum. Changing a number here changes what every stored
        /// file means.
        /// </summary>
        internal static ushort ConvertEnumToUShort(SensorMode value)
        {
            switch (value)
            {
                case SensorMode.EmgAccelerometer:
                    return 0;
                case SensorMode.Imu:
                    return 1;
                case SensorMode.Analog:
                    return 2;
                case SensorMode.Fsw:
                    return 3;
                case SensorMode.EmgImu:
                    return 4;
                case SensorMode.Emg:
                    return 5;
            }
            throw new Exception();
        }

        /// <summary>
        /// The text returned here is the only text ConvertStringToEnum accepts back, so edit both
        /// together.
        /// </summary>
        internal static string ConvertEnumToString(SensorMode value)
        {
            switch (value)
            {
                case SensorMode.EmgAccelerometer:
                    return "Emg + Acc";
                case SensorMode.Imu:
                    return "IMU";
                case SensorMode.Analog:
                    return "Analog";
                case SensorMode.Fsw:
                    return "Fsw";
                case SensorMode.EmgImu:
                    return "Emg + IMU";
                case SensorMode.Emg:
                    return "Emg";
            }
            throw new Exception();
        }

        /// <summary>
        /// Comparison is exact and case sensitive. "imu" or "Emg+Acc" throws, and so do null and
        /// the empty string.
        /// </summary>
        internal static SensorMode ConvertStringToEnum(string str)
        {
            if (str == "Emg + Acc")
                return SensorMode.EmgAccelerometer;

            if (str == "IMU")
                return SensorMode.Imu;

            if (str == "Analog")
                return SensorMode.Analog;

            if (str == "Fsw")
                return SensorMode.Fsw;

            if (str == "Emg + IMU")
                return SensorMode.EmgImu;

            if (str == "Emg")
                return SensorMode.Emg;

            throw new Exception();
        }
    }
}
