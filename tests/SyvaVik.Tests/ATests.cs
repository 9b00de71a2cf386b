/*
 * Attaches a played analog board to the DAQmx system and has ADevice find it, then runs three
 * captures on it in turn: a free-running 1 kHz capture of channels 0 and 2, a restart of that
 * capture, and an analog-triggered capture with a 20 ms delay. Each capture is stopped and given
 * time to wind down before the next one is configured. The board is detached in the finally block,
 * so a failed assertion does not leave it attached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NationalInstruments.DAQmx;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.A;
using Xunit;

namespace SyvaVik.Tests
{
    public class ATests
    {
        [Fact]
        public void FindConfigureAndCaptureAnalogChannels()
        {
            var board = new Device("Dev1", 4, 1);
            NationalInstruments.DAQmx.DaqSystem.Attach(board);
            try
            {
                NiDaqLibFinder.Initialize();
                Assert.True(NiDaqLibFinder.NiDaqLibAvailable);
                var dev = new ADevice();
                dev.FindAndInitialize(out bool enabled);
                Assert.True(enabled);
                Assert.Equal(DeviceState.Idle, dev.State);
                Assert.Equal(4, dev.InstalledSensors);
                Assert.Equal(DeviceExtendedType.AnalogBoard, dev.ExtendedType);
                // stopping is refused before a capture
                Assert.Throws<DaqDeviceException>(() => dev.Capture.StopFromSensorADC());

                var config = dev.Capture.Configuration();
                config.Analog_TriggerMode = AnalogTriggerMode.NoTrigger;
                config.Analog_AcqType = AnalogAcqType.Analog_1kHz;
                // Only channels 0 and 2 are enabled, so channel 1 is expected to read 0 in every
                // scan checked below.
                for (int i = 0; i < config.EnabledAnalogChannel.Length; i++) config.EnabledAnalogChannel[i] = i == 0 || i == 2;
                dev.Capture.Configure(config);

                var got = new List<float[]>();
                // AnalogSamples is indexed [channel, scan], and each event carries
                // AnalogScanNumber scans; every scan's first three channels are kept in arrival
                // order.
                dev.Capture.DataAvailable += (s, e) => { lock (got) for (int i = 0; i < e.AnalogScanNumber; i++) got.Add(new[] { e.AnalogSamples[0, i], e.AnalogSamples[1, i], e.AnalogSamples[2, i] }); };
                dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100);
                Assert.Equal(DeviceState.Capturing, dev.State);
                // 1000 Hz comes in blocks of 100 ms
                board.SupplyAnalog("Dev1/ai0", Enumerable.Range(0, 200).Select(i => i * 0.01).ToArray());
                board.SupplyAnalog("Dev1/ai2", Enumerable.Range(0, 200).Select(i => -i * 0.02).ToArray());
                // 200 scans at 1000 Hz make two 100 ms blocks, so both supplied blocks must be
                // handed on before the stop.
                Played.WaitUntil(() => { lock (got) return got.Count >= 200; }, "A samples");
                // stopped while the next block's read is pending: that read ends quietly
                dev.Capture.StopFromSensorADC();
                Assert.Equal(DeviceState.Idle, dev.State);
                // The pause lets a read still in flight finish after the stop, so any scan
                // delivered late would show in the list checked below.
                Thread.Sleep(300);
                lock (got)
                {
                    // Every 37th scan is checked; for example, i = 37 expects 0.37 on channel 0, 0
                    // on channel 1 and -0.74 on channel 2.
                    for (int i = 0; i < 200; i += 37)
                        Assert.Equal(new[] { (float)(i * 0.01), 0f, (float)(-i * 0.02) }, got[i]);
                    got.Clear();
                }

                // a second capture reads again
                dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100);
                board.SupplyAnalog("Dev1/ai0", Enumerable.Repeat(0.5, 100).ToArray());
                board.SupplyAnalog("Dev1/ai2", Enumerable.Repeat(-0.25, 100).ToArray());
                Played.WaitUntil(() => { lock (got) return got.Count >= 100; }, "A samples after a restart");
                dev.Capture.StopFromSensorADC();
                Thread.Sleep(300);
                // The list was cleared before the restart, so index 99 is the last scan of the
                // single 100-scan block supplied after it.
                lock (got) Assert.Equal(new[] { 0.5f, 0f, -0.25f }, got[99]);

                // in the analog trigger mode a 20 ms delay at 1000 Hz puts the start 20 scans after the rising edge
                config.Analog_TriggerMode = AnalogTriggerMode.AnalogTrigger;
                config.Analog_ChannelDelay_ms = 20;
                dev.Capture.Configure(config);
                int startScan = -1;
                dev.Capture.DataAvailable += (s, e) => { if (e.StartAnalogTriggerDetected) startScan = e.StartAnalogTriggerScan; };
                dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100);
                // Channel 0 rises from 0 to 5 at scan 30, so the 20-scan delay puts the reported
                // start at 30 + 20 = 50, which the assertion below expects.
                board.SupplyAnalog("Dev1/ai0", Enumerable.Range(0, 100).Select(i => i < 30 ? 0.0 : 5.0).ToArray());
                board.SupplyAnalog("Dev1/ai2", new double[100]);
                Played.WaitUntil(() => startScan >= 0, "trigger start");
                dev.Capture.StopFromSensorADC();
                Thread.Sleep(300);
                Assert.Equal(50, startScan);
                // nothing was thrown on the reading thread (the test host would carry on past it)
                Assert.Empty(board.CallbackExceptions);
                dev.Dispose();
            }
            finally
            {
                // Detaching here, rather than after the assertions, removes the board even when a
                // check throws.
                NationalInstruments.DAQmx.DaqSystem.Detach(board);
            }
        }
    }
}
