/*
 * Stops live capture on the devices that are capturing and runs a sensor operation (gyroscope
 * offset calibration or saving sensor state) while reporting percent progress. It then clears the
 * synchronisation buffer indices and trigger flags and restarts exactly the devices it stopped.
 * Both sequences hold _codeLocker for their whole length, including fixed one-second sleeps. They
 * restart in a finally block, so capture resumes even when a sensor call throws. GetSamplingRate
 * picks the rate handed to X devices on restart, from which device families are enabled or else
 * from the X acquisition types. CheckCaptureAcqTypes routes a capture configuration, passed by
 * ref, to per-system checkers; the X EMG checker rewrites combined-type fields in place or throws
 * DaqDeviceException.
 */
using SyvaVik.Common;
using Definitions = SyvaVik.Common.Definitions;

namespace SyvaVik
{
	public partial class DaqSystem
	{
		public void CalibrateGyroscopeOffset(int sensor)
		{

			// The lock covers the stop, the sensor calls, the waits in finally and the restart, so
			// any other method locking _codeLocker waits several seconds until the whole sequence
			// ends.
			lock (_codeLocker)
			{
				// Only devices that are enabled and in the Capturing state are stopped here and
				// restarted at the end; enabled devices in any other state are neither stopped nor
				// started.
				bool flag_ExecuteX1 = _xdevice1Enabled && Xdevice1.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteX2 = _xdevice2Enabled && Xdevice2.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteP1 = _pdevice1Enabled && Pdevice1.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteP2 = _pdevice2Enabled && Pdevice2.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteB = _bdeviceEnabled && Bdevice.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteA = _adeviceEnabled && Adevice.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteI = _ideviceEnabled && Idevice.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteH1 = _hdevice1Enabled && Hdevice1.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteH2 = _hdevice2Enabled && Hdevice2.State == Definitions.DeviceState.Capturing;

				// Every capturing device is stopped before any sensor call, including devices that
				// take no part in the calibration, such as B, A and H.
				if (flag_ExecuteX1) { Xdevice1.Capture.StopFromSensorADC(); }
				if (flag_ExecuteX2) { Xdevice2.Capture.StopFromSensorADC(); }
				if (flag_ExecuteP1) { Pdevice1.Capture.StopFromSensorADC(); }
				if (flag_ExecuteP2) { Pdevice2.Capture.StopFromSensorADC(); }
				if (flag_ExecuteB) { Bdevice.Capture.StopFromSensorADC(); }
				if (flag_ExecuteA) { Adevice.Capture.StopFromSensorADC(); }
				if (flag_ExecuteI) { Idevice.Capture.StopFromSensorADC(); }
				if (flag_ExecuteH1) { Hdevice1.Capture.StopFromSensorADC(); }
				if (flag_ExecuteH2) { Hdevice2.Capture.StopFromSensorADC(); }

				// Both counters are shared fields reset on each run: the first holds the total
				// budget, the second the progress reached so far.
				_imuOffsetAndMpSaveProcessLen_ms = 0;
				_imuOffsetAndMpSaveProcessCurrLen_ms = 0;

				// Budget: 2000 ms per enabled P or X device, plus 7000 ms when any P device is
				// enabled (five one-second waits and the reconfiguration step) or 2000 ms
				// otherwise (two one-second waits). Example: only X1 and X2 enabled gives 2000 +
				// 2000 + 2000 = 6000.
				if (_pdevice1Enabled) { _imuOffsetAndMpSaveProcessLen_ms += 2000; }
				if (_pdevice2Enabled) { _imuOffsetAndMpSaveProcessLen_ms += 2000; }
				if (_xdevice1Enabled) { _imuOffsetAndMpSaveProcessLen_ms += 2000; }
				if (_xdevice2Enabled) { _imuOffsetAndMpSaveProcessLen_ms += 2000; }
				if (_pdevice1Enabled || _pdevice2Enabled)
				{
					_imuOffsetAndMpSaveProcessLen_ms += 5000;
					_imuOffsetAndMpSaveProcessLen_ms += 2000;
				}
				else
				{
					_imuOffsetAndMpSaveProcessLen_ms += 2000;
				}

				double progress;

				try
				{
					// Sensor 0 passes this test and the next one, so both device pairs are
					// calibrated when all sensors are requested.
					if (sensor == 0 || sensor <= _xpdevice1InstalledSensors)
					{
						if (_pdevice1Enabled) { Pdevice1.Sensor.CalibrateGyroOffset(sensor); }
						if (_xdevice1Enabled) { Xdevice1.Sensor.CalibrateGyroOffset(sensor); }

						if (_pdevice1Enabled || _xdevice1Enabled)
						{
							_imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
							// Progress is CurrLen / Len × 100 as a double. With a 6000 ms budget,
							// this first 2000 ms step reports 33.33.
							progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
							GenerateCommandProgressEvent(progress);
						}
					}
					// Device 2 receives sensor 0 unchanged, which asks for all of its sensors.
					if (sensor == 0)
					{
						if (_pdevice2Enabled) { Pdevice2.Sensor.CalibrateGyroOffset(sensor); }
						if (_xdevice2Enabled) { Xdevice2.Sensor.CalibrateGyroOffset(sensor); }

						if (_pdevice2Enabled || _xdevice2Enabled)
						{
							_imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
							progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
							GenerateCommandProgressEvent(progress);
						}
					}

					// Translates a global sensor number above device 1's count into device 2's
					// local numbering.
					if (sensor > _xpdevice1InstalledSensors)
					{
						if (_pdevice2Enabled) { Pdevice2.Sensor.CalibrateGyroOffset(sensor - _xpdevice1InstalledSensors); }
						if (_xdevice2Enabled) { Xdevice2.Sensor.CalibrateGyroOffset(sensor - _xpdevice1InstalledSensors); }

						if (_pdevice2Enabled || _xdevice2Enabled)
						{
							_imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
							progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
							GenerateCommandProgressEvent(progress);
						}
					}

					if (_ideviceEnabled) { Idevice.CalibrateGyroOffset(sensor); }

					if (_ideviceEnabled)
					{
						_imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
						progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
						GenerateCommandProgressEvent(progress);
					}
				}
				finally
				{
					if (_pdevice1Enabled || _pdevice2Enabled || _ideviceEnabled)
					{
						// Example with P1 and P2 enabled and sensor 0 (budget 11000): the two
						// calibration steps reach 4000 (36.4), the waits reach 9000 (81.8) and the
						// reconfiguration step reaches 11000 (100).
						for (int i = 0; i < 5; i++)
						{
							System.Threading.Thread.Sleep(1000);

							_imuOffsetAndMpSaveProcessCurrLen_ms += 1000;
							progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
							GenerateCommandProgressEvent(progress);
						}

						// Reconfiguration receives the same sensor selector that was calibrated.
						ForceImuSensorReconfig(sensor);

						_imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
						progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
						GenerateCommandProgressEvent(progress);
					}
					else
					{
						// With only X devices enabled, these two waits close the budget. For X1
						// alone and sensor 0, the budget is 4000: the calibration step reports 50,
						// then the waits report 75 and 100.
						for (int i = 0; i < 2; i++)
						{
							System.Threading.Thread.Sleep(1000);

							_imuOffsetAndMpSaveProcessCurrLen_ms += 1000;
							progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
							GenerateCommandProgressEvent(progress);
						}
					}



					// Clears the write, read and previous-write indices, available-scan counts,
					// trigger-detected flags and trigger scan positions of the XP1, XP2, I, IImu
					// and A sync buffers, so the restarted capture begins from empty buffers with
					// no triggers detected.
					_dataSyncBufferXP1WriteIndex = 0;
					_dataSyncBufferXP2WriteIndex = 0;
					_dataSyncBufferXP1ReadIndex = 0;
					_dataSyncBufferXP2ReadIndex = 0;
					_dataSyncBufferXP1WritePrevIndex = 0;
					_dataSyncBufferXP2WritePrevIndex = 0;
					_dataSyncBufferXP1AvailableScan = 0;
					_dataSyncBufferXP2AvailableScan = 0;
					_startTriggerXP1Detected = false;
					_stopTriggerXP1Detected = false;
					_startTriggerXP2Detected = false;

					_startTriggerXP1SyncBufferScan = 0;
					_startTriggerXP2SyncBufferScan = 0;
					_stopTriggerXP1SyncBufferScan = 0;

					_startTriggerIDetected = false;
					_startTriggerIImuDetected = false;
					_startTriggerADetected = false;
					_stopTriggerIDetected = false;
					_stopTriggerIImuDetected = false;
					_stopTriggerADetected = false;
					_startTriggerISyncBufferScan = 0;
					_stopTriggerISyncBufferScan = 0;
					_startTriggerIImuSyncBufferScan = 0;
					_stopTriggerIImuSyncBufferScan = 0;
					_startTriggerASyncBufferScan = 0;
					_stopTriggerASyncBufferScan = 0;

					_startTriggerXP1TransferBufferDetected = false;
					_startTriggerXP2TransferBufferDetected = false;

					_dataSyncBufferIWriteIndex = 0;
					_dataSyncBufferIReadIndex = 0;
					_dataSyncBufferIWritePrevIndex = 0;
					_dataSyncBufferIAvailableScan = 0;
					_startTriggerIDetected = false;
					_stopTriggerIDetected = false;

					_startTriggerISyncBufferScan = 0;
					_stopTriggerISyncBufferScan = 0;

					_startTriggerITransferBufferDetected = false;
					_stopTriggerITransferBufferDetected = false;

					_dataSyncBufferIImuWriteIndex = 0;
					_dataSyncBufferIImuReadIndex = 0;
					_dataSyncBufferIImuWritePrevIndex = 0;
					_dataSyncBufferIImuAvailableScan = 0;
					_startTriggerIImuDetected = false;
					_stopTriggerIImuDetected = false;
					_startTriggerIImuSyncBufferScan = 0;
					_stopTriggerIImuSyncBufferScan = 0;
					_startTriggerIImuTransferBufferDetected = false;
					_stopTriggerIImuTransferBufferDetected = false;

					_dataSyncBufferAWriteIndex = 0;
					_dataSyncBufferAReadIndex = 0;
					_dataSyncBufferAWritePrevIndex = 0;
					_dataSyncBufferAAvailableScan = 0;
					_startTriggerADetected = false;
					_stopTriggerADetected = false;

					_startTriggerASyncBufferScan = 0;
					_stopTriggerASyncBufferScan = 0;

					_startTriggerATransferBufferDetected = false;
					_stopTriggerATransferBufferDetected = false;

					// H state returns to BeforeStartTrigger and four H slots are cleared; each
					// per-slot array must hold at least four entries or this loop throws
					// IndexOutOfRangeException.
					_daqHStatus = DaqHStatus.BeforeStartTrigger;
					for (int i = 0; i < 4; i++)
					{
						_startTriggerHSyncBufferScan[i] = 0;
						_stopTriggerHSyncBufferScan[i] = 0;
						_dataSyncBufferHWriteIndex[i] = 0;
						_dataSyncBufferHReadIndex[i] = 0;
						_dataSyncBufferHWritePrevIndex[i] = 0;
						_dataSyncBufferHAvailableScan[i] = 0;
						_startTriggerHDetected[i] = false;
						_stopTriggerHDetected[i] = false;
						_startTriggerHTransferBufferDetected[i] = false;
						_stopTriggerHTransferBufferDetected[i] = false;
					}

					// The rate is computed once, after the reset, and passed only to X devices;
					// the others start with the event period alone.
					Definitions.SamplingRate samplingRate = GetSamplingRate();

					if (flag_ExecuteX1) { Xdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, samplingRate); if (Xdevice1.Capture.Configuration().ExternalTriggerEnabled) { Xdevice1.Capture.TurnInternalTrigger_ON(); } }
					if (flag_ExecuteP1) { Pdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod); if (Pdevice1.Capture.Configuration().ExternalTriggerEnabled) { Pdevice1.Capture.TurnInternalTrigger_ON(); } }
					if (flag_ExecuteX2) { Xdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, samplingRate); if (Xdevice2.Capture.Configuration().ExternalTriggerEnabled) { Xdevice2.Capture.TurnInternalTrigger_ON(); } }
					if (flag_ExecuteP2) { Pdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod); if (Pdevice2.Capture.Configuration().ExternalTriggerEnabled) { Pdevice2.Capture.TurnInternalTrigger_ON(); } }
					if (flag_ExecuteB) { Bdevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod); if (Bdevice.Capture.Configuration().ExternalTriggerEnabled) { Bdevice.Capture.TurnInternalTrigger_ON(); } }
					if (flag_ExecuteI) { Idevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod); }
					if (flag_ExecuteA) { Adevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod); }
					if (flag_ExecuteH1) { Hdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod); if (Hdevice1.Capture.Configuration().ExternalTriggerEnabled) { Hdevice1.Capture.TurnInternalTrigger_ON(); } }
					if (flag_ExecuteH2) { Hdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod); if (Hdevice2.Capture.Configuration().ExternalTriggerEnabled) { Hdevice2.Capture.TurnInternalTrigger_ON(); } }
				}
			}
		}

		/// <summary>
		/// Same stop, work, reset and restart sequence as CalibrateGyroscopeOffset, but it stores
		/// sensor state on the P devices only. Here the restart never switches on internal
		/// triggers.
		/// </summary>
		public void SaveMPStatus(int sensor)
		{
			// As in calibration, the lock spans the stop, the save, the reset and the restart.
			lock (_codeLocker)
			{
				bool flag_ExecuteX1 = _xdevice1Enabled && Xdevice1.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteX2 = _xdevice2Enabled && Xdevice2.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteP1 = _pdevice1Enabled && Pdevice1.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteP2 = _pdevice2Enabled && Pdevice2.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteB = _bdeviceEnabled && Bdevice.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteA = _adeviceEnabled && Adevice.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteI = _ideviceEnabled && Idevice.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteH1 = _hdevice1Enabled && Hdevice1.State == Definitions.DeviceState.Capturing;
				bool flag_ExecuteH2 = _hdevice2Enabled && Hdevice2.State == Definitions.DeviceState.Capturing;

				if (flag_ExecuteX1) { Xdevice1.Capture.StopFromSensorADC(); }
				if (flag_ExecuteX2) { Xdevice2.Capture.StopFromSensorADC(); }
				if (flag_ExecuteP1) { Pdevice1.Capture.StopFromSensorADC(); }
				if (flag_ExecuteP2) { Pdevice2.Capture.StopFromSensorADC(); }
				if (flag_ExecuteB) { Bdevice.Capture.StopFromSensorADC(); }
				if (flag_ExecuteA) { Adevice.Capture.StopFromSensorADC(); }
				if (flag_ExecuteI) { Idevice.Capture.StopFromSensorADC(); }
				if (flag_ExecuteH1) { Hdevice1.Capture.StopFromSensorADC(); }
				if (flag_ExecuteH2) { Hdevice2.Capture.StopFromSensorADC(); }

				// Budget: 2000 ms per enabled P device plus 2000 ms for the final reconfiguration
				// step. Example: P1 and P2 with sensor 0 gives 6000, and the three steps report
				// 33.3, 66.7 and 100.
				_imuOffsetAndMpSaveProcessLen_ms = 0;
				_imuOffsetAndMpSaveProcessCurrLen_ms = 0;

				if (_pdevice1Enabled) { _imuOffsetAndMpSaveProcessLen_ms += 2000; }
				if (_pdevice2Enabled) { _imuOffsetAndMpSaveProcessLen_ms += 2000; }
				_imuOffsetAndMpSaveProcessLen_ms += 2000;

				double progress;
				try
				{
					// The device 1 range test here uses Pdevice1.InstalledSensors, while the
					// device 2 translation below subtracts _xpdevice1InstalledSensors.
					if (_pdevice1Enabled && (sensor == 0 || sensor <= Pdevice1.InstalledSensors))
					{
						Pdevice1.Sensor.SaveMPStatus(sensor);
						_imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
						progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
						GenerateCommandProgressEvent(progress);
					}
					// Sensor 0 also reaches P2, where 0 asks for all of its sensors.
					if (_pdevice2Enabled && sensor == 0)
					{
						Pdevice2.Sensor.SaveMPStatus(sensor);
						_imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
						progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
						GenerateCommandProgressEvent(progress);
					}
					// Global numbers above device 1's count are translated to P2's local numbering
					// before saving.
					if (_pdevice2Enabled && sensor > _xpdevice1InstalledSensors)
					{
						Pdevice2.Sensor.SaveMPStatus(sensor - _xpdevice1InstalledSensors);
						_imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
						progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
						GenerateCommandProgressEvent(progress);
					}
				}
				finally
				{
					// Unlike calibration, reconfiguration runs here unconditionally and without
					// waits, even when no P device is enabled or the save threw.
					ForceImuSensorReconfig(sensor);

					_imuOffsetAndMpSaveProcessCurrLen_ms += 2000;
					progress = ((double)_imuOffsetAndMpSaveProcessCurrLen_ms / (double)_imuOffsetAndMpSaveProcessLen_ms) * 100;
					GenerateCommandProgressEvent(progress);



					// The same sync buffer and trigger reset as in calibration, so the restarted
					// capture starts from empty buffers.
					_dataSyncBufferXP1WriteIndex = 0;
					_dataSyncBufferXP2WriteIndex = 0;
					_dataSyncBufferXP1ReadIndex = 0;
					_dataSyncBufferXP2ReadIndex = 0;
					_dataSyncBufferXP1WritePrevIndex = 0;
					_dataSyncBufferXP2WritePrevIndex = 0;
					_dataSyncBufferXP1AvailableScan = 0;
					_dataSyncBufferXP2AvailableScan = 0;
					_startTriggerXP1Detected = false;
					_stopTriggerXP1Detected = false;
					_startTriggerXP2Detected = false;

					_startTriggerIDetected = false;
					_startTriggerIImuDetected = false;
					_startTriggerADetected = false;
					_stopTriggerIDetected = false;
					_stopTriggerIImuDetected = false;
					_stopTriggerADetected = false;

					_startTriggerXP1SyncBufferScan = 0;
					_startTriggerXP2SyncBufferScan = 0;
					_stopTriggerXP1SyncBufferScan = 0;
					_startTriggerISyncBufferScan = 0;
					_stopTriggerISyncBufferScan = 0;
					_startTriggerIImuSyncBufferScan = 0;
					_stopTriggerIImuSyncBufferScan = 0;
					_startTriggerASyncBufferScan = 0;
					_stopTriggerASyncBufferScan = 0;

					_startTriggerXP1TransferBufferDetected = false;
					_startTriggerXP2TransferBufferDetected = false;

					_dataSyncBufferIWriteIndex = 0;
					_dataSyncBufferIReadIndex = 0;
					_dataSyncBufferIWritePrevIndex = 0;
					_dataSyncBufferIAvailableScan = 0;
					_startTriggerIDetected = false;
					_stopTriggerIDetected = false;

					_startTriggerISyncBufferScan = 0;
					_stopTriggerISyncBufferScan = 0;

					_startTriggerITransferBufferDetected = false;
					_stopTriggerITransferBufferDetected = false;

					_dataSyncBufferIImuWriteIndex = 0;
					_dataSyncBufferIImuReadIndex = 0;
					_dataSyncBufferIImuWritePrevIndex = 0;
					_dataSyncBufferIImuAvailableScan = 0;
					_startTriggerIImuDetected = false;
					_stopTriggerIImuDetected = false;
					_startTriggerIImuSyncBufferScan = 0;
					_stopTriggerIImuSyncBufferScan = 0;
					_startTriggerIImuTransferBufferDetected = false;
					_stopTriggerIImuTransferBufferDetected = false;

					_dataSyncBufferAWriteIndex = 0;
					_dataSyncBufferAReadIndex = 0;
					_dataSyncBufferAWritePrevIndex = 0;
					_dataSyncBufferAAvailableScan = 0;
					_startTriggerADetected = false;
					_stopTriggerADetected = false;

					_startTriggerASyncBufferScan = 0;
					_stopTriggerASyncBufferScan = 0;

					_startTriggerATransferBufferDetected = false;
					_stopTriggerATransferBufferDetected = false;

					_daqHStatus = DaqHStatus.BeforeStartTrigger;
					for (int i = 0; i < 4; i++)
					{
						_startTriggerHSyncBufferScan[i] = 0;
						_stopTriggerHSyncBufferScan[i] = 0;
						_dataSyncBufferHWriteIndex[i] = 0;
						_dataSyncBufferHReadIndex[i] = 0;
						_dataSyncBufferHWritePrevIndex[i] = 0;
						_dataSyncBufferHAvailableScan[i] = 0;
						_startTriggerHDetected[i] = false;
						_stopTriggerHDetected[i] = false;
						_startTriggerHTransferBufferDetected[i] = false;
						_stopTriggerHTransferBufferDetected[i] = false;
					}

					// The sampling rate is looked up separately for each X device, and only X
					// devices receive it.
					if (flag_ExecuteX1) { Definitions.SamplingRate samplingRate = GetSamplingRate(); Xdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod, samplingRate); }
					if (flag_ExecuteX2) { Definitions.SamplingRate samplingRate = GetSamplingRate(); Xdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod, samplingRate); }
					if (flag_ExecuteP1) { Pdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod); }
					if (flag_ExecuteP2) { Pdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod); }
					if (flag_ExecuteB) { Bdevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod); }
					if (flag_ExecuteI) { Idevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod); }
					if (flag_ExecuteA) { Adevice.Capture.StartFromSensorADC(_dataAvailableEventPeriod); }
					if (flag_ExecuteH1) { Hdevice1.Capture.StartFromSensorADC(_dataAvailableEventPeriod); }
					if (flag_ExecuteH2) { Hdevice2.Capture.StartFromSensorADC(_dataAvailableEventPeriod); }
				}
			}
		}

		/// <summary>
		/// Persists the current configuration of each enabled X device. It takes the same lock, so
		/// it cannot interleave with the stop and restart sequences above.
		/// </summary>
		public void WX_SaveCurrentRxConfiguration()
		{
			lock (_codeLocker)
			{
				if (_xdevice1Enabled) { Xdevice1.SaveCurrentConfiguration(); }
				if (_xdevice2Enabled) { Xdevice2.SaveCurrentConfiguration(); }
			}
		}


		/// <summary>
		/// The first match wins. B devices force Hz_2000; A, H and P devices force Hz_1000. Only when
		/// none of those is enabled is the rate taken from the X acquisition type.
		/// </summary>
		private Definitions.SamplingRate GetSamplingRate()
		{

			// The checks are ordered, so with B and P both enabled the result is Hz_2000.
			if (_bdeviceEnabled) { return Definitions.SamplingRate.Hz_2000; }
			if (_adeviceEnabled) { return Definitions.SamplingRate.Hz_1000; }
			if (_hdevice1Enabled || _hdevice2Enabled) { return Definitions.SamplingRate.Hz_1000; }
			if (_pdevice1Enabled || _pdevice2Enabled) { return Definitions.SamplingRate.Hz_1000; }

			if (_xdevice1Enabled || _xdevice2Enabled)
			{
				// When both X devices are enabled, X2's configuration and sensor groups overwrite
				// X1's, so X2 decides the rate. captureConf is non-null inside this branch because
				// at least one X device is enabled.
				SyvaVik.Common.Interfaces.ICaptureConfiguration captureConf = null;
				if (_xdevice1Enabled) { captureConf = Xdevice1.Capture.Configuration(); }
				if (_xdevice2Enabled) { captureConf = Xdevice2.Capture.Configuration(); }

				bool emgEnabled = false;
				bool imuEnabled = false;
				bool emgImuEnabled = false;

				// The first pass matches against the enabled sensor groups.
				if (_xdevice1Enabled) { Xdevice1.GetEnabledSensorGroup(out emgEnabled, out imuEnabled, out emgImuEnabled); }
				if (_xdevice2Enabled) { Xdevice2.GetEnabledSensorGroup(out emgEnabled, out imuEnabled, out emgImuEnabled); }

				// Within a pass, the order is: 4 kHz EMG gives Hz_500, 2 kHz EMG variants give
				// Hz_1000, 500 Hz raw acc/gyro gives Hz_4000, 400 Hz IMU variants give Hz_400, and
				// 200 Hz mixed types give Hz_200. Each pure group is tested before the combined
				// EMG+IMU group. Example: an enabled EMG group set to Emg_4kHz returns Hz_500 even
				// if the IMU type is a 400 Hz one.
				if (emgEnabled && captureConf.EMG_AcqXType == Definitions.EmgAcqXType.Emg_4kHz) { return Definitions.SamplingRate.Hz_500; }
				if (emgImuEnabled && captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_4kHz) { return Definitions.SamplingRate.Hz_500; }

				if (emgEnabled && captureConf.EMG_AcqXType == Definitions.EmgAcqXType.Emg_2kHz) { return Definitions.SamplingRate.Hz_1000; }
				if (emgImuEnabled && (captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_2kHz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz)) { return Definitions.SamplingRate.Hz_1000; }

				if (imuEnabled && captureConf.IMU_AcqXType == Definitions.ImuAcqXType.RawAccGyroData_500Hz) { return Definitions.SamplingRate.Hz_4000; }
				if (emgImuEnabled && captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.RawAccGyroData_500Hz) { return Definitions.SamplingRate.Hz_4000; }

				if (imuEnabled && (captureConf.IMU_AcqXType == Definitions.ImuAcqXType.RawAccGyroMagData_400Hz || captureConf.IMU_AcqXType == Definitions.ImuAcqXType.Fused6xData_400Hz || captureConf.IMU_AcqXType == Definitions.ImuAcqXType.Fused9xData_400Hz)) { return Definitions.SamplingRate.Hz_400; }
				if (emgImuEnabled && (captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.RawAccGyroMagData_400Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Fused6xData_400Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Fused9xData_400Hz)) { return Definitions.SamplingRate.Hz_400; }
				if (imuEnabled && (captureConf.IMU_AcqXType == Definitions.ImuAcqXType.Mixed6xData_200Hz ||
									captureConf.IMU_AcqXType == Definitions.ImuAcqXType.Mixed9xData_200Hz)) { return Definitions.SamplingRate.Hz_200; }
				if (emgImuEnabled && (captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Mixed6xData_200Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Mixed9xData_200Hz)) { return Definitions.SamplingRate.Hz_200; }

				// The second pass repeats the same table against the used sensor groups and is
				// reached only when no enabled group matched.
				emgEnabled = false;
				imuEnabled = false;
				emgImuEnabled = false;

				if (_xdevice1Enabled) { Xdevice1.GetUsedSensorGroup(out emgEnabled, out imuEnabled, out emgImuEnabled); }
				if (_xdevice2Enabled) { Xdevice2.GetUsedSensorGroup(out emgEnabled, out imuEnabled, out emgImuEnabled); }

				if (emgEnabled && captureConf.EMG_AcqXType == Definitions.EmgAcqXType.Emg_4kHz) { return Definitions.SamplingRate.Hz_500; }
				if (emgImuEnabled && captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_4kHz) { return Definitions.SamplingRate.Hz_500; }

				if (emgEnabled && captureConf.EMG_AcqXType == Definitions.EmgAcqXType.Emg_2kHz) { return Definitions.SamplingRate.Hz_1000; }
				if (emgImuEnabled && (captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_2kHz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz)) { return Definitions.SamplingRate.Hz_1000; }

				if (imuEnabled && captureConf.IMU_AcqXType == Definitions.ImuAcqXType.RawAccGyroData_500Hz) { return Definitions.SamplingRate.Hz_4000; }
				if (emgImuEnabled && captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.RawAccGyroData_500Hz) { return Definitions.SamplingRate.Hz_4000; }

				if (imuEnabled && (captureConf.IMU_AcqXType == Definitions.ImuAcqXType.RawAccGyroMagData_400Hz || captureConf.IMU_AcqXType == Definitions.ImuAcqXType.Fused6xData_400Hz || captureConf.IMU_AcqXType == Definitions.ImuAcqXType.Fused9xData_400Hz)) { return Definitions.SamplingRate.Hz_400; }
				if (emgImuEnabled && (captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.RawAccGyroMagData_400Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Fused6xData_400Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Fused9xData_400Hz)) { return Definitions.SamplingRate.Hz_400; }
				if (imuEnabled && (captureConf.IMU_AcqXType == Definitions.ImuAcqXType.Mixed6xData_200Hz ||
									captureConf.IMU_AcqXType == Definitions.ImuAcqXType.Mixed9xData_200Hz)) { return Definitions.SamplingRate.Hz_200; }
				if (emgImuEnabled && (captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Mixed6xData_200Hz || captureConf.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Mixed9xData_200Hz)) { return Definitions.SamplingRate.Hz_200; }
			}

			// Fallback when no rule matched, or when no device family is enabled at all.
			return Definitions.SamplingRate.Hz_1000;
		}


		/// <summary>
		/// Exactly one branch runs, with precedence P, then B, then this system; with P connected,
		/// the X checkers are skipped. With no system connected, the configuration is left
		/// unchanged. Because it is passed by ref, rewrites made by the checkers reach the caller.
		/// </summary>
		internal static void CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref Definitions.CaptureConfiguration captureConfiguration)
		{
			if (isWavePSystemConnected)
			{
				EmgAcqP_CheckCaptureAcqTypes(isSyvaVikSystemConnected, isWavePSystemConnected, isWaveBSystemConnected, ref captureConfiguration);
				ImuAcqP_CheckCaptureAcqTypes(isSyvaVikSystemConnected, isWavePSystemConnected, isWaveBSystemConnected, ref captureConfiguration);
			}
			else if (isWaveBSystemConnected)
			{
				EmgAcqB_CheckCaptureAcqTypes(isSyvaVikSystemConnected, isWavePSystemConnected, isWaveBSystemConnected, ref captureConfiguration);
			}
			else if (isSyvaVikSystemConnected)
			{
				EmgAcqX_CheckCaptureAcqTypes(isSyvaVikSystemConnected, isWavePSystemConnected, isWaveBSystemConnected, ref captureConfiguration);
				ImuAcqX_CheckCaptureAcqTypes(isSyvaVikSystemConnected, isWavePSystemConnected, isWaveBSystemConnected, ref captureConfiguration);
				EmgImuAcqX_CheckCaptureAcqTypes(isSyvaVikSystemConnected, isWavePSystemConnected, isWaveBSystemConnected, ref captureConfiguration);
			}
		}

		/// <summary>
		/// When called through CheckCaptureAcqTypes, this runs only with P and B both disconnected,
		/// so its P rewrite and its exceptions take effect only when called with those flags set.
		/// EMG types other than the two cases below leave the configuration unchanged.
		/// </summary>
		internal static void EmgAcqX_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref Definitions.CaptureConfiguration captureConfiguration)
		{
			switch (captureConfiguration.EMG_AcqXType)
			{
				case Definitions.EmgAcqXType.Emg_2kHz:
					// The Emg_4kHz combined type is promoted to Emg_2kHz to match the EMG type.
					if (captureConfiguration.EMG_IMU_AcqXType == Definitions.EmgImuAcqXType.Emg_4kHz)
					{
						captureConfiguration.EMG_IMU_AcqXType = Definitions.EmgImuAcqXType.Emg_2kHz;
					}
					// With a P system connected, P's EMG acquisition is set to its one type rather
					// than rejected.
					if (isWavePSystemConnected) { captureConfiguration.EMG_AcqPType = Definitions.EmgAcqPType.Emg_2kHz_Acc_142Hz; }
					// Even the 2 kHz mode is rejected with a B system connected, after the
					// combined type and P type may already have been rewritten.
					if (isWaveBSystemConnected)
					{
						throw new SyvaVik.Common.Exceptions.DaqDeviceException(SyvaVik.Common.Exceptions.DaqDeviceExceptionType.unableToSetCaptureConfiguration, Definitions.DeviceError.UnavailableBSystemEmgAcqType);
					}
					break;
				case Definitions.EmgAcqXType.Emg_4kHz:
					// The combined type is set before the connection checks, and the ref parameter
					// keeps this change with the caller even when an exception follows.
					captureConfiguration.EMG_IMU_AcqXType = Definitions.EmgImuAcqXType.Emg_4kHz;
					// The Emg_4kHz X EMG mode cannot run alongside a P system or a B system; either
					// one raises a configuration error.
					if (isWavePSystemConnected)
					{
						throw new SyvaVik.Common.Exceptions.DaqDeviceException(SyvaVik.Common.Exceptions.DaqDeviceExceptionType.unableToSetCaptureConfiguration, Definitions.DeviceError.UnavailablePSystemEmgAcqType);
					}
					if (isWaveBSystemConnected)
					{
						throw new SyvaVik.Common.Exceptions.DaqDeviceException(SyvaVik.Common.Exceptions.DaqDeviceExceptionType.unableToSetCaptureConfiguration, Definitions.DeviceError.UnavailableBSystemEmgAcqType);
					}
					break;
			}
		}
	}
}
