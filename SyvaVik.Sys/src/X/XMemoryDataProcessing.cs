/*
 * Buffers blocks of sensor memory data in two alternating sets of arrays and returns each block
 * one call late. The delay lets runs of accelerometer, gyroscope and, when enabled, magnetometer
 * samples equal to 100000.0f be replaced by straight-line values that reach into the next block.
 * ProcessData copies the incoming block into the set that _procBuffCurrNum selects, finds the
 * significant samples at the boundary the two sets share, fills the gap across that boundary and
 * the gaps inside the older block, then returns the older block. The very first call only stores
 * its block and returns null. ProcessLastData finishes the block still pending and holds its tail
 * at the last significant value.
 */
using System;

using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.X
{
    /// <summary>
    /// Keeps all state between calls: two full block copies plus, for each block and each sensor,
    /// the index and value of the first and last significant sample on every axis and the count of
    /// non-significant samples before the first and after the last. Calls for one stream must come
    /// in order, because each call reads boundary values that the previous call left.
    /// </summary>
    class XMemoryDataProcessing
    {
        #region FIELDS

        /// <summary>
        /// Selects the set that receives the next block, 1 or 2. It becomes 2 after a block lands
        /// in set 1 and 1 after a block lands in set 2, so the sets alternate and the block
        /// returned is always in the other set.
        /// </summary>
        private int _procBuffCurrNum;
        /// <summary>
        /// True until the first block is stored. That block has nothing before it to bridge to, so
        /// the first call returns null instead of a block.
        /// </summary>
        private bool _procBuffFirstTime;
        // first transfer buffer
        private bool _procBuffDataAvailable1;
        /// <summary>
        /// Number of valid samples in set 1, taken from SamplesNumber. Every loop over set 1 stops
        /// at this count. The arrays below are sized to maxScan, so entries past the count still
        /// hold values from older blocks.
        /// </summary>
        private int _procBuffScanNumber1;
        /// <summary>
        /// EMG, IMU, foot switch and remote control arrays are copied unchanged; only the
        /// accelerometer, gyroscope and magnetometer arrays are rewritten.
        /// </summary>
        private readonly float[] _procBuffEmgSamples1;
        private readonly float[,] _procBuffFootSwSamples1;
        /// <summary>
        /// Indexed [insole 0..1, raw channel 0..3, sample]; the copy loops fill exactly two insoles
        /// and four channels for each sample.
        /// </summary>
        private readonly float[,,] _procBuffFootSwRawSamples1;
        /// <summary>
        /// Four rows per sample, copied as received.
        /// </summary>
        private readonly float[,] _procBuffImuSamples1;
        /// <summary>
        /// Three rows per sample. This array and the gyroscope and magnetometer arrays are the only
        /// ones scanned for 100000.0f and rewritten by the interpolation methods.
        /// </summary>
        private readonly float[,] _procBuffAccelerometerSamples1;
        private readonly float[,] _procBuffGyroscopeSamples1;
        private readonly float[,] _procBuffMagnetometerSamples1;
        private readonly UInt16[] _procBuffRemoteControlEvents1;
        private bool _procBuffTrialEnd1;
        private int _procBuffTrialTransferredSamplesInPercent1;
        private int _procBuffTrialId1;
        private int _procBuffSensorNumber1;
        private int _procBuffTrialStartDelay1;
        private DeviceError _procBuffErrorCode1;
        private InsoleSize _procBuffInsoleSize1;

        // second transfer buffer
        private bool _procBuffDataAvailable2;
        /// <summary>
        /// Mirrors the set 1 fields. ProcessData writes here on every second call and reads from
        /// here when it returns set 2.
        /// </summary>
        private int _procBuffScanNumber2;
        private readonly float[] _procBuffEmgSamples2;
        private readonly float[,] _procBuffFootSwSamples2;
        private readonly float[,,] _procBuffFootSwRawSamples2;
        private readonly float[,] _procBuffImuSamples2;
        private readonly float[,] _procBuffAccelerometerSamples2;
        private readonly float[,] _procBuffGyroscopeSamples2;
        private readonly float[,] _procBuffMagnetometerSamples2;
        private readonly UInt16[] _procBuffRemoteControlEvents2;
        private bool _procBuffTrialEnd2;
        private int _procBuffTrialTransferredSamplesInPercent2;
        private int _procBuffTrialId2;
        private int _procBuffSensorNumber2;
        private int _procBuffTrialStartDelay2;
        private DeviceError _procBuffErrorCode2;
        private InsoleSize _procBuffInsoleSize2;

        // acc data interpolation
        private readonly int[] _procFirstSignificantAccSampleIndex1;
        private readonly float[] _procFirstSignificantAccSampleValue1;
        private readonly int[] _procFirstNotSignificantAccSampleSeqLen1;
        /// <summary>
        /// Filled by a backward scan. For a block of 10 samples whose last two are 100000.0f, this
        /// holds 7 and the matching SeqLen holds 2.
        /// </summary>
        private readonly int[] _procLastSignificantAccSampleIndex1;
        private readonly float[] _procLastSignificantAccSampleValue1;
        private readonly int[] _procLastNotSignificantAccSampleSeqLen1;

        /// <summary>
        /// Same boundary data for set 2. The bridge methods pair the set 1 "last" fields with the
        /// set 2 "first" fields, and the reverse, so both sets must be kept in step.
        /// </summary>
        private readonly int[] _procFirstSignificantAccSampleIndex2;
        private readonly float[] _procFirstSignificantAccSampleValue2;
        private readonly int[] _procFirstNotSignificantAccSampleSeqLen2;
        private readonly int[] _procLastSignificantAccSampleIndex2;
        private readonly float[] _procLastSignificantAccSampleValue2;
        private readonly int[] _procLastNotSignificantAccSampleSeqLen2;

        // gyro
        private readonly int[] _procFirstSignificantGyroSampleIndex1;
        private readonly float[] _procFirstSignificantGyroSampleValue1;
        private readonly int[] _procFirstNotSignificantGyroSampleSeqLen1;
        private readonly int[] _procLastSignificantGyroSampleIndex1;
        private readonly float[] _procLastSignificantGyroSampleValue1;
        private readonly int[] _procLastNotSignificantGyroSampleSeqLen1;

        private readonly int[] _procFirstSignificantGyroSampleIndex2;
        private readonly float[] _procFirstSignificantGyroSampleValue2;
        private readonly int[] _procFirstNotSignificantGyroSampleSeqLen2;
        private readonly int[] _procLastSignificantGyroSampleIndex2;
        private readonly float[] _procLastSignificantGyroSampleValue2;
        private readonly int[] _procLastNotSignificantGyroSampleSeqLen2;

        // mag
        private readonly int[] _procFirstSignificantMagSampleIndex1;
        private readonly float[] _procFirstSignificantMagSampleValue1;
        private readonly int[] _procFirstNotSignificantMagSampleSeqLen1;
        private readonly int[] _procLastSignificantMagSampleIndex1;
        private readonly float[] _procLastSignificantMagSampleValue1;
        private readonly int[] _procLastNotSignificantMagSampleSeqLen1;

        private readonly int[] _procFirstSignificantMagSampleIndex2;
        private readonly float[] _procFirstSignificantMagSampleValue2;
        private readonly int[] _procFirstNotSignificantMagSampleSeqLen2;
        private readonly int[] _procLastSignificantMagSampleIndex2;
        private readonly float[] _procLastSignificantMagSampleValue2;
        private readonly int[] _procLastNotSignificantMagSampleSeqLen2;
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Sizes every per-sample array to maxScan, so a block whose SamplesNumber exceeds maxScan
        /// makes the copy loops in ProcessData throw IndexOutOfRangeException. The index arrays
        /// start at 0, not -1. When magDataInterpolationEnabled has the same value on every call,
        /// the Find methods write each index before anything reads it.
        /// </summary>
        internal XMemoryDataProcessing(int maxScan)
        {
            _procBuffEmgSamples1 = new float[maxScan];
            _procBuffRemoteControlEvents1 = new UInt16[maxScan];
            _procBuffFootSwSamples1 = new float[2, maxScan];
            _procBuffFootSwRawSamples1 = new float[2, 4, maxScan];
            _procBuffImuSamples1 = new float[4, maxScan];

            _procBuffAccelerometerSamples1 = new float[3, maxScan];
            _procBuffGyroscopeSamples1 = new float[3, maxScan];
            _procBuffMagnetometerSamples1 = new float[3, maxScan];
            _procFirstSignificantAccSampleIndex1 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procFirstSignificantAccSampleValue1 = new float[3]; // value of the first significant sample
            _procFirstNotSignificantAccSampleSeqLen1 = new int[3]; // sequance length of non significant samples
            _procLastSignificantAccSampleIndex1 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procLastSignificantAccSampleValue1 = new float[3]; // value of the last significant sample
            _procLastNotSignificantAccSampleSeqLen1 = new int[3]; // sequance length of non significant samples
            _procFirstSignificantGyroSampleIndex1 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procFirstSignificantGyroSampleValue1 = new float[3]; // value of the first significant sample
            _procFirstNotSignificantGyroSampleSeqLen1 = new int[3]; // sequance length of non significant samples
            _procLastSignificantGyroSampleIndex1 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procLastSignificantGyroSampleValue1 = new float[3]; // value of the last significant sample
            _procLastNotSignificantGyroSampleSeqLen1 = new int[3]; // sequance length of non significant samples
            _procFirstSignificantMagSampleIndex1 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procFirstSignificantMagSampleValue1 = new float[3]; // value of the first significant sample
            _procFirstNotSignificantMagSampleSeqLen1 = new int[3]; // sequance length of non significant samples
            _procLastSignificantMagSampleIndex1 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procLastSignificantMagSampleValue1 = new float[3]; // value of the last significant sample
            _procLastNotSignificantMagSampleSeqLen1 = new int[3]; // sequance length of non significant samples

            _procBuffEmgSamples2 = new float[maxScan];
            _procBuffRemoteControlEvents2 = new UInt16[maxScan];
            _procBuffFootSwSamples2 = new float[2, maxScan];
            _procBuffFootSwRawSamples2 = new float[2, 4, maxScan];
            _procBuffImuSamples2 = new float[4, maxScan];
            _procBuffAccelerometerSamples2 = new float[3, maxScan];
            _procBuffGyroscopeSamples2 = new float[3, maxScan];
            _procBuffMagnetometerSamples2 = new float[3, maxScan];
            _procFirstSignificantAccSampleIndex2 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procFirstSignificantAccSampleValue2 = new float[3]; // value of the first significant sample
            _procFirstNotSignificantAccSampleSeqLen2 = new int[3]; // sequance length of non significant samples
            _procLastSignificantAccSampleIndex2 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procLastSignificantAccSampleValue2 = new float[3]; // value of the last significant sample
            _procLastNotSignificantAccSampleSeqLen2 = new int[3]; // sequance length of non significant samples
            _procFirstSignificantGyroSampleIndex2 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procFirstSignificantGyroSampleValue2 = new float[3]; // value of the first significant sample
            _procFirstNotSignificantGyroSampleSeqLen2 = new int[3]; // sequance length of non significant samples
            _procLastSignificantGyroSampleIndex2 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procLastSignificantGyroSampleValue2 = new float[3]; // value of the last significant sample
            _procLastNotSignificantGyroSampleSeqLen2 = new int[3]; // sequance length of non significant samples
            _procFirstSignificantMagSampleIndex2 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procFirstSignificantMagSampleValue2 = new float[3]; // value of the first significant sample
            _procFirstNotSignificantMagSampleSeqLen2 = new int[3]; // sequance length of non significant samples
            _procLastSignificantMagSampleIndex2 = new int[3]; // [0] = x,y,z if valid, -1 if all samples are not significant
            _procLastSignificantMagSampleValue2 = new float[3]; // value of the last significant sample
            _procLastNotSignificantMagSampleSeqLen2 = new int[3]; // sequance length of non significant samples

            // New float arrays already start at 0. Zeroing them here makes visible the value that
            // FindFirstSignificantSample1 borrows for the very first block: if that block has no
            // significant sample, its first values become 0.
            for (int i = 0; i < 3; i++)
            {
                _procFirstSignificantAccSampleValue1[i] = 0;
                _procFirstSignificantGyroSampleValue1[i] = 0;
                _procFirstSignificantMagSampleValue1[i] = 0;

                _procLastSignificantAccSampleValue1[i] = 0;
                _procLastSignificantGyroSampleValue1[i] = 0;
                _procLastSignificantMagSampleValue1[i] = 0;

                _procFirstSignificantAccSampleValue2[i] = 0;
                _procFirstSignificantGyroSampleValue2[i] = 0;
                _procFirstSignificantMagSampleValue2[i] = 0;

                _procLastSignificantAccSampleValue2[i] = 0;
                _procLastSignificantGyroSampleValue2[i] = 0;
                _procLastSignificantMagSampleValue2[i] = 0;
            }

            // Filling starts in set 1, with no block pending in either set. InsoleSize stays
            // Undefined until a block supplies one.
            _procBuffCurrNum = 1;
            _procBuffFirstTime = true;
            _procBuffDataAvailable1 = false;
            _procBuffDataAvailable2 = false;

            _procBuffInsoleSize1 = InsoleSize.Undefined;
            _procBuffInsoleSize2 = InsoleSize.Undefined;
        }

        #endregion CONSTRUCTORS

        #region PROCESSING

        /// <summary>
        /// Stores the incoming block and returns the block stored before it, after interpolation,
        /// or returns null on the very first call. The returned block's TrialEnd and other header
        /// fields belong to that older block, while trialEndDetected reports the incoming block's
        /// TrialEnd. magDataInterpolationEnabled decides whether magnetometer samples take part in
        /// every search and fill step of this call.
        /// </summary>
        internal WX_SensorMemoryDataAvailableEventArgs ProcessData(
            WX_SensorMemoryDataAvailableEventArgs dataAvailableEventArgs, bool magDataInterpolationEnabled, out bool trialEndDetected)
        {
            // Set before any branch, so the first-call path that returns null still reports the
            // incoming TrialEnd.
            trialEndDetected = dataAvailableEventArgs.TrialEnd;

            // Set 1 branch. After the first call, this branch runs only when the previous block
            // sits in set 2, so set 2 is the older block to finish and return.
            if (_procBuffCurrNum == 1) // copy data to the buffer 1 and increment the buffer number
            {
                _procBuffScanNumber1 = dataAvailableEventArgs.SamplesNumber;
                _procBuffTrialEnd1 = dataAvailableEventArgs.TrialEnd;
                _procBuffTrialTransferredSamplesInPercent1 = dataAvailableEventArgs.TrialTransferredSamplesInPercent;
                _procBuffTrialId1 = dataAvailableEventArgs.TrialId;
                _procBuffSensorNumber1 = dataAvailableEventArgs.SensorNumber;
                _procBuffTrialStartDelay1 = dataAvailableEventArgs.TrialStartDelay;
                _procBuffErrorCode1 = dataAvailableEventArgs.ErrorCode;
                _procBuffInsoleSize1 = dataAvailableEventArgs.InsoleSize;

                // Copies only SamplesNumber samples. The input arrays must be at least that long,
                // and the set 1 arrays, which are maxScan long, must be able to hold them.
                for (int i = 0; i < dataAvailableEventArgs.SamplesNumber; i++)
                {
                    _procBuffEmgSamples1[i] = dataAvailableEventArgs.EmgSamples[i];

                    for (int ii = 0; ii < 4; ii++)
                    {
                        _procBuffImuSamples1[ii, i] = dataAvailableEventArgs.ImuSamples[ii, i];
                    }

                    for (int j = 0; j < 3; j++)
                    {
                        _procBuffAccelerometerSamples1[j, i] = dataAvailableEventArgs.AccelerometerSamples[j, i];
                        _procBuffGyroscopeSamples1[j, i] = dataAvailableEventArgs.GyroscopeSamples[j, i];
                        _procBuffMagnetometerSamples1[j, i] = dataAvailableEventArgs.MagnetometerSamples[j, i];
                    }

                    _procBuffRemoteControlEvents1[i] = dataAvailableEventArgs.RemoteControlEvents[i];
                }
                // Foot switch arrays are copied in a second pass with the insole index outermost;
                // the order of these copy loops does not change the result.
                for (int ins_ind = 0; ins_ind < 2 /*NumInsoles*/; ins_ind++)
                {
                    for (int i = 0; i < dataAvailableEventArgs.SamplesNumber; i++)
                    {
                        _procBuffFootSwSamples1[ins_ind, i] = dataAvailableEventArgs.FootSwSamples[ins_ind, i];
                        for (int j = 0; j < 4 /*NumFootSwRawSamples*/; j++)
                        {
                            _procBuffFootSwRawSamples1[ins_ind, j, i] = dataAvailableEventArgs.FootSwRawSamples[ins_ind, j, i];
                        }
                    }
                }

                // Marks set 1 as pending, so ProcessLastData can finish it if no further block
                // arrives.
                _procBuffDataAvailable1 = true;

                // For the first block, only its leading boundary is recorded: there is nothing
                // earlier to bridge to, and its interior is filled later, once its trailing
                // boundary is known.
                if (_procBuffFirstTime)
                {
                    FindFirstSignificantSample1(magDataInterpolationEnabled);

                    // The next block goes to set 2. Returning null tells the caller that no
                    // finished block exists yet.
                    _procBuffCurrNum = 2;
                    _procBuffFirstTime = false;

                    return null;
                }
                else
                {
                    // The order of these calls matters. FindLastSignificantSample2 runs first
                    // because FindFirstSignificantSample1 borrows set 2's last value when set 1
                    // has no significant sample. The bridge needs both boundaries before it fills
                    // the gap across them. Interpolate2 then fills the gaps inside set 2, between
                    // its own first and last significant samples.
                    FindLastSignificantSample2(magDataInterpolationEnabled);
                    FindFirstSignificantSample1(magDataInterpolationEnabled);
                    InterpolateLastSeq2AndFirstSeq1(magDataInterpolationEnabled);
                    Interpolate2(magDataInterpolationEnabled);
                    // Builds the result from set 2's fields; SamplesNumber marks how much of the
                    // maxScan-sized arrays is meaningful.
                    WX_SensorMemoryDataAvailableEventArgs dataAvailableEventArgs2 =
                        new WX_SensorMemoryDataAvailableEventArgs()
                        {
                            SamplesNumber = _procBuffScanNumber2,
                            EmgSamples = _procBuffEmgSamples2
                            ,
                            ImuSamples = _procBuffImuSamples2
                            ,
                            FootSwSamples = _procBuffFootSwSamples2
                            ,
                            FootSwRawSamples = _procBuffFootSwRawSamples2
                            ,
                            AccelerometerSamples = _procBuffAccelerometerSamples2,
                            GyroscopeSamples = _procBuffGyroscopeSamples2,
                            MagnetometerSamples = _procBuffMagnetometerSamples2,
                            RemoteControlEvents = _procBuffRemoteControlEvents2,
                            TrialEnd = _procBuffTrialEnd2,
                            TrialTransferredSamplesInPercent = _procBuffTrialTransferredSamplesInPercent2,
                            TrialId = _procBuffTrialId2,
                            SensorNumber = _procBuffSensorNumber2,
                            TrialStartDelay = _procBuffTrialStartDelay2,
                            ErrorCode = _procBuffErrorCode2
                            ,
                            InsoleSize = _procBuffInsoleSize2                            
                        };

                    // Set 1 now holds the pending block, so the next block goes to set 2 and set 2
                    // is no longer pending. Example: blocks A, B and C arrive in turn; the call
                    // with A returns null, the call with B returns A, the call with C returns B,
                    // and ProcessLastData then returns C.
                    _procBuffCurrNum = 2;
                    _procBuffDataAvailable2 = false;
                    trialEndDetected = dataAvailableEventArgs.TrialEnd;

                    return dataAvailableEventArgs2;
                }
            }
            else // copy data to the buffer 2 and increment the buffer number
            {
                // Set 2 branch, the mirror of the set 1 branch with the roles of the sets swapped.
                // It has no first-time case, because set 2 is filled only after set 1 has received
                // the first block.
                _procBuffScanNumber2 = dataAvailableEventArgs.SamplesNumber;
                _procBuffTrialEnd2 = dataAvailableEventArgs.TrialEnd;
                _procBuffTrialTransferredSamplesInPercent2 = dataAvailableEventArgs.TrialTransferredSamplesInPercent;
                _procBuffTrialId2 = dataAvailableEventArgs.TrialId;
                _procBuffSensorNumber2 = dataAvailableEventArgs.SensorNumber;
                _procBuffTrialStartDelay2 = dataAvailableEventArgs.TrialStartDelay;
                _procBuffErrorCode2 = dataAvailableEventArgs.ErrorCode;
                _procBuffInsoleSize2 = dataAvailableEventArgs.InsoleSize;

                for (int i = 0; i < dataAvailableEventArgs.SamplesNumber; i++)
                {
                    _procBuffEmgSamples2[i] = dataAvailableEventArgs.EmgSamples[i];

                    for (int ii = 0; ii < 4; ii++)
                    {
                        _procBuffImuSamples2[ii, i] = dataAvailableEventArgs.ImuSamples[ii, i];
                    }
                    for (int j = 0; j < 3; j++)
                    {
                        _procBuffAccelerometerSamples2[j, i] = dataAvailableEventArgs.AccelerometerSamples[j, i];
                        _procBuffGyroscopeSamples2[j, i] = dataAvailableEventArgs.GyroscopeSamples[j, i];
                        _procBuffMagnetometerSamples2[j, i] = dataAvailableEventArgs.MagnetometerSamples[j, i];
                    }

                    _procBuffRemoteControlEvents2[i] = dataAvailableEventArgs.RemoteControlEvents[i];
                }
                for (int ins_ind = 0; ins_ind < 2 /*NumInsoles*/; ins_ind++)
                {
                    for (int i = 0; i < dataAvailableEventArgs.SamplesNumber; i++)
                    {
                        _procBuffFootSwSamples2[ins_ind, i] = dataAvailableEventArgs.FootSwSamples[ins_ind, i];
                        for (int j = 0; j < 4 /*NumFootSwRawSamples*/; j++)
                        {
                            _procBuffFootSwRawSamples2[ins_ind, j, i] = dataAvailableEventArgs.FootSwRawSamples[ins_ind, j, i];
                        }
                    }
                }

                // Marks set 2 as pending for ProcessLastData.
                _procBuffDataAvailable2 = true;

                // Same order as in the set 1 branch: set 1's trailing boundary, then set 2's
                // leading boundary (which may borrow set 1's last value), then the bridge across
                // both sets, then the gaps inside set 1. Set 1's leading boundary was found when
                // set 1 was filled, so it is not searched again.
                FindLastSignificantSample1(magDataInterpolationEnabled);
                FindFirstSignificantSample2(magDataInterpolationEnabled);
                InterpolateLastSeq1AndFirstSeq2(magDataInterpolationEnabled);
                Interpolate1(magDataInterpolationEnabled);                
                WX_SensorMemoryDataAvailableEventArgs dataAvailableEventArgs1 =
                        new WX_SensorMemoryDataAvailableEventArgs()
                        {
                            SamplesNumber = _procBuffScanNumber1,
                            EmgSamples = _procBuffEmgSamples1,
                            ImuSamples = _procBuffImuSamples1,
                            FootSwSamples = _procBuffFootSwSamples1,
                            FootSwRawSamples = _procBuffFootSwRawSamples1,
                            AccelerometerSamples = _procBuffAccelerometerSamples1,
                            GyroscopeSamples = _procBuffGyroscopeSamples1,
                            MagnetometerSamples = _procBuffMagnetometerSamples1,
                            RemoteControlEvents = _procBuffRemoteControlEvents1,
                            TrialEnd = _procBuffTrialEnd1,
                            TrialTransferredSamplesInPercent = _procBuffTrialTransferredSamplesInPercent1,
                            TrialId = _procBuffTrialId1,
                            SensorNumber = _procBuffSensorNumber1,
                            TrialStartDelay = _procBuffTrialStartDelay1,
                            ErrorCode = _procBuffErrorCode1,
                            InsoleSize = _procBuffInsoleSize1
                        };

                // The next block goes to set 1. Set 1 is returned now and is no longer pending.
                _procBuffCurrNum = 1;
                _procBuffDataAvailable1 = false;

                return dataAvailableEventArgs1;
            }
        }

        /// <summary>
        /// Finishes the block still pending after the last ProcessData call, or returns null if
        /// none is pending, for example when ProcessData was never called. Its trailing boundary is
        /// searched now, because no later block will arrive to bridge with. Interior gaps are then
        /// filled and the trailing run is held at the last significant value. This method leaves
        /// the pending flags and the buffer number unchanged, so calling it again returns the same
        /// set again.
        /// </summary>
        internal WX_SensorMemoryDataAvailableEventArgs ProcessLastData(bool magDataInterpolationEnabled)
        {
            // After any ProcessData call, exactly one flag is true (the one for the set just
            // filled), so this order of checks picks the single pending set.
            if (_procBuffDataAvailable1)
            {
                // Replication must follow interpolation. It overwrites every sample from the last
                // significant index to the end, and when no significant sample exists it
                // overwrites the whole block.
                FindLastSignificantSample1(magDataInterpolationEnabled);
                Interpolate1(magDataInterpolationEnabled);
                ReplicateLastSignificantSample1(magDataInterpolationEnabled);
                // Built from set 1's fields, in the same way ProcessData builds it.
                WX_SensorMemoryDataAvailableEventArgs dataAvailableEventArgs1 =
                        new WX_SensorMemoryDataAvailableEventArgs()
                        {
                            SamplesNumber = _procBuffScanNumber1,
                            EmgSamples = _procBuffEmgSamples1,
                            ImuSamples = _procBuffImuSamples1,
                            FootSwSamples = _procBuffFootSwSamples1,
                            FootSwRawSamples = _procBuffFootSwRawSamples1,
                            AccelerometerSamples = _procBuffAccelerometerSamples1,
                            GyroscopeSamples = _procBuffGyroscopeSamples1,
                            MagnetometerSamples = _procBuffMagnetometerSamples1,
                            RemoteControlEvents = _procBuffRemoteControlEvents1,
                            TrialEnd = _procBuffTrialEnd1,
                            TrialTransferredSamplesInPercent = _procBuffTrialTransferredSamplesInPercent1,
                            TrialId = _procBuffTrialId1,
                            SensorNumber = _procBuffSensorNumber1,
                            TrialStartDelay = _procBuffTrialStartDelay1,
                            ErrorCode = _procBuffErrorCode1,
                            InsoleSize = _procBuffInsoleSize1
                        };
                return dataAvailableEventArgs1;
            }
            else if (_procBuffDataAvailable2)
            {
                // Same three steps for set 2, which is pending when the final block arrived in the
                // set 2 branch.
                FindLastSignificantSample2(magDataInterpolationEnabled);
                Interpolate2(magDataInterpolationEnabled);
                ReplicateLastSignificantSample2(magDataInterpolationEnabled);
                WX_SensorMemoryDataAvailableEventArgs dataAvailableEventArgs2 =
                        new WX_SensorMemoryDataAvailableEventArgs()
                        {
                            SamplesNumber = _procBuffScanNumber2,
                            EmgSamples = _procBuffEmgSamples2,
                            ImuSamples = _procBuffImuSamples2,
                            FootSwSamples = _procBuffFootSwSamples2,
                            FootSwRawSamples = _procBuffFootSwRawSamples2,
                            AccelerometerSamples = _procBuffAccelerometerSamples2,
                            GyroscopeSamples = _procBuffGyroscopeSamples2,
                            MagnetometerSamples = _procBuffMagnetometerSamples2,
                            RemoteControlEvents = _procBuffRemoteControlEvents2,
                            TrialEnd = _procBuffTrialEnd2,
                            TrialTransferredSamplesInPercent = _procBuffTrialTransferredSamplesInPercent2,
                            TrialId = _procBuffTrialId2,
                            SensorNumber = _procBuffSensorNumber2,
                            TrialStartDelay = _procBuffTrialStartDelay2,
                            ErrorCode = _procBuffErrorCode2
                            ,
                            InsoleSize = _procBuffInsoleSize2                            
                        };
                return dataAvailableEventArgs2;
            }
            else
                return null;
        }

        #endregion PROCESSING

        #region PRIVATE METHODS

        /// <summary>
        /// Holds the tail of set 1 flat. For each sensor with a last significant index inside the
        /// block, every sample from that index to the end takes the last significant value of its
        /// axis. Example: 10 samples, last significant at index 7 with x value 2.5, so x at indices
        /// 7, 8 and 9 becomes 2.5. If no sample is significant, the whole block takes the stored
        /// last value. FindLastSignificantSample1 copied that value from the first-value field,
        /// which may itself have come from set 2.
        /// </summary>
        private void ReplicateLastSignificantSample1(bool magDataInterpolationEnabled)
        {
            // usually for x axis (first dimension) we should have the full range of interpolated values (but can happen that not)

            if (_procLastSignificantAccSampleIndex1[0] != -1 && _procLastSignificantAccSampleIndex1[0] < _procBuffScanNumber1)
            {
                for (int i = _procLastSignificantAccSampleIndex1[0]; i < _procBuffScanNumber1; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffAccelerometerSamples1[j, i] = _procLastSignificantAccSampleValue1[j];
                }
            }
            else
            {
                // No significant sample on x: every sample on every axis is set to the stored last
                // value.
                for (int i = 0; i < _procBuffScanNumber1; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffAccelerometerSamples1[j, i] = _procLastSignificantAccSampleValue1[j];
                }
            }

            // Gyroscope tail, handled the same way with its own fields.
            if (_procLastSignificantGyroSampleIndex1[0] != -1 && _procLastSignificantGyroSampleIndex1[0] < _procBuffScanNumber1)
            {
                for (int i = _procLastSignificantGyroSampleIndex1[0]; i < _procBuffScanNumber1; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffGyroscopeSamples1[j, i] = _procLastSignificantGyroSampleValue1[j];
                }
            }
            else
            {
                for (int i = 0; i < _procBuffScanNumber1; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffGyroscopeSamples1[j, i] = _procLastSignificantGyroSampleValue1[j];
                }
            }

            // The magnetometer tail is touched only when interpolation is enabled; otherwise
            // magnetometer samples, including any equal to 100000.0f, pass through as received.
            if (magDataInterpolationEnabled)
            {
                if (_procLastSignificantMagSampleIndex1[0] != -1 && _procLastSignificantMagSampleIndex1[0] < _procBuffScanNumber1)
                {
                    for (int i = _procLastSignificantMagSampleIndex1[0]; i < _procBuffScanNumber1; i++)
                    {
                        for (int j = 0; j < 3; j++)
                            _procBuffMagnetometerSamples1[j, i] = _procLastSignificantMagSampleValue1[j];
                    }
                }
                else
                {
                    for (int i = 0; i < _procBuffScanNumber1; i++)
                    {
                        for (int j = 0; j < 3; j++)
                            _procBuffMagnetometerSamples1[j, i] = _procLastSignificantMagSampleValue1[j];
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of ReplicateLastSignificantSample1 for set 2, used by ProcessLastData when set 2
        /// holds the final block.
        /// </summary>
        private void ReplicateLastSignificantSample2(bool magDataInterpolationEnabled)
        {
            // usually for x axis (first dimension) we should have the full range of interpolated values (but can happen that not)

            if (_procLastSignificantAccSampleIndex2[0] != -1 && _procLastSignificantAccSampleIndex2[0] < _procBuffScanNumber2)
            {
                for (int i = _procLastSignificantAccSampleIndex2[0]; i < _procBuffScanNumber2; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffAccelerometerSamples2[j, i] = _procLastSignificantAccSampleValue2[j];
                }
            }
            else
            {
                for (int i = 0; i < _procBuffScanNumber2; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffAccelerometerSamples2[j, i] = _procLastSignificantAccSampleValue2[j];
                }
            }

            if (_procLastSignificantGyroSampleIndex2[0] != -1 && _procLastSignificantGyroSampleIndex2[0] < _procBuffScanNumber2)
            {
                for (int i = _procLastSignificantGyroSampleIndex2[0]; i < _procBuffScanNumber2; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffGyroscopeSamples2[j, i] = _procLastSignificantGyroSampleValue2[j];
                }
            }
            else
            {
                for (int i = 0; i < _procBuffScanNumber2; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffGyroscopeSamples2[j, i] = _procLastSignificantGyroSampleValue2[j];
                }
            }

            if (magDataInterpolationEnabled)
            {
                if (_procLastSignificantMagSampleIndex2[0] != -1 && _procLastSignificantMagSampleIndex2[0] < _procBuffScanNumber2)
                {
                    for (int i = _procLastSignificantMagSampleIndex2[0]; i < _procBuffScanNumber2; i++)
                    {
                        for (int j = 0; j < 3; j++)
                            _procBuffMagnetometerSamples2[j, i] = _procLastSignificantMagSampleValue2[j];
                    }
                }
                else
                {
                    for (int i = 0; i < _procBuffScanNumber2; i++)
                    {
                        for (int j = 0; j < 3; j++)
                            _procBuffMagnetometerSamples2[j, i] = _procLastSignificantMagSampleValue2[j];
                    }
                }
            }
        }

        /// <summary>
        /// For set 1, finds the first sample whose x value is not 100000.0f for the accelerometer,
        /// the gyroscope and, if enabled, the magnetometer, and counts the run of non-significant
        /// samples before it. Only row 0 is tested, and the same index is stored for all three
        /// axes; the value is read for each axis separately. Example: x values [100000, 100000,
        /// 3.0, ...] give index 2 and SeqLen 2, with the values read from column 2. If no sample is
        /// significant, the index is -1 and the values are copied from set 2's last significant
        /// values, so a block with no significant samples carries the previous level forward.
        /// </summary>
        private void FindFirstSignificantSample1(bool magDataInterpolationEnabled)
        {
            bool foundSample = false;
            int sampleIndex = 0;

            for (int i = 0; i < 3; i++)
            {
                // Values and counts are reset on each call. The index is not reset here, but it is
                // written on both outcomes below.
                _procFirstSignificantAccSampleValue1[i] = 0;
                _procFirstNotSignificantAccSampleSeqLen1[i] = 0;
            }

            while (!foundSample && sampleIndex < _procBuffScanNumber1)
            {
                // Exact float comparison: only values equal to 100000.0f count as not significant.
                if (_procBuffAccelerometerSamples1[0, sampleIndex] == 100000.0f)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstNotSignificantAccSampleSeqLen1[i]++;
                }
                else
                {
                    // The scan stops at the first significant sample, so SeqLen counts only the
                    // leading run. With SamplesNumber 0 the loop never runs and the not-found
                    // branch applies.
                    foundSample = true;
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantAccSampleIndex1[i] = sampleIndex;
                }

                sampleIndex++;
            }

            if (foundSample)
            {
                for (int i = 0; i < 3; i++)
                    _procFirstSignificantAccSampleValue1[i] = _procBuffAccelerometerSamples1[i, _procFirstSignificantAccSampleIndex1[i]];
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantAccSampleIndex1[i] = -1;
                    // Borrowing set 2's last value relies on FindLastSignificantSample2 having run
                    // first in ProcessData; for the very first block that value is still the
                    // constructor's 0.
                    _procFirstSignificantAccSampleValue1[i] = _procLastSignificantAccSampleValue2[i];
                }
            }

            // The gyroscope repeats the same search with its own fields.
            foundSample = false;
            sampleIndex = 0;
            for (int i = 0; i < 3; i++)
            {
                _procFirstSignificantGyroSampleValue1[i] = 0;
                _procFirstNotSignificantGyroSampleSeqLen1[i] = 0;
            }

            while (!foundSample && sampleIndex < _procBuffScanNumber1)
            {
                if (_procBuffGyroscopeSamples1[0, sampleIndex] == 100000.0f)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstNotSignificantGyroSampleSeqLen1[i]++;
                }
                else
                {
                    foundSample = true;
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantGyroSampleIndex1[i] = sampleIndex;
                }

                sampleIndex++;
            }

            if (foundSample)
            {
                for (int i = 0; i < 3; i++)
                    _procFirstSignificantGyroSampleValue1[i] = _procBuffGyroscopeSamples1[i, _procFirstSignificantGyroSampleIndex1[i]];
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantGyroSampleIndex1[i] = -1;
                    _procFirstSignificantGyroSampleValue1[i] = _procLastSignificantGyroSampleValue2[i];
                }
            }

            // The magnetometer search runs only when enabled; with the flag off, the magnetometer
            // first-sample fields keep their previous values.
            if (magDataInterpolationEnabled)
            {
                foundSample = false;
                sampleIndex = 0;
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantMagSampleValue1[i] = 0;
                    _procFirstNotSignificantMagSampleSeqLen1[i] = 0;
                }

                while (!foundSample && sampleIndex < _procBuffScanNumber1)
                {
                    if (_procBuffMagnetometerSamples1[0, sampleIndex] == 100000.0f)
                    {
                        for (int i = 0; i < 3; i++)
                            _procFirstNotSignificantMagSampleSeqLen1[i]++;
                    }
                    else
                    {
                        foundSample = true;
                        for (int i = 0; i < 3; i++)
                            _procFirstSignificantMagSampleIndex1[i] = sampleIndex;
                    }

                    sampleIndex++;
                }

                if (foundSample)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantMagSampleValue1[i] = _procBuffMagnetometerSamples1[i, _procFirstSignificantMagSampleIndex1[i]];
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        _procFirstSignificantMagSampleIndex1[i] = -1;
                        _procFirstSignificantMagSampleValue1[i] = _procLastSignificantMagSampleValue2[i];
                    }
                }
            }
        }

        /// <summary>
        /// Scans set 1 backwards for the last significant sample of each sensor and counts the
        /// trailing run after it. Example: 10 samples where x at indices 8 and 9 equals 100000.0f
        /// and index 7 is significant give index 7 and SeqLen 2. If none is found, the index is -1
        /// and the value falls back to set 1's own first values, which FindFirstSignificantSample1
        /// set when the block was stored.
        /// </summary>
        private void FindLastSignificantSample1(bool magDataInterpolationEnabled)
        {
            bool foundSample = false;
            // The scan starts at the last valid sample. With SamplesNumber 0 this is -1 and the
            // loop does not run.
            int sampleIndex = _procBuffScanNumber1 - 1;

            for (int i = 0; i < 3; i++)
            {
                _procLastSignificantAccSampleValue1[i] = 0;
                _procLastNotSignificantAccSampleSeqLen1[i] = 0;
            }
            while (!foundSample && sampleIndex >= 0)
            {
                if (_procBuffAccelerometerSamples1[0, sampleIndex] == 100000.0f)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastNotSignificantAccSampleSeqLen1[i]++;
                }
                else
                {
                    foundSample = true;
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantAccSampleIndex1[i] = sampleIndex;
                }

                sampleIndex--;
            }

            if (foundSample)
            {
                for (int i = 0; i < 3; i++)
                    _procLastSignificantAccSampleValue1[i] = _procBuffAccelerometerSamples1[i, _procLastSignificantAccSampleIndex1[i]];
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantAccSampleIndex1[i] = -1;
                    // Falls back to this set's first value. When the whole block is
                    // non-significant, that first value was borrowed from set 2, so the previous
                    // level passes through the block unchanged.
                    _procLastSignificantAccSampleValue1[i] = _procFirstSignificantAccSampleValue1[i];
                }
            }

            foundSample = false;
            sampleIndex = _procBuffScanNumber1 - 1;
            for (int i = 0; i < 3; i++)
            {
                _procLastSignificantGyroSampleValue1[i] = 0;
                _procLastNotSignificantGyroSampleSeqLen1[i] = 0;
            }
            while (!foundSample && sampleIndex >= 0)
            {
                if (_procBuffGyroscopeSamples1[0, sampleIndex] == 100000.0f)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastNotSignificantGyroSampleSeqLen1[i]++;
                }
                else
                {
                    foundSample = true;
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantGyroSampleIndex1[i] = sampleIndex;
                }

                sampleIndex--;
            }

            if (foundSample)
            {
                for (int i = 0; i < 3; i++)
                    _procLastSignificantGyroSampleValue1[i] = _procBuffGyroscopeSamples1[i, _procLastSignificantGyroSampleIndex1[i]];
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantGyroSampleIndex1[i] = -1;
                    _procLastSignificantGyroSampleValue1[i] = _procFirstSignificantGyroSampleValue1[i];
                }
            }

            // Magnetometer trailing search, only when enabled.
            if (magDataInterpolationEnabled)
            {
                foundSample = false;
                sampleIndex = _procBuffScanNumber1 - 1;
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantMagSampleValue1[i] = 0;
                    _procLastNotSignificantMagSampleSeqLen1[i] = 0;
                }

                while (!foundSample && sampleIndex >= 0)
                {
                    if (_procBuffMagnetometerSamples1[0, sampleIndex] == 100000.0f)
                    {
                        for (int i = 0; i < 3; i++)
                            _procLastNotSignificantMagSampleSeqLen1[i]++;
                    }
                    else
                    {
                        foundSample = true;
                        for (int i = 0; i < 3; i++)
                            _procLastSignificantMagSampleIndex1[i] = sampleIndex;
                    }

                    sampleIndex--;
                }

                if (foundSample)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantMagSampleValue1[i] = _procBuffMagnetometerSamples1[i, _procLastSignificantMagSampleIndex1[i]];
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        _procLastSignificantMagSampleIndex1[i] = -1;
                        _procLastSignificantMagSampleValue1[i] = _procFirstSignificantMagSampleValue1[i];
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of FindFirstSignificantSample1 for set 2. Its fallback borrows set 1's last
        /// values, which is why ProcessData runs FindLastSignificantSample1 just before it.
        /// </summary>
        private void FindFirstSignificantSample2(bool magDataInterpolationEnabled)
        {
            bool foundSample = false;
            int sampleIndex = 0;

            for (int i = 0; i < 3; i++)
            {
                _procFirstSignificantAccSampleValue2[i] = 0;
                _procFirstNotSignificantAccSampleSeqLen2[i] = 0;
            }
            while (!foundSample && sampleIndex < _procBuffScanNumber2)
            {
                if (_procBuffAccelerometerSamples2[0, sampleIndex] == 100000.0f)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstNotSignificantAccSampleSeqLen2[i]++;
                }
                else
                {
                    foundSample = true;
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantAccSampleIndex2[i] = sampleIndex;
                }

                sampleIndex++;
            }

            if (foundSample)
            {
                for (int i = 0; i < 3; i++)
                    _procFirstSignificantAccSampleValue2[i] = _procBuffAccelerometerSamples2[i, _procFirstSignificantAccSampleIndex2[i]];
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantAccSampleIndex2[i] = -1;
                    // Value borrowed from set 1's tail, used when set 2 has no significant sample
                    // on x.
                    _procFirstSignificantAccSampleValue2[i] = _procLastSignificantAccSampleValue1[i];
                }
            }

            foundSample = false;
            sampleIndex = 0;
            for (int i = 0; i < 3; i++)
            {
                _procFirstSignificantGyroSampleValue2[i] = 0;
                _procFirstNotSignificantGyroSampleSeqLen2[i] = 0;
            }
            while (!foundSample && sampleIndex < _procBuffScanNumber2)
            {
                if (_procBuffGyroscopeSamples2[0, sampleIndex] == 100000.0f)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstNotSignificantGyroSampleSeqLen2[i]++;
                }
                else
                {
                    foundSample = true;
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantGyroSampleIndex2[i] = sampleIndex;
                }

                sampleIndex++;
            }

            if (foundSample)
            {
                for (int i = 0; i < 3; i++)
                    _procFirstSignificantGyroSampleValue2[i] = _procBuffGyroscopeSamples2[i, _procFirstSignificantGyroSampleIndex2[i]];
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantGyroSampleIndex2[i] = -1;
                    _procFirstSignificantGyroSampleValue2[i] = _procLastSignificantGyroSampleValue1[i];
                }
            }

            // Magnetometer leading search for set 2, only when enabled.
            if (magDataInterpolationEnabled)
            {
                foundSample = false;
                sampleIndex = 0;
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantMagSampleValue2[i] = 0;
                    _procFirstNotSignificantMagSampleSeqLen2[i] = 0;
                }

                while (!foundSample && sampleIndex < _procBuffScanNumber2)
                {
                    if (_procBuffMagnetometerSamples2[0, sampleIndex] == 100000.0f)
                    {
                        for (int i = 0; i < 3; i++)
                            _procFirstNotSignificantMagSampleSeqLen2[i]++;
                    }
                    else
                    {
                        foundSample = true;
                        for (int i = 0; i < 3; i++)
                            _procFirstSignificantMagSampleIndex2[i] = sampleIndex;
                    }

                    sampleIndex++;
                }

                if (foundSample)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantMagSampleValue2[i] = _procBuffMagnetometerSamples2[i, _procFirstSignificantMagSampleIndex2[i]];
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        _procFirstSignificantMagSampleIndex2[i] = -1;
                        _procFirstSignificantMagSampleValue2[i] = _procLastSignificantMagSampleValue1[i];
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of FindLastSignificantSample1 for set 2. Its fallback uses the set 2 first values
        /// found when set 2 was filled.
        /// </summary>
        private void FindLastSignificantSample2(bool magDataInterpolationEnabled)
        {
            bool foundSample = false;
            int sampleIndex = _procBuffScanNumber2 - 1;

            for (int i = 0; i < 3; i++)
            {
                _procLastSignificantAccSampleValue2[i] = 0;
                _procLastNotSignificantAccSampleSeqLen2[i] = 0;
            }
            while (!foundSample && sampleIndex >= 0)
            {
                if (_procBuffAccelerometerSamples2[0, sampleIndex] == 100000.0f)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastNotSignificantAccSampleSeqLen2[i]++;
                }
                else
                {
                    foundSample = true;
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantAccSampleIndex2[i] = sampleIndex;
                }

                sampleIndex--;
            }

            if (foundSample)
            {
                for (int i = 0; i < 3; i++)
                    _procLastSignificantAccSampleValue2[i] = _procBuffAccelerometerSamples2[i, _procLastSignificantAccSampleIndex2[i]];
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantAccSampleIndex2[i] = -1;
                    // Falls back to set 2's own first values.
                    _procLastSignificantAccSampleValue2[i] = _procFirstSignificantAccSampleValue2[i];
                }
            }

            foundSample = false;
            sampleIndex = _procBuffScanNumber2 - 1;
            for (int i = 0; i < 3; i++)
            {
                _procLastSignificantGyroSampleValue2[i] = 0;
                _procLastNotSignificantGyroSampleSeqLen2[i] = 0;
            }
            while (!foundSample && sampleIndex >= 0)
            {
                if (_procBuffGyroscopeSamples2[0, sampleIndex] == 100000.0f)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastNotSignificantGyroSampleSeqLen2[i]++;
                }
                else
                {
                    foundSample = true;
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantGyroSampleIndex2[i] = sampleIndex;
                }

                sampleIndex--;
            }

            if (foundSample)
            {
                for (int i = 0; i < 3; i++)
                    _procLastSignificantGyroSampleValue2[i] = _procBuffGyroscopeSamples2[i, _procLastSignificantGyroSampleIndex2[i]];
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantGyroSampleIndex2[i] = -1;
                    _procLastSignificantGyroSampleValue2[i] = _procFirstSignificantGyroSampleValue2[i];
                }
            }

            // Magnetometer trailing search for set 2, only when enabled.
            if (magDataInterpolationEnabled)
            {
                foundSample = false;
                sampleIndex = _procBuffScanNumber2 - 1;
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantMagSampleValue2[i] = 0;
                    _procLastNotSignificantMagSampleSeqLen2[i] = 0;
                }

                while (!foundSample && sampleIndex >= 0)
                {
                    if (_procBuffMagnetometerSamples2[0, sampleIndex] == 100000.0f)
                    {
                        for (int i = 0; i < 3; i++)
                            _procLastNotSignificantMagSampleSeqLen2[i]++;
                    }
                    else
                    {
                        foundSample = true;
                        for (int i = 0; i < 3; i++)
                            _procLastSignificantMagSampleIndex2[i] = sampleIndex;
                    }

                    sampleIndex--;
                }

                if (foundSample)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantMagSampleValue2[i] = _procBuffMagnetometerSamples2[i, _procLastSignificantMagSampleIndex2[i]];
                }
                else
                {
                    for (int i = 0; i < 3; i++)
                    {
                        _procLastSignificantMagSampleIndex2[i] = -1;
                        _procLastSignificantMagSampleValue2[i] = _procFirstSignificantMagSampleValue2[i];
                    }
                }
            }
        }

        /// <summary>
        /// Fills the gap across the boundary from set 1 into set 2, one axis at a time, with a
        /// single straight line from set 1's last significant value to set 2's first significant
        /// value. Example: set 1's last significant value is 2.0 at index 7 of 10 (a run of 2), and
        /// set 2's first is 6.0 at index 1 (a run of 1). The step is 4/4 = 1, so set 1 indices 8
        /// and 9 become 3 and 4, and set 2 index 0 becomes 5. If either side has no significant
        /// sample, nothing is written for that sensor.
        /// </summary>
        private void InterpolateLastSeq1AndFirstSeq2(bool magDataInterpolationEnabled)
        {
            for (int i = 0; i < 3; i++)
            {
                if (_procLastSignificantAccSampleIndex1[i] != -1 && _procFirstSignificantAccSampleIndex2[i] != -1)
                {
                    float step = _procFirstSignificantAccSampleValue2[i] - _procLastSignificantAccSampleValue1[i];
                    // Dividing by the total run length plus one keeps both endpoints fixed. The
                    // divisor is at least 1 because both run lengths are non-negative.
                    step = step / (_procLastNotSignificantAccSampleSeqLen1[i] + _procFirstNotSignificantAccSampleSeqLen2[i] + 1);
                    float currValue = _procLastSignificantAccSampleValue1[i];
                    // multiplier keeps counting across both loops, so the line runs from set 1's
                    // tail straight into set 2's head without restarting.
                    int multiplier = 1;

                    for (int j = 0; j < _procLastNotSignificantAccSampleSeqLen1[i]; j++)
                    {
                        // Writes start just after the last significant sample. The run was counted
                        // up to SamplesNumber, so the last write lands on index SamplesNumber
                        // minus 1.
                        _procBuffAccelerometerSamples1[i, _procLastSignificantAccSampleIndex1[i] + 1 + j] = currValue + step * multiplier;
                        multiplier++;
                    }
                    for (int j = 0; j < _procFirstNotSignificantAccSampleSeqLen2[i]; j++)
                    {
                        // Set 2's leading run starts at index 0, so j is the position directly.
                        _procBuffAccelerometerSamples2[i, j] = currValue + step * multiplier;
                        multiplier++;
                    }
                }

                if (_procLastSignificantGyroSampleIndex1[i] != -1 && _procFirstSignificantGyroSampleIndex2[i] != -1)
                {
                    float step = _procFirstSignificantGyroSampleValue2[i] - _procLastSignificantGyroSampleValue1[i];
                    step = step / (_procLastNotSignificantGyroSampleSeqLen1[i] + _procFirstNotSignificantGyroSampleSeqLen2[i] + 1);
                    float currValue = _procLastSignificantGyroSampleValue1[i];
                    int multiplier = 1;

                    for (int j = 0; j < _procLastNotSignificantGyroSampleSeqLen1[i]; j++)
                    {
                        _procBuffGyroscopeSamples1[i, _procLastSignificantGyroSampleIndex1[i] + 1 + j] = currValue + step * multiplier;
                        multiplier++;
                    }
                    for (int j = 0; j < _procFirstNotSignificantGyroSampleSeqLen2[i]; j++)
                    {
                        _procBuffGyroscopeSamples2[i, j] = currValue + step * multiplier;
                        multiplier++;
                    }
                }

                // Magnetometer bridge, only when enabled.
                if (magDataInterpolationEnabled)
                {
                    if (_procLastSignificantMagSampleIndex1[i] != -1 && _procFirstSignificantMagSampleIndex2[i] != -1)
                    {
                        float step = _procFirstSignificantMagSampleValue2[i] - _procLastSignificantMagSampleValue1[i];
                        step = step / (_procLastNotSignificantMagSampleSeqLen1[i] + _procFirstNotSignificantMagSampleSeqLen2[i] + 1);
                        float currValue = _procLastSignificantMagSampleValue1[i];
                        int multiplier = 1;

                        for (int j = 0; j < _procLastNotSignificantMagSampleSeqLen1[i]; j++)
                        {
                            _procBuffMagnetometerSamples1[i, _procLastSignificantMagSampleIndex1[i] + 1 + j] = currValue + step * multiplier;
                            multiplier++;
                        }
                        for (int j = 0; j < _procFirstNotSignificantMagSampleSeqLen2[i]; j++)
                        {
                            _procBuffMagnetometerSamples2[i, j] = currValue + step * multiplier;
                            multiplier++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The same bridge in the other direction, from set 2's tail into set 1's head. It is used
        /// when set 1 has just received a block newer than set 2.
        /// </summary>
        private void InterpolateLastSeq2AndFirstSeq1(bool magDataInterpolationEnabled)
        {
            for (int i = 0; i < 3; i++)
            {
                if (_procLastSignificantAccSampleIndex2[i] != -1 && _procFirstSignificantAccSampleIndex1[i] != -1)
                {
                    float step = _procFirstSignificantAccSampleValue1[i] - _procLastSignificantAccSampleValue2[i];
                    step = step / (_procLastNotSignificantAccSampleSeqLen2[i] + _procFirstNotSignificantAccSampleSeqLen1[i] + 1);
                    float currValue = _procLastSignificantAccSampleValue2[i];
                    int multiplier = 1;

                    for (int j = 0; j < _procLastNotSignificantAccSampleSeqLen2[i]; j++)
                    {
                        // Writes just after set 2's last significant sample, up to the end of set
                        // 2's valid range.
                        _procBuffAccelerometerSamples2[i, _procLastSignificantAccSampleIndex2[i] + 1 + j] = currValue + step * multiplier;
                        multiplier++;
                    }
                    for (int j = 0; j < _procFirstNotSignificantAccSampleSeqLen1[i]; j++)
                    {
                        // Continues the same line into set 1, starting at index 0.
                        _procBuffAccelerometerSamples1[i, j] = currValue + step * multiplier;
                        multiplier++;
                    }
                }

                if (_procLastSignificantGyroSampleIndex2[i] != -1 && _procFirstSignificantGyroSampleIndex1[i] != -1)
                {
                    float step = _procFirstSignificantGyroSampleValue1[i] - _procLastSignificantGyroSampleValue2[i];
                    step = step / (_procLastNotSignificantGyroSampleSeqLen2[i] + _procFirstNotSignificantGyroSampleSeqLen1[i] + 1);
                    float currValue = _procLastSignificantGyroSampleValue2[i];
                    int multiplier = 1;

                    for (int j = 0; j < _procLastNotSignificantGyroSampleSeqLen2[i]; j++)
                    {
                        _procBuffGyroscopeSamples2[i, _procLastSignificantGyroSampleIndex2[i] + 1 + j] = currValue + step * multiplier;
                        multiplier++;
                    }
                    for (int j = 0; j < _procFirstNotSignificantGyroSampleSeqLen1[i]; j++)
                    {
                        _procBuffGyroscopeSamples1[i, j] = currValue + step * multiplier;
                        multiplier++;
                    }
                }

                // Magnetometer bridge, only when enabled.
                if (magDataInterpolationEnabled)
                {
                    if (_procLastSignificantMagSampleIndex2[i] != -1 && _procFirstSignificantMagSampleIndex1[i] != -1)
                    {
                        float step = _procFirstSignificantMagSampleValue1[i] - _procLastSignificantMagSampleValue2[i];
                        step = step / (_procLastNotSignificantMagSampleSeqLen2[i] + _procFirstNotSignificantMagSampleSeqLen1[i] + 1);
                        float currValue = _procLastSignificantMagSampleValue2[i];
                        int multiplier = 1;

                        for (int j = 0; j < _procLastNotSignificantMagSampleSeqLen2[i]; j++)
                        {
                            _procBuffMagnetometerSamples2[i, _procLastSignificantMagSampleIndex2[i] + 1 + j] = currValue + step * multiplier;
                            multiplier++;
                        }
                        for (int j = 0; j < _procFirstNotSignificantMagSampleSeqLen1[i]; j++)
                        {
                            _procBuffMagnetometerSamples1[i, j] = currValue + step * multiplier;
                            multiplier++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills each run of 100000.0f samples inside set 1 that lies between two significant
        /// samples, one axis at a time, with a straight line between them. It walks from just after
        /// the first significant index up to the last one, counting the run; at each significant
        /// sample it writes the run and makes that sample the new start. Example: x is 1.0 at index
        /// 2, indices 3 and 4 equal 100000.0f, and x is 4.0 at index 5, so the step is 3/3 = 1 and
        /// indices 3 and 4 become 2.0 and 3.0. Leading and trailing runs are left to the bridge and
        /// replicate methods.
        /// </summary>
        private void Interpolate1(bool magDataInterpolationEnabled)
        {
            for (int j = 0; j < 3; j++)
            {
                if (_procLastSignificantAccSampleIndex1[j] != -1 && _procFirstSignificantAccSampleIndex1[j] != -1)
                {
                    float step, currValue = _procFirstSignificantAccSampleValue1[j];
                    int i, firstIInrange, sampleSeqLen = 0;

                    i = _procFirstSignificantAccSampleIndex1[j] + 1;
                    firstIInrange = _procFirstSignificantAccSampleIndex1[j] + 1;
                    // The range ends at the last significant index, inclusive.
                    while (i <= _procLastSignificantAccSampleIndex1[j])
                    {
                        // Here each axis is tested on its own row, while the first and last
                        // indices came from row 0 only.
                        if (_procBuffAccelerometerSamples1[j, i] == 100000.0f)
                        {
                            sampleSeqLen++;
                        }
                        else
                        {
                            step = _procBuffAccelerometerSamples1[j, i] - currValue;
                            // The run length plus one steps span the distance between the two
                            // significant samples, so the written values stop one step short of
                            // the closing sample.
                            step = step / (sampleSeqLen + 1);
                            for (int k = 0; k < sampleSeqLen; k++)
                                _procBuffAccelerometerSamples1[j, firstIInrange + k] = currValue + step * (k + 1);

                            // The closing sample becomes the start of the next run; firstIInrange
                            // moves just past it and the run count restarts at 0.
                            currValue = _procBuffAccelerometerSamples1[j, i];
                            firstIInrange = i + 1;
                            sampleSeqLen = 0;
                        }

                        i++;
                    }
                }

                // Interior runs of the gyroscope, filled the same way.
                if (_procLastSignificantGyroSampleIndex1[j] != -1 && _procFirstSignificantGyroSampleIndex1[j] != -1)
                {
                    float step, currValue = _procFirstSignificantGyroSampleValue1[j];
                    int i, firstIInrange, sampleSeqLen = 0;

                    i = _procFirstSignificantGyroSampleIndex1[j] + 1;
                    firstIInrange = _procFirstSignificantGyroSampleIndex1[j] + 1;
                    while (i <= _procLastSignificantGyroSampleIndex1[j])
                    {
                        if (_procBuffGyroscopeSamples1[j, i] == 100000.0f)
                        {
                            sampleSeqLen++;
                        }
                        else
                        {
                            step = _procBuffGyroscopeSamples1[j, i] - currValue;
                            step = step / (sampleSeqLen + 1);
                            for (int k = 0; k < sampleSeqLen; k++)
                                _procBuffGyroscopeSamples1[j, firstIInrange + k] = currValue + step * (k + 1);

                            currValue = _procBuffGyroscopeSamples1[j, i];
                            firstIInrange = i + 1;
                            sampleSeqLen = 0;
                        }

                        i++;
                    }
                }

                // Interior runs of the magnetometer, only when enabled.
                if (magDataInterpolationEnabled)
                {
                    if (_procLastSignificantMagSampleIndex1[j] != -1 && _procFirstSignificantMagSampleIndex1[j] != -1)
                    {
                        float step, currValue = _procFirstSignificantMagSampleValue1[j];
                        int i, firstIInrange, sampleSeqLen = 0;

                        i = _procFirstSignificantMagSampleIndex1[j] + 1;
                        firstIInrange = _procFirstSignificantMagSampleIndex1[j] + 1;
                        while (i <= _procLastSignificantMagSampleIndex1[j])
                        {
                            if (_procBuffMagnetometerSamples1[j, i] == 100000.0f)
                            {
                                sampleSeqLen++;
                            }
                            else
                            {
                                step = _procBuffMagnetometerSamples1[j, i] - currValue;
                                step = step / (sampleSeqLen + 1);
                                for (int k = 0; k < sampleSeqLen; k++)
                                    _procBuffMagnetometerSamples1[j, firstIInrange + k] = currValue + step * (k + 1);

                                currValue = _procBuffMagnetometerSamples1[j, i];
                                firstIInrange = i + 1;
                                sampleSeqLen = 0;
                            }

                            i++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Interpolate1 for set 2, filling the interior runs between set 2's own first
        /// and last significant samples.
        /// </summary>
        private void Interpolate2(bool magDataInterpolationEnabled)
        {
            for (int j = 0; j < 3; j++)
            {
                if (_procLastSignificantAccSampleIndex2[j] != -1 && _procFirstSignificantAccSampleIndex2[j] != -1)
                {
                    float step, currValue = _procFirstSignificantAccSampleValue2[j];
                    int i, firstIInrange, sampleSeqLen = 0;

                    i = _procFirstSignificantAccSampleIndex2[j] + 1;
                    firstIInrange = _procFirstSignificantAccSampleIndex2[j] + 1;
                    while (i <= _procLastSignificantAccSampleIndex2[j])
                    {
                        if (_procBuffAccelerometerSamples2[j, i] == 100000.0f)
                        {
                            sampleSeqLen++;
                        }
                        else
                        {
                            step = _procBuffAccelerometerSamples2[j, i] - currValue;
                            // The step divides the difference by the run length plus one, as in
                            // Interpolate1.
                            step = step / (sampleSeqLen + 1);
                            for (int k = 0; k < sampleSeqLen; k++)
                                _procBuffAccelerometerSamples2[j, firstIInrange + k] = currValue + step * (k + 1);

                            currValue = _procBuffAccelerometerSamples2[j, i];
                            firstIInrange = i + 1;
                            sampleSeqLen = 0;
                        }

                        i++;
                    }
                }

                // Interior runs of the gyroscope for set 2.
                if (_procLastSignificantGyroSampleIndex2[j] != -1 && _procFirstSignificantGyroSampleIndex2[j] != -1)
                {
                    float step, currValue = _procFirstSignificantGyroSampleValue2[j];
                    int i, firstIInrange, sampleSeqLen = 0;

                    i = _procFirstSignificantGyroSampleIndex2[j] + 1;
                    firstIInrange = _procFirstSignificantGyroSampleIndex2[j] + 1;
                    while (i <= _procLastSignificantGyroSampleIndex2[j])
                    {
                        if (_procBuffGyroscopeSamples2[j, i] == 100000.0f)
                        {
                            sampleSeqLen++;
                        }
                        else
                        {
                            step = _procBuffGyroscopeSamples2[j, i] - currValue;
                            step = step / (sampleSeqLen + 1);
                            for (int k = 0; k < sampleSeqLen; k++)
                                _procBuffGyroscopeSamples2[j, firstIInrange + k] = currValue + step * (k + 1);

                            currValue = _procBuffGyroscopeSamples2[j, i];
                            firstIInrange = i + 1;
                            sampleSeqLen = 0;
                        }

                        i++;
                    }
                }

                // Interior runs of the magnetometer for set 2, only when enabled.
                if (magDataInterpolationEnabled)
                {
                    if (_procLastSignificantMagSampleIndex2[j] != -1 && _procFirstSignificantMagSampleIndex2[j] != -1)
                    {
                        float step, currValue = _procFirstSignificantMagSampleValue2[j];
                        int i, firstIInrange, sampleSeqLen = 0;

                        i = _procFirstSignificantMagSampleIndex2[j] + 1;
                        firstIInrange = _procFirstSignificantMagSampleIndex2[j] + 1;
                        while (i <= _procLastSignificantMagSampleIndex2[j])
                        {
                            if (_procBuffMagnetometerSamples2[j, i] == 100000.0f)
                            {
                                sampleSeqLen++;
                            }
                            else
                            {
                                step = _procBuffMagnetometerSamples2[j, i] - currValue;
                                step = step / (sampleSeqLen + 1);
                                for (int k = 0; k < sampleSeqLen; k++)
                                    _procBuffMagnetometerSamples2[j, firstIInrange + k] = currValue + step * (k + 1);

                                currValue = _procBuffMagnetometerSamples2[j, i];
                                firstIInrange = i + 1;
                                sampleSeqLen = 0;
                            }

                            i++;
                        }
                    }
                }
            }
        }

        #endregion PRIVATE METHODS
    }
}
