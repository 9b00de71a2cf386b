/*
 * Translates InsoleRfAcqType values to and from a numeric code and a display string. The ushort
 * pair and the string pair must stay in step: each of the five modes has one code, 0 to 4, and one
 * exact label. Numeric conversion falls back to Insole_100Hz or 0 for anything unknown. String
 * conversion instead throws a DaqDeviceException with WrongInsoleAcqType.
 */
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Helpers
{
    public class InsoleRfAcqTypeHelper
    {
        /// <summary>
        /// Unknown codes do not fail: 7 becomes Insole_100Hz, which ConvertEnumToUShort turns into
        /// 0, so an out-of-range code does not survive a round trip.
        /// </summary>
        public static InsoleRfAcqType ConvertUShortToEnum(ushort value)
        {
            InsoleRfAcqType inst;
            switch (value)
            {
                case 0:
                    inst = InsoleRfAcqType.Insole_100Hz;
                    break;
                case 1:
                    inst = InsoleRfAcqType.InsoleHighRes_100Hz;
                    break;
                case 2:
                    inst = InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz;
                    break;
                case 3:
                    inst = InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz;
                    break;
                case 4:
                    inst = InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz;
                    break;
                default:
                    inst = InsoleRfAcqType.Insole_100Hz;
                    break;
            }
            return inst;
        }

        /// <summary>
        /// The default branch covers enum values outside the five named modes, such as a cast
        /// integer, and maps them to 0 rather than throwing.
        /// </summary>
        public static ushort ConvertEnumToUShort(InsoleRfAcqType value)
        {
            ushort inst;
            switch (value)
            {
                case InsoleRfAcqType.Insole_100Hz:
                    inst = 0;
                    break;
                case InsoleRfAcqType.InsoleHighRes_100Hz:
                    inst = 1;
                    break;
                case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                    inst = 2;
                    break;
                case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                    inst = 3;
                    break;
                case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                    inst = 4;
                    break;
                default:
                    inst = 0;
                    break;
            }
            return inst;
        }

        /// <summary>
        /// Labels must match ConvertStringToEnum character for character, since that method
        /// compares exact strings; changing one text here without the other breaks parsing.
        /// </summary>
        public static string ConvertEnumToString(InsoleRfAcqType value)
        {
            string str;
            switch (value)
            {
                case InsoleRfAcqType.Insole_100Hz:
                    str = "Insole 100Hz";
                    break;
                case InsoleRfAcqType.InsoleHighRes_100Hz:
                    str = "Insole HighRes 100Hz";
                    break;
                case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                    str = "Insole 100Hz RawAccGyro 500Hz";
                    break;
                case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                    str = "Insole 100Hz Fused6xData 400Hz";
                    break;
                case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                    str = "Insole 100Hz Mixed6xData 200Hz";
                    break;

                // Undefined enum values are rejected here, unlike in ConvertEnumToUShort, which
                // maps them to 0.
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongInsoleAcqType);
            }
            return str;
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive, so "insole 100Hz" or a label with extra spaces
        /// throws; a null string also reaches the default branch and throws.
        /// </summary>
        public static InsoleRfAcqType ConvertStringToEnum(string str)
        {
            InsoleRfAcqType inst;
            switch (str)
            {
                case "Insole 100Hz":
                    inst = InsoleRfAcqType.Insole_100Hz;
                    break;
                case "Insole HighRes 100Hz":
                    inst = InsoleRfAcqType.InsoleHighRes_100Hz;
                    break;
                case "Insole 100Hz RawAccGyro 500Hz":
                    inst = InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz;
                    break;
                case "Insole 100Hz Fused6xData 400Hz":
                    inst = InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz;
                    break;
                case "Insole 100Hz Mixed6xData 200Hz":
                    inst = InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz;
                    break;
                default:
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongInsoleAcqType);
            }
            return inst;
        }
    }
}
