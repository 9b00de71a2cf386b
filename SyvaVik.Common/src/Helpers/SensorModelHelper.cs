/*
 * Translates sensor models between a one-byte device code, a display label and the SensorModel
 * enum, in both directions. The byte pair and the string pair are each lookup tables that must
 * mirror their partner, so a model added to one switch needs a matching case in the other. None of
 * the four methods throws. Any unknown byte, enum value or string ends up as
 * SensorModel.Undefined, code 0x00 or the label "Undefined", so bad input shows up as Undefined
 * rather than as an exception.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Helper class to invert <see cref="SensorModel"/> 
    /// from <see cref="SensorModel"/> to byte or string
    /// </summary>
    public static class SensorModelHelper
    {
        /// <summary>
        /// Convert byte to SensorModel
        /// </summary>
        /// <param name="sensorModelCode">sensorModelCode value</param>
        /// <returns>SensorModel</returns>
        public static SensorModel FromByteToSensorModel(byte sensorModelCode)
        {
            // Codes are not contiguous: 0x01, 0x05 to 0x07, 0x09, 0x0E and 0x0F have no case and
            // fall to the default.
            switch (sensorModelCode)
            {
                // This explicit 0x00 case gives the same result as the default, so the Undefined
                // code and an unknown code cannot be told apart.
                case (byte)0x00:
                    return SensorModel.Undefined;
                case (byte)0x02:
                    return SensorModel.Imu;
                case (byte)0x03:
                    return SensorModel.Mini_EmgImu;
                case (byte)0x04:
                    return SensorModel.PicoLite;
                case (byte)0x08:
                    return SensorModel.Fsw;
                case (byte)0x0A:
                    return SensorModel.Gp_Analog;
                case (byte)0x0B:
                    return SensorModel.Pico_EmgImu;
                case (byte)0x0C:
                    return SensorModel.PicoBT_Emg;
                case (byte)0x0D:
                    return SensorModel.Insole;
                case (byte)0x10:
                    return SensorModel.MiniPicoImuWavePlus;
                // For example, 0x05 becomes Undefined, and FromSensorModelToByte then returns
                // 0x00, so the original code is lost.
                default:
                    return SensorModel.Undefined;
            }
        }

        /// <summary>
        /// Convert SensorModel to byte
        /// </summary>
        /// <param name="sensorModel">sensorModel value</param>
        /// <returns>byte value</returns>
        public static byte FromSensorModelToByte(SensorModel sensorModel)
        {
            // Each code here must equal the one FromByteToSensorModel reads, so every listed model
            // round-trips; for example, Insole goes to 0x0D and back.
            switch (sensorModel)
            {
                case SensorModel.Undefined:
                    return 0x00;
                case SensorModel.Imu:
                    return 0x02;
                case SensorModel.Mini_EmgImu:
                    return 0x03;
                case SensorModel.PicoLite:
                    return 0x04;
                case SensorModel.Fsw:
                    return 0x08;
                case SensorModel.Gp_Analog:
                    return 0x0A;
                case SensorModel.Pico_EmgImu:
                    return 0x0B;
                case SensorModel.PicoBT_Emg:
                    return 0x0C;
                case SensorModel.Insole:
                    return 0x0D;
                case SensorModel.MiniPicoImuWavePlus:
                    return 0x10;
                // Enum values without a case are written as 0x00, the Undefined code.
                default:
                    return 0x00;
            }
        }

        /// <summary>
        /// Convert SensorModel to string
        /// </summary>
        /// <param name="sensorModel">sensorModel value</param>
        /// <returns>string value</returns>
        public static string FromSensorModelToString(SensorModel sensorModel)
        {
            // Labels differ from the enum member names, so they cannot be derived from ToString;
            // they exist only in this switch and its inverse.
            switch (sensorModel)
            {
                case SensorModel.Undefined:
                    return "Undefined";
                case SensorModel.Imu:
                    return "TrackX (IMU)";
                case SensorModel.Mini_EmgImu:
                    return "MiniX (Emg + IMU)";
                case SensorModel.PicoLite:
                    return "PicoLite (Emg)";
                case SensorModel.Fsw:
                    return "FootSw";
                case SensorModel.Gp_Analog:
                    return "Analog GP";
                case SensorModel.Pico_EmgImu:
                    return "PicoX (Emg + IMU)";
                case SensorModel.PicoBT_Emg:
                    return "PicoBT (Emg)";
                case SensorModel.Insole:
                    return "Insole (RF)";
                case SensorModel.MiniPicoImuWavePlus:
                    return "Wave Plus";
                // Unlisted models show as "Undefined", the same label as SensorModel.Undefined.
                default:
                    return "Undefined";
            }
        }

        /// <summary>
        /// Convert string to SensorModel
        /// </summary>
        /// <param name="sensorModelStr">sensorModelStr value</param>
        /// <returns>SensorModel</returns>
        public static SensorModel FromStringToSensorModel(string sensorModelStr)
        {
            // Matching is exact and case-sensitive, so "FootSw" parses but "footsw" does not.
            switch (sensorModelStr)
            {
                case "Undefined":
                    return SensorModel.Undefined;
                case "TrackX (IMU)":
                    return SensorModel.Imu;
                case "MiniX (Emg + IMU)":
                    return SensorModel.Mini_EmgImu;
                case "PicoLite (Emg)":
                    return SensorModel.PicoLite;
                case "FootSw":
                    return SensorModel.Fsw;
                case "Analog GP":
                    return SensorModel.Gp_Analog;
                case "PicoX (Emg + IMU)":
                    return SensorModel.Pico_EmgImu;
                case "PicoBT (Emg)":
                    return SensorModel.PicoBT_Emg;
                case "Insole (RF)":
                    return SensorModel.Insole;
                case "Wave Plus":
                    return SensorModel.MiniPicoImuWavePlus;
                // Unknown labels, and a null string, which matches no case, yield Undefined
                // instead of throwing.
                default:
                    return SensorModel.Undefined;
            }
        }
    }
}
