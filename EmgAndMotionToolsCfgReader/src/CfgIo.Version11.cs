using EmgAndMotionToolsCfgReader.Helper;
using System;
using System.IO;

namespace EmgAndMotionToolsCfgReader
{
    partial class CfgIo
    {
        /// <summary>
        /// file version = 11
        /// </summary>
        /// <param name="cfgFileReader"></param>
        /// <param name="configurationExportBase"></param>
        private static void ReadFileVersion_11(BinaryReader cfgFileReader, ConfigurationExportBase configurationExportBase)
        {
            #region ReadChannelConfigurationsAndSensorConfigurations
            int numberOfEfaChannels = 36;
            int numberOfFswChannels = 2;
            UInt32 numberOfChannels = cfgFileReader.ReadUInt32();

            // initialize variables
            configurationExportBase.CaptureConfiguration.FootSwProtocol = SyvaVik.Common.Helpers.FootSwProtocolHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // trigger
            configurationExportBase.CaptureConfiguration.ExternalTriggerEnabled = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.ExternalTriggerActiveLevel = cfgFileReader.ReadInt32();
            configurationExportBase.CaptureConfiguration.ExternalTriggerStopDisabled = cfgFileReader.ReadBoolean();
            // acquisition configuration
            configurationExportBase.CaptureConfiguration.EMG_AcqPType = SyvaVik.Common.Helpers.EmgAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqXType = SyvaVik.Common.Helpers.EmgAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_AcqBType = SyvaVik.Common.Helpers.EmgAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.IMU_AcqPType = SyvaVik.Common.Helpers.ImuAcqPTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.IMU_AcqXType = SyvaVik.Common.Helpers.ImuAcqXTypeHelper.ConvertUShortToEnum((ushort)(cfgFileReader.ReadUInt16()+5));
            configurationExportBase.CaptureConfiguration.IMU_AcqBType = SyvaVik.Common.Helpers.ImuAcqBTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            configurationExportBase.CaptureConfiguration.EMG_IMU_AcqXType = SyvaVik.Common.Helpers.EmgImuAcqXTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
            // foot sw channels
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_A=cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_1 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_5 = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerEnabled.T_T = cfgFileReader.ReadBoolean();
            configurationExportBase.CaptureConfiguration.FootSwATransducerThreshold.T_A= cfgFileReader.ReadDouble();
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
            // General 
#pragma warning disable CS0219 // The variable 'channelTypeEnabled' is assigned but its value is never used
            UInt16 channelTypeEnabled = cfgFileReader.ReadUInt16();
#pragma warning restore CS0219 // The variable 'channelTypeEnabled' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'licenceType' is assigned but its value is never used
            string licenceType = cfgFileReader.ReadString();
#pragma warning restore CS0219 // The variable 'licenceType' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'licenceModule' is assigned but its value is never used
            UInt16 licenceModule = cfgFileReader.ReadUInt16();
#pragma warning restore CS0219 // The variable 'licenceModule' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'licenceLiveLimit' is assigned but its value is never used
            int licenceLiveLimit = cfgFileReader.ReadInt32();
#pragma warning restore CS0219 // The variable 'licenceLiveLimit' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'licenceExpirationDate' is assigned but its value is never used
            string licenceExpirationDate = cfgFileReader.ReadString();
#pragma warning restore CS0219 // The variable 'licenceExpirationDate' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'dataSaveFormatVersion' is assigned but its value is never used
            string dataSaveFormatVersion = cfgFileReader.ReadString();
#pragma warning restore CS0219 // The variable 'dataSaveFormatVersion' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'binarySaveFormatVersion' is assigned but its value is never used
            Int32 binarySaveFormatVersion = cfgFileReader.ReadInt32();
#pragma warning restore CS0219 // The variable 'binarySaveFormatVersion' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'binarySaveFormatVersionV1' is assigned but its value is never used
            UInt16 binarySaveFormatVersionV1 = cfgFileReader.ReadUInt16();
#pragma warning restore CS0219 // The variable 'binarySaveFormatVersionV1' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'binarySaveFormatVersionV2' is assigned but its value is never used
            UInt16 binarySaveFormatVersionV2 = cfgFileReader.ReadUInt16();
#pragma warning restore CS0219 // The variable 'binarySaveFormatVersionV2' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'calibrateStatus_IMU_Offset_Before' is assigned but its value is never used
            bool calibrateStatus_IMU_Offset_Before = cfgFileReader.ReadBoolean();
#pragma warning restore CS0219 // The variable 'calibrateStatus_IMU_Offset_Before' is assigned but its value is never used
#pragma warning disable CS0219 // The variable 'calibrateStatus_FSW_Offset_Before' is assigned but its value is never used
            bool calibrateStatus_FSW_Offset_Before = cfgFileReader.ReadBoolean();
#pragma warning restore CS0219 // The variable 'calibrateStatus_FSW_Offset_Before' is assigned but its value is never used

            int numberOfInstalledEfaChannel = 0;
            int numberOfInstalledFswChannel = 0;
            for (int channelCount = 0; channelCount < numberOfChannels; channelCount++)
            {
                #region EFA Channel (numberOfEfaChannels)
                bool channelInstalled = cfgFileReader.ReadBoolean();
                bool channelEnabled = cfgFileReader.ReadBoolean();
                string channelName = cfgFileReader.ReadString();
                Definitions.ChannelType channelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide channelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color channelLineColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                #endregion


                #region Accelerometer FSW map and IMU channels
                // Accelerometer in FSW map
                bool accFswMapChannelInstalled = cfgFileReader.ReadBoolean();
                bool accFswMapChannelEnabled = cfgFileReader.ReadBoolean();
                string accFswMapChannelName = cfgFileReader.ReadString();
                Definitions.ChannelType accFswMapChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide accFswMapChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color accFswMapChannelLineColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                // IMU channel
                bool imuChannelInstalled = cfgFileReader.ReadBoolean();
                bool imuChannelEnabled = cfgFileReader.ReadBoolean();
                string imuChannelName = cfgFileReader.ReadString();
                Definitions.ChannelType imuChannelType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide imuChannelSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color imuChannelLineColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());
                // x, y, and z channels of the IMU
                bool imu_xInstalled = cfgFileReader.ReadBoolean();
                bool imu_xEnabled = cfgFileReader.ReadBoolean();
                string imu_xCfgName = cfgFileReader.ReadString();
                Definitions.ChannelType imu_xType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide imu_xSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color imu_xChannelLineColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool imu_yInstalled = cfgFileReader.ReadBoolean();
                bool imu_yEnabled = cfgFileReader.ReadBoolean();
                string imu_yCfgName = cfgFileReader.ReadString();
                Definitions.ChannelType imu_yType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide imu_ySide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color imu_yChannelLineColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                bool imu_zInstalled = cfgFileReader.ReadBoolean();
                bool imu_zEnabled = cfgFileReader.ReadBoolean();
                string imu_zCfgName = cfgFileReader.ReadString();
                Definitions.ChannelType imu_zType = ChannelTypeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                Definitions.ChannelSide imu_zSide = ChannelSideHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                System.Drawing.Color imu_zChannelLineColor = System.Drawing.Color.FromArgb(cfgFileReader.ReadInt32());

                // sensor config
                SyvaVik.Common.Definitions.AccelerometerFullScale accelerometerFullScale = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SyvaVik.Common.Definitions.GyroscopeFullScale gyroscopeFullScale = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                SyvaVik.Common.Definitions.SensorMode sensorMode = SensorModeHelper.ConvertUShortToEnum(cfgFileReader.ReadUInt16());
                
                #endregion

                #region Fill channel info variables

                #region Fill EFA channel info and sensor configs
                if (numberOfInstalledEfaChannel < numberOfEfaChannels)
                {
                    if (channelType != Definitions.ChannelType.Fsw)
                    {
                        // channel info
                        // The EFA channel list only contains equal or less channels than installed (EFA = Electromyography, Force, and Analog). Channels in other categories can be left empty!
                        configurationExportBase.InstalledEfaChannels[numberOfInstalledEfaChannel] = channelInstalled;
                        configurationExportBase.EnabledEfaChannels[numberOfInstalledEfaChannel] = channelEnabled;
                        configurationExportBase.EfaChannelName[numberOfInstalledEfaChannel] = channelName;
                        configurationExportBase.EfaChannelScale[numberOfInstalledEfaChannel] = 1;
                        configurationExportBase.EfaChannelType[numberOfInstalledEfaChannel] = channelType;
                        configurationExportBase.EfaChannelSide[numberOfInstalledEfaChannel] = channelSide;
                        configurationExportBase.EfaChannelLineColor[numberOfInstalledEfaChannel] = channelLineColor;
                        switch (channelType)
                        {
                            case Definitions.ChannelType.Emg:
                                configurationExportBase.EfaChannelUnit[numberOfInstalledEfaChannel] = "μV";
                                configurationExportBase.EfaChannelFullScale[numberOfInstalledEfaChannel] = SyvaVik.Common.Definitions.SyvaVikConstant.EMG_CHANNEL_MAX_VALUE_MICROVOLT;
                                break; 
                            case Definitions.ChannelType.Analog:
                                configurationExportBase.EfaChannelUnit[numberOfInstalledEfaChannel] = "V";
                                configurationExportBase.EfaChannelFullScale[numberOfInstalledEfaChannel] = 3.3f;// 3.3V
                                break;
                        }


                        configurationExportBase.InstalledAccFswMapChannels[numberOfInstalledEfaChannel] = accFswMapChannelInstalled;
                        configurationExportBase.EnabledAccFswMapChannels[numberOfInstalledEfaChannel] = accFswMapChannelEnabled;
                        configurationExportBase.AccFswMapChannelName[numberOfInstalledEfaChannel] = accFswMapChannelName;
                        configurationExportBase.AccFswMapChannelScale[numberOfInstalledEfaChannel] = 1;
                        configurationExportBase.AccFswMapChannelType[numberOfInstalledEfaChannel] = accFswMapChannelType;
                        configurationExportBase.AccFswMapChannelSide[numberOfInstalledEfaChannel] = accFswMapChannelSide;
                        configurationExportBase.AccFswMapChannelLineColor[numberOfInstalledEfaChannel] = accFswMapChannelLineColor;
                        configurationExportBase.AccFswMapChannelUnit[numberOfInstalledEfaChannel] = "g";
                        configurationExportBase.AccFswMapChannelFullScale[numberOfInstalledEfaChannel] = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale);
                    }

                    // imu channel info
                    configurationExportBase.InstalledImuChannels[numberOfInstalledEfaChannel] = imuChannelInstalled;
                    configurationExportBase.EnabledImuChannels[numberOfInstalledEfaChannel] = imuChannelEnabled;
                    configurationExportBase.ImuChannelName[numberOfInstalledEfaChannel] = imuChannelName;
                    configurationExportBase.ImuChannelUnit[numberOfInstalledEfaChannel] = "";
                    configurationExportBase.ImuChannelScale[numberOfInstalledEfaChannel] = 1;
                    configurationExportBase.ImuChannelType[numberOfInstalledEfaChannel] = imuChannelType;
                    configurationExportBase.ImuChannelSide[numberOfInstalledEfaChannel] = imuChannelSide;
                    configurationExportBase.ImuChannelLineColor[numberOfInstalledEfaChannel] = imuChannelLineColor;
                    configurationExportBase.ImuChannelFullScale[numberOfInstalledEfaChannel] = 1;

                    // imu x-acc channel info
                    // (0,3,6,...)
                    configurationExportBase.InstalledImuAgmChannels[3 * numberOfInstalledEfaChannel] = imu_xInstalled;
                    configurationExportBase.EnabledImuAgmChannels[3 * numberOfInstalledEfaChannel] = imu_xEnabled;
                    configurationExportBase.ImuAgmChannelName[3 * numberOfInstalledEfaChannel] = imu_xCfgName;
                    configurationExportBase.ImuAgmChannelUnit[3 * numberOfInstalledEfaChannel] = "g";
                    configurationExportBase.ImuAgmChannelScale[3 * numberOfInstalledEfaChannel] = 1;
                    configurationExportBase.ImuAgmChannelType[3 * numberOfInstalledEfaChannel] = imu_xType;
                    configurationExportBase.ImuAgmChannelSide[3 * numberOfInstalledEfaChannel] = imu_xSide;
                    configurationExportBase.ImuAgmChannelLineColor[3 * numberOfInstalledEfaChannel] = imu_xChannelLineColor;
                    configurationExportBase.ImuAgmChannelFullScale[3 * numberOfInstalledEfaChannel] = SyvaVik.Common.Helpers.AccelerometerFullScaleHelper.ConvertEnumToUShort(accelerometerFullScale);

                    // imu y-gyr channel info
                    // (1,4,7,...)
                    configurationExportBase.InstalledImuAgmChannels[3 * numberOfInstalledEfaChannel + 1] = imu_yInstalled;
                    configurationExportBase.EnabledImuAgmChannels[3 * numberOfInstalledEfaChannel + 1] = imu_yEnabled;
                    configurationExportBase.ImuAgmChannelName[3 * numberOfInstalledEfaChannel + 1] = imu_yCfgName;
                    configurationExportBase.ImuAgmChannelUnit[3 * numberOfInstalledEfaChannel + 1] = "D/s";
                    configurationExportBase.ImuAgmChannelScale[3 * numberOfInstalledEfaChannel + 1] = 1;
                    configurationExportBase.ImuAgmChannelType[3 * numberOfInstalledEfaChannel + 1] = imu_yType;
                    configurationExportBase.ImuAgmChannelSide[3 * numberOfInstalledEfaChannel + 1] = imu_ySide;
                    configurationExportBase.ImuAgmChannelLineColor[3 * numberOfInstalledEfaChannel + 1] = imu_yChannelLineColor;
                    configurationExportBase.ImuAgmChannelFullScale[3 * numberOfInstalledEfaChannel + 1] = SyvaVik.Common.Helpers.GyroscopeFullScaleHelper.ConvertEnumToUShort(gyroscopeFullScale);

                    // imu z-mag channel info
                    // (2,5,8,...)
                    configurationExportBase.InstalledImuAgmChannels[3 * numberOfInstalledEfaChannel + 2] = imu_zInstalled;
                    configurationExportBase.EnabledImuAgmChannels[3 * numberOfInstalledEfaChannel + 2] = imu_zEnabled;
                    configurationExportBase.ImuAgmChannelName[3 * numberOfInstalledEfaChannel + 2] = imu_zCfgName;
                    configurationExportBase.ImuAgmChannelUnit[3 * numberOfInstalledEfaChannel + 2] = "μT";
                    configurationExportBase.ImuAgmChannelScale[3 * numberOfInstalledEfaChannel + 2] = 1;
                    configurationExportBase.ImuAgmChannelType[3 * numberOfInstalledEfaChannel + 2] = imu_zType;
                    configurationExportBase.ImuAgmChannelSide[3 * numberOfInstalledEfaChannel + 2] = imu_zSide;
                    configurationExportBase.ImuAgmChannelLineColor[3 * numberOfInstalledEfaChannel + 2] = imu_zChannelLineColor;
                    configurationExportBase.ImuAgmChannelFullScale[3 * numberOfInstalledEfaChannel + 2] = 4900;

                    configurationExportBase.SensorConfiguration[numberOfInstalledEfaChannel].AccelerometerFullScale = accelerometerFullScale;
                    configurationExportBase.SensorConfiguration[numberOfInstalledEfaChannel].GyroscopeFullScale = gyroscopeFullScale;
                    {
                        configurationExportBase.SensorConfiguration[numberOfInstalledEfaChannel].SensorMode = sensorMode;
                    }

                    numberOfInstalledEfaChannel++;
                }

                if (numberOfInstalledFswChannel < numberOfFswChannels && channelType == Definitions.ChannelType.Fsw)
                {
                    configurationExportBase.InstalledEfaChannels[numberOfEfaChannels + numberOfInstalledFswChannel] = channelInstalled;
                    configurationExportBase.EnabledEfaChannels[numberOfEfaChannels + numberOfInstalledFswChannel] = channelEnabled;
                    configurationExportBase.EfaChannelName[numberOfEfaChannels + numberOfInstalledFswChannel] = channelName;
                    configurationExportBase.EfaChannelScale[numberOfEfaChannels + numberOfInstalledFswChannel] = 1;
                    configurationExportBase.EfaChannelType[numberOfEfaChannels + numberOfInstalledFswChannel] = channelType;
                    configurationExportBase.EfaChannelSide[numberOfEfaChannels + numberOfInstalledFswChannel] = channelSide;
                    configurationExportBase.EfaChannelLineColor[numberOfEfaChannels + numberOfInstalledFswChannel] = channelLineColor;
                    configurationExportBase.EfaChannelUnit[numberOfEfaChannels + numberOfInstalledFswChannel] = "V";
                    configurationExportBase.EfaChannelFullScale[numberOfEfaChannels + numberOfInstalledFswChannel] = 4f;// 4V
                    // acc fsw map
                    configurationExportBase.InstalledAccFswMapChannels[numberOfEfaChannels + numberOfInstalledFswChannel] = accFswMapChannelInstalled;
                    configurationExportBase.EnabledAccFswMapChannels[numberOfEfaChannels + numberOfInstalledFswChannel] = accFswMapChannelEnabled;
                    configurationExportBase.AccFswMapChannelName[numberOfEfaChannels + numberOfInstalledFswChannel] = accFswMapChannelName;
                    configurationExportBase.AccFswMapChannelScale[numberOfEfaChannels + numberOfInstalledFswChannel] = 1;
                    configurationExportBase.AccFswMapChannelType[numberOfEfaChannels + numberOfInstalledFswChannel] = accFswMapChannelType;
                    configurationExportBase.AccFswMapChannelSide[numberOfEfaChannels + numberOfInstalledFswChannel] = accFswMapChannelSide;
                    configurationExportBase.AccFswMapChannelLineColor[numberOfEfaChannels + numberOfInstalledFswChannel] = accFswMapChannelLineColor;
                    configurationExportBase.AccFswMapChannelUnit[numberOfEfaChannels + numberOfInstalledFswChannel] = "V";
                    configurationExportBase.AccFswMapChannelFullScale[numberOfEfaChannels + numberOfInstalledFswChannel] = 4f;// 4V

                    configurationExportBase.SensorConfiguration[numberOfEfaChannels + numberOfInstalledFswChannel].AccelerometerFullScale = accelerometerFullScale;
                    configurationExportBase.SensorConfiguration[numberOfEfaChannels + numberOfInstalledFswChannel].GyroscopeFullScale = gyroscopeFullScale;
                    configurationExportBase.SensorConfiguration[numberOfEfaChannels + numberOfInstalledFswChannel].SensorMode = sensorMode;

                    numberOfInstalledFswChannel++;
                }
                #endregion

                #endregion

            }

            // skip the trailing records
            for (int recordCount = 0; recordCount < 18; recordCount++)
            {
                cfgFileReader.ReadBoolean();
                cfgFileReader.ReadUInt16();
                cfgFileReader.ReadSingle();
                cfgFileReader.ReadInt32();
                cfgFileReader.ReadInt32();
            }
            #endregion
        }
    }
}
