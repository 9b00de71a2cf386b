/*
 * One stored trial. Protocol may hold undefined enum values, since C# casts accept any integer.
 */
using SyvaVik.Sys.X.Definitions;

namespace SyvaVik.Sys.X.Interfaces
{
    public interface IXSensorMemoryTrial
    {
        int Id { get; set; }
        int Duration_sec { get; set; }
        MemoryTrialProtocols[] Protocol { get; set; }
        bool[] UsedSensors { get; set; }
    }
}
