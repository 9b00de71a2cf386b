/*
 * Exception raised for device failures. It pairs an exception category with a DeviceError and
 * turns both into text once in the constructor through the helper classes. Message is then built
 * from that text and the two numeric codes.
 */
using System;
using System.Runtime.Serialization;
using SyvaVik.Common.Helpers;
using SyvaVik.Common.Definitions;

namespace SyvaVik.Common.Exceptions
{
    [Serializable()]
    public class DaqDeviceException : System.Exception
    {
        /// <summary>
        /// Readonly fields set only by the constructors, so the text cannot drift from the codes
        /// afterwards.
        /// </summary>
        private readonly DaqDeviceExceptionType _daqDeviceExceptionType;
        private readonly DeviceError _deviceError;
        private readonly string _daqDeviceExceptionTypeString;
        private readonly string _errorCodeString;

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public DaqDeviceException(DaqDeviceExceptionType daqDeviceExceptionType, DeviceError deviceError)
        {
            this._daqDeviceExceptionType = daqDeviceExceptionType;
            this._deviceError = deviceError;
            this._daqDeviceExceptionTypeString = ExceptionHelper.ExeptionToString(_daqDeviceExceptionType);
            this._errorCodeString = ErrorCodeHelper.ErrorCodeToSuggestionString(_deviceError);
        }

        /// <summary>
        /// Without an explicit error the code defaults to DeviceError.UnspecifiedError, so Message
        /// still shows a DA number.
        /// </summary>
        public DaqDeviceException(DaqDeviceExceptionType daqDeviceExceptionType)
        {
            this._daqDeviceExceptionType = daqDeviceExceptionType;
            this._deviceError = DeviceError.UnspecifiedError;
            this._daqDeviceExceptionTypeString = ExceptionHelper.ExeptionToString(_daqDeviceExceptionType);
            this._errorCodeString = ErrorCodeHelper.ErrorCodeToSuggestionString(_deviceError);
        }

        /// <summary>
        /// The layout is the category text, then the category and error integers joined by DA in
        /// brackets; for example, values 5 and 12 give "text [5DA12]". A non-empty suggestion
        /// string is appended after a line break.
        /// </summary>
        public override string Message
        {
            get
            {
                string exMessage;
                if (this._errorCodeString != "")
                {
                    exMessage = this._daqDeviceExceptionTypeString + " [" + ((int)this._daqDeviceExceptionType).ToString() + "DA" + ((int)this._deviceError).ToString() + "]\n" + this._errorCodeString;
                }
                else
                {
                    exMessage = this._daqDeviceExceptionTypeString + " [" + ((int)this._daqDeviceExceptionType).ToString() + "DA" + ((int)this._deviceError).ToString() + "]";
                }
                return exMessage;
            }        
        }
    }    
}
