/*
 * Builds a DaqSystem after initializing the per-family constant classes with an EMG hardware gain,
 * and keeps the capture settings of the three device families X, P and B consistent with each
 * other. Each static check method reads one family's EMG or IMU acquisition setting in a
 * CaptureConfiguration passed by ref. It then rewrites the X combined EMG/IMU mode and the
 * matching settings of the other families. A DaqDeviceException is thrown for combinations that
 * have no counterpart. Other families' settings are written only when their connection flag is
 * set. The checks don't call each other, so the caller chooses which ones run and in what order,
 * and a later check can overwrite what an earlier one wrote.
 */
using System;
using System.Runtime.CompilerServices;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.P;
using SyvaVik.Sys.X;
using SyvaVik.Sys.B;
using SyvaVik.Sys.A;
using SyvaVik.Sys.H;
using SyvaVik.Sys.I;
using SyvaVik.Sys.P.Definitions;
using SyvaVik.Sys.X.Definitions;
using SyvaVik.Sys.B.Definitions;
using SyvaVik.Sys.A.Definitions;
using SyvaVik.Sys.H.Definitions;
using SyvaVik.Interfaces;
using SyvaVik.Sys.I.Definitions;

namespace SyvaVik
{
    public partial class DaqSystem : IDaqSystem, IDisposable
    {
        #region Fields

        /// <summary>
        /// Private readonly lock objects, so only code of this class can take them. _codeLocker
        /// belongs to each instance, so locking it orders only the work that this same instance
        /// runs under it, not the construction of separate instances.
        /// </summary>
        private readonly object _codeLocker = new object();
        private readonly object _isDisposingLocker = new object();
        private readonly object _dataAvailableHandlersLocker = new object();
        #endregion Fields

        #region Locker Object

        /// <summary>
        /// Further per-instance lock objects, kept separate from those above so that holding one
        /// does not block code that locks another.
        /// </summary>
        private readonly object GenerateStateChangedEventLocher = new object();
        private readonly object TriggerDeviceStateChangedEventLocher = new object();

        #endregion Locker Object

        #region Constructors

        /// <summary>
        /// Behaves like DaqSystem(EmgHwGain) called with EmgHwGain.g_500. The steps and their order
        /// are the same; only the gain is fixed.
        /// </summary>
        public DaqSystem()
        {
            lock (_codeLocker)
            {
                // All six constant classes are initialized before Initialize is called at the end
                // of the block, still inside the lock.
                PConstant.Initialize(EmgHwGain.g_500);
                XConstant.Initialize(EmgHwGain.g_500);
                BConstant.Initialize(EmgHwGain.g_500);
                AConstant.Initialize(EmgHwGain.g_500);

                // IConstants takes no gain, unlike the other five. It is called between A and H,
                // in the same order as in the other constructor.
                IConstants.Initialize();
                HConstant.Initialize(EmgHwGain.g_500);

                Initialize();
            }
        }

        /// <summary>
        /// Initializes the same constant classes as the parameterless constructor, but with the
        /// caller's gain, then calls Initialize. The gain reaches P, X, B, A and H; IConstants
        /// receives none.
        /// </summary>
        public DaqSystem(EmgHwGain emgHwGain)
        {
            lock (_codeLocker)
            {
                PConstant.Initialize(emgHwGain);
                XConstant.Initialize(emgHwGain);
                BConstant.Initialize(emgHwGain);
                AConstant.Initialize(emgHwGain);

                IConstants.Initialize();
                HConstant.Initialize(emgHwGain);

                Initialize();
            }
        }
        #endregion Constructors

        #region Internal Methods
        /// <summary>
        /// Reconciles settings from X's IMU source. The X combined EMG/IMU mode is kept only if it
        /// is in the list allowed for that source; otherwise it is replaced by the pure IMU mode of
        /// the same name. The matching IMU type is then written to P and B when they are connected.
        /// A connected P throws for the two sources that have no P type here. Any IMU_AcqXType
        /// value not listed matches no case, so the configuration is left unchanged and nothing is
        /// thrown.
        /// </summary>
        internal static void ImuAcqX_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            switch (captureConfiguration.IMU_AcqXType)
            {
                // Kept modes for this source: RawAccGyroMagData_400Hz,
                // Emg_2kHz_RawAccGyroMagData_100Hz, Emg_2kHz and Emg_4kHz. EMG_AcqXType and
                // IMU_AcqXType themselves are not written by this method.
                case ImuAcqXType.RawAccGyroMagData_400Hz:
                    // With no X motion sensor, only modes without an X IMU source are kept.
                    // Anything else falls back to RawAccGyroMagData_400Hz. Example: Fused6xData_400Hz
                    // becomes RawAccGyroMagData_400Hz.
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.RawAccGyroMagData_400Hz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_4kHz)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.RawAccGyroMagData_400Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        // P receives its own RawAccGyroMagData_284Hz type, while B uses the same
                        // 400Hz name as X.
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.RawAccGyroMagData_284Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroMagData_400Hz;
                    }
                    break;

                // Same pattern as the case above: the pure mode, its Emg_2kHz_ combined form and
                // the two EMG-only modes are kept.
                case ImuAcqXType.RawAccGyroData_500Hz:
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.RawAccGyroData_500Hz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_4kHz)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.RawAccGyroData_500Hz;
                    }

                    // This source has no P type in this method, so a connected P aborts the check.
                    // The X combined mode has already been rewritten above. Because the
                    // configuration is passed by ref, the caller sees that change even though the
                    // call throws.
                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    // B is reached only when P is not connected, because the P check above throws
                    // first.
                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroData_500Hz;
                    }
                    break;

                // Example: an EMG_IMU_AcqXType of Emg_2kHz_RawAccGyroMagData_100Hz is not in this
                // case's list, so it becomes Fused6xData_400Hz. Emg_4kHz stays as it is.
                case ImuAcqXType.Fused6xData_400Hz:
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Fused6xData_400Hz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_4kHz)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Fused6xData_400Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Fused6xData_284Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Fused6xData_400Hz;
                    }
                    break;

                // From this case on, no Emg_2kHz_ combined form is in the kept list. Example:
                // Emg_2kHz_Fused6xData_100Hz becomes Fused9xData_400Hz, while Emg_2kHz stays.
                case ImuAcqXType.Fused9xData_400Hz:
                    // Any mode other than EMG-only is replaced with Fused9xData_400Hz. Only a Pf
                    // variant exists for this source, so Pm with IMU is not kept.
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_4kHz)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Fused9xData_400Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        // P gets Fused9xData_142Hz. ImuAcqP_CheckCaptureAcqTypes also accepts
                        // Fused9xData_71Hz and maps it back to the same X and B settings.
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Fused9xData_142Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Fused9xData_400Hz;
                    }
                    break;

                // Mixed sources follow the Fused9x rule. Only the EMG-only modes survive; every
                // other mode, including another pure IMU mode, is replaced.
                case ImuAcqXType.Mixed6xData_200Hz:
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_4kHz)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Mixed6xData_200Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        // Mixed6xData_142Hz is also a case in ImuAcqP_CheckCaptureAcqTypes, where
                        // it maps back to Mixed6xData_200Hz for X and B.
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Mixed6xData_142Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Mixed6xData_200Hz;
                    }
                    break;

                case ImuAcqXType.Mixed9xData_200Hz:
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_4kHz)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Mixed9xData_200Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        // Mixed9x has no P type here. As in the RawAccGyroData_500Hz case, the X
                        // combined mode is already rewritten when this throws.
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Mixed9xData_200Hz;
                    }
                    break;
            }

        }

        /// <summary>
        /// Reconciles settings from the X family's combined EMG/IMU mode, which is the reverse of
        /// ImuAcqX_CheckCaptureAcqTypes. It derives the separate EMG and IMU settings for X, then
        /// pushes the IMU source to P and B when they are connected. Throws for combinations that
        /// cannot run together. Pm is the Emg_2kHz resolution (Emg_2kHz and the Emg_2kHz_ types),
        /// Pf the Emg_4kHz one (Emg_4kHz and the types from RawAccGyroMagData_400Hz on).
        /// </summary>
        internal static void EmgImuAcqX_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            // An EMG_IMU_AcqXType value not listed changes nothing. Each case writes X's own EMG
            // and/or IMU type first and only then looks at P and B, so a throw leaves X's writes
            // in the caller's configuration.
            switch (captureConfiguration.EMG_IMU_AcqXType)
            {
                // EMG-only at the Emg_2kHz resolution, so IMU_AcqXType keeps its value. If P is
                // connected, it is set to its 2kHz EMG type before the B check can throw. With
                // both connected, P's change therefore remains after the exception.
                case EmgImuAcqXType.Emg_2kHz:
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.EMG_AcqPType = EmgAcqPType.Emg_2kHz_Acc_142Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.WrongCaptureConfigurationEmgAcqPType);
                    }

                    break;

                // Emg_4kHz has no counterpart in P or B. P is tested first, so when both are
                // connected, the P branch's exception is the one thrown.
                case EmgImuAcqXType.Emg_4kHz:
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_4kHz;

                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.WrongCaptureConfigurationEmgAcqXType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.WrongCaptureConfigurationEmgAcqPType);
                    }

                    break;

                // Combined mode: both X types are set. IMU_AcqXType becomes
                // RawAccGyroMagData_400Hz even though the combined mode's name carries 100Hz. P
                // and B then get the same settings as for the pure mode below.
                case EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz:
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.RawAccGyroMagData_284Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroMagData_400Hz;
                    }
                    break;

                // Pure IMU modes set only IMU_AcqXType. EMG_AcqXType keeps whatever value the
                // configuration already had, unlike the Emg_2kHz_ variants, which force it to
                // Emg_2kHz.
                case EmgImuAcqXType.RawAccGyroMagData_400Hz:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.RawAccGyroMagData_284Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroMagData_400Hz;
                    }
                    break;

                // Both the combined and the pure RawAccGyroData_500Hz modes throw when P is
                // connected, after X's types have been written.
                case EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz:
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroData_500Hz;

                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroData_500Hz;
                    }
                    break;

                case EmgImuAcqXType.RawAccGyroData_500Hz:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroData_500Hz;


                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroData_500Hz;
                    }
                    break;

                // The Emg_2kHz_ Fused6x form pairs with IMU_AcqXType Fused6xData_400Hz; P and B
                // get the same values as in the pure case that follows.
                case EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz:
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.Fused6xData_400Hz;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Fused6xData_284Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Fused6xData_400Hz;
                    }
                    break;

                case EmgImuAcqXType.Fused6xData_400Hz:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.Fused6xData_400Hz;


                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Fused6xData_284Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Fused6xData_400Hz;
                    }
                    break;

                // Fused9x, Mixed6x and Mixed9x have only pure forms in this switch, so none of
                // these cases touches EMG_AcqXType.
                case EmgImuAcqXType.Fused9xData_400Hz:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.Fused9xData_400Hz;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Fused9xData_142Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Fused9xData_400Hz;
                    }
                    break;

                case EmgImuAcqXType.Mixed6xData_200Hz:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.Mixed6xData_200Hz;


                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Mixed6xData_142Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Mixed6xData_200Hz;
                    }
                    break;

                // Like RawAccGyroData_500Hz, Mixed9x is rejected when P is connected, after
                // IMU_AcqXType is already written.
                case EmgImuAcqXType.Mixed9xData_200Hz:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.Mixed9xData_200Hz;

                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Mixed9xData_200Hz;
                    }
                    break;
            }

        }


        /// <summary>
        /// Reconciles settings from the P family's EMG resolution. Only Emg_2kHz_Acc_142Hz has an effect. X
        /// is moved from Pf to Pm so both resolutions match. B must not be connected at the same
        /// time. Any other P resolution leaves the configuration unchanged.
        /// </summary>
        internal static void EmgAcqP_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            if (captureConfiguration.EMG_AcqPType == EmgAcqPType.Emg_2kHz_Acc_142Hz)
            {
                if (isSyvaVikSystemConnected)
                {
                    // Only Emg_4kHz is rewritten. A combined mode with an IMU source, such as
                    // Fused6xData_400Hz, is left as it is, while EMG_AcqXType below is still
                    // forced to Emg_2kHz.
                    if (captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Emg_4kHz)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz;
                    }

                    captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
                }

                if (isWaveBSystemConnected)
                {
                    // Thrown after the X writes above. With X and B both connected, the X changes
                    // persist in the caller's configuration.
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.WrongCaptureConfigurationEmgAcqPType);
                }
            }
        }


        /// <summary>
        /// Reconciles settings from P's IMU type. X's combined mode and IMU type, and B's IMU type,
        /// are set to the matching source when those families are connected. Nothing is thrown in
        /// this method. A P type with no case leaves the configuration unchanged.
        /// </summary>
        internal static void ImuAcqP_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            switch (captureConfiguration.IMU_AcqPType)
            {
                case ImuAcqPType.RawAccGyroMagData_284Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        // Only a no-IMU mode is kept. Otherwise Pf is chosen. Example:
                        // Emg_2kHz_Fused6xData_100Hz becomes RawAccGyroMagData_400Hz.
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.RawAccGyroMagData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz)
                        {
                            // Unlike ImuAcqX_CheckCaptureAcqTypes, the EMG-only modes are not in
                            // this list. Emg_2kHz and Emg_4kHz are therefore replaced by
                            // RawAccGyroMagData_400Hz as well.
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.RawAccGyroMagData_400Hz;
                        }
                        // IMU_AcqXType is set whether or not the combined mode was kept above.
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroMagData_400Hz;
                    }
                    break;

                // Both Fused6x P rates, 142Hz here and 284Hz below, lead to the same X and B
                // settings.
                case ImuAcqPType.Fused6xData_142Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Fused6xData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Fused6xData_400Hz;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Fused6xData_400Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Fused6xData_400Hz;
                    }
                    break;

                case ImuAcqPType.Fused9xData_71Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        // For Fused9x and Mixed6x, there is no list of kept modes. X's combined
                        // mode is overwritten outright, so even Emg_2kHz or Emg_4kHz becomes the
                        // pure IMU mode.
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Fused9xData_400Hz;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Fused9xData_400Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Fused9xData_400Hz;
                    }
                    break;

                // ImuAcqX_CheckCaptureAcqTypes and ImuAcqB_CheckCaptureAcqTypes write this 284Hz
                // type for Fused6x, so their output maps back here to Fused6xData_400Hz.
                case ImuAcqPType.Fused6xData_284Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Fused6xData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Fused6xData_400Hz;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Fused6xData_400Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Fused6xData_400Hz;
                    }
                    break;

                // Same result as Fused9xData_71Hz above. Both P rates map to Fused9xData_400Hz for
                // X and B.
                case ImuAcqPType.Fused9xData_142Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Fused9xData_400Hz;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Fused9xData_400Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Fused9xData_400Hz;
                    }
                    break;

                case ImuAcqPType.Mixed6xData_142Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Mixed6xData_200Hz;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Mixed6xData_200Hz;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Mixed6xData_200Hz;
                    }
                    break;
            }

        }

        /// <summary>
        /// Reconciles settings from the B family's EMG resolution. With Emg_1kHz, X and P are both
        /// moved to Pm so all connected families share one resolution. Unlike the P check, nothing
        /// is rejected here.
        /// </summary>
        internal static void EmgAcqB_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            if (captureConfiguration.EMG_AcqBType == EmgAcqBType.Emg_1kHz)
            {
                if (isSyvaVikSystemConnected)
                {
                    // Same downgrade as the P check. Only Emg_4kHz is changed, and combined modes
                    // with an IMU source stay as they are.
                    if (captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.Emg_4kHz)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz;
                    }

                    captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
                }

                if (isWavePSystemConnected)
                {
                    // This is the P value that EmgAcqP_CheckCaptureAcqTypes rejects when B is
                    // connected. Running that check afterwards on this configuration, with B
                    // flagged as connected, therefore throws.
                    captureConfiguration.EMG_AcqPType = EmgAcqPType.Emg_2kHz_Acc_142Hz;
                }
            }
        }

        /// <summary>
        /// Reconciles settings from B's IMU type. It mirrors ImuAcqP_CheckCaptureAcqTypes for X and
        /// writes P's counterpart when P is connected. It throws only for RawAccGyroData_500Hz and
        /// Mixed9xData_200Hz, and only when P is connected, by which point X has already been
        /// updated. A B type with no case changes nothing.
        /// </summary>
        internal static void ImuAcqB_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            switch (captureConfiguration.IMU_AcqBType)
            {
                case ImuAcqBType.RawAccGyroMagData_400Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        // As in the P check, the EMG-only modes are not kept here. Example:
                        // Emg_4kHz becomes RawAccGyroMagData_400Hz.
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.RawAccGyroMagData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_RawAccGyroMagData_100Hz)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.RawAccGyroMagData_400Hz;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.RawAccGyroMagData_284Hz;
                    }
                    break;

                case ImuAcqBType.RawAccGyroData_500Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.RawAccGyroData_500Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_RawAccGyroData_200Hz)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.RawAccGyroData_500Hz;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroData_500Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        // Matches the rejection of the same source in
                        // ImuAcqX_CheckCaptureAcqTypes. X's two writes above are already in the
                        // caller's configuration.
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }
                    break;

                case ImuAcqBType.Fused6xData_400Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Fused6xData_400Hz &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.Emg_2kHz_Fused6xData_100Hz)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Fused6xData_400Hz;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Fused6xData_400Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Fused6xData_284Hz;
                    }
                    break;

                case ImuAcqBType.Fused9xData_400Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        // As in the P check, Fused9x and the Mixed types overwrite X's combined
                        // mode with no list of kept modes.
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Fused9xData_400Hz;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Fused9xData_400Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        // B's Fused9x maps to P's 142Hz type, never the 71Hz one, matching what
                        // ImuAcqX_CheckCaptureAcqTypes writes.
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Fused9xData_142Hz;
                    }
                    break;

                case ImuAcqBType.Mixed6xData_200Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Mixed6xData_200Hz;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Mixed6xData_200Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Mixed6xData_142Hz;
                    }
                    break;

                case ImuAcqBType.Mixed9xData_200Hz:
                    if (isSyvaVikSystemConnected)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Mixed9xData_200Hz;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Mixed9xData_200Hz;
                    }

                    if (isWavePSystemConnected)
                    {
                        // Mixed9x has no P type here either. With both X and P connected, X is
                        // switched to Mixed9x before the exception.
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }
                    break;
            }

        }
        #endregion Internal Methods
    }
}
