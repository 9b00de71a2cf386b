/*
 * Collects sensor memory state: a trial list plus usage, model and battery arrays of
 * MAX_DEVICE_SENSORS_NUM + 15 = 19 slots. OrderByTrialId bubble-sorts the trials by Id. It repeats
 * passes until one makes no swap, calling Exchange for each out-of-order neighbour pair.
 */
using System.Collections.Generic;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.H.Interfaces;


namespace SyvaVik.Sys.H.Definitions
{
	public class HSensorMemoryStatus : IHSensorMemoryStatus
	{
		public List<IHSensorMemoryTrial> SensorMemoryTrials { get; set; }

		public int[] SensorMemoryUsageInPercent { get; set; }
		
		public SensorModel[] SensorIds { get; set; }

		public int[] SensorBatteryLevel { get; set; }

		public HSensorMemoryStatus()
		{
			SensorMemoryTrials = new List<IHSensorMemoryTrial>();

			SensorMemoryUsageInPercent = new int[HConstant.MAX_DEVICE_SENSORS_NUM + 15];

			SensorIds = new SensorModel[HConstant.MAX_DEVICE_SENSORS_NUM + 15];

			SensorBatteryLevel = new int[HConstant.MAX_DEVICE_SENSORS_NUM + 15];
		}

		public void OrderByTrialId()
		{

			if (SensorMemoryTrials.Count < 2)
				return;

			var done = false;

			while (!done)
			{
				done = true;

				for (var i = 0; i < SensorMemoryTrials.Count - 1; i++)
				{
					// Comparing Id >> 10 first and Id & 0x3FF second orders exactly like comparing
					// Id, since Id = 1024 × (Id >> 10) + (Id & 0x3FF). For example, 1500 splits
					// into (1, 476) and 2048 into (2, 0), so 1500 stays first. Equal Ids are never
					// swapped.
					var idIImod1023 = (SensorMemoryTrials[i].Id & 0x3FF);
					var idIPlus1Mod1023 = (SensorMemoryTrials[i + 1].Id & 0x3FF);
					var idIDiv1024 = (SensorMemoryTrials[i].Id >> 10);
					var idIPlus1Div1024 = (SensorMemoryTrials[i + 1].Id >> 10);

					if (idIDiv1024 > idIPlus1Div1024)
					{
						Exchange(i);
						done = false;
					}
					else if (idIDiv1024 == idIPlus1Div1024)
					{
						if (idIImod1023 > idIPlus1Mod1023)
						{
							Exchange(i);
							done = false;
						}
					}
				}
			}

		}

		/// <summary>
		/// Swaps the field values of two trials rather than the list entries. Both UsedSensors and
		/// Protocol must hold at least 19 items, as HSensorMemoryTrial allocates.
		/// </summary>
		private void Exchange(int index)
		{

			var tempSequence = SensorMemoryTrials[index].Duration_sec;

			var tempId = SensorMemoryTrials[index].Id;

			SensorMemoryTrials[index].Duration_sec = SensorMemoryTrials[index + 1].Duration_sec;

			SensorMemoryTrials[index].Id = SensorMemoryTrials[index + 1].Id;

			SensorMemoryTrials[index + 1].Duration_sec = tempSequence;

			SensorMemoryTrials[index + 1].Id = tempId;

			for (var i = 0; i < HConstant.MAX_DEVICE_SENSORS_NUM + 15; i++)
			{
				var tempUsed = SensorMemoryTrials[index].UsedSensors[i];

				SensorMemoryTrials[index].UsedSensors[i] = SensorMemoryTrials[index + 1].UsedSensors[i];

				SensorMemoryTrials[index + 1].UsedSensors[i] = tempUsed;

				var tempProtocol = SensorMemoryTrials[index].Protocol[i];

				SensorMemoryTrials[index].Protocol[i] = SensorMemoryTrials[index + 1].Protocol[i];

				SensorMemoryTrials[index + 1].Protocol[i] = tempProtocol;
			}

		}
	}
}
