/*
 * Reads the version 20 layout of a binary configuration file from a BinaryReader into a
 * ConfigurationExportBase, one field after another in the exact order the file stores them. It
 * first fills the capture settings. It then walks one record per installed sensor: the first 36
 * records take slots 0 to 35 of the shared channel arrays, and Fsw records are also copied into
 * the slots after 36. Next it skips a fixed block and reads two 40-entry analog output routing
 * tables, two insoles, 32 analog channels, four HDsEmg entries and two final analog settings. Many
 * values are read only to keep the stream position right, while units, scales and several full
 * scales are set from constants. Every configuration array must already be allocated large enough
 * for the indices written.
 */
using EmgAndMotionToolsCfgReader.Definitions;
using EmgAndMotionToolsCfgReader.Helper;
using System.Drawing;
using System.IO;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace EmgAndMotionToolsCfgReader
{
    internal partial class CfgIo
    {
        //++++++++++++++++++++++++++++++++++
        // private helper function to read
        // configuration file
        //++++++++++++++++++++++++++++++++++
        private static void ReadFileVersion_20(BinaryReader cfgFileReader, ConfigurationExportBase configuration)
        {
            
            // Slot limits for each group: 36 sensor slots, then as many Fsw slots as the shared
            // arrays hold after the sensor slots.
            int _maxEmgImuCh = 36;
            // With a SensorConfiguration of 40 entries this gives 4 Fsw slots, indices 36 to 39.
            // With 36 or fewer entries the value is zero or negative, and the Fsw branch below
            // never stores anything.
            var _maxFswCh = configuration.SensorConfiguration.Length - _maxEmgImuCh;

            // Count of per-sensor records that follow the capture settings. The loop below reads
            // each record in full even when it stores nothing, so this count alone decides how far
            // the reader moves there. A count of zero skips the loop and leaves all sensor channel
            // arrays as they were.
            var numberOfInstalledEfaSensors = cfgFileReader.ReadUInt32();

            // Capture settings come first, and a helper maps each ushort to its enum. BinaryReader
            // has no field markers, so these reads must match the file order exactly: one missing
            // or extra read shifts every later value.
            configuration.CaptureConfiguration.FootSwProtocol =
                FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // Trigger flags are one byte each and active levels are four-byte ints, read in the
            // order enabled, trigger level, stop disabled, event level.
            configuration.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();
            configuration.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.ExternalEventActiveLevel = cfgFileReader.ReadInt32();

            // The acquisition type codes follow as a fixed run of eleven ushorts, one per sensor
            // family, each converted by its own helper.
            configuration.CaptureConfiguration.EMG_AcqPType =
                EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.EMG_AcqXType =
                EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.EMG_AcqBType =
                EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.IMU_AcqPType =
                ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.IMU_AcqXType =
                ImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.IMU_AcqBType =
                ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.EMG_IMU_AcqXType =
                EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_BtAcqType =
                InsoleBtAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_RfAcqType =
                InsoleRfAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            HDsEmgAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Analog_AcqType =
                AnalogAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            // Foot switch A has four one-byte enabled flags followed by four double thresholds, in
            // the transducer order T_A, T_1, T_5, T_T. The B block below repeats this shape.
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

            // These fifteen values are read only to advance the reader and are not kept. Removing
            // any of them would misalign everything after. ReadString consumes a length-prefixed
            // string, so the three strings occupy a variable number of bytes.
            var unused_1 = cfgFileReader.ReadUInt16(); //"GvcCaptureDataSamplingFrequencyMs"
            var unused_2 = cfgFileReader.ReadBoolean(); //"GvcCaptureDataComputeFsw"
            var unused_3 = cfgFileReader.ReadString(); //"GvcCaptureDataFileName"
            var unused_4 = cfgFileReader.ReadUInt16(); //"GvcCaptureDataFileCount"
            var unused_5 = cfgFileReader.ReadInt32(); //"GvcCaptureDataFileSizeMb"
            var unused_6 = cfgFileReader.ReadString(); //"GvcCaptureDataFilePathUser"
            var unused_7 = cfgFileReader.ReadString(); //"GvcCaptureDataFilePathDevice"
            var unused_8 = cfgFileReader.ReadInt32(); //"GvcDurationSec"
            var unused_9 = cfgFileReader.ReadInt32(); //"GvcTimeOfDay"
            var unused_10 = cfgFileReader.ReadUInt16(); //"GvcInsole_SampleRateHz"
            var unused_11 = cfgFileReader.ReadUInt16(); //"GvcAnalog_SampleRateHz"
            var unused_12 = cfgFileReader.ReadBoolean(); //"GvcDiskUser_Enabled"
            var unused_13 = cfgFileReader.ReadBoolean(); //"GvcDiskDevice_Enabled"
            var unused_14 = cfgFileReader.ReadInt32(); //"GvcInsole_ThresholdPercents"
            var unused_15 = cfgFileReader.ReadBoolean(); //"GvcInsole_ProFlexEnabled"

            // numEfaChannels is the next slot in the 0 to 35 range and counts every record stored
            // there, Fsw or not. numFswChannels is the next offset past slot 36.
            var numEfaChannels = 0;
            var numFswChannels = 0;
            // These are assigned only after the sensor loop and the analog output tables. They
            // then give the accelerometer and gyroscope full scales of both insoles.
            AccelerometerFullScale baseAccelFullScale;
            GyroscopeFullScale baseGyroFullScale;
            
            // Each record is read completely into locals before anything is stored. That keeps the
            // stream aligned whether the record lands in a low slot, an Fsw slot, both, or is
            // dropped once the limits are reached. If the file ends early, BinaryReader throws
            // EndOfStreamException and the configuration is left partly filled.
            for (var channelIndex = 0; channelIndex < numberOfInstalledEfaSensors; channelIndex++)
            {
                // A record begins with six descriptors of one shape: installed flag, enabled flag,
                // name, channel type, side and a line colour. The type of this first descriptor
                // decides where the record is stored.
                var EmgChInstall = cfgFileReader.ReadBoolean();
                var EmgChEnable = cfgFileReader.ReadBoolean();
                var EmgChName = cfgFileReader.ReadString();
                var EmgChType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var EmgChSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // Color.FromArgb treats the 32-bit value as alpha, red, green and blue bytes, from
                // high to low.
                var EmgChLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                var GvcFeatureAccChInstall = cfgFileReader.ReadBoolean();
                var GvcFeatureAccChEnable = cfgFileReader.ReadBoolean();
                var GvcFeatureAccChName = cfgFileReader.ReadString();
                var GvcFeatureAccChType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var GvcFeatureAccChSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var GvcFeatureAccChLineColor = Color.FromArgb(cfgFileReader.ReadInt32());

                var ImuChInstall = cfgFileReader.ReadBoolean();
                var ImuChEnable = cfgFileReader.ReadBoolean();
                var ImuChName = cfgFileReader.ReadString();
                var ImuChType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuChSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuChLineColor = Color.FromArgb(cfgFileReader.ReadInt32());

                var ImuAgmChXInstall = cfgFileReader.ReadBoolean();
                var ImuAgmChXEnable = cfgFileReader.ReadBoolean();
                var ImuAgmChXName = cfgFileReader.ReadString();
                var ImuAgmChXType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuAgmChXSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuAgmChXLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                var ImuAgmChYInstall = cfgFileReader.ReadBoolean();
                var ImuAgmChYEnable = cfgFileReader.ReadBoolean();
                var ImuAgmChYName = cfgFileReader.ReadString();
                var ImuAgmChYType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuAgmChYSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuAgmChYLineColor = Color.FromArgb(cfgFileReader.ReadInt32());
                var ImuAgmChZInstall = cfgFileReader.ReadBoolean();
                var ImuAgmChZEnable = cfgFileReader.ReadBoolean();
                var ImuAgmChZName = cfgFileReader.ReadString();
                var ImuAgmChZType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuAgmChZSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuAgmChZLineColor = Color.FromArgb(cfgFileReader.ReadInt32());                
                // Per-sensor settings close the record. They are the accelerometer range,
                // gyroscope range and sensor mode as ushort codes, the sensor model as a single
                // byte, and a float refresh rate that only advances the reader.
                var ImuAccFullScale = AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuGyroFullScale = GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuSensorMode = SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var ImuSensorModel = SensorModelHelper.FromByteToSensorModel(cfgFileReader.ReadByte());
                var gvc_imu_refresh_rate = cfgFileReader.ReadSingle();

                // Only the first 36 records get a slot here, because numEfaChannels grows only
                // inside this branch. Any later record is stored only if it is Fsw and an Fsw slot
                // is free; otherwise it is read and dropped.
                if (numEfaChannels < _maxEmgImuCh)
                {
                    // An Fsw record still takes this slot for its IMU, AGM and SensorConfiguration
                    // entries and advances numEfaChannels, but the EFA and accelerometer map
                    // entries at this index keep their old contents. Example: record types Emg,
                    // Fsw, Emg fill EFA slots 0 and 2, leave EFA slot 1 untouched, and also copy
                    // the Fsw record to slot 36.
                    if (EmgChType != ChannelType.Fsw)
                    {
                        // EFA/EMG channels
                        configuration.InstalledEfaChannels[numEfaChannels] = EmgChInstall;
                        configuration.EnabledEfaChannels[numEfaChannels] = EmgChEnable;
                        configuration.EfaChannelName[numEfaChannels] = EmgChName;
                        // The scale is fixed at 1.0 and is not read from the file.
                        configuration.EfaChannelScale[numEfaChannels] = 1.0f;
                        configuration.EfaChannelType[numEfaChannels] = EmgChType;
                        configuration.EfaChannelSide[numEfaChannels] = EmgChSide;
                        configuration.EfaChannelLineColor[numEfaChannels] = EmgChLineColor;

                        // Only the Emg and Analog types set a unit and full scale. Any other
                        // non-Fsw type leaves EfaChannelUnit and EfaChannelFullScale at this index
                        // unchanged.
                        switch (EmgChType)
                        {
                            case ChannelType.Emg:
                                configuration.EfaChannelUnit[numEfaChannels] = "μV";
                                configuration.EfaChannelFullScale[numEfaChannels] = SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;
                                break;
                            case ChannelType.Analog:
                                configuration.EfaChannelUnit[numEfaChannels] = "V";
                                configuration.EfaChannelFullScale[numEfaChannels] = 3.3f;
                                break;
                        }

                        // EFA accelerometer channel
                        configuration.InstalledAccFswMapChannels[numEfaChannels] = GvcFeatureAccChInstall;
                        configuration.EnabledAccFswMapChannels[numEfaChannels] = GvcFeatureAccChEnable;
                        configuration.AccFswMapChannelName[numEfaChannels] = GvcFeatureAccChName;
                        configuration.AccFswMapChannelScale[numEfaChannels] = 1.0f;
                        configuration.AccFswMapChannelType[numEfaChannels] = GvcFeatureAccChType;
                        configuration.AccFswMapChannelSide[numEfaChannels] = GvcFeatureAccChSide;
                        configuration.AccFswMapChannelLineColor[numEfaChannels] = GvcFeatureAccChLineColor;
                        configuration.AccFswMapChannelUnit[numEfaChannels] = "g";
                        // The full scale is the numeric value of the range code read with this
                        // record, so the accelerometer map entry and the X axis entry below get
                        // the same number.
                        configuration.AccFswMapChannelFullScale[numEfaChannels] =
                            AccelerometerFullScaleHelper.ConvertEnumToUShort(ImuAccFullScale);
                    }

                    // IMU/FSW channels
                    configuration.InstalledImuChannels[numEfaChannels] = ImuChInstall;
                    // IMU entries are written for every record that gets a slot, Fsw included.
                    // Each gets an empty unit and a fixed scale and full scale of 1.0.
                    configuration.EnabledImuChannels[numEfaChannels] = ImuChEnable;
                    configuration.ImuChannelName[numEfaChannels] = ImuChName;
                    configuration.ImuChannelUnit[numEfaChannels] = "";
                    configuration.ImuChannelScale[numEfaChannels] = 1.0f;
                    configuration.ImuChannelType[numEfaChannels] = ImuChType;
                    configuration.ImuChannelSide[numEfaChannels] = ImuChSide;
                    configuration.ImuChannelLineColor[numEfaChannels] = ImuChLineColor;
                    configuration.ImuChannelFullScale[numEfaChannels] = 1.0f;

                    // IMU Acc/Gyro/Mag channels
                    configuration.InstalledImuAgmChannels[3 * numEfaChannels] = ImuAgmChXInstall;
                    configuration.EnabledImuAgmChannels[3 * numEfaChannels] = ImuAgmChXEnable;
                    configuration.ImuAgmChannelName[3 * numEfaChannels] = ImuAgmChXName;
                    configuration.ImuAgmChannelUnit[3 * numEfaChannels] = "g";
                    configuration.ImuAgmChannelScale[3 * numEfaChannels] = 1.0f;
                    configuration.ImuAgmChannelType[3 * numEfaChannels] = ImuAgmChXType;
                    configuration.ImuAgmChannelSide[3 * numEfaChannels] = ImuAgmChXSide;
                    configuration.ImuAgmChannelLineColor[3 * numEfaChannels] = ImuAgmChXLineColor;
                    configuration.ImuAgmChannelFullScale[3 * numEfaChannels] =
                        AccelerometerFullScaleHelper.ConvertEnumToUShort(ImuAccFullScale);

                    configuration.InstalledImuAgmChannels[3 * numEfaChannels + 1] = ImuAgmChYInstall;
                    configuration.EnabledImuAgmChannels[3 * numEfaChannels + 1] = ImuAgmChYEnable;
                    configuration.ImuAgmChannelName[3 * numEfaChannels + 1] = ImuAgmChYName;
                    configuration.ImuAgmChannelUnit[3 * numEfaChannels + 1] = "D/s";
                    configuration.ImuAgmChannelScale[3 * numEfaChannels + 1] = 1.0f;
                    configuration.ImuAgmChannelType[3 * numEfaChannels + 1] = ImuAgmChYType;
                    configuration.ImuAgmChannelSide[3 * numEfaChannels + 1] = ImuAgmChYSide;
                    configuration.ImuAgmChannelLineColor[3 * numEfaChannels + 1] = ImuAgmChYLineColor;
                    configuration.ImuAgmChannelFullScale[3 * numEfaChannels + 1] =
                        GyroscopeFullScaleHelper.ConvertEnumToUShort(ImuGyroFullScale);

                    configuration.InstalledImuAgmChannels[3 * numEfaChannels + 2] = ImuAgmChZInstall;
                    configuration.EnabledImuAgmChannels[3 * numEfaChannels + 2] = ImuAgmChZEnable;
                    configuration.ImuAgmChannelName[3 * numEfaChannels + 2] = ImuAgmChZName;
                    configuration.ImuAgmChannelUnit[3 * numEfaChannels + 2] = "μT";
                    configuration.ImuAgmChannelScale[3 * numEfaChannels + 2] = 1.0f;
                    configuration.ImuAgmChannelType[3 * numEfaChannels + 2] = ImuAgmChZType;
                    configuration.ImuAgmChannelSide[3 * numEfaChannels + 2] = ImuAgmChZSide;
                    configuration.ImuAgmChannelLineColor[3 * numEfaChannels + 2] = ImuAgmChZLineColor;
                    configuration.ImuAgmChannelFullScale[3 * numEfaChannels + 2] = 4900f;

                    // Besides the numeric full scales above, the range codes, mode and model are
                    // kept per slot as enums.
                    configuration.SensorConfiguration[numEfaChannels].AccelerometerFullScale = ImuAccFullScale;
                    configuration.SensorConfiguration[numEfaChannels].GyroscopeFullScale = ImuGyroFullScale;

                    {
                        configuration.SensorConfiguration[numEfaChannels].SensorMode = ImuSensorMode;
                    }

                    configuration.SensorConfiguration[numEfaChannels].SensorModel = ImuSensorModel;

                    // This counter never exceeds 36, so the branch above is skipped for every
                    // record after the 36th.
                    numEfaChannels++;
                }

                // Fsw records are stored after the first 36 slots, at _maxEmgImuCh +
                // numFswChannels, as far as the EFA, accelerometer map and SensorConfiguration arrays
                // have room.
                if (numFswChannels < _maxFswCh)
                {
                    // An Fsw record's EFA and accelerometer map entries get a fixed unit of V and
                    // a full scale of 4, instead of the Emg or accelerometer values used in the
                    // low slots. Its SensorConfiguration entry is also written at this Fsw index.
                    if (EmgChType == ChannelType.Fsw)
                    {
                        configuration.InstalledEfaChannels[_maxEmgImuCh + numFswChannels] = EmgChInstall;
                        configuration.EnabledEfaChannels[_maxEmgImuCh + numFswChannels] = EmgChEnable;
                        configuration.EfaChannelName[_maxEmgImuCh + numFswChannels] = EmgChName;
                        configuration.EfaChannelScale[_maxEmgImuCh + numFswChannels] = 1.0f;
                        configuration.EfaChannelType[_maxEmgImuCh + numFswChannels] = EmgChType;
                        configuration.EfaChannelSide[_maxEmgImuCh + numFswChannels] = EmgChSide;
                        configuration.EfaChannelLineColor[_maxEmgImuCh + numFswChannels] = EmgChLineColor;
                        configuration.EfaChannelUnit[_maxEmgImuCh + numFswChannels] = "V";
                        configuration.EfaChannelFullScale[_maxEmgImuCh + numFswChannels] = 4f;

                        configuration.InstalledAccFswMapChannels[_maxEmgImuCh + numFswChannels] =
                            GvcFeatureAccChInstall;
                        configuration.EnabledAccFswMapChannels[_maxEmgImuCh + numFswChannels] = GvcFeatureAccChEnable;
                        configuration.AccFswMapChannelName[_maxEmgImuCh + numFswChannels] = GvcFeatureAccChName;
                        configuration.AccFswMapChannelScale[_maxEmgImuCh + numFswChannels] = 1.0f;
                        configuration.AccFswMapChannelType[_maxEmgImuCh + numFswChannels] = GvcFeatureAccChType;
                        configuration.AccFswMapChannelSide[_maxEmgImuCh + numFswChannels] = GvcFeatureAccChSide;
                        configuration.AccFswMapChannelLineColor[_maxEmgImuCh + numFswChannels] = GvcFeatureAccChLineColor;
                        configuration.AccFswMapChannelUnit[_maxEmgImuCh + numFswChannels] = "V";
                        configuration.AccFswMapChannelFullScale[_maxEmgImuCh + numFswChannels] = 4;

                        configuration.SensorConfiguration[_maxEmgImuCh + numFswChannels].AccelerometerFullScale =
                            ImuAccFullScale;
                        configuration.SensorConfiguration[_maxEmgImuCh + numFswChannels].GyroscopeFullScale =
                            ImuGyroFullScale;
                        configuration.SensorConfiguration[_maxEmgImuCh + numFswChannels].SensorMode = ImuSensorMode;
                        configuration.SensorConfiguration[_maxEmgImuCh + numFswChannels].SensorModel = ImuSensorModel;
                        // When numFswChannels reaches the number of slots past 36, further Fsw
                        // records are read but not stored.
                        numFswChannels++;
                    }
                }
            }

            // Eighteen fixed-size entries are read only to skip them. Each holds a bool, a ushort,
            // a float, two ints and a bool, which is 16 bytes with one-byte booleans, so the block
            // is 288 bytes in total.
            for (var i = 0; i < 18; i++)
            {
                var unknown_channelActivate = cfgFileReader.ReadBoolean();
                var unknown_channelType = cfgFileReader.ReadUInt16();
                var unknown_sampleFreaquency = cfgFileReader.ReadSingle();
                var unknown_sensorNum = cfgFileReader.ReadInt32();
                var unknown_channelAxis = cfgFileReader.ReadInt32();
                var unknown_channelInstalled = cfgFileReader.ReadBoolean();
            }

            // Row 0 of the analog output routing has 40 entries of channel type, sensor number and
            // axis. An entry whose sensor number is 36 or more is reset to Undefined with sensor
            // and axis 0. Example: sensor number 40 becomes Undefined, 0, 0, while 35 is kept.
            // Negative numbers pass through unchanged.
            for (var i = 0; i < 40; i++)
            {
                configuration.AnalogOutputChannelType[0, i] =
                    ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[0, i] =
                    cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[0, i] = cfgFileReader.ReadInt32();

                if (configuration.AnalogOutputSensorNum[0, i] >= _maxEmgImuCh)
                {
                    configuration.AnalogOutputChannelType[0, i] = ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[0, i] = 0;
                    configuration.AnalogOutputChannelAxis[0, i] = 0;
                }
            }

            // Row 1 has the same layout and the same reset rule. The two rows are stored back to
            // back, so row 0 must be fully consumed first.
            for (var i = 0; i < 40; i++)
            {
                configuration.AnalogOutputChannelType[1, i] =
                    ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[1, i] =
                    cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[1, i] =
                    cfgFileReader.ReadInt32();

                if (configuration.AnalogOutputSensorNum[1, i] >= _maxEmgImuCh)
                {
                    configuration.AnalogOutputChannelType[1, i] = ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[1, i] = 0;
                    configuration.AnalogOutputChannelAxis[1, i] = 0;
                }
            }
            
            // The insole range codes come after both tables. They are stored in the capture
            // settings and also kept in locals, so the insole loop can turn them into numeric full
            // scales.
            baseAccelFullScale =
                AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_AccelerometerFullScale = baseAccelFullScale;
            baseGyroFullScale =
                GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_GyroscopeFullScale = baseGyroFullScale;

            // There are two insoles, each with a main descriptor followed by an IMU descriptor and
            // three AGM descriptors. Only the main descriptor has an installed flag, and every
            // descriptor ends with an int sensor number that is discarded. Insole i uses AGM
            // entries 3i to 3i+2, so insole 1 fills 3, 4 and 5.
            for (var i = 0; i < 2; ++i)
            {
                configuration.InstalledInsoles[i] = cfgFileReader.ReadBoolean();
                configuration.EnabledInsoles[i] = cfgFileReader.ReadBoolean();
                // The enabled state is copied into the capture settings, so both places hold the
                // same value after reading.
                configuration.CaptureConfiguration.EnabledInsole[i] = configuration.EnabledInsoles[i];

                configuration.InsoleName[i] = cfgFileReader.ReadString();
                configuration.InsoleSize[i] =
                    InsoleSizeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleSide[i] =
                    ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var unknown_sensorNum = cfgFileReader.ReadInt32();
                configuration.InsoleUnit[i] = "kPa";
                configuration.InsoleScale[i] = 1.0f;
                // Unit, scale and full scale are fixed: pressure in kPa with a full scale of 800.
                configuration.InsoleFullScale[i] = 800f;

                configuration.EnabledInsoleImuChannels[i] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuChannelName[i] = cfgFileReader.ReadString();
                configuration.InsoleImuChannelType[i] = ChannelTypeHelper.ConvertUShortToEnum(
                    cfgFileReader.ReadUInt16());
                configuration.InsoleImuChannelSide[i] = ChannelSideHelper.ConvertUShortToEnum(
                    cfgFileReader.ReadUInt16());
                // The same local is reused for every discarded sensor number in this loop. Only
                // the read matters, since it advances the stream.
                unknown_sensorNum = cfgFileReader.ReadInt32();
                configuration.InsoleImuChannelUnit[i] = "";
                configuration.InsoleImuChannelScale[i] = 1.0f;
                configuration.InsoleImuChannelFullScale[i] = 1.0f;

                configuration.EnabledInsoleImuAgmChannels[3 * i] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * i] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * i] = ChannelTypeHelper.ConvertUShortToEnum(
                    cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * i] = ChannelSideHelper.ConvertUShortToEnum(
                    cfgFileReader.ReadUInt16());
                unknown_sensorNum = cfgFileReader.ReadInt32();
                // The accelerometer and gyroscope axes take the shared insole ranges read before
                // this loop, so both insoles get the same full scales.
                configuration.InsoleImuAgmChannelFullScale[3 * i] =
                    AccelerometerFullScaleHelper.ConvertEnumToUShort(baseAccelFullScale);
                configuration.InsoleImuAgmChannelUnit[3 * i] = "g";
                configuration.InsoleImuAgmChannelScale[3 * i] = 1.0f;

                configuration.EnabledInsoleImuAgmChannels[3 * i + 1] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * i + 1] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * i + 1] = ChannelTypeHelper.ConvertUShortToEnum(
                    cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * i + 1] = ChannelSideHelper.ConvertUShortToEnum(
                    cfgFileReader.ReadUInt16());
                unknown_sensorNum = cfgFileReader.ReadInt32();
                configuration.InsoleImuAgmChannelFullScale[3 * i + 1] =
                    GyroscopeFullScaleHelper.ConvertEnumToUShort(baseGyroFullScale);
                configuration.InsoleImuAgmChannelUnit[3 * i + 1] = "D/s";
                configuration.InsoleImuAgmChannelScale[3 * i + 1] = 1.0f;

                configuration.EnabledInsoleImuAgmChannels[3 * i + 2] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * i + 2] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * i + 2] = ChannelTypeHelper.ConvertUShortToEnum(
                    cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * i + 2] = ChannelSideHelper.ConvertUShortToEnum(
                    cfgFileReader.ReadUInt16());
                unknown_sensorNum = cfgFileReader.ReadInt32();
                configuration.InsoleImuAgmChannelUnit[3 * i + 2] = "μT";
                configuration.InsoleImuAgmChannelScale[3 * i + 2] = 1.0f;
                // The magnetometer axis has a fixed full scale of 4900 μT, the same as the sensor
                // AGM Z entries.
                configuration.InsoleImuAgmChannelFullScale[3 * i + 2] = 4900f;
            }

            // There are 32 analog channels. Unlike the sensor slots, each full scale is read from
            // the file as a float, while the unit V and scale 1.0 are fixed.
            for (var i = 0; i < 32; ++i)
            {
                configuration.InstalledAnalogChannel[i] = cfgFileReader.ReadBoolean();
                configuration.EnabledAnalogChannel[i] = cfgFileReader.ReadBoolean();
                configuration.AnalogChannelName[i] = cfgFileReader.ReadString();
                configuration.AnalogChannelType[i] =
                    ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogChannelSide[i] =
                    ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var unknown_sensorNum = cfgFileReader.ReadInt32();
                configuration.AnalogChannelFullScale[i] = cfgFileReader.ReadSingle();
                configuration.AnalogChannelUnit[i] = "V";
                configuration.AnalogChannelScale[i] = 1.0f;
            }

            // The four HDsEmg entries use the same layout as the analog channels: a descriptor, a
            // discarded sensor number, then a float full scale.
            for (var i = 0; i < 4; ++i)
            {
                configuration.InstalledHDsEmg[i] = cfgFileReader.ReadBoolean();
                configuration.EnabledHDsEmg[i] = cfgFileReader.ReadBoolean();
                configuration.HDsEmgName[i] = cfgFileReader.ReadString();
                configuration.HDsEmgType[i] =
                    ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.HDsEmgSide[i] =
                    ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var unknown_sensorNum = cfgFileReader.ReadInt32();
                configuration.HDsEmgFullScale[i] = cfgFileReader.ReadSingle();
                configuration.HDsEmgUnit[i] = "V";
                configuration.HDsEmgScale[i] = 1.0f;
            }

            // The last two ushorts are the analog trigger mode and the voltage range. Nothing
            // after them is read, so on return the stream sits just past the voltage range.
            configuration.CaptureConfiguration.Analog_TriggerMode = (AnalogTriggerModeHelper.
                ConvertUShortToEnum(cfgFileReader.ReadUInt16()));
           
            configuration.CaptureConfiguration.Analog_VoltageFullScale = VoltageFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
        }
    }
}
