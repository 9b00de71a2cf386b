using System.Collections.Generic;
using System.Linq;
using CyUSB;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.P;
using SyvaVik.Sys.P.Definitions;
using Xunit;

namespace SyvaVik.Tests
{
    /// <summary>A P receiver (16 EMG sensors) played through the CyUSB stand-in.</summary>
    internal class PlayedP : PlayedUsb
    {
        internal PlayedP(byte mode = 0, byte type = 0x01) : base(0x1002, 0x01, 0x81, 0x82)
        {
            Reply = frame =>
            {
                // One-byte frames get no reply; the stop commands 216 and 213 are checked below as
                // one-byte frames.
                if (frame.Length == 1) return null;
                var reply = (byte[])frame.Clone();
                // Byte 1 of every reply is cleared.
                reply[1] = 0;
                switch (frame[0])
                {
                    case 208: // board info: hw 2.1, fw 3.4, mode, type (16 EMG + 2 foot switches unless given)
                        new byte[] { 2, 1, 3, 4, mode, type }.CopyTo(reply, 2);
                        break;
                    case 217: // loop back
                        for (int i = 0; i < 10; i++) reply[2 + i] = (byte)i;
                        break;
                    case 223: // FPGA configured
                        reply[2] = 1;
                        break;
                    case 210: // sensor command: echoed, firmware version byte left 0
                        reply[2 + 27] = 0;
                        break;
                }
                return reply;
            };
        }

        /// <summary>One 89-word frame: header, counter, masks, foot switches, EMG, axes, states.</summary>
        internal static IEnumerable<ushort> Frame(int counter, int[] emg)
        {
            yield return 0;
            // The counter is split across two words with each byte in the high half and 1 in the
            // low half, e.g. counter 263 (0x0107) gives 0x0701 then 0x0101.
            yield return (ushort)(((counter & 0xFF) << 8) | 1);
            yield return (ushort)((counter & 0xFF00) | 1);
            for (int w = 3; w < 16; w++) yield return 0xFF01;
            // EMG is offset by 32768, so a sample of 24 is sent as 32792.
            for (int s = 0; s < 16; s++) yield return (ushort)(32768 + emg[s]);
            for (int w = 32; w < 89; w++) yield return 0x0101;
        }
    }

    public class PTests
    {
        /// <summary>
        /// Frame 2, sensor 3 gives 24, so every sample names its frame and sensor, and no sample is
        /// 0.
        /// </summary>
        static int Emg(int frame, int sensor) => 10 * frame + sensor + 1;

        [Fact]
        public void InitialiseCaptureAndStop()
        {
            PConstant.Initialize(EmgHwGain.g_1000);
            using (var p = new PlayedP())
            using (var list = new USBDeviceList(CyConst.DEVICES_CYUSB))
            {
                var dev = new PDevice();
                dev.FindAndInitialize(list, 0, out bool enabled);
                Assert.True(enabled);
                Assert.Equal(DeviceState.Idle, dev.State);
                Assert.Equal(DeviceMode.Master, dev.Mode);
                Assert.Equal(DeviceType.WavePlus, dev.Type);
                Assert.Equal(16, dev.InstalledSensors);
                Assert.Equal(2, dev.InstalledFootSwSensors);
                Assert.Equal(3, dev.FirmwareVersion.Major);
                Assert.Equal(4, dev.FirmwareVersion.Minor);
                Assert.Equal(2, dev.HardwareVersion.Major);

                var events = new List<DataAvailableEventArgs>();
                var emg = new List<float[]>();
                dev.Capture.DataAvailable += (s, e) =>
                {
                    lock (events)
                    {
                        events.Add(e);
                        for (int i = 0; i < e.ScanNumber; i++) emg.Add(Enumerable.Range(0, 16).Select(x => e.EmgSamples[x, i]).ToArray());
                    }
                };
                dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100);
                Assert.Equal(DeviceState.Capturing, dev.State);
                for (int batch = 0; batch < 5; batch++)
                    p.Stream(Enumerable.Range(batch * 10, 10).SelectMany(f => PlayedP.Frame(f, Enumerable.Range(0, 16).Select(s => Emg(f, s)).ToArray())));
                // At least one 100 ms event's worth of scans is awaited before checking.
                Played.WaitUntil(() => { lock (events) return emg.Count >= 10; }, "P samples");

                lock (events)
                {
                    // the samples come in frame order, scaled to microvolts
                    int first = (int)System.Math.Round(emg[0][0] / 0.10070800781 - 1) / 10;
                    for (int i = 0; i < 10; i++)
                        for (int s = 0; s < 16; s += 5)
                            Assert.Equal(Emg(first + i, s) * 0.10070800781, emg[i][s], 3);
                }

                Assert.Throws<DaqDeviceException>(() => dev.Sensor.TurnLedOn(3));
                dev.Capture.StopFromSensorADC();
                Assert.Equal(DeviceState.Idle, dev.State);
                Assert.Equal(new byte[] { 216 }, p.Sent(216).Last());
                Assert.Equal(new byte[] { 213 }, p.Sent(213).Last());

                // After the stop the same LED command is accepted; byte 2 of the frame holds
                // sensor 3 with the top bit set (0x83).
                dev.Sensor.TurnLedOn(3);
                Assert.Equal(0x83, p.Sent(210).Last()[2]);
                dev.Dispose();
            }
        }
    
        [Fact]
        public void SlaveDefaultsAndEchoRule()
        {
            using (var p = new PlayedP(mode: 1))
            using (var list = new USBDeviceList(CyConst.DEVICES_CYUSB))
            {
                var dev = new PDevice();
                // Mode 1 is asked for, and the played board also reports mode 1.
                dev.FindAndInitialize(list, 1, out bool enabled);
                Assert.Equal(DeviceMode.Slave, dev.Mode);
                // a receiver asked for as slave starts with the external trigger on
                Assert.True(dev.Capture.Configuration().ExternalTriggerEnabled);
                Assert.NotEmpty(p.Sent(219));

                // bits 1-3 of byte 14 may change in the echo, any other bit may not
                var echo = p.Reply;
                // Flipping bit 1 (0x02) of the echoed byte 14 is tolerated.
                p.Reply = f => { var r = echo(f); if (f[0] == 210) r[2 + 14] ^= 0x02; return r; };
                dev.Sensor.TurnLedOn(1);
                // Flipping bit 0 (0x01) makes the command fail with the message checked below.
                p.Reply = f => { var r = echo(f); if (f[0] == 210) r[2 + 14] ^= 0x01; return r; };
                var e = Assert.Throws<DaqDeviceException>(() => dev.Sensor.TurnLedOn(1));
                Assert.Equal("Unable to turn sensor LED ON [21DA29]", e.Message);
                dev.Dispose();
            }
        }
    }
}
