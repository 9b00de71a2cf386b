using System;

namespace EmgAndMotionToolsCfgReader
{
    /// <summary>
    /// Callers must dispose the reader when done.
    /// </summary>
    public interface ICfgReader : IDisposable
    {
        /// <summary>
        /// Loads the sensor configuration of a .cfg file and returns a ConfigurationExportBase
        /// </summary>
        /// <param name="filename"> The path to the .cfg file</param>
        /// <returns> A ConfigurationExportBase object containing the device configuration</returns>
        ConfigurationExportBase ReadCfgFile(string filename);

        /// <summary>
        /// Gets the last device configuration loaded
        /// </summary>
        ConfigurationExportBase LastConfiguration { get; }
    }
}
