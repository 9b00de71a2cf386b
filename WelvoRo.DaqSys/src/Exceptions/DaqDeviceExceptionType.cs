/*
 * Each value's number indexes ExceptionHelper's text table and is printed before "DA" in
 * DaqDeviceException.Message, so declaration order matters.
 */
namespace WelvoRo.DaqSys.Exceptions
{
    public enum DaqDeviceExceptionType
    {
        DeviceNotConnected,
        UnableToConvertParameter,
        UnableToSearchSensors,
        UnableToStopSearchingForSensors,
        UnableToConnectSensor,
        UnableToPrepareCapturing,
        UnableToStartCapturing,
        UnableToDisconnectSensor,
        UnableToStopCapturing,
        UnableToTurnSensorLedOn,
        UnableToTurnSensorLedOff,
        UnableToAccessDataFiFo,
        UnableToReadBatteryLevel
    }
}
