/*
 * One recorded trial, holding a packed Id, a duration in seconds, and a protocol and used flag for
 * each of 19 sensor slots.
 */
using SyvaVik.Sys.X.Interfaces;

namespace SyvaVik.Sys.X.Definitions
{
    public class XSensorMemoryTrial : IXSensorMemoryTrial
    {
        public int Id { get; set; }
        public int Duration_sec { get; set; }
        public MemoryTrialProtocols[] Protocol { get; set; }
        public bool[] UsedSensors { get; set; }
        
        public XSensorMemoryTrial()
        {
            UsedSensors = new bool[19];
            Protocol = new MemoryTrialProtocols[19];
        }
    }
}
