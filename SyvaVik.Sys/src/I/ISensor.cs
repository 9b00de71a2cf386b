/*
 * Tracks one sensor's status: connection flag, battery level, memory occupation and two raw
 * memory-preview buffers. SensorStatusChanged sets the connection and battery from a status
 * packet, and the Insert methods store preview buffers. GetInsoleMemoryPreview hands whatever
 * buffers were last inserted, or null after ResetMemoryBuffers or Dispose, to
 * SensorDataHelper.ReadMemStatusDataBuffers, which yields the trials, occupation and a battery
 * byte. Battery, occupation, sensor info and the disposing flag each have their own lock object,
 * while IsConnected and the buffers are read and written without locking.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.I.Definitions;
using SyvaVik.Sys.I.Helper;

namespace SyvaVik.Sys.I {
    /// <summary>
    /// This class is use to 
    /// keep track of informations about the sensor:
    /// battery level, memory occupation and memory preview
    /// </summary>
    public class ISensor {

        #region Private Fields
        /// <summary>
        /// Previous battery reading fed back into ComputeBatteryLevel; it starts at 100 and is
        /// replaced by the second element of the helper's result on each update.
        /// </summary>
        private int _oldBatteryLevel;
        private readonly object _sensorBatteryLevelLocker = new object();
        /// <summary>
        /// Reported as 100 until the first status or preview packet updates it.
        /// </summary>
        private int _batteryLevel = 100;
        private bool _isDisposing;
        private bool _disposed;
        private readonly object _sensorMemoryOccupationLocker = new object();
        private int _memoryOccupation;
        private byte[] _memoryPreviewIdBuffer;
        private byte[] _memoryPreviewTimeBuffer;
        private readonly int _sensorNum;
        private readonly object _sensorInfosLocker = new object();
        private short _sensorInfo;
        private readonly object _isDisposingLocker = new object();

        #endregion

        // PUblic
        public ISensor(int sensorNum) {
            _sensorNum = sensorNum;
            _oldBatteryLevel = 100;
        }

        // Internal 
        internal bool IsConnected;
        // The insole size the last live packet of this side reported.
        internal InsoleSize InsoleSize;

       

        /// <summary>
        /// Only a sensorInfo of exactly 1 marks the sensor connected; the battery is updated
        /// whether or not it is connected.
        /// </summary>
        internal void SensorStatusChanged( byte sensorInfo, byte batteryInfo ) {
            IsConnected = sensorInfo == 1;
            UpdateBatteryLevel(batteryInfo);
        }

        #region private functions
        private void UpdateBatteryLevel(byte newBatteryLevel) {
            
            // The helper returns two values: element 0 is the level exposed through BatteryLevel,
            // element 1 becomes the previous value for the next call.
            int[] res = SensorDataHelper.ComputeBatteryLevel(newBatteryLevel, _oldBatteryLevel);

            _oldBatteryLevel = res[1];

            BatteryLevel = res[0];
        }
        #endregion

        #region Memory Functions
        internal void ResetMemoryBuffers() {
            _memoryPreviewIdBuffer = null;
            _memoryPreviewTimeBuffer = null;
        }

        internal void InsertMemoryPreviewIdBuffer(byte[] dataBuffer) {
            _memoryPreviewIdBuffer = dataBuffer;
        }

        internal void InsertMemoryPreviewTimeLengthBuffer(byte[] dataBuffer) {
            _memoryPreviewTimeBuffer = dataBuffer;
        }

        /// <summary>
        /// When disconnected, the stored buffers, occupation and battery are left untouched.
        /// </summary>
        internal InsoleMemoryTrial[] GetInsoleMemoryPreview() {
            if (IsConnected) {
                (InsoleMemoryTrial[] memInfo, int memoryOccupation, byte batteryInfo) 
                    = SensorDataHelper.ReadMemStatusDataBuffers(_memoryPreviewIdBuffer, _memoryPreviewTimeBuffer);
                MemoryOccupation = memoryOccupation;
                // Preview packets also carry a battery byte, so the level goes through the same
                // smoothing path as status packets.
                UpdateBatteryLevel(batteryInfo);
                return memInfo;
            }
            else {
                // Returns 48 default-constructed entries so a disconnected sensor still yields a
                // filled array rather than null.
                InsoleMemoryTrial[] dummy = new InsoleMemoryTrial[48];
                for( int i=0;i<dummy.Length;i++) {
                    dummy[i] = new InsoleMemoryTrial();
                }
                return dummy;
            }
        }
        #endregion

        #region get|set

        /// <summary>
        /// This is the battery level
        /// The value is between 0-100
        /// </summary>
        public int BatteryLevel {
            // Each property locks separately, so single reads and writes are atomic, but two
            // properties read one after the other may come from different updates.
            get { 
                int result; 
                lock (_sensorBatteryLevelLocker) {
                    result = _batteryLevel;
                }    
                return result;
            }
            internal set {
                lock (_sensorBatteryLevelLocker) {
                    _batteryLevel = value;
                }
            }
        }

        /// <summary>
        /// Gets the memory occupation of the Sensor
        /// the values is between 0-100
        /// </summary>
        public int MemoryOccupation {
            get {
                int result;
                lock (_sensorMemoryOccupationLocker) {
                    result = _memoryOccupation;
                }
                return result;
            }
            internal set {
                lock (_sensorMemoryOccupationLocker) {
                    _memoryOccupation = value;
                }
            }
        }

        public short SensorInfos {
            get {
                short result;
                lock( _sensorInfosLocker ) {
                    result = _sensorInfo;
                }
                return result;
            }
            internal set {
                lock(_sensorInfosLocker) {
                    _sensorInfo = value; 
                }
            }
        }


        private bool IsDisposing {
            get {
                bool result;
                lock (_isDisposingLocker) {
                    result = _isDisposing;
                }
                return result;
            }
            set {
                lock (_isDisposingLocker) {
                    _isDisposing = value;
                }
            }
        }
        #endregion

        #region dispose
        /// <summary>
        /// The finalizer only runs Dispose(false), skipping the field clearing done in the public
        /// Dispose.
        /// </summary>
        ~ISensor() {
            Dispose(false);
        }

        /// <summary>
        /// Clears the connection flag and both buffers before Dispose(true), then suppresses
        /// finalization.
        /// </summary>
        public void Dispose() {
            IsConnected = false;
            _memoryPreviewIdBuffer = null;
            _memoryPreviewTimeBuffer = null;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// On the first call, IsDisposing stays true while a full collection runs and pending
        /// finalizers finish; later calls skip that step but still reset the flags.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!_disposed) {
                IsDisposing = true;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            IsDisposing = false;
            _disposed = true;
        }


        #endregion
    }
}
