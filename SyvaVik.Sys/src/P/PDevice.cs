/*
 * Drives one USB data-acquisition device through detection, start-up, command exchange and
 * removal. FindAndInitialize first looks through the enumerated USB devices for one that answers a
 * device-info request in the requested mode. It then binds that device's command-out, command-in
 * and data endpoints and runs a fixed start-up sequence; each step sends framed commands through
 * SendCommand and records its outcome in Error and State. All endpoint traffic and every change to
 * the endpoints is serialized on one lock, while State, Mode, Error and IsDisposing each have
 * their own lock. Remove and Dispose undo detection, and Remove puts the object back into the
 * state the constructor leaves it in.
 */
using System;
using System.IO;
using SyvaVik.Common.Interfaces;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Definitions;

using SyvaVik.Sys.P.Interfaces;
using CyUSB;

namespace SyvaVik.Sys.P
{
	/// <summary>
	/// Owns the capture, sensor and utility subsystems, which receive this instance and reach the
	/// device through its internal members.
	/// </summary>
	public class PDevice : IPDevice
	{
		// Custom event handler
		public event EventHandler<CommandProgressEventArgs> CommandProgressChanged;
		#region P Device private members

        /// <summary>
        /// Bulk IN endpoint 0x82, bound only after a successful detection; null while no device is
        /// bound.
        /// </summary>
        private CyUSBEndPoint _dataEndPoint = null;
        /// <summary>
        /// Bulk IN endpoint 0x81, which carries command replies.
        /// </summary>
        private CyUSBEndPoint _cmdInEndPoint = null;
        /// <summary>
        /// Bulk OUT endpoint 0x01, which carries command frames.
        /// </summary>
        private CyUSBEndPoint _cmdOutEndPoint = null;

        /// <summary>
        /// Held for every command transfer and for every change of the three endpoints, so a reply
        /// read on the in endpoint always follows the write it belongs to and endpoints are never
        /// swapped in the middle of an exchange.
        /// </summary>
        private readonly  Object _endPointAccessCodeLocher = new Object();
        /// <summary>
        /// One lock per property; each one protects a single read or write, so pairs such as Error
        /// then State are not updated as one atomic unit.
        /// </summary>
        private readonly Object _stateLocker = new Object(),
                      _modeLocker = new Object(),
                      _errorLocker = new Object(),
                      _dataEndPointLocker = new Object(),
                      _cmdInEndPointLocker = new Object(),
                      _cmdOutEndPointLocker = new Object(),
                      _isDisposingLocker = new Object();

        private DeviceState _state;
        private DeviceMode _mode;
        private DeviceError _error;
        /// <summary>
        /// Connection request passed to FindAndInitialize and given to PCapture when it is built;
        /// its default of 0 is what the constructor passes.
        /// </summary>
        private int _deviceReq;

        /// <summary>
        /// Sensor counts derived from the device type code by SetInstalledSensors; they stay 0
        /// while nothing is bound.
        /// </summary>
        private int _installedSensors;
        private int _installedFootSwSensors;
        private DeviceType _type;

        private bool _isDisposing = false;

        /// <summary>
        /// Filled in place by ReadDeviceInfo and reset by ClearDeviceInfo; the instance itself
        /// never changes.
        /// </summary>
        internal readonly IPDeviceInfo _deviceInfo;
        /// <summary>
        /// Decides which functions depend on device type and firmware version; it is set up at the
        /// end of initialization and disabled again by Remove.
        /// </summary>
        internal DeviceConditionedFunctionalities _deviceConditionedFunctionalities;
        private bool _disposed;

        /// <summary>
        /// Internal so other classes in the assembly can use the concrete types without casting the
        /// public interface properties.
        /// </summary>
        internal PCapture _capture;
        internal PSensor _sensor;
        internal PUtils _utils;

        #endregion

		#region P Device constructor/destructor/initialization

		/// <summary>
		/// Sets the same resting state that Remove restores, so an unbound device reports
		/// NotConnected, Success and zero sensors.
		/// </summary>
		public PDevice()
		{
			_disposed = false;

            IsDisposing = false;

            // The property setter is used rather than the field so the write goes through the
            // state lock.
            State = DeviceState.NotConnected;

            Error = DeviceError.Success;

            // Created before ClearDeviceInfo, which writes into this object.
            _deviceInfo = new PDeviceInfo();

            _deviceConditionedFunctionalities = new DeviceConditionedFunctionalities();

            ClearDeviceInfo();

            ResetInstalledSensors();
            ResetDeviceType();

            // Create the subsystems
            Capture = new PCapture(this, _deviceReq);

			// Each subsystem receives this instance and reaches the device through it.
			Sensor = new PSensor(this);

			Utils = new PUtils(this);
		}

		/// <summary>
		/// deviceEnabled is true only when a matching device was found; it does not say whether
		/// initialization succeeded, which must be read from State and Error.
		/// </summary>
		public void FindAndInitialize(USBDeviceList usbDevice, int deviceReq, out bool deviceEnabled)
		{
            // Stored before the capture is rebuilt, because the new PCapture takes this value.
            _deviceReq = deviceReq;
            // The capture defaults depend on the request, so the capture is made anew for it.
            Capture = new PCapture(this, _deviceReq);

            deviceEnabled = false;

            // Find the USB device
			bool found = false;

			// Each request type tries one or two modes in order, and the first match wins. For
			// example, DEVICEREQ_FORCE_USB tries slave mode first and then master-slave. A request
			// value outside the three cases finds nothing, so deviceEnabled stays false.
			switch (deviceReq)
			{
				// A forced request accepts a master device and falls back to master-slave.
				case Definitions.PConstant.DEVICEREQ_FORCED:
                    found =  IsDeviceConnected(usbDevice, Definitions.PConstant.DEVICE_MODE_MASTER);
                    if (!found)
                        found = IsDeviceConnected(usbDevice, Definitions.PConstant.DEVICE_MODE_MASTER_SLAVE);
					break;
				case Definitions.PConstant.DEVICEREQ_FORCE_USB:
                    found = IsDeviceConnected(usbDevice, Definitions.PConstant.DEVICE_MODE_SLAVE);
                    if (!found)
                        found = IsDeviceConnected(usbDevice, Definitions.PConstant.DEVICE_MODE_MASTER_SLAVE);
                    break;
				// An RS232 request accepts slave mode only.
				case Definitions.PConstant.DEVICEREQ_FORCE_RS232:
                    found = IsDeviceConnected(usbDevice, Definitions.PConstant.DEVICE_MODE_SLAVE);
					break;
			}

			if (found)
            {
                deviceEnabled = true;

                // Data transfer exists only while a device is bound; Remove detaches and disposes
                // it.
                DataTransfer = new PDataTransfer(this);
                // Incoming data is forwarded to the capture subsystem; Remove and Dispose take
                // this handler off again before the transfer object goes away.
                DataTransfer.DataAvailable += ((PCapture)Capture).DataTransferDataAvailable;

                // Initialization runs synchronously, so State is Idle or InitializingError when
                // this method returns.
                InitializeDevice(false);
            }
		}

        /// <summary>
        /// Initialize the Device
        /// </summary>
        private void InitializeDevice(bool generateEvents)
        {
            // Each step stops the sequence on its first error. Error is set before State, so a
            // caller that sees DeviceState.InitializingError already finds the cause. An exception also
            // ends in InitializingError.
            try
            {
                // Set first, so IsActionAllowed sees the Initializing state while the steps run.
                State = DeviceState.Initializing;

                DeviceError error;

                // Device communication test 
                if ((error = DeviceCommunicationTest()) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                // check if the bitstream is already present
                bool isConfigured;
                // The FPGA is only checked here and is not loaded; an unconfigured device ends
                // initialization with FpgaConfiguredFlagNotAsserted.
                if ((error = GetFPGAConfiguredFlag(out isConfigured)) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                if (!isConfigured)
                {
                    Error = DeviceError.FpgaConfiguredFlagNotAsserted;
                    State = DeviceState.InitializingError;

                    return;
                }

                // Read Device Info
                if ((error = ReadDeviceInfo(_deviceInfo)) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                // Set Sync Signal
                if ((error = SetSyncSignal()) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                // set number of sensors
                if ((error = SetInstalledSensors()) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                // Set the device type
                if ((error = SetDeviceType()) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                //Init the functionalities
                _deviceConditionedFunctionalities.Initialize(_type, new Common.Definitions.Version(_deviceInfo.FwVersionMajor,_deviceInfo.FwVersionMiddle, _deviceInfo.FwVersionMinor), false, false);

                //Enable all the sensors and default configuration 
				if ((error = ((PSensor)Sensor).EnableAllTheInstalledSensors(_installedSensors,_installedFootSwSensors)) != DeviceError.Success)
                {
                    // EnableAllTheInstalledSensors uses the counts filled in by
                    // SetInstalledSensors, so that step must run before it.
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                //Send default acquisition params
                if ((error = ((PCapture)Capture).SendCurrentConfiguration()) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                //Reset FIFO
                if ((error = ResetFIFO()) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                //Reset Internal trigger
                if ((error = ResetInternalTrigger()) != DeviceError.Success)
                {
                    Error = error;
                    State = DeviceState.InitializingError;

                    return;
                }

                // Idle is reached only after every step returned Success.
                State = DeviceState.Idle;
            }
            catch
            {
                // An error already recorded by a step is kept; otherwise the exception is reported
                // as UnspecifiedError.
                if (Error == DeviceError.Success)
                    Error = DeviceError.UnspecifiedError;
                State = DeviceState.InitializingError;
            }
        }

		/// <summary>
		/// The answer comes from the table set up at the end of initialization with the device type
		/// and firmware version. After Remove every entry is disabled.
		/// </summary>
		public bool GetDeviceDependentFunctionalityAvailability( ConditionedFunctionalities conditionedFunctionality)
		{

            if (IsActionAllowed(DeviceAction.GetDeviceDependentFunctAvailability))
				return  _deviceConditionedFunctionalities.IsAvailable(conditionedFunctionality);
			else
				throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceDependentFunctAvailability, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
		}

		#endregion

		#region P Device properties

        /// <summary>
        /// Read by IsActionAllowed, which gates most public getters on the current state.
        /// </summary>
        public DeviceState State
        {
            get
            {
                DeviceState value;

                // The lock only makes the single read atomic; the state can change right after the
                // value is returned.
                lock (_stateLocker)
                    value = _state;

                return value;
            }

            internal set
            {
                lock (_stateLocker)
                    _state = value;
            }
        }

        public DeviceMode Mode
        {
            get
            {
                DeviceMode value;

                lock (_modeLocker)
                    value = _mode;

                return value;
            }

            internal set
            {

                lock (_modeLocker)
                    _mode = value;
            }
        }

        public DeviceError Error
        {
            get
            {
                DeviceError value;

                lock (_errorLocker)
                    value = _error;

                return value;
            }

            internal set
            {
                lock (_errorLocker)
                    _error = value;
            }
        }

        /// <summary>
        /// Throws DaqDeviceException when the state table forbids the action, for example while not
        /// connected.
        /// </summary>
        public IVersion FirmwareVersion
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceFirmwareVersion))
                {
                    // A new Version is built on each call. The middle part is always 0, because
                    // ReadDeviceInfo zeroes FwVersionMiddle and never assigns it.
                    Common.Definitions.Version fwVersion = new Common.Definitions.Version(_deviceInfo.FwVersionMajor,
                                                                       _deviceInfo.FwVersionMiddle, 
                                                                       _deviceInfo.FwVersionMinor);
					return fwVersion;
                }
                else
				    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetFirmwareVersion, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// The hardware middle part likewise stays 0, since the EEPROM reply supplies only the
        /// major and minor bytes.
        /// </summary>
        public IVersion HardwareVersion
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceHardwareVersion))
                {
                    Common.Definitions.Version hwVersion = new Common.Definitions.Version(_deviceInfo.HwVersionMajor, 
                                                                       _deviceInfo.HwVersionMiddle,
                                                                       _deviceInfo.HwVersionMinor);
                    return hwVersion;
                }
				else
					throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetHardwareVersion, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
				
            }
        }

        /// <summary>
        /// Holds DeviceType.Undefined until SetDeviceType maps a known type code.
        /// </summary>
        public DeviceType Type
        {
            get 
            {
                if (IsActionAllowed(DeviceAction.GetDeviceType))
                {
                    DeviceType type = _type;

                    return type;
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceType, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
            private set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Throws when the state table forbids reading sensors; SetUnderCalibrationSensor goes
        /// through this getter and can throw for the same reason.
        /// </summary>
        public int InstalledSensors
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    int installedSensors = _installedSensors;

                    return installedSensors;
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.deviceNotConnected, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                  
            }
            private set
            {
                _installedSensors = value;
            }
        }

        public int InstalledFootSwSensors
        {
            get
            {
                if (IsActionAllowed(DeviceAction.GetDeviceInstalledSensors))
                {
                    int installedFootSwSensors = _installedFootSwSensors;

                    return installedFootSwSensors;
                }
                else
                    throw new DaqDeviceException(DaqDeviceExceptionType.deviceNotConnected, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

            }
            private set
            {
                _installedFootSwSensors = value;
            }
        }

        public SensorModel[] SensorsId()
        {
            if (IsActionAllowed(DeviceAction.GetDeviceSensorsId))
            {
                SensorModel[] sensorModel = new SensorModel[Definitions.PConstant.MAX_DEVICE_SENSORS_NUM];

                for (int i = 0; i < Definitions.PConstant.MAX_DEVICE_SENSORS_NUM; i++)
                    sensorModel[i] = SensorModel.Undefined;

                return sensorModel;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetInstalledSensors, DeviceError.ActionNotAllowedInTheCurrentDeviceState);

        }

        /// <summary>
        /// Takes a 1-based sensor number and stores it 0-based, so sensor 3 becomes index 2.
        /// Numbers outside 1 to InstalledSensors are ignored, and nothing happens while no data
        /// transfer exists.
        /// </summary>
        public void SetUnderCalibrationSensor(int sensor)
        {
            if(DataTransfer != null)
                if(sensor > 0 && sensor <= InstalledSensors)
                    DataTransfer._sensorUnderCalibration = (sensor - 1);

        }
		#endregion


		#region P Device private methods

        /// <summary>
        /// A null buffer makes SendCommand send a one-byte frame and read no reply.
        /// </summary>
        private DeviceError SetSyncSignal()
        {
            DeviceError error;

            byte[] syncSignal = null;

            if ((error = SendCommand(Definitions.PCommand.CMD_EXT_SYNC_IN_EN, ref syncSignal)) != DeviceError.Success)
                return error;

            return DeviceError.Success;
        }

        /// <summary>
        /// Counts are zeroed first, so an unknown type code leaves both at 0 when the error is
        /// returned.
        /// </summary>
        private DeviceError SetInstalledSensors()
        {
            InstalledSensors = 0;
            InstalledFootSwSensors = 0;

            // For example, a DEVICE_TYPE_WAVEPLUS_16EMG_2FSW code gives 16 sensors and 2 foot
            // switches.
            switch (_deviceInfo.Type)
            {
                case Definitions.PConstant.DEVICE_TYPE_WAVEPLUS_8EMG_2FSW:
                    InstalledSensors = 8;
                    InstalledFootSwSensors = 2;
                    break;
                case Definitions.PConstant.DEVICE_TYPE_WAVEPLUS_16EMG_2FSW:
                    InstalledSensors = 16;
                    InstalledFootSwSensors = 2;
                    break;
                case Definitions.PConstant.DEVICE_TYPE_WAVEPLUSLIGHT_4EMG_OR_INERTIAL:
                    InstalledSensors = 4;
                    InstalledFootSwSensors = 0;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }

            return DeviceError.Success;
        }

        private void ResetInstalledSensors()
        {
            InstalledSensors = 0;
            InstalledFootSwSensors = 0;
        }

        /// <summary>
        /// Uses the same type codes as SetInstalledSensors. The 8-sensor and 16-sensor codes both
        /// map to WavePlus, and an unknown code leaves Undefined.
        /// </summary>
        private DeviceError SetDeviceType()
        {
            Type = DeviceType.Undefined;

            switch (_deviceInfo.Type)
            {
                case Definitions.PConstant.DEVICE_TYPE_WAVEPLUS_8EMG_2FSW:
                    Type = DeviceType.WavePlus;
                    break;
                case Definitions.PConstant.DEVICE_TYPE_WAVEPLUS_16EMG_2FSW:
                    Type = DeviceType.WavePlus;
                    break;
                case Definitions.PConstant.DEVICE_TYPE_WAVEPLUSLIGHT_4EMG_OR_INERTIAL:
                    Type = DeviceType.WavePlusLight;
                    break;
                default:
                    return DeviceError.WrongDeviceTypeFromDevice;
            }

            return DeviceError.Success;
        }

        private void ResetDeviceType()
        {
            Type = DeviceType.Undefined;
        }

        #endregion
        #region Device Interface public members

        /// <summary>
        /// The setter casts to PCapture, so assigning any other IPCapture implementation throws
        /// InvalidCastException. The rest of the class relies on that concrete type when it casts
        /// Capture back to PCapture.
        /// </summary>
        public IPCapture Capture
        {
            get
            {
                return _capture;
            }
            private set
            {
                _capture = (PCapture)value;
            }
        }

		public IPSensor Sensor
        {
            get
            {
                return _sensor;
            }
            private set
            {
                _sensor = (PSensor)value;
            }
        }

        public IPUtils Utils
        {
            get
            {
                return _utils;
            }
            private set
            {
                _utils = (PUtils)value;
            }
        }

		/// <summary>
		/// Finalization is suppressed after the managed teardown has run.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~PDevice()
		{
			// On the finalizer path only IsDisposing is set, because Dispose(false) skips all
			// managed cleanup.
			Dispose(false);
		}

		#endregion

		
		#region Device Interface internal methods

        /// <summary>
        /// Written only while the endpoint lock is held: by IsDeviceConnected, Remove and Dispose.
        /// </summary>
        internal CyUSBEndPoint DataEndPoint
        {
            get
            {
                CyUSBEndPoint value;

                lock (_dataEndPointLocker)
                    value = _dataEndPoint;

                return value;
            }
            set
            {
                lock (_dataEndPointLocker)
                    _dataEndPoint = value;
            }
        }

        internal CyUSBEndPoint CmdInEndPoint
        {
            get
            {
                CyUSBEndPoint value;

                lock (_cmdInEndPointLocker)
                    value = _cmdInEndPoint;

                return value;
            }
            set
            {
                lock (_cmdInEndPointLocker)
                    _cmdInEndPoint = value;
            }
        }

        internal CyUSBEndPoint CmdOutEndPoint
        {
            get
            {
                CyUSBEndPoint value;

                lock (_cmdOutEndPointLocker)
                    value = _cmdOutEndPoint;

                return value;
            }
            set
            {
                lock (_cmdOutEndPointLocker)
                    _cmdOutEndPoint = value;
            }
        }

        /// <summary>
        /// Non-null only between a successful detection and Remove.
        /// </summary>
        internal PDataTransfer DataTransfer { get; private set; }

        #endregion

		#region Device Interface private methods
        /// <summary>
        /// Clears the endpoints first, under the endpoint lock, so any later SendCommand finds them
        /// null and returns DeviceNotConnected instead of writing to a device that is gone.
        /// </summary>
        public void Remove()
        {
            lock (_endPointAccessCodeLocher)
            {
                CmdOutEndPoint = null;
                CmdInEndPoint = null;
                DataEndPoint = null;
            }

            // Mode and State are updated after the endpoints are cleared.
            Mode = DeviceMode.Undefined;

            State = DeviceState.NotConnected;

            if (DataTransfer != null)
            {
                // The handler is detached before Dispose so no further data reaches the capture
                // subsystem.
                DataTransfer.DataAvailable -= ((PCapture)Capture).DataTransferDataAvailable;
                DataTransfer.Dispose();
                DataTransfer = null;
            }

            // Device info, counts and type go back to their constructor values, so
            // FindAndInitialize can bind a device again later.
            ClearDeviceInfo();

            ResetInstalledSensors();
            ResetDeviceType();

            //Set default configuration
            ((PCapture)Capture).SetDefaultConfiguration();

            //Disable all the sensors
            ((PSensor)Sensor).DisableAllSensors();

            // Cleared last among the status values, so a new initialization starts from Success.
            ClearDeviceError();

            // After this, GetDeviceDependentFunctionalityAvailability reports nothing as available
            // until the next initialization.
            _deviceConditionedFunctionalities.DisableAllFunctionalities();
        }

        /// <summary>
        /// Returns true for the first enumerated device that has the expected vendor and product
        /// IDs and the three bulk endpoints, and whose device-info reply reports the requested
        /// mode. Only in that case are the endpoints and Mode set.
        /// </summary>
        private bool IsDeviceConnected(USBDeviceList usbDevice, int deviceMode)
        {
            lock (_endPointAccessCodeLocher)
            {
                // Endpoints and Mode are cleared first, so a failed search leaves no device bound.
                CmdOutEndPoint = null;
                CmdInEndPoint = null;
                DataEndPoint = null;

                Mode = DeviceMode.Undefined;

                if (usbDevice.Count == 0)
                    return false;

                // Check all devices enumerated
                foreach (CyUSBDevice device in usbDevice)
                {
                    // Check vendor and product ID are correct
                    if (device.VendorID == Definitions.PConstant.VENDOR_ID && device.ProductID == Definitions.PConstant.PRODUCT_ID)
                    {
                        // Check correct end points are present
                        CyBulkEndPoint ep2 = null, ep86 = null, ep88 = null;

                        // ep2, ep86 and ep88 end up holding endpoints 0x01, 0x81 and 0x82; any of
                        // them stays null if that endpoint is missing or not bulk.
                        CyUSBEndPoint point = device.EndPointOf(0x01);
                        // Check if endpoint 0x01 is a bulk endpoint
                        if (point != null && point.Attributes == 2)
                        {
                            ep2 = point as CyBulkEndPoint;
                        }

                        point = device.EndPointOf(0x81);
                        // Check if endpoint 0x81 is a bulk endpoint
                        if (point != null && point.Attributes == 2)
                        {
                            ep86 = point as CyBulkEndPoint;
                        }

                        point = device.EndPointOf(0x82);
                        // Check if endpoint 0x82 is a bulk endpoint
                        if (point != null && point.Attributes == 2)
                        {
                            ep88 = point as CyBulkEndPoint;
                        }

                        if (ep2 != null && ep86 != null && ep88 != null)
                        {

                            // Alternate interface 0 is selected before the endpoints are reset and
                            // used.
                            device.AltIntfc = 0x00;

                            // Each endpoint is aborted and reset so stale transfers left from an
                            // earlier session do not mix with the probe below.
                            ep2.Abort();
                            ep2.Reset();
                            ep2.TimeOut = 2000;
                            ep86.Abort();
                            ep86.Reset();
                            ep86.TimeOut = 2000;
                            ep88.Abort();
                            ep88.Reset();
                            ep88.TimeOut = 2000;

                            // The probe uses the same layout as SendCommand: command byte, then a
                            // zero byte. The 40-byte buffer receives the reply in place.
                            byte[] xferBuf = new byte[40];
                            int len = 40;

                            xferBuf[0] = Definitions.PCommand.CMD_GET_DEVICE_INFO;
                            xferBuf[1] = 0x00;

                            // A failed write or read resets that endpoint, and the loop moves on
                            // to the next device.
                            if (!ep2.XferData(ref xferBuf, ref len))
                            {
                                ep2.Abort();
                                ep2.Reset();
                            }
                            else
                            {
                                if (!ep86.XferData(ref xferBuf, ref len))
                                {
                                    ep86.Abort();
                                    ep86.Reset();
                                }
                                else
                                {
                                    // A valid reply echoes the command in byte 0 and has 0 in byte
                                    // 1.
                                    if (xferBuf[0] == Definitions.PCommand.CMD_GET_DEVICE_INFO && xferBuf[1] == 0)
                                    {
                                        // Byte 6 of the reply carries the device mode code, which
                                        // is compared with the requested DEVICE_MODE_* constant.
                                        if (xferBuf[6] == deviceMode)
                                        {
                                            CmdOutEndPoint = ep2;
                                            CmdInEndPoint = ep86;
                                            DataEndPoint = ep88;
                                            // Mode codes other than the three listed leave Mode
                                            // Undefined even though the endpoints stay bound.
                                            switch (deviceMode)
                                            {
                                                case Definitions.PConstant.DEVICE_MODE_MASTER:
                                                    Mode = DeviceMode.Master;
                                                    break;
                                                case Definitions.PConstant.DEVICE_MODE_MASTER_SLAVE:
                                                    Mode = DeviceMode.MasterSlave;
                                                    break;
                                                case Definitions.PConstant.DEVICE_MODE_SLAVE:
                                                    Mode = DeviceMode.Slave;
                                                    break;
                                            }

                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The lock is released on both return paths, because the return statements sit
                // inside the lock block.
                return false;
            }

        }

        /// <summary>
        /// Read by SendFirmwareCode, which skips its transfers once disposal has begun.
        /// </summary>
        internal bool IsDisposing
        {
            get
            {
                bool value;

                lock (_isDisposingLocker)
                    value = _isDisposing;

                return value;
            }
            set
            {
                lock (_isDisposingLocker)
                    _isDisposing = value;
            }
        }

		/// <summary>
		/// Only the first call with disposing true does the work; _disposed is set only on that
		/// path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
            if (!_disposed)
            {
                // Set before anything is released, so any code that checks IsDisposing stops using
                // the endpoints.
                IsDisposing = true;

                if (disposing)
                {
                    // The capture handler is detached before the subsystems and the transfer
                    // object are disposed.
                    if (DataTransfer != null && Capture != null)
                        DataTransfer.DataAvailable -= ((PCapture)Capture).DataTransferDataAvailable;

                    if (Capture != null)
                        Capture.Dispose();

                    if (Sensor != null)
                        Sensor.Dispose();

                    if (Utils != null)
                        Utils.Dispose();

                    if (DataTransfer != null)
                        DataTransfer.Dispose();

                    // Command endpoints are aborted and reset only while a device is bound; after
                    // Remove they are already null.
                    if (State != DeviceState.NotConnected)
                    {
                        lock (_endPointAccessCodeLocher)
                        {
                            if (CmdInEndPoint != null)
                            {
                                CmdInEndPoint.Abort();
                                CmdInEndPoint.Reset();
                            }

                            if (CmdOutEndPoint != null)
                            {
                                CmdOutEndPoint.Abort();
                                CmdOutEndPoint.Reset();
                            }
                        }
                    }

                    _disposed = true;
                }
            }
		}

        /// <summary>
        /// Byte 0 of the reply equal to 0x01 means configured; any other value, or a failed
        /// command, leaves isConfigured false.
        /// </summary>
        internal DeviceError GetFPGAConfiguredFlag(out bool isConfigured)
        {
            // SendCommand copies COMMAND_BUFFER_BYTES_LEN bytes in both directions, so this buffer
            // must be at least that long.
            byte[] dataBuffer = new byte[40 - 2];
            isConfigured = false;

            // send command to read device status
            DeviceError error;

            if ((error = SendCommand(Definitions.PCommand.CMD_GET_FPGA_CONFIGURED_FLAG, ref dataBuffer)) != DeviceError.Success)
                return error;

            if (dataBuffer[0] == 0x01)
                isConfigured = true;

            return DeviceError.Success;
        }

        /// <summary>
        /// With a null buffer, only the command byte is written and no reply is read. Otherwise a
        /// full frame is written: the command, a zero byte, then COMMAND_BUFFER_BYTES_LEN payload
        /// bytes from index 2. The reply is read into the same frame, and its payload overwrites
        /// dataBuffer in place.
        /// </summary>
        internal DeviceError SendCommand(byte cmd, ref byte[] dataBuffer)
        {
            // Checked before taking the lock, as a quick exit; the endpoint null test inside the
            // lock is what guards the transfer.
            if (State == DeviceState.NotConnected)
                return DeviceError.DeviceNotConnected;

            lock (_endPointAccessCodeLocher)
            {
                if (CmdOutEndPoint == null || CmdInEndPoint == null)
                    return DeviceError.DeviceNotConnected;

                // A fresh frame per call, so bytes from an earlier command never leak into this
                // one.
                byte[] xferBuf = new byte[Definitions.PConstant.COMMAND_FRAME_BYTES_LEN];

                //If data buffer is not necessary for the command
                if (dataBuffer == null)
                {
                    // The length is 1, so only the command byte goes out.
                    int len = 1;
                    xferBuf[0] = cmd;

                    if (!CmdOutEndPoint.XferData(ref xferBuf, ref len))
                    {
                        CmdOutEndPoint.Abort();
                        CmdOutEndPoint.Reset();

                        return DeviceError.SendingCommand;
                    }
                }
                else
                {
                    // The caller's buffer must hold at least COMMAND_BUFFER_BYTES_LEN bytes, or
                    // the copy throws IndexOutOfRangeException.
                    int len = Definitions.PConstant.COMMAND_FRAME_BYTES_LEN;

                    xferBuf[0] = cmd;
                    xferBuf[1] = 0x00;

                    for (int i = 0; i < Definitions.PConstant.COMMAND_BUFFER_BYTES_LEN; i++)
                    {
                        xferBuf[i + 2] =  dataBuffer[i];
                    }

                    if (!CmdOutEndPoint.XferData(ref xferBuf, ref len))
                    {
                        CmdOutEndPoint.Abort();
                        CmdOutEndPoint.Reset();

                        return DeviceError.SendingCommand;
                    }

                    // The read reuses len and xferBuf, so the reply replaces the request that was
                    // sent.
                    if (!CmdInEndPoint.XferData(ref xferBuf, ref len))
                    {
                        CmdInEndPoint.Abort();
                        CmdInEndPoint.Reset();

                        return DeviceError.ReceivingCommandReply;
                    }

                    // The device signals success by echoing the command byte and returning 0 in
                    // byte 1; any other value counts as a failed command.
                    if (xferBuf[0] != cmd || xferBuf[1] != 0x00)
                        return DeviceError.DeviceErrorExecutingCommand;

                    // Only the payload is handed back; the two header bytes are dropped.
                    for (int i = 0; i < Definitions.PConstant.COMMAND_BUFFER_BYTES_LEN; i++)
                    {
                        dataBuffer[i] = xferBuf[i + 2];
                    }
                }

                return DeviceError.Success;
            }
        }

        /// <summary>
        /// Sends one image in a single transfer behind a 6-byte header and expects the same
        /// two-byte echo that SendCommand checks.
        /// </summary>
        internal DeviceError SendFirmwareCode(byte cmd, UInt16 fw_offset, UInt16 fw_len, ref byte[] fw_image)
        {
            if (State == DeviceState.NotConnected)
                return DeviceError.DeviceNotConnected;

            lock (_endPointAccessCodeLocher)
            {
                if (CmdOutEndPoint == null || CmdInEndPoint == null)
                    return DeviceError.DeviceNotConnected;

                // Sized from CyUSB.Util.MaxFwSize, so fw_len must not exceed that value;
                // ConfigureFPGA sets it before calling.
                byte[] xferBuf = new byte[CyUSB.Util.MaxFwSize + 6];
                int len = fw_len + 6;

                xferBuf[0] = cmd;
                xferBuf[1] = 0x00;	//ID
                // Offset and length are written low byte first. For example, an offset of 0x1234
                // becomes 0x34 then 0x12.
                xferBuf[2] = (byte)(fw_offset & 0x00FF);
                xferBuf[3] = (byte)(fw_offset >> 8);
                xferBuf[4] = (byte)(fw_len & 0x00FF);
                xferBuf[5] = (byte)(fw_len >> 8);

                for (int i = 0; i < fw_len; i++)
                {
                    xferBuf[i + 6] = fw_image[i];
                }

                // While disposing, no transfer is made, and the header check below then reads the
                // bytes written just above.
                if (!IsDisposing)
                {

                    // The timeout is raised for the long image transfer. It is then set back to
                    // 0x07D0, the same value as the 2000 that detection sets.
                    CmdOutEndPoint.TimeOut = 0x2710;

                    if (!CmdOutEndPoint.XferData(ref xferBuf, ref len))
                    {
                        CmdOutEndPoint.Abort();
                        CmdOutEndPoint.Reset();

                        return DeviceError.SendingFpgaConfigurationImage;
                    }

                    CmdOutEndPoint.TimeOut = 0x07D0;

                    if (!CmdInEndPoint.XferData(ref xferBuf, ref len))
                    {
                        CmdInEndPoint.Abort();
                        CmdInEndPoint.Reset();

                        return DeviceError.ReceivingUpdateFpgaConfigurationCommandReply;
                    }
                }

                // Uses the same echo rule as SendCommand: byte 0 must be the command and byte 1
                // must be 0.
                if (xferBuf[0] != cmd || xferBuf[1] != 0x00)
                    return DeviceError.DeviceErrorExecutingUpdateFpgaConfigurationCommand;

                return DeviceError.Success;
            }
        }

        internal void ClearDeviceError()
        {
            Error = DeviceError.Success;
        }

        /// <summary>
        /// The current state is read once and looked up in the PDeviceActionAllowed table.
        /// </summary>
        internal bool IsActionAllowed(DeviceAction action)
        {
            DeviceState state = State;

            return PDeviceActionAllowed.isActionAllowedInCurrentState(state, action);
        }

        #endregion

        #region Initialization/Configuration

        /// <summary>
        /// Load Bitstream and check if the device is is configured
        /// </summary>
        private DeviceError ConfigureFPGA()
        {
            // MaxFwSize must be set before the buffers are sized, because both this buffer and the
            // one in SendFirmwareCode are allocated from it.
            ushort maxFWSize = (ushort)0xFFFF;
            CyUSB.Util.MaxFwSize = maxFWSize;

            // Generate the file name of hex file with firnware code.
            string fileName = Environment.SystemDirectory + "\\Cyvemex\\WavePlus\\WaveplusFpga.hex";

            // Update firmware and set the device in maintenance mode.
            byte[] fw_buffer = new byte[CyUSB.Util.MaxFwSize];
            ushort fw_len = 0x00;
            ushort fw_offset = 0x00;
            DeviceError error;

            // Read hex file with firmware code.
            System.Collections.ArrayList fwLineData = new System.Collections.ArrayList();
            // StreamReader throws if the file is missing, and nothing here catches that exception.
            using (StreamReader sr = new StreamReader(fileName))
            {
                while (!sr.EndOfStream)
                {
                    fwLineData.Add(sr.ReadLine());
                }
            }

            //Parse the hex data
            bool parsed = CyUSB.Util.ParseHexData(fwLineData, fw_buffer, ref fw_len, ref fw_offset);
            // ParseHexData fills fw_buffer and sets fw_len and fw_offset, which go unchanged into
            // the header of SendFirmwareCode.
            if (!parsed)
                return  DeviceError.ParsingFpgaConfigurationFile;

            if ((error = SendFirmwareCode(Definitions.PCommand.CMD_CONFIGURE_FPGA, fw_offset, fw_len, ref fw_buffer)) != DeviceError.Success)
                return error;

            // Check if firmware loadt, then configured.
            bool isConfigured;
            // After the image is sent, the configured flag is read back; only an asserted flag
            // counts as success.
            if ((error = GetFPGAConfiguredFlag(out isConfigured)) != DeviceError.Success)
                return error;

            if (!isConfigured)
                return DeviceError.FpgaConfiguredFlagNotAsserted;

            return DeviceError.Success;
        }

        #endregion

        #region Communications

        /// <summary>
        /// Test USB communication
        /// </summary>
        private DeviceError DeviceCommunicationTest()
        {
            // The first 10 bytes are filled with 0 to 9 and must come back unchanged, so
            // COMMAND_BUFFER_BYTES_LEN must be at least 10.
            byte[] dataBuffer = new byte[Definitions.PConstant.COMMAND_BUFFER_BYTES_LEN];
            DeviceError error;

            // Prepare data for test
            for (int i = 0; i < 10; i++)
                dataBuffer[i] = (byte)i;

            // Try the command
            if ((error = SendCommand(Definitions.PCommand.CMD_COMMUNICATION_TEST, ref dataBuffer)) != DeviceError.Success)
                return error;

            // Check the status answer
            for (int i = 0; i < 10; i++)
            {
                // Any byte that differs, for example a 0 where 5 was sent, fails the test.
                if (dataBuffer[i] != i)
                    return DeviceError.ReadingBackCommunicationTestData;
            }

            return DeviceError.Success;
        }

        /// <summary>
        /// Reset FIFO
        /// </summary>
        private DeviceError ResetFIFO()
        {
            // A null buffer makes this a one-byte command with no reply read.
            byte[] dataBuffer = null;

            DeviceError error = SendCommand(Definitions.PCommand.CMD_EXT_FIFO_RESET_EN, ref dataBuffer);

            return error;
        }

        /// <summary>
        /// Reset internal trigger
        /// </summary>
        private DeviceError ResetInternalTrigger()
        {
            byte[] dataBuffer = null;

            DeviceError error = SendCommand(Definitions.PCommand.CMD_INT_TRIGGER_OFF, ref dataBuffer);

            return error;
        }

        #endregion

        #region Board EEPROM Management

        /// <summary>
        /// Read device information.
        /// </summary>
        /// <param name="deviceInfo">Return the device information.</param>
        internal DeviceError ReadDeviceInfo(IPDeviceInfo deviceInfo)
        {
            // Fields are reset first, so any early return leaves zero versions and 0xff for mode
            // and type.
            deviceInfo.FwVersionMajor = 0x00;
            deviceInfo.FwVersionMiddle = 0x00;
            deviceInfo.FwVersionMinor = 0x00;

            deviceInfo.HwVersionMajor = 0x00;
            deviceInfo.HwVersionMiddle = 0x00;
            deviceInfo.HwVersionMinor = 0x00;

            deviceInfo.Mode = 0xff;
            deviceInfo.Type = 0xff;
            deviceInfo.AnalogOutputs = 0x00;

            // Read device board information stored into the eeprom
            PDeviceBoardEEpromInfo eepromInfo = new PDeviceBoardEEpromInfo();

            DeviceError error;
            // The EEPROM reply supplies hardware major and minor and the type code; the middle
            // parts keep the 0 set above.
            if ((error = ReadDeviceBoardEEPROMInfo(eepromInfo)) != DeviceError.Success)
                return error;

            deviceInfo.HwVersionMajor = eepromInfo.HwVersionMajor;
            deviceInfo.HwVersionMinor = eepromInfo.HwVersionMinor;
            deviceInfo.Type = eepromInfo.Type;

            // The EEPROM mode is kept aside to be checked against the micro's mode code below.
            byte mode = eepromInfo.Mode;

            //Try to read the firmware and hw version on the cycapsense
            //Firmware v3.04 and above
            IVersion vVersion;
            // Sensor is used here, so it must exist before initialization; the constructor creates
            // it.
            if ((error = ((PSensor)Sensor).FirmwareVersion(out vVersion)) != DeviceError.Success)
                return error;


            //if the vVersion contains garbage
            if (vVersion.Major == 0)
            {
                //Set the values read from the EEPROM stored in the Cypress board
                deviceInfo.FwVersionMajor = eepromInfo.FwVersionMajor;
                // With a major of 0 from the micro, the firmware version and mode come from the
                // EEPROM instead.
                deviceInfo.FwVersionMinor = eepromInfo.FwVersionMinor;

                deviceInfo.Mode = eepromInfo.Mode;

            }
            else
            {
                // Otherwise the firmware version comes from the micro, and its mode code must
                // agree with the EEPROM mode.
                deviceInfo.FwVersionMajor = (byte)vVersion.Major;
                deviceInfo.FwVersionMinor = (byte)vVersion.Minor;

                int modeCode;
                if ((error = ((PSensor)Sensor).GetModeCode(out modeCode)) != DeviceError.Success)
                    return error;

                //Check if the mode is ModeX4 but the event cypress returns a different mode
                if (mode == Definitions.PConstant.DEVICE_MODE_MASTER && modeCode != 0)
                    return DeviceError.ConflictingDeviceModeFromEEPROMandFromMicro;

                // Each EEPROM mode allows one code: master needs 0, slave needs 2 and master-slave
                // needs 1. Any mismatch ends the read with
                // ConflictingDeviceModeFromEEPROMandFromMicro.
                if (mode == Definitions.PConstant.DEVICE_MODE_SLAVE && modeCode != 2)
                    return DeviceError.ConflictingDeviceModeFromEEPROMandFromMicro;

                if (mode == Definitions.PConstant.DEVICE_MODE_MASTER_SLAVE && modeCode != 1)
                    return DeviceError.ConflictingDeviceModeFromEEPROMandFromMicro;

                // The micro's mode code is stored, not the EEPROM constant.
                deviceInfo.Mode = (byte)modeCode;
            }


            // Return the call status
            return DeviceError.Success;
        }

        #endregion

        #region Board EEPROM Management

        /// <summary>
        /// Reply payload layout: hardware major and minor, firmware major and minor, mode, type, in
        /// bytes 0 to 5.
        /// </summary>
        internal DeviceError ReadDeviceBoardEEPROMInfo(IPDeviceBoardEEpromInfo eepromInfo)
		{
			byte[] dataBuffer = new byte[Definitions.PConstant.COMMAND_BUFFER_BYTES_LEN];
            DeviceError error;

            // On failure every field is zeroed before the error is returned.
            if ((error = SendCommand(Definitions.PCommand.CMD_GET_DEVICE_INFO, ref dataBuffer)) != DeviceError.Success)
			{
				eepromInfo.HwVersionMajor = 0;
				eepromInfo.HwVersionMinor = 0;
				eepromInfo.FwVersionMajor = 0;
				eepromInfo.FwVersionMinor = 0;
				eepromInfo.Mode = 0;
				eepromInfo.Type = 0;
			
				// return the call status
					return error;
			}

			eepromInfo.HwVersionMajor = dataBuffer[0];
			eepromInfo.HwVersionMinor = dataBuffer[1];
			eepromInfo.FwVersionMajor = dataBuffer[2];
			eepromInfo.FwVersionMinor = dataBuffer[3];
			eepromInfo.Mode = dataBuffer[4];
			eepromInfo.Type = dataBuffer[5];

			// Return the call status
			return DeviceError.Success;
		}

        /// <summary>
        /// Writes fields in the same six-byte layout that ReadDeviceBoardEEPROMInfo reads, so a
        /// read followed by a write leaves the values unchanged.
        /// </summary>
        internal DeviceError WriteDeviceBoardEEPROMInfo(IPDeviceBoardEEpromInfo eepromInfo)
        {
            byte[] dataBuffer = new byte[Definitions.PConstant.COMMAND_BUFFER_BYTES_LEN];

            // Send already parsed data
            dataBuffer[0] = eepromInfo.HwVersionMajor;
            dataBuffer[1] = eepromInfo.HwVersionMinor;
            dataBuffer[2] = eepromInfo.FwVersionMajor;
            dataBuffer[3] = eepromInfo.FwVersionMinor;
            dataBuffer[4] = eepromInfo.Mode;
            dataBuffer[5] = eepromInfo.Type;

            DeviceError error;

            if ((error = SendCommand(Definitions.PCommand.CMD_SET_DEVICE_INFO, ref dataBuffer)) != DeviceError.Success)
                return error;

            return DeviceError.Success;
        }

        /// <summary>
        /// The 0xff mode and type mark info that has not been read; ReadDeviceInfo uses the same
        /// values as its starting point.
        /// </summary>
        private void ClearDeviceInfo()
        {
            _deviceInfo.HwVersionMajor = 0;
            _deviceInfo.HwVersionMiddle = 0;
            _deviceInfo.HwVersionMinor = 0;

            _deviceInfo.FwVersionMajor = 0;
            _deviceInfo.FwVersionMiddle = 0;
            _deviceInfo.FwVersionMinor = 0;

            _deviceInfo.Mode = 0xff;
            _deviceInfo.Type = 0xff;
            _deviceInfo.AnalogOutputs = 0x00;
        }
		#endregion
	}
}
