/*
 * Guards board EEPROM reads and writes on a PDevice behind an access check, and turns any device
 * error other than Success into a DaqDeviceException. Both operations first ask the device whether
 * EEPROM access is allowed. If it is not, they throw with FeatureNotSupportedByTheDevice and never
 * touch the device. A read fills a newly created info object and returns it. Disposal only sets a
 * flag.
 */
using System;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.P;
using SyvaVik.Sys.P.Interfaces;

namespace SyvaVik.Sys.P
{
    internal class PUtils : IPUtils
    {
        /// <summary>
        /// The device that does the EEPROM transfers and decides whether access is permitted; both
        /// operations use it.
        /// </summary>
        private readonly PDevice _device;

        /// <summary>
        /// Set once by Dispose; the EEPROM methods never check it.
        /// </summary>
        private bool _disposed;

        internal PUtils(PDevice device)
        {
            _disposed = false;
            _device = device;
        }

        public void UpdateDeviceBoardEEPROMInfo(IPDeviceBoardEEpromInfo eepromInfo)
        {
            // When access is refused, no write is attempted, so the caller gets
            // FeatureNotSupportedByTheDevice instead of a device error code.
            if (_device.IsActionAllowed(DeviceAction.AccessDeviceEEPROM))
            {
                DeviceError error = _device.WriteDeviceBoardEEPROMInfo(eepromInfo);
                if (error != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo, error);
                }
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo, DeviceError.FeatureNotSupportedByTheDevice);
            }
        }

        public IPDeviceBoardEEpromInfo GetDeviceBoardEEPROMInfo()
        {
            if (_device.IsActionAllowed(DeviceAction.AccessDeviceEEPROM))
            {
                // A new object is made on each call, so each returned result holds only what this
                // read filled in.
                PDeviceBoardEEpromInfo eepromInfo = new PDeviceBoardEEpromInfo();
                DeviceError error = _device.ReadDeviceBoardEEPROMInfo(eepromInfo);
                if (error != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo, error);
                }

                return eepromInfo;

            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo, DeviceError.FeatureNotSupportedByTheDevice);
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the PUtils and optionally 
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; 
        /// false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // No resources are released here; calling Dispose more than once has no further
                // effect.
                _disposed = true;
            }
        }
    }
}
