/*
 * Shared identifiers and tuning numbers for the BLE sensor layer: GATT service and characteristic
 * UUIDs, device property names, packet layout, FIFO depth, timings and sample scaling used by
 * SensorDataHelper and SensorDataFifo.
 */
namespace WelvoRo.DaqSys.Definitions
{
    internal static class Constants
    {
        internal const string NUS_SERVICE_UUID = "6E400001-B5A3-F393-E0A9-E50E24DCCA9E"; // NUS_SERVICE_UUID
        internal const string RX_CHARACTERISTIC_UUID = "6E400002-B5A3-F393-E0A9-E50E24DCCA9E"; // RX_CHARACTERISTIC_UUID 
        internal const string TX_CHARACTERISTIC_UUID = "6E400003-B5A3-F393-E0A9-E50E24DCCA9E"; // TX_CHARACTERISTIC_UUID 
        internal const string BATTERY_SERVICE_UUID = "0000180F-0000-1000-8000-00805F9B34FB"; // standard Battery service
        internal const string BATTERY_LEVEL_CHARACTERISTIC_UUID = "00002A19-0000-1000-8000-00805F9B34FB"; // standard Battery Level

        internal const int MAX_BLE_SENSOR = 4;

        internal const string CONNECTABLE_STRING = "System.Devices.Aep.Bluetooth.Le.IsConnectable";

        internal const int E_DEVICE_NOT_AVAILABLE = -2147020577;

        internal static string[] RequestedProperties =
        {
            "System.Devices.Aep.IsConnected",
            CONNECTABLE_STRING,
            "System.Devices.Aep.IsPresent",
            "System.Devices.Aep.DeviceAddress"
        };

        /// <summary>
        /// 210 sits just above the top battery band (207–209) in
        /// SensorDataHelper.ComputeBatteryLevel, so as a previous level it maps to 0.
        /// </summary>
        internal const int DEFAULT_BATTERY_LEVEL = 210;
        /// <summary>
        /// Samples start at byte 4; bytes 0–2 hold the packet number and byte 3 the battery
        /// reading.
        /// </summary>
        internal const int BLE_DATA_PACKET_OFFSET = 4;
        internal const int BLE_DATA_PACKET_SIZE = 50;
        internal const int BLE_DATA_PACKET_EXPORT_NUM = 1;
        /// <summary>
        /// Slot count of a capturing SensorDataFifo; WriteData refuses at count + 1, so at most 499
        /// fill.
        /// </summary>
        internal const int DATA_FIFO_DIM = 500;

        internal const int TRANSFER_THREAD_STARTING_TIMEOUT_VALUE = 10;
        internal const int THREAD_SLEEP_WAITING_DATA_TIME = 2;
        internal const int SENSOR_PACKET_WAITING_TIME_OUT_TIMER = 500;
        internal const int BATTERY_READING_TIME = 5000;

        internal const int SYNC_NOT_SIGNIFICANT_SAMPLE = 3333;

        internal const float EMG_CHANNEL_ADC_UNIT_TO_MICROVOLT = 0.1007080078125f;
        internal const int EMG_CHANNELS_OFFSET = 32768;
    }
}
