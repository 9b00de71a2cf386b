/*
 * Holds a sensor's memory status as plain settable properties that implement IPSensorMemoryStatus,
 * with no checks or logic of their own.
 */
namespace SyvaVik.Sys.P
{
    using Interfaces;
    using Definitions;
    using Helpers;

    public class PSensorMemoryStatus : IPSensorMemoryStatus
    {
        public int SavedTrialsNumber { get; set; }
        public int SavedTrialsExtendedNumber { get; set; }
        public int UsedMemorySpaceInPercent { get; set; }
        public int ResidualRecTime_sec { get; set; }
        /// <summary>
        /// Null until set, and its length is not tied to either trials count.
        /// </summary>
        public float[] SavedTrialsDuration_sec { get; set; }
        public bool SensorSupportsSelectiveMemoryReading { get; set; }

    }
}
