/*
 * Loads a configuration through CfgIo.ReadFile and keeps the result in LastConfiguration, which
 * Dispose sets to null.
 */
using System;

namespace EmgAndMotionToolsCfgReader
{
    public class CfgReader : ICfgReader, IDisposable
    {
        public ConfigurationExportBase ReadCfgFile(string filename)
        {
            LastConfiguration = CfgIo.ReadFile(filename);
            return LastConfiguration;
        }

        public void Dispose()
        {
            LastConfiguration = null;
        }

        /// <summary>
        /// Holds a default-filled configuration before any read, so only Dispose makes it null.
        /// </summary>
        public ConfigurationExportBase LastConfiguration { get; private set; } = new ConfigurationExportBase();
    }
}
