/*
 * Receives the acquisition stream from the USB data endpoint, rebuilds fixed-length packets from
 * it and publishes the decoded samples through the DataAvailable event. XferData cycles through a
 * queue of asynchronous transfer slots. Each finished transfer is appended as little-endian 16-bit
 * words to a shared circular buffer, which is then scanned for a three-word start sequence. A
 * packet is decoded only when the next start sequence lies exactly 692 words after the previous
 * one. Decoding fills per-sensor rows of _sensorPacketBuffer, which the decoder methods turn into
 * sample arrays, states and trigger positions. Sample counters are reset for every USB transfer,
 * so a published event holds only packets decoded during that transfer.
 */
using System;
using System.Threading;
using CyUSB;
using SyvaVik.Common;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.I;

namespace SyvaVik.Sys.X
{
    //*******************************************
    // Data Transfer
    internal partial class XDataTransfer : IDisposable
    {
        /// <summary>
        /// Read data from USB interface endpoint
        /// </summary>
        private void XferData(byte[][] commandsBuffer, byte[][] XferBuffer, byte[][] oLaps)
        {           
            // Runs until TransferInProgress turns false. The buffers at position index of the
            // three arrays form one transfer slot. The loop waits on a slot before re-queuing it,
            // so each slot must already hold a transfer begun on DataEndPoint when this method
            // starts. index walks the slots in order, and k carries the byte count in and out of
            // the endpoint calls.
            int index = 0;
            int k = 0;
            // Perf. counters
            _transferredBytes = 0; 
            _time1 = DateTime.Now;
            _istListenInProgress = true;

            while (this.TransferInProgress)
            {
                unsafe
                {
                    // The slot's buffers are pinned so the OVERLAPPED structure stored in its byte
                    // array can be read in place; only its event handle is used here.
                    fixed (byte* ptrOvLap = oLaps[index], ptrCmdBuf = commandsBuffer[index], ptrXferBuf = XferBuffer[index])
                    {
                        OVERLAPPED ovl = *((OVERLAPPED*)ptrOvLap);

                        // Waits up to 500 ms for the slot's event. On timeout the endpoint is
                        // aborted and the event is waited on for another 500 ms. A stalled slot
                        // therefore holds this thread for about one second before FinishDataXfer
                        // is called anyway.
                        if (!this._device.DataEndPoint.WaitForXfer((ovl).hEvent, 500))
                        {
                            this._device.DataEndPoint.Abort();
                            PInvoke.WaitForSingleObject((ovl.hEvent), 500);
                        }
                    }
                }

                // FinishDataXfer reports the received byte count in k. When it fails, the whole
                // decode step is skipped, but the slot is still re-queued further down.
                if (this._device.DataEndPoint.FinishDataXfer(ref commandsBuffer[index], ref XferBuffer[index], ref k, ref oLaps[index]))
                {
                    // _transferredBytes keeps growing across transfers until the 4-second rate
                    // window closes and resets it.
                    _transferredBytes += k;
                    //
                    // WARNING. circular buffer ALGORITHM - has to iterate from start ptr to stop ptr

                    for (int i = 0; i < k; i += sizeof(ushort))
                    {
                        // Builds each word little-endian: the bytes 0x16 then 0x90 give 0x9016.
                        // The write index wraps to 0 at _circularBufferSize, so old words are
                        // overwritten in place.
                        _circularBuffer[_circularBufferIndex] = (ushort)((XferBuffer[index][i + 1] << 8) | XferBuffer[index][i]);
                        _circularBufferIndex++;

                        if (_circularBufferIndex == _circularBufferSize)
                            _circularBufferIndex = 0;    // next will write to the start            
                    }

                    // seek for the new samples
                    if (_circularBufferIndex >= _monintoringBufferIndex)
                    {
                        // _newSamples is the number of words written since the scan position,
                        // measured forward from _monintoringBufferIndex to _circularBufferIndex.
                        // Example with a size of 1000: scan position 900 and write position 100
                        // give (1000 - 900) + 100 = 200 words. Equal indexes give 0.
                        _newSamples = (_circularBufferIndex - _monintoringBufferIndex);
                    }
                    else
                    {
                        // wrap around                       
                        _newSamples = (_circularBufferSize - _monintoringBufferIndex) + _circularBufferIndex;
                    }

                    // These counters are the output column for the next decoded packet of each
                    // stream. They restart at 0 for every USB transfer, so each event's arrays
                    // begin at column 0; the remote-control event flags are cleared for the same
                    // reason.
                    _samplesNumber = 0;
                    _insoleSamplesNumber = 0;
                    _insoleImuSamplesNumber = 0;
                    for (int i = 0; i < _remoteControlEvents.Length; i++) _remoteControlEvents[i] = 0;

                    // sample counts the words scanned in this transfer. The trigger flags and scan
                    // positions below are filled by the trigger detectors and carried into the
                    // event raised after the scan.
                    int sample = 0;
                    bool startTriggerDetected = false;
                    bool stopTriggerDetected = false;
                    int startTriggerScan = 0;
                    int stopTriggerScan = 0;

                    int startInsoleTriggerScan = 0;
                    int stopInsoleTriggerScan = 0;

                    int startInsoleImuTriggerScan = 0;
                    int stopInsoleImuTriggerScan = 0;

                    // Trailer fields of the packet being decoded; they are read after the sensor
                    // and remote-control blocks.
                    ushort packetCounter = 0;
                    ushort rfDataInterface = 0;
                    ushort stopTriggerInsoleScanNumberLsb = 0;
                    ushort stopTriggerScanNumberLsb = 0;
                    // missingPackets holds the gap found at the current packet, not a total over
                    // the transfer.
                    int missingPackets = 0;

                    // Scans each new word once and stops early when TransferInProgress turns
                    // false.
                    while ((sample < _newSamples) && (TransferInProgress))
                    {
                        bool isStartValid = false;
                        // _dataPacketStartSeqBuff is a three-word sliding window. While
                        // _dataPacketStartSeqIndex is below 3, words are only stored. After that,
                        // each word is shifted in and the whole window is compared with the start
                        // sequence.
                        if (_dataPacketStartSeqIndex == 3)
                        {

                            for (int i = 0; i < 2; i++){
                                _dataPacketStartSeqBuff[i] = _dataPacketStartSeqBuff[i + 1];
                            }
                            _dataPacketStartSeqBuff[2] = _circularBuffer[_monintoringBufferIndex];
                            // A match means the current word, at _monintoringBufferIndex, is the
                            // last word of a start sequence.
                            if (_dataPacketStartSeqBuff[0] == 0x2211 && _dataPacketStartSeqBuff[1] == 0xBBAA && _dataPacketStartSeqBuff[2] == 0x9016)
                            {
                                isStartValid = true;
                            }
                        }
                        else
                        {
                            _dataPacketStartSeqBuff[_dataPacketStartSeqIndex] = _circularBuffer[_monintoringBufferIndex];
                            _dataPacketStartSeqIndex++;
                        }

                        if (isStartValid)
                        {
                            // _dataPacketCounter counts every start sequence found, whether or not
                            // the packet before it gets decoded.
                            _dataPacketCounter++;
                            // _packetLengthCounter is the distance in words from the previous
                            // start word to this one, and only 692 is decoded. From _packetIndex,
                            // 18 sensor blocks of 36 words give 648, one remote-control block of
                            // 36 gives 684, five trailer words give 689, and the next packet's
                            // three start words make 692. Any other distance drops the words in
                            // between.
                            if (_packetLengthCounter == 692)
                            {
                                // Per-sensor RF validity for this packet. Slots of sensors that
                                // are not enabled stay false because those sensors are skipped.
                                bool[] isSensorValidPackets = new bool[18];
                                bool isRemoteControlValidPacket;
                                // Remove packet start sequence (4 words)
                                // StrtSeq (4 words)

                                // Sensor packet data (nn devices)
                                for (int i = 0; i < 18; i++)
                                {
                                    // Moves to the sensor's status word. Every increment of
                                    // _packetIndex in this decoder wraps at _circularBufferSize,
                                    // the same way the write index does.
                                    _packetIndex++;
                                    if (_packetIndex == _circularBufferSize)
                                        _packetIndex = 0;
                                    // Decode data only if it is enabled
                                    if (_enabledSensor[i] | _enabledSensorForInsoleRfTransmission[i])
                                    {
                                        // Acquisition status (1 word)
                                        // StrtSeq|IGSeq|AcqStatus
                                        if (((_circularBuffer[_packetIndex] & 0x1) != 0))
                                        {
                                            // Bit 0 of the status word marks the sensor's packet
                                            // as lost over RF. Its 35 data words are skipped
                                            // without being copied, so the sensor's row of
                                            // _sensorPacketBuffer still holds the last words read
                                            // for it.
                                            isSensorValidPackets[i] = false;
                                            _sensorRFLostPackets[i]++;
                                            _sensorConsecutiveRFValidPackets[i] = 0;

                                            {
                                                // The consecutive-loss count saturates at 100, and
                                                // reaching 100 clears _sensorDataReceived. A single
                                                // lost packet therefore does not mark the sensor as
                                                // silent.
                                                if (_sensorConsecutiveRFLostPackets[i] < 100)
                                                    _sensorConsecutiveRFLostPackets[i]++;

                                                if (_sensorConsecutiveRFLostPackets[i] == 100)
                                                    _sensorDataReceived[i] = false;
                                            }

                                            // Skip all sensor data packet fields up to the next sensor packet
                                            // StrtSeq|IGSeq|AcqStatus| = (3 + 32) = 35 words
                                            for (int j = 0; j <= 34; j++)
                                            {
                                                _packetIndex++;
                                                if (_packetIndex == _circularBufferSize)
                                                    _packetIndex = 0;
                                            }
                                        }
                                        else
                                        {
                                            // A valid packet ends the loss streak. Two valid
                                            // packets in a row, counted with saturation at 2, set
                                            // _sensorDataReceived again.
                                            isSensorValidPackets[i] = true;
                                            _sensorConsecutiveRFLostPackets[i] = 0;
                                            if (_sensorConsecutiveRFValidPackets[i] < 2)
                                                _sensorConsecutiveRFValidPackets[i]++;

                                            if (_sensorConsecutiveRFValidPackets[i] == 2)
                                                _sensorDataReceived[i] = true;

                                            // Read data from remaining sensor packet fields (fixed length)
                                            // StrtSeq|IGSeq|AcqStatus|SPSeqLsb|CAUX (Word0)|Acc|Gyr|Mag|Orient (false) (Words1-32)|TrigEvents|UsbPcktSeqLsb|HWcntrLsb = 35 words
                                            for (int j = 0; j < 35; j++)
                                            {
                                                _packetIndex++;
                                                if (_packetIndex == _circularBufferSize)
                                                    _packetIndex = 0;
                                                // Copies the 35 data words into row i, columns 0 to
                                                // 34. The decoders read fields from these fixed
                                                // columns; for example, the insole decoder takes its
                                                // states from columns 32 and 33.
                                                _sensorPacketBuffer[i, j] = _circularBuffer[_packetIndex];

                                                
                                            }

                                        }
                                        // Counts every packet of an enabled sensor, lost or not,
                                        // so received minus lost gives the valid packets.
                                        _sensorReceivedRFPackets[i]++;
                                    }
                                    // Skip all sensor data packet fields up to the next sensor packet
                                    // StrtSeq|IGSeq|AcqStatus| = (3 + 32) = 35 words
                                    else
                                    {
                                        // A disabled sensor still occupies 35 data words after its
                                        // status word. They are skipped so later blocks stay
                                        // aligned, and none of that sensor's counters change.
                                        for (int j = 0; j <= 34; j++)
                                        {
                                            _packetIndex++;
                                            if (_packetIndex == _circularBufferSize)
                                                _packetIndex = 0;
                                        }
                                    }
                                }
                                // Remote control packet data
                                // Acquisition status (1 word)
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;

                                // The remote-control block has the same layout as a sensor block
                                // and is stored in row 18 of _sensorPacketBuffer, after the 18
                                // sensor rows. It is read on every decoded packet, even when no
                                // sensor is enabled.
                                _remoteControlRFReceivedPackets[0]++;
                                // StrtSeq|IGSeq|AcqStatus
                                if (((_circularBuffer[_packetIndex] & 0x1) != 0))
                                {
                                    // Loss handling matches the sensor blocks: the streak is
                                    // capped at 100 and reaching it clears
                                    // _remoteControlDataReceived. The data words are skipped, so
                                    // row 18 keeps its previous content.
                                    isRemoteControlValidPacket = false;
                                    _remoteControlRFLostPackets[0]++;
                                    _remoteControlConsecutiveRFValidPackets = 0;

                                    if (_remoteControlConsecutiveRFLostPackets < 100)
                                        _remoteControlConsecutiveRFLostPackets++;

                                    if (_remoteControlConsecutiveRFLostPackets == 100)
                                        _remoteControlDataReceived = false;
                                    
                                    // Skip all remote control data packet fields up to the get packet counter
                                    // StrtSeq|IGSeq|AcqStatus| = (3 + 32) = 35 words
                                    for (int j = 0; j <= 34; j++)
                                    {
                                        _packetIndex++;
                                        if (_packetIndex == _circularBufferSize)
                                            _packetIndex = 0;
                                    }
                                }
                                else
                                {
                                    // Two consecutive valid packets set _remoteControlDataReceived
                                    // again.
                                    isRemoteControlValidPacket = true;
                                    _remoteControlConsecutiveRFLostPackets = 0;
                                    if(_remoteControlConsecutiveRFValidPackets <2 )
                                        _remoteControlConsecutiveRFValidPackets++;

                                    if (_remoteControlConsecutiveRFValidPackets == 2)
                                        _remoteControlDataReceived = true;
                                        
                                    // Read data from remaining remote control packet fields (fixed length)
                                    // StrtSeq|IGSeq|AcqStatus|SPSeqLsb|CAUX (Word0)|Acc|Gyr|Mag|Orient (false) (Words1-32)|TrigEvents|UsbPcktSeqLsb|HWcntrLsb = 35 words
                                    for (int j = 0; j < 35; j++)
                                    {
                                        _packetIndex++;
                                        if (_packetIndex == _circularBufferSize)
                                            _packetIndex = 0;
                                        _sensorPacketBuffer[18, j] = _circularBuffer[_packetIndex];
                                    }
                                }
                          
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;
                                // First trailer word; it is passed whole to the trigger detectors
                                // as the packet counter.
                                packetCounter = _circularBuffer[_packetIndex];


                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;
                                // Only the low four bits of this word are kept. The same mask is
                                // applied to stopTriggerScanNumberLsb two words later, while
                                // stopTriggerInsoleScanNumberLsb keeps all 16 bits.
                                rfDataInterface = (ushort)(_circularBuffer[_packetIndex] & 0x000F);


                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;
                                stopTriggerInsoleScanNumberLsb = _circularBuffer[_packetIndex];

                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;
                                stopTriggerScanNumberLsb = (ushort)(_circularBuffer[_packetIndex] & 0x000F);

                                //Hardware counter
                                _packetIndex++;
                                if (_packetIndex == _circularBufferSize)
                                    _packetIndex = 0;
                                // Fifth and last trailer word: the 16-bit hardware counter used to
                                // measure USB packet gaps.
                                _hwCounter = _circularBuffer[_packetIndex];

                                // the first iteration is not valid
                                if (!_isFirstPacketCounterCheck)
                                {
                                    // _hwCounterRef holds the counter value expected for this
                                    // packet, because it is advanced by one after every packet and
                                    // wraps from 65535 to 0. Example: expected 100 and received
                                    // 103 give lostPackets = 3. When the received value is lower,
                                    // the gap is computed across the 16-bit wrap as (65535 -
                                    // expected) + received.
                                    if (_hwCounterRef != _hwCounter)
                                    {                                        
                                        int lostPackets;
                                        // wrap around case if (LSB -> MAX) and (MAX -> LSB) *************
                                        if (_hwCounter >= _hwCounterRef)
                                        {
                                            lostPackets = _hwCounter - _hwCounterRef;
                                        }
                                        else
                                        {
                                            lostPackets = (ushort.MaxValue - _hwCounterRef) + _hwCounter;
                                        }

                                        // Accelerometer FIFO overflow ? (55 diff) => discard value
                                        if (lostPackets > 30000)
                                            lostPackets = 0;

                                        // Whatever the gap, the reference jumps to the received
                                        // value, so later packets are compared with it. A gap
                                        // above 30000 has already been set to 0, so it is neither
                                        // counted in _USBlostPackets nor duplicated.
                                        _hwCounterRef = _hwCounter;
                                        _USBlostPackets += lostPackets;
                                        missingPackets = lostPackets;
                                        // Gaps of 1 to 5 packets are passed to
                                        // DuplicateAndPublishLastPackets together with this
                                        // transfer's trigger state. The counters are zeroed right
                                        // after the call, so decoding restarts at column 0. The
                                        // event raised at the end of this transfer then counts
                                        // only packets decoded after the gap. Larger gaps are only
                                        // counted.
                                        if (missingPackets <= 5 && missingPackets > 0)
                                        {
                                            DuplicateAndPublishLastPackets(missingPackets, startTriggerDetected, stopTriggerDetected, startTriggerScan, stopTriggerScan, startInsoleTriggerScan, stopInsoleTriggerScan, startInsoleImuTriggerScan, stopInsoleImuTriggerScan);
                                            _samplesNumber = 0;
                                            _insoleSamplesNumber = 0;
                                            _insoleImuSamplesNumber = 0;
                                            for (int i = 0; i < _remoteControlEvents.Length; i++) _remoteControlEvents[i] = 0;
                                        }
                                        
                                    }
                                }
                                else
                                {
                                    // Seeds the reference with the received counter and clears the
                                    // flag, so gap measurement starts with the next packet.
                                    _hwCounterRef = _hwCounter;
                                    _isFirstPacketCounterCheck = false;
                                }

                                // Sequence is an unsigned 16b
                                if (_hwCounterRef == 65535)
                                    _hwCounterRef = 0;
                                else
                                    _hwCounterRef++;


                                // Decode trigger events
                                if (IsExternalTriggerEnabled)
                                {
                                    // With an external trigger, the detector receives both
                                    // scan-number trailer words, the packet counter and the RF
                                    // interface bits. A detected start or stop also switches
                                    // ICapture's external trigger on or off.
                                    DetectExternalAndMixedTriggerActivation(stopTriggerInsoleScanNumberLsb, stopTriggerScanNumberLsb, packetCounter, rfDataInterface, ref startTriggerDetected, ref stopTriggerDetected, ref startTriggerScan, ref stopTriggerScan);
                                    if (startTriggerDetected)
                                    {
                                        ICapture.TurnExternalTrigger_ON();
                                    }
                                    if (stopTriggerDetected)
                                    {
                                        ICapture.TurnExternalTrigger_OFF();
                                    }
                                }
                                else
                                {
                                    // Internal detection uses only the packet counter and the RF
                                    // interface bits and never switches ICapture.
                                    DetectInternalTriggerActivation(packetCounter, rfDataInterface, ref startTriggerDetected, ref stopTriggerDetected, ref startTriggerScan, ref stopTriggerScan);
                                }
                                // Decode data packets
                                {
                                    // Any protocol other than PROPRIETARY_PROTOCOL decodes every
                                    // enabled row of the 18 with the sensor decoders. The
                                    // proprietary protocol decodes rows 0 to 13 that way in each
                                    // acquisition type and picks decoders for S15 to S18 by
                                    // _insoleRfAcqType. An acquisition type with no case decodes
                                    // no sensor at all, not even rows 0 to 13.
                                    if (_insoleRfProtocol != Common.Definitions.InsoleRfProtocol.PROPRIETARY_PROTOCOL)
                                    {
                                        for (int i = 0; i < 18; i++)
                                        {
                                            if (_enabledSensor[i])
                                                DecodeSensorData(i, isSensorValidPackets);
                                        }
                                    }
                                    else
                                    {
                                        switch (_insoleRfAcqType)
                                        {
                                            // Insole pressure only: insole A is read from S17 and
                                            // insole B from S18, while S15 and S16 stay ordinary
                                            // sensors. Each slot falls back to DecodeSensorData
                                            // when its insole is disabled and the sensor itself is
                                            // enabled. The validity flag passed comes from slot 16
                                            // or 17, matching S17 and S18.
                                            case InsoleRfAcqType.Insole_100Hz:
                                                for (int i = 0; i < 14; i++)
                                                {
                                                    if (_enabledSensor[i])
                                                        DecodeSensorData(i, isSensorValidPackets);
                                                }
                                                if (_enabledSensor[(int)Sensor.S15]) DecodeSensorData((int)Sensor.S15, isSensorValidPackets);
                                                if (_enabledSensor[(int)Sensor.S16]) DecodeSensorData((int)Sensor.S16, isSensorValidPackets);
                                                if (_enabledInsole[(int)Insole.A]) InsoleDataPacketDecoder((int)Sensor.S17, (int)Insole.A, _insoleSamplesNumber, isSensorValidPackets[16], ref _insoleSamples, ref _insoleStates, ref _reserved_B);
                                                else { if (_enabledSensor[(int)Sensor.S17]) DecodeSensorData((int)Sensor.S17, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.B]) InsoleDataPacketDecoder((int)Sensor.S18, (int)Insole.B, _insoleSamplesNumber, isSensorValidPackets[17], ref _insoleSamples, ref _insoleStates, ref _reserved_B);
                                                else { if (_enabledSensor[(int)Sensor.S18]) DecodeSensorData((int)Sensor.S18, isSensorValidPackets); }
                                                break;

                                            // S15 and S16 serve insoles A and B through the mixed
                                            // decoder, at column _insoleImuSamplesNumber. That
                                            // decoder receives the insole IMU arrays together with
                                            // the insole accelerometer and gyroscope arrays. S17
                                            // and S18 carry pressure data as in the 100 Hz case,
                                            // and validity slots 14 to 17 follow S15 to S18 in
                                            // order.
                                            case InsoleRfAcqType.Insole_100Hz_Mixed6xData_200Hz:
                                                for (int i = 0; i < 14; i++)
                                                {
                                                    if (_enabledSensor[i])
                                                        DecodeSensorData(i, isSensorValidPackets);
                                                }
                                                if (_enabledInsole[(int)Insole.A]) InsoleImuMixedDataPacketDecoder((int)Sensor.S15, (int)Insole.A, _insoleImuSamplesNumber, isSensorValidPackets[14], true, ref _insoleImuSamples, ref _insoleImuSampleChecked, ref _insoleAccelerometerSamples, ref _insoleGyroscopeSamples);
                                                else { if (_enabledSensor[(int)Sensor.S15]) DecodeSensorData((int)Sensor.S15, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.B]) InsoleImuMixedDataPacketDecoder((int)Sensor.S16, (int)Insole.B, _insoleImuSamplesNumber, isSensorValidPackets[15], true, ref _insoleImuSamples, ref _insoleImuSampleChecked, ref _insoleAccelerometerSamples, ref _insoleGyroscopeSamples);
                                                else { if (_enabledSensor[(int)Sensor.S16]) DecodeSensorData((int)Sensor.S16, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.A]) InsoleDataPacketDecoder((int)Sensor.S17, (int)Insole.A, _insoleSamplesNumber, isSensorValidPackets[16], ref _insoleSamples, ref _insoleStates, ref _reserved_B);
                                                else { if (_enabledSensor[(int)Sensor.S17]) DecodeSensorData((int)Sensor.S17, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.B]) InsoleDataPacketDecoder((int)Sensor.S18, (int)Insole.B, _insoleSamplesNumber, isSensorValidPackets[17], ref _insoleSamples, ref _insoleStates, ref _reserved_B);
                                                else { if (_enabledSensor[(int)Sensor.S18]) DecodeSensorData((int)Sensor.S18, isSensorValidPackets); }
                                                break;

                                            // Same slot layout as the mixed case, but the fused
                                            // decoder is passed only the insole IMU arrays.
                                            case InsoleRfAcqType.Insole_100Hz_Fused6xData_400Hz:
                                                for (int i = 0; i < 14; i++)
                                                {
                                                    if (_enabledSensor[i])
                                                        DecodeSensorData(i, isSensorValidPackets);
                                                }
                                                if (_enabledInsole[(int)Insole.A]) InsoleImuFusedDataPacketDecoder((int)Sensor.S15, (int)Insole.A, _insoleImuSamplesNumber, isSensorValidPackets[14], true, ref _insoleImuSamples, ref _insoleImuSampleChecked);
                                                else { if (_enabledSensor[(int)Sensor.S15]) DecodeSensorData((int)Sensor.S15, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.B]) InsoleImuFusedDataPacketDecoder((int)Sensor.S16, (int)Insole.B, _insoleImuSamplesNumber, isSensorValidPackets[15], true, ref _insoleImuSamples, ref _insoleImuSampleChecked);
                                                else { if (_enabledSensor[(int)Sensor.S16]) DecodeSensorData((int)Sensor.S16, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.A]) InsoleDataPacketDecoder((int)Sensor.S17, (int)Insole.A, _insoleSamplesNumber, isSensorValidPackets[16], ref _insoleSamples, ref _insoleStates, ref _reserved_B);
                                                else { if (_enabledSensor[(int)Sensor.S17]) DecodeSensorData((int)Sensor.S17, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.B]) InsoleDataPacketDecoder((int)Sensor.S18, (int)Insole.B, _insoleSamplesNumber, isSensorValidPackets[17], ref _insoleSamples, ref _insoleStates, ref _reserved_B);
                                                else { if (_enabledSensor[(int)Sensor.S18]) DecodeSensorData((int)Sensor.S18, isSensorValidPackets); }
                                                break;

                                            // Same slot layout again, but the raw decoder is
                                            // passed only the insole accelerometer and gyroscope
                                            // arrays.
                                            case InsoleRfAcqType.Insole_100Hz_RawAccGyroData_500Hz:
                                                for (int i = 0; i < 14; i++)
                                                {
                                                    if (_enabledSensor[i])
                                                        DecodeSensorData(i, isSensorValidPackets);
                                                }
                                                if (_enabledInsole[(int)Insole.A]) InsoleImuRawDataPacketDecoder((int)Sensor.S15, (int)Insole.A, _insoleImuSamplesNumber, isSensorValidPackets[14], true, ref _insoleAccelerometerSamples, ref _insoleGyroscopeSamples);
                                                else { if (_enabledSensor[(int)Sensor.S15]) DecodeSensorData((int)Sensor.S15, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.B]) InsoleImuRawDataPacketDecoder((int)Sensor.S16, (int)Insole.B, _insoleImuSamplesNumber, isSensorValidPackets[15], true, ref _insoleAccelerometerSamples, ref _insoleGyroscopeSamples);
                                                else { if (_enabledSensor[(int)Sensor.S16]) DecodeSensorData((int)Sensor.S16, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.A]) InsoleDataPacketDecoder((int)Sensor.S17, (int)Insole.A, _insoleSamplesNumber, isSensorValidPackets[16], ref _insoleSamples, ref _insoleStates, ref _reserved_B);
                                                else { if (_enabledSensor[(int)Sensor.S17]) DecodeSensorData((int)Sensor.S17, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.B]) InsoleDataPacketDecoder((int)Sensor.S18, (int)Insole.B, _insoleSamplesNumber, isSensorValidPackets[17], ref _insoleSamples, ref _insoleStates, ref _reserved_B);
                                                else { if (_enabledSensor[(int)Sensor.S18]) DecodeSensorData((int)Sensor.S18, isSensorValidPackets); }
                                                break;

                                            // All four slots go to InsoleHrDataPacketDecoder: S15
                                            // and S17 for insole A, S16 and S18 for insole B. Each
                                            // call receives the whole validity array instead of
                                            // one flag.
                                            case InsoleRfAcqType.InsoleHighRes_100Hz:
                                                for (int i = 0; i < 14; i++)
                                                {
                                                    if (_enabledSensor[i])
                                                        DecodeSensorData(i, isSensorValidPackets);
                                                }
                                                if (_enabledInsole[(int)Insole.A]) InsoleHrDataPacketDecoder((int)Sensor.S15, (int)Insole.A, _insoleSamplesNumber, isSensorValidPackets, ref _insoleSamples, ref _insoleStates);
                                                else { if (_enabledSensor[(int)Sensor.S15]) DecodeSensorData((int)Sensor.S15, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.B]) InsoleHrDataPacketDecoder((int)Sensor.S16, (int)Insole.B, _insoleSamplesNumber, isSensorValidPackets, ref _insoleSamples, ref _insoleStates);
                                                else { if (_enabledSensor[(int)Sensor.S16]) DecodeSensorData((int)Sensor.S16, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.A]) InsoleHrDataPacketDecoder((int)Sensor.S17, (int)Insole.A, _insoleSamplesNumber, isSensorValidPackets, ref _insoleSamples, ref _insoleStates);
                                                else { if (_enabledSensor[(int)Sensor.S17]) DecodeSensorData((int)Sensor.S17, isSensorValidPackets); }
                                                if (_enabledInsole[(int)Insole.B]) InsoleHrDataPacketDecoder((int)Sensor.S18, (int)Insole.B, _insoleSamplesNumber, isSensorValidPackets, ref _insoleSamples, ref _insoleStates);
                                                else { if (_enabledSensor[(int)Sensor.S18]) DecodeSensorData((int)Sensor.S18, isSensorValidPackets); }
                                                break;
                                        }
                                    }

                                    // Although all sensor data packets may not have valid RF connection, we still output 
                                    // the remote control data packet because we need to decode other fields as well
                                    RemoteControlDataPacketDecoder(18, (int)_samplesNumber, isRemoteControlValidPacket, ref _remoteControlEvents, ref _remoteControlState);

                                    // Advances each stream's output column by its own per-packet
                                    // scan count, so the next packet is written after this one.
                                    // The remote-control row above was decoded at the column
                                    // before this advance.
                                    _samplesNumber += _scanPerDevicePacket;
                                    _insoleSamplesNumber += _insoleScanPerDevicePacket;
                                    _insoleImuSamplesNumber += _insoleImuScanPerDevicePacket;
                                }
                            }

                            // Tracking restarts at this start word. The distance counter begins at
                            // 1, and _packetIndex points at the start word, so the first increment
                            // of the next decode lands on the first status word. The same reset
                            // applies when nothing was decoded, whether this was the first start
                            // found or the gap was not 692.
                            _packetLengthCounter = 1;// Start LSB was checked, so we start were we left
                                                     // If no prev. data added, we have started from start ptr anyway (2b0000 case), so result is the same                            
                            
                            // restart packet tracking
                            _packetIndex = _monintoringBufferIndex; // .Should be just before packet start sequence
                        }
                        else
                        {
                            // Counts one more word since the last start word; the count is only
                            // checked when the next start sequence is found.
                            _packetLengthCounter++;
                        }

                        // seek for next sample index
                        _monintoringBufferIndex++;
                        // The scan position wraps like the write index and ends equal to
                        // _circularBufferIndex once all new words are scanned.
                        if (_monintoringBufferIndex == _circularBufferSize)
                            _monintoringBufferIndex = 0;    // go to start                        

                        sample++;
                    }


                    // Full speed signal
                    if (!stopTriggerDetected)
                        stopTriggerScan = _samplesNumber;

                    // Calculate data transfer rate in bytes/sec
                    _time2 = DateTime.Now;
                    // The window must reach 4000 ms. The rate is divided by milliseconds, so it is
                    // bytes per millisecond: 8,000,000 bytes over 4000 ms give 2000.
                    // _usbLowPerformance is set when that value is below
                    // dataTransferRateThreshold, and then the byte count and the window restart.
                    // Shorter windows leave the previous rate in place.
                    _elapsedTime = _time2 - _time1;
                    if (_elapsedTime.TotalMilliseconds >= 4000)
                    {
                        _dataTransferRate = (int)(_transferredBytes / _elapsedTime.TotalMilliseconds);
                        _usbLowPerformance = _dataTransferRate < dataTransferRateThreshold ? true : false;

                        _time1 = _time2;
                        _transferredBytes = 0;                        
                    }

                    // The | operators bind before &&. An event therefore needs a handler and a
                    // running transfer, plus decoded samples, a start trigger or a stop trigger.
                    // When no stop trigger was found, stopTriggerScan has just been set to
                    // _samplesNumber, the end of this transfer's data.
                    if ((DataAvailable != null) && (TransferInProgress) && (_samplesNumber > 0) | startTriggerDetected | stopTriggerDetected)
                    {
                        if (startTriggerDetected)
                        {
                            // Trigger scans are counted in main sample columns and are scaled to
                            // the insole streams by proportion, with integer division. Example: a
                            // trigger at 40 of 200 main scans with 10 insole scans gives 10 * 40 /
                            // 200 = 2.
                            startInsoleTriggerScan = _insoleSamplesNumber * startTriggerScan / _samplesNumber;
                            startInsoleImuTriggerScan = _insoleImuSamplesNumber * startTriggerScan / _samplesNumber;
                        }

                        if(stopTriggerDetected)
                        {
                            stopInsoleTriggerScan = _insoleSamplesNumber * stopTriggerScan / _samplesNumber;
                            stopInsoleImuTriggerScan = _insoleImuSamplesNumber * stopTriggerScan / _samplesNumber;
                        }

                        // The event args are given the same array fields that the decoders fill.
                        // The analog fields are empty, SyncSamples is null, and each insole and
                        // insole IMU trigger flag mirrors the main flags.
                        DataAvailableEventArgs e1 = new DataAvailableEventArgs
                        {
                            ScanNumber = _samplesNumber,
                            EmgSamples = _emgSamples,
                            ImuSamples = _imuSamples,
                            FootSwSamples = _footSwSamples,
                            FootSwRawSamples = _footSwRawSamples,
                            AccelerometerSamples = _accelerometerSamples,
                            GyroscopeSamples = _gyroscopeSamples,
                            MagnetometerSamples = _magnetometerSamples,
                            SyncSamples = null,
                            SensorStates = _sensorStates,
                            FootSwSensorStates = _footSwSensorStates,
                            StartTriggerDetected = startTriggerDetected,
                            StopTriggerDetected = stopTriggerDetected,
                            StartTriggerScan = startTriggerScan,
                            StopTriggerScan = stopTriggerScan,

                            StartInsoleTriggerDetected = startTriggerDetected,
                            StopInsoleTriggerDetected = stopTriggerDetected,
                            StartInsoleTriggerScan = startInsoleTriggerScan,
                            StopInsoleTriggerScan = stopInsoleTriggerScan,

                            StartInsoleImuTriggerDetected = startTriggerDetected,
                            StopInsoleImuTriggerDetected = stopTriggerDetected,
                            StartInsoleImuTriggerScan = startInsoleImuTriggerScan,
                            StopInsoleImuTriggerScan = stopInsoleImuTriggerScan,

                            StartAnalogTriggerDetected = false,
                            StopAnalogTriggerDetected = false,
                            StartAnalogTriggerScan = 0,
                            StopAnalogTriggerScan = 0,

                            DataTransferRate = _dataTransferRate,
                            UsbLostPackets = _USBlostPackets,
                            UsbLowPerformance = _usbLowPerformance,
                            Reserved_A = _reserved_A,
                            Reserved_B = _reserved_B,
                            RemoteControlEvents = _remoteControlEvents,
                            RemoteControlState = _remoteControlState,


                            InsoleScanNumber = _insoleSamplesNumber,
                            InsoleImuScanNumber = _insoleImuSamplesNumber,
                            InsoleSamples = _insoleSamples,
                            InsoleImuSamples = _insoleImuSamples,
                            InsoleAccelerometerSamples = _insoleAccelerometerSamples,
                            InsoleGyroscopeSamples = _insoleGyroscopeSamples,
                            InsoleStates = _insoleStates,

                            AnalogScanNumber = 0,
                            AnalogSamples = null,
                            AnalogStates = null
                        };
                        // The first event that qualifies is never raised, and the flag is cleared
                        // after it either way. With _imuRawDataAcq set, the args go through
                        // _dataProcessing.ProcessData and are raised only when it returns
                        // non-null. Otherwise they are raised as built.
                        if (!_isFirstDataAvailableEvent)
                        {
                            if (_imuRawDataAcq)
                            {
                                DataAvailableEventArgs e = _dataProcessing.ProcessData(e1, _imuRawDataAcq, false);
                                if (e != null && DataAvailable != null) DataAvailable(this, e);
                            }
                            else
                            {
                                if (DataAvailable != null) DataAvailable(this, e1);
                            }
                        }
                        startTriggerDetected = false;
                        stopTriggerDetected = false;
                        _isFirstDataAvailableEvent = false;
                    }
                    // _executeSleep adds a 2 ms pause after each successful transfer, before the
                    // slot is re-queued.
                    if (_executeSleep) Thread.Sleep(2);
                }
                // k still holds the received count from FinishDataXfer, so it is reset to the full
                // endpoint buffer size, the length that BeginDataXfer requests.
                k = _dataEndPointBufferSize;


                if (this.TransferInProgress)
                {
                    // The slot just processed is re-queued and index moves on, wrapping at
                    // _endPointBufferQueueLen. Once TransferInProgress is false, no new transfer
                    // is begun and the loop ends.
                    this._device.DataEndPoint.BeginDataXfer(ref commandsBuffer[index], ref XferBuffer[index], ref k, ref oLaps[index]);
                    index++;
                    if (index == _endPointBufferQueueLen)
                        index = 0;

                }
            }
        }

        /// <summary>
        /// Dispatches one sensor row by its _sensorType into the class-level sample and state
        /// arrays at column _samplesNumber, always with duplicateLastValue true. Only the sensor's
        /// own validity slot is passed on. A sensor type other than the three handled here leaves
        /// every array untouched.
        /// </summary>
        private void DecodeSensorData(int sensor, bool[] isValidPackets)
        {
            switch (_sensorType[sensor])
            {
                case SensorMode.EMG_SENSOR:          
                    EmgSensorDataPacketDecoder(sensor, _samplesNumber, isValidPackets[sensor], true, ref _emgSamples, ref _sensorStates);
                    break;
                case SensorMode.EMG_INERTIAL_SENSOR:             
                    EmgImuSensorDataPacketDecoder(sensor, _samplesNumber, isValidPackets[sensor], true, ref _emgSamples, ref _accelerometerSamples, ref _gyroscopeSamples, ref _magnetometerSamples, ref _imuSamples, ref _imuSampleChecked, ref _sensorStates, ref _reserved_A);
                    break;
                case SensorMode.INERTIAL_SENSOR:              
                    ImuSensorDataPacketDecoder(sensor, _samplesNumber, isValidPackets[sensor], true, ref _accelerometerSamples, ref _gyroscopeSamples, ref _magnetometerSamples, ref _imuSamples, ref _imuSampleChecked, ref _sensorStates, ref _reserved_A);
                    break;
            }
        }
        /// <summary>
        /// Same dispatch as the overload above, except that the column, the validity flag, the
        /// duplicate flag and every target array come from the caller instead of the class fields.
        /// </summary>
        private void DecodeSensorData(int sensor, int sampleNumber, bool isValidPacket, bool duplicateLastValue, ref float[,] emgSamples, ref float[,,] accelerometerSamples, ref float[,,] gyroscopeSamples, ref float[,,] magnetometerSamples, ref float[,,] imuSamples, ref float[,] imuSamplesChecked, ref short[] sensorStates, ref int[] reserved_A)
        {
            switch (_sensorType[sensor])
            {
                case SensorMode.EMG_SENSOR:  
                    EmgSensorDataPacketDecoder(sensor, sampleNumber, isValidPacket, duplicateLastValue, ref emgSamples, ref sensorStates);
                    break;
                case SensorMode.EMG_INERTIAL_SENSOR:                  
                    EmgImuSensorDataPacketDecoder(sensor, sampleNumber, isValidPacket, duplicateLastValue, ref emgSamples, ref accelerometerSamples, ref gyroscopeSamples, ref magnetometerSamples, ref imuSamples, ref imuSamplesChecked, ref sensorStates, ref reserved_A);
                    break;
                case SensorMode.INERTIAL_SENSOR:              
                    ImuSensorDataPacketDecoder(sensor, sampleNumber, isValidPacket, duplicateLastValue, ref accelerometerSamples, ref gyroscopeSamples, ref magnetometerSamples, ref imuSamples, ref imuSamplesChecked, ref sensorStates, ref reserved_A);
                    break;
            }
        }
        /// <summary>
        /// Turns row sensor of _sensorPacketBuffer into 64 pressure values and one state for the
        /// given insole, written at column startInsoleSampleNumber. Data words 0 to 31 give two
        /// channels each, high byte first. Example: word 0x1002 gives 16 * 3.125 = 50 for channel j
        /// and 2 * 3.125 = 6.25 for channel j + 1. Values range from 0 to 255 * 3.125 = 796.875.
        /// </summary>
        private void InsoleDataPacketDecoder(int sensor, int insole, int startInsoleSampleNumber, bool isValidPacket, ref float[,,] insoleSamples, ref short[] insoleStates, ref int[] reserved_B)
        {
            int j = 0;

            insoleStates[insole] = (int)Definitions.SensorErrorDefinition.NoError;

            byte insoleSample;
            // Both branches decode the same way, but only a valid packet also gets the
            // noInsoleMotherBowlPresumed flag. When called from XferData, an invalid packet is
            // still decoded from a row that was not refreshed, so it repeats the last words read
            // for that sensor.
            if (isValidPacket)
            {

                for (int i = 0; i < 32; i++)
                {
                    insoleSample = (byte)(_sensorPacketBuffer[sensor, i] >> 8);    // MSB
                    insoleSamples[insole, j, startInsoleSampleNumber] = (float)(((float)insoleSample) * 3.125);//(ADC VREF=3.3V) ADC resolution is 8b

                    j++;

                    insoleSample = (byte)(_sensorPacketBuffer[sensor, i]);            // LSB
                    insoleSamples[insole, j, startInsoleSampleNumber] = (float)(((float)insoleSample) * 3.125);//(ADC VREF=3.3V) - ADC resolution is 8b

                    j++;
                }
                // The low four bits of column 32 become the state, replacing the NoError set
                // above; the error flags below are ORed onto it.
                insoleStates[insole] = (byte)(_sensorPacketBuffer[sensor, 32] & (Int16)0x0F);     // LSB is contact state
                insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.noInsoleMotherBowlPresumed;

                // Bits 8 to 10 of column 33 give a status code from 0 to 7. Example: 0x0300 gives
                // 3, which adds UnknownError, DaughterboardSensorTimeout and
                // DaughterboardIMUsensorError. Codes 5 to 7 add nothing.
                int status = (_sensorPacketBuffer[sensor, 33] & 0x0700) >> 8;
                switch (status)
                {
                    case 0:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.NoError;
                        break;
                    case 1:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.UnknownError;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.DaughterboardSensorTimeout;
                        break;
                    case 2:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.UnknownError;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.DaughterboardIMUsensorError;
                        break;
                    case 3:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.UnknownError;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.DaughterboardSensorTimeout;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.DaughterboardIMUsensorError;
                        break;
                    case 4:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.UnknownError;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.CriticalError;
                        break;
                }
            }
            else
            {

                for (int i = 0; i < 32; i++)
                {
                    insoleSample = (byte)(_sensorPacketBuffer[sensor, i] >> 8);    // MSB
                    
                    insoleSamples[insole, j, startInsoleSampleNumber] = (float)(((float)insoleSample) * 3.125);//(ADC VREF=3.3V) ADC resolution is 8b 

                    j++;

                    insoleSample = (byte)(_sensorPacketBuffer[sensor, i]);            // LSB
                    insoleSamples[insole, j, startInsoleSampleNumber] = (float)(((float)insoleSample) * 3.125);//(ADC VREF=3.3V) - ADC resolution is 8b

                    j++;
                }
                // Same state decoding as the valid branch, without noInsoleMotherBowlPresumed.
                insoleStates[insole] = (byte)(_sensorPacketBuffer[sensor, 32] & (Int16)0x0F);     // LSB is contact state

                int status = (_sensorPacketBuffer[sensor, 33] & 0x0700) >> 8;
                switch (status)
                {
                    case 0:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.NoError;
                        break;
                    case 1:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.UnknownError;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.DaughterboardSensorTimeout;
                        break;
                    case 2:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.UnknownError;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.DaughterboardIMUsensorError;
                        break;
                    case 3:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.UnknownError;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.DaughterboardSensorTimeout;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.DaughterboardIMUsensorError;
                        break;
                    case 4:
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.UnknownError;
                        insoleStates[insole] |= (short)Definitions.SensorErrorDefinition.CriticalError;
                        break;
                }
            }
        }
    }
}
