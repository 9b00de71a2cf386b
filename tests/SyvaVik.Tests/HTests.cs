using System.Collections.Generic;
using System.Linq;
using CyUSB;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.H;
using SyvaVik.Sys.H.Definitions;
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
