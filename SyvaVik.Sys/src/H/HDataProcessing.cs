/*
 * Pairs each incoming acquisition buffer with the one before it so that IMU accelerometer,
 * gyroscope and magnetometer samples holding the 100000 placeholder can be replaced by
 * straight-line interpolation, including runs that cross from one buffer into the next. Two full
 * slots, suffixed 1 and 2, take turns: each ProcessData call copies the new buffer into one slot
 * and returns the other, so output lags input by one call and the very first call returns null.
 * When imuRawMixedDataAcq is set, the Find methods record per channel and axis the first and last
 * real sample and the placeholder run lengths around them. InterpolateLastSeqXAndFirstSeqY then
 * fills the run straddling the two slots, and InterpolateX fills the runs inside the slot about to
 * be returned. These methods share state only through the First/Last index, value and run-length
 * fields, so they must run in the order ProcessData calls them.
 */
using System;
using System.Linq;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Sys.H
{
    /// <summary>
    /// Stateful across calls and uses no locking, so ProcessData must be called from one thread at
    /// a time and in acquisition order, because the interpolation joins the tail of one buffer to
    /// the head of the next.
    /// </summary>
    class HDataProcessing
    {
        // buffer 1 data
        private int _procBuffCurrNum;
        /// <summary>
        /// Together with _procBuffCurrNum, which is 1 or 2 and names the slot the next call writes
        /// into, this flag makes the first call fill slot 1, run only the head search, and return
        /// null, since there is no earlier buffer to hand back yet.
        /// </summary>
        bool _procBuffFirstTime;
        /// <summary>
        /// Scan counts tell how many leading entries of the matching sample arrays hold current
        /// data; entries past the count keep values from an older buffer, because the copy loops
        /// write only that many scans.
        /// </summary>
        private int _procBuffScanNumber1;
        private int _procBuffInsoleScanNumber1;
        private int _procBuffInsoleImuScanNumber1;
        /// <summary>
        /// The sample arrays are allocated once in the constructor for the largest scan counts and
        /// reused for every buffer placed in this slot; the last index is the scan.
        /// </summary>
        private readonly float[,] _procBuffEmgSamples1;      // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ScanNumber]
        private readonly float[,] _procBuffFootSwSamples1;   // [ProtocolDefinitions.NUM_OF_FSW_CHANNELS_USB3, ScanNumber]
        private readonly float[,,] _procBuffFootSwRawSamples1; // [ProtocolDefinitions.NUM_OF_FSW_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_IMUS_USB3, ScanNumber]
        private readonly float[,,] _procBuffImuSamples1;     // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_IMUS_USB3, ScanNumber]
        private readonly float[,,] _procBuffAccelerometerSamples1; // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_AXES_USB3, ScanNumber]
        private readonly float[,,] _procBuffGyroscopeSamples1;     // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_AXES_USB3, ScanNumber]
        private readonly float[,,] _procBuffMagnetometerSamples1;  // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_AXES_USB3, ScanNumber]
        /// <summary>
        /// Insole pressure, insole IMU, insole accelerometer and insole gyroscope arrays use their
        /// own scan counts and are copied through unchanged; no Find or Interpolate method reads or
        /// writes them.
        /// </summary>
        private readonly float[,,] _procBuffInsoleSamples1;  // [ProtocolDefinitions.NUM_OF_INSOLES, ProtocolDefinitions.NUM_OF_INSOLE_PRESSURE_SENSORS, InsoleScanNumber]
        private readonly float[,,] _procBuffInsoleImuSamples1;    // [ProtocolDefinitions.NUM_OF_INSOLES, ProtocolDefinitions.NUM_OF_IMUS_USB3, InsoleImuScanNumber]
        private readonly float[,,] _procBuffInsoleAccelerometerSamples1; // [ProtocolDefinitions.NUM_OF_INSOLES, ProtocolDefinitions.NUM_OF_AXES_USB3, InsoleImuScanNumber]
        private readonly float[,,] _procBuffInsoleGyroscopeSamples1;     // [ProtocolDefinitions.NUM_OF_INSOLES, ProtocolDefinitions.NUM_OF_AXES_USB3, InsoleImuScanNumber]
        /// <summary>
        /// Per-channel state arrays are copied element by element for each buffer, so they reflect
        /// only the latest buffer stored in this slot.
        /// </summary>
        private readonly short[] _procBuffSensorStates1;
        private readonly short[] _procBuffFootSwSensorStates1;
        private short[] _procBuffInsoleStates1;
        /// <summary>
        /// Trigger flags and trigger scan indices are stored as received and handed back with the
        /// same slot; they are not shifted or adjusted for the one-call delay.
        /// </summary>
        private bool _procBuffStartTriggerDetected1;
        private bool _procBuffStopTriggerDetected1;
        private int _procBuffStartTriggerScan1;
        private int _procBuffStopTriggerScan1;
        private bool _procBuffStartInsoleTriggerDetected1;
        private bool _procBuffStopInsoleTriggerDetected1;
        private int _procBuffStartInsoleTriggerScan1;
        private int _procBuffStopInsoleTriggerScan1;
        private bool _procBuffStartInsoleImuTriggerDetected1;
        private bool _procBuffStopInsoleImuTriggerDetected1;
        private int _procBuffStartInsoleImuTriggerScan1;
        private int _procBuffStopInsoleImuTriggerScan1;
        private int _procBuffDataTransferRate1;
        private bool _procBuffUsbLowPerformance1;
        /// <summary>
        /// _reserved_A1 is filled up to ScanNumber and _reserved_B1 up to InsoleScanNumber,
        /// matching the sizes maxScan and maxInsoleScan given in the constructor.
        /// </summary>
        private readonly int[] _reserved_A1;
        private readonly int[] _reserved_B1;
        /// <summary>
        /// One remote-control event value per scan, copied for the first ScanNumber scans only.
        /// </summary>
        private readonly UInt16[] _procBuffRemoteControlEvents1;
        private UInt16 _procBuffRemoteControlState1;
        private int _procUSBlostPackets1;

        // USB3 buffer 2 data
        private int _procBuffScanNumber2;
        private int _procBuffInsoleScanNumber2;
        private int _procBuffInsoleImuScanNumber2;
        /// <summary>
        /// Slot 2 mirrors slot 1 field for field; any field added to one slot must also be copied
        /// in the other branch of ProcessData and placed in both result initializers.
        /// </summary>
        private readonly float[,] _procBuffEmgSamples2;      // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ScanNumber]
        private readonly float[,] _procBuffFootSwSamples2;   // [ProtocolDefinitions.NUM_OF_FSW_CHANNELS_USB3, ScanNumber]
        private readonly float[,,] _procBuffFootSwRawSamples2; // [ProtocolDefinitions.NUM_OF_FSW_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_IMUS_USB3, ScanNumber]
        private readonly float[,,] _procBuffImuSamples2;     // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_IMUS_USB3, ScanNumber]
        private readonly float[,,] _procBuffAccelerometerSamples2; // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_AXES_USB3, ScanNumber]
        private readonly float[,,] _procBuffGyroscopeSamples2;     // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_AXES_USB3, ScanNumber]
        private readonly float[,,] _procBuffMagnetometerSamples2;  // [ProtocolDefinitions.NUM_OF_EMG_CHANNELS_USB3, ProtocolDefinitions.NUM_OF_AXES_USB3, ScanNumber]
        private readonly float[,,] _procBuffInsoleSamples2;  // [ProtocolDefinitions.NUM_OF_INSOLES, ProtocolDefinitions.NUM_OF_INSOLE_PRESSURE_SENSORS, InsoleScanNumber]
        private readonly float[,,] _procBuffInsoleImuSamples2;    // [ProtocolDefinitions.NUM_OF_INSOLES, ProtocolDefinitions.NUM_OF_IMUS_USB3, InsoleImuScanNumber]
        private readonly float[,,] _procBuffInsoleAccelerometerSamples2; // [ProtocolDefinitions.NUM_OF_INSOLES, ProtocolDefinitions.NUM_OF_AXES_USB3, InsoleImuScanNumber]
        private readonly float[,,] _procBuffInsoleGyroscopeSamples2;     // [ProtocolDefinitions.NUM_OF_INSOLES, ProtocolDefinitions.NUM_OF_AXES_USB3, InsoleImuScanNumber]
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
        private int _procBuffDataTransferRate2;
        private bool _procBuffUsbLowPerformance2;
        private readonly int[] _reserved_A2;
        private readonly int[] _reserved_B2;
        private readonly UInt16[] _procBuffRemoteControlEvents2;
        private int _procUSBlostPackets2;
        private UInt16 _procBuffRemoteControlState2;

        /// <summary>
        /// Per channel and axis, the scan index of the first sample in slot 1 whose axis-0 value is
        /// not the 100000 placeholder, or -1 when the slot has none; a -1 here stops every
        /// interpolation that needs this endpoint.
        /// </summary>
        private readonly int[,] _procFirstSignificantAccSampleIndex1;
        /// <summary>
        /// Value at that first real scan, or, when none exists, the last real value carried over
        /// from slot 2 so the chain of known values is not broken.
        /// </summary>
        private readonly float[,] _procFirstSignificantAccSampleValue1;
        /// <summary>
        /// Number of placeholder scans in front of the first real scan; when no real scan is found
        /// it equals the slot's scan count.
        /// </summary>
        private readonly int[,] _procFirstNotSignificantAccSampleSeqLen1;

        /// <summary>
        /// Counterparts for the end of slot 1: index of the last real scan found by stepping back
        /// from the end, its value, and the count of trailing placeholder scans after it.
        /// </summary>
        private readonly int[,] _procLastSignificantAccSampleIndex1;
        private readonly float[,] _procLastSignificantAccSampleValue1;
        private readonly int[,] _procLastNotSignificantAccSampleSeqLen1;

        /// <summary>
        /// Slot 2 bookkeeping for the accelerometer, with the same meaning as the slot 1 fields
        /// above.
        /// </summary>
        private readonly int[,] _procFirstSignificantAccSampleIndex2;
        private readonly float[,] _procFirstSignificantAccSampleValue2;
        private readonly int[,] _procFirstNotSignificantAccSampleSeqLen2;

        private readonly int[,] _procLastSignificantAccSampleIndex2;
        private readonly float[,] _procLastSignificantAccSampleValue2;
        private readonly int[,] _procLastNotSignificantAccSampleSeqLen2;

        /// <summary>
        /// Gyroscope bookkeeping for both slots follows exactly the accelerometer pattern, with its
        /// own indices, values and run lengths.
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
        /// Magnetometer bookkeeping for both slots follows exactly the accelerometer pattern as
        /// well.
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
        /// Read on every Find and Interpolate pass for its _sensorType entries, which decide which
        /// of the four channels are treated as inertial; a change there takes effect on the next
        /// call.
        /// </summary>
        private readonly HDataTransfer _dataTransfer;

        /// <summary>
        /// maxScan, maxInsoleScan and maxInsoleImuScan are upper bounds; a later buffer whose scan
        /// counts exceed them makes the copy loops in ProcessData throw IndexOutOfRangeException.
        /// </summary>
        internal HDataProcessing(HDataTransfer dataTransfer, int maxScan, int maxInsoleScan, int maxInsoleImuScan)
        {
            _dataTransfer = dataTransfer;

            // The copy loops in ProcessData and every Find and Interpolate method hard-code the
            // same 4, 3, 2 and 64 bounds used in these allocations, so changing a dimension here
            // means changing those loops too.
            _procBuffEmgSamples1 = new float[4, maxScan];
            _procBuffFootSwSamples1 = new float[2, maxScan];
            _procBuffFootSwRawSamples1 = new float[2, 4, maxScan];
            _procBuffImuSamples1 = new float[4, 4, maxScan];
            _procBuffAccelerometerSamples1 = new float[4, 3, maxScan];
            _procBuffGyroscopeSamples1 = new float[4, 3, maxScan];
            _procBuffMagnetometerSamples1 = new float[4, 3, maxScan];
            _procBuffInsoleSamples1 = new float[2, 64, maxInsoleScan];
            _procBuffInsoleImuSamples1 = new float[2, 4, maxInsoleImuScan];
            _procBuffInsoleAccelerometerSamples1 = new float[2, 3, maxInsoleImuScan];
            _procBuffInsoleGyroscopeSamples1 = new float[2, 3, maxInsoleImuScan];
            _procBuffSensorStates1 = new short[4];
            _procBuffFootSwSensorStates1 = new short[2];
            _procBuffInsoleStates1 = new short[2];
            // Reserved arrays take their lengths from the scan maxima, matching the loop bounds
            // ProcessData uses when copying them.
            _reserved_A1 = new int[maxScan];
            _reserved_B1 = new int[maxInsoleScan];
            _procBuffRemoteControlEvents1 = new ushort[maxScan];

            // Each bookkeeping array is indexed [channel, axis], which is why the Find and
            // Interpolate methods loop k over 4 channels and i over 3 axes.
            _procFirstSignificantAccSampleIndex1 = new int[4, 3];
            _procFirstSignificantAccSampleValue1 = new float[4, 3];
            _procFirstNotSignificantAccSampleSeqLen1 = new int[4, 3];

            _procLastSignificantAccSampleIndex1 = new int[4, 3];
            _procLastSignificantAccSampleValue1 = new float[4, 3];
            _procLastNotSignificantAccSampleSeqLen1 = new int[4, 3];

            _procFirstSignificantGyroSampleIndex1 = new int[4, 3];
            _procFirstSignificantGyroSampleValue1 = new float[4, 3];
            _procFirstNotSignificantGyroSampleSeqLen1 = new int[4, 3];

            _procLastSignificantGyroSampleIndex1 = new int[4, 3];
            _procLastSignificantGyroSampleValue1 = new float[4, 3];
            _procLastNotSignificantGyroSampleSeqLen1 = new int[4, 3];

            _procFirstSignificantMagSampleIndex1 = new int[4, 3];
            _procFirstSignificantMagSampleValue1 = new float[4, 3];
            _procFirstNotSignificantMagSampleSeqLen1 = new int[4, 3];

            _procLastSignificantMagSampleIndex1 = new int[4, 3];
            _procLastSignificantMagSampleValue1 = new float[4, 3];
            _procLastNotSignificantMagSampleSeqLen1 = new int[4, 3];

            _procBuffEmgSamples2 = new float[4, maxScan];
            _procBuffFootSwSamples2 = new float[2, maxScan];
            _procBuffFootSwRawSamples2 = new float[2, 4, maxScan];
            _procBuffImuSamples2 = new float[4, 4, maxScan];
            _procBuffAccelerometerSamples2 = new float[4, 3, maxScan];
            _procBuffGyroscopeSamples2 = new float[4, 3, maxScan];
            _procBuffMagnetometerSamples2 = new float[4, 3, maxScan];
            _procBuffInsoleSamples2 = new float[2, 64, maxInsoleScan];
            _procBuffInsoleImuSamples2 = new float[2, 4, maxInsoleImuScan];
            _procBuffInsoleAccelerometerSamples2 = new float[2, 3, maxInsoleImuScan];
            _procBuffInsoleGyroscopeSamples2 = new float[2, 3, maxInsoleImuScan];
            _procBuffSensorStates2 = new short[4];
            _procBuffFootSwSensorStates2 = new short[2];
            _procBuffInsoleStates2 = new short[2];
            _reserved_A2 = new int[maxScan];
            _reserved_B2 = new int[maxInsoleScan];
            _procBuffRemoteControlEvents2 = new ushort[maxScan];

            _procFirstSignificantAccSampleIndex2 = new int[4, 3];
            _procFirstSignificantAccSampleValue2 = new float[4, 3];
            _procFirstNotSignificantAccSampleSeqLen2 = new int[4, 3];

            _procLastSignificantAccSampleIndex2 = new int[4, 3];
            _procLastSignificantAccSampleValue2 = new float[4, 3];
            _procLastNotSignificantAccSampleSeqLen2 = new int[4, 3];

            _procFirstSignificantGyroSampleIndex2 = new int[4, 3];
            _procFirstSignificantGyroSampleValue2 = new float[4, 3];
            _procFirstNotSignificantGyroSampleSeqLen2 = new int[4, 3];

            _procLastSignificantGyroSampleIndex2 = new int[4, 3];
            _procLastSignificantGyroSampleValue2 = new float[4, 3];
            _procLastNotSignificantGyroSampleSeqLen2 = new int[4, 3];

            _procFirstSignificantMagSampleIndex2 = new int[4, 3];
            _procFirstSignificantMagSampleValue2 = new float[4, 3];
            _procFirstNotSignificantMagSampleSeqLen2 = new int[4, 3];

            _procLastSignificantMagSampleIndex2 = new int[4, 3];
            _procLastSignificantMagSampleValue2 = new float[4, 3];
            _procLastNotSignificantMagSampleSeqLen2 = new int[4, 3];

            // New float arrays already start at zero, so this loop only restates the starting
            // values; they matter because a FindLast fallback can read a First value, or a
            // FindFirst fallback a Last value, before any search has written it.
            for (int emgCh = 0; emgCh < 4; ++emgCh)
            {
                for (int k = 0; k < 3; ++k)
                {
                    _procFirstSignificantAccSampleValue1[emgCh, k] = 0.0F;
                    _procFirstSignificantGyroSampleValue1[emgCh, k] = 0.0F;
                    _procFirstSignificantMagSampleValue1[emgCh, k] = 0.0F;
                    _procLastSignificantAccSampleValue1[emgCh, k] = 0.0F;
                    _procLastSignificantGyroSampleValue1[emgCh, k] = 0.0F;
                    _procLastSignificantMagSampleValue1[emgCh, k] = 0.0F;

                    _procFirstSignificantAccSampleValue2[emgCh, k] = 0.0F;
                    _procFirstSignificantGyroSampleValue2[emgCh, k] = 0.0F;
                    _procFirstSignificantMagSampleValue2[emgCh, k] = 0.0F;
                    _procLastSignificantAccSampleValue2[emgCh, k] = 0.0F;
                    _procLastSignificantGyroSampleValue2[emgCh, k] = 0.0F;
                    _procLastSignificantMagSampleValue2[emgCh, k] = 0.0F;
                }
            }

            // Start by writing into slot 1; _procBuffFirstTime marks that slot 2 holds nothing
            // yet.
            _procBuffCurrNum = 1;
            _procBuffFirstTime = true;
        }

        /// <summary>
        /// Stores the incoming buffer and returns the previously stored one, with its non-significant IMU samples interpolated; returns null on the first call
        /// </summary>
        internal DataAvailableEventArgs ProcessData(DataAvailableEventArgs dataAvailableEventArgs, Boolean imuRawMixedDataAcq, Boolean isMemoryReading)
        {
            // _procBuffCurrNum picks the slot to overwrite; the other slot, filled by the previous
            // call, is the one returned, so each output is one call behind its input.
            if (_procBuffCurrNum == 1)
            {
                // Scalar metadata is copied by value into slot 1 so it travels with this buffer's
                // samples until the buffer is returned on the next call.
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

                // Only the first ScanNumber entries are copied; the source arrays must hold at
                // least that many and ScanNumber must not exceed maxScan, otherwise the indexing
                // throws.
                for (int i = 0; i < dataAvailableEventArgs.ScanNumber; ++i)
                {
                    _reserved_A1[i] = dataAvailableEventArgs.Reserved_A[i];
                    _procBuffRemoteControlEvents1[i] = dataAvailableEventArgs.RemoteControlEvents[i];
                }
                // The two insoles are copied with their own scan counts, InsoleScanNumber for
                // pressure and InsoleImuScanNumber for the insole IMU, accelerometer and gyroscope
                // data.
                for (int i = 0; i < 2; ++i)
                {
                    for (int j = 0; j < dataAvailableEventArgs.InsoleScanNumber; ++j)
                        for (int k = 0; k < 64; ++k)
                            _procBuffInsoleSamples1[i, k, j] = dataAvailableEventArgs.InsoleSamples[i, k, j];
                    for (int j = 0; j < dataAvailableEventArgs.InsoleImuScanNumber; ++j)
                    {
                        for (int k = 0; k < 4; ++k) _procBuffInsoleImuSamples1[i, k, j] = dataAvailableEventArgs.InsoleImuSamples[i, k, j];
                        for (int k = 0; k < 3; ++k)
                        {
                            _procBuffInsoleAccelerometerSamples1[i, k, j] = dataAvailableEventArgs.InsoleAccelerometerSamples[i, k, j];
                            _procBuffInsoleGyroscopeSamples1[i, k, j] = dataAvailableEventArgs.InsoleGyroscopeSamples[i, k, j];
                        }
                    }
                    _procBuffInsoleStates1[i] = dataAvailableEventArgs.InsoleStates[i];
                }
                // Reserved_B follows the insole scan count rather than ScanNumber.
                for (int j = 0; j < dataAvailableEventArgs.InsoleScanNumber; ++j)
                {
                    _reserved_B1[j] = dataAvailableEventArgs.Reserved_B[j];
                }
                // Each of the four channels gets its EMG, four-value IMU and three-axis
                // accelerometer, gyroscope and magnetometer samples copied element by element, so
                // the later interpolation edits these internal copies and leaves the caller's
                // arrays as they were.
                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; ++j)
                    {
                        _procBuffEmgSamples1[i, j] = dataAvailableEventArgs.EmgSamples[i, j];
                        for (int k = 0; k < 4; ++k) _procBuffImuSamples1[i, k, j] = dataAvailableEventArgs.ImuSamples[i, k, j];
                        for (int k = 0; k < 3; ++k)
                        {
                            _procBuffAccelerometerSamples1[i, k, j] = dataAvailableEventArgs.AccelerometerSamples[i, k, j];
                            _procBuffGyroscopeSamples1[i, k, j] = dataAvailableEventArgs.GyroscopeSamples[i, k, j];
                            _procBuffMagnetometerSamples1[i, k, j] = dataAvailableEventArgs.MagnetometerSamples[i, k, j];
                        }
                    }
                    // Sensor state is per channel, not per scan, so it is copied once after the
                    // scan loop.
                    _procBuffSensorStates1[i] = dataAvailableEventArgs.SensorStates[i];
                }
                // Foot-switch samples follow ScanNumber; raw foot-switch data has four values per
                // scan for each of the two inputs.
                for (int i = 0; i < 2; ++i)
                {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; ++j)
                    {
                        _procBuffFootSwSamples1[i, j] = dataAvailableEventArgs.FootSwSamples[i, j];
                        for (int k = 0; k < 4; ++k) _procBuffFootSwRawSamples1[i, k, j] = dataAvailableEventArgs.FootSwRawSamples[i, k, j];
                    }
                    _procBuffFootSwSensorStates1[i] = dataAvailableEventArgs.FootSwSensorStates[i];
                }

                // First call ever: slot 2 is empty, so only the head of slot 1 can be examined.
                // Its first real samples are recorded now so the boundary interpolation can use
                // them when the next buffer lands in slot 2.
                if (_procBuffFirstTime)
                {
                    if (imuRawMixedDataAcq)
                    {
                        FindFirstSignificantSample1();
                        // first sample is saved in the class as _procFirstSignificantAccSampleValue1 and _procFirstSignificantGyroSampleValue1
                    }
                    // The next call writes slot 2, and the first-time path is never taken again
                    // for this instance.
                    _procBuffCurrNum = 2;
                    _procBuffFirstTime = false;
                    // Callers must accept null on the first call; no buffer is lost, as slot 1 is
                    // returned by the second call.
                    return null;
                }

                // Steady state with slot 1 just written and slot 2 about to be returned.
                // FindLastSignificantSample2 must run before FindFirstSignificantSample1 because
                // the latter's fallback copies the last values of slot 2; both endpoints must
                // exist before the boundary fill, and Interpolate2 finishes the interior of slot 2
                // last.
                if (imuRawMixedDataAcq)
                {
                    // Slot 2's head was already filled by the previous call's boundary
                    // interpolation and its First fields were set then; stepping back from the end
                    // still finds the last original real sample, because the filled head lies
                    // before it.
                    FindLastSignificantSample2();
                   
                    // Recomputes slot 1's head fields for the new buffer, replacing the values
                    // left from when slot 1 held an older buffer.
                    FindFirstSignificantSample1();
                    // Fills the trailing placeholders of slot 2 and the leading placeholders of
                    // slot 1 as one straight line, so slot 1's head is ready before slot 1 is
                    // returned on the next call.
                    InterpolateLastSeq2AndFirstSeq1();
                    // Interior runs of slot 2 lie between its first and last real samples, both
                    // now known, so slot 2 is complete when returned below.
                    Interpolate2();
                }

                // The result holds references to slot 2's arrays, not copies; the next call writes
                // its buffer into slot 2, so a consumer must finish with or copy this data before
                // calling ProcessData again. Analog fields are always reported as empty.
                DataAvailableEventArgs result = new DataAvailableEventArgs()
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
                // The next call writes into slot 2, the slot being returned now, which is what
                // makes the reuse rule above necessary.
                _procBuffCurrNum = 2;
                return result;
            }
            else
            {
                // Mirror of the slot 1 copy above; the same scan-count bounds and maxima apply.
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
                // Same ScanNumber-bounded copy as for slot 1; entries past ScanNumber keep older
                // data.
                for (int i = 0; i < dataAvailableEventArgs.ScanNumber; ++i)
                {
                    _reserved_A2[i] = dataAvailableEventArgs.Reserved_A[i];
                    _procBuffRemoteControlEvents2[i] = dataAvailableEventArgs.RemoteControlEvents[i];
                }
                for (int i = 0; i < 2; ++i)
                {
                    for (int j = 0; j < dataAvailableEventArgs.InsoleScanNumber; ++j)
                        for (int k = 0; k < 64; ++k)
                            _procBuffInsoleSamples2[i, k, j] = dataAvailableEventArgs.InsoleSamples[i, k, j];
                    for (int j = 0; j < dataAvailableEventArgs.InsoleImuScanNumber; ++j)
                    {
                        for (int k = 0; k < 4; ++k) _procBuffInsoleImuSamples2[i, k, j] = dataAvailableEventArgs.InsoleImuSamples[i, k, j];
                        for (int k = 0; k < 3; ++k)
                        {
                            _procBuffInsoleAccelerometerSamples2[i, k, j] = dataAvailableEventArgs.InsoleAccelerometerSamples[i, k, j];
                            _procBuffInsoleGyroscopeSamples2[i, k, j] = dataAvailableEventArgs.InsoleGyroscopeSamples[i, k, j];
                        }
                    }
                    _procBuffInsoleStates2[i] = dataAvailableEventArgs.InsoleStates[i];
                }
                for (int j = 0; j < dataAvailableEventArgs.InsoleScanNumber; ++j)
                {
                    _reserved_B2[j] = dataAvailableEventArgs.Reserved_B[j];
                }
                // Channel data copied element by element into slot 2, so interpolation edits only
                // these internal arrays.
                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; ++j)
                    {
                        _procBuffEmgSamples2[i, j] = dataAvailableEventArgs.EmgSamples[i, j];
                        for (int k = 0; k < 4; ++k) _procBuffImuSamples2[i, k, j] = dataAvailableEventArgs.ImuSamples[i, k, j];
                        for (int k = 0; k < 3; ++k)
                        {
                            _procBuffAccelerometerSamples2[i, k, j] = dataAvailableEventArgs.AccelerometerSamples[i, k, j];
                            _procBuffGyroscopeSamples2[i, k, j] = dataAvailableEventArgs.GyroscopeSamples[i, k, j];
                            _procBuffMagnetometerSamples2[i, k, j] = dataAvailableEventArgs.MagnetometerSamples[i, k, j];
                        }
                    }
                    _procBuffSensorStates2[i] = dataAvailableEventArgs.SensorStates[i];
                }
                for (int i = 0; i < 2; ++i)
                {
                    for (int j = 0; j < dataAvailableEventArgs.ScanNumber; ++j)
                    {
                        _procBuffFootSwSamples2[i, j] = dataAvailableEventArgs.FootSwSamples[i, j];
                        for (int k = 0; k < 4; ++k) _procBuffFootSwRawSamples2[i, k, j] = dataAvailableEventArgs.FootSwRawSamples[i, k, j];
                    }
                    _procBuffFootSwSensorStates2[i] = dataAvailableEventArgs.FootSwSensorStates[i];
                }
                // Slot 2 just written and slot 1 about to be returned. FindLastSignificantSample1
                // runs first, so its fallback reads slot 1's First values set when slot 1 arrived;
                // FindFirstSignificantSample2's fallback then reads the Last values of slot 1 just
                // computed.
                if (imuRawMixedDataAcq)
                {
                   
                    // Steps back from the end of slot 1 to find where its trailing placeholder run
                    // begins.
                    FindLastSignificantSample1();
                    // Records the head of the new slot 2; these fields are kept and reused by
                    // Interpolate2 on the next call.
                    FindFirstSignificantSample2();
                    // Joins slot 1's tail and slot 2's head with one line; slot 2's head is
                    // therefore already filled when slot 2 is later returned.
                    InterpolateLastSeq1AndFirstSeq2();
                    // Fills interior runs of slot 1, whose head was filled on the previous call
                    // and whose tail was filled just above.
                    Interpolate1();
                }

                // The result references slot 1's arrays directly; the next call overwrites slot 1,
                // so the consumer must be done with them before calling again.
                DataAvailableEventArgs result = new DataAvailableEventArgs()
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
                    RemoteControlEvents =_procBuffRemoteControlEvents1,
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

                // The next call writes into slot 1, the slot just returned.
                _procBuffCurrNum = 1;
                return result;
            }
        }

        /// <summary>
        /// For each inertial channel, walks slot 1 forward until axis 0 holds a real value. That
        /// scan index is recorded for all three axes, so the axes of one sensor share run lengths
        /// and endpoints here. Example: axis-0 values 100000, 100000, 3.5 give run length 2 and
        /// index 2, and each axis's value is read at scan 2.
        /// </summary>
        private void FindFirstSignificantSample1()
        {
            //(2)	For computing the IMU samples, we find the last significant sample of buffer 2, and the first significant sample of buffer 1. To do that, we step back from the end of buffer ?1, scan by scan, and stop when we find a significant (not 100000) sample value. We do the same with buffer 2 starting at index 0. We also count the two sequences of non-significant samples. Once two such consecutive significant samples were found (as recorded in the last significant sample), we can recover the non-significant values by interpolation between the pairs of samples: 

            for (int k = 0; k < 4; ++k)
            {
                // Non-inertial channels are skipped entirely, and their bookkeeping fields keep
                // whatever values they had.
                if (_dataTransfer._sensorType[k] == SensorMode.INERTIAL_SENSOR || _dataTransfer._sensorType[k] == SensorMode.EMG_INERTIAL_SENSOR)
                {
                    // The loop below ends once notFound becomes true, which happens at the first
                    // scan whose axis-0 value is not the placeholder.
                    bool notFound = false;
                    int seqNum = 0;
                    for (int i = 0; i < 3; ++i)
                    {
                        // Run lengths are reset so counts do not accumulate across calls; the
                        // index needs no reset because both outcomes below assign it.
                        _procFirstSignificantAccSampleValue1[k, i] = 0.0F;
                        _procFirstNotSignificantAccSampleSeqLen1[k, i] = 0;
                    }
                    // With _procBuffScanNumber1 equal to 0 the loop body never runs, so the
                    // channel falls into the not-found branch with index -1.
                    while (!notFound && seqNum < _procBuffScanNumber1)
                    {
                        // Exact float equality is used, so only a sample stored as exactly 100000f
                        // counts as a placeholder.
                        if (_procBuffAccelerometerSamples1[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procFirstNotSignificantAccSampleSeqLen1[k, i]++;
                        }
                        else
                        {
                            // Stopping here leaves the run length equal to the number of
                            // placeholders before this scan.
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procFirstSignificantAccSampleIndex1[k, i] = seqNum;
                        }
                        ++seqNum;
                    }
                    // The three axes are read at the shared index, so each axis gets its own
                    // endpoint value.
                    if (notFound) for (int i = 0; i < 3; ++i) _procFirstSignificantAccSampleValue1[k, i] = _procBuffAccelerometerSamples1[k, i, _procFirstSignificantAccSampleIndex1[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            // Index -1 marks that slot 1 has no real sample for this channel; both
                            // the boundary and the interior interpolation skip it, leaving its
                            // placeholders in place.
                            _procFirstSignificantAccSampleIndex1[k, i] = -1;
                            // The value carries over slot 2's last real value, so a FindLast
                            // fallback on this slot still has a value to copy.
                            _procFirstSignificantAccSampleValue1[k, i] = _procLastSignificantAccSampleValue2[k, i];
                        }

                    // The gyroscope search repeats the accelerometer logic, testing only axis 0
                    // and sharing the found index across the three axes.
                    notFound = false;
                    seqNum = 0;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procFirstSignificantGyroSampleValue1[k, i] = 0.0F;
                        _procFirstNotSignificantGyroSampleSeqLen1[k, i] = 0;
                    }
                    // Same bound as above: an empty slot leaves the gyroscope index at -1.
                    while (!notFound && seqNum < _procBuffScanNumber1)
                    {
                        if (_procBuffGyroscopeSamples1[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procFirstNotSignificantGyroSampleSeqLen1[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procFirstSignificantGyroSampleIndex1[k, i] = seqNum;
                        }
                        ++seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procFirstSignificantGyroSampleValue1[k, i] = _procBuffGyroscopeSamples1[k, i, _procFirstSignificantGyroSampleIndex1[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            _procFirstSignificantGyroSampleIndex1[k, i] = -1;
                            _procFirstSignificantGyroSampleValue1[k, i] = _procLastSignificantGyroSampleValue2[k, i];
                        }
                    
                    // The magnetometer search repeats the same logic with its own fields.
                    notFound = false;
                    seqNum = 0;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procFirstSignificantMagSampleValue1[k, i] = 0.0F;
                        _procFirstNotSignificantMagSampleSeqLen1[k, i] = 0;
                    }
                    while (!notFound && seqNum < _procBuffScanNumber1)
                    {
                        if (_procBuffMagnetometerSamples1[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procFirstNotSignificantMagSampleSeqLen1[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procFirstSignificantMagSampleIndex1[k, i] = seqNum;
                        }
                        ++seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procFirstSignificantMagSampleValue1[k, i] = _procBuffMagnetometerSamples1[k, i, _procFirstSignificantMagSampleIndex1[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            _procFirstSignificantMagSampleIndex1[k, i] = -1;
                            _procFirstSignificantMagSampleValue1[k, i] = _procLastSignificantMagSampleValue2[k, i];
                        }
                }
            }

        }

        /// <summary>
        /// For each inertial channel, steps back from the last scan of slot 1 until axis 0 holds a
        /// real value. Example: ten scans with placeholders at 8 and 9 give run length 2 and index
        /// 7; the boundary interpolation then fills scans 8 and 9.
        /// </summary>
        private void FindLastSignificantSample1()
        {
            //(2)	For computing the IMU samples, we find the last significant sample of buffer 2, and the first significant sample of buffer 1. To do that, we step back from the end of buffer ?1, scan by scan, and stop when we find a significant (not 100000) sample value. We do the same with buffer 2 starting at index 0. We also count the two sequences of non-significant samples. Once two such consecutive significant samples were found (as recorded in the last significant sample), we can recover the non-significant values by interpolation between the pairs of samples: 

            for (int k = 0; k < 4; ++k)
            {
                if (_dataTransfer._sensorType[k] == SensorMode.INERTIAL_SENSOR || _dataTransfer._sensorType[k] == SensorMode.EMG_INERTIAL_SENSOR)
                {
                    bool notFound = false;
                    // Starts at the last valid scan; with a scan count of 0 this is -1, so the
                    // loop is skipped and the index becomes -1.
                    int seqNum = _procBuffScanNumber1 - 1;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procLastSignificantAccSampleValue1[k, i] = 0.0F;
                        _procLastNotSignificantAccSampleSeqLen1[k, i] = 0;
                    }
                    // Stops at the first real scan met from the end, or after checking scan 0.
                    while (!notFound && seqNum >= 0)
                    {
                        if (_procBuffAccelerometerSamples1[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procLastNotSignificantAccSampleSeqLen1[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procLastSignificantAccSampleIndex1[k, i] = seqNum;
                        }
                        --seqNum;
                    }
                    // Each axis takes its value at the shared last index.
                    if (notFound) for (int i = 0; i < 3; ++i) _procLastSignificantAccSampleValue1[k, i] = _procBuffAccelerometerSamples1[k, i, _procLastSignificantAccSampleIndex1[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            // No real sample anywhere in slot 1, so every interpolation that needs
                            // this endpoint is skipped.
                            _procLastSignificantAccSampleIndex1[k, i] = -1;
                            // Falls back to slot 1's First value, set when slot 1 arrived and
                            // itself possibly carried from slot 2.
                            _procLastSignificantAccSampleValue1[k, i] = _procFirstSignificantAccSampleValue1[k, i];
                        }

                    notFound = false;
                    seqNum = _procBuffScanNumber1 - 1;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procLastSignificantGyroSampleValue1[k, i] = 0.0F;
                        _procLastNotSignificantGyroSampleSeqLen1[k, i] = 0;
                    }
                    while (!notFound && seqNum >= 0)
                    {
                        if (_procBuffGyroscopeSamples1[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procLastNotSignificantGyroSampleSeqLen1[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procLastSignificantGyroSampleIndex1[k, i] = seqNum;
                        }
                        --seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procLastSignificantGyroSampleValue1[k, i] = _procBuffGyroscopeSamples1[k, i, _procLastSignificantGyroSampleIndex1[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            _procLastSignificantGyroSampleIndex1[k, i] = -1;
                            _procLastSignificantGyroSampleValue1[k, i] = _procFirstSignificantGyroSampleValue1[k, i];
                        }

                    notFound = false;
                    seqNum = _procBuffScanNumber1 - 1;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procLastSignificantMagSampleValue1[k, i] = 0.0F;
                        _procLastNotSignificantMagSampleSeqLen1[k, i] = 0;
                    }
                    while (!notFound && seqNum >= 0)
                    {
                        if (_procBuffMagnetometerSamples1[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procLastNotSignificantMagSampleSeqLen1[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procLastSignificantMagSampleIndex1[k, i] = seqNum;
                        }
                        --seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procLastSignificantMagSampleValue1[k, i] = _procBuffMagnetometerSamples1[k, i, _procLastSignificantMagSampleIndex1[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            _procLastSignificantMagSampleIndex1[k, i] = -1;
                            _procLastSignificantMagSampleValue1[k, i] = _procFirstSignificantMagSampleValue1[k, i];
                        }
                }
            }

        }

        /// <summary>
        /// Mirror of FindFirstSignificantSample1 for slot 2, run when a buffer lands in slot 2; its
        /// results stay in the slot 2 First fields until Interpolate2 uses them on the next call.
        /// </summary>
        private void FindFirstSignificantSample2()
        {
            //(2)	For computing the IMU samples, we find the last significant sample of buffer 2, and the first significant sample of buffer 1. To do that, we step back from the end of buffer ?1, scan by scan, and stop when we find a significant (not 100000) sample value. We do the same with buffer 2 starting at index 0. We also count the two sequences of non-significant samples. Once two such consecutive significant samples were found (as recorded in the last significant sample), we can recover the non-significant values by interpolation between the pairs of samples: 

            for (int k = 0; k < 4; ++k)
            {
                if (_dataTransfer._sensorType[k] == SensorMode.INERTIAL_SENSOR || _dataTransfer._sensorType[k] == SensorMode.EMG_INERTIAL_SENSOR)
                {
                    bool notFound = false;
                    int seqNum = 0;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procFirstSignificantAccSampleValue2[k, i] = 0.0F;
                        _procFirstNotSignificantAccSampleSeqLen2[k, i] = 0;
                    }
                    // An empty slot 2 skips the loop and ends in the not-found branch.
                    while (!notFound && seqNum < _procBuffScanNumber2)
                    {
                        if (_procBuffAccelerometerSamples2[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procFirstNotSignificantAccSampleSeqLen2[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procFirstSignificantAccSampleIndex2[k, i] = seqNum;
                        }
                        ++seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procFirstSignificantAccSampleValue2[k, i] = _procBuffAccelerometerSamples2[k, i, _procFirstSignificantAccSampleIndex2[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            // Index -1 stops the boundary fill with slot 1 and the interior fill
                            // of slot 2 for this channel and axis.
                            _procFirstSignificantAccSampleIndex2[k, i] = -1;
                            // Carries slot 1's last real value forward into slot 2's First value.
                            _procFirstSignificantAccSampleValue2[k, i] = _procLastSignificantAccSampleValue1[k, i];
                        }

                    notFound = false;
                    seqNum = 0;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procFirstSignificantGyroSampleValue2[k, i] = 0.0F;
                        _procFirstNotSignificantGyroSampleSeqLen2[k, i] = 0;
                    }
                    while (!notFound && seqNum < _procBuffScanNumber2)
                    {
                        if (_procBuffGyroscopeSamples2[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procFirstNotSignificantGyroSampleSeqLen2[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procFirstSignificantGyroSampleIndex2[k, i] = seqNum;
                        }
                        ++seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procFirstSignificantGyroSampleValue2[k, i] = _procBuffGyroscopeSamples2[k, i, _procFirstSignificantGyroSampleIndex2[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            _procFirstSignificantGyroSampleIndex2[k, i] = -1;
                            _procFirstSignificantGyroSampleValue2[k, i] = _procLastSignificantGyroSampleValue1[k, i];
                        }

                    notFound = false;
                    seqNum = 0;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procFirstSignificantMagSampleValue2[k, i] = 0.0F;
                        _procFirstNotSignificantMagSampleSeqLen2[k, i] = 0;
                    }
                    while (!notFound && seqNum < _procBuffScanNumber2)
                    {
                        if (_procBuffMagnetometerSamples2[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procFirstNotSignificantMagSampleSeqLen2[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procFirstSignificantMagSampleIndex2[k, i] = seqNum;
                        }
                        ++seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procFirstSignificantMagSampleValue2[k, i] = _procBuffMagnetometerSamples2[k, i, _procFirstSignificantMagSampleIndex2[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            _procFirstSignificantMagSampleIndex2[k, i] = -1;
                            _procFirstSignificantMagSampleValue2[k, i] = _procLastSignificantMagSampleValue1[k, i];
                        }

                }
            }

        }

        /// <summary>
        /// Mirror of FindLastSignificantSample1 for slot 2, run just before slot 2 is completed and
        /// returned.
        /// </summary>
        private void FindLastSignificantSample2()
        {
            //(2)	For computing the IMU samples, we find the last significant sample of buffer 2, and the first significant sample of buffer 1. To do that, we step back from the end of buffer ?1, scan by scan, and stop when we find a significant (not 100000) sample value. We do the same with buffer 2 starting at index 0. We also count the two sequences of non-significant samples. Once two such consecutive significant samples were found (as recorded in the last significant sample), we can recover the non-significant values by interpolation between the pairs of samples: 

            for (int k = 0; k < 4; ++k)
            {
                if (_dataTransfer._sensorType[k] == SensorMode.INERTIAL_SENSOR || _dataTransfer._sensorType[k] == SensorMode.EMG_INERTIAL_SENSOR)
                {
                    bool notFound = false;
                    // With _procBuffScanNumber2 equal to 0 this starts at -1 and the loop is
                    // skipped.
                    int seqNum = _procBuffScanNumber2 - 1;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procLastSignificantAccSampleValue2[k, i] = 0.0F;
                        _procLastNotSignificantAccSampleSeqLen2[k, i] = 0;
                    }
                    while (!notFound && seqNum >= 0)
                    {
                        if (_procBuffAccelerometerSamples2[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procLastNotSignificantAccSampleSeqLen2[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procLastSignificantAccSampleIndex2[k, i] = seqNum;
                        }
                        --seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procLastSignificantAccSampleValue2[k, i] = _procBuffAccelerometerSamples2[k, i, _procLastSignificantAccSampleIndex2[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            // No real sample in slot 2, so the boundary fill with the new slot 1
                            // and the interior fill of slot 2 are both skipped.
                            _procLastSignificantAccSampleIndex2[k, i] = -1;
                            // Falls back to slot 2's First value, which was set when slot 2
                            // arrived.
                            _procLastSignificantAccSampleValue2[k, i] = _procFirstSignificantAccSampleValue2[k, i];
                        }

                    notFound = false;
                    seqNum = _procBuffScanNumber2 - 1;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procLastSignificantGyroSampleValue2[k, i] = 0.0F;
                        _procLastNotSignificantGyroSampleSeqLen2[k, i] = 0;
                    }
                    while (!notFound && seqNum >= 0)
                    {
                        if (_procBuffGyroscopeSamples2[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procLastNotSignificantGyroSampleSeqLen2[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procLastSignificantGyroSampleIndex2[k, i] = seqNum;
                        }
                        --seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procLastSignificantGyroSampleValue2[k, i] = _procBuffGyroscopeSamples2[k, i, _procLastSignificantGyroSampleIndex2[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            _procLastSignificantGyroSampleIndex2[k, i] = -1;
                            _procLastSignificantGyroSampleValue2[k, i] = _procFirstSignificantGyroSampleValue2[k, i];
                        }

                    notFound = false;
                    seqNum = _procBuffScanNumber2 - 1;
                    for (int i = 0; i < 3; ++i)
                    {
                        _procLastSignificantMagSampleValue2[k, i] = 0.0F;
                        _procLastNotSignificantMagSampleSeqLen2[k, i] = 0;
                    }
                    while (!notFound && seqNum >= 0)
                    {
                        if (_procBuffMagnetometerSamples2[k, 0, seqNum] == 100000f)
                        {
                            for (int i = 0; i < 3; ++i) _procLastNotSignificantMagSampleSeqLen2[k, i]++;
                        }
                        else
                        {
                            notFound = true;
                            for (int i = 0; i < 3; ++i) _procLastSignificantMagSampleIndex2[k, i] = seqNum;
                        }
                        --seqNum;
                    }
                    if (notFound) for (int i = 0; i < 3; ++i) _procLastSignificantMagSampleValue2[k, i] = _procBuffMagnetometerSamples2[k, i, _procLastSignificantMagSampleIndex2[k, i]];
                    else
                        for (int i = 0; i < 3; ++i)
                        {
                            _procLastSignificantMagSampleIndex2[k, i] = -1;
                            _procLastSignificantMagSampleValue2[k, i] = _procFirstSignificantMagSampleValue2[k, i];
                        }

                }
            }

        }

        /// <summary>
        /// Draws one straight line from slot 1's last real sample to slot 2's first real sample and
        /// writes it over the placeholders between them: slot 1's trailing run, then slot 2's
        /// leading run. Example: last real 1.0 at scan 7 of 10, first real 5.0 at scan 1 of slot 2;
        /// the step is (5 - 1) / (2 + 1 + 1) = 1, giving slot 1 scans 8 and 9 the values 2 and 3
        /// and slot 2 scan 0 the value 4.
        /// </summary>
        private void InterpolateLastSeq1AndFirstSeq2()
        {
            // use first sample (which is stored in the class) and last sample  to interpolate the non-significant samples (which may be from either buffer)
            for (int k = 0; k < 4; ++k)
            {
                // Only inertial channels are filled; the others are left untouched.
                if (_dataTransfer._sensorType[k] == SensorMode.INERTIAL_SENSOR || _dataTransfer._sensorType[k] == SensorMode.EMG_INERTIAL_SENSOR)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        // Both endpoints must exist; if either slot had no real sample, the
                        // placeholders on both sides of the boundary are left as they are.
                        if (_procLastSignificantAccSampleIndex1[k, i] != -1 && _procFirstSignificantAccSampleIndex2[k, i] != -1)
                        {
                            // Total rise across the gap, from slot 1's last real value to slot 2's
                            // first real value.
                            float diff = _procFirstSignificantAccSampleValue2[k, i] - _procLastSignificantAccSampleValue1[k, i];
                            // The gap spans both runs plus one step to reach the far endpoint;
                            // with no placeholders on either side the divisor is 1 and neither
                            // loop runs.
                            diff /= (_procLastNotSignificantAccSampleSeqLen1[k, i] + _procFirstNotSignificantAccSampleSeqLen2[k, i] + 1);
                            // The line starts at slot 1's last real value, and sample counts steps
                            // away from it.
                            float val = _procLastSignificantAccSampleValue1[k, i];
                            int sample = 1;
                            // Walks slot 1's trailing run; the final index written is the last
                            // index plus the run length, which is the slot's last scan.
                            for (int j = 0; j < _procLastNotSignificantAccSampleSeqLen1[k, i]; j++)
                            {
                                // Offset j + 1 starts right after the last real scan.
                                _procBuffAccelerometerSamples1[k, i, _procLastSignificantAccSampleIndex1[k, i] + j + 1] = (val + diff * sample);
                                sample++;
                            }
                            // Continues the same count of steps into slot 2 so the line stays
                            // unbroken across the boundary.
                            for (int j = 0; j < _procFirstNotSignificantAccSampleSeqLen2[k, i]; j++)
                            {
                                // Slot 2's leading run starts at scan 0.
                                _procBuffAccelerometerSamples2[k, i, j] = (val + diff * sample);
                                sample++;
                            }
                        }
                        // The gyroscope gap is filled the same way, using its own endpoints and
                        // run lengths.
                        if (_procLastSignificantGyroSampleIndex1[k, i] != -1 && _procFirstSignificantGyroSampleIndex2[k, i] != -1)
                        {
                            float diff = _procFirstSignificantGyroSampleValue2[k, i] - _procLastSignificantGyroSampleValue1[k, i];
                            diff /= (_procLastNotSignificantGyroSampleSeqLen1[k, i] + _procFirstNotSignificantGyroSampleSeqLen2[k, i] + 1);
                            float val = _procLastSignificantGyroSampleValue1[k, i];
                            int sample = 1;
                            for (int j = 0; j < _procLastNotSignificantGyroSampleSeqLen1[k, i]; j++)
                            {
                                _procBuffGyroscopeSamples1[k, i, _procLastSignificantGyroSampleIndex1[k, i] + j + 1] = (val + diff * sample);
                                sample++;
                            }
                            for (int j = 0; j < _procFirstNotSignificantGyroSampleSeqLen2[k, i]; j++)
                            {
                                _procBuffGyroscopeSamples2[k, i, j] = (val + diff * sample);
                                sample++;
                            }
                        }
                        // The magnetometer gap is filled the same way.
                        if (_procLastSignificantMagSampleIndex1[k, i] != -1 && _procFirstSignificantMagSampleIndex2[k, i] != -1)
                        {
                            float diff = _procFirstSignificantMagSampleValue2[k, i] - _procLastSignificantMagSampleValue1[k, i];
                            diff /= (_procLastNotSignificantMagSampleSeqLen1[k, i] + _procFirstNotSignificantMagSampleSeqLen2[k, i] + 1);
                            float val = _procLastSignificantMagSampleValue1[k, i];
                            int sample = 1;
                            for (int j = 0; j < _procLastNotSignificantMagSampleSeqLen1[k, i]; j++)
                            {
                                _procBuffMagnetometerSamples1[k, i, _procLastSignificantMagSampleIndex1[k, i] + j + 1] = (val + diff * sample);
                                sample++;
                            }
                            for (int j = 0; j < _procFirstNotSignificantMagSampleSeqLen2[k, i]; j++)
                            {
                                _procBuffMagnetometerSamples2[k, i, j] = (val + diff * sample);
                                sample++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of InterpolateLastSeq1AndFirstSeq2 with the roles swapped: fills slot 2's
        /// trailing run and slot 1's leading run, and runs when a new buffer has just been written
        /// into slot 1.
        /// </summary>
        private void InterpolateLastSeq2AndFirstSeq1()
        {
            // use first sample (which is stored in the class) and last sample  to interpolate the non-significant samples (which may be from either buffer)
            for (int k = 0; k < 4; ++k)
            {
                if (_dataTransfer._sensorType[k] == SensorMode.INERTIAL_SENSOR || _dataTransfer._sensorType[k] == SensorMode.EMG_INERTIAL_SENSOR)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        // Skipped when either slot lacks a real sample for this channel and axis.
                        if (_procLastSignificantAccSampleIndex2[k, i] != -1 && _procFirstSignificantAccSampleIndex1[k, i] != -1)
                        {
                            // Rise from slot 2's last real value to slot 1's first real value,
                            // divided below by both run lengths plus one.
                            float diff = _procFirstSignificantAccSampleValue1[k, i] - _procLastSignificantAccSampleValue2[k, i];
                            diff /= (_procLastNotSignificantAccSampleSeqLen2[k, i] + _procFirstNotSignificantAccSampleSeqLen1[k, i] + 1);
                            float val = _procLastSignificantAccSampleValue2[k, i];
                            int sample = 1;
                            for (int j = 0; j < _procLastNotSignificantAccSampleSeqLen2[k, i]; j++)
                            {
                                // Writes after slot 2's last real scan up to its final scan.
                                _procBuffAccelerometerSamples2[k, i, _procLastSignificantAccSampleIndex2[k, i] + j + 1] = (val + diff * sample);
                                sample++;
                            }
                            // The step count carries on from slot 2's tail into slot 1's head,
                            // keeping the line continuous.
                            for (int j = 0; j < _procFirstNotSignificantAccSampleSeqLen1[k, i]; j++)
                            {
                                // Slot 1's leading placeholders start at scan 0.
                                _procBuffAccelerometerSamples1[k, i, j] = (val + diff * sample);
                                sample++;
                            }
                        }
                        // Gyroscope boundary filled identically.
                        if (_procLastSignificantGyroSampleIndex2[k, i] != -1 && _procFirstSignificantGyroSampleIndex1[k, i] != -1)
                        {
                            float diff = _procFirstSignificantGyroSampleValue1[k, i] - _procLastSignificantGyroSampleValue2[k, i];
                            diff /= (_procLastNotSignificantGyroSampleSeqLen2[k, i] + _procFirstNotSignificantGyroSampleSeqLen1[k, i] + 1);
                            float val = _procLastSignificantGyroSampleValue2[k, i];
                            int sample = 1;
                            for (int j = 0; j < _procLastNotSignificantGyroSampleSeqLen2[k, i]; j++)
                            {
                                _procBuffGyroscopeSamples2[k, i, _procLastSignificantGyroSampleIndex2[k, i] + j + 1] = (val + diff * sample);
                                sample++;
                            }
                            for (int j = 0; j < _procFirstNotSignificantGyroSampleSeqLen1[k, i]; j++)
                            {
                                _procBuffGyroscopeSamples1[k, i, j] = (val + diff * sample);
                                sample++;
                            }
                        }
                        // Magnetometer boundary filled identically.
                        if (_procLastSignificantMagSampleIndex2[k, i] != -1 && _procFirstSignificantMagSampleIndex1[k, i] != -1)
                        {
                            float diff = _procFirstSignificantMagSampleValue1[k, i] - _procLastSignificantMagSampleValue2[k, i];
                            diff /= (_procLastNotSignificantMagSampleSeqLen2[k, i] + _procFirstNotSignificantMagSampleSeqLen1[k, i] + 1);
                            float val = _procLastSignificantMagSampleValue2[k, i];
                            int sample = 1;
                            for (int j = 0; j < _procLastNotSignificantMagSampleSeqLen2[k, i]; j++)
                            {
                                _procBuffMagnetometerSamples2[k, i, _procLastSignificantMagSampleIndex2[k, i] + j + 1] = (val + diff * sample);
                                sample++;
                            }
                            for (int j = 0; j < _procFirstNotSignificantMagSampleSeqLen1[k, i]; j++)
                            {
                                _procBuffMagnetometerSamples1[k, i, j] = (val + diff * sample);
                                sample++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the placeholder runs inside slot 1 that lie between its first and last real
        /// samples, each run on a straight line between the real samples on either side. Unlike the
        /// Find methods, each axis is tested for the placeholder on its own. Runs before the first
        /// or after the last real sample are left to the boundary methods.
        /// </summary>
        private void Interpolate1()
        {
            // interpolate the discovered non-significant sequences with the real samples
            for (int k = 0; k < 4; ++k)
            {
                // Non-inertial channels are skipped.
                if (_dataTransfer._sensorType[k] == SensorMode.INERTIAL_SENSOR || _dataTransfer._sensorType[k] == SensorMode.EMG_INERTIAL_SENSOR)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        // Both ends must be known; when first and last are the same scan, the
                        // while loop below does not run.
                        if (_procLastSignificantAccSampleIndex1[k, i] != -1 && _procFirstSignificantAccSampleIndex1[k, i] != -1)
                        {
                            // val is the most recent real value seen, starting at the first real
                            // sample.
                            float val = _procFirstSignificantAccSampleValue1[k, i];
                            // Scanning starts just after the first real sample, which never needs
                            // replacing.
                            int count = _procFirstSignificantAccSampleIndex1[k, i] + 1;
                            // rplcIndex is the first scan of the run currently being counted.
                            int rplcIndex = _procFirstSignificantAccSampleIndex1[k, i] + 1;
                            // notSigCount counts placeholders since the last real sample.
                            int notSigCount = 0;
                            // Stops at the last real sample, so a trailing placeholder run is not
                            // filled here.
                            while (count <= _procLastSignificantAccSampleIndex1[k, i])
                            {
                                // Placeholders only extend the current run; nothing is written
                                // until the run is closed by a real sample.
                                if (_procBuffAccelerometerSamples1[k, i, count] == 100000f) notSigCount++;
                                else
                                {
                                    // Rise from the previous real value to this one.
                                    float diff = _procBuffAccelerometerSamples1[k, i, count] - val;
                                    // Example: real 10 at scan 2, placeholders at scans 3 and 4,
                                    // real 16 at scan 5; the step is (16 - 10) / 3 = 2, so scans 3
                                    // and 4 become 12 and 14.
                                    diff /= notSigCount + 1;
                                    // When two real samples are adjacent, notSigCount is 0 and
                                    // nothing is written.
                                    for (int j = 0; j < notSigCount; j++) _procBuffAccelerometerSamples1[k, i, rplcIndex + j] = val + diff * (j + 1);
                                    // This real sample becomes the start of the next run.
                                    val = _procBuffAccelerometerSamples1[k, i, count];
                                    // The next run can begin no earlier than the scan after this
                                    // real sample.
                                    rplcIndex = count + 1;
                                    notSigCount = 0;
                                }
                                count++;
                            }
                        }
                        // Gyroscope interior runs are filled the same way.
                        if (_procLastSignificantGyroSampleIndex1[k, i] != -1 && _procFirstSignificantGyroSampleIndex1[k, i] != -1)
                        {
                            float val = _procFirstSignificantGyroSampleValue1[k, i];
                            int count = _procFirstSignificantGyroSampleIndex1[k, i] + 1;
                            int rplcIndex = _procFirstSignificantGyroSampleIndex1[k, i] + 1;
                            int notSigCount = 0;
                            while (count <= _procLastSignificantGyroSampleIndex1[k, i])
                            {
                                if (_procBuffGyroscopeSamples1[k, i, count] == 100000f) notSigCount++;
                                else
                                {
                                    float diff = _procBuffGyroscopeSamples1[k, i, count] - val;
                                    diff /= notSigCount + 1;
                                    for (int j = 0; j < notSigCount; j++) _procBuffGyroscopeSamples1[k, i, rplcIndex + j] = val + diff * (j + 1);
                                    val = _procBuffGyroscopeSamples1[k, i, count];
                                    rplcIndex = count + 1;
                                    notSigCount = 0;
                                }
                                count++;
                            }
                        }
                        // Magnetometer interior runs are filled the same way.
                        if (_procLastSignificantMagSampleIndex1[k, i] != -1 && _procFirstSignificantMagSampleIndex1[k, i] != -1)
                        {
                            float val = _procFirstSignificantMagSampleValue1[k, i];
                            int count = _procFirstSignificantMagSampleIndex1[k, i] + 1;
                            int rplcIndex = _procFirstSignificantMagSampleIndex1[k, i] + 1;
                            int notSigCount = 0;
                            while (count <= _procLastSignificantMagSampleIndex1[k, i])
                            {
                                if (_procBuffMagnetometerSamples1[k, i, count] == 100000f) notSigCount++;
                                else
                                {
                                    float diff = _procBuffMagnetometerSamples1[k, i, count] - val;
                                    diff /= notSigCount + 1;
                                    for (int j = 0; j < notSigCount; j++) _procBuffMagnetometerSamples1[k, i, rplcIndex + j] = val + diff * (j + 1);
                                    val = _procBuffMagnetometerSamples1[k, i, count];
                                    rplcIndex = count + 1;
                                    notSigCount = 0;
                                }
                                count++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Interpolate1 for slot 2. It runs just before slot 2 is returned, using First
        /// fields computed when slot 2 arrived and Last fields computed in the same call.
        /// </summary>
        private void Interpolate2()
        {
            // interpolate the discovered non-significant sequences with the real samples
            for (int k = 0; k < 4; ++k)
            {
                if (_dataTransfer._sensorType[k] == SensorMode.INERTIAL_SENSOR || _dataTransfer._sensorType[k] == SensorMode.EMG_INERTIAL_SENSOR)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        // Both endpoints are needed; an all-placeholder slot leaves this axis
                        // unfilled.
                        if (_procLastSignificantAccSampleIndex2[k, i] != -1 && _procFirstSignificantAccSampleIndex2[k, i] != -1)
                        {
                            float val = _procFirstSignificantAccSampleValue2[k, i];
                            int count = _procFirstSignificantAccSampleIndex2[k, i] + 1;
                            int rplcIndex = _procFirstSignificantAccSampleIndex2[k, i] + 1;
                            int notSigCount = 0;
                            // The walk ends at the last real scan of slot 2, since its tail has
                            // already been filled by the boundary method.
                            while (count <= _procLastSignificantAccSampleIndex2[k, i])
                            {
                                if (_procBuffAccelerometerSamples2[k, i, count] == 100000f) notSigCount++;
                                else
                                {
                                    float diff = _procBuffAccelerometerSamples2[k, i, count] - val;
                                    diff /= notSigCount + 1;
                                    // Writes the straight-line values over the run that ends just
                                    // before scan count.
                                    for (int j = 0; j < notSigCount; j++) _procBuffAccelerometerSamples2[k, i, rplcIndex + j] = val + diff * (j + 1);
                                    val = _procBuffAccelerometerSamples2[k, i, count];
                                    rplcIndex = count + 1;
                                    notSigCount = 0;
                                }
                                count++;
                            }
                        }
                        // Gyroscope interior runs of slot 2 are filled identically.
                        if (_procLastSignificantGyroSampleIndex2[k, i] != -1 && _procFirstSignificantGyroSampleIndex2[k, i] != -1)
                        {
                            float val = _procFirstSignificantGyroSampleValue2[k, i];
                            int count = _procFirstSignificantGyroSampleIndex2[k, i] + 1;
                            int rplcIndex = _procFirstSignificantGyroSampleIndex2[k, i] + 1;
                            int notSigCount = 0;
                            while (count <= _procLastSignificantGyroSampleIndex2[k, i])
                            {
                                if (_procBuffGyroscopeSamples2[k, i, count] == 100000f) notSigCount++;
                                else
                                {
                                    float diff = _procBuffGyroscopeSamples2[k, i, count] - val;
                                    diff /= notSigCount + 1;
                                    for (int j = 0; j < notSigCount; j++) _procBuffGyroscopeSamples2[k, i, rplcIndex + j] = val + diff * (j + 1);
                                    val = _procBuffGyroscopeSamples2[k, i, count];
                                    rplcIndex = count + 1;
                                    notSigCount = 0;
                                }
                                count++;
                            }
                        }
                        // Magnetometer interior runs of slot 2 are filled identically.
                        if (_procLastSignificantMagSampleIndex2[k, i] != -1 && _procFirstSignificantMagSampleIndex2[k, i] != -1)
                        {
                            float val = _procFirstSignificantMagSampleValue2[k, i];
                            int count = _procFirstSignificantMagSampleIndex2[k, i] + 1;
                            int rplcIndex = _procFirstSignificantMagSampleIndex2[k, i] + 1;
                            int notSigCount = 0;
                            while (count <= _procLastSignificantMagSampleIndex2[k, i])
                            {
                                if (_procBuffMagnetometerSamples2[k, i, count] == 100000f) notSigCount++;
                                else
                                {
                                    float diff = _procBuffMagnetometerSamples2[k, i, count] - val;
                                    diff /= notSigCount + 1;
                                    for (int j = 0; j < notSigCount; j++) _procBuffMagnetometerSamples2[k, i, rplcIndex + j] = val + diff * (j + 1);
                                    val = _procBuffMagnetometerSamples2[k, i, count];
                                    rplcIndex = count + 1;
                                    notSigCount = 0;
                                }
                                count++;
                            }
                        }
                    }
                }
            }
        }
    }
}
