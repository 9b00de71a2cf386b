/*
 * Reports hardware versions, modes, types, installed sensor counts and per-feature availability
 * for a data acquisition system made of up to nine optional device slots, and routes display setup
 * and sensor enable or disable requests to those devices. Each slot has a private enabled flag,
 * and every member that touches a device checks these flags and skips disabled slots, so a
 * returned list has one entry per enabled slot in its group. Five slots (two X, two P, one B) form
 * the primary group and four (I, A, two H) form the extended group. Every member here holds the
 * shared _codeLocker lock, so one call sees a single, unchanging set of flags and devices.
 * EnableSensor and DisableSensor map a sensor number onto a device by subtracting the sensor
 * counts of earlier devices.
 */
using System;
using System.Collections.Generic;
using SyvaVik.Common.Interfaces;
using SyvaVik.Sys.B.Interfaces;
using SyvaVik.Sys.P.Interfaces;
using SyvaVik.Sys.X.Interfaces;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.I.Interfaces;
using SyvaVik.Sys;
using SyvaVik.Sys.A.Interfaces;
using SyvaVik.Sys.H.Interfaces;

namespace SyvaVik
{
	/// <summary>
	/// Class representing the DAQ System.
	/// </summary>
    /// <seealso cref="SyvaVik.Interfaces.IDaqSystem" />
	public partial class DaqSystem : Interfaces.IDaqSystem, IDisposable
	{
		#region Properties

		/// <summary>
		/// Gets the hardware version.
		/// </summary>
		public List<IVersion> HardwareVersion
		{
			get
			{
				// Holding _codeLocker while reading the flags keeps the whole list consistent with
				// one set of enabled slots; every member in this file takes the same lock.
				lock (_codeLocker)
				{
					// A new list is built on each read. Primary slots come first in the fixed
					// order Xdevice1, Pdevice1, Xdevice2, Pdevice2, Bdevice, then extended slots
					// in the order Idevice, Adevice, Hdevice1, Hdevice2. With only Xdevice1 and
					// Idevice enabled, the list holds two entries with Xdevice1's first, and it is
					// empty when no slot is enabled.
					var hardwareVersion = new List<IVersion>();
					// Xs
					if (_xdevice1Enabled)
					{
						// A disabled slot adds nothing rather than a placeholder, so the list
						// length and the index of each device vary with the flags.
						hardwareVersion.Add(Xdevice1.HardwareVersion);
					}
					if (_pdevice1Enabled)
					{
						hardwareVersion.Add(Pdevice1.HardwareVersion);
					}
					if (_xdevice2Enabled)
					{
						hardwareVersion.Add(Xdevice2.HardwareVersion);
					}
					if (_pdevice2Enabled)
					{
						hardwareVersion.Add(Pdevice2.HardwareVersion);
					}
					if (_bdeviceEnabled)
					{
						hardwareVersion.Add(Bdevice.HardwareVersion);
					}

					// Extendeds
					if (_ideviceEnabled)
					{
						hardwareVersion.Add(Idevice.HardwareVersion);
					}
					if (_adeviceEnabled)
					{
						hardwareVersion.Add(Adevice.HardwareVersion);
					}
                    // Hdevice1 and Hdevice2 are two slots of the same extended kind, always listed
                    // in that order.
                    if (_hdevice1Enabled)
					{
                        hardwareVersion.Add(Hdevice1.HardwareVersion);
					}
                    if (_hdevice2Enabled)
					{
                        hardwareVersion.Add(Hdevice2.HardwareVersion);
					}
					return hardwareVersion;
				}
			}
		}

		/// <summary>
		/// Gets the mode.
		/// </summary>
		public List<DeviceMode> Mode
		{
			get
			{
				lock (_codeLocker)
				{
					// Uses the same nine-slot order as HardwareVersion, so index i of both lists
					// refers to the same device as long as the flags do not change between the two
					// reads.
					var mode = new List<DeviceMode>();
					// Xs
					if (_xdevice1Enabled)
					{
						mode.Add(Xdevice1.Mode);
					}
					if (_pdevice1Enabled)
					{
						mode.Add(Pdevice1.Mode);
					}
					if (_xdevice2Enabled)
					{
						mode.Add(Xdevice2.Mode);
					}
					if (_pdevice2Enabled)
					{
						mode.Add(Pdevice2.Mode);
					}
					if (_bdeviceEnabled)
					{
						mode.Add(Bdevice.Mode);
					}

					// Extendeds
					if (_ideviceEnabled)
					{
						mode.Add(Idevice.Mode);
					}
					if (_adeviceEnabled)
					{
						mode.Add(Adevice.Mode);
					}
                    if (_hdevice1Enabled)
					{
                        mode.Add(Hdevice1.Mode);
					}
                    if (_hdevice2Enabled)
					{
                        mode.Add(Hdevice2.Mode);
					}
					// Empty when no slot is enabled, as with HardwareVersion.
					return mode;
				}
			}
		}

		/// <summary>
		/// Gets the device dependent functionalities.
		/// </summary>
		public List<IDeviceDependentFunctionalities> DeviceDependentFunctionalities
		{
			get
			{
				lock (_codeLocker)
				{
					// Builds one record per enabled primary slot in the order Xdevice1, Pdevice1,
					// Xdevice2, Pdevice2, Bdevice. This matches the order of Type and
					// DeviceInstalledSensors and the first part of HardwareVersion and Mode.
					var functionalities = new List<IDeviceDependentFunctionalities>();
					if (_xdevice1Enabled)
					{
						// The DeviceType written here is fixed for the slot, not read from
						// Xdevice1.Type, and the extended type is set to Undefined. Each of the
						// eleven flags comes from a separate availability query to the device, one
						// per ConditionedFunctionalities member.
						var dev = new Common.Definitions.DeviceDependentFunctionalities
						{
							_deviceType = DeviceType.SyvaVik,
							_deviceExtendedType = DeviceExtendedType.Undefined,
							_rfFrequencySettingSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting),
							_selectiveMemoryReadingSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SelectiveMemoryReading),
							_gyroscopeOffsetDetectionSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.GyroscopeOffsetDetection),
							_mPLStatusSavingSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving),
							_sensorInfoReadingSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SensorInfoReading),
							_remoteStartStopRecordingSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteStartStopRecording),
							_sensorMemoryReadingSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SensorMemoryReading),
							_impedanceCheckingSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.ImpedanceChecking),
							_advancedSettingSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AdvancedSetting),
							_analogOutputsSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs),
							_remoteRecordingStatusSupported = Xdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteRecordingStatus)
						};
						// Xdevice2 below gets the same fixed DeviceType as this slot, so the two X
						// records differ only in their position and in the flags each device
						// reports.
						functionalities.Add(dev);
					}
					if (_pdevice1Enabled)
					{
						// Pdevice1 gets the same eleven queries as the X slot, but its fixed
						// DeviceType differs from the X slots, which lets a caller tell the two
						// families apart.
						var dev = new Common.Definitions.DeviceDependentFunctionalities
						{
							_deviceType = DeviceType.WavePlus,
							_deviceExtendedType = DeviceExtendedType.Undefined,
							_rfFrequencySettingSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting),
							_selectiveMemoryReadingSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SelectiveMemoryReading),
							_gyroscopeOffsetDetectionSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.GyroscopeOffsetDetection),
							_mPLStatusSavingSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving),
							_sensorInfoReadingSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SensorInfoReading),
							_remoteStartStopRecordingSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteStartStopRecording),
							_sensorMemoryReadingSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SensorMemoryReading),
							_impedanceCheckingSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.ImpedanceChecking),
							_advancedSettingSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AdvancedSetting),
							_analogOutputsSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs),
							_remoteRecordingStatusSupported = Pdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteRecordingStatus)
						};
						functionalities.Add(dev);
					}
					// Xdevice2 uses the same fixed DeviceType and queries as Xdevice1. It is
					// placed third, after Pdevice1, to follow the slot order used throughout this
					// file.
					if (_xdevice2Enabled)
					{
						var dev = new Common.Definitions.DeviceDependentFunctionalities
						{
							_deviceType = DeviceType.SyvaVik,
							_deviceExtendedType = DeviceExtendedType.Undefined,
							_rfFrequencySettingSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting),
							_selectiveMemoryReadingSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SelectiveMemoryReading),
							_gyroscopeOffsetDetectionSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.GyroscopeOffsetDetection),
							_mPLStatusSavingSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving),
							_sensorInfoReadingSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SensorInfoReading),
							_remoteStartStopRecordingSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteStartStopRecording),
							_sensorMemoryReadingSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SensorMemoryReading),
							_impedanceCheckingSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.ImpedanceChecking),
							_advancedSettingSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AdvancedSetting),
							_analogOutputsSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs),
							_remoteRecordingStatusSupported = Xdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteRecordingStatus)
						};
						functionalities.Add(dev);
					}
					if (_pdevice2Enabled)
					{
						var dev = new Common.Definitions.DeviceDependentFunctionalities
						{
							_deviceType = DeviceType.WavePlus,
							_deviceExtendedType = DeviceExtendedType.Undefined,
							_rfFrequencySettingSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting),
							_selectiveMemoryReadingSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SelectiveMemoryReading),
							_gyroscopeOffsetDetectionSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.GyroscopeOffsetDetection),
							_mPLStatusSavingSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving),
							_sensorInfoReadingSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SensorInfoReading),
							_remoteStartStopRecordingSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteStartStopRecording),
							_sensorMemoryReadingSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SensorMemoryReading),
							_impedanceCheckingSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.ImpedanceChecking),
							_advancedSettingSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AdvancedSetting),
							_analogOutputsSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs),
							_remoteRecordingStatusSupported = Pdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteRecordingStatus)
						};
						functionalities.Add(dev);
					}
					if (_bdeviceEnabled)
					{
						// The B slot gets its own fixed DeviceType and is always last in the
						// primary list.
						var dev = new Common.Definitions.DeviceDependentFunctionalities
						{
							_deviceType = DeviceType.PicoBT,
							_deviceExtendedType = DeviceExtendedType.Undefined,
							_rfFrequencySettingSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting),
							_selectiveMemoryReadingSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SelectiveMemoryReading),
							_gyroscopeOffsetDetectionSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.GyroscopeOffsetDetection),
							_mPLStatusSavingSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving),
							_sensorInfoReadingSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SensorInfoReading),
							_remoteStartStopRecordingSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteStartStopRecording),
							_sensorMemoryReadingSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SensorMemoryReading),
							_impedanceCheckingSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.ImpedanceChecking),
							_advancedSettingSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AdvancedSetting),
							_analogOutputsSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs),
							_remoteRecordingStatusSupported = Bdevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteRecordingStatus)
						};
						functionalities.Add(dev);
					}
					// Returns an empty list when no primary slot is enabled; extended slots are
					// reported only by ExtendedDeviceDependentFunctionalities.
					return functionalities;
				}
			}
		}

		/// <summary>
		/// Gets the extended device dependent functionalities.
		/// </summary>
		public List<IDeviceDependentFunctionalities> ExtendedDeviceDependentFunctionalities
		{
			get
			{
				lock (_codeLocker)
				{
					// The order here is Idevice, Adevice, Hdevice1, Hdevice2, the same as the
					// extended part of HardwareVersion and Mode. ExtendedType and
					// ExtendedDeviceInstalledSensors use a different order, with Adevice last.
					var functionalities = new List<IDeviceDependentFunctionalities>();

					if (_ideviceEnabled)
					{
						// Extended records set DeviceType to Undefined and carry the slot's kind
						// in the extended type field instead, the reverse of the primary records.
						var dev = new Common.Definitions.DeviceDependentFunctionalities
						{
							_deviceType = DeviceType.Undefined,
							_deviceExtendedType = DeviceExtendedType.InsoleBT,
							_rfFrequencySettingSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting),
							_selectiveMemoryReadingSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SelectiveMemoryReading),
							_gyroscopeOffsetDetectionSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.GyroscopeOffsetDetection),
							_mPLStatusSavingSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving),
							_sensorInfoReadingSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SensorInfoReading),
							_remoteStartStopRecordingSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteStartStopRecording),
							_sensorMemoryReadingSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SensorMemoryReading),
							_impedanceCheckingSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.ImpedanceChecking),
							_advancedSettingSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AdvancedSetting),
							_analogOutputsSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs),
							_remoteRecordingStatusSupported = Idevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteRecordingStatus)
						};
						functionalities.Add(dev);
					}
					// The A slot's record uses its own extended type and comes second in this list
					// when Idevice is enabled.
					if (_adeviceEnabled)
					{
						var dev = new Common.Definitions.DeviceDependentFunctionalities
						{
							_deviceType = DeviceType.Undefined,
							_deviceExtendedType = DeviceExtendedType.AnalogBoard,
							_rfFrequencySettingSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting),
							_selectiveMemoryReadingSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SelectiveMemoryReading),
							_gyroscopeOffsetDetectionSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.GyroscopeOffsetDetection),
							_mPLStatusSavingSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving),
							_sensorInfoReadingSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SensorInfoReading),
							_remoteStartStopRecordingSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteStartStopRecording),
							_sensorMemoryReadingSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SensorMemoryReading),
							_impedanceCheckingSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.ImpedanceChecking),
							_advancedSettingSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AdvancedSetting),
							_analogOutputsSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs),
							_remoteRecordingStatusSupported = Adevice.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteRecordingStatus)
						};
						functionalities.Add(dev);
					}
					if (_hdevice1Enabled)
					{
						// Both H slots write the same extended type, so a caller can tell Hdevice1
						// from Hdevice2 only by their position in this list.
						var dev = new Common.Definitions.DeviceDependentFunctionalities
						{
							_deviceType = DeviceType.Undefined,
                            _deviceExtendedType = DeviceExtendedType.HDsEmg,
                            _rfFrequencySettingSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting),
                            _selectiveMemoryReadingSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SelectiveMemoryReading),
                            _gyroscopeOffsetDetectionSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.GyroscopeOffsetDetection),
                            _mPLStatusSavingSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving),
                            _sensorInfoReadingSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SensorInfoReading),
                            _remoteStartStopRecordingSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteStartStopRecording),
                            _sensorMemoryReadingSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SensorMemoryReading),
                            _impedanceCheckingSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.ImpedanceChecking),
                            _advancedSettingSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AdvancedSetting),
                            _analogOutputsSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs),
                            _remoteRecordingStatusSupported = Hdevice1.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteRecordingStatus)
						};
						functionalities.Add(dev);
					}
					if (_hdevice2Enabled)
					{
						var dev = new Common.Definitions.DeviceDependentFunctionalities
						{
							_deviceType = DeviceType.Undefined,
                            _deviceExtendedType = DeviceExtendedType.HDsEmg,
                            _rfFrequencySettingSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.RF_FrequencySetting),
                            _selectiveMemoryReadingSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SelectiveMemoryReading),
                            _gyroscopeOffsetDetectionSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.GyroscopeOffsetDetection),
                            _mPLStatusSavingSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.MPLStatusSaving),
                            _sensorInfoReadingSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.SensorInfoReading),
                            _remoteStartStopRecordingSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteStartStopRecording),
                            _sensorMemoryReadingSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.SensorMemoryReading),
                            _impedanceCheckingSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.ImpedanceChecking),
                            _advancedSettingSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AdvancedSetting),
                            _analogOutputsSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(ConditionedFunctionalities.AnalogOutputs),
                            _remoteRecordingStatusSupported = Hdevice2.
								GetDeviceDependentFunctionalityAvailability(
									ConditionedFunctionalities.RemoteRecordingStatus)
						};
						functionalities.Add(dev);
					}
					return functionalities;
				}
			}
		}

		/// <summary>
		/// Gets the software version.
		/// </summary>
		public IExtVersion SoftwareVersion
		{
			get
			{
				lock (_codeLocker)
				{
					// Reads the version of the assembly that contains this class and copies its
					// major, minor, build and revision parts into a new ExtVersion on every read.
					// No device is consulted, so the result does not depend on which slots are
					// enabled.
					var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
					var version = new ExtVersion(ver.Major, ver.Minor, ver.Build, ver.Revision);
					return version;
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Updates display.
		/// </summary>
		public void UpdateDisplay()
		{
			// Only the two X slots take part, and their sensor objects configure the display in
			// the order Xdevice1 then Xdevice2. P, B and extended slots are not touched, and the
			// call does nothing when neither X slot is enabled.
			lock (_codeLocker)
			{
				if (_xdevice1Enabled)
				{
					Xdevice1.Sensor.ConfigureDisplay();
				}
				if (_xdevice2Enabled)
				{
					Xdevice2.Sensor.ConfigureDisplay();
				}
			}
		}

		/// <summary>
		/// Gets the type.
		/// </summary>
		public List<DeviceType> Type
		{
			get
			{
				lock (_codeLocker)
				{
					// Covers the five primary slots only, in the same order as
					// DeviceDependentFunctionalities. Each entry is read from the device's own
					// Type property, not from the fixed tags written into those records.
					var type = new List<DeviceType>();
					// Xs
					if (_xdevice1Enabled)
					{
						type.Add(Xdevice1.Type);
					}
					if (_pdevice1Enabled)
					{
						type.Add(Pdevice1.Type);
					}
					if (_xdevice2Enabled)
					{
						type.Add(Xdevice2.Type);
					}
					if (_pdevice2Enabled)
					{
						type.Add(Pdevice2.Type);
					}
					if (_bdeviceEnabled)
					{
						type.Add(Bdevice.Type);
					}
					// Empty when no primary slot is enabled; extended slots appear only in
					// ExtendedType.
					return type;
				}
			}
		}

		/// <summary>
		/// Gets the type of the extended.
		/// </summary>
		public List<DeviceExtendedType> ExtendedType
		{
			get
			{
				lock (_codeLocker)
				{
					// The order here is Idevice, Hdevice1, Hdevice2, Adevice, unlike
					// HardwareVersion, Mode and ExtendedDeviceDependentFunctionalities, which put
					// Adevice before the H slots. Indexes match across those lists only when
					// Adevice is disabled or both H slots are disabled.
					var extendedType = new List<DeviceExtendedType>();
					// Extendeds
					if (_ideviceEnabled)
					{
						extendedType.Add(Idevice.ExtendedType);
					}
					if (_hdevice1Enabled)
					{
                        extendedType.Add(Hdevice1.ExtendedType);
					}
					if (_hdevice2Enabled)
					{
                        extendedType.Add(Hdevice2.ExtendedType);
					}
					if (_adeviceEnabled)
					{
						extendedType.Add(Adevice.ExtendedType);
					}
					return extendedType;
				}
			}
		}

		/// <summary>
		/// Gets the device installed sensors per device in order of enumeration.
		/// </summary>
		public List<int> DeviceInstalledSensors
		{
			get
			{
				lock (_codeLocker)
				{
					// Holds per-device sensor counts for the primary slots in the same order as
					// Type, so entry i belongs to the device whose type is Type entry i.
					var installedSensors = new List<int>();
					// Xs
					if (_xdevice1Enabled)
					{
						installedSensors.Add(Xdevice1.InstalledSensors);
					}
					if (_pdevice1Enabled)
					{
						installedSensors.Add(Pdevice1.InstalledSensors);
					}
					if (_xdevice2Enabled)
					{
						installedSensors.Add(Xdevice2.InstalledSensors);
					}
					if (_pdevice2Enabled)
					{
						installedSensors.Add(Pdevice2.InstalledSensors);
					}
					if (_bdeviceEnabled)
					{
						installedSensors.Add(Bdevice.InstalledSensors);
					}
					return installedSensors;
				}
			}
		}

		/// <summary>
		/// Gets the extended device installed sensors per device in order of enumeration.
		/// </summary>
		public List<int> ExtendedDeviceInstalledSensors
		{
			get
			{
				lock (_codeLocker)
				{
					// Follows the order of ExtendedType. For Idevice the count comes from its
					// InstalledInsoles property, not from InstalledSensors.
					var installedSensors = new List<int>();
					// Extendeds
					if (_ideviceEnabled)
					{
						installedSensors.Add(Idevice.InstalledInsoles);
					}
					if (_hdevice1Enabled)
					{
                        installedSensors.Add(Hdevice1.InstalledSensors);
					}
					if (_hdevice2Enabled)
					{
                        installedSensors.Add(Hdevice2.InstalledSensors);
					}
					if (_adeviceEnabled)
					{
						installedSensors.Add(Adevice.InstalledSensors);
					}
					return installedSensors;
				}
			}
		}

		/// <summary>
		/// Gets the installed sensors in total in order of enumeration.
		/// </summary>
		public int InstalledSensors
		{
			get
			{
				lock (_codeLocker)
				{
					// Starts at 0, which is the result when no primary slot is enabled. Xdevice1,
					// Pdevice1 and Bdevice replace the running value, while Xdevice2 and Pdevice2
					// add to it. With Xdevice1 at 16 and Xdevice2 at 8 the result is 24. If
					// Pdevice1 is also enabled, Xdevice1's 16 is replaced before the second-slot
					// counts are added. If Bdevice is enabled, the result is Bdevice's count
					// alone.
					var installedSensors = 0;
					// Xs
					if (_xdevice1Enabled)
					{
						installedSensors = Xdevice1.InstalledSensors;
					}
					if (_pdevice1Enabled)
					{
						installedSensors = Pdevice1.InstalledSensors;
					}
					if (_xdevice2Enabled)
					{
						installedSensors += Xdevice2.InstalledSensors;
					}
					if (_pdevice2Enabled)
					{
						installedSensors += Pdevice2.InstalledSensors;
					}
					if (_bdeviceEnabled)
					{
						installedSensors = Bdevice.InstalledSensors;
					}
					// Because of those replacements, this total can differ from the sum of
					// DeviceInstalledSensors when more than one device family is enabled.
					return installedSensors;
				}
			}
		}

		/// <summary>
		/// Gets the installed foot switch sensors in total in order of enumeration.
		/// </summary>
		public int InstalledFootSwSensors
		{
			get
			{
				lock (_codeLocker)
				{
					// Only Xdevice1, Pdevice1 and Bdevice are consulted, and each enabled one
					// replaces the previous value, so the last enabled of the three in that order
					// decides the result. Xdevice2 and Pdevice2 are never counted, and 0 is
					// returned when none of the three is enabled.
					var installedSensors = 0;
					// Xs
					if (_xdevice1Enabled)
					{
						installedSensors = Xdevice1.InstalledFootSwSensors;
					}
					if (_pdevice1Enabled)
					{
						installedSensors = Pdevice1.InstalledFootSwSensors;
					}
					if (_bdeviceEnabled)
					{
						installedSensors = Bdevice.InstalledFootSwSensors;
					}
					return installedSensors;
				}
			}
		}

		/// <summary>
		/// Enables the sensor in order of enumeration.
		/// </summary>
		/// <param name="sensor">The sensor.</param>
		public void EnableSensor(int sensor)
		{
			// Holds _codeLocker for the whole mapping, so the flags and sensor counts used to
			// split the number cannot change partway through.
			lock (_codeLocker)
			{
				// Sensor 0 is passed unchanged to every enabled primary slot, and the method
				// returns without the range mapping below. Extended slots are never reached by
				// this method.
				if (sensor == 0)
				{
					// Xs
					if (_xdevice1Enabled)
					{
						Xdevice1.Sensor.Enable(sensor);
					}
					if (_pdevice1Enabled)
					{
						Pdevice1.Sensor.Enable(sensor);
					}
					if (_xdevice2Enabled)
					{
						Xdevice2.Sensor.Enable(sensor);
					}
					if (_pdevice2Enabled)
					{
						Pdevice2.Sensor.Enable(sensor);
					}
					if (_bdeviceEnabled)
					{
						Bdevice.Sensor.Enable(sensor);
					}
					// Returning here keeps 0 out of the mapping below, where 0 <= count would send
					// it a second time to the first slots.
					return;
				}

				// Xs
				if (_xdevice1Enabled)
				{
					// Numbers up to and including Xdevice1's count go to Xdevice1 unchanged.
					// Larger numbers are reduced by that count and sent to whichever second slot
					// is enabled, so with Xdevice1 at 16 sensors, sensor 20 becomes sensor 4 on
					// Xdevice2. If both Xdevice2 and Pdevice2 are enabled, both receive the same
					// reduced number.
					if (sensor <= Xdevice1.InstalledSensors)
					{
						Xdevice1.Sensor.Enable(sensor);
					}
					else
					{
						// The subtraction changes sensor itself, so the Pdevice1 and Bdevice
						// checks below see the reduced value if those slots are also enabled.
						sensor -= Xdevice1.InstalledSensors;
						if (_xdevice2Enabled)
						{
							Xdevice2.Sensor.Enable(sensor);
						}
						if (_pdevice2Enabled)
						{
							Pdevice2.Sensor.Enable(sensor);
						}
					}
				}
				// The P family uses the same mapping: numbers within Pdevice1's count stay on
				// Pdevice1, and larger ones are reduced by that count and forwarded to the enabled
				// second slot. A second slot is reached only through a first slot, never on its
				// own.
				if (_pdevice1Enabled)
				{
					if (sensor <= Pdevice1.InstalledSensors)
					{
						Pdevice1.Sensor.Enable(sensor);
					}
					else
					{
						sensor -= Pdevice1.InstalledSensors;
						if (_xdevice2Enabled)
						{
							Xdevice2.Sensor.Enable(sensor);
						}
						if (_pdevice2Enabled)
						{
							Pdevice2.Sensor.Enable(sensor);
						}
					}
				}
				if (_bdeviceEnabled)
				{
					// Bdevice has no second slot, so a number above its count reaches no device,
					// and the caller is not told.
					if (sensor <= Bdevice.InstalledSensors)
					{
						Bdevice.Sensor.Enable(sensor);
					}
				}
			}
		}

		/// <summary>
		/// Disable the sensor in order in of enumeration.
		/// </summary>
		/// <param name="sensor">The sensor.</param>
		public void DisableSensor(int sensor)
		{
			// Takes the same lock as EnableSensor, so an enable and a disable for the same number
			// cannot interleave.
			lock (_codeLocker)
			{
				// Mirrors EnableSensor step for step, calling Disable instead of Enable. Sensor 0
				// goes to every enabled primary slot, and other numbers follow the same
				// subtract-and-forward rule, so any change to the numbering in one method has to
				// be made in the other to keep them matching.
				if (sensor == 0)
				{
					// Xs
					if (_xdevice1Enabled)
					{
						Xdevice1.Sensor.Disable(sensor);
					}
					if (_pdevice1Enabled)
					{
						Pdevice1.Sensor.Disable(sensor);
					}
					if (_xdevice2Enabled)
					{
						Xdevice2.Sensor.Disable(sensor);
					}
					if (_pdevice2Enabled)
					{
						Pdevice2.Sensor.Disable(sensor);
					}
					if (_bdeviceEnabled)
					{
						Bdevice.Sensor.Disable(sensor);
					}
					return;
				}

				// Xs
				if (_xdevice1Enabled)
				{
					if (sensor <= Xdevice1.InstalledSensors)
					{
						Xdevice1.Sensor.Disable(sensor);
					}
					else
					{
						// As in EnableSensor, sensor is reduced in place. With Xdevice1 at 8
						// sensors and Pdevice2 enabled, sensor 10 is disabled as sensor 2 on
						// Pdevice2.
						sensor -= Xdevice1.InstalledSensors;
						if (_xdevice2Enabled)
						{
							Xdevice2.Sensor.Disable(sensor);
						}
						if (_pdevice2Enabled)
						{
							Pdevice2.Sensor.Disable(sensor);
						}
					}
				}
				// The Pdevice1 path works as in EnableSensor and sees any reduction already made
				// on the X path above.
				if (_pdevice1Enabled)
				{
					if (sensor <= Pdevice1.InstalledSensors)
					{
						Pdevice1.Sensor.Disable(sensor);
					}
					else
					{
						sensor -= Pdevice1.InstalledSensors;
						if (_xdevice2Enabled)
						{
							Xdevice2.Sensor.Disable(sensor);
						}
						if (_pdevice2Enabled)
						{
							Pdevice2.Sensor.Disable(sensor);
						}
					}
				}
				if (_bdeviceEnabled)
				{
					// Numbers above Bdevice's count reach no device, as in EnableSensor.
					if (sensor <= Bdevice.InstalledSensors)
					{
						Bdevice.Sensor.Disable(sensor);
					}
				}
			}
		}
		#endregion
	}
}
