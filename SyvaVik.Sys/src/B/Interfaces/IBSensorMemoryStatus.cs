/*
 * Memory report returned by IBCapture.SensorsMemoryStatus: saved-trial counts, used memory in
 * percent, remaining recording seconds, per-trial durations and a selective-reading flag.
 */
namespace SyvaVik.Sys.B.Interfaces
{
    public interface IBSensorMemoryStatus
    {
        public int SavedTrialsNumber { get; set; }
        public int SavedTrialsExtendedNumber { get; set; }
        public int UsedMemorySpaceInPercent { get; set; }
        public int ResidualRecTime_sec { get; set; }
        public float[] SavedTrialsDuration_sec { get; set; }
        public bool SensorSupportsSelectiveMemoryReading { get; set; }
    }
}
