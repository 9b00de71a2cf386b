/*
 * Holds a sensor's stored-trial counts, memory use in percent, remaining recording time, the
 * duration of each trial in seconds, and whether it supports selective memory reading.
 */
using SyvaVik.Sys.B.Interfaces;

namespace SyvaVik.Sys.B.Definitions
{    
    public class BSensorMemoryStatus : IBSensorMemoryStatus
    {
        public int SavedTrialsNumber { get; set; }
        public int SavedTrialsExtendedNumber { get; set; } //stored_trials_counter
        public int UsedMemorySpaceInPercent { get; set; }
        public int ResidualRecTime_sec { get; set; }
        /// <summary>
        /// There is no initializer, so this stays null until it is assigned.
        /// </summary>
        public float[] SavedTrialsDuration_sec { get; set; }
        public bool SensorSupportsSelectiveMemoryReading { get; set; }
    }    
}
