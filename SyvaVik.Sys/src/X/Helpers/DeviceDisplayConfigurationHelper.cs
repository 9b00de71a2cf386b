/*
 * Converts an analog-output channel type and axis into a one-byte channel code. Undefined gives 0.
 * For EMG, accelerometer and gyroscope, axes 0 to 2 give 1 + 3 × group + axis, counting the groups
 * 0, 1 and 2 in that order, so gyroscope axis 1 gives 7 + 1 = 8.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.X.Helpers
{
    static class DeviceDisplayConfigurationHelper
    {
        internal static byte FromAnalogChannelTypeAndAxisToChannelData(AnalogOutputChannelType analogOutputChannelType, int channelAxis)
        {
            switch (analogOutputChannelType)
            {
                case AnalogOutputChannelType.Undefined: return 0;
                case AnalogOutputChannelType.Emg:
                    switch (channelAxis)
                    {
                        case 0: return 1;
                        case 1: return 2;
                        case 2: return 3;
                        default: break;
                    }
                    break;
                case AnalogOutputChannelType.ImuAccelerometer:
                    switch (channelAxis)
                    {
                        case 0: return 4;
                        case 1: return 5;
                        case 2: return 6;
                        default: break;
                    }
                    break;
                case AnalogOutputChannelType.ImuGyroscope:
                    switch (channelAxis)
                    {
                        case 0: return 7;
                        case 1: return 8;
                        case 2: return 9;
                        default: break;
                    }
                    break;
                case AnalogOutputChannelType.ImuMagnetometer: return 15;
            }
            // An axis outside 0 to 2 only breaks out of the inner switch and reaches this line. It
            // therefore gets 15, the same code as the magnetometer and any unlisted type.
            return 15;
        }
    }
}
