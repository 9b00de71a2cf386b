/*
 * Reads one version-12 configuration block from a binary stream into a ConfigurationExportBase,
 * consuming fields in the exact order they were written. It first reads a record count and the
 * capture settings: foot-switch protocol, external trigger, acquisition types, and the A and B
 * foot-switch transducer flags and thresholds. Each record then supplies six channel descriptors
 * and three sensor settings. Non-Fsw records go to slots 0 to 35 and Fsw records to slots 36 and
 * 37 of the shared per-channel arrays. Afterwards it skips a reserved section, reads two banks of
 * analog-output mappings and consumes a trailing integer. Every read happens whether or not its
 * value is kept, so any change to read order or field width shifts all later offsets.
 */
using System;
using System.IO;
using SyvaVik.Common.Helpers;
using EmgAndMotionToolsCfgReader.Helper;
using System.Drawing;
using SyvaVik.Common.Definitions;

namespace EmgAndMotionToolsCfgReader
{
    partial class CfgIo
    {
        /// <summary>
        /// Expects the reader to sit at the start of the version-12 payload, and the target's
        /// arrays to be allocated already. EFA, AccFsw and SensorConfiguration arrays need 38
        /// entries, IMU arrays 36, ImuAgm arrays 108, and the analog-output arrays need a [2, 40]
        /// shape. A stream that ends early makes BinaryReader throw EndOfStreamException, and
        /// whatever was assigned before that point stays on the target.
        /// </summary>
        static void ReadFileVersion_12(BinaryReader cfgFileReader, ConfigurationExportBase configurationExportBase)
        {
            //read
            int MAX_EFA_CHANNEL_NUM_WITHOUT_FSW = 36;
            int MAX_EFA_CHANNEL_NUM_ONLY_FSW = 2;

            // Sets how many channel records follow. With zero, the per-channel arrays are left
            // untouched, but the reserved and analog-output sections are still read.
            uint numberOfRecord = cfgFileReader.ReadUInt32();

            
            // Each enum in this header is stored as a 2-byte ushort and mapped through its helper.
            configurationExportBase.CaptureConfiguration.FootSwProtocol = FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            
            
            // ReadBoolean consumes one byte and ReadInt32 consumes four, so this trigger group
            // takes 6 bytes.
            configurationExportBase.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();            
            configurationExportBase.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();
            configurationExportBase.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();

            configurationExportBase.CaptureConfiguration.EMG_AcqPType = EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqXType = EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqBType = EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            configurationExportBase.CaptureConfiguration.IMU_AcqPType = ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // The stored value is shifted by 5 before conversion, so a stored 0 reaches the helper
            // as 5. The ushort cast wraps, so a stored 65531 becomes 0.
            configurationExportBase.CaptureConfiguration.IMU_AcqXType = ImuAcqXTypeHelper.ConvertUShortToEnum((ushort)(cfgFileReader.ReadUInt16() + 5));
            configurationExportBase.CaptureConfiguration.IMU_AcqBType = ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            configurationExportBase.CaptureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            // Foot switch A stores four 1-byte enabled flags followed by four 8-byte double
            // thresholds, in the order T_A, T_1, T_5, T_T. Foot switch B repeats the same layout.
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

            

            //EMG, Analog
            //IMU
            //F-switch
            UInt32 Num_Of_Channels_Without_Fsw = 0;
            UInt32 Num_Of_Channels_Only_Fsw = 0;

            // Each record has six descriptors in the order EFA, ACC/FSW, IMU, ACC, GYRO, MAG. Each
            // descriptor is a bool installed, a bool enabled, a length-prefixed string, a ushort
            // type, a ushort side and an int32 color, followed by three ushort sensor settings.
            for (UInt32 i = 0; i < numberOfRecord; i++)
            {
                bool installed_channel_efa = cfgFileReader.ReadBoolean();
                bool enabled_channel_efa = cfgFileReader.ReadBoolean();
                // BinaryReader.ReadString reads a 7-bit-encoded length prefix and then that many
                // UTF-8 bytes, so each name has a variable width.
                string channelName_efa = cfgFileReader.ReadString();
                // The EFA channel type read here alone decides which output block the record goes
                // to.
                Definitions.ChannelType channelType_efa = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide channelSide_efa = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // The color is stored as a packed 32-bit ARGB integer.
                Color color_efa = Color.FromArgb(cfgFileReader.ReadInt32());

                bool installed_channel_acc_fsw = cfgFileReader.ReadBoolean();
                bool enabled_channel_acc_fsw = cfgFileReader.ReadBoolean();
                string channelName_acc_fsw = cfgFileReader.ReadString();
                Definitions.ChannelType channelType_acc_fsw = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide channelSide_acc_fsw = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color color_acc_fsw = Color.FromArgb(cfgFileReader.ReadInt32());

                bool installed_channel_imu = cfgFileReader.ReadBoolean();
                bool enabled_channel_imu = cfgFileReader.ReadBoolean();
                string channelName_imu = cfgFileReader.ReadString();
                Definitions.ChannelType channelType_imu = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide channelSide_imu = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color color_imu = Color.FromArgb(cfgFileReader.ReadInt32());

                //ACC Channel
                bool acc_installed_channel_imu = cfgFileReader.ReadBoolean();
                bool acc_enabled_channel_imu = cfgFileReader.ReadBoolean();
                string acc_channelName_imu = cfgFileReader.ReadString();
                Definitions.ChannelType acc_channelType_imu = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide acc_channelSide_imu = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color acc_color_imu = Color.FromArgb(cfgFileReader.ReadInt32());

                //GYRO Channel
                bool gyro_installed_channel_imu = cfgFileReader.ReadBoolean();
                bool gyro_enabled_channel_imu = cfgFileReader.ReadBoolean();
                string gyro_channelName_imu = cfgFileReader.ReadString();
                Definitions.ChannelType gyro_channelType_imu = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide gyro_channelSide_imu = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color gyro_color_imu = Color.FromArgb(cfgFileReader.ReadInt32());

                //MAG Channel
                bool mag_installed_channel_imu = cfgFileReader.ReadBoolean();
                bool mag_enabled_channel_imu = cfgFileReader.ReadBoolean();
                string mag_channelName_imu = cfgFileReader.ReadString();
                Definitions.ChannelType mag_channelType_imu = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide mag_channelSide_imu = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color mag_color_imu = Color.FromArgb(cfgFileReader.ReadInt32());


                // The three sensor settings are read for every record, even one that is later
                // dropped, so that the next record starts at the right offset.
                AccelerometerFullScale accelerometerFullScale = AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                GyroscopeFullScale gyroscopeFullScale = GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SyvaVik.Common.Definitions.SensorMode sensorMode = Helper.SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

                // Once 36 records have taken slots here, further non-Fsw records are read and
                // discarded. An Fsw record still passes this test: its IMU, AGM and sensor
                // settings are stored at the cursor and the cursor advances, but the EFA and
                // AccFsw entries at that index keep their previous values. For example, records
                // Emg, Fsw, Emg fill EFA slots 0 and 2, and IMU slots 0, 1 and 2.
                if (Num_Of_Channels_Without_Fsw < MAX_EFA_CHANNEL_NUM_WITHOUT_FSW)
                {
                    if (channelType_efa != Definitions.ChannelType.Fsw) //FSW가 아닌 경우만 
                    {
                        configurationExportBase.InstalledEfaChannels[Num_Of_Channels_Without_Fsw] = installed_channel_efa;
                        configurationExportBase.EnabledEfaChannels[Num_Of_Channels_Without_Fsw] = enabled_channel_efa;
                        configurationExportBase.EfaChannelName[Num_Of_Channels_Without_Fsw] = channelName_efa;
                        // The scale is always written as 1 and is not taken from the file.
                        configurationExportBase.EfaChannelScale[Num_Of_Channels_Without_Fsw] = 1.0f;  //fix to 1
                        configurationExportBase.EfaChannelType[Num_Of_Channels_Without_Fsw] = channelType_efa;
                        configurationExportBase.EfaChannelSide[Num_Of_Channels_Without_Fsw] = channelSide_efa;
                        configurationExportBase.EfaChannelLineColor[Num_Of_Channels_Without_Fsw] = color_efa;
                        // Only Emg and Analog get a unit and full scale here. Any other non-Fsw
                        // type leaves the EfaChannelUnit and EfaChannelFullScale entries at that
                        // slot unchanged.
                        switch (channelType_efa)
                        {
                            case Definitions.ChannelType.Emg:
                                configurationExportBase.EfaChannelUnit[Num_Of_Channels_Without_Fsw] = "μV";
                                // EMG full scale comes from a shared constant in microvolts,
                                // matching the μV unit.
                                configurationExportBase.EfaChannelFullScale[Num_Of_Channels_Without_Fsw] = SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;//Max range
                                break;
                            case Definitions.ChannelType.Analog:
                                configurationExportBase.EfaChannelUnit[Num_Of_Channels_Without_Fsw] = "V";
                                // Analog channels are given a fixed 3.3 V full scale.
                                configurationExportBase.EfaChannelFullScale[Num_Of_Channels_Without_Fsw] = 3.3f;//Max range
                                break;
                            default:
                                break;
                        }


                        // The ACC/FSW descriptor shares the EFA slot index, so its data is written
                        // only when the EFA channel is not Fsw.
                        configurationExportBase.InstalledAccFswMapChannels[Num_Of_Channels_Without_Fsw] = installed_channel_acc_fsw;
                        configurationExportBase.EnabledAccFswMapChannels[Num_Of_Channels_Without_Fsw] = enabled_channel_acc_fsw;
                        configurationExportBase.AccFswMapChannelName[Num_Of_Channels_Without_Fsw] = channelName_acc_fsw;
                        configurationExportBase.AccFswMapChannelScale[Num_Of_Channels_Without_Fsw] = 1.0f; ////fix to 1
                        configurationExportBase.AccFswMapChannelType[Num_Of_Channels_Without_Fsw] = channelType_acc_fsw;
                        configurationExportBase.AccFswMapChannelSide[Num_Of_Channels_Without_Fsw] = channelSide_acc_fsw;
                        configurationExportBase.AccFswMapChannelLineColor[Num_Of_Channels_Without_Fsw] = color_acc_fsw;
                        configurationExportBase.AccFswMapChannelUnit[Num_Of_Channels_Without_Fsw] = "g";
                        // The full scale is the record's accelerometer enum converted back to its
                        // numeric ushort form, in units of g.
                        configurationExportBase.AccFswMapChannelFullScale[Num_Of_Channels_Without_Fsw] = AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale);//Max range
                    }

                    // IMU channels take the cursor slot for every accepted record, Fsw or not.
                    configurationExportBase.InstalledImuChannels[Num_Of_Channels_Without_Fsw] = installed_channel_imu;
                    configurationExportBase.EnabledImuChannels[Num_Of_Channels_Without_Fsw] = enabled_channel_imu;
                    configurationExportBase.ImuChannelName[Num_Of_Channels_Without_Fsw] = channelName_imu;
                    configurationExportBase.ImuChannelUnit[Num_Of_Channels_Without_Fsw] = "";
                    configurationExportBase.ImuChannelScale[Num_Of_Channels_Without_Fsw] = 1.0f; //fix to 1
                    configurationExportBase.ImuChannelType[Num_Of_Channels_Without_Fsw] = channelType_imu;
                    configurationExportBase.ImuChannelSide[Num_Of_Channels_Without_Fsw] = channelSide_imu;
                    configurationExportBase.ImuChannelLineColor[Num_Of_Channels_Without_Fsw] = color_imu;
                    // IMU full scale is fixed at 1 and does not depend on the sensor settings.
                    configurationExportBase.ImuChannelFullScale[Num_Of_Channels_Without_Fsw] = 1.0f; //no use

                    // ImuAgm arrays hold three entries per sensor: 3n for the accelerometer, 3n+1
                    // for the gyroscope and 3n+2 for the magnetometer. For cursor 4 the entries
                    // are 12, 13 and 14. For the last cursor, 35, they are 105 to 107.
                    configurationExportBase.InstalledImuAgmChannels[(3 * Num_Of_Channels_Without_Fsw) + 0] = acc_installed_channel_imu;
                    configurationExportBase.EnabledImuAgmChannels[(3 * Num_Of_Channels_Without_Fsw) + 0] = acc_enabled_channel_imu;
                    configurationExportBase.ImuAgmChannelName[(3 * Num_Of_Channels_Without_Fsw) + 0] = acc_channelName_imu;
                    configurationExportBase.ImuAgmChannelUnit[(3 * Num_Of_Channels_Without_Fsw) + 0] = "g";
                    configurationExportBase.ImuAgmChannelScale[(3 * Num_Of_Channels_Without_Fsw) + 0] = 1.0f; //fix to 1
                    configurationExportBase.ImuAgmChannelType[(3 * Num_Of_Channels_Without_Fsw) + 0] = acc_channelType_imu;
                    configurationExportBase.ImuAgmChannelSide[(3 * Num_Of_Channels_Without_Fsw) + 0] = acc_channelSide_imu;
                    configurationExportBase.ImuAgmChannelLineColor[(3 * Num_Of_Channels_Without_Fsw) + 0] = acc_color_imu;
                    // Accelerometer full scale is the numeric value of the record's accelerometer
                    // enum.
                    configurationExportBase.ImuAgmChannelFullScale[(3 * Num_Of_Channels_Without_Fsw) + 0] = AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale);//Max range

                    configurationExportBase.InstalledImuAgmChannels[(3 * Num_Of_Channels_Without_Fsw) + 1] = gyro_installed_channel_imu;
                    configurationExportBase.EnabledImuAgmChannels[(3 * Num_Of_Channels_Without_Fsw) + 1] = gyro_enabled_channel_imu;
                    configurationExportBase.ImuAgmChannelName[(3 * Num_Of_Channels_Without_Fsw) + 1] = gyro_channelName_imu;
                    configurationExportBase.ImuAgmChannelUnit[(3 * Num_Of_Channels_Without_Fsw) + 1] = "D/s";
                    configurationExportBase.ImuAgmChannelScale[(3 * Num_Of_Channels_Without_Fsw) + 1] = 1.0f; //fix to 1
                    configurationExportBase.ImuAgmChannelType[(3 * Num_Of_Channels_Without_Fsw) + 1] = gyro_channelType_imu;
                    configurationExportBase.ImuAgmChannelSide[(3 * Num_Of_Channels_Without_Fsw) + 1] = gyro_channelSide_imu;
                    configurationExportBase.ImuAgmChannelLineColor[(3 * Num_Of_Channels_Without_Fsw) + 1] = gyro_color_imu;
                    // Gyroscope full scale comes from the record's gyroscope enum, in the D/s unit
                    // set above.
                    configurationExportBase.ImuAgmChannelFullScale[(3 * Num_Of_Channels_Without_Fsw) + 1] = GyroscopeFullScaleHelper.ConvertEnumToUShort(gyroscopeFullScale);//Max range


                    configurationExportBase.InstalledImuAgmChannels[(3 * Num_Of_Channels_Without_Fsw) + 2] = mag_installed_channel_imu;
                    configurationExportBase.EnabledImuAgmChannels[(3 * Num_Of_Channels_Without_Fsw) + 2] = mag_enabled_channel_imu;
                    configurationExportBase.ImuAgmChannelName[(3 * Num_Of_Channels_Without_Fsw) + 2] = mag_channelName_imu;
                    configurationExportBase.ImuAgmChannelUnit[(3 * Num_Of_Channels_Without_Fsw) + 2] = "μT";
                    configurationExportBase.ImuAgmChannelScale[(3 * Num_Of_Channels_Without_Fsw) + 2] = 1.0f; //fix to 1
                    configurationExportBase.ImuAgmChannelType[(3 * Num_Of_Channels_Without_Fsw) + 2] = mag_channelType_imu;
                    configurationExportBase.ImuAgmChannelSide[(3 * Num_Of_Channels_Without_Fsw) + 2] = mag_channelSide_imu;
                    configurationExportBase.ImuAgmChannelLineColor[(3 * Num_Of_Channels_Without_Fsw) + 2] = mag_color_imu;
                    // Magnetometer full scale is a fixed 4900 μT and is not read from the file.
                    configurationExportBase.ImuAgmChannelFullScale[(3 * Num_Of_Channels_Without_Fsw) + 2] = 4900.0f; //mag, fixed

                    // Sensor settings are stored at the same cursor slot as the IMU data, so
                    // SensorConfiguration index n describes IMU channel n.
                    configurationExportBase.SensorConfiguration[Num_Of_Channels_Without_Fsw].AccelerometerFullScale = accelerometerFullScale;
                    configurationExportBase.SensorConfiguration[Num_Of_Channels_Without_Fsw].GyroscopeFullScale = gyroscopeFullScale;
                        configurationExportBase.SensorConfiguration[Num_Of_Channels_Without_Fsw].SensorMode = sensorMode;
                    Num_Of_Channels_Without_Fsw++;
                }

                // This test is independent of the block above. An Fsw record read while the first
                // cursor is below 36 is written both there and here. Only the first two Fsw
                // records land, at indices 36 and 37, and later ones are dropped.
                if ((Num_Of_Channels_Only_Fsw < MAX_EFA_CHANNEL_NUM_ONLY_FSW) && (channelType_efa == Definitions.ChannelType.Fsw)) //FSW인 경우만
                {
                    configurationExportBase.InstalledEfaChannels[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = installed_channel_efa;
                    configurationExportBase.EnabledEfaChannels[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = enabled_channel_efa;
                    configurationExportBase.EfaChannelName[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = channelName_efa;
                    configurationExportBase.EfaChannelScale[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = 1.0f;  //fix to 1
                    configurationExportBase.EfaChannelType[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = channelType_efa;
                    configurationExportBase.EfaChannelSide[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = channelSide_efa;
                    configurationExportBase.EfaChannelLineColor[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = color_efa;
                    // Fsw channels always get the V unit and a fixed 4.0 full scale in both the
                    // EFA and the AccFsw arrays.
                    configurationExportBase.EfaChannelUnit[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = "V";
                    configurationExportBase.EfaChannelFullScale[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = 4.0f;//Max range

                    configurationExportBase.InstalledAccFswMapChannels[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = installed_channel_acc_fsw;
                    configurationExportBase.EnabledAccFswMapChannels[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = enabled_channel_acc_fsw;
                    configurationExportBase.AccFswMapChannelName[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = channelName_acc_fsw;
                    configurationExportBase.AccFswMapChannelScale[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = 1.0f; ////fix to 1
                    configurationExportBase.AccFswMapChannelType[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = channelType_acc_fsw;
                    configurationExportBase.AccFswMapChannelSide[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = channelSide_acc_fsw;
                    configurationExportBase.AccFswMapChannelLineColor[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = color_acc_fsw;
                    // Here the AccFsw entry copies the record's ACC/FSW descriptor but swaps the g
                    // unit for V, matching the EFA entry at the same index.
                    configurationExportBase.AccFswMapChannelUnit[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = "V";
                    configurationExportBase.AccFswMapChannelFullScale[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw] = 4.0f; //Max range

                    // These writes reach index 37, so SensorConfiguration must be sized for the
                    // Fsw slots as well as the 36 IMU slots.
                    configurationExportBase.SensorConfiguration[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw].AccelerometerFullScale = accelerometerFullScale;
                    configurationExportBase.SensorConfiguration[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw].GyroscopeFullScale = gyroscopeFullScale;
                    configurationExportBase.SensorConfiguration[MAX_EFA_CHANNEL_NUM_WITHOUT_FSW + Num_Of_Channels_Only_Fsw].SensorMode = sensorMode;
                    Num_Of_Channels_Only_Fsw++;
                }
            }
            


            //reserved...
            for (int i = 0; i < 18; ++i)
            {
                cfgFileReader.ReadBoolean();
                cfgFileReader.ReadUInt16();
                cfgFileReader.ReadSingle();

                cfgFileReader.ReadInt32();
                cfgFileReader.ReadInt32();
            }

            for (int i = 0; i < 40; ++i)
            {
                // Bank 0 holds 40 analog-output mappings, each 10 bytes: a ushort channel type, an
                // int32 sensor number and an int32 axis.
                configurationExportBase.AnalogOutputChannelType[0, i] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configurationExportBase.AnalogOutputSensorNum[0, i] = cfgFileReader.ReadInt32();
                configurationExportBase.AnalogOutputChannelAxis[0, i] = cfgFileReader.ReadInt32();

                // A sensor number at or above 36 points past the non-Fsw slots, so the whole
                // mapping is reset to Undefined, 0 and 0. For example, a stored sensor number of
                // 36 becomes 0.
                if (configurationExportBase.AnalogOutputSensorNum[0, i] >= MAX_EFA_CHANNEL_NUM_WITHOUT_FSW)
                {
                    configurationExportBase.AnalogOutputChannelType[0, i] = Definitions.ChannelType.Undefined;
                    configurationExportBase.AnalogOutputSensorNum[0, i] = 0;
                    configurationExportBase.AnalogOutputChannelAxis[0, i] = 0;
                }

            }

            for (int i = 0; i < 40; ++i)
            {
                // Bank 1 uses the same 10-byte layout and the same reset rule, and it always
                // follows all 40 entries of bank 0.
                configurationExportBase.AnalogOutputChannelType[1, i] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configurationExportBase.AnalogOutputSensorNum[1, i] = cfgFileReader.ReadInt32();
                configurationExportBase.AnalogOutputChannelAxis[1, i] = cfgFileReader.ReadInt32();

                if (configurationExportBase.AnalogOutputSensorNum[1, i] >= MAX_EFA_CHANNEL_NUM_WITHOUT_FSW)
                {
                    configurationExportBase.AnalogOutputChannelType[1, i] = Definitions.ChannelType.Undefined;
                    configurationExportBase.AnalogOutputSensorNum[1, i] = 0;
                    configurationExportBase.AnalogOutputChannelAxis[1, i] = 0;
                }
            }

            // The final int32 is read and ignored, which leaves the reader positioned just past
            // the version-12 block.
            int dummy = cfgFileReader.ReadInt32();

        }

    }

}
