/*
 * Lists the sides a channel can have; Undefined comes first, so it is the default zero value.
 */
namespace EmgAndMotionToolsCfgReader.Definitions
{
    public enum ChannelSide
    {
        Undefined,
        Right,
        Left
    }
}
