/*
 * Checks DaqSystem from opening to capture. With nothing attached it stays NotConnected and has no
 * configuration. With a played X receiver it opens Idle with 18 sensors and is captured in four
 * acquisition setups, each checking the sample rate and the scaled samples that DataAvailable
 * delivers. Capture subscribes, starts, streams six batches of packets, waits for enough scans,
 * stops and unsubscribes. A static test of CheckCaptureAcqTypes shows X settings being adjusted to
 * P's and a B combination being rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using Xunit;

namespace SyvaVik.Tests
{
    public class DaqSystemTests
    {
        [Fact]
        public void OpenWithNothingAttached()
        {
            using (var daq = new DaqSystem())
            {
                Assert.Equal(DeviceState.NotConnected, daq.State);
                Assert.Equal(0, daq.InstalledSensors);
                Assert.Null(daq.CaptureConfiguration());
            }
        }

        /// <summary>Captures through the DaqSystem while the played receiver streams six batches of three packets.</summary>
        static List<float[]> Capture(PlayedX x, DaqSystem daq, Func<int, int, int> word, Func<DataAvailableEventArgs, int, float[]> take, int scans)
        {
            var got = new List<float[]>();
            // One entry is added per scan up to ScanNumber; the list is locked here and in the
            // wait predicate because both read or change it.
            EventHandler<DataAvailableEventArgs> handler = (s, e) => { lock (got) for (int i = 0; i < e.ScanNumber; i++) got.Add(take(e, i)); };
            daq.DataAvailable += handler;
            daq.StartCapturing(DataAvailableEventPeriod.ms_100);
            Assert.Equal(DeviceState.Capturing, daq.State);
            for (int batch = 0; batch < 6; batch++)
                x.Stream(Enumerable.Range(batch * 3, 3).SelectMany(p => PlayedX.Packet(p, word)));
            Played.WaitUntil(() => { lock (got) return got.Count >= scans; }, "DaqSystem samples");
            daq.StopCapturing();
            Assert.Equal(DeviceState.Idle, daq.State);
            // Removing the handler keeps the next capture's scans out of this list.
            daq.DataAvailable -= handler;
            return got;
        }

        [Fact]
        public void OpenConfigureCaptureAndStopWithOneReceiver()
        {
            using (var x = new PlayedX())
            using (var daq = new DaqSystem(EmgHwGain.g_1000))
            {
                Assert.Equal(DeviceState.Idle, daq.State);
                Assert.Equal(18, daq.InstalledSensors);
                Assert.Equal(DeviceType.SyvaVik, daq.Type[0]);
                Assert.Equal(DeviceMode.Master, daq.Mode[0]);

                // EMG sensors at Emg_2kHz: a packet's 20 EMG words, one per scan
                var config = daq.CaptureConfiguration();
                config.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
                daq.ConfigureCapture(config);
                Assert.Equal(SamplingRate.Hz_1000, daq.CaptureSampleRate);
                // Worked example: sensor 17, scan 0 reads word 3, which is 1700 + 3 = 1703, times
                // the scale.
                var emg = Capture(x, daq, (s, w) => 100 * s + w, (e, i) => new[] { e.EmgSamples[0, i], e.EmgSamples[17, i] }, 40);
                for (int i = 0; i < 40; i++)
                {
                    Assert.Equal((3 + i % 20) * 0.10070800781, emg[i][0], 3);
                    Assert.Equal((1703 + i % 20) * 0.10070800781, emg[i][1], 3);
                }

                // EMG+IMU sensors, raw accelerometer and gyroscope: five samples a packet (words 0, 6, 12, 18, 24)
                daq.ConfigureSensor(new SensorConfiguration { SensorModel = SensorModel.Mini_EmgImu, SensorMode = SensorMode.EMG_INERTIAL_SENSOR, AccelerometerFullScale = AccelerometerFullScale.g_4, GyroscopeFullScale = GyroscopeFullScale.dps_500 }, 0);
                config.EMG_IMU_AcqXType = EmgImuAcqXType.RawAccGyroData_500Hz;
                config.IMU_AcqXType = ImuAcqXType.RawAccGyroData_500Hz;
                daq.ConfigureCapture(config);
                Assert.Equal(SamplingRate.Hz_4000, daq.CaptureSampleRate);
                var imu = Capture(x, daq, (s, w) => 1000 * s + 10 * w, (e, i) => new[] { e.AccelerometerSamples[1, 0, i], e.GyroscopeSamples[1, 2, i] }, 20);
                for (int i = 0; i < 20; i++)
                {
                    int w = 6 * (i % 5);
                    // For scan 1, w is 6, so the accelerometer x value is (1000 + 60) * 4 / 32767;
                    // gyroscope z comes from word w + 5.
                    Assert.Equal((1000 + 10 * w) * 4.0 / 32767, imu[i][0], 4);
                    Assert.Equal((1000 + 10 * (w + 5)) * 500.0 / 32767, imu[i][1], 2);
                }

                // EMG+IMU sensors, EMG with one raw sample: EMG words 3-22, one accelerometer sample (word 23) held over the packet
                config.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz;
                config.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;
                daq.ConfigureCapture(config);
                imu = Capture(x, daq, (s, w) => 1000 * s + 10 * w, (e, i) => new[] { e.EmgSamples[1, i], e.AccelerometerSamples[1, 0, i] }, 20);
                for (int i = 0; i < 20; i++)
                {
                    Assert.Equal((1000 + 10 * (3 + i)) * 0.10070800781, imu[i][0], 2);
                    // Word 23 of sensor 1 is 1000 + 230 = 1230, the same for every scan in the
                    // packet.
                    Assert.Equal(1230 * 4.0 / 32767, imu[i][1], 4);
                }

                // IMU sensors, raw with magnetometer: four samples a packet (words 0, 9, 15, 23)
                daq.ConfigureSensor(new SensorConfiguration { SensorModel = SensorModel.Imu, SensorMode = SensorMode.INERTIAL_SENSOR, AccelerometerFullScale = AccelerometerFullScale.g_4, GyroscopeFullScale = GyroscopeFullScale.dps_500 }, 0);
                config.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;
                daq.ConfigureCapture(config);
                Assert.Equal(SamplingRate.Hz_400, daq.CaptureSampleRate);
                imu = Capture(x, daq, (s, w) => 1000 * s + 10 * w, (e, i) => new[] { e.AccelerometerSamples[1, 0, i], e.GyroscopeSamples[1, 2, i] }, 16);
                var start = new[] { 0, 9, 15, 23 };
                for (int i = 0; i < 16; i++)
                {
                    // The four raw samples start at words 0, 9, 15 and 23, so scan i uses start[i
                    // % 4].
                    int w = start[i % 4];
                    Assert.Equal((1000 + 10 * w) * 4.0 / 32767, imu[i][0], 4);
                    Assert.Equal((1000 + 10 * (w + 5)) * 500.0 / 32767, imu[i][1], 2);
                }
            }
        }

        [Fact]
        public void AcquisitionTypeChecksAdjustAndReject()
        {
            // with P and X connected, X follows P: its EMG to P's Emg_2kHz resolution, its IMU source to P's
            var config = new CaptureConfiguration { EMG_AcqXType = EmgAcqXType.Emg_4kHz, EMG_AcqPType = EmgAcqPType.Emg_2kHz_Acc_142Hz, IMU_AcqPType = ImuAcqPType.Fused6xData_284Hz };
            // The arguments say P and X are connected and B is not; config is adjusted in place
            // through ref.
            DaqSystem.CheckCaptureAcqTypes(true, true, false, ref config);
            Assert.Equal(EmgAcqXType.Emg_2kHz, config.EMG_AcqXType);
            Assert.Equal(ImuAcqXType.Fused6xData_400Hz, config.IMU_AcqXType);
            Assert.Equal(EmgImuAcqXType.Fused6xData_400Hz, config.EMG_IMU_AcqXType);
            // the B sensors cannot run beside P
            Assert.Throws<DaqDeviceException>(() => DaqSystem.CheckCaptureAcqTypes(false, true, true, ref config));
        }
    }
}
