using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace SyvaVik.Sys.A
{
    /// <summary>
    /// A deny-by-default permission matrix: an operation is allowed in a state only if its cell is
    /// set below. A new DeviceAction or DeviceState member gets a row or column automatically but
    /// is refused everywhere until a line here allows it.
    /// </summary>
    internal static class ADeviceActionAllowed
    {
        /// <summary>
        /// Rows are DeviceState, columns are DeviceAction, each indexed by its helper's ushort
        /// conversion. The table is written only in the static constructor and read afterwards.
        /// </summary>
        private static readonly bool[,] _actionsAllowedTable;

        /// <summary>
        /// The CLR runs this once, before the first call to isActionAllowedInCurrentState. If it
        /// throws, for example because a conversion yields an index past the bounds, every later
        /// use of the class fails with TypeInitializationException.
        /// </summary>
        static ADeviceActionAllowed()
        {
            //initialize the truth table and set all elements to false
            _actionsAllowedTable = new bool[Enum.GetValues(typeof(DeviceState)).Length, Enum.GetValues(typeof(DeviceAction)).Length];

            //Actions allowed for state "Null"
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Null), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Open)] = true;

            //Actions allowed for state "Closed"
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Closed), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetInformation)] = true;
            // Closed permits queries plus Open, SetConfiguration and SetTrimData, so configuration
            // and trim data can be set before the device is opened.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Closed), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Closed), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetState)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Closed), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetTrimData)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Closed), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCalibrationData)] = true;
            // Opening is allowed from Null, Closed and Idle, but not from Busy, Writing or Error.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Closed), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Open)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Closed), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Closed), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetTrimData)] = true;

            //Actions allowed for state "Idle"
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.AcquireImage)] = true;
            // Idle is the state with the most permitted operations. It is the only state that
            // allows AcquireImage, BeginWrite and Calibrate.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Abort)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Reset)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Close)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CARead)] = true;
            // BeginWrite is allowed only in Idle; the Writing block allows EndWrite, TWrite and
            // Stop, but not BeginWrite again.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.BeginWrite)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCalibrationStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TRead)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SoftStop)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetState)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetTrimData)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetInputLevel)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LockWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UnlockWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TWrite)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetInformation)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetWindowInformation)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetZHoldTime)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Configure)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ImageCombine)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Unlock)] = true;
            // EndWrite is also allowed here in Idle, not only in Writing, so a call after the
            // write state has already ended is not refused.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EndWrite)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.IsInsideFmp)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ZAxisLimitIsCalibrated)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CAWrite)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Apply)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Calibrate)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCalibrationData)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CAInverseWrite)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetCalibration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Stop)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Open)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Idle), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetTrimData)] = true;

            //Actions allowed for state "Busy"
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Abort)] = true;
            // Busy permits interruption (Abort, Stop, SoftStop, Close) and reads, and it is the
            // only state that allows EndRead. Open, Reset and configuration changes are refused
            // while busy.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Close)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CARead)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TRead)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetState)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetInputLevel)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LockWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UnlockWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TWrite)] = true;
            // EndRead appears only in the Busy block, so it is refused once the device has
            // returned to Idle.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EndRead)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CAWrite)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCalibrationData)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.WriteWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Stop)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Busy), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SoftStop)] = true;

            //Actions allowed for state "Writing"
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Close)] = true;
            // Writing refuses Abort and SoftStop. Only Stop, EndWrite or Close end it from this
            // table.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetState)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetInputLevel)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LockWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UnlockWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TWrite)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Unlock)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.EndWrite)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCalibrationData)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Writing), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Stop)] = true;

            //Actions allowed for state "Error"
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Reset)] = true;
            // Error permits recovery through Reset, Clear, Clean or Close. Clear and Clean are
            // allowed in no other state. Open is refused here, so the device cannot be reopened
            // without leaving Error first.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Clear)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Close)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Clean)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.CARead)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCalibrationStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SoftStop)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetConfiguration)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetDeviceStatus)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetState)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetTrimData)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ResetInputLevel)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.LockWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.UnlockWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.TWrite)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetWindowInformation)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetZHoldTime)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.IsInsideFmp)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ZAxisLimitIsCalibrated)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.ReadWindow)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.GetCalibrationData)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Stop)] = true;
            // SetTrimData is allowed in Error as well as in Closed and Idle. SetConfiguration is
            // not allowed in Error.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.SetTrimData)] = true;
            // Reserved4 and Reserved5 are allowed only in Error. Every other state refuses them by
            // default.
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Reserved4)] = true;
            _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(DeviceState.Error), DeviceActionHelper.ConvertEnumToUShort(DeviceAction.Reserved5)] = true;
        }

        /// <summary>
        /// Returns true only for pairs set in the static constructor; every other pair is refused.
        /// Indexes come from the same helpers used to fill the table, so both sides must map a
        /// member to the same row or column. A value that maps outside the table throws
        /// IndexOutOfRangeException rather than returning false.
        /// </summary>
        internal static bool isActionAllowedInCurrentState(DeviceState state, DeviceAction action)
        {
            // Each lookup costs two enum conversions and one array read, so callers can check
            // before every operation.
            return _actionsAllowedTable[DeviceStateHelper.ConvertEnumToUShort(state), DeviceActionHelper.ConvertEnumToUShort(action)];
        }
    }
}
