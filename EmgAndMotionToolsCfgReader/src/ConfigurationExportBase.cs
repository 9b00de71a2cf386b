using System;
using System.Drawing;

using SyvaVik.Common.Definitions;
using SyvaVik.Common.Interfaces;
using ChannelType = EmgAndMotionToolsCfgReader.Definitions.ChannelType;
using ChannelSide = EmgAndMotionToolsCfgReader.Definitions.ChannelSide;
using GlobalConstants = EmgAndMotionToolsCfgReader.Definitions.GlobalConstants;

namespace EmgAndMotionToolsCfgReader
{
    /// <summary>
    /// Contains all the parameters of the capture configuration including sensor and channel configurations.
    /// </summary>
    public class ConfigurationExportBase
    {
       #region Constructor and Initialization

        /// <summary>
        /// Initializes a new instance of the ConfigurationExportBase class.
        /// </summary>
        public ConfigurationExportBase()
        {
            // Every array in one channel group has the same length, so index i names the same
            // channel in the installed, enabled, name, unit, scale, type, side, colour and
            // full-scale arrays alike.
            InstalledEfaChannels = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EnabledEfaChannels = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EfaChannelName = new String[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EfaChannelUnit = new String[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EfaChannelScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EfaChannelType = new ChannelType[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EfaChannelSide = new ChannelSide[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EfaChannelLineColor = new Color[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EfaChannelFullScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];

            // The IMU arrays use the same size constant as the EFA arrays, so an index valid in
            // one group is valid in the other, and the shared loop in InitializeValues can fill
            // both.
            InstalledImuChannels = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EnabledImuChannels = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            ImuChannelName = new String[GlobalConstants.MAX_TOT_SENSORS_NUM];
            ImuChannelUnit = new String[GlobalConstants.MAX_TOT_SENSORS_NUM];
            ImuChannelScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];
            ImuChannelType = new ChannelType[GlobalConstants.MAX_TOT_SENSORS_NUM];
            ImuChannelSide = new ChannelSide[GlobalConstants.MAX_TOT_SENSORS_NUM];
            ImuChannelLineColor = new Color[GlobalConstants.MAX_TOT_SENSORS_NUM];
            ImuChannelFullScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];

            // These arrays also use the EFA size constant and are filled in the same loop as the
            // EFA and IMU channels.
            InstalledAccFswMapChannels = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EnabledAccFswMapChannels = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            AccFswMapChannelName = new String[GlobalConstants.MAX_TOT_SENSORS_NUM];
            AccFswMapChannelUnit = new String[GlobalConstants.MAX_TOT_SENSORS_NUM];
            AccFswMapChannelScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];
            AccFswMapChannelType = new ChannelType[GlobalConstants.MAX_TOT_SENSORS_NUM];
            AccFswMapChannelSide = new ChannelSide[GlobalConstants.MAX_TOT_SENSORS_NUM];
            AccFswMapChannelLineColor = new Color[GlobalConstants.MAX_TOT_SENSORS_NUM];
            AccFswMapChannelFullScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];

            // The AGM arrays have their own size constant, so any loop over them must use
            // 3 * MAX_SENSORS_NUM rather than the EFA bound. InitializeValues gives them a
            // separate loop for this reason.
            InstalledImuAgmChannels = new bool[3 * GlobalConstants.MAX_SENSORS_NUM];
            EnabledImuAgmChannels = new bool[3 * GlobalConstants.MAX_SENSORS_NUM];
            ImuAgmChannelName = new String[3 * GlobalConstants.MAX_SENSORS_NUM];
            ImuAgmChannelUnit = new String[3 * GlobalConstants.MAX_SENSORS_NUM];
            ImuAgmChannelScale = new float[3 * GlobalConstants.MAX_SENSORS_NUM];
            ImuAgmChannelType = new ChannelType[3 * GlobalConstants.MAX_SENSORS_NUM];
            ImuAgmChannelSide = new ChannelSide[3 * GlobalConstants.MAX_SENSORS_NUM];
            ImuAgmChannelLineColor = new Color[3 * GlobalConstants.MAX_SENSORS_NUM];
            ImuAgmChannelFullScale = new float[3 * GlobalConstants.MAX_SENSORS_NUM];

            // The first dimension has two rows, indexed 0 and 1, and each row holds
            // ANALOG_OUTPUTS_NUM entries. The type, sensor number and axis for one output
            // are read together at the same [row, i].
            AnalogOutputChannelType = new ChannelType[2, GlobalConstants.ANALOG_OUTPUTS_NUM];
            AnalogOutputSensorNum = new int[2, GlobalConstants.ANALOG_OUTPUTS_NUM];
            AnalogOutputChannelAxis = new int[2, GlobalConstants.ANALOG_OUTPUTS_NUM];

            // Creating the array only allocates null references. The loop below creates each
            // element, because InitializeValues writes properties on SensorConfiguration[i] and
            // would throw NullReferenceException on an empty slot.
            SensorConfiguration = new SensorConfiguration[GlobalConstants.MAX_TOT_SENSORS_NUM];
            // This object must exist before InitializeValues runs, since that method sets its
            // fields directly.
            CaptureConfiguration = new CaptureConfiguration();

            for (int i = 0; i < GlobalConstants.MAX_TOT_SENSORS_NUM; i++)
            {
                SensorConfiguration[i] = new SensorConfiguration();
            }

            // The insole arrays are sized by MAX_INSOLES_NUM. InitializeValues does not reset them,
            // so until a file fills them they hold the language defaults: false, null strings,
            // zero scales and the first enum member.
            InstalledInsoles = new bool[GlobalConstants.MAX_INSOLES_NUM];
            EnabledInsoles = new bool[GlobalConstants.MAX_INSOLES_NUM];
            PlottingEnabledInsoles = new bool[GlobalConstants.MAX_INSOLES_NUM];
            InsoleName = new string[GlobalConstants.MAX_INSOLES_NUM];
            InsoleUnit = new string[GlobalConstants.MAX_INSOLES_NUM];
            InsoleScale = new float[GlobalConstants.MAX_INSOLES_NUM];
            InsoleSize = new InsoleSize[GlobalConstants.MAX_INSOLES_NUM];
            InsoleSide = new ChannelSide[GlobalConstants.MAX_INSOLES_NUM];
            InsoleFullScale = new float[GlobalConstants.MAX_INSOLES_NUM];

            // Sized by MAX_INSOLES_NUM, like the insole arrays above.
            EnabledInsoleImuChannels = new bool[GlobalConstants.MAX_INSOLES_NUM];
            PlottingEnabledInsoleImuChannels = new bool[GlobalConstants.MAX_INSOLES_NUM];
            InsoleImuChannelName = new string[GlobalConstants.MAX_INSOLES_NUM];
            InsoleImuChannelUnit = new string[GlobalConstants.MAX_INSOLES_NUM];
            InsoleImuChannelScale = new float[GlobalConstants.MAX_INSOLES_NUM];
            InsoleImuChannelType = new ChannelType[GlobalConstants.MAX_INSOLES_NUM];
            InsoleImuChannelSide = new ChannelSide[GlobalConstants.MAX_INSOLES_NUM];
            InsoleImuChannelFullScale = new float[GlobalConstants.MAX_INSOLES_NUM];

            // The insole AGM arrays use the EFA size constant, not MAX_INSOLES_NUM, so an index
            // bound taken from one group cannot be reused for the other.
            EnabledInsoleImuAgmChannels = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            PlottingEnabledInsoleImuAgmChannels = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            InsoleImuAgmChannelName = new string[GlobalConstants.MAX_TOT_SENSORS_NUM];
            InsoleImuAgmChannelUnit = new string[GlobalConstants.MAX_TOT_SENSORS_NUM];
            InsoleImuAgmChannelScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];
            InsoleImuAgmChannelType = new ChannelType[GlobalConstants.MAX_TOT_SENSORS_NUM];
            InsoleImuAgmChannelSide = new ChannelSide[GlobalConstants.MAX_TOT_SENSORS_NUM];
            InsoleImuAgmChannelFullScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];

            // The analog input arrays have their own size constant. Their defaults are set in a
            // separate loop in InitializeValues.
            InstalledAnalogChannel = new bool[SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM];
            EnabledAnalogChannel = new bool[SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM];
            AnalogChannelName = new String[SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM];
            AnalogChannelUnit = new String[SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM];
            AnalogChannelScale = new float[SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM];
            AnalogChannelType = new ChannelType[SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM];
            AnalogChannelSide = new ChannelSide[SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM];
            AnalogChannelFullScale = new float[SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM];

            // InitializeValues does not touch the HD sEMG arrays, so after construction they hold
            // null names and units and zero scales and full scales.
            InstalledHDsEmg = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            EnabledHDsEmg = new bool[GlobalConstants.MAX_TOT_SENSORS_NUM];
            HDsEmgName = new String[GlobalConstants.MAX_TOT_SENSORS_NUM];
            HDsEmgUnit = new String[GlobalConstants.MAX_TOT_SENSORS_NUM];
            HDsEmgScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];
            HDsEmgType = new ChannelType[GlobalConstants.MAX_TOT_SENSORS_NUM];
            HDsEmgSide = new ChannelSide[GlobalConstants.MAX_TOT_SENSORS_NUM];
            HDsEmgFullScale = new float[GlobalConstants.MAX_TOT_SENSORS_NUM];

            // This call must stay last. It writes into every array allocated above, and into
            // CaptureConfiguration and each SensorConfiguration element.
            InitializeValues();
        }

        /// <summary>
        /// Restores the default values in place without reallocating any array, so references
        /// already handed out stay valid. Insole and HD sEMG arrays are left as they are.
        /// </summary>
        internal void InitializeValues()
        {
            // In the defaults every acquisition type takes the first member of its enum.
            CaptureConfiguration.FootSwProtocol = FootSwProtocol.FullFoot;
            CaptureConfiguration.ExternalTriggerEnabled = false;
            // The trigger is off by default. Its active level and stop behaviour only matter once
            // ExternalTriggerEnabled is set to true.
            CaptureConfiguration.ExternalTriggerActiveLevel = 0;
            CaptureConfiguration.ExternalTriggerStopDisabled = false;
            CaptureConfiguration.ExternalEventActiveLevel = 1; // Circuit Level Rising
            CaptureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
            CaptureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;
            CaptureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz;
            CaptureConfiguration.EMG_AcqPType = EmgAcqPType.Emg_2kHz_Acc_142Hz;
            CaptureConfiguration.IMU_AcqPType = ImuAcqPType.RawAccGyroMagData_284Hz;
            CaptureConfiguration.EMG_AcqBType = EmgAcqBType.Emg_1kHz;
            CaptureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroMagData_400Hz;

            // All four transducers of both foot switches start enabled, so a file that leaves a
            // transducer out still has it active.
            CaptureConfiguration.FootSwATransducerEnabled.T_A = true;
            CaptureConfiguration.FootSwATransducerEnabled.T_1 = true;
            CaptureConfiguration.FootSwATransducerEnabled.T_5 = true;
            CaptureConfiguration.FootSwATransducerEnabled.T_T = true;

            CaptureConfiguration.FootSwBTransducerEnabled.T_A = true;
            CaptureConfiguration.FootSwBTransducerEnabled.T_1 = true;
            CaptureConfiguration.FootSwBTransducerEnabled.T_5 = true;
            CaptureConfiguration.FootSwBTransducerEnabled.T_T = true;

            // Every transducer on both foot switches gets the same threshold, so the two switches
            // behave identically by default.
            CaptureConfiguration.FootSwATransducerThreshold.T_A = 20; // in Newton
            CaptureConfiguration.FootSwATransducerThreshold.T_1 = 20; // in Newton
            CaptureConfiguration.FootSwATransducerThreshold.T_5 = 20; // in Newton
            CaptureConfiguration.FootSwATransducerThreshold.T_T = 20; // in Newton

            CaptureConfiguration.FootSwBTransducerThreshold.T_A = 20; // in Newton
            CaptureConfiguration.FootSwBTransducerThreshold.T_1 = 20; // in Newton
            CaptureConfiguration.FootSwBTransducerThreshold.T_5 = 20; // in Newton
            CaptureConfiguration.FootSwBTransducerThreshold.T_T = 20; // in Newton

            // Initialize array values in order to avoid errors in case of missing sensors
            for (int i = 0; i < GlobalConstants.MAX_TOT_SENSORS_NUM; i++)
            {
                // Every slot is reset, installed or not. A file that describes only some sensors
                // therefore leaves the rest not installed and not enabled.
                InstalledEfaChannels[i] = false;
                EnabledEfaChannels[i] = false;
                // Names and units are empty strings rather than null, so consumers can show or
                // join them without a null check.
                EfaChannelName[i] = "";
                EfaChannelUnit[i] = "";
                // 1 is the neutral scale factor and 100 the default full range. Both are replaced
                // when the file describes the channel.
                EfaChannelScale[i] = 1f;
                // Undefined type and side mark a slot that no file entry has described.
                EfaChannelType[i] = ChannelType.Undefined;
                EfaChannelSide[i] = ChannelSide.Undefined;
                // Unused slots get the disabled line colour, which sets them apart from configured
                // channels when plotted.
                EfaChannelLineColor[i] = GlobalConstants.DisabledLineColor;
                EfaChannelFullScale[i] = 100f;

                // IMU defaults match the EFA defaults field for field, including a full scale of
                // 100.
                InstalledImuChannels[i] = false;
                EnabledImuChannels[i] = false;
                ImuChannelName[i] = "";
                ImuChannelUnit[i] = "";
                ImuChannelScale[i] = 1f;
                ImuChannelType[i] = ChannelType.Undefined;
                ImuChannelSide[i] = ChannelSide.Undefined;
                ImuChannelLineColor[i] = GlobalConstants.DisabledLineColor;
                ImuChannelFullScale[i] = 100f;


                // The Acc Fsw defaults also match the EFA defaults, with scale 1 and full scale
                // 100.
                InstalledAccFswMapChannels[i] = false;
                EnabledAccFswMapChannels[i] = false;
                AccFswMapChannelName[i] = "";
                AccFswMapChannelUnit[i] = "";
                AccFswMapChannelScale[i] = 1f;
                AccFswMapChannelType[i] = ChannelType.Undefined;
                AccFswMapChannelSide[i] = ChannelSide.Undefined;
                AccFswMapChannelLineColor[i] = GlobalConstants.DisabledLineColor;
                AccFswMapChannelFullScale[i] = 100f;

                // Each sensor position defaults to an undefined model with the widest accelerometer
                // and gyroscope ranges, 16 g and 2000 dps, and the first sensor mode.
                SensorConfiguration[i].AccelerometerFullScale = AccelerometerFullScale.g_16;
                SensorConfiguration[i].GyroscopeFullScale = GyroscopeFullScale.dps_2000;
                SensorConfiguration[i].SensorMode = SensorMode.EMG_ACC_SENSOR;
                SensorConfiguration[i].SensorModel = SensorModel.Undefined;
            }

            // This loop is separate because the AGM arrays may have a different length from the
            // EFA arrays.
            for (int i = 0; i < 3 * GlobalConstants.MAX_SENSORS_NUM; i++)
            {
                // Same defaults as the other channel groups: not installed, empty strings, scale
                // 1, full scale 100.
                InstalledImuAgmChannels[i] = false;
                EnabledImuAgmChannels[i] = false;
                ImuAgmChannelName[i] = "";
                ImuAgmChannelUnit[i] = "";
                ImuAgmChannelScale[i] = 1f;
                ImuAgmChannelType[i] = ChannelType.Undefined;
                ImuAgmChannelSide[i] = ChannelSide.Undefined;
                ImuAgmChannelLineColor[i] = GlobalConstants.DisabledLineColor;
                ImuAgmChannelFullScale[i] = 100f;
            }

            // Both rows of each analog output table are cleared at the same index, so the two rows
            // never hold stale values after a reset.
            for (int i = 0; i < GlobalConstants.ANALOG_OUTPUTS_NUM; i++)
            {
                AnalogOutputChannelType[0, i] = ChannelType.Undefined;
                // Sensor number and axis 0 go with the Undefined type. An output only has meaning
                // once its type is set.
                AnalogOutputSensorNum[0, i] = 0;
                AnalogOutputChannelAxis[0, i] = 0;
                AnalogOutputChannelType[1, i] = ChannelType.Undefined;
                AnalogOutputSensorNum[1, i] = 0;
                AnalogOutputChannelAxis[1, i] = 0;
            }

            // The analog inputs use their own length, SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM, so they need
            // their own loop.
            for (int i = 0; i < SyvaVikConstant.MAX_ANALOG_CHANNELS_NUM; i++)
            {
                InstalledAnalogChannel[i] = false;
                EnabledAnalogChannel[i] = false;
                AnalogChannelName[i] = "";
                AnalogChannelUnit[i] = "";
                AnalogChannelScale[i] = 1f;
                AnalogChannelType[i] = ChannelType.Undefined;
                AnalogChannelSide[i] = ChannelSide.Undefined;
                // Analog inputs default to a full scale of 10, unlike the 100 used by the EFA, IMU
                // and AGM groups.
                AnalogChannelFullScale[i] = 10f;
            }
        }
        #endregion

        /// <summary>
        /// The capture configuration parameters.
        /// </summary>
        public ICaptureConfiguration CaptureConfiguration;

        /// <summary>
        /// Contains information about sensors configuration.
        /// </summary>
        public ISensorConfiguration[] SensorConfiguration;

        #region EFA Channels

        /// <summary>
        /// True if a specific EFA channel is installed.
        /// </summary>
        public bool[] InstalledEfaChannels;

        /// <summary>
        /// True if a specific EFA channel is enabled.
        /// </summary>
        public bool[] EnabledEfaChannels;

        /// <summary>
        /// The name of the EFA channel.
        /// </summary>
        public String[] EfaChannelName;

        /// <summary>
        /// The unit of measurement of the EFA channel.
        /// </summary>
        public String[] EfaChannelUnit;

        /// <summary>
        /// The scale factor for the EFA channel.
        /// </summary>
        public float[] EfaChannelScale;

        /// <summary>
        /// The type of the EFA channel.
        /// </summary>
        public ChannelType[] EfaChannelType;

        /// <summary>
        /// The body side of the EFA channel.
        /// </summary>
        public ChannelSide[] EfaChannelSide;

        /// <summary>
        /// The line color of the EFA channel.
        /// </summary>
        public Color[] EfaChannelLineColor;

        /// <summary>
        /// The value of the full range of the EFA channel.
        /// </summary>
        public float[] EfaChannelFullScale;
        #endregion


        #region IMU Channels

        /// <summary>
        /// True if a specific IMU channel is installed.
        /// </summary>
        public bool[] InstalledImuChannels;

        /// <summary>
        /// True if a specific IMU channel is enabled.
        /// </summary>
        public bool[] EnabledImuChannels;

        /// <summary>
        ///The name of the IMU channel.
        /// </summary>
        public String[] ImuChannelName;

        /// <summary>
        ///The unit of measurement of the IMU channel.
        /// </summary>
        public String[] ImuChannelUnit;

        /// <summary>
        ///The scale factor of the IMU channel.
        /// </summary>
        public float[] ImuChannelScale;

        /// <summary>
        ///The type of the IMU channel.
        /// </summary>
        public ChannelType[] ImuChannelType;

        /// <summary>
        ///The body side of the IMU channel.
        /// </summary>
        public ChannelSide[] ImuChannelSide;

        /// <summary>
        ///The line color of the IMU channel.
        /// </summary>
        public Color[] ImuChannelLineColor;

        /// <summary>
        ///The value of the full range of the IMU channel.
        /// </summary>
        public float[] ImuChannelFullScale;
        #endregion

        #region Acc Channels

        /// <summary>
        /// True if a specific IMU acceleation (Acc Fsw) channel is installed.
        /// </summary>
        public bool[] InstalledAccFswMapChannels;

        /// <summary>
        /// True if a specific IMU acceleation (Acc Fsw) channel is enabled.
        /// </summary>
        public bool[] EnabledAccFswMapChannels;

        /// <summary>
        ///The name of the IMU acceleration (Acc Fsw) channel.
        /// </summary>
        public String[] AccFswMapChannelName;

        /// <summary>
        ///The unit of measurement of the IMU acceleration (Acc Fsw) channel.
        /// </summary>
        public String[] AccFswMapChannelUnit;

        /// <summary>
        ///The scale factor of the IMU acceleration (Acc Fsw) channel.
        /// </summary>
        public float[] AccFswMapChannelScale;

        /// <summary>
        ///The type of the IMU acceleration (Acc Fsw) channel.
        /// </summary>
        public ChannelType[] AccFswMapChannelType;

        /// <summary>
        ///The body side of the the IMU acceleration (Acc Fsw) channel.
        /// </summary>
        public ChannelSide[] AccFswMapChannelSide;

        /// <summary>
        ///The line color of the IMU acceleration (Acc Fsw) channel.
        /// </summary>
        public Color[] AccFswMapChannelLineColor;

        /// <summary>
        ///The value of the full range of the IMU acceleration (Acc Fsw) channel.
        /// </summary>
        public float[] AccFswMapChannelFullScale;
        #endregion

        #region IMU AGM Channels

        /// <summary>
        /// True if a specific AGM (Acceleration-Gyroscope-Magnetometer) IMU channel is installed.
        /// </summary>
        public bool[] InstalledImuAgmChannels;

        /// <summary>
        /// True if a specific AGM (Acceleration-Gyroscope-Magnetometer) IMU channel is enabled.
        /// </summary>
        public bool[] EnabledImuAgmChannels;

        /// <summary>
        ///The name of the AGM (Acceleration-Gyroscope-Magnetometer) IMU channel.
        /// </summary>
        public String[] ImuAgmChannelName;

        /// <summary>
        ///The unit of measurement of the AGM (Acceleration-Gyroscope-Magnetometer) IMU channel.
        /// </summary>
        public String[] ImuAgmChannelUnit;

        /// <summary>
        ///The scale factor of the AGM (Acceleration-Gyroscope-Magnetometer) IMU channel.
        /// </summary>
        public float[] ImuAgmChannelScale;

        /// <summary>
        ///The type of the AGM (Acceleration-Gyroscope-Magnetometer) IMU channel.
        /// </summary>
        public ChannelType[] ImuAgmChannelType;

        /// <summary>
        ///The body side of the the AGM (Acceleration-Gyroscope-Magnetometer) IMU channel.
        /// </summary>
        public ChannelSide[] ImuAgmChannelSide;

        /// <summary>
        ///The line color of the AGM (Acceleration-Gyroscope-Magnetometer) IMU channel.
        /// </summary>
        public Color[] ImuAgmChannelLineColor;

        /// <summary>
        ///The value of the full range of the AGM (Acceleration-Gyroscope-Magnetometer) IMU channel.
        /// </summary>
        public float[] ImuAgmChannelFullScale;
        #endregion

        #region Analog Channels

        /// <summary>
        /// The type of the analog channels.
        /// </summary>
        public ChannelType[,] AnalogOutputChannelType;

        /// <summary>
        /// The sensor number of the analog channels.
        /// </summary>
        public int[,] AnalogOutputSensorNum;

        /// <summary>
        /// The axis number of the analog channels.
        /// </summary>
        public int[,] AnalogOutputChannelAxis;
        #endregion


        #region Insole channels
        /// <summary>
        /// True if an insole is installed.
        /// </summary>
        public bool[] InstalledInsoles;

        /// <summary>
        /// True if an insole is enabled.
        /// </summary>
        public bool[] EnabledInsoles;

        /// <summary>
        /// True if an insole is enabled for plotting.
        /// </summary>
        public bool[] PlottingEnabledInsoles;

        /// <summary>
        /// The name of the insole.
        /// </summary>
        public String[] InsoleName;

        /// <summary>
        /// The unit of measurement of the insole.
        /// </summary>
        public String[] InsoleUnit;

        /// <summary>
        /// The scale factor of the insole.
        /// </summary>
        public float[] InsoleScale;

        /// <summary>
        /// The body side of the insole.
        /// </summary>
        public ChannelSide[] InsoleSide;

        /// <summary>
        /// The size of the insole.
        /// </summary>
        public InsoleSize[] InsoleSize;

        /// <summary>
        /// The value of the full range of the insole.
        /// </summary>
        public float[] InsoleFullScale;

        /// <summary>
        /// True if an insole IMU channel is enabled.
        /// </summary>
        public bool[] EnabledInsoleImuChannels;

        /// <summary>
        /// True if an insole IMU channel is enabled for plotting.
        /// </summary>
        public bool[] PlottingEnabledInsoleImuChannels;

        /// <summary>
        /// The name of the insole IMU channel.
        /// </summary>
        public String[] InsoleImuChannelName;

        /// <summary>
        /// The unit of measure of the insole IMU channel.
        /// </summary>
        public String[] InsoleImuChannelUnit;

        /// <summary>
        /// The scale factor of the insole IMU channel.
        /// </summary>
        public float[] InsoleImuChannelScale;

        /// <summary>
        /// The type of the insole IMU channel.
        /// </summary>
        public ChannelType[] InsoleImuChannelType;

        /// <summary>
        /// The body side of the insole IMU channel.
        /// </summary>
        public ChannelSide[] InsoleImuChannelSide;

        /// <summary>
        /// The value of the full range of the insole IMU channel.
        /// </summary>
        public float[] InsoleImuChannelFullScale;

        /// <summary>
        /// True if an insole ACC-GYRO-MAG IMU channel is enabled.
        /// </summary>
        public bool[] EnabledInsoleImuAgmChannels;

        /// <summary>
        /// True if an insole ACC-GYRO-MAG IMU channel is enabled for plotting.
        /// </summary>
        public bool[] PlottingEnabledInsoleImuAgmChannels;

        /// <summary>
        /// The name of the insole ACC-GYRO-MAG IMU channel.
        /// </summary>
        public String[] InsoleImuAgmChannelName;

        /// <summary>
        /// The unit of measure of the insole ACC-GYRO-MAG IMU channel.
        /// </summary>
        public String[] InsoleImuAgmChannelUnit;

        /// <summary>
        /// The scale factor of the insole ACC-GYRO-MAG IMU channel.
        /// </summary>
        public float[] InsoleImuAgmChannelScale;

        /// <summary>
        /// The type of the insole ACC-GYRO-MAG IMU channel.
        /// </summary>
        public ChannelType[] InsoleImuAgmChannelType;

        /// <summary>
        /// The body side of the insole ACC-GYRO-MAG IMU channel.
        /// </summary>
        public ChannelSide[] InsoleImuAgmChannelSide;

        /// <summary>
        /// The value of the full range of the insole ACC-GYRO-MAG IMU channel.
        /// </summary>
        public float[] InsoleImuAgmChannelFullScale;

        /// <summary>
        /// The sample rate of the insole channel in Hz.
        /// </summary>
        public float InsoleSampleRate_Hz;

        /// <summary>
        /// The sample rate of the insole IMU channel in Hz.
        /// </summary>
        public float InsoleImuSampleRate_Hz;

        #endregion

        #region Analog IN


        /// <summary>
        /// True if a specific analog channel is installed.
        /// </summary>
        public bool[] InstalledAnalogChannel;

        /// <summary>
        /// True if a specific analog channel is enabled.
        /// </summary>
        public bool[] EnabledAnalogChannel;

        /// <summary>
        /// The name of the analog channel.
        /// </summary>
        public String[] AnalogChannelName;

        /// <summary>
        /// The unit of measurement of the analog channel.
        /// </summary>
        public String[] AnalogChannelUnit;

        /// <summary>
        /// The scale factor of the analog channel.
        /// </summary>
        public float[] AnalogChannelScale;

        /// <summary>
        /// The type of the analog channel.
        /// </summary>
        public ChannelType[] AnalogChannelType;

        /// <summary>
        /// The body side of the analog channel.
        /// </summary>
        public ChannelSide[] AnalogChannelSide;

        /// <summary>
        /// The value of the full range of the analog channel.
        /// </summary>
        public float[] AnalogChannelFullScale;

        #endregion

        #region HDsEmg Channels

        /// <summary>
        /// True if a specific HD sEMG channel is installed.
        /// </summary>
        public bool[] InstalledHDsEmg;

        /// <summary>
        /// True if a specific HD sEMG channel is enabled.
        /// </summary>
        public bool[] EnabledHDsEmg;

        /// <summary>
        /// The name of the HD sEMG channel.
        /// </summary>
        public String[] HDsEmgName;

        /// <summary>
        /// The unit of measurement of the HD sEMG channel.
        /// </summary>
        public String[] HDsEmgUnit;

        /// <summary>
        /// The scale factor of the HD sEMG channel.
        /// </summary>
        public float[] HDsEmgScale;

        /// <summary>
        /// The type of the HD sEMG channel.
        /// </summary>
        public ChannelType[] HDsEmgType;

        /// <summary>
        /// The body side of the HD sEMG channel.
        /// </summary>
        public ChannelSide[] HDsEmgSide;

        /// <summary>
        /// The value of the full range of the HD sEMG channel.
        /// </summary>
        public float[] HDsEmgFullScale;
        #endregion
    }
}
