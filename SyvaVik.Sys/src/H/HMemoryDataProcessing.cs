using System;
using SyvaVik.Common;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.H.Definitions;

namespace SyvaVik.Sys.H
{
    /// <summary>
    /// Instances keep state across calls: one instance must receive the chunks of one stream in
    /// arrival order, because each call finishes the chunk stored by the call before it.
    /// </summary>
    internal class HMemoryDataProcessing
    {
        /// <summary>
        /// Missing-sample marker, compared with exact float equality; that works because samples
        /// are copied unchanged from the incoming args before any comparison. The Find scans test
        /// only row 0 (the first axis) of a sensor, while the Interpolate methods test each axis
        /// row on its own.
        /// </summary>
        private const float MeasurementNotAvailable = 100000f;

        #region === private fields for both buffers ===

        /// <summary>
        /// Buffer (1 or 2) that receives the next chunk. It alternates on every call after the
        /// first, and the other buffer holds the chunk that the call returns.
        /// </summary>
        private int _procBuffCurrNum;
        /// <summary>
        /// True until the first chunk is stored. That chunk has no predecessor, so it is only
        /// scanned and kept, and ProcessData returns null.
        /// </summary>
        private bool _procBuffFirstTime;
        /// <summary>
        /// Set when a chunk lands in the buffer and cleared when ProcessData returns that buffer.
        /// After any ProcessData call exactly one of the two flags is set, and ProcessLastData
        /// relies on this to find the chunk still waiting.
        /// </summary>
        private bool _procBuffDataAvailable1;
        private bool _procBuffDataAvailable2;

        /// <summary>
        /// Number of valid columns in the buffer-1 arrays for the stored chunk. Columns past it
        /// keep leftovers from older, longer chunks and are never scanned or written by the gap
        /// filling.
        /// </summary>
        private int     _procBuffScanNumber1;
        private readonly float[] _procBuffEmgSamples1;
        private readonly float[,] _procBuffFootSwSamples1;
        private readonly float[,,] _procBuffFootSwRawSamples1;
        /// <summary>
        /// Sample arrays are laid out as [row, sample]. The four IMU rows, the EMG row, the events
        /// and the foot-switch data are passed through untouched; only the three-axis
        /// accelerometer, gyroscope and magnetometer arrays are gap-filled.
        /// </summary>
        private readonly float[,] _procBuffImuSamples1;
        private readonly float[,] _procBuffAccelerometerSamples1;
        private readonly float[,] _procBuffGyroscopeSamples1;
        private readonly float[,] _procBuffMagnetometerSamples1;
        private readonly UInt16[] _procBuffRemoteControlEvents1;

        /// <summary>
        /// Chunk metadata is kept beside the samples so that the returned args describe the chunk
        /// they carry, not the newer chunk that arrived with the call.
        /// </summary>
        private bool    _procBuffTrialEnd1;
        private int     _procBuffTrialTransferredSamplesInPercent1;
        private int     _procBuffTrialId1;
        private int     _procBuffSensorNumber1;
        private int     _procBuffTrialStartDelay1;
        private DeviceError   _procBuffErrorCode1;
        private InsoleSize   _procBuffInsoleSize1;

        /// <summary>
        /// Buffer 2 mirrors buffer 1 field for field, and the two swap roles on every call.
        /// </summary>
        private int     _procBuffScanNumber2;
        private readonly float[] _procBuffEmgSamples2;
        private readonly float[,] _procBuffFootSwSamples2;
        private readonly float[,,] _procBuffFootSwRawSamples2;
        private readonly float[,] _procBuffImuSamples2;
        private readonly float[,] _procBuffAccelerometerSamples2;
        private readonly float[,] _procBuffGyroscopeSamples2;
        private readonly float[,] _procBuffMagnetometerSamples2;
        private readonly UInt16[] _procBuffRemoteControlEvents2;

        private bool    _procBuffTrialEnd2;
        private int     _procBuffTrialTransferredSamplesInPercent2;
        private int     _procBuffTrialId2;
        private int     _procBuffSensorNumber2;
        private int     _procBuffTrialStartDelay2;
        private DeviceError   _procBuffErrorCode2;
        private InsoleSize   _procBuffInsoleSize2;

        /// <summary>
        /// Accelerometer boundary bookkeeping for buffer 1: the index and per-axis value of the
        /// first and last real samples, plus the lengths of the missing runs before the first and
        /// after the last. An index of -1 means the chunk has no real sample at all. The three
        /// index entries and the three run-length entries always hold the same number, because
        /// presence is decided from axis 0 alone; only the value entries differ per axis.
        /// </summary>
        private readonly int[] _procFirstSignificantAccSampleIndex1;
        private readonly float[] _procFirstSignificantAccSampleValue1;
        private readonly int[] _procFirstNotSignificantAccSampleSeqLen1;
        private readonly int[] _procLastSignificantAccSampleIndex1;
        private readonly float[] _procLastSignificantAccSampleValue1;
        private readonly int[] _procLastNotSignificantAccSampleSeqLen1;

        /// <summary>
        /// The same bookkeeping for buffer 2. Each buffer's Find methods fall back on the other
        /// buffer's last value, or on their own first value, when they find no real sample.
        /// </summary>
        private readonly int[] _procFirstSignificantAccSampleIndex2;
        private readonly float[] _procFirstSignificantAccSampleValue2;
        private readonly int[] _procFirstNotSignificantAccSampleSeqLen2;
        private readonly int[] _procLastSignificantAccSampleIndex2;
        private readonly float[] _procLastSignificantAccSampleValue2;
        private readonly int[] _procLastNotSignificantAccSampleSeqLen2;

        /// <summary>
        /// Gyroscope counterpart, updated by the same scans as the accelerometer fields but
        /// independently of them, so the two sensors can have different boundary indices.
        /// </summary>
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

        /// <summary>
        /// Magnetometer counterpart. These arrays are updated only while
        /// magDataInterpolationEnabled is true; otherwise they keep whatever the last enabled scan
        /// left in them.
        /// </summary>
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

        /// <summary>
        /// maxScan fixes the column count of every sample array. A chunk whose SamplesNumber is
        /// larger than maxScan makes the copy loops in ProcessData throw IndexOutOfRangeException.
        /// </summary>
        internal HMemoryDataProcessing(int maxScan)
        {
            _procBuffEmgSamples1 = new float[maxScan];
            _procBuffRemoteControlEvents1 = new UInt16[maxScan];
            _procBuffFootSwSamples1 = new float[2, maxScan];
            _procBuffFootSwRawSamples1 = new float[2, 4, maxScan];
            _procBuffImuSamples1 = new float[4, maxScan];
            _procBuffAccelerometerSamples1 = new float[3, maxScan];
            _procBuffGyroscopeSamples1 = new float[3, maxScan];
            _procBuffMagnetometerSamples1 = new float[3, maxScan];
            // Each boundary array has one entry per axis, indexed 0 to 2.
            _procFirstSignificantAccSampleIndex1 = new int[3];
            _procFirstSignificantAccSampleValue1 = new float[3];
            _procFirstNotSignificantAccSampleSeqLen1 = new int[3];
            _procLastSignificantAccSampleIndex1 = new int[3];
            _procLastSignificantAccSampleValue1 = new float[3];
            _procLastNotSignificantAccSampleSeqLen1 = new int[3];
            _procFirstSignificantGyroSampleIndex1 = new int[3];
            _procFirstSignificantGyroSampleValue1 = new float[3];
            _procFirstNotSignificantGyroSampleSeqLen1 = new int[3];
            _procLastSignificantGyroSampleIndex1 = new int[3];
            _procLastSignificantGyroSampleValue1 = new float[3];
            _procLastNotSignificantGyroSampleSeqLen1 = new int[3];
            _procFirstSignificantMagSampleIndex1 = new int[3];
            _procFirstSignificantMagSampleValue1 = new float[3];
            _procFirstNotSignificantMagSampleSeqLen1 = new int[3];
            _procLastSignificantMagSampleIndex1 = new int[3];
            _procLastSignificantMagSampleValue1 = new float[3];
            _procLastNotSignificantMagSampleSeqLen1 = new int[3];

            _procBuffEmgSamples2 = new float[maxScan];
            _procBuffRemoteControlEvents2 = new UInt16[maxScan];
            _procBuffFootSwSamples2 = new float[2, maxScan];
            _procBuffFootSwRawSamples2 = new float[2, 4, maxScan];
            _procBuffImuSamples2 = new float[4, maxScan];
            _procBuffAccelerometerSamples2 = new float[3, maxScan];
            _procBuffGyroscopeSamples2 = new float[3, maxScan];
            _procBuffMagnetometerSamples2 = new float[3, maxScan];
            _procFirstSignificantAccSampleIndex2 = new int[3];
            _procFirstSignificantAccSampleValue2 = new float[3];
            _procFirstNotSignificantAccSampleSeqLen2 = new int[3];
            _procLastSignificantAccSampleIndex2 = new int[3];
            _procLastSignificantAccSampleValue2 = new float[3];
            _procLastNotSignificantAccSampleSeqLen2 = new int[3];
            _procFirstSignificantGyroSampleIndex2 = new int[3];
            _procFirstSignificantGyroSampleValue2 = new float[3];
            _procFirstNotSignificantGyroSampleSeqLen2 = new int[3];
            _procLastSignificantGyroSampleIndex2 = new int[3];
            _procLastSignificantGyroSampleValue2 = new float[3];
            _procLastNotSignificantGyroSampleSeqLen2 = new int[3];
            _procFirstSignificantMagSampleIndex2 = new int[3];
            _procFirstSignificantMagSampleValue2 = new float[3];
            _procFirstNotSignificantMagSampleSeqLen2 = new int[3];
            _procLastSignificantMagSampleIndex2 = new int[3];
            _procLastSignificantMagSampleValue2 = new float[3];
            _procLastNotSignificantMagSampleSeqLen2 = new int[3];

            // The value arrays start at zero. If the first chunk has no real sample,
            // FindFirstSignificantSample1 borrows buffer 2's last value, which is still this zero
            // because buffer 2 has not been scanned yet.
            for (int i = 0; i < 3; i++)
            {
                _procFirstSignificantAccSampleValue1[i] = 0f;
                _procFirstSignificantGyroSampleValue1[i] = 0f;
                _procFirstSignificantMagSampleValue1[i] = 0f;
                _procLastSignificantAccSampleValue1[i] = 0f;
                _procLastSignificantGyroSampleValue1[i] = 0f;
                _procLastSignificantMagSampleValue1[i] = 0f;
                _procFirstSignificantAccSampleValue2[i] = 0f;
                _procFirstSignificantGyroSampleValue2[i] = 0f;
                _procFirstSignificantMagSampleValue2[i] = 0f;
                _procLastSignificantAccSampleValue2[i] = 0f;
                _procLastSignificantGyroSampleValue2[i] = 0f;
                _procLastSignificantMagSampleValue2[i] = 0f;
            }
            // Filling starts with buffer 1, and the first-time flag sends that first call down the
            // path that returns nothing.
            _procBuffCurrNum = 1;
            _procBuffFirstTime = true;
            _procBuffDataAvailable1 = false;
            _procBuffDataAvailable2 = false;
            _procBuffInsoleSize1 = InsoleSize.Undefined;
            _procBuffInsoleSize2 = InsoleSize.Undefined;
        }

       /// <summary>
       /// Stores one incoming chunk and returns the previous chunk after gap filling, or null on
       /// the first call. For chunks A, B, C the calls return null, A, B. trialEndDetected reports
       /// the TrialEnd of the incoming chunk, while the returned args carry the TrialEnd of the
       /// older chunk; the incoming chunk itself is not returned here and can be obtained from
       /// ProcessLastData.
       /// </summary>
       internal WH_SensorMemoryDataAvailableEventArgs ProcessData(WH_SensorMemoryDataAvailableEventArgs dataAvailableEventArgs,
                                                                        bool magDataInterpolationEnabled,
                                                                        out bool trialEndDetected)
        {
            // Set from the incoming chunk before anything else, so it is valid on the first call
            // too, which returns null.
            trialEndDetected = dataAvailableEventArgs.TrialEnd;
            int i;

            // Buffer-1 path: the new chunk goes into buffer 1 and, except on the first call,
            // buffer 2 is finished and returned.
            if (_procBuffCurrNum == 1)
            {
                _procBuffScanNumber1 = dataAvailableEventArgs.SamplesNumber;
                _procBuffTrialEnd1 = dataAvailableEventArgs.TrialEnd;
                _procBuffTrialTransferredSamplesInPercent1 = dataAvailableEventArgs.TrialTransferredSamplesInPercent;
                _procBuffTrialId1 = dataAvailableEventArgs.TrialId;
                _procBuffSensorNumber1 = dataAvailableEventArgs.SensorNumber;
                _procBuffTrialStartDelay1 = dataAvailableEventArgs.TrialStartDelay;
                _procBuffErrorCode1 = dataAvailableEventArgs.ErrorCode;
                _procBuffInsoleSize1 = dataAvailableEventArgs.InsoleSize;

                // Copies the first SamplesNumber columns, so every incoming array must be at least
                // that wide in each row. A SamplesNumber of 0 copies nothing, and the later scans
                // then report -1 for this chunk.
                for (i = 0; i < dataAvailableEventArgs.SamplesNumber; i++)
                {
                    _procBuffEmgSamples1[i] = dataAvailableEventArgs.EmgSamples[i];
                    for (int j = 0; j < 4; j++)
                        _procBuffImuSamples1[j, i] = dataAvailableEventArgs.ImuSamples[j, i];
                    for (int j = 0; j < 3; j++)
                    {
                        _procBuffAccelerometerSamples1[j, i] = dataAvailableEventArgs.AccelerometerSamples[j, i];
                        _procBuffGyroscopeSamples1[j, i] = dataAvailableEventArgs.GyroscopeSamples[j, i];
                        _procBuffMagnetometerSamples1[j, i] = dataAvailableEventArgs.MagnetometerSamples[j, i];
                    }
                    _procBuffRemoteControlEvents1[i] = dataAvailableEventArgs.RemoteControlEvents[i];
                }
                // Foot-switch data has two rows, and the raw array keeps four sub-channels per row
                // and sample.
                for (int j = 0; j < 2; j++)
                {
                    for (i = 0; i < dataAvailableEventArgs.SamplesNumber; i++)
                    {
                        _procBuffFootSwSamples1[j, i] = dataAvailableEventArgs.FootSwSamples[j, i];
                        for (int k = 0; k < 4; k++)
                            _procBuffFootSwRawSamples1[j, k, i] = dataAvailableEventArgs.FootSwRawSamples[j, k, i];
                    }
                }
                // Marks buffer 1 as holding a chunk that has not been returned yet, so
                // ProcessLastData can flush it.
                _procBuffDataAvailable1 = true;

                // With no predecessor there is no boundary to bridge yet. Only the start of the
                // new chunk is measured, so the next call can bridge into its leading gap.
                if (_procBuffFirstTime)
                {
                    FindFirstSignificantSample1(magDataInterpolationEnabled);
                    _procBuffCurrNum = 2;
                    _procBuffFirstTime = false;
                    return null; //there is nothing to return if it is the first memory chunk
                }
                else
                {
                    // Order matters here. FindLastSignificantSample2 must run before
                    // FindFirstSignificantSample1, because a buffer 1 with no real sample borrows
                    // buffer 2's last value. Buffer 2's first-sample data was computed when it
                    // arrived. Bridging then fills buffer 2's trailing gap and buffer 1's leading
                    // gap, and Interpolate2 fills the inner gaps of buffer 2, which is now
                    // complete.
                    FindLastSignificantSample2(magDataInterpolationEnabled);
                    FindFirstSignificantSample1(magDataInterpolationEnabled);
                    InterpolateLastSeq2AndFirstSeq1(magDataInterpolationEnabled);
                    Interpolate2(magDataInterpolationEnabled);

                    //there can be more than one sample available now
                    WH_SensorMemoryDataAvailableEventArgs returnArg =
                        new WH_SensorMemoryDataAvailableEventArgs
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
                            ErrorCode = _procBuffErrorCode2,
                            InsoleSize = _procBuffInsoleSize2
                        };
                    // The next chunk goes into buffer 2, whose chunk has just been returned.
                    // Clearing its flag keeps ProcessLastData from returning that chunk a second
                    // time.
                    _procBuffCurrNum = 2;
                    _procBuffDataAvailable2 = false;

                    trialEndDetected = dataAvailableEventArgs.TrialEnd;
                    return returnArg;
                }
            }
            else
            {
                // Buffer-2 path, taken on the second call and on every other call after it: stores
                // the chunk in buffer 2 and finishes buffer 1.
                _procBuffScanNumber2 = dataAvailableEventArgs.SamplesNumber;
                _procBuffTrialEnd2 = dataAvailableEventArgs.TrialEnd;
                _procBuffTrialTransferredSamplesInPercent2 = dataAvailableEventArgs.TrialTransferredSamplesInPercent;
                _procBuffTrialId2 = dataAvailableEventArgs.TrialId;
                _procBuffSensorNumber2 = dataAvailableEventArgs.SensorNumber;
                _procBuffTrialStartDelay2 = dataAvailableEventArgs.TrialStartDelay;
                _procBuffErrorCode2 = dataAvailableEventArgs.ErrorCode;
                _procBuffInsoleSize2 = dataAvailableEventArgs.InsoleSize;
                // Same copy as the buffer-1 path; SamplesNumber must not exceed maxScan.
                for (i = 0; i < dataAvailableEventArgs.SamplesNumber; i++)
                {
                    _procBuffEmgSamples2[i] = dataAvailableEventArgs.EmgSamples[i];
                    for (int j = 0; j < 4; j++)
                        _procBuffImuSamples2[j, i] = dataAvailableEventArgs.ImuSamples[j, i];
                    for (int j = 0; j < 3; j++)
                    {
                        _procBuffAccelerometerSamples2[j, i] = dataAvailableEventArgs.AccelerometerSamples[j, i];
                        _procBuffGyroscopeSamples2[j, i] = dataAvailableEventArgs.GyroscopeSamples[j, i];
                        _procBuffMagnetometerSamples2[j, i] = dataAvailableEventArgs.MagnetometerSamples[j, i];
                    }
                    _procBuffRemoteControlEvents2[i] = dataAvailableEventArgs.RemoteControlEvents[i];
                }
                for (int j = 0; j < 2; j++)
                {
                    for (i = 0; i < dataAvailableEventArgs.SamplesNumber; i++)
                    {
                        _procBuffFootSwSamples2[j, i] = dataAvailableEventArgs.FootSwSamples[j, i];
                        for (int k = 0; k < 4; k++)
                            _procBuffFootSwRawSamples2[j, k, i] = dataAvailableEventArgs.FootSwRawSamples[j, k, i];
                    }
                }
                // Marks buffer 2 as pending until the following call returns it.
                _procBuffDataAvailable2 = true;

                // FindLastSignificantSample1 runs before FindFirstSignificantSample2 for the same
                // fallback reason as the other path. The bridge must also come before
                // Interpolate1, although the two touch different columns: the bridge writes only
                // outside buffer 1's first-to-last real range, and Interpolate1 writes only inside
                // it.
                FindLastSignificantSample1(magDataInterpolationEnabled);
                FindFirstSignificantSample2(magDataInterpolationEnabled);
                InterpolateLastSeq1AndFirstSeq2(magDataInterpolationEnabled);
                Interpolate1(magDataInterpolationEnabled);

                //there can be more than one sample available now
                WH_SensorMemoryDataAvailableEventArgs returnArg =
                    new WH_SensorMemoryDataAvailableEventArgs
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
                // The next chunk goes back into buffer 1 and is handled as a follow-on chunk,
                // since the first-time flag is already cleared.
                _procBuffCurrNum = 1;
                _procBuffDataAvailable1 = false;
                return returnArg;
            }
        }
        /// <summary>
        /// Flushes the chunk still held after the last ProcessData call, or returns null if none
        /// was ever stored. With no successor the trailing gap cannot be bridged, so after the
        /// inner gaps are interpolated, the last real reading is copied forward to the end of the
        /// chunk.
        /// </summary>
        internal WH_SensorMemoryDataAvailableEventArgs ProcessLastData(bool magDataInterpolationEnabled)
        {
            // Buffer 1's first-sample data was computed when the chunk arrived, and its leading
            // gap was bridged then if possible, so only the end of the chunk still needs scanning.
            if (_procBuffDataAvailable1)
            {
                // The last-sample scan must come first: Interpolate1 stops at the last real index
                // and the replication starts there.
                FindLastSignificantSample1(magDataInterpolationEnabled);
                Interpolate1(magDataInterpolationEnabled);
                ReplicateLastSignificantSample1(magDataInterpolationEnabled);
                WH_SensorMemoryDataAvailableEventArgs returnArg =
                    new WH_SensorMemoryDataAvailableEventArgs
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
                return returnArg;
            }
            else if (_procBuffDataAvailable2)
            {
                // Mirror of the buffer-1 flush, used when the final chunk landed in buffer 2.
                FindLastSignificantSample2(magDataInterpolationEnabled);
                Interpolate2(magDataInterpolationEnabled);
                ReplicateLastSignificantSample2(magDataInterpolationEnabled);
                WH_SensorMemoryDataAvailableEventArgs returnArg =
                    new WH_SensorMemoryDataAvailableEventArgs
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
                        ErrorCode = _procBuffErrorCode2,
                        InsoleSize = _procBuffInsoleSize2
                    };
                return returnArg;
            }
            // Reached only when ProcessData has never stored a chunk, since after any ProcessData
            // call one of the two flags is set.
            return null;
        }
        #region === methods for both buffers ===
        /// <summary>
        /// Overwrites buffer 1 from its last real sample to the end with that sample's per-axis
        /// value, which fills the trailing missing run. When the chunk has no real sample, the
        /// whole chunk gets the fallback value. That value was taken by FindLastSignificantSample1
        /// from the first-sample value, which was itself borrowed from buffer 2's last real
        /// reading. For example, buffer 2 ending on 4.5 followed by a fully missing buffer 1 gives
        /// 4.5 in every column.
        /// </summary>
        private void ReplicateLastSignificantSample1(bool magDataInterpolationEnabled)
        {
            //Replicate last significant accelerometer samples
            if (_procLastSignificantAccSampleIndex1[0] != -1 && _procLastSignificantAccSampleIndex1[0] < _procBuffScanNumber1)
            {
                // Starting at the last real index rewrites that sample with its own value and then
                // fills the run after it.
                for (int i = _procLastSignificantAccSampleIndex1[0]; i < _procBuffScanNumber1; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffAccelerometerSamples1[j, i] = _procLastSignificantAccSampleValue1[j];
                }
            }
            else
            {
                // Whole-chunk fill for the index -1 case. An empty chunk makes this loop do
                // nothing.
                for (int i = 0; i < _procBuffScanNumber1; i++)
                {
                    for (int j = 0; j < 3; j++)
                        _procBuffAccelerometerSamples1[j, i] = _procLastSignificantAccSampleValue1[j];
                }
            }
            //Replicate last significant gyroscope samples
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
            //Replicate last significant magnetometer samples
            if (magDataInterpolationEnabled)
            {
                // When magnetometer interpolation is disabled, the magnetometer columns are left
                // exactly as copied, missing markers included.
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
        /// Mirror of ReplicateLastSignificantSample1 for buffer 2. Its fallback chain runs through
        /// buffer 2's first value back to buffer 1's last real reading.
        /// </summary>
        private void ReplicateLastSignificantSample2(bool magDataInterpolationEnabled)
        {
            //Replicate last significant accelerometer samples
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
            //Replicate last significant gyroscope samples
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
            //Replicate last significant magnetometer samples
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
        /// Scans buffer 1 forward on axis 0 for the first sample that is not the missing marker. It
        /// records that index for all three axes, each axis's value there, and the count of missing
        /// samples before it. For example, axis 0 reading [NA, NA, 3.2, ...] gives index 2 and a
        /// leading run of 2. If the chunk has no real sample or is empty, the index becomes -1, the
        /// run equals SamplesNumber, and the value is borrowed from buffer 2's last real value.
        /// </summary>
        private void FindFirstSignificantSample1(bool magDataInterpolationEnabled)
        {
            bool significant = false;

            int j = 0;
            // The counters are reset because the loop below adds to them; otherwise runs from the
            // previous chunk in this buffer would accumulate.
            for (int i = 0; i < 3; i++)
            {
                _procFirstSignificantAccSampleValue1[i] = 0f;
                _procFirstNotSignificantAccSampleSeqLen1[i] = 0;
            }
            // The scan stops at the first real sample. The index arrays need no reset, because
            // both outcomes below write them.
            while (!significant && j < _procBuffScanNumber1)
            {
                // Only axis 0 is tested, so a sample counts as present or missing for all three
                // axes together.
                if (_procBuffAccelerometerSamples1[0, j] == MeasurementNotAvailable)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstNotSignificantAccSampleSeqLen1[i] += 1;
                }
                else
                {
                    significant = true;
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantAccSampleIndex1[i] = j;
                }
                j++;
            }
            // Each axis takes its own value at the shared index.
            if (significant)
                for (int i = 0; i < 3; i++)
                    _procFirstSignificantAccSampleValue1[i] = _procBuffAccelerometerSamples1[i, _procFirstSignificantAccSampleIndex1[i]];
            else
            {
                // -1 tells the bridge and interpolate methods to skip this chunk. The borrowed
                // value gives FindLastSignificantSample1 and the replication something to copy.
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantAccSampleIndex1[i] = -1;
                    _procFirstSignificantAccSampleValue1[i] = _procLastSignificantAccSampleValue2[i];
                }
            }

            //Find first significant gyroscopes samples
            significant = false;
            // The gyroscope scan repeats the accelerometer logic on its own arrays, so its index
            // can differ from the accelerometer's.
            j = 0;
            for (int i = 0; i < 3; i++)
            {
                _procFirstSignificantGyroSampleValue1[i] = 0f;
                _procFirstNotSignificantGyroSampleSeqLen1[i] = 0;
            }
            while (!significant && j < _procBuffScanNumber1)
            {
                if (_procBuffGyroscopeSamples1[0, j] == MeasurementNotAvailable)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstNotSignificantGyroSampleSeqLen1[i] += 1;
                }
                else
                {
                    significant = true;
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantGyroSampleIndex1[i] = j;
                }
                j++;
            }
            if (significant)
                for (int i = 0; i < 3; i++)
                    _procFirstSignificantGyroSampleValue1[i] = _procBuffGyroscopeSamples1[i, _procFirstSignificantGyroSampleIndex1[i]];
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantGyroSampleIndex1[i] = -1;
                    _procFirstSignificantGyroSampleValue1[i] = _procLastSignificantGyroSampleValue2[i];
                }
            }

            //Find first significant magnetometer samples
            if (magDataInterpolationEnabled)
            {
                // Skipped when disabled, which leaves the magnetometer bookkeeping from the last
                // enabled scan in place.
                significant = false;
                j = 0;
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantMagSampleValue1[i] = 0f;
                    _procFirstNotSignificantMagSampleSeqLen1[i] = 0;
                }
                while (!significant && j < _procBuffScanNumber1)
                {
                    if (_procBuffMagnetometerSamples1[0, j] == MeasurementNotAvailable)
                    {
                        for (int i = 0; i < 3; i++)
                            _procFirstNotSignificantMagSampleSeqLen1[i] += 1;
                    }
                    else
                    {
                        significant = true;
                        for (int i = 0; i < 3; i++)
                            _procFirstSignificantMagSampleIndex1[i] = j;
                    }
                    j++;
                }
                if (significant)
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantMagSampleValue1[i] = _procBuffMagnetometerSamples1[i, _procFirstSignificantMagSampleIndex1[i]];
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
        /// Scans buffer 1 backward from its last column for the last real sample on axis 0,
        /// counting the trailing missing run. For example, SamplesNumber 6 with axis 0 reading 5.0,
        /// NA, NA at columns 3, 4, 5 gives index 3 and a run of 2. With no real sample the index is
        /// -1 and the value falls back to buffer 1's own first-sample value, so
        /// FindFirstSignificantSample1 must already have run for this chunk.
        /// </summary>
        private void FindLastSignificantSample1(bool magDataInterpolationEnabled)
        {
            bool significant = false;

            // An empty chunk starts at -1, skips the loop, and takes the fallback.
            int j = _procBuffScanNumber1 - 1;
            for (int i = 0; i < 3; i++)
            {
                _procLastSignificantAccSampleValue1[i] = 0f;
                _procLastNotSignificantAccSampleSeqLen1[i] = 0;
            }
            while (!significant && j >= 0)
            {
                if (_procBuffAccelerometerSamples1[0, j] == MeasurementNotAvailable)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastNotSignificantAccSampleSeqLen1[i] += 1;
                }
                else
                {
                    significant = true;
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantAccSampleIndex1[i] = j;
                }
                j--;
            }
            // Since the run counts exactly the trailing missing columns, index plus run always
            // equals SamplesNumber minus 1 when a real sample is found.
            if (significant)
                for (int i = 0; i < 3; i++)
                    _procLastSignificantAccSampleValue1[i] = _procBuffAccelerometerSamples1[i, _procLastSignificantAccSampleIndex1[i]];
            else
            {
                // Fallback for a chunk with no real sample, so the replication has a value to
                // spread over it.
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantAccSampleIndex1[i] = -1;
                    _procLastSignificantAccSampleValue1[i] = _procFirstSignificantAccSampleValue1[i];
                }
            }

            //Find last significant gyroscopic samples
            significant = false;
            // The gyroscope backward scan is independent of the accelerometer one.
            j = _procBuffScanNumber1 - 1;
            for (int i = 0; i < 3; i++)
            {
                _procLastSignificantGyroSampleValue1[i] = 0f;
                _procLastNotSignificantGyroSampleSeqLen1[i] = 0;
            }
            while (!significant && j >= 0)
            {
                if (_procBuffGyroscopeSamples1[0, j] == MeasurementNotAvailable)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastNotSignificantGyroSampleSeqLen1[i] += 1;
                }
                else
                {
                    significant = true;
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantGyroSampleIndex1[i] = j;
                }
                j--;
            }
            if (significant)
                for (int i = 0; i < 3; i++)
                    _procLastSignificantGyroSampleValue1[i] = _procBuffGyroscopeSamples1[i, _procLastSignificantGyroSampleIndex1[i]];
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantGyroSampleIndex1[i] = -1;
                    _procLastSignificantGyroSampleValue1[i] = _procFirstSignificantGyroSampleValue1[i];
                }
            }

            //Find last significant magnetometer samples
            if (magDataInterpolationEnabled)
            {
                // Magnetometer scan, run only when enabled, like its forward counterpart.
                significant = false;
                j = _procBuffScanNumber1 - 1;
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantMagSampleValue1[i] = 0f;
                    _procLastNotSignificantMagSampleSeqLen1[i] = 0;
                }
                while (!significant && j >= 0)
                {
                    if (_procBuffMagnetometerSamples1[0, j] == MeasurementNotAvailable)
                    {
                        for (int i = 0; i < 3; i++)
                            _procLastNotSignificantMagSampleSeqLen1[i] += 1;
                    }
                    else
                    {
                        significant = true;
                        for (int i = 0; i < 3; i++)
                            _procLastSignificantMagSampleIndex1[i] = j;
                    }
                    j--;
                }
                if (significant)
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantMagSampleValue1[i] = _procBuffMagnetometerSamples1[i, _procLastSignificantMagSampleIndex1[i]];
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
        /// Mirror of FindFirstSignificantSample1 for buffer 2. Its fallback borrows buffer 1's last
        /// value, so FindLastSignificantSample1 must run first, as it does on the buffer-2 path of
        /// ProcessData.
        /// </summary>
        private void FindFirstSignificantSample2(bool magDataInterpolationEnabled)
        {
            bool significant = false;

            int j = 0;
            for (int i = 0; i < 3; i++)
            {
                _procFirstSignificantAccSampleValue2[i] = 0f;
                _procFirstNotSignificantAccSampleSeqLen2[i] = 0;
            }
            while (!significant && j < _procBuffScanNumber2)
            {
                if (_procBuffAccelerometerSamples2[0, j] == MeasurementNotAvailable)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstNotSignificantAccSampleSeqLen2[i] += 1;
                }
                else
                {
                    significant = true;
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantAccSampleIndex2[i] = j;
                }
                j++;
            }
            // Per-axis values are read at the shared index found on axis 0.
            if (significant)
                for (int i = 0; i < 3; i++)
                    _procFirstSignificantAccSampleValue2[i] = _procBuffAccelerometerSamples2[i, _procFirstSignificantAccSampleIndex2[i]];
            else
            {
                // -1 makes the bridge from buffer 1 skip this axis group.
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantAccSampleIndex2[i] = -1;
                    _procFirstSignificantAccSampleValue2[i] = _procLastSignificantAccSampleValue1[i];
                }
            }

            //Find first significant gyroscopes samples
            significant = false;
            j = 0;
            for (int i = 0; i < 3; i++)
            {
                _procFirstSignificantGyroSampleValue2[i] = 0f;
                _procFirstNotSignificantGyroSampleSeqLen2[i] = 0;
            }
            while (!significant && j < _procBuffScanNumber2)
            {
                if (_procBuffGyroscopeSamples2[0, j] == MeasurementNotAvailable)
                {
                    for (int i = 0; i < 3; i++)
                        _procFirstNotSignificantGyroSampleSeqLen2[i] += 1;
                }
                else
                {
                    significant = true;
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantGyroSampleIndex2[i] = j;
                }
                j++;
            }
            if (significant)
                for (int i = 0; i < 3; i++)
                    _procFirstSignificantGyroSampleValue2[i] = _procBuffGyroscopeSamples2[i, _procFirstSignificantGyroSampleIndex2[i]];
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantGyroSampleIndex2[i] = -1;
                    _procFirstSignificantGyroSampleValue2[i] = _procLastSignificantGyroSampleValue1[i];
                }
            }

            //Find first significant magnetometer samples
            if (magDataInterpolationEnabled)
            {
                significant = false;
                j = 0;
                for (int i = 0; i < 3; i++)
                {
                    _procFirstSignificantMagSampleValue2[i] = 0f;
                    _procFirstNotSignificantMagSampleSeqLen2[i] = 0;
                }
                while (!significant && j < _procBuffScanNumber2)
                {
                    if (_procBuffMagnetometerSamples2[0, j] == MeasurementNotAvailable)
                    {
                        for (int i = 0; i < 3; i++)
                            _procFirstNotSignificantMagSampleSeqLen2[i] += 1;
                    }
                    else
                    {
                        significant = true;
                        for (int i = 0; i < 3; i++)
                            _procFirstSignificantMagSampleIndex2[i] = j;
                    }
                    j++;
                }
                if (significant)
                    for (int i = 0; i < 3; i++)
                        _procFirstSignificantMagSampleValue2[i] = _procBuffMagnetometerSamples2[i, _procFirstSignificantMagSampleIndex2[i]];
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
        /// Mirror of FindLastSignificantSample1 for buffer 2. Its fallback is buffer 2's first
        /// value, which was computed when the chunk arrived.
        /// </summary>
        private void FindLastSignificantSample2(bool magDataInterpolationEnabled)
        {
            bool significant = false;

            int j = _procBuffScanNumber2 - 1;
            for (int i = 0; i < 3; i++)
            {
                _procLastSignificantAccSampleValue2[i] = 0f;
                _procLastNotSignificantAccSampleSeqLen2[i] = 0;
            }
            while (!significant && j >= 0)
            {
                if (_procBuffAccelerometerSamples2[0, j] == MeasurementNotAvailable)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastNotSignificantAccSampleSeqLen2[i] += 1;
                }
                else
                {
                    significant = true;
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantAccSampleIndex2[i] = j;
                }
                j--;
            }
            // As with buffer 1, a found index plus the trailing run reaches the last valid column
            // exactly.
            if (significant)
                for (int i = 0; i < 3; i++)
                    _procLastSignificantAccSampleValue2[i] = _procBuffAccelerometerSamples2[i, _procLastSignificantAccSampleIndex2[i]];
            else
            {
                // Fallback used by ReplicateLastSignificantSample2 when the final chunk has no
                // real sample.
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantAccSampleIndex2[i] = -1;
                    _procLastSignificantAccSampleValue2[i] = _procFirstSignificantAccSampleValue2[i];
                }
            }

            //Find last significant gyroscopic samples
            significant = false;
            j = _procBuffScanNumber2 - 1;
            for (int i = 0; i < 3; i++)
            {
                _procLastSignificantGyroSampleValue2[i] = 0f;
                _procLastNotSignificantGyroSampleSeqLen2[i] = 0;
            }
            while (!significant && j >= 0)
            {
                if (_procBuffGyroscopeSamples2[0, j] == MeasurementNotAvailable)
                {
                    for (int i = 0; i < 3; i++)
                        _procLastNotSignificantGyroSampleSeqLen2[i] += 1;
                }
                else
                {
                    significant = true;
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantGyroSampleIndex2[i] = j;
                }
                j--;
            }
            if (significant)
                for (int i = 0; i < 3; i++)
                    _procLastSignificantGyroSampleValue2[i] = _procBuffGyroscopeSamples2[i, _procLastSignificantGyroSampleIndex2[i]];
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantGyroSampleIndex2[i] = -1;
                    _procLastSignificantGyroSampleValue2[i] = _procFirstSignificantGyroSampleValue2[i];
                }
            }

            //Find last significant magnetometer samples
            if (magDataInterpolationEnabled)
            {
                significant = false;
                j = _procBuffScanNumber2 - 1;
                for (int i = 0; i < 3; i++)
                {
                    _procLastSignificantMagSampleValue2[i] = 0f;
                    _procLastNotSignificantMagSampleSeqLen2[i] = 0;
                }
                while (!significant && j >= 0)
                {
                    if (_procBuffMagnetometerSamples2[0, j] == MeasurementNotAvailable)
                    {
                        for (int i = 0; i < 3; i++)
                            _procLastNotSignificantMagSampleSeqLen2[i] += 1;
                    }
                    else
                    {
                        significant = true;
                        for (int i = 0; i < 3; i++)
                            _procLastSignificantMagSampleIndex2[i] = j;
                    }
                    j--;
                }
                if (significant)
                    for (int i = 0; i < 3; i++)
                        _procLastSignificantMagSampleValue2[i] = _procBuffMagnetometerSamples2[i, _procLastSignificantMagSampleIndex2[i]];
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
        /// Bridges the boundary where buffer 1 precedes buffer 2. The missing run after buffer 1's
        /// last real sample and the run before buffer 2's first real sample are treated as one gap
        /// and filled on a straight line between the two real values. For example, last value 2.0
        /// with 2 trailing missing, and first value 6.0 after 1 leading missing, gives a step of (6
        /// - 2) / 4 = 1, filling buffer 1 with 3 and 4 and buffer 2's column 0 with 5.
        /// </summary>
        private void InterpolateLastSeq1AndFirstSeq2(bool magDataInterpolationEnabled)
        {
            float aStep;
            for (int j = 0; j < 3; j++)
            {
                // Bridging needs a real sample on both sides. If either chunk has none, this
                // method leaves those samples unchanged.
                if (_procLastSignificantAccSampleIndex1[j] != -1 && _procFirstSignificantAccSampleIndex2[j] != -1)
                {
                    //Interpolate accelerometer samples
                    aStep = _procFirstSignificantAccSampleValue2[j] - _procLastSignificantAccSampleValue1[j];
                    // The divisor is the total gap length plus one, so the last step lands exactly
                    // on the next real value. It is at least 1, so it never divides by zero.
                    aStep /= (_procLastNotSignificantAccSampleSeqLen1[j] + _procFirstNotSignificantAccSampleSeqLen2[j] + 1);
                    float finalValue = _procLastSignificantAccSampleValue1[j];
                    // seqLen keeps counting across both loops, so the line continues from buffer 1
                    // into buffer 2 without restarting.
                    int seqLen = 1;
                    for (int i = 0; i < _procLastNotSignificantAccSampleSeqLen1[j]; i++)
                    {
                        // Writes start right after the last real index and, since the run was
                        // counted to the chunk's end, stop at the last valid column.
                        _procBuffAccelerometerSamples1[j, _procLastSignificantAccSampleIndex1[j] + 1 + i] = finalValue + aStep * seqLen;
                        seqLen += 1;
                    }
                    // Buffer 2's leading run always starts at column 0.
                    for (int i = 0; i < _procFirstNotSignificantAccSampleSeqLen2[j]; i++)
                    {
                        _procBuffAccelerometerSamples2[j, i] = finalValue + aStep * seqLen;
                        seqLen += 1;
                    }

                }
                // The gyroscope bridge uses its own indices and runs, so it can fire when the
                // accelerometer bridge does not.
                if (_procLastSignificantGyroSampleIndex1[j] != -1 && _procFirstSignificantGyroSampleIndex2[j] != -1)
                {
                    //Interpolate gyroscope samples
                    aStep = _procFirstSignificantGyroSampleValue2[j] - _procLastSignificantGyroSampleValue1[j];
                    // Same divisor rule as the accelerometer: gap length plus one, never zero.
                    aStep /= (_procLastNotSignificantGyroSampleSeqLen1[j] + _procFirstNotSignificantGyroSampleSeqLen2[j] + 1);
                    float finalValue = _procLastSignificantGyroSampleValue1[j];
                    int seqLen = 1;
                    for (int i = 0; i < _procLastNotSignificantGyroSampleSeqLen1[j]; i++)
                    {
                        _procBuffGyroscopeSamples1[j, _procLastSignificantGyroSampleIndex1[j] + 1 + i] = finalValue + aStep * seqLen;
                        seqLen += 1;
                    }
                    for (int i = 0; i < _procFirstNotSignificantGyroSampleSeqLen2[j]; i++)
                    {
                        _procBuffGyroscopeSamples2[j, i] = finalValue + aStep * seqLen;
                        seqLen += 1;
                    }
                }
                // The magnetometer bridge runs only when enabled, so its bookkeeping was refreshed
                // by the scans of this call.
                if (magDataInterpolationEnabled)
                {
                    if (_procLastSignificantMagSampleIndex1[j] != -1 && _procFirstSignificantMagSampleIndex2[j] != -1)
                    {
                        //Interpolate magnetometer samples
                        aStep = _procFirstSignificantMagSampleValue2[j] - _procLastSignificantMagSampleValue1[j];
                        aStep /= (_procLastNotSignificantMagSampleSeqLen1[j] + _procFirstNotSignificantMagSampleSeqLen2[j] + 1);
                        float finalValue = _procLastSignificantMagSampleValue1[j];
                        int seqLen = 1;
                        for (int i = 0; i < _procLastNotSignificantMagSampleSeqLen1[j]; i++)
                        {
                            _procBuffMagnetometerSamples1[j, _procLastSignificantMagSampleIndex1[j] + 1 + i] = finalValue + aStep * seqLen;
                            seqLen += 1;
                        }
                        for (int i = 0; i < _procFirstNotSignificantMagSampleSeqLen2[j]; i++)
                        {
                            _procBuffMagnetometerSamples2[j, i] = finalValue + aStep * seqLen;
                            seqLen += 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of InterpolateLastSeq1AndFirstSeq2 for the boundary where buffer 2 precedes
        /// buffer 1, used on the buffer-1 path of ProcessData after the first call.
        /// </summary>
        private void InterpolateLastSeq2AndFirstSeq1(bool magDataInterpolationEnabled)
        {
            float aStep;

            for (int j = 0; j < 3; j++)
            {
                // Both sides need a real sample; otherwise the gap around this boundary is not
                // bridged.
                if (_procLastSignificantAccSampleIndex2[j] != -1 && _procFirstSignificantAccSampleIndex1[j] != -1)
                {
                    //Interpolate accelerometer samples
                    aStep = _procFirstSignificantAccSampleValue1[j] - _procLastSignificantAccSampleValue2[j];
                    // For example, buffer 2 ending on 10 with one trailing missing sample and
                    // buffer 1 starting on 4 after one leading missing sample gives a step of (4 -
                    // 10) / 3 = -2, filling 8 and then 6.
                    aStep /= (_procLastNotSignificantAccSampleSeqLen2[j] + _procFirstNotSignificantAccSampleSeqLen1[j] + 1);
                    float finalValue = _procLastSignificantAccSampleValue2[j];
                    int seqLen = 1;
                    // Fills buffer 2's tail first, continuing the same step count into buffer 1's
                    // head below.
                    for (int i = 0; i < _procLastNotSignificantAccSampleSeqLen2[j]; i++)
                    {
                        _procBuffAccelerometerSamples2[j, _procLastSignificantAccSampleIndex2[j] + 1 + i] = finalValue + aStep * seqLen;
                        seqLen += 1;
                    }
                    // Buffer 1's leading run starts at column 0.
                    for (int i = 0; i < _procFirstNotSignificantAccSampleSeqLen1[j]; i++)
                    {
                        _procBuffAccelerometerSamples1[j, i] = finalValue + aStep * seqLen;
                        seqLen += 1;
                    }

                }
                if (_procLastSignificantGyroSampleIndex2[j] != -1 && _procFirstSignificantGyroSampleIndex1[j] != -1)
                {
                    //Interpolate gyroscope samples
                    aStep = _procFirstSignificantGyroSampleValue1[j] - _procLastSignificantGyroSampleValue2[j];
                    aStep /= (_procLastNotSignificantGyroSampleSeqLen2[j] + _procFirstNotSignificantGyroSampleSeqLen1[j] + 1);
                    float finalValue = _procLastSignificantGyroSampleValue2[j];
                    int seqLen = 1;
                    for (int i = 0; i < _procLastNotSignificantGyroSampleSeqLen2[j]; i++)
                    {
                        _procBuffGyroscopeSamples2[j, _procLastSignificantGyroSampleIndex2[j] + 1 + i] = finalValue + aStep * seqLen;
                        seqLen += 1;
                    }
                    for (int i = 0; i < _procFirstNotSignificantGyroSampleSeqLen1[j]; i++)
                    {
                        _procBuffGyroscopeSamples1[j, i] = finalValue + aStep * seqLen;
                        seqLen += 1;
                    }
                }
                if (magDataInterpolationEnabled)
                {
                    if (_procLastSignificantMagSampleIndex2[j] != -1 && _procFirstSignificantMagSampleIndex1[j] != -1)
                    {
                        //Interpolate magnetometer samples
                        aStep = _procFirstSignificantMagSampleValue1[j] - _procLastSignificantMagSampleValue2[j];
                        aStep /= (_procLastNotSignificantMagSampleSeqLen2[j] + _procFirstNotSignificantMagSampleSeqLen1[j] + 1);
                        float finalValue = _procLastSignificantMagSampleValue2[j];
                        int seqLen = 1;
                        for (int i = 0; i < _procLastNotSignificantMagSampleSeqLen2[j]; i++)
                        {
                            _procBuffMagnetometerSamples2[j, _procLastSignificantMagSampleIndex2[j] + 1 + i] = finalValue + aStep * seqLen;
                            seqLen += 1;
                        }
                        for (int i = 0; i < _procFirstNotSignificantMagSampleSeqLen1[j]; i++)
                        {
                            _procBuffMagnetometerSamples1[j, i] = finalValue + aStep * seqLen;
                            seqLen += 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills missing runs inside buffer 1 between its first and last real samples, axis by
        /// axis. It walks the columns after the first real one, counting consecutive missing
        /// samples; on reaching a real sample it spreads the run linearly from the previous real
        /// value. For example, [1, NA, NA, 7] gives a step of (7 - 1) / 3 = 2 and fills 3 and 5.
        /// Runs before the first or after the last real sample are left to the bridge and
        /// replication methods.
        /// </summary>
        private void Interpolate1(bool magDataInterpolationEnabled)
        {
            float finalValue, aStep;

            for (int j = 0; j < 3; j++)
            {
                // Needs both ends, so a chunk with no real sample is skipped. Unlike the Find
                // scans, each axis row is tested separately here, so a marker on another axis is
                // filled too.
                if (_procLastSignificantAccSampleIndex1[j] != -1 && _procFirstSignificantAccSampleIndex1[j] != -1)
                {
                    //Interpolate accelerometer samples
                    finalValue = _procFirstSignificantAccSampleValue1[j];
                    // k scans ahead, while i marks the first column of the current missing run.
                    int k = _procFirstSignificantAccSampleIndex1[j] + 1;
                    int i = _procFirstSignificantAccSampleIndex1[j] + 1;
                    int seqLen = 0;
                    // The bound is inclusive, so the last real sample closes the final inner run.
                    while (k <= _procLastSignificantAccSampleIndex1[j])
                    {
                        // A missing sample only lengthens the current run; nothing is written
                        // until the next real value is known.
                        if (_procBuffAccelerometerSamples1[j, k] == MeasurementNotAvailable)
                            seqLen += 1;
                        else
                        {
                            // The difference to the previous real value is split into seqLen + 1
                            // equal steps. A run of zero makes the fill loop do nothing.
                            aStep = _procBuffAccelerometerSamples1[j, k] - finalValue;
                            aStep /= (seqLen + 1);
                            for (int s = 0; s < seqLen; s++)
                                _procBuffAccelerometerSamples1[j, i + s] = finalValue + aStep * (s + 1);
                            // This real sample becomes the start of the next segment.
                            finalValue = _procBuffAccelerometerSamples1[j, k];
                            i = k + 1;
                            seqLen = 0;
                        }
                        k++;
                    }
                }
                // The gyroscope inner fill uses the gyroscope's own first and last indices.
                if (_procLastSignificantGyroSampleIndex1[j] != -1 && _procFirstSignificantGyroSampleIndex1[j] != -1)
                {
                    //Interpolate gyroscope samples
                    finalValue = _procFirstSignificantGyroSampleValue1[j];
                    int k = _procFirstSignificantGyroSampleIndex1[j] + 1;
                    int i = _procFirstSignificantGyroSampleIndex1[j] + 1;
                    int seqLen = 0;
                    while (k <= _procLastSignificantGyroSampleIndex1[j])
                    {
                        if (_procBuffGyroscopeSamples1[j, k] == MeasurementNotAvailable)
                            seqLen += 1;
                        else
                        {
                            aStep = _procBuffGyroscopeSamples1[j, k] - finalValue;
                            aStep /= (seqLen + 1);
                            for (int s = 0; s < seqLen; s++)
                                _procBuffGyroscopeSamples1[j, i + s] = finalValue + aStep * (s + 1);
                            finalValue = _procBuffGyroscopeSamples1[j, k];
                            i = k + 1;
                            seqLen = 0;
                        }
                        k++;
                    }
                }
                // The magnetometer inner fill runs only when enabled; otherwise its markers stay
                // in the output.
                if (magDataInterpolationEnabled)
                {
                    if (_procLastSignificantMagSampleIndex1[j] != -1 && _procFirstSignificantMagSampleIndex1[j] != -1)
                    {
                        //Interpolate magnetometer samples
                        finalValue = _procFirstSignificantMagSampleValue1[j];
                        int k = _procFirstSignificantMagSampleIndex1[j] + 1;
                        int i = _procFirstSignificantMagSampleIndex1[j] + 1;
                        int seqLen = 0;
                        while (k <= _procLastSignificantMagSampleIndex1[j])
                        {
                            if (_procBuffMagnetometerSamples1[j, k] == MeasurementNotAvailable)
                                seqLen += 1;
                            else
                            {
                                aStep = _procBuffMagnetometerSamples1[j, k] - finalValue;
                                aStep /= (seqLen + 1);
                                for (int s = 0; s < seqLen; s++)
                                    _procBuffMagnetometerSamples1[j, i + s] = finalValue + aStep * (s + 1);
                                finalValue = _procBuffMagnetometerSamples1[j, k];
                                i = k + 1;
                                seqLen = 0;
                            }
                            k++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of Interpolate1 for buffer 2. It runs once buffer 2's last real index is known,
        /// either on the buffer-1 path of ProcessData or in ProcessLastData.
        /// </summary>
        private void Interpolate2(bool magDataInterpolationEnabled)
        {
            float finalValue, aStep;

            for (int j = 0; j < 3; j++)
            {
                // Skipped for a chunk with no real sample, because both indices are -1 then.
                if (_procLastSignificantAccSampleIndex2[j] != -1 && _procFirstSignificantAccSampleIndex2[j] != -1)
                {
                    //Interpolate accelerometer samples
                    finalValue = _procFirstSignificantAccSampleValue2[j];
                    int k = _procFirstSignificantAccSampleIndex2[j] + 1;
                    int i = _procFirstSignificantAccSampleIndex2[j] + 1;
                    int seqLen = 0;
                    // The inclusive bound lets the last real sample close the final inner run.
                    while (k <= _procLastSignificantAccSampleIndex2[j])
                    {
                        if (_procBuffAccelerometerSamples2[j, k] == MeasurementNotAvailable)
                            seqLen += 1;
                        else
                        {
                            aStep = _procBuffAccelerometerSamples2[j, k] - finalValue;
                            aStep /= (seqLen + 1);
                            // Fills columns i to i + seqLen - 1, which are exactly the missing
                            // columns before k.
                            for (int s = 0; s < seqLen; s++)
                                _procBuffAccelerometerSamples2[j, i + s] = finalValue + aStep * (s + 1);
                            finalValue = _procBuffAccelerometerSamples2[j, k];
                            i = k + 1;
                            seqLen = 0;
                        }
                        k++;
                    }
                }
                if (_procLastSignificantGyroSampleIndex2[j] != -1 && _procFirstSignificantGyroSampleIndex2[j] != -1)
                {
                    //Interpolate gyroscope samples
                    finalValue = _procFirstSignificantGyroSampleValue2[j];
                    int k = _procFirstSignificantGyroSampleIndex2[j] + 1;
                    int i = _procFirstSignificantGyroSampleIndex2[j] + 1;
                    int seqLen = 0;
                    while (k <= _procLastSignificantGyroSampleIndex2[j])
                    {
                        if (_procBuffGyroscopeSamples2[j, k] == MeasurementNotAvailable)
                            seqLen += 1;
                        else
                        {
                            aStep = _procBuffGyroscopeSamples2[j, k] - finalValue;
                            aStep /= (seqLen + 1);
                            for (int s = 0; s < seqLen; s++)
                                _procBuffGyroscopeSamples2[j, i + s] = finalValue + aStep * (s + 1);
                            finalValue = _procBuffGyroscopeSamples2[j, k];
                            i = k + 1;
                            seqLen = 0;
                        }
                        k++;
                    }
                }
                if (magDataInterpolationEnabled)
                {
                    if (_procLastSignificantMagSampleIndex2[j] != -1 && _procFirstSignificantMagSampleIndex2[j] != -1)
                    {
                        //Interpolate magnetometer samples
                        finalValue = _procFirstSignificantMagSampleValue2[j];
                        int k = _procFirstSignificantMagSampleIndex2[j] + 1;
                        int i = _procFirstSignificantMagSampleIndex2[j] + 1;
                        int seqLen = 0;
                        while (k <= _procLastSignificantMagSampleIndex2[j])
                        {
                            if (_procBuffMagnetometerSamples2[j, k] == MeasurementNotAvailable)
                                seqLen += 1;
                            else
                            {
                                aStep = _procBuffMagnetometerSamples2[j, k] - finalValue;
                                aStep /= (seqLen + 1);
                                for (int s = 0; s < seqLen; s++)
                                    _procBuffMagnetometerSamples2[j, i + s] = finalValue + aStep * (s + 1);
                                finalValue = _procBuffMagnetometerSamples2[j, k];
                                i = k + 1;
                                seqLen = 0;
                            }
                            k++;
                        }
                    }
                }
            }
        }
        #endregion
        #region === memory packet decoders ===
        // A memory packet is 128 words: ten 12-word sample groups, then three magnetometer words,
        // the packet counter, the sensor number and three insole words. A group holds the EMG
        // sample, the events word, five raw foot-switch words, two foot-switch words and three IMU
        // words; the IMU words of the first six groups make the 18 IMU values of a start packet.
        private const int GroupWords = 12;

        /// <summary>
        /// Events word of the group last passed to CalculateEMG.
        /// </summary>
        internal ushort EventsAndDfp { get; private set; }
        /// <summary>
        /// Read from word 123 on every CalculateEMG call, so it reflects the packet last decoded.
        /// </summary>
        internal ushort DataPacketCounter { get; private set; }
        /// <summary>
        /// These arrays are reused and overwritten in place by each decode call, so values from an
        /// earlier call are lost unless the caller copies them.
        /// </summary>
        internal readonly ushort[] FootSwRaw = new ushort[5];
        internal readonly ushort[] FootSw = new ushort[2];
        /// <summary>
        /// Six groups times three words, filled in group order by CalculateIMU.
        /// </summary>
        internal readonly short[] IMU = new short[18];
        /// <summary>
        /// Filled from the three words that follow the ten groups.
        /// </summary>
        internal readonly short[] MAG = new short[3];

        /// <summary>
        /// Decodes the sample group at offset: the EMG word (offset binary, in microvolts) into emg,
        /// and the events and foot-switch words into their properties.
        /// </summary>
        internal void CalculateEMG(ushort[] packet, int offset, ref float emg)
        {
            // The ushort word is promoted to int before the subtraction, so the offset-binary
            // midpoint 32768 maps to 0 and word 0 maps to -32768 without wrapping; for example,
            // 33768 gives 1000 ADC units before scaling. offset must point at the start of a
            // group.
            emg = (float)((packet[offset] - 32768) * HConstant.EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT);
            EventsAndDfp = packet[offset + 1];
            // Raw foot-switch words sit at group words 2 to 6, and the two foot-switch words at 7
            // and 8.
            Array.Copy(packet, offset + 2, FootSwRaw, 0, 5);
            Array.Copy(packet, offset + 7, FootSw, 0, 2);
            // Word 10 * 12 + 3 = 123, right after the three magnetometer words.
            DataPacketCounter = packet[10 * GroupWords + 3];
        }

        /// <summary>
        /// Gathers the three IMU words of each of the first six groups into IMU, in order.
        /// </summary>
        internal void CalculateIMU(ushort[] packet)
        {
            // i / 3 selects the group and i % 3 the word within its IMU triple; for example, i = 7
            // reads word 2 * 12 + 9 + 1 = 34. In an unchecked context the cast reinterprets the
            // word as signed, so 65535 becomes -1.
            for (int i = 0; i < IMU.Length; i++)
                IMU[i] = (short)packet[(i / 3) * GroupWords + 9 + i % 3];
        }

        /// <summary>
        /// Static because it reads only the packet: word 124 holds the sensor number.
        /// </summary>
        internal static int SensorOf(ushort[] packet)
        {
            return packet[10 * GroupWords + 4];
        }

        internal void CalculateMAG(ushort[] packet)
        {
            // Reads words 120 to 122, reinterpreted as signed in the same way as the IMU words.
            for (int i = 0; i < MAG.Length; i++)
                MAG[i] = (short)packet[10 * GroupWords + i];
        }

        /// <summary>
        /// Every packet carries one insole sample of three words, written at row insoleSampleNumber,
        /// which then advances; the packet carries no insole motion data.
        /// </summary>
        internal void CalculateInsole(ushort[] packet, ref float[,] insoleSamples, ref float[,] insoleImuSamples,
            ref float[,] insoleAccelerometerSamples, ref float[,] insoleGyroscopeSamples, ref float[,] insoleMagnetometerSamples,
            ref int insoleSampleNumber, ref int insoleImuSampleNumber)
        {
            // Words 125 to 127 are stored unchanged as floats. insoleSampleNumber must be a valid
            // row of insoleSamples, or the write throws IndexOutOfRangeException. The other ref
            // arrays and insoleImuSampleNumber are not touched.
            for (int i = 0; i < 3; i++)
                insoleSamples[insoleSampleNumber, i] = packet[10 * GroupWords + 5 + i];
            // Advances by one row per packet, so the caller's row count equals the number of
            // packets decoded.
            insoleSampleNumber++;
        }
        #endregion
    }
}
