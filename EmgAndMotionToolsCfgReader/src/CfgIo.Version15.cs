/*
 * Reads the version-15 layout of a binary configuration file from a BinaryReader, field by field
 * in a fixed order, and copies capture settings, per-channel settings and two analog-output tables
 * into the ConfigurationExportBase the caller supplies. The method never seeks, so it reads from
 * wherever the reader currently sits. Values the export object does not hold are still read into
 * locals, so every later field lands at the right offset. While fewer than 36 channel records have
 * been placed, each record fills the next slot from 0 to 35, and up to two Fsw-type records are
 * also copied to slots 36 and 37 of the same arrays.
 */
using System.IO;
using System.Drawing;
using EmgAndMotionToolsCfgReader.Definitions;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;
using ArrayStructures;
using EmgAndMotionToolsCfgReader.Helper;

namespace EmgAndMotionToolsCfgReader
{
    internal partial class CfgIo
    {
        #region Methods
        /// <summary>
        /// Results are only assigned into configurationExportBase, never allocated, so its
        /// CaptureConfiguration, channel arrays, SensorConfiguration entries and two-row
        /// AnalogOutput tables must already exist and be large enough. A stream that ends early
        /// makes a BinaryReader read throw EndOfStreamException, leaving the object partly filled.
        /// </summary>
        private static void ReadFileVersion_15(BinaryReader cfgFileReader, ConfigurationExportBase configurationExportBase)
        {
            // Size of the main channel region: slots 0 to 35 take records in file order, and the
            // Fsw region starts at slot 36. The Efa, AccFswMap and SensorConfiguration arrays
            // therefore need at least 36 + 2 = 38 entries, and the ImuAgm arrays at least 3 × 36 =
            // 108, or an index throws.
            int maxEfaChannels = 36;
            // At most two Fsw-type records are kept, at slots 36 and 37; any further Fsw records
            // are read and dropped.
            int numFootSwitchChannels = 2;
            // Row length of each analog-output table; each row is read as 40 entries of ushort,
            // int and int, 10 bytes apiece, 400 bytes per table.
            int maxTranDataFormatSensors = 40;

            // Number of channel records that follow the header. It is a uint, so the int loop
            // counter is compared as a long, and a count above 36 still reads every record so the
            // stream stays aligned; only the placement stops.
            uint numEfaChsInCfgFile = cfgFileReader.ReadUInt32();

            // Header fields are read in exactly this order; swapping any two reads would shift
            // every later offset. Each enum arrives as a ushort and is mapped by its helper.
            configurationExportBase.CaptureConfiguration.FootSwProtocol = FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            // A bool takes one byte and an int four, so this trigger block spans 1 + 4 + 1 + 4 =
            // 10 bytes.
            configurationExportBase.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();
            configurationExportBase.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.ExternalEventActiveLevel = cfgFileReader.ReadInt32();

            // Seven ushort acquisition-type codes follow: three for EMG, three for IMU, then the
            // combined EMG_IMU value.
            configurationExportBase.CaptureConfiguration.EMG_AcqPType = EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqXType = EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqBType = EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            configurationExportBase.CaptureConfiguration.IMU_AcqPType = ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.IMU_AcqXType = ImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.IMU_AcqBType = ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            configurationExportBase.CaptureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            // Foot switch A and B each have four transducer entries, T_A, T_1, T_5 and T_T, stored
            // as four one-byte flags followed by four 8-byte doubles, 36 bytes per switch.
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

            // x_saveDefaultCaptureCfgFileName
            ushort x_saveFileType = cfgFileReader.ReadUInt16();
            // The save-name fields, from the ushort above down to the export-in-progress bool, are
            // read only to move the reader past them; none is copied into configurationExportBase.
            // ReadString reads a length prefix and then that many bytes, so these fields have no
            // fixed width.
            string x_saveFileNamePrefix = cfgFileReader.ReadString();
            ushort x_saveCounter = cfgFileReader.ReadUInt16();
            int x_saveFileCounterDigit = cfgFileReader.ReadInt32();
            string x_saveAfterTrialNamingDescriptor = cfgFileReader.ReadString();
            string x_participantId = cfgFileReader.ReadString();
            int x_participantHeight = cfgFileReader.ReadInt32();
            int x_participantWeight = cfgFileReader.ReadInt32();
#pragma warning disable IDE0059 // Value assigned to symbol is never used

            // The next four values, two ushorts and two bools, take 2 + 2 + 1 + 1 = 6 bytes and
            // are likewise skipped by reading.
            ushort x_xsensDotSyncLinesTimebase = cfgFileReader.ReadUInt16(); ;
            ushort x_xsensDotSyncLinesPeampling = cfgFileReader.ReadUInt16();
            bool x_xsensDotDiscoMode = cfgFileReader.ReadBoolean();
            bool x_xsensDotOrientationResetOnStart = cfgFileReader.ReadBoolean();

            int x_defaultRtispInterface = cfgFileReader.ReadInt32();

            // Last header value; the first channel record starts right after this byte.
            bool x_ExportInProgress = cfgFileReader.ReadBoolean();


            // Next free slot in the main region (0 to 35) and next free slot in the Fsw region
            // (added to 36). Both only grow, so slots fill in file order with no gaps.
            int enabledEFAChannelsCounter = 0;
            int enabledFSWChannelsCounter = 0;

            // Each record holds six channel groups in fixed order: Efa, AccFswMap, Imu, then the
            // A, G and M parts of ImuAgm. Each group is an installed flag, enabled flag, name,
            // type, side and colour, followed by the full-scale codes, sensor mode, sensor model
            // and a float. Every field is read before any placement decision, so a dropped record
            // still advances the stream by its full length.
            for (int i = 0; i < numEfaChsInCfgFile; i++)
            {
                bool x_EfaChannelInstalled = cfgFileReader.ReadBoolean();
                bool x_EfaChannelEnabled = cfgFileReader.ReadBoolean();
                string x_EfaChannelName = cfgFileReader.ReadString();
                ChannelType x_EfaChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide x_EfaChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // Color.FromArgb treats the int as packed alpha, red, green and blue bytes, so the
                // colour keeps its alpha.
                Color x_EfaChannelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                bool x_AccFswMapChannelInstalled = cfgFileReader.ReadBoolean();
                bool x_AccFswMapChannelEnabled = cfgFileReader.ReadBoolean();
                string x_AccFswMapChannelName = cfgFileReader.ReadString();
                ChannelType x_AccFswMapChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide x_AccFswMapChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color x_AccFswMapChannelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                bool x_ImuChannelInstalled = cfgFileReader.ReadBoolean();
                bool x_ImuChannelEnabled = cfgFileReader.ReadBoolean();
                string x_ImuChannelName = cfgFileReader.ReadString();
                ChannelType x_ImuChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide x_ImuChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color x_ImuChannelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                bool x_ImuAgmCh_ChannelAInstalled = cfgFileReader.ReadBoolean();
                bool x_ImuAgmCh_ChannelAEnabled = cfgFileReader.ReadBoolean();
                string x_ImuAgmCh_ChannelAName = cfgFileReader.ReadString();
                ChannelType x_ImuAgmCh_ChannelAType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide x_ImuAgmCh_ChannelASide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color x_ImuAgmCh_ChannelALineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                bool x_ImuAgmCh_ChannelGInstalled = cfgFileReader.ReadBoolean();
                bool x_ImuAgmCh_ChannelGEnabled = cfgFileReader.ReadBoolean();
                string x_ImuAgmCh_ChannelGName = cfgFileReader.ReadString();
                ChannelType x_ImuAgmCh_ChannelGType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide x_ImuAgmCh_ChannelGSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color x_ImuAgmCh_ChannelGLineColor = Color.FromArgb(cfgFileReader.ReadInt32());

                bool x_ImuAgmCh_ChannelMInstalled = cfgFileReader.ReadBoolean();
                bool x_ImuAgmCh_ChannelMEnabled = cfgFileReader.ReadBoolean();
                string x_ImuAgmCh_ChannelMName = cfgFileReader.ReadString();
                ChannelType x_ImuAgmCh_ChannelMType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide x_ImuAgmCh_ChannelMSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color x_ImuAgmCh_ChannelMLineColor = Color.FromArgb(cfgFileReader.ReadInt32());

                // The accelerometer and gyroscope full-scale codes stay enums here and in
                // SensorConfiguration, and are converted back to ushort wherever a numeric full
                // scale is written.
                AccelerometerFullScale x_ImuAgmCh_ChannelAFullScale = AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                GyroscopeFullScale x_ImuAgmCh_ChannelGFullScale = GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SensorMode x_ImuAgmCh_ChannelMSensorMode = SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // The sensor model is a single byte, unlike the ushort codes around it, so this
                // read must stay ReadByte.
                SensorModel x_ImuAgmCh_ChannelMSensorModel = SensorModelHelper.FromByteToSensorModel(cfgFileReader.ReadByte());
                // This float ends the record; after the six groups come 11 bytes in all: three
                // ushorts, one byte and this float.
                float ImuAgmCh_ChannelMFullScale = cfgFileReader.ReadSingle();

                // Once 36 records have been placed, later records skip this block, but they can
                // still reach the Fsw region below.
                if (enabledEFAChannelsCounter < maxEfaChannels)
                {
                    // An Fsw-type record leaves the Efa and AccFswMap entries at this slot
                    // unassigned. Its Imu, ImuAgm and SensorConfiguration values still fill the
                    // slot and the counter still advances, so it takes a main-region slot as well
                    // as an Fsw slot.
                    if (x_EfaChannelType != ChannelType.Fsw)
                    {
                        configurationExportBase.InstalledEfaChannels[enabledEFAChannelsCounter] = x_EfaChannelInstalled;
                        configurationExportBase.EnabledEfaChannels[enabledEFAChannelsCounter] = x_EfaChannelEnabled;
                        configurationExportBase.EfaChannelName[enabledEFAChannelsCounter] = x_EfaChannelName;
                        // A record has no scale field, so every slot written by this reader gets
                        // scale 1.
                        configurationExportBase.EfaChannelScale[enabledEFAChannelsCounter] = 1f;
                        configurationExportBase.EfaChannelType[enabledEFAChannelsCounter] = x_EfaChannelType;
                        configurationExportBase.EfaChannelSide[enabledEFAChannelsCounter] = x_EfaChannelSide;
                        configurationExportBase.EfaChannelLineColor[enabledEFAChannelsCounter] = x_EfaChannelLineColor;
                        // Only Emg and Analog set a unit and full scale; any other non-Fsw type
                        // leaves EfaChannelUnit and EfaChannelFullScale at this slot as they were.
                        switch (x_EfaChannelType)
                        {
                            case ChannelType.Emg:
                                {
                                    configurationExportBase.EfaChannelUnit[enabledEFAChannelsCounter] = "μV";
                                    configurationExportBase.EfaChannelFullScale[enabledEFAChannelsCounter] = SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;
                                    break;
                                }
                            case ChannelType.Analog:
                                {
                                    configurationExportBase.EfaChannelUnit[enabledEFAChannelsCounter] = "V";
                                    // Analog channels get a fixed 3.3 V full scale.
                                    configurationExportBase.EfaChannelFullScale[enabledEFAChannelsCounter] = 3.3f;
                                    break;
                                }
                        }
                        // The AccFswMap channel shares the slot index of its Efa channel, so index
                        // k in both array sets describes the same record.
                        configurationExportBase.InstalledAccFswMapChannels[enabledEFAChannelsCounter] = x_AccFswMapChannelInstalled;
                        configurationExportBase.EnabledAccFswMapChannels[enabledEFAChannelsCounter] = x_AccFswMapChannelEnabled;
                        configurationExportBase.AccFswMapChannelName[enabledEFAChannelsCounter] = x_AccFswMapChannelName;
                        configurationExportBase.AccFswMapChannelScale[enabledEFAChannelsCounter] = 1f;
                        configurationExportBase.AccFswMapChannelType[enabledEFAChannelsCounter] = x_AccFswMapChannelType;
                        configurationExportBase.AccFswMapChannelSide[enabledEFAChannelsCounter] = x_AccFswMapChannelSide;
                        configurationExportBase.AccFswMapChannelLineColor[enabledEFAChannelsCounter] = x_AccFswMapChannelLineColor;
                        configurationExportBase.AccFswMapChannelUnit[enabledEFAChannelsCounter] = "g";
                        // Its full scale is the accelerometer code converted back to ushort by the
                        // helper, the same value written to the A part of ImuAgm below.
                        configurationExportBase.AccFswMapChannelFullScale[enabledEFAChannelsCounter] = AccelerometerFullScaleHelper.ConvertEnumToUShort(x_ImuAgmCh_ChannelAFullScale);
                    }
                    // The Imu entry carries an empty unit and a full scale of 1.
                    configurationExportBase.InstalledImuChannels[enabledEFAChannelsCounter] = x_ImuChannelInstalled;
                    configurationExportBase.EnabledImuChannels[enabledEFAChannelsCounter] = x_ImuChannelEnabled;
                    configurationExportBase.ImuChannelName[enabledEFAChannelsCounter] = x_ImuChannelName;
                    configurationExportBase.ImuChannelUnit[enabledEFAChannelsCounter] = string.Empty;
                    configurationExportBase.ImuChannelScale[enabledEFAChannelsCounter] = 1f;
                    configurationExportBase.ImuChannelType[enabledEFAChannelsCounter] = x_ImuChannelType;
                    configurationExportBase.ImuChannelSide[enabledEFAChannelsCounter] = x_ImuChannelSide;
                    configurationExportBase.ImuChannelLineColor[enabledEFAChannelsCounter] = x_ImuChannelLineColor;
                    configurationExportBase.ImuChannelFullScale[enabledEFAChannelsCounter] = 1f;
                    // The ImuAgm arrays interleave three entries per slot: A at 3k, G at 3k + 1
                    // and M at 3k + 2. For slot 4 these are indices 12, 13 and 14.
                    configurationExportBase.InstalledImuAgmChannels[3 * enabledEFAChannelsCounter] = x_ImuAgmCh_ChannelAInstalled;
                    configurationExportBase.EnabledImuAgmChannels[3 * enabledEFAChannelsCounter] = x_ImuAgmCh_ChannelAEnabled;
                    configurationExportBase.ImuAgmChannelName[3 * enabledEFAChannelsCounter] = x_ImuAgmCh_ChannelAName;
                    configurationExportBase.ImuAgmChannelUnit[3 * enabledEFAChannelsCounter] = "g";
                    configurationExportBase.ImuAgmChannelScale[3 * enabledEFAChannelsCounter] = 1f;
                    configurationExportBase.ImuAgmChannelType[3 * enabledEFAChannelsCounter] = x_ImuAgmCh_ChannelAType;
                    configurationExportBase.ImuAgmChannelSide[3 * enabledEFAChannelsCounter] = x_ImuAgmCh_ChannelASide;
                    configurationExportBase.ImuAgmChannelLineColor[3 * enabledEFAChannelsCounter] = x_ImuAgmCh_ChannelALineColor;
                    configurationExportBase.ImuAgmChannelFullScale[3 * enabledEFAChannelsCounter] = AccelerometerFullScaleHelper.ConvertEnumToUShort(x_ImuAgmCh_ChannelAFullScale);

                    configurationExportBase.InstalledImuAgmChannels[(3 * enabledEFAChannelsCounter) + 1] = x_ImuAgmCh_ChannelGInstalled;
                    configurationExportBase.EnabledImuAgmChannels[(3 * enabledEFAChannelsCounter) + 1] = x_ImuAgmCh_ChannelGEnabled;
                    configurationExportBase.ImuAgmChannelName[(3 * enabledEFAChannelsCounter) + 1] = x_ImuAgmCh_ChannelGName;
                    configurationExportBase.ImuAgmChannelUnit[(3 * enabledEFAChannelsCounter) + 1] = "D/s";
                    configurationExportBase.ImuAgmChannelScale[(3 * enabledEFAChannelsCounter) + 1] = 1f;
                    configurationExportBase.ImuAgmChannelType[(3 * enabledEFAChannelsCounter) + 1] = x_ImuAgmCh_ChannelGType;
                    configurationExportBase.ImuAgmChannelSide[(3 * enabledEFAChannelsCounter) + 1] = x_ImuAgmCh_ChannelGSide;
                    configurationExportBase.ImuAgmChannelLineColor[(3 * enabledEFAChannelsCounter) + 1] = x_ImuAgmCh_ChannelGLineColor;
                    // The G part takes its full scale from the gyroscope code, converted to ushort
                    // like the A part.
                    configurationExportBase.ImuAgmChannelFullScale[(3 * enabledEFAChannelsCounter) + 1] = GyroscopeFullScaleHelper.ConvertEnumToUShort(x_ImuAgmCh_ChannelGFullScale);

                    configurationExportBase.InstalledImuAgmChannels[(3 * enabledEFAChannelsCounter) + 2] = x_ImuAgmCh_ChannelMInstalled;
                    configurationExportBase.EnabledImuAgmChannels[(3 * enabledEFAChannelsCounter) + 2] = x_ImuAgmCh_ChannelMEnabled;
                    configurationExportBase.ImuAgmChannelName[(3 * enabledEFAChannelsCounter) + 2] = x_ImuAgmCh_ChannelMName;
                    configurationExportBase.ImuAgmChannelUnit[(3 * enabledEFAChannelsCounter) + 2] = "μT";
                    configurationExportBase.ImuAgmChannelScale[(3 * enabledEFAChannelsCounter) + 2] = 1f;
                    configurationExportBase.ImuAgmChannelType[(3 * enabledEFAChannelsCounter) + 2] = x_ImuAgmCh_ChannelMType;
                    configurationExportBase.ImuAgmChannelSide[(3 * enabledEFAChannelsCounter) + 2] = x_ImuAgmCh_ChannelMSide;
                    configurationExportBase.ImuAgmChannelLineColor[(3 * enabledEFAChannelsCounter) + 2] = x_ImuAgmCh_ChannelMLineColor;
                    // The M part gets a fixed full scale of 4900, in the μT unit set above.
                    configurationExportBase.ImuAgmChannelFullScale[(3 * enabledEFAChannelsCounter) + 2] = 4900f;

                    // SensorConfiguration keeps the enum forms of the record's full-scale codes,
                    // mode and model for the same slot.
                    configurationExportBase.SensorConfiguration[enabledEFAChannelsCounter].AccelerometerFullScale = x_ImuAgmCh_ChannelAFullScale;
                    configurationExportBase.SensorConfiguration[enabledEFAChannelsCounter].GyroscopeFullScale = x_ImuAgmCh_ChannelGFullScale;
                    {
                        configurationExportBase.SensorConfiguration[enabledEFAChannelsCounter].SensorMode = x_ImuAgmCh_ChannelMSensorMode;
                    }
                    configurationExportBase.SensorConfiguration[enabledEFAChannelsCounter].SensorModel = x_ImuAgmCh_ChannelMSensorModel;
                    // Advances only when a main slot was filled, which includes Fsw-type records.
                    enabledEFAChannelsCounter++;
                }
                // The Fsw region is checked for every record, independently of the main-region
                // limit. The first two Fsw records are therefore kept here even after all 36 main
                // slots are full, and a third is dropped.
                if ((enabledFSWChannelsCounter < numFootSwitchChannels) && (x_EfaChannelType == ChannelType.Fsw))
                {
                    // Slots are 36 + counter, so the first Fsw record lands at 36 and the second
                    // at 37.
                    configurationExportBase.InstalledEfaChannels[maxEfaChannels + enabledFSWChannelsCounter] = x_EfaChannelInstalled;
                    configurationExportBase.EnabledEfaChannels[maxEfaChannels + enabledFSWChannelsCounter] = x_EfaChannelEnabled;
                    configurationExportBase.EfaChannelName[maxEfaChannels + enabledFSWChannelsCounter] = x_EfaChannelName;
                    configurationExportBase.EfaChannelScale[maxEfaChannels + enabledFSWChannelsCounter] = 1f;
                    configurationExportBase.EfaChannelType[maxEfaChannels + enabledFSWChannelsCounter] = x_EfaChannelType;
                    configurationExportBase.EfaChannelSide[maxEfaChannels + enabledFSWChannelsCounter] = x_EfaChannelSide;
                    configurationExportBase.EfaChannelLineColor[maxEfaChannels + enabledFSWChannelsCounter] = x_EfaChannelLineColor;
                    // Both the Efa and AccFswMap entries of an Fsw slot get unit V and a fixed
                    // full scale of 4.
                    configurationExportBase.EfaChannelUnit[maxEfaChannels + enabledFSWChannelsCounter] = "V";
                    configurationExportBase.EfaChannelFullScale[maxEfaChannels + enabledFSWChannelsCounter] = 4f;

                    configurationExportBase.InstalledAccFswMapChannels[maxEfaChannels + enabledFSWChannelsCounter] = x_AccFswMapChannelInstalled;
                    configurationExportBase.EnabledAccFswMapChannels[maxEfaChannels + enabledFSWChannelsCounter] = x_AccFswMapChannelEnabled;
                    configurationExportBase.AccFswMapChannelName[maxEfaChannels + enabledFSWChannelsCounter] = x_AccFswMapChannelName;
                    configurationExportBase.AccFswMapChannelScale[maxEfaChannels + enabledFSWChannelsCounter] = 1f;
                    configurationExportBase.AccFswMapChannelType[maxEfaChannels + enabledFSWChannelsCounter] = x_AccFswMapChannelType;
                    configurationExportBase.AccFswMapChannelSide[maxEfaChannels + enabledFSWChannelsCounter] = x_AccFswMapChannelSide;
                    configurationExportBase.AccFswMapChannelLineColor[maxEfaChannels + enabledFSWChannelsCounter] = x_AccFswMapChannelLineColor;
                    configurationExportBase.AccFswMapChannelUnit[maxEfaChannels + enabledFSWChannelsCounter] = "V";
                    configurationExportBase.AccFswMapChannelFullScale[maxEfaChannels + enabledFSWChannelsCounter] = 4f;

                    // Imu and ImuAgm entries are not written for Fsw slots; only
                    // SensorConfiguration is.
                    configurationExportBase.SensorConfiguration[maxEfaChannels + enabledFSWChannelsCounter].AccelerometerFullScale = x_ImuAgmCh_ChannelAFullScale;
                    configurationExportBase.SensorConfiguration[maxEfaChannels + enabledFSWChannelsCounter].GyroscopeFullScale = x_ImuAgmCh_ChannelGFullScale;
                    configurationExportBase.SensorConfiguration[maxEfaChannels + enabledFSWChannelsCounter].SensorMode = x_ImuAgmCh_ChannelMSensorMode;
                    configurationExportBase.SensorConfiguration[maxEfaChannels + enabledFSWChannelsCounter].SensorModel = x_ImuAgmCh_ChannelMSensorModel;

                    enabledFSWChannelsCounter++;
                }
            }

            bool x_Available = false;
            ChannelType x_ChannelType = ChannelType.Undefined;
            float x_Scale = 1f;
            int x_SensorNum = 0;
            int x_ChIndex = 0;
            // Skips a fixed table of 18 entries, each a bool, ushort, float, int, int and bool, 16
            // bytes apiece and 288 bytes in all. The locals are overwritten on every pass and
            // nothing from this table is stored.
            for (int i = 0; i < 18; i++)
            {
                x_Available = cfgFileReader.ReadBoolean();
                x_ChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                x_Scale = cfgFileReader.ReadSingle();
                x_SensorNum = cfgFileReader.ReadInt32();
                x_ChIndex = cfgFileReader.ReadInt32();
                bool x_Invert = cfgFileReader.ReadBoolean();
            }

            // The first analog-output table fills the DataInTransmit row of the two-dimensional
            // arrays and the next loop fills the DataInFile row; the loop order must match the
            // file.
            for (int i = 0; i < maxTranDataFormatSensors; i++)
            {
                // Each entry is a ushort channel type, an int sensor number and an int axis,
                // assigned straight into the arrays and checked afterwards.
                configurationExportBase.AnalogOutputChannelType[(int)tranDataFormat.DataInTransmit, i] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configurationExportBase.AnalogOutputSensorNum[(int)tranDataFormat.DataInTransmit, i] = cfgFileReader.ReadInt32();
                configurationExportBase.AnalogOutputChannelAxis[(int)tranDataFormat.DataInTransmit, i] = cfgFileReader.ReadInt32();
                // A sensor number of 36 or more lies outside the main region, so the entry is
                // reset to Undefined, sensor 0 and axis 0. For example, 35 is kept and 36 is
                // reset, so no entry can point at the Fsw slots. Negative numbers pass this check
                // unchanged.
                if (configurationExportBase.AnalogOutputSensorNum[(int)tranDataFormat.DataInTransmit, i] >= maxEfaChannels)
                {
                    configurationExportBase.AnalogOutputChannelType[(int)tranDataFormat.DataInTransmit, i] = ChannelType.Undefined;
                    configurationExportBase.AnalogOutputSensorNum[(int)tranDataFormat.DataInTransmit, i] = 0;
                    configurationExportBase.AnalogOutputChannelAxis[(int)tranDataFormat.DataInTransmit, i] = 0;
                }
            }
            // Same 40-entry layout for the DataInFile row; after this loop the reader sits just
            // past the version-15 data.
            for (int i = 0; i < maxTranDataFormatSensors; i++)
            {
                configurationExportBase.AnalogOutputChannelType[(int)tranDataFormat.DataInFile, i] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configurationExportBase.AnalogOutputSensorNum[(int)tranDataFormat.DataInFile, i] = cfgFileReader.ReadInt32();
                configurationExportBase.AnalogOutputChannelAxis[(int)tranDataFormat.DataInFile, i] = cfgFileReader.ReadInt32();
                // Same reset rule as the DataInTransmit row: sensor numbers of 36 or more become
                // Undefined, 0 and 0.
                if (configurationExportBase.AnalogOutputSensorNum[(int)tranDataFormat.DataInFile, i] >= maxEfaChannels)
                {
                    configurationExportBase.AnalogOutputChannelType[(int)tranDataFormat.DataInFile, i] = ChannelType.Undefined;
                    configurationExportBase.AnalogOutputSensorNum[(int)tranDataFormat.DataInFile, i] = 0;
                    configurationExportBase.AnalogOutputChannelAxis[(int)tranDataFormat.DataInFile, i] = 0;
                }
            }
#pragma warning restore IDE0059 // Value assigned to symbol is never used
        }
        #endregion
    }
}
