/*
 * Device lifecycle states, from NotConnected at 0 through initialization, idle, capture, sensor
 * memory reading and remote recording.
 */
namespace SyvaVik.Common.Definitions
{
    public enum DeviceState
    {
        NotConnected = 0,
        Initializing = 1,
        InitializingError = 2,
        Idle = 3,
        Capturing = 4,
        ReadingSensorMemory = 5,
        RemoteRecording = 6
    }
}
