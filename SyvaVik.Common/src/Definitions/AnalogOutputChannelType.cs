/*
 * Analog output channel kinds with explicit, gapped values; default(AnalogOutputChannelType) is
 * Emg, not Undefined, because Undefined is 3.
 */
namespace SyvaVik.Common.Definitions
{
    public enum AnalogOutputChannelType
    {
        Undefined = 3,
        Emg = 0,
        ImuGyroscope = 4,
        ImuMagnetometer = 5,
        ImuAccelerometer = 8,
        A6xAngles = 9,
        A6xQuad = 10
    }
}
