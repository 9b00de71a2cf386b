/*
 * Groups every capture setting in one read-write object: external trigger, foot-switch,
 * per-receiver acquisition types, insole and analog settings.
 */
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Interfaces
{
    // Interfaccia ICaptureConfiguration
    public interface ICaptureConfiguration
    {
        /// <summary>
        /// External trigger settings: an enable flag, the trigger active level, a flag that
        /// disables stopping, and the event active level. The levels are plain ints with no range
        /// set here.
        /// </summary>
        bool                            ExternalTriggerEnabled { get; set; }
        int                             ExternalTriggerActiveLevel { get; set; }
        bool                            ExternalTriggerStopDisabled { get; set; }
        int                             ExternalEventActiveLevel { get; set; }
        /// <summary>
        /// A and B each pair an enabled set with a threshold set over the same four transducers.
        /// </summary>
        IFootSwTransducerEnabled        FootSwATransducerEnabled { get; set; }
        IFootSwTransducerEnabled        FootSwBTransducerEnabled { get; set; }
        IFootSwTransducerThreshold      FootSwATransducerThreshold { get; set; }
        IFootSwTransducerThreshold      FootSwBTransducerThreshold { get; set; }
        FootSwProtocol                  FootSwProtocol { get; set; }
        /// <summary>
        /// Every acquisition enum gets its own property here, one per receiver suffix, and all of
        /// them are held at once.
        /// </summary>
        ImuAcqPType                     IMU_AcqPType { get; set; }
        EmgAcqPType                     EMG_AcqPType { get; set; }
        ImuAcqXType                     IMU_AcqXType { get; set; }
        EmgAcqXType                     EMG_AcqXType { get; set; }
        EmgImuAcqXType                  EMG_IMU_AcqXType { get; set; }
        ImuAcqBType                     IMU_AcqBType { get; set; }
        EmgAcqBType                     EMG_AcqBType { get; set; }
        InsoleBtAcqType					Insole_BtAcqType { get; set; }
        InsoleRfAcqType					Insole_RfAcqType { get; set; }
        AnalogAcqType					Analog_AcqType { get; set; }
        InsoleRfProtocol                Insole_RfProtocol { get; set; }
        /// <summary>
        /// Insole sensor ranges, the same two full-scale settings as in IInsoleConfiguration.
        /// </summary>
        AccelerometerFullScale          Insole_AccelerometerFullScale { get; set; }
        GyroscopeFullScale              Insole_GyroscopeFullScale { get; set; }
        AnalogTriggerMode               Analog_TriggerMode { get; set; }
        VoltageFullScale                Analog_VoltageFullScale { get; set;}
        /// <summary>
        /// Delay in milliseconds, held as unsigned so it cannot be negative.
        /// </summary>
        uint                            Analog_ChannelDelay_ms { get; set; }
        /// <summary>
        /// Per-item enable flags; the interface fixes no array length, so callers must check Length
        /// before indexing.
        /// </summary>
        bool[]                          EnabledInsole { get; set; }
        bool[]                          EnabledAnalogChannel { get; set; }
        void Copy(ICaptureConfiguration source);
    }
}
