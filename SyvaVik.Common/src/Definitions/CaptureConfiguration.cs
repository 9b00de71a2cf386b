/*
 * Bundles the acquisition settings of a capture: trigger levels, four transducer enable and
 * threshold groups, the acquisition type of each sensor family, insole and analog scales, and
 * per-insole and per-channel enable flags. The constructor creates the nested objects and arrays
 * that Copy later writes into, so those members must exist and be non-null before Copy is called.
 * Copy then duplicates a source value by value, so the two configurations can change
 * independently.
 */
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    public class CaptureConfiguration : ICaptureConfiguration
    {
        public bool ExternalTriggerEnabled { get; set; }
        public int ExternalTriggerActiveLevel { get; set; }
        public bool ExternalTriggerStopDisabled { get; set; }
        public int ExternalEventActiveLevel { get; set; }

        public IFootSwTransducerEnabled FootSwATransducerEnabled { get; set; }
        public IFootSwTransducerEnabled FootSwBTransducerEnabled { get; set; }
        public IFootSwTransducerThreshold FootSwATransducerThreshold { get; set; }
        public IFootSwTransducerThreshold FootSwBTransducerThreshold { get; set; }
        public FootSwProtocol FootSwProtocol { get; set; }
        public ImuAcqPType IMU_AcqPType { get; set; }
        public EmgAcqPType EMG_AcqPType { get; set; }
        public ImuAcqXType IMU_AcqXType { get; set; }
        public EmgAcqXType EMG_AcqXType { get; set; }
        public EmgImuAcqXType EMG_IMU_AcqXType { get; set; }
        public ImuAcqBType IMU_AcqBType { get; set; }
        public EmgAcqBType EMG_AcqBType { get; set; }
        public InsoleBtAcqType Insole_BtAcqType { get; set; }
        public InsoleRfAcqType Insole_RfAcqType { get; set; }
        public AnalogAcqType Analog_AcqType { get; set; }
        public InsoleRfProtocol Insole_RfProtocol { get; set; }
        public AccelerometerFullScale Insole_AccelerometerFullScale { get; set; }
        public GyroscopeFullScale Insole_GyroscopeFullScale { get; set; }
        /// <summary>
        /// Two entries, one per insole; Copy reads exactly that many from the source.
        /// </summary>
        public bool[] EnabledInsole { get; set; }
        /// <summary>
        /// Thirty-two entries; Copy transfers exactly 32, so a replacement array shorter than that
        /// makes Copy throw.
        /// </summary>
        public bool[] EnabledAnalogChannel { get; set; }
        public AnalogTriggerMode Analog_TriggerMode { get; set; }
        public VoltageFullScale Analog_VoltageFullScale { get; set; }
        public uint Analog_ChannelDelay_ms { get; set; }
        

        /// <summary>
        /// Enum and numeric settings keep their zero defaults; only the reference-typed members are
        /// allocated here.
        /// </summary>
        public CaptureConfiguration()
        {
            this.FootSwATransducerEnabled = new FootSwTransducerEnabled();
            this.FootSwBTransducerEnabled = new FootSwTransducerEnabled();
            this.FootSwATransducerThreshold = new FootSwTransducerThreshold();
            this.FootSwBTransducerThreshold = new FootSwTransducerThreshold();
            this.EnabledInsole = new bool[2];
            this.EnabledAnalogChannel = new bool[32];
        }

        /// <summary>
        /// Writes each setting of source into this instance. Nested transducer objects are updated
        /// field by field rather than replaced, so this instance keeps its own objects and later
        /// edits to source do not leak in. Source must have non-null nested objects and at least 2
        /// insole and 32 analog flags. Otherwise a NullReferenceException or
        /// IndexOutOfRangeException stops the copy part-way, and the fields already written stay
        /// overwritten.
        /// </summary>
        public void Copy(ICaptureConfiguration source)
        {
            int i;
            this.ExternalTriggerEnabled = source.ExternalTriggerEnabled;
            this.ExternalTriggerActiveLevel = source.ExternalTriggerActiveLevel;
            this.ExternalTriggerStopDisabled = source.ExternalTriggerStopDisabled;
            this.ExternalEventActiveLevel = source.ExternalEventActiveLevel;
                        
            // Each of the four groups copies T_1, T_5, T_A and T_T; a field added to those
            // interfaces needs a line in all four groups.
            this.FootSwATransducerEnabled.T_1 = source.FootSwATransducerEnabled.T_1;
            this.FootSwATransducerEnabled.T_5 = source.FootSwATransducerEnabled.T_5;
            this.FootSwATransducerEnabled.T_A = source.FootSwATransducerEnabled.T_A;
            this.FootSwATransducerEnabled.T_T = source.FootSwATransducerEnabled.T_T;

            this.FootSwBTransducerEnabled.T_1 = source.FootSwBTransducerEnabled.T_1;
            this.FootSwBTransducerEnabled.T_5 = source.FootSwBTransducerEnabled.T_5;
            this.FootSwBTransducerEnabled.T_A = source.FootSwBTransducerEnabled.T_A;
            this.FootSwBTransducerEnabled.T_T = source.FootSwBTransducerEnabled.T_T;
         
            this.FootSwATransducerThreshold.T_1 = source.FootSwATransducerThreshold.T_1;
            this.FootSwATransducerThreshold.T_5 = source.FootSwATransducerThreshold.T_5;
            this.FootSwATransducerThreshold.T_A = source.FootSwATransducerThreshold.T_A;
            this.FootSwATransducerThreshold.T_T = source.FootSwATransducerThreshold.T_T;

            this.FootSwBTransducerThreshold.T_1 = source.FootSwBTransducerThreshold.T_1;
            this.FootSwBTransducerThreshold.T_5 = source.FootSwBTransducerThreshold.T_5;
            this.FootSwBTransducerThreshold.T_A = source.FootSwBTransducerThreshold.T_A;
            this.FootSwBTransducerThreshold.T_T = source.FootSwBTransducerThreshold.T_T;
                        
            // Enum and scalar settings are value types, so plain assignment gives an independent
            // copy.
            this.FootSwProtocol = source.FootSwProtocol;
            this.IMU_AcqPType = source.IMU_AcqPType;
            this.EMG_AcqPType = source.EMG_AcqPType;
            this.IMU_AcqXType = source.IMU_AcqXType;
            this.EMG_AcqXType = source.EMG_AcqXType;
            this.EMG_IMU_AcqXType = source.EMG_IMU_AcqXType;
            this.IMU_AcqBType = source.IMU_AcqBType;
            this.EMG_AcqBType = source.EMG_AcqBType;
            this.Insole_BtAcqType = source.Insole_BtAcqType;
            this.Insole_RfAcqType = source.Insole_RfAcqType;
            this.Analog_AcqType = source.Analog_AcqType;
            this.Insole_AccelerometerFullScale = source.Insole_AccelerometerFullScale;
            this.Insole_GyroscopeFullScale = source.Insole_GyroscopeFullScale;
            this.Insole_RfProtocol = source.Insole_RfProtocol;
            this.Analog_TriggerMode = source.Analog_TriggerMode;
            this.Analog_VoltageFullScale = source.Analog_VoltageFullScale;
            this.Analog_ChannelDelay_ms = source.Analog_ChannelDelay_ms;
            
            // The element-wise copy keeps this instance's own arrays; assigning the source arrays
            // would make both configurations share one buffer.
            for(i = 0; i < 2; i++)
                this.EnabledInsole[i] = source.EnabledInsole[i];
            for (i = 0; i < 32; i++)
                this.EnabledAnalogChannel[i] = source.EnabledAnalogChannel[i];                
        }
    }
}
