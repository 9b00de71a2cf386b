/*
 * Reads the version-17 layout of a binary configuration file into a ConfigurationExportBase,
 * taking every field from the reader's current position in one fixed order. Capture settings come
 * first, then a file-declared number of per-channel records that are repacked into fixed-size
 * arrays, then a skipped pass-through block, two banks of analog output mappings, insoles, plain
 * analog channels and HD-sEMG channels. Many fields are read only to advance the stream, because
 * the layout has no offsets and every later read depends on consuming exactly the right number of
 * bytes before it. The configuration's arrays must already exist and be large enough for the
 * highest index written here.
 */
using System.IO;
using SyvaVik.Common.Definitions;
using EmgAndMotionToolsCfgReader.Definitions;
using EmgAndMotionToolsCfgReader.Helper;
using SyvaVik.Common.Helpers;
using System.Drawing;

namespace EmgAndMotionToolsCfgReader
{
    internal partial class CfgIo
    {
        #region Configuration File: load
        /// <summary>
        /// Fills the configuration from a reader positioned at the start of the version-17 body.
        /// Each read advances the stream, so reordering, adding or removing any read shifts every
        /// field after it. The method neither checks a version number nor stops early; a short
        /// stream ends in the exception BinaryReader throws at end of stream.
        /// </summary>
        private static void ReadFileVersion_17(BinaryReader cfgFileReader, ConfigurationExportBase configuration)
        {
            // Size of the compact region for non-footswitch channels; footswitch channels are
            // stored after it, at indexes 36 and 37. The EFA, AccFswMap and SensorConfiguration
            // arrays therefore need at least 38 entries, and the ImuAgm arrays at least 108 (3 ×
            // 36).
            int maxEmgAndImuChannels = 36;
            // Only this many footswitch records are kept; later ones are read and dropped.
            int maxFswChannels = 2;

            // Number of per-channel records that follow; the loop consumes this many whatever is
            // later kept, and zero leaves every channel array untouched.
            uint maxChannels = cfgFileReader.ReadUInt32();

            // The capture settings below follow the file's field order exactly; each enum arrives
            // as a 16-bit value passed through its helper.
            configuration.CaptureConfiguration.FootSwProtocol = FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            configuration.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();
            configuration.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.ExternalEventActiveLevel = cfgFileReader.ReadInt32();
            configuration.CaptureConfiguration.EMG_AcqPType = EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.EMG_AcqXType = EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.EMG_AcqBType = EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.IMU_AcqPType = ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.IMU_AcqXType = ImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.IMU_AcqBType = ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_BtAcqType = InsoleBtAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_RfAcqType = InsoleRfAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // The HD-sEMG acquisition type is read and converted but not stored; the read keeps
            // the two bytes of the layout consumed.
            HDsEmgAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16()); //HDsEmg_AcqType
            configuration.CaptureConfiguration.Analog_AcqType = AnalogAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            // Footswitch A has four transducers, each with a one-byte enable flag followed, as a
            // group, by four 8-byte thresholds; footswitch B repeats the same 36-byte pattern.
            configuration.CaptureConfiguration.FootSwATransducerEnabled.T_A = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.FootSwATransducerEnabled.T_1 = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.FootSwATransducerEnabled.T_5 = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.FootSwATransducerEnabled.T_T = cfgFileReader.ReadBoolean();

            configuration.CaptureConfiguration.FootSwATransducerThreshold.T_A = cfgFileReader.ReadDouble();
            configuration.CaptureConfiguration.FootSwATransducerThreshold.T_1 = cfgFileReader.ReadDouble();
            configuration.CaptureConfiguration.FootSwATransducerThreshold.T_5 = cfgFileReader.ReadDouble();
            configuration.CaptureConfiguration.FootSwATransducerThreshold.T_T = cfgFileReader.ReadDouble();

            configuration.CaptureConfiguration.FootSwBTransducerEnabled.T_A = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.FootSwBTransducerEnabled.T_1 = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.FootSwBTransducerEnabled.T_5 = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.FootSwBTransducerEnabled.T_T = cfgFileReader.ReadBoolean();

            configuration.CaptureConfiguration.FootSwBTransducerThreshold.T_A = cfgFileReader.ReadDouble();
            configuration.CaptureConfiguration.FootSwBTransducerThreshold.T_1 = cfgFileReader.ReadDouble();
            configuration.CaptureConfiguration.FootSwBTransducerThreshold.T_5 = cfgFileReader.ReadDouble();
            configuration.CaptureConfiguration.FootSwBTransducerThreshold.T_T = cfgFileReader.ReadDouble();

            // These fields are part of the layout but not exported; the ReadString calls consume a
            // length prefix plus that many bytes, so their size varies with content.
            cfgFileReader.ReadUInt16();//currentOutputSignal
            cfgFileReader.ReadBoolean();//localInputUSB
            cfgFileReader.ReadString();//localInputSignal
            cfgFileReader.ReadUInt16();//localInput2ActiveTime
            cfgFileReader.ReadInt32();//secondaryDeviceNumber
            cfgFileReader.ReadString();//videoInputDevice
            cfgFileReader.ReadString();//videoFormat

            // Two consecutive 32-bit integers are consumed here; neither value reaches the
            // configuration.
            int videoFormatFrameRate = cfgFileReader.ReadInt32();
            videoFormatFrameRate = cfgFileReader.ReadInt32();

            // More discarded settings; their types fix how many bytes are skipped (2, 2, 1, 1, 4,
            // 1).
            cfgFileReader.ReadUInt16(); //videoOutputSignal
            cfgFileReader.ReadUInt16(); //videoStopOutputSignal
            cfgFileReader.ReadBoolean(); //videoStopOutputLevel
            cfgFileReader.ReadBoolean(); //useServerClock
            cfgFileReader.ReadInt32(); //FootSwNumberOfRetriggers
            cfgFileReader.ReadBoolean(); //AutoTriggerStopDisabled

            // anaAnalogCount is the next free slot in the compact region (0 to 35) and
            // anaLinearCount the next footswitch slot (0 or 1, stored at 36 plus it). They advance
            // only when a record is stored, so slots are packed regardless of the record's
            // position in the file.
            byte anaAnalogCount = 0, anaLinearCount = 0;

            // Each record is six sub-channel blocks (EFA, AccFswMap, IMU and three AGM), each laid
            // out as installed flag, enabled flag, name, type, side and ARGB colour, followed by
            // the sensor settings. Everything is read before deciding where to store it, so the
            // stream always advances by a whole record even when the record is dropped.
            for (int i = 0; i < maxChannels; i++)
            {
                #region EMG
                bool installedEfa = cfgFileReader.ReadBoolean();
                bool enabledEfa = cfgFileReader.ReadBoolean();
                string efaName = cfgFileReader.ReadString();
                ChannelType efaType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide efaSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // The 32-bit value is taken as a packed ARGB colour.
                var efaLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                #endregion

                #region Acc Fsw Map
                // Same six-field shape as the EFA block; stored beside EFA data for non-footswitch
                // records and as a footswitch slot otherwise.
                bool installedAccFswMap = cfgFileReader.ReadBoolean();
                bool enabledAccFswMap = cfgFileReader.ReadBoolean();
                string AccFswMapName = cfgFileReader.ReadString();
                ChannelType AccFswMapType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide AccFswMapSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var AccFswMapLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                #endregion

                #region Motion: IMU/AHRS
                bool installedImu = cfgFileReader.ReadBoolean();
                bool enabledImu = cfgFileReader.ReadBoolean();
                string ImuName = cfgFileReader.ReadString();
                ChannelType ImuType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide ImuSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                #endregion

                #region IMU-AGM
                // The three AGM blocks are accelerometer, gyroscope and magnetometer in that
                // order, matching the triplet layout used when storing them.
                bool installedAgm_Acc = cfgFileReader.ReadBoolean();
                bool enabledAgm_Acc = cfgFileReader.ReadBoolean();
                string Agm_AccName = cfgFileReader.ReadString();
                ChannelType Agm_AccType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide Agm_AccSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var Agm_AccLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                bool installedAgm_G = cfgFileReader.ReadBoolean();
                bool enabledAgm_G = cfgFileReader.ReadBoolean();
                string Agm_GName = cfgFileReader.ReadString();
                ChannelType Agm_GType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide Agm_GSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var Agm_GLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                bool installedAgm_M = cfgFileReader.ReadBoolean();
                bool enabledAgm_M = cfgFileReader.ReadBoolean();
                string Agm_MName = cfgFileReader.ReadString();
                ChannelType Agm_MType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide Agm_MSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var Agm_MLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                #endregion

                // Sensor settings shared by all sub-channels of the record; the accelerometer and
                // gyroscope ranges also supply the full scales written below.
                var accelerometerFullScale = AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var gyroscopeFullScale = GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var sensorMode = SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // The sensor model is stored in a single byte, unlike the 16-bit enums around it.
                var sensorModel = SensorModelHelper.FromByteToSensorModel(cfgFileReader.ReadByte());
                // Read to keep the stream aligned; the value is not stored.
                float tempSensitivity = cfgFileReader.ReadSingle();

                #region EMG-IMU
                // Records are stored in the compact region only while it has room; once 36 slots
                // are filled, non-footswitch records are read and dropped, while footswitch
                // records can still reach the footswitch slots below.
                if (anaAnalogCount < maxEmgAndImuChannels)
                {
                    // A footswitch record still takes a compact slot: its EFA and AccFswMap
                    // entries at that index are left as they were, while the IMU, AGM and sensor
                    // settings below are written there. For example, if record 5 is the first
                    // footswitch, slot 5 gets only IMU data and its EFA data goes to index 36.
                    if (efaType != ChannelType.Fsw)
                    {
                        configuration.InstalledEfaChannels[anaAnalogCount] = installedEfa;
                        configuration.EnabledEfaChannels[anaAnalogCount] = enabledEfa;
                        configuration.EfaChannelName[anaAnalogCount] = efaName; ;
                        configuration.EfaChannelScale[anaAnalogCount] = 1f;
                        configuration.EfaChannelType[anaAnalogCount] = efaType;
                        configuration.EfaChannelSide[anaAnalogCount] = efaSide;
                        configuration.EfaChannelLineColor[anaAnalogCount] = efaLineColor;
                        // Unit and full scale are set only for Emg and Analog types; any other
                        // non-footswitch type leaves whatever those two arrays already held at
                        // this index.
                        switch (efaType)
                        {
                            case ChannelType.Emg:
                                configuration.EfaChannelUnit[anaAnalogCount] = "μV";
                                // EMG full scale comes from the shared constant, in microvolts to
                                // match the unit.
                                configuration.EfaChannelFullScale[anaAnalogCount] = SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;
                                break;
                            case ChannelType.Analog:
                                configuration.EfaChannelUnit[anaAnalogCount] = "V";
                                // Analog channels get a fixed 3.3 V full scale, not a value from
                                // the file.
                                configuration.EfaChannelFullScale[anaAnalogCount] = 3.3f;
                                break;
                        }
                        configuration.InstalledAccFswMapChannels[anaAnalogCount] = installedAccFswMap;
                        configuration.EnabledAccFswMapChannels[anaAnalogCount] = enabledAccFswMap;
                        configuration.AccFswMapChannelName[anaAnalogCount] = AccFswMapName; ;
                        configuration.AccFswMapChannelScale[anaAnalogCount] = 1;
                        configuration.AccFswMapChannelType[anaAnalogCount] = AccFswMapType;
                        configuration.AccFswMapChannelSide[anaAnalogCount] = AccFswMapSide;
                        configuration.AccFswMapChannelLineColor[anaAnalogCount] = AccFswMapLineColor;
                        configuration.AccFswMapChannelUnit[anaAnalogCount] = "g";
                        // The full scale is the 16-bit number the helper maps the accelerometer
                        // range to, paired with the g unit above.
                        configuration.AccFswMapChannelFullScale[anaAnalogCount] = AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale);
                    }
                    
                    {/* IMU/AHRS */
                        // IMU data is written for every stored slot, footswitch or not. The three
                        // AGM sub-channels of slot n go to 3n, 3n+1 and 3n+2 (accelerometer,
                        // gyroscope, magnetometer), so slot 4 fills indexes 12, 13 and 14.
                        configuration.InstalledImuChannels[anaAnalogCount] = installedImu;
                        configuration.EnabledImuChannels[anaAnalogCount] = enabledImu;
                        configuration.ImuChannelName[anaAnalogCount] = ImuName;
                        configuration.ImuChannelUnit[anaAnalogCount] = "";
                        configuration.ImuChannelScale[anaAnalogCount] = 1f;
                        configuration.ImuChannelType[anaAnalogCount] = ImuType;
                        configuration.ImuChannelSide[anaAnalogCount] = ImuSide;
                        configuration.ImuChannelLineColor[anaAnalogCount] = ImuLineColor;
                        configuration.ImuChannelFullScale[anaAnalogCount] = 1f;

                        /* Acc */
                        configuration.InstalledImuAgmChannels[3 * anaAnalogCount] = installedAgm_Acc;
                        configuration.EnabledImuAgmChannels[3 * anaAnalogCount] = enabledAgm_Acc;
                        configuration.ImuAgmChannelName[3 * anaAnalogCount] = Agm_AccName;
                        configuration.ImuAgmChannelUnit[3 * anaAnalogCount] = "g";
                        configuration.ImuAgmChannelScale[3 * anaAnalogCount] = 1f;
                        configuration.ImuAgmChannelType[3 * anaAnalogCount] = Agm_AccType;
                        configuration.ImuAgmChannelSide[3 * anaAnalogCount] = Agm_AccSide;
                        configuration.ImuAgmChannelLineColor[3 * anaAnalogCount] = Agm_AccLineColor;
                        // Accelerometer full scale is derived from the record's range setting, the
                        // same value used for the AccFswMap channel.
                        configuration.ImuAgmChannelFullScale[3 * anaAnalogCount] = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale);


                        /* Gyr */
                        configuration.InstalledImuAgmChannels[3 * anaAnalogCount + 1] = installedAgm_G;
                        configuration.EnabledImuAgmChannels[3 * anaAnalogCount + 1] = enabledAgm_G;
                        configuration.ImuAgmChannelName[3 * anaAnalogCount + 1] = Agm_GName;
                        // "D/s" is the unit string used throughout for gyroscope channels,
                        // including the insole AGM channels below.
                        configuration.ImuAgmChannelUnit[3 * anaAnalogCount + 1] = "D/s";
                        configuration.ImuAgmChannelScale[3 * anaAnalogCount + 1] = 1f;
                        configuration.ImuAgmChannelType[3 * anaAnalogCount + 1] = Agm_GType;
                        configuration.ImuAgmChannelSide[3 * anaAnalogCount + 1] = Agm_GSide;
                        configuration.ImuAgmChannelLineColor[3 * anaAnalogCount + 1] = Agm_GLineColor;
                        // Gyroscope full scale is derived from the record's gyroscope range
                        // setting.
                        configuration.ImuAgmChannelFullScale[3 * anaAnalogCount + 1] = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertEnumToUShort(gyroscopeFullScale);

                        /* Mag */
                        configuration.InstalledImuAgmChannels[3 * anaAnalogCount + 2] = installedAgm_M;
                        configuration.EnabledImuAgmChannels[3 * anaAnalogCount + 2] = enabledAgm_M;
                        configuration.ImuAgmChannelName[3 * anaAnalogCount + 2] = Agm_MName;
                        configuration.ImuAgmChannelUnit[3 * anaAnalogCount + 2] = "μT";
                        configuration.ImuAgmChannelScale[3 * anaAnalogCount + 2] = 1f;
                        configuration.ImuAgmChannelType[3 * anaAnalogCount + 2] = Agm_MType;
                        configuration.ImuAgmChannelSide[3 * anaAnalogCount + 2] = Agm_MSide;
                        configuration.ImuAgmChannelLineColor[3 * anaAnalogCount + 2] = Agm_MLineColor;
                        // The magnetometer has no range setting in the record; its full scale is
                        // fixed at 4900 in μT, the same value the insole magnetometer gets.
                        configuration.ImuAgmChannelFullScale[3 * anaAnalogCount + 2] = 4900f;
                        
                        // Sensor settings go to the same slot as the IMU data; the
                        // SensorConfiguration array needs an element at every slot written here.
                        configuration.SensorConfiguration[anaAnalogCount].AccelerometerFullScale = accelerometerFullScale;
                        configuration.SensorConfiguration[anaAnalogCount].GyroscopeFullScale = gyroscopeFullScale;
                        {
                            configuration.SensorConfiguration[anaAnalogCount].SensorMode = sensorMode;
                        }
                        configuration.SensorConfiguration[anaAnalogCount].SensorModel = sensorModel;
                    }

                    // Advances for every stored record, footswitch included, so compact slots stay
                    // aligned with the IMU and sensor data just written.
                    anaAnalogCount++;
                }

                // The first two footswitch records go after the compact region, at 36 and 37; a
                // third or later one is read but not stored. This check is independent of the one
                // above, so a footswitch record can be stored in both regions.
                if (anaLinearCount < maxFswChannels && efaType == ChannelType.Fsw)
                {
                    configuration.InstalledEfaChannels[maxEmgAndImuChannels + anaLinearCount] = installedEfa;
                    configuration.EnabledEfaChannels[maxEmgAndImuChannels + anaLinearCount] = enabledEfa;
                    configuration.EfaChannelName[maxEmgAndImuChannels + anaLinearCount] = efaName;
                    configuration.EfaChannelScale[maxEmgAndImuChannels + anaLinearCount] = 1f;
                    configuration.EfaChannelType[maxEmgAndImuChannels + anaLinearCount] = efaType;
                    configuration.EfaChannelSide[maxEmgAndImuChannels + anaLinearCount] = efaSide;
                    configuration.EfaChannelLineColor[maxEmgAndImuChannels + anaLinearCount] = efaLineColor;
                    configuration.EfaChannelUnit[maxEmgAndImuChannels + anaLinearCount] = "V";
                    // Footswitch channels get a fixed volt unit and a full scale of 4, ignoring
                    // the sensor ranges.
                    configuration.EfaChannelFullScale[maxEmgAndImuChannels + anaLinearCount] = 4f;

                    configuration.InstalledAccFswMapChannels[maxEmgAndImuChannels + anaLinearCount] = installedAccFswMap;
                    configuration.EnabledAccFswMapChannels[maxEmgAndImuChannels + anaLinearCount] = enabledAccFswMap;
                    configuration.AccFswMapChannelName[maxEmgAndImuChannels + anaLinearCount] = AccFswMapName;
                    configuration.AccFswMapChannelScale[maxEmgAndImuChannels + anaLinearCount] = 1f;
                    configuration.AccFswMapChannelType[maxEmgAndImuChannels + anaLinearCount] = AccFswMapType;
                    configuration.AccFswMapChannelSide[maxEmgAndImuChannels + anaLinearCount] = AccFswMapSide;
                    configuration.AccFswMapChannelLineColor[maxEmgAndImuChannels + anaLinearCount] = AccFswMapLineColor;
                    // The AccFswMap entry of a footswitch slot uses the same volt unit and full
                    // scale as its EFA entry, not the g unit used in the compact region.
                    configuration.AccFswMapChannelUnit[maxEmgAndImuChannels + anaLinearCount] = "V";
                    configuration.AccFswMapChannelFullScale[maxEmgAndImuChannels + anaLinearCount] = 4f;

                    // Footswitch slots also carry the record's sensor settings, which is why
                    // SensorConfiguration needs entries up to index 37.
                    configuration.SensorConfiguration[maxEmgAndImuChannels + anaLinearCount].AccelerometerFullScale = accelerometerFullScale;
                    configuration.SensorConfiguration[maxEmgAndImuChannels + anaLinearCount].GyroscopeFullScale = gyroscopeFullScale;
                    configuration.SensorConfiguration[maxEmgAndImuChannels + anaLinearCount].SensorMode = sensorMode;
                    configuration.SensorConfiguration[maxEmgAndImuChannels + anaLinearCount].SensorModel = sensorModel;

                    anaLinearCount++;
                }
                #endregion
            }


            // Eighteen pass-through records of bool, ushort, float, int, int and bool (16 bytes
            // each, 288 bytes in all) are consumed and discarded.
            int maxPassThroughEfaChannels = 18;
            for (int count = 0; count < maxPassThroughEfaChannels; ++count)
            {
                cfgFileReader.ReadBoolean();
                cfgFileReader.ReadUInt16();
                cfgFileReader.ReadSingle();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadBoolean();
            }


            // Two banks of 40 output mappings follow, stored under the first index 0 and 1; each
            // mapping is a 16-bit channel type, a 32-bit sensor number and a 32-bit axis (10
            // bytes).
            int maxAnalogOutputs = 40;
            for (int count = 0; count < maxAnalogOutputs; ++count)
            {
                configuration.AnalogOutputChannelType[0, count] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[0, count] = cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[0, count] = cfgFileReader.ReadInt32();

                // A mapping that names a sensor at or beyond the compact region is reset to
                // Undefined with sensor and axis 0; for example, sensor number 36 is cleared while
                // 35 is kept. The whole mapping has already been read, so the stream stays
                // aligned.
                if (configuration.AnalogOutputSensorNum[0, count] >= maxEmgAndImuChannels)
                {
                    configuration.AnalogOutputChannelType[0, count] = ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[0, count] = 0;
                    configuration.AnalogOutputChannelAxis[0, count] = 0;
                }
            }

            // The second bank is read with the same layout and the same sensor-number rule as the
            // first.
            for (int count = 0; count < maxAnalogOutputs; ++count)
            {
                configuration.AnalogOutputChannelType[1, count] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[1, count] = cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[1, count] = cfgFileReader.ReadInt32();
                if (configuration.AnalogOutputSensorNum[1, count] >= maxEmgAndImuChannels)
                {
                    configuration.AnalogOutputChannelType[1, count] = ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[1, count] = 0;
                    configuration.AnalogOutputChannelAxis[1, count] = 0;
                }
            }

            #region Insole
            // Exactly two insole records follow, each with its own IMU block and three AGM blocks.
            int MaxInsoleChannels = 2;

            for (int i = 0; i < MaxInsoleChannels; i++)
            {
                configuration.InstalledInsoles[i] = cfgFileReader.ReadBoolean();
                configuration.EnabledInsoles[i] = cfgFileReader.ReadBoolean();
                configuration.InsoleName[i] = cfgFileReader.ReadString();
                // Insole size and side are 16-bit enums converted by their helpers.
                configuration.InsoleSize[i] = InsoleSizeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16()); //InsoleSize
                configuration.InsoleSide[i] = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16()); //ChannelSide
                // The insole colour is consumed but not stored.
                cfgFileReader.ReadInt32(); //InsoleLineColor
                // Plotting starts enabled exactly when the insole is enabled.
                configuration.PlottingEnabledInsoles[i] = configuration.EnabledInsoles[i];
                configuration.InsoleUnit[i] = "kPa";
                configuration.InsoleScale[i] = 1f;
                // Pressure unit, scale and an 800 kPa full scale are fixed here rather than read
                // from the file.
                configuration.InsoleFullScale[i] = 800f;

                //Insole IMU
                configuration.EnabledInsoleImuChannels[i] = cfgFileReader.ReadBoolean();
                // The insole IMU block has no installed flag: it starts with the enabled flag just
                // read, then name, type, side and a colour integer that is discarded.
                configuration.InsoleImuChannelName[i] = cfgFileReader.ReadString();
                configuration.InsoleImuChannelType[i] = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuChannelSide[i] = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadInt32();
                // The insole IMU channel's plotting flag follows its enabled flag; its unit, scale
                // and full scale are fixed, not read.
                configuration.PlottingEnabledInsoleImuChannels[i] = configuration.EnabledInsoleImuChannels[i];
                configuration.InsoleImuChannelUnit[i] = "";
                configuration.InsoleImuChannelScale[i] = 1f;
                configuration.InsoleImuChannelFullScale[i] = 1f;

                //Insole IMU AGM
                for (int j = 0; j < 3; j++)
                {
                    // AGM entries are packed three per insole, so insole 1 uses indexes 3, 4 and
                    // 5; j is 0 for accelerometer, 1 for gyroscope and 2 for magnetometer.
                    int agmIndex = (3 * i) + j;
                    configuration.EnabledInsoleImuAgmChannels[agmIndex] = cfgFileReader.ReadBoolean();
                    configuration.InsoleImuAgmChannelName[agmIndex] = cfgFileReader.ReadString();
                    configuration.InsoleImuAgmChannelType[agmIndex] = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                    configuration.InsoleImuAgmChannelSide[agmIndex] = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                    cfgFileReader.ReadInt32();
                    // Only the accelerometer and gyroscope records carry a float full scale; the
                    // magnetometer record ends after its colour, so reading a float for it would
                    // misalign every later field.
                    if (j < 2)
                    {
                        configuration.InsoleImuAgmChannelFullScale[agmIndex] = cfgFileReader.ReadSingle();
                    }
                    configuration.PlottingEnabledInsoleImuAgmChannels[agmIndex] = configuration.EnabledInsoleImuAgmChannels[agmIndex];
                    // The unit follows the AGM position: g, D/s, then μT.
                    configuration.InsoleImuAgmChannelUnit[agmIndex] = (j == 0) ? "g" : ((j == 1) ? "D/s" : "μT");
                    configuration.InsoleImuAgmChannelScale[agmIndex] = 1;
                }
                // The magnetometer full scale, absent from the file, is set to the same fixed 4900
                // used for the per-channel magnetometers.
                configuration.InsoleImuAgmChannelFullScale[(3 * i) + 2] = 4900f; //MaxMagneticField;
            }
            #endregion

            #region Analog

            // The file holds exactly 32 analog channel records followed by 4 HD-sEMG records.
            int MaxAnalogChannels = 32;
            int MaxHDsEmgChannels = 4;

            #region ADS Analog
            // Each analog record is installed, enabled, name, type, side, a discarded colour, then
            // a float full scale read from the file; the unit is fixed to volts with scale 1.
            for (int i = 0; i < MaxAnalogChannels; i++)
            {
                configuration.InstalledAnalogChannel[i] = cfgFileReader.ReadBoolean();
                configuration.EnabledAnalogChannel[i] = cfgFileReader.ReadBoolean();
                configuration.AnalogChannelName[i] = cfgFileReader.ReadString();
                configuration.AnalogChannelType[i] = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogChannelSide[i] = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadInt32(); //AnalogChannelLineColor
                // Unlike the per-channel analog slots, whose 3.3 full scale is fixed, these
                // channels take their full scale from the file.
                configuration.AnalogChannelFullScale[i] = cfgFileReader.ReadSingle();
                configuration.AnalogChannelUnit[i] = "V";
                configuration.AnalogChannelScale[i] = 1;
            }
            #endregion

            #region HD-sEMG

            // HD-sEMG records share the analog record shape, including a full scale from the file;
            // after the last one the reader sits just past the version-17 data read here.
            for (int i = 0; i < MaxHDsEmgChannels; i++)
            {
                configuration.InstalledHDsEmg[i] = cfgFileReader.ReadBoolean();
                configuration.EnabledHDsEmg[i] = cfgFileReader.ReadBoolean();
                configuration.HDsEmgName[i] = cfgFileReader.ReadString();
                configuration.HDsEmgType[i] = EmgAndMotionToolsCfgReader.Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.HDsEmgSide[i] = EmgAndMotionToolsCfgReader.Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadInt32(); //HDsEmgLineColor
                configuration.HDsEmgFullScale[i] = cfgFileReader.ReadSingle();
                // HD-sEMG units are fixed to volts here, not the microvolt unit given to EMG
                // channels in the per-channel region.
                configuration.HDsEmgUnit[i] = "V";
                configuration.HDsEmgScale[i] = 1;
            }
            #endregion
            #endregion
        }
        #endregion
    }
}
