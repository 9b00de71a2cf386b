/*
 * Decodes one fixed-layout binary settings stream into the arrays and capture settings of a
 * ConfigurationExportBase, reading strictly front to back through a single BinaryReader.
 * Capture-wide fields come first, then a run of skipped values, then a count-prefixed list of
 * per-sensor records. Those records go into sensor slots 0..35 or, when footswitch-typed, also
 * into the slots after them. Fixed-size blocks follow: 18 skipped entries, two 40-entry analog
 * output tables, insole-wide full scales and two insole records, 32 analog channels and 4 HDsEmg
 * entries. The reader's position is the only shared state, so every read depends on all the reads
 * before it.
 */
using System.IO;

namespace EmgAndMotionToolsCfgReader
{
    internal partial class CfgIo
    {
        /// <summary>
        /// Reads settings file version 19 into the export configuration. The file has no offsets or
        /// tags, so every field is read in the exact order it was written, and ignored fields are
        /// still read. Adding, removing or reordering any read misaligns everything after it. The
        /// configuration arrays must already exist: slots 0..35 hold sensors, the slots after them
        /// hold footswitch mappings, and the three-per-sensor arrays need 108 entries.
        /// </summary>
        private static void ReadFileVersion_19(BinaryReader cfgFileReader, ConfigurationExportBase configuration)
        {
            int ind;
            int maxnbsensors;
            int maxnbfswmap;
            // Sensor records fill slots 0..35. Footswitch-typed records go to slot 36 onward, as
            // many as the arrays indexed with maxnbsensors + fswIndex have room for.
            maxnbsensors = 36;
            // With a SensorConfiguration length of 40 this gives 4 footswitch slots, 36..39. A
            // length of 36 or less gives zero or a negative value, so the fswIndex check below
            // never passes and no footswitch record is mapped.
            maxnbfswmap = configuration.SensorConfiguration.Length - maxnbsensors;

            // This is the number of per-sensor records in the list below, taken as read from the
            // file. Records past the available slots are still read but not stored, and a count of
            // 0 moves straight on to the 18-entry block.
            uint numberOfEnabledChannels = cfgFileReader.ReadUInt32();

            // BinaryReader reads a bool as one byte, a ushort as two and an int as four
            // little-endian bytes, so the width of each field here fixes where the next one
            // starts.
            configuration.CaptureConfiguration.FootSwProtocol = SyvaVik.Common.Helpers.FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();
            configuration.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();
            configuration.CaptureConfiguration.ExternalEventActiveLevel = cfgFileReader.ReadInt32();

            // Each acquisition type is stored as a 16-bit code and mapped to its enum by its own
            // helper; the order of these reads must match the order the values were written in.
            configuration.CaptureConfiguration.EMG_AcqPType = SyvaVik.Common.Helpers.EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.EMG_AcqXType = SyvaVik.Common.Helpers.EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.EMG_AcqBType = SyvaVik.Common.Helpers.EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.IMU_AcqPType = SyvaVik.Common.Helpers.ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.IMU_AcqXType = SyvaVik.Common.Helpers.ImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.IMU_AcqBType = SyvaVik.Common.Helpers.ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.EMG_IMU_AcqXType = SyvaVik.Common.Helpers.EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_BtAcqType = SyvaVik.Common.Helpers.InsoleBtAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_RfAcqType = SyvaVik.Common.Helpers.InsoleRfAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            var HDsEmg_AcqType = SyvaVik.Common.Helpers.HDsEmgAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Analog_AcqType = SyvaVik.Common.Helpers.AnalogAcqTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

            // Footswitch A is stored as four enable flags followed by four 8-byte double
            // thresholds, both in T_A, T_1, T_5, T_T order; footswitch B below repeats exactly the
            // same layout.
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




            // These reads only advance the stream past values the export does not store. Their
            // types must match the file exactly, because reading a ushort where an int was written
            // shifts every later field by two bytes.
            cfgFileReader.ReadUInt16();
            bool _EMG_StartAutomatically = cfgFileReader.ReadBoolean();
            // ReadString consumes a 7-bit-encoded length prefix plus that many bytes, so the
            // skipped strings take a variable number of bytes.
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
            // Reserved
            cfgFileReader.ReadInt32();

            cfgFileReader.ReadBoolean();
            // Reserved

            int sensorIndex = 0;
            // sensorIndex counts records placed in slots 0..35 and fswIndex counts footswitch
            // records placed from slot 36 onward; the two advance independently of each other.
            int fswIndex = 0;

            // These are filled only after the analog output tables, from their own pair of fields;
            // the per-record accfs and gyrofs inside the loop are separate values.
            SyvaVik.Common.Definitions.AccelerometerFullScale _ImuAccelerometerFullScale;
            SyvaVik.Common.Definitions.GyroscopeFullScale _ImuGyroscopeFullScale;

            // Each iteration consumes one whole record whether or not it is stored. A record holds
            // six channel blocks, each with installed, enabled, name, type, side and ARGB color.
            // These are followed by the accelerometer and gyroscope full scales, a sensor mode, a
            // one-byte sensor model and a float. The int and uint comparison promotes both sides
            // to long.
            for (int i = 0; i < numberOfEnabledChannels; i++)
            {
                bool isinstalledefa = cfgFileReader.ReadBoolean();
                bool isenabledefa = cfgFileReader.ReadBoolean();
                string namefefa = cfgFileReader.ReadString();
                Definitions.ChannelType typeefa = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide sideefa = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // Color.FromArgb(int) takes the 32-bit value as alpha, red, green and blue, from
                // the high byte down to the low byte.
                System.Drawing.Color _EmgChannelColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                // The second block feeds the AccFswMap arrays; it is read in the same field order
                // as the block above.
                bool isinstalledmapfsw = cfgFileReader.ReadBoolean();
                bool isenabledmapfsw = cfgFileReader.ReadBoolean();
                string namefmapfsw = cfgFileReader.ReadString();
                Definitions.ChannelType typemapfsw = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide sidemapfsw = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color colormapfsw = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                // The third block feeds the IMU arrays, and the next three blocks feed the three
                // AGM entries of the same slot.
                bool isinstalledimu = cfgFileReader.ReadBoolean();
                bool isenabledimu = cfgFileReader.ReadBoolean();
                string nameimu = cfgFileReader.ReadString();
                Definitions.ChannelType typeimu = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide sideimu = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color colorimu = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool isinstalledagmimu0 = cfgFileReader.ReadBoolean();
                bool isenabledagmimu0 = cfgFileReader.ReadBoolean();
                string nameagmimu0 = cfgFileReader.ReadString();
                Definitions.ChannelType typeagmimu0 = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide sideagmimu0 = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color coloragmimu0 = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool isinstalledagmimu1 = cfgFileReader.ReadBoolean();
                bool isenabledagmimu1 = cfgFileReader.ReadBoolean();
                string nameagmimu1 = cfgFileReader.ReadString();
                Definitions.ChannelType typeagmimu1 = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide sideagmimu1 = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color coloragmimu1 = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool isinstalledagmimu2 = cfgFileReader.ReadBoolean();
                bool isenabledagmimu2 = cfgFileReader.ReadBoolean();
                string nameagmimu2 = cfgFileReader.ReadString();
                Definitions.ChannelType typeagmimu2 = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide sideagmimu2 = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color coloragmimu2 = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                // Per-record full scales feed both the channel full-scale arrays, through
                // ConvertEnumToUShort, and SensorConfiguration.
                SyvaVik.Common.Definitions.AccelerometerFullScale accfs = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SyvaVik.Common.Definitions.GyroscopeFullScale gyrofs = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());

                SyvaVik.Common.Definitions.SensorMode _ImuSensorMode = Helper.SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // The sensor model is stored as a single byte, unlike the 16-bit enum codes around
                // it, so reading it as a ushort would misalign the rest of the record.
                SyvaVik.Common.Definitions.SensorModel _ImuSensorModel = SyvaVik.Common.Helpers.SensorModelHelper.FromByteToSensorModel(cfgFileReader.ReadByte());
                float _ImuSensorRotationZ = cfgFileReader.ReadSingle();

                // Once 36 records have been placed, every later record skips this branch, whatever
                // its type.
                if (sensorIndex < maxnbsensors)
                {
                    // A footswitch-typed record leaves the Efa and AccFswMap entries at this slot
                    // untouched, because those go to the footswitch slots below. Its IMU, AGM and
                    // SensorConfiguration entries are still written here and sensorIndex still
                    // advances, so it takes up a sensor slot as well.
                    if (typeefa != Definitions.ChannelType.Fsw)
                    {
                        configuration.InstalledEfaChannels[sensorIndex] = isinstalledefa;
                        configuration.EnabledEfaChannels[sensorIndex] = isenabledefa;
                        configuration.EfaChannelName[sensorIndex] = namefefa;
                        configuration.EfaChannelScale[sensorIndex] = 1.0f;
                        configuration.EfaChannelType[sensorIndex] = typeefa;
                        configuration.EfaChannelSide[sensorIndex] = sideefa;
                        configuration.EfaChannelLineColor[sensorIndex] = _EmgChannelColor;
                        // Only Emg and Analog set a unit and a full scale here. Any other
                        // non-footswitch type keeps whatever those two entries already held.
                        switch (typeefa)
                        {
                            case Definitions.ChannelType.Emg:
                                configuration.EfaChannelUnit[sensorIndex] = "μV";
                                configuration.EfaChannelFullScale[sensorIndex] = SyvaVik.Common.Definitions.SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;
                                break;
                            case Definitions.ChannelType.Analog:
                                configuration.EfaChannelUnit[sensorIndex] = "V";
                                configuration.EfaChannelFullScale[sensorIndex] = 3.3f;
                                break;
                        }
                        configuration.InstalledAccFswMapChannels[sensorIndex] = isinstalledmapfsw;
                        configuration.EnabledAccFswMapChannels[sensorIndex] = isenabledmapfsw;
                        configuration.AccFswMapChannelName[sensorIndex] = namefmapfsw;
                        configuration.AccFswMapChannelScale[sensorIndex] = 1.0f;
                        configuration.AccFswMapChannelType[sensorIndex] = typemapfsw;
                        configuration.AccFswMapChannelSide[sensorIndex] = sidemapfsw;
                        configuration.AccFswMapChannelLineColor[sensorIndex] = colormapfsw;

                        configuration.AccFswMapChannelUnit[sensorIndex] = "g";
                        // The accelerometer enum is converted back to its numeric value, which
                        // serves as this channel's full scale.
                        configuration.AccFswMapChannelFullScale[sensorIndex] = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(accfs);
                    }

                    configuration.InstalledImuChannels[sensorIndex] = isinstalledimu;
                    configuration.EnabledImuChannels[sensorIndex] = isenabledimu;
                    configuration.ImuChannelName[sensorIndex] = nameimu;
                    configuration.ImuChannelUnit[sensorIndex] = "";
                    configuration.ImuChannelScale[sensorIndex] = 1.0f;
                    configuration.ImuChannelType[sensorIndex] = typeimu;
                    configuration.ImuChannelSide[sensorIndex] = sideimu;
                    configuration.ImuChannelLineColor[sensorIndex] = colorimu;
                    configuration.ImuChannelFullScale[sensorIndex] = 1.0f;

                    // Each sensor owns three consecutive AGM entries: slot 5 maps to 15, 16 and
                    // 17, and slot 35 maps to 105..107, which is why these arrays need 108
                    // entries.
                    configuration.InstalledImuAgmChannels[3 * sensorIndex] = isinstalledagmimu0;
                    configuration.EnabledImuAgmChannels[3 * sensorIndex] = isenabledagmimu0;
                    configuration.ImuAgmChannelName[3 * sensorIndex] = nameagmimu0;
                    configuration.ImuAgmChannelUnit[3 * sensorIndex] = "g";
                    configuration.ImuAgmChannelScale[3 * sensorIndex] = 1.0f;
                    configuration.ImuAgmChannelType[3 * sensorIndex] = typeagmimu0;
                    configuration.ImuAgmChannelSide[3 * sensorIndex] = sideagmimu0;
                    configuration.ImuAgmChannelLineColor[3 * sensorIndex] = coloragmimu0;
                    configuration.ImuAgmChannelFullScale[3 * sensorIndex] = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(accfs);

                    // The middle AGM entry takes its full scale from the record's gyroscope
                    // setting rather than the accelerometer one.
                    configuration.InstalledImuAgmChannels[3 * sensorIndex + 1] = isinstalledagmimu1;
                    configuration.EnabledImuAgmChannels[3 * sensorIndex + 1] = isenabledagmimu1;
                    configuration.ImuAgmChannelName[3 * sensorIndex + 1] = nameagmimu1;
                    configuration.ImuAgmChannelUnit[3 * sensorIndex + 1] = "D/s";
                    configuration.ImuAgmChannelScale[3 * sensorIndex + 1] = 1.0f;
                    configuration.ImuAgmChannelType[3 * sensorIndex + 1] = typeagmimu1;
                    configuration.ImuAgmChannelSide[3 * sensorIndex + 1] = sideagmimu1;
                    configuration.ImuAgmChannelLineColor[3 * sensorIndex + 1] = coloragmimu1;
                    configuration.ImuAgmChannelFullScale[3 * sensorIndex + 1] = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertEnumToUShort(gyrofs);

                    // The third AGM entry gets a fixed unit and a fixed full scale that do not
                    // depend on anything in the record.
                    configuration.InstalledImuAgmChannels[3 * sensorIndex + 2] = isinstalledagmimu2;
                    configuration.EnabledImuAgmChannels[3 * sensorIndex + 2] = isenabledagmimu2;
                    configuration.ImuAgmChannelName[3 * sensorIndex + 2] = nameagmimu2;
                    configuration.ImuAgmChannelUnit[3 * sensorIndex + 2] = "μT";
                    configuration.ImuAgmChannelScale[3 * sensorIndex + 2] = 1.0f;
                    configuration.ImuAgmChannelType[3 * sensorIndex + 2] = typeagmimu2;
                    configuration.ImuAgmChannelSide[3 * sensorIndex + 2] = sideagmimu2;
                    configuration.ImuAgmChannelLineColor[3 * sensorIndex + 2] = coloragmimu2;
                    configuration.ImuAgmChannelFullScale[3 * sensorIndex + 2] = 4900.0f;

                    configuration.SensorConfiguration[sensorIndex].AccelerometerFullScale = accfs;
                    configuration.SensorConfiguration[sensorIndex].GyroscopeFullScale = gyrofs;
                        configuration.SensorConfiguration[sensorIndex].SensorMode = _ImuSensorMode;
                    configuration.SensorConfiguration[sensorIndex].SensorModel = _ImuSensorModel;

                    // End Sensors
                    sensorIndex++;
                }
                // Footswitch records map only until the slots after the sensors are full. Further Fsw records are
                // read but dropped, and this check is independent of the sensor limit.
                if (fswIndex < maxnbfswmap)
                {
                    // The sensor branch above runs first, so a footswitch record among the first
                    // 36 fills both its sensor slot and slot 36 + fswIndex. For example, the third
                    // footswitch record goes to slot 38 when maxnbfswmap is at least 3.
                    if (typeefa == Definitions.ChannelType.Fsw)
                    {
                        configuration.InstalledEfaChannels[maxnbsensors + fswIndex] = isinstalledefa;
                        configuration.EnabledEfaChannels[maxnbsensors + fswIndex] = isenabledefa;
                        configuration.EfaChannelName[maxnbsensors + fswIndex] = namefefa;
                        configuration.EfaChannelScale[maxnbsensors + fswIndex] = 1.0f;
                        configuration.EfaChannelType[maxnbsensors + fswIndex] = typeefa;
                        configuration.EfaChannelSide[maxnbsensors + fswIndex] = sideefa;
                        configuration.EfaChannelLineColor[maxnbsensors + fswIndex] = _EmgChannelColor;
                        configuration.EfaChannelUnit[maxnbsensors + fswIndex] = "V";
                        // Footswitch slots get a fixed voltage unit and full scale here, instead
                        // of the per-type switch used for the sensor slots.
                        configuration.EfaChannelFullScale[maxnbsensors + fswIndex] = 4.0f;

                        configuration.InstalledAccFswMapChannels[maxnbsensors + fswIndex] = isinstalledmapfsw;
                        configuration.EnabledAccFswMapChannels[maxnbsensors + fswIndex] = isenabledmapfsw;
                        configuration.AccFswMapChannelName[maxnbsensors + fswIndex] = namefmapfsw;
                        configuration.AccFswMapChannelScale[maxnbsensors + fswIndex] = 1.0f;
                        configuration.AccFswMapChannelType[maxnbsensors + fswIndex] = typemapfsw;
                        configuration.AccFswMapChannelSide[maxnbsensors + fswIndex] = sidemapfsw;
                        configuration.AccFswMapChannelLineColor[maxnbsensors + fswIndex] = colormapfsw;
                        configuration.AccFswMapChannelUnit[maxnbsensors + fswIndex] = "V";
                        configuration.AccFswMapChannelFullScale[maxnbsensors + fswIndex] = 4.0f;

                        // The record's full scales, mode and model are copied into this footswitch
                        // slot's SensorConfiguration as well.
                        configuration.SensorConfiguration[maxnbsensors + fswIndex].AccelerometerFullScale = accfs;
                        configuration.SensorConfiguration[maxnbsensors + fswIndex].GyroscopeFullScale = gyrofs;
                        configuration.SensorConfiguration[maxnbsensors + fswIndex].SensorMode = _ImuSensorMode;
                        configuration.SensorConfiguration[maxnbsensors + fswIndex].SensorModel = _ImuSensorModel;

                        // End FSW
                        fswIndex++;
                    }
                }
            }

            // Eighteen entries of bool, ushort, float, int, int and bool are consumed and
            // discarded. Each entry is 1+2+4+4+4+1 = 16 bytes, so this block always spans 288
            // bytes.
            for (ind = 0; ind < 18; ind++)
            {
                cfgFileReader.ReadBoolean();
                cfgFileReader.ReadUInt16();
                cfgFileReader.ReadSingle();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadBoolean();

            }

            // Read Analog Output Configuration
            for (ind = 0; ind < 40; ind++)
            {
                // This fills row 0 of the table. Each entry is a 16-bit channel type followed by a
                // sensor number and an axis, both stored as ints.
                configuration.AnalogOutputChannelType[0, ind] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[0, ind] = cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[0, ind] = cfgFileReader.ReadInt32();
                // An entry that points at sensor 36 or above is cleared to Undefined with sensor 0
                // and axis 0, because only slots 0..35 hold sensors. An entry for sensor 35 is
                // kept as read.
                if (configuration.AnalogOutputSensorNum[0, ind] >= maxnbsensors)
                {
                    // 36
                    configuration.AnalogOutputChannelType[0, ind] = Definitions.ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[0, ind] = 0;
                    configuration.AnalogOutputChannelAxis[0, ind] = 0;
                }
            }
            // Row 1 has the same 40-entry layout and follows the same clearing rule as row 0.
            for (ind = 0; ind < 40; ind++)
            {
                configuration.AnalogOutputChannelType[1, ind] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogOutputSensorNum[1, ind] = cfgFileReader.ReadInt32();
                configuration.AnalogOutputChannelAxis[1, ind] = cfgFileReader.ReadInt32();
                if (configuration.AnalogOutputSensorNum[1, ind] >= maxnbsensors)
                {
                    // 36
                    configuration.AnalogOutputChannelType[1, ind] = Definitions.ChannelType.Undefined;
                    configuration.AnalogOutputSensorNum[1, ind] = 0;
                    configuration.AnalogOutputChannelAxis[1, ind] = 0;
                }
            }

            // These two insole-wide values set the accelerometer and gyroscope full scales of
            // every insole's AGM entries below; there are no per-insole full-scale fields.
            _ImuAccelerometerFullScale = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            _ImuGyroscopeFullScale = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configuration.CaptureConfiguration.Insole_AccelerometerFullScale = _ImuAccelerometerFullScale;
            configuration.CaptureConfiguration.Insole_GyroscopeFullScale = _ImuGyroscopeFullScale;

            // Read Insole configuration
            for (ind = 0; ind < 2; ind++)
            {
                // Each insole record reads installed, enabled, name, size, side and a skipped int,
                // then one IMU channel and three AGM channels, each with its own skipped int.
                // Every enable flag is copied into its mirror array as soon as it is read.
                configuration.InstalledInsoles[ind] = cfgFileReader.ReadBoolean();
                configuration.EnabledInsoles[ind] = cfgFileReader.ReadBoolean();
                configuration.CaptureConfiguration.EnabledInsole[ind] = configuration.EnabledInsoles[ind];
                configuration.InsoleName[ind] = cfgFileReader.ReadString();
                configuration.InsoleSize[ind] = SyvaVik.Common.Helpers.InsoleSizeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleSide[ind] = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                // This int is skipped and is not stored anywhere; it sits where the sensor records
                // carry their color value.
                cfgFileReader.ReadInt32();
                configuration.InsoleUnit[ind] = "kPa";
                configuration.InsoleScale[ind] = 1.0f;
                configuration.InsoleFullScale[ind] = 800;
                configuration.EnabledInsoleImuChannels[ind] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuChannelName[ind] = cfgFileReader.ReadString();
                configuration.InsoleImuChannelType[ind] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuChannelSide[ind] = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadInt32();
                configuration.PlottingEnabledInsoleImuChannels[ind] = configuration.EnabledInsoleImuChannels[ind];
                configuration.InsoleImuChannelUnit[ind] = "";
                configuration.InsoleImuChannelScale[ind] = 1.0f;
                configuration.InsoleImuChannelFullScale[ind] = 1.0f;

                // AGM entries are indexed 3*ind, 3*ind+1 and 3*ind+2, so insole 1 uses entries 3,
                // 4 and 5 and these arrays need six entries.
                configuration.EnabledInsoleImuAgmChannels[3 * ind] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * ind] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * ind] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * ind] = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadInt32();
                configuration.InsoleImuAgmChannelFullScale[3 * ind] = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(_ImuAccelerometerFullScale);
                configuration.PlottingEnabledInsoleImuAgmChannels[3 * ind] = configuration.EnabledInsoleImuAgmChannels[3 * ind];
                configuration.InsoleImuAgmChannelUnit[3 * ind] = "g";
                configuration.InsoleImuAgmChannelScale[3 * ind] = 1.0f;

                configuration.EnabledInsoleImuAgmChannels[3 * ind + 1] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * ind + 1] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * ind + 1] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * ind + 1] = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadInt32();
                configuration.InsoleImuAgmChannelFullScale[3 * ind + 1] = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertEnumToUShort(_ImuGyroscopeFullScale);
                configuration.PlottingEnabledInsoleImuAgmChannels[3 * ind + 1] = configuration.EnabledInsoleImuAgmChannels[3 * ind + 1];
                configuration.InsoleImuAgmChannelUnit[3 * ind + 1] = "D/s";
                configuration.InsoleImuAgmChannelScale[3 * ind + 1] = 1.0f;

                // The third AGM entry has no full scale in the file and gets a fixed value, as the
                // sensor AGM slots do.
                configuration.EnabledInsoleImuAgmChannels[3 * ind + 2] = cfgFileReader.ReadBoolean();
                configuration.InsoleImuAgmChannelName[3 * ind + 2] = cfgFileReader.ReadString();
                configuration.InsoleImuAgmChannelType[3 * ind + 2] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.InsoleImuAgmChannelSide[3 * ind + 2] = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadInt32();
                configuration.PlottingEnabledInsoleImuAgmChannels[3 * ind + 2] = configuration.EnabledInsoleImuAgmChannels[3 * ind + 2];
                configuration.InsoleImuAgmChannelUnit[3 * ind + 2] = "μT";
                configuration.InsoleImuAgmChannelScale[3 * ind + 2] = 1.0f;
                configuration.InsoleImuAgmChannelFullScale[3 * ind + 2] = 4900.0f;
            }

            // Each of the 32 analog channels reads its own full scale from the file as a float,
            // after a skipped int. The sensor slots instead give Analog a fixed value.
            for (ind = 0; ind < 32; ind++)
            {
                configuration.InstalledAnalogChannel[ind] = cfgFileReader.ReadBoolean();
                configuration.EnabledAnalogChannel[ind] = cfgFileReader.ReadBoolean();

                configuration.AnalogChannelName[ind] = cfgFileReader.ReadString();
                configuration.AnalogChannelType[ind] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.AnalogChannelSide[ind] = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadInt32();
                configuration.AnalogChannelFullScale[ind] = cfgFileReader.ReadSingle();
                configuration.AnalogChannelUnit[ind] = "V";
                configuration.AnalogChannelScale[ind] = 1.0f;
            }
            // There are four HDsEmg entries, each with a skipped int before its float full scale.
            // This is the last block, so any bytes after it are left unread by this method.
            for (ind = 0; ind < 4; ind++)
            {
                configuration.InstalledHDsEmg[ind] = cfgFileReader.ReadBoolean();
                configuration.EnabledHDsEmg[ind] = cfgFileReader.ReadBoolean();
                configuration.HDsEmgName[ind] = cfgFileReader.ReadString();
                configuration.HDsEmgType[ind] = Helper.ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                configuration.HDsEmgSide[ind] = Helper.ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                cfgFileReader.ReadInt32();
                // Reserved
                configuration.HDsEmgFullScale[ind] = cfgFileReader.ReadSingle();
                configuration.HDsEmgUnit[ind] = "V";
                configuration.HDsEmgScale[ind] = 1.0f;
            }
        }
    }
}
