/*
 * Memory report filled through IHDevice.GetSensorsMemoryStatus: a trial list, per-sensor usage
 * percentages, model IDs and battery levels, plus OrderByTrialId.
 */
using System.Collections.Generic;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.H.Interfaces
{
    public interface IHSensorMemoryStatus
    {
        public List<IHSensorMemoryTrial> SensorMemoryTrials { get; set; }
        public int[] SensorMemoryUsageInPercent { get; set; }
        public SensorModel[] SensorIds { get; set; }
        public int[] SensorBatteryLevel { get; set; }
        public void OrderByTrialId();
    }
}
