using System;

namespace SyvaVik.Sys.X
{
    /// <summary>
    /// The 18 sensor slots of a data packet, S1 in slot 0.
    /// </summary>
    internal enum Sensor
    {
        S1, S2, S3, S4, S5, S6, S7, S8, S9, S10, S11, S12, S13, S14, S15, S16, S17, S18
    }

    /// <summary>
    /// The two insoles, A carried after B's sensor slots in the packet.
    /// </summary>
    internal enum Insole
    {
        A, B
    }
}

namespace SyvaVik.Sys.X.Definitions
{
    /// <summary>
    /// Flags added to an insole state above its contact-state bits (0-3): the data-received bit
    /// (0x10, as the other families set it for a received packet) and the daughterboard's error
    /// report, kept clear of the size and battery bits below bit 9.
    /// </summary>
    [Flags]
    internal enum SensorErrorDefinition
    {
        NoError = 0,
        noInsoleMotherBowlPresumed = 0x0010,
        UnknownError = 0x0200,
        DaughterboardSensorTimeout = 0x0400,
        DaughterboardIMUsensorError = 0x0800,
        CriticalError = 0x1000
    }
}
