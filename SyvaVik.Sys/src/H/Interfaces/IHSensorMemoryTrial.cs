/*
 * One stored trial: id, duration in seconds, protocols and a used-sensor flag array.
 */
using SyvaVik.Sys.H.Definitions;

namespace SyvaVik.Sys.H.Interfaces
{
    public interface IHSensorMemoryTrial
    {
        public int Id { get; set; }
        public int Duration_sec { get; set; }
        public MemoryTrialProtocols[] Protocol { get; set; }
        public bool[] UsedSensors { get; set; }
    }
}
