/*
 * Supplies the readable text for each DaqDeviceExceptionType. The static constructor fills a table
 * indexed by the enum's numeric value once, before first use, and ExceptionToString reads it;
 * DaqDeviceException calls it on construction to begin its Message.
 */
using System;
using WelvoRo.DaqSys.Exceptions;

namespace WelvoRo.DaqSys.Helpers
{
    internal static class ExceptionHelper
    {
        /// <summary>
        /// Slot i holds the text for the exception type whose value is i; the hard-coded indexes
        /// 0–12 depend on the enum keeping its order.
        /// </summary>
        private static readonly string[] _exceptionStringTable;

        static ExceptionHelper()
        {
            // Sized by the member count, 13, which equals the highest value plus one because the
            // values are implicit and contiguous.
            _exceptionStringTable = new string[Enum.GetValues(typeof(DaqDeviceExceptionType)).Length];
            // default initialization
            for (var i = 0; i < Enum.GetValues(typeof(DaqDeviceExceptionType)).Length; i++)
            {
                // Prefilling with empty strings makes a member added without its own line below
                // yield empty text rather than null.
                _exceptionStringTable[i] = "";
            }

            // DaqDeviceExceptionType

            // DaqDeviceExceptionType DaqDeviceNotConnected
            _exceptionStringTable[0] = "Device not connected";

            // DaqDeviceExceptionType UnableToConvertParameter
            _exceptionStringTable[1] = "Unable To Convert Parameter";

            // DaqDeviceExceptionType UnableToSearchSensors
            _exceptionStringTable[2] = "Unable To Search Sensors";

            // DaqDeviceExceptionType UnableToStopSearchingForSensors
            _exceptionStringTable[3] = "Unable To Stop Searching For Sensors";

            // DaqDeviceExceptionType UnableToConnectSensor
            _exceptionStringTable[4] = "Unable To Connect Sensor";

            // DaqDeviceExceptionType UnableToPrepareCapturing
            _exceptionStringTable[5] = "Unable ToPrepare Capturing";

            // DaqDeviceExceptionType UnableToStartCapturing
            _exceptionStringTable[6] = "Unable To Start Capturing";

            // DaqDeviceExceptionType UnableToDisconnectSensor
            _exceptionStringTable[7] = "Unable To Disconnect Sensor";

            // DaqDeviceExceptionType UnableToStopCapturing
            _exceptionStringTable[8] = "Unable To Stop Capturing";

            // DaqDeviceExceptionType UnableToTurnSensorLedOn
            _exceptionStringTable[9] = "Unable To Turn Sensor Led On";

            // DaqDeviceExceptionType UnableToTurnSensorLedOff
            _exceptionStringTable[10] = "Unable To Turn Sensor Led Off";

            // DaqDeviceExceptionType UnableToAccessDataFiFo
            _exceptionStringTable[11] = "Unable To Access Data FiFo";

            // DaqDeviceExceptionType UnableToReadBatteryLevel
            _exceptionStringTable[12] = "Unable To Read Battery Level";
        }

        /// <summary>
        /// Values at or beyond the member count, reachable through an integer cast, return an empty
        /// string instead of indexing past the table.
        /// </summary>
        internal static string ExceptionToString(DaqDeviceExceptionType exeptionType)
        {
            if ((int)exeptionType < Enum.GetValues(typeof(DaqDeviceExceptionType)).Length)
            {
                return _exceptionStringTable[(int)exeptionType];
            }

            return "";
        }
    }
}
