using System;
using System.Linq;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Maps each DaqDeviceExceptionType to the message shown for it, using the numeric value of the
    /// enum as the array index.
    /// </summary>
    internal static class ExceptionHelper
    {
        /// <summary>
        /// Sized from the member count, so the enum values must run from 0 without gaps. Otherwise
        /// an assignment below indexes past the end and the type initializer fails.
        /// </summary>
        static private readonly String[] _exeptionStringTable = new String[Enum.GetValues(typeof(Exceptions.DaqDeviceExceptionType)).Length];


        /// <summary>
        /// Every entry starts as an empty string, so a kind with no message below yields "" instead
        /// of null.
        /// </summary>
        static ExceptionHelper()
        {
            for (int i = 0; i < Enum.GetValues(typeof(Exceptions.DaqDeviceExceptionType)).Length; i++)
            {
                _exeptionStringTable[i] = "";
            }
            // Each assignment below overwrites the default for one kind. A kind assigned twice
            // keeps the later text.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.deviceNotConnected] = "Device not connected";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartCapturingAsyncTransfer] = "Unable to start capture data-transfer process";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartImpedanceAsyncTransfer] = "Unable to start impedance data-transfer process";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartCapturing] = "Unable to start capturing";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStopCapturing] = "Unable to stop capturing";

            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.getSensorMemoryStatus] = "Unable to read sensor memory status";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.getCaptureConfiguration] = "Unable to get capture configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.setCaptureConfiguration] = "Unable to set capture configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.getInstalledSensors] = "Unable to get installed sensors";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.getType] = "Unable to get device type";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.configureSensor] = "Unable to configure sensor";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.getSensorConfiguration] = "Unable to get sensor configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.turnInternalTriggerOff] = "Unable to turn internal trigger OFF";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.turnInternalTriggerOn] = "Unable to turn internal trigger ON";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.enableSensor] = "Unable to enable sensor";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.disableSensor] = "Unable to disable sensor";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.enableFootSwSensor] = "Unable to enable foot-switch sensors";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.disableFootSwSensor] = "Unable to disable foot-switch sensors";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.detectAccelerometerOffset] = "Unable to detect accelerometer offset";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.checkElectrodeImpedance] = "Unable to check electrode impedance";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.getImpedanceReport] = "Unable to get electrode impedance report";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.turnSensorLedOn] = "Unable to turn sensor LED ON";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.turnFootSwLedOn] = "Unable to turn foot-switch LED ON";

            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.turnAllSensorLedOn] = "Unable to turn all sensors LED ON";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.turnAllSensorLedOff] = "Unable to turn all sensors LED OFF";

            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.startMemoryRecording] = "Unable to start sensor memory recording";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.stopMemoryRecording] = "Unable to stop sensor memory recording";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.clearMemory] = "Unable to clear sensor memory";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.formatMemory] = "Unable to format sensor memory";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.startMemoryReading] = "Unable to start sensor memory reading";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.startMemorySelectiveReading] = "Unable to start sensor memory selective reading";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.stopMemoryReading] = "Unable to stop sensor memory reading";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.enableMemoryMode] = "Unable to enable sensor memory mode";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.disableMemoryMode] = "Unable to disable sensor memory mode";

            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.executeImuCalibration] = "Unable to calibrate sensor IMU";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.executeGyroscopeCalibration] = "Unable to calibrate sensor gyroscope";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.setMotionProcessStatus] = "Unable to save motion-process status";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.readFirmwareVersion] = "Unable to get firmware version";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.readHardwareVersion] = "Unable to get hardware version";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.setAudioConfiguration] = "Unable to set audio-amplifier configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.getAudioConfiguration] = "Unable to get audio-amplifier configuration";
            // This is the message for the failure kind that all the conversion helpers in this
            // namespace throw.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToConvertParameter] = "Unable to convert parameter";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToUpdateConfiguration] = "Unable to update FPGA configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToReadConfiguration] = "Unable to get FPGA configured flag";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToUpdateEepromConfiguration] = "Unable to update EEPROM data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToReadEepromConfiguration] = "Unable to read EEPROM data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSynchronizeData] = "Unable to synchronize the data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetDeviceRfChannel] = "Unable to change device RF channel";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetSensorRfChannel] = "Unable to change sensor RF channel";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToReadDeviceRfChannel] = "Unable to get device RF channel";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetFirstImuCalibrationStep] = "Unable to set first IMU calibration step";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetNextImuCalibrationStep] = "Unable to set next IMU calibration step";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetImuAcquisitionType] = "Unable to set IMU acquisition type";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDD_DevFunctionality] = "Unable to get device-dependent-functionalities availability";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetInfoData] = "Unable to get info-data from the sensor";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToEnableRemoteControl] = "Unable to enable remote control";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableRemoteControl] = "Unable to disable remote control";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCalibrateAccelerometer] = "Unable to calibrate sensor accelerometer";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetEmgAndImuAcqTypes] = "Unable to set EMG and IMU acquisition types";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.getSensorId] = "Unable to get sensor ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetEmgAcqType] = "Unable to set EMG acquisition type";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetImuAcqType] = "Unable to set IMU acquisition type";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetAnalogOutputsConfiguration] = "Unable to set analog-outputs configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetAnalogOutputsConfiguration] = "Unable to get analog-outputs configuration";

            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.enableWiFi] = "Unable to enable device WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.disableWiFi] = "Unable to disable device WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.enableSensorWiFi] = "Unable to enable sensor WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.disableSensorWiFi] = "Unable to disable sensor WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.setMemoryTrialID] = "Unable to set sensor memory trial ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.startMemoryTransferData] = "Unable to start sensor memory data transfer";

            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToInitBDevice] = "Unable to find and initialize B-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCloseBDevice] = "Unable to disconnect B-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetDevDmaBufferSize] = "Unable to set device DMA buffer size";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableWifi] = "Unable to disable WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetSensorMemoryStatus] = "Unable to get sensor memory status";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetSensorId] = "Unable to get sensor ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetSensorSleepMode] = "Unable to set sensor sleep mode";

            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSaveDevice] = "Unable to save configuration on SyvaVik device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetCurrentDeivceTrialId] = "Unable to get device current trial ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetSensorFwAndHwVersion] = "Unable to get sensor Hw and Fw versions";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCalibrateEmgSensorOffset] = "Unable to calibrate EMG sensor offset";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetMemoryFixedId] = "Unable to get memory fixed ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToExecuteFactoryImuCalibration] = "Unable to execute factory IMU calibration";

            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToInitADevice] = "Unable to find and initialize A-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToInitMDevice] = "Unable to find and initialize M-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToInitSDevice] = "Unable to find and initialize S-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGoToSystemOff] = "Unable to go to sensor system-off";


            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.enableInsole] = "Unable to enable insole";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.disableInsole] = "Unable to disable insole";

            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDevStartConfigureMode] = "Unable to configure the A-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDevCaptureDigitalData] = "Unable to capture A-device digital data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDevCaptureAnalogData] = "Unable to capture A-device analog data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDevStartDigitalTrigger] = "Unable to configure the A-device digital trigger";
            // This entry states a condition rather than an "Unable to" action, unlike the entries
            // above it.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToUSBBufferFull] = "A-device buffer is full";
        }

        /// <summary>
        /// Returns an empty string for a kind at or beyond the member count.
        /// </summary>
        internal static string ExeptionToString(Exceptions.DaqDeviceExceptionType exeptionType)
        {
            // Only the upper bound is checked. A negative value would pass this test and fail on
            // the array index.
            if (exeptionType < (Exceptions.DaqDeviceExceptionType)Enum.GetValues(typeof(Exceptions.DaqDeviceExceptionType)).Length)
            {
                return _exeptionStringTable[(int)exeptionType];
            }
            else
            {
                //If the exception type is not between the available values, return an empty string
                return "";
            }
        }
    }
}
