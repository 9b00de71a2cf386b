/*
 * Turns one sensor's raw packet words into per-sample remote-control event flags and a status
 * word, and stops and tears down the data transfer. For valid packets, the decoder first zeroes
 * the packet's window in the caller's event array. At every listed rate except 500 Hz, it then
 * reads six button bits and one external-event bit from every stride-th word, starting at word 3,
 * and reports only debounced press edges. Its debounce counters and arm flags are instance fields
 * indexed by event number only, so they carry over from packet to packet and are shared by every
 * sensor number passed in. Stop and Dispose(true) clear TransferInProgress and go through
 * callStop, which aborts the device endpoint, ends the listener thread and returns State to Idle.
 * The other properties guard their fields with separate locks.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.X.Definitions;

namespace SyvaVik.Sys.X
{
    internal partial class XDataTransfer : IDisposable
    {
        /// <summary>
        /// Returns its results through the two ref parameters. Event bits are ORed into
        /// remoteControlEvents from startSampleNumber onward, and sensorState gets the status word
        /// or 0. The caller must size remoteControlEvents to hold startSampleNumber plus the rate's
        /// sample count (40, 20, 10, 5, 4 or 2), and each row of _sensorPacketBuffer must reach
        /// word 32. A rate not listed in the switches leaves the array and the debounce state alone
        /// but still sets sensorState for a valid packet.
        /// </summary>
        void RemoteControlDataPacketDecoder(int sensor, int startSampleNumber, bool isValidPacket, ref ushort[] remoteControlEvents, ref ushort sensorState)
        {
            // Reset first so that an invalid packet, which returns early, reports 0 instead of
            // whatever value the caller passed in.
            sensorState = 0;
            //Remote Control Decoder
            switch (_samplingRate)
            {
                // The whole window is cleared before any bits are ORed in, because the decoding
                // below only ever sets bits. Without this, bits left in these slots from an
                // earlier packet would survive. At 500 Hz the window is 40 samples long.
                case SamplingRate.Hz_500:
                    for (int c = 0; c < 40; c++)
                        remoteControlEvents[startSampleNumber + c] = 0;
                    break;
                case SamplingRate.Hz_1000:
                    for (int c = 0; c < 20; c++)
                        remoteControlEvents[startSampleNumber + c] = 0;
                    break;
                case SamplingRate.Hz_2000:
                    for (int c = 0; c < 10; c++)
                        remoteControlEvents[startSampleNumber + c] = 0;
                    break;
                case SamplingRate.Hz_4000:
                    for (int c = 0; c < 5; c++)
                        remoteControlEvents[startSampleNumber + c] = 0;
                    break;
                case SamplingRate.Hz_400:
                    for (int c = 0; c < 4; c++)
                        remoteControlEvents[startSampleNumber + c] = 0;
                    break;
                case SamplingRate.Hz_200:
                    for (int c = 0; c < 2; c++)
                        remoteControlEvents[startSampleNumber + c] = 0;
                    break;
                default:
                    break;
            }

            // An invalid packet leaves the window zeroed, sensorState at 0 and every debounce
            // counter and flag untouched, so it neither reports a press nor counts toward ending
            // one.
            if (!isValidPacket) return;

            int index;
            // Every decoding case has the same shape: six button bits in turn, then the
            // external-event bit, each read at the rate's stride starting from word 3. The strides
            // are 1 at 1000 Hz, 2 at 2000 Hz, 4 at 4000 Hz, 5 at 400 Hz and 10 at 200 Hz.
            switch (_samplingRate)
            {
                // At 500 Hz no bits are decoded, so the window cleared above stays all zero and
                // the debounce state does not advance.
                case SamplingRate.Hz_500:
                    break;

                case SamplingRate.Hz_1000:
                    // Buttons 0 to 5 use bits 0x0001 through 0x0020; the mask shifts left once
                    // after each button finishes.
                    ushort mask = 0x0001;
                    // Each button's debounce runs over all of the packet's samples in order before
                    // the next button starts. The counters and flags are separate per button, so
                    // the order between buttons does not change the result.
                    for (int eventCount = 0; eventCount < 6; eventCount++)
                    {
                        // Every button restarts at word 3, so all six read the same 20 words, 3 to
                        // 22, with one word per sample.
                        index = 3;
                        for (int ix = 0; ix < 20; ix++)
                        {
                            int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                            // A released sample counts down the off filter, and once the filter
                            // reaches zero after a reported press, the button is re-armed. Example
                            // with _eventFilterScanDelay 3, an armed button and bits 1,1,0,0,0,1
                            // at ix 0 to 5: ix 0 reports and loads 3; ix 1 reloads 3 without
                            // reporting; ix 2 to 4 count 2, 1, 0 and re-arm at ix 4; ix 5 reports
                            // again.
                            if (eventBitValue == 0)
                            {
                                if (_internalEventsOFFFilterCount[eventCount] > 0) _internalEventsOFFFilterCount[eventCount]--;
                                // Re-arming needs the deactivated flag, which only a reported
                                // press sets here, and a clear activated flag. A button that was
                                // never reported is therefore not armed on this path.
                                if (_isInternalEventsFirstTimeDeactivated[eventCount] && !_isInternalEventsFirstTimeActivated[eventCount])
                                    if (_internalEventsOFFFilterCount[eventCount] == 0)
                                    {
                                        // For buttons 4 and 5 the deactivated flag is cleared but
                                        // the activated flag stays false, so after their first
                                        // report this path does not arm them again.
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = false;
                                        if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                            _isInternalEventsFirstTimeActivated[eventCount] = true;
                                    }
                            }

                            if (eventBitValue == 1)
                            {
                                // Any pressed sample reloads the counter, so a release must last
                                // _eventFilterScanDelay consecutive released samples before
                                // re-arming, and that count runs across packets. A bounce in the
                                // middle starts the count over.
                                _internalEventsOFFFilterCount[eventCount] = _eventFilterScanDelay;

                                // Only an armed button reports, and it is disarmed at once. A held
                                // press therefore sets its bit in one sample only, the first
                                // pressed one.
                                if (_isInternalEventsFirstTimeActivated[eventCount])
                                {
                                    _isInternalEventsFirstTimeActivated[eventCount] = false;
                                    if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = true;

                                    // The bit is ORed into the output slot for this sample, so
                                    // buttons pressed in the same sample share one entry. For
                                    // example, buttons 0 and 2 together give 0x0005.
                                    remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                                }
                            }

                            index++;
                        }

                        // After the sixth shift the mask reaches 0x0040, the external bit, which
                        // is also set explicitly before the external loop.
                        mask = (ushort)(mask << 1);

                    }

                    //External Event
                    mask = 0x0040;
                    // The external event is bit 6 (0x0040) of the same words. It has its own
                    // scalar counter and flags and is read at the same stride as the buttons, so
                    // its bits land in the slots of the same samples.
                    index = 3;
                    for (int ix = 0; ix < 20; ix++)
                    {
                        int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                        // A press is a bit equal to _externalEventActiveLevel, so with a level of
                        // 0 a cleared bit counts as a press and a set bit as a release.
                        // eventBitValue is only ever 0 or 1, so any other level never matches, and
                        // every sample counts as released.
                        if (eventBitValue != _externalEventActiveLevel)
                        {
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;

                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated)
                                if (_externalEventOFFFilterCount == 0)
                                {
                                    // Unlike buttons 4 and 5, the external event always re-arms
                                    // once its off filter runs out after a reported press.
                                    _isExternalEventFirstTimeDeactivated = false;
                                    _isExternalEventFirstTimeActivated = true;
                                }
                        }

                        if (eventBitValue == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;

                                // Reported with mask 0x0040, so it can share an entry with button
                                // bits; button 1 plus the external event gives 0x0042.
                                remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                            }
                        }

                        index++;
                    }
                    break;

                case SamplingRate.Hz_2000:
                    // At 2000 Hz, ten samples come from words 3, 5, …, 21, and word 3 + 2*ix feeds
                    // output slot ix. The even words in that range are not read here.
                    mask = 0x0001;
                    for (int eventCount = 0; eventCount < 6; eventCount++)
                    {
                        index = 3;
                        for (int ix = 0; ix < 10; ix++)
                        {
                            int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                            if (eventBitValue == 0)
                            {
                                if (_internalEventsOFFFilterCount[eventCount] > 0) _internalEventsOFFFilterCount[eventCount]--;
                                if (_isInternalEventsFirstTimeDeactivated[eventCount] && !_isInternalEventsFirstTimeActivated[eventCount])
                                    if (_internalEventsOFFFilterCount[eventCount] == 0)
                                    {
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = false;
                                        if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                            _isInternalEventsFirstTimeActivated[eventCount] = true;
                                    }
                            }

                            if (eventBitValue == 1)
                            {
                                _internalEventsOFFFilterCount[eventCount] = _eventFilterScanDelay;
                                if (_isInternalEventsFirstTimeActivated[eventCount])
                                {
                                    _isInternalEventsFirstTimeActivated[eventCount] = false;
                                    if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = true;

                                    remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                                }
                            }

                            index += 2;
                        }

                        mask = (ushort)(mask << 1);

                    }

                    //External Event
                    mask = 0x0040;
                    index = 3;
                    // The external loop repeats the button loop's count and stride so that ix
                    // refers to the same sample in both.
                    for (int ix = 0; ix < 10; ix++)
                    {
                        int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                        if (eventBitValue != _externalEventActiveLevel)
                        {
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;

                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated)
                                if (_externalEventOFFFilterCount == 0)
                                {
                                    _isExternalEventFirstTimeDeactivated = false;
                                    _isExternalEventFirstTimeActivated = true;
                                }

                        }

                        if (eventBitValue == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;

                                remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                            }
                        }

                        index += 2;
                    }
                    break;

                case SamplingRate.Hz_4000:
                    // At 4000 Hz, five samples come from words 3, 7, 11, 15 and 19.
                    mask = 0x0001;
                    for (int eventCount = 0; eventCount < 6; eventCount++)
                    {
                        index = 3;
                        for (int ix = 0; ix < 5; ix++)
                        {
                            int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                            if (eventBitValue == 0)
                            {
                                if (_internalEventsOFFFilterCount[eventCount] > 0) _internalEventsOFFFilterCount[eventCount]--;
                                if (_isInternalEventsFirstTimeDeactivated[eventCount] && !_isInternalEventsFirstTimeActivated[eventCount])
                                    if (_internalEventsOFFFilterCount[eventCount] == 0)
                                    {
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = false;
                                        if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                            _isInternalEventsFirstTimeActivated[eventCount] = true;
                                    }
                            }

                            if (eventBitValue == 1)
                            {
                                _internalEventsOFFFilterCount[eventCount] = _eventFilterScanDelay;
                                if (_isInternalEventsFirstTimeActivated[eventCount])
                                {
                                    _isInternalEventsFirstTimeActivated[eventCount] = false;
                                    if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = true;


                                    remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                                }
                            }

                            index += 4;
                        }

                        mask = (ushort)(mask << 1);

                    }

                    //External Event
                    mask = 0x0040;
                    index = 3;
                    for (int ix = 0; ix < 5; ix++)
                    {
                        int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                        if (eventBitValue != _externalEventActiveLevel)
                        {
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;

                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated)
                                if (_externalEventOFFFilterCount == 0)
                                {
                                    _isExternalEventFirstTimeDeactivated = false;
                                    _isExternalEventFirstTimeActivated = true;
                                }

                        }

                        if (eventBitValue == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;

                                remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                            }
                        }

                        index += 4;
                    }

                    break;



                case SamplingRate.Hz_400:
                    // At 400 Hz, four samples come from words 3, 8, 13 and 18.
                    mask = 0x0001;
                    for (int eventCount = 0; eventCount < 6; eventCount++)
                    {
                        index = 3;
                        for (int ix = 0; ix < 4; ix++)
                        {
                            int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                            if (eventBitValue == 0)
                            {
                                if (_internalEventsOFFFilterCount[eventCount] > 0) _internalEventsOFFFilterCount[eventCount]--;
                                if (_isInternalEventsFirstTimeDeactivated[eventCount] && !_isInternalEventsFirstTimeActivated[eventCount])
                                    if (_internalEventsOFFFilterCount[eventCount] == 0)
                                    {
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = false;
                                        if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                            _isInternalEventsFirstTimeActivated[eventCount] = true;
                                    }
                            }

                            if (eventBitValue == 1)
                            {
                                _internalEventsOFFFilterCount[eventCount] = _eventFilterScanDelay;
                                if (_isInternalEventsFirstTimeActivated[eventCount])
                                {
                                    _isInternalEventsFirstTimeActivated[eventCount] = false;
                                    if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = true;


                                    remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                                }
                            }

                            index += 5;
                        }

                        mask = (ushort)(mask << 1);

                    }

                    //External Event
                    mask = 0x0040;
                    index = 3;
                    for (int ix = 0; ix < 4; ix++)
                    {
                        int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                        if (eventBitValue != _externalEventActiveLevel)
                        {
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;

                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated)
                                if (_externalEventOFFFilterCount == 0)
                                {
                                    _isExternalEventFirstTimeDeactivated = false;
                                    _isExternalEventFirstTimeActivated = true;
                                }

                        }

                        if (eventBitValue == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;

                                remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                            }
                        }

                        index += 5;
                    }

                    break;


                case SamplingRate.Hz_200:
                    // At 200 Hz, two samples come from words 3 and 13.
                    mask = 0x0001;
                    for (int eventCount = 0; eventCount < 6; eventCount++)
                    {
                        index = 3;
                        for (int ix = 0; ix < 2; ix++)
                        {
                            int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                            if (eventBitValue == 0)
                            {
                                if (_internalEventsOFFFilterCount[eventCount] > 0) _internalEventsOFFFilterCount[eventCount]--;
                                if (_isInternalEventsFirstTimeDeactivated[eventCount] && !_isInternalEventsFirstTimeActivated[eventCount])
                                    if (_internalEventsOFFFilterCount[eventCount] == 0)
                                    {
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = false;
                                        if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                            _isInternalEventsFirstTimeActivated[eventCount] = true;
                                    }
                            }

                            if (eventBitValue == 1)
                            {
                                _internalEventsOFFFilterCount[eventCount] = _eventFilterScanDelay;
                                if (_isInternalEventsFirstTimeActivated[eventCount])
                                {
                                    _isInternalEventsFirstTimeActivated[eventCount] = false;
                                    if (eventCount != 4 && eventCount != 5) //Holding This & Hand Closed buttons
                                        _isInternalEventsFirstTimeDeactivated[eventCount] = true;

                                    remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                                }
                            }

                            index += 10;
                        }

                        mask = (ushort)(mask << 1);

                    }

                    //External Event
                    mask = 0x0040;
                    index = 3;
                    for (int ix = 0; ix < 2; ix++)
                    {
                        int eventBitValue = ((_sensorPacketBuffer[sensor, index] & mask) == 0 ? 0 : 1);
                        if (eventBitValue != _externalEventActiveLevel)
                        {
                            if (_externalEventOFFFilterCount > 0) _externalEventOFFFilterCount--;

                            if (_isExternalEventFirstTimeDeactivated && !_isExternalEventFirstTimeActivated)
                                if (_externalEventOFFFilterCount == 0)
                                {
                                    _isExternalEventFirstTimeDeactivated = false;
                                    _isExternalEventFirstTimeActivated = true;
                                }

                        }

                        if (eventBitValue == _externalEventActiveLevel)
                        {
                            _externalEventOFFFilterCount = _eventFilterScanDelay;
                            if (_isExternalEventFirstTimeActivated)
                            {
                                _isExternalEventFirstTimeActivated = false;
                                _isExternalEventFirstTimeDeactivated = true;

                                remoteControlEvents[startSampleNumber + ix] = (ushort)(remoteControlEvents[startSampleNumber + ix] | mask);
                            }
                        }

                        index += 10;
                    }

                    break;

                // Unlisted rates decode nothing, but a valid packet still gets its status word
                // below.
                default:
                    break;
            }
            //Sending sensor state
            if (isValidPacket)
            {
                // Only the low four bits of word 32 are kept, and 0x0010 is then set; for example,
                // word 0x00A7 yields 0x0017. A valid packet therefore always reports a nonzero
                // status with bit 4 set, even when the low bits are zero, while an invalid one
                // reports 0.
                sensorState = (ushort)(_sensorPacketBuffer[sensor, 32] & 0x000F);
                sensorState |= (0x0010);
            }
        }

        /// <summary>
        /// TransferInProgress is cleared before callStop, so it is false even if callStop fails
        /// partway; callStop swallows every exception.
        /// </summary>
        internal void Stop()
        {
            TransferInProgress = false;
            callStop();
        }

        /// <summary>
        /// Shared by Stop and Dispose(true). It stops the device's data flow, ends the listener
        /// thread and then sets Idle. If any step throws, the remaining steps, including setting
        /// State to Idle, are skipped and the exception is swallowed, so callers see no error and
        /// State may keep its old value.
        /// </summary>
        void callStop()
        {
            try
            {
                // The device is touched only while State is not NotConnected. With no connection,
                // only the thread and State are handled.
                if (_device.State != DeviceState.NotConnected)
                {
                    // The data endpoint is aborted and reset before the FIFO-reset command is
                    // sent. That command carries no payload, so controlData is passed as null
                    // through the ref parameter.
                    _device.DataEndPoint.Abort();
                    _device.DataEndPoint.Reset();
                    byte[] controlData = null;
                    _device.SendCommand(XCommand.CMD_EXT_FIFO_RESET_EN, ref controlData);
                }

                // The listener thread is aborted only while it is still running. A finished thread
                // keeps its reference, because tListen is set to null only inside the IsAlive
                // branch.
                if (tListen != null)
                {
                    if (tListen.IsAlive)
                    {
                        // Join blocks the caller until the thread has ended, so State becomes Idle
                        // only after the listener has stopped.
                        tListen.Abort();
                        if (tListen != null)
                            tListen.Join();
                        tListen = null;
                    }
                }

                State = XDataTransferState.Idle;
            }
            catch
            {
            }

        }
        internal event EventHandler<DataAvailableEventArgs> DataAvailable;

        /// <summary>
        /// This and the following properties each read and write one field under their own lock
        /// object. Getters copy the value inside the lock and return it after release, and because
        /// the locks are separate, one property's lock never blocks another.
        /// </summary>
        bool TransferInProgress
        {
            get
            {
                bool b;
                lock (_isTransferInProgresLocker)
                {
                    b = _isTransferInProgress;
                }
                return b;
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
        /// callStop sets this to Idle once the device and the listener thread have been handled.
        /// </summary>
        internal XDataTransferState State
        {
            get
            {
                XDataTransferState state;
                lock (_stateLocker)
                {
                    state = _state;
                }
                return state;
            }
            set
            {
                lock (_stateLocker)
                {
                    _state = value;
                }
            }
        }

        internal bool IsExternalTriggerEnabled
        {
            get
            {
                bool b;
                lock (_externalTriggerEnabledLocker)
                {
                    b = _isExternalTriggerEnabled;
                }
                return b;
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
        /// Reads and writes only _externalTriggerActiveLevel; the decoder compares against the
        /// separate field _externalEventActiveLevel.
        /// </summary>
        internal int ExternalTriggerActiveLevel
        {
            get
            {
                int b;
                lock (_triggerActiveLevelLocker)
                {
                    b = _externalTriggerActiveLevel;
                }
                return b;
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
                bool b;
                lock (_externalTriggerStopDisabledLocker)
                {
                    b = _isExternalTriggerStopDisabled;
                }
                return b;
            }
            set
            {
                lock (_externalTriggerStopDisabledLocker)
                {
                    _isExternalTriggerStopDisabled = value;
                }
            }
        }

        /// <summary>
        /// The finalizer runs Dispose(false), which only clears TransferInProgress. callStop is not
        /// called, so no device or thread work happens on the finalizer thread.
        /// </summary>
        ~XDataTransfer()
        {
            Dispose(false);
        }

        /// <summary>
        /// SuppressFinalize comes after cleanup, so the finalizer does not run again for an object
        /// that is already disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed is set only on the disposing path, so a second Dispose() call does nothing.
        /// The finalizer path clears TransferInProgress without marking the object as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Cleared on both paths, and before callStop on the disposing path.
                TransferInProgress = false;
                if (disposing)
                {
                    callStop();
                    _disposed = true;
                }
            }
        }
    }
}
