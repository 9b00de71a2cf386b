namespace SyvaVik.Sys.I
{
    using System;
    using SyvaVik.Common.Definitions;
    using SyvaVik.Common.Helpers;

    /// <summary>
    /// Fixed table of which DeviceAction commands may be sent in each DeviceState. The table is
    /// built once and then only read.
    /// </summary>
    internal static class IDeviceActionAllowed
    {
        #region Fields

        /// <summary>
        /// One row per DeviceState member and one column per DeviceAction member, sized from the
        /// enum member counts. For example, 6 states and 50 actions give a 6 by 50 table of 300
        /// flags. Any index the helpers return must lie between zero and count minus one, or the
        /// lookup throws IndexOutOfRangeException. Enums whose values are not a dense run from zero
        /// can fall outside that range even when the member count matches.
        /// </summary>
        private static readonly bool[,] _actionsAllowedTable = new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];

        #endregion

        #region Constructors

        /// <summary>
        /// The runtime runs this once, thread-safely, before the first call to
        /// IsActionAllowedInCurrentState. After that the table is only read, so concurrent lookups
        /// need no locking. If a helper call here throws, the type fails to initialise and every
        /// later lookup throws TypeInitializationException. Entries that are not set stay false, so
        /// the table denies by default. A new DeviceAction member is refused in every state until a
        /// line here allows it. A new DeviceState member, or any state with no lines below, allows
        /// nothing. Setting the same cell twice is harmless.
        /// </summary>
        static IDeviceActionAllowed()
        {
            // In this state the only command allowed is Exit.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreUninitialized), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Exit)] = true;

            // After a programming startup, only upgrade, version, reset, exit, cancel and
            // bootloader commands are allowed. Configuration, memory and monitoring commands are
            // refused.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgrammingStartup), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartApplicationUpgradeProgram)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgrammingStartup), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadFirmwareVersion)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgrammingStartup), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgrammingStartup), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VerifyApplicationUpgradeCompletion)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgrammingStartup), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetDeviceCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgrammingStartup), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Exit)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgrammingStartup), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CancelScheduledCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgrammingStartup), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartBootloader)] = true;

            // Idle has the widest set of commands, including configuration, serial number,
            // calibration, memory erase and write, and StartConditionMonitoring.
            // StopConditionMonitoring is not allowed here.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartConditionMonitoring)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RequestForCondition)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopSensor)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VibrationReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.BatteryReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetIndicationCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DiagnosticInformationReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VolatageReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TemperatureReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadFirmwareVersion)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VerifyApplicationUpgradeCompletion)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConditionReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SoftResetReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetReportCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartApplicationUpgradeProgram)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadSerialNumber)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteSerialNumber)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadCalibration)] = true;
            // Memory erase and write are allowed both here and in PreProgram. They are not allowed
            // in Monitoring or PostProgram.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EraseApplicationMemory)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteApplicationMemory)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadApplicationMemory)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VerifyApplicationMemory)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadTimeStamp)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadDeviceStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteCalibration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RestoreFactoryDefaults)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetDeviceCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetDeviceIdentifier)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ClearEventLog)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SynchronizeTime)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetConditionFlagsReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Exit)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CancelScheduledCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartBootloader)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartRawDataCapture)] = true;

            // Monitoring allows StopConditionMonitoring but not StartConditionMonitoring, which is
            // the reverse of Idle. Configuration writes, memory commands, StartBootloader, Exit
            // and CancelScheduledCommand are all refused while monitoring.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.RequestForCondition)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopSensor)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TemperatureReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VibrationReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.DiagnosticInformationReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadFirmwareVersion)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConditionReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SoftResetReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetReportCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopConditionMonitoring)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadTimeStamp)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadDeviceStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetDeviceCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SynchronizeTime)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetConditionFlagsReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Monitoring), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VolatageReport)] = true;

            // PreProgram allows erase and write of application memory but not read or verify, and
            // it does not allow Exit, CancelScheduledCommand or StartBootloader.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopSensor)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TemperatureReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadFirmwareVersion)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConditionReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SoftResetReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetReportCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EraseApplicationMemory)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteApplicationMemory)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetDeviceCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PreProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetConditionFlagsReport)] = true;

            // PostProgram is the only state that allows ReadBootloaderVersion,
            // ApplicationChecksumReport, ReadUpgradeStatus and StartIntegratedSelfTest. It allows
            // reading and verifying application memory but not erasing or writing it, and it does
            // not allow Exit.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadBootloaderVersion)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StopSensor)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ApplicationChecksumReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VibrationReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetIndicationCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VolatageReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TemperatureReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadFirmwareVersion)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VerifyApplicationUpgradeCompletion)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ConditionReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SoftResetReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetReportCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadSerialNumber)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadApplicationMemory)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.VerifyApplicationMemory)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadDeviceStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetDeviceCommand)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetConditionFlagsReport)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartBootloader)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadUpgradeStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.PostProgram), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.StartIntegratedSelfTest)] = true;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Answers whether the command may be sent in the given state by reading one cell of the
        /// table. It has no side effects and allocates nothing. An enum value with no matching cell
        /// throws IndexOutOfRangeException instead of returning false, so callers passing values
        /// cast from raw numbers should expect that exception.
        /// </summary>
        internal static bool IsActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            // The state selects the row and the action selects the column. This must stay the same
            // way round as in the constructor and in the array's dimensions. Swapping them reads
            // the wrong cell, or throws when the two enums have different member counts.
            return _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)];
        }
        #endregion
    }
}
