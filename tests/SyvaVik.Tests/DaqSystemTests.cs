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

                var config = daq.CaptureConfiguration();
                config.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
                daq.ConfigureCapture(config);

                var emg = new List<float[]>();
                daq.DataAvailable += (s, e) => { lock (emg) for (int i = 0; i < e.ScanNumber; i++) emg.Add(new[] { e.EmgSamples[0, i], e.EmgSamples[17, i] }); };
                daq.StartCapturing(DataAvailableEventPeriod.ms_100);
                Assert.Equal(DeviceState.Capturing, daq.State);
                for (int batch = 0; batch < 6; batch++)
                    x.Stream(Enumerable.Range(batch * 3, 3).SelectMany(p => PlayedX.Packet(p, (s, w) => 100 * s + w)));
                Played.WaitUntil(() => { lock (emg) return emg.Count >= 40; }, "DaqSystem samples");
                daq.StopCapturing();
                Assert.Equal(DeviceState.Idle, daq.State);
                lock (emg)
                    for (int i = 0; i < 40; i++)
                    {
                        // 500 Hz spreads a packet's 20 EMG words over 40 scans
                        Assert.Equal((3 + (i % 40) / 2) * 0.10070800781, emg[i][0], 3);
                        Assert.Equal((1703 + (i % 40) / 2) * 0.10070800781, emg[i][1], 3);
                    }
            }
        }

        [Fact]
        public void AcquisitionTypeChecksAdjustAndReject()
        {
            // with P and X connected, P's EMG resolution moves X's EMG-only mode to the same one
            var config = new CaptureConfiguration { EMG_AcqPType = EmgAcqPType.EMG_P_Pm, EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf };
            DaqSystem.CheckCaptureAcqTypes(true, true, false, ref config);
            Assert.Equal(EmgAcqXType.EMG_X_Pm, config.EMG_AcqXType);
            Assert.Equal(EmgImuAcqXType.EMG_X_Pm, config.EMG_IMU_AcqXType);
            // the B sensors cannot run beside it
            Assert.Throws<DaqDeviceException>(() => DaqSystem.CheckCaptureAcqTypes(false, true, true, ref config));
        }
    }
}
