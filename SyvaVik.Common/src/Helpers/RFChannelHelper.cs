/*
 * Maps the fourteen channels RFChannel_0 to RFChannel_13 to a numeric code and a display label,
 * and back again. Each code equals the channel number, so RFChannel_7 becomes 7 and 7 becomes
 * RFChannel_7, and each label is "RF Channel " followed by that number. The numeric pair never
 * throws and falls back to channel 0. The string pair throws DaqDeviceException with
 * parameter-conversion errors, so the same bad input behaves differently depending on which pair a
 * caller uses.
 */
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Helper class to invert RFChannel from/to byte or string
    /// </summary>
    public static class RFChannelHelper
    {
        /// <summary>
        /// To invert <see cref="RFChannel"/> to <see cref="byte"/> value
        /// </summary>
        /// <param name="rfChannel"><see cref="RFChannel"/> value</param>
        /// <returns><see cref="byte"/> result</returns>
        public static byte ConvertEnumToUShort(RFChannel rfChannel)
        {
            // Despite the method name, the result is a byte; every listed channel fits in it
            // because the largest code is 13.
            switch (rfChannel)
            {
                case RFChannel.RFChannel_0: return 0;
                case RFChannel.RFChannel_1: return 1;
                case RFChannel.RFChannel_2: return 2;
                case RFChannel.RFChannel_3: return 3;
                case RFChannel.RFChannel_4: return 4;
                case RFChannel.RFChannel_5: return 5;
                case RFChannel.RFChannel_6: return 6;
                case RFChannel.RFChannel_7: return 7;
                case RFChannel.RFChannel_8: return 8;
                case RFChannel.RFChannel_9: return 9;
                case RFChannel.RFChannel_10: return 10;
                case RFChannel.RFChannel_11: return 11;
                case RFChannel.RFChannel_12: return 12;
                case RFChannel.RFChannel_13: return 13;
            }
            // Any value outside the fourteen cases, such as an undefined cast of the enum, returns
            // 0, which cannot be told apart from RFChannel_0 afterwards.
            return 0;
        }

        /// <summary>
        /// To invert <see cref="byte"/> to <see cref="RFChannel"/> value
        /// </summary>
        /// <param name="value"><see cref="byte"/> value</param>
        /// <returns><see cref="RFChannel"/> result</returns>
        public static RFChannel ConvertUShortToEnum(byte value)
        {
            // Accepts a byte despite the name; inputs 0 to 13 round-trip through
            // ConvertEnumToUShort unchanged.
            switch (value)
            {
                case 0: return RFChannel.RFChannel_0;
                case 1: return RFChannel.RFChannel_1;
                case 2: return RFChannel.RFChannel_2;
                case 3: return RFChannel.RFChannel_3;
                case 4: return RFChannel.RFChannel_4;
                case 5: return RFChannel.RFChannel_5;
                case 6: return RFChannel.RFChannel_6;
                case 7: return RFChannel.RFChannel_7;
                case 8: return RFChannel.RFChannel_8;
                case 9: return RFChannel.RFChannel_9;
                case 10: return RFChannel.RFChannel_10;
                case 11: return RFChannel.RFChannel_11;
                case 12: return RFChannel.RFChannel_12;
                case 13: return RFChannel.RFChannel_13;
            }
            // Any other byte, for example 14 or 255, yields RFChannel_0 rather than an error, so
            // 14 converted back gives 0.
            return RFChannel.RFChannel_0;
        }

        /// <summary>
        /// To invert <see cref="RFChannel"/> to string
        /// </summary>
        /// <param name="rfChannel"><see cref="RFChannel"/> value</param>
        /// <returns>string result</returns>
        public static string ConvertEnumToString(RFChannel rfChannel)
        {
            // Labels must stay identical to those in ConvertStringToEnum, otherwise a label
            // produced here no longer parses there.
            switch (rfChannel)
            {
                case RFChannel.RFChannel_0: return "RF Channel 0";
                case RFChannel.RFChannel_1: return "RF Channel 1";
                case RFChannel.RFChannel_2: return "RF Channel 2";
                case RFChannel.RFChannel_3: return "RF Channel 3";
                case RFChannel.RFChannel_4: return "RF Channel 4";
                case RFChannel.RFChannel_5: return "RF Channel 5";
                case RFChannel.RFChannel_6: return "RF Channel 6";
                case RFChannel.RFChannel_7: return "RF Channel 7";
                case RFChannel.RFChannel_8: return "RF Channel 8";
                case RFChannel.RFChannel_9: return "RF Channel 9";
                case RFChannel.RFChannel_10: return "RF Channel 10";
                case RFChannel.RFChannel_11: return "RF Channel 11";
                case RFChannel.RFChannel_12: return "RF Channel 12";
                case RFChannel.RFChannel_13: return "RF Channel 13";
            }
            // Unlisted enum values throw with WrongRFChannel, unlike the numeric conversion above,
            // which returns 0.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongRFChannel);
        }

        /// <summary>
        /// To invert <see cref="string"/> to <see cref="RFChannel"/> value
        /// </summary>
        /// <param name="str"><see cref="string"/> value</param>
        /// <returns><see cref="RFChannel"/> result</returns>
        public static RFChannel ConvertStringToEnum(string str)
        {
            // Matching is exact and case-sensitive: "rf channel 3" or "RF Channel 03" match no
            // case, and a null string also matches no case and reaches the throw below.
            switch (str)
            {
                case "RF Channel 0": return RFChannel.RFChannel_0;
                case "RF Channel 1": return RFChannel.RFChannel_1;
                case "RF Channel 2": return RFChannel.RFChannel_2;
                case "RF Channel 3": return RFChannel.RFChannel_3;
                case "RF Channel 4": return RFChannel.RFChannel_4;
                case "RF Channel 5": return RFChannel.RFChannel_5;
                case "RF Channel 6": return RFChannel.RFChannel_6;
                case "RF Channel 7": return RFChannel.RFChannel_7;
                case "RF Channel 8": return RFChannel.RFChannel_8;
                case "RF Channel 9": return RFChannel.RFChannel_9;
                case "RF Channel 10": return RFChannel.RFChannel_10;
                case "RF Channel 11": return RFChannel.RFChannel_11;
                case "RF Channel 12": return RFChannel.RFChannel_12;
                case "RF Channel 13": return RFChannel.RFChannel_13;
            }
            // Failure reports WrongRFChannelName, a different error code from the one
            // ConvertEnumToString uses, so callers can tell a bad label from a bad enum value.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongRFChannelName);
        }
    }

}
