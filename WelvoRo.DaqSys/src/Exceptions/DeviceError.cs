/*
 * Defines numbered error codes with explicit integer values, so each code stays fixed when stored
 * or compared as a number. Most of them describe Bluetooth LE failures: device lookup, services,
 * characteristics, descriptors and notifications.
 */
namespace WelvoRo.DaqSys.Exceptions
{
    public enum DeviceError
    {
        /// <summary>
        /// Zero, so a DeviceError left at its default value reads as UnspecifiedError.
        /// </summary>
        UnspecifiedError = 0,
        WrongDeviceState = 1,
        ActionNotAllowedInTheCurrentDeviceState = 2,
        DisposingError = 3,
        /// <summary>
        /// Shares value 3 with DisposingError, so both show the same code and suggestion.
        /// </summary>
        Success = 3,
        /// <summary>
        /// Codes 4 to 19 cover the radio state, device lookup, EMG and battery service access,
        /// characteristics, notification registration and writes.
        /// </summary>
        BluetoothIsNotOn = 4,
        UnknownErrorBleFromIdAsync = 5,
        BluetoothDeviceIsNull = 6,
        EmgSensorServiceNotFound = 7,
        BatteryServiceNotFound = 8,
        GattCommunicationError = 9,
        NotGrantedAccessEmgService = 10,
        NotGrantedAccessBatteryService = 11,
        EmgServiceAccessError = 12,
        BatteryServiceAccessError = 13,
        TxDescriptorReadFailure = 14,
        TxCharacteristicNotFound = 15,
        CharacteristicAccessingFailure = 16,
        GattCharacteristicPropertiesNotifyNotAvailable = 17,
        ErrorRegisteringForValueChanges = 18,
        WriteOperationFailed = 19,
        DataFifoIsFull = 20,
        WrongSensorNumber = 21,
        Unknown = 22,
        /// <summary>
        /// Codes 23 to 32 cover discovering services, characteristics and descriptors and checking
        /// their notify, write and read properties.
        /// </summary>
        UnableToFindService = 23,
        UnableToGetServices = 24,
        UnableToGetCharacteristics = 25,
        NoTxGattCharacteristicFound = 26,
        NotifyGattCharacteristicPropertiesNotValid = 27,
        UnableToGetDescriptors = 28,
        NoRxGattCharacteristicFound = 29,
        WriteGattCharacteristicPropertiesNotValid = 30,
        BatteryLevelGattCharacteristicNotFound = 31,
        ReadGattCharacteristicPropertiesNotValid = 32
    }
}
