/*
 * Prints a summary of the capture-configuration file given as the first argument, then opens the
 * acquisition system and lists its devices. A file that fails to read ends the run with exit code
 * 1 before the system is opened. Without an argument, only the device listing runs. The reader is
 * disposed before the DaqSystem is created.
 */
using System;
using EmgAndMotionToolsCfgReader;

namespace SyvaVik.Example
{
    /// <summary>
    /// Reads the capture-configuration file named on the command line and prints a short summary,
    /// then opens the acquisition system and prints what it found.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                using (var reader = new CfgReader())
                {
                    ConfigurationExportBase cfg;
                    // Any exception from reading is reported as the file name plus the message.
                    try
                    {
                        cfg = reader.ReadCfgFile(args[0]);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(args[0] + ": " + e.Message);
                        return 1;
                    }
                    Console.WriteLine("Configuration " + args[0]);
                    var cc = cfg.CaptureConfiguration;
                    Console.WriteLine("  EMG X/P/B: " + cc.EMG_AcqXType + " / " + cc.EMG_AcqPType + " / " + cc.EMG_AcqBType);
                    Console.WriteLine("  IMU X/P/B: " + cc.IMU_AcqXType + " / " + cc.IMU_AcqPType + " / " + cc.IMU_AcqBType);
                    Console.WriteLine("  EMG+IMU X: " + cc.EMG_IMU_AcqXType + ", foot switches: " + cc.FootSwProtocol);
                    // The bound comes from EfaChannelName, but the same index is used on
                    // InstalledEfaChannels, EfaChannelType, EfaChannelSide and EnabledEfaChannels,
                    // so those arrays must be at least as long. Only installed channels are
                    // printed.
                    for (int i = 0; i < cfg.EfaChannelName.Length; i++)
                    {
                        if (cfg.InstalledEfaChannels[i])
                        {
                            Console.WriteLine("  channel " + i + ": " + cfg.EfaChannelName[i] + " (" + cfg.EfaChannelType[i] + ", " + cfg.EfaChannelSide[i] + (cfg.EnabledEfaChannels[i] ? ", enabled" : "") + ")");
                        }
                    }
                }
            }

            // The using block disposes the system even if printing throws.
            using (var daq = new DaqSystem())
            {
                Console.WriteLine("DaqSystem: " + daq.State + ", " + daq.InstalledSensors + " sensors");
                // Mode and FirmwareVersion are indexed with the loop's i, so each must hold at
                // least Type.Count entries.
                for (int i = 0; i < daq.Type.Count; i++)
                    Console.WriteLine("  device " + i + ": " + daq.Type[i] + ", mode " + daq.Mode[i] + ", firmware " + daq.FirmwareVersion[i].Major + "." + daq.FirmwareVersion[i].Minor);
            }
            return 0;
        }
    }
}
