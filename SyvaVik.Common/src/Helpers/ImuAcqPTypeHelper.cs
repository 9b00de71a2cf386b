using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Helper class to invert <see cref="ImuAcqPType"/> from/to ushort or string
    /// </summary>
    public static class ImuAcqPTypeHelper
    {
        /// <summary>
        /// Invert UShort to <see cref="ImuAcqPType"/>
        /// </summary>
        /// <param name="value">ushort value to invert</param>
        /// <returns><see cref="ImuAcqPType"/> result</returns>
        public static ImuAcqPType ConvertUShortToEnum(ushort value)
        {
            // Codes 0 to 5 are the only accepted values; any other code throws rather than falling
            // back to a default mode.
            switch (value)
            {
                case 0: return ImuAcqPType.RawAccGyroMagData_284Hz;
                case 1: return ImuAcqPType.Fused9xData_142Hz;
                case 2: return ImuAcqPType.Fused6xData_284Hz;
                case 3: return ImuAcqPType.Fused9xData_71Hz;
                case 4: return ImuAcqPType.Fused6xData_142Hz;
                case 5: return ImuAcqPType.Mixed6xData_142Hz;
            }
            // Reached only when no case matched, so an unknown numeric code surfaces as a
            // configuration error.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqPType);
        }

        /// <summary>
        /// Invert <see cref="ImuAcqPType"/> to ushort value
        /// </summary>
        /// <param name="value"><see cref="ImuAcqPType"/> value to invert</param>
        /// <returns>ushort result</returns>
        public static ushort ConvertEnumToUShort(ImuAcqPType value)
        {
            // Must stay the exact inverse of ConvertUShortToEnum, so that a mode converted to a
            // code and back returns the same mode.
            switch (value)
            {
                case ImuAcqPType.RawAccGyroMagData_284Hz: return 0;
                case ImuAcqPType.Fused9xData_142Hz: return 1;
                case ImuAcqPType.Fused6xData_284Hz: return 2;
                case ImuAcqPType.Fused9xData_71Hz: return 3;
                case ImuAcqPType.Fused6xData_142Hz: return 4;
                case ImuAcqPType.Mixed6xData_142Hz: return 5;
            }
            // Reached only for an enum value without a case here, for example one added to the
            // enum but not mapped.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqPType);
        }

        /// <summary>
        /// Invert <see cref="ImuAcqPType"/> to string value
        /// </summary>
        /// <param name="value"><see cref="ImuAcqPType"/> value to invert</param>
        /// <returns>string result</returns>
        public static string ConvertEnumToString(ImuAcqPType value)
        {
            // The display text is the enum name with the underscore replaced by a space, for
            // example Fused9xData_71Hz gives "Fused9xData 71Hz".
            switch (value)
            {
                case ImuAcqPType.RawAccGyroMagData_284Hz: return "RawAccGyroMagData 284Hz";
                case ImuAcqPType.Fused9xData_142Hz: return "Fused9xData 142Hz";
                case ImuAcqPType.Fused6xData_284Hz: return "Fused6xData 284Hz";
                case ImuAcqPType.Fused9xData_71Hz: return "Fused9xData 71Hz";
                case ImuAcqPType.Fused6xData_142Hz: return "Fused6xData 142Hz";
                case ImuAcqPType.Mixed6xData_142Hz: return "Mixed6xData 142Hz";
            }
            // An unmapped mode throws rather than returning an empty or placeholder label.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqPType);
        }

        /// <summary>
        /// Invert string to <see cref="ImuAcqPType"/> value
        /// </summary>
        /// <param name="str">string value to invert</param>
        /// <returns><see cref="ImuAcqPType"/> result</returns>
        public static ImuAcqPType ConvertStringToEnum(string str)
        {
            // Matching is exact and case sensitive, so the text must equal the output of
            // ConvertEnumToString character for character.
            switch (str)
            {
                case "RawAccGyroMagData 284Hz": return ImuAcqPType.RawAccGyroMagData_284Hz;
                case "Fused9xData 142Hz": return ImuAcqPType.Fused9xData_142Hz;
                case "Fused6xData 284Hz": return ImuAcqPType.Fused6xData_284Hz;
                case "Fused9xData 71Hz": return ImuAcqPType.Fused9xData_71Hz;
                case "Fused6xData 142Hz": return ImuAcqPType.Fused6xData_142Hz;
                case "Mixed6xData 142Hz": return ImuAcqPType.Mixed6xData_142Hz;
            }
            // Unrecognised text, including an empty string or null, falls through to this throw.
            throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongCaptureConfigurationImuAcqPType);
        }
    }
}
