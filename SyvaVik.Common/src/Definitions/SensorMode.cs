/*
 * Sensor operating modes covering EMG, inertial, analog, foot-switch and combined EMG-inertial
 * use.
 */
namespace SyvaVik.Common.Definitions
{
    public enum SensorMode
    {
        EMG_ACC_SENSOR = 0,
        INERTIAL_SENSOR = 1,
        ANALOG_GP_SENSOR = 2,
        FSW_SENSOR = 3,
        EMG_INERTIAL_SENSOR = 4,
        EMG_SENSOR = 5
    }
}
