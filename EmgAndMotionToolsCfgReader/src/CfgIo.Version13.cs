/*
 * Reads one configuration layout from a BinaryReader into a ConfigurationExportBase, strictly in
 * file order: capture and foot-switch settings, a block of header fields that are read and
 * discarded, one record per installed channel, an analog input table, two analog output tables and
 * a final 32-bit value. Every channel record is read in full before the code decides where it
 * goes, so the stream stays aligned even when a record is dropped. Non-Fsw records fill the low
 * slots 0–35 of the export arrays, and Fsw records fill slots 36 and 37. The method writes into
 * arrays that must already exist on the target object.
 */
using System;
using System.Drawing;
using System.IO;

using SyvaVik.Common.Helpers;

namespace EmgAndMotionToolsCfgReader
{
    /// <summary>
    /// syvaVik config file io.
    /// </summary>
    partial class CfgIo
    {
        /// <summary>
        /// Reads from the reader's current position, so the caller must already have consumed
        /// whatever comes before this layout. Only array elements are assigned, so the target
        /// arrays must be preallocated: the Efa, AccFsw and SensorConfiguration arrays need at
        /// least 38 entries, the Imu arrays 36, the ImuAgm arrays 108, and the analog output arrays
        /// two rows of 40. If the stream ends early, BinaryReader throws EndOfStreamException and
        /// the target is left partly filled.
        /// </summary>
        private static void ReadFileVersion_13(BinaryReader cfgFileReader, ConfigurationExportBase configurationExportBase)
        {
            // This value sets the count of low slots for non-Fsw records. It is also the base
            // index of the Fsw slots and the cutoff used to reset analog output sensor numbers.
            int EMGsNumMax = 36;
            // With a base of 36 and two Fsw slots, Fsw records land at indexes 36 and 37 only.
            int FSWsNumMax = 2;
            uint installedChannelCount = 0;
            // Holds the next free low slot. It is also multiplied by 3 to find the accelerometer,
            // gyro and magnetometer triple in the ImuAgm arrays.
            int allocatedEMGCount = 0;
            // Holds the offset of the next Fsw slot above EMGsNumMax.
            int allocatedFSWCount = 0;

            // When this count is zero, the channel loop never runs, and reading continues directly
            // with the analog input table.
            installedChannelCount = cfgFileReader.ReadUInt32();

            // foot switch
            configurationExportBase.CaptureConfiguration.FootSwProtocol = FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            // acquisition start
            configurationExportBase.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();         // EXT start enabled
            // There is no padding between fields: after the 4-byte count, the 2-byte protocol and
            // the 1-byte flag, this 4-byte level starts at byte offset 7 of the layout.
            configurationExportBase.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();       // EXT start level

            // acquisition stop
            configurationExportBase.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();   // EXT stop disabled

            // acquisition parameter
            configurationExportBase.CaptureConfiguration.EMG_AcqPType = EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());   // EMG aquisition purpose type
            // Each acquisition type is a 2-byte value converted to its enum by a helper. The three
            // EMG types occupy offsets 12 to 17.
            configurationExportBase.CaptureConfiguration.EMG_AcqXType = EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());   // EMG acquisition eXtended type
            configurationExportBase.CaptureConfiguration.EMG_AcqBType = EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());  // EMG acquisition before-filter type

            configurationExportBase.CaptureConfiguration.IMU_AcqPType = ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());      // IMU aquisition purpose type
            // The stored value has 5 added before conversion, so a stored 0 is converted as 5 and
            // a stored 3 as 8. The ushort cast keeps the sum in 16 bits, so a stored 65535 wraps
            // to 4.
            configurationExportBase.CaptureConfiguration.IMU_AcqXType = ImuAcqXTypeHelper.ConvertUShortToEnum((ushort)(cfgFileReader.ReadUInt16() + 5));  // IMU acquisition extended type
            configurationExportBase.CaptureConfiguration.IMU_AcqBType = ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());     // IMU acquisition before-process type

            // This is the last 2-byte type field. After it, the reader sits at offset 26, where
            // the foot-switch A flags begin.
            configurationExportBase.CaptureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());      // EMGIMU acquisition extended type

            // footSW enabled transducers
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_A = cfgFileReader.ReadBoolean();      // FSWProtocolA En_A
            // The four foot-switch A flags are 1-byte booleans in the order A, 1, 5, T. The four
            // 8-byte double thresholds that follow use the same order.
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_1 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_5 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_T = cfgFileReader.ReadBoolean();
            // footSW trandsducerA threshold
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_A = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_1 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_5 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_T = cfgFileReader.ReadDouble();
            // footSW enabled transducers
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_A = cfgFileReader.ReadBoolean();       // FSWProtocolB En_A
            // The foot-switch B block repeats the A layout: 4 flag bytes, then 32 bytes of
            // thresholds. The whole header ends at offset 98.
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_1 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_5 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_T = cfgFileReader.ReadBoolean();
            // footSW trandsducerB threshold
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_A = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_1 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_5 = cfgFileReader.ReadDouble();
            // After this read the fixed-size header is complete: 4 + 2 + 1 + 4 + 1 + 14 + 4 + 32 +
            // 4 + 32 = 98 bytes.
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_T = cfgFileReader.ReadDouble();

            // These locals receive fields that are consumed only to move the reader forward. Their
            // values are overwritten read after read.
            string writeString = "";
            ushort writeShort = 0;
            int writeInt = 0;
            bool writeBool = false;

            // This run of reads must match the file's field widths and order exactly. One wrong
            // width shifts every later field, including the channel count's records. The run is 18
            // fixed bytes plus three length-prefixed strings.
            writeShort = cfgFileReader.ReadUInt16();
            // BinaryReader.ReadString first reads a 7-bit encoded length and then that many UTF-8
            // bytes, so a string's size on disk varies with its content.
            writeString = cfgFileReader.ReadString();
            writeShort = cfgFileReader.ReadUInt16();
            writeInt = cfgFileReader.ReadInt32();
            writeString = cfgFileReader.ReadString();
            writeString = cfgFileReader.ReadString();
            writeInt = cfgFileReader.ReadInt32();
            // The 2-byte value is widened into an int. The read still consumes only 2 bytes.
            writeInt = cfgFileReader.ReadUInt16();
            writeInt = cfgFileReader.ReadUInt16();
            writeBool = cfgFileReader.ReadBoolean();
            writeBool = cfgFileReader.ReadBoolean();

            // Each channel record holds six groups of the same shape: installed flag, enabled
            // flag, name, type, side and colour. These locals hold the current record only, and
            // every field is assigned again on each pass.
            bool installed;
            bool enabled;
            string channelName;
            EmgAndMotionToolsCfgReader.Definitions.ChannelType channelType;
            EmgAndMotionToolsCfgReader.Definitions.ChannelSide channelSide;
            Color channelLineColor;
            bool installed_fswf;
            bool enabled_fswf;
            string channelName_fswf;
            EmgAndMotionToolsCfgReader.Definitions.ChannelType channelType_fswf;
            EmgAndMotionToolsCfgReader.Definitions.ChannelSide channelSide_fswf;
            Color channelLineColor_fswf;
            bool installed_m;
            bool enabled_m;
            string channelName_m;
            EmgAndMotionToolsCfgReader.Definitions.ChannelType channelType_m;
            EmgAndMotionToolsCfgReader.Definitions.ChannelSide channelSide_m;
            Color channelLineColor_m;
            bool installed_a;
            bool enabled_a;
            string channelName_a;
            EmgAndMotionToolsCfgReader.Definitions.ChannelType channelType_a;
            EmgAndMotionToolsCfgReader.Definitions.ChannelSide channelSide_a;
            Color channelLineColor_a;
            bool installed_g;
            bool enabled_g;
            string channelName_g;
            EmgAndMotionToolsCfgReader.Definitions.ChannelType channelType_g;
            EmgAndMotionToolsCfgReader.Definitions.ChannelSide channelSide_g;
            Color channelLineColor_g;
            bool installed_mag;
            bool enabled_mag;
            string channelName_mag;
            EmgAndMotionToolsCfgReader.Definitions.ChannelType channelType_mag;
            EmgAndMotionToolsCfgReader.Definitions.ChannelSide channelSide_mag;
            Color channelLineColor_mag;
            // These four values come at the end of each record. They are shared by the low-slot
            // and Fsw-slot placements of that record.
            SyvaVik.Common.Definitions.AccelerometerFullScale accFullScale;
            SyvaVik.Common.Definitions.GyroscopeFullScale gyrFullScale;
            SyvaVik.Common.Definitions.SensorMode sensorMode;
            SyvaVik.Common.Definitions.SensorModel sensorModel;

            // The record is read completely before any placement check. A record that finds no
            // free slot is therefore still consumed, and the next record starts at the right byte.
            for (int iConfig = 0; iConfig < installedChannelCount; iConfig++)
            {
                // EMG channels
                installed = cfgFileReader.ReadBoolean();
                // Each group costs 1 + 1 bytes of flags, a length-prefixed name, 2 + 2 bytes of
                // type and side, and 4 bytes of colour: 10 bytes plus the name.
                enabled = cfgFileReader.ReadBoolean();
                channelName = cfgFileReader.ReadString();
                // This type decides placement below. Fsw goes to the high slots; every other value
                // goes to the low slots.
                channelType = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelSide = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // Color.FromArgb(int) unpacks alpha, red, green and blue from the four bytes of
                // the value. For example, 0xFFFF0000 becomes opaque red.
                channelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                // AccFsw
                installed_fswf = cfgFileReader.ReadBoolean();
                // The AccFsw group has the same six-field shape as the EMG group.
                enabled_fswf = cfgFileReader.ReadBoolean();
                channelName_fswf = cfgFileReader.ReadString();
                channelType_fswf = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelSide_fswf = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelLineColor_fswf = Color.FromArgb(cfgFileReader.ReadInt32());
                // IMU channels
                installed_m = cfgFileReader.ReadBoolean();
                // The IMU group's values go to the Imu arrays at the same slot as the EMG group.
                enabled_m = cfgFileReader.ReadBoolean();
                channelName_m = cfgFileReader.ReadString();
                channelType_m = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelSide_m = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelLineColor_m = Color.FromArgb(cfgFileReader.ReadInt32());
                // acc
                installed_a = cfgFileReader.ReadBoolean();
                // The accelerometer group becomes the first entry of the slot's ImuAgm triple.
                enabled_a = cfgFileReader.ReadBoolean();
                channelName_a = cfgFileReader.ReadString();
                channelType_a = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelSide_a = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelLineColor_a = Color.FromArgb(cfgFileReader.ReadInt32());
                // gyro
                installed_g = cfgFileReader.ReadBoolean();
                // The gyro group becomes the second entry of the triple.
                enabled_g = cfgFileReader.ReadBoolean();
                channelName_g = cfgFileReader.ReadString();
                channelType_g = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelSide_g = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelLineColor_g = Color.FromArgb(cfgFileReader.ReadInt32());
                // mag
                installed_mag = cfgFileReader.ReadBoolean();
                // The magnetometer group becomes the third entry of the triple.
                enabled_mag = cfgFileReader.ReadBoolean();
                channelName_mag = cfgFileReader.ReadString();
                channelType_mag = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelSide_mag = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                channelLineColor_mag = Color.FromArgb(cfgFileReader.ReadInt32());
                // fullscale
                accFullScale = AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // Full-scale values and sensor mode are 2 bytes each, converted to enums.
                gyrFullScale = GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                sensorMode = EmgAndMotionToolsCfgReader.Helper.SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // The model is a single byte, so the record tail is 7 bytes. A whole record is 67
                // bytes plus its six names.
                sensorModel = SensorModelHelper.FromByteToSensorModel(cfgFileReader.ReadByte());

                // Once 36 low slots are filled, this block is skipped. Later non-Fsw records are
                // then read but placed nowhere.
                if (allocatedEMGCount < EMGsNumMax)     // allocate EMG data
                {
                    // An Fsw record skips only the Efa and AccFsw writes at this slot. It still
                    // fills the IMU, ImuAgm and sensor entries below and advances
                    // allocatedEMGCount, so the Efa and AccFsw entries at that slot keep their
                    // previous values.
                    if (channelType != EmgAndMotionToolsCfgReader.Definitions.ChannelType.Fsw)
                    {
                        // Each low slot index is shared across all the per-channel arrays, so Efa,
                        // AccFsw, Imu and SensorConfiguration entry n all describe the same
                        // record.
                        configurationExportBase.InstalledEfaChannels[allocatedEMGCount] = installed;                  // Installed
                        configurationExportBase.EnabledEfaChannels[allocatedEMGCount] = enabled;                      // Selected
                        configurationExportBase.EfaChannelName[allocatedEMGCount] = channelName;                  // Channel Name
                        configurationExportBase.EfaChannelScale[allocatedEMGCount] = 1;                       // Real Unit Scale...set fixed 1
                        configurationExportBase.EfaChannelType[allocatedEMGCount] = channelType;            // Channel Type
                        configurationExportBase.EfaChannelSide[allocatedEMGCount] = channelSide;                 // Channel Side
                        configurationExportBase.EfaChannelLineColor[allocatedEMGCount] = channelLineColor;          // Line Color
                        // Only the Emg and Analog types set a unit and full scale. Any other
                        // non-Fsw type leaves those two entries as they were.
                        switch (channelType)
                        {
                            case EmgAndMotionToolsCfgReader.Definitions.ChannelType.Emg:
                                configurationExportBase.EfaChannelUnit[allocatedEMGCount] = "μV";               // Channel Unit
                                // EMG channels take their full scale from a shared microvolt
                                // constant and are not read from the file.
                                configurationExportBase.EfaChannelFullScale[allocatedEMGCount] = SyvaVik.Common.Definitions.SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;          // FS
                                break;
                            case EmgAndMotionToolsCfgReader.Definitions.ChannelType.Analog:
                                configurationExportBase.EfaChannelUnit[allocatedEMGCount] = "V";               // Channel Unit
                                configurationExportBase.EfaChannelFullScale[allocatedEMGCount] = 3.3f;          // ±3.3[V] FS
                                break;
                        }

                        //  accFsw channels
                        configurationExportBase.InstalledAccFswMapChannels[allocatedEMGCount] = installed_fswf;       // Installed
                        // The AccFsw slot mirrors the Efa slot index, so both arrays stay paired
                        // for the same record.
                        configurationExportBase.EnabledAccFswMapChannels[allocatedEMGCount] = enabled_fswf;           // Selected
                        configurationExportBase.AccFswMapChannelName[allocatedEMGCount] = channelName_fswf;           // Channel Name
                        configurationExportBase.AccFswMapChannelScale[allocatedEMGCount] = 1;                // Real Unit Scale...set fixed 1
                        configurationExportBase.AccFswMapChannelType[allocatedEMGCount] = channelType_fswf;  // Channel Type
                        configurationExportBase.AccFswMapChannelSide[allocatedEMGCount] = channelSide_fswf;      // Channel Side
                        configurationExportBase.AccFswMapChannelLineColor[allocatedEMGCount] = channelLineColor_fswf;          // Line Color
                        configurationExportBase.AccFswMapChannelUnit[allocatedEMGCount] = "g";                  // Channel Unit
                        // The accelerometer full-scale enum is converted back to its numeric
                        // ushort to serve as this channel's full scale. The ImuAgm accelerometer
                        // entry uses the same value.
                        configurationExportBase.AccFswMapChannelFullScale[allocatedEMGCount] = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(accFullScale);          // FS
                    }

                    //  imu channels
                    configurationExportBase.InstalledImuChannels[allocatedEMGCount] = installed_m;       // Installed
                    // The IMU writes run for every record placed in a low slot, including Fsw
                    // records. Unit is empty and scale and full scale are fixed at 1.
                    configurationExportBase.EnabledImuChannels[allocatedEMGCount] = enabled_m;           // Selected
                    configurationExportBase.ImuChannelName[allocatedEMGCount] = channelName_m;           // Channel Name
                    configurationExportBase.ImuChannelUnit[allocatedEMGCount] = "";                          // Channel Unit
                    configurationExportBase.ImuChannelScale[allocatedEMGCount] = 1;                   // Fixed 1
                    configurationExportBase.ImuChannelType[allocatedEMGCount] = channelType_m;  // Channel Type
                    configurationExportBase.ImuChannelSide[allocatedEMGCount] = channelSide_m;      // Channel Side
                    configurationExportBase.ImuChannelLineColor[allocatedEMGCount] = channelLineColor_m;          // Line Color
                    // A fixed full scale of 1 means IMU entries carry no range from the file.
                    // Ranges live in the ImuAgm entries and SensorConfiguration instead.
                    configurationExportBase.ImuChannelFullScale[allocatedEMGCount] = 1;                   // Fixed 1

                    //  accs
                    configurationExportBase.InstalledImuAgmChannels[3 * allocatedEMGCount + 0] = installed_a;       // Installed
                    // The ImuAgm arrays hold three entries per slot at 3n, 3n+1 and 3n+2. For slot
                    // 2 the accelerometer, gyro and magnetometer go to 6, 7 and 8, and slot 35
                    // reaches index 107.
                    configurationExportBase.EnabledImuAgmChannels[3 * allocatedEMGCount + 0] = enabled_a;           // Selected
                    configurationExportBase.ImuAgmChannelName[3 * allocatedEMGCount + 0] = channelName_a;           // Channel Name
                    configurationExportBase.ImuAgmChannelUnit[3 * allocatedEMGCount + 0] = "g";                  // Channel Unit
                    configurationExportBase.ImuAgmChannelScale[3 * allocatedEMGCount + 0] = 1;                   // Fixed 1
                    configurationExportBase.ImuAgmChannelType[3 * allocatedEMGCount + 0] = channelType_a;  // Channel Type
                    configurationExportBase.ImuAgmChannelSide[3 * allocatedEMGCount + 0] = channelSide_a;      // Channel Side
                    configurationExportBase.ImuAgmChannelLineColor[3 * allocatedEMGCount + 0] = channelLineColor_a;          // Line Color
                    // The accelerometer full scale is the same converted value used for the AccFsw
                    // entry of this slot.
                    configurationExportBase.ImuAgmChannelFullScale[3 * allocatedEMGCount + 0] = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(accFullScale);

                    //  gs
                    configurationExportBase.InstalledImuAgmChannels[3 * allocatedEMGCount + 1] = installed_g;       // Installed
                    // The gyro is placed at 3n+1 with its own full scale, converted from
                    // gyrFullScale.
                    configurationExportBase.EnabledImuAgmChannels[3 * allocatedEMGCount + 1] = enabled_g;           // Selected
                    configurationExportBase.ImuAgmChannelName[3 * allocatedEMGCount + 1] = channelName_g;           // Channel Name
                    configurationExportBase.ImuAgmChannelUnit[3 * allocatedEMGCount + 1] = "D/s";                  // Channel Unit
                    configurationExportBase.ImuAgmChannelScale[3 * allocatedEMGCount + 1] = 1;                   // Fixed 1
                    configurationExportBase.ImuAgmChannelType[3 * allocatedEMGCount + 1] = channelType_g;  // Channel Type
                    configurationExportBase.ImuAgmChannelSide[3 * allocatedEMGCount + 1] = channelSide_g;      // Channel Side
                    configurationExportBase.ImuAgmChannelLineColor[3 * allocatedEMGCount + 1] = channelLineColor_g;          // Line Color
                    // The gyro full-scale enum is converted back to its numeric value in the same
                    // way as the accelerometer one.
                    configurationExportBase.ImuAgmChannelFullScale[3 * allocatedEMGCount + 1] = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertEnumToUShort(gyrFullScale);

                    //  ms
                    configurationExportBase.InstalledImuAgmChannels[3 * allocatedEMGCount + 2] = installed_mag;       // Installed
                    // The magnetometer is placed at 3n+2 with a constant full scale instead of a
                    // value from the record.
                    configurationExportBase.EnabledImuAgmChannels[3 * allocatedEMGCount + 2] = enabled_mag;           // Selected
                    configurationExportBase.ImuAgmChannelName[3 * allocatedEMGCount + 2] = channelName_mag;           // Channel Name
                    configurationExportBase.ImuAgmChannelUnit[3 * allocatedEMGCount + 2] = "μT";                   // Channel Unit
                    configurationExportBase.ImuAgmChannelScale[3 * allocatedEMGCount + 2] = 1;                   // Fixed 1
                    configurationExportBase.ImuAgmChannelType[3 * allocatedEMGCount + 2] = channelType_mag;           // Channel Type
                    configurationExportBase.ImuAgmChannelSide[3 * allocatedEMGCount + 2] = channelSide_mag;           // Channel Side
                    configurationExportBase.ImuAgmChannelLineColor[3 * allocatedEMGCount + 2] = channelLineColor_mag;           // Line Color
                    configurationExportBase.ImuAgmChannelFullScale[3 * allocatedEMGCount + 2] = 4900;                  // 4900μT

                    // Installed Sensors
                    configurationExportBase.SensorConfiguration[allocatedEMGCount].AccelerometerFullScale = accFullScale;                                        // Acceleration Full Scale range
                    // SensorConfiguration is indexed per slot, so its element n must already
                    // exist; only its properties are assigned here.
                    configurationExportBase.SensorConfiguration[allocatedEMGCount].GyroscopeFullScale = gyrFullScale;                                       // Gyro Full Scale range

                    {
                        // The sensor mode is assigned inside its own block, but the write behaves
                        // exactly like the writes around it.
                        configurationExportBase.SensorConfiguration[allocatedEMGCount].SensorMode = sensorMode;                                       // Sampling Mode
                    }

                    configurationExportBase.SensorConfiguration[allocatedEMGCount].SensorModel = sensorModel;                                       // Model ID
                    // Slots follow this counter, not iConfig. For example, with records Emg, Emg,
                    // Fsw, Emg: records 0 and 1 take slots 0 and 1, and the Fsw record takes low
                    // slot 2 for its IMU data and high slot 36. The counter then becomes 3, so
                    // record 3 takes slot 3.
                    allocatedEMGCount++;
                }

                // A third and any later Fsw record is read but placed in no high slot.
                if (allocatedFSWCount < FSWsNumMax)
                {
                    if (channelType == EmgAndMotionToolsCfgReader.Definitions.ChannelType.Fsw)
                    {
                        // High slots are addressed as EMGsNumMax plus the Fsw counter, giving 36
                        // for the first Fsw record and 37 for the second.
                        configurationExportBase.InstalledEfaChannels[EMGsNumMax + allocatedFSWCount] = installed;                  // Installed
                        configurationExportBase.EnabledEfaChannels[EMGsNumMax + allocatedFSWCount] = enabled;                      // Selected
                        configurationExportBase.EfaChannelName[EMGsNumMax + allocatedFSWCount] = channelName;                  // Channel Name
                        configurationExportBase.EfaChannelScale[EMGsNumMax + allocatedFSWCount] = 1;                       // Real Unit Scale...set fixed 1
                        configurationExportBase.EfaChannelType[EMGsNumMax + allocatedFSWCount] = channelType;            // Channel Type
                        configurationExportBase.EfaChannelSide[EMGsNumMax + allocatedFSWCount] = channelSide;                 // Channel Side
                        configurationExportBase.EfaChannelLineColor[EMGsNumMax + allocatedFSWCount] = channelLineColor;          // Line Color
                        // Fsw channels in the Efa arrays always get unit "V" and full scale 4,
                        // whatever the record holds.
                        configurationExportBase.EfaChannelUnit[EMGsNumMax + allocatedFSWCount] = "V";                  // Channel Unit
                        configurationExportBase.EfaChannelFullScale[EMGsNumMax + allocatedFSWCount] = 4;                   // FS

                        //  accFsw channels
                        configurationExportBase.InstalledAccFswMapChannels[EMGsNumMax + allocatedFSWCount] = installed_fswf;       // Installed
                        // The AccFsw high slot uses the same index as the Efa high slot, with the
                        // same fixed "V" unit and full scale 4.
                        configurationExportBase.EnabledAccFswMapChannels[EMGsNumMax + allocatedFSWCount] = enabled_fswf;           // Selected
                        configurationExportBase.AccFswMapChannelName[EMGsNumMax + allocatedFSWCount] = channelName_fswf;           // Channel Name
                        configurationExportBase.AccFswMapChannelScale[EMGsNumMax + allocatedFSWCount] = 1;                // Real Unit Scale...set fixed 1
                        configurationExportBase.AccFswMapChannelType[EMGsNumMax + allocatedFSWCount] = channelType_fswf;  // Channel Type
                        configurationExportBase.AccFswMapChannelSide[EMGsNumMax + allocatedFSWCount] = channelSide_fswf;      // Channel Side
                        configurationExportBase.AccFswMapChannelLineColor[EMGsNumMax + allocatedFSWCount] = channelLineColor_fswf;          // Line Color
                        configurationExportBase.AccFswMapChannelUnit[EMGsNumMax + allocatedFSWCount] = "V";                  // Channel Unit
                        configurationExportBase.AccFswMapChannelFullScale[EMGsNumMax + allocatedFSWCount] = 4;                   // FS

                        // Installed Sensors
                        configurationExportBase.SensorConfiguration[EMGsNumMax + allocatedFSWCount].AccelerometerFullScale = accFullScale;                                        // Acceleration Full Scale range
                        // The sensor values of an Fsw record are written a second time at its high
                        // slot. Its low-slot copy is also kept when a low slot was free.
                        configurationExportBase.SensorConfiguration[EMGsNumMax + allocatedFSWCount].GyroscopeFullScale = gyrFullScale;                                       // Gyro Full Scale range
                        configurationExportBase.SensorConfiguration[EMGsNumMax + allocatedFSWCount].SensorMode = sensorMode;                                                  // Sampling Mode
                        configurationExportBase.SensorConfiguration[EMGsNumMax + allocatedFSWCount].SensorModel = sensorModel;                                       // Model ID
                        // Only Fsw records advance this counter, so non-Fsw records never touch
                        // slots 36 or 37.
                        allocatedFSWCount++;
                    }
                }
            }   // end of for(iConfig)

            // analog input
            bool EnableAnalogChannel;
            // These locals take the analog input fields one entry at a time.
            ushort sampleRate;
            float sampleRateScale;
            int RealUnitConvert_A;
            int RealUnitConvert_B;
            // There are 18 entries of 1 + 2 + 4 + 4 + 4 = 15 bytes each, 270 bytes in all. Reading
            // them brings the reader to the first analog output table.
            for (int iAnalog = 0; iAnalog < 18; iAnalog++)
            {
                EnableAnalogChannel = cfgFileReader.ReadBoolean();
                sampleRate = cfgFileReader.ReadUInt16();
                sampleRateScale = cfgFileReader.ReadSingle();
                RealUnitConvert_A = cfgFileReader.ReadInt32();
                RealUnitConvert_B = cfgFileReader.ReadInt32();
            }

            // AnalogOutput[0] 最大40
            for (int iEmgImu = 0; iEmgImu < 40; iEmgImu++)
            {
                // Output table row 0 has 40 entries of 10 bytes each: a 2-byte type followed by
                // two 4-byte ints, 400 bytes in all.
                configurationExportBase.AnalogOutputChannelType[0, iEmgImu] = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());      // Analog
                // The sensor number is checked against the low-slot count right after both ints of
                // the entry are read.
                configurationExportBase.AnalogOutputSensorNum[0, iEmgImu] = cfgFileReader.ReadInt32();
                configurationExportBase.AnalogOutputChannelAxis[0, iEmgImu] = cfgFileReader.ReadInt32();

                // A sensor number at or above 36 points past the low slots, so the whole entry is
                // reset to Undefined, 0 and 0. For example, 36 is reset, while 35 is kept as read.
                if (configurationExportBase.AnalogOutputSensorNum[0, iEmgImu] >= EMGsNumMax)
                {
                    configurationExportBase.AnalogOutputChannelType[0, iEmgImu] = EmgAndMotionToolsCfgReader.Definitions.ChannelType.Undefined;             // Analog
                    configurationExportBase.AnalogOutputSensorNum[0, iEmgImu] = 0;
                    configurationExportBase.AnalogOutputChannelAxis[0, iEmgImu] = 0;
                }
            }

            // AnalogOutput[1] 最大40
            for (int iEmgImu = 0; iEmgImu < 40; iEmgImu++)
            {
                // Row 1 has the same 400-byte shape as row 0 and must be read after it.
                configurationExportBase.AnalogOutputChannelType[1, iEmgImu] = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());      // Analog
                configurationExportBase.AnalogOutputSensorNum[1, iEmgImu] = cfgFileReader.ReadInt32();
                configurationExportBase.AnalogOutputChannelAxis[1, iEmgImu] = cfgFileReader.ReadInt32();

                // The same reset applies here: any row 1 entry whose sensor number is 36 or more
                // becomes Undefined, 0 and 0.
                if (configurationExportBase.AnalogOutputSensorNum[1, iEmgImu] >= EMGsNumMax)
                {
                    configurationExportBase.AnalogOutputChannelType[1, iEmgImu] = EmgAndMotionToolsCfgReader.Definitions.ChannelType.Undefined;             // Analog
                    configurationExportBase.AnalogOutputSensorNum[1, iEmgImu] = 0;
                    configurationExportBase.AnalogOutputChannelAxis[1, iEmgImu] = 0;
                }
            }

            // One more 4-byte value is read after the two output tables, leaving the reader just
            // past the end of this layout.
            int writeVal = cfgFileReader.ReadInt32();
        }
    }
}
