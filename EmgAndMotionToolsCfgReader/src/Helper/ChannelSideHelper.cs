/*
 * Translates channel sides to and from ushort codes 0 to 2, and the two methods are inverses for
 * those three codes.
 */
namespace EmgAndMotionToolsCfgReader.Helper
{
    using System;
    using EmgAndMotionToolsCfgReader.Definitions;

    internal static class ChannelSideHelper
    {
        internal static ushort ConvertEnumToUShort(ChannelSide value)
        {
            switch (value)
            {
                case ChannelSide.Undefined:
                    return 0;

                case ChannelSide.Right:
                    return 1;

                case ChannelSide.Left:
                    return 2;
            }
            // Reached only by values outside the three named members, such as an integer cast to
            // ChannelSide.
            throw new Exception();
        }

        internal static ChannelSide ConvertUShortToEnum(ushort value)
        {
            switch (value)
            {
                case 0:
                    return ChannelSide.Undefined;

                case 1:
                    return ChannelSide.Right;

                case 2:
                    return ChannelSide.Left;
            }
            // Unknown codes such as 7 fall back to Undefined instead of throwing, unlike the
            // enum-to-code direction.
            return ChannelSide.Undefined;
        }
    }
}
