using System;

namespace SyvaVik.Sys.I.Definitions
{
    /// <summary>
    /// Command byte values for the insole protocol. Several values repeat across groups (0x01 for
    /// both check memory constants, 0x02 for check memory sec and start recording), so a byte only
    /// has meaning together with the command group it is sent under.
    /// </summary>
    public class ICommands
    {
        /// <value>
        /// Password command byte value
        /// </value>
        internal const byte PASSWORD_COMMAND = 0xAA;
        /// <value>
        /// Connection command byte value
        /// </value>
        internal const byte CONNECTION_COMMAND = 0xAB;
        /// <value>
        /// Capturing command byte value
        /// </value>
        internal const byte CAPTURING_COMMAND = 0xBA;
        /// <value>
        /// Memory command byte value
        /// </value>
        internal const byte MEMORY_COMMAND = 0xBB;
        /// <value>
        /// Configuration command byte value
        /// </value>
        internal const byte CONFIGURATION_COMMAND = 0xCC;
        /// <value>
        /// Offsets command byte value
        /// </value>
        internal const byte OFFSETS_COMMAND = 0xDD;
        /// <value>
        /// Info command byte value
        /// </value>
        internal const byte INFO_COMMAND = 0xEE;
        /// <value>
        /// Generic command byte value
        /// </value>
        internal const byte GENERIC_COMMAND = 0x99;

        /// <value>
        /// Check memory command byte value
        /// </value>
        internal const byte CHECK_MEMORY_COMMAND = 0x01;
        /// <value>
        /// Check memory command id (second byte) value
        /// </value>
        internal const byte CHECK_MEMORY_COMMAND_ID = 0x01;
        /// <value>
        /// Check memory command sec (first byte) value
        /// </value>
        internal const byte CHECK_MEMORY_COMMAND_SEC = 0x02;

        /// <value>
        /// Start Recording command byte value
        /// </value>
        internal const byte START_RECORDING_COMMAND = 0x02;
        /// <value>
        /// Stop Recording command byte value
        /// </value>
        internal const byte STOP_RECORDING_COMMAND = 0x03;
        /// <value>
        /// Format Memory command byte value
        /// </value>
        internal const byte FORMAT_MEMORY_COMMAND = 0x04;
        /// <value>
        /// Download Memory command byte value
        /// </value>
        internal const byte DOWNLOAD_MEMORY_COMMAND = 0x05;
        /// <value>
        /// Exit Download Memory command byte value
        /// </value>
        internal const byte EXIT_DOWNLOAD_MEMORY_COMMAND = 0x06;
    }
}
