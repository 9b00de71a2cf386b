/*
 * Converts the three analog trigger modes to and from a numeric code and a display string. Codes
 * run from 0 to 2 in the order NoTrigger, AnalogTrigger, DigitalTrigger. The two numeric methods
 * mirror each other, as do the two string methods, so a value converted one way and back comes out
 * unchanged. Every method throws a DaqDeviceException tagged WrongAnalogTriggerMode for input
 * outside its table.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers {
    public class AnalogTriggerModeHelper {
        /// <summary>
        /// Code 0 decodes to NoTrigger rather than failing, while any code of 3 or above throws.
        /// </summary>
        public static AnalogTriggerMode ConvertUShortToEnum(UInt16 value) {
            switch (value) {
                case 0: {
                        return AnalogTriggerMode.NoTrigger;
                    }

                case 1: {
                        return AnalogTriggerMode.AnalogTrigger;
                    }

                case 2: {
                        return AnalogTriggerMode.DigitalTrigger;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongAnalogTriggerMode);
                    }
            }
        }

        /// <summary>
        /// The default branch catches any value that is not one of the three listed members, such
        /// as an integer cast to AnalogTriggerMode, so such a value is never encoded as 0.
        /// </summary>
        public static UInt16 ConvertEnumToUShort(AnalogTriggerMode value) {
            switch (value) {
                case AnalogTriggerMode.NoTrigger: {
                        return 0;
                    }

                case AnalogTriggerMode.AnalogTrigger: {
                        return 1;
                    }

                case AnalogTriggerMode.DigitalTrigger: {
                        return 2;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongAnalogTriggerMode);
                    }
            }
        }

        public static String ConvertEnumToString(AnalogTriggerMode value) {
            switch (value) {
                case AnalogTriggerMode.NoTrigger: {
                        return "No Trigger";
                    }

                case AnalogTriggerMode.AnalogTrigger: {
                        return "Analog Trigger";
                    }

                case AnalogTriggerMode.DigitalTrigger: {
                        return "Digital Trigger";
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongAnalogTriggerMode);
                    }
            }
        }

        /// <summary>
        /// The text must match ConvertEnumToString character for character, including spaces and
        /// case. For example "no trigger" or null throws instead of returning NoTrigger.
        /// </summary>
        public static AnalogTriggerMode ConvertStringToEnum(String str) {
            switch (str) {
                case "No Trigger": {
                        return AnalogTriggerMode.NoTrigger;
                    }

                case "Analog Trigger": {
                        return AnalogTriggerMode.AnalogTrigger;
                    }

                case "Digital Trigger": {
                        return AnalogTriggerMode.DigitalTrigger;
                    }

                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongAnalogTriggerMode);
                    }
            }
        }
    }
}
