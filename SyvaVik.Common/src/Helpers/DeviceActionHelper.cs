/*
 * Maps each device action to a fixed numeric code, in one direction only; there is no reverse
 * conversion in this class. The codes form a run with no gaps, from 0 for StartCapturing to 52 for
 * GoToSensorSystemOff, one for each of the 53 listed actions. Any other value throws a
 * DaqDeviceException tagged WrongDeviceAction.
 */
using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers {
    /// <summary>
    ///   Helper class for DeviceAction values.
    /// </summary>
    public static class DeviceActionHelper {
        /// <summary>
        ///   Convert an DeviceAction value into a ushort value.
        /// </summary>
        /// <param name="value">The DeviceAction value to convert.</param>
        /// <returns>A ushort value.</returns>
        public static UInt16 ConvertEnumToUShort(DeviceAction value) {
            // The number identifies an action and says nothing about the order in which actions
            // run. For example ChangeSensorLedStatus is 4 and StartSensorMemoryRecording is 18,
            // and nothing here links one action to another. Renumbering an entry changes the code
            // every caller gets for that action, while a new action can take 53 without disturbing
            // any existing code.
            switch (value) {
                case DeviceAction.StartCapturing: {
                        return 0;
                    }

                case DeviceAction.StopCapturing: {
                        return 1;
                    }

                case DeviceAction.ConfigureCapture: {
                        return 2;
                    }

                case DeviceAction.GetCaptureConfiguration: {
                        return 3;
                    }

                case DeviceAction.ChangeSensorLedStatus: {
                        return 4;
                    }

                case DeviceAction.CheckSensorElectrodeImpedance: {
                        return 5;
                    }

                case DeviceAction.EnableDisableSensor: {
                        return 6;
                    }

                case DeviceAction.EnableDisableAccelerometerOffsetDetection: {
                        return 7;
                    }

                case DeviceAction.ConfigureSensor: {
                        return 8;
                    }

                case DeviceAction.GetSensorConfiguration: {
                        return 9;
                    }

                // Device and sensor variants get separate codes rather than sharing one: firmware
                // version is 10 and hardware version is 11, and further down ChangeDeviceRFChannel
                // is 29 while ChangeSensorRFChannel is 30.
                case DeviceAction.GetDeviceFirmwareVersion: {
                        return 10;
                    }

                case DeviceAction.GetDeviceHardwareVersion: {
                        return 11;
                    }

                case DeviceAction.AccessDeviceEEPROM: {
                        return 12;
                    }

                case DeviceAction.ConfigureDeviceAudio: {
                        return 13;
                    }

                case DeviceAction.GetDeviceAudioConfiguration: {
                        return 14;
                    }

                case DeviceAction.GetDeviceInstalledSensors: {
                        return 15;
                    }

                case DeviceAction.UpDateDeviceFirmware: {
                        return 16;
                    }

                case DeviceAction.ChangeInternalTriggerStatus: {
                        return 17;
                    }

                // Codes 18 to 25 cover the sensor memory actions in a row: start and stop
                // recording, clear, start and stop reading, enable, disable and format.
                case DeviceAction.StartSensorMemoryRecording: {
                        return 18;
                    }

                case DeviceAction.StopSensorMemoryRecording: {
                        return 19;
                    }

                case DeviceAction.ClearSensorMemory: {
                        return 20;
                    }

                case DeviceAction.StartReadingSensorMemory: {
                        return 21;
                    }

                case DeviceAction.StopReadingSensorMemory: {
                        return 22;
                    }

                case DeviceAction.EnableSensorMemory: {
                        return 23;
                    }

                case DeviceAction.DisableSensorMemory: {
                        return 24;
                    }

                case DeviceAction.FormatSensorMemory: {
                        return 25;
                    }

                // CalibrateImuOffset (26), CalibrateEmgOffset (49) and FactoryCalibrateImu (51)
                // are distinct entries, so each kind of calibration has its own code.
                case DeviceAction.CalibrateImuOffset: {
                        return 26;
                    }

                case DeviceAction.WriteSyncData: {
                        return 27;
                    }

                case DeviceAction.GetDeviceType: {
                        return 28;
                    }

                case DeviceAction.ChangeDeviceRFChannel: {
                        return 29;
                    }

                case DeviceAction.ChangeSensorRFChannel: {
                        return 30;
                    }

                case DeviceAction.GetDeviceRFChannel: {
                        return 31;
                    }

                // The first and the following calibration steps have distinct codes, 32 and 33.
                // This table only maps them and does not check that the first step comes before
                // the next ones.
                case DeviceAction.SetFirstImuCalibrationStep: {
                        return 32;
                    }

                case DeviceAction.SetNextImuCalibrationStep: {
                        return 33;
                    }

                case DeviceAction.SaveMPStatus: {
                        return 34;
                    }

                case DeviceAction.GetDeviceDependentFunctAvailability: {
                        return 35;
                    }

                case DeviceAction.SearchAndConnectSensors: {
                        return 36;
                    }

                case DeviceAction.DisconnectBtSensors: {
                        return 37;
                    }

                case DeviceAction.GetDeviceSensorsId: {
                        return 38;
                    }

                case DeviceAction.ConfigureAnalogOutputs: {
                        return 39;
                    }

                case DeviceAction.GetAnalogOutputsConfiguration: {
                        return 40;
                    }

                // Enabling WiFi is split by target, with the device at 41 and the sensor at 43,
                // while the single DisableWiFi takes 42 between them.
                case DeviceAction.EnableDeviceWiFi: {
                        return 41;
                    }

                case DeviceAction.DisableWiFi: {
                        return 42;
                    }

                case DeviceAction.EnableSensorWiFi: {
                        return 43;
                    }

                case DeviceAction.GetSensorMemoryStatus: {
                        return 44;
                    }

                case DeviceAction.SetSensorSleepMode: {
                        return 45;
                    }

                case DeviceAction.SaveConfigurationOnDevice: {
                        return 46;
                    }

                case DeviceAction.GetDeviceCurrentTrialId: {
                        return 47;
                    }

                case DeviceAction.GetSensorInfo: {
                        return 48;
                    }

                case DeviceAction.CalibrateEmgOffset: {
                        return 49;
                    }

                case DeviceAction.GetDeviceFixedMemoryId: {
                        return 50;
                    }

                case DeviceAction.FactoryCalibrateImu: {
                        return 51;
                    }

                case DeviceAction.GoToSensorSystemOff: {
                        return 52;
                    }

                // Any value outside the 53 listed actions comes here, such as an integer cast to
                // DeviceAction. The method throws instead of returning a code, so an unknown
                // action is never turned into 0, the code of StartCapturing.
                default: {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConvertParameter, DeviceError.WrongDeviceAction);
                    }
            }
        }
    }
}
