/*
 * Decodes one fixed binary layout of a configuration file into a ConfigurationExportBase, field by
 * field in stream order. First come capture settings and foot switch transducer settings, then a
 * run of metadata that is read and dropped, then a counted list of per-channel records, then a
 * block of discarded records, and last two analog output tables. Because BinaryReader only moves
 * forward, every field has to be consumed in order, even ones that are thrown away, or every later
 * value shifts. The method writes into arrays the target object already holds and does not
 * allocate any of them.
 */
using System.Drawing;
using System.IO;
using EmgAndMotionToolsCfgReader.Definitions;
using EmgAndMotionToolsCfgReader.Helper;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;

namespace EmgAndMotionToolsCfgReader
{
    internal partial class CfgIo
    {
        /// <summary>
        /// Returns nothing and does no checking of its own. A stream that ends early throws
        /// BinaryReader's EndOfStreamException partway through, and the target is left partly
        /// filled.
        /// </summary>
        private static void ReadFileVersion_14(BinaryReader cfgFileReader, ConfigurationExportBase configurationExportBase)
        {
            // 36 is the number of per-sensor slots filled from the channel list. It is also the
            // offset where the foot switch slots begin and the bound for accepted analog output
            // sensor numbers. Slot-indexed arrays therefore need at least 38 entries, and the
            // three-per-slot AGM arrays need at least 108.
            const int SUM_NB_DEVICES = 36;
            // At most two Fsw-typed records are kept, in slots 36 and 37.
            const int NB_FSW_CHANNELS = 2;

            // Record count for the channel loop below. It is read as unsigned, so the int loop
            // counter and the count are compared as long. A count of zero skips the loop and
            // leaves all slot arrays untouched.
            var numConfigurationChannels = cfgFileReader.ReadUInt32();

            // Every enum field here is stored as a two-byte UInt16 code and mapped through its
            // helper.
            configurationExportBase.CaptureConfiguration.FootSwProtocol = FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            // ReadBoolean takes one byte and ReadInt32 takes four little-endian bytes, so the
            // trigger group spans 6 bytes.
            configurationExportBase.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();
            configurationExportBase.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();

            // Seven UInt16 codes (14 bytes) in fixed order: P, X and B for EMG, then P, X and B
            // for IMU, then the combined X type.
            configurationExportBase.CaptureConfiguration.EMG_AcqPType = EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqXType = EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqBType = EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.IMU_AcqPType = ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.IMU_AcqXType = ImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.IMU_AcqBType = ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            // Read TransducerChannels enable
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_A = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_1 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_5 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_T = cfgFileReader.ReadBoolean();
       
            // All four thresholds come after all four enable flags rather than alternating with
            // them. Each threshold is an 8-byte double, so one foot switch block spans 4 + 32 = 36
            // bytes.
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_A = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_1 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_5 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_T = cfgFileReader.ReadDouble();

            // Foot switch B repeats exactly the layout of A directly after it.
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_A = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_1 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_5 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerEnabled.T_T = cfgFileReader.ReadBoolean();

            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_A = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_1 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_5 = cfgFileReader.ReadDouble();
            configurationExportBase.CaptureConfiguration.FootSwBTransducerThreshold.T_T = cfgFileReader.ReadDouble();

            // Pad reserved
            cfgFileReader.ReadUInt16();
            // Finalising capture operator
            cfgFileReader.ReadString();
            // Is Acq repaired
            cfgFileReader.ReadUInt16();
            // End capture date
            cfgFileReader.ReadInt32();
            // Closing Capture Center
            cfgFileReader.ReadString();
            // Acqx Path
            cfgFileReader.ReadString();

            // SessionMode and generalSettings not present in these files
            // Sampling rate
            var globalSamplingRate = cfgFileReader.ReadInt32();
            globalSamplingRate = cfgFileReader.ReadInt32();

            // This unlabelled UInt16 is consumed only to keep the following fields aligned.
            cfgFileReader.ReadUInt16();
            // FSW is dropping frames
            cfgFileReader.ReadUInt16();
            // EMG TTL filter
            cfgFileReader.ReadBoolean();
            // External TTL transmission
            cfgFileReader.ReadBoolean();
            // EMG stabilization delay
            cfgFileReader.ReadInt32();
            // Recommended Stimulation
            cfgFileReader.ReadBoolean();


            // The two counters advance independently. nAnalogChannelSeen goes up on every record
            // while it is below 36, so it equals min(i, 36). nFswChannelSeen goes up only on
            // Fsw-typed records, up to 2.
            int nAnalogChannelSeen = 0;
            int nFswChannelSeen = 0;
            for (var i = 0; i < numConfigurationChannels; i++)
            {
                #region EMG channels

                // Each record holds six channel blocks of identical layout: installed flag,
                // enabled flag, length-prefixed string, type code, side code and a 32-bit color.
                // They come in the order EMG, AccFswMap, the block stored as IMU, acceleration,
                // gyroscope and magnetometer, and sensor-wide fields follow. The whole record is
                // read before any routing, so the stream stays aligned whatever the record is used
                // for.
                var emgChannelInstalled = cfgFileReader.ReadBoolean();
                var emgChannelEnabled = cfgFileReader.ReadBoolean();
                var emgChannelName = cfgFileReader.ReadString();
                var emgChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var emgChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // FromArgb with one int splits it into alpha (top byte), red, green and blue.
                var emgChannelColor = Color.FromArgb(cfgFileReader.ReadInt32());

                var accFSwMapChannelInstalled = cfgFileReader.ReadBoolean();
                var accFSwMapChannelEnabled = cfgFileReader.ReadBoolean();
                var accFSwMapChannelName = cfgFileReader.ReadString();
                var accFSwMapChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var accFSwMapChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var accFSwMapChannelColor = Color.FromArgb(cfgFileReader.ReadInt32());

                var fswChannelInstalled = cfgFileReader.ReadBoolean();
                var fswChannelEnabled = cfgFileReader.ReadBoolean();
                var fswChannelName = cfgFileReader.ReadString();
                var fswChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var fswChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var fswChannelColor = Color.FromArgb(cfgFileReader.ReadInt32());

                var accelerationChannelInstalled = cfgFileReader.ReadBoolean();
                var accelerationChannelEnabled = cfgFileReader.ReadBoolean();
                var accelerationChannelName = cfgFileReader.ReadString();
                var accelerationChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var accelerationChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var accelerationChannelColor = Color.FromArgb(cfgFileReader.ReadInt32());

                var gyroscopeChannelInstalled = cfgFileReader.ReadBoolean();
                var gyroscopeChannelEnabled = cfgFileReader.ReadBoolean();
                var gyroscopeChannelName = cfgFileReader.ReadString();
                var gyroscopeChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var gyroscopeChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var gyroscopeChannelColor = Color.FromArgb(cfgFileReader.ReadInt32());

                var magnetometerChannelInstalled = cfgFileReader.ReadBoolean();
                var magnetometerChannelEnabled = cfgFileReader.ReadBoolean();
                var magnetometerChannelName = cfgFileReader.ReadString();
                var magnetometerChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var magnetometerChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                var magnetometerChannelColor = Color.FromArgb(cfgFileReader.ReadInt32());

                // Sensor-wide fields close the record: two full-scale codes, a mode code, a
                // one-byte model code and a 4-byte float. One record therefore spans 6 × 10 bytes
                // plus its six strings, plus 11 bytes.
                var accelerationFullScale = AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

                var gyroscopeFullScale = GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

                var sensorMode = SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

                var sensorModel = SensorModelHelper.FromByteToSensorModel(cfgFileReader.ReadByte());
                var temperature = cfgFileReader.ReadSingle();

                // Once 36 records have taken slots, later records can only reach the foot switch
                // branch below. Non-Fsw records past that point are read and not stored.
                if(nAnalogChannelSeen < SUM_NB_DEVICES)
                {
                    // The EMG block's type decides the routing. A Fsw-typed record among the first
                    // 36 still takes a slot: its IMU, AGM and sensor fields are stored there, but
                    // its EFA and AccFswMap entries at that index are not written. The same record
                    // is also copied to a foot switch slot below. Example: if record 10 is Fsw,
                    // IMU slot 10 gets its data, EFA slot 10 keeps its earlier content, and EFA
                    // slot 36 receives it.
                    if (emgChannelType != ChannelType.Fsw)
                    {
                        configurationExportBase.InstalledEfaChannels[nAnalogChannelSeen] = emgChannelInstalled;
                        configurationExportBase.EnabledEfaChannels[nAnalogChannelSeen] = emgChannelEnabled;
                        configurationExportBase.EfaChannelName[nAnalogChannelSeen] = emgChannelName;
                        configurationExportBase.EfaChannelScale[nAnalogChannelSeen] = 1.0f;
                        configurationExportBase.EfaChannelType[nAnalogChannelSeen] = emgChannelType;
                        configurationExportBase.EfaChannelSide[nAnalogChannelSeen] = emgChannelSide;
                        configurationExportBase.EfaChannelLineColor[nAnalogChannelSeen] = emgChannelColor;
                        // Only Emg and Analog set a unit and a full scale. Any other non-Fsw type
                        // leaves those two entries as they were before the call.
                        switch (emgChannelType)
                        {
                            case ChannelType.Emg:
                                configurationExportBase.EfaChannelUnit[nAnalogChannelSeen] = "μV";
                                configurationExportBase.EfaChannelFullScale[nAnalogChannelSeen] = SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;
                                break;
                            case ChannelType.Analog:
                                configurationExportBase.EfaChannelUnit[nAnalogChannelSeen] = "V";
                                configurationExportBase.EfaChannelFullScale[nAnalogChannelSeen] = 3.3f;
                                break;
                        }

                        configurationExportBase.InstalledAccFswMapChannels[nAnalogChannelSeen] = accFSwMapChannelInstalled;
                        configurationExportBase.EnabledAccFswMapChannels[nAnalogChannelSeen] = accFSwMapChannelEnabled;
                        configurationExportBase.AccFswMapChannelName[nAnalogChannelSeen] = accFSwMapChannelName;
                        configurationExportBase.AccFswMapChannelScale[nAnalogChannelSeen] = 1.0f;
                        configurationExportBase.AccFswMapChannelType[nAnalogChannelSeen] = accFSwMapChannelType;
                        configurationExportBase.AccFswMapChannelSide[nAnalogChannelSeen] = accFSwMapChannelSide;
                        configurationExportBase.AccFswMapChannelLineColor[nAnalogChannelSeen] = accFSwMapChannelColor;
                        configurationExportBase.AccFswMapChannelUnit[nAnalogChannelSeen] = "g";
                        // The stored full scale is the numeric value the helper returns for the
                        // accelerometer enum, not the enum itself. The same conversion is used for
                        // the acceleration AGM entry of this slot.
                        configurationExportBase.AccFswMapChannelFullScale[nAnalogChannelSeen] = AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerationFullScale);
                    }
                    // IMU entries are written for every record that takes one of the first 36
                    // slots, Fsw or not. They get an empty unit and a scale and full scale of 1.
                    configurationExportBase.InstalledImuChannels[nAnalogChannelSeen] = fswChannelInstalled;
                    configurationExportBase.EnabledImuChannels[nAnalogChannelSeen] = fswChannelEnabled;
                    configurationExportBase.ImuChannelName[nAnalogChannelSeen] = fswChannelName;
                    configurationExportBase.ImuChannelUnit[nAnalogChannelSeen] = "";
                    configurationExportBase.ImuChannelScale[nAnalogChannelSeen] = 1.0f;
                    configurationExportBase.ImuChannelType[nAnalogChannelSeen] = fswChannelType;
                    configurationExportBase.ImuChannelSide[nAnalogChannelSeen] = fswChannelSide;
                    configurationExportBase.ImuChannelLineColor[nAnalogChannelSeen] = fswChannelColor;
                    configurationExportBase.ImuChannelFullScale[nAnalogChannelSeen] = 1.0f;

                    // AGM arrays hold three entries per slot: acceleration at n*3, gyroscope at
                    // n*3+1 and magnetometer at n*3+2. Example: slot 5 fills entries 15, 16 and
                    // 17, and the last slot, 35, reaches entry 107.
                    configurationExportBase.InstalledImuAgmChannels[nAnalogChannelSeen * 3 + 0] = accelerationChannelInstalled;
                    configurationExportBase.EnabledImuAgmChannels[nAnalogChannelSeen * 3 + 0] = accelerationChannelEnabled;
                    configurationExportBase.ImuAgmChannelName[nAnalogChannelSeen * 3 + 0] = accelerationChannelName;
                    configurationExportBase.ImuAgmChannelUnit[nAnalogChannelSeen * 3 + 0] = "g";
                    configurationExportBase.ImuAgmChannelScale[nAnalogChannelSeen * 3 + 0] = 1.0f;
                    configurationExportBase.ImuAgmChannelType[nAnalogChannelSeen * 3 + 0] = accelerationChannelType;
                    configurationExportBase.ImuAgmChannelSide[nAnalogChannelSeen * 3 + 0] = accelerationChannelSide;
                    configurationExportBase.ImuAgmChannelLineColor[nAnalogChannelSeen * 3 + 0] = accelerationChannelColor;
                    configurationExportBase.ImuAgmChannelFullScale[nAnalogChannelSeen * 3 + 0] = AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerationFullScale);

                    configurationExportBase.InstalledImuAgmChannels[nAnalogChannelSeen * 3 + 1] = gyroscopeChannelInstalled;
                    configurationExportBase.EnabledImuAgmChannels[nAnalogChannelSeen * 3 + 1] = gyroscopeChannelEnabled;
                    configurationExportBase.ImuAgmChannelName[nAnalogChannelSeen * 3 + 1] = gyroscopeChannelName;
                    configurationExportBase.ImuAgmChannelUnit[nAnalogChannelSeen * 3 + 1] = "D/s";
                    configurationExportBase.ImuAgmChannelScale[nAnalogChannelSeen * 3 + 1] = 1.0f;
                    configurationExportBase.ImuAgmChannelType[nAnalogChannelSeen * 3 + 1] = gyroscopeChannelType;
                    configurationExportBase.ImuAgmChannelSide[nAnalogChannelSeen * 3 + 1] = gyroscopeChannelSide;
                    configurationExportBase.ImuAgmChannelLineColor[nAnalogChannelSeen * 3 + 1] = gyroscopeChannelColor;
                    configurationExportBase.ImuAgmChannelFullScale[nAnalogChannelSeen * 3 + 1] = GyroscopeFullScaleHelper.ConvertEnumToUShort(gyroscopeFullScale);

                    configurationExportBase.InstalledImuAgmChannels[nAnalogChannelSeen * 3 + 2] = magnetometerChannelInstalled;
                    configurationExportBase.EnabledImuAgmChannels[nAnalogChannelSeen * 3 + 2] = magnetometerChannelEnabled;
                    configurationExportBase.ImuAgmChannelName[nAnalogChannelSeen * 3 + 2] = magnetometerChannelName;
                    configurationExportBase.ImuAgmChannelUnit[nAnalogChannelSeen * 3 + 2] = "μT";
                    configurationExportBase.ImuAgmChannelScale[nAnalogChannelSeen * 3 + 2] = 1.0f;
                    configurationExportBase.ImuAgmChannelType[nAnalogChannelSeen * 3 + 2] = magnetometerChannelType;
                    configurationExportBase.ImuAgmChannelSide[nAnalogChannelSeen * 3 + 2] = magnetometerChannelSide;
                    configurationExportBase.ImuAgmChannelLineColor[nAnalogChannelSeen * 3 + 2] = magnetometerChannelColor;
                    // The Magnetometer full scale is a ushort, but there is a unique MagnetometerFullScale by sensor
                    configurationExportBase.ImuAgmChannelFullScale[nAnalogChannelSeen * 3 + 2] = 4900f;

                    // The sensor-wide fields go into the same index as the channel data, so slot n
                    // of every per-slot array describes the same record.
                    configurationExportBase.SensorConfiguration[nAnalogChannelSeen].AccelerometerFullScale = accelerationFullScale;
                    configurationExportBase.SensorConfiguration[nAnalogChannelSeen].GyroscopeFullScale = gyroscopeFullScale;
                    {
                        configurationExportBase.SensorConfiguration[nAnalogChannelSeen].SensorMode = sensorMode;
                    }
                    configurationExportBase.SensorConfiguration[nAnalogChannelSeen].SensorModel = sensorModel;
                    // The increment sits inside the guard, so slots fill contiguously from 0 with
                    // no gaps and stop at 36.
                    nAnalogChannelSeen++;
                }
                // This check runs for every record, independent of the analog branch, which is why
                // one Fsw record can land in both places.
                if (nFswChannelSeen < NB_FSW_CHANNELS)
                {
                    if (emgChannelType == ChannelType.Fsw)
                    {
                        // Foot switch records are placed after the 36 sensor slots: the first at
                        // 36, the second at 37. A third or later Fsw record is read but not
                        // stored.
                        configurationExportBase.InstalledEfaChannels[SUM_NB_DEVICES + nFswChannelSeen] = emgChannelInstalled;
                        configurationExportBase.EnabledEfaChannels[SUM_NB_DEVICES + nFswChannelSeen] = emgChannelEnabled;
                        configurationExportBase.EfaChannelName[SUM_NB_DEVICES + nFswChannelSeen] = emgChannelName;
                        configurationExportBase.EfaChannelScale[SUM_NB_DEVICES + nFswChannelSeen] = 1.0f;
                        configurationExportBase.EfaChannelType[SUM_NB_DEVICES + nFswChannelSeen] = emgChannelType;
                        configurationExportBase.EfaChannelSide[SUM_NB_DEVICES + nFswChannelSeen] = emgChannelSide;
                        configurationExportBase.EfaChannelLineColor[SUM_NB_DEVICES + nFswChannelSeen] = emgChannelColor;
                        // Unlike the analog branch, unit and full scale here are fixed values, not
                        // derived from any code read. The AccFswMap entries below likewise get a
                        // fixed unit and full scale instead of the accelerometer full scale.
                        configurationExportBase.EfaChannelUnit[SUM_NB_DEVICES + nFswChannelSeen] = "V";
                        configurationExportBase.EfaChannelFullScale[SUM_NB_DEVICES + nFswChannelSeen] = 4.0f;

                        configurationExportBase.InstalledAccFswMapChannels[SUM_NB_DEVICES + nFswChannelSeen] = accFSwMapChannelInstalled;
                        configurationExportBase.EnabledAccFswMapChannels[SUM_NB_DEVICES + nFswChannelSeen] = accFSwMapChannelEnabled;
                        configurationExportBase.AccFswMapChannelName[SUM_NB_DEVICES + nFswChannelSeen] = accFSwMapChannelName;
                        configurationExportBase.AccFswMapChannelScale[SUM_NB_DEVICES + nFswChannelSeen] = 1.0f;
                        configurationExportBase.AccFswMapChannelType[SUM_NB_DEVICES + nFswChannelSeen] = accFSwMapChannelType;
                        configurationExportBase.AccFswMapChannelSide[SUM_NB_DEVICES + nFswChannelSeen] = accFSwMapChannelSide;
                        configurationExportBase.AccFswMapChannelLineColor[SUM_NB_DEVICES + nFswChannelSeen] = accFSwMapChannelColor;
                        configurationExportBase.AccFswMapChannelUnit[SUM_NB_DEVICES + nFswChannelSeen] = "V";
                        configurationExportBase.AccFswMapChannelFullScale[SUM_NB_DEVICES + nFswChannelSeen] = 4.0f;

                        // Foot switch slots receive sensor-wide fields but no IMU or AGM entries.
                        // Those arrays are only filled up to index 35 (107 for AGM).
                        configurationExportBase.SensorConfiguration[SUM_NB_DEVICES + nFswChannelSeen].AccelerometerFullScale = accelerationFullScale;
                        configurationExportBase.SensorConfiguration[SUM_NB_DEVICES + nFswChannelSeen].GyroscopeFullScale = gyroscopeFullScale;
                        configurationExportBase.SensorConfiguration[SUM_NB_DEVICES + nFswChannelSeen].SensorMode = sensorMode;
                        configurationExportBase.SensorConfiguration[SUM_NB_DEVICES + nFswChannelSeen].SensorModel = sensorModel;

                        nFswChannelSeen++;
                    }
                }
            }
            #endregion EMG channels


            // Note that the TransducerChannels in data presentation model is the one contained in ChannelList
            for (var i = 0; i < 18; i++)
            {
                cfgFileReader.ReadBoolean();
                ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadSingle();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadBoolean();
            }


            // Row 0 of the two-dimensional analog output arrays holds 40 entries. Each entry is a
            // UInt16 type code, an Int32 sensor number and an Int32 axis, 10 bytes in all, so the
            // table spans 400 bytes.
            for (var analogIndex = 0; analogIndex < 40; analogIndex++)
            {
                configurationExportBase.AnalogOutputChannelType[0, analogIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configurationExportBase.AnalogOutputSensorNum[0, analogIndex] =  cfgFileReader.ReadInt32();
                configurationExportBase.AnalogOutputChannelAxis[0, analogIndex] = cfgFileReader.ReadInt32();
                // A sensor number of 36 or more lies beyond the sensor slots, and the whole entry
                // is reset to Undefined, 0, 0. Example: sensor number 40 is reset, while sensor
                // number 3 keeps its type and axis as read.
                if (configurationExportBase.AnalogOutputSensorNum[0, analogIndex] >= SUM_NB_DEVICES)
                {
                    configurationExportBase.AnalogOutputChannelType[0, analogIndex] = ChannelType.Undefined;
                    configurationExportBase.AnalogOutputSensorNum[0, analogIndex] = 0;
                    configurationExportBase.AnalogOutputChannelAxis[0, analogIndex] = 0;
                }
            }

            // The second table follows directly with the same layout and the same reset rule,
            // written to row 1.
            for (var analogIndex = 0; analogIndex < 40; analogIndex++)
            {
                configurationExportBase.AnalogOutputChannelType[1, analogIndex] = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configurationExportBase.AnalogOutputSensorNum[1, analogIndex] = cfgFileReader.ReadInt32();
                configurationExportBase.AnalogOutputChannelAxis[1, analogIndex] = cfgFileReader.ReadInt32();
                if (configurationExportBase.AnalogOutputSensorNum[1, analogIndex] >= SUM_NB_DEVICES)
                {
                    configurationExportBase.AnalogOutputChannelType[1, analogIndex] = ChannelType.Undefined;
                    configurationExportBase.AnalogOutputSensorNum[1, analogIndex] = 0;
                    configurationExportBase.AnalogOutputChannelAxis[1, analogIndex] = 0;
                }
            }
        }
    }
}
