namespace EmgAndMotionToolsCfgReader
{
    using System.IO;
    using EmgAndMotionToolsCfgReader;
    using EmgAndMotionToolsCfgReader.Definitions;
    using EmgAndMotionToolsCfgReader.Helper;
    using SyvaVik.Common.Definitions;
    using SyvaVik.Common.Helpers;

    internal partial class CfgIo
    {
        /// <summary>
        /// Reads the body of a version 21 configuration file in strict field order. Every read
        /// advances the stream, so adding, dropping or reordering any read, even one whose value is
        /// discarded, shifts every later field and corrupts the rest of the configuration.
        /// </summary>
        private static void ReadFileVersion_21(BinaryReader cfgFileReader, ConfigurationExportBase configuration)
        {
            // Channels 0..35 hold EMG, IMU and accelerometer/foot-switch map data per sensor.
            // Foot-switch channels are stored after them, starting at index 36.
            int MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS = 36;
            // Caps how many foot-switch channels are kept. Further ones are still read from the
            // stream but not stored.
            int MAX_NUMBER_OF_FSW_CHANNELS_PER_INSOLE = configuration.SensorConfiguration.Length - MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS;
            // Number of per-channel records in the loop below. It comes from the file and is not
            // checked against the array sizes.
            uint channelCount = cfgFileReader.ReadUInt32();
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
            configuration.CaptureConfiguration.Insole_RfAcqType = SyvaVik.Common.Helpers.InsoleRfAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // The value is converted but the result is not assigned. The read still has to stay so
            // the following fields line up.
            ushort acqTypeID = cfgFileReader.ReadUInt16();
            SyvaVik.Common.Helpers.HDsEmgAcqTypeHelper.ConvertUShortToEnum(acqTypeID);
            configuration.CaptureConfiguration.Analog_AcqType = AnalogAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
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
            // These fields are read only to skip over them. Their count and types must match the
            // file layout exactly.
            cfgFileReader.ReadUInt16();
            cfgFileReader.ReadBoolean();
            cfgFileReader.ReadString();
            cfgFileReader.ReadUInt16();
            cfgFileReader.ReadInt32();
            cfgFileReader.ReadString();
            cfgFileReader.ReadString();
            cfgFileReader.ReadInt32();
            cfgFileReader.ReadInt32();
            cfgFileReader.ReadUInt16();
            cfgFileReader.ReadUInt16();
            cfgFileReader.ReadBoolean();
            cfgFileReader.ReadBoolean();
            cfgFileReader.ReadInt32();
            cfgFileReader.ReadBoolean();
            cfgFileReader.ReadUInt32();
            // Two write cursors. sensorIndex counts every record stored below the limit, including
            // foot-switch records. fswIndex counts only foot-switch records, which go to the block
            // starting at 36.
            int sensorIndex = 0;
            int fswIndex = 0;
            // Every record is read in full on each pass, even when neither cursor has room, so the
            // stream stays aligned for the sections that follow.
            for (int j = 0; j < channelCount; j++)
            {
                bool installedEfa = cfgFileReader.ReadBoolean();
                bool enabledEfa = cfgFileReader.ReadBoolean();
                string name = cfgFileReader.ReadString();
                ChannelType channelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide side = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color lineColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                bool installedAccFswMap = cfgFileReader.ReadBoolean();
                bool enabledAccFswMap = cfgFileReader.ReadBoolean();
                string accFswMapName = cfgFileReader.ReadString();
                ChannelType accFswMapType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide accFswMapSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color accFswMapColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                bool installedImu = cfgFileReader.ReadBoolean();
                bool enabledImu = cfgFileReader.ReadBoolean();
                string imuName = cfgFileReader.ReadString();
                ChannelType imuType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide imuSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color imuColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                bool installedAcc = cfgFileReader.ReadBoolean();
                bool enabledAcc = cfgFileReader.ReadBoolean();
                string accName = cfgFileReader.ReadString();
                ChannelType accType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide accSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color accColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                bool installedGyro = cfgFileReader.ReadBoolean();
                bool enabledGyro = cfgFileReader.ReadBoolean();
                string gyroName = cfgFileReader.ReadString();
                ChannelType gyroType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide gyroSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color gyroColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                bool installedMag = cfgFileReader.ReadBoolean();
                bool enabledMag = cfgFileReader.ReadBoolean();
                string magName = cfgFileReader.ReadString();
                ChannelType magType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide magSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color magColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                SyvaVik.Common.Definitions.AccelerometerFullScale accelerometerFullScale = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SyvaVik.Common.Definitions.GyroscopeFullScale gyroscopeFullScale = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SyvaVik.Common.Definitions.SensorMode mode = SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SyvaVik.Common.Definitions.SensorModel model = SyvaVik.Common.Helpers.SensorModelHelper.FromByteToSensorModel(cfgFileReader.ReadByte());
                // A per-channel value that is read and discarded.
                cfgFileReader.ReadSingle();
                // Once 36 records have been stored, later records are no longer written here.
                // Foot-switch records can still be written by the block further below.
                if (sensorIndex < MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS)
                {
                    // For a foot-switch record, the EFA and map slots at sensorIndex are left
                    // untouched. The IMU slots and the sensor configuration are still written, and
                    // sensorIndex still advances.
                    if (channelType != ChannelType.Fsw)
                    {
                        configuration.InstalledEfaChannels[sensorIndex] = installedEfa;
                        configuration.EnabledEfaChannels[sensorIndex] = enabledEfa;
                        configuration.EfaChannelName[sensorIndex] = name;
                        configuration.EfaChannelScale[sensorIndex] = 1f;
                        configuration.EfaChannelType[sensorIndex] = channelType;
                        configuration.EfaChannelSide[sensorIndex] = side;
                        configuration.EfaChannelLineColor[sensorIndex] = lineColor;
                        // Only EMG and Analog channels get a unit and full scale here. Any other
                        // type keeps whatever unit and full scale the slot already held.
                        switch (channelType)
                        {
                            case ChannelType.Emg:
                                configuration.EfaChannelUnit[sensorIndex] = "μV";
                                configuration.EfaChannelFullScale[sensorIndex] = SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;
                                break;

                            case ChannelType.Analog:
                                configuration.EfaChannelUnit[sensorIndex] = "V";
                                configuration.EfaChannelFullScale[sensorIndex] = 3.3f;
                                break;
                        }
                        configuration.InstalledAccFswMapChannels[sensorIndex] = installedAccFswMap;
                        configuration.EnabledAccFswMapChannels[sensorIndex] = enabledAccFswMap;
                        configuration.AccFswMapChannelName[sensorIndex] = accFswMapName;
                        configuration.AccFswMapChannelScale[sensorIndex] = 1f;
                        configuration.AccFswMapChannelType[sensorIndex] = accFswMapType;
                        configuration.AccFswMapChannelSide[sensorIndex] = accFswMapSide;
                        configuration.AccFswMapChannelLineColor[sensorIndex] = accFswMapColor;
                        configuration.AccFswMapChannelUnit[sensorIndex] = "g";
                        // Full scale is the numeric code produced by the helper for the enum, cast
                        // to float.
                        configuration.AccFswMapChannelFullScale[sensorIndex] = (float) SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale);
                    }
                    configuration.InstalledImuChannels[sensorIndex] = installedImu;
                    configuration.EnabledImuChannels[sensorIndex] = enabledImu;
                    configuration.ImuChannelName[sensorIndex] = imuName;
                    configuration.ImuChannelUnit[sensorIndex] = "";
                    configuration.ImuChannelScale[sensorIndex] = 1f;
                    configuration.ImuChannelType[sensorIndex] = imuType;
                    configuration.ImuChannelSide[sensorIndex] = imuSide;
                    configuration.ImuChannelLineColor[sensorIndex] = imuColor;
                    configuration.ImuChannelFullScale[sensorIndex] = 1f;
                    // Each sensor owns three consecutive AGM slots: accelerometer, gyroscope,
                    // magnetometer. For example, sensor 2 uses slots 6, 7 and 8.
                    configuration.InstalledImuAgmChannels[3 * sensorIndex] = installedAcc;
                    configuration.EnabledImuAgmChannels[3 * sensorIndex] = enabledAcc;
                    configuration.ImuAgmChannelName[3 * sensorIndex] = accName;
                    configuration.ImuAgmChannelUnit[3 * sensorIndex] = "g";
                    configuration.ImuAgmChannelScale[3 * sensorIndex] = 1f;
                    configuration.ImuAgmChannelType[3 * sensorIndex] = accType;
                    configuration.ImuAgmChannelSide[3 * sensorIndex] = accSide;
                    configuration.ImuAgmChannelLineColor[3 * sensorIndex] = accColor;
                    configuration.ImuAgmChannelFullScale[3 * sensorIndex] = (float) SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale);
                    configuration.InstalledImuAgmChannels[(3 * sensorIndex) + 1] = installedGyro;
                    configuration.EnabledImuAgmChannels[(3 * sensorIndex) + 1] = enabledGyro;
                    configuration.ImuAgmChannelName[(3 * sensorIndex) + 1] = gyroName;
                    configuration.ImuAgmChannelUnit[(3 * sensorIndex) + 1] = "D/s";
                    configuration.ImuAgmChannelScale[(3 * sensorIndex) + 1] = 1f;
                    configuration.ImuAgmChannelType[(3 * sensorIndex) + 1] = gyroType;
                    configuration.ImuAgmChannelSide[(3 * sensorIndex) + 1] = gyroSide;
                    configuration.ImuAgmChannelLineColor[(3 * sensorIndex) + 1] = gyroColor;
                    configuration.ImuAgmChannelFullScale[(3 * sensorIndex) + 1] = (float) SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertEnumToUShort(gyroscopeFullScale);
                    configuration.InstalledImuAgmChannels[(3 * sensorIndex) + 2] = installedMag;
                    configuration.EnabledImuAgmChannels[(3 * sensorIndex) + 2] = enabledMag;
                    configuration.ImuAgmChannelName[(3 * sensorIndex) + 2] = magName;
                    configuration.ImuAgmChannelUnit[(3 * sensorIndex) + 2] = "μT";
                    configuration.ImuAgmChannelScale[(3 * sensorIndex) + 2] = 1f;
                    configuration.ImuAgmChannelType[(3 * sensorIndex) + 2] = magType;
                    configuration.ImuAgmChannelSide[(3 * sensorIndex) + 2] = magSide;
                    configuration.ImuAgmChannelLineColor[(3 * sensorIndex) + 2] = magColor;
                    configuration.ImuAgmChannelFullScale[(3 * sensorIndex) + 2] = 4900f;
                    configuration.SensorConfiguration[sensorIndex].AccelerometerFullScale = accelerometerFullScale;
                    configuration.SensorConfiguration[sensorIndex].GyroscopeFullScale = gyroscopeFullScale;
                    {
                        configuration.SensorConfiguration[sensorIndex].SensorMode = mode;
                    }
                    configuration.SensorConfiguration[sensorIndex].SensorModel = model;
                    sensorIndex++;
                }
                // Foot-switch record number k is stored at index 36 + k. For example, the third
                // one goes to index 38.
                if ((fswIndex < MAX_NUMBER_OF_FSW_CHANNELS_PER_INSOLE) && (channelType == ChannelType.Fsw))
                {
                    configuration.InstalledEfaChannels[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = installedEfa;
                    configuration.EnabledEfaChannels[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = enabledEfa;
                    configuration.EfaChannelName[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = name;
                    configuration.EfaChannelScale[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = 1f;
                    configuration.EfaChannelType[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = channelType;
                    configuration.EfaChannelSide[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = side;
                    configuration.EfaChannelLineColor[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = lineColor;
                    configuration.EfaChannelUnit[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = "V";
                    configuration.EfaChannelFullScale[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = 4f;
                    configuration.InstalledAccFswMapChannels[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = installedAccFswMap;
                    configuration.EnabledAccFswMapChannels[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = enabledAccFswMap;
                    configuration.AccFswMapChannelName[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = accFswMapName;
                    configuration.AccFswMapChannelScale[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = 1f;
                    configuration.AccFswMapChannelType[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = accFswMapType;
                    configuration.AccFswMapChannelSide[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = accFswMapSide;
                    configuration.AccFswMapChannelLineColor[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = accFswMapColor;
                    configuration.AccFswMapChannelUnit[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = "V";
                    configuration.AccFswMapChannelFullScale[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex] = 4f;
                    configuration.SensorConfiguration[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex].AccelerometerFullScale = accelerometerFullScale;
                    configuration.SensorConfiguration[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex].GyroscopeFullScale = gyroscopeFullScale;
                    configuration.SensorConfiguration[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex].SensorMode = mode;
                    configuration.SensorConfiguration[MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS + fswIndex].SensorModel = model;
                    fswIndex++;
                }
            }
            // These 18 entries of six fields each are skipped. Only their size matters.
            for (int functionKey = 0; functionKey < 18; functionKey++)
            {
                cfgFileReader.ReadBoolean();
                cfgFileReader.ReadUInt16();
                cfgFileReader.ReadSingle();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadBoolean();
            }
            // Two banks of 40 analog output mappings each. Any mapping whose sensor number is 36
            // or more is reset to Undefined with sensor and axis 0. Negative numbers are not
            // reset.
            for (int outputChannel = 0; outputChannel < 40; outputChannel++)
            {
                configuration.AnalogOutputChannelType[0, outputChannel] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[0, outputChannel] = cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[0, outputChannel] = cfgFileReader.ReadInt32();
                if (configuration.AnalogOutputSensorNum[0, outputChannel] >= MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS)
                {
                    configuration.AnalogOutputChannelType[0, outputChannel] = ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[0, outputChannel] = 0;
                    configuration.AnalogOutputChannelAxis[0, outputChannel] = 0;
                }
            }
            for (int outputChannel = 0; outputChannel < 40; outputChannel++)
            {
                configuration.AnalogOutputChannelType[1, outputChannel] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[1, outputChannel] = cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[1, outputChannel] = cfgFileReader.ReadInt32();
                if (configuration.AnalogOutputSensorNum[1, outputChannel] >= MAX_NUMBER_OF_EMG_IMU_FSW_MAP_CHANNELS)
                {
                    configuration.AnalogOutputChannelType[1, outputChannel] = ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[1, outputChannel] = 0;
                    configuration.AnalogOutputChannelAxis[1, outputChannel] = 0;
                }
            }
            // The insole full scales are read once and shared by both insoles below.
            SyvaVik.Common.Definitions.AccelerometerFullScale insoleAccelerometerFullScale = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            SyvaVik.Common.Definitions.GyroscopeFullScale insoleGyroscopeFullScale = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_AccelerometerFullScale = insoleAccelerometerFullScale;
            configuration.CaptureConfiguration.Insole_GyroscopeFullScale = insoleGyroscopeFullScale;
            // Two insoles, each with one IMU and three AGM slots at 3*i, 3*i+1 and 3*i+2. The
            // color values are read only to advance the stream and are not stored.
            for (int i = 0; i < 2; i++)
            {
                configuration.InstalledInsoles[i] = cfgFileReader.ReadBoolean();
                configuration.EnabledInsoles[i] = cfgFileReader.ReadBoolean();
                configuration.CaptureConfiguration.EnabledInsole[i] = configuration.EnabledInsoles[i];
                configuration.InsoleName[i] = cfgFileReader.ReadString();
                configuration.InsoleSize[i] = SyvaVik.Common.Helpers.InsoleSizeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleSide[i] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                configuration.InsoleUnit[i] = "kPa";
                configuration.InsoleScale[i] = 1f;
                configuration.InsoleFullScale[i] = 800f;
                configuration.EnabledInsoleImuChannels[i] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuChannelName[i] = cfgFileReader.ReadString();
                configuration.InsoleImuChannelType[i] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuChannelSide[i] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                configuration.InsoleImuChannelUnit[i] = "";
                configuration.InsoleImuChannelScale[i] = 1f;
                configuration.InsoleImuChannelFullScale[i] = 1f;
                configuration.EnabledInsoleImuAgmChannels[3 * i] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * i] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * i] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * i] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                configuration.InsoleImuAgmChannelFullScale[3 * i] = (float) SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(insoleAccelerometerFullScale);
                configuration.InsoleImuAgmChannelUnit[3 * i] = "g";
                configuration.InsoleImuAgmChannelScale[3 * i] = 1f;
                configuration.EnabledInsoleImuAgmChannels[(3 * i) + 1] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[(3 * i) + 1] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[(3 * i) + 1] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[(3 * i) + 1] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                configuration.InsoleImuAgmChannelFullScale[(3 * i) + 1] = (float) SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertEnumToUShort(insoleGyroscopeFullScale);
                // Plotting is copied from the enabled flag only for the gyroscope slot. The
                // accelerometer and magnetometer plotting flags are left untouched.
                configuration.PlottingEnabledInsoleImuAgmChannels[(3 * i) + 1] = configuration.EnabledInsoleImuAgmChannels[(3 * i) + 1];
                configuration.InsoleImuAgmChannelUnit[(3 * i) + 1] = "D/s";
                configuration.InsoleImuAgmChannelScale[(3 * i) + 1] = 1f;
                configuration.EnabledInsoleImuAgmChannels[(3 * i) + 2] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[(3 * i) + 2] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[(3 * i) + 2] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[(3 * i) + 2] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                configuration.InsoleImuAgmChannelUnit[(3 * i) + 2] = "μT";
                configuration.InsoleImuAgmChannelScale[(3 * i) + 2] = 1f;
                configuration.InsoleImuAgmChannelFullScale[(3 * i) + 2] = 4900f;
            }
            // 32 analog channels. The full scale, scale and unit come from the file, not from
            // fixed values. One float between full scale and scale is skipped.
            for (int analogIndex = 0; analogIndex < 32; analogIndex++)
            {
                configuration.InstalledAnalogChannel[analogIndex] = cfgFileReader.ReadBoolean();
                configuration.EnabledAnalogChannel[analogIndex] = cfgFileReader.ReadBoolean();
                configuration.CaptureConfiguration.EnabledAnalogChannel[analogIndex] = configuration.EnabledAnalogChannel[analogIndex];
                configuration.AnalogChannelName[analogIndex] = cfgFileReader.ReadString();
                configuration.AnalogChannelType[analogIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogChannelSide[analogIndex] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                configuration.AnalogChannelFullScale[analogIndex] = cfgFileReader.ReadSingle();
                cfgFileReader.ReadSingle();
                configuration.AnalogChannelScale[analogIndex] = cfgFileReader.ReadSingle();
                configuration.AnalogChannelUnit[analogIndex] = cfgFileReader.ReadString();
            }
            // Four high-density EMG sets. The unit and scale are fixed, while the full scale comes
            // from the file.
            for (int hdEmgIndex = 0; hdEmgIndex < 4; hdEmgIndex++)
            {
                configuration.InstalledHDsEmg[hdEmgIndex] = cfgFileReader.ReadBoolean();
                configuration.EnabledHDsEmg[hdEmgIndex] = cfgFileReader.ReadBoolean();
                configuration.HDsEmgName[hdEmgIndex] = cfgFileReader.ReadString();
                configuration.HDsEmgType[hdEmgIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.HDsEmgSide[hdEmgIndex] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                configuration.HDsEmgFullScale[hdEmgIndex] = cfgFileReader.ReadSingle();
                configuration.HDsEmgUnit[hdEmgIndex] = "V";
                configuration.HDsEmgScale[hdEmgIndex] = 1f;
            }
            // These trigger and voltage settings are the last fields of this version and must stay
            // after the high-density EMG records.
            configuration.CaptureConfiguration.Analog_TriggerMode = SyvaVik.Common.Helpers.AnalogTriggerModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Analog_VoltageFullScale = SyvaVik.Common.Helpers.VoltageFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
        }
    }
}
