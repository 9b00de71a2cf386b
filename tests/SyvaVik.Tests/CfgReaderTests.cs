/*
 * Builds binary .cfg files of each supported version field by field with BinaryWriter, then checks
 * that CfgReader returns the same capture settings, channel names, types, sides and full scales,
 * analog output map, insole data and analog channel data. WriteCfg holds the version-dependent
 * layout, where fields appear, vanish or move with the version number. Descriptor, Record and Skip
 * write the repeated channel blocks and zero-filled fields. The reader must consume exactly this
 * sequence, or later assertions read shifted values. The rejection tests check that a wrong magic
 * or an unlisted version throws and leaves LastConfiguration as it was.
 */
using System;
using System.IO;
using EmgAndMotionToolsCfgReader;
using EmgAndMotionToolsCfgReader.Definitions;
using SyvaVik.Common.Definitions;
using Xunit;

namespace SyvaVik.Tests
{
    public class CfgReaderTests
    {
        // Writes a .cfg file of the given version, field by field in the order the readers take them.
        static string WriteCfg(uint version, uint magic = 1339255083u)
        {
            string path = Path.GetTempFileName();
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(magic);
                w.Write(version);
                w.Write(4u);                        // records: EMG, three foot switches
                // Only version 10 has this extra ushort.
                if (version == 10) w.Write((ushort)0);
                w.Write((ushort)1);                 // FootSwProtocol HalfFoot
                w.Write(true); w.Write(1); w.Write(false);
                if (version >= 15) w.Write(1);
                w.Write((ushort)0);                 // EMG P
                w.Write((ushort)1);                 // EMG X: Emg_4kHz
                w.Write((ushort)0);                 // EMG B
                w.Write((ushort)2);                 // IMU P: Fused6xData_284Hz
                // Versions up to 13 write code 3 and later versions write code 8, and the reader
                // must map both to Fused9xData_400Hz.
                w.Write((ushort)(version <= 13 ? 3 : 8)); // IMU X: Fused9xData_400Hz
                w.Write((ushort)1);                 // IMU B: RawAccGyroData_500Hz
                w.Write((ushort)4);                 // EMG+IMU X
                // From version 17, four more ushort acquisition codes follow.
                if (version >= 17) { w.Write((ushort)2); w.Write((ushort)1); w.Write((ushort)0); w.Write((ushort)1); }
                // There are two foot-switch blocks, each with four bool flags and then four
                // doubles; block 1 starts with 11.5 + 1 = 12.5, which the test expects as
                // FootSwBTransducerThreshold.T_A.
                for (int fs = 0; fs < 2; fs++)
                {
                    w.Write(true); w.Write(false); w.Write(true); w.Write(false);
                    w.Write(11.5 + fs); w.Write(12.0); w.Write(13.0); w.Write(14.0);
                }
                // Filler pattern by version, one letter per field as Skip writes them; version 12
                // has none, and version 21 adds a trailing uint.
                string skip = version == 10 ? "s S s i S S i s s b b i b"
                    : version == 11 || version == 13 ? "s S s i S S i s s b b"
                    : version == 12 ? ""
                    : version <= 15 ? "s S s i S S i i s s b b i b"
                    : "s b S s i S S i i s s b b i b" + (version == 21 ? " u" : "");
                Skip(w, skip);

                // The EMG record and the three foot-switch records match the record count of 4
                // written at the top.
                Record(w, "EMG1", 0, 2, 8, 500, 5, version);
                for (int f = 0; f < 3; f++) Record(w, "FSW" + f, 1, 1, 2, 250, 3, version);
                // Eighteen zero-filled blocks follow, each one bool longer from version 14.
                for (int i = 0; i < 18; i++) Skip(w, version >= 14 ? "b s f i i b" : "b s f i i");

                // From version 12 comes the analog output map: two banks of 40 entries, each a
                // ushort type and two ints; entry 0 of bank 1 writes type 8, sensor 1 and axis 2,
                // and the test expects ImuAccelerometer, 1 and 2.
                if (version >= 12)
                {
                    for (int bank = 0; bank < 2; bank++)
                        for (int i = 0; i < 40; i++)
                        {
                            w.Write((ushort)(i == 0 ? (bank == 0 ? 0 : 8) : 3));
                            // Entry 1 writes type 3 and sensor 40, yet the test expects Undefined
                            // and 0 at [0, 1].
                            w.Write(i == 0 ? bank : (i == 1 ? 40 : 0));
                            w.Write(i == 0 ? 2 : 0);
                        }
                    // Versions 12 and 13 end the map with one more int.
                    if (version <= 13) w.Write(0);
                }
                if (version >= 17)
                {
                    // From version 19 the pair 8 and 1000 is written once, before the insoles;
                    // version 18 writes it inside each insole instead, and only 19 onward checks
                    // Insole_GyroscopeFullScale as dps_1000.
                    if (version >= 19) { w.Write((ushort)8); w.Write((ushort)1000); }
                    for (int i = 0; i < 2; i++)
                    {
                        if (version == 18) { w.Write((ushort)8); w.Write((ushort)1000); }
                        // Only insole 1 is enabled, which matches EnabledInsoles being false for 0
                        // and true for 1.
                        Descriptor(w, true, i == 1, "Insole" + i, 2, (ushort)(i + 1));
                        Skip(w, "b S s s i");
                        // In version 17 the first two of the three sub-blocks each carry one more
                        // float.
                        for (int j = 0; j < 3; j++) Skip(w, version == 17 && j < 2 ? "b S s s i f" : "b S s s i");
                    }
                    for (int i = 0; i < 36; i++)
                    {
                        // Of the 36 analog channels, only index 3 is installed, enabled and named;
                        // each channel is followed by a float full scale of 2.5.
                        Descriptor(w, i == 3, i == 3, i == 3 ? "AN3" : "", 7, 0);
                        w.Write(2.5f);
                        // Version 21 adds two floats and a unit string for the first 32 analog
                        // channels only.
                        if (version == 21 && i < 32) { w.Write(0f); w.Write(1f); w.Write("V"); }
                    }
                    // From version 20, two more codes follow; the test expects AnalogTrigger and
                    // volt_1.
                    if (version >= 20) { w.Write((ushort)1); w.Write((ushort)2); }
                }
            }
            return path;
        }

        static void Descriptor(BinaryWriter w, bool installed, bool enabled, string name, ushort type, ushort side)
        {
            // Descriptor layout: installed, enabled, length-prefixed name, ushort type, ushort
            // side, then an int of -1.
            w.Write(installed); w.Write(enabled); w.Write(name); w.Write(type); w.Write(side); w.Write(-1);
        }

        static void Record(BinaryWriter w, string name, ushort type, ushort side, ushort accFs, ushort gyrFs, ushort mode, uint version)
        {
            // A record holds six descriptors, the channel and five sub-channels, followed by the
            // accelerometer and gyroscope full scales and the mode; for EMG1 these give g_8, a
            // gyroscope full scale of 500 and EMG_SENSOR.
            Descriptor(w, true, true, name, type, side);
            Descriptor(w, true, false, name + "map", 2, side);
            Descriptor(w, true, true, name + "imu", 6, side);
            Descriptor(w, true, true, name + "acc", 8, side);
            Descriptor(w, true, true, name + "gyr", 4, side);
            Descriptor(w, true, true, name + "mag", 5, side);
            w.Write(accFs); w.Write(gyrFs); w.Write(mode);
            // From version 13 a model byte follows; the test expects Pico_EmgImu there and
            // Undefined in earlier versions, which lack the byte.
            if (version >= 13) w.Write((byte)0x0B);
            if (version >= 14) w.Write(0f);
        }

        static void Skip(BinaryWriter w, string fields)
        {
            // An unknown letter writes nothing.
            foreach (var f in fields.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                switch (f)
                {
                    case "s": w.Write((ushort)0); break;
                    case "S": w.Write(""); break;
                    case "i": w.Write(0); break;
                    case "u": w.Write(0u); break;
                    case "b": w.Write(false); break;
                    case "f": w.Write(0f); break;
                }
            }
        }

        [Theory]
        [InlineData(10u)]
        [InlineData(11u)]
        [InlineData(12u)]
        [InlineData(13u)]
        [InlineData(14u)]
        [InlineData(15u)]
        [InlineData(17u)]
        [InlineData(18u)]
        [InlineData(19u)]
        [InlineData(20u)]
        [InlineData(21u)]
        public void ReadsBackWhatTheFileHolds(uint version)
        {
            var reader = new CfgReader();
            var cfg = reader.ReadCfgFile(WriteCfg(version));
            // The returned configuration is the same object that is stored as LastConfiguration.
            Assert.Same(cfg, reader.LastConfiguration);

            var cc = cfg.CaptureConfiguration;
            Assert.Equal(FootSwProtocol.HalfFoot, cc.FootSwProtocol);
            Assert.True(cc.ExternalTriggerEnabled);
            Assert.Equal(EmgAcqXType.Emg_4kHz, cc.EMG_AcqXType);
            Assert.Equal(ImuAcqPType.Fused6xData_284Hz, cc.IMU_AcqPType);
            Assert.Equal(ImuAcqXType.Fused9xData_400Hz, cc.IMU_AcqXType);
            Assert.Equal(ImuAcqBType.RawAccGyroData_500Hz, cc.IMU_AcqBType);
            Assert.Equal(EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz, cc.EMG_IMU_AcqXType);
            Assert.Equal(12.5, cc.FootSwBTransducerThreshold.T_A);
            Assert.False(cc.FootSwATransducerEnabled.T_1);

            Assert.Equal("EMG1", cfg.EfaChannelName[0]);
            Assert.Equal(ChannelType.Emg, cfg.EfaChannelType[0]);
            Assert.Equal(ChannelSide.Left, cfg.EfaChannelSide[0]);
            // The unit string is not written by WriteCfg, so the reader supplies μV for the EMG
            // channel.
            Assert.Equal("μV", cfg.EfaChannelUnit[0]);
            Assert.Equal("EMG1gyr", cfg.ImuAgmChannelName[1]);
            // This is the gyroscope full scale of 500 written by EMG1's record.
            Assert.Equal(500f, cfg.ImuAgmChannelFullScale[1]);
            Assert.Equal(AccelerometerFullScale.g_8, cfg.SensorConfiguration[0].AccelerometerFullScale);
            Assert.Equal(SensorMode.EMG_SENSOR, cfg.SensorConfiguration[0].SensorMode);
            Assert.Equal(version >= 13 ? SensorModel.Pico_EmgImu : SensorModel.Undefined, cfg.SensorConfiguration[0].SensorModel);
            // foot switches go after the 36 sensor slots, as many as the arrays hold
            Assert.Equal("FSW0", cfg.EfaChannelName[36]);
            Assert.Equal("FSW1", cfg.EfaChannelName[37]);
            Assert.Equal(4f, cfg.EfaChannelFullScale[37]);
            Assert.Equal(SensorMode.FSW_SENSOR, cfg.SensorConfiguration[37].SensorMode);

            if (version >= 12)
            {
                Assert.Equal(ChannelType.Emg, cfg.AnalogOutputChannelType[0, 0]);
                Assert.Equal(ChannelType.ImuAccelerometer, cfg.AnalogOutputChannelType[1, 0]);
                Assert.Equal(1, cfg.AnalogOutputSensorNum[1, 0]);
                Assert.Equal(2, cfg.AnalogOutputChannelAxis[1, 0]);
                Assert.Equal(ChannelType.Undefined, cfg.AnalogOutputChannelType[0, 1]);
                Assert.Equal(0, cfg.AnalogOutputSensorNum[0, 1]);
            }
            if (version >= 17)
            {
                Assert.Equal(InsoleRfAcqType.InsoleHighRes_100Hz, cc.Insole_RfAcqType);
                Assert.Equal(AnalogAcqType.Analog_1kHz, cc.Analog_AcqType);
                Assert.Equal("Insole1", cfg.InsoleName[1]);
                Assert.True(cfg.EnabledInsoles[1]);
                Assert.False(cfg.EnabledInsoles[0]);
                Assert.Equal(ChannelSide.Left, cfg.InsoleSide[1]);
                Assert.Equal(InsoleSize.Medium, cfg.InsoleSize[1]);
                Assert.Equal("AN3", cfg.AnalogChannelName[3]);
                Assert.Equal(2.5f, cfg.AnalogChannelFullScale[3]);
            }
            if (version >= 19)
            {
                Assert.True(cc.EnabledInsole[1]);
                Assert.Equal(GyroscopeFullScale.dps_1000, cc.Insole_GyroscopeFullScale);
            }
            if (version >= 20)
            {
                Assert.Equal(AnalogTriggerMode.AnalogTrigger, cc.Analog_TriggerMode);
                Assert.Equal(VoltageFullScale.volt_1, cc.Analog_VoltageFullScale);
            }
        }

        [Theory]
        [InlineData(21u, 1u)]
        [InlineData(16u, 1339255083u)]
        public void RejectsAnUnknownMagicOrVersion(uint version, uint magic)
        {
            var reader = new CfgReader();
            var before = reader.LastConfiguration;
            // Assert.Throws needs the exact type Exception, not a subclass.
            var e = Assert.Throws<Exception>(() => reader.ReadCfgFile(WriteCfg(version, magic)));
            Assert.Equal("Unable to read Cfg File", e.Message);
            // A failed read keeps the previous LastConfiguration object.
            Assert.Same(before, reader.LastConfiguration);
        }
    }
}
