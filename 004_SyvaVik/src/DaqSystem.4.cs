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

        private readonly object _codeLocker = new object();
        private readonly object _isDisposingLocker = new object();
        private readonly object _dataAvailableHandlersLocker = new object();
        #endregion Fields

        #region Locker Object

        private readonly object GenerateStateChangedEventLocher = new object();
        private readonly object TriggerDeviceStateChangedEventLocher = new object();

        #endregion Locker Object

        #region Constructors

        public DaqSystem()
        {
            // The lock serializes construction because the Initialize calls below set up shared
            // per-family constants for the chosen gain. Two systems built concurrently with
            // different gains would otherwise interleave.
            lock (_codeLocker)
            {
                // Every family's constants are initialized with the same gain before Initialize
                // runs, so that all families agree on gain.
                PConstant.Initialize(EmgHwGain.g_500);
                XConstant.Initialize(EmgHwGain.g_500);
                BConstant.Initialize(EmgHwGain.g_500);
                AConstant.Initialize(EmgHwGain.g_500);

                IConstants.Initialize();
                HConstant.Initialize(EmgHwGain.g_500);

                // Runs last, once all family constants reflect the gain.
                Initialize();
            }
        }

        public DaqSystem(EmgHwGain emgHwGain)
        {
            lock (_codeLocker)
            {
                // Same sequence as the default constructor but with the caller's gain. The family
                // constants must be set before Initialize runs.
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
        /// Reconciles settings from the X family's motion-sensor source. The combined EMG/IMU mode
        /// is forced into one that agrees with that source, and the P and B settings are made to
        /// match when those families are connected. Throws if the chosen source cannot run while P
        /// is connected. The configuration is passed by ref, so changes persist for the caller.
        /// </summary>
        internal static void ImuAcqX_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            switch (captureConfiguration.IMU_AcqXType)
            {
                case ImuAcqXType.None:
                    // With no X motion sensor, only modes without an X IMU source are kept.
                    // Anything else falls back to EMG_X_Pf_IMU_B_Pf. Example: EMG_X_Pf_IMU_I_Ph
                    // becomes EMG_X_Pf_IMU_B_Pf.
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm_IMU_B_Pf &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf;
                    }

                    // No X motion sensor means the other families also capture none.
                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.None;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.None;
                    }
                    break;

                case ImuAcqXType.B:
                    // A mode that names a different sensor is replaced by the Pf variant for B.
                    // EMG-only modes are kept as they are.
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf_IMU_B_Ph &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm_IMU_B_Ph &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_B_Ph;
                    }

                    // P cannot follow a B source, so this selection is rejected whenever P is
                    // connected.
                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.B;
                    }
                    break;

                case ImuAcqXType.I:
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm_IMU_I_Ph &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.I;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.I;
                    }
                    break;

                case ImuAcqXType.Z:
                    // Any mode other than EMG-only is replaced with EMG_X_Pf_IMU_Z_Ph. Only a Pf
                    // variant exists for this source, so Pm with IMU is not kept.
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_Z_Ph;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Z;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Z;
                    }
                    break;

                case ImuAcqXType.Z_I_M:
                    // As with Z, only the Pf variant exists. EMG-only modes are left unchanged.
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_M_Ph;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Z_I_M;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Z_I_M;
                    }
                    break;

                case ImuAcqXType.Z_I:
                    // As with Z, only the Pf variant exists for Z_I.
                    if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm &&
                        captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_Ph;
                    }

                    // P has no Z_I source, so this selection is rejected whenever P is connected.
                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Z_I;
                    }
                    break;
            }

        }

        /// <summary>
        /// Reconciles settings from the X family's combined EMG/IMU mode, which is the reverse of
        /// ImuAcqX_CheckCaptureAcqTypes. It derives the separate EMG and IMU settings for X, then
        /// pushes the IMU source to P and B when they are connected. Throws for combinations that
        /// cannot run together.
        /// </summary>
        internal static void EmgImuAcqX_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            switch (captureConfiguration.EMG_IMU_AcqXType)
            {
                // EMG-only at Pm. P is aligned to the same resolution. B cannot be connected
                // alongside P and X here, whether or not P is present.
                case EmgImuAcqXType.EMG_X_Pm:
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.EMG_X_Pm;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.EMG_AcqPType = EmgAcqPType.EMG_P_Pm;
                    }

                    if (isWaveBSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.WrongCaptureConfigurationEmgAcqPType);
                    }

                    break;

                // EMG-only at Pf. P cannot be connected because its resolution would differ, and B
                // is rejected as in the Pm case.
                case EmgImuAcqXType.EMG_X_Pf:
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.EMG_X_Pf;

                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.WrongCaptureConfigurationEmgAcqXType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.WrongCaptureConfigurationEmgAcqPType);
                    }

                    break;

                case EmgImuAcqXType.EMG_X_Pm_IMU_B_Pf:
                    // Pm variants also set X's EMG resolution. The Pf variants below leave
                    // EMG_AcqXType untouched.
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.EMG_X_Pm;
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.None;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.None;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.None;
                    }
                    break;

                case EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf:
                    // EMG_AcqXType is not reset to Pf here, so a previous Pm setting is kept.
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.None;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.None;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.None;
                    }
                    break;

                case EmgImuAcqXType.EMG_X_Pm_IMU_B_Ph:
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.EMG_X_Pm;
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.B;

                    // B source with P connected is rejected, matching the ImuAcqX B case.
                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.B;
                    }
                    break;

                case EmgImuAcqXType.EMG_X_Pf_IMU_B_Ph:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.B;


                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.B;
                    }
                    break;

                case EmgImuAcqXType.EMG_X_Pm_IMU_I_Ph:
                    captureConfiguration.EMG_AcqXType = EmgAcqXType.EMG_X_Pm;
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.I;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.I;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.I;
                    }
                    break;

                case EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.I;


                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.I;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.I;
                    }
                    break;

                case EmgImuAcqXType.EMG_X_Pf_IMU_Z_Ph:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.Z;

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Z;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Z;
                    }
                    break;

                case EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_M_Ph:
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.Z_I_M;


                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Z_I_M;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Z_I_M;
                    }
                    break;

                case EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_Ph:
                    // Z_I is rejected with P connected, as in ImuAcqX_CheckCaptureAcqTypes.
                    captureConfiguration.IMU_AcqXType = ImuAcqXType.Z_I;

                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Z_I;
                    }
                    break;
            }

        }


        /// <summary>
        /// Reconciles settings from the P family's EMG resolution. Only EMG_P_Pm has an effect. X
        /// is moved from Pf to Pm so both resolutions match. B must not be connected at the same
        /// time. Any other P resolution leaves the configuration unchanged.
        /// </summary>
        internal static void EmgAcqP_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            if (captureConfiguration.EMG_AcqPType == EmgAcqPType.EMG_P_Pm)
            {
                if (isSyvaVikSystemConnected)
                {
                    // Only EMG-only Pf is promoted. Combined Pf modes keep their mode value, and
                    // only EMG_AcqXType becomes Pm.
                    if (captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.EMG_X_Pf)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pm;
                    }

                    captureConfiguration.EMG_AcqXType = EmgAcqXType.EMG_X_Pm;
                }

                // Checked after X has already been changed, so the configuration may be left
                // partly updated when this throws.
                if (isWaveBSystemConnected)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.WrongCaptureConfigurationEmgAcqPType);
                }
            }
        }


        /// <summary>
        /// Reconciles settings from the P family's motion-sensor source. X and B are set to the
        /// nearest source they support. P values with no case, such as B or Z_I, fall through and
        /// leave the configuration unchanged.
        /// </summary>
        internal static void ImuAcqP_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            switch (captureConfiguration.IMU_AcqPType)
            {
                case ImuAcqPType.None:
                    if (isSyvaVikSystemConnected)
                    {
                        // Only a no-IMU mode is kept. Otherwise Pf is chosen. Example:
                        // EMG_X_Pm_IMU_I_Ph becomes EMG_X_Pf_IMU_B_Pf.
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm_IMU_B_Pf)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.None;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.None;
                    }
                    break;

                case ImuAcqPType.I_M:
                    if (isSyvaVikSystemConnected)
                    {
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm_IMU_I_Ph)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.I;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.I;
                    }
                    break;

                case ImuAcqPType.Z_M:
                    if (isSyvaVikSystemConnected)
                    {
                        // Set unconditionally, so any Pm or EMG-only X mode is overwritten with
                        // the Pf Z mode.
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_Z_Ph;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Z;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Z;
                    }
                    break;

                case ImuAcqPType.I:
                    if (isSyvaVikSystemConnected)
                    {
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm_IMU_I_Ph)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.I;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.I;
                    }
                    break;

                case ImuAcqPType.Z:
                    // Same mapping as Z_M. Z_M and Z end up identical on X and B.
                    if (isSyvaVikSystemConnected)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_Z_Ph;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Z;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Z;
                    }
                    break;

                case ImuAcqPType.Z_I_M:
                    if (isSyvaVikSystemConnected)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_M_Ph;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Z_I_M;
                    }

                    if (isWaveBSystemConnected)
                    {
                        captureConfiguration.IMU_AcqBType = ImuAcqBType.Z_I_M;
                    }
                    break;
            }

        }

        /// <summary>
        /// Reconciles settings from the B family's EMG resolution. With EMG_B_Pm, X and P are both
        /// moved to Pm so all connected families share one resolution. Unlike the P check, nothing
        /// is rejected here.
        /// </summary>
        internal static void EmgAcqB_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            if (captureConfiguration.EMG_AcqBType == EmgAcqBType.EMG_B_Pm)
            {
                if (isSyvaVikSystemConnected)
                {
                    // Only EMG-only Pf is promoted. Combined modes keep their value, and only
                    // EMG_AcqXType changes.
                    if (captureConfiguration.EMG_IMU_AcqXType == EmgImuAcqXType.EMG_X_Pf)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pm;
                    }

                    captureConfiguration.EMG_AcqXType = EmgAcqXType.EMG_X_Pm;
                }

                if (isWavePSystemConnected)
                {
                    captureConfiguration.EMG_AcqPType = EmgAcqPType.EMG_P_Pm;
                }
            }
        }

        /// <summary>
        /// Reconciles settings from the B family's motion-sensor source. It mirrors
        /// ImuAcqP_CheckCaptureAcqTypes, except that sources P cannot follow (B and Z_I) throw when
        /// P is connected.
        /// </summary>
        internal static void ImuAcqB_CheckCaptureAcqTypes(bool isSyvaVikSystemConnected, bool isWavePSystemConnected, bool isWaveBSystemConnected, ref CaptureConfiguration captureConfiguration)
        {
            switch (captureConfiguration.IMU_AcqBType)
            {
                case ImuAcqBType.None:
                    if (isSyvaVikSystemConnected)
                    {
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm_IMU_B_Pf)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_B_Pf;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.None;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.None;
                    }
                    break;

                case ImuAcqBType.B:
                    if (isSyvaVikSystemConnected)
                    {
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf_IMU_B_Ph &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm_IMU_B_Ph)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_B_Ph;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.B;
                    }

                    // Checked after X has been updated, so the configuration is partly changed
                    // when this throws.
                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }
                    break;

                case ImuAcqBType.I:
                    if (isSyvaVikSystemConnected)
                    {
                        if (captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph &&
                            captureConfiguration.EMG_IMU_AcqXType != EmgImuAcqXType.EMG_X_Pm_IMU_I_Ph)
                        {
                            captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_I_Ph;
                        }
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.I;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.I;
                    }
                    break;

                case ImuAcqBType.Z:
                    if (isSyvaVikSystemConnected)
                    {
                        // Overwritten without a check, so any Pm X mode becomes the Pf Z mode.
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_Z_Ph;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Z;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Z;
                    }
                    break;

                case ImuAcqBType.Z_I_M:
                    if (isSyvaVikSystemConnected)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_M_Ph;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Z_I_M;
                    }

                    if (isWavePSystemConnected)
                    {
                        captureConfiguration.IMU_AcqPType = ImuAcqPType.Z_I_M;
                    }
                    break;

                case ImuAcqBType.Z_I:
                    if (isSyvaVikSystemConnected)
                    {
                        captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.EMG_X_Pf_IMU_Z_I_Ph;
                        captureConfiguration.IMU_AcqXType = ImuAcqXType.Z_I;
                    }

                    // Thrown after X has already been switched to Z_I.
                    if (isWavePSystemConnected)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetIMUAcqType, DeviceError.WrongCaptureConfigurationImuAcqPType);
                    }
                    break;
            }

        }
        #endregion Internal Methods
    }
}
