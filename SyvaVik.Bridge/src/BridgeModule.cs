/*
 * Lets pointer-based callers drive a managed IDaqSystem. Each SyvaVik_Bridge_ entry point casts
 * its opaque bridge pointer to a DaqSystemSlot, whose first eight bytes hold a GCHandle value
 * stored as a long, and forwards the call to the object that handle targets. The Set and Store
 * helpers allocate a handle and write it into a slot. The Get helpers turn the stored long back
 * into a handle and read its Target. The Replace helpers dispose the old object and retarget the
 * existing handle, and the Free helpers release the handle and zero the slot. ManagedBridgeSlot
 * follows the same pattern for SyvaVikManagedBridge, so a slot must hold a live handle before any
 * forwarding call.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Interfaces;

internal static unsafe partial class BridgeModule
{
    // Frees a block SyvaVik_Bridge_Create allocated. The unmanaged heap needs no size.
    internal static void delete(void* block, ulong size)
    {
        Marshal.FreeHGlobal((IntPtr)block);
    }

    /// <summary>
    /// A null bridge is ignored. Otherwise DestructDaqSystem runs while the block is still valid,
    /// and only then is the 32-byte block released. After this the pointer must not reach any other
    /// entry point.
    /// </summary>
    internal static void SyvaVik_Bridge_Destroy(void* bridge)
    {
        if (bridge != null)
        {
            DestructDaqSystem((SyvaVik_DaqSystem*)bridge);
            delete(bridge, 32ul);
        }
    }

    internal static void SyvaVik_Bridge_StartCapturing(void* bridge)
    {
        // This entry point always starts with the None period, which runs at ms_10.
        StartCapturingOn((SyvaVik_DaqSystem*)bridge, SyvaVik_DataAvailableEventPeriod.None);
    }

    internal static void SyvaVik_Bridge_StopCapturing(void* bridge)
    {
        StopCapturingOn((SyvaVik_DaqSystem*)bridge);
    }

    internal static void SyvaVik_Bridge_ConfigureCapture(void* bridge, SyvaVik_CaptureConfiguration* configuration)
    {
        ConfigureCaptureOn((SyvaVik_DaqSystem*)bridge, configuration);
    }

    internal static void SyvaVik_Bridge_ConfigureSensor(void* bridge, SyvaVik_SensorConfiguration* configuration, int sensorIndex)
    {
        ConfigureSensorOn((SyvaVik_DaqSystem*)bridge, configuration, sensorIndex);
    }

    internal static void SyvaVik_Bridge_CalibrateImuOffset(void* bridge, int sensorIndex)
    {
        CalibrateImuOffsetOn((SyvaVik_DaqSystem*)bridge, sensorIndex);
    }

    internal static void SyvaVik_Bridge_CalibrateGyroscopeOffset(void* bridge, int sensorIndex)
    {
        CalibrateGyroscopeOffsetOn((SyvaVik_DaqSystem*)bridge, sensorIndex);
    }

    /// <summary>
    /// Forwards to DetectAccelerometerOffset and passes the sensor number through with no range
    /// check, unlike ConfigureSensorOn.
    /// </summary>
    internal static void SyvaVik_Bridge_CalibrateAccelerometerOffset(void* bridge, int sensor)
    {
        DetectAccelerometerOffsetOn((SyvaVik_DaqSystem*)bridge, sensor);
    }

    /// <summary>
    /// Forwards to WX_CalibrateEmgOffset on the same IDaqSystem; the sensor number is not checked
    /// here.
    /// </summary>
    internal static void SyvaVik_Bridge_CalibrateEMGOffset(void* bridge, int sensor)
    {
        CalibrateEmgOffsetOn((SyvaVik_DaqSystem*)bridge, sensor);
    }

    internal static void SyvaVik_Bridge_UpdateDisplay(void* bridge)
    {
        UpdateDisplayOn((SyvaVik_DaqSystem*)bridge);
    }

    internal static void SyvaVik_Bridge_SaveCurrentRxConfiguration(void* bridge)
    {
        SaveCurrentRxConfigurationOn((SyvaVik_DaqSystem*)bridge);
    }

    /// <summary>
    /// Returns the IDaqSystem State cast to int, so callers receive the enum's underlying number
    /// rather than its name.
    /// </summary>
    internal static int SyvaVik_Bridge_GetdeviceState(void* bridge)
    {
        return GetCaptureState((SyvaVik_DaqSystem*)bridge);
    }

    internal static void StartCapturingOn(SyvaVik_DaqSystem* daqSystem, SyvaVik_DataAvailableEventPeriod period)
    {
        // Periods are remapped rather than passed through: Every100ms becomes ms_25, Every200ms
        // becomes ms_50 and Every400ms becomes ms_100.
        switch (period)
        {
        case SyvaVik_DataAvailableEventPeriod.Every100ms:
            GetDaqSystem((DaqSystemSlot*)daqSystem).StartCapturing(DataAvailableEventPeriod.ms_25);
            break;
        case SyvaVik_DataAvailableEventPeriod.Every200ms:
            GetDaqSystem((DaqSystemSlot*)daqSystem).StartCapturing(DataAvailableEventPeriod.ms_50);
            break;
        case SyvaVik_DataAvailableEventPeriod.Every400ms: {
            GetDaqSystem((DaqSystemSlot*)daqSystem).StartCapturing(DataAvailableEventPeriod.ms_100);
        } break;
        // Any period value without its own case, None included, falls back to ms_10.
        default:
            GetDaqSystem((DaqSystemSlot*)daqSystem).StartCapturing(DataAvailableEventPeriod.ms_10);
            break;
        }
    }

    internal static void StopCapturingOn(SyvaVik_DaqSystem* daqSystem)
    {
        GetDaqSystem((DaqSystemSlot*)daqSystem).StopCapturing();
    }

    internal static int GetCaptureState(SyvaVik_DaqSystem* daqSystem)
    {
        return (int)GetDaqSystem((DaqSystemSlot*)daqSystem).State;
    }

    internal static void CalibrateImuOffsetOn(SyvaVik_DaqSystem* daqSystem, int sensor)
    {
        GetDaqSystem((DaqSystemSlot*)daqSystem).CalibrateSensorImuOffset(sensor);
    }

    internal static void CalibrateGyroscopeOffsetOn(SyvaVik_DaqSystem* daqSystem, int sensor)
    {
        GetDaqSystem((DaqSystemSlot*)daqSystem).CalibrateGyroscopeOffset(sensor);
    }

    internal static void GenerateInternalStartTriggerOn(SyvaVik_DaqSystem* daqSystem)
    {
        GetDaqSystem((DaqSystemSlot*)daqSystem).GenerateInternalStartTrigger();
    }

    internal static void GenerateInternalStopTriggerOn(SyvaVik_DaqSystem* daqSystem)
    {
        GetDaqSystem((DaqSystemSlot*)daqSystem).GenerateInternalStopTrigger();
    }

    internal static void DetectAccelerometerOffsetOn(SyvaVik_DaqSystem* daqSystem, int sensor)
    {
        GetDaqSystem((DaqSystemSlot*)daqSystem).DetectAccelerometerOffset(sensor);
    }

    internal static void CalibrateEmgOffsetOn(SyvaVik_DaqSystem* daqSystem, int sensor)
    {
        GetDaqSystem((DaqSystemSlot*)daqSystem).WX_CalibrateEmgOffset(sensor);
    }

    internal static void UpdateDisplayOn(SyvaVik_DaqSystem* daqSystem)
    {
        GetDaqSystem((DaqSystemSlot*)daqSystem).UpdateDisplay();
    }

    internal static void SaveCurrentRxConfigurationOn(SyvaVik_DaqSystem* daqSystem)
    {
        GetDaqSystem((DaqSystemSlot*)daqSystem).WX_SaveCurrentRxConfiguration();
    }

    /// <summary>
    /// The unmanaged configuration is converted to an ICaptureConfiguration on every call. The
    /// managed copy lives only for this call.
    /// </summary>
    internal static void ConfigureCaptureOn(SyvaVik_DaqSystem* daqSystem, SyvaVik_CaptureConfiguration* configuration)
    {
        ICaptureConfiguration captureConfiguration = SyvaVik_CaptureConfigurationHelper.ToManaged(configuration);
        GetDaqSystem((DaqSystemSlot*)daqSystem).ConfigureCapture(captureConfiguration);
    }

    internal static void ConfigureSensorOn(SyvaVik_DaqSystem* daqSystem, SyvaVik_SensorConfiguration* configuration, int sensorIndex)
    {
        // Index 1 to 36 configures that one sensor, and 0 configures all 36. Any other value, such
        // as -1 or 37, is ignored without error.
        if ((sensorIndex >= 1) && (sensorIndex <= 36))
        {
            ISensorConfiguration sensorConfiguration = SyvaVik_SensorConfigurationHelper.ToManaged(configuration);
            GetDaqSystem((DaqSystemSlot*)daqSystem).ConfigureSensor(sensorConfiguration, sensorIndex);
        }
        else if (sensorIndex == 0)
        {
            // Each of the 36 sensors gets its own ToManaged result, so no managed configuration
            // object is shared between sensors.
            for (int idx = 1; idx <= 36; ++idx)
            {
                ISensorConfiguration sensorConfiguration = SyvaVik_SensorConfigurationHelper.ToManaged(configuration);
                GetDaqSystem((DaqSystemSlot*)daqSystem).ConfigureSensor(sensorConfiguration, idx);
            }
        }
    }

    /// <summary>
    /// Reads the slot's handle target exactly as DereferenceManagedBridge does.
    /// </summary>
    internal static SyvaVikManagedBridge GetManagedBridgeValue(ManagedBridgeHandle* handle)
    {
        return GetManagedBridge((ManagedBridgeSlot*)handle);
    }

    internal static SyvaVikManagedBridge DereferenceManagedBridge(ManagedBridgeHandle* handle)
    {
        return GetManagedBridge((ManagedBridgeSlot*)handle);
    }

    /// <summary>
    /// Delegates to ReplaceManagedBridge and returns the same handle pointer so calls can be
    /// chained.
    /// </summary>
    internal static ManagedBridgeHandle* AssignManagedBridge(ManagedBridgeHandle* handle, SyvaVikManagedBridge right)
    {
        ReplaceManagedBridge(handle, right);
        return handle;
    }

    /// <summary>
    /// GCHandle.Alloc makes a Normal handle that keeps ptr reachable until freed. Its value is
    /// written as 64 bits into the slot's first eight bytes, overwriting whatever the slot held.
    /// </summary>
    internal static ManagedBridgeHandle* StoreManagedBridge(ManagedBridgeHandle* handle, SyvaVikManagedBridge ptr)
    {
        IntPtr managedPtr = (IntPtr)GCHandle.Alloc(ptr);
        *(long*)handle = (long)managedPtr.ToPointer();
        return handle;
    }

    internal static IDaqSystem GetDaqSystemValue(DaqSystemHandle* handle)
    {
        return GetDaqSystem((DaqSystemSlot*)handle);
    }

    internal static DaqSystemHandle* AssignDaqSystem(DaqSystemHandle* handle, IDaqSystem right)
    {
        ReplaceDaqSystem(handle, right);
        return handle;
    }

    internal static DaqSystemHandle* StoreDaqSystem(DaqSystemHandle* handle, IDaqSystem ptr)
    {
        IntPtr managedPtr = (IntPtr)GCHandle.Alloc(ptr);
        *(long*)handle = (long)managedPtr.ToPointer();
        return handle;
    }

    [SecuritySafeCritical]
    internal static SyvaVikManagedBridge GetManagedBridge(ManagedBridgeSlot* slot)
    {
        // The stored long is converted back into a GCHandle. A zeroed slot makes this conversion
        // throw InvalidOperationException, while a live handle with a null Target yields null.
        GCHandle handle = (GCHandle)new IntPtr(*(long*)slot);
        return (SyvaVikManagedBridge)handle.Target;
    }

    [SecurityCritical]
    internal static void FreeManagedBridgeSlot(ManagedBridgeSlot* slot)
    {
        // After Free the target can be collected. Zeroing the slot makes any later Get on it fail
        // at conversion instead of reading the released handle value.
        GCHandle handle = (GCHandle)new IntPtr(*(long*)slot);
        handle.Free();
        *(long*)slot = 0L;
    }

    internal static ManagedBridgeSlot* SetManagedBridgeSlot(ManagedBridgeSlot* slot, SyvaVikManagedBridge value)
    {
        // Same as StoreManagedBridge: allocates a fresh handle and writes it over the slot's
        // previous contents.
        IntPtr managedPtr = (IntPtr)GCHandle.Alloc(value);
        *(long*)slot = (long)managedPtr.ToPointer();
        return slot;
    }

    internal static bool HasManagedBridge(ManagedBridgeHandle* handle)
    {
        // False only when the handle exists but targets null, for example after a Replace with
        // null. A zeroed slot throws instead of returning false.
        return GetManagedBridge((ManagedBridgeSlot*)handle) != null;
    }

    internal static ManagedBridgeHandle* AssignManagedBridgeSlot(ManagedBridgeHandle* handle, SyvaVikManagedBridge right)
    {
        ReplaceManagedBridge(handle, right);
        return handle;
    }

    [SecuritySafeCritical]
    internal static IDaqSystem GetDaqSystem(DaqSystemSlot* slot)
    {
        // The stored long is converted back into a GCHandle. A slot zeroed by FreeDaqSystemSlot
        // throws at this conversion.
        GCHandle handle = (GCHandle)new IntPtr(*(long*)slot);
        return (IDaqSystem)handle.Target;
    }

    [SecurityCritical]
    internal static void FreeDaqSystemSlot(DaqSystemSlot* slot)
    {
        // Releases the handle so the IDaqSystem can be collected, then zeroes the slot so the
        // stale value is not used again.
        GCHandle handle = (GCHandle)new IntPtr(*(long*)slot);
        handle.Free();
        *(long*)slot = 0L;
    }

    internal static DaqSystemSlot* SetDaqSystemSlot(DaqSystemSlot* slot, IDaqSystem value)
    {
        // Allocates a new Normal handle for value and writes it over the slot, exactly as
        // StoreDaqSystem does.
        IntPtr managedPtr = (IntPtr)GCHandle.Alloc(value);
        *(long*)slot = (long)managedPtr.ToPointer();
        return slot;
    }

    internal static bool HasDaqSystem(DaqSystemHandle* handle)
    {
        // Requires the slot to hold an allocated handle, and returns true only when that handle's
        // target is non-null.
        return GetDaqSystem((DaqSystemSlot*)handle) != null;
    }

    internal static DaqSystemHandle* AssignDaqSystemSlot(DaqSystemHandle* handle, IDaqSystem right)
    {
        ReplaceDaqSystem(handle, right);
        return handle;
    }

    internal static void ReplaceManagedBridge(ManagedBridgeHandle* handle, SyvaVikManagedBridge newPtr)
    {
        // Assigning the object the slot already holds does nothing. For example, if a slot targets
        // x and x is assigned again, x is not disposed and then stored back.
        if ((object)GetManagedBridge((ManagedBridgeSlot*)handle) != (object)newPtr)
        {
            if (GetManagedBridge((ManagedBridgeSlot*)handle) != null)
            {
                // The as-cast lets an old object that does not implement IDisposable be replaced
                // without any Dispose call.
                IDisposable disposable = (object)GetManagedBridge((ManagedBridgeSlot*)handle) as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            // Retargets the existing handle, so the slot's stored value stays the same. Passing
            // null disposes the old object and leaves a handle with a null target.
            SetManagedBridgeTarget((ManagedBridgeSlot*)handle, newPtr);
        }
    }

    internal static void ReplaceDaqSystem(DaqSystemHandle* handle, IDaqSystem newPtr)
    {
        if ((object)GetDaqSystem((DaqSystemSlot*)handle) != (object)newPtr)
        {
            if (GetDaqSystem((DaqSystemSlot*)handle) != null)
            {
                // The current object is cast straight to IDisposable. If it does not implement
                // IDisposable, an InvalidCastException is thrown before the handle is retargeted.
                IDaqSystem current = GetDaqSystem((DaqSystemSlot*)handle);
                if (current != null)
                {
                    ((IDisposable)current).Dispose();
                }
            }
            // Retargets the same handle in place, so no new handle is allocated and the slot's
            // long is unchanged.
            SetDaqSystemTarget((DaqSystemSlot*)handle, newPtr);
        }
    }

    [SecurityCritical]
    internal static ManagedBridgeSlot* SetManagedBridgeTarget(ManagedBridgeSlot* slot, SyvaVikManagedBridge value)
    {
        // Setting Target keeps the same GCHandle, so the slot needs no rewrite and is returned as
        // it was.
        GCHandle handle = (GCHandle)new IntPtr(*(long*)slot);
        handle.Target = value;
        return slot;
    }

    [SecurityCritical]
    internal static DaqSystemSlot* SetDaqSystemTarget(DaqSystemSlot* slot, IDaqSystem value)
    {
        // Changes only what the existing handle points at. The slot's stored handle value is
        // untouched.
        GCHandle handle = (GCHandle)new IntPtr(*(long*)slot);
        handle.Target = value;
        return slot;
    }
}
