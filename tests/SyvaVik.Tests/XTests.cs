/*
 * Plays an 18-sensor X receiver over USB and checks XDevice against it: initialisation, live EMG
 * and IMU capture, memory download and analog output routing. PlayedX answers each command frame
 * by echoing it with byte 1 cleared, and fills in the EEPROM and FPGA status replies. Packet
 * builds the 692-word live packets the receiver streams. Capture subscribes to DataAvailable,
 * starts capturing, streams eighteen packets in batches of three and stops once enough scans have
 * arrived. Tests replace Reply to inject memory status values or to corrupt echoes, and read the
 * frames the device wrote through Sent.
 */
using System.Collections.Generic;
using System.Linq;
using CyUSB;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.X;
using SyvaVik.Sys.X.Definitions;
using SyvaVik.Sys.X.Interfaces;
using Xunit;

namespace SyvaVik.Tests
{
    /// <summary>An X receiver (18 sensors) played through the CyUSB stand-in.</summary>
    internal class PlayedX : PlayedUsb
    {
        /// <summary>
        /// Uses product id 0x01AA, command endpoints 0x02 out and 0x82 in, and data on 0x81. The
        /// mode byte goes into the EEPROM reply, and the default 0 is expected to give Master.
        /// </summary>
        internal PlayedX(byte mode = 0) : base(0x01AA, 0x02, 0x82, 0x81)
        {
            Reply = frame =>
            {
                // Each command is echoed by default with byte 1 cleared. Commands the device
                // checks by their echo, such as the 0xE2 analog output frame, pass as long as the
                // echo is left unchanged.
                var reply = (byte[])frame.Clone();
                reply[1] = 0;
                switch (frame[0])
                {
                    case 0xD0: // EEPROM: RF channel 0, hw 3.2.1, fw 1.5.0, mode, type 18 channels, analog outputs
                        reply[2] = 0x02;
                        new byte[] { 3, 2, 1, 1, 5, 0, mode, 0x14, 0x01 }.CopyTo(reply, 2 + 19);
                        break;
                    case 0xDF: // FPGA configured
                        reply[2] = 1;
                        break;
                }
                return reply;
            };
        }

        /// <summary>One 692-word packet: start words, 18 sensor slots, an invalid remote-control slot, 5 trailer words.</summary>
        internal static IEnumerable<ushort> Packet(int counter, System.Func<int, int, int> word)
        {
            // Word count: 3 start words, 18 slots of 36, a 36-word remote-control slot, then 4
            // zeros and the counter, giving 3 + 648 + 36 + 5 = 692.
            yield return 0x2211;
            yield return 0xBBAA;
            yield return 0x9016;
            for (int s = 0; s < 18; s++)
            {
                // Each sensor slot is a header word 0 followed by 35 data words offset by 32768,
                // so word(s, w) is the signed value the decoder sees.
                yield return 0;
                for (int w = 0; w < 35; w++) yield return (ushort)(32768 + word(s, w));
            }
            yield return 1;
            for (int w = 0; w < 35; w++) yield return 0;
            for (int w = 0; w < 4; w++) yield return 0;
            // The counter is cut to 16 bits; the tests only use small counters.
            yield return (ushort)counter;
        }
    }

    public class XTests
    {
        /// <summary>Streams batches of three packets until the handler has collected enough scans.</summary>
        static List<float[]> Capture(PlayedX x, XDevice dev, SamplingRate rate, System.Func<int, int, int> word, System.Func<DataAvailableEventArgs, int, float[]> take, int scans)
        {
            var got = new List<float[]>();
            // Events arrive off the test thread, so scans are copied under a lock, and the wait
            // below reads the count under the same lock.
            dev.Capture.DataAvailable += (s, e) => { lock (got) for (int i = 0; i < e.ScanNumber; i++) got.Add(take(e, i)); };
            dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100, rate);
            Assert.Equal(DeviceState.Capturing, dev.State);
            // Six batches of three give packets 0 to 17, and the counters run on across batches,
            // so the stream has no gap.
            for (int batch = 0; batch < 6; batch++)
                x.Stream(Enumerable.Range(batch * 3, 3).SelectMany(p => PlayedX.Packet(p, word)));
            Played.WaitUntil(() => { lock (got) return got.Count >= scans; }, "X samples");
            // Capture stops only after the wait, and the device must be back in Idle before any
            // later start.
            dev.Capture.StopFromSensorADC();
            Assert.Equal(DeviceState.Idle, dev.State);
            return got;
        }

        static XDevice Initialise(USBDeviceList list)
        {
            var dev = new XDevice();
            // Initialises the device from the played receiver in list; enabled must come back true
            // for the tests to go on.
            dev.FindAndInitialize(list, 0, out bool enabled);
            Assert.True(enabled);
            return dev;
        }

        [Fact]
        public void InitialiseAndCaptureEmg()
        {
            using (var x = new PlayedX())
            using (var list = new USBDeviceList(CyConst.DEVICES_CYUSB))
            {
                // The EMG and memory tests set this gain first, and their expected values use
                // 0.20141601562 per count.
                XConstant.Initialize(EmgHwGain.g_500);
                var dev = Initialise(list);
                Assert.Equal(DeviceState.Idle, dev.State);
                Assert.Equal(DeviceMode.Master, dev.Mode);
                Assert.Equal(DeviceType.SyvaVik, dev.Type);
                Assert.Equal(18, dev.InstalledSensors);
                Assert.Equal(new[] { 1, 5, 0 }, new[] { dev.FirmwareVersion.Major, dev.FirmwareVersion.Middle, dev.FirmwareVersion.Minor });
                Assert.Equal(3, dev.HardwareVersion.Major);
                Assert.True(dev.GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs));

                // 2000 Hz takes 10 scans from each packet's 20 EMG words: every other one
                var emg = Capture(x, dev, SamplingRate.Hz_2000, (s, w) => 100 * s + w, (e, i) => new[] { e.EmgSamples[0, i], e.EmgSamples[7, i] }, 30);
                for (int i = 0; i < 30; i++)
                {
                    // Scan i takes word 3 + 2(i mod 10) of the slot, so scan 4 of sensor 0 is word
                    // 11, giving 11 × 0.20141601562. Sensor 7 adds 700.
                    Assert.Equal((3 + 2 * (i % 10)) * 0.20141601562, emg[i][0], 3);
                    Assert.Equal((703 + 2 * (i % 10)) * 0.20141601562, emg[i][1], 3);
                }

                // packets 4 and 7 lost within one transfer: each gap is filled once (a capture's first event is not delivered)
                var packets = new List<int>();
                // Every tenth scan is a packet's first scan: word 3 of sensor 0's slot, which
                // decodes to 100c + 3. Dividing by the scale and by 100 and rounding gives back
                // the counter c.
                dev.Capture.DataAvailable += (s, e) => { lock (packets) for (int i = 0; i < e.ScanNumber; i += 10) packets.Add((int)System.Math.Round(e.EmgSamples[0, i] / 0.20141601562) / 100); };
                dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100, SamplingRate.Hz_2000);
                // The middle transfer skips counters 4 and 7 within one batch.
                foreach (var batch in new[] { new[] { 0, 1, 2 }, new[] { 3, 5, 6, 8, 9 }, new[] { 10, 11, 12 } })
                    x.Stream(batch.SelectMany(c => PlayedX.Packet(c, (s, w) => 100 * c + w)));
                Played.WaitUntil(() => { lock (packets) return packets.Count >= 7; }, "X packets after gaps");
                // The pause lets any later event arrive, so the exact comparison below would also
                // catch extra packets.
                System.Threading.Thread.Sleep(300);
                dev.Capture.StopFromSensorADC();
                // Each lost packet shows up as a repeat of the packet after it: 5 twice in place
                // of 4, and 8 twice in place of 7.
                Assert.Equal(new[] { 2, 3, 5, 5, 6, 8, 8 }, packets);
                dev.Dispose();
            }
        }

        [Fact]
        public void ImuCaptureScalesByFullScale()
        {
            using (var x = new PlayedX())
            using (var list = new USBDeviceList(CyConst.DEVICES_CYUSB))
            {
                var dev = Initialise(list);
                // The configuration is applied with sensor argument 0, and reading sensor 2 back
                // shows it took the inertial mode.
                dev.Sensor.Configure(new SensorConfiguration { SensorModel = SensorModel.Imu, SensorMode = SensorMode.INERTIAL_SENSOR, AccelerometerFullScale = AccelerometerFullScale.g_4, GyroscopeFullScale = GyroscopeFullScale.dps_500 }, 0);
                Assert.Equal(SensorMode.INERTIAL_SENSOR, dev.Sensor.Configuration(2).SensorMode);

                // at 1000 Hz a packet's four samples (words 0, 9, 15, 23) land on scans 0, 5, 10, 15
                var imu = Capture(x, dev, SamplingRate.Hz_1000, (s, w) => 1000 * s + 10 * w,
                    (e, i) => new[] { e.AccelerometerSamples[1, 0, i], e.GyroscopeSamples[1, 2, i] }, 40);
                // Sensor 1's slot holds 1000 + 10w at word w. The accelerometer x sample comes
                // from the start word and the gyroscope z sample from five words later.
                var start = new[] { 0, 9, 15, 23 };
                for (int k = 0; k < 8; k++)
                {
                    int w = start[k % 4];
                    // For k = 1 the start word is 9, so the accelerometer gives 1090 × 4 / 32767
                    // and the gyroscope 1140 × 500 / 32767. From k = 4 the pattern repeats on the
                    // next packet.
                    Assert.Equal((1000 + 10 * w) * 4.0 / 32767, imu[5 * k][0], 4);
                    Assert.Equal((1000 + 10 * (w + 5)) * 500.0 / 32767, imu[5 * k][1], 2);
                }
                dev.Dispose();
            }
        }

        /// <summary>One memory packet: marker, header (sensor | protocol, trial, full scales, sizes, error, delay), 640 payload words, counter (high byte first).</summary>
        static IEnumerable<ushort> MemoryPacket(int sensor, int protocol, int counter, System.Func<int, int> payload)
        {
            // After the three marker words, word 3 packs the sensor into the low byte and the
            // protocol into the high byte; word 4 is trial 7.
            foreach (var w in new[] { 4386, 43707, 5776, sensor | protocol << 8, 7, 0, 0, 0, 0, 0, 0 }) yield return (ushort)w;
            for (int i = 0; i < 640; i++) yield return (ushort)(32768 + payload(i));
            // The counter is stored with its bytes swapped, so counter 1 becomes 0x0100.
            yield return (ushort)((counter >> 8) | (counter & 0xFF) << 8);
        }

        [Fact]
        public void SensorMemoryTrialIsDownloadedPerSensorProtocol()
        {
            using (var x = new PlayedX())
            using (var list = new USBDeviceList(CyConst.DEVICES_CYUSB))
            {
                XConstant.Initialize(EmgHwGain.g_500);
                var dev = Initialise(list);
                // trial 7 (3 s) on sensor 1 under protocol 0 and on sensor 3 under protocol 4: ids, lengths, protocols in turn
                var status = new Queue<int>(new[] { 7, 3, 0 });
                // The replier in place is kept, so the wrapper only changes 0xE3 replies.
                var echo = x.Reply;
                x.Reply = f =>
                {
                    var r = echo(f);
                    // Each 0xE3 reply takes the next queue value, so the three Read calls below
                    // must run in the order ids, lengths, protocols.
                    if (f[0] == 0xE3)
                    {
                        int v = status.Dequeue();
                        // The value goes to bytes 2 and 142, read here as sensors 1 and 3. In the
                        // protocol reply, byte 143 set to 4 gives sensor 3 protocol 4.
                        r[2 + 0] = r[2 + 2 * 70] = (byte)v;
                        if (v == 0) r[2 + 2 * 70 + 1] = 4;
                    }
                    return r;
                };
                dev.GetSensorsMemoryStatus_Read(XStrobeCommandData.TrialId);
                dev.GetSensorsMemoryStatus_Read(XStrobeCommandData.TrialLen);
                dev.GetSensorsMemoryStatus_Read(XStrobeCommandData.TrialProtocol);
                IXSensorMemoryStatus memory = new XSensorMemoryStatus();
                dev.GetSensorsMemoryStatus(ref memory);
                // Both sensors share trial 7, so a single trial of 3 s is expected. Protocol[2]
                // holds the third sensor's protocol.
                var trial = Assert.Single(memory.SensorMemoryTrials);
                Assert.Equal(new[] { 7, 3 }, new[] { trial.Id, trial.Duration_sec });
                Assert.Equal(MemoryTrialProtocols.Emg_2kHz_Fused6xData_100Hz, trial.Protocol[2]);

                var got = new List<(int Sensor, float[] Emg)>();
                // Only the first SamplesNumber entries of each event are kept.
                dev.Capture.SensorMemoryDataAvailable += (s, e) => { lock (got) got.Add((e.SensorNumber, e.EmgSamples.Take(e.SamplesNumber).ToArray())); };
                dev.Capture.StartFromSensorMemory(7, SamplingRate.Hz_1000);
                Assert.Equal(DeviceState.ReadingSensorMemory, dev.State);
                Assert.Equal(new byte[] { 7, 0 }, x.Sent(0xE4).Last().Skip(2).Take(2));
                // the stream begins with a marker; the last packet is closed by the next marker
                x.Stream(MemoryPacket(1, 0, 0, i => i % 200).Concat(MemoryPacket(3, 4, 1, i => 1000 + i)).Concat(new ushort[] { 4386, 43707, 5776 }));
                // One event is expected per sensor packet; the trailing marker closes the second
                // one.
                Played.WaitUntil(() => { lock (got) return got.Count >= 2; }, "memory samples");
                dev.Capture.StopFromSensorMemory(false);
                Assert.Equal(DeviceState.Idle, dev.State);

                // protocol 0: 640 EMG words; protocol 4: words 3-22 of each 32-word subpacket
                Assert.Equal(1, got[0].Sensor);
                // Protocol 0 gives all 640 payload words as EMG, i mod 200 counts each.
                Assert.Equal(Enumerable.Range(0, 640).Select(i => (float)(i % 200 * 0.20141601562)), got[0].Emg);
                Assert.Equal(3, got[1].Sensor);
                // Protocol 4 gives 20 subpackets of 32 words with 20 EMG words each. Sample 25 is
                // subpacket 1, word 3 + 5, payload index 40, so it is 1040 counts.
                Assert.Equal(Enumerable.Range(0, 400).Select(i => (float)((1000 + 32 * (i / 20) + 3 + i % 20) * 0.20141601562)), got[1].Emg);
                dev.Dispose();
            }
        }

        [Fact]
        public void AnalogOutputsRoundTripAndRules()
        {
            using (var x = new PlayedX())
            using (var list = new USBDeviceList(CyConst.DEVICES_CYUSB))
            {
                var dev = Initialise(list);
                dev.Sensor.Disable(5);
                var config = new AnalogOutputsConfiguration();
                config.AnalogOutputs[0].SensorNum = 2;
                config.AnalogOutputs[0].ChannelType = AnalogOutputChannelType.Emg;
                // a slot routed to a disabled sensor is cleared
                config.AnalogOutputs[1].SensorNum = 4;
                config.AnalogOutputs[1].ChannelType = AnalogOutputChannelType.Emg;
                // The configuration is checked against the sensors and sent as one 0xE2 frame,
                // which Sent reads back.
                dev.AnalogOutputs.CheckAndConfigure(config);
                var sent = x.Sent(0xE2).Last();
                // Forty slots at twenty positions, ten bits each, fill 8000 bits, which is 1000
                // bytes after the two leading bytes. That is why the flags are read from offset 2
                // + 1000.
                Assert.Equal(1008, sent.Length);
                Assert.Equal(2, dev.AnalogOutputs.Configuration().AnalogOutputs[0].SensorNum);
                Assert.Equal(AnalogOutputChannelType.Emg, dev.AnalogOutputs.Configuration().AnalogOutputs[0].ChannelType);
                Assert.Equal(AnalogOutputChannelType.Undefined, dev.AnalogOutputs.Configuration().AnalogOutputs[1].ChannelType);

                // an EMG+IMU sensor at RawAccGyroMagData_400Hz: the accelerometer at words 0, 9, 15, 23, five positions each; no EMG to route
                dev.Sensor.Configure(new SensorConfiguration { SensorModel = SensorModel.Pico_EmgImu, SensorMode = SensorMode.EMG_INERTIAL_SENSOR }, 4);
                var capture = dev.Capture.Configuration();
                capture.EMG_IMU_AcqXType = EmgImuAcqXType.RawAccGyroMagData_400Hz;
                dev.Capture.Configure(capture);
                config.AnalogOutputs[2].SensorNum = config.AnalogOutputs[3].SensorNum = 3;
                config.AnalogOutputs[2].ChannelType = AnalogOutputChannelType.ImuAccelerometer;
                config.AnalogOutputs[3].ChannelType = AnalogOutputChannelType.Emg;
                dev.AnalogOutputs.CheckAndConfigure(config);
                // ten-bit addresses, most significant bit first: slot s at position p is value s + 40 p
                var frame = x.Sent(0xE2).Last();
                // Slot 2 at position 5 starts at bit (2 + 200) × 10 = 2020, which is bit 4 of
                // frame byte 2 + 252.
                int Address(int slot, int pos) { int bit = (slot + 40 * pos) * 10, v = 0; for (int b = bit; b < bit + 10; b++) v = v << 1 | frame[2 + b / 8] >> (7 - b % 8) & 1; return v; }
                // Positions 0 to 4 expect address 96, 5 to 9 expect 105, 10 to 14 expect 111, and
                // 15 to 19 expect 119.
                Assert.Equal(Enumerable.Range(0, 20).Select(p => 3 * 32 + new[] { 0, 9, 15, 23 }[p / 5]), Enumerable.Range(0, 20).Select(p => Address(2, p)));
                // Slot 3 asked for EMG from a sensor whose acquisition type gives none, so it is
                // cleared.
                Assert.Equal(AnalogOutputChannelType.Undefined, dev.AnalogOutputs.Configuration().AnalogOutputs[3].ChannelType);
                // at Emg_2kHz_RawAccGyroMagData_100Hz word 23 fills all twenty positions, and the sensor's IMU flag (bit 14 of 1000..1002) is set
                capture.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz;
                dev.Capture.Configure(capture);
                dev.AnalogOutputs.CheckAndConfigure(config);
                frame = x.Sent(0xE2).Last();
                Assert.Equal(Enumerable.Repeat(3 * 32 + 23, 20), Enumerable.Range(0, 20).Select(p => Address(2, p)));
                Assert.Equal(1, frame[2 + 1000] >> 4 & 1);

                // a receiver that echoes other values is refused
                var echo = x.Reply;
                // Flipping one bit of byte 10 in the 0xE2 echo makes the returned frame differ
                // from the one sent, so the configuration is refused.
                x.Reply = f => { var r = echo(f); if (f[0] == 0xE2) r[10] ^= 1; return r; };
                Assert.Throws<DaqDeviceException>(() => dev.AnalogOutputs.SetDefaultConfiguration());

                // while capturing, sensor commands are refused
                x.Reply = echo;
                // With the unchanged echo back, the refusal below comes from the capturing state
                // alone.
                dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100, SamplingRate.Hz_1000);
                Assert.Throws<DaqDeviceException>(() => dev.Sensor.TurnLedOn(1));
                dev.Capture.StopFromSensorADC();
                // Once capture has stopped, the same command is accepted.
                dev.Sensor.TurnLedOn(1);
                dev.Dispose();
            }
        }
    }
}
