/*
 * Builds the device-query filter that restricts a Bluetooth LE search to the four sensors of one
 * system. SetSensorType chooses the family used by every later query, and GetAqsString asks
 * GetIdNumber for one address per sensor number 1–4.
 */
using WelvoRo.DaqSys.Definitions;

namespace WelvoRo.DaqSys.Helpers
{
    internal static class BleDeviceFilterHelper
    {
        /// <summary>
        /// Process-wide setting; until SetSensorType runs it holds WelvoRo, the enum's zero value.
        /// </summary>
        private static PicoType _sensorType;

        internal static void SetSensorType(PicoType sensorType)
        {
            _sensorType = sensorType;
        }

        /// <summary>
        /// The four address clauses are written out, not driven by MAX_BLE_SENSOR.
        /// </summary>
        internal static string GetAqsString(int systemNum)
        {
            return
                "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\") "
                + "AND("
                + "System.DeviceInterface.Bluetooth.DeviceAddress:=\"" + GetIdNumber(systemNum, 1) + "\" OR "
                + "System.DeviceInterface.Bluetooth.DeviceAddress:=\"" + GetIdNumber(systemNum, 2) + "\" OR "
                + "System.DeviceInterface.Bluetooth.DeviceAddress:=\"" + GetIdNumber(systemNum, 3) + "\" OR "
                + "System.DeviceInterface.Bluetooth.DeviceAddress:=\"" + GetIdNumber(systemNum, 4) + "\")";
        }

        private static string GetIdNumber(int systemNum, int sensorNum)
        {
            // Eight lowercase hex digits, e.g. system 10 gives "0000000a", so sensor 1 of a
            // WelvoRo system is "c20000000ab1".
            var systemNumString = systemNum.ToString("x8");
            switch (_sensorType)
            {
                case (PicoType.WelvoRo):
                    return "c2" + systemNumString + "b" + sensorNum;
                case (PicoType.Myowise):
                    return "c2" + systemNumString + "d" + sensorNum;
                // An undeclared PicoType value puts an empty address in every clause.
                default:
                    return "";
            }
        }
    }
}
