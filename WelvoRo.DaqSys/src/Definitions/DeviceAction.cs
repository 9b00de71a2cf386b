namespace WelvoRo.DaqSys.Definitions
{
    /// <summary>
    ///     This enum describes the possible input action enabled from the user.
    /// </summary>
    internal enum DeviceAction
    {
        SearchSensor,

        StopSearchingForSensors,

        ConnectSensor,

        DisconnectSensor,

        StartCapturing,

        StopCapturing,

        GetSoftwareVersion,

        InstalledSensors,

        TurnSensorLedOn,

        TurnSensorLedOff,

        GetBatteryLevel
    }
}
