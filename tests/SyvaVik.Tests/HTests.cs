using System.Collections.Generic;
using System.Linq;
using CyUSB;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.H;
using SyvaVik.Sys.H.Definitions;
using SyvaVik.Sys.H.Interfaces;
using Xunit;

namespace SyvaVik.Tests
{
    public class HTests
    {
        /// <summary>A hub (4 sensors) played through the CyUSB stand-in; its packets have the X receiver's frame.</summary>
        static PlayedUsb PlayedH(byte mode)
        {
            var h = new PlayedUsb(0x00F1, 0x02, 0x82, 0x81);
            h.Reply = frame =>
            {
                var reply = (byte[])frame.Clone();
                reply[1] = 0;
                if (frame[0] == 208) // RF channel 0, hw 4.0.1, fw 2.3.0, mode, type 20 (the hub)
                {
                    reply[2] = 0x02;
                    new byte[] { 4, 0, 1, 2, 3, 0, mode, 20 }.CopyTo(reply, 2 + 19);
                }
                if (frame[0] == 223) reply[2] = 1; // FPGA configured
                return reply;
            };
            return h;
        }

        [Fact]
        public void SensorMemoryTrialIsDownloadedPerSensor()
        {
            HConstant.Initialize(EmgHwGain.g_1000);
            using (var h = PlayedH(0))
            using (var list = new USBDeviceList(CyConst.DEVICES_CYUSB))
            {
                var dev = new HDevice();
                dev.FindAndInitialize(list, (int)SessionType.DeviceSession, out bool enabled);
                // trial 9 (4 s) on sensors 0 and 1: ids, lengths, protocols in turn
                var status = new Queue<int>(new[] { 9, 4, 0 });
                var echo = h.Reply;
                h.Reply = f =>
                {
                    var r = echo(f);
                    if (f[0] == 227) { int v = status.Dequeue(); r[2] = r[2 + 70] = (byte)v; }
                    return r;
                };
                dev.GetSensorsMemoryStatus_Read(HStrobeCommandData.TrialId);
                dev.GetSensorsMemoryStatus_Read(HStrobeCommandData.TrialLen);
                dev.GetSensorsMemoryStatus_Read(HStrobeCommandData.TrialProtocol);
                IHSensorMemoryStatus memory = new HSensorMemoryStatus();
                dev.GetSensorsMemoryStatus(ref memory);
                var trial = Assert.Single(memory.SensorMemoryTrials);
                Assert.Equal(new[] { 9, 4 }, new[] { trial.Id, trial.Duration_sec });
                Assert.Equal(new[] { true, true, false }, trial.UsedSensors.Take(3));

                var got = new List<(int Sensor, float[] Emg, bool End, int Event)>();
                dev.Capture.SensorMemoryDataAvailable += (s, e) => { lock (got) got.Add((e.SensorNumber, e.EmgSamples.Take(e.SamplesNumber).ToArray(), e.TrialEnd, e.RemoteControlEvents[0])); };
                dev.Capture.StartFromSensorMemory(9, SamplingRate.Hz_1000);
                Assert.Equal(DeviceState.ReadingSensorMemory, dev.State);
                Assert.Equal(new byte[] { 9, 0 }, h.Sent(228).Last().Skip(2).Take(2));
                // the start sequence padded to two 4-byte units, then groups of 20 packets of 128 words:
                // ten 12-word sample groups (EMG first), magnetometer, counter, sensor, insole; a group
                // is handed on once the next one is in, the last when the download stops; remote event 1
                // is pressed in the first packet only
                var words = new List<ushort> { 4386, 43707, 5776, 0 };
                for (int packet = 0; packet < 60; packet++)
                    for (int w = 0; w < 128; w++)
                        words.Add((ushort)(w % 12 == 0 && w < 120 ? 32768 + 100 * (packet / 20) + 10 * (packet % 20) + w / 12 : w == 123 ? packet : w == 124 ? (packet / 20) % 2 : w == 1 && packet == 0 ? 1 : 0));
                h.Stream(words);
                Played.WaitUntil(() => { lock (got) return got.Count >= 2; }, "memory samples");
                // the hub goes quiet past the read timeout: nothing more is handed on until the stop
                System.Threading.Thread.Sleep(1000);
                dev.Capture.StopFromSensorMemory(false);
                Assert.Equal(DeviceState.Idle, dev.State);
                Assert.Equal(3, got.Count);
                for (int s = 0; s < 3; s++)
                {
                    Assert.Equal(s % 2, got[s].Sensor);
                    Assert.Equal(s == 2, got[s].End);
                    Assert.Equal(Enumerable.Range(0, 200).Select(i => (float)((100 * s + i) * 0.10070800781)), got[s].Emg);
                    // a group's first event word: all six held at the start, event 1 held after its press, then released
                    Assert.Equal(new[] { 63, 1, 0 }[s], got[s].Event);
                }
                dev.Dispose();
            }
        }

        [Fact]
        public void InitialiseCaptureAndStop()
        {
            HConstant.Initialize(EmgHwGain.g_1000);
            using (var h = PlayedH(0))
            using (var list = new USBDeviceList(CyConst.DEVICES_CYUSB))
            {
                var dev = new HDevice();
                dev.FindAndInitialize(list, (int)SessionType.DeviceSession, out bool enabled);
                Assert.True(enabled);
                Assert.Equal(DeviceState.Idle, dev.State);
                Assert.Equal(DeviceMode.Master, dev.Mode);
                Assert.Equal(DeviceExtendedType.HDsEmg, dev.ExtendedType);
                Assert.Equal(4, dev.InstalledSensors);
                Assert.Equal(2, dev.FirmwareVersion.Major);
                Assert.Equal(3, dev.FirmwareVersion.Middle);
                // the sensors were enabled with a sensor command the hub echoed
                Assert.Equal(0x0F, h.Sent(210).Last()[2 + 1]);

                var emg = new List<float[]>();
                dev.Capture.DataAvailable += (s, e) => { lock (emg) for (int i = 0; i < e.ScanNumber; i++) emg.Add(Enumerable.Range(0, 4).Select(x => e.EmgSamples[x, i]).ToArray()); };
                dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100);
                Assert.Equal(DeviceState.Capturing, dev.State);
                Assert.NotEmpty(h.Sent(214));
                // the hub refuses sensor commands while capturing
                Assert.Throws<DaqDeviceException>(() => dev.Sensor.Enable(1));
                for (int batch = 0; batch < 4; batch++)
                    h.Stream(Enumerable.Range(batch * 3, 3).SelectMany(p => PlayedX.Packet(p, (s, w) => 100 * s + w - 3)));
                Played.WaitUntil(() => { lock (emg) return emg.Count >= 40; }, "H samples");
                dev.Capture.StopFromSensorADC();
                Assert.Equal(DeviceState.Idle, dev.State);
                lock (emg)
                    for (int i = 0; i < 40; i++)
                        for (int s = 0; s < 4; s++)
                            Assert.Equal((100 * s + i % 20) * 0.10070800781, emg[i][s], 3);
                dev.Dispose();
            }
        }
    }
}
