/*
 * Routes sensor commands to whichever receivers are enabled: insole and foot-switch
 * enable/disable, LEDs, RF channels, Wi-Fi and fast sleep. It also merges per-sensor info and
 * models from up to two receivers into one flat array, and tears all receivers down on dispose.
 * Every public method except Dispose holds _codeLocker for its whole body, so calls to the
 * receivers are serialized, and the _…Enabled flags decide which receiver objects are touched at
 * all. Slot-1 receivers (Xdevice1, Pdevice1, Bdevice) own the lowest sensor numbers, and slot-2
 * receivers (Xdevice2, Pdevice2) follow after slot 1's installed count. Dispose clears each flag
 * as it disposes that receiver, so later commands skip it.
 */
using System;
using System.Threading;
using CyUSB;

using SyvaVik.Common;
using SyvaVik.Common.Interfaces;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

using SyvaVik.Sys.A;
using SyvaVik.Sys.A.Interfaces;
using SyvaVik.Sys.B;
using SyvaVik.Sys.B.Interfaces;
using SyvaVik.Sys.I;
using SyvaVik.Sys.I.Interfaces;
using SyvaVik.Sys.X;
using SyvaVik.Sys.H;
using SyvaVik.Sys.X.Interfaces;
using SyvaVik.Sys.H.Interfaces;
using SyvaVik.Sys.P;
using SyvaVik.Sys.P.Interfaces;

using Version = SyvaVik.Common.Definitions.Version;

namespace SyvaVik {
    public partial class DaqSystem : Interfaces.IDaqSystem {

        #region events
        /// <summary>
        /// Raised only through GenerateCommandProgressEvent in this part, which clamps the
        /// percentage to 0..100 first.
        /// </summary>
        public event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
        public event EventHandler<DeviceStateChangedEventArgs> StateChanged;

        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        public event EventHandler<WP_SensorMemoryDataAvailableEventArgs> WP_SensorMemoryDataAvailable;
        public event EventHandler<WX_SensorMemoryDataAvailableEventArgs> WX_SensorMemoryDataAvailable;
        public event EventHandler<WB_SensorMemoryDataAvailableEventArgs> WB_SensorMemoryDataAvailable;
        public event EventHandler<WI_SensorMemoryDataAvailableEventArgs> WI_SensorMemoryDataAvailable;
        public event EventHandler<WH_SensorMemoryDataAvailableEventArgs> WH_SensorMemoryDataAvailable;

        #endregion events

        /// <summary>
        /// Clamps progress to 0..100 and then truncates it to an int. For example, 104.7 becomes
        /// 100, -3 becomes 0, and 57.9 is reported as 57. No event is raised when nobody is
        /// subscribed, because of the null-conditional invoke.
        /// </summary>
        private void GenerateCommandProgressEvent(double progress) {
            if (progress > 100)  {
                progress = 100;
            }
            else if (progress < 0) {
                progress = 0;
            }
            CommandProgressChanged?.Invoke(this, new CommandProgressEventArgs()
            {
                ProgressInPercent = (int)progress
            });
        }

        /// <summary>
        /// Acts only under the proprietary RF protocol and only when Xdevice1 is enabled; any other
        /// protocol or receiver makes this a silent no-op. Both branches make the same call, so in
        /// effect any insole value up to 2 is forwarded unchanged and larger values are dropped
        /// without an error.
        /// </summary>
        public void EnableInsole(int insole) {
            lock (_codeLocker) {
                if (_insoleRFProtocol == InsoleRfProtocol.PROPRIETARY_PROTOCOL) {
                    if (insole == 0) {
                        if (_xdevice1Enabled) {
                            Xdevice1.Sensor.EnableInsole(insole);
                        }
                    }
                    else {
                        if (_xdevice1Enabled)
                        {
                            if(insole <= 2) {
                                Xdevice1.Sensor.EnableInsole(insole);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as EnableInsole but with no RF protocol check, so it reaches Xdevice1 under
        /// any protocol. Values above 2 are ignored silently.
        /// </summary>
        public void DisableInsole(int insole) {
            lock (_codeLocker) {
                if (insole == 0) {
                    if (_xdevice1Enabled) {
                        Xdevice1.Sensor.DisableInsole(insole);
                    }
                }
                else {
                    if (_xdevice1Enabled) {
                        if (insole <= 2) {
                            Xdevice1.Sensor.DisableInsole(insole);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Foot-switch sensors are reachable only through Pdevice1. Nothing happens and no error is
        /// raised when it is disabled.
        /// </summary>
        public void EnableFootSwSensors() {
            lock (_codeLocker) {
                if (_pdevice1Enabled) {
                    Pdevice1.Sensor.EnableFootSw();
                }
            }
        }

        /// <summary>
        /// Mirror of EnableFootSwSensors: only Pdevice1 is addressed, and it is a no-op when that
        /// receiver is disabled.
        /// </summary>
        public void DisableFootSwSensors() {
            lock (_codeLocker) {
                if (_pdevice1Enabled) {
                    Pdevice1.Sensor.DisableFootSw();
                }
            }
        }

        /// <summary>
        /// Sensor 0 sends TurnLedOn(0) to every enabled receiver unchanged. Any other value is a
        /// 1-based system-wide sensor number that is first mapped onto one receiver's local
        /// numbering, after all LEDs have been switched off.
        /// </summary>
        public void TurnSensorLedOn(int sensor) {
            lock (_codeLocker) {
                if (sensor == 0) {
                    if (_xdevice1Enabled) {
                        Xdevice1.Sensor.TurnLedOn(sensor);
                    }
                    if (_pdevice1Enabled) {
                        Pdevice1.Sensor.TurnLedOn(sensor);
                    }
                    if (_xdevice2Enabled) {
                        Xdevice2.Sensor.TurnLedOn(sensor);
                    }
                    if (_pdevice2Enabled) {
                        Pdevice2.Sensor.TurnLedOn(sensor);
                    }
                    if (_bdeviceEnabled) {
                        Bdevice.Sensor.TurnLedOn(sensor);
                    }
                }
                else {
                    // Every enabled receiver's LEDs are switched off first, so after the call only
                    // the requested sensor is lit.
                    if (_xdevice1Enabled) {
                        Xdevice1.Sensor.TurnAllLedsOff();
                    }
                    if (_pdevice1Enabled) {
                        Pdevice1.Sensor.TurnAllLedsOff();
                    }
                    if (_xdevice2Enabled) {
                        Xdevice2.Sensor.TurnAllLedsOff();
                    }
                    if (_pdevice2Enabled) {
                        Pdevice2.Sensor.TurnAllLedsOff();
                    }
                    if (_bdeviceEnabled) {
                        Bdevice.Sensor.TurnAllLedsOff();
                    }
                    // Numbers up to Xdevice1.InstalledSensors stay on Xdevice1. Higher numbers are
                    // rebased by subtracting that count and sent to the slot-2 receivers. For
                    // example, with 16 sensors on Xdevice1, sensor 20 becomes sensor 4 on Xdevice2
                    // or Pdevice2. The rebased value stays in sensor for the checks that follow.
                    if (_xdevice1Enabled) {
                        if (sensor <= Xdevice1.InstalledSensors) {
                            Xdevice1.Sensor.TurnLedOn(sensor);
                        }
                        else {
                            sensor -= Xdevice1.InstalledSensors;
                            if (_xdevice2Enabled) {
                                Xdevice2.Sensor.TurnLedOn(sensor);
                            }
                            if (_pdevice2Enabled) {
                                Pdevice2.Sensor.TurnLedOn(sensor);
                            }
                        }
                    }
                    // Same mapping with Pdevice1 as the slot-1 receiver: numbers up to its
                    // installed count are local, and the rest are rebased onto the slot-2
                    // receivers.
                    if (_pdevice1Enabled) {
                        if (sensor <= Pdevice1.InstalledSensors) {
                            Pdevice1.Sensor.TurnLedOn(sensor);
                        }
                        else {
                            sensor -= Pdevice1.InstalledSensors;
                            if (_xdevice2Enabled) {
                                Xdevice2.Sensor.TurnLedOn(sensor);
                            }
                            if (_pdevice2Enabled) {
                                Pdevice2.Sensor.TurnLedOn(sensor);
                            }
                        }
                    }
                    // Bdevice has no slot-2 partner here: numbers beyond its installed count light
                    // nothing, and since everything was turned off above, all LEDs end dark.
                    if (_bdeviceEnabled)
                    {
                        if (sensor <= Bdevice.InstalledSensors)
                        {
                            Bdevice.Sensor.TurnLedOn(sensor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches off the LEDs of every enabled receiver, in slot order. Disabled receivers are
        /// skipped without error.
        /// </summary>
        public void TurnAllSensorLedsOff() {
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.Sensor.TurnAllLedsOff();
                }
                if (_pdevice1Enabled) {
                    Pdevice1.Sensor.TurnAllLedsOff();
                }
                if (_xdevice2Enabled) {
                    Xdevice2.Sensor.TurnAllLedsOff();
                }
                if (_pdevice2Enabled) {
                    Pdevice2.Sensor.TurnAllLedsOff();
                }
                if (_bdeviceEnabled) {
                    Bdevice.Sensor.TurnAllLedsOff();
                }
            }
        }

        /// <summary>
        /// Makes exactly the calls TurnSensorLedOn(0) makes, passing 0 to every enabled receiver.
        /// </summary>
        public void TurnAllSensorLedsOn() {
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.Sensor.TurnLedOn(0);
                }
                if (_pdevice1Enabled) {
                    Pdevice1.Sensor.TurnLedOn(0);
                }
                if (_xdevice2Enabled) {
                    Xdevice2.Sensor.TurnLedOn(0);
                }
                if (_pdevice2Enabled) {
                    Pdevice2.Sensor.TurnLedOn(0);
                }
                if (_bdeviceEnabled) {
                    Bdevice.Sensor.TurnLedOn(0);
                }
            }
        }

        /// <summary>
        /// Device 0 is slot 1 and device 1 is slot 2. Within a slot, the first enabled receiver in
        /// the order X, then P, then B answers and the rest are not consulted. X and B receivers
        /// report through their own RfChannel property, and P receivers report through their Sensor
        /// object.
        /// </summary>
        public RFChannel DeviceRFChannel(int device) {
            lock (_codeLocker) {
                if (device == 0) {
                    if (_xdevice1Enabled) {
                        return Xdevice1.RfChannel;
                    }
                    if (_pdevice1Enabled) {
                        return Pdevice1.Sensor.DeviceRFChannel;
                    }
                    if (_bdeviceEnabled) {
                        return Bdevice.RfChannel;
                    }
                }
                else if(device == 1) {
                    if (_xdevice2Enabled) {
                        return Xdevice2.RfChannel;
                    }
                    if (_pdevice2Enabled) {
                        return Pdevice2.Sensor.DeviceRFChannel;
                    }
                }
                // Reached for any device index other than 0 or 1, or when no receiver of the
                // requested slot is enabled.
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceRFChannel, DeviceError.FunctionNotAvailable);
            }
        }

        /// <summary>
        /// Unlike the getter, this changes every enabled receiver of the slot rather than just the
        /// first. Device indexes other than 0 and 1 are ignored without an exception.
        /// </summary>
        public void ChangeDeviceRFChannel(RFChannel rfChannel, int device)
        {
            lock (_codeLocker)
            {
                if (device == 0)
                {
                    if (_xdevice1Enabled)
                    {
                        Xdevice1.ChangeRFChannel(rfChannel);
                    }

                    if (_pdevice1Enabled)
                    {
                        Pdevice1.Sensor.ChangeDeviceRFChannel(rfChannel);
                    }

                    if (_bdeviceEnabled)
                    {
                        Bdevice.ChangeRFChannel(rfChannel);
                    }
                }
                else if (device == 1)
                {
                    if (_xdevice2Enabled)
                    {
                        Xdevice2.ChangeRFChannel(rfChannel);
                    }

                    if (_pdevice2Enabled)
                    {
                        Pdevice2.Sensor.ChangeDeviceRFChannel(rfChannel);
                    }
                }
            }
        }

        /// <summary>
        /// Same slot routing as ChangeDeviceRFChannel, but every call goes through the receiver's
        /// Sensor object rather than the receiver itself. Unknown device indexes are ignored
        /// silently.
        /// </summary>
        public void ChangeSensorsRFChannel(RFChannel rfChannel, int device) {
            lock (_codeLocker) {
                if (device == 0) {
                    if (_xdevice1Enabled) {
                        Xdevice1.Sensor.ChangeSensorsRFChannel(rfChannel);
                    }

                    if (_pdevice1Enabled) {
                        Pdevice1.Sensor.ChangeSensorsRFChannel(rfChannel);
                    }

                    if (_bdeviceEnabled) {
                        Bdevice.Sensor.ChangeSensorsRFChannel(rfChannel);
                    }
                }
                else if (device == 1) {
                    if (_xdevice2Enabled) {
                        Xdevice2.Sensor.ChangeSensorsRFChannel(rfChannel);
                    }

                    if (_pdevice2Enabled) {
                        Pdevice2.Sensor.ChangeSensorsRFChannel(rfChannel);
                    }
                }
            }
        }

        /// <summary>
        /// Touches Pdevice1 and Pdevice2 only. It reads every installed sensor's configuration,
        /// writes a temporary one that differs only in accelerometer full scale, waits, and then
        /// writes the saved configurations back. Sensor 0 means every sensor on both P receivers.
        /// Numbers from 1 to Pdevice1.InstalledSensors address Pdevice1, and numbers above
        /// _xpdevice1InstalledSensors are rebased onto Pdevice2. It does not take _codeLocker
        /// itself.
        /// </summary>
        private void ForceImuSensorReconfig (int sensor) {
            // Fixed at 36 entries, so each P receiver must report at most 36 installed sensors or
            // the read loops below overflow the array. Configuration is read with 1-based sensor
            // numbers and stored 0-based.
            ISensorConfiguration[] sensorConfigPdevice1 = new ISensorConfiguration[36];
            ISensorConfiguration[] sensorConfigPdevice2 = new ISensorConfiguration[36];
            ISensorConfiguration sensorConfig;
            if (_pdevice1Enabled) {
                for (int i = 0; i < Pdevice1.InstalledSensors; i++) {
                    sensorConfigPdevice1[i] = Pdevice1.Sensor.Configuration(i + 1);
                }
            }
            if (_pdevice2Enabled) {
                for (int i = 0; i < Pdevice2.InstalledSensors; i++) {
                    sensorConfigPdevice2[i] = Pdevice2.Sensor.Configuration(i + 1);
                }
            }
            // A single SensorConfiguration instance is refilled and passed to Configure for each
            // sensor in turn, in both the temporary and the restore pass.
            sensorConfig = new SensorConfiguration();
            if (_pdevice1Enabled) {
                if (sensor == 0) {
                    for (int i = 0; i < Pdevice1.InstalledSensors; i++) {
                        sensorConfig.GyroscopeFullScale = sensorConfigPdevice1[i].GyroscopeFullScale;
                        sensorConfig.SensorMode = sensorConfigPdevice1[i].SensorMode;
                        sensorConfig.SensorModel = sensorConfigPdevice1[i].SensorModel;
                        // Each listed full scale maps to a different one: 2g to 4g, 4g to 8g, 8g
                        // to 16g, and 16g back down to 8g since nothing is above it. The temporary
                        // write therefore always changes the accelerometer range, and the restore
                        // below changes it back. Gyroscope, mode and model are copied unchanged.
                        switch (sensorConfigPdevice1[i].AccelerometerFullScale) {
                            case AccelerometerFullScale.g_2:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_4;
                                break;
                            case AccelerometerFullScale.g_4:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                            case AccelerometerFullScale.g_8:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_16;
                                break;
                            case AccelerometerFullScale.g_16:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                        }
                        Pdevice1.Sensor.Configure(sensorConfig, i + 1);
                    }
                }
                // A single sensor in Pdevice1's own 1-based range; index sensor - 1 selects its
                // saved configuration.
                if (sensor > 0 && sensor <= Pdevice1.InstalledSensors) {
                    sensorConfig.GyroscopeFullScale = sensorConfigPdevice1[sensor - 1].GyroscopeFullScale;
                    sensorConfig.SensorMode = sensorConfigPdevice1[sensor - 1].SensorMode;
                    sensorConfig.SensorModel = sensorConfigPdevice1[sensor - 1].SensorModel;
                    switch (sensorConfigPdevice1[sensor - 1].AccelerometerFullScale) {
                        case AccelerometerFullScale.g_2:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_4;
                            break;
                        case AccelerometerFullScale.g_4:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                            break;
                        case AccelerometerFullScale.g_8:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_16;
                            break;
                        case AccelerometerFullScale.g_16:
                            sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                            break;
                    }
                    Pdevice1.Sensor.Configure(sensorConfig, sensor);
                }
            }

            if (_pdevice2Enabled) {
                if (sensor == 0) {
                    for (int i = 0; i < Pdevice2.InstalledSensors; i++) {
                        sensorConfig.GyroscopeFullScale = sensorConfigPdevice2[i].GyroscopeFullScale;
                        sensorConfig.SensorMode = sensorConfigPdevice2[i].SensorMode;
                        sensorConfig.SensorModel = sensorConfigPdevice2[i].SensorModel;
                        switch (sensorConfigPdevice2[i].AccelerometerFullScale) {
                            case AccelerometerFullScale.g_2:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_4;
                                break;
                            case AccelerometerFullScale.g_4:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                            case AccelerometerFullScale.g_8:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_16;
                                break;
                            case AccelerometerFullScale.g_16:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                        }
                        Pdevice2.Sensor.Configure(sensorConfig, i + 1);
                    }
                }
                // Sensors numbered above _xpdevice1InstalledSensors belong to Pdevice2. For
                // example, with that count at 16, sensor 19 becomes id 3 and reads the saved entry
                // at index 2. Ids beyond Pdevice2.InstalledSensors are skipped.
                if (sensor > 0 && sensor > _xpdevice1InstalledSensors) {
                    int id = sensor - _xpdevice1InstalledSensors;
                    if (id <= Pdevice2.InstalledSensors) {
                        sensorConfig.GyroscopeFullScale = sensorConfigPdevice2[id - 1].GyroscopeFullScale;
                        sensorConfig.SensorMode = sensorConfigPdevice2[id - 1].SensorMode;
                        sensorConfig.SensorModel = sensorConfigPdevice2[id - 1].SensorModel;
                        switch (sensorConfigPdevice2[id - 1].AccelerometerFullScale) {
                            case AccelerometerFullScale.g_2:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_4;
                                break;
                            case AccelerometerFullScale.g_4:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                            case AccelerometerFullScale.g_8:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_16;
                                break;
                            case AccelerometerFullScale.g_16:
                                sensorConfig.AccelerometerFullScale = AccelerometerFullScale.g_8;
                                break;
                        }
                        Pdevice2.Sensor.Configure(sensorConfig, id);
                    }
                }
            }

            // Blocks the caller for two seconds between the temporary write and the restore. The
            // restore uses the configurations captured at the start, so anything changed on these
            // sensors meanwhile is overwritten.
            Thread.Sleep(2000);

            // Restore pass: all four fields come from the saved configuration, so each sensor ends
            // with the settings it had before the call. The sensor selection is the same as in the
            // first pass.
            if (_pdevice1Enabled) {
                if (sensor == 0) {
                    for (int i = 0; i < Pdevice1.InstalledSensors; i++) {
                        sensorConfig.AccelerometerFullScale = sensorConfigPdevice1[i].AccelerometerFullScale;
                        sensorConfig.GyroscopeFullScale = sensorConfigPdevice1[i].GyroscopeFullScale;
                        sensorConfig.SensorMode = sensorConfigPdevice1[i].SensorMode;
                        sensorConfig.SensorModel = sensorConfigPdevice1[i].SensorModel;
                        Pdevice1.Sensor.Configure(sensorConfig, i + 1);
                    }
                }
                if (sensor > 0 && sensor <= Pdevice1.InstalledSensors) {
                    sensorConfig.AccelerometerFullScale = sensorConfigPdevice1[sensor - 1].AccelerometerFullScale;
                    sensorConfig.GyroscopeFullScale = sensorConfigPdevice1[sensor - 1].GyroscopeFullScale;
                    sensorConfig.SensorMode = sensorConfigPdevice1[sensor - 1].SensorMode;
                    sensorConfig.SensorModel = sensorConfigPdevice1[sensor - 1].SensorModel;
                    Pdevice1.Sensor.Configure(sensorConfig, sensor);
                }
            }

            // Restore for Pdevice2, with the same sensor-0 and rebasing rules as its temporary
            // pass above.
            if (_pdevice2Enabled) {
                if (sensor == 0) {
                    for (int i = 0; i < Pdevice2.InstalledSensors; i++) {
                        sensorConfig.AccelerometerFullScale = sensorConfigPdevice2[i].AccelerometerFullScale;
                        sensorConfig.GyroscopeFullScale = sensorConfigPdevice2[i].GyroscopeFullScale;
                        sensorConfig.SensorMode = sensorConfigPdevice2[i].SensorMode;
                        sensorConfig.SensorModel = sensorConfigPdevice2[i].SensorModel;
                        Pdevice2.Sensor.Configure(sensorConfig, i + 1);
                    }
                }
                if (sensor > 0 && sensor > _xpdevice1InstalledSensors) {
                    int id = sensor - _xpdevice1InstalledSensors;
                    if (id <= Pdevice2.InstalledSensors) {
                        sensorConfig.AccelerometerFullScale = sensorConfigPdevice2[id - 1].AccelerometerFullScale;
                        sensorConfig.GyroscopeFullScale = sensorConfigPdevice2[id - 1].GyroscopeFullScale;
                        sensorConfig.SensorMode = sensorConfigPdevice2[id - 1].SensorMode;
                        sensorConfig.SensorModel = sensorConfigPdevice2[id - 1].SensorModel;
                        Pdevice2.Sensor.Configure(sensorConfig, id);
                    }
                }
            }
        }

        /// <summary>
        /// The Wi-Fi and fast-sleep commands below address only Xdevice1. Each is a silent no-op
        /// when it is disabled, and none touches Xdevice2.
        /// </summary>
        public void WX_EnableRxWiFi() {
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.EnableWiFi();
                }
            }
        }

        /// <summary>
        /// The sensor number is forwarded as given, with no range check or rebasing at this level.
        /// </summary>
        public void WX_EnableSensorWiFi(int sensor) {
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.Sensor.EnableWiFi(sensor);
                }
            }
        }

        /// <summary>
        /// Goes through Xdevice1's Sensor object, whereas WX_DisableSensorsWiFiByCommand below asks
        /// the receiver itself to disable the sensors' Wi-Fi.
        /// </summary>
        public void WX_DisableSensorsWiFiByStrobe() {
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.Sensor.DisableWiFi();
                }
            }
        }

        /// <summary>
        /// Receiver-level path for disabling sensor Wi-Fi; compare WX_DisableSensorsWiFiByStrobe,
        /// which uses the Sensor object.
        /// </summary>
        public void WX_DisableSensorsWiFiByCommand() {
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.DisableSensorsWiFi();
                }
            }
        }

        /// <summary>
        /// Counterpart of WX_EnableRxWiFi, again only for Xdevice1.
        /// </summary>
        public void WX_DisableRxWiFi() {
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.DisableWiFi();
                }
            }
        }

        /// <summary>
        /// Forwarded to Xdevice1's Sensor object; does nothing when Xdevice1 is disabled.
        /// </summary>
        public void WX_EnableSensorFastSleepMode() {
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.Sensor.EnableFastSleepMode();
                }
            }
        }

        /// <summary>
        /// Counterpart of WX_EnableSensorFastSleepMode, with the same Xdevice1-only routing.
        /// </summary>
        public void WX_DisableSensorFastSleepMode() {
            lock (_codeLocker) {
                if (_xdevice1Enabled) {
                    Xdevice1.Sensor.DisableFastSleepMode();
                }
            }
        }

        /// <summary>
        /// WavePlusLight receivers cannot report sensor info. The whole call fails if either P receiver
        /// is one, even when the other receiver could answer.
        /// </summary>
        public ISensorInfoData[] SensorsInfoData() {
            // X receivers need a start, wait, read, reset and fetch sequence, while P and B
            // receivers hand back their info directly from Capture. Slot-1 results land in
            // sensorInfoX1 and slot-2 results in sensorInfoX2; within a slot, a later enabled
            // receiver overwrites an earlier one's array. The whole sequence runs while holding
            // _codeLocker, so other commands wait at least 2.1 s per X receiver.
            lock (_codeLocker) {
                if ((_pdevice1Enabled && Pdevice1.Type == DeviceType.WavePlusLight) ||
                    (_pdevice2Enabled && Pdevice2.Type == DeviceType.WavePlusLight)) {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetSensorInfo, DeviceError.FeatureNotSupportedByTheDevice);
                }
                ISensorInfoData[] sensorInfoX1 = null;
                ISensorInfoData[] sensorInfoX2 = null;
                if (_xdevice1Enabled) {
                    Xdevice1.Sensor.GetSensorInfo_Start();
                    // Despite its name, condTimeOutInMs counts 700 ms sleeps. The loop always runs
                    // exactly three times, about 2.1 s, with no early exit, before the info is
                    // read.
                    int wt = 0;
                    const int condTimeOutInMs = 3;
                    bool whileTest = true;
                    do {
                        Thread.Sleep(700);
                        wt++;
                        if (wt >= condTimeOutInMs) {
                            whileTest = false;
                        }
                    } while (whileTest);
                    // The read and reset happen before GetSensorsInfo copies the result out
                    // through the ref parameter; this order is kept identically for Xdevice2
                    // below.
                    Xdevice1.GetSensorsInfo_Read();
                    Xdevice1.Sensor.GetSensorInfo_Reset();
                    Xdevice1.GetSensorsInfo(ref sensorInfoX1);
                }
                if (_pdevice1Enabled) {
                    sensorInfoX1 = Pdevice1.Capture.SensorsInfoData();
                }
                if (_bdeviceEnabled) {
                    sensorInfoX1 = Bdevice.Capture.SensorsInfoData();
                }
                if (_xdevice2Enabled) {
                    Xdevice2.Sensor.GetSensorInfo_Start();
                    int wt = 0;
                    const int condTimeOutInMs = 3;
                    bool whileTest = true;
                    do {
                        Thread.Sleep(700);
                        wt++;
                        if (wt >= condTimeOutInMs) {
                            whileTest = false;
                        }
                    } while (whileTest);
                    Xdevice2.GetSensorsInfo_Read();
                    Xdevice2.Sensor.GetSensorInfo_Reset();
                    Xdevice2.GetSensorsInfo(ref sensorInfoX2);
                }
                if (_pdevice2Enabled) {
                    sensorInfoX2 = Pdevice2.Capture.SensorsInfoData();
                }
                // There are 38 slots: 0 to 35 for sensors of both slots, and 36 and 37 for entry
                // 18 of Xdevice1's and Xdevice2's arrays. Every slot starts as a placeholder with
                // zero versions and InfoAvailable false, so unfilled positions are never null.
                ISensorInfoData[] sensorArray = new ISensorInfoData[38];
                for (int i = 0; i < 38; i++) {
                    sensorArray[i] = new SensorInfoData() {
                        HardwareVersion = new Version(0, 0, 0),
                        FirmwareAVersion = new Version(0, 0, 0),
                        FirmwareBVersion = new Version(0, 0, 0),
                        InfoAvailable = false,
                    };
                }
                // index marks the first slot after the slot-1 sensors, so slot-2 sensors are
                // packed right behind them. For example, with 16 sensors on Xdevice1 and 8 on
                // Xdevice2, Xdevice2 fills slots 16 to 23.
                int index = 0;
                if (_xdevice1Enabled) {
                    if (sensorInfoX1 != null) {
                        for (int i = 0; i < Xdevice1.InstalledSensors; i++) {
                            sensorArray[i] = sensorInfoX1[i];
                        }
                        index = Xdevice1.InstalledSensors;
                        // Entry 18 of Xdevice1's array is copied to slot 36 whatever Xdevice1's
                        // installed count is, so that array must hold at least 19 entries.
                        sensorArray[36] = sensorInfoX1[18];
                    }
                }
                if (_pdevice1Enabled) {
                    // If slot 1 returned null, index stays 0 and the slot-2 sensors are packed
                    // from slot 0.
                    if (sensorInfoX1 != null) {
                        for (int i = 0; i < Pdevice1.InstalledSensors; i++) {
                            sensorArray[i] = sensorInfoX1[i];
                        }
                        index = Pdevice1.InstalledSensors;
                    }
                }
                if (_bdeviceEnabled) {
                    if (sensorInfoX1 != null)
                    {
                        for (int i = 0; i < Bdevice.InstalledSensors; i++)
                        {
                            sensorArray[i] = sensorInfoX1[i];
                        }
                        index = Bdevice.InstalledSensors;
                    }
                }
                if (_xdevice2Enabled) {
                    if (sensorInfoX2 != null) {
                        for (int i = 0; i < Xdevice2.InstalledSensors; i++) {
                            sensorArray[index + i] = sensorInfoX2[i];
                        }
                        index += Xdevice2.InstalledSensors;
                        // Entry 18 of Xdevice2's array goes to slot 37 under the same rule as slot
                        // 36 for Xdevice1.
                        sensorArray[37] = sensorInfoX2[18];
                    }
                }
                if (_pdevice2Enabled) {
                    if (sensorInfoX2 != null) {
                        for (int i = 0; i < Pdevice2.InstalledSensors; i++) {
                            sensorArray[index + i] = sensorInfoX2[i];
                        }
                        index += Pdevice2.InstalledSensors;
                    }
                }

                // Positions not filled by any receiver still hold the placeholders with
                // InfoAvailable false, so callers must check that flag rather than test for null.
                return sensorArray;
            }
        }

        /// <summary>
        /// Uses the same packing as SensorsInfoData over 36 slots: receiver 1 first, receiver 2
        /// after its installed count. Every slot past the last filled one is set to
        /// SensorModel.Undefined. With 16 and 8 sensors, slots 0-23 are filled and 24-35 are Unknown.
        /// </summary>
        public SensorModel[] SensorsModel() {
            // Within each slot the last enabled receiver's SensorsId result wins, in the order X,
            // P, B for slot 1 and X, P for slot 2. Only installed-count entries are copied from
            // each array, so a returned array shorter than that count throws
            // IndexOutOfRangeException.
            lock (_codeLocker) {
                SensorModel[] sensorX1 = null;
                SensorModel[] sensorX2 = null;
                if (_xdevice1Enabled) {
                    sensorX1 = Xdevice1.SensorsId();
                }
                if (_pdevice1Enabled) {
                    sensorX1 = Pdevice1.SensorsId();
                }
                if (_bdeviceEnabled) {
                    sensorX1 = Bdevice.SensorsId();
                }
                if (_xdevice2Enabled) {
                    sensorX2 = Xdevice2.SensorsId();
                }
                if (_pdevice2Enabled) {
                    sensorX2 = Pdevice2.SensorsId();
                }
                // Fixed at 36 entries, so the two slots' installed counts together must not exceed
                // 36.
                SensorModel[] sensorArray = new SensorModel[36];
                int index = 0;
                if (_xdevice1Enabled) {
                    if (sensorX1 != null) {
                        for (int i = 0; i < Xdevice1.InstalledSensors; i++) {
                            sensorArray[i] = sensorX1[i];
                        }
                        index = Xdevice1.InstalledSensors;
                    }
                }
                if (_pdevice1Enabled) {
                    if (sensorX1 != null) {
                        for (int i = 0; i < Pdevice1.InstalledSensors; i++) {
                            sensorArray[i] = sensorX1[i];
                        }
                        index = Pdevice1.InstalledSensors;
                    }
                }
                if (_bdeviceEnabled) {
                    if (sensorX1 != null)
                    {
                        for (int i = 0; i < Bdevice.InstalledSensors; i++)
                        {
                            sensorArray[i] = sensorX1[i];
                        }
                        index = Bdevice.InstalledSensors;
                    }
                }
                if (_xdevice2Enabled) {
                    if (sensorX2 != null) {
                        for (int i = 0; i < Xdevice2.InstalledSensors; i++) {
                            sensorArray[index + i] = sensorX2[i];
                        }
                        index += Xdevice2.InstalledSensors;
                    }
                }
                if (_pdevice2Enabled) {
                    if (sensorX2 != null) {
                        for (int i = 0; i < Pdevice2.InstalledSensors; i++) {
                            sensorArray[index + i] = sensorX2[i];
                        }
                        index += Pdevice2.InstalledSensors;
                    }
                }
                // Fills from index, the first slot after the last copied sensor, to the end. When
                // slot 1 returned null, slot-2 sensors start at 0 and the fill starts after them.
                for (int i = index; i < 36; i++) {
                    sensorArray[i] = SensorModel.Undefined;
                }

                return sensorArray;
            }
        }

        /// <summary>
        /// Runs the full teardown, and SuppressFinalize stops the finalizer from calling
        /// Dispose(false) later for the same object.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer path: with disposing false only IsDisposing is set, no receiver is touched,
        /// and _disposed stays false.
        /// </summary>
        ~DaqSystem() {
            Dispose(false);
        }

        /// <summary>
        /// Receivers are torn down in a fixed order: slot 2 (X, P), then slot 1 (X, P), then B, A,
        /// I, H1, H2. Each one's data handlers are removed before its Dispose, and its flag is
        /// cleared afterwards so command methods skip it. The whole body is skipped once _disposed
        /// is true, so a second Dispose(true) does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!_disposed) {
                // Set under its own lock before any teardown, on both the explicit and the
                // finalizer path, and never reset here.
                IsDisposing = true;
                if (disposing) {
                    if (_xdevice2Enabled) {
                        Xdevice2.Capture.DataAvailable -= DataAvailableHandlerXP2;
                        Xdevice2.Dispose();
                        _xdevice2Enabled = false;
                    }
                    if (_pdevice2Enabled) {
                        Pdevice2.Capture.DataAvailable -= DataAvailableHandlerXP2;
                        Pdevice2.Dispose();
                        _pdevice2Enabled = false;
                    }
                    if (_xdevice1Enabled) {
                        Xdevice1.Capture.DataAvailable -= DataAvailableHandlerXP1;
                        Xdevice1.Capture.SensorMemoryDataAvailable -= WX_SensorMemoryDataAvailableHandler1;
                        Xdevice1.Dispose();
                        _xdevice1Enabled = false;
                    }
                    if (_pdevice1Enabled) {
                        Pdevice1.Capture.DataAvailable -= DataAvailableHandlerXP1;
                        Pdevice1.Capture.SensorMemoryDataAvailable -= WP_SensorMemoryDataAvailableHandler1;
                        // Disabling a WavePlusLight's sensors goes through the receiver, so it has to
                        // happen before Pdevice1.Dispose.
                        if (Type[0] == DeviceType.WavePlusLight) {
                            Pdevice1.Sensor.DisableAllDeviceSensors();
                        }
                        Pdevice1.Dispose();
                        _pdevice1Enabled = false;
                    }
                    if (_bdeviceEnabled) {
                        Bdevice.Capture.DataAvailable -= DataAvailableHandlerXP1;
                        Bdevice.Dispose();
                        _bdeviceEnabled = false;
                    }
                    if (_adeviceEnabled) {
                        Adevice.Capture.DataAvailable -= DataAvailableHandlerA;
                        Adevice.Dispose();
                        _adeviceEnabled = false;
                    }
                    if (_ideviceEnabled) {
                        Idevice.Capture.DataAvailable -= DataAvailableHandlerI;
                        Idevice.Capture.SensorMemoryDataAvailable -= SensorMemoryDataAvailableHandlerI;
                        Idevice.Dispose();
                        _ideviceEnabled = false;
                    }
                    if (_hdevice1Enabled) {
                        Hdevice1.Capture.DataAvailable -= DataAvailableHandlerH1;
                        Hdevice1.Capture.SensorMemoryDataAvailable -= SensorMemoryDataAvailableHandlerH;
                        Hdevice1.Dispose();
                        _hdevice1Enabled = false;
                    }
                    if (_hdevice2Enabled) {
                        Hdevice2.Capture.DataAvailable -= DataAvailableHandlerH2;
                        Hdevice2.Capture.SensorMemoryDataAvailable -= SensorMemoryDataAvailableHandlerH;
                        Hdevice2.Dispose();
                        _hdevice2Enabled = false;
                    }
                    // These progress and connection-state handlers are removed from every receiver
                    // object whether or not it was enabled, so all of them must be non-null here.
                    // Adevice is the exception and is touched only when
                    // NiDaqLibFinder.NiDaqLibAvailable.
                    Bdevice.CommandProgressChanged -= CommandProgressChangedHandlerB;
                    Idevice.CommandProgressChanged -= CommandProgressChangedHandlerI;
                    Hdevice1.CommandProgressChanged -= CommandProgressChangedHandlerH1;
                    Hdevice2.CommandProgressChanged -= CommandProgressChangedHandlerH2;
                    if (NiDaqLibFinder.NiDaqLibAvailable) {
                        Adevice.CommandProgressChanged -= CommandProgressChangedHandlerA;
                    }
                    Xdevice1.CommandProgressChanged -= CommandProgressChangedHandlerX1;
                    Xdevice2.CommandProgressChanged -= CommandProgressChangedHandlerX2;
                    Pdevice1.CommandProgressChanged -= CommandProgressChangedHandlerP1;
                    Pdevice2.CommandProgressChanged -= CommandProgressChangedHandlerP2;
                    Bdevice.ConnectionStateChanged -= ConnectionStateChangedHandlerB;
                    Idevice.ConnectionStateChanged -= ConnectionStateChangedHandlerI;
                    if (NiDaqLibFinder.NiDaqLibAvailable) {
                        Adevice.ConnectionStateChanged -= ConnectionStateChangedHandlerA;
                    }
                    // _usbDevices may be null. Both device-change handlers are detached before the
                    // collection is disposed.
                    if (_usbDevices != null) {
                        _usbDevices.DeviceRemoved -= usbDevices_DeviceRemoved;
                    }
                    if (_usbDevices != null) {
                        _usbDevices.DeviceAttached -= usbDevices_DeviceAttached;
                    }
                    if (_usbDevices != null) {
                        _usbDevices.Dispose();
                    }
                    // Marked disposed only after the full teardown has run. An exception thrown
                    // partway leaves _disposed false, and a later Dispose call walks the sequence
                    // again, skipping receivers whose flags were already cleared.
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Guarded by _isDisposingLocker rather than _codeLocker, so reading it never waits for a
        /// command that currently holds _codeLocker.
        /// </summary>
        private bool IsDisposing
        {
            get
            {
                bool isDisposing;
                lock (_isDisposingLocker)
                {
                    isDisposing = _isDisposing;
                }

                return isDisposing;
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }
    }
}
