/*
 * Fills an existing ConfigurationExportBase from a BinaryReader laid out in the version 18
 * configuration format, taking every field in strict stream order. It first reads the capture
 * header: acquisition types, foot switch transducer settings and a block of squat settings. It
 * then reads a channel count from the stream and that many per-channel records, which it spreads
 * over the Efa, AccFswMap, IMU and IMU triplet arrays. After that come fixed-count blocks for
 * device analog inputs, two analog output banks, two insoles, 32 analog inputs and 4 HDsEmg
 * inputs. Units, scales and several full scales are not in the stream and are set here. The
 * configuration and all its arrays must already exist with enough slots, because the method only
 * assigns elements.
 */
using EmgAndMotionToolsCfgReader.Definitions;
using EmgAndMotionToolsCfgReader.Helper;
using System;
using System.Drawing;
using System.IO;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace EmgAndMotionToolsCfgReader {
    internal partial class CfgIo {
        /// <summary>
        /// The reader must sit at the channel count that starts this layout. Every read advances
        /// the stream, so adding, removing or reordering any read shifts all later fields. A stream
        /// that ends early makes BinaryReader throw partway through, and every assignment made
        /// before that point stays in the configuration.
        /// </summary>
        private static void ReadFileVersion_18(BinaryReader cfgFileReader, ConfigurationExportBase configuration) {
            // 36 is used three ways: the number of sensor slots filled from the first records, the
            // base index of the two extra Fsw slots (36 and 37), and the upper bound on sensor
            // numbers accepted in the analog output banks.
            int numFswChannelsTotal = 36;
            // At most two Fsw-typed records are copied into the extra slots, at indexes 36 and 37.
            int numOldSingleSensorFswChannelsTotal = 2;
            // The count comes from the stream. A count of zero skips the channel loop entirely, so
            // no per-channel array is written.
            UInt32 numberOfChannels = cfgFileReader.ReadUInt32();

            // Each ...Helper.ConvertUShortToEnum call turns a raw two-byte value into the matching
            // enum.
            configuration.CaptureConfiguration.FootSwProtocol = FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();
            configuration.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.ExternalEventActiveLevel = cfgFileReader.ReadInt32();
            configuration.CaptureConfiguration.EMG_AcqPType = EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16()); ;
            configuration.CaptureConfiguration.EMG_AcqXType = EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16()); ;
            configuration.CaptureConfiguration.EMG_AcqBType = EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16()); ;
            configuration.CaptureConfiguration.IMU_AcqPType = ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16()); ;
            configuration.CaptureConfiguration.IMU_AcqXType = ImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16()); ;
            configuration.CaptureConfiguration.IMU_AcqBType = ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16()); ;
            configuration.CaptureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_BtAcqType = InsoleBtAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_RfAcqType = InsoleRfAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // The HDsEmg acquisition type is converted but not kept. The two-byte read must still
            // happen so that Analog_AcqType is taken from the right offset.
            HDsEmgAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Analog_AcqType = AnalogAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // Foot switch A is stored as four flags followed by four doubles, each in the order
            // T_A, T_1, T_5, T_T. Foot switch B repeats the same layout right after it.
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
            // This squat and rest calibration block is read into locals only. Its fixed-size parts
            // come to 28 bytes, and it also holds three length-prefixed strings. The reads must
            // stay in place so the channel records start at the right offset.
            UInt16 squatMinThresholdLeft = cfgFileReader.ReadUInt16();
            Boolean squatEnableSignalLeft = cfgFileReader.ReadBoolean();
            String squatDetectionChannelLeft = cfgFileReader.ReadString();
            UInt16 squatMinThresholdRight = cfgFileReader.ReadUInt16();
            Int32 squatStateLeft = cfgFileReader.ReadInt32();
            String squatDetectionIMUChannelLeft = cfgFileReader.ReadString();
            String squatDetectionInsoleChannelLeft = cfgFileReader.ReadString();
            Int32 squatMinMaxChannelLeft = cfgFileReader.ReadInt32();
            Int32 squatMinMaxChannelRight = cfgFileReader.ReadInt32();
            UInt16 squatInitialSlopeLeft = cfgFileReader.ReadUInt16();
            UInt16 squatInitialSlopeRight = cfgFileReader.ReadUInt16();
            Boolean squatEnableSignalRight = cfgFileReader.ReadBoolean();
            Boolean squatIsLeftIMUChToAlign = cfgFileReader.ReadBoolean();
            Int32 squatIndexIMUChLeftToAlign = cfgFileReader.ReadInt32();
            Boolean restSagittalDeviationCalibrationState = cfgFileReader.ReadBoolean();
            // These are two independent counters. sensorId is the slot for each of the first 36
            // records. oldSingleSensorFswId counts the Fsw-typed records already placed in slots
            // 36 and 37.
            int sensorId = 0;
            int oldSingleSensorFswId = 0;
            // Each record is read in full before any branch runs. This keeps the stream aligned
            // even when a record is stored nowhere, for example a non-Fsw record past the 36th.
            for (int channelIndex = 0; channelIndex < (long)numberOfChannels; channelIndex++) {
                // A record has six groups of installed flag, enabled flag, name, type, side and
                // colour: Efa, AccFswMap, IMU and three IMU triplet entries. These are followed by
                // the accelerometer full scale, gyroscope full scale, mode, a one-byte model and a
                // single-precision initial angle.
                Boolean installedEfaChannel = cfgFileReader.ReadBoolean();
                Boolean enabledEfaChannel = cfgFileReader.ReadBoolean();
                String efaChannelName = cfgFileReader.ReadString();
                ChannelType efaChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide efaChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // Color.FromArgb takes the packed 32-bit ARGB value, with alpha in the high byte.
                Color efaChannelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                Boolean installedAccFswMapChannel = cfgFileReader.ReadBoolean();
                Boolean enabledAccFswMapChannel = cfgFileReader.ReadBoolean();
                String accFswMapChannelName = cfgFileReader.ReadString();
                ChannelType accFswMapChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide accFswMapChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color accFswMapChannelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                Boolean installedImuChannel = cfgFileReader.ReadBoolean();
                Boolean enabledImuChannel = cfgFileReader.ReadBoolean();
                String imuChannelName = cfgFileReader.ReadString();
                ChannelType imuChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide imuChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color imuChannelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                Boolean installedImuAgmChannel = cfgFileReader.ReadBoolean();
                Boolean enabledImuAgmChannel = cfgFileReader.ReadBoolean();
                String imuAgmChannelName = cfgFileReader.ReadString();
                ChannelType imuAgmChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide imuAgmChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color imuAgmChannelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                Boolean installedImuAgmxChannel = cfgFileReader.ReadBoolean();
                Boolean enabledImuAgmxChannel = cfgFileReader.ReadBoolean();
                String imuAgmxChannelName = cfgFileReader.ReadString();
                ChannelType imuAgmxChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide imuAgmxChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color imuAgmxChannelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                Boolean installedImuAgmyChannel = cfgFileReader.ReadBoolean();
                Boolean enabledImuAgmyChannel = cfgFileReader.ReadBoolean();
                String imuAgmyChannelName = cfgFileReader.ReadString();
                ChannelType imuAgmyChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                ChannelSide imuAgmyChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Color imuAgmyChannelLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                AccelerometerFullScale sensorAgmTransducerSensitivityFullScale = AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                GyroscopeFullScale sensorGyrTransducerSensitivityFullScale = GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SensorMode sensorMode = SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SensorModel sensorModel = SensorModelHelper.FromByteToSensorModel(cfgFileReader.ReadByte()); ;
                Single sensorInitialAngle = cfgFileReader.ReadSingle();

                // sensorId advances for every record in this range, Fsw or not, so for the first
                // 36 records the slot equals the record index. From record 36 onward, only the Fsw
                // branch below can store anything.
                if (sensorId < numFswChannelsTotal) {
                    // A Fsw-typed record leaves the Efa and AccFswMap slots at sensorId untouched,
                    // so they keep whatever they held before. Its IMU entries and sensor
                    // configuration are still written at sensorId. For example, if record 2 is
                    // Fsw, slot 2 gets its IMU data, and its Efa data goes to slot 36.
                    if (efaChannelType != ChannelType.Fsw) {
                        configuration.InstalledEfaChannels[sensorId] = installedEfaChannel;
                        configuration.EnabledEfaChannels[sensorId] = enabledEfaChannel;
                        configuration.EfaChannelName[sensorId] = efaChannelName;
                        configuration.EfaChannelScale[sensorId] = 1f;
                        configuration.EfaChannelType[sensorId] = efaChannelType;
                        configuration.EfaChannelSide[sensorId] = efaChannelSide;
                        configuration.EfaChannelLineColor[sensorId] = efaChannelLineColor;
                        // Only Emg and Analog types get a unit and full scale here. Emg gets μV
                        // with the shared maximum constant, and Analog gets V with 3.3. Any other
                        // type keeps its previous unit and full scale.
                        if (efaChannelType == ChannelType.Emg) {
                            configuration.EfaChannelUnit[sensorId] = "μV";
                            configuration.EfaChannelFullScale[sensorId] = SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;
                        } else if (efaChannelType == ChannelType.Analog) {
                            configuration.EfaChannelUnit[sensorId] = "V";
                            configuration.EfaChannelFullScale[sensorId] = 3.3f;
                        }

                        configuration.InstalledAccFswMapChannels[sensorId] = installedAccFswMapChannel;
                        configuration.EnabledAccFswMapChannels[sensorId] = enabledAccFswMapChannel;
                        configuration.AccFswMapChannelName[sensorId] = accFswMapChannelName;
                        configuration.AccFswMapChannelScale[sensorId] = 1f;
                        configuration.AccFswMapChannelType[sensorId] = accFswMapChannelType;
                        configuration.AccFswMapChannelSide[sensorId] = accFswMapChannelSide;
                        configuration.AccFswMapChannelLineColor[sensorId] = accFswMapChannelLineColor;
                        configuration.AccFswMapChannelUnit[sensorId] = "g";
                        // The full scale is the accelerometer enum converted back to a number. It
                        // is the same value written to the triplet slot 3 * sensorId below.
                        configuration.AccFswMapChannelFullScale[sensorId] = AccelerometerFullScaleHelper.ConvertEnumToUShort(sensorAgmTransducerSensitivityFullScale);
                    }

                    configuration.InstalledImuChannels[sensorId] = installedImuChannel;
                    configuration.EnabledImuChannels[sensorId] = enabledImuChannel;
                    configuration.ImuChannelName[sensorId] = imuChannelName;
                    // The IMU channel itself has no unit and a full scale of 1. Units and ranges
                    // sit on its three triplet entries.
                    configuration.ImuChannelUnit[sensorId] = "";
                    configuration.ImuChannelScale[sensorId] = 1f;
                    configuration.ImuChannelType[sensorId] = imuChannelType;
                    configuration.ImuChannelSide[sensorId] = imuChannelSide;
                    configuration.ImuChannelLineColor[sensorId] = imuChannelLineColor;
                    configuration.ImuChannelFullScale[sensorId] = 1;


                    // Sensor n owns triplet slots 3n, 3n + 1 and 3n + 2. Sensor 35 uses 105 to
                    // 107, so every ImuAgm array needs at least 108 elements. Slot 3n takes unit g
                    // and the record's accelerometer full scale.
                    configuration.InstalledImuAgmChannels[3 * sensorId] = installedImuAgmChannel;
                    configuration.EnabledImuAgmChannels[3 * sensorId] = enabledImuAgmChannel;
                    configuration.ImuAgmChannelName[3 * sensorId] = imuAgmChannelName;
                    configuration.ImuAgmChannelUnit[3 * sensorId] = "g";
                    configuration.ImuAgmChannelScale[3 * sensorId] = 1f;
                    configuration.ImuAgmChannelType[3 * sensorId] = imuAgmChannelType;
                    configuration.ImuAgmChannelSide[3 * sensorId] = imuAgmChannelSide;
                    configuration.ImuAgmChannelLineColor[3 * sensorId] = imuAgmChannelLineColor;
                    configuration.ImuAgmChannelFullScale[3 * sensorId] = AccelerometerFullScaleHelper.ConvertEnumToUShort(sensorAgmTransducerSensitivityFullScale);


                    // Slot 3n + 1 takes unit D/s and the gyroscope full scale from the same
                    // record.
                    configuration.InstalledImuAgmChannels[3 * sensorId + 1] = installedImuAgmxChannel;
                    configuration.EnabledImuAgmChannels[3 * sensorId + 1] = enabledImuAgmxChannel;
                    configuration.ImuAgmChannelName[3 * sensorId + 1] = imuAgmxChannelName;
                    configuration.ImuAgmChannelUnit[3 * sensorId + 1] = "D/s";
                    configuration.ImuAgmChannelScale[3 * sensorId + 1] = 1f;
                    configuration.ImuAgmChannelType[3 * sensorId + 1] = imuAgmxChannelType;
                    configuration.ImuAgmChannelSide[3 * sensorId + 1] = imuAgmxChannelSide;
                    configuration.ImuAgmChannelLineColor[3 * sensorId + 1] = imuAgmxChannelLineColor;
                    configuration.ImuAgmChannelFullScale[3 * sensorId + 1] = GyroscopeFullScaleHelper.ConvertEnumToUShort(sensorGyrTransducerSensitivityFullScale);

                    // Slot 3n + 2 takes unit μT and a fixed full scale of 4900, whatever the
                    // record holds.
                    configuration.InstalledImuAgmChannels[3 * sensorId + 2] = installedImuAgmyChannel;
                    configuration.EnabledImuAgmChannels[3 * sensorId + 2] = enabledImuAgmyChannel;
                    configuration.ImuAgmChannelName[3 * sensorId + 2] = imuAgmyChannelName;
                    configuration.ImuAgmChannelUnit[3 * sensorId + 2] = "μT";
                    configuration.ImuAgmChannelScale[3 * sensorId + 2] = 1f;
                    configuration.ImuAgmChannelType[3 * sensorId + 2] = imuAgmyChannelType;
                    configuration.ImuAgmChannelSide[3 * sensorId + 2] = imuAgmyChannelSide;
                    configuration.ImuAgmChannelLineColor[3 * sensorId + 2] = imuAgmyChannelLineColor;
                    configuration.ImuAgmChannelFullScale[3 * sensorId + 2] = 4900f;

                    // SensorConfiguration receives the two full-scale enums, the mode and the
                    // model. The initial angle read above is not stored.
                    configuration.SensorConfiguration[sensorId].AccelerometerFullScale = sensorAgmTransducerSensitivityFullScale;
                    configuration.SensorConfiguration[sensorId].GyroscopeFullScale = sensorGyrTransducerSensitivityFullScale;

                    {
                        configuration.SensorConfiguration[sensorId].SensorMode = sensorMode;
                    }
                    configuration.SensorConfiguration[sensorId].SensorModel = sensorModel;
                    // Once sensorId reaches 36 this branch never runs again.
                    sensorId++;
                }

                // This branch does not depend on the one above, so one Fsw record can fill both.
                // Suppose 40 records with Fsw types at indexes 3 and 38. Record 3 writes IMU slot
                // 3 and Efa/AccFswMap slot 36. Record 38 writes only slot 37. A third Fsw record
                // would be read but not stored.
                if (oldSingleSensorFswId < numOldSingleSensorFswChannelsTotal && efaChannelType == ChannelType.Fsw) {
                    configuration.InstalledEfaChannels[numFswChannelsTotal + oldSingleSensorFswId] = installedEfaChannel;
                    configuration.EnabledEfaChannels[numFswChannelsTotal + oldSingleSensorFswId] = enabledEfaChannel;
                    configuration.EfaChannelName[numFswChannelsTotal + oldSingleSensorFswId] = efaChannelName;
                    configuration.EfaChannelScale[numFswChannelsTotal + oldSingleSensorFswId] = 1f;
                    configuration.EfaChannelType[numFswChannelsTotal + oldSingleSensorFswId] = efaChannelType;
                    configuration.EfaChannelSide[numFswChannelsTotal + oldSingleSensorFswId] = efaChannelSide;
                    configuration.EfaChannelLineColor[numFswChannelsTotal + oldSingleSensorFswId] = efaChannelLineColor;
                    // Both the Efa and AccFswMap entries of these slots get unit V and full scale
                    // 4. The record's accelerometer full scale is not used for them.
                    configuration.EfaChannelUnit[numFswChannelsTotal + oldSingleSensorFswId] = "V";
                    configuration.EfaChannelFullScale[numFswChannelsTotal + oldSingleSensorFswId] = 4;

                    configuration.InstalledAccFswMapChannels[numFswChannelsTotal + oldSingleSensorFswId] = installedAccFswMapChannel;
                    configuration.EnabledAccFswMapChannels[numFswChannelsTotal + oldSingleSensorFswId] = enabledAccFswMapChannel;
                    configuration.AccFswMapChannelName[numFswChannelsTotal + oldSingleSensorFswId] = accFswMapChannelName;
                    configuration.AccFswMapChannelScale[numFswChannelsTotal + oldSingleSensorFswId] = 1f;
                    configuration.AccFswMapChannelType[numFswChannelsTotal + oldSingleSensorFswId] = accFswMapChannelType;
                    configuration.AccFswMapChannelSide[numFswChannelsTotal + oldSingleSensorFswId] = accFswMapChannelSide;
                    configuration.AccFswMapChannelLineColor[numFswChannelsTotal + oldSingleSensorFswId] = accFswMapChannelLineColor;
                    configuration.AccFswMapChannelUnit[numFswChannelsTotal + oldSingleSensorFswId] = "V";
                    configuration.AccFswMapChannelFullScale[numFswChannelsTotal + oldSingleSensorFswId] = 4;

                    // SensorConfiguration is written at 36 and 37 as well, so it needs at least 38
                    // elements. The IMU and triplet arrays are not written for these slots.
                    configuration.SensorConfiguration[numFswChannelsTotal + oldSingleSensorFswId].AccelerometerFullScale = sensorAgmTransducerSensitivityFullScale;
                    configuration.SensorConfiguration[numFswChannelsTotal + oldSingleSensorFswId].GyroscopeFullScale = sensorGyrTransducerSensitivityFullScale;
                    configuration.SensorConfiguration[numFswChannelsTotal + oldSingleSensorFswId].SensorMode = sensorMode;
                    configuration.SensorConfiguration[numFswChannelsTotal + oldSingleSensorFswId].SensorModel = sensorModel;
                    oldSingleSensorFswId++;
                }
            }

            // These counts are fixed by the format and are not read from the stream.
            const int numberOfDeviceSystemAnalogInput = 18;
            const int numberOfDSAIterator = numberOfDeviceSystemAnalogInput;
            const int numberOfAnalogOutput = 40;

            // Each device analog input entry is a flag, a two-byte type, a single, two Int32
            // values and a flag, 16 bytes in total. The 18 entries use 288 bytes, and the values
            // live only in loop locals.
            for (int deviceSystemAnalogInputIndex = 0; deviceSystemAnalogInputIndex < numberOfDSAIterator; deviceSystemAnalogInputIndex++) {
                Boolean installedDSAChannel = cfgFileReader.ReadBoolean();
                ChannelType channelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Single fullScale = cfgFileReader.ReadSingle();
                Int32 channelGain = cfgFileReader.ReadInt32();
                Int32 channelOffset = cfgFileReader.ReadInt32();
                Boolean channelInverted = cfgFileReader.ReadBoolean();
            }

            // Analog output bank 0 has 40 entries. Each is a two-byte type, an Int32 sensor number
            // and an Int32 axis, 10 bytes per entry and 400 bytes per bank.
            for (int analogOutputChannelIndex = 0; analogOutputChannelIndex < numberOfAnalogOutput; analogOutputChannelIndex++) {
                configuration.AnalogOutputChannelType[0, analogOutputChannelIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[0, analogOutputChannelIndex] = cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[0, analogOutputChannelIndex] = cfgFileReader.ReadInt32();
                // A sensor number of 36 or more is reset with type Undefined, sensor 0 and axis 0.
                // For example, sensor 37 with axis 2 becomes Undefined, 0, 0. Numbers below 36 are
                // kept as read.
                if (configuration.AnalogOutputSensorNum[0, analogOutputChannelIndex] >= numFswChannelsTotal) {
                    configuration.AnalogOutputChannelType[0, analogOutputChannelIndex] = ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[0, analogOutputChannelIndex] = 0;
                    configuration.AnalogOutputChannelAxis[0, analogOutputChannelIndex] = 0;
                }
            }
            // Bank 1 follows bank 0 directly, with the same layout and the same reset rule, and
            // fills the second row of each two-dimensional array.
            for (int analogOutputChannelIndex = 0; analogOutputChannelIndex < numberOfAnalogOutput; analogOutputChannelIndex++) {
                configuration.AnalogOutputChannelType[1, analogOutputChannelIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[1, analogOutputChannelIndex] = cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[1, analogOutputChannelIndex] = cfgFileReader.ReadInt32();
                if (configuration.AnalogOutputSensorNum[1, analogOutputChannelIndex] >= numFswChannelsTotal) {
                    configuration.AnalogOutputChannelType[1, analogOutputChannelIndex] = ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[1, analogOutputChannelIndex] = 0;
                    configuration.AnalogOutputChannelAxis[1, analogOutputChannelIndex] = 0;
                }
            }

            // Two insole records follow, in fixed order, with index 0 first.
            const int numberOfInsoles = 2;
            for (int insoleIndex = 0; insoleIndex < numberOfInsoles; insoleIndex++) {
                // The two full scales open each insole record, before the installed flag. They are
                // applied later to triplet slots 3i and 3i + 1.
                AccelerometerFullScale insolesAgmSensorTransducerSensitivityFullScale = AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                GyroscopeFullScale insolesGyrSensorTransducerSensitivityFullScale = GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

                configuration.InstalledInsoles[insoleIndex] = cfgFileReader.ReadBoolean();
                configuration.EnabledInsoles[insoleIndex] = cfgFileReader.ReadBoolean();
                // The enabled flag is copied into CaptureConfiguration.EnabledInsole and
                // PlottingEnabledInsoles, so it must be stored before these copies.
                configuration.CaptureConfiguration.EnabledInsole[insoleIndex] = configuration.EnabledInsoles[insoleIndex];
                configuration.InsoleName[insoleIndex] = cfgFileReader.ReadString();
                configuration.InsoleSize[insoleIndex] = InsoleSizeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleSide[insoleIndex] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // The colour is read into a local only. It must still be read so that the IMU
                // fields that follow line up.
                Int32 insoleLineColor = cfgFileReader.ReadInt32();
                configuration.PlottingEnabledInsoles[insoleIndex] = configuration.EnabledInsoles[insoleIndex];
                // Pressure unit and full scale are fixed at kPa and 800, not read from the stream.
                configuration.InsoleUnit[insoleIndex] = "kPa";
                configuration.InsoleScale[insoleIndex] = 1f;
                configuration.InsoleFullScale[insoleIndex] = 800f;
                // Unlike the per-sensor records, the insole IMU channel has no installed flag in
                // the stream. Its plotting flag mirrors its enabled flag.
                configuration.EnabledInsoleImuChannels[insoleIndex] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuChannelName[insoleIndex] = cfgFileReader.ReadString();
                configuration.InsoleImuChannelType[insoleIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuChannelSide[insoleIndex] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Int32 insoleImuChannelLineColor = cfgFileReader.ReadInt32();
                configuration.PlottingEnabledInsoleImuChannels[insoleIndex] = configuration.EnabledInsoleImuChannels[insoleIndex];
                configuration.InsoleImuChannelUnit[insoleIndex] = "";
                configuration.InsoleImuChannelScale[insoleIndex] = 1f;
                configuration.InsoleImuChannelFullScale[insoleIndex] = 1;
                // Insole i owns triplet slots 3i to 3i + 2. Insole 1 uses 3, 4 and 5, so these
                // arrays need at least six elements. Slot 3i takes unit g and the accelerometer
                // full scale read at the start of this record.
                configuration.EnabledInsoleImuAgmChannels[3 * insoleIndex] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * insoleIndex] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * insoleIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * insoleIndex] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Int32 insoleImuAgmChannelLineColor = cfgFileReader.ReadInt32();
                configuration.InsoleImuAgmChannelFullScale[3 * insoleIndex] = AccelerometerFullScaleHelper.ConvertEnumToUShort(insolesAgmSensorTransducerSensitivityFullScale);
                configuration.PlottingEnabledInsoleImuAgmChannels[3 * insoleIndex] = configuration.EnabledInsoleImuAgmChannels[3 * insoleIndex];
                configuration.InsoleImuAgmChannelUnit[3 * insoleIndex] = "g";
                configuration.InsoleImuAgmChannelScale[3 * insoleIndex] = 1f;
                // Slot 3i + 1 takes unit D/s and the gyroscope full scale from the start of this
                // record.
                configuration.EnabledInsoleImuAgmChannels[3 * insoleIndex + 1] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * insoleIndex + 1] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * insoleIndex + 1] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * insoleIndex + 1] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Int32 insoleImuAgmxChannelLineColor = cfgFileReader.ReadInt32();
                configuration.InsoleImuAgmChannelFullScale[3 * insoleIndex + 1] = GyroscopeFullScaleHelper.ConvertEnumToUShort(insolesGyrSensorTransducerSensitivityFullScale);
                configuration.PlottingEnabledInsoleImuAgmChannels[3 * insoleIndex + 1] = configuration.EnabledInsoleImuAgmChannels[3 * insoleIndex + 1];
                configuration.InsoleImuAgmChannelUnit[3 * insoleIndex + 1] = "D/s";
                configuration.InsoleImuAgmChannelScale[3 * insoleIndex + 1] = 1f;
                // Slot 3i + 2 takes unit μT and a fixed full scale of 4900.
                configuration.EnabledInsoleImuAgmChannels[3 * insoleIndex + 2] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * insoleIndex + 2] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * insoleIndex + 2] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * insoleIndex + 2] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Int32 insoleImuAgmyChannelLineColor = cfgFileReader.ReadInt32();
                configuration.PlottingEnabledInsoleImuAgmChannels[3 * insoleIndex + 2] = configuration.EnabledInsoleImuAgmChannels[3 * insoleIndex + 2];
                configuration.InsoleImuAgmChannelUnit[3 * insoleIndex + 2] = "μT";
                configuration.InsoleImuAgmChannelScale[3 * insoleIndex + 2] = 1f;
                configuration.InsoleImuAgmChannelFullScale[3 * insoleIndex + 2] = 4900f;
            }

            // Each of the 32 analog inputs carries its own single-precision full scale in the
            // stream. This differs from the fixed 3.3 given to Analog-typed Efa channels. Unit and
            // scale are fixed at V and 1.
            const int numberOfAnalogInput = 32;
            for (int analogInputIndex = 0; analogInputIndex < numberOfAnalogInput; analogInputIndex++) {
                configuration.InstalledAnalogChannel[analogInputIndex] = cfgFileReader.ReadBoolean();
                configuration.EnabledAnalogChannel[analogInputIndex] = cfgFileReader.ReadBoolean();
                configuration.AnalogChannelName[analogInputIndex] = cfgFileReader.ReadString();
                configuration.AnalogChannelType[analogInputIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogChannelSide[analogInputIndex] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // The colour is read only to keep the full scale that follows at the right offset.
                Int32 analogChannelLineColor = cfgFileReader.ReadInt32();
                configuration.AnalogChannelFullScale[analogInputIndex] = cfgFileReader.ReadSingle();
                configuration.AnalogChannelUnit[analogInputIndex] = "V";
                configuration.AnalogChannelScale[analogInputIndex] = 1f;
            }

            // The four HDsEmg inputs use the same record layout as the analog inputs. Reading
            // stops right after the fourth record's full scale, where this layout ends.
            const int numberOfHDsEmgInput = 4;
            for (int hDsEmgIndex = 0; hDsEmgIndex < numberOfHDsEmgInput; hDsEmgIndex++) {
                configuration.InstalledHDsEmg[hDsEmgIndex] = cfgFileReader.ReadBoolean();
                configuration.EnabledHDsEmg[hDsEmgIndex] = cfgFileReader.ReadBoolean();
                configuration.HDsEmgName[hDsEmgIndex] = cfgFileReader.ReadString();
                configuration.HDsEmgType[hDsEmgIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.HDsEmgSide[hDsEmgIndex] = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Int32 hDsEmgLineColor = cfgFileReader.ReadInt32();
                configuration.HDsEmgFullScale[hDsEmgIndex] = cfgFileReader.ReadSingle();
                configuration.HDsEmgUnit[hDsEmgIndex] = "V";
                configuration.HDsEmgScale[hDsEmgIndex] = 1f;
            }
        }
    }
}
