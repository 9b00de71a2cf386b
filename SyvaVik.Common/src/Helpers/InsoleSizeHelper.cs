using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Helper class to invert InsoleSize from/to ushort
    /// </summary>
    public class InsoleSizeHelper
    {
        /// <summary>
        /// <see cref="ushort"/> to <see cref="InsoleSize"/> value
        /// </summary>
        /// <param name="value">ushort value to invert</param>
        /// <returns><see cref="InsoleSize"/> result</returns>
        public static InsoleSize ConvertUShortToEnum(ushort value)
        {
            // Code 0 explicitly means Undefined, which is also the fallback for codes above 4.
            switch (value)
            {
                case 0: return InsoleSize.Undefined;
                case 1: return InsoleSize.Small;
                case 2: return InsoleSize.Medium;
                case 3: return InsoleSize.Large;
                case 4: return InsoleSize.ExtraLarge;
            }
            // Out-of-range codes do not throw here, while the reverse conversion does throw.
            return InsoleSize.Undefined; //default value;
        }

        /// <summary>
        /// <see cref="InsoleSize"/> to <see cref="ushort"/> value
        /// </summary>
        /// <param name="value"><see cref="InsoleSize"/> value to invert</param>
        /// <returns>ushort result</returns>
        public static ushort ConvertEnumToUShort(InsoleSize value)
        {
            // The same 0 to 4 codes are used as the 3-bit size field in
            // InsoleStateHelper.GetInsoleState.
            switch (value)
            {
                case InsoleSize.Undefined: return 0;
                case InsoleSize.Small: return 1;
                case InsoleSize.Medium: return 2;
                case InsoleSize.Large: return 3;
                case InsoleSize.ExtraLarge: return 4;
            }
            // Only an enum value outside the five listed throws.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongInsoleSize);
        }
    }
}
