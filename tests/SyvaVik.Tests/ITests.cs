using System.Linq;
using System.Reflection;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.I;
using SyvaVik.Sys.I.Helper;
using Xunit;

namespace SyvaVik.Tests
{
    /// <summary>
    /// The insole dongle is connected only through the WPF dispatcher, which Mono does not
    /// implement; what runs without it is tested here.
    /// </summary>
    public class ITests
    {
        [Fact]
        public void WithoutADongleNothingIsFoundAndActionsAreRefused()
        {
            var dev = new IDevice();
            Assert.Equal(DeviceState.NotConnected, dev.State);
            var found = dev.FindAndInitialize(out bool enabled, true, 5);
            Assert.False(enabled);
            Assert.Equal(new[] { false, false }, found);

            var e = Assert.Throws<DaqDeviceException>(() => dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100));
            Assert.Equal("Unable to start capturing [3DA37]", e.Message);
            Assert.Throws<DaqDeviceException>(() => dev.StartMemoryRecording());

            var info = dev.Capture.SensorsInfoData();
            Assert.Equal(2, info.Length);
            Assert.All(info, i => Assert.False(i.InfoAvailable));
            dev.Dispose();
        }

        [Fact]
        public void TheDongleHandsBackTheSizesItsPacketsLastReported()
        {
            var dev = new IDevice();
            Assert.Equal(new[] { InsoleSize.Undefined, InsoleSize.Undefined }, dev.GetInsoleSize());
            // a live packet of the left insole reporting a large one, stored as the reading thread stores it
            dev.Sensors[0].IsConnected = true;
            dev.DataTransfer.StartCapturing();
            var packet = new byte[200];
            packet[0] = 0xDD;
            packet[6] = 0x03;
            dev.DataTransfer.CircularBuffer[0, 0] = packet;
            // exported as the capture's FIFO watcher does once the packet is there
            typeof(ICapture).GetMethod("ExportData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dev.Capture, null);
            Assert.Equal(new[] { InsoleSize.Large, InsoleSize.Undefined }, dev.GetInsoleSize());
            dev.Dispose();
        }

        [Fact]
        public void TheReadingThreadStoresLivePacketsAndMarksGaps()
        {
            var dev = new IDevice();
            var serial = new Windows.Devices.SerialCommunication.SerialDevice();
            typeof(IDevice).GetProperty("SerialDevice", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dev, serial);
            var transfer = dev.DataTransfer;
            transfer.StartCapturing();
            transfer.StartReadingThread();
            byte[] Packet(int number, int length = 200) { var p = new byte[length]; p[0] = 0xDD; p[2] = (byte)number; return p; }
            // a short read is a packet with zeros after it, and reading goes on
            serial.Supply(Packet(0, 53));
            Played.WaitUntil(() => transfer.LastPacketInNum[0] == 0, "short packet");
            serial.Supply(Packet(1));
            Played.WaitUntil(() => transfer.LastPacketInNum[0] == 1, "packet 1");
            // packet 2 is lost: its slot is marked, packet 1 keeps its type
            serial.Supply(Packet(3));
            Played.WaitUntil(() => transfer.LastPacketInNum[0] == 3, "packet 3");
            Assert.Equal(new[] { 0xDD, 0xDD, 0xAA, 0xDD }, Enumerable.Range(0, 4).Select(i => (int)transfer.CircularBuffer[0, i][0]));
            Assert.Equal(1, transfer.LostPackets[0]);

            // once stopped, the pending read takes nothing more
            transfer.StopReadingThread();
            System.Threading.Thread.Sleep(100);
            serial.Supply(Packet(4));
            System.Threading.Thread.Sleep(300);
            Assert.Equal(3, transfer.LastPacketInNum[0]);
            dev.Dispose();
        }

        [Fact]
        public void LiveInsolePacketGivesPressuresAndImuSamples()
        {
            var packet = new byte[200];
            packet[0] = 0xDD;
            packet[2] = 7; packet[3] = 1;            // packet 263
            packet[5] = 200;                         // battery reading
            packet[6] = 0x02;                        // medium insole
            packet[7] = 0x01 | (0x02 << 2) | (0x01 << 4); // raw IMU, 4 g, 1000 dps
            packet[8] = 0x01; packet[9] = 0x00;      // first pressure: raw 256
            packet[8 + 2 * 63 + 1] = 10;             // last pressure: raw 10
            for (int s = 0; s < 5; s++)
            {
                int at = 136 + 12 * s;
                packet[at] = 0x90; packet[at + 1] = (byte)s;       // acc x = 0x9000 + s
                packet[at + 6] = 0x70; packet[at + 7] = 0x00;      // gyro x = 0x7000
            }

            var r = SensorDataHelper.ConvertDataBuffer(packet, 210);
            Assert.Equal(263, r.PackNum);
            Assert.Equal(InsoleSize.Medium, r.Item8.Insole);
            Assert.Equal(5, r.Item8.packetImuSamplesNum);
            Assert.Equal(3.125f, r.Pressure[0]);
            Assert.Equal(10 * 0.01220703125f, r.Pressure[63]);
            Assert.Equal((0x9003 - 32768) * 4 * 3.051850947599e-05, r.Accel[0, 3], 5);
            Assert.Equal((0x7000 - 32768) * 1000 * 3.051850947599e-05, r.GyroVel[0, 4], 3);

            // a 0xAA packet, live or from memory, takes each IMU sample from its own bytes, as other packets do
            for (byte type = 1; type <= 3; type++)
            {
                var aa = Enumerable.Range(0, 200).Select(i => (byte)(i * 7)).ToArray();
                aa[0] = 0xDD;
                aa[7] = type;
                var plain = (byte[])aa.Clone();
                aa[0] = 0xAA;
                var (a, p) = (SensorDataHelper.ConvertDataBuffer(aa, 210), SensorDataHelper.ConvertDataBuffer(plain, 210));
                var (am, pm) = (SensorDataHelper.ConvertMemoryDataBuffer(aa, 210), SensorDataHelper.ConvertMemoryDataBuffer(plain, 210));
                foreach (var (got, want) in new[] { (a.Accel, p.Accel), (a.GyroVel, p.GyroVel), (a.Quaternion, p.Quaternion), (am.Accel, pm.Accel), (am.GyroVel, pm.GyroVel), (am.Quaternion, pm.Quaternion) })
                    Assert.Equal(want.Cast<float>(), got.Cast<float>());
            }
        }
    }
}
