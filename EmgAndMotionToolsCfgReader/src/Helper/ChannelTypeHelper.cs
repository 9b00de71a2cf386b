/*
 * Translates channel types to and from ushort codes 0 to 10 using the same table in both methods,
 * so a round trip returns its input. Unlike the side codes, Undefined is 3 here, not 0. Both
 * directions throw on anything outside the table.
 */
namespace EmgAndMotionToolsCfgReader.Helper
{
    using System;
    using EmgAndMotionToolsCfgReader.Definitions;

    internal static class ChannelTypeHelper
    {
        internal static ushort ConvertEnumToUShort(ChannelType value)
        {
            switch (value)
            {
                case ChannelType.Emg:
                    return 0;

                case ChannelType.Fsw:
                    return 1;

                case ChannelType.Accelerometer:
                    return 2;

                // Undefined sits in the middle of the numbering, so codes do not follow
                // declaration-style ordering. A new member needs a code above 10, added to both
                // switches as a matching pair to keep round trips intact.
                case ChannelType.Undefined:
                    return 3;

                case ChannelType.ImuGyroscope:
                    return 4;

                case ChannelType.ImuMagnetometer:
                    return 5;

                case ChannelType.Quaternion:
                    return 6;

                case ChannelType.Analog:
                    return 7;

                case ChannelType.ImuAccelerometer:
                    return 8;

                case ChannelType.VideoSync:
                    return 9;

                case ChannelType.JointAngle:
                    return 10;
            }
            // Thrown for values that are not named members, such as a cast integer.
            throw new Exception();
        }

        internal static ChannelType ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0:
                    return ChannelType.Emg;

                case 1:
                    return ChannelType.Fsw;

                case 2:
                    return ChannelType.Accelerometer;

                case 3:
                    return ChannelType.Undefined;

                case 4:
                    return ChannelType.ImuGyroscope;

                case 5:
                    return ChannelType.ImuMagnetometer;

                case 6:
                    return ChannelType.Quaternion;

                case 7:
                    return ChannelType.Analog;

                case 8:
                    return ChannelType.ImuAccelerometer;

                case 9:
                    return ChannelType.VideoSync;

                case 10:
                    return ChannelType.JointAngle;
            }
            // Any code from 11 to 65535 throws here rather than mapping to Undefined.
            throw new Exception();
        }
    }
}
