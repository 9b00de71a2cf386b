/*
 * Internal strobe command codes, and public data codes that IXSensor and IXDevice methods take as
 * parameters.
 */
using System;

namespace SyvaVik.Sys.X.Definitions
{
    enum XStrobeCommand
    {
        NoOperation,			// 0x00 0
        RfChange,				// 0x01 1
        Memory,					// 0x02 2
        FactoryCalibration,		// 0x03 3
        ImpedanceCheck = 0x05, 	// 0x05 5
        HwFwVersion = 7,		// 0x07 7

        UpdateDisplayConfiguration = 0x08, // 0x08 8

        CalibrateEmg = 0x09, // 9
        CalibrateImu = 0x0A, // 10

        GoToSystemOff = 0x0F,	// 15
    }

    public enum XStrobeCommandData
    {
        NoData = 0,
        TrialId = 1,
        TrialLen = 2,
        TrialProtocol = 3,
        StartRec = 4,
        StopRec = 5,
        Format = 6,

        EnableWiFi = 8, // 8

        /// <summary>
        /// Reuses 1 and 2, the values of TrialId and TrialLen, so a cast from 1 or 2, or
        /// ToString(), cannot tell which name was meant.
        /// </summary>
        AccGyroOffset = 1,	// 1
        GyroOffset = 2,		// 2

        DataAlreadySet = 0xff
    }
}
