/*
 * Holds a P sensor's memory summary as settable properties: trial counts, used space, remaining
 * record time, per-trial durations and a selective-reading flag.
 */
namespace SyvaVik.Sys.P.Interfaces
{
    public interface IPSensorMemoryStatus
    {
        int SavedTrialsNumber { get; set; }
        int SavedTrialsExtendedNumber { get; set; }

        int UsedMemorySpaceInPercent { get; set; }
        int ResidualRecTime_sec { get; set; }

        float[] SavedTrialsDuration_sec { get; set; }
        bool SensorSupportsSelectiveMemoryReading { get; set; }
    }
}
