using System.Runtime.InteropServices;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;

/// <summary>
/// The native block a bridge handle points to: 32 bytes whose first 8 hold the DaqSystem's slot.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct SyvaVik_DaqSystem
{
    internal DaqSystemSlot DaqSystem;
}

/// <summary>
/// 8 bytes holding a GCHandle, as a 64-bit integer, of the DaqSystem.
/// </summary>
internal struct DaqSystemSlot
{
    internal long Handle;
}

/// <summary>
/// The same 8 bytes seen as the handle the native side holds.
/// </summary>
internal struct DaqSystemHandle
{
    internal long Handle;
}

/// <summary>
/// 8 bytes holding a GCHandle, as a 64-bit integer, of a managed bridge object.
/// </summary>
internal struct ManagedBridgeSlot
{
    internal long Handle;
}

internal struct ManagedBridgeHandle
{
    internal long Handle;
}

/// <summary>
/// A managed object a native caller keeps alive through a ManagedBridgeSlot.
/// </summary>
internal class SyvaVikManagedBridge
{
}

internal enum SyvaVik_DataAvailableEventPeriod
{
    None,
    Every100ms,
    Every200ms,
    Every400ms
}

/// <summary>
/// The native form of a sensor configuration: the enums as their int values.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SyvaVik_SensorConfiguration
{
    internal SensorModel SensorModel;
    internal SensorMode SensorMode;
    internal AccelerometerFullScale AccelerometerFullScale;
    internal GyroscopeFullScale GyroscopeFullScale;
}

internal static unsafe class SyvaVik_SensorConfigurationHelper
{
    internal static ISensorConfiguration ToManaged(SyvaVik_SensorConfiguration* configuration)
    {
        return new SensorConfiguration
        {
            SensorModel = configuration->SensorModel,
            SensorMode = configuration->SensorMode,
            AccelerometerFullScale = configuration->AccelerometerFullScale,
            GyroscopeFullScale = configuration->GyroscopeFullScale
        };
    }
}

/// <summary>
/// The native form of a capture configuration, in the order of ICaptureConfiguration: flags as one
/// byte (non-zero is true), enums as their int values, the foot-switch transducers in the order
/// A, 1, 5, T.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SyvaVik_CaptureConfiguration
{
    internal byte ExternalTriggerEnabled;
    internal int ExternalTriggerActiveLevel;
    internal byte ExternalTriggerStopDisabled;
    internal int ExternalEventActiveLevel;
    internal fixed byte FootSwATransducerEnabled[4];
    internal fixed byte FootSwBTransducerEnabled[4];
    internal fixed double FootSwATransducerThreshold[4];
    internal fixed double FootSwBTransducerThreshold[4];
    internal FootSwProtocol FootSwProtocol;
    internal ImuAcqPType IMU_AcqPType;
    internal EmgAcqPType EMG_AcqPType;
    internal ImuAcqXType IMU_AcqXType;
    internal EmgAcqXType EMG_AcqXType;
    internal EmgImuAcqXType EMG_IMU_AcqXType;
    internal ImuAcqBType IMU_AcqBType;
    internal EmgAcqBType EMG_AcqBType;
    internal InsoleBtAcqType Insole_BtAcqType;
    internal InsoleRfAcqType Insole_RfAcqType;
    internal AnalogAcqType Analog_AcqType;
    internal InsoleRfProtocol Insole_RfProtocol;
    internal AccelerometerFullScale Insole_AccelerometerFullScale;
    internal GyroscopeFullScale Insole_GyroscopeFullScale;
    internal AnalogTriggerMode Analog_TriggerMode;
    internal VoltageFullScale Analog_VoltageFullScale;
    internal uint Analog_ChannelDelay_ms;
    internal fixed byte EnabledInsole[2];
    internal fixed byte EnabledAnalogChannel[32];
}

internal static unsafe class SyvaVik_CaptureConfigurationHelper
{
    internal static ICaptureConfiguration ToManaged(SyvaVik_CaptureConfiguration* configuration)
    {
        var managed = new CaptureConfiguration
        {
            ExternalTriggerEnabled = configuration->ExternalTriggerEnabled != 0,
            ExternalTriggerActiveLevel = configuration->ExternalTriggerActiveLevel,
            ExternalTriggerStopDisabled = configuration->ExternalTriggerStopDisabled != 0,
            ExternalEventActiveLevel = configuration->ExternalEventActiveLevel,
            FootSwProtocol = configuration->FootSwProtocol,
            IMU_AcqPType = configuration->IMU_AcqPType,
            EMG_AcqPType = configuration->EMG_AcqPType,
            IMU_AcqXType = configuration->IMU_AcqXType,
            EMG_AcqXType = configuration->EMG_AcqXType,
            EMG_IMU_AcqXType = configuration->EMG_IMU_AcqXType,
            IMU_AcqBType = configuration->IMU_AcqBType,
            EMG_AcqBType = configuration->EMG_AcqBType,
            Insole_BtAcqType = configuration->Insole_BtAcqType,
            Insole_RfAcqType = configuration->Insole_RfAcqType,
            Analog_AcqType = configuration->Analog_AcqType,
            Insole_RfProtocol = configuration->Insole_RfProtocol,
            Insole_AccelerometerFullScale = configuration->Insole_AccelerometerFullScale,
            Insole_GyroscopeFullScale = configuration->Insole_GyroscopeFullScale,
            Analog_TriggerMode = configuration->Analog_TriggerMode,
            Analog_VoltageFullScale = configuration->Analog_VoltageFullScale,
            Analog_ChannelDelay_ms = configuration->Analog_ChannelDelay_ms
        };
        ToManaged(configuration->FootSwATransducerEnabled, managed.FootSwATransducerEnabled);
        ToManaged(configuration->FootSwBTransducerEnabled, managed.FootSwBTransducerEnabled);
        ToManaged(configuration->FootSwATransducerThreshold, managed.FootSwATransducerThreshold);
        ToManaged(configuration->FootSwBTransducerThreshold, managed.FootSwBTransducerThreshold);
        for (int i = 0; i < 2; i++)
            managed.EnabledInsole[i] = configuration->EnabledInsole[i] != 0;
        for (int i = 0; i < 32; i++)
            managed.EnabledAnalogChannel[i] = configuration->EnabledAnalogChannel[i] != 0;
        return managed;
    }

    private static void ToManaged(byte* enabled, IFootSwTransducerEnabled managed)
    {
        managed.T_A = enabled[0] != 0;
        managed.T_1 = enabled[1] != 0;
        managed.T_5 = enabled[2] != 0;
        managed.T_T = enabled[3] != 0;
    }

    private static void ToManaged(double* threshold, IFootSwTransducerThreshold managed)
    {
        managed.T_A = threshold[0];
        managed.T_1 = threshold[1];
        managed.T_5 = threshold[2];
        managed.T_T = threshold[3];
    }
}
