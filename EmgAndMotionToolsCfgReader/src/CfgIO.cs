/*
 * Reads a binary configuration file into a new ConfigurationExportBase and returns it. ReadFile
 * opens the file, checks a fixed 32-bit magic value and reads a version number. It then passes the
 * open reader and the shared result object to one version-specific reader, which takes the rest of
 * the stream in a fixed order and fills the object in place. The version 10 reader reads capture
 * settings, skips several fields, places each per-channel record into fixed array slots, and
 * finally consumes 18 trailing records. Any failure reaches the caller as one generic exception.
 */
using System;
using System.Linq.Expressions;
using EmgAndMotionToolsCfgReader.Helper;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace EmgAndMotionToolsCfgReader
{
    internal partial class CfgIo
    {
        /// <summary>
        /// Returns the filled object only after the chosen version reader finishes. A missing file,
        /// a wrong magic value, an unlisted version, a truncated stream or any exception from a
        /// reader or helper all end in an Exception whose message is "Unable to read Cfg File".
        /// File.Open with only a FileMode requests read/write access with no sharing, so a
        /// read-only file or one held open elsewhere fails the same way.
        /// </summary>
        internal static ConfigurationExportBase ReadFile(string filename)
        {
            // Created before any reading because the version readers write into it by index. Its
            // arrays must already be long enough for those indices; version 10 writes EFA and
            // AccFswMap slots up to 37 and AGM slots up to 107.
            ConfigurationExportBase configurationExportBase = new ConfigurationExportBase();

            // Declared outside the using statement so the finally block can reach it. It stays
            // null if File.Open throws.
            System.IO.BinaryReader cfgFileReader = null;
            // Everything that can fail, including the version readers, runs inside this try, so
            // every error goes through the single catch below.
            try
            {
                using (cfgFileReader = new System.IO.BinaryReader(System.IO.File.Open(filename, System.IO.FileMode.Open)))
                {
                    // Read the header.
                    uint magicNumber = cfgFileReader.ReadUInt32();
                    // BinaryReader reads the value as little-endian. Any other leading four bytes
                    // stop the read before the version is looked at.
                    if (magicNumber != 1339255083u)
                    {
                        throw (new System.Exception("Unable to read Cfg File"));
                    }

                    // The version alone decides the layout of every byte after this point, so it
                    // must be read right after the magic value.
                    uint version = cfgFileReader.ReadUInt32();
                    // Each supported version has its own reader. No case exists for 16, so a
                    // version-16 file goes to default, as does any version below 10 or above 21.
                    switch (version)
                    {
                        case 10:
                            ReadFileVersion_10(cfgFileReader, configurationExportBase);
                            break;

                        case 11:
                            ReadFileVersion_11(cfgFileReader, configurationExportBase);
                            break;

                        case 12:
                            ReadFileVersion_12(cfgFileReader, configurationExportBase);
                            break;

                        case 13:
                            ReadFileVersion_13(cfgFileReader, configurationExportBase);
                            break;

                        case 14:
                            ReadFileVersion_14(cfgFileReader, configurationExportBase);
                            break;

                        case 15:
                            ReadFileVersion_15(cfgFileReader, configurationExportBase);
                            break;

                        case 17:
                            ReadFileVersion_17(cfgFileReader, configurationExportBase);
                            break;
                        case 18:
                            ReadFileVersion_18(cfgFileReader, configurationExportBase);
                            break;
                        case 19:
                            ReadFileVersion_19(cfgFileReader, configurationExportBase);
                            break;
                        case 20:
                            ReadFileVersion_20(cfgFileReader, configurationExportBase);
                            break;
                        case 21:
                            ReadFileVersion_21(cfgFileReader, configurationExportBase);
                            break;
                        // The exception thrown here is itself caught by the catch below and
                        // replaced by an exception with the same message.
                        default:
                            throw (new Exception("Unable to read Cfg File"));
                    }
                }
            }
            catch
            {
                // Catches everything, including EndOfStreamException from a short file and
                // exceptions from the enum helpers. Callers get only this message, with no inner
                // exception.
                throw (new Exception("Unable to read Cfg File"));
            }
            finally
            {
                // Runs after the using block has already disposed the reader. It is skipped only
                // when the reader was never created.
                if (cfgFileReader != null)
                    cfgFileReader.Close();
            }

            // Reached only when the matching version reader returned without throwing.
            return configurationExportBase;
        }

        /// <summary>
        /// Reads the version 10 layout that follows the eight header bytes. The order is: a channel
        /// count, capture settings, skipped fields, one record per channel, then 18 trailing
        /// records. Every read moves the stream, so skipped values must still be read with their
        /// exact types.
        /// </summary>
        private static void ReadFileVersion_10(System.IO.BinaryReader cfgFileReader, ConfigurationExportBase configurationExportBase)
        {
            // Non-FSW channel records take slots 0 to 35 in the per-channel arrays. FSW records
            // take the two slots after them, indices 36 and 37.
            int EFACap = 36;
            // At most two FSW-type records are stored; any later ones are read and discarded.
            int FSWCap = 2;

            // Read as unsigned, so the loop below reads exactly this many records, whether or not
            // the caps above let them be stored.
            uint numberOfChannels = cfgFileReader.ReadUInt32();

            //skip unusued value
            cfgFileReader.ReadUInt16();

            // Each capture setting is a UInt16 code that its helper turns into an enum. The
            // booleans are single bytes and the trigger level is an Int32.
            configurationExportBase.CaptureConfiguration.FootSwProtocol = FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();
            configurationExportBase.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.EMG_AcqPType = EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqXType = EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqBType = EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.IMU_AcqPType = ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // The stored code is shifted by five before conversion; a raw 0 becomes 5 and a raw 3
            // becomes 8. The cast to ushort wraps, so a raw 65535 becomes 4.
            configurationExportBase.CaptureConfiguration.IMU_AcqXType = ImuAcqXTypeHelper.ConvertUShortToEnum((ushort)(cfgFileReader.ReadUInt16() + 5));
            configurationExportBase.CaptureConfiguration.IMU_AcqBType = ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // Each foot switch block has four enabled flags followed by four double thresholds, in
            // the order T_A, T_1, T_5, T_T. Block A is read fully before block B.
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_A = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_1 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_5 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_T = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_A = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_1 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_5 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_T = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_A = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_1 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_5 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_T = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_A = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_1 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_5 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_T = cfgFileReader.ReadDouble();

            //skip unused values
            cfgFileReader.ReadUInt16();
            // ReadString first reads a 7-bit encoded length prefix and then the characters, so
            // skipping a string consumes a variable number of bytes.
            cfgFileReader.ReadString();

            // These reads only advance the stream past fields that are not copied into the result.
            // Changing any of their widths shifts every later channel field.
            cfgFileReader.ReadUInt16();
            cfgFileReader.ReadInt32();
            cfgFileReader.ReadString();
            cfgFileReader.ReadString();
            int SDCardSize = cfgFileReader.ReadInt32();
            cfgFileReader.ReadUInt16();
            cfgFileReader.ReadUInt16();
            cfgFileReader.ReadBoolean();
            cfgFileReader.ReadBoolean();
            cfgFileReader.ReadInt32();
            cfgFileReader.ReadBoolean();

            // EFAChannelCount is both the number of records stored so far and the next slot index.
            // FSWChannelCount is the offset past EFACap for FSW slots.
            int EFAChannelCount = 0;
            int FSWChannelCount = 0;
            // Each record holds six groups: EFA, AccFswMap, IMU, and the AGM accelerometer,
            // gyroscope and magnetometer. Each group is installed (bool), enabled (bool), name
            // (string), type (UInt16), side (UInt16) and colour (Int32). The record ends with
            // three UInt16 values for accelerometer full scale, gyroscope full scale and sensor
            // mode.
            for (int i = 0; i < numberOfChannels; i++)
            {
                bool efaInstalled = cfgFileReader.ReadBoolean();
                bool efaEnabled = cfgFileReader.ReadBoolean();
                string efaName = cfgFileReader.ReadString();
                EmgAndMotionToolsCfgReader.Definitions.ChannelType efaType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                EmgAndMotionToolsCfgReader.Definitions.ChannelSide efaSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // Color.FromArgb(int) takes a packed 32-bit ARGB value, so the colour is stored as
                // one Int32.
                System.Drawing.Color efaColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool agmFswInstalled = cfgFileReader.ReadBoolean();
                bool agmFswEnabled = cfgFileReader.ReadBoolean();
                string agmFswName = cfgFileReader.ReadString();
                EmgAndMotionToolsCfgReader.Definitions.ChannelType agmFswType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                EmgAndMotionToolsCfgReader.Definitions.ChannelSide agmFswSize = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color agmFswColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool imuInstalled = cfgFileReader.ReadBoolean();
                bool imuEnabled = cfgFileReader.ReadBoolean();
                string imuName = cfgFileReader.ReadString();
                EmgAndMotionToolsCfgReader.Definitions.ChannelType imuType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                EmgAndMotionToolsCfgReader.Definitions.ChannelSide imuSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color imuColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool imuAgmAccInstalled = cfgFileReader.ReadBoolean();
                bool imuAgmAccEnabled = cfgFileReader.ReadBoolean();
                string imuAgmAccName = cfgFileReader.ReadString();
                EmgAndMotionToolsCfgReader.Definitions.ChannelType imuAgmAccType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                EmgAndMotionToolsCfgReader.Definitions.ChannelSide imuAgmAccSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color imuAgmAccColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool imuAgmGyrInstalled = cfgFileReader.ReadBoolean();
                bool imuAgmGyrEnabled = cfgFileReader.ReadBoolean();
                string imuAgmGyrName = cfgFileReader.ReadString();
                EmgAndMotionToolsCfgReader.Definitions.ChannelType imuAgmGyrType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                EmgAndMotionToolsCfgReader.Definitions.ChannelSide imuAgmGyrSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color imuAgmGyrColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool imuAgmMagInstalled = cfgFileReader.ReadBoolean();
                bool imuAgmMagEnabled = cfgFileReader.ReadBoolean();
                string imuAgmMagName = cfgFileReader.ReadString();
                EmgAndMotionToolsCfgReader.Definitions.ChannelType imuAgmMagType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                EmgAndMotionToolsCfgReader.Definitions.ChannelSide imuAgmMagSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color imuAgmMagColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                // These three settings apply to the whole record. They feed the AGM full scales as
                // well as SensorConfiguration.
                AccelerometerFullScale accFullScale = AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                GyroscopeFullScale gyrFullScale = GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SyvaVik.Common.Definitions.SensorMode sensorMode = SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

                // Every record read while fewer than 36 have been stored takes the next slot. This
                // includes FSW-type records, which still fill the IMU, AGM and SensorConfiguration
                // slots and advance the counter.
                if (EFAChannelCount < EFACap)
                {
                    // An FSW-type record does not write the EFA and AccFswMap arrays at its index,
                    // so that slot keeps its earlier contents. For the types Emg, Fsw, Emg, slot 1
                    // is skipped there, the Fsw data goes to slot 36, and the second Emg lands in
                    // slot 2.
                    if (efaType != EmgAndMotionToolsCfgReader.Definitions.ChannelType.Fsw)
                    {
                        configurationExportBase.InstalledEfaChannels[EFAChannelCount] = efaInstalled;
                        configurationExportBase.EnabledEfaChannels[EFAChannelCount] = efaEnabled;
                        configurationExportBase.EfaChannelName[EFAChannelCount] = efaName;
                        // Scale is always 1 here; the file carries no scale for these channels.
                        configurationExportBase.EfaChannelScale[EFAChannelCount] = 1;
                        configurationExportBase.EfaChannelType[EFAChannelCount] = efaType;
                        configurationExportBase.EfaChannelSide[EFAChannelCount] = efaSide;
                        configurationExportBase.EfaChannelLineColor[EFAChannelCount] = efaColor;
                        // Only Emg and Analog set a unit and full scale. Any other non-FSW type
                        // leaves both array entries as they were.
                        switch (efaType)
                        {
                            case EmgAndMotionToolsCfgReader.Definitions.ChannelType.Emg:
                                configurationExportBase.EfaChannelUnit[EFAChannelCount] = "μV";
                                configurationExportBase.EfaChannelFullScale[EFAChannelCount] = SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;
                                break;
                            case EmgAndMotionToolsCfgReader.Definitions.ChannelType.Analog:
                                configurationExportBase.EfaChannelUnit[EFAChannelCount] = "V";
                                configurationExportBase.EfaChannelFullScale[EFAChannelCount] = 3.3f;
                                break;
                        }

                        configurationExportBase.InstalledAccFswMapChannels[EFAChannelCount] = agmFswInstalled;
                        configurationExportBase.EnabledAccFswMapChannels[EFAChannelCount] = agmFswEnabled;
                        configurationExportBase.AccFswMapChannelName[EFAChannelCount] = agmFswName;
                        configurationExportBase.AccFswMapChannelScale[EFAChannelCount] = 1;
                        configurationExportBase.AccFswMapChannelType[EFAChannelCount] = agmFswType;
                        configurationExportBase.AccFswMapChannelSide[EFAChannelCount] = agmFswSize;
                        configurationExportBase.AccFswMapChannelLineColor[EFAChannelCount] = agmFswColor;
                        configurationExportBase.AccFswMapChannelUnit[EFAChannelCount] = "g";
                        // The AccFswMap full scale comes from the record's accelerometer setting,
                        // converted back to its numeric ushort form.
                        configurationExportBase.AccFswMapChannelFullScale[EFAChannelCount] = AccelerometerFullScaleHelper.ConvertEnumToUShort(accFullScale);
                    }

                    // IMU slots use the same index as the EFA slots, so the IMU and EFA arrays
                    // stay aligned per record.
                    configurationExportBase.InstalledImuChannels[EFAChannelCount] = imuInstalled;
                    configurationExportBase.EnabledImuChannels[EFAChannelCount] = imuEnabled;
                    configurationExportBase.ImuChannelName[EFAChannelCount] = imuName;
                    configurationExportBase.ImuChannelUnit[EFAChannelCount] = "";
                    configurationExportBase.ImuChannelScale[EFAChannelCount] = 1;
                    configurationExportBase.ImuChannelType[EFAChannelCount] = imuType;
                    configurationExportBase.ImuChannelSide[EFAChannelCount] = imuSide;
                    configurationExportBase.ImuChannelLineColor[EFAChannelCount] = imuColor;
                    configurationExportBase.ImuChannelFullScale[EFAChannelCount] = 1;

                    //acc
                    configurationExportBase.InstalledImuAgmChannels[EFAChannelCount * 3] = imuAgmAccInstalled;
                    // Each record owns three consecutive AGM slots starting at EFAChannelCount*3:
                    // accelerometer, then +1 gyroscope, then +2 magnetometer. With EFAChannelCount
                    // 2 these are slots 6, 7 and 8, so 36 records need 108 entries.
                    configurationExportBase.EnabledImuAgmChannels[EFAChannelCount * 3] = imuAgmAccEnabled;
                    configurationExportBase.ImuAgmChannelName[EFAChannelCount * 3] = imuAgmAccName;
                    configurationExportBase.ImuAgmChannelUnit[EFAChannelCount * 3] = "g";
                    configurationExportBase.ImuAgmChannelScale[EFAChannelCount * 3] = 1;
                    configurationExportBase.ImuAgmChannelType[EFAChannelCount * 3] = imuAgmAccType;
                    configurationExportBase.ImuAgmChannelSide[EFAChannelCount * 3] = imuAgmAccSide;
                    configurationExportBase.ImuAgmChannelLineColor[EFAChannelCount * 3] = imuAgmAccColor;
                    // Uses the same accelerometer value as the AccFswMap slot above, so both hold
                    // the same full scale.
                    configurationExportBase.ImuAgmChannelFullScale[EFAChannelCount * 3] = AccelerometerFullScaleHelper.ConvertEnumToUShort(accFullScale);

                    //gyr
                    configurationExportBase.InstalledImuAgmChannels[EFAChannelCount * 3 + 1] = imuAgmGyrInstalled;
                    configurationExportBase.EnabledImuAgmChannels[EFAChannelCount * 3 + 1] = imuAgmGyrEnabled;
                    configurationExportBase.ImuAgmChannelName[EFAChannelCount * 3 + 1] = imuAgmGyrName;
                    configurationExportBase.ImuAgmChannelUnit[EFAChannelCount * 3 + 1] = "D/s";
                    configurationExportBase.ImuAgmChannelScale[EFAChannelCount * 3 + 1] = 1;
                    configurationExportBase.ImuAgmChannelType[EFAChannelCount * 3 + 1] = imuAgmGyrType;
                    configurationExportBase.ImuAgmChannelSide[EFAChannelCount * 3 + 1] = imuAgmGyrSide;
                    configurationExportBase.ImuAgmChannelLineColor[EFAChannelCount * 3 + 1] = imuAgmGyrColor;
                    // The gyroscope full scale likewise comes from the record's own setting.
                    configurationExportBase.ImuAgmChannelFullScale[EFAChannelCount * 3 + 1] = GyroscopeFullScaleHelper.ConvertEnumToUShort(gyrFullScale);

                    //mag
                    configurationExportBase.InstalledImuAgmChannels[EFAChannelCount * 3 + 2] = imuAgmMagInstalled;
                    configurationExportBase.EnabledImuAgmChannels[EFAChannelCount * 3 + 2] = imuAgmMagEnabled;
                    configurationExportBase.ImuAgmChannelName[EFAChannelCount * 3 + 2] = imuAgmMagName;
                    configurationExportBase.ImuAgmChannelUnit[EFAChannelCount * 3 + 2] = "μT";
                    configurationExportBase.ImuAgmChannelScale[EFAChannelCount * 3 + 2] = 1;
                    configurationExportBase.ImuAgmChannelType[EFAChannelCount * 3 + 2] = imuAgmMagType;
                    configurationExportBase.ImuAgmChannelSide[EFAChannelCount * 3 + 2] = imuAgmMagSide;
                    configurationExportBase.ImuAgmChannelLineColor[EFAChannelCount * 3 + 2] = imuAgmMagColor;
                    // The magnetometer full scale is a fixed value and does not come from the
                    // file.
                    configurationExportBase.ImuAgmChannelFullScale[EFAChannelCount * 3 + 2] = 4900f;

                    // These settings are stored at the shared slot index, alongside the IMU and
                    // AGM data of the same record.
                    configurationExportBase.SensorConfiguration[EFAChannelCount].AccelerometerFullScale = accFullScale;
                    configurationExportBase.SensorConfiguration[EFAChannelCount].GyroscopeFullScale = gyrFullScale;
                    {
                        configurationExportBase.SensorConfiguration[EFAChannelCount].SensorMode = sensorMode;
                    }

                    // Increments only when the record was stored, so records read after the first
                    // 36 write nothing in this branch.
                    EFAChannelCount++;
                }
                // Checked after the block above, so an FSW record among the first 36 is written
                // twice: IMU and AGM at its normal slot, EFA and AccFswMap at 36 or 37. An FSW
                // record after the first 36 can still fill an FSW slot.
                if ((FSWChannelCount < FSWCap) && (efaType == EmgAndMotionToolsCfgReader.Definitions.ChannelType.Fsw))
                {
                    configurationExportBase.InstalledEfaChannels[EFACap + FSWChannelCount] = efaInstalled;
                    configurationExportBase.EnabledEfaChannels[EFACap + FSWChannelCount] = efaEnabled;
                    configurationExportBase.EfaChannelName[EFACap + FSWChannelCount] = efaName;
                    configurationExportBase.EfaChannelScale[EFACap + FSWChannelCount] = 1;
                    configurationExportBase.EfaChannelType[EFACap + FSWChannelCount] = efaType;
                    configurationExportBase.EfaChannelSide[EFACap + FSWChannelCount] = efaSide;
                    configurationExportBase.EfaChannelLineColor[EFACap + FSWChannelCount] = efaColor;
                    // FSW slots use a fixed unit and full scale of 4 instead of choosing by type.
                    // The same applies to the AccFswMap slot below.
                    configurationExportBase.EfaChannelUnit[EFACap + FSWChannelCount] = "V";
                    configurationExportBase.EfaChannelFullScale[EFACap + FSWChannelCount] = 4f;

                    configurationExportBase.InstalledAccFswMapChannels[EFACap + FSWChannelCount] = agmFswInstalled;
                    configurationExportBase.EnabledAccFswMapChannels[EFACap + FSWChannelCount] = agmFswEnabled;
                    configurationExportBase.AccFswMapChannelName[EFACap + FSWChannelCount] = agmFswName;
                    configurationExportBase.AccFswMapChannelScale[EFACap + FSWChannelCount] = 1;
                    configurationExportBase.AccFswMapChannelType[EFACap + FSWChannelCount] = agmFswType;
                    configurationExportBase.AccFswMapChannelSide[EFACap + FSWChannelCount] = agmFswSize;
                    configurationExportBase.AccFswMapChannelLineColor[EFACap + FSWChannelCount] = agmFswColor;
                    configurationExportBase.AccFswMapChannelUnit[EFACap + FSWChannelCount] = "V";
                    configurationExportBase.AccFswMapChannelFullScale[EFACap + FSWChannelCount] = 4f;

                    // SensorConfiguration gets an entry at 36 or 37 too, so it must have room past
                    // the 36 regular slots.
                    configurationExportBase.SensorConfiguration[EFACap + FSWChannelCount].AccelerometerFullScale = accFullScale;
                    configurationExportBase.SensorConfiguration[EFACap + FSWChannelCount].GyroscopeFullScale = gyrFullScale;
                    configurationExportBase.SensorConfiguration[EFACap + FSWChannelCount].SensorMode = sensorMode;
                    // After two FSW records this check fails, and further FSW records only fill
                    // their normal slots while space remains.
                    FSWChannelCount++;
                }
            }

            //unused channel properties
            for (int i = 0; i < 18; i++)
            {
                // Each trailing record is a bool, a UInt16 type, a Single and two Int32 values, 15
                // bytes in all, or 270 bytes over the 18 records. The converted type is discarded,
                // and nothing here is stored.
                cfgFileReader.ReadBoolean();//Installed
                ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadSingle();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadInt32();
            }
        }
    }
}
