using System.Collections.Generic;
using SyvaVik.Sys.I.Interfaces;

namespace SyvaVik.Sys.I.Definitions
{
    /// <summary>
    /// Memory status for both insoles. The two-element arrays hold one value per side, matching the
    /// two-entry side arrays in InsoleMemoryTrial.
    /// </summary>
    public class InsoleMemoryStatus : IInsoleMemoryStatus
    {
        /// <value>
        /// Return a list of InsoleMemoryTrial of the last trials recoreded
        /// </value>
        public List<IInsoleMemoryTrial> SensorMemoryTrials { get; set; } = new List<IInsoleMemoryTrial>();
        /// <value>
        /// Return an int of the memory used in percentage
        /// </value>
        public int[] SensorMemoryUsageInPercent { get; set; } = new int[2];
        /// <value>
        /// Return the insole battery level. This value it's belonging to the last trail recorded (not the current trial recorded if present)
        /// </value>
        public int[] SensorBatteryLevel { get; set; } = new int[2];


        /// <summary>
        /// Order the list of IInsoleMemoryTrial by Id trail
        /// </summary>
        public void OrderByTrialId()
        {
        }
        /// <summary>
        /// Return the trial length by giving the trail id
        /// </summary>
        public int GetTrialTimeLength(int trialId)
        {
            // Find returns null when no trial has the id, and reading DurationSec then throws. The
            // catch turns that case into zero.
            try
            {
                return SensorMemoryTrials.Find(x => x.Id == trialId).DurationSec;
            }
            catch
            {
                // Zero here stands for both an unknown id and a trial that really lasted zero
                // seconds.
                return 0;
            }
        }
    }
}
