/*
 * Pairs the accelerometer and gyroscope full-scale settings of an insole; both start at their zero
 * enum values.
 */
using SyvaVik.Common.Interfaces;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Definitions
{
    public  class InsoleConfiguration : IInsoleConfiguration
    {
        public AccelerometerFullScale AccelerometerFullScale { get; set; }
        public GyroscopeFullScale GyroscopeFullScale { get; set; }
    }       
}
