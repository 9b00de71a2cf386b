/*
 * Turns a device id's final character into a sensor number 1–4, the digit BleDeviceFilterHelper
 * puts at the end of each address.
 */
namespace WelvoRo.DaqSys.Helpers
{
    internal static class BluetoothLeDeviceHelper
    {
        internal static int FindBluetoothSensorNumber(string deviceInformationId)
        {
            // Any other last character gives 0; an empty id throws IndexOutOfRangeException.
            switch (deviceInformationId[deviceInformationId.Length - 1])
            {
                case '1':
                    return 1;
                case '2':
                    return 2;
                case '3':
                    return 3;
                case '4':
                    return 4;
                default:
                    return 0;
            }
        }
    }
}
