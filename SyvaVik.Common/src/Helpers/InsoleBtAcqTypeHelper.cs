using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Helper class to invert InsoleBtAcqType from/to ushort or string
    /// </summary>
    public class InsoleBtAcqTypeHelper
    {
        /// <summary>
        /// Invert UShort to <see cref="InsoleBtAcqType"/>
        /// </summary>
        /// <param name="value">ushort value to invert</param>
        /// <returns><see cref="InsoleBtAcqType"/> result</returns>
        public static InsoleBtAcqType ConvertUShortToEnum(ushort value)
        {
            // Unlike the other converters, an unknown code does not throw here; it silently
            // becomes Insole_100Hz.
            switch (value)
            {
                case 0: return InsoleBtAcqType.Insole_100Hz;
                case 1: return InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz;
                case 2: return InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz;
                case 3: return InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz;
            }
            // The fallback makes every ushort valid input, so a bad code reads back as code 0.
            var result = InsoleBtAcqType.Insole_100Hz; //default value
            return result;
        }

        /// <summary>
        /// Invert <see cref="InsoleBtAcqType"/> to ushort value
        /// </summary>
        /// <param name="value"><see cref="InsoleBtAcqType"/> value to invert</param>
        /// <returns>ushort result</returns>
        public static ushort ConvertEnumToUShort(InsoleBtAcqType value)
        {
            // An unmapped enum value returns 0, which is the same code Insole_100Hz uses.
            switch (value)
            {
                case InsoleBtAcqType.Insole_100Hz: return 0;
                case InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz: return 1;
                case InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz: return 2;
                case InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz: return 3;
            }
            return 0;
        }

        /// <summary>
        /// Invert <see cref="InsoleBtAcqType"/> to byte value
        /// </summary>
        /// <param name="value"><see cref="InsoleBtAcqType"/> value to invert</param>
        /// <returns>byte result</returns>
        public static byte ConvertEnumToByte(InsoleBtAcqType value)
        {
            // Same mapping as ConvertEnumToUShort, but as a byte; both tables must be kept in
            // step.
            switch (value)
            {
                case InsoleBtAcqType.Insole_100Hz: return 0;
                case InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz: return 1;
                case InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz: return 2;
                case InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz: return 3;
            }
            return 0;
        }

        /// <summary>
        /// Invert <see cref="InsoleBtAcqType"/> to string value
        /// </summary>
        /// <param name="value"><see cref="InsoleBtAcqType"/> value to invert</param>
        /// <returns>string result</returns>
        public static string ConvertEnumToString(InsoleBtAcqType value)
        {
            // Some labels drop the word Data, for example "Insole 100Hz Fused6x 400Hz", so the
            // text cannot be built from the enum name.
            switch (value)
            {
                case InsoleBtAcqType.Insole_100Hz: return "Insole 100Hz";
                case InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz: return "Insole 100Hz RawAccGyro 500Hz";
                case InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz: return "Insole 100Hz Mixed6xData 200Hz";
                case InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz: return "Insole 100Hz Fused6x 400Hz";
            }
            // Unlike the numeric conversions in this class, an unmapped value throws here.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongInsoleAcqType);
        }

        /// <summary>
        /// Invert string to <see cref="InsoleBtAcqType"/> value
        /// </summary>
        /// <param name="str">string value to invert</param>
        /// <returns><see cref="InsoleBtAcqType"/> result</returns>
        public static InsoleBtAcqType ConvertStringToEnum(string str)
        {
            // Keys must match ConvertEnumToString exactly, including the shortened labels, or a
            // round trip through text fails.
            switch (str)
            {
                case "Insole 100Hz": return InsoleBtAcqType.Insole_100Hz;
                case "Insole 100Hz RawAccGyro 500Hz": return InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz;
                case "Insole 100Hz Mixed6xData 200Hz": return InsoleBtAcqType.Insole_100Hz_Mixed6xData_200Hz;
                case "Insole 100Hz Fused6x 400Hz": return InsoleBtAcqType.Insole_100Hz_Fused6xData_400Hz;
            }
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongInsoleAcqType);
        }
    }
}
