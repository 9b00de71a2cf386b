/*
 * Describes what a connected device can do: its type and extended type plus a set of capability
 * flags. Each flag is a public field paired with a get-only property that returns it. The
 * interface therefore offers read-only access, while code holding the concrete class fills the
 * fields directly. No constructor sets anything, so every flag reads false and both types hold
 * their zero enum value until assigned.
 */
using SyvaVik.Common.Interfaces;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Definitions
{
    public class DeviceDependentFunctionalities : IDeviceDependentFunctionalities
    {
        /// <summary>
        /// These fields are the only storage; writing one changes what the matching property
        /// returns, and no check ties a flag to the device type.
        /// </summary>
        public DeviceType _deviceType;
        public DeviceExtendedType _deviceExtendedType;        
        public bool _rfFrequencySettingSupported;
        public bool _selectiveMemoryReadingSupported;
        public bool _gyroscopeOffsetDetectionSupported;
        public bool _mPLStatusSavingSupported;
        public bool _sensorInfoReadingSupported;
        public bool _remoteStartStopRecordingSupported;
        public bool _sensorMemoryReadingSupported;
        public bool _impedanceCheckingSupported;        
        public bool _advancedSettingSupported;
        public bool _analogOutputsSupported;
        public bool _remoteRecordingStatusSupported;

        /// <summary>
        /// Each property returns its field unchanged, so adding a capability means adding both a
        /// field and a getter here, plus the member in IDeviceDependentFunctionalities for callers
        /// that use the interface.
        /// </summary>
        public DeviceType DeviceType
        { 
            get
            {
                return _deviceType;
            } 
        }

        public DeviceExtendedType DeviceExtendedType
        {
            get
            {
                return _deviceExtendedType;
            }
        }
        
        public bool RfFrequencySettingSupported 
        { 
            get 
            {
                return _rfFrequencySettingSupported;
            } 
        }

        public bool SelectiveMemoryReadingSupported
        {
            get
            {
                return _selectiveMemoryReadingSupported;
            }
        }

        public bool GyroscopeOffsetDetectionSupported
        {
            get
            {
                return _gyroscopeOffsetDetectionSupported;
            }
        }
        
        public bool MPLStatusSavingSupported
        { 
            get
            {
                return _mPLStatusSavingSupported;
            } 
        }

        public bool SensorInfoReadingSupported
        { 
            get 
            {
                return _sensorInfoReadingSupported;
            } 
        }
        
        public bool RemoteStartStopRecordingSupported
        { 
            get 
            {
                return _remoteStartStopRecordingSupported;
            } 
        }

        public bool SensorMemoryReadingSupported
        { 
            get 
            {
                return _sensorMemoryReadingSupported;
            } 
        }

        public bool ImpedanceCheckingSupported
        { 
            get
            {
                return _impedanceCheckingSupported;
            } 
        }

        public bool AdvancedSettingSupported
        {
            get
            {
                return _advancedSettingSupported;
            }
        }

        public bool AnalogOutputsSupported
        {
            get
            {
                return _analogOutputsSupported;
            }
        }

        public bool RemoteRecordingStatusSupported
        {
            get
            {
                return _remoteRecordingStatusSupported;
            }
        }
    }
}
