using WelvoRo.DaqSys.Definitions;
using Timer = System.Timers.Timer;

namespace WelvoRo.DaqSys
{
    internal partial class Sensor
    {
        /// <summary>
        /// Polls the battery level every BATTERY_READING_TIME ms while the sensor is connected and
        /// not capturing.
        /// </summary>
        private void StartBatteryReading()
        {
            if (_batteryReadingTimer == null)
                _batteryReadingTimer = new Timer(Constants.BATTERY_READING_TIME);

            _batteryReadingTimer.Elapsed -= BatteryReadingTimerElapsed;
            _batteryReadingTimer.Elapsed += BatteryReadingTimerElapsed;
            _batteryReadingTimer.Start();
        }

        /// <summary>
        /// Releases the BLE objects and timers of the current connection. The slot itself stays
        /// usable: IsDisposing is cleared again, so the sensor can be enumerated and connected anew.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                IsDisposing = true;

                if (_incomingDataTimer != null)
                {
                    _incomingDataTimer.Elapsed -= IncomingDataTimerElapsed;
                    _incomingDataTimer.Dispose();
                    _incomingDataTimer = null;
                }
                if (_batteryReadingTimer != null)
                {
                    _batteryReadingTimer.Elapsed -= BatteryReadingTimerElapsed;
                    _batteryReadingTimer.Dispose();
                    _batteryReadingTimer = null;
                }
                if (_txCharacteristics != null)
                    _txCharacteristics.ValueChanged -= Characteristic_ValueChanged;
                if (_bluetoothLeDevice != null)
                {
                    _bluetoothLeDevice.ConnectionStatusChanged -= OnConnectionStatusChanged;
                    _bluetoothLeDevice.Dispose();
                }
                _emgSensorService?.Dispose();
                _batteryService?.Dispose();

                _bluetoothLeDevice = null;
                _devicesServicesList = null;
                _emgSensorService = null;
                _batteryService = null;
                _txCharacteristics = null;
                _rxCharacteristics = null;
                _batteryLevelCharacteristic = null;

                IsDisposing = false;
            }
            _disposed = true;
        }
    }
}
