using System;
using System.Threading;
using CyUSB;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.H;
using SyvaVik.Sys.H.Definitions;

namespace SyvaVik.Sys.H
{
	internal class HDataTransfer : IDisposable
	{
		#region : Fields (private) :

		private readonly HDevice _device;
		private HDataProcessing _dataProcessing;
		private int _dataEndPointBufferSize;
		private int _eventFilterScanDelay;

		/// <summary>
		/// Holds words from the endpoint. The copy loop writes at _circularBufferIndex and the
		/// packet scanner reads at _monintoringBufferIndex, and both indexes wrap to 0 at
		/// _circularBufferSize.
		/// </summary>
		private UInt16[] _circularBuffer;
		private int _circularBufferSize;
		private long _circularBufferIndex;
		private long _monintoringBufferIndex;

		/// <summary>
		/// Keeps each sensor slot's 35 data words from the last valid packet. A lost packet leaves
		/// the previous contents in place, and DecodeSensorData then reuses them.
		/// </summary>
		private UInt16[,] _sensorPacketBuffer;
		private float[,,] _hDsEmgSamples;
		private float[,] _emgSamples;

		private short[] _sensorStates;
		private int[] _sensorRFLostPackets;
		private long[] _sensorReceivedRFPackets;
		private bool[] _sensorDataReceived;
		private int[] _sensorConsecutiveRFLostPackets;
		private int[] _sensorConsecutiveRFValidPackets;
		/// <summary>
		/// Counts the scans decoded in the current batch. It is also the scan offset where the next
		/// packet's scans and any trigger scan are placed.
		/// </summary>
		private int _samplesNumber;
		/// <summary>
		/// Circular-buffer index of the last sync word (0x9016) seen; the packet word offsets in
		/// XferData are relative to it.
		/// </summary>
		private long _packetIndex;
		private long _newSamples;
		/// <summary>
		/// Counts the words since that sync word. Only a count of exactly 692 when the next sync
		/// word arrives marks a complete packet.
		/// </summary>
		private long _packetLengthCounter;
		private int _hwCounter;
		private int _hwCounterRef;
		private int _USBlostPackets;
		private int[] _reserved_A;
		private int[] _reserved_B;

		private bool _isExternalTriggerEnabled;
		private int _externalTriggerActiveLevel;
		private bool _isExternalTriggerStopDisabled;
		/// <summary>
		/// Debounce counters, which callStart resets to 22. Each counts down by one per trigger bit
		/// while the level holds, and an edge is accepted at 0, so 22 consecutive bits are needed.
		/// </summary>
		private int _internalTriggerONFilterCount;
		private int _internalTriggerOFFFilterCount;
		private int _externalTriggerONFilterCount;
		private int _externalTriggerOFFFilterCount;
		/// <summary>
		/// _isFirstTimeStart and _isFirstTimeStop alternate so that starts and stops are reported
		/// in turn, beginning with a start.
		/// </summary>
		private bool _isFirstTimeStart;
		private bool _isFirstTimeStop;
		/// <summary>
		/// Set once an external trigger bit is seen at the inactive level; external edges are only
		/// tracked after that.
		/// </summary>
		private bool _externalTriggerCheckEnabled;
		/// <summary>
		/// Static, so it is shared by every instance. callStart clears it, and the first LockNLoad
		/// call then sends the start-up commands once.
		/// </summary>
		private static bool _isStartCalled;

		private HDataTransferState _state;
		private bool _isTransferInProgress;

		private Thread tListen;
		private readonly object _isTransferInProgresLocker = new object();
		private readonly object _stateLocker = new object();
		private readonly object _externalTriggerEnabledLocker = new object();
		private readonly object _triggerActiveLevelLocker = new object();
		private readonly object _externalTriggerStopDisabledLocker = new object();

		/// <summary>
		/// The transfer thread sets this when its read loop begins, and callStart polls it to know
		/// the thread is running.
		/// </summary>
		private volatile bool _istListenInProgress;

		private DateTime _time1;
		private DateTime _time2;
		private TimeSpan _elapsedTime;
		private double _transferredBytes;

		private int _dataTransferRate;
		private int dataTransferRateThreshold;
		private bool _usbLowPerformance;

		private bool _disposed;
		private bool _isFirstDataAvailableEvent;
		private bool _isFirstPacketCounterCheck;

		#endregion : Fields :

		#region : Fields (internal) :

		internal bool[] _enabledHDsEmg;
		internal SensorMode[] _sensorType;

		#endregion : Fields :

		#region : Fields (private) :

		private HDsEmgAcqType _hDsEmgAcqType;
		private double _timeFromStartTriggerCounter;   
		private bool _timeFromStartTriggerCounterEnabled;
		private double _scanRatePeriod;
		private int _endPointBufferQueueLen;
		/// <summary>
		/// True for the 100 ms event period and for unrecognised periods; in that mode XferData
		/// sleeps 2 ms after each transfer.
		/// </summary>
		private bool _executeSleep;

		/// <summary>
		/// Sliding window of the last three words, compared with the sync sequence 0x2211, 0xBBAA,
		/// 0x9016. _dataPacketStartSeqIndex counts up to 3 while the window first fills.
		/// </summary>
		private UInt16[] _dataPacketStartSeqBuff;
		private int _dataPacketStartSeqIndex;
		private int _dataPacketCounter;
		private int _scanPerDevicePacket;
		private SyvaVik.Common.Definitions.SamplingRate _samplingRate;

		#endregion : Fields :

		#region : Constructor :

		/// <summary>
		/// Defaults match the 2 kHz case that Start selects; the buffers are only allocated by
		/// callStart.
		/// </summary>
		internal HDataTransfer(HDevice device)
		{
			_disposed = false;
			TransferInProgress = false;
			_istListenInProgress = false;
			State = HDataTransferState.Idle;
			_device = device;
			_hDsEmgAcqType = HDsEmgAcqType.HDsEmg_2kHz;
			_scanRatePeriod = 1;
			_scanPerDevicePacket = 20;
			_eventFilterScanDelay = 21;
			_samplingRate = SyvaVik.Common.Definitions.SamplingRate.Hz_2000;
			_dataPacketStartSeqBuff = new UInt16[3];
			_dataPacketStartSeqIndex = 0;
			_dataPacketCounter = 0;
			_endPointBufferQueueLen = 128;
			_executeSleep = true;

			_isStopTriggerRequested = false;
			_isStartTriggerRequested = false;

		}

		#endregion : Constructor :

		#region : Methods (internal) :

		#region : Functions :

		/// <summary>
		/// Returns ActionNotAllowedInTheCurrentDataTransferState unless State is Idle. Otherwise it
		/// copies the trigger settings into the lock-guarded properties, because the transfer
		/// thread reads them for each trigger bit, and then passes on callStart's result.
		/// </summary>
		internal SyvaVik.Common.Definitions.DeviceError Start(ICaptureConfiguration captureConfiguration, SyvaVik.Common.Definitions.DataAvailableEventPeriod dataAvailableEventPeriod)
		{
			if (this.State == HDataTransferState.Idle)
			{
				SyvaVik.Common.Definitions.SamplingRate dataXferRate = Common.Definitions.SamplingRate.Hz_2000;

				// Only the 2 kHz acquisition type has a case; any other value keeps the
				// constructor's 20 scans per packet and the 2000 Hz default set above.
				switch (_hDsEmgAcqType)
				{
				case Common.Definitions.HDsEmgAcqType.HDsEmg_2kHz:
					{
						_scanPerDevicePacket = 20;
						_eventFilterScanDelay = 21;
						dataXferRate = Common.Definitions.SamplingRate.Hz_2000;
						break;
					}
				}

				IsExternalTriggerEnabled = captureConfiguration.ExternalTriggerEnabled;
				ExternalTriggerActiveLevel = captureConfiguration.ExternalTriggerActiveLevel;
				IsExternalTriggerStopDisabled = captureConfiguration.ExternalTriggerStopDisabled;

				// Seconds per scan: 1 / 2000 = 0.0005 at 2 kHz.
				_scanRatePeriod = 1.0 / SamplingRateHelper.ConvertEnumToUShort(dataXferRate);
				// Each device packet is 1384 bytes (692 words) carrying 20 scans. The rate in
				// bytes per millisecond is therefore 1384 × 2000 / (20 × 1000) = 138 after integer
				// division.
				_dataTransferRate = 1384 * SamplingRateHelper.ConvertEnumToUShort(dataXferRate) / (_scanPerDevicePacket * 1000);

				// Sets a threshold 8% below the rate: 138 − 138 × 8 / 100 = 138 − 11 = 127.
				dataTransferRateThreshold = _dataTransferRate - (_dataTransferRate * 8 / 100);
				_usbLowPerformance = false;

				DeviceError ret = callStart(dataAvailableEventPeriod);
				if (ret != DeviceError.Success)
					return ret;
			}
			else
				return DeviceError.ActionNotAllowedInTheCurrentDataTransferState;
			return DeviceError.Success;
		}

		/// <summary>
		/// Sizes the buffers from the event period and resets all per-run state. It then starts the
		/// transfer thread and waits up to about 2 s (200 polls of 10 ms) for the thread to report
		/// running before setting State to Transfering.
		/// </summary>
		private DeviceError callStart(SyvaVik.Common.Definitions.DataAvailableEventPeriod dataAvailableEventPeriod)
		{
			int multiplier = 14;
			_endPointBufferQueueLen = 128;
			_executeSleep = true;

			// The multiplier sets how many max-size USB packets make one transfer, so a smaller
			// multiplier completes transfers, and raises events, more often. The two shortest
			// periods also queue 256 transfers instead of 128.
			switch (dataAvailableEventPeriod)
			{
			case SyvaVik.Common.Definitions.DataAvailableEventPeriod.ms_100:
				{
					multiplier = 14;
					_endPointBufferQueueLen = 128;
					_executeSleep = true;
					break;
				}
			case SyvaVik.Common.Definitions.DataAvailableEventPeriod.ms_50:
				{
					multiplier = 7;
					_endPointBufferQueueLen = 128;
					_executeSleep = false;
					break;
				}
			case SyvaVik.Common.Definitions.DataAvailableEventPeriod.ms_25:
				{
					multiplier = 3;
					_endPointBufferQueueLen = 256;
					_executeSleep = false;
					break;
				}
			case SyvaVik.Common.Definitions.DataAvailableEventPeriod.ms_10:
				{
					multiplier = 2;
					_endPointBufferQueueLen = 256;
					_executeSleep = false;
					break;
				}
			}
			// Counts the device packets that fit in one transfer, plus one for a packet spanning
			// two transfers. With a 512-byte MaxPktSize and multiplier 14 this is 7168 / 1384 = 5,
			// plus 1 = 6 packets, or 120 scans per sample array.
			int nPktInDataEndPointBuffer = _device.DataEndPoint.MaxPktSize * multiplier / 1384 + 1;
			int scanNumberInDataBuffer = nPktInDataEndPointBuffer * _scanPerDevicePacket;

			// Sized in words to ten times the transfer size in bytes, which is room for twenty
			// full transfers: 71680 words in the 512 × 14 example.
			_circularBufferSize = _device.DataEndPoint.MaxPktSize * multiplier * 10;
			_circularBuffer = new UInt16[_circularBufferSize];
			_sensorPacketBuffer = new UInt16[5, 35];
			_hDsEmgSamples = new float[4, 32, scanNumberInDataBuffer];
			_emgSamples = new float[4, scanNumberInDataBuffer];
			_enabledHDsEmg = new bool[4];
			// The enabled flags decide which of the four sensor slots DecodeSensorData decodes.
			_device._sensor.GetEnabledSensors(_enabledHDsEmg);
			_sensorStates = new short[4];
			_sensorRFLostPackets = new int[4];
			_sensorReceivedRFPackets = new long[4];
			_sensorDataReceived = new bool[4];
			_sensorConsecutiveRFLostPackets = new int[4];
			_sensorConsecutiveRFValidPackets = new int[4];
			_sensorType = new SyvaVik.Common.Definitions.SensorMode[4];
			_reserved_A = new int[scanNumberInDataBuffer];
			_reserved_B = new int[scanNumberInDataBuffer];
			_device._sensor.GetSensorType(_sensorType);

			_circularBufferIndex = 0;
			_monintoringBufferIndex = 0;
			_packetIndex = 0;
			_newSamples = 0;
			_USBlostPackets = 0;
			_dataPacketStartSeqIndex = 0;
			_dataPacketCounter = 0;
			for (int i = 0; i < scanNumberInDataBuffer; i++)
				_reserved_A[i] = 0;
			for (int i = 0; i < scanNumberInDataBuffer; i++)
				_reserved_B[i] = 0;
			for (int i = 0; i < 4; i++)
			{
				_sensorRFLostPackets[i] = 0;
				_sensorReceivedRFPackets[i] = 0;
				_sensorConsecutiveRFLostPackets[i] = 0;
				_sensorConsecutiveRFValidPackets[i] = 0;
				_sensorDataReceived[i] = false;
			}
			_packetLengthCounter = 0;
			_hwCounter = 0;
			_hwCounterRef = 0;
			// Clearing the static flag makes the new thread send its start-up commands.
			_isStartCalled = false;
			_internalTriggerONFilterCount = 22;
			_internalTriggerOFFFilterCount = 22;
			_externalTriggerONFilterCount = 22;
			_externalTriggerOFFFilterCount = 22;
			_isFirstTimeStart = true;
			_isFirstTimeStop = true;
			_externalTriggerCheckEnabled = false;
			_timeFromStartTriggerCounter = 0;
			_timeFromStartTriggerCounterEnabled = false;
			_isFirstDataAvailableEvent = true;
			_isFirstPacketCounterCheck = true;
			_isStopTriggerRequested = false;
			_isStartTriggerRequested = false;

			// Sets the transfer length in bytes. The abort and reset drop any transfers still
			// pending on the endpoint before the new queue is posted.
			_dataEndPointBufferSize = _device.DataEndPoint.MaxPktSize * multiplier;
			_device.DataEndPoint.XferSize = _dataEndPointBufferSize;
			_device.DataEndPoint.Abort();
			_device.DataEndPoint.Reset();

			// Must be true before the thread starts, or XferData's loop would exit at once.
			TransferInProgress = true;
			_istListenInProgress = false;

			tListen = new Thread(new ThreadStart(this.XferThread));
			tListen.IsBackground = true;
			tListen.Priority = ThreadPriority.Highest;
			tListen.Start();

			int timeout = 0;
			// If the thread never sets the flag, the error is returned and State stays Idle.
			while (!_istListenInProgress && timeout < 200)
			{
				Thread.Sleep(10);
				timeout++;
			}
			if (timeout >= 200)
				return DeviceError.DataTransferThreadStartingTimeout;
			State = HDataTransferState.Transfering;

			return DeviceError.Success;
		}

		/// <summary>
		/// Runs on the transfer thread. Any exception escaping LockNLoad or XferData lands in the
		/// catch, including the ThreadAbortException raised by callStop's Thread.Abort, and the
		/// catch marks the transfer stopped and Idle.
		/// </summary>
		private void XferThread()
		{
			// One command, data and overlap buffer per queued transfer; LockNLoad fills them slot
			// by slot.
			byte[][] commandsBuffer = new byte[_endPointBufferQueueLen][];
			byte[][] xferBuffer = new byte[_endPointBufferQueueLen][];
			byte[][] oLaps = new byte[_endPointBufferQueueLen][];
			int i = 0;

			try
			{
				LockNLoad(ref i, commandsBuffer, xferBuffer, oLaps);
			}
			catch
			{
				TransferInProgress = false;
				State = HDataTransferState.Idle;
			}
		}

		/// <summary>
		/// Each call allocates and pins slot j's three buffers, posts that slot's transfer and
		/// recurses for the next slot, so every slot stays pinned by a fixed block that is still
		/// open. Only the deepest call, where j reaches the queue length, runs XferData, which
		/// therefore works with all buffers pinned. The recursion goes 128 or 256 frames deep.
		/// </summary>
		private unsafe void LockNLoad(ref int j, byte[][] cBufs, byte[][] xBufs, byte[][] oLaps)
		{
			cBufs[j] = new byte[38]; // Infos
			xBufs[j] = new byte[_dataEndPointBufferSize];
			oLaps[j] = new byte[_device.DataEndPoint.OverlapSignalAllocSize];

			fixed (byte* bpOvrLap = oLaps[j], bpCmdBuf = cBufs[j], bpXferBuf = xBufs[j])
			{
				byte* bp;
				bp = bpCmdBuf;
				bp = bpXferBuf;

				// Allocate the overlap structure, explicitly typecast to an _OVERLAPPED structure
				OVERLAPPED* ovLapStatus = (OVERLAPPED*)bpOvrLap;

				// Creates the event the endpoint signals when this slot's transfer completes; it
				// is auto-reset, unsignalled and unnamed.
				ovLapStatus->hEvent = PInvoke.CreateEvent(0, 0, 0, 0);

				// Sent once per start, before the first transfer is posted.
				if (!_isStartCalled)
				{
					byte[] Command = null;
					_device.SendCommand(HCommand.CMD_INT_TRIGGER_OFF, ref Command);
					_device.SendCommand(HCommand.CMD_EXT_FIFO_RESET_DI, ref Command);
					_isStartCalled = true;
				}

				int iBufSize = _dataEndPointBufferSize;
				// iBufSize is passed by reference and holds the requested byte count.
				_device.DataEndPoint.BeginDataXfer(ref cBufs[j], ref xBufs[j], ref iBufSize, ref oLaps[j]);

				j++;
				if (j < _endPointBufferQueueLen)
				{
					LockNLoad(ref j, cBufs, xBufs, oLaps);
				}
				else
				{
					XferData(cBufs, xBufs, oLaps);
				}

			}
		}

		/// <summary>
		/// Cycles round-robin through the slots: it waits for slot k, copies its bytes into the
		/// circular buffer, scans the new words for packets, raises at most one DataAvailable event
		/// for the batch, then reposts slot k. It runs until TransferInProgress goes false.
		/// </summary>
		private unsafe void XferData(byte[][] commandsBuffer, byte[][] XferBuffer, byte[][] oLaps)
		{
			int k = 0;
			int[] lostPacketCounter = new int[4];
			int xUses = 0;
			_transferredBytes = 0;

			// Marks the read loop as running, which releases callStart's wait.
			_time1 = DateTime.Now;
			_istListenInProgress = true;

			while (TransferInProgress)
			{
				fixed (byte* bpOvrLap = oLaps[k], bpCmdBuf = commandsBuffer[k], bpXferBuf = XferBuffer[k])
				{
					byte* bp;
					bp = bpCmdBuf;
					bp = bpXferBuf;

					// Point to the transfer overlap structure using the IOContext index
					OVERLAPPED* ovLapStatus = (OVERLAPPED*)bpOvrLap;

					// Wait for the transfer to complete for up to 500ms
					if (!_device.DataEndPoint.WaitForXfer(ovLapStatus->hEvent, 500))
					{
						// On a 500 ms timeout the pending transfers are aborted, and the event is
						// awaited once more so the slot completes before FinishDataXfer.
						_device.DataEndPoint.Abort();

						// Wait for Aborted transfers to complete
						PInvoke.WaitForSingleObject(ovLapStatus->hEvent, 500);
					}
				}

				// Finish off the transfer
				if (_device.DataEndPoint.FinishDataXfer(ref commandsBuffer[k], ref XferBuffer[k], ref xUses, ref oLaps[k]))
				{
					// xUses is the byte count actually received.
					_transferredBytes += xUses;

					// Bytes pair up little-endian into words: the bytes 0x11, 0x22 give 0x2211.
					for (int i = 0; i < xUses; i += 2)
					{
						_circularBuffer[_circularBufferIndex] = (ushort)((XferBuffer[k][i + 1] << 8) | (XferBuffer[k][i]));
						_circularBufferIndex++;
						if (_circularBufferIndex == _circularBufferSize)
							_circularBufferIndex = 0;
					}

					// Counts the unread words between reader and writer, allowing for wrap. With
					// 1000 words, the writer at 100 and the reader at 900, this gives 1000 − 900 +
					// 100 = 200.
					if (_circularBufferIndex >= _monintoringBufferIndex)
						_newSamples = _circularBufferIndex - _monintoringBufferIndex;
					else
						_newSamples = _circularBufferSize - _monintoringBufferIndex + _circularBufferIndex;

					// Per-batch results: the scan count and trigger flags start fresh, while the
					// debounce counters and the sync window carry over.
					_samplesNumber = 0;
					int i1 = 0;
					bool startTriggerDetected = false;
					bool stopTriggerDetected = false;
					int startTriggerScan = 0;
					int stopTriggerScan = 0;
					int startTriggerInsoleScan = 0;
					int stopTriggerInsoleScan = 0;
					int startTriggerInsoleImuScan = 0;
					int stopTriggerInsoleImuScan = 0;
					int startTriggerAnalogScan = 0;
					int stopTriggerAnalogScan = 0;
					UInt16 intTriggerLowWord = 0;
					UInt16 intTriggerHighWord = 0;
					UInt16 exTriggerLowWord = 0;
					UInt16 exTriggerHighWord = 0;
					int lostPackets = 0;

					while ((i1 < _newSamples) && TransferInProgress)
					{
						bool isSync = false;
						// Until three words have been collected the window only fills, and no sync
						// is tested.
						if (_dataPacketStartSeqIndex == 3)
						{
							_dataPacketStartSeqBuff[0] = _dataPacketStartSeqBuff[1];
							_dataPacketStartSeqBuff[1] = _dataPacketStartSeqBuff[2];
							_dataPacketStartSeqBuff[2] = _circularBuffer[_monintoringBufferIndex];

							if ((_dataPacketStartSeqBuff[0] == 0x2211) &&
								(_dataPacketStartSeqBuff[1] == 0xBBAA) &&
								(_dataPacketStartSeqBuff[2] == 0x9016))
							{
								isSync = true;
							}
						}
						else
						{
							_dataPacketStartSeqBuff[_dataPacketStartSeqIndex] = _circularBuffer[_monintoringBufferIndex];
							_dataPacketStartSeqIndex++;
						}

						if (isSync == true)
						{
							_dataPacketCounter++;
							// Counting from the previous sync word, the next sync's last word
							// arrives at count 692 only when a whole packet lies between them.
							// Shorter or longer runs are skipped without decoding.
							if (_packetLengthCounter == 692)
							{
								// That packet: 18 slots of 36 words (a status word whose bit 0 marks a
								// lost packet, then 35 data words), the remote-control slot, then the
								// trigger words. The hub's four sensors are slots 0 to 3.
								var isValidPackets = new bool[4];
								for (int s = 0; s < 4; s++)
								{
									// Offsets are relative to the previous sync word at
									// _packetIndex, and Word wraps them, so a packet split across
									// the buffer end is read correctly.
									isValidPackets[s] = (Word(_packetIndex + 1 + 36 * s) & 0x1) == 0;
									if (isValidPackets[s])
										for (int j = 0; j < 35; j++)
											_sensorPacketBuffer[s, j] = Word(_packetIndex + 2 + 36 * s + j);
									if (_enabledHDsEmg[s])
										DecodeSensorData(s, isValidPackets);
								}
								// Slot 19 holds the trigger words. The 16 bits of the low word
								// plus the low 4 bits of the high word give 20 bits, one per scan
								// of this packet.
								intTriggerLowWord = Word(_packetIndex + 1 + 36 * 19);
								intTriggerHighWord = (UInt16)(Word(_packetIndex + 2 + 36 * 19) & 0x000F);
								exTriggerLowWord = Word(_packetIndex + 3 + 36 * 19);
								exTriggerHighWord = (UInt16)(Word(_packetIndex + 4 + 36 * 19) & 0x000F);
								// The flag selects the detector. Both detectors place
								// startTriggerScan and stopTriggerScan relative to _samplesNumber,
								// which is why _samplesNumber is only advanced afterwards.
								if (IsExternalTriggerEnabled)
									DetectExternalAndMixedTriggerActivation(exTriggerLowWord, exTriggerHighWord, intTriggerLowWord, intTriggerHighWord, ref startTriggerDetected, ref stopTriggerDetected, ref startTriggerScan, ref stopTriggerScan);
								else
									DetectInternalTriggerActivation(intTriggerLowWord, intTriggerHighWord, ref startTriggerDetected, ref stopTriggerDetected, ref startTriggerScan, ref stopTriggerScan);
								_samplesNumber = _samplesNumber + _scanPerDevicePacket;
							}
							// Restarting the count at this sync word makes it the base for the
							// next packet.
							_packetLengthCounter = 1;
							_packetIndex = _monintoringBufferIndex;
						}
						else
							_packetLengthCounter++;

						_monintoringBufferIndex++;
						if (_monintoringBufferIndex == _circularBufferSize)
							_monintoringBufferIndex = 0;
						i1++;
					}

					// Without a stop in this batch, the active interval runs to the end of the
					// batch.
					if (!stopTriggerDetected)
						stopTriggerScan = _samplesNumber;
					// Adds the batch's active duration in seconds: a start at scan 5 in a 60-scan
					// batch gives (60 − 5) × 0.0005 = 0.0275.
					if (_timeFromStartTriggerCounterEnabled)
						_timeFromStartTriggerCounter = _timeFromStartTriggerCounter + ((stopTriggerScan - startTriggerScan) * _scanRatePeriod);

					// Requests set outside the thread force a flag on this batch, keeping whatever
					// scan values were found.
					if (_isStopTriggerRequested)
					{
						_isStopTriggerRequested = false;
						stopTriggerDetected = true;
						stopTriggerAnalogScan = 0;
					}

					if (_isStartTriggerRequested)
					{
						_isStartTriggerRequested = false;
						startTriggerDetected = true;
						startTriggerAnalogScan = 0;
					}

					// An event needs a subscriber, a running transfer, and either samples or a
					// trigger edge. The non-short-circuit | evaluates all three terms but gives
					// the same result.
					if (DataAvailable != null && TransferInProgress && (_samplesNumber > 0 | stopTriggerDetected | startTriggerDetected))
					{
						// The sample and state arrays are the shared fields, which the next batch
						// overwrites after the handler returns, so a handler that keeps them must
						// copy them.
						SyvaVik.Common.Definitions.DataAvailableEventArgs args = new SyvaVik.Common.Definitions.DataAvailableEventArgs
						{
							ScanNumber = _samplesNumber,
							EmgSamples = _emgSamples,
							ImuSamples = null,
							FootSwSamples = null,
							FootSwRawSamples = null,
							AccelerometerSamples = null,
							GyroscopeSamples = null,
							MagnetometerSamples = null,
							SyncSamples = null,
							SensorStates = _sensorStates,
							FootSwSensorStates = null,
							StartTriggerDetected = startTriggerDetected,
							StopTriggerDetected = stopTriggerDetected,
							StartTriggerScan = startTriggerScan,
							StopTriggerScan = stopTriggerScan,
							StartInsoleTriggerDetected = startTriggerDetected,
							StopInsoleTriggerDetected = stopTriggerDetected,
							StartInsoleTriggerScan = startTriggerInsoleScan,
							StopInsoleTriggerScan = stopTriggerInsoleScan,
							StartInsoleImuTriggerDetected = startTriggerDetected,
							StopInsoleImuTriggerDetected = stopTriggerDetected,
							StartInsoleImuTriggerScan = startTriggerInsoleImuScan,
							StopInsoleImuTriggerScan = stopTriggerInsoleImuScan,
							StartAnalogTriggerDetected = false,
							StopAnalogTriggerDetected = false,
							StartAnalogTriggerScan = 0,
							StopAnalogTriggerScan = 0,
							DataTransferRate = _dataTransferRate,
							UsbLostPackets = _USBlostPackets,
							UsbLowPerformance = _usbLowPerformance,
							Reserved_A = _reserved_A,
							Reserved_B = _reserved_B,
							RemoteControlEvents = null,
							RemoteControlState = 0,
							InsoleScanNumber = 0,
							InsoleImuScanNumber = 0,
							InsoleSamples = null,
							InsoleImuSamples = null,
							InsoleAccelerometerSamples = null,
							InsoleGyroscopeSamples = null,
							InsoleStates = null,
							AnalogScanNumber = 0,
							AnalogSamples = null,
							AnalogStates = null
						};

						// The first qualifying batch is built but never raised; every later one
						// is.
						if (!_isFirstDataAvailableEvent)
						{
							if (DataAvailable != null)
								DataAvailable(this, args);
						}
						startTriggerDetected = false;
						stopTriggerDetected = false;
						_isFirstDataAvailableEvent = false;

					}

					// Sleeps only in the 100 ms mode.
					if (_executeSleep)
						Thread.Sleep(2);
				} // if (_device.DataEndPoint.FinishDataXfer(ref commandsBuffer[k], ref XferBuffer[k], ref xUses, ref oLaps[k]))

				// The slot is reposted with the full size whether or not FinishDataXfer succeeded,
				// then k moves to the next slot, wrapping at the queue length.
				xUses = _dataEndPointBufferSize;
				if (TransferInProgress)
				{
					_device.DataEndPoint.BeginDataXfer(ref commandsBuffer[k], ref XferBuffer[k], ref xUses, ref oLaps[k]);
					k++;
					if (k == _endPointBufferQueueLen)
						k = 0;
				}
			}
		} // {XferData(byte[][] commandsBuffer, byte[][] XferBuffer, byte[][] oLaps)}

		/// <summary>
		/// Writes the sensor's 20 EMG words (data words 3 to 22, offset binary) as scans from
		/// _samplesNumber on, in microvolts, and its state: the low four bits of data word 32 with
		/// 0x10 for a valid packet. A lost packet repeats the last EMG word of the sensor's last valid
		/// packet, and its state is 0.
		/// </summary>
		private void DecodeSensorData(int sensor, bool[] isValidPackets)
		{
			// Subtracting 32768 centres the offset-binary value: a raw 32768 gives 0, and 33768
			// gives 1000 ADC units before scaling.
			for (int j = 0; j < _scanPerDevicePacket; j++)
				_emgSamples[sensor, _samplesNumber + j] = (float)(((isValidPackets[sensor] ? _sensorPacketBuffer[sensor, 3 + j] : _sensorPacketBuffer[sensor, 22]) - 32768) * HConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
			// For example, a valid packet whose word 32 is 0x0005 gives state 0x15 = 21.
			_sensorStates[sensor] = (short)(isValidPackets[sensor] ? (_sensorPacketBuffer[sensor, 32] & 0x0F) | 0x10 : 0);
		}

		/// <summary>
		/// Reads at any index past the buffer end by wrapping: with size 100, index 105 reads word
		/// 5.
		/// </summary>
		private UInt16 Word(long index)
		{
			return _circularBuffer[index % _circularBufferSize];
		}

		/// <summary>
		/// Raises one batch event like XferData's but with EmgSamples null. It then raises
		/// lostPackets further events of _scanPerDevicePacket scans each, whose arrays are newly
		/// allocated and so all zero, with no trigger flags and StopTriggerScan at the scan count.
		/// None are raised while _isFirstDataAvailableEvent is still set.
		/// </summary>
		private void DuplicateAndPublishLastPackets(
			int lostPackets, 
			bool isStartRequested, bool isStopRequested, int startTriggerScan, int stopTriggerScan,
			int startTriggerInsoleScan, int stopTriggerInsoleScan,
			int startTriggerInsoleImuScan, int stopTriggerInsoleImuScan
			)
		{
			if (DataAvailable != null && TransferInProgress && (_samplesNumber > 0 | isStopRequested | isStartRequested))
			{
				SyvaVik.Common.Definitions.DataAvailableEventArgs args = new SyvaVik.Common.Definitions.DataAvailableEventArgs
				{
					ScanNumber = _samplesNumber,
					EmgSamples = null,
					ImuSamples = null,
					FootSwSamples = null,
					FootSwRawSamples = null,
					AccelerometerSamples = null,
					GyroscopeSamples = null,
					MagnetometerSamples = null,
					SyncSamples = null,
					SensorStates = _sensorStates,
					FootSwSensorStates = null,
					StartTriggerDetected = isStartRequested,
					StopTriggerDetected = isStopRequested,
					StartTriggerScan = startTriggerScan,
					StopTriggerScan = stopTriggerScan,
					StartInsoleTriggerDetected = isStartRequested,
					StopInsoleTriggerDetected = isStopRequested,
					StartInsoleTriggerScan = startTriggerInsoleScan,
					StopInsoleTriggerScan = stopTriggerInsoleScan,
					StartInsoleImuTriggerDetected = isStartRequested,
					StopInsoleImuTriggerDetected = isStopRequested,
					StartInsoleImuTriggerScan = startTriggerInsoleImuScan,
					StopInsoleImuTriggerScan = stopTriggerInsoleImuScan,
					StartAnalogTriggerDetected = false,
					StopAnalogTriggerDetected = false,
					StartAnalogTriggerScan = 0,
					StopAnalogTriggerScan = 0,
					DataTransferRate = _dataTransferRate,
					UsbLostPackets = _USBlostPackets,
					UsbLowPerformance = _usbLowPerformance,
					Reserved_A = _reserved_A,
					Reserved_B = _reserved_B,
					RemoteControlEvents = null,
					RemoteControlState = 0,
					InsoleScanNumber = 0,
					InsoleImuScanNumber = 0,
					InsoleSamples = null,
					InsoleImuSamples = null,
					InsoleAccelerometerSamples = null,
					InsoleGyroscopeSamples = null,
					InsoleStates = null,
					AnalogScanNumber = 0,
					AnalogSamples = null,
					AnalogStates = null
				};

				if (!_isFirstDataAvailableEvent)
				{
					if (DataAvailable != null)
						DataAvailable(this, args);
				}
				isStartRequested = false;
				isStopRequested = false;
				_isFirstDataAvailableEvent = false;
			}

			#region : Fill-in EMG channels :

			float[,] emgSamples = new float[4, _scanPerDevicePacket];
			float[,] footSwSamples = new float[2, _scanPerDevicePacket];
			float[,,] footSwRawSamples = new float[2, 4, _scanPerDevicePacket];
			float[,,] accelerometerSamples = new float[4, 3, _scanPerDevicePacket];
			float[,,] gyroscopeSamples = new float[4, 3, _scanPerDevicePacket];
			float[,,] magnetometerSamples = new float[4, 3, _scanPerDevicePacket];
			short[] sensorStates = new short[4];
			short[] footSwSensorStates = new short[2];
			float[,,] imuSamples = new float[4, 4, _scanPerDevicePacket];
			float[,] _Imu4pres_iPAQ_2AD_CTC = new float[4, 4];
			int[] reserved_A = new int[_scanPerDevicePacket];
			UInt16[] remoteControlEvents = new UInt16[_scanPerDevicePacket];
			UInt16 remoteControlState = 0;
			short[] pFootSwStates = new short[2];
			bool[] isValidPackets = new bool[4];
			for (int i = 0; i < 4; i++)
				isValidPackets[i] = false;

			for (int j = 0; j < lostPackets; j++)
			{
				int i = 0;
				while (i < 4)
				{
					i++;
				}

				if (DataAvailable != null && TransferInProgress && _scanPerDevicePacket > 0)
				{
					SyvaVik.Common.Definitions.DataAvailableEventArgs args1 = new SyvaVik.Common.Definitions.DataAvailableEventArgs
					{
						ScanNumber = _scanPerDevicePacket,
						EmgSamples = emgSamples,
						ImuSamples = imuSamples,
						FootSwSamples = footSwSamples,
						FootSwRawSamples = footSwRawSamples,
						AccelerometerSamples = accelerometerSamples,
						GyroscopeSamples = gyroscopeSamples,
						MagnetometerSamples = magnetometerSamples,
						SyncSamples = null,
						SensorStates = sensorStates,
						FootSwSensorStates = footSwSensorStates,
						StartTriggerDetected = false,
						StopTriggerDetected = false,
						StartTriggerScan = 0,
						StopTriggerScan = _scanPerDevicePacket,
						StartInsoleTriggerDetected = false,
						StopInsoleTriggerDetected = false,
						StartInsoleTriggerScan = 0,
						StopInsoleTriggerScan = 0,
						StartInsoleImuTriggerDetected = false,
						StopInsoleImuTriggerDetected = false,
						StartInsoleImuTriggerScan = 0,
						StopInsoleImuTriggerScan = 0,
						StartAnalogTriggerDetected = false,
						StopAnalogTriggerDetected = false,
						StartAnalogTriggerScan = 0,
						StopAnalogTriggerScan = 0,
						DataTransferRate = _dataTransferRate,
						UsbLostPackets = _USBlostPackets,
						UsbLowPerformance = _usbLowPerformance,
						Reserved_A = reserved_A,
						Reserved_B = null,
						RemoteControlEvents = remoteControlEvents,
						RemoteControlState = remoteControlState,
						InsoleScanNumber = 0,
						InsoleImuScanNumber = 0,
						InsoleSamples = null,
						InsoleImuSamples = null,
						InsoleAccelerometerSamples = null,
						InsoleGyroscopeSamples = null,
						InsoleStates = pFootSwStates,
						AnalogScanNumber = 0,
						AnalogSamples = null,
						AnalogStates = null
					};

					if (!_isFirstDataAvailableEvent)
					{
						if (DataAvailable != null)
							DataAvailable(this, args1);
					}
				}
			}
			#endregion : Fill-in EMG channels :
		}

		/// <summary>
		/// Walks the 20 internal trigger bits in scan order, starting with the most significant bit
		/// of the low word, and feeds each into the ON/OFF debounce counters. An edge is accepted
		/// when a counter reaches 0, and its scan is the bit's position within the packet added to
		/// _samplesNumber.
		/// </summary>
		private void DetectInternalTriggerActivation(UInt16 intTriggerLowWord, UInt16 intTriggerHighWord, ref bool isStartRequested, ref bool isStopRequested, ref int startTriggerScan, ref int stopTriggerScan)
		{

			int sampleCounter = 0;
			#region : DAQ_D_THSL :
			int daq_d_thsl_Mask = 0x8000;
			for (int i = 0; i < 16; i++)
			{
				int daq_d_thsl_activeLevel = (intTriggerLowWord & daq_d_thsl_Mask) == 0 ? 0 : 1;
				daq_d_thsl_Mask = daq_d_thsl_Mask >> 1;

				if (daq_d_thsl_activeLevel == 0)
				{
					_internalTriggerONFilterCount = 22;
					if (_internalTriggerOFFFilterCount > 0)
						_internalTriggerOFFFilterCount--;
					if (_isFirstTimeStop && !_isFirstTimeStart && _internalTriggerOFFFilterCount == 0)
					{
						_isFirstTimeStop = false;
						_isFirstTimeStart = true;
						// Maps bit positions 0–19 onto scans 0 to _scanPerDevicePacket − 1. With
						// 20 scans this is the identity (bit 7 → 7 × 19 / 19 = 7), and the clamps
						// keep other packet sizes in range.
						double d2 = ((double)sampleCounter * (_scanPerDevicePacket - 1)) / 19.0f;
						int d3 = (int)Math.Round(d2);
						if (d3 < 0)
							d3 = 0;
						if (d3 >= _scanPerDevicePacket)
							d3 = _scanPerDevicePacket - 1;
						stopTriggerScan = _samplesNumber + d3;
						isStopRequested = true;
					}
				}

				// A start needs 22 consecutive high bits. A run beginning at bit 0 of one packet
				// leaves the counter at 2 after that packet and reaches 0 at bit 1 of the next,
				// giving startTriggerScan = _samplesNumber + 1. A stop cannot come before the
				// first start, since it needs _isFirstTimeStart to be false.
				if (daq_d_thsl_activeLevel == 1)
				{
					_internalTriggerOFFFilterCount = 22;
					if (_internalTriggerONFilterCount > 0)
						_internalTriggerONFilterCount--;
					if (_isFirstTimeStart && _internalTriggerONFilterCount == 0)
					{
						_isFirstTimeStart = false;
						_isFirstTimeStop = true;
						double d4 = ((double)sampleCounter * (_scanPerDevicePacket - 1.0f)) / 19.0f;
						int d5 = (int)Math.Round(d4);
						if (d5 < 0)
							d5 = 0;
						if (d5 >= _scanPerDevicePacket)
							d5 = _scanPerDevicePacket - 1;
						startTriggerScan = _samplesNumber + d5;
						isStartRequested = true;
						_timeFromStartTriggerCounterEnabled = true;
					}
				}
				sampleCounter++;
			}
			#endregion : DAQ_D_THSL :

			#region : DAQ_D_THSH :
			// The high word carries 4 more bits (mask 0x8 down to 0x1), continuing sampleCounter
			// at 16 to 19 with the same counters.
			daq_d_thsl_Mask = 0x8;
			for (int i = 0; i < 4; i++)
			{
				int daq_d_thsh_activeLevel = (intTriggerHighWord & daq_d_thsl_Mask) == 0 ? 0 : 1;
				daq_d_thsl_Mask = daq_d_thsl_Mask >> 1;

				if (daq_d_thsh_activeLevel == 0)
				{
					_internalTriggerONFilterCount = 22;
					if (_internalTriggerOFFFilterCount > 0)
						_internalTriggerOFFFilterCount--;
					if (_isFirstTimeStop && !_isFirstTimeStart && _internalTriggerOFFFilterCount == 0)
					{
						_isFirstTimeStop = false;
						_isFirstTimeStart = true;
						double d6 = ((double)sampleCounter * (_scanPerDevicePacket - 1.0f)) / 19.0f;
						int d7 = (int)Math.Round(d6);
						if (d7 < 0)
							d7 = 0;
						if (d7 >= _scanPerDevicePacket)
							d7 = _scanPerDevicePacket - 1;
						stopTriggerScan = _samplesNumber + d7;
						isStopRequested = true;
					}
				}

				if (daq_d_thsh_activeLevel == 1)
				{
					_internalTriggerOFFFilterCount = 22;
					if (_internalTriggerONFilterCount > 0)
						_internalTriggerONFilterCount--;
					if (_isFirstTimeStart && _internalTriggerONFilterCount == 0)
					{
						_isFirstTimeStart = false;
						_isFirstTimeStop = true;
						double d8 = ((double)sampleCounter * (_scanPerDevicePacket - 1.0f)) / 19.0f;
						int d9 = (int)Math.Round(d8);
						if (d9 < 0)
							d9 = 0;
						if (d9 >= _scanPerDevicePacket)
							d9 = _scanPerDevicePacket - 1;
						startTriggerScan = _samplesNumber + d9;
						isStartRequested = true;
						_timeFromStartTriggerCounterEnabled = true;
					}
				}
				sampleCounter++;
			}
			#endregion : DAQ_D_THSH :

		}

		/// <summary>
		/// In external trigger mode, starts come only from the external line holding
		/// ExternalTriggerActiveLevel for 22 consecutive bits, and only after that line has first
		/// been seen inactive. Stops come from the internal line staying low for 22 bits or, unless
		/// IsExternalTriggerStopDisabled, from the external line staying inactive for 22 bits. Bit
		/// order, scan mapping and the alternating start/stop flags match
		/// DetectInternalTriggerActivation.
		/// </summary>
		private void DetectExternalAndMixedTriggerActivation(UInt16 extTriggerLowWord, UInt16 extTriggerHighWord, UInt16 intTriggerLowWord, UInt16 intTriggerHighWord, ref bool isStartRequested, ref bool isStopRequested, ref int startTriggerScan, ref int stopTriggerScan)
		{
			int sampleCounter = 0;
			#region : DAQ_D_THSL :
			int extTriggerThslMask = 0x8000;
			int intTriggerThslMask = 0x8000;
			for (int i = 0; i < 16; i++)
			{
				int extTriggerLowWordActiveLevel = (extTriggerLowWord & extTriggerThslMask) == 0 ? 0 : 1;
				int intTriggerLowWordActiveLevel = (intTriggerLowWord & intTriggerThslMask) == 0 ? 0 : 1;
				extTriggerThslMask = extTriggerThslMask >> 1;
				intTriggerThslMask = intTriggerThslMask >> 1;

				// Arming step: an external line that is already active when acquisition begins
				// does not start anything until it has gone inactive at least once.
				if (extTriggerLowWordActiveLevel != ExternalTriggerActiveLevel)
				{
					if (!_externalTriggerCheckEnabled)
						_externalTriggerCheckEnabled = true;
				}

				if (_externalTriggerCheckEnabled)
				{
					if (!IsExternalTriggerStopDisabled)
					{
						if (extTriggerLowWordActiveLevel != ExternalTriggerActiveLevel)
						{
							_externalTriggerONFilterCount = 22;
							if (_externalTriggerOFFFilterCount > 0)
								_externalTriggerOFFFilterCount--;
							if (_isFirstTimeStop && !_isFirstTimeStart && _externalTriggerOFFFilterCount == 0)
							{
								_isFirstTimeStop = false;
								_isFirstTimeStart = true;
								double d10 = ((double)sampleCounter * (_scanPerDevicePacket - 1)) / 19.0f;
								int d11 = (int)Math.Round(d10);
								if (d11 < 0)
									d11 = 0;
								if (d11 >= _scanPerDevicePacket)
									d11 = _scanPerDevicePacket - 1;
								stopTriggerScan = _samplesNumber + d11;
								isStopRequested = true;
							}
						}

						// The internal OFF counter is shared with the internal detector, and a
						// high internal bit resets it.
						if (intTriggerLowWordActiveLevel == 0)
						{
							if (_internalTriggerOFFFilterCount > 0)
								_internalTriggerOFFFilterCount--;
							if (_isFirstTimeStop && !_isFirstTimeStart && _internalTriggerOFFFilterCount == 0)
							{
								_isFirstTimeStop = false;
								_isFirstTimeStart = true;
								double d10 = ((double)sampleCounter * (_scanPerDevicePacket - 1)) / 19.0f;
								int d11 = (int)Math.Round(d10);
								if (d11 < 0)
									d11 = 0;
								if (d11 >= _scanPerDevicePacket)
									d11 = _scanPerDevicePacket - 1;
								stopTriggerScan = _samplesNumber + d11;
								isStopRequested = true;
							}
						}
						else
							_internalTriggerOFFFilterCount = 22;

						if (extTriggerLowWordActiveLevel == ExternalTriggerActiveLevel)
						{
							_externalTriggerOFFFilterCount = 22;
							if (_externalTriggerONFilterCount > 0)
								_externalTriggerONFilterCount--;
							if (_isFirstTimeStart && _externalTriggerONFilterCount == 0)
							{
								_isFirstTimeStart = false;
								_isFirstTimeStop = true;
								double d12 = ((double)sampleCounter * (_scanPerDevicePacket - 1.0f)) / 19.0f;
								int d13 = (int)Math.Round(d12);
								if (d13 < 0)
									d13 = 0;
								if (d13 >= _scanPerDevicePacket)
									d13 = _scanPerDevicePacket - 1;
								startTriggerScan = _samplesNumber + d13;
								isStartRequested = true;

								_timeFromStartTriggerCounterEnabled = true;
							}
						}
					}

					// With external stops disabled, an inactive external bit only resets the ON
					// counter, so external inactivity can no longer cause a stop.
					if (IsExternalTriggerStopDisabled)
					{
						if (intTriggerLowWordActiveLevel == 0)
						{
							if (_internalTriggerOFFFilterCount > 0)
								_internalTriggerOFFFilterCount--;
							if (_isFirstTimeStop && !_isFirstTimeStart && _internalTriggerOFFFilterCount == 0)
							{
								_isFirstTimeStop = false;
								_isFirstTimeStart = true;
								double d10 = ((double)sampleCounter * (_scanPerDevicePacket - 1)) / 19.0f;
								int d11 = (int)Math.Round(d10);
								if (d11 < 0)
									d11 = 0;
								if (d11 >= _scanPerDevicePacket)
									d11 = _scanPerDevicePacket - 1;
								stopTriggerScan = _samplesNumber + d11;
								isStopRequested = true;
							}
						}
						else
							_internalTriggerOFFFilterCount = 22;

						if (extTriggerLowWordActiveLevel == ExternalTriggerActiveLevel)
						{
							if (_externalTriggerONFilterCount > 0)
								_externalTriggerONFilterCount--;
							if (_isFirstTimeStart && _externalTriggerONFilterCount == 0)
							{
								_isFirstTimeStart = false;
								_isFirstTimeStop = true;
								double d12 = ((double)sampleCounter * (_scanPerDevicePacket - 1.0f)) / 19.0f;
								int d13 = (int)Math.Round(d12);
								if (d13 < 0)
									d13 = 0;
								if (d13 >= _scanPerDevicePacket)
									d13 = _scanPerDevicePacket - 1;
								startTriggerScan = _samplesNumber + d13;
								isStartRequested = true;

								_timeFromStartTriggerCounterEnabled = true;
							}
						}
						else
							_externalTriggerONFilterCount = 22;
					}
				}
				sampleCounter++;
			}
			#endregion : DAQ_D_THSL :

			#region : DAQ_D_THSH :
			// Applies the same processing to the 4 high-word bits, scans 16 to 19.
			extTriggerThslMask = 0x8;
			intTriggerThslMask = 0x8;
			for (int i = 0; i < 4; i++)
			{
				int extTriggerHighWordActiveLevel = (extTriggerHighWord & extTriggerThslMask) == 0 ? 0 : 1;
				int intTriggerHighWordActiveLevel = (intTriggerHighWord & intTriggerThslMask) == 0 ? 0 : 1;
				extTriggerThslMask = extTriggerThslMask >> 1;
				intTriggerThslMask = intTriggerThslMask >> 1;

				if (extTriggerHighWordActiveLevel != ExternalTriggerActiveLevel)
				{
					if (!_externalTriggerCheckEnabled)
						_externalTriggerCheckEnabled = true;
				}
				if (_externalTriggerCheckEnabled)
				{
					if (!IsExternalTriggerStopDisabled)
					{
						if (extTriggerHighWordActiveLevel != ExternalTriggerActiveLevel)
						{
							_externalTriggerONFilterCount = 22;
							if (_externalTriggerOFFFilterCount > 0)
								_externalTriggerOFFFilterCount--;
							if (_isFirstTimeStop && !_isFirstTimeStart && _externalTriggerOFFFilterCount == 0)
							{
								_isFirstTimeStop = false;
								_isFirstTimeStart = true;
								double d10 = ((double)sampleCounter * (_scanPerDevicePacket - 1)) / 19.0f;
								int d11 = (int)Math.Round(d10);
								if (d11 < 0)
									d11 = 0;
								if (d11 >= _scanPerDevicePacket)
									d11 = _scanPerDevicePacket - 1;
								stopTriggerScan = _samplesNumber + d11;
								isStopRequested = true;
							}
						}

						if (intTriggerHighWordActiveLevel == 0)
						{
							if (_internalTriggerOFFFilterCount > 0)
								_internalTriggerOFFFilterCount--;
							if (_isFirstTimeStop && !_isFirstTimeStart && _internalTriggerOFFFilterCount == 0)
							{
								_isFirstTimeStop = false;
								_isFirstTimeStart = true;
								double d10 = ((double)sampleCounter * (_scanPerDevicePacket - 1)) / 19.0f;
								int d11 = (int)Math.Round(d10);
								if (d11 < 0)
									d11 = 0;
								if (d11 >= _scanPerDevicePacket)
									d11 = _scanPerDevicePacket - 1;
								stopTriggerScan = _samplesNumber + d11;
								isStopRequested = true;
							}
						}
						else
							_internalTriggerOFFFilterCount = 22;

						if (extTriggerHighWordActiveLevel == ExternalTriggerActiveLevel)
						{
							_externalTriggerOFFFilterCount = 22;
							if (_externalTriggerONFilterCount > 0)
								_externalTriggerONFilterCount--;
							if (_isFirstTimeStart && _externalTriggerONFilterCount == 0)
							{
								_isFirstTimeStart = false;
								_isFirstTimeStop = true;
								double d12 = ((double)sampleCounter * (_scanPerDevicePacket - 1.0f)) / 19.0f;
								int d13 = (int)Math.Round(d12);
								if (d13 < 0)
									d13 = 0;
								if (d13 >= _scanPerDevicePacket)
									d13 = _scanPerDevicePacket - 1;
								startTriggerScan = _samplesNumber + d13;
								isStartRequested = true;

								_timeFromStartTriggerCounterEnabled = true;
							}
						}
					}

					if (IsExternalTriggerStopDisabled)
					{
						if (intTriggerHighWordActiveLevel == 0)
						{
							if (_internalTriggerOFFFilterCount > 0)
								_internalTriggerOFFFilterCount--;
							if (_isFirstTimeStop && !_isFirstTimeStart && _internalTriggerOFFFilterCount == 0)
							{
								_isFirstTimeStop = false;
								_isFirstTimeStart = true;
								double d10 = ((double)sampleCounter * (_scanPerDevicePacket - 1)) / 19.0f;
								int d11 = (int)Math.Round(d10);
								if (d11 < 0)
									d11 = 0;
								if (d11 >= _scanPerDevicePacket)
									d11 = _scanPerDevicePacket - 1;
								stopTriggerScan = _samplesNumber + d11;
								isStopRequested = true;
							}
						}
						else
							_internalTriggerOFFFilterCount = 22;

						if (extTriggerHighWordActiveLevel == ExternalTriggerActiveLevel)
						{
							if (_externalTriggerONFilterCount > 0)
								_externalTriggerONFilterCount--;
							if (_isFirstTimeStart && _externalTriggerONFilterCount == 0)
							{
								_isFirstTimeStart = false;
								_isFirstTimeStop = true;
								double d12 = ((double)sampleCounter * (_scanPerDevicePacket - 1.0f)) / 19.0f;
								int d13 = (int)Math.Round(d12);
								if (d13 < 0)
									d13 = 0;
								if (d13 >= _scanPerDevicePacket)
									d13 = _scanPerDevicePacket - 1;
								startTriggerScan = _samplesNumber + d13;
								isStartRequested = true;

								_timeFromStartTriggerCounterEnabled = true;
							}
						}
						else
							_externalTriggerONFilterCount = 22;
					}
				}

				sampleCounter++;
			}
			#endregion : DAQ_D_THSH :
		}

		/// <summary>
		/// Clearing TransferInProgress first lets XferData's loop and its batch scan exit before
		/// the endpoint is aborted.
		/// </summary>
		internal void Stop()
		{
			TransferInProgress = false;
			callStop();
		}

		/// <summary>
		/// Skips the device commands when the device is disconnected. It aborts and joins the
		/// thread, so once the join returns no further DataAvailable events come from that thread.
		/// Any exception is swallowed, and State may then stay unchanged.
		/// </summary>
		private void callStop()
		{
			try
			{
				if (_device.State != DeviceState.NotConnected)
				{
					_device.DataEndPoint.Abort();
					_device.DataEndPoint.Reset();
					byte[] Command = null;
					_device.SendCommand(HCommand.CMD_EXT_FIFO_RESET_EN, ref Command);
				}
				if (tListen != null && tListen.IsAlive)
				{
					tListen.Abort();
					if (tListen != null)
						tListen.Join();
					tListen = null;
				}
				State = HDataTransferState.Idle;
			}
			catch {}
		}
		#endregion : Functions :

		#region : Events :

		internal event EventHandler<SyvaVik.Common.Definitions.DataAvailableEventArgs> DataAvailable;

		#endregion : Events :

		#region : Properties :

		/// <summary>
		/// The transfer thread reads this on every loop iteration, and Start, Stop, Dispose and the
		/// thread's catch write it. The lock keeps each access atomic and visible across threads.
		/// </summary>
		private bool TransferInProgress
		{
			get
			{
				bool result;
				lock (_isTransferInProgresLocker)
				{
					result = _isTransferInProgress;
				}
				return result;
			}
			set
			{
				lock (_isTransferInProgresLocker)
				{
					_isTransferInProgress = value;
				}
			}
		}

		/// <summary>
		/// Start and callStart read and set this from the caller's thread, while the transfer
		/// thread sets Idle on failure, so access is locked.
		/// </summary>
		internal HDataTransferState State
		{
			get
			{
				HDataTransferState result;
				lock (_stateLocker)
				{
					result = _state;
				}
				return result;
			}
			set
			{
				lock (_stateLocker)
				{
					_state = value;
				}
			}
		}

		/// <summary>
		/// Start sets this from the capture configuration, and the transfer thread reads it for
		/// each packet.
		/// </summary>
		internal bool IsExternalTriggerEnabled
		{
			get
			{
				bool result;
				lock (_externalTriggerEnabledLocker)
				{
					result = _isExternalTriggerEnabled;
				}
				return result;
			}
			set
			{
				lock (_externalTriggerEnabledLocker)
				{
					_isExternalTriggerEnabled = value;
				}
			}
		}

		/// <summary>
		/// The external detector compares each external trigger bit (0 or 1) with this value.
		/// </summary>
		internal int ExternalTriggerActiveLevel
		{
			get
			{
				int result;
				lock (_triggerActiveLevelLocker)
				{
					result = _externalTriggerActiveLevel;
				}
				return result;
			}
			set
			{
				lock (_triggerActiveLevelLocker)
				{
					_externalTriggerActiveLevel = value;
				}
			}
		}

		internal bool IsExternalTriggerStopDisabled
		{
			get
			{
				bool result;
				lock (_externalTriggerStopDisabledLocker)
				{
					result = _isExternalTriggerStopDisabled;
				}
				return result;
			}
			set
			{
				lock (_externalTriggerStopDisabledLocker)
				{
					_isExternalTriggerStopDisabled = value;
				}
			}
		}

		#endregion : Properties :

		#region : Methods (IDisposable with destructor) :

		/// <summary>
		/// Finalizer path: it only clears TransferInProgress so the read loop ends, and it does not
		/// touch the device or the thread.
		/// </summary>
		~HDataTransfer()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the disposing path stops the device and thread and marks the object as disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				TransferInProgress = false;

				if (!disposing)
					return;

				callStop();
				_disposed = true;
			}
		}

		#endregion : Methods (IDisposable) :
		#endregion : Methods (internal) :

		#region : Fields (internal) :
		/// <summary>
		/// Set outside the transfer thread to force a start or stop flag on the next published
		/// batch. XferData clears each flag after use, and callStart clears both.
		/// </summary>
		internal bool _isStopTriggerRequested = false;
		internal bool _isStartTriggerRequested = false;
		#endregion : Fields :
	}
}
