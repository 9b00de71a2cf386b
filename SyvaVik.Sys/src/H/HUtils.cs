/*
 * Exposes HDevice's board EEPROM read and write and the firmware update through IHUtils. Each
 * method first asks the device whether the action is allowed. A refused action throws
 * DaqDeviceException with FeatureNotSupportedByTheDevice. A failing device call throws the same
 * exception type carrying the device's error code. Dispose only marks the object as disposed.
 */
using System;

using SyvaVik.Sys.H.Interfaces;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Definitions;


namespace SyvaVik.Sys.H
{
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
        /// Writes the given info through the device; any code other than Success is raised as an
        /// exception.
        /// </summary>
        public void UpdateDeviceBoardEEPROMInfo(IHDeviceBoardEEpromInfo eepromInfo)
        {
            if (_device.IsActionAllowed(DeviceAction.AccessDeviceEEPROM))
            {
                DeviceError deviceError = _device.WriteDeviceBoardEEPROMInfo(eepromInfo);
                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo, deviceError);
                }
            }
            else
            {
                throw new DaqDeviceException (DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo, 
                                               DeviceError.FeatureNotSupportedByTheDevice);
                
            }
        }

        /// <summary>
        /// Fills a new info object from the device and returns it only when the read reports
        /// Success.
        /// </summary>
        public IHDeviceBoardEEpromInfo GetDeviceBoardEEPROMInfo()
        {
            if (_device.IsActionAllowed(DeviceAction.AccessDeviceEEPROM))
            {
                HDeviceBoardEEpromInfo eepromInfo = new HDeviceBoardEEpromInfo();
                DeviceError deviceError = _device.ReadDeviceBoardEEPROMInfo(eepromInfo);
                if (deviceError != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo, deviceError);
                }
                return eepromInfo;
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo, 
                                             DeviceError.FeatureNotSupportedByTheDevice);
        }   

        /// <summary>
        /// Throws when the device does not allow firmware updates.
        /// </summary>
        public void UpdateFPGAFirmware()
        {
            if (_device.IsActionAllowed(DeviceAction.UpDateDeviceFirmware))
            {
            }
            else
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateFirmware,
                        DeviceError.FeatureNotSupportedByTheDevice);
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
        /// Only sets the flag; no member is released.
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
