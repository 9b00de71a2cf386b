/*
 * Holds one trial's Id and Duration_sec, plus 19-slot per-sensor Protocol and UsedSensors arrays
 * that HSensorMemoryStatus.Exchange swaps element by element.
 */
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.H.Interfaces;

namespace SyvaVik.Sys.H.Definitions
{
	public class HSensorMemoryTrial : IHSensorMemoryTrial
	{
		public int Id { get; set; }

		public int Duration_sec { get; set; }

		public MemoryTrialProtocols[] Protocol { get; set; }

		public bool[] UsedSensors { get; set; }

		public HSensorMemoryTrial()
		{
			UsedSensors = new bool[HConstant.MAX_DEVICE_SENSORS_NUM + 15];
			Protocol = new MemoryTrialProtocols[HConstant.MAX_DEVICE_SENSORS_NUM + 15];
		}
	}
}
