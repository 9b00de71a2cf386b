/*
 * Insole memory report returned by IIDevice.ReadInsoleMemoryStatus: trials, usage and battery
 * arrays, OrderByTrialId and GetTrialTimeLength; it holds no sensor IDs.
 */
using System.Collections.Generic;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.I.Interfaces
{
    public interface IInsoleMemoryStatus
    {
        public List<IInsoleMemoryTrial> SensorMemoryTrials { get; set; }
        public int[] SensorMemoryUsageInPercent { get; set; }
        public int[] SensorBatteryLevel { get; set; }
        public void OrderByTrialId();
        public int GetTrialTimeLength(int trialId);
    }
}
