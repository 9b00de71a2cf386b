/*
 * Holds a list of memory trials alongside arrays of memory usage, sensor IDs and battery levels,
 * all settable. OrderByTrialId is its only method.
 */
using System.Collections.Generic;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.X.Interfaces
{
    public interface IXSensorMemoryStatus
    {
        List<IXSensorMemoryTrial> SensorMemoryTrials { get; set; }
        int[] SensorMemoryUsageInPercent { get; set; }
        SensorModel[] SensorIds { get; set; }
        int[] SensorBatteryLevel { get; set; }

        void OrderByTrialId();
    }
}
