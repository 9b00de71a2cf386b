/*
 * Two enums: internal strobe command codes from 0 to 15 with gaps, and the public
 * HStrobeCommandData values.
 */
namespace SyvaVik.Sys.H.Definitions
{
     internal enum HStrobeCommand
     {
        NoOperation = 0,
        RfChange = 1,
        Memory = 2,
        FactoryCalibration = 3,
        ImpedanceCheck = 5,
        HwFwVersion = 7,
        UpdateDisplayConfiguration = 8,
        CalibrateEmg = 9, 
        CalibrateImu = 10,
        GoToSystemOff = 15
    }

    public enum HStrobeCommandData
    {
        NoData = 0,
        TrialId = 1,
        TrialLen = 2,
        TrialProtocol = 3,
        /// <summary>
        /// AccGyroOffset shares value 1 with TrialId, and GyroOffset shares 2 with TrialLen, so
        /// each pair compares equal and a switch cannot give them separate cases.
        /// </summary>
        AccGyroOffset = 1,
        GyroOffset = 2,
        StartRec = 4,
        StopRec = 5,
        Format = 6,
        EnableWiFi = 8,
        DataAlreadySet = 255
    }
}
