/*
 * Drives the bridge entry points through raw pointers against a played X receiver: create, read
 * the state, configure capture and sensors, start and stop, destroy. Configuration structs are
 * passed by address. Each effect is checked either on the DaqSystem reached through the bridge
 * handle or on the 0xD2 frames the receiver got.
 */
using System.Linq;
using SyvaVik.Common.Definitions;
using Xunit;

namespace SyvaVik.Tests
{
    /// <summary>
    /// The class is unsafe because the bridge handle is a void pointer and the configuration
    /// structs are passed with the address-of operator.
    /// </summary>
    public unsafe class BridgeTests
    {
        [Fact]
        public void CreateConfigureCaptureAndDestroy()
        {
            using (var x = new PlayedX())
            {
                void* bridge = BridgeModule.SyvaVik_Bridge_Create();
                Assert.Equal((int)DeviceState.Idle, BridgeModule.SyvaVik_Bridge_GetdeviceState(bridge));

                var capture = new SyvaVik_CaptureConfiguration { EMG_AcqXType = EmgAcqXType.Emg_2kHz, IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz };
                capture.EnabledInsole[1] = 1;
                BridgeModule.SyvaVik_Bridge_ConfigureCapture(bridge, &capture);
                // Casting the handle to DaqSystemSlot* gives the managed DaqSystem, whose capture
                // configuration must show insole 1 enabled.
                Assert.True(BridgeModule.GetDaqSystem((DaqSystemSlot*)bridge).CaptureConfiguration().EnabledInsole[1]);

                // one sensor, then every sensor: 4 g is code 1, at bits 2-3 for sensor 2
                var sensor = new SyvaVik_SensorConfiguration { SensorModel = SensorModel.Imu, SensorMode = SensorMode.INERTIAL_SENSOR, AccelerometerFullScale = AccelerometerFullScale.g_4, GyroscopeFullScale = GyroscopeFullScale.dps_250 };
                BridgeModule.SyvaVik_Bridge_ConfigureSensor(bridge, &sensor, 2);
                // Byte 7 of the payload comes after the two header bytes; code 1 shifted into bits
                // 2-3 gives 0x04.
                Assert.Equal(0x04, x.Sent(0xD2).Last()[2 + 7]);
                BridgeModule.SyvaVik_Bridge_ConfigureSensor(bridge, &sensor, 0);
                // For every sensor, code 1 fills each 2-bit pair: binary 01010101, which is 0x55.
                Assert.Equal(0x55, x.Sent(0xD2).Last()[2 + 7]);
                int sent = x.Sent(0xD2).Count;
                BridgeModule.SyvaVik_Bridge_ConfigureSensor(bridge, &sensor, 37);
                // Index 37 adds no 0xD2 frame and raises no exception.
                Assert.Equal(sent, x.Sent(0xD2).Count);

                BridgeModule.SyvaVik_Bridge_StartCapturing(bridge);
                Assert.Equal((int)DeviceState.Capturing, BridgeModule.SyvaVik_Bridge_GetdeviceState(bridge));
                BridgeModule.SyvaVik_Bridge_StopCapturing(bridge);
                Assert.Equal((int)DeviceState.Idle, BridgeModule.SyvaVik_Bridge_GetdeviceState(bridge));
                BridgeModule.SyvaVik_Bridge_Destroy(bridge);
            }
        }
    }
}
