/*
 * Exercises the Bluetooth device from search to disconnect against a played BLE system. Capture is
 * refused before discovery. A background search then finds and initializes four sensors while the
 * test keeps advertising. A capture is started, fed one block of samples per sensor and stopped.
 * The order matters: samples are sent only after every transmit characteristic has notify enabled,
 * and values are read from the first DataAvailable event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.B;
using Xunit;

namespace SyvaVik.Tests
{
    public class BTests
    {
        [Fact]
        public void FindInitialiseAndCapture()
        {
            using (var ble = new PlayedBleSystem(12))
            {
                var dev = new BDevice();
                // Before FindAndInitialize has run, starting a capture must throw
                // DaqDeviceException.
                Assert.Throws<DaqDeviceException>(() => dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100));
                bool enabled = false;
                // The search blocks until it has seen the sensors, so it runs on a pool thread;
                // the out flag is read only after the task has completed.
                var find = Task.Run(() => dev.FindAndInitialize(out enabled, true, 12));
                // the sensors advertise until the search has seen them
                while (!find.Wait(50)) ble.Advertise();
                Assert.True(enabled);
                // The result holds one flag per sensor, and all four were found.
                Assert.Equal(new[] { true, true, true, true }, find.Result);
                Assert.Equal(DeviceState.Idle, dev.State);
                Assert.Equal(DeviceType.PicoBT, dev.Type);
                Assert.Equal(4, dev.InstalledSensors);

                var events = new List<DataAvailableEventArgs>();
                dev.Capture.DataAvailable += (s, e) => { lock (events) events.Add(e); };
                dev.Capture.StartFromSensorADC(DataAvailableEventPeriod.ms_100);
                Assert.Equal(DeviceState.Capturing, dev.State);
                // The test waits until every transmit characteristic is set to Notify, so no
                // samples are sent before the device has subscribed.
                Played.WaitUntil(() => ble.Tx.All(t => t.ClientConfiguration == Windows.Devices.Bluetooth.GenericAttributeProfile.GattClientCharacteristicConfigurationDescriptorValue.Notify), "notifications enabled");
                for (int sensor = 0; sensor < 4; sensor++)
                    ble.Send(sensor, 0, 200, Enumerable.Range(0, 50).Select(i => (ushort)(32768 + 100 * sensor + i)).ToArray());
                Played.WaitUntil(() => { lock (events) return events.Count > 0; }, "B samples");
                var e0 = events[0];
                Assert.Equal(50, e0.ScanNumber);
                // Worked example: sensor 0, sample 49 carries 32768 + 49, and the expected value
                // is 49 times the scale, so 32768 is removed before scaling.
                Assert.Equal(49 * 0.1007080078125f, e0.EmgSamples[0, 49], 4);
                // Sensor 3, sample 2 carries 32768 + 302, which gives 302 times the scale.
                Assert.Equal(302 * 0.1007080078125f, e0.EmgSamples[3, 2], 4);
                // battery 70 % is level 11, with the valid bit
                Assert.Equal(27, e0.SensorStates[1]);

                dev.Capture.StopFromSensorADC();
                Assert.Equal(DeviceState.Idle, dev.State);
                dev.DisconnectSensors();
                // Disconnecting completes asynchronously, so the state is polled rather than
                // asserted at once.
                Played.WaitUntil(() => dev.State == DeviceState.NotConnected, "disconnected");
            }
        }
    }
}
