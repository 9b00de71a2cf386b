/*
 * Checks that DeviceConditionedFunctionalities switches features on or off from the device type,
 * the firmware version and two caller flags, with each Initialize call working the result out
 * again. It also checks that DaqDeviceException builds its message from the text for its type
 * followed by a bracketed code.
 */
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using Xunit;

namespace SyvaVik.Tests
{
    public class CommonTests
    {
        [Fact]
        public void WavePlusFeaturesFollowFirmwareVersion()
        {
            var f = new DeviceConditionedFunctionalities();
            // Before Initialize, no feature is available.
            Assert.False(f.IsAvailable(ConditionedFunctionalities.SensorMemoryReading));

            // With firmware 1.0.1 and both flags set, AdvancedSetting is on while impedance, RF
            // and analog outputs stay off.
            f.Initialize(DeviceType.WavePlus, new Version(1, 0, 1), true, true);
            Assert.True(f.IsAvailable(ConditionedFunctionalities.AdvancedSetting));
            Assert.False(f.IsAvailable(ConditionedFunctionalities.ImpedanceChecking));
            Assert.False(f.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting));
            Assert.False(f.IsAvailable(ConditionedFunctionalities.AnalogOutputs));

            f.Initialize(DeviceType.WavePlus, new Version(2, 0, 0), false, false);
            Assert.True(f.IsAvailable(ConditionedFunctionalities.RF_FrequencySetting));
            Assert.True(f.IsAvailable(ConditionedFunctionalities.ImpedanceChecking));

            // At 2.0.201, AdvancedSetting is off and SensorMemoryReading is on.
            f.Initialize(DeviceType.WavePlus, new Version(2, 0, 201), false, false);
            Assert.False(f.IsAvailable(ConditionedFunctionalities.AdvancedSetting));
            Assert.True(f.IsAvailable(ConditionedFunctionalities.SensorMemoryReading));
        }

        [Fact]
        public void CallerFlagsAndExtendedTypesGateFeatures()
        {
            var f = new DeviceConditionedFunctionalities();
            // With the first flag set and the second clear, AnalogOutputs is on and
            // RemoteRecordingStatus is off.
            f.Initialize(DeviceType.SyvaVik, new Version(0, 0, 0), true, false);
            Assert.True(f.IsAvailable(ConditionedFunctionalities.AnalogOutputs));
            Assert.False(f.IsAvailable(ConditionedFunctionalities.RemoteRecordingStatus));

            // DisableAllFunctionalities turns off what Initialize had enabled.
            f.DisableAllFunctionalities();
            Assert.False(f.IsAvailable(ConditionedFunctionalities.AnalogOutputs));
            Assert.False(f.IsAvailable(ConditionedFunctionalities.AdvancedSetting));

            // The extended-type overload accepts a null version.
            f.Initialize(DeviceExtendedType.InsoleBT, null, true, true);
            Assert.True(f.IsAvailable(ConditionedFunctionalities.GyroscopeOffsetDetection));
            Assert.False(f.IsAvailable(ConditionedFunctionalities.AnalogOutputs));
        }

        [Fact]
        public void ExceptionMessageCarriesTypeTextAndCodes()
        {
            var e = new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing, DeviceError.SendingCommand);
            Assert.Equal("Unable to start capturing [3DA3]", e.Message);

            var last = new DaqDeviceException(DaqDeviceExceptionType.unableToEmptyADeviceBuffer);
            Assert.Equal("A-device buffer is full [98DA1]", last.Message);

            // A type with no text leaves a message that is a space followed by the code.
            Assert.Equal(" [92DA1]", new DaqDeviceException(DaqDeviceExceptionType.unableToFindAndInitializeHDevice).Message);
        }
    }
}
