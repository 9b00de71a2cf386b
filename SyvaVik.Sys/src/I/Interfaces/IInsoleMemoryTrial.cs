/*
 * One stored insole trial: id, duration in seconds, acquisition type, insole sizes and used-sensor
 * flags.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.I.Interfaces
{
    public interface IInsoleMemoryTrial
    {
        public int Id { get; set; }
        public int DurationSec { get; set; }
        public InsoleBtAcqType InsoleBtAcq { get; set; }
        public InsoleSize[] InsoleSize { get; set; }
        public bool[] UsedSensors { get; set; }
    }
}
