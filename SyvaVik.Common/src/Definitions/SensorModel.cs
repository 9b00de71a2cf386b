/*
 * Sensor models with explicit values listed out of numeric order and with gaps; a line's position
 * carries no meaning, but each value must stay as written.
 */
namespace SyvaVik.Common.Definitions
{
    public enum SensorModel
    {
        Undefined = 0,
        Mini_EmgImu = 3,
        Pico_EmgImu = 11,
        PicoBT_Emg = 12,
        Imu = 2,
        Gp_Analog = 10,
        Fsw = 8,
        PicoLite = 4,
        MiniPicoImuWavePlus = 16,
        Insole = 13
    }
}
