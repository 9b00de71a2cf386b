/*
 * Turns the trigger bit lines and raw sensor words of each device packet into acquisition
 * start/stop requests and EMG samples in microvolts. Both trigger detectors visit 20 bit positions
 * per packet: the 16 bits of the low word from the most significant down, then the low 4 bits of
 * the high word. They share debounce counters, the _isFirstTimeStart/_isFirstTimeStop pair and a
 * check-enable latch in class fields, so packets must be passed in order. A detected edge is
 * reported through the ref arguments as a scan index offset from _samplesNumber, and the ref
 * values are left untouched when nothing fires.
 */
using System;
using System.Linq;
using System.Windows;
using SyvaVik.Common;

using SysDef =  SyvaVik.Sys.X.Definitions.XConstant;

namespace SyvaVik.Sys.X
{
    /// <summary>
    /// This function processes and sets up the triggering, data acquisition 
    /// and the output interface of the h/w sub system.
    /// </summary>
    internal partial class XDataTransfer : IDisposable
    {
        /// <summary>
        /// Detects start/stop of EMG acquisition on internal trigger.
        /// </summary>
        /// <param name="intTriggerLowWord">Internal trigger line data.</param>
        /// <param name="intTriggerHighWord">Internal trigger line data.</param>
        private void DetectInternalTriggerActivation(ushort intTriggerLowWord, ushort intTriggerHighWord, ref bool isStartRequested, ref bool isStopRequested, ref int startTriggerScan, ref int stopTriggerScan)
        {
            // j counts bit positions across both loops, 0 to 19, and is what places a detected
            // edge inside the packet.
            int j = 0;

            ushort intTriggerMask;

            // The low word is read from bit 15 down to bit 0, so j = 0 is its most significant
            // bit.
            intTriggerMask = 0x8000;

            // The debounce counters are fields, so a run of equal bits that began in an earlier
            // packet keeps counting here.
            for (int i = 0; i < 16; i++)
            {
                // Any set bit counts as 1, whatever its position, because the mask isolates a
                // single bit.
                int triggerSignal = (((intTriggerLowWord & intTriggerMask) == 0) ? 0 : 1);
                intTriggerMask >>= 1;

                if (triggerSignal == 0) //trigger OFF 
                {
                    // Each OFF bit resets the ON counter to 22, so only an unbroken run of ON bits
                    // can start acquisition.
                    _internalTriggerONFilterCount = 22;

                    // A run of 22 consecutive OFF bits is needed: the ON branch leaves this count
                    // at 22, and each OFF bit takes one off. A packet holds only 20 bits, so the
                    // run always spans at least two calls.
                    if (_internalTriggerOFFFilterCount > 0)
                        _internalTriggerOFFFilterCount--;

                    // A stop is accepted only while acquisition is marked started, that is
                    // _isFirstTimeStop set and _isFirstTimeStart cleared. Flipping the pair below
                    // keeps a held-off line from stopping again.
                    if (_isFirstTimeStop == true && _isFirstTimeStart == false && _internalTriggerOFFFilterCount == 0)
                    {
                        _isFirstTimeStop = false;
                        _isFirstTimeStart = true;

                        // Maps bit position 0..19 onto scans 0.._scanPerDevicePacket-1. For
                        // example, with 10 scans per packet, j = 19 gives 19*9/19 = 9 and j = 10
                        // gives 90/19 = 4.74. A tie for rounding cannot occur, because
                        // 2*j*(scans-1) is even and 19 times an odd number is odd.
                        var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                        var scanNumber = (int)Math.Round(fractionalScanNumber);

                        // For a positive _scanPerDevicePacket the formula already stays in range
                        // because j never exceeds 19, and the clamps keep the index inside the
                        // packet in any case.
                        if (scanNumber < 0)
                            scanNumber = 0;
                        if (scanNumber >= _scanPerDevicePacket)
                            scanNumber = _scanPerDevicePacket - 1;

                        // The reported scan is the bit where the debounce count reached zero, not
                        // the first bit of the run.
                        stopTriggerScan = _samplesNumber + scanNumber;

                        isStopRequested = true;
                    }
                }

                if (triggerSignal != 0) //trigger ON 
                {
                    // Each ON bit resets the OFF counter, so an OFF run shorter than 22 bits never
                    // stops acquisition.
                    _internalTriggerOFFFilterCount = 22;

                    if (_internalTriggerONFilterCount > 0)
                        _internalTriggerONFilterCount--;

                    // Unlike the stop test, this one checks only _isFirstTimeStart, so it fires on
                    // whichever state first sets that flag.
                    if (_isFirstTimeStart == true && _internalTriggerONFilterCount == 0)
                    {
                        _isFirstTimeStart = false;
                        _isFirstTimeStop = true;

                        var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                        var scanNumber = (int)Math.Round(fractionalScanNumber);

                        if (scanNumber < 0)
                            scanNumber = 0;
                        if (scanNumber >= _scanPerDevicePacket)
                            scanNumber = _scanPerDevicePacket - 1;

                        startTriggerScan = _samplesNumber + scanNumber;

                        isStartRequested = true;
                        // Set only on a start; this method never clears it.
                        _timeFromStartTriggerCounterEnabled = true;
                    }
                }
                // j is shared with the next loop, so the high-word bits continue at positions 16
                // to 19. Since each event needs 22 bits after the opposite level, at most one
                // start or stop can come from one call.
                j++;
            }

            // Only bits 3..0 of the high word carry trigger data, giving 20 positions per packet
            // in total.
            intTriggerMask = 0x08;
            for (int i = 0; i < 4; i++)
            {
                int triggerSignal = (((intTriggerHighWord & intTriggerMask) == 0) ? 0 : 1);
                intTriggerMask >>= 1;

                if (triggerSignal == 0) //trigger OFF 
                {
                    _internalTriggerONFilterCount = 22;

                    if (_internalTriggerOFFFilterCount > 0)
                        _internalTriggerOFFFilterCount--;

                    if (_isFirstTimeStop == true && _isFirstTimeStart == false && _internalTriggerOFFFilterCount == 0)
                    {
                        _isFirstTimeStop = false;
                        _isFirstTimeStart = true;

                        var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                        var scanNumber = (int)Math.Round(fractionalScanNumber);

                        if (scanNumber < 0)
                            scanNumber = 0;
                        if (scanNumber >= _scanPerDevicePacket)
                            scanNumber = _scanPerDevicePacket - 1;

                        stopTriggerScan = _samplesNumber + scanNumber;

                        isStopRequested = true;
                    }
                }

                if (triggerSignal != 0) //trigger ON 
                {
                    _internalTriggerOFFFilterCount = 22;

                    if (_internalTriggerONFilterCount > 0)
                        _internalTriggerONFilterCount--;

                    if (_isFirstTimeStart == true && _internalTriggerONFilterCount == 0)
                    {
                        _isFirstTimeStart = false;
                        _isFirstTimeStop = true;

                        var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                        var scanNumber = (int)Math.Round(fractionalScanNumber);

                        if (scanNumber < 0)
                            scanNumber = 0;
                        if (scanNumber >= _scanPerDevicePacket)
                            scanNumber = _scanPerDevicePacket - 1;

                        startTriggerScan = _samplesNumber + scanNumber;

                        isStartRequested = true;
                        _timeFromStartTriggerCounterEnabled = true;
                    }
                }
                j++;
            }
        }

        /// <summary>
        /// Detects start/stop of EMG acquisition on external trigger.
        /// </summary>
        /// <param name="extTriggerLowWord">External trigger line data.</param>
        /// <param name="extTriggerHighWord">External trigger line data.</param>
        /// <param name="intTriggerLowWord">Internal trigger line data.</param>
        /// <param name="intTriggerHighWord">Internal trigger line data.</param>
        private void DetectExternalAndMixedTriggerActivation(ushort extTriggerLowWord, ushort extTriggerHighWord, ushort intTriggerLowWord, ushort intTriggerHighWord, ref bool isStartRequested, ref bool isStopRequested, ref int startTriggerScan, ref int stopTriggerScan)

        {
            // Same 20-position walk as DetectInternalTriggerActivation, here reading the external
            // and internal words bit by bit in step.
            int j = 0;

            ushort extTriggerMask;
            ushort intTriggerMask;

            // Both masks start at bit 15 and shift together, so both signals always come from the
            // same bit position j.
            extTriggerMask = 0x8000;
            intTriggerMask = 0x8000;

            // The OFF counters, the ON counters and the start/stop state pair are the same fields
            // the internal-only detector uses.
            for (int i = 0; i < 16; i++)
            {
                int externalTriggerSignal = (((extTriggerLowWord & extTriggerMask) == 0) ? 0 : 1);
                int internalTriggerSignal = (((intTriggerLowWord & intTriggerMask) == 0) ? 0 : 1);
                extTriggerMask >>= 1;
                intTriggerMask >>= 1;

                // Latches once the external line is seen at its inactive level. Until then no
                // counter or state changes, so a line already active at setup cannot start
                // acquisition.
                if (externalTriggerSignal != ExternalTriggerActiveLevel && _externalTriggerCheckEnabled == false)
                    _externalTriggerCheckEnabled = true;

                //System will look for trigger activation only after trigger is first time off.
                if (_externalTriggerCheckEnabled == true)
                {
                    // In this mode external ON starts, and both external OFF and internal OFF can
                    // stop, each with its own 22-bit debounce.
                    if (IsExternalTriggerStopDisabled == false)
                    {
                        //start-stop from external trigger
                        if (externalTriggerSignal != ExternalTriggerActiveLevel) //trigger OFF 
                        {
                            _externalTriggerONFilterCount = 22;

                            if (_externalTriggerOFFFilterCount > 0)
                                _externalTriggerOFFFilterCount--;

                            if (_isFirstTimeStop == true && _isFirstTimeStart == false && _externalTriggerOFFFilterCount == 0)
                            {
                                _isFirstTimeStop = false;
                                _isFirstTimeStart = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                stopTriggerScan = _samplesNumber + scanNumber;

                                isStopRequested = true;
                            }
                        }

                        // Internal OFF can also stop in this mode. Its counter runs down only on 0
                        // bits and goes back to 22 on any 1 bit; internal ON never starts
                        // acquisition here.
                        if (internalTriggerSignal == 0) //trigger OFF 
                        {
                            if (_internalTriggerOFFFilterCount > 0)
                                _internalTriggerOFFFilterCount--;

                            if (_isFirstTimeStop == true && _isFirstTimeStart == false && _internalTriggerOFFFilterCount == 0)
                            {
                                _isFirstTimeStop = false;
                                _isFirstTimeStart = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                stopTriggerScan = _samplesNumber + scanNumber;

                                isStopRequested = true;
                            }
                        }
                        else
                        {
                            _internalTriggerOFFFilterCount = 22;
                        }

                        // An external start also restarts the external OFF debounce, so a stop
                        // needs 22 fresh inactive bits after the line is released.
                        if (externalTriggerSignal == ExternalTriggerActiveLevel) //trigger ON 
                        {
                            _externalTriggerOFFFilterCount = 22;

                            if (_externalTriggerONFilterCount > 0)
                                _externalTriggerONFilterCount--;

                            if (_isFirstTimeStart == true && _externalTriggerONFilterCount == 0)
                            {
                                _isFirstTimeStart = false;
                                _isFirstTimeStop = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                startTriggerScan = _samplesNumber + scanNumber;

                                isStartRequested = true;
                                _timeFromStartTriggerCounterEnabled = true;
                            }
                        }
                    }

                    // Tested separately from the block above rather than as an else, so the mode
                    // is read again for every bit.
                    if (IsExternalTriggerStopDisabled == true)
                    {
                        //start from external trigger and stop from internal trigger

                        if (internalTriggerSignal == 0) //trigger OFF 
                        {
                            if (_internalTriggerOFFFilterCount > 0)
                                _internalTriggerOFFFilterCount--;

                            if (_isFirstTimeStop == true && _isFirstTimeStart == false && _internalTriggerOFFFilterCount == 0)
                            {
                                _isFirstTimeStop = false;
                                _isFirstTimeStart = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                stopTriggerScan = _samplesNumber + scanNumber;

                                isStopRequested = true;
                            }
                        }
                        else
                        {
                            _internalTriggerOFFFilterCount = 22;
                        }


                        // In this mode the external OFF counter is never changed. An inactive
                        // external bit only resets the ON counter, and stopping is left to the
                        // internal line.
                        if (externalTriggerSignal == ExternalTriggerActiveLevel) //trigger ON 
                        {
                            if (_externalTriggerONFilterCount > 0)
                                _externalTriggerONFilterCount--;

                            if (_isFirstTimeStart == true && _externalTriggerONFilterCount == 0)
                            {
                                _isFirstTimeStart = false;
                                _isFirstTimeStop = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                startTriggerScan = _samplesNumber + scanNumber;

                                isStartRequested = true;
                                _timeFromStartTriggerCounterEnabled = true;
                            }
                        }
                        else
                        {
                            // Any inactive external bit restarts the 22-bit ON run, so a start
                            // needs 22 unbroken active bits.
                            _externalTriggerONFilterCount = 22;
                        }

                    }

                }

                j++;
            }

            // Bit positions 16 to 19 come from bits 3..0 of the high words, following the same
            // rules as the low-word loop.
            extTriggerMask = 0x08;
            intTriggerMask = 0x08;
            for (int i = 0; i < 4; i++)
            {
                int externalTriggerSignal = (((extTriggerHighWord & extTriggerMask) == 0) ? 0 : 1);
                int internalTriggerSignal = (((intTriggerHighWord & intTriggerMask) == 0) ? 0 : 1);
                extTriggerMask >>= 1;
                intTriggerMask >>= 1;

                // The latch can also first be set here, at one of the last four positions of a
                // packet.
                if (externalTriggerSignal != ExternalTriggerActiveLevel && _externalTriggerCheckEnabled == false)
                    _externalTriggerCheckEnabled = true;

                //System will look for trigger activation only after trigger is first time off.
                if (_externalTriggerCheckEnabled == true)
                {
                    // Same start-stop handling as in the low-word loop, continuing with j from 16.
                    if (IsExternalTriggerStopDisabled == false)
                    {
                        //start-stop from external trigger
                        if (externalTriggerSignal != ExternalTriggerActiveLevel) //trigger OFF 
                        {
                            _externalTriggerONFilterCount = 22;

                            if (_externalTriggerOFFFilterCount > 0)
                                _externalTriggerOFFFilterCount--;


                            if (_isFirstTimeStop == true && _isFirstTimeStart == false && _externalTriggerOFFFilterCount == 0)
                            {
                                _isFirstTimeStop = false;
                                _isFirstTimeStart = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                stopTriggerScan = _samplesNumber + scanNumber;

                                isStopRequested = true;
                            }
                        }

                        if (internalTriggerSignal == 0) //trigger OFF 
                        {
                            if (_internalTriggerOFFFilterCount > 0)
                                _internalTriggerOFFFilterCount--;

                            if (_isFirstTimeStop == true && _isFirstTimeStart == false && _internalTriggerOFFFilterCount == 0)
                            {
                                _isFirstTimeStop = false;
                                _isFirstTimeStart = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                stopTriggerScan = _samplesNumber + scanNumber;

                                isStopRequested = true;
                            }
                        }
                        else
                        {
                            _internalTriggerOFFFilterCount = 22;
                        }

                        if (externalTriggerSignal == ExternalTriggerActiveLevel) //trigger ON 
                        {
                            _externalTriggerOFFFilterCount = 22;

                            if (_externalTriggerONFilterCount > 0)
                                _externalTriggerONFilterCount--;

                            if (_isFirstTimeStart == true && _externalTriggerONFilterCount == 0)
                            {
                                _isFirstTimeStart = false;
                                _isFirstTimeStop = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                startTriggerScan = _samplesNumber + scanNumber;

                                isStartRequested = true;
                                _timeFromStartTriggerCounterEnabled = true;
                            }

                        }
                    }

                    // Same split as in the low-word loop: external starts acquisition, and only
                    // the internal line, after 22 zero bits, stops it.
                    if (IsExternalTriggerStopDisabled == true)
                    {
                        //start from external trigger and stop from internal trigger

                        if (internalTriggerSignal == 0) //trigger OFF 
                        {
                            if (_internalTriggerOFFFilterCount > 0)
                                _internalTriggerOFFFilterCount--;

                            if (_isFirstTimeStop == true && _isFirstTimeStart == false && _internalTriggerOFFFilterCount == 0)
                            {
                                _isFirstTimeStop = false;
                                _isFirstTimeStart = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                stopTriggerScan = _samplesNumber + scanNumber;

                                isStopRequested = true;
                            }
                        }
                        else
                        {
                            _internalTriggerOFFFilterCount = 22;
                        }




                        if (externalTriggerSignal == ExternalTriggerActiveLevel) //trigger ON 
                        {
                            if (_externalTriggerONFilterCount > 0)
                                _externalTriggerONFilterCount--;

                            if (_isFirstTimeStart == true && _externalTriggerONFilterCount == 0)
                            {
                                _isFirstTimeStart = false;
                                _isFirstTimeStop = true;

                                var fractionalScanNumber = (double)j * (_scanPerDevicePacket - 1) / 19;

                                var scanNumber = (int)Math.Round(fractionalScanNumber);

                                if (scanNumber < 0)
                                    scanNumber = 0;
                                if (scanNumber >= _scanPerDevicePacket)
                                    scanNumber = _scanPerDevicePacket - 1;

                                startTriggerScan = _samplesNumber + scanNumber;

                                isStartRequested = true;
                                _timeFromStartTriggerCounterEnabled = true;
                            }
                        }
                        else
                        {
                            _externalTriggerONFilterCount = 22;
                        }


                    }
                }

                j++;
            }
        }

        /// <summary>
        /// Decodes one device packet of an EMG sensor into samples and
        /// updates the sensor state.
        /// </summary>
        private void EmgSensorDataPacketDecoder(int sensor, int startSampleNumber, bool isValidPacket, bool duplicateLastValue, ref float[,] emgSamples, ref short[] sensorStates)
        {
            // counter is both the output column offset and the position used to choose the input
            // word.
            int counter = 0;

            // Cleared first, so an invalid packet, or an acquisition type without decoding,
            // reports state 0.
            sensorStates[sensor] = 0;

            // Only Emg_2kHz writes samples. For any other value, emgSamples is left unchanged for
            // this packet.
            switch (_emgAcqType)
            {
                case SyvaVik.Common.Definitions.EmgAcqXType.Emg_2kHz:
                    if (isValidPacket == true)
                    {
                        // Buffer words 3 to 22 hold the 20 samples of one packet. They are spread
                        // over the _scanPerDevicePacket scans of the output rate.
                        for (int j = 0; j < _scanPerDevicePacket; j++)
                        {
                            // The source word is 3 + counter*20/_scanPerDevicePacket in integer
                            // division, so its index never passes 22. With 10 scans it reads words
                            // 3, 5, ..., 21; with 20 it reads 3..22; with 40 it reads each word
                            // twice. Subtracting 32768 centres the raw code so that 32768 becomes
                            // 0, and the result is scaled to microvolts. emgSamples needs at least
                            // startSampleNumber + _scanPerDevicePacket columns.
                            emgSamples[sensor, startSampleNumber + counter] = (float)((_sensorPacketBuffer[sensor, 3 + counter * 20 / _scanPerDevicePacket] - 32768) * SysDef.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                            counter++;
                        }

                    }
                    else
                    {
                        // For an invalid packet, the output samples are filled with one
                        // constant value so that the sample count stays aligned.
                        if (duplicateLastValue == true)
                        {
                            // Word 22 is the last sample slot of the buffered packet. Whatever it
                            // currently holds is repeated across every output scan.
                            for (int j = 0; j < _scanPerDevicePacket; j++)
                            {
                                emgSamples[sensor, startSampleNumber + counter] = (float)((_sensorPacketBuffer[sensor, 22] - 32768) * SysDef.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                                counter++;
                            }
                        }
                        else
                        {
                            // Otherwise the first sample slot, word 3, is repeated instead.
                            for (int j = 0; j < _scanPerDevicePacket; j++)
                            {
                                emgSamples[sensor, startSampleNumber + counter] = (float)((_sensorPacketBuffer[sensor, 3] - 32768) * SysDef.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
                                counter++;
                            }
                        }

                    }

                    break;

                case SyvaVik.Common.Definitions.EmgAcqXType.Emg_4kHz:
                    break;
            }

            // The status word is read only for valid packets, so a bad packet does not overwrite
            // the stored state with garbage.
            if (isValidPacket == true)
            {
                //EMG sensor status
                sensorStates[sensor] = (short)(_sensorPacketBuffer[sensor, 32] & 0x0F);
                // Bit 0x10 sits above the 4 status bits, so it cannot clash with them. For
                // example, status 0x3 becomes 0x13.
                sensorStates[sensor] = (short)(sensorStates[sensor] | 0x10);   //last value valid
            }
        }
    }
}
