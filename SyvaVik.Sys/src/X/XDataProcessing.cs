/*
 * Delays a stream of sensor data blocks by one block so that gaps in inertial readings can be
 * filled by linear interpolation, including gaps that cross a block boundary. Two full buffer
 * sets, suffix 1 and suffix 2, take turns: each ProcessData call copies the incoming block into
 * one set and returns the other, older set, so the first call returns null. When
 * imuRawMixedDataAcq is set, the Find methods record, per inertial channel and axis, where the
 * first and last non-gap samples of each set lie and how many gap samples lie before and after
 * them. The InterpolateLastSeq methods then fill the gap across the join between the older set's
 * last sample and the newer set's first sample, and Interpolate1 or Interpolate2 fills the gaps
 * inside the older set before it is returned. The Find calls must run before the interpolation
 * calls, and the older set's last-sample search must run before the newer set's first-sample
 * search, because each search's fallback value is read from the other's result.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.X
{
    /// <summary>
    /// Both buffer sets have one shape and swap roles on every call. A block's data stays in its
    /// set for two calls, first as the newer block whose tail is still open and then as the older
    /// block that is finished and returned; the call after that overwrites it.
    /// </summary>
    internal class XDataProcessing
    {
        /// <summary>
        /// Selects the set that receives the next incoming block: 1 or 2. It starts at 1 and flips
        /// on every call, so after the first block the two sets alternate as receiver.
        /// </summary>
        private int _procBuffCurrNum;
        /// <summary>
        /// True only until the first block has been stored. While it is true there is no older
        /// block to return or to interpolate against, so ProcessData returns null and skips the
        /// join work.
        /// </summary>
        private bool _procBuffFirstTime;

        /// <summary>
        /// Scan count of the block held in set 1. It bounds the copy loops and the range the set-1
        /// significance searches walk; entries at or past it keep values from older blocks.
        /// </summary>
        private int _procBuffScanNumber1;

        /// <summary>
        /// Insole scans and insole inertial scans are counted separately from ScanNumber, so each
        /// set's insole buffers may hold a different number of valid scans than its EMG and
        /// inertial buffers.
        /// </summary>
        private int _procBuffInsoleScanNumber1;

        private int _procBuffInsoleImuScanNumber1;

        /// <summary>
        /// EMG values indexed [channel, scan] over 18 channels; copied for every channel whatever
        /// its sensor type and never interpolated here.
        /// </summary>
        private readonly float[,] _procBuffEmgSamples1;
        private readonly float[,] _procBuffFootSwSamples1;
        /// <summary>
        /// Raw foot switch values indexed [side, component, scan], with two sides and four
        /// components per scan.
        /// </summary>
        private readonly float[,,] _procBuffFootSwRawSamples1;
        /// <summary>
        /// Inertial values indexed [channel, component, scan] with four components per scan; copied
        /// and returned, never interpolated.
        /// </summary>
        private readonly float[,,] _procBuffImuSamples1;

        /// <summary>
        /// Accelerometer values indexed [channel, axis, scan]. A value equal to 100000 marks a gap:
        /// the Find methods search for it and the interpolation methods overwrite gap entries with
        /// linear estimates before the set is returned.
        /// </summary>
        private readonly float[,,] _procBuffAccelerometerSamples1;

        /// <summary>
        /// The gyroscope and magnetometer buffers use the accelerometer layout and gap value and go
        /// through the same searches and interpolation, each sensor with its own bookkeeping
        /// arrays.
        /// </summary>
        private readonly float[,,] _procBuffGyroscopeSamples1;

        private readonly float[,,] _procBuffMagnetometerSamples1;

        /// <summary>
        /// Insole values indexed [side, value, scan] with 64 values per side; only the first
        /// InsoleScanNumber scans are valid.
        /// </summary>
        private readonly float[,,] _procBuffInsoleSamples1;

        /// <summary>
        /// Insole inertial buffers are sized and filled by InsoleImuScanNumber; they are copied and
        /// returned but never searched for gaps.
        /// </summary>
        private readonly float[,,] _procBuffInsoleImuSamples1;

        private readonly float[,,] _procBuffInsoleAccelerometerSamples1;

        private readonly float[,,] _procBuffInsoleGyroscopeSamples1;

        /// <summary>
        /// One state per channel for the whole block rather than per scan; overwritten by each
        /// block stored in this set.
        /// </summary>
        private readonly short[] _procBuffSensorStates1;

        private readonly short[] _procBuffFootSwSensorStates1;

        /// <summary>
        /// One insole state per side for the whole block.
        /// </summary>
        private short[] _procBuffInsoleStates1;

        /// <summary>
        /// Trigger flags and trigger scan positions are stored as received and returned with the
        /// block they arrived in. This keeps them aligned with that block's samples even though the
        /// block is returned one call late.
        /// </summary>
        private bool _procBuffStartTriggerDetected1;
        private bool _procBuffStopTriggerDetected1;
        private int _procBuffStartTriggerScan1;
        private int _procBuffStopTriggerScan1;

        /// <summary>
        /// Insole triggers follow the same rule, paired with the insole scan count of the same
        /// block.
        /// </summary>
        private bool _procBuffStartInsoleTriggerDetected1;
        private bool _procBuffStopInsoleTriggerDetected1;
        private int _procBuffStartInsoleTriggerScan1;
        private int _procBuffStopInsoleTriggerScan1;

        /// <summary>
        /// Insole inertial triggers follow the same rule, paired with the insole inertial scan
        /// count.
        /// </summary>
        private bool _procBuffStartInsoleImuTriggerDetected1;
        private bool _procBuffStopInsoleImuTriggerDetected1;
        private int _procBuffStartInsoleImuTriggerScan1;
        private int _procBuffStopInsoleImuTriggerScan1;

        /// <summary>
        /// Transfer statistics for the block, passed through unchanged with it.
        /// </summary>
        private int _procBuffDataTransferRate1;
        private bool _procBuffUsbLowPerformance1;
        /// <summary>
        /// Per-scan values passed through unchanged: A is sized and copied by ScanNumber, B by
        /// InsoleScanNumber.
        /// </summary>
        private readonly int[] _reserved_A1;
        private readonly int[] _reserved_B1;

        /// <summary>
        /// Remote control events, one per scan, copied up to ScanNumber; the state beside it is a
        /// single value for the block.
        /// </summary>
        private readonly ushort[] _procBuffRemoteControlEvents1;
        private ushort _procBuffRemoteControlState1;
        private int _procUSBlostPackets1;

        /// <summary>
        /// Fields with suffix 2 mirror the suffix-1 fields one for one and hold the other block.
        /// </summary>
        private int _procBuffScanNumber2;

        private int _procBuffInsoleScanNumber2;

        private int _procBuffInsoleImuScanNumber2;

        private readonly float[,] _procBuffEmgSamples2;
        private readonly float[,] _procBuffFootSwSamples2;
        private readonly float[,,] _procBuffFootSwRawSamples2;
        private readonly float[,,] _procBuffImuSamples2;

        private readonly float[,,] _procBuffAccelerometerSamples2;

        private readonly float[,,] _procBuffGyroscopeSamples2;

        private readonly float[,,] _procBuffMagnetometerSamples2;

        private readonly float[,,] _procBuffInsoleSamples2;

        private readonly float[,,] _procBuffInsoleImuSamples2;

        private readonly float[,,] _procBuffInsoleAccelerometerSamples2;

        private readonly float[,,] _procBuffInsoleGyroscopeSamples2;

        private readonly short[] _procBuffSensorStates2;

        private readonly short[] _procBuffFootSwSensorStates2;

        private short[] _procBuffInsoleStates2;

        private bool _procBuffStartTriggerDetected2;
        private bool _procBuffStopTriggerDetected2;
        private int _procBuffStartTriggerScan2;
        private int _procBuffStopTriggerScan2;

        private bool _procBuffStartInsoleTriggerDetected2;
        private bool _procBuffStopInsoleTriggerDetected2;
        private int _procBuffStartInsoleTriggerScan2;
        private int _procBuffStopInsoleTriggerScan2;

        private bool _procBuffStartInsoleImuTriggerDetected2;
        private bool _procBuffStopInsoleImuTriggerDetected2;
        private int _procBuffStartInsoleImuTriggerScan2;
        private int _procBuffStopInsoleImuTriggerScan2;

        /// <summary>
        /// Transfer statistics for the block in set 2, returned with that block.
        /// </summary>
        private int _procBuffDataTransferRate2;
        private bool _procBuffUsbLowPerformance2;
        private readonly int[] _reserved_A2;
        private readonly int[] _reserved_B2;

        /// <summary>
        /// Per-scan remote control events for set 2, returned by reference with the block.
        /// </summary>
        private readonly ushort[] _procBuffRemoteControlEvents2;
        private int _procUSBlostPackets2;
        private ushort _procBuffRemoteControlState2;

        /// <summary>
        /// Per channel and axis of set 1: scan index of the first accelerometer sample that is not
        /// a gap, or -1 when the block has none. All three axes get the same index because the
        /// search tests axis 0 only.
        /// </summary>
        private readonly int[,] _procFirstSignificantAccSampleIndex1;

        /// <summary>
        /// Accelerometer value at that first index for each axis. When there is no such index it
        /// holds set 2's last significant value instead, so a value carries across a block that
        /// contains only gaps.
        /// </summary>
        private readonly float[,] _procFirstSignificantAccSampleValue1;

        /// <summary>
        /// Number of gap scans before the first significant one in set 1, the same for all three
        /// axes; it equals the scan count when no significant sample exists. The join interpolation
        /// fills exactly this many leading scans.
        /// </summary>
        private readonly int[,] _procFirstNotSignificantAccSampleSeqLen1;

        /// <summary>
        /// Scan index of the last non-gap accelerometer sample in set 1, or -1 when there is none.
        /// </summary>
        private readonly int[,] _procLastSignificantAccSampleIndex1;

        /// <summary>
        /// Accelerometer value at the last significant index for each axis; falls back to the first
        /// significant value of the same set when the block has none.
        /// </summary>
        private readonly float[,] _procLastSignificantAccSampleValue1;

        /// <summary>
        /// Number of gap scans after the last significant one, counted back from the final scan;
        /// the join interpolation fills exactly this many trailing scans.
        /// </summary>
        private readonly int[,] _procLastNotSignificantAccSampleSeqLen1;

        /// <summary>
        /// Set-2 accelerometer bookkeeping, with the same meaning as the set-1 arrays above.
        /// </summary>
        private readonly int[,] _procFirstSignificantAccSampleIndex2;

        private readonly float[,] _procFirstSignificantAccSampleValue2;

        private readonly int[,] _procFirstNotSignificantAccSampleSeqLen2;

        private readonly int[,] _procLastSignificantAccSampleIndex2;

        private readonly float[,] _procLastSignificantAccSampleValue2;

        private readonly int[,] _procLastNotSignificantAccSampleSeqLen2;

        /// <summary>
        /// Gyroscope bookkeeping for both sets follows the accelerometer scheme: first and last
        /// significant index (-1 if none), the value there, and the leading or trailing gap length,
        /// per channel and axis.
        /// </summary>
        private readonly int[,] _procFirstSignificantGyroSampleIndex1;

        private readonly float[,] _procFirstSignificantGyroSampleValue1;

        private readonly int[,] _procFirstNotSignificantGyroSampleSeqLen1;

        private readonly int[,] _procLastSignificantGyroSampleIndex1;

        private readonly float[,] _procLastSignificantGyroSampleValue1;

        private readonly int[,] _procLastNotSignificantGyroSampleSeqLen1;

        private readonly int[,] _procFirstSignificantGyroSampleIndex2;

        private readonly float[,] _procFirstSignificantGyroSampleValue2;

        private readonly int[,] _procFirstNotSignificantGyroSampleSeqLen2;

        private readonly int[,] _procLastSignificantGyroSampleIndex2;

        private readonly float[,] _procLastSignificantGyroSampleValue2;

        private readonly int[,] _procLastNotSignificantGyroSampleSeqLen2;

        /// <summary>
        /// Magnetometer bookkeeping for both sets follows the same scheme.
        /// </summary>
        private readonly int[,] _procFirstSignificantMagSampleIndex1;

        private readonly float[,] _procFirstSignificantMagSampleValue1;

        private readonly int[,] _procFirstNotSignificantMagSampleSeqLen1;

        private readonly int[,] _procLastSignificantMagSampleIndex1;

        private readonly float[,] _procLastSignificantMagSampleValue1;

        private readonly int[,] _procLastNotSignificantMagSampleSeqLen1;

        private readonly int[,] _procFirstSignificantMagSampleIndex2;

        private readonly float[,] _procFirstSignificantMagSampleValue2;

        private readonly int[,] _procFirstNotSignificantMagSampleSeqLen2;

        private readonly int[,] _procLastSignificantMagSampleIndex2;

        private readonly float[,] _procLastSignificantMagSampleValue2;

        private readonly int[,] _procLastNotSignificantMagSampleSeqLen2;

        /// <summary>
        /// Every search and interpolation pass reads its per-channel _sensorType array, which
        /// decides which of the 18 channels get gap handling.
        /// </summary>
        private readonly XDataTransfer _dataTransfer;

        /// <summary>
        /// maxScan, maxInsoleScan and maxInsoleImuScan fix the scan dimension of every buffer for
        /// the object's lifetime. A later block with more scans than these makes the copy loops in
        /// ProcessData throw IndexOutOfRangeException.
        /// </summary>
        internal XDataProcessing(XDataTransfer dataTransfer, int maxScan, int maxInsoleScan, int maxInsoleImuScan)
        {
            _dataTransfer = dataTransfer;

            ///////////////////////////////////////////////
            //---Processing-buffer-and-indexes-define-----
            ///////////////////////////////////////////////

            _procBuffEmgSamples1 = new float[18, maxScan];
            // Foot switch buffers have two rows, one per side, and share the EMG scan dimension.
            _procBuffFootSwSamples1 = new float[2, maxScan];
            _procBuffFootSwRawSamples1 = new float[2, 4, maxScan];
            _procBuffImuSamples1 = new float[18, 4, maxScan];
            _procBuffAccelerometerSamples1 = new float[18, 3, maxScan];
            _procBuffGyroscopeSamples1 = new float[18, 3, maxScan];
            _procBuffMagnetometerSamples1 = new float[18, 3, maxScan];
            // Insole buffers take their scan dimension from maxInsoleScan and maxInsoleImuScan
            // rather than maxScan, matching the separate counts each block carries.
            _procBuffInsoleSamples1 = new float[2, 64, maxInsoleScan];
            _procBuffInsoleImuSamples1 = new float[2, 4, maxInsoleImuScan];
            _procBuffInsoleAccelerometerSamples1 = new float[2, 3, maxInsoleImuScan];
            _procBuffInsoleGyroscopeSamples1 = new float[2, 3, maxInsoleImuScan];
            // State arrays have fixed lengths of 18 and 2, so the incoming SensorStates,
            // FootSwSensorStates and InsoleStates must be at least that long.
            _procBuffSensorStates1 = new short[18];
            _procBuffFootSwSensorStates1 = new short[2];
            _procBuffInsoleStates1 = new short[2];
            // Sized to match the loops that fill them: A by the scan count and B by the insole
            // scan count.
            _reserved_A1 = new int[maxScan];
            _reserved_B1 = new int[maxInsoleScan];

            ///////////////////
            _procBuffRemoteControlEvents1 = new ushort[maxScan];
            ///////////////////

            ///////////////////////
            _procFirstSignificantAccSampleIndex1 = new int[18, 3];
            // The boundary bookkeeping needs one entry per channel and axis, so these arrays are
            // [18, 3] whatever the block size.
            _procFirstSignificantAccSampleValue1 = new float[18, 3];
            _procFirstNotSignificantAccSampleSeqLen1 = new int[18, 3];
            _procLastSignificantAccSampleIndex1 = new int[18, 3];
            _procLastSignificantAccSampleValue1 = new float[18, 3];
            _procLastNotSignificantAccSampleSeqLen1 = new int[18, 3];

            _procFirstSignificantGyroSampleIndex1 = new int[18, 3];
            _procFirstSignificantGyroSampleValue1 = new float[18, 3];
            _procFirstNotSignificantGyroSampleSeqLen1 = new int[18, 3];
            _procLastSignificantGyroSampleIndex1 = new int[18, 3];
            _procLastSignificantGyroSampleValue1 = new float[18, 3];
            _procLastNotSignificantGyroSampleSeqLen1 = new int[18, 3];

            _procFirstSignificantMagSampleIndex1 = new int[18, 3];
            _procFirstSignificantMagSampleValue1 = new float[18, 3];
            _procFirstNotSignificantMagSampleSeqLen1 = new int[18, 3];
            _procLastSignificantMagSampleIndex1 = new int[18, 3];
            _procLastSignificantMagSampleValue1 = new float[18, 3];
            _procLastNotSignificantMagSampleSeqLen1 = new int[18, 3];
            ///////////////////////

            _procBuffEmgSamples2 = new float[18, maxScan];
            // Set 2 is allocated with exactly the same shapes as set 1 so that the two can swap
            // roles on every call.
            _procBuffFootSwSamples2 = new float[2, maxScan];
            _procBuffFootSwRawSamples2 = new float[2, 4, maxScan];
            _procBuffImuSamples2 = new float[18, 4, maxScan];
            _procBuffAccelerometerSamples2 = new float[18, 3, maxScan];
            _procBuffGyroscopeSamples2 = new float[18, 3, maxScan];
            _procBuffMagnetometerSamples2 = new float[18, 3, maxScan];
            _procBuffInsoleSamples2 = new float[2, 64, maxInsoleScan];
            _procBuffInsoleImuSamples2 = new float[2, 4, maxInsoleImuScan];
            _procBuffInsoleAccelerometerSamples2 = new float[2, 3, maxInsoleImuScan];
            _procBuffInsoleGyroscopeSamples2 = new float[2, 3, maxInsoleImuScan];
            _procBuffSensorStates2 = new short[18];
            _procBuffFootSwSensorStates2 = new short[2];
            _procBuffInsoleStates2 = new short[2];
            _reserved_A2 = new int[maxScan];
            _reserved_B2 = new int[maxInsoleScan];

            ///////////////////
            _procBuffRemoteControlEvents2 = new ushort[maxScan];
            ///////////////////

            ///////////////////////
            _procFirstSignificantAccSampleIndex2 = new int[18, 3];
            _procFirstSignificantAccSampleValue2 = new float[18, 3];
            _procFirstNotSignificantAccSampleSeqLen2 = new int[18, 3];
            _procLastSignificantAccSampleIndex2 = new int[18, 3];
            _procLastSignificantAccSampleValue2 = new float[18, 3];
            _procLastNotSignificantAccSampleSeqLen2 = new int[18, 3];

            _procFirstSignificantGyroSampleIndex2 = new int[18, 3];
            _procFirstSignificantGyroSampleValue2 = new float[18, 3];
            _procFirstNotSignificantGyroSampleSeqLen2 = new int[18, 3];
            _procLastSignificantGyroSampleIndex2 = new int[18, 3];
            _procLastSignificantGyroSampleValue2 = new float[18, 3];
            _procLastNotSignificantGyroSampleSeqLen2 = new int[18, 3];

            _procFirstSignificantMagSampleIndex2 = new int[18, 3];
            _procFirstSignificantMagSampleValue2 = new float[18, 3];
            _procFirstNotSignificantMagSampleSeqLen2 = new int[18, 3];
            _procLastSignificantMagSampleIndex2 = new int[18, 3];
            _procLastSignificantMagSampleValue2 = new float[18, 3];
            _procLastNotSignificantMagSampleSeqLen2 = new int[18, 3];
            ///////////////////////

            for (int i = 0; i < 18; i++)
            {
                // All boundary values start at 0. If the first block has no significant sample in
                // an inertial channel, its fallback copies this 0 forward as the carried value.
                for (int j = 0; j < 3; j++)
                {
                    _procFirstSignificantAccSampleValue1[i, j] = 0;
                    _procFirstSignificantGyroSampleValue1[i, j] = 0;
                    _procFirstSignificantMagSampleValue1[i, j] = 0;
                    _procLastSignificantAccSampleValue1[i, j] = 0;
                    _procLastSignificantGyroSampleValue1[i, j] = 0;
                    _procLastSignificantMagSampleValue1[i, j] = 0;

                    _procFirstSignificantAccSampleValue2[i, j] = 0;
                    _procFirstSignificantGyroSampleValue2[i, j] = 0;
                    _procFirstSignificantMagSampleValue2[i, j] = 0;
                    _procLastSignificantAccSampleValue2[i, j] = 0;
                    _procLastSignificantGyroSampleValue2[i, j] = 0;
                    _procLastSignificantMagSampleValue2[i, j] = 0;
                }
            }

            ///////////////////////////////////////////////
            //------------------Initialization-----------------
            ///////////////////////////////////////////////
            _procBuffCurrNum = 1;
            // Start state: the first block goes into set 1 and the first call returns nothing.
            _procBuffFirstTime = true;
        }

        // ------------------------- PROCESS DATA -------------------------
        internal DataAvailableEventArgs ProcessData(DataAvailableEventArgs dataAvailableEventArgs, bool imuRawMixedDataAcq, bool isMemoryReading)
        {
            // Set 1 receives the block when the counter is 1; otherwise the else branch stores
            // into set 2 and returns set 1. The two branches mirror each other step for step.
            if (_procBuffCurrNum == 1)
            {
                // Block-level fields are copied first; the ScanNumber stored here then limits the
                // copy loops below and the later set-1 searches.
                _procBuffScanNumber1 = dataAvailableEventArgs.ScanNumber;
                _procBuffStartTriggerDetected1 = dataAvailableEventArgs.StartTriggerDetected;
                _procBuffStopTriggerDetected1 = dataAvailableEventArgs.StopTriggerDetected;
                _procBuffStartTriggerScan1 = dataAvailableEventArgs.StartTriggerScan;
                _procBuffStopTriggerScan1 = dataAvailableEventArgs.StopTriggerScan;

                _procBuffInsoleScanNumber1 = dataAvailableEventArgs.InsoleScanNumber;
                _procBuffInsoleImuScanNumber1 = dataAvailableEventArgs.InsoleImuScanNumber;
                _procBuffStartInsoleTriggerDetected1 = dataAvailableEventArgs.StartInsoleTriggerDetected;
                _procBuffStopInsoleTriggerDetected1 = dataAvailableEventArgs.StopInsoleTriggerDetected;
                _procBuffStartInsoleTriggerScan1 = dataAvailableEventArgs.StartInsoleTriggerScan;
                _procBuffStopInsoleTriggerScan1 = dataAvailableEventArgs.StopInsoleTriggerScan;
                _procBuffStartInsoleImuTriggerDetected1 = dataAvailableEventArgs.StartInsoleImuTriggerDetected;
                _procBuffStopInsoleImuTriggerDetected1 = dataAvailableEventArgs.StopInsoleImuTriggerDetected;
                _procBuffStartInsoleImuTriggerScan1 = dataAvailableEventArgs.StartInsoleImuTriggerScan;
                _procBuffStopInsoleImuTriggerScan1 = dataAvailableEventArgs.StopInsoleImuTriggerScan;

                _procBuffDataTransferRate1 = dataAvailableEventArgs.DataTransferRate;
                _procBuffUsbLowPerformance1 = dataAvailableEventArgs.UsbLowPerformance;
                _procUSBlostPackets1 = dataAvailableEventArgs.UsbLostPackets;
                _procBuffRemoteControlState1 = dataAvailableEventArgs.RemoteControlState;

                // Copies element by element, so the caller may reuse its own arrays after the
                // call. ScanNumber must not exceed maxScan or the length of the incoming
                // Reserved_A and RemoteControlEvents arrays.
                for (int scan = 0; scan < dataAvailableEventArgs.ScanNumber; scan++)
                {
                    _reserved_A1[scan] = dataAvailableEventArgs.Reserved_A[scan];
                    _procBuffRemoteControlEvents1[scan] = dataAvailableEventArgs.RemoteControlEvents[scan];
                }

                //////////////////////
                for (int j = 0; j < 2; j++)
                {
                    // Insole values are copied up to InsoleScanNumber, which is independent of
                    // ScanNumber. A block with zero insole scans copies nothing here, and older
                    // values stay in the buffer.
                    for (int scan = 0; scan < dataAvailableEventArgs.InsoleScanNumber; scan++)
                    {
                        for (int k = 0; k < 64; k++)
                            _procBuffInsoleSamples1[j, k, scan] = dataAvailableEventArgs.InsoleSamples[j, k, scan];
                    }

                    // The insole inertial copy runs up to InsoleImuScanNumber, a third independent
                    // count.
                    for (int scan = 0; scan < dataAvailableEventArgs.InsoleImuScanNumber; scan++)
                    {
                        for (int k = 0; k < 4; k++)
                            _procBuffInsoleImuSamples1[j, k, scan] = dataAvailableEventArgs.InsoleImuSamples[j, k, scan];
                        for (int k = 0; k < 3; k++)
                        {
                            _procBuffInsoleAccelerometerSamples1[j, k, scan] = dataAvailableEventArgs.InsoleAccelerometerSamples[j, k, scan];
                            _procBuffInsoleGyroscopeSamples1[j, k, scan] = dataAvailableEventArgs.InsoleGyroscopeSamples[j, k, scan];
                        }
                    }
                    // One state per side, taken once per block.
                    _procBuffInsoleStates1[j] = dataAvailableEventArgs.InsoleStates[j];
                }
                // Reserved_B follows the insole scan count, not ScanNumber.
                for (int scan = 0; scan < dataAvailableEventArgs.InsoleScanNumber; scan++)
                {
                    _reserved_B1[scan] = dataAvailableEventArgs.Reserved_B[scan];
                }
                //////////////////////

                for (int j = 0; j < 18; j++)
                {
                    // All 18 channels are copied whatever their sensor type; later gap handling
                    // touches only inertial channels.
                    for (int scan = 0; scan < dataAvailableEventArgs.ScanNumber; scan++)
                    {
                        _procBuffEmgSamples1[j, scan] = dataAvailableEventArgs.EmgSamples[j, scan];

                        for (int k = 0; k < 4; k++)
                            _procBuffImuSamples1[j, k, scan] = dataAvailableEventArgs.ImuSamples[j, k, scan];

                        for (int k = 0; k < 3; k++)
                        {
                            _procBuffAccelerometerSamples1[j, k, scan] = dataAvailableEventArgs.AccelerometerSamples[j, k, scan];
                            _procBuffGyroscopeSamples1[j, k, scan] = dataAvailableEventArgs.GyroscopeSamples[j, k, scan];
                            _procBuffMagnetometerSamples1[j, k, scan] = dataAvailableEventArgs.MagnetometerSamples[j, k, scan];
                        }
                    }
                    // The channel state is stored once per block, after that channel's scans.
                    _procBuffSensorStates1[j] = dataAvailableEventArgs.SensorStates[j];
                }

                // For each foot switch side, both the per-scan value and the four raw components
                // of each scan are copied.
                for (int j = 0; j < 2; j++)
                {
                    for (int scan = 0; scan < dataAvailableEventArgs.ScanNumber; scan++)
                    {
                        _procBuffFootSwSamples1[j, scan] = dataAvailableEventArgs.FootSwSamples[j, scan];
                        for (int k = 0; k < 4; k++)
                        {
                            _procBuffFootSwRawSamples1[j, k, scan] = dataAvailableEventArgs.FootSwRawSamples[j, k, scan];
                        }
                    }
                    _procBuffFootSwSensorStates1[j] = dataAvailableEventArgs.FootSwSensorStates[j];
                }

                // On the very first block there is no older set, so only the leading gap of set 1
                // is measured. That first block's leading gap is never joined to anything and
                // keeps its gap values.
                if (_procBuffFirstTime)
                {
                    if (imuRawMixedDataAcq)
                    {
                        // These set-1 first-sample results are used on the next call, where
                        // Interpolate1 starts from the first significant index and the join step
                        // fills the head of set 2.
                        FindFirstSignificantSample1();
                    }

                    // Switches so that the next block goes into set 2, and clears the first-time
                    // flag for good.
                    _procBuffCurrNum = 2;
                    _procBuffFirstTime = false;

                    // Null tells the caller that no block is ready yet; every later call returns a
                    // block.
                    return null;
                }
                else
                {
                    // From the second round on, set 2 holds the previous block, whose trailing gap
                    // could not be filled until this newer block arrived.
                    if (imuRawMixedDataAcq)
                    {
                        // Runs before FindFirstSignificantSample1 because, when set 1 has no
                        // significant sample, that search's fallback value is read from the set-2
                        // last value computed here.
                        FindLastSignificantSample2();

                        FindFirstSignificantSample1();

                        // Fills the trailing gap of set 2 and the leading gap of set 1 along one
                        // straight line between the two nearest significant samples on either side
                        // of the join.
                        InterpolateLastSeq2AndFirstSeq1();
                        // Fills the gaps between the first and last significant samples inside set
                        // 2. These scans do not overlap the ranges filled by the join steps, so
                        // set 2 has now had its leading, interior and trailing gaps handled.
                        Interpolate2();
                    }

                    // The returned object holds references to the set-2 arrays, not copies. Set 2
                    // is refilled by the next call, so a consumer that keeps the data must copy it
                    // first. The analog fields are always zero or null here.
                    DataAvailableEventArgs returnValue = new DataAvailableEventArgs
                    {
                        ScanNumber = _procBuffScanNumber2,
                        EmgSamples = _procBuffEmgSamples2,
                        ImuSamples = _procBuffImuSamples2,
                        FootSwSamples = _procBuffFootSwSamples2,
                        FootSwRawSamples = _procBuffFootSwRawSamples2,
                        AccelerometerSamples = _procBuffAccelerometerSamples2,
                        GyroscopeSamples = _procBuffGyroscopeSamples2,
                        MagnetometerSamples = _procBuffMagnetometerSamples2,
                        SensorStates = _procBuffSensorStates2,
                        FootSwSensorStates = _procBuffFootSwSensorStates2,
                        StartTriggerDetected = _procBuffStartTriggerDetected2,
                        StopTriggerDetected = _procBuffStopTriggerDetected2,
                        StartTriggerScan = _procBuffStartTriggerScan2,
                        StopTriggerScan = _procBuffStopTriggerScan2,
                        StartInsoleTriggerDetected = _procBuffStartInsoleTriggerDetected2,
                        StopInsoleTriggerDetected = _procBuffStopInsoleTriggerDetected2,
                        StartInsoleTriggerScan = _procBuffStartInsoleTriggerScan2,
                        StopInsoleTriggerScan = _procBuffStopInsoleTriggerScan2,
                        StartInsoleImuTriggerDetected = _procBuffStartInsoleImuTriggerDetected2,
                        StopInsoleImuTriggerDetected = _procBuffStopInsoleImuTriggerDetected2,
                        StartInsoleImuTriggerScan = _procBuffStartInsoleImuTriggerScan2,
                        StopInsoleImuTriggerScan = _procBuffStopInsoleImuTriggerScan2,
                        StartAnalogTriggerDetected = false,
                        StopAnalogTriggerDetected = false,
                        StartAnalogTriggerScan = 0,
                        StopAnalogTriggerScan = 0,
                        DataTransferRate = _procBuffDataTransferRate2,
                        UsbLowPerformance = _procBuffUsbLowPerformance2,
                        UsbLostPackets = _procUSBlostPackets2,
                        Reserved_A = _reserved_A2,
                        Reserved_B = _reserved_B2,
                        RemoteControlEvents = _procBuffRemoteControlEvents2,
                        RemoteControlState = _procBuffRemoteControlState2,
                        InsoleScanNumber = _procBuffInsoleScanNumber2,
                        InsoleImuScanNumber = _procBuffInsoleImuScanNumber2,
                        InsoleSamples = _procBuffInsoleSamples2,
                        InsoleImuSamples = _procBuffInsoleImuSamples2,
                        InsoleAccelerometerSamples = _procBuffInsoleAccelerometerSamples2,
                        InsoleGyroscopeSamples = _procBuffInsoleGyroscopeSamples2,
                        InsoleStates = _procBuffInsoleStates2,
                        AnalogScanNumber = 0,
                        AnalogSamples = null,
                        AnalogStates = null

                    };

                    // The next block goes into set 2, which has just been handed out.
                    _procBuffCurrNum = 2;

                    return returnValue;
                }
            }
            else
            {
                // Mirror of the set-1 branch: stores into set 2, finishes set 1 and returns it.
                _procBuffScanNumber2 = dataAvailableEventArgs.ScanNumber;
                _procBuffStartTriggerDetected2 = dataAvailableEventArgs.StartTriggerDetected;
                _procBuffStopTriggerDetected2 = dataAvailableEventArgs.StopTriggerDetected;
                _procBuffStartTriggerScan2 = dataAvailableEventArgs.StartTriggerScan;
                _procBuffStopTriggerScan2 = dataAvailableEventArgs.StopTriggerScan;

                _procBuffInsoleScanNumber2 = dataAvailableEventArgs.InsoleScanNumber;
                _procBuffInsoleImuScanNumber2 = dataAvailableEventArgs.InsoleImuScanNumber;
                _procBuffStartInsoleTriggerDetected2 = dataAvailableEventArgs.StartInsoleTriggerDetected;
                _procBuffStopInsoleTriggerDetected2 = dataAvailableEventArgs.StopInsoleTriggerDetected;
                _procBuffStartInsoleTriggerScan2 = dataAvailableEventArgs.StartInsoleTriggerScan;
                _procBuffStopInsoleTriggerScan2 = dataAvailableEventArgs.StopInsoleTriggerScan;
                _procBuffStartInsoleImuTriggerDetected2 = dataAvailableEventArgs.StartInsoleImuTriggerDetected;
                _procBuffStopInsoleImuTriggerDetected2 = dataAvailableEventArgs.StopInsoleImuTriggerDetected;
                _procBuffStartInsoleImuTriggerScan2 = dataAvailableEventArgs.StartInsoleImuTriggerScan;
                _procBuffStopInsoleImuTriggerScan2 = dataAvailableEventArgs.StopInsoleImuTriggerScan;

                _procBuffDataTransferRate2 = dataAvailableEventArgs.DataTransferRate;
                _procBuffUsbLowPerformance2 = dataAvailableEventArgs.UsbLowPerformance;
                _procUSBlostPackets2 = dataAvailableEventArgs.UsbLostPackets;
                _procBuffRemoteControlState2 = dataAvailableEventArgs.RemoteControlState;

                // Same copy steps as for set 1, into the set-2 arrays, with the same size limits
                // on each count.
                for (int scan = 0; scan < dataAvailableEventArgs.ScanNumber; scan++)
                {
                    _reserved_A2[scan] = dataAvailableEventArgs.Reserved_A[scan];
                    _procBuffRemoteControlEvents2[scan] = dataAvailableEventArgs.RemoteControlEvents[scan];
                }

                //////////////////////
                for (int j = 0; j < 2; j++)
                {
                    // Insole copy into set 2, bounded by this block's InsoleScanNumber.
                    for (int scan = 0; scan < dataAvailableEventArgs.InsoleScanNumber; scan++)
                    {
                        for (int k = 0; k < 64; k++)
                            _procBuffInsoleSamples2[j, k, scan] = dataAvailableEventArgs.InsoleSamples[j, k, scan];
                    }

                    for (int scan = 0; scan < dataAvailableEventArgs.InsoleImuScanNumber; scan++)
                    {
                        for (int k = 0; k < 4; k++)
                            _procBuffInsoleImuSamples2[j, k, scan] = dataAvailableEventArgs.InsoleImuSamples[j, k, scan];
                        for (int k = 0; k < 3; k++)
                        {
                            _procBuffInsoleAccelerometerSamples2[j, k, scan] = dataAvailableEventArgs.InsoleAccelerometerSamples[j, k, scan];
                            _procBuffInsoleGyroscopeSamples2[j, k, scan] = dataAvailableEventArgs.InsoleGyroscopeSamples[j, k, scan];
                        }
                    }
                    _procBuffInsoleStates2[j] = dataAvailableEventArgs.InsoleStates[j];
                }
                for (int scan = 0; scan < dataAvailableEventArgs.InsoleScanNumber; scan++)
                {
                    _reserved_B2[scan] = dataAvailableEventArgs.Reserved_B[scan];
                }
                //////////////////////

                for (int j = 0; j < 18; j++)
                {
                    // All 18 channels are copied into set 2; gap handling later picks out the
                    // inertial ones.
                    for (int scan = 0; scan < dataAvailableEventArgs.ScanNumber; scan++)
                    {
                        _procBuffEmgSamples2[j, scan] = dataAvailableEventArgs.EmgSamples[j, scan];

                        for (int k = 0; k < 4; k++)
                            _procBuffImuSamples2[j, k, scan] = dataAvailableEventArgs.ImuSamples[j, k, scan];

                        for (int k = 0; k < 3; k++)
                        {
                            _procBuffAccelerometerSamples2[j, k, scan] = dataAvailableEventArgs.AccelerometerSamples[j, k, scan];
                            _procBuffGyroscopeSamples2[j, k, scan] = dataAvailableEventArgs.GyroscopeSamples[j, k, scan];
                            _procBuffMagnetometerSamples2[j, k, scan] = dataAvailableEventArgs.MagnetometerSamples[j, k, scan];
                        }
                    }
                    _procBuffSensorStates2[j] = dataAvailableEventArgs.SensorStates[j];
                }

                // Foot switch copy into set 2.
                for (int j = 0; j < 2; j++)
                {
                    for (int scan = 0; scan < dataAvailableEventArgs.ScanNumber; scan++)
                    {
                        _procBuffFootSwSamples2[j, scan] = dataAvailableEventArgs.FootSwSamples[j, scan];
                        for (int k = 0; k < 4; k++)
                        {
                            _procBuffFootSwRawSamples2[j, k, scan] = dataAvailableEventArgs.FootSwRawSamples[j, k, scan];
                        }
                    }
                    _procBuffFootSwSensorStates2[j] = dataAvailableEventArgs.FootSwSensorStates[j];
                }

                // Here set 1 is the older block, so its trailing gap and interior are finished
                // now; its leading gap was filled when it arrived, or stays as is if it was the
                // very first block.
                if (imuRawMixedDataAcq)
                {
                    // Acc, Magnetometer and Gyro
                    FindLastSignificantSample1();

                    // Must follow FindLastSignificantSample1: when set 2 has no significant
                    // sample, its first value falls back to the set-1 last value just computed.
                    FindFirstSignificantSample2();

                    // Joins the end of set 1 to the start of set 2; this fills the head of the
                    // newer set 2 as well as the tail of set 1.
                    InterpolateLastSeq1AndFirstSeq2();
                    // Interior gaps of set 1 are filled last, and set 1 is then returned.
                    Interpolate1();
                }

                // Returns set 1 by reference; the next call overwrites it.
                DataAvailableEventArgs returnValue = new DataAvailableEventArgs
                {
                    ScanNumber = _procBuffScanNumber1,
                    EmgSamples = _procBuffEmgSamples1,
                    ImuSamples = _procBuffImuSamples1,
                    FootSwSamples = _procBuffFootSwSamples1,
                    FootSwRawSamples = _procBuffFootSwRawSamples1,
                    AccelerometerSamples = _procBuffAccelerometerSamples1,
                    GyroscopeSamples = _procBuffGyroscopeSamples1,
                    MagnetometerSamples = _procBuffMagnetometerSamples1,
                    SensorStates = _procBuffSensorStates1,
                    FootSwSensorStates = _procBuffFootSwSensorStates1,
                    StartTriggerDetected = _procBuffStartTriggerDetected1,
                    StopTriggerDetected = _procBuffStopTriggerDetected1,
                    StartTriggerScan = _procBuffStartTriggerScan1,
                    StopTriggerScan = _procBuffStopTriggerScan1,
                    StartInsoleTriggerDetected = _procBuffStartInsoleTriggerDetected1,
                    StopInsoleTriggerDetected = _procBuffStopInsoleTriggerDetected1,
                    StartInsoleTriggerScan = _procBuffStartInsoleTriggerScan1,
                    StopInsoleTriggerScan = _procBuffStopInsoleTriggerScan1,
                    StartInsoleImuTriggerDetected = _procBuffStartInsoleImuTriggerDetected1,
                    StopInsoleImuTriggerDetected = _procBuffStopInsoleImuTriggerDetected1,
                    StartInsoleImuTriggerScan = _procBuffStartInsoleImuTriggerScan1,
                    StopInsoleImuTriggerScan = _procBuffStopInsoleImuTriggerScan1,
                    StartAnalogTriggerDetected = false,
                    StopAnalogTriggerDetected = false,
                    StartAnalogTriggerScan = 0,
                    StopAnalogTriggerScan = 0,
                    DataTransferRate = _procBuffDataTransferRate1,
                    UsbLowPerformance = _procBuffUsbLowPerformance1,
                    UsbLostPackets = _procUSBlostPackets1,
                    Reserved_A = _reserved_A1,
                    Reserved_B = _reserved_B1,
                    RemoteControlEvents = _procBuffRemoteControlEvents1,
                    RemoteControlState = _procBuffRemoteControlState1,
                    InsoleScanNumber = _procBuffInsoleScanNumber1,
                    InsoleImuScanNumber = _procBuffInsoleImuScanNumber1,
                    InsoleSamples = _procBuffInsoleSamples1,
                    InsoleImuSamples = _procBuffInsoleImuSamples1,
                    InsoleAccelerometerSamples = _procBuffInsoleAccelerometerSamples1,
                    InsoleGyroscopeSamples = _procBuffInsoleGyroscopeSamples1,
                    InsoleStates = _procBuffInsoleStates1,
                    AnalogScanNumber = 0,
                    AnalogSamples = null,
                    AnalogStates = null
                    
                };

                // The next block goes back into set 1.
                _procBuffCurrNum = 1;

                return returnValue;
            }
        }

        /// <summary>
        /// For each inertial channel, scans set 1 forward for the first sample that is not a gap,
        /// for the accelerometer, then the gyroscope, then the magnetometer, and records its index,
        /// its per-axis value and the length of the gap before it. Example: scans [100000, 100000,
        /// 7, ...] give index 2, value 7 and gap length 2. Channels of other types keep their old
        /// bookkeeping.
        /// </summary>
        private void FindFirstSignificantSample1()
        {
            for (int cnum = 0; cnum < 18; cnum++)
            {
                // Channels of any other sensor type are skipped; the join and interior
                // interpolation apply the same test, so their buffers are never altered here.
                if ((_dataTransfer._sensorType[cnum] == SensorMode.INERTIAL_SENSOR) || (_dataTransfer._sensorType[cnum] == SensorMode.EMG_INERTIAL_SENSOR))
                {
                    bool firstValueFoundTrue = false; // cambio per avere previsione lineare dell'interpolazione
                    // Scan position for the forward search, starting at the first scan.
                    int currIndx = 0;

                    for (int cx = 0; cx < 3; cx++)
                    {
                        // Value and gap length are reset before each search; the index is only
                        // written when a sample is found, or set to -1 afterwards.
                        _procFirstSignificantAccSampleValue1[cnum, cx] = 0;
                        _procFirstNotSignificantAccSampleSeqLen1[cnum, cx] = 0;
                    }

                    // Stops at the first significant scan or at the scan count. With ScanNumber 0
                    // the body never runs, and the channel is treated as having no significant
                    // sample.
                    while (!firstValueFoundTrue && currIndx < _procBuffScanNumber1)
                    {
                        // Only axis 0 decides whether a scan is a gap, and the result applies to
                        // all three axes. The test is exact float equality with 100000.
                        if (_procBuffAccelerometerSamples1[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstNotSignificantAccSampleSeqLen1[cnum, cx]++;
                        }
                        else
                        {
                            firstValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstSignificantAccSampleIndex1[cnum, cx] = currIndx;
                        }
                        // The position also advances past the found scan, but it is not read after
                        // the loop.
                        currIndx++;
                    }
                    // The value is read per axis at the one index found on axis 0.
                    if (firstValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procFirstSignificantAccSampleValue1[cnum, cx] = _procBuffAccelerometerSamples1[cnum, cx, _procFirstSignificantAccSampleIndex1[cnum, cx]];
                    }
                    else
                    {
                        // No significant sample: index -1 turns off interpolation for this sensor
                        // on this channel, and the value is carried over from set 2's last
                        // significant value, which is 0 before set 2 has ever been searched.
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procFirstSignificantAccSampleIndex1[cnum, cx] = -1;
                            _procFirstSignificantAccSampleValue1[cnum, cx] = _procLastSignificantAccSampleValue2[cnum, cx];
                        }
                    }

                    // The same forward search for the gyroscope, reusing the flag and the
                    // position.
                    firstValueFoundTrue = false;
                    currIndx = 0;
                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procFirstSignificantGyroSampleValue1[cnum, cx] = 0;
                        _procFirstNotSignificantGyroSampleSeqLen1[cnum, cx] = 0;
                    }
                    while (!firstValueFoundTrue && currIndx < _procBuffScanNumber1)
                    {
                        // Gyroscope gaps are judged on axis 0, as for the accelerometer.
                        if (_procBuffGyroscopeSamples1[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstNotSignificantGyroSampleSeqLen1[cnum, cx]++;
                        }
                        else
                        {
                            firstValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstSignificantGyroSampleIndex1[cnum, cx] = currIndx;
                        }
                        currIndx++;
                    }
                    if (firstValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procFirstSignificantGyroSampleValue1[cnum, cx] = _procBuffGyroscopeSamples1[cnum, cx, _procFirstSignificantGyroSampleIndex1[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            // With no significant gyroscope sample, -1 turns off interpolation for
                            // this sensor and the set-2 last value is carried forward.
                            _procFirstSignificantGyroSampleIndex1[cnum, cx] = -1;
                            _procFirstSignificantGyroSampleValue1[cnum, cx] = _procLastSignificantGyroSampleValue2[cnum, cx];
                        }
                    }

                    // The same forward search for the magnetometer.
                    firstValueFoundTrue = false;
                    currIndx = 0;
                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procFirstSignificantMagSampleValue1[cnum, cx] = 0;
                        _procFirstNotSignificantMagSampleSeqLen1[cnum, cx] = 0;
                    }
                    while (!firstValueFoundTrue && currIndx < _procBuffScanNumber1)
                    {
                        // Magnetometer gaps are also judged on axis 0 alone.
                        if (_procBuffMagnetometerSamples1[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstNotSignificantMagSampleSeqLen1[cnum, cx]++;
                        }
                        else
                        {
                            firstValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstSignificantMagSampleIndex1[cnum, cx] = currIndx;
                        }
                        currIndx++;
                    }
                    if (firstValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procFirstSignificantMagSampleValue1[cnum, cx] = _procBuffMagnetometerSamples1[cnum, cx, _procFirstSignificantMagSampleIndex1[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            // With no significant magnetometer sample, -1 turns off interpolation
                            // for this sensor and the set-2 last value is carried forward.
                            _procFirstSignificantMagSampleIndex1[cnum, cx] = -1;
                            _procFirstSignificantMagSampleValue1[cnum, cx] = _procLastSignificantMagSampleValue2[cnum, cx];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backward counterpart for set 1: walks from the final scan towards scan 0 to find the
        /// last non-gap sample of each sensor and counts the trailing gaps. Example with ScanNumber
        /// 100 and values 10, 100000, 100000 at scans 97 to 99: index 97, value 10, trailing gap
        /// length 2.
        /// </summary>
        private void FindLastSignificantSample1()
        {
            for (int cnum = 0; cnum < 18; cnum++)
            {
                if ((_dataTransfer._sensorType[cnum] == SensorMode.INERTIAL_SENSOR) || (_dataTransfer._sensorType[cnum] == SensorMode.EMG_INERTIAL_SENSOR))
                {
                    bool lastValueFoundTrue = false; // cambio per avere previsione lineare dell'interpolazione
                    // Starts at the final valid scan; with ScanNumber 0 it starts at -1 and the
                    // search is skipped.
                    int currIndx = _procBuffScanNumber1 - 1;

                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procLastSignificantAccSampleValue1[cnum, cx] = 0;
                        _procLastNotSignificantAccSampleSeqLen1[cnum, cx] = 0;
                    }

                    // Stops at the last significant scan or after scan 0.
                    while (!lastValueFoundTrue && currIndx >= 0)
                    {
                        // As in the forward search, axis 0 alone decides.
                        if (_procBuffAccelerometerSamples1[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procLastNotSignificantAccSampleSeqLen1[cnum, cx]++;
                        }
                        else
                        {
                            lastValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procLastSignificantAccSampleIndex1[cnum, cx] = currIndx;
                        }
                        currIndx--;
                    }
                    // The value is taken per axis at the index found on axis 0.
                    if (lastValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procLastSignificantAccSampleValue1[cnum, cx] = _procBuffAccelerometerSamples1[cnum, cx, _procLastSignificantAccSampleIndex1[cnum, cx]];
                    }
                    else
                    {
                        // An empty or all-gap block falls back to the first value of the same set,
                        // which was itself carried from the previous block, so the carried value
                        // passes through unchanged.
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procLastSignificantAccSampleIndex1[cnum, cx] = -1;
                            _procLastSignificantAccSampleValue1[cnum, cx] = _procFirstSignificantAccSampleValue1[cnum, cx];
                        }
                    }

                    lastValueFoundTrue = false;
                    // The gyroscope search restarts from the final scan.
                    currIndx = _procBuffScanNumber1 - 1;
                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procLastSignificantGyroSampleValue1[cnum, cx] = 0;
                        _procLastNotSignificantGyroSampleSeqLen1[cnum, cx] = 0;
                    }
                    while (!lastValueFoundTrue && currIndx >= 0)
                    {
                        if (_procBuffGyroscopeSamples1[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procLastNotSignificantGyroSampleSeqLen1[cnum, cx]++;
                        }
                        else
                        {
                            lastValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procLastSignificantGyroSampleIndex1[cnum, cx] = currIndx;
                        }
                        currIndx--;
                    }
                    if (lastValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procLastSignificantGyroSampleValue1[cnum, cx] = _procBuffGyroscopeSamples1[cnum, cx, _procLastSignificantGyroSampleIndex1[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procLastSignificantGyroSampleIndex1[cnum, cx] = -1;
                            // With no significant gyroscope sample, the first value of set 1
                            // becomes the last value too.
                            _procLastSignificantGyroSampleValue1[cnum, cx] = _procFirstSignificantGyroSampleValue1[cnum, cx];
                        }
                    }

                    lastValueFoundTrue = false;
                    // The magnetometer search restarts from the final scan.
                    currIndx = _procBuffScanNumber1 - 1;
                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procLastSignificantMagSampleValue1[cnum, cx] = 0;
                        _procLastNotSignificantMagSampleSeqLen1[cnum, cx] = 0;
                    }
                    while (!lastValueFoundTrue && currIndx >= 0)
                    {
                        if (_procBuffMagnetometerSamples1[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procLastNotSignificantMagSampleSeqLen1[cnum, cx]++;
                        }
                        else
                        {
                            lastValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procLastSignificantMagSampleIndex1[cnum, cx] = currIndx;
                        }
                        currIndx--;
                    }
                    if (lastValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procLastSignificantMagSampleValue1[cnum, cx] = _procBuffMagnetometerSamples1[cnum, cx, _procLastSignificantMagSampleIndex1[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procLastSignificantMagSampleIndex1[cnum, cx] = -1;
                            // With no significant magnetometer sample, the first value of set 1
                            // becomes the last value too.
                            _procLastSignificantMagSampleValue1[cnum, cx] = _procFirstSignificantMagSampleValue1[cnum, cx];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forward search over set 2, identical to FindFirstSignificantSample1 with the sets
        /// swapped; its fallback reads the set-1 last value.
        /// </summary>
        private void FindFirstSignificantSample2()
        {
            for (int cnum = 0; cnum < 18; cnum++)
            {
                if ((_dataTransfer._sensorType[cnum] == SensorMode.INERTIAL_SENSOR) || (_dataTransfer._sensorType[cnum] == SensorMode.EMG_INERTIAL_SENSOR))
                {
                    bool firstValueFoundTrue = false; // cambio per avere previsione lineare dell'interpolazione
                    int currIndx = 0;

                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procFirstSignificantAccSampleValue2[cnum, cx] = 0;
                        _procFirstNotSignificantAccSampleSeqLen2[cnum, cx] = 0;
                    }

                    // Bounded by the set-2 scan count; with a count of 0 the channel ends with
                    // index -1.
                    while (!firstValueFoundTrue && currIndx < _procBuffScanNumber2)
                    {
                        if (_procBuffAccelerometerSamples2[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstNotSignificantAccSampleSeqLen2[cnum, cx]++;
                        }
                        else
                        {
                            firstValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstSignificantAccSampleIndex2[cnum, cx] = currIndx;
                        }
                        currIndx++;
                    }
                    if (firstValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procFirstSignificantAccSampleValue2[cnum, cx] = _procBuffAccelerometerSamples2[cnum, cx, _procFirstSignificantAccSampleIndex2[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procFirstSignificantAccSampleIndex2[cnum, cx] = -1;
                            // The carried value comes from set 1's last significant value,
                            // computed just before by the caller.
                            _procFirstSignificantAccSampleValue2[cnum, cx] = _procLastSignificantAccSampleValue1[cnum, cx];
                        }
                    }

                    firstValueFoundTrue = false;
                    currIndx = 0;
                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procFirstSignificantGyroSampleValue2[cnum, cx] = 0;
                        _procFirstNotSignificantGyroSampleSeqLen2[cnum, cx] = 0;
                    }
                    while (!firstValueFoundTrue && currIndx < _procBuffScanNumber2)
                    {
                        if (_procBuffGyroscopeSamples2[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstNotSignificantGyroSampleSeqLen2[cnum, cx]++;
                        }
                        else
                        {
                            firstValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstSignificantGyroSampleIndex2[cnum, cx] = currIndx;
                        }
                        currIndx++;
                    }
                    if (firstValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procFirstSignificantGyroSampleValue2[cnum, cx] = _procBuffGyroscopeSamples2[cnum, cx, _procFirstSignificantGyroSampleIndex2[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procFirstSignificantGyroSampleIndex2[cnum, cx] = -1;
                            // Gyroscope fallback for set 2, carried from set 1's last value.
                            _procFirstSignificantGyroSampleValue2[cnum, cx] = _procLastSignificantGyroSampleValue1[cnum, cx];
                        }
                    }

                    firstValueFoundTrue = false;
                    currIndx = 0;
                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procFirstSignificantMagSampleValue2[cnum, cx] = 0;
                        _procFirstNotSignificantMagSampleSeqLen2[cnum, cx] = 0;
                    }
                    while (!firstValueFoundTrue && currIndx < _procBuffScanNumber2)
                    {
                        if (_procBuffMagnetometerSamples2[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstNotSignificantMagSampleSeqLen2[cnum, cx]++;
                        }
                        else
                        {
                            firstValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procFirstSignificantMagSampleIndex2[cnum, cx] = currIndx;
                        }
                        currIndx++;
                    }
                    if (firstValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procFirstSignificantMagSampleValue2[cnum, cx] = _procBuffMagnetometerSamples2[cnum, cx, _procFirstSignificantMagSampleIndex2[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procFirstSignificantMagSampleIndex2[cnum, cx] = -1;
                            // Magnetometer fallback for set 2, carried from set 1's last value.
                            _procFirstSignificantMagSampleValue2[cnum, cx] = _procLastSignificantMagSampleValue1[cnum, cx];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backward search over set 2, identical to FindLastSignificantSample1 with the sets
        /// swapped. Its fallback reads the set-2 first value stored when set 2 was the newer block.
        /// </summary>
        private void FindLastSignificantSample2()
        {
            for (int cnum = 0; cnum < 18; cnum++)
            {
                if ((_dataTransfer._sensorType[cnum] == SensorMode.INERTIAL_SENSOR) || (_dataTransfer._sensorType[cnum] == SensorMode.EMG_INERTIAL_SENSOR))
                {
                    bool lastValueFoundTrue = false; // cambio per avere previsione lineare dell'interpolazione
                    // Starts at set 2's final valid scan.
                    int currIndx = _procBuffScanNumber2 - 1;

                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procLastSignificantAccSampleValue2[cnum, cx] = 0;
                        _procLastNotSignificantAccSampleSeqLen2[cnum, cx] = 0;
                    }

                    while (!lastValueFoundTrue && currIndx >= 0)
                    {
                        if (_procBuffAccelerometerSamples2[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procLastNotSignificantAccSampleSeqLen2[cnum, cx]++;
                        }
                        else
                        {
                            lastValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procLastSignificantAccSampleIndex2[cnum, cx] = currIndx;
                        }
                        currIndx--;
                    }
                    if (lastValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procLastSignificantAccSampleValue2[cnum, cx] = _procBuffAccelerometerSamples2[cnum, cx, _procLastSignificantAccSampleIndex2[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procLastSignificantAccSampleIndex2[cnum, cx] = -1;
                            // All-gap set 2: the last value falls back to set 2's own first value,
                            // so the carried value passes through.
                            _procLastSignificantAccSampleValue2[cnum, cx] = _procFirstSignificantAccSampleValue2[cnum, cx];
                        }
                    }

                    lastValueFoundTrue = false;
                    currIndx = _procBuffScanNumber2 - 1;
                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procLastSignificantGyroSampleValue2[cnum, cx] = 0;
                        _procLastNotSignificantGyroSampleSeqLen2[cnum, cx] = 0;
                    }
                    while (!lastValueFoundTrue && currIndx >= 0)
                    {
                        if (_procBuffGyroscopeSamples2[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procLastNotSignificantGyroSampleSeqLen2[cnum, cx]++;
                        }
                        else
                        {
                            lastValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procLastSignificantGyroSampleIndex2[cnum, cx] = currIndx;
                        }
                        currIndx--;
                    }
                    if (lastValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procLastSignificantGyroSampleValue2[cnum, cx] = _procBuffGyroscopeSamples2[cnum, cx, _procLastSignificantGyroSampleIndex2[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procLastSignificantGyroSampleIndex2[cnum, cx] = -1;
                            _procLastSignificantGyroSampleValue2[cnum, cx] = _procFirstSignificantGyroSampleValue2[cnum, cx];
                        }
                    }

                    lastValueFoundTrue = false;
                    currIndx = _procBuffScanNumber2 - 1;
                    for (int cx = 0; cx < 3; cx++)
                    {
                        _procLastSignificantMagSampleValue2[cnum, cx] = 0;
                        _procLastNotSignificantMagSampleSeqLen2[cnum, cx] = 0;
                    }
                    while (!lastValueFoundTrue && currIndx >= 0)
                    {
                        if (_procBuffMagnetometerSamples2[cnum, 0, currIndx] == 100000)
                        {
                            for (int cx = 0; cx < 3; cx++)
                                _procLastNotSignificantMagSampleSeqLen2[cnum, cx]++;
                        }
                        else
                        {
                            lastValueFoundTrue = true;
                            for (int cx = 0; cx < 3; cx++)
                                _procLastSignificantMagSampleIndex2[cnum, cx] = currIndx;
                        }
                        currIndx--;
                    }
                    if (lastValueFoundTrue)
                    {
                        for (int cx = 0; cx < 3; cx++)
                            _procLastSignificantMagSampleValue2[cnum, cx] = _procBuffMagnetometerSamples2[cnum, cx, _procLastSignificantMagSampleIndex2[cnum, cx]];
                    }
                    else
                    {
                        for (int cx = 0; cx < 3; cx++)
                        {
                            _procLastSignificantMagSampleIndex2[cnum, cx] = -1;
                            _procLastSignificantMagSampleValue2[cnum, cx] = _procFirstSignificantMagSampleValue2[cnum, cx];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the gap that crosses the end of set 1 and the start of set 2 with a straight line
        /// from set 1's last significant value to set 2's first significant value. Example: last
        /// value 10 at scan 97 of 100, trailing gap 2, first value 22 at scan 1 of set 2, leading
        /// gap 1: step = (22 - 10) / (2 + 1 + 1) = 3, so scans 98 and 99 of set 1 become 13 and 16
        /// and scan 0 of set 2 becomes 19.
        /// </summary>
        private void InterpolateLastSeq1AndFirstSeq2()
        {
            for (int cnum = 0; cnum < 18; cnum++)
            {
                // Only inertial channels are joined, matching the channels the Find methods filled
                // in.
                if ((_dataTransfer._sensorType[cnum] == SensorMode.INERTIAL_SENSOR) || (_dataTransfer._sensorType[cnum] == SensorMode.EMG_INERTIAL_SENSOR))
                {
                    for (int cx = 0; cx < 3; cx++)
                    {
                        // Both ends must exist; if either block had no significant sample, the
                        // gaps on both sides of the join stay as they are.
                        if ((_procLastSignificantAccSampleIndex1[cnum, cx] != -1) && (_procFirstSignificantAccSampleIndex2[cnum, cx] != -1))
                        {
                            // Total rise from the known value before the join to the known value
                            // after it, for this axis.
                            float deltaVal = _procFirstSignificantAccSampleValue2[cnum, cx] - _procLastSignificantAccSampleValue1[cnum, cx];

                            // The divisor counts the steps from one known sample to the other,
                            // that is both gap lengths plus one, so it is never zero and the last
                            // step lands on the known value.
                            deltaVal /= (_procLastNotSignificantAccSampleSeqLen1[cnum, cx] + _procFirstNotSignificantAccSampleSeqLen2[cnum, cx] + 1);

                            float tempVal = _procLastSignificantAccSampleValue1[cnum, cx];
                            // tempI counts steps from the base value and keeps running from the
                            // tail of set 1 into the head of set 2, so the line stays continuous
                            // across the join.
                            int tempI = 1;

                            for (int j = 0; j < _procLastNotSignificantAccSampleSeqLen1[cnum, cx]; j++)
                            {
                                // Writes the scans from just after the last significant index to
                                // the end of set 1 on this axis, whatever they hold, since the gap
                                // length was counted on axis 0.
                                _procBuffAccelerometerSamples1[cnum, cx, _procLastSignificantAccSampleIndex1[cnum, cx] + 1 + j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }

                            for (int j = 0; j < _procFirstNotSignificantAccSampleSeqLen2[cnum, cx]; j++)
                            {
                                // The head of set 2 runs from scan 0 up to just before its first
                                // significant sample.
                                _procBuffAccelerometerSamples2[cnum, cx, j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }
                        }

                        // The gyroscope join uses the same formula with its own bookkeeping.
                        if ((_procLastSignificantGyroSampleIndex1[cnum, cx] != -1) && (_procFirstSignificantGyroSampleIndex2[cnum, cx] != -1))
                        {
                            float deltaVal = _procFirstSignificantGyroSampleValue2[cnum, cx] - _procLastSignificantGyroSampleValue1[cnum, cx];

                            deltaVal /= (_procLastNotSignificantGyroSampleSeqLen1[cnum, cx] + _procFirstNotSignificantGyroSampleSeqLen2[cnum, cx] + 1);

                            float tempVal = _procLastSignificantGyroSampleValue1[cnum, cx];
                            int tempI = 1;

                            for (int j = 0; j < _procLastNotSignificantGyroSampleSeqLen1[cnum, cx]; j++)
                            {
                                _procBuffGyroscopeSamples1[cnum, cx, _procLastSignificantGyroSampleIndex1[cnum, cx] + 1 + j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }

                            for (int j = 0; j < _procFirstNotSignificantGyroSampleSeqLen2[cnum, cx]; j++)
                            {
                                _procBuffGyroscopeSamples2[cnum, cx, j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }
                        }

                        // The magnetometer join uses the same formula with its own bookkeeping.
                        if ((_procLastSignificantMagSampleIndex1[cnum, cx] != -1) && (_procFirstSignificantMagSampleIndex2[cnum, cx] != -1))
                        {
                            float deltaVal = _procFirstSignificantMagSampleValue2[cnum, cx] - _procLastSignificantMagSampleValue1[cnum, cx];

                            deltaVal /= (_procLastNotSignificantMagSampleSeqLen1[cnum, cx] + _procFirstNotSignificantMagSampleSeqLen2[cnum, cx] + 1);

                            float tempVal = _procLastSignificantMagSampleValue1[cnum, cx];
                            int tempI = 1;

                            for (int j = 0; j < _procLastNotSignificantMagSampleSeqLen1[cnum, cx]; j++)
                            {
                                _procBuffMagnetometerSamples1[cnum, cx, _procLastSignificantMagSampleIndex1[cnum, cx] + 1 + j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }

                            for (int j = 0; j < _procFirstNotSignificantMagSampleSeqLen2[cnum, cx]; j++)
                            {
                                _procBuffMagnetometerSamples2[cnum, cx, j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of InterpolateLastSeq1AndFirstSeq2 for the join from the end of set 2 to the
        /// start of set 1.
        /// </summary>
        private void InterpolateLastSeq2AndFirstSeq1()
        {
            for (int cnum = 0; cnum < 18; cnum++)
            {
                if ((_dataTransfer._sensorType[cnum] == SensorMode.INERTIAL_SENSOR) || (_dataTransfer._sensorType[cnum] == SensorMode.EMG_INERTIAL_SENSOR))
                {
                    for (int cx = 0; cx < 3; cx++)
                    {
                        // Both ends must exist, or this axis is left untouched on both sides.
                        if ((_procLastSignificantAccSampleIndex2[cnum, cx] != -1) && (_procFirstSignificantAccSampleIndex1[cnum, cx] != -1))
                        {
                            float deltaVal = _procFirstSignificantAccSampleValue1[cnum, cx] - _procLastSignificantAccSampleValue2[cnum, cx];

                            // The step is spread over the gap at the end of set 2, the gap at the
                            // start of set 1, plus one.
                            deltaVal /= (_procLastNotSignificantAccSampleSeqLen2[cnum, cx] + _procFirstNotSignificantAccSampleSeqLen1[cnum, cx] + 1);

                            float tempVal = _procLastSignificantAccSampleValue2[cnum, cx];
                            int tempI = 1;

                            // Fills the tail of set 2 after its last significant index.
                            for (int j = 0; j < _procLastNotSignificantAccSampleSeqLen2[cnum, cx]; j++)
                            {
                                _procBuffAccelerometerSamples2[cnum, cx, _procLastSignificantAccSampleIndex2[cnum, cx] + 1 + j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }

                            for (int j = 0; j < _procFirstNotSignificantAccSampleSeqLen1[cnum, cx]; j++)
                            {
                                // Continues the same line into the head of set 1, from scan 0.
                                _procBuffAccelerometerSamples1[cnum, cx, j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }
                        }

                        // The gyroscope join across set 2 and set 1 uses the same scheme.
                        if ((_procLastSignificantGyroSampleIndex2[cnum, cx] != -1) && (_procFirstSignificantGyroSampleIndex1[cnum, cx] != -1))
                        {
                            float deltaVal = _procFirstSignificantGyroSampleValue1[cnum, cx] - _procLastSignificantGyroSampleValue2[cnum, cx];

                            deltaVal /= (_procLastNotSignificantGyroSampleSeqLen2[cnum, cx] + _procFirstNotSignificantGyroSampleSeqLen1[cnum, cx] + 1);

                            float tempVal = _procLastSignificantGyroSampleValue2[cnum, cx];
                            int tempI = 1;

                            for (int j = 0; j < _procLastNotSignificantGyroSampleSeqLen2[cnum, cx]; j++)
                            {
                                _procBuffGyroscopeSamples2[cnum, cx, _procLastSignificantGyroSampleIndex2[cnum, cx] + 1 + j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }

                            for (int j = 0; j < _procFirstNotSignificantGyroSampleSeqLen1[cnum, cx]; j++)
                            {
                                _procBuffGyroscopeSamples1[cnum, cx, j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }
                        }

                        // The magnetometer join across set 2 and set 1 uses the same scheme.
                        if ((_procLastSignificantMagSampleIndex2[cnum, cx] != -1) && (_procFirstSignificantMagSampleIndex1[cnum, cx] != -1))
                        {
                            float deltaVal = _procFirstSignificantMagSampleValue1[cnum, cx] - _procLastSignificantMagSampleValue2[cnum, cx];

                            deltaVal /= (_procLastNotSignificantMagSampleSeqLen2[cnum, cx] + _procFirstNotSignificantMagSampleSeqLen1[cnum, cx] + 1);

                            float tempVal = _procLastSignificantMagSampleValue2[cnum, cx];
                            int tempI = 1;

                            for (int j = 0; j < _procLastNotSignificantMagSampleSeqLen2[cnum, cx]; j++)
                            {
                                _procBuffMagnetometerSamples2[cnum, cx, _procLastSignificantMagSampleIndex2[cnum, cx] + 1 + j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }

                            for (int j = 0; j < _procFirstNotSignificantMagSampleSeqLen1[cnum, cx]; j++)
                            {
                                _procBuffMagnetometerSamples1[cnum, cx, j] = tempVal + (deltaVal * tempI);
                                tempI++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the gaps inside set 1 between its first and last significant samples, per inertial
        /// channel, sensor and axis. It walks forward remembering the last known value and, on
        /// reaching the next known value, draws a line across the run of gaps between them.
        /// Example: 5 at scan 2, gaps at scans 3 and 4, 11 at scan 5: step (11 - 5) / 3 = 2, so
        /// scans 3 and 4 become 7 and 9.
        /// </summary>
        private void Interpolate1()
        {
            for (int cnum = 0; cnum < 18; cnum++)
            {
                if ((_dataTransfer._sensorType[cnum] == SensorMode.INERTIAL_SENSOR) || (_dataTransfer._sensorType[cnum] == SensorMode.EMG_INERTIAL_SENSOR))
                {
                    for (int cx = 0; cx < 3; cx++)
                    {
                        // Needs both ends; a block with no significant sample has index -1 and is
                        // skipped.
                        if ((_procLastSignificantAccSampleIndex1[cnum, cx] != -1) && (_procFirstSignificantAccSampleIndex1[cnum, cx] != -1))
                        {
                            // The first anchor is the first significant value of this axis.
                            float tempFirstVal = _procFirstSignificantAccSampleValue1[cnum, cx];
                            // indx1 walks the scans and indx2 marks where the current run of gaps
                            // starts; both begin just after the first significant scan.
                            int indx1 = _procFirstSignificantAccSampleIndex1[cnum, cx] + 1;
                            int indx2 = _procFirstSignificantAccSampleIndex1[cnum, cx] + 1;
                            int count1 = 0;

                            // The walk stops at the last significant scan, so the trailing gap is
                            // left for the join interpolation.
                            while (indx1 <= _procLastSignificantAccSampleIndex1[cnum, cx])
                            {
                                // Unlike the Find methods, this test uses the current axis, so a
                                // gap on one axis alone is filled here too.
                                if (_procBuffAccelerometerSamples1[cnum, cx, indx1] == 100000)
                                {
                                    // Counts consecutive gap scans since the last known value.
                                    count1++;
                                }
                                else
                                {
                                    // A known value has been reached: the difference from the
                                    // anchor is spread over count1 + 1 steps.
                                    float deltaVal1 = _procBuffAccelerometerSamples1[cnum, cx, indx1] - tempFirstVal;

                                    deltaVal1 /= (count1 + 1);

                                    // With count1 at 0, that is two known values side by side,
                                    // nothing is written.
                                    for (int j = 0; j < count1; j++)
                                        _procBuffAccelerometerSamples1[cnum, cx, indx2 + j] = tempFirstVal + (deltaVal1 * (j + 1));

                                    // This known value becomes the anchor for the next run of
                                    // gaps.
                                    tempFirstVal = _procBuffAccelerometerSamples1[cnum, cx, indx1];
                                    // The next run of gaps, if any, begins right after it.
                                    indx2 = indx1 + 1;
                                    count1 = 0;
                                }
                                indx1++;
                            }
                        }

                        // The gyroscope interior fill follows the same walk.
                        if ((_procLastSignificantGyroSampleIndex1[cnum, cx] != -1) && (_procFirstSignificantGyroSampleIndex1[cnum, cx] != -1))
                        {
                            float tempFirstVal = _procFirstSignificantGyroSampleValue1[cnum, cx];
                            int indx1 = _procFirstSignificantGyroSampleIndex1[cnum, cx] + 1;
                            int indx2 = _procFirstSignificantGyroSampleIndex1[cnum, cx] + 1;
                            int count1 = 0;

                            while (indx1 <= _procLastSignificantGyroSampleIndex1[cnum, cx])
                            {
                                if (_procBuffGyroscopeSamples1[cnum, cx, indx1] == 100000)
                                {
                                    count1++;
                                }
                                else
                                {
                                    float deltaVal1 = _procBuffGyroscopeSamples1[cnum, cx, indx1] - tempFirstVal;

                                    // Same as the parenthesised form above: the compound
                                    // assignment divides by the whole right-hand side.
                                    deltaVal1 /= count1 + 1;

                                    for (int j = 0; j < count1; j++)
                                        _procBuffGyroscopeSamples1[cnum, cx, indx2 + j] = tempFirstVal + (deltaVal1 * (j + 1));

                                    tempFirstVal = _procBuffGyroscopeSamples1[cnum, cx, indx1];
                                    indx2 = indx1 + 1;
                                    count1 = 0;
                                }
                                indx1++;
                            }
                        }

                        // The magnetometer interior fill follows the same walk.
                        if ((_procLastSignificantMagSampleIndex1[cnum, cx] != -1) && (_procFirstSignificantMagSampleIndex1[cnum, cx] != -1))
                        {
                            float tempFirstVal = _procFirstSignificantMagSampleValue1[cnum, cx];
                            int indx1 = _procFirstSignificantMagSampleIndex1[cnum, cx] + 1;
                            int indx2 = _procFirstSignificantMagSampleIndex1[cnum, cx] + 1;
                            int count1 = 0;

                            while (indx1 <= _procLastSignificantMagSampleIndex1[cnum, cx])
                            {
                                if (_procBuffMagnetometerSamples1[cnum, cx, indx1] == 100000)
                                {
                                    count1++;
                                }
                                else
                                {
                                    float deltaVal1 = _procBuffMagnetometerSamples1[cnum, cx, indx1] - tempFirstVal;
                                    deltaVal1 /= (count1 + 1);

                                    for (int j = 0; j < count1; j++)
                                        _procBuffMagnetometerSamples1[cnum, cx, indx2 + j] = tempFirstVal + (deltaVal1 * (j + 1));

                                    tempFirstVal = _procBuffMagnetometerSamples1[cnum, cx, indx1];
                                    indx2 = indx1 + 1;
                                    count1 = 0;
                                }
                                indx1++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interior gap filling for set 2, identical to Interpolate1 but with the set-2 buffers and
        /// bookkeeping.
        /// </summary>
        private void Interpolate2()
        {
            for (int cnum = 0; cnum < 18; cnum++)
            {
                if ((_dataTransfer._sensorType[cnum] == SensorMode.INERTIAL_SENSOR) || (_dataTransfer._sensorType[cnum] == SensorMode.EMG_INERTIAL_SENSOR))
                {
                    for (int cx = 0; cx < 3; cx++)
                    {
                        // Skipped when set 2 had no significant sample on this channel for the
                        // accelerometer.
                        if ((_procLastSignificantAccSampleIndex2[cnum, cx] != -1) && (_procFirstSignificantAccSampleIndex2[cnum, cx] != -1))
                        {
                            float tempFirstVal = _procFirstSignificantAccSampleValue2[cnum, cx];
                            int indx1 = _procFirstSignificantAccSampleIndex2[cnum, cx] + 1;
                            int indx2 = _procFirstSignificantAccSampleIndex2[cnum, cx] + 1;
                            int count1 = 0;

                            // Stops at set 2's last significant scan; the trailing gap was or will
                            // be filled by a join step.
                            while (indx1 <= _procLastSignificantAccSampleIndex2[cnum, cx])
                            {
                                if (_procBuffAccelerometerSamples2[cnum, cx, indx1] == 100000)
                                {
                                    count1++;
                                }
                                else
                                {
                                    float deltaVal1 = _procBuffAccelerometerSamples2[cnum, cx, indx1] - tempFirstVal;

                                    deltaVal1 /= (count1 + 1);

                                    for (int j = 0; j < count1; j++)
                                        _procBuffAccelerometerSamples2[cnum, cx, indx2 + j] = tempFirstVal + (deltaVal1 * (j + 1));

                                    tempFirstVal = _procBuffAccelerometerSamples2[cnum, cx, indx1];
                                    indx2 = indx1 + 1;
                                    count1 = 0;
                                }
                                indx1++;
                            }
                        }

                        // The gyroscope interior fill for set 2 follows the same walk.
                        if ((_procLastSignificantGyroSampleIndex2[cnum, cx] != -1) && (_procFirstSignificantGyroSampleIndex2[cnum, cx] != -1))
                        {
                            float tempFirstVal = _procFirstSignificantGyroSampleValue2[cnum, cx];
                            int indx1 = _procFirstSignificantGyroSampleIndex2[cnum, cx] + 1;
                            int indx2 = _procFirstSignificantGyroSampleIndex2[cnum, cx] + 1;
                            int count1 = 0;

                            while (indx1 <= _procLastSignificantGyroSampleIndex2[cnum, cx])
                            {
                                if (_procBuffGyroscopeSamples2[cnum, cx, indx1] == 100000)
                                {
                                    count1++;
                                }
                                else
                                {
                                    float deltaVal1 = _procBuffGyroscopeSamples2[cnum, cx, indx1] - tempFirstVal;

                                    // Divides by the whole count1 + 1, as in the parenthesised
                                    // accelerometer version.
                                    deltaVal1 /= count1 + 1;

                                    for (int j = 0; j < count1; j++)
                                        _procBuffGyroscopeSamples2[cnum, cx, indx2 + j] = tempFirstVal + (deltaVal1 * (j + 1));

                                    tempFirstVal = _procBuffGyroscopeSamples2[cnum, cx, indx1];
                                    indx2 = indx1 + 1;
                                    count1 = 0;
                                }
                                indx1++;
                            }
                        }

                        // The magnetometer interior fill for set 2 follows the same walk.
                        if ((_procLastSignificantMagSampleIndex2[cnum, cx] != -1) && (_procFirstSignificantMagSampleIndex2[cnum, cx] != -1))
                        {
                            float tempFirstVal = _procFirstSignificantMagSampleValue2[cnum, cx];
                            int indx1 = _procFirstSignificantMagSampleIndex2[cnum, cx] + 1;
                            int indx2 = _procFirstSignificantMagSampleIndex2[cnum, cx] + 1;
                            int count1 = 0;

                            while (indx1 <= _procLastSignificantMagSampleIndex2[cnum, cx])
                            {
                                if (_procBuffMagnetometerSamples2[cnum, cx, indx1] == 100000)
                                {
                                    count1++;
                                }
                                else
                                {
                                    float deltaVal1 = _procBuffMagnetometerSamples2[cnum, cx, indx1] - tempFirstVal;
                                    deltaVal1 /= (count1 + 1);

                                    for (int j = 0; j < count1; j++)
                                        _procBuffMagnetometerSamples2[cnum, cx, indx2 + j] = tempFirstVal + (deltaVal1 * (j + 1));

                                    tempFirstVal = _procBuffMagnetometerSamples2[cnum, cx, indx1];
                                    indx2 = indx1 + 1;
                                    count1 = 0;
                                }
                                indx1++;
                            }
                        }
                    }
                }
            }
        }
    }
}
