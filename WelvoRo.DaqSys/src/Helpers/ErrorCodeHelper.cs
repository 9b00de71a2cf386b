using System;
using WelvoRo.DaqSys.Exceptions;

namespace WelvoRo.DaqSys.Helpers
{
    internal static class ErrorCodeHelper
    {
        /// <summary>
        /// Indexed by the DeviceError numeric value; DisposingError and Success share value 3, so
        /// they share one entry.
        /// </summary>
        private static readonly string[] _errorCodeSuggestionTable;

        static ErrorCodeHelper()
        {
            // Sized by the count of enum names (34), which is larger than the highest value (32)
            // because of the shared value 3.
            _errorCodeSuggestionTable = new string[Enum.GetValues(typeof(DeviceError)).Length];
            // default initialization
            for (int i = 0; i < Enum.GetValues(typeof(DeviceError)).Length; i++)
            {
                // Every entry starts empty; an empty suggestion makes DaqDeviceException omit the
                // second message line.
                _errorCodeSuggestionTable[i] = "";
            }


            // DeviceError

            // DaqDeviceException UnspecifiedError
            _errorCodeSuggestionTable[0] = "";

            // DaqDeviceException WrongDeviceState
            _errorCodeSuggestionTable[1] = "";

            // DaqDeviceException ActionNotAllowedInTheCurrentDeviceState
            _errorCodeSuggestionTable[2] = "Action not allowed in the current device state";

            // DaqDeviceException DisposingError
            _errorCodeSuggestionTable[3] = "";

            // DaqDeviceException Success
            _errorCodeSuggestionTable[3] = "";

            // DaqDeviceException BluetoothIsNotOn
            _errorCodeSuggestionTable[4] = "";

            // DaqDeviceException UnknownErrorBleFromIdAsync
            _errorCodeSuggestionTable[5] = "";

            // DaqDeviceException BluetoothDeviceIsNull
            _errorCodeSuggestionTable[6] = "";

            // DaqDeviceException EmgSensorServiceNotFound
            _errorCodeSuggestionTable[7] = "";

            // DaqDeviceException GattCommunicationError
            _errorCodeSuggestionTable[9] = "";

            // DaqDeviceException NotGrantedAccessEmgService
            _errorCodeSuggestionTable[10] = "";

            // DaqDeviceException EmgServiceAccessError
            _errorCodeSuggestionTable[12] = "";

            // DaqDeviceException TxDescriptorReadFailure
            _errorCodeSuggestionTable[14] = "";

            // DaqDeviceException TxCharacteristicNotFound
            _errorCodeSuggestionTable[15] = "";

            // DaqDeviceException CharacteristicAccessingFailure
            _errorCodeSuggestionTable[16] = "";

            // DaqDeviceException GattCharacteristicPropertiesNotifyNotAvailable
            _errorCodeSuggestionTable[17] = "";

            // DaqDeviceException ErrorRegisteringForValueChanges
            _errorCodeSuggestionTable[18] = "";

            // DaqDeviceException WriteOperationFailed
            _errorCodeSuggestionTable[19] = "";

            // DaqDeviceException DataFifoIsFull
            _errorCodeSuggestionTable[20] = "";

            // DaqDeviceException WrongSensorNumber
            _errorCodeSuggestionTable[21] = "";
        }

        /// <summary>
        /// Returns an empty string for values at or beyond the table length.
        /// </summary>
        internal static string ErrorCodeToSuggestionString(DeviceError errorCode)
        {
            if ((int)errorCode >= Enum.GetValues(typeof(DeviceError)).Length)
            {
                return "";
            }

            return _errorCodeSuggestionTable[(int)errorCode];
        }
    }
}
