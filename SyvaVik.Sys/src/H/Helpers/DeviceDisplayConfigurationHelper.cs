using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.H.Helpers
{
    /// <summary>
    /// The purpose of the helper is to translate between common definitions and NTS related parameter
    /// or values.
    /// </summary> 
    static class DeviceDisplayConfigurationHelper
    {
        /// <summary>
        /// Get channel data (from Filtered_x, Filtered_y, Filtered_z, Fusion_x, Fusion_y, Fusion_z, Quaternion_x, Quaternion_y,
        /// Quaternion_z, SMG) based on analog output channel type, channel axis
        /// </summary>
        /// <param name="analogOutputChannelType">the analog output channel type</param>
        /// <param name="channelAxis">0: x direction; 1: y direction; 2: z direction</param>
        internal static byte FromAnalogChannelTypeAndAxisToChannelData(AnalogOutputChannelType analogOutputChannelType, int channelAxis)
        {
            // Each case returns a device channel code. The codes 10 to 14 are never produced here.
            switch (analogOutputChannelType)
            {
                case AnalogOutputChannelType.Undefined:
                    return 0; // NONE
                case AnalogOutputChannelType.ImuAccelerometer:
                    switch (channelAxis)
                    {
                        case 0:
                            return 1; // Filtered_x
                        case 1:
                            return 2; // Filtered_y
                        case 2:
                            return 3; // Filtered_z
                    }
                    // An axis outside 0 to 2 breaks out and falls through to the final return, so
                    // it yields the SMG code 15 rather than an error.
                    break;
                case AnalogOutputChannelType.ImuGyroscope:
                    switch (channelAxis)
                    {
                        case 0:
                            return 4; // Fusion_x
                        case 1:
                            return 5; // Fusion_y
                        case 2:
                            return 6; // Fusion_z
                    }
                    break;
                case AnalogOutputChannelType.ImuMagnetometer:
                    switch (channelAxis)
                    {
                        case 0:
                            return 7; // Quaternion_x
                        case 1:
                            return 8; // Quaternion_y
                        case 2:
                            return 9; // Quaternion_z
                    }
                    break;
                case AnalogOutputChannelType.Emg:
                    return 15; // SMG
                default: break;
            }
            // Unknown channel types and out-of-range axes both end up here and are reported as SMG
            // (15), the same as an explicit SMG request.
            return 15;
        }

    }
}
