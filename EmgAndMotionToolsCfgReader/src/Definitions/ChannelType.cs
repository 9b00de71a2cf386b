/*
 * Values are implicit ints from 0, so Undefined is 3 rather than zero, and reordering members
 * changes every stored value after the moved one.
 */
namespace EmgAndMotionToolsCfgReader.Definitions
{
    public enum ChannelType : int
    {
        Emg,
        Fsw,
        Accelerometer,
        Undefined,
        ImuGyroscope,
        ImuMagnetometer,
        Quaternion,
        Analog,
        ImuAccelerometer,
        VideoSync,
        JointAngle
    }
}
