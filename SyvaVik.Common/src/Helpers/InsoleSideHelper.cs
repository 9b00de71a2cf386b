using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Helper class to invert InsoleSide from/to ushort
    /// </summary>
    public class InsoleSideHelper
    {
        /// <summary>
        /// <see cref="ushort"/> to <see cref="InsoleSide"/> value
        /// </summary>
        /// <param name="value">ushort value to invert</param>
        /// <returns><see cref="InsoleSide"/> result</returns>
        public static InsoleSide ConvertUShortToEnum(ushort value)
        {
            // Any code other than 0 or 1 maps to Undefined instead of throwing.
            switch (value)
            {
                case 0: return InsoleSide.Left;
                case 1: return InsoleSide.Right;
                default: return InsoleSide.Undefined;
            }
        }

        /// <summary>
        /// <see cref="InsoleSide"/> to <see cref="ushort"/> value
        /// </summary>
        /// <param name="value"><see cref="InsoleSide"/> value to invert</param>
        /// <returns>ushort result</returns>
        public static ushort ConvertEnumToUShort(InsoleSide value)
        {
            // Every side other than Left or Right, Undefined included, encodes as 2, and 2 decodes
            // back to Undefined.
            switch (value)
            {
                case InsoleSide.Left: return 0;
                case InsoleSide.Right: return 1;
                default: return 2;
            }
        }
    }
}
