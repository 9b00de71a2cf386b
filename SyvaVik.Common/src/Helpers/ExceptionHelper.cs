/*
 * Keeps a fixed table of user-facing message texts for the device failure kinds, indexed by each
 * kind's numeric value. The static constructor runs once, before the first call to
 * ExeptionToString, and fills the table in two passes: every slot gets an empty string, then each
 * listed kind gets its text. ExeptionToString only reads the table after that, so lookups see the
 * finished contents without any lock. The array length, the fill loop and the lookup's bound all
 * come from the same enum member count, which keeps the three in step when kinds are added.
 */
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
            // The bound is recomputed from Enum.GetValues on each pass but equals the array
            // length, so each slot from 0 to length minus one is set once. For an enum of 120
            // members the loop writes slots 0 through 119.
            for (int i = 0; i < Enum.GetValues(typeof(Exceptions.DaqDeviceExceptionType)).Length; i++)
            {
                // This pass must run before the assignments below, or it would overwrite the texts
                // they set.
                _exeptionStringTable[i] = "";
            }
            // Each assignment below overwrites the default for one kind. A kind assigned twice
            // keeps the later text.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.deviceNotConnected] = "Device not connected";
            // The cast to int is the slot index, so a kind whose numeric value is 3 writes slot 3.
            // These lines cover starting the capture and impedance transfers and starting or
            // stopping capture.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartCaptureDataTransfer] = "Unable to start capture data-transfer process";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartImpedanceDataTransfer] = "Unable to start impedance data-transfer process";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartCapturing] = "Unable to start capturing";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStopCapturing] = "Unable to stop capturing";

            // From here to the blank line the texts cover sensor memory status, capture and sensor
            // configuration, the internal trigger, enabling and disabling sensors, impedance
            // checks and single LEDs.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToReadSensorMemoryStatus] = "Unable to read sensor memory status";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetCaptureConfiguration] = "Unable to get capture configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetCaptureConfiguration] = "Unable to set capture configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetInstalledSensors] = "Unable to get installed sensors";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetDeviceType] = "Unable to get device type";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToConfigureSensor] = "Unable to configure sensor";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetSensorConfiguration] = "Unable to get sensor configuration";
            // The OFF and ON kinds are separate slots with separate texts, so the text a caller
            // gets depends on the exact kind it passes.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF] = "Unable to turn internal trigger OFF";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToTurnInternalTrigger_ON] = "Unable to turn internal trigger ON";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToEnableSensor] = "Unable to enable sensor";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableSensor] = "Unable to disable sensor";
            // The text says sensors in plural though the kind name is singular; callers that show
            // this text get the plural form.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToEnableFootSwSensor] = "Unable to enable foot-switch sensors";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableFootSwSensor] = "Unable to disable foot-switch sensors";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDetectAccelerometerOffset] = "Unable to detect accelerometer offset";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCheckElectrodeImpedance] = "Unable to check electrode impedance";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetElectrodeImpedanceReport] = "Unable to get electrode impedance report";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToTurnSensorLedOn] = "Unable to turn sensor LED ON";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToTurnFootSwSensorLedOn] = "Unable to turn foot-switch LED ON";

            // These two kinds cover every sensor LED at once, apart from the single-sensor and
            // foot-switch LED kinds above.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToTurnAllSensorLedsOn] = "Unable to turn all sensors LED ON";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToTurnAllSensorLedsOff] = "Unable to turn all sensors LED OFF";

            // This group covers the sensor memory lifecycle: recording, reading, selective reading
            // and memory mode.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartSensorMemoryRecording] = "Unable to start sensor memory recording";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStopSensorMemoryRecording] = "Unable to stop sensor memory recording";
            // Clearing and formatting are distinct kinds with distinct texts, so a caller can tell
            // the two failures apart from the message.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToClearSensorMemory] = "Unable to clear sensor memory";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToFormatSensorMemory] = "Unable to format sensor memory";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartSensorMemoryReading] = "Unable to start sensor memory reading";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartSensorSelectiveMemoryReading] = "Unable to start sensor memory selective reading";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStopSensorMemoryReading] = "Unable to stop sensor memory reading";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToEnableSensorMemoryMode] = "Unable to enable sensor memory mode";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableSensorMemoryMode] = "Unable to disable sensor memory mode";

            // The entries from here through the conversion entry cover calibration, version reads
            // and audio-amplifier settings.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCalibrateSensorImu] = "Unable to calibrate sensor IMU";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCalibrateSensorGyroscope] = "Unable to calibrate sensor gyroscope";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSaveMPStatus] = "Unable to save motion-process status";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetFirmwareVersion] = "Unable to get firmware version";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetHardwareVersion] = "Unable to get hardware version";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetAudioConfiguration] = "Unable to set audio-amplifier configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetAudioConfiguration] = "Unable to get audio-amplifier configuration";
            // This is the message for the failure kind that all the conversion helpers in this
            // namespace throw.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToConvertParameter] = "Unable to convert parameter";
            // The text names the FPGA configuration, and it is this text, not the kind's name,
            // that reaches whoever shows the message for this kind.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToUpdateFirmware] = "Unable to update FPGA configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetFPGAConfigFlag] = "Unable to get FPGA configured flag";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo] = "Unable to update EEPROM data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo] = "Unable to read EEPROM data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSynchronizeData] = "Unable to synchronize the data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToChangeDeviceRFChannel] = "Unable to change device RF channel";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToChangeSensorRFChannel] = "Unable to change sensor RF channel";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetDeviceRFChannel] = "Unable to get device RF channel";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetFirstImuCalibrationStep] = "Unable to set first IMU calibration step";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetNextImuCalibrationStep] = "Unable to set next IMU calibration step";
            // This kind and unableToSetImuAcqType, whose names differ only in letter case, are
            // separate members and so separate slots, yet both get the same text; the message
            // alone can't tell them apart.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetIMUAcqType] = "Unable to set IMU acquisition type";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetDeviceDependentFunctAvailability] = "Unable to get device-dependent-functionalities availability";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToReadSensorInfo] = "Unable to get info-data from the sensor";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToEnableRemoteControl] = "Unable to enable remote control";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableRemoteControl] = "Unable to disable remote control";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCalibrateSensorAccelerometer] = "Unable to calibrate sensor accelerometer";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetEmgImuAcqType] = "Unable to set EMG and IMU acquisition types";
            // This text is the same as the one for unableToReadSensorId, so a caller that needs to
            // know which of the two failed must keep the kind, not only the message.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetDeviceSensorsId] = "Unable to get sensor ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetEmgAcqType] = "Unable to set EMG acquisition type";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetImuAcqType] = "Unable to set IMU acquisition type";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetAnalogOutputsConfiguration] = "Unable to set analog-outputs configuration";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetAnalogOutputsConfiguration] = "Unable to get analog-outputs configuration";

            // WiFi kinds come in device and sensor pairs; unableToDisableWiFi below is another
            // member with its own slot and its own text.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToEnableDeviceWiFi] = "Unable to enable device WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableDeviceWiFi] = "Unable to disable device WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToEnableSensorWiFi] = "Unable to enable sensor WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableSensorWiFi] = "Unable to disable sensor WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetSensorMemoryTrialId] = "Unable to set sensor memory trial ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToStartSensorMemoryDataTransfer] = "Unable to start sensor memory data transfer";

            // From here the entries cover B-device setup and removal, the DMA buffer size and
            // further sensor memory and sleep-mode kinds.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToFindAndInitializeBDevice] = "Unable to find and initialize B-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisconnectBDevice] = "Unable to disconnect B-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetDeviceDmaBufferSize] = "Unable to set device DMA buffer size";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableWiFi] = "Unable to disable WiFi";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetSensorMemoryStatus] = "Unable to get sensor memory status";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToReadSensorId] = "Unable to get sensor ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSetSensorSleepMode] = "Unable to set sensor sleep mode";

            // The text names the device by the product name; the kind name only picks the slot.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToSaveConfigurationOnXDevice] = "Unable to save configuration on SyvaVik device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetDeviceCurrentTrialId] = "Unable to get device current trial ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetSensorInfo] = "Unable to get sensor Hw and Fw versions";
            // The text speaks of the EMG sensor offset; as elsewhere, only the kind's numeric
            // value decides which slot receives it.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCalibrateSensorEmg] = "Unable to calibrate EMG sensor offset";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGetFixedMemoryId] = "Unable to get memory fixed ID";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToExecuteImuFactoryCalibration] = "Unable to execute factory IMU calibration";

            // Each of these three device kinds has its own slot, so a find-and-initialize failure
            // is reported per device type.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToFindAndInitializeADevice] = "Unable to find and initialize A-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToFindAndInitializeMDevice] = "Unable to find and initialize M-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToFindAndInitializeSDevice] = "Unable to find and initialize S-device";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToGoToSensorSystemOff] = "Unable to go to sensor system-off";


            // The insole pair follows the same enable and disable pattern as the sensor and WiFi
            // pairs above.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToEnableInsole] = "Unable to enable insole";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToDisableInsole] = "Unable to disable insole";

            // The A-device entries are the last ones set, just before the buffer entry; a kind
            // added to the enum but not listed anywhere here keeps the empty string from the first
            // pass.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToConfigureADeviceTasks] = "Unable to configure the A-device";
            // The kind names spell Cpture while the texts spell capture in full; only the kind
            // name has to match the enum member for this to compile.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCptureADeviceDigitalData] = "Unable to capture A-device digital data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToCptureADeviceAnalogData] = "Unable to capture A-device analog data";
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToConfigureADeviceDigitalTrigger] = "Unable to configure the A-device digital trigger";
            // This entry states a condition rather than an "Unable to" action, unlike the entries
            // above it.
            _exeptionStringTable[(int)Exceptions.DaqDeviceExceptionType.unableToEmptyADeviceBuffer] = "A-device buffer is full";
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
                // The test before this line compares underlying numbers, since the count is cast
                // to the enum type: with 120 members the values 0 to 119 read a slot and 120 or
                // more take the else branch. The table is only read here, so the result is
                // whatever the static constructor left in that slot, the empty string for an
                // unlisted kind.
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
