using System;

using SyvaVik.Sys.H.Interfaces;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Definitions;


namespace SyvaVik.Sys.H
{
    /// <summary>
    /// Device-board memory access. Every failure surfaces as a DaqDeviceException.
    /// </summary>
    internal class HUtils : IHUtils, IDisposable
    {
        private readonly HDevice _device;
        private bool _disposed;

        internal HUtils(HDevice device)
        {
            _disposed = false;
            _device = device;
        }

        #region IDLDeviceUtils Members

        /// <summary>
        /// Throws UNABLE_TO_UPDATE_DEVICE_INFO both when the write fails, carrying the device
        /// error, and when the action is not allowed, carrying DEVICE_NOT_SUPPORTED_BY_LIBRARY.
        /// </summary>
        public void UpdateDeviceBoardEEPROMInfo(IHDeviceBoardEEpromInfo eepromInfo)
        {
            if (_device.IsActionAllowed(DeviceAction.UPDATE_DEVICE_BOARD_EEPROM_INFO))
            {
                DeviceError deviceError = _device.WriteDeviceBoardEEPROMInfo(eepromInfo);
                if (deviceError != DeviceError.NONE)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UNABLE_TO_UPDATE_DEVICE_INFO, deviceError);
                }
            }
            else
            {
                throw new DaqDeviceException (DaqDeviceExceptionType.UNABLE_TO_UPDATE_DEVICE_INFO, 
                                               DeviceError.DEVICE_NOT_SUPPORTED_BY_LIBRARY);
                
            }
        }

        /// <summary>
        /// Returns a newly filled info object and never null. Read errors throw
        /// UNABLE_TO_GET_DEVICE_INFO.
        /// </summary>
        public IHDeviceBoardEEpromInfo GetDeviceBoardEEPROMInfo()
        {
            if (_device.IsActionAllowed(DeviceAction.UPDATE_DEVICE_BOARD_EEPROM_INFO))
            {
                HDeviceBoardEEpromInfo eepromInfo = new HDeviceBoardEEpromInfo();
                DeviceError deviceError = _device.ReadDeviceBoardEEPROMInfo(eepromInfo);
                if (deviceError != DeviceError.NONE)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.UNABLE_TO_GET_DEVICE_INFO, deviceError);
                }
                return eepromInfo;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.UNABLE_TO_GET_DEVICE_INFO, 
                                             DeviceError.DEVICE_NOT_SUPPORTED_BY_LIBRARY);
        }   

        public void UpdateFPGAFirmware()
        {
            // Throws DEVICE_NOT_SUPPORTED_BY_LIBRARY when FW_UPDATE_DEVICE_FPGA is not allowed.
            if (_device.IsActionAllowed(DeviceAction.FW_UPDATE_DEVICE_FPGA))
            {
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.UNABLE_TO_UPDATE_FIRMWARE,
                        DeviceError.DEVICE_NOT_SUPPORTED_BY_LIBRARY);
        }
        #endregion IDLDeviceUtils Members

        #region IDispose Members

        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the flag changes here; the device is not disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion
    }
}
