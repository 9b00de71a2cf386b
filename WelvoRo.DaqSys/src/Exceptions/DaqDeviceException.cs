/*
 * Library exception whose message comes from two lookup tables: ExceptionHelper gives the text for
 * the exception type and ErrorCodeHelper an optional suggestion for the device error. Both strings
 * are resolved once in the constructor, so Message only joins them with the numeric codes.
 */
using System;
using WelvoRo.DaqSys.Helpers;

namespace WelvoRo.DaqSys.Exceptions
{
    public class DaqDeviceException : Exception
    {
        private readonly DaqDeviceExceptionType _daqDeviceExceptionType;
        private readonly DeviceError _deviceError;
        private readonly string _daqDeviceExceptionTypeString;
        private readonly string _errorCodeString;

        internal DaqDeviceException(DaqDeviceExceptionType daqDeviceExceptionType, DeviceError deviceError)
        {
            _daqDeviceExceptionType = daqDeviceExceptionType;
            _deviceError = deviceError;
            _daqDeviceExceptionTypeString =
                ExceptionHelper.ExceptionToString(_daqDeviceExceptionType);
            _errorCodeString = ErrorCodeHelper.ErrorCodeToSuggestionString(_deviceError);
        }

        /// <summary>
        /// Used when no specific device error applies; the number after "DA" is then the value of
        /// UnspecifiedError.
        /// </summary>
        internal DaqDeviceException(DaqDeviceExceptionType daqDeviceExceptionType)
        {
            _daqDeviceExceptionType = daqDeviceExceptionType;
            _deviceError = DeviceError.UnspecifiedError;
            _daqDeviceExceptionTypeString =
                ExceptionHelper.ExceptionToString(_daqDeviceExceptionType);
            _errorCodeString = ErrorCodeHelper.ErrorCodeToSuggestionString(_deviceError);
        }

        /// <summary>
        /// Example: UnableToConnectSensor (4) with an error numbered 7 gives "Unable To Connect
        /// Sensor [4DA7]", followed by a newline and the suggestion only when that text is not
        /// empty.
        /// </summary>
        public override string Message
        {
            get
            {
                string toReturn;
                if (_errorCodeString != "")
                {
                    toReturn = _daqDeviceExceptionTypeString + " [" + (int)_daqDeviceExceptionType + "DA" +
                               (int)_deviceError + "]\n" + _errorCodeString;
                }
                else
                {
                    toReturn = _daqDeviceExceptionTypeString + " [" + (int)_daqDeviceExceptionType + "DA" +
                               (int)_deviceError + "]";
                }

                return toReturn;
            }
        }
    }
}
