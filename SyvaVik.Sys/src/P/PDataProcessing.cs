/*
 * Repairs a stream of sensor data blocks and hands each one on a call late, with gaps filled and
 * markers blanked. ProcessData copies every incoming block into one of two preallocated buffer
 * sets, taking the sets in turn, and returns the set it filled on the previous call. While both
 * blocks are held, the Find methods record where valid data starts and ends in each set and how
 * long the invalid runs at each edge are. The Interpolate methods then use those records to fill
 * runs of 100000F in the inertial arrays and runs of -1000000F in the sync array, both across the
 * block boundary and inside the older block, so each Find must run before the Interpolate that
 * reads it. During memory reading, FindSeparatorSeq1/2 instead search channel 0 of sensor 0 for
 * markers through PMemoryMarkerFinder and zero the marker samples and the runs that follow them.
 * The counters for that search are fields, so a skip or zeroing run can carry on from one block
 * into the next.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.P
{
    /// <summary>
    /// Delays the stream by one block. Each call copies the incoming block into whichever of two
    /// internal buffer sets is next, repairs it together with the block held from the previous
    /// call, and returns that previous block. The block is held back so that gap filling and marker
    /// blanking can still change its tail once the start of the next block is known.
    /// </summary>
    internal class PDataProcessing
    {
        // procBuff1 fields
        int _procBuffCurrNum;
        /// <summary>
        /// _procBuffFirstTime is true only until the first block has been stored, and ProcessData
        /// returns null while it is true. _procBuffCurrNum, declared just above, names the set (1
        /// or 2) that the next incoming block is written into. The other set holds the block that
        /// is waiting to be returned.
        /// </summary>
        bool _procBuffFirstTime;
        /// <summary>
        /// Count of valid scans in set 1, taken from the incoming ScanNumber. Every per-scan copy
        /// loop, Find search and separator search on set 1 stops at this count. Entries past it
        /// keep whatever an earlier, longer block left there, and they are returned with the block
        /// exactly as they are.
        /// </summary>
        int _procBuffScanNumber1;
        /// <summary>
        /// EMG samples, indexed [sensor, scan] for 16 sensors. Channel 0 of sensor 0 in this array
        /// is also where the separator search reads marker values and writes zeros.
        /// </summary>
        readonly float[,] _procBuffEmgSamples1;
        readonly float[,] _procBuffFootSwSamples1;
        /// <summary>
        /// Raw foot switch samples, indexed [switch, component, scan] with 2 switches and 4
        /// components. They are copied and returned unchanged, with no repair.
        /// </summary>
        readonly float[,,] _procBuffFootSwRawSamples1;
        /// <summary>
        /// IMU samples, indexed [sensor, component, scan] with 4 components. They are copied and
        /// returned unchanged, unlike the three 3-axis arrays that follow.
        /// </summary>
        readonly float[,,] _procBuffImuSamples1;
        /// <summary>
        /// The accelerometer, gyroscope and magnetometer arrays share the layout [sensor, axis,
        /// scan] with 3 axes. When imuRawMixedDataAcq is set, these are the only arrays whose
        /// 100000F values the Find and Interpolate methods replace.
        /// </summary>
        readonly float[,,] _procBuffAccelerometerSamples1;
        readonly float[,,] _procBuffGyroscopeSamples1;
        readonly float[,,] _procBuffMagnetometerSamples1;
        /// <summary>
        /// Sync samples, one per scan. Entries equal to -1000000F count as not significant, and the
        /// sync interpolation fills them only when the stream is not a memory read.
        /// </summary>
        readonly float[] _procBuffSyncSamples1;
        /// <summary>
        /// Per-block state values: one per sensor here, and two each for insoles and foot switches
        /// below. They are replaced whole on each copy, not per scan.
        /// </summary>
        readonly short[] _procBuffSensorStates1;
        readonly short[] _procBuffInsoleStates1;
        readonly short[] _procBuffFootSwSensorStates1;
        /// <summary>
        /// The trigger flags and trigger scans, the transfer rate, the USB figures and the remote
        /// control state are plain values. They are copied in with the block and handed back
        /// unchanged with it one call later.
        /// </summary>
        bool _procBuffStartTriggerDetected1;
        bool _procBuffStopTriggerDetected1;
        int _procBuffStartTriggerScan1;
        int _procBuffStopTriggerScan1;
        int _procBuffDataTransferRate1;
        bool _procBuffUsbLowPerformance1;
        readonly int[] _procBuffSensorRFLostPackets1;
        readonly int[] _procBuffRemoteControlRFLostPackets1;
        readonly long[] _procBuffSensorRFReceivedPackets1;
        readonly long[] _procBuffRemoteControlRFReceivedPackets1;
        /// <summary>
        /// Per-scan values copied from Reserved_A and returned as Reserved_A with the block.
        /// Nothing in this class reads them otherwise.
        /// </summary>
        readonly int[] _reserved_A1;
        /// <summary>
        /// Remote control events, one per scan. Only the first ScanNumber entries are copied.
        /// </summary>
        readonly ushort[] _procBuffRemoteControlEvents1;
        ushort _procBuffRemoteControlState1;
        int _procUSBlostPackets1;

        // procBuff2 fields
        int _procBuffScanNumber2;
        /// <summary>
        /// Set 2 matches set 1 field for field. At any moment one set holds the newest block and
        /// the other holds the block that the next call returns, and the two swap roles on every
        /// call after the first.
        /// </summary>
        readonly float[,] _procBuffEmgSamples2;
        readonly float[,] _procBuffFootSwSamples2;
        readonly float[,,] _procBuffFootSwRawSamples2;
        readonly float[,,] _procBuffImuSamples2;
        readonly float[,,] _procBuffAccelerometerSamples2;
        readonly float[,,] _procBuffGyroscopeSamples2;
        readonly float[,,] _procBuffMagnetometerSamples2;
        readonly float[] _procBuffSyncSamples2;
        readonly short[] _procBuffSensorStates2;
        readonly short[] _procBuffInsoleStates2;
        readonly short[] _procBuffFootSwSensorStates2;
        bool _procBuffStartTriggerDetected2;
        bool _procBuffStopTriggerDetected2;
        int _procBuffStartTriggerScan2;
        int _procBuffStopTriggerScan2;
        int _procBuffDataTransferRate2;
        bool _procBuffUsbLowPerformance2;
        readonly int[] _procBuffSensorRFLostPackets2;
        readonly int[] _procBuffRemoteControlRFLostPackets2;
        readonly long[] _procBuffSensorRFReceivedPackets2;
        readonly long[] _procBuffRemoteControlRFReceivedPackets2;
        readonly int[] _reserved_A2;
        readonly ushort[] _procBuffRemoteControlEvents2;
        ushort _procBuffRemoteControlState2;
        int _procUSBlostPackets2;

        // findAndInterpolate fields
        readonly int[,] _procFirstSignificantAccSampleIndex1;
        /// <summary>
        /// Search results for set 1, per sensor and axis. They hold the index of the first scan
        /// whose axis-0 value is not 100000F, the values at that index, and the count of scans
        /// skipped before it. An index of -1 means the block had no valid scan, and the value then
        /// holds a carried value instead. The Last arrays hold the same three facts counted from
        /// the end of the block.
        /// </summary>
        readonly float[,] _procFirstSignificantAccSampleValue1;
        readonly int[,] _procFirstNotSignificantAccSampleSeqLen1;
        readonly int[,] _procLastSignificantAccSampleIndex1;
        readonly float[,] _procLastSignificantAccSampleValue1;
        readonly int[,] _procLastNotSignificantAccSampleSeqLen1;
        /// <summary>
        /// The arrays ending in 2 hold the same results for set 2. A Find on one set uses the other
        /// set's Last or First value as its fallback, so the two groups depend on each other and on
        /// the order of calls.
        /// </summary>
        readonly int[,] _procFirstSignificantAccSampleIndex2;
        readonly float[,] _procFirstSignificantAccSampleValue2;
        readonly int[,] _procFirstNotSignificantAccSampleSeqLen2;
        readonly int[,] _procLastSignificantAccSampleIndex2;
        readonly float[,] _procLastSignificantAccSampleValue2;
        readonly int[,] _procLastNotSignificantAccSampleSeqLen2;
        /// <summary>
        /// Gyroscope and magnetometer results follow the same scheme as the accelerometer results.
        /// The three axes of a sensor always receive the same index and gap length, because the
        /// search tests axis 0 only.
        /// </summary>
        readonly int[,] _procFirstSignificantGyroSampleIndex1;
        readonly float[,] _procFirstSignificantGyroSampleValue1;
        readonly int[,] _procFirstNotSignificantGyroSampleSeqLen1;
        readonly int[,] _procLastSignificantGyroSampleIndex1;
        readonly float[,] _procLastSignificantGyroSampleValue1;
        readonly int[,] _procLastNotSignificantGyroSampleSeqLen1;
        readonly int[,] _procFirstSignificantGyroSampleIndex2;
        readonly float[,] _procFirstSignificantGyroSampleValue2;
        readonly int[,] _procFirstNotSignificantGyroSampleSeqLen2;
        readonly int[,] _procLastSignificantGyroSampleIndex2;
        readonly float[,] _procLastSignificantGyroSampleValue2;
        readonly int[,] _procLastNotSignificantGyroSampleSeqLen2;
        readonly int[,] _procFirstSignificantMagSampleIndex1;
        readonly float[,] _procFirstSignificantMagSampleValue1;
        readonly int[,] _procFirstNotSignificantMagSampleSeqLen1;
        readonly int[,] _procLastSignificantMagSampleIndex1;
        readonly float[,] _procLastSignificantMagSampleValue1;
        readonly int[,] _procLastNotSignificantMagSampleSeqLen1;
        readonly int[,] _procFirstSignificantMagSampleIndex2;
        readonly float[,] _procFirstSignificantMagSampleValue2;
        readonly int[,] _procFirstNotSignificantMagSampleSeqLen2;
        readonly int[,] _procLastSignificantMagSampleIndex2;
        readonly float[,] _procLastSignificantMagSampleValue2;
        readonly int[,] _procLastNotSignificantMagSampleSeqLen2;
        /// <summary>
        /// Sync search results are single values, because sync has one channel. Here -1000000F
        /// marks a not-significant sample, and an index of -1 again means the block held no valid
        /// sync sample.
        /// </summary>
        int _procFirstSignificantSyncSampleIndex1;
        float _procFirstSignificantSyncSampleValue1;
        int _procFirstNotSignificantSyncSampleSeqLen1;
        int _procLastSignificantSyncSampleIndex1;
        float _procLastSignificantSyncSampleValue1;
        int _procLastNotSignificantSyncSampleSeqLen1;
        int _procFirstSignificantSyncSampleIndex2;
        float _procFirstSignificantSyncSampleValue2;
        int _procFirstNotSignificantSyncSampleSeqLen2;
        int _procLastSignificantSyncSampleIndex2;
        float _procLastSignificantSyncSampleValue2;
        int _procLastNotSignificantSyncSampleSeqLen2;

        // findSeparatorSeq fields
        bool _isFirstSeparatorSequence;
        /// <summary>
        /// Number of upcoming scans whose channel-0 EMG sample of sensor 0 the separator search
        /// sets to 0. After a marker it is set to 2235 or 5936 and drops by one per zeroed scan,
        /// across block boundaries.
        /// </summary>
        int _separatorScanCounter;
        /// <summary>
        /// Number of upcoming scans passed over with no change and no marker search. It is tested
        /// before _separatorScanCounter, so when both are set the skip comes first and the zeroing
        /// follows. Example: the first marker without SyncCombined sets 5 and 2235, so the next 5
        /// scans are left alone and the 2235 after them are zeroed.
        /// </summary>
        int _nopScanCounter;

        // others fields
        readonly PDevice _device;
        /// <summary>
        /// _dataTransfer supplies _sensorType, which every search reads to pick the sensors in
        /// SensorMode.INERTIAL_SENSOR. _device supplies the SyncCombined check that sets the
        /// spacing after the first marker.
        /// </summary>
        readonly PDataTransfer _dataTransfer;

        /// <summary>
        /// maxScan fixes the sample length of every per-scan array in both buffer sets, and no
        /// later block may be longer. The fixed sizes are 16 sensors, 3 axes, 4 IMU components and
        /// 2 foot switches. The loops in ProcessData copy exactly these counts from the incoming
        /// event arguments.
        /// </summary>
        internal PDataProcessing(PDataTransfer dataTransfer, int maxScan, PDevice device)
        {
            // Create result buffers
            _dataTransfer = dataTransfer;
            // Both objects are consulted at the time of each call, not only here. A change in
            // sensor modes between blocks therefore affects the next search.
            _device = device;

            // procBuff1 allocations
            _procBuffEmgSamples1 = new float[16, maxScan];
            // Each per-scan array has maxScan entries in its last dimension. The per-sensor state
            // and packet arrays have a fixed 16 or 2 entries whatever maxScan is.
            _procBuffFootSwSamples1 = new float[2, maxScan];
            _procBuffFootSwRawSamples1 = new float[2, 4, maxScan];
            _procBuffImuSamples1 = new float[16, 4, maxScan];
            _procBuffAccelerometerSamples1 = new float[16, 3, maxScan];
            _procBuffGyroscopeSamples1 = new float[16, 3, maxScan];
            _procBuffMagnetometerSamples1 = new float[16, 3, maxScan];
            _procBuffSyncSamples1 = new float[maxScan];
            _procBuffSensorStates1 = new short[16];
            _procBuffInsoleStates1 = new short[2];
            _procBuffFootSwSensorStates1 = new short[2];
            _procBuffSensorRFLostPackets1 = new int[16];
            _procBuffRemoteControlRFLostPackets1 = new int[2];
            _procBuffSensorRFReceivedPackets1 = new long[16];
            _procBuffRemoteControlRFReceivedPackets1 = new long[2];
            _reserved_A1 = new int[maxScan];
            _procBuffRemoteControlEvents1 = new ushort[maxScan];

            // The search result arrays are [sensor, axis], 16 by 3, which matches the first two
            // dimensions of the accelerometer, gyroscope and magnetometer buffers they describe.
            _procFirstSignificantAccSampleIndex1 = new int[16, 3];
            _procFirstSignificantAccSampleValue1 = new float[16, 3];

            _procFirstNotSignificantAccSampleSeqLen1 = new int[16, 3];
            _procLastSignificantAccSampleIndex1 = new int[16, 3];
            _procLastSignificantAccSampleValue1 = new float[16, 3];
            _procLastNotSignificantAccSampleSeqLen1 = new int[16, 3];
            _procFirstSignificantGyroSampleIndex1 = new int[16, 3];
            _procFirstSignificantGyroSampleValue1 = new float[16, 3];
            _procFirstNotSignificantGyroSampleSeqLen1 = new int[16, 3];
            _procLastSignificantGyroSampleIndex1 = new int[16, 3];
            _procLastSignificantGyroSampleValue1 = new float[16, 3];
            _procLastNotSignificantGyroSampleSeqLen1 = new int[16, 3];
            _procFirstSignificantMagSampleIndex1 = new int[16, 3];
            _procFirstSignificantMagSampleValue1 = new float[16, 3];
            _procFirstNotSignificantMagSampleSeqLen1 = new int[16, 3];
            _procLastSignificantMagSampleIndex1 = new int[16, 3];
            _procLastSignificantMagSampleValue1 = new float[16, 3];
            _procLastNotSignificantMagSampleSeqLen1 = new int[16, 3];
            // procBuff2 allocations
            _procBuffEmgSamples2 = new float[16, maxScan];
            _procBuffFootSwSamples2 = new float[2, maxScan];
            _procBuffFootSwRawSamples2 = new float[2, 4, maxScan];
            _procBuffImuSamples2 = new float[16, 4, maxScan];
            _procBuffAccelerometerSamples2 = new float[16, 3, maxScan];
            _procBuffGyroscopeSamples2 = new float[16, 3, maxScan];
            _procBuffMagnetometerSamples2 = new float[16, 3, maxScan];
            _procBuffSyncSamples2 = new float[maxScan];
            _procBuffSensorStates2 = new short[16];
            _procBuffInsoleStates2 = new short[2];
            _procBuffFootSwSensorStates2 = new short[2];
            _procBuffSensorRFLostPackets2 = new int[16];
            _procBuffRemoteControlRFLostPackets2 = new int[2];
            _procBuffSensorRFReceivedPackets2 = new long[16];
            _procBuffRemoteControlRFReceivedPackets2 = new long[2];
            _reserved_A2 = new int[maxScan];
            _procBuffRemoteControlEvents2 = new ushort[maxScan];

            _procFirstSignificantAccSampleIndex2 = new int[16, 3];
            _procFirstSignificantAccSampleValue2 = new float[16, 3];

            _procFirstNotSignificantAccSampleSeqLen2 = new int[16, 3];
            _procLastSignificantAccSampleIndex2 = new int[16, 3];
            _procLastSignificantAccSampleValue2 = new float[16, 3];
            _procLastNotSignificantAccSampleSeqLen2 = new int[16, 3];
            _procFirstSignificantGyroSampleIndex2 = new int[16, 3];
            _procFirstSignificantGyroSampleValue2 = new float[16, 3];
            _procFirstNotSignificantGyroSampleSeqLen2 = new int[16, 3];
            _procLastSignificantGyroSampleIndex2 = new int[16, 3];
            _procLastSignificantGyroSampleValue2 = new float[16, 3];
            _procLastNotSignificantGyroSampleSeqLen2 = new int[16, 3];
            _procFirstSignificantMagSampleIndex2 = new int[16, 3];
            _procFirstSignificantMagSampleValue2 = new float[16, 3];
            _procFirstNotSignificantMagSampleSeqLen2 = new int[16, 3];
            _procLastSignificantMagSampleIndex2 = new int[16, 3];
            _procLastSignificantMagSampleValue2 = new float[16, 3];
            _procLastNotSignificantMagSampleSeqLen2 = new int[16, 3];


            // Initializing
            for (int i = 0; i < 16; i++)
            {
                // All carried First and Last values start at 0. When the first blocks hold no
                // valid sample for a sensor, 0 is the value that the fallbacks pass forward. The
                // index arrays keep their default 0 rather than -1, and every search that runs
                // before an interpolation reads them sets them anyway.
                for (int j = 0; j < 3; j++)
                {
                    _procFirstSignificantAccSampleValue1[i, j] = 0F;
                    _procFirstSignificantGyroSampleValue1[i, j] = 0F;
                    _procFirstSignificantMagSampleValue1[i, j] = 0F;
                    _procLastSignificantAccSampleValue1[i, j] = 0F;
                    _procLastSignificantGyroSampleValue1[i, j] = 0F;
                    _procLastSignificantMagSampleValue1[i, j] = 0F;
                    _procFirstSignificantAccSampleValue2[i, j] = 0F;
                    _procFirstSignificantGyroSampleValue2[i, j] = 0F;
                    _procFirstSignificantMagSampleValue2[i, j] = 0F;
                    _procLastSignificantAccSampleValue2[i, j] = 0F;
                    _procLastSignificantGyroSampleValue2[i, j] = 0F;
                    _procLastSignificantMagSampleValue2[i, j] = 0F;
                }
            }

            // The sync carried values start at 0 for the same reason. The sync index fields keep
            // their default of 0 until the first sync search sets them.
            _procFirstSignificantSyncSampleValue1 = 0F;
            _procLastSignificantSyncSampleValue1 = 0F;
            _procFirstSignificantSyncSampleValue2 = 0F;
            _procLastSignificantSyncSampleValue2 = 0F;

            // Buffer 1 receives the first block. _procBuffFirstTime makes that call store the
            // block and return nothing, because there is no earlier block to pair it with yet.
            _procBuffCurrNum = 1;
            _procBuffFirstTime = true;

            // The separator-search state spans all calls. A marker or a blanking run may begin in
            // one block and continue in the next.
            _isFirstSeparatorSequence = true;
            _separatorScanCounter = 0;
            _nopScanCounter = 0;
        }

        /// <summary>
        /// Buffer 1 and buffer 2 take turns, as set by _procBuffCurrNum. The first call only stores
        /// the block and returns null. Every later call returns the other buffer set. The returned
        /// arrays are this object's own buffers, not copies, and the next call writes new data
        /// straight into them. A caller must therefore finish with, or copy, a returned block
        /// before calling ProcessData again. The incoming ScanNumber must not exceed the maxScan
        /// given to the constructor, or the copy loops run past the end of the internal arrays.
        /// </summary>
        internal DataAvailableEventArgs ProcessData(
            DataAvailableEventArgs dataAvailableEventArgs,
            bool imuRawMixedDataAcq,
            bool isMemoryReading)
        {
            // The branch depends on which set takes the new block. The two branches mirror each
            // other: this one fills set 1 and returns set 2, and the else branch fills set 2 and
            // returns set 1. A change to one branch must be made to the other with 1 and 2
            // swapped.
            if (_procBuffCurrNum == 1)
            {
                // Copy just arrived buffer
                _procBuffScanNumber1 = dataAvailableEventArgs.ScanNumber;
                // The block's plain values are stored as they arrived. The block returned later
                // thus keeps its own trigger, rate and USB figures, not those of the block that
                // arrives with it.
                _procBuffStartTriggerDetected1 = dataAvailableEventArgs.StartTriggerDetected;
                _procBuffStopTriggerDetected1 = dataAvailableEventArgs.StopTriggerDetected;
                _procBuffStartTriggerScan1 = dataAvailableEventArgs.StartTriggerScan;
                _procBuffStopTriggerScan1 = dataAvailableEventArgs.StopTriggerScan;
                _procBuffDataTransferRate1 = dataAvailableEventArgs.DataTransferRate;
                _procBuffUsbLowPerformance1 = dataAvailableEventArgs.UsbLowPerformance;
                _procUSBlostPackets1 = dataAvailableEventArgs.UsbLostPackets;
                _procBuffRemoteControlState1 = dataAvailableEventArgs.RemoteControlState;

                int i;
                // Per-scan data is copied element by element into the preallocated buffers, and no
                // reference to the incoming arrays is kept. Only the first ScanNumber entries
                // change, and with ScanNumber 0 none do.
                for (i = 0; i < dataAvailableEventArgs.ScanNumber; i++)
                    _procBuffRemoteControlEvents1[i] = dataAvailableEventArgs.RemoteControlEvents[i];

                // For each of the 16 sensors, every scan's EMG sample, 4 IMU components and 3 axes
                // of each inertial array are copied. The sensor's state is copied once, after its
                // scan loop.
                for (i = 0; i < 16; i++)
                {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++)
                    {
                        _procBuffEmgSamples1[i, j] = dataAvailableEventArgs.EmgSamples[i, j];
                        for (int k = 0; k < 4; k++)
                            _procBuffImuSamples1[i, k, j] = dataAvailableEventArgs.ImuSamples[i, k, j];
                        for (int k = 0; k < 3; k++)
                        {
                            _procBuffAccelerometerSamples1[i, k, j] = dataAvailableEventArgs.AccelerometerSamples[i, k, j];
                            _procBuffGyroscopeSamples1[i, k, j] = dataAvailableEventArgs.GyroscopeSamples[i, k, j];
                            _procBuffMagnetometerSamples1[i, k, j] = dataAvailableEventArgs.MagnetometerSamples[i, k, j];
                        }
                    }
                    _procBuffSensorStates1[i] = dataAvailableEventArgs.SensorStates[i];
                }

                // Two insole state values are copied whatever ScanNumber is. The returned block
                // carries them even though its other insole fields are null or 0.
                for (i = 0; i < 2; i++)
                    _procBuffInsoleStates1[i] = dataAvailableEventArgs.InsoleStates[i];

                // For each of the 2 foot switches, every scan's sample and its 4 raw components
                // are copied, and then the switch's state.
                for (i = 0; i < 2; i++)
                {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++)
                    {
                        _procBuffFootSwSamples1[i, j] = dataAvailableEventArgs.FootSwSamples[i, j];
                        for (int k = 0; k < 4; k++)
                            _procBuffFootSwRawSamples1[i, k, j] = dataAvailableEventArgs.FootSwRawSamples[i, k, j];
                    }
                    _procBuffFootSwSensorStates1[i] = dataAvailableEventArgs.FootSwSensorStates[i];
                }

                // Sync samples are copied raw, with their -1000000F entries still in place. The
                // sync interpolation fills those later, and only when the stream is not a memory
                // read.
                for (i = 0; i < dataAvailableEventArgs.ScanNumber; i++)
                {
                    _procBuffSyncSamples1[i] = dataAvailableEventArgs.SyncSamples[i];
                    _reserved_A1[i] = dataAvailableEventArgs.Reserved_A[i];
                }

                // On the first block there is no earlier buffer to bridge to, so only the "first
                // significant" positions are found. These positions are needed when the next block
                // arrives and the gap across the boundary is filled. The Last...Value2 fields are
                // still 0 here, so a sensor or sync channel with no valid sample in this first
                // block starts with 0 as its carried value.
                if (_procBuffFirstTime)
                {
                    // Findings
                    if (!isMemoryReading)
                    {
                        // The first-valid sync position stored here is the start point that
                        // InterpolateSync1 uses on the next call. By then set 1 is the older block
                        // and its start is not searched again.
                        FindFirstSignificantSyncSample1();
                    }

                    if (imuRawMixedDataAcq)
                    {
                        // Likewise, Interpolate1 on the next call begins at the First positions
                        // stored here for each inertial sensor and axis.
                        FindFirstSignificantSample1();
                    }

                    // The marker finder is reset only at the start of a memory read. After that,
                    // its partial-match state carries across blocks until a full marker is found.
                    if (isMemoryReading)
                    {
                        PMemoryMarkerFinder.Clear();
                        // The whole first block is searched now. Markers found in it blank samples
                        // in set 1 before set 1 is returned on the next call.
                        FindSeparatorSeq1();
                    }

                    // The next block goes into buffer 2. Buffer 1 must stay untouched until that
                    // block arrives, because its tail may still be filled in or blanked.
                    _procBuffCurrNum = 2;
                    // Once this is false, every later call takes the pairing path. Nothing in this
                    // class sets it back to true, so the first-call behaviour happens once per
                    // instance.
                    _procBuffFirstTime = false;

                    // The caller gets null for the first block and must treat it as no output yet.
                    // The block itself comes back, repaired, on the next call.
                    return null;
                }
                else
                {
                    // Interpolations
                    if (!isMemoryReading)
                    {
                        // In this branch the older buffer's "first" position was set on the
                        // previous call and is not searched again. Interpolate2 and
                        // InterpolateSync2 rely on that stored value.
                        FindLastSignificantSyncSample2();
                        // The order matters. FindLastSignificantSyncSample2 must run first,
                        // because when set 1 has no valid sync sample,
                        // FindFirstSignificantSyncSample1 falls back to
                        // _procLastSignificantSyncSampleValue2, which must already hold the older
                        // block's value. The boundary fill then needs both results.
                        FindFirstSignificantSyncSample1();
                        InterpolateLastSyncSeq2AndFirstSyncSeq1();
                        // InterpolateSync2 fills gaps inside set 2, the block about to be
                        // returned. Gaps inside set 1 are filled on the next call, once set 1 has
                        // become the older block.
                        InterpolateSync2();
                    }

                    if (imuRawMixedDataAcq)
                    {
                        // The inertial steps run in the same order: Last of the older set, then
                        // First of the newer set, then the boundary fill, then Interpolate2 on the
                        // older set alone.
                        FindLastSignificantSample2();
                        FindFirstSignificantSample1();
                        InterpolateLastSeq2AndFirstSeq1();
                        Interpolate2();
                    }

                    // Markers can straddle the two blocks. This is why the search runs on the
                    // newer block while the older one is still held, so that the samples at the
                    // older block's end can still be blanked.
                    if (isMemoryReading)
                    {
                        FindSeparatorSeq1();
                    }

                    // Send previous buffer
                    var result = new DataAvailableEventArgs
                    {
                        // Common info
                        ScanNumber = _procBuffScanNumber2,
                        EmgSamples = _procBuffEmgSamples2,
                        ImuSamples = _procBuffImuSamples2,
                        FootSwSamples = _procBuffFootSwSamples2,
                        FootSwRawSamples = _procBuffFootSwRawSamples2,
                        AccelerometerSamples = _procBuffAccelerometerSamples2,
                        GyroscopeSamples = _procBuffGyroscopeSamples2,
                        MagnetometerSamples = _procBuffMagnetometerSamples2,
                        SyncSamples = _procBuffSyncSamples2,
                        SensorStates = _procBuffSensorStates2,
                        FootSwSensorStates = _procBuffFootSwSensorStates2,
                        StartTriggerDetected = _procBuffStartTriggerDetected2,
                        StopTriggerDetected = _procBuffStopTriggerDetected2,
                        StartTriggerScan = _procBuffStartTriggerScan2,
                        StopTriggerScan = _procBuffStopTriggerScan2,
                        DataTransferRate = _procBuffDataTransferRate2,
                        UsbLowPerformance = _procBuffUsbLowPerformance2,
                        UsbLostPackets = _procUSBlostPackets2,
                        Reserved_A = _reserved_A2,
                        Reserved_B = null,
                        RemoteControlEvents = _procBuffRemoteControlEvents2,
                        RemoteControlState = _procBuffRemoteControlState2,

                        // No insole info
                        InsoleScanNumber = 0,
                        InsoleImuScanNumber = 0,
                        InsoleSamples = null,
                        InsoleImuSamples = null,
                        InsoleAccelerometerSamples = null,
                        InsoleGyroscopeSamples = null,
                        InsoleStates = _procBuffInsoleStates2,

                        // No analog info
                        AnalogSamples = null,
                        AnalogStates = null
                    };

                    // Buffer 2 is returned, and the next block will be written into it. This is
                    // the ownership rule given at the top of ProcessData.
                    _procBuffCurrNum = 2;
                    return result;
                }
            }
            else
            {
                // Copy just arrived buffer
                _procBuffScanNumber2 = dataAvailableEventArgs.ScanNumber;
                // Mirror of the copy above, now filling set 2 with the incoming block. ScanNumber
                // must again stay within maxScan.
                _procBuffStartTriggerDetected2 = dataAvailableEventArgs.StartTriggerDetected;
                _procBuffStopTriggerDetected2 = dataAvailableEventArgs.StopTriggerDetected;
                _procBuffStartTriggerScan2 = dataAvailableEventArgs.StartTriggerScan;
                _procBuffStopTriggerScan2 = dataAvailableEventArgs.StopTriggerScan;
                _procBuffDataTransferRate2 = dataAvailableEventArgs.DataTransferRate;
                _procBuffUsbLowPerformance2 = dataAvailableEventArgs.UsbLowPerformance;
                _procUSBlostPackets2 = dataAvailableEventArgs.UsbLostPackets;
                _procBuffRemoteControlState2 = dataAvailableEventArgs.RemoteControlState;

                int i;
                for (i = 0; i < dataAvailableEventArgs.ScanNumber; i++)
                    _procBuffRemoteControlEvents2[i] = dataAvailableEventArgs.RemoteControlEvents[i];

                // Same per-sensor copy as for set 1, with every target array taken from set 2.
                for (i = 0; i < 16; i++)
                {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++)
                    {
                        _procBuffEmgSamples2[i, j] = dataAvailableEventArgs.EmgSamples[i, j];
                        for (int k = 0; k < 4; k++)
                            _procBuffImuSamples2[i, k, j] = dataAvailableEventArgs.ImuSamples[i, k, j];
                        for (int k = 0; k < 3; k++)
                        {
                            _procBuffAccelerometerSamples2[i, k, j] = dataAvailableEventArgs.AccelerometerSamples[i, k, j];
                            _procBuffGyroscopeSamples2[i, k, j] = dataAvailableEventArgs.GyroscopeSamples[i, k, j];
                            _procBuffMagnetometerSamples2[i, k, j] = dataAvailableEventArgs.MagnetometerSamples[i, k, j];
                        }
                    }
                    _procBuffSensorStates2[i] = dataAvailableEventArgs.SensorStates[i];
                }

                for (i = 0; i < 2; i++)
                    _procBuffInsoleStates2[i] = dataAvailableEventArgs.InsoleStates[i];

                for (i = 0; i < 2; i++)
                {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; j++)
                    {
                        _procBuffFootSwSamples2[i, j] = dataAvailableEventArgs.FootSwSamples[i, j];
                        for (int k = 0; k < 4; k++)
                            _procBuffFootSwRawSamples2[i, k, j] = dataAvailableEventArgs.FootSwRawSamples[i, k, j];
                    }
                    _procBuffFootSwSensorStates2[i] = dataAvailableEventArgs.FootSwSensorStates[i];
                }

                // Sync and Reserved_A are copied raw into set 2. Any -1000000F entries stay until
                // the sync steps below and on the next call.
                for (i = 0; i < dataAvailableEventArgs.ScanNumber; i++)
                {
                    _procBuffSyncSamples2[i] = dataAvailableEventArgs.SyncSamples[i];
                    _reserved_A2[i] = dataAvailableEventArgs.Reserved_A[i];
                }

                // Interpolations
                if (!isMemoryReading)
                {
                    // With set 1 now the older block, the steps are: find set 1's last valid sync
                    // sample, then set 2's first, bridge the gap between them, and fill the gaps
                    // inside set 1. Set 2's first-valid search may fall back to the set 1 value
                    // found one line earlier.
                    FindLastSignificantSyncSample1();
                    FindFirstSignificantSyncSample2();
                    InterpolateLastSyncSeq1AndFirstSyncSeq2();
                    InterpolateSync1();
                }

                if (imuRawMixedDataAcq)
                {
                    // The same inertial steps with the sets swapped. Interpolate1 starts from set
                    // 1's stored First index, found on the previous call before any boundary fill
                    // wrote into set 1's head. The head samples filled then lie before the start
                    // of its scan and are not touched again.
                    FindLastSignificantSample1();
                    FindFirstSignificantSample2();
                    InterpolateLastSeq1AndFirstSeq2();
                    Interpolate1();
                }

                if (isMemoryReading)
                {
                    // Searches the newer block, set 2. Its state carries on from the search of set
                    // 1 on the previous call, so a marker or run that began there continues here.
                    FindSeparatorSeq2();
                }

                // Send previous buffer
                var result = new DataAvailableEventArgs
                {
                    // Common info
                    ScanNumber = _procBuffScanNumber1,
                    EmgSamples = _procBuffEmgSamples1,
                    ImuSamples = _procBuffImuSamples1,
                    FootSwSamples = _procBuffFootSwSamples1,
                    FootSwRawSamples = _procBuffFootSwRawSamples1,
                    AccelerometerSamples = _procBuffAccelerometerSamples1,
                    GyroscopeSamples = _procBuffGyroscopeSamples1,
                    MagnetometerSamples = _procBuffMagnetometerSamples1,
                    SyncSamples = _procBuffSyncSamples1,
                    SensorStates = _procBuffSensorStates1,
                    FootSwSensorStates = _procBuffFootSwSensorStates1,
                    StartTriggerDetected = _procBuffStartTriggerDetected1,
                    StopTriggerDetected = _procBuffStopTriggerDetected1,
                    StartTriggerScan = _procBuffStartTriggerScan1,
                    StopTriggerScan = _procBuffStopTriggerScan1,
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
                    DataTransferRate = _procBuffDataTransferRate1,
                    UsbLowPerformance = _procBuffUsbLowPerformance1,
                    UsbLostPackets = _procUSBlostPackets1,
                    Reserved_A = _reserved_A1,
                    Reserved_B = null,
                    RemoteControlEvents = _procBuffRemoteControlEvents1,
                    RemoteControlState = _procBuffRemoteControlState1,

                    // No insole info
                    InsoleScanNumber = 0,
                    InsoleImuScanNumber = 0,
                    InsoleSamples = null,
                    InsoleImuSamples = null,
                    InsoleAccelerometerSamples = null,
                    InsoleGyroscopeSamples = null,
                    InsoleStates = _procBuffInsoleStates1,

                    // No analog info
                    AnalogScanNumber = 0,
                    AnalogSamples = null,
                    AnalogStates = null
                };

                // The next block goes into buffer 1, the set returned by this call.
                _procBuffCurrNum = 1;
                return result;
            }
        }

        /// <summary>
        /// Find the first significant sample in the first buffer.
        /// </summary>
        private void FindFirstSignificantSample1()
        {
            // For each sensor in inertial mode, set 1 is scanned forward, separately for the
            // accelerometer, gyroscope and magnetometer, until a scan whose axis-0 value is not
            // 100000F is found. That index is stored for all three axes, the skipped scans become
            // the leading gap length, and the three axis values at that index become the First
            // values. Example: axis-0 values 100000F, 100000F, 3.5 give index 2 and gap length 2.
            for (int i = 0; i < 16; i++)
            {
                // Sensors that are not in logging mode are skipped entirely. Their index, value
                // and length entries keep whatever they held before.
                if (_dataTransfer._sensorType[i] == SensorMode.INERTIAL_SENSOR)
                {
                    //
                    // Accelerometer
                    //
                    bool found = false;
                    int j = 0;
                    int k;
                    for (k = 0; k < 3; k++)
                    {
                        // Values and gap lengths are reset before each search, so counts from an
                        // earlier block never add up. The index is not reset, because both
                        // outcomes below write it.
                        _procFirstSignificantAccSampleValue1[i, k] = 0F;
                        _procFirstNotSignificantAccSampleSeqLen1[i, k] = 0;
                    }
                    // Only axis 0 decides whether a scan is significant, and axes 1 and 2 take its
                    // result. The loop stops at the first valid scan, so the gap length counts
                    // only the leading run.
                    while (!found && j < _procBuffScanNumber1)
                    {
                        if (_procBuffAccelerometerSamples1[i, 0, j] == 100000F)
                        {
                            for (k = 0; k < 3; k++)
                                _procFirstNotSignificantAccSampleSeqLen1[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (k = 0; k < 3; k++)
                                _procFirstSignificantAccSampleIndex1[i, k] = j;
                        }
                        j++;
                    }
                    if (found)
                    {
                        // Every axis reads its value at the shared index. Axes 1 and 2 are taken
                        // as they stand, even if one of them equals 100000F at that scan.
                        for (k = 0; k < 3; k++)
                            _procFirstSignificantAccSampleValue1[i, k] =
                                _procBuffAccelerometerSamples1[i, k, _procFirstSignificantAccSampleIndex1[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        // When no scan is valid, the -1 index keeps this block out of every
                        // interpolation that needs its start. The value is taken from set 2's Last
                        // value, the block before, so a block with no valid data passes the
                        // earlier value forward. The gap length then equals ScanNumber.
                        for (k = 0; k < 3; k++)
                        {
                            _procFirstSignificantAccSampleIndex1[i, k] = -1;
                            _procFirstSignificantAccSampleValue1[i, k] = _procLastSignificantAccSampleValue2[i, k];
                        }
                    }

                    //
                    // Gyroscope
                    //
                    found = false;
                    // The gyroscope search repeats the accelerometer steps on its own array. A
                    // sensor can have a valid accelerometer start and no valid gyroscope start in
                    // the same block.
                    j = 0;
                    for (k = 0; k < 3; k++)
                    {
                        _procFirstSignificantGyroSampleValue1[i, k] = 0F;
                        _procFirstNotSignificantGyroSampleSeqLen1[i, k] = 0;
                    }
                    while (!found && j < _procBuffScanNumber1)
                    {
                        if (_procBuffGyroscopeSamples1[i, 0, j] == 100000F)
                        {
                            for (k = 0; k < 3; k++)
                                _procFirstNotSignificantGyroSampleSeqLen1[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (k = 0; k < 3; k++)
                                _procFirstSignificantGyroSampleIndex1[i, k] = j;
                        }
                        j++;
                    }
                    if (found)
                    {
                        for (k = 0; k < 3; k++)
                            _procFirstSignificantGyroSampleValue1[i, k] =
                                _procBuffGyroscopeSamples1[i, k, _procFirstSignificantGyroSampleIndex1[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        for (k = 0; k < 3; k++)
                        {
                            _procFirstSignificantGyroSampleIndex1[i, k] = -1;
                            _procFirstSignificantGyroSampleValue1[i, k] = _procLastSignificantGyroSampleValue2[i, k];
                        }
                    }

                    //
                    // Magnetometer
                    //
                    found = false;
                    // The magnetometer search repeats the same steps, with its own fallback to set
                    // 2's Last magnetometer value.
                    j = 0;
                    for (k = 0; k < 3; k++)
                    {
                        _procFirstSignificantMagSampleValue1[i, k] = 0F;
                        _procFirstNotSignificantMagSampleSeqLen1[i, k] = 0;
                    }
                    while (!found && j < _procBuffScanNumber1)
                    {
                        if (_procBuffMagnetometerSamples1[i, 0, j] == 100000F)
                        {
                            for (k = 0; k < 3; k++)
                                _procFirstNotSignificantMagSampleSeqLen1[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (k = 0; k < 3; k++)
                                _procFirstSignificantMagSampleIndex1[i, k] = j;
                        }
                        j++;
                    }
                    if (found)
                    {
                        for (k = 0; k < 3; k++)
                            _procFirstSignificantMagSampleValue1[i, k] =
                                _procBuffMagnetometerSamples1[i, k, _procFirstSignificantMagSampleIndex1[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        for (k = 0; k < 3; k++)
                        {
                            _procFirstSignificantMagSampleIndex1[i, k] = -1;
                            _procFirstSignificantMagSampleValue1[i, k] = _procLastSignificantMagSampleValue2[i, k];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find the last significant sample in the first buffer.
        /// </summary>
        private void FindLastSignificantSample1()
        {
            // Mirror of the forward search, scanning set 1 backward from index ScanNumber - 1. The
            // trailing gap length counts the invalid scans at the end. Example: ScanNumber 100, a
            // valid axis-0 value at 97 and 100000F at 98 and 99 give index 97 and gap length 2.
            for (int i = 0; i < 16; i++)
            {
                if (_dataTransfer._sensorType[i] == SensorMode.INERTIAL_SENSOR)
                {
                    //
                    // Accelerometer
                    //
                    bool found = false;
                    // With ScanNumber 0 the loop does not run. The index becomes -1 and the gap
                    // length stays 0.
                    int j = _procBuffScanNumber1 - 1;
                    for (int k = 0; k < 3; k++)
                    {
                        _procLastSignificantAccSampleValue1[i, k] = 0F;
                        _procLastNotSignificantAccSampleSeqLen1[i, k] = 0;
                    }
                    while (!found && j >= 0)
                    {
                        if (_procBuffAccelerometerSamples1[i, 0, j] == 100000F)
                        {
                            for (int k = 0; k < 3; k++)
                                _procLastNotSignificantAccSampleSeqLen1[i, k]++;
                        }
                        else
                        {
                            // The first valid scan met from the end is the last valid scan of the
                            // block, and the search stops there.
                            found = true;
                            for (int k = 0; k < 3; k++)
                                _procLastSignificantAccSampleIndex1[i, k] = j;
                        }
                        j--;
                    }
                    if (found)
                    {
                        for (int k = 0; k < 3; k++)
                            _procLastSignificantAccSampleValue1[i, k] =
                                _procBuffAccelerometerSamples1[i, k, _procLastSignificantAccSampleIndex1[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        // When no scan is valid, the value falls back to set 1's own First value.
                        // That value came from the block before when nothing was valid, so an
                        // all-invalid block relays the older value to the next block's fallback.
                        // This works because FindFirstSignificantSample1 ran on this same block on
                        // the previous call.
                        for (int k = 0; k < 3; k++)
                        {
                            _procLastSignificantAccSampleIndex1[i, k] = -1;
                            _procLastSignificantAccSampleValue1[i, k] = _procFirstSignificantAccSampleValue1[i, k];
                        }
                    }

                    //
                    // Gyroscope
                    //
                    found = false;
                    // The gyroscope backward search follows the accelerometer one, with the same
                    // -1 and fallback rules.
                    j = _procBuffScanNumber1 - 1;
                    for (int k = 0; k < 3; k++)
                    {
                        _procLastSignificantGyroSampleValue1[i, k] = 0F;
                        _procLastNotSignificantGyroSampleSeqLen1[i, k] = 0;
                    }
                    while (!found && j >= 0)
                    {
                        if (_procBuffGyroscopeSamples1[i, 0, j] == 100000F)
                        {
                            for (int k = 0; k < 3; k++)
                                _procLastNotSignificantGyroSampleSeqLen1[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (int k = 0; k < 3; k++)
                                _procLastSignificantGyroSampleIndex1[i, k] = j;
                        }
                        j--;
                    }
                    if (found)
                    {
                        for (int k = 0; k < 3; k++)
                            _procLastSignificantGyroSampleValue1[i, k] =
                                _procBuffGyroscopeSamples1[i, k, _procLastSignificantGyroSampleIndex1[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            _procLastSignificantGyroSampleIndex1[i, k] = -1;
                            _procLastSignificantGyroSampleValue1[i, k] = _procFirstSignificantGyroSampleValue1[i, k];
                        }
                    }

                    //
                    // Magnetometer
                    //
                    found = false;
                    // The magnetometer backward search follows the accelerometer one, with the
                    // same -1 and fallback rules.
                    j = _procBuffScanNumber1 - 1;
                    for (int k = 0; k < 3; k++)
                    {
                        _procLastSignificantMagSampleValue1[i, k] = 0F;
                        _procLastNotSignificantMagSampleSeqLen1[i, k] = 0;
                    }
                    while (!found && j >= 0)
                    {
                        if (_procBuffMagnetometerSamples1[i, 0, j] == 100000F)
                        {
                            for (int k = 0; k < 3; k++)
                                _procLastNotSignificantMagSampleSeqLen1[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (int k = 0; k < 3; k++)
                                _procLastSignificantMagSampleIndex1[i, k] = j;
                        }
                        j--;
                    }
                    if (found)
                    {
                        for (int k = 0; k < 3; k++)
                            _procLastSignificantMagSampleValue1[i, k] =
                                _procBuffMagnetometerSamples1[i, k, _procLastSignificantMagSampleIndex1[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            _procLastSignificantMagSampleIndex1[i, k] = -1;
                            _procLastSignificantMagSampleValue1[i, k] = _procFirstSignificantMagSampleValue1[i, k];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find the first significant sample in the second buffer.
        /// </summary>
        private void FindFirstSignificantSample2()
        {
            // Same as FindFirstSignificantSample1, but over set 2, with its fallback taken from
            // set 1's Last values. ProcessData calls it right after FindLastSignificantSample1 in
            // the same call, so that fallback is current.
            for (int i = 0; i < 16; i++)
            {
                if (_dataTransfer._sensorType[i] == SensorMode.INERTIAL_SENSOR)
                {
                    //
                    // Accelerometer
                    //
                    bool found = false;
                    int j = 0;
                    int k;
                    for (k = 0; k < 3; k++)
                    {
                        _procFirstSignificantAccSampleValue2[i, k] = 0F;
                        _procFirstNotSignificantAccSampleSeqLen2[i, k] = 0;
                    }
                    while (!found && j < _procBuffScanNumber2)
                    {
                        if (_procBuffAccelerometerSamples2[i, 0, j] == 100000F)
                        {
                            for (k = 0; k < 3; k++)
                                _procFirstNotSignificantAccSampleSeqLen2[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (k = 0; k < 3; k++)
                                _procFirstSignificantAccSampleIndex2[i, k] = j;
                        }
                        j++;
                    }
                    if (found)
                    {
                        for (k = 0; k < 3; k++)
                            _procFirstSignificantAccSampleValue2[i, k] =
                                _procBuffAccelerometerSamples2[i, k, _procFirstSignificantAccSampleIndex2[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        // With no valid scan, the index is -1 and the value is set 1's last valid
                        // value, or whatever set 1 itself carried.
                        for (k = 0; k < 3; k++)
                        {
                            _procFirstSignificantAccSampleIndex2[i, k] = -1;
                            _procFirstSignificantAccSampleValue2[i, k] = _procLastSignificantAccSampleValue1[i, k];
                        }
                    }

                    //
                    // Gyroscope
                    //
                    found = false;
                    j = 0;
                    for (k = 0; k < 3; k++)
                    {
                        _procFirstSignificantGyroSampleValue2[i, k] = 0F;
                        _procFirstNotSignificantGyroSampleSeqLen2[i, k] = 0;
                    }
                    while (!found && j < _procBuffScanNumber2)
                    {
                        if (_procBuffGyroscopeSamples2[i, 0, j] == 100000F)
                        {
                            for (k = 0; k < 3; k++)
                                _procFirstNotSignificantGyroSampleSeqLen2[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (k = 0; k < 3; k++)
                                _procFirstSignificantGyroSampleIndex2[i, k] = j;
                        }
                        j++;
                    }
                    if (found)
                    {
                        for (k = 0; k < 3; k++)
                            _procFirstSignificantGyroSampleValue2[i, k] =
                                _procBuffGyroscopeSamples2[i, k, _procFirstSignificantGyroSampleIndex2[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        for (k = 0; k < 3; k++)
                        {
                            _procFirstSignificantGyroSampleIndex2[i, k] = -1;
                            _procFirstSignificantGyroSampleValue2[i, k] = _procLastSignificantGyroSampleValue1[i, k];
                        }
                    }

                    //
                    // Magnetometer
                    //
                    found = false;
                    j = 0;
                    for (k = 0; k < 3; k++)
                    {
                        _procFirstSignificantMagSampleValue2[i, k] = 0F;
                        _procFirstNotSignificantMagSampleSeqLen2[i, k] = 0;
                    }
                    while (!found && j < _procBuffScanNumber2)
                    {
                        if (_procBuffMagnetometerSamples2[i, 0, j] == 100000F)
                        {
                            for (k = 0; k < 3; k++)
                                _procFirstNotSignificantMagSampleSeqLen2[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (k = 0; k < 3; k++)
                                _procFirstSignificantMagSampleIndex2[i, k] = j;
                        }
                        j++;
                    }
                    if (found)
                    {
                        for (k = 0; k < 3; k++)
                            _procFirstSignificantMagSampleValue2[i, k] =
                                _procBuffMagnetometerSamples2[i, k, _procFirstSignificantMagSampleIndex2[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        for (k = 0; k < 3; k++)
                        {
                            _procFirstSignificantMagSampleIndex2[i, k] = -1;
                            _procFirstSignificantMagSampleValue2[i, k] = _procLastSignificantMagSampleValue1[i, k];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find the last significant sample in the second buffer.
        /// </summary>
        private void FindLastSignificantSample2()
        {
            // Backward search over set 2, the mirror of FindLastSignificantSample1. Its fallback
            // is set 2's own First value, which was found on the previous call when set 2 was the
            // newer block.
            for (int i = 0; i < 16; i++)
            {
                if (_dataTransfer._sensorType[i] == SensorMode.INERTIAL_SENSOR)
                {
                    //
                    // Accelerometer
                    //
                    bool found = false;
                    // With ScanNumber 0 the loop does not run. The index becomes -1 and the gap
                    // length stays 0, as for set 1.
                    int j = _procBuffScanNumber2 - 1;
                    for (int k = 0; k < 3; k++)
                    {
                        _procLastSignificantAccSampleValue2[i, k] = 0F;
                        _procLastNotSignificantAccSampleSeqLen2[i, k] = 0;
                    }
                    while (!found && j >= 0)
                    {
                        if (_procBuffAccelerometerSamples2[i, 0, j] == 100000F)
                        {
                            for (int k = 0; k < 3; k++)
                                _procLastNotSignificantAccSampleSeqLen2[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (int k = 0; k < 3; k++)
                                _procLastSignificantAccSampleIndex2[i, k] = j;
                        }
                        j--;
                    }
                    if (found)
                    {
                        for (int k = 0; k < 3; k++)
                            _procLastSignificantAccSampleValue2[i, k] =
                                _procBuffAccelerometerSamples2[i, k, _procLastSignificantAccSampleIndex2[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            _procLastSignificantAccSampleIndex2[i, k] = -1;
                            _procLastSignificantAccSampleValue2[i, k] = _procFirstSignificantAccSampleValue2[i, k];
                        }
                    }

                    //
                    // Gyroscope
                    //
                    found = false;
                    j = _procBuffScanNumber2 - 1;
                    for (int k = 0; k < 3; k++)
                    {
                        _procLastSignificantGyroSampleValue2[i, k] = 0F;
                        _procLastNotSignificantGyroSampleSeqLen2[i, k] = 0;
                    }
                    while (!found && j >= 0)
                    {
                        if (_procBuffGyroscopeSamples2[i, 0, j] == 100000F)
                        {
                            for (int k = 0; k < 3; k++)
                                _procLastNotSignificantGyroSampleSeqLen2[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (int k = 0; k < 3; k++)
                                _procLastSignificantGyroSampleIndex2[i, k] = j;
                        }
                        j--;
                    }
                    if (found)
                    {
                        for (int k = 0; k < 3; k++)
                            _procLastSignificantGyroSampleValue2[i, k] =
                                _procBuffGyroscopeSamples2[i, k, _procLastSignificantGyroSampleIndex2[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            _procLastSignificantGyroSampleIndex2[i, k] = -1;
                            _procLastSignificantGyroSampleValue2[i, k] = _procFirstSignificantGyroSampleValue2[i, k];
                        }
                    }

                    //
                    // Magnetometer
                    //
                    found = false;
                    j = _procBuffScanNumber2 - 1;
                    for (int k = 0; k < 3; k++)
                    {
                        _procLastSignificantMagSampleValue2[i, k] = 0F;
                        _procLastNotSignificantMagSampleSeqLen2[i, k] = 0;
                    }
                    while (!found && j >= 0)
                    {
                        if (_procBuffMagnetometerSamples2[i, 0, j] == 100000F)
                        {
                            for (int k = 0; k < 3; k++)
                                _procLastNotSignificantMagSampleSeqLen2[i, k]++;
                        }
                        else
                        {
                            found = true;
                            for (int k = 0; k < 3; k++)
                                _procLastSignificantMagSampleIndex2[i, k] = j;
                        }
                        j--;
                    }
                    if (found)
                    {
                        for (int k = 0; k < 3; k++)
                            _procLastSignificantMagSampleValue2[i, k] =
                                _procBuffMagnetometerSamples2[i, k, _procLastSignificantMagSampleIndex2[i, k]];
                    }
                    else // it means all samples are not significant
                    {
                        for (int k = 0; k < 3; k++)
                        {
                            _procLastSignificantMagSampleIndex2[i, k] = -1;
                            _procLastSignificantMagSampleValue2[i, k] = _procFirstSignificantMagSampleValue2[i, k];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interpolate last significant sample in the first buffer and first significant sample in the second buffer.
        /// </summary>
        private void InterpolateLastSeq1AndFirstSeq2()
        {
            // Bridges the invalid run that spans the end of set 1 and the start of set 2 with one
            // straight line, from set 1's last valid sample to set 2's first. It writes into both
            // sets. Example: set 1 has ScanNumber 100, a last valid value of 2.0 at 97 and gap 2,
            // and set 2 has a first valid value of 6.0 at 1 and gap 1. The step is 4.0 / 4 = 1.0,
            // giving set 1[98] = 3.0, set 1[99] = 4.0 and set 2[0] = 5.0.
            for (int i = 0; i < 16; i++)
            {
                if (_dataTransfer._sensorType[i] == SensorMode.INERTIAL_SENSOR)
                {
                    // Each axis is bridged on its own. When either side's index is -1, nothing is
                    // written and that gap keeps its 100000F values.
                    for (int j = 0; j < 3; j++)
                    {
                        //
                        // Accelerometer
                        //
                        if (_procLastSignificantAccSampleIndex1[i, j] != -1 &&
                            _procFirstSignificantAccSampleIndex2[i, j] != -1)
                        {
                            float increment =
                                _procFirstSignificantAccSampleValue2[i, j] -
                                _procLastSignificantAccSampleValue1[i, j];
                            // The divisor is the total number of missing scans plus one, which is
                            // the number of steps between the two known endpoints. It is at least
                            // 1, so this never divides by zero.
                            increment /=
                                _procLastNotSignificantAccSampleSeqLen1[i, j] +
                                _procFirstNotSignificantAccSampleSeqLen2[i, j] + 1;
                            // temp is the left endpoint, and each filled sample is temp +
                            // increment × mult. Because mult stops one short of the divisor, the
                            // last filled sample lies one step before the right endpoint and the
                            // valid samples themselves are never changed.
                            float temp = _procLastSignificantAccSampleValue1[i, j];
                            // mult keeps counting across both loops, so the line runs on without a
                            // break from buffer 1's tail into buffer 2's head.
                            int mult = 1;
                            // The first loop writes set 1 from just after its last valid index up
                            // to ScanNumber - 1.
                            for (int k = 0; k < _procLastNotSignificantAccSampleSeqLen1[i, j]; k++)
                            {
                                _procBuffAccelerometerSamples1[
                                    i, j, _procLastSignificantAccSampleIndex1[i, j] + 1 + k] =
                                    temp + increment * mult;
                                mult++;
                            }
                            // The second loop writes set 2 from index 0 up to just before its
                            // first valid index, carrying mult on from the first loop.
                            for (int k = 0; k < _procFirstNotSignificantAccSampleSeqLen2[i, j]; k++)
                            {
                                _procBuffAccelerometerSamples2[i, j, k] = temp + increment * mult;
                                mult++;
                            }
                        }

                        //
                        // Gyroscope
                        //
                        if (_procLastSignificantGyroSampleIndex1[i, j] != -1 &&
                            _procFirstSignificantGyroSampleIndex2[i, j] != -1)
                        {
                            // The gyroscope bridge uses the same formula with its own gap lengths.
                            // Its endpoints can differ from the accelerometer's because each array
                            // was searched separately.
                            float increment =
                                _procFirstSignificantGyroSampleValue2[i, j] -
                                _procLastSignificantGyroSampleValue1[i, j];
                            increment /=
                                _procLastNotSignificantGyroSampleSeqLen1[i, j] +
                                _procFirstNotSignificantGyroSampleSeqLen2[i, j] + 1;
                            float temp = _procLastSignificantGyroSampleValue1[i, j];
                            int mult = 1;
                            for (int k = 0; k < _procLastNotSignificantGyroSampleSeqLen1[i, j]; k++)
                            {
                                _procBuffGyroscopeSamples1[
                                    i, j, _procLastSignificantGyroSampleIndex1[i, j] + 1 + k] =
                                    temp + increment * mult;
                                mult++;
                            }
                            for (int k = 0; k < _procFirstNotSignificantGyroSampleSeqLen2[i, j]; k++)
                            {
                                _procBuffGyroscopeSamples2[i, j, k] = temp + increment * mult;
                                mult++;
                            }
                        }

                        //
                        // Magnetometer
                        //
                        if (_procLastSignificantMagSampleIndex1[i, j] != -1 &&
                            _procFirstSignificantMagSampleIndex2[i, j] != -1)
                        {
                            // The magnetometer bridge uses the same formula.
                            float increment =
                                _procFirstSignificantMagSampleValue2[i, j] -
                                _procLastSignificantMagSampleValue1[i, j];
                            increment /=
                                _procLastNotSignificantMagSampleSeqLen1[i, j] +
                                _procFirstNotSignificantMagSampleSeqLen2[i, j] + 1;
                            float temp = _procLastSignificantMagSampleValue1[i, j];
                            int mult = 1;
                            for (int k = 0; k < _procLastNotSignificantMagSampleSeqLen1[i, j]; k++)
                            {
                                _procBuffMagnetometerSamples1[
                                    i, j, _procLastSignificantMagSampleIndex1[i, j] + 1 + k] =
                                    temp + increment * mult;
                                mult++;
                            }
                            for (int k = 0; k < _procFirstNotSignificantMagSampleSeqLen2[i, j]; k++)
                            {
                                _procBuffMagnetometerSamples2[i, j, k] = temp + increment * mult;
                                mult++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interpolate last significant sample in the second buffer and first significant sample in the first buffer.
        /// </summary>
        private void InterpolateLastSeq2AndFirstSeq1()
        {
            // The same bridge in the other direction, from set 2's tail into set 1's head.
            // ProcessData uses it when set 1 holds the newer block and set 2 the older one.
            for (int i = 0; i < 16; i++)
            {
                if (_dataTransfer._sensorType[i] == SensorMode.INERTIAL_SENSOR)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        //
                        // Accelerometer
                        //
                        if (_procLastSignificantAccSampleIndex2[i, j] != -1 &&
                            _procFirstSignificantAccSampleIndex1[i, j] != -1)
                        {
                            // The step is the rise from set 2's last valid value to set 1's first,
                            // spread over both gap lengths plus one.
                            float increment =
                                _procFirstSignificantAccSampleValue1[i, j] -
                                _procLastSignificantAccSampleValue2[i, j];
                            increment /=
                                _procLastNotSignificantAccSampleSeqLen2[i, j] +
                                _procFirstNotSignificantAccSampleSeqLen1[i, j] + 1;
                            float temp = _procLastSignificantAccSampleValue2[i, j];
                            int mult = 1;
                            // Set 2's tail is written first, then set 1's head from index 0, so
                            // the values rise or fall evenly across the boundary.
                            for (int k = 0; k < _procLastNotSignificantAccSampleSeqLen2[i, j]; k++)
                            {
                                _procBuffAccelerometerSamples2[
                                    i, j, _procLastSignificantAccSampleIndex2[i, j] + 1 + k] =
                                    temp + increment * mult;
                                mult++;
                            }
                            for (int k = 0; k < _procFirstNotSignificantAccSampleSeqLen1[i, j]; k++)
                            {
                                _procBuffAccelerometerSamples1[i, j, k] = temp + increment * mult;
                                mult++;
                            }
                        }

                        //
                        // Gyroscope
                        //
                        if (_procLastSignificantGyroSampleIndex2[i, j] != -1 &&
                            _procFirstSignificantGyroSampleIndex1[i, j] != -1)
                        {
                            // The gyroscope bridge runs the same way, under its own -1 checks.
                            float increment =
                                _procFirstSignificantGyroSampleValue1[i, j] -
                                _procLastSignificantGyroSampleValue2[i, j];
                            increment /=
                                _procLastNotSignificantGyroSampleSeqLen2[i, j] +
                                _procFirstNotSignificantGyroSampleSeqLen1[i, j] + 1;
                            float temp = _procLastSignificantGyroSampleValue2[i, j];
                            int mult = 1;
                            for (int k = 0; k < _procLastNotSignificantGyroSampleSeqLen2[i, j]; k++)
                            {
                                _procBuffGyroscopeSamples2[
                                    i, j, _procLastSignificantGyroSampleIndex2[i, j] + 1 + k] =
                                    temp + increment * mult;
                                mult++;
                            }
                            for (int k = 0; k < _procFirstNotSignificantGyroSampleSeqLen1[i, j]; k++)
                            {
                                _procBuffGyroscopeSamples1[i, j, k] = temp + increment * mult;
                                mult++;
                            }
                        }

                        //
                        // Magnetometer
                        //
                        if (_procLastSignificantMagSampleIndex2[i, j] != -1 &&
                            _procFirstSignificantMagSampleIndex1[i, j] != -1)
                        {
                            // The magnetometer bridge runs the same way, under its own -1 checks.
                            float increment =
                                _procFirstSignificantMagSampleValue1[i, j] -
                                _procLastSignificantMagSampleValue2[i, j];
                            increment /=
                                _procLastNotSignificantMagSampleSeqLen2[i, j] +
                                _procFirstNotSignificantMagSampleSeqLen1[i, j] + 1;
                            float temp = _procLastSignificantMagSampleValue2[i, j];
                            int mult = 1;
                            for (int k = 0; k < _procLastNotSignificantMagSampleSeqLen2[i, j]; k++)
                            {
                                _procBuffMagnetometerSamples2[
                                    i, j, _procLastSignificantMagSampleIndex2[i, j] + 1 + k] =
                                    temp + increment * mult;
                                mult++;
                            }
                            for (int k = 0; k < _procFirstNotSignificantMagSampleSeqLen1[i, j]; k++)
                            {
                                _procBuffMagnetometerSamples1[i, j, k] = temp + increment * mult;
                                mult++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interpolate significant samples in the first buffer.
        /// </summary>
        private void Interpolate1()
        {
            // Fills the gaps inside set 1 that lie between its first and last valid samples.
            // Unlike the searches, which test axis 0 only, this scan tests each axis j on its own,
            // so an axis can have its own gaps filled. Runs before the first valid index or after
            // the last one are left to the boundary fills.
            for (int i = 0; i < 16; i++)
            {
                if (_dataTransfer._sensorType[i] == SensorMode.INERTIAL_SENSOR)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        //
                        // Accelerometer
                        //
                        if (_procLastSignificantAccSampleIndex1[i, j] != -1 &&
                            _procFirstSignificantAccSampleIndex1[i, j] != -1)
                        {
                            float temp = _procFirstSignificantAccSampleValue1[i, j];
                            int k = _procFirstSignificantAccSampleIndex1[i, j] + 1;
                            int start = _procFirstSignificantAccSampleIndex1[i, j] + 1;
                            int nonSignificant = 0;
                            // The scan stops at the last valid index, so a missing run is only
                            // written once a valid sample closes it.
                            while (k <= _procLastSignificantAccSampleIndex1[i, j])
                            {
                                // Example: temp is 1.0 at first valid index 2, samples 3 and 4 are
                                // 100000F, and sample 5 is 4.0. At k = 5 the step is (4.0 - 1.0) /
                                // 3 = 1.0, so samples 3 and 4 become 2.0 and 3.0.
                                if (_procBuffAccelerometerSamples1[i, j, k] == 100000F)
                                {
                                    nonSignificant++;
                                }
                                else
                                {
                                    float increment =
                                        _procBuffAccelerometerSamples1[i, j, k] - temp;
                                    // nonSignificant + 1 is at least 1. When two valid samples sit
                                    // side by side, the inner loop writes nothing and only temp
                                    // and start move on.
                                    increment /= nonSignificant + 1;
                                    for (int n = 0; n < nonSignificant; n++)
                                        _procBuffAccelerometerSamples1[i, j, start + n] =
                                            temp + increment * (n + 1);
                                    // The sample just reached becomes the left endpoint of the
                                    // next gap.
                                    temp = _procBuffAccelerometerSamples1[i, j, k];
                                    start = k + 1;
                                    nonSignificant = 0;
                                }
                                k++;
                            }
                        }

                        //
                        // Gyroscope
                        //
                        if (_procLastSignificantGyroSampleIndex1[i, j] != -1 &&
                            _procFirstSignificantGyroSampleIndex1[i, j] != -1)
                        {
                            // The gyroscope inner fill runs the same way, bounded by the
                            // gyroscope's first and last valid indices.
                            float temp = _procFirstSignificantGyroSampleValue1[i, j];
                            int k = _procFirstSignificantGyroSampleIndex1[i, j] + 1;
                            int start = _procFirstSignificantGyroSampleIndex1[i, j] + 1;
                            int nonSignificant = 0;
                            while (k <= _procLastSignificantGyroSampleIndex1[i, j])
                            {
                                if (_procBuffGyroscopeSamples1[i, j, k] == 100000F)
                                {
                                    nonSignificant++;
                                }
                                else
                                {
                                    float increment =
                                        _procBuffGyroscopeSamples1[i, j, k] - temp;
                                    increment /= nonSignificant + 1;
                                    for (int n = 0; n < nonSignificant; n++)
                                        _procBuffGyroscopeSamples1[i, j, start + n] =
                                            temp + increment * (n + 1);
                                    temp = _procBuffGyroscopeSamples1[i, j, k];
                                    start = k + 1;
                                    nonSignificant = 0;
                                }
                                k++;
                            }
                        }

                        //
                        // Magnetometer
                        //
                        if (_procLastSignificantMagSampleIndex1[i, j] != -1 &&
                            _procFirstSignificantMagSampleIndex1[i, j] != -1)
                        {
                            // The magnetometer inner fill runs the same way, bounded by the
                            // magnetometer's first and last valid indices.
                            float temp = _procFirstSignificantMagSampleValue1[i, j];
                            int k = _procFirstSignificantMagSampleIndex1[i, j] + 1;
                            int start = _procFirstSignificantMagSampleIndex1[i, j] + 1;
                            int nonSignificant = 0;
                            while (k <= _procLastSignificantMagSampleIndex1[i, j])
                            {
                                if (_procBuffMagnetometerSamples1[i, j, k] == 100000F)
                                {
                                    nonSignificant++;
                                }
                                else
                                {
                                    float increment =
                                        _procBuffMagnetometerSamples1[i, j, k] - temp;
                                    increment /= nonSignificant + 1;
                                    for (int n = 0; n < nonSignificant; n++)
                                        _procBuffMagnetometerSamples1[i, j, start + n] =
                                            temp + increment * (n + 1);
                                    temp = _procBuffMagnetometerSamples1[i, j, k];
                                    start = k + 1;
                                    nonSignificant = 0;
                                }
                                k++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interpolate significant samples in the second buffer.
        /// </summary>
        private void Interpolate2()
        {
            // Same inner fill over set 2. ProcessData calls it when set 2 is the older block about
            // to be returned.
            for (int i = 0; i < 16; i++)
            {
                if (_dataTransfer._sensorType[i] == SensorMode.INERTIAL_SENSOR)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        //
                        // Accelerometer
                        //
                        if (_procLastSignificantAccSampleIndex2[i, j] != -1 &&
                            _procFirstSignificantAccSampleIndex2[i, j] != -1)
                        {
                            // The fill starts at set 2's stored First value and index, and the
                            // scan runs up to set 2's Last index.
                            float temp = _procFirstSignificantAccSampleValue2[i, j];
                            int k = _procFirstSignificantAccSampleIndex2[i, j] + 1;
                            int start = _procFirstSignificantAccSampleIndex2[i, j] + 1;
                            int nonSignificant = 0;
                            while (k <= _procLastSignificantAccSampleIndex2[i, j])
                            {
                                if (_procBuffAccelerometerSamples2[i, j, k] == 100000F)
                                {
                                    nonSignificant++;
                                }
                                else
                                {
                                    float increment =
                                        _procBuffAccelerometerSamples2[i, j, k] - temp;
                                    increment /= nonSignificant + 1;
                                    for (int n = 0; n < nonSignificant; n++)
                                        _procBuffAccelerometerSamples2[i, j, start + n] =
                                            temp + increment * (n + 1);
                                    temp = _procBuffAccelerometerSamples2[i, j, k];
                                    start = k + 1;
                                    nonSignificant = 0;
                                }
                                k++;
                            }
                        }

                        //
                        // Gyroscope
                        //
                        if (_procLastSignificantGyroSampleIndex2[i, j] != -1 &&
                            _procFirstSignificantGyroSampleIndex2[i, j] != -1)
                        {
                            // The gyroscope inner fill for set 2 runs the same way.
                            float temp = _procFirstSignificantGyroSampleValue2[i, j];
                            int k = _procFirstSignificantGyroSampleIndex2[i, j] + 1;
                            int start = _procFirstSignificantGyroSampleIndex2[i, j] + 1;
                            int nonSignificant = 0;
                            while (k <= _procLastSignificantGyroSampleIndex2[i, j])
                            {
                                if (_procBuffGyroscopeSamples2[i, j, k] == 100000F)
                                {
                                    nonSignificant++;
                                }
                                else
                                {
                                    float increment =
                                        _procBuffGyroscopeSamples2[i, j, k] - temp;
                                    increment /= nonSignificant + 1;
                                    for (int n = 0; n < nonSignificant; n++)
                                        _procBuffGyroscopeSamples2[i, j, start + n] =
                                            temp + increment * (n + 1);
                                    temp = _procBuffGyroscopeSamples2[i, j, k];
                                    start = k + 1;
                                    nonSignificant = 0;
                                }
                                k++;
                            }
                        }

                        //
                        // Magnetometer
                        //
                        if (_procLastSignificantMagSampleIndex2[i, j] != -1 &&
                            _procFirstSignificantMagSampleIndex2[i, j] != -1)
                        {
                            // The magnetometer inner fill for set 2 runs the same way.
                            float temp = _procFirstSignificantMagSampleValue2[i, j];
                            int k = _procFirstSignificantMagSampleIndex2[i, j] + 1;
                            int start = _procFirstSignificantMagSampleIndex2[i, j] + 1;
                            int nonSignificant = 0;
                            while (k <= _procLastSignificantMagSampleIndex2[i, j])
                            {
                                if (_procBuffMagnetometerSamples2[i, j, k] == 100000F)
                                {
                                    nonSignificant++;
                                }
                                else
                                {
                                    float increment =
                                        _procBuffMagnetometerSamples2[i, j, k] - temp;
                                    increment /= nonSignificant + 1;
                                    for (int n = 0; n < nonSignificant; n++)
                                        _procBuffMagnetometerSamples2[i, j, start + n] =
                                            temp + increment * (n + 1);
                                    temp = _procBuffMagnetometerSamples2[i, j, k];
                                    start = k + 1;
                                    nonSignificant = 0;
                                }
                                k++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find separator sequence in the first buffer
        /// </summary>
        private void FindSeparatorSeq1()
        {
            // Only does something if it is a logging communication
            if (_dataTransfer._sensorType[0] == SensorMode.INERTIAL_SENSOR)
            {
                // The gate checks only sensor 0's mode, because only channel 0 of sensor 0 is
                // searched and blanked.
                for (int j = 0; j < _procBuffScanNumber1; j++)
                {
                    // Each scan of set 1 is handled in one of three ways, in this order: skipped
                    // while _nopScanCounter is above 0, zeroed while _separatorScanCounter is
                    // above 0, otherwise passed to PMemoryMarkerFinder. Both counters are fields,
                    // so a run reaching this block's end goes on in the next block.
                    if (_nopScanCounter > 0)
                    {
                        // Jump the counter;
                        _nopScanCounter--;
                    }
                    else
                    {
                        // Zeroed scans are not passed to the marker finder. The scan that brings
                        // the counter to 0 is still zeroed, and the search resumes on the scan
                        // after it.
                        if (_separatorScanCounter > 0)
                        {
                            // Put the sample to 0
                            _procBuffEmgSamples1[0, j] = 0F;

                            // Decrement counter
                            _separatorScanCounter--;
                        }
                        else
                        {
                            // The float sample is cast to ushort before matching, so any
                            // fractional part is dropped.
                            ushort emgChannelSample = (ushort)_procBuffEmgSamples1[0, j];

                            // inserts new value in the separator sequence
                            if (PMemoryMarkerFinder.InsertNewValue(emgChannelSample))
                            {
                                // After the first marker is found, one of two fixed spacings is
                                // used, depending on whether SyncCombined is available. With it,
                                // 111 scans are skipped unchanged. Without it, 5 scans are skipped
                                // and then 2235 scans are zeroed.
                                if (_isFirstSeparatorSequence)
                                {
                                    // If it is the first separator sequence found, it is not useful
                                    _procBuffEmgSamples1[0, j] = 0F;

                                    // Set the value of the flag to false
                                    _isFirstSeparatorSequence = false;

                                    // This branch runs when InsertNewValue returns true and no
                                    // earlier marker has been found. SyncCombined is checked at
                                    // that moment on the device, not at construction.
                                    if (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SyncCombined))
                                    {
                                        // expect an empty space of 0 samples _separatorScanCounter
                                        _separatorScanCounter = 0;

                                        // expect an empty space of 111 samples
                                        _nopScanCounter = 111;
                                    }
                                    else
                                    {
                                        // expect an empty space of 2235 samples
                                        _separatorScanCounter = 2235;

                                        // expect an empty space of 5 samples
                                        _nopScanCounter = 5;
                                    }
                                }
                                else
                                {
                                    // it has found a separator sequence then...

                                    // resolve how many scan packets were lost within the separator sequence
                                    if (j > 3) // there is no need to modify another buffer
                                    {
                                        // Clean the separator sequence into the data
                                        _procBuffEmgSamples1[0, j] = 0F;
                                        // For every marker after the first, five samples are
                                        // zeroed: the current scan and the 4 before it. Here j is
                                        // at least 4, so all five lie in set 1.
                                        _procBuffEmgSamples1[0, j - 1] = 0F;
                                        _procBuffEmgSamples1[0, j - 2] = 0F;
                                        _procBuffEmgSamples1[0, j - 3] = 0F;
                                        _procBuffEmgSamples1[0, j - 4] = 0F;
                                    }
                                    else if (j == 3) // there are bytes used from the PREVIOUS buffer 
                                    {
                                        // With j at 3, four samples in set 1 (indices 3 to 0) and
                                        // the last sample of set 2, the older block still held,
                                        // are zeroed, five in all.
                                        _procBuffEmgSamples1[0, j] = 0F;
                                        _procBuffEmgSamples1[0, j - 1] = 0F;
                                        _procBuffEmgSamples1[0, j - 2] = 0F;
                                        _procBuffEmgSamples1[0, j - 3] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 1] = 0F;
                                    }
                                    else if (j == 2) // there are bytes used from the PREVIOUS buffer
                                    {
                                        // With j at 2, three samples in set 1 and the last two of
                                        // set 2 are zeroed.
                                        _procBuffEmgSamples1[0, j] = 0F;
                                        _procBuffEmgSamples1[0, j - 1] = 0F;
                                        _procBuffEmgSamples1[0, j - 2] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 1] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 2] = 0F;
                                    }
                                    else if (j == 1) // there are bytes used from the PREVIOUS buffer
                                    {
                                        // With j at 1, two samples in set 1 and the last three of
                                        // set 2 are zeroed.
                                        _procBuffEmgSamples1[0, j] = 0F;
                                        _procBuffEmgSamples1[0, j - 1] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 1] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 2] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 3] = 0F;
                                    }
                                    else // it means j==0 -> there are bytes used from the PREVIOUS buffer
                                    {
                                        // With j at 0, only set 1[0] and the last four of set 2
                                        // are zeroed. In every case _separatorScanCounter is then
                                        // set to 5936, so the next 5936 searched scans are zeroed
                                        // too, whichever block they fall in.
                                        _procBuffEmgSamples1[0, j] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 1] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 2] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 3] = 0F;
                                        _procBuffEmgSamples2[0, _procBuffScanNumber2 - 4] = 0F;
                                    }

                                    // expect an empty space of 5936 samples
                                    _separatorScanCounter = 5936;
                                }

                                // Clear the separator sequence findings
                                PMemoryMarkerFinder.Clear();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find separator sequence in the second buffer
        /// </summary>
        private void FindSeparatorSeq2()
        {
            // Only does something if it is a logging communication
            if (_dataTransfer._sensorType[0] == SensorMode.INERTIAL_SENSOR)
            {
                // Mirror of FindSeparatorSeq1 over set 2, used when set 2 is the newer block. The
                // counters, _isFirstSeparatorSequence and PMemoryMarkerFinder are shared with
                // FindSeparatorSeq1, so the search carries on across calls whichever set holds the
                // block.
                for (int j = 0; j < _procBuffScanNumber2; j++)
                {
                    if (_nopScanCounter > 0)
                    {
                        // Jump the counter;
                        _nopScanCounter--;
                    }
                    else
                    {
                        // Zeroing counts down here as in set 1. A run begun in set 1 on the
                        // previous call finishes in set 2.
                        if (_separatorScanCounter > 0)
                        {
                            // Put the sample to 0
                            _procBuffEmgSamples2[0, j] = 0F;

                            // Decrement counter
                            _separatorScanCounter--;
                        }
                        else
                        {
                            // The float sample is cast to ushort, as in FindSeparatorSeq1, before
                            // it is passed to the finder.
                            ushort emgChannelSample = (ushort)_procBuffEmgSamples2[0, j];

                            // inserts new value in the separator sequence
                            if (PMemoryMarkerFinder.InsertNewValue(emgChannelSample))
                            {
                                // Same first-marker handling: zero this sample, clear the flag,
                                // and set the skip and zeroing counts from SyncCombined.
                                if (_isFirstSeparatorSequence)
                                {
                                    // If it is the first separator sequence found, it is not useful
                                    _procBuffEmgSamples2[0, j] = 0F;

                                    // Set the value of the flag to false
                                    _isFirstSeparatorSequence = false;

                                    // The same two spacings as in FindSeparatorSeq1: 111 scans
                                    // skipped with SyncCombined, or else 5 skipped and then 2235
                                    // zeroed.
                                    if (_device._deviceConditionedFunctionalities.IsAvailable(ConditionedFunctionalities.SyncCombined))
                                    {
                                        // expect an empty space of 0 samples _separatorScanCounter
                                        _separatorScanCounter = 0;

                                        // expect an empty space of 111 samples
                                        _nopScanCounter = 111;
                                    }
                                    else
                                    {
                                        // expect an empty space of 2235 samples
                                        _separatorScanCounter = 2235;

                                        // expect an empty space of 5 samples
                                        _nopScanCounter = 5;
                                    }
                                }
                                else
                                {
                                    // it has found a separator sequence then...

                                    // resolve how many scan packets were lost within the separator sequence
                                    if (j > 3) // there is no need to modify another buffer
                                    {
                                        // Clean the separator sequence into the data
                                        _procBuffEmgSamples2[0, j] = 0F;
                                        // Here j is at least 4, so all five marker samples lie in
                                        // set 2.
                                        _procBuffEmgSamples2[0, j - 1] = 0F;
                                        _procBuffEmgSamples2[0, j - 2] = 0F;
                                        _procBuffEmgSamples2[0, j - 3] = 0F;
                                        _procBuffEmgSamples2[0, j - 4] = 0F;
                                    }
                                    else if (j == 3) // there are bytes used from the PREVIOUS buffer 
                                    {
                                        // With j at 3, the fifth sample comes from the end of set
                                        // 1, the older block.
                                        _procBuffEmgSamples2[0, j] = 0F;
                                        _procBuffEmgSamples2[0, j - 1] = 0F;
                                        _procBuffEmgSamples2[0, j - 2] = 0F;
                                        _procBuffEmgSamples2[0, j - 3] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 1] = 0F;
                                    }
                                    else if (j == 2) // there are bytes used from the PREVIOUS buffer
                                    {
                                        // With j at 2, the last two samples of set 1 are zeroed
                                        // along with three in set 2.
                                        _procBuffEmgSamples2[0, j] = 0F;
                                        _procBuffEmgSamples2[0, j - 1] = 0F;
                                        _procBuffEmgSamples2[0, j - 2] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 1] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 2] = 0F;
                                    }
                                    else if (j == 1) // there are bytes used from the PREVIOUS buffer
                                    {
                                        // With j at 1, the last three samples of set 1 are zeroed
                                        // along with two in set 2.
                                        _procBuffEmgSamples2[0, j] = 0F;
                                        _procBuffEmgSamples2[0, j - 1] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 1] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 2] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 3] = 0F;
                                    }
                                    else // it means j==0 -> there are bytes used from the PREVIOUS buffer
                                    {
                                        // With j at 0, set 2[0] and the last four samples of set 1
                                        // are zeroed, and the 5936-scan zeroing run then follows.
                                        _procBuffEmgSamples2[0, j] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 1] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 2] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 3] = 0F;
                                        _procBuffEmgSamples1[0, _procBuffScanNumber1 - 4] = 0F;
                                    }

                                    // expect an empty space of 5936 samples
                                    _separatorScanCounter = 5936;
                                }

                                // Clear the separator sequence findings
                                PMemoryMarkerFinder.Clear();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find the first significant sync sample in the first buffer.
        /// </summary>
        private void FindFirstSignificantSyncSample1()
        {
            // Forward search over set 1's sync samples for the first value not equal to -1000000F,
            // counting the skipped ones as the leading gap. It is the single-channel form of
            // FindFirstSignificantSample1 and has no sensor-mode check.
            bool found = false;
            int j = 0;
            _procFirstSignificantSyncSampleValue1 = 0F;
            _procFirstNotSignificantSyncSampleSeqLen1 = 0;
            while (!found && j < _procBuffScanNumber1)
            {
                if (_procBuffSyncSamples1[j] == -1000000F)
                {
                    _procFirstNotSignificantSyncSampleSeqLen1++;
                }
                else
                {
                    found = true;
                    _procFirstSignificantSyncSampleIndex1 = j;
                }
                j++;
            }
            if (found)
            {
                _procFirstSignificantSyncSampleValue1 = _procBuffSyncSamples1[_procFirstSignificantSyncSampleIndex1];
            }
            else // it means all samples are not significant
            {
                // When no sync sample is valid, the index is -1 and the value is set 2's Last sync
                // value, so an all-invalid block carries the older value forward.
                _procFirstSignificantSyncSampleIndex1 = -1;
                _procFirstSignificantSyncSampleValue1 = _procLastSignificantSyncSampleValue2;
            }
        }

        /// <summary>
        /// Find the last significant sync sample in the first buffer.
        /// </summary>
        private void FindLastSignificantSyncSample1()
        {
            // Backward search over set 1's sync samples. The trailing gap counts the -1000000F
            // values at the end, and with ScanNumber 0 the index becomes -1.
            bool found = false;
            int j = _procBuffScanNumber1 - 1;
            _procLastSignificantSyncSampleValue1 = 0F;
            _procLastNotSignificantSyncSampleSeqLen1 = 0;
            while (!found && j >= 0)
            {
                if (_procBuffSyncSamples1[j] == -1000000F)
                {
                    _procLastNotSignificantSyncSampleSeqLen1++;
                }
                else
                {
                    found = true;
                    _procLastSignificantSyncSampleIndex1 = j;
                }
                j--;
            }
            if (found)
            {
                _procLastSignificantSyncSampleValue1 = _procBuffSyncSamples1[_procLastSignificantSyncSampleIndex1];
            }
            else // it means all samples are not significant
            {
                // The fallback is set 1's own First sync value, set on the previous call when set
                // 1 was the newer block.
                _procLastSignificantSyncSampleIndex1 = -1;
                _procLastSignificantSyncSampleValue1 = _procFirstSignificantSyncSampleValue1;
            }
        }

        /// <summary>
        /// Interpolate last significant sync sample in the second buffer and first significant sync sample in the first buffer.
        /// </summary>
        private void InterpolateLastSyncSeq2AndFirstSyncSeq1()
        {
            // Bridges set 2's trailing sync gap and set 1's leading one with a straight line.
            // Example: set 2 has ScanNumber 50 and a last valid value of 10 at 48, and set 1 has a
            // first valid value of 13 at 1. The divisor is 1 + 1 + 1 = 3 and the step is 1, giving
            // set 2[49] = 11 and set 1[0] = 12.
            if (_procLastSignificantSyncSampleIndex2 != -1 &&
                _procFirstSignificantSyncSampleIndex1 != -1)
            {
                float increment =
                    _procFirstSignificantSyncSampleValue1 -
                    _procLastSignificantSyncSampleValue2;
                increment /=
                    _procLastNotSignificantSyncSampleSeqLen2 +
                    _procFirstNotSignificantSyncSampleSeqLen1 + 1;
                float temp = _procLastSignificantSyncSampleValue2;
                int mult = 1;
                // The first loop fills set 2 after its last valid index, and the second fills set
                // 1 from index 0, with mult carrying on between them.
                for (int k = 0; k < _procLastNotSignificantSyncSampleSeqLen2; k++)
                {
                    _procBuffSyncSamples2[_procLastSignificantSyncSampleIndex2 + 1 + k] =
                        temp + increment * mult;
                    mult++;
                }
                for (int k = 0; k < _procFirstNotSignificantSyncSampleSeqLen1; k++)
                {
                    _procBuffSyncSamples1[k] = temp + increment * mult;
                    mult++;
                }
            }
        }

        /// <summary>
        /// Interpolate significant sync samples in the first buffer.
        /// </summary>
        private void InterpolateSync1()
        {
            // Fills sync gaps inside set 1 between its first and last valid samples. Only exact
            // -1000000F values count as gaps, and each closed run is replaced by evenly spaced
            // values between its neighbours.
            if (_procLastSignificantSyncSampleIndex1 != -1 &&
                _procFirstSignificantSyncSampleIndex1 != -1)
            {
                float temp = _procFirstSignificantSyncSampleValue1;
                int k = _procFirstSignificantSyncSampleIndex1 + 1;
                int start = _procFirstSignificantSyncSampleIndex1 + 1;
                int nonSignificant = 0;
                while (k <= _procLastSignificantSyncSampleIndex1)
                {
                    if (_procBuffSyncSamples1[k] == -1000000F)
                    {
                        nonSignificant++;
                    }
                    else
                    {
                        float increment =
                            _procBuffSyncSamples1[k] - temp;
                        // Example: valid 5.0, then two -1000000F, then valid 8.0 give a step of
                        // 3.0 / 3 = 1.0, so the gap becomes 6.0 and 7.0.
                        increment /= nonSignificant + 1;
                        for (int n = 0; n < nonSignificant; n++)
                            _procBuffSyncSamples1[start + n] =
                                temp + increment * (n + 1);
                        temp = _procBuffSyncSamples1[k];
                        start = k + 1;
                        nonSignificant = 0;
                    }
                    k++;
                }
            }
        }

        /// <summary>
        /// Find the first significant sync sample in the second buffer.
        /// </summary>
        private void FindFirstSignificantSyncSample2()
        {
            // Forward sync search over set 2. Its fallback is set 1's Last sync value, which
            // ProcessData finds just before this call.
            bool found = false;
            int j = 0;
            _procFirstSignificantSyncSampleValue2 = 0F;
            _procFirstNotSignificantSyncSampleSeqLen2 = 0;
            while (!found && j < _procBuffScanNumber2)
            {
                if (_procBuffSyncSamples2[j] == -1000000F)
                {
                    _procFirstNotSignificantSyncSampleSeqLen2++;
                }
                else
                {
                    found = true;
                    _procFirstSignificantSyncSampleIndex2 = j;
                }
                j++;
            }
            if (found)
            {
                _procFirstSignificantSyncSampleValue2 = _procBuffSyncSamples2[_procFirstSignificantSyncSampleIndex2];
            }
            else // it means all samples are not significant
            {
                _procFirstSignificantSyncSampleIndex2 = -1;
                _procFirstSignificantSyncSampleValue2 = _procLastSignificantSyncSampleValue1;
            }
        }

        /// <summary>
        /// Find the last significant sync sample in the second buffer.
        /// </summary>
        private void FindLastSignificantSyncSample2()
        {
            // Backward sync search over set 2. Its fallback is set 2's own First sync value from
            // the previous call, and ProcessData runs it before FindFirstSignificantSyncSample1 so
            // that search's fallback is current.
            bool found = false;
            int j = _procBuffScanNumber2 - 1;
            _procLastSignificantSyncSampleValue2 = 0F;
            _procLastNotSignificantSyncSampleSeqLen2 = 0;
            while (!found && j >= 0)
            {
                if (_procBuffSyncSamples2[j] == -1000000F)
                {
                    _procLastNotSignificantSyncSampleSeqLen2++;
                }
                else
                {
                    found = true;
                    _procLastSignificantSyncSampleIndex2 = j;
                }
                j--;
            }
            if (found)
            {
                _procLastSignificantSyncSampleValue2 = _procBuffSyncSamples2[_procLastSignificantSyncSampleIndex2];
            }
            else // it means all samples are not significant
            {
                _procLastSignificantSyncSampleIndex2 = -1;
                _procLastSignificantSyncSampleValue2 = _procFirstSignificantSyncSampleValue2;
            }
        }

        /// <summary>
        /// Interpolate last significant sync sample in the first buffer and first significant sync sample in the second buffer.
        /// </summary>
        private void InterpolateLastSyncSeq1AndFirstSyncSeq2()
        {
            // Bridges set 1's trailing sync gap and set 2's leading one, the mirror of
            // InterpolateLastSyncSeq2AndFirstSyncSeq1. Nothing is written when either index is -1.
            if (_procLastSignificantSyncSampleIndex1 != -1 &&
                _procFirstSignificantSyncSampleIndex2 != -1)
            {
                float increment =
                    _procFirstSignificantSyncSampleValue2 -
                    _procLastSignificantSyncSampleValue1;
                increment /=
                    _procLastNotSignificantSyncSampleSeqLen1 +
                    _procFirstNotSignificantSyncSampleSeqLen2 + 1;
                float temp = _procLastSignificantSyncSampleValue1;
                int mult = 1;
                // Set 1's tail is written first, then set 2 from index 0, so the values run on
                // evenly across the boundary.
                for (int k = 0; k < _procLastNotSignificantSyncSampleSeqLen1; k++)
                {
                    _procBuffSyncSamples1[_procLastSignificantSyncSampleIndex1 + 1 + k] =
                        temp + increment * mult;
                    mult++;
                }
                for (int k = 0; k < _procFirstNotSignificantSyncSampleSeqLen2; k++)
                {
                    _procBuffSyncSamples2[k] = temp + increment * mult;
                    mult++;
                }
            }
        }

        /// <summary>
        /// Interpolate significant sync samples in the second buffer.
        /// </summary>
        private void InterpolateSync2()
        {
            // Fills sync gaps inside set 2 between its first and last valid samples. ProcessData
            // calls it when set 2 is the older block about to be returned.
            if (_procLastSignificantSyncSampleIndex2 != -1 &&
                _procFirstSignificantSyncSampleIndex2 != -1)
            {
                float temp = _procFirstSignificantSyncSampleValue2;
                int k = _procFirstSignificantSyncSampleIndex2 + 1;
                int start = _procFirstSignificantSyncSampleIndex2 + 1;
                int nonSignificant = 0;
                while (k <= _procLastSignificantSyncSampleIndex2)
                {
                    if (_procBuffSyncSamples2[k] == -1000000F)
                    {
                        nonSignificant++;
                    }
                    else
                    {
                        float increment =
                            _procBuffSyncSamples2[k] - temp;
                        // The divisor is the run length plus one, so it is never 0. After each
                        // valid sample, temp and start move on to it.
                        increment /= nonSignificant + 1;
                        for (int n = 0; n < nonSignificant; n++)
                            _procBuffSyncSamples2[start + n] =
                                temp + increment * (n + 1);
                        temp = _procBuffSyncSamples2[k];
                        start = k + 1;
                        nonSignificant = 0;
                    }
                    k++;
                }
            }
        }
    }
}
