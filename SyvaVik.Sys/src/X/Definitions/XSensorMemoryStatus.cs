/*
 * Holds per-sensor memory usage, sensor models and battery levels in 19-slot arrays alongside a
 * list of recorded trials, and can sort that list in place. OrderByTrialId bubble-sorts the trials
 * by the bits of Id above the low ten, then by the low ten bits. It swaps neighbours through
 * Exchange, which moves field values between the two trial objects rather than swapping list
 * entries.
 */
using System.Collections.Generic;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.X.Interfaces;

namespace SyvaVik.Sys.X.Definitions
{
    public class XSensorMemoryStatus : IXSensorMemoryStatus
    {
        public List<IXSensorMemoryTrial> SensorMemoryTrials { get; set; }
        public int[] SensorMemoryUsageInPercent { get; set; }
        public SensorModel[] SensorIds { get; set; }
        public int[] SensorBatteryLevel { get; set; }

        public XSensorMemoryStatus()
        {
            SensorMemoryTrials = new List<IXSensorMemoryTrial>();
            // The three per-sensor arrays share the 19-slot indexing used by each trial's
            // UsedSensors and Protocol.
            SensorMemoryUsageInPercent = new int[19];
            SensorIds = new SensorModel[19];
            SensorBatteryLevel = new int[19];
        }
        
        public void OrderByTrialId()
        {
            // An empty or single-trial list is already ordered.
            if (SensorMemoryTrials.Count < 2)
                return;
            bool sorted;
            // Full passes repeat until one makes no swap; despite its name, sorted is true when a
            // swap happened in the pass.
            do
            {
                sorted = false;
                for (int i = 0; i < SensorMemoryTrials.Count - 1; i++)
                {
                    // Example: Id 0x805 splits into high part 2 and low part 5, so it sorts after
                    // any Id whose high part is 1, whatever its low part.
                    int prev = SensorMemoryTrials[i].Id & 0x3ff;
                    int next = SensorMemoryTrials[i + 1].Id & 0x3ff;
                    int prevProcedureId = SensorMemoryTrials[i].Id >> 10;
                    int nextProcedureId = SensorMemoryTrials[i + 1].Id >> 10;
                    if (prevProcedureId > nextProcedureId)
                    {
                        Exchange(i);
                        sorted = true;
                    }
                    else if (prevProcedureId == nextProcedureId && prev > next)
                    {
                        Exchange(i);
                        sorted = true;
                    }
                }
            } while (sorted);
        }
        
        /// <summary>
        /// The list keeps the same object at each index, and only the values inside the objects
        /// move.
        /// </summary>
        void Exchange(int index)
        {
            int oldDuration = SensorMemoryTrials[index].Duration_sec;
            int oldId = SensorMemoryTrials[index].Id;
            SensorMemoryTrials[index].Duration_sec = SensorMemoryTrials[index + 1].Duration_sec;
            SensorMemoryTrials[index].Id = SensorMemoryTrials[index + 1].Id;
            SensorMemoryTrials[index+1].Duration_sec = oldDuration;
            SensorMemoryTrials[index+1].Id = oldId;
            // Exchange expects both trials' UsedSensors and Protocol arrays to hold at least 19
            // entries.
            for (int i = 0; i < 19; i++)
            {
                bool oldUsed = SensorMemoryTrials[index].UsedSensors[i];
                SensorMemoryTrials[index].UsedSensors[i] = SensorMemoryTrials[index + 1].UsedSensors[i];
                SensorMemoryTrials[index + 1].UsedSensors[i] = oldUsed;
                MemoryTrialProtocols Protocol = SensorMemoryTrials[index].Protocol[i];
                SensorMemoryTrials[index].Protocol[i] = SensorMemoryTrials[index + 1].Protocol[i];
                SensorMemoryTrials[index + 1].Protocol[i] = Protocol;
            }
        }
    }
}
