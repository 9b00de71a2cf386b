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
            InstalledEfaChannels = new bool[GlobalConstants.MaximumNumEfaChannels];
            EnabledEfaChannels = new bool[GlobalConstants.MaximumNumEfaChannels];
            EfaChannelName = new String[GlobalConstants.MaximumNumEfaChannels];
            EfaChannelUnit = new String[GlobalConstants.MaximumNumEfaChannels];
            EfaChannelScale = new float[GlobalConstants.MaximumNumEfaChannels];
            EfaChannelType = new ChannelType[GlobalConstants.MaximumNumEfaChannels];
            EfaChannelSide = new ChannelSide[GlobalConstants.MaximumNumEfaChannels];
            EfaChannelLineColor = new Color[GlobalConstants.MaximumNumEfaChannels];
            EfaChannelFullScale = new float[GlobalConstants.MaximumNumEfaChannels];

            // The IMU arrays use the same size constant as the EFA arrays, so an index valid in
            // one group is valid in the other, and the shared loop in InitializeValues can fill
            // both.
            InstalledImuChannels = new bool[GlobalConstants.MaximumNumEfaChannels];
            EnabledImuChannels = new bool[GlobalConstants.MaximumNumEfaChannels];
            ImuChannelName = new String[GlobalConstants.MaximumNumEfaChannels];
            ImuChannelUnit = new String[GlobalConstants.MaximumNumEfaChannels];
            ImuChannelScale = new float[GlobalConstants.MaximumNumEfaChannels];
            ImuChannelType = new ChannelType[GlobalConstants.MaximumNumEfaChannels];
            ImuChannelSide = new ChannelSide[GlobalConstants.MaximumNumEfaChannels];
            ImuChannelLineColor = new Color[GlobalConstants.MaximumNumEfaChannels];
            ImuChannelFullScale = new float[GlobalConstants.MaximumNumEfaChannels];

            // These arrays also use the EFA size constant and are filled in the same loop as the
            // EFA and IMU channels.
            InstalledAccFswMapChannels = new bool[GlobalConstants.MaximumNumEfaChannels];
            EnabledAccFswMapChannels = new bool[GlobalConstants.MaximumNumEfaChannels];
            AccFswMapChannelName = new String[GlobalConstants.MaximumNumEfaChannels];
            AccFswMapChannelUnit = new String[GlobalConstants.MaximumNumEfaChannels];
            AccFswMapChannelScale = new float[GlobalConstants.MaximumNumEfaChannels];
            AccFswMapChannelType = new ChannelType[GlobalConstants.MaximumNumEfaChannels];
            AccFswMapChannelSide = new ChannelSide[GlobalConstants.MaximumNumEfaChannels];
            AccFswMapChannelLineColor = new Color[GlobalConstants.MaximumNumEfaChannels];
            AccFswMapChannelFullScale = new float[GlobalConstants.MaximumNumEfaChannels];

            // The AGM arrays have their own size constant, so any loop over them must use
            // MaximumNumAgmChannels rather than the EFA bound. InitializeValues gives them a
            // separate loop for this reason.
            InstalledImuAgmChannels = new bool[GlobalConstants.MaximumNumAgmChannels];
            EnabledImuAgmChannels = new bool[GlobalConstants.MaximumNumAgmChannels];
            ImuAgmChannelName = new String[GlobalConstants.MaximumNumAgmChannels];
            ImuAgmChannelUnit = new String[GlobalConstants.MaximumNumAgmChannels];
            ImuAgmChannelScale = new float[GlobalConstants.MaximumNumAgmChannels];
            ImuAgmChannelType = new ChannelType[GlobalConstants.MaximumNumAgmChannels];
            ImuAgmChannelSide = new ChannelSide[GlobalConstants.MaximumNumAgmChannels];
            ImuAgmChannelLineColor = new Color[GlobalConstants.MaximumNumAgmChannels];
            ImuAgmChannelFullScale = new float[GlobalConstants.MaximumNumAgmChannels];

            // The first dimension has two rows, indexed 0 and 1, and each row holds
            // MaximumNumAnalogOutChannels entries. The type, sensor number and axis for one output
            // are read together at the same [row, i].
            AnalogOutputChannelType = new ChannelType[2, GlobalConstants.MaximumNumAnalogOutChannels];
            AnalogOutputSensorNum = new int[2, GlobalConstants.MaximumNumAnalogOutChannels];
            AnalogOutputChannelAxis = new int[2, GlobalConstants.MaximumNumAnalogOutChannels];

            // Creating the array only allocates null references. The loop below creates each
            // element, because InitializeValues writes properties on SensorConfiguration[i] and
            // would throw NullReferenceException on an empty slot.
            SensorConfiguration = new SensorConfiguration[GlobalConstants.MaximumNumEfaChannels];
            // This object must exist before InitializeValues runs, since that method sets its
            // fields directly.
            CaptureConfiguration = new CaptureConfiguration();

            for (int i = 0; i < GlobalConstants.MaximumNumEfaChannels; i++)
            {
                SensorConfiguration[i] = new SensorConfiguration();
            }

            // The insole arrays are sized by InsolesNumber. InitializeValues does not reset them,
            // so until a file fills them they hold the language defaults: false, null strings,
            // zero scales and the first enum member.
            InstalledInsoles = new bool[GlobalConstants.InsolesNumber];
            EnabledInsoles = new bool[GlobalConstants.InsolesNumber];
            InsoleName = new string[GlobalConstants.InsolesNumber];
            InsoleUnit = new string[GlobalConstants.InsolesNumber];
            InsoleScale = new float[GlobalConstants.InsolesNumber];
            InsoleSize = new InsoleSize[GlobalConstants.InsolesNumber];
            InsoleSide = new ChannelSide[GlobalConstants.InsolesNumber];
            InsoleFullScale = new float[GlobalConstants.InsolesNumber];

            // Sized by InsolesNumber, like the insole arrays above.
            EnabledInsoleImuChannels = new bool[GlobalConstants.InsolesNumber];
            PlottingEnabledInsoleImuChannels = new bool[GlobalConstants.InsolesNumber];
            InsoleImuChannelName = new string[GlobalConstants.InsolesNumber];
            InsoleImuChannelUnit = new string[GlobalConstants.InsolesNumber];
            InsoleImuChannelScale = new float[GlobalConstants.InsolesNumber];
            InsoleImuChannelType = new ChannelType[GlobalConstants.InsolesNumber];
            InsoleImuChannelSide = new ChannelSide[GlobalConstants.InsolesNumber];
            InsoleImuChannelFullScale = new float[GlobalConstants.InsolesNumber];

            // The insole AGM arrays use the EFA size constant, not InsolesNumber, so an index
            // bound taken from one group cannot be reused for the other.
            EnabledInsoleImuAgmChannels = new bool[GlobalConstants.MaximumNumEfaChannels];
            PlottingEnabledInsoleImuAgmChannels = new bool[GlobalConstants.MaximumNumEfaChannels];
            InsoleImuAgmChannelName = new string[GlobalConstants.MaximumNumEfaChannels];
            InsoleImuAgmChannelUnit = new string[GlobalConstants.MaximumNumEfaChannels];
            InsoleImuAgmChannelScale = new float[GlobalConstants.MaximumNumEfaChannels];
            InsoleImuAgmChannelType = new ChannelType[GlobalConstants.MaximumNumEfaChannels];
            InsoleImuAgmChannelSide = new ChannelSide[GlobalConstants.MaximumNumEfaChannels];
            InsoleImuAgmChannelFullScale = new float[GlobalConstants.MaximumNumEfaChannels];

            // The analog input arrays have their own size constant. Their defaults are set in a
            // separate loop in InitializeValues.
            InstalledAnalogChannel = new bool[GlobalConstants.MaximumNumAnalogInChannels];
            EnabledAnalogChannel = new bool[GlobalConstants.MaximumNumAnalogInChannels];
            AnalogChannelName = new String[GlobalConstants.MaximumNumAnalogInChannels];
            AnalogChannelUnit = new String[GlobalConstants.MaximumNumAnalogInChannels];
            AnalogChannelScale = new float[GlobalConstants.MaximumNumAnalogInChannels];
            AnalogChannelType = new ChannelType[GlobalConstants.MaximumNumAnalogInChannels];
            AnalogChannelSide = new ChannelSide[GlobalConstants.MaximumNumAnalogInChannels];
            AnalogChannelFullScale = new float[GlobalConstants.MaximumNumAnalogInChannels];

            // InitializeValues does not touch the HD sEMG arrays, so after construction they hold
            // null names and units and zero scales and full scales.
            InstalledHDsEmg = new bool[GlobalConstants.MaximumNumEfaChannels];
            EnabledHDsEmg = new bool[GlobalConstants.MaximumNumEfaChannels];
            HDsEmgName = new String[GlobalConstants.MaximumNumEfaChannels];
            HDsEmgUnit = new String[GlobalConstants.MaximumNumEfaChannels];
            HDsEmgScale = new float[GlobalConstants.MaximumNumEfaChannels];
            HDsEmgType = new ChannelType[GlobalConstants.MaximumNumEfaChannels];
            HDsEmgSide = new ChannelSide[GlobalConstants.MaximumNumEfaChannels];
            HDsEmgFullScale = new float[GlobalConstants.MaximumNumEfaChannels];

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
            // In the defaults every per-type acquisition mode is disabled. The combined EMG and
            // IMU mode is the only one set to an active rate.
            CaptureConfiguration.FootSwProtocol = FootSwProtocol.Reference_A;
            CaptureConfiguration.ExternalTriggerEnabled = false;
            // The trigger is off by default. Its active level and stop behaviour only matter once
            // ExternalTriggerEnabled is set to true.
            CaptureConfiguration.ExternalTriggerActiveLevel = 0;
            CaptureConfiguration.ExternalTriggerStopDisabled = false;
            CaptureConfiguration.ExternalEventActiveLevel = 1; // Circuit Level Rising
            CaptureConfiguration.EMG_AcqXType = EmgAcqXType.EMGDisabled;
            CaptureConfiguration.IMU_AcqXType = ImuAcqXType.IMUDisabled;
            CaptureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG161Hz_IMU52Hz;
            CaptureConfiguration.EMG_AcqPType = EmgAcqPType.EmgDisabled;
            CaptureConfiguration.IMU_AcqPType = ImuAcqPType.IMUDisabled;
            CaptureConfiguration.EMG_AcqBType = EmgAcqBType.EMGDisabled;
            CaptureConfiguration.IMU_AcqBType = ImuAcqBType.IMUDisabled;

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
            for (int i = 0; i < GlobalConstants.MaximumNumEfaChannels; i++)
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

                // Each sensor position defaults to an EMG model with the widest accelerometer and
                // gyroscope ranges the enum names show, 16 g and 2000, and full-data mode at 216
                // Hz.
                SensorConfiguration[i].AccelerometerFullScale = AccelerometerFullScale.FullScale_16G;
                SensorConfiguration[i].GyroscopeFullScale = GyroscopeFullScale.FullScale_2000;
                SensorConfiguration[i].SensorMode = SensorMode.FullDataMode216Hz;
                SensorConfiguration[i].SensorModel = SensorModel.EMG;
            }

            // This loop is separate because the AGM arrays may have a different length from the
            // EFA arrays.
            for (int i = 0; i < GlobalConstants.MaximumNumAgmChannels; i++)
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
            for (int i = 0; i < GlobalConstants.MaximumNumAnalogOutChannels; i++)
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

            // The analog inputs use their own length, MaximumNumAnalogInChannels, so they need
            // their own loop.
            for (int i = 0; i < GlobalConstants.MaximumNumAnalogInChannels; i++)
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
