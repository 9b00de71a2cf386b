/*
 * Runs each DaqSystem job against a played receiver and checks the command frames it sends. The
 * jobs cover sensor configuration and enable bits, analog outputs, EMG calibration, RF channels,
 * the display, sleep and WiFi commands, sensor information and models, memory recording, a P
 * receiver's LEDs, foot switches and checks, and a BLE search. The played device is created before
 * the DaqSystem. Replies are changed by wrapping Reply so that chosen bytes of the echoed frame
 * are patched for one command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using Xunit;

namespace SyvaVik.Tests
{
    /// <summary>DaqSystem's sensor, output, calibration and receiver jobs, each against a played receiver.</summary>
    public class DaqSystemJobsTests
    {
        /// <summary>The payload (after the command and status bytes) of the last frame of a command.</summary>
        static byte[] Last(PlayedUsb r, byte command) => r.Sent(command).Last().Skip(2).ToArray();

        [Fact]
        public void SensorsAreConfiguredEnabledAndDisabled()
        {
            using (var x = new PlayedX())
            using (var daq = new DaqSystem())
            {
                daq.ConfigureSensor(new SensorConfiguration { SensorModel = SensorModel.Imu, SensorMode = SensorMode.INERTIAL_SENSOR, AccelerometerFullScale = AccelerometerFullScale.g_8, GyroscopeFullScale = GyroscopeFullScale.dps_2000 }, 3);
                // sensor 3 takes bits 4-5: 8 g is code 2, inertial mode 1
                Assert.Equal(0x20, Last(x, 0xD2)[7]);
                // Mode 1 in the same bits of byte 25 gives 0x10.
                Assert.Equal(0x10, Last(x, 0xD2)[25]);
                Assert.Equal(SensorMode.INERTIAL_SENSOR, daq.SensorConfiguration(3).SensorMode);
                daq.DisableSensor(5);
                // 0xEF is 0xFF with bit 4 cleared, so disabling sensor 5 clears bit 4 and enabling
                // it sets the bit again.
                Assert.Equal(0xEF, Last(x, 0xD2)[1]);
                daq.EnableSensor(5);
                Assert.Equal(0xFF, Last(x, 0xD2)[1]);
                // insoles go through the receiver under its own RF protocol
                var config = daq.CaptureConfiguration();
                config.Insole_RfProtocol = InsoleRfProtocol.PROPRIETARY_PROTOCOL;
                daq.ConfigureCapture(config);
                daq.EnableInsole(1);
                // Insole 1 sets bit 3 (0x08) within the two insole bits masked by 0x18.
                Assert.Equal(0x08, Last(x, 0xD2)[3] & 0x18);
                daq.DisableInsole(1);
                Assert.Equal(0, Last(x, 0xD2)[3] & 0x18);
            }
        }

        [Fact]
        public void AnalogOutputsAreConfigured()
        {
            using (var x = new PlayedX())
            using (var daq = new DaqSystem())
            {
                var configs = daq.AnalogOutputsConfigurations;
                configs[0].AnalogOutputs[0].SensorNum = 2;
                configs[0].AnalogOutputs[0].ChannelType = AnalogOutputChannelType.Emg;
                daq.CheckAndConfigureAnalogOutputs(configs);
                Assert.Equal(2, daq.AnalogOutputsConfigurations[0].AnalogOutputs[0].SensorNum);
                int sent = x.Sent(0xE2).Count;
                daq.SetDefaultAnalogOutputsConfiguration();
                // Restoring the defaults sends exactly one more 0xE2 frame.
                Assert.Equal(sent + 1, x.Sent(0xE2).Count);
            }
        }

        [Fact]
        public void EmgCalibrationStrobesTheSensor()
        {
            using (var x = new PlayedX())
            using (var daq = new DaqSystem())
            {
                daq.WX_CalibrateEmgOffset(2);
                // the calibrate-EMG strobe addressed to sensor 2, then a reset with no strobe
                var strobe = x.Sent(0xD2).Select(f => f.Skip(2).ToArray()).Last(f => f[17] == 0x09);
                Assert.Equal(0x02, strobe[22]);
                // The final frame has byte 17 at zero, which is the reset.
                Assert.Equal(0, Last(x, 0xD2)[17]);
            }
        }

        [Fact]
        public void DisplayRfWiFiAndSleep()
        {
            using (var x = new PlayedX())
            using (var daq = new DaqSystem())
            {
                var echo = x.Reply;
                // Only 0xEB replies are patched, at payload byte 0, and DeviceRFChannel(0) reports
                // its channel from that byte.
                x.Reply = f => { var r = echo(f); if (f[0] == 0xEB) r[2] = 0x42; return r; };
                Assert.Equal(RFChannel.RFChannel_8, daq.DeviceRFChannel(0));
                // Receiver index 1 is refused with DaqDeviceException.
                Assert.Throws<DaqDeviceException>(() => daq.DeviceRFChannel(1));
                daq.ChangeDeviceRFChannel(RFChannel.RFChannel_9, 0);
                Assert.Equal(0x50, Last(x, 0xE1)[0]);
                daq.ChangeSensorsRFChannel(RFChannel.RFChannel_2, 0);
                Assert.Contains(x.Sent(0xD2), f => f[2 + 17] == 0x01 && f[2 + 18] == 0x12);

                daq.UpdateDisplay();
                Assert.Equal(0x08, Last(x, 0xD2)[17]);
                daq.WX_EnableSensorFastSleepMode();
                // Bit 0 of payload byte 0 holds the fast-sleep flag: set by the first call,
                // cleared by the second.
                Assert.Equal(1, Last(x, 0xD2)[0] & 1);
                daq.WX_DisableSensorFastSleepMode();
                Assert.Equal(0, Last(x, 0xD2)[0] & 1);
                daq.WX_EnableRxWiFi();
                daq.WX_DisableSensorsWiFiByCommand();
                daq.WX_DisableRxWiFi();
                daq.WX_SaveCurrentRxConfiguration();
                // The four calls leave frames under four distinct commands.
                Assert.NotEmpty(x.Sent(0xE6));
                Assert.NotEmpty(x.Sent(0xE5));
                Assert.NotEmpty(x.Sent(0xE7));
                Assert.NotEmpty(x.Sent(0xB0));
            }
        }

        [Fact]
        public void SensorInformationAndModels()
        {
            using (var x = new PlayedX())
            using (var daq = new DaqSystem())
            {
                var echo = x.Reply;
                x.Reply = f =>
                {
                    var r = echo(f);
                    // Bytes written at payload offset 70 are read back as sensor 1's firmware A
                    // version 1.2.3; sensor 0, left as the plain echo, reports no information.
                    if (f[0] == 0xB2) { new byte[] { 1, 0, 2, 0, 3 }.CopyTo(r, 2 + 70); r[2 + 70 + 67] = 7; }
                    // The first two payload bytes of the 0xEA reply set the first two reported
                    // models; the third sensor stays Undefined.
                    if (f[0] == 0xEA) { r[2] = 0x02; r[2 + 1] = 0x04; }
                    return r;
                };
                var info = daq.SensorsInfoData();
                Assert.False(info[0].InfoAvailable);
                Assert.True(info[1].InfoAvailable);
                Assert.Equal(new[] { 1, 2, 3 }, new[] { info[1].FirmwareAVersion.Major, info[1].FirmwareAVersion.Middle, info[1].FirmwareAVersion.Minor });
                Assert.Equal(new[] { SensorModel.Imu, SensorModel.PicoLite, SensorModel.Undefined }, daq.SensorsModel().Take(3).ToArray());
            }
        }

        [Fact]
        public void MemoryRecordingStartsAndStops()
        {
            using (var x = new PlayedX())
            using (var daq = new DaqSystem())
            {
                daq.StartSensorMemoryRecording();
                Assert.Equal(DeviceState.RemoteRecording, daq.State);
                // Starting sends a 0xD2 frame with 0x02 in byte 17 and 0x04 in byte 18; stopping
                // sends 0x02 and 0x05.
                Assert.Contains(x.Sent(0xD2), f => f[2 + 17] == 0x02 && f[2 + 18] == 0x04);
                // a capture cannot start while the sensors record
                Assert.Throws<DaqDeviceException>(() => daq.StartCapturing(DataAvailableEventPeriod.ms_100));
                daq.StopSensorMemoryRecording();
                Assert.Equal(DeviceState.Idle, daq.State);
                Assert.Contains(x.Sent(0xD2), f => f[2 + 17] == 0x02 && f[2 + 18] == 0x05);
            }
        }

        [Fact]
        public void PReceiverLedsFootSwitchesAndChecks()
        {
            using (var p = new PlayedP())
            using (var daq = new DaqSystem())
            {
                Assert.Equal(DeviceState.Idle, daq.State);
                // The played P receiver reports two foot-switch sensors.
                Assert.Equal(2, daq.InstalledFootSwSensors);
                daq.TurnSensorLedOn(3);
                // Command 210 is 0xD2; byte 0 is 0x80 OR'd with sensor 3, which gives 0x83.
                Assert.Equal(0x83, Last(p, 210)[0]);
                daq.EnableFootSwSensors();
                var enabled = Last(p, 210);
                daq.DisableFootSwSensors();
                // Enabling and disabling the foot switches must leave different payloads.
                Assert.NotEqual(enabled, Last(p, 210));
                // the offset detection strobe, then its reset
                daq.DetectAccelerometerOffset(1);
                // Bit 2 of byte 3 is set in some frame and clear in the last one.
                Assert.Contains(p.Sent(210), f => (f[2 + 3] & 0x04) != 0);
                Assert.Equal(0, Last(p, 210)[3] & 0x04);
                // no sensor answered the impedance check: sensor 1 failed, the others were not checked
                Assert.Equal(new[] { SensorCheckReport.Failed, SensorCheckReport.NotExecuted }, daq.CheckElectrodeImpedance(1).Take(2).ToArray());
                // the sensors do not answer the memory status request
                Assert.Throws<DaqDeviceException>(() => daq.WP_SensorsMemoryStatus());
            }
            // a light board reports no sensor info: refused up front, with nothing sent
            using (var p = new PlayedP(type: 0x0A))
            using (var daq = new DaqSystem())
            {
                // Counting the written frames beforehand shows that the refusal sends nothing.
                int sent = p.CommandOut.Written.Count;
                var e = Assert.Throws<DaqDeviceException>(() => daq.SensorsInfoData());
                // The message is compared with one built from the expected type and error.
                Assert.Equal(new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo, DeviceError.FeatureNotSupportedByTheDevice).Message, e.Message);
                Assert.Equal(sent, p.CommandOut.Written.Count);
            }
        }

        [Fact]
        public void BleSensorsAreSearchedConnectedAndDisconnected()
        {
            using (var ble = new PlayedBleSystem(13))
            using (var daq = new DaqSystem())
            {
                Assert.Equal(DeviceState.NotConnected, daq.State);
                var find = System.Threading.Tasks.Task.Run(() => daq.WB_SearchAndConnectSensors(13));
                while (!find.Wait(50)) ble.Advertise();
                Assert.Equal(new[] { true, true, true, true }, find.Result);
                Assert.Equal(DeviceState.Idle, daq.State);
                Assert.Equal(4, daq.InstalledSensors);
                Assert.Equal(new[] { true, true, true, true }, daq.WB_GetConnectedSensors());
                daq.WB_DisconnectSensors();
                Assert.Equal(DeviceState.NotConnected, daq.State);
                // After disconnecting, the connected list is null rather than an array of false
                // values.
                Assert.Null(daq.WB_GetConnectedSensors());
            }
        }
    }
}
