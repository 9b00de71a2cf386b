/*
 * Plays four BLE EMG sensors of one system and drives WelvoRoDaq through its states against them.
 * PlayedBleSystem registers each sensor's device information and GATT services. Advertise marks
 * the sensors connectable, and Send pushes data notifications on a sensor's Tx characteristic,
 * while the Rx characteristics collect what the DAQ writes. SearchAndConnect is the shared
 * prelude: search, advertise, stop searching and connect, with each step checked by the DAQ state.
 * The tests then cover how notifications are scaled into samples, the LED frames, and the actions
 * refused in each state, including a start that fails when one sensor refuses notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelvoRo.DaqSys;
using WelvoRo.DaqSys.Definitions;
using WelvoRo.DaqSys.EventArgs;
using WelvoRo.DaqSys.Exceptions;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Xunit;

namespace SyvaVik.Tests
{
    /// <summary>Four BLE EMG sensors of one system, played through the WinRT stand-in.</summary>
    internal sealed class PlayedBleSystem : IDisposable
    {
        internal readonly string[] Ids = new string[4];
        internal readonly GattCharacteristic[] Tx = new GattCharacteristic[4];
        /// <summary>
        /// All three arrays are indexed 0 to 3. The DAQ's sensor numbers are one higher, as the LED
        /// test shows: sensor 3 writes to Rx[2].
        /// </summary>
        internal readonly GattCharacteristic[] Rx = new GattCharacteristic[4];

        /// <summary>
        /// Each system number gives four distinct addresses, so the tests here, one using system 10
        /// and one using 11, register separate device ids.
        /// </summary>
        internal PlayedBleSystem(int system)
        {
            for (int i = 0; i < 4; i++)
            {
                // For system 10 and i = 0 this gives c20000000ab1: the system in eight hex digits,
                // then b and the one-based sensor index.
                string address = "c2" + system.ToString("x8") + "b" + (i + 1);
                Ids[i] = "BluetoothLE#BluetoothLE00:11:22:33:44:55-" + address;
                Tx[i] = new GattCharacteristic(new Guid("6E400003-B5A3-F393-E0A9-E50E24DCCA9E"), GattCharacteristicProperties.Notify);
                Rx[i] = new GattCharacteristic(new Guid("6E400002-B5A3-F393-E0A9-E50E24DCCA9E"), GattCharacteristicProperties.Write);
                var level = new GattCharacteristic(new Guid("00002A19-0000-1000-8000-00805F9B34FB"), GattCharacteristicProperties.Read) { Value = new byte[] { 200 } };
                // Each device exposes a data service holding its Tx and Rx characteristics, and a
                // second service holding a readable level characteristic set to 200.
                var device = new BluetoothLEDevice(
                    new GattDeviceService(new Guid("6E400001-B5A3-F393-E0A9-E50E24DCCA9E"), Tx[i], Rx[i]),
                    new GattDeviceService(new Guid("0000180F-0000-1000-8000-00805F9B34FB"), level));
                device.ConnectionStatus = BluetoothConnectionStatus.Connected;
                // Attach registers the information together with its device. The connectable
                // property is only added later by Advertise, and the tests expect enumeration only
                // after that.
                DeviceInformation.Attach(new DeviceInformation(Ids[i], new Dictionary<string, object>
                {
                    { "System.Devices.Aep.ProtocolId", "{bb7bb05e-5972-42b5-94fc-76eaa7084d49}" },
                    { "System.DeviceInterface.Bluetooth.DeviceAddress", address },
                }), device);
            }
        }

        /// <summary>The sensors become connectable, as the watcher then reports them.</summary>
        internal void Advertise()
        {
            foreach (var id in Ids)
                DeviceInformation.Change(id, new Dictionary<string, object> { { "System.Devices.Aep.Bluetooth.Le.IsConnectable", true } });
        }

        /// <summary>A data notification: packet number, battery byte, then big-endian samples.</summary>
        internal void Send(int sensor, int packet, byte battery, ushort[] samples)
        {
            // The packet number takes three bytes, low byte first, so packet 1 gives 01 00 00; the
            // battery byte follows.
            var data = new List<byte> { (byte)packet, (byte)(packet >> 8), (byte)(packet >> 16), battery };
            // Each sample is written high byte first, so 32778 (0x800A) becomes 80 0A.
            foreach (var s in samples) { data.Add((byte)(s >> 8)); data.Add((byte)s); }
            Tx[sensor].Notify(data.ToArray());
        }

        public void Dispose()
        {
            // Removes the four registrations the constructor made.
            foreach (var id in Ids) DeviceInformation.Detach(id);
        }
    }

    public class WelvoRoTests
    {
        /// <summary>
        /// Brings a new DAQ to Idle with all four sensors connected. Each step is checked against
        /// the state it must leave, so callers can go straight to capture or LED commands.
        /// </summary>
        internal static void SearchAndConnect(WelvoRoDaq daq, PlayedBleSystem ble, int system)
        {
            daq.SearchSensor(system);
            Assert.Equal(DeviceState.SearchingDevices, daq.State);
            ble.Advertise();
            // Waiting here keeps StopSearchingForSensors from running before every sensor has been
            // enumerated.
            Played.WaitUntil(() => daq.Sensors.All(s => s.SensorState == SensorState.Enumerated), "sensors enumerated");
            daq.StopSearchingForSensors();
            Assert.Equal(DeviceState.DeviceAvailable, daq.State);
            daq.ConnectSensor(0);
            // Connection completes asynchronously, so the wait covers both the system state and
            // every sensor state.
            Played.WaitUntil(() => daq.State == DeviceState.Idle && daq.Sensors.All(s => s.SensorState == SensorState.Connected), "sensors connected");
        }

        [Fact]
        public void SearchConnectCaptureStopAndDisconnect()
        {
            using (var ble = new PlayedBleSystem(10))
            using (var daq = new WelvoRoDaq())
            {
                SearchAndConnect(daq, ble, 10);

                var events = new List<DataAvailableEventArgs>();
                // The handler is called as notifications arrive, so the list is locked both when
                // written and when counted.
                daq.DataAvailable += (s, e) => { lock (events) events.Add(e); };
                daq.StartCapturing();
                Assert.Equal(DeviceState.Capturing, daq.State);
                // Notifications are only sent once the capture has set every Tx characteristic to
                // Notify.
                Played.WaitUntil(() => ble.Tx.All(t => t.ClientConfiguration == GattClientCharacteristicConfigurationDescriptorValue.Notify), "notifications enabled");

                for (int sensor = 0; sensor < 4; sensor++)
                {
                    // Sensor k sends 32768 + 100k + i, so once the 32768 offset is removed the
                    // samples are 100k + i counts.
                    var samples = Enumerable.Range(0, 50).Select(i => (ushort)(32768 + 100 * sensor + i)).ToArray();
                    ble.Send(sensor, 0, 200, samples);
                }
                Played.WaitUntil(() => { lock (events) return events.Count > 0; }, "DataAvailable");
                var first = events[0];
                Assert.Equal(50, first.ScanNumber);
                Assert.Equal(0f, first.Samples[0, 0]);
                // Sample 49 of sensor 0 is 49 counts of 0.1007080078125 each. Sensor 3's sample 2
                // is 300 + 2 = 302 counts.
                Assert.Equal(49 * 0.1007080078125f, first.Samples[0, 49], 4);
                Assert.Equal(302 * 0.1007080078125f, first.Samples[3, 2], 4);
                // The battery byte 200 sent with each packet is expected back as a level of 70.
                Assert.Equal(70, first.BatteryLevel[1]);
                // the capture turns each sensor's LED on
                Played.WaitUntil(() => ble.Rx[0].Written.Count > 0, "LED frame");
                Assert.Equal(new byte[] { 0xAA, 0, 30, 50, 100, 0, 0 }, ble.Rx[0].Written[0]);

                // a short notification carries fewer samples; the rest of the row stays empty
                for (int sensor = 0; sensor < 4; sensor++) ble.Send(sensor, 1, 200, new ushort[] { 32778, 32778 });
                Played.WaitUntil(() => { lock (events) return events.Count > 1; }, "second DataAvailable");
                // Two samples of 32778 give 10 counts in columns 0 and 1 of row 2; column 2 stays
                // zero.
                Assert.Equal(10 * 0.1007080078125f, events[1].Samples[2, 1], 4);
                Assert.Equal(0f, events[1].Samples[2, 2]);

                daq.StopCapturing();
                Played.WaitUntil(() => daq.State == DeviceState.Idle, "idle after capture");
                // Stopping also turns notifications off, which is checked here on one
                // characteristic.
                Assert.Equal(GattClientCharacteristicConfigurationDescriptorValue.None, ble.Tx[2].ClientConfiguration);

                daq.DisconnectSensor(0);
                // Disconnect reaches NotConnected without any wait.
                Assert.Equal(DeviceState.NotConnected, daq.State);
                Assert.All(daq.Sensors, s => Assert.Equal(SensorState.NotConnected, s.SensorState));
            }
        }

        [Fact]
        public void LedFramesAndRefusedActions()
        {
            using (var ble = new PlayedBleSystem(11))
            using (var daq = new WelvoRoDaq())
            {
                // Before any search the DAQ is NotConnected, and the refusal message carries the
                // state reason on a second line.
                var refused = Assert.Throws<DaqDeviceException>(() => daq.StartCapturing());
                Assert.Equal("Unable To Start Capturing [6DA2]\nAction not allowed in the current device state", refused.Message);

                SearchAndConnect(daq, ble, 11);
                daq.TurnSensorLedOn(3, 1, 2, 3, 4, 1000);
                daq.TurnSensorLedOff(3);
                Played.WaitUntil(() => ble.Rx[2].Written.Count == 2, "LED frames");
                // The duration 1000 is written as two bytes, high byte first: 3 and 232 (3 × 256 +
                // 232 = 1000).
                Assert.Equal(new byte[] { 0xAA, 1, 2, 3, 4, 3, 232 }, ble.Rx[2].Written[0]);
                // The off frame carries only zeros and is six bytes long, one shorter than the on
                // frame.
                Assert.Equal(new byte[] { 0xAA, 0, 0, 0, 0, 0 }, ble.Rx[2].Written[1]);
                // Only the addressed sensor receives frames.
                Assert.Empty(ble.Rx[0].Written);

                // Sensor 5 is outside the system's four sensors.
                Assert.Throws<DaqDeviceException>(() => daq.TurnSensorLedOn(5, 1, 2, 3, 4, 1000));

                // -1 puts the system back to idle
                daq.ConnectSensor(-1);
                Assert.Equal(DeviceState.Idle, daq.State);

                daq.StartCapturing();
                // LED commands are refused while capturing.
                Assert.Throws<DaqDeviceException>(() => daq.TurnSensorLedOn(1, 1, 2, 3, 4, 1000));
                daq.StopCapturing();
                // capture can start again once stopped
                daq.StartCapturing();
                Assert.Equal(DeviceState.Capturing, daq.State);
                daq.StopCapturing();

                // a sensor that refuses notifications fails the start, and no sensor is capturing
                ble.Tx[1].ConfigurationStatus = GattCommunicationStatus.Unreachable;
                Assert.Throws<DaqDeviceException>(() => daq.StartCapturing());
                // The failed start leaves every sensor Connected.
                Assert.All(daq.Sensors, s => Assert.Equal(SensorState.Connected, s.SensorState));
                // With success restored, the next start works, so the failed attempt left the DAQ
                // able to capture.
                ble.Tx[1].ConfigurationStatus = GattCommunicationStatus.Success;
                daq.StartCapturing();
                Assert.Equal(DeviceState.Capturing, daq.State);
                daq.StopCapturing();
                daq.DisconnectSensor(0);
            }
        }
    }
}
