using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using SyvaVik.Sys.X.Interfaces;

namespace SyvaVik.Sys.X
{
    internal class XUtils : IXUtils, IDisposable
    {
        #region Internal Methods

        /// <summary>
        /// The device must not be null, because every method dereferences it without a check.
        /// </summary>
        internal XUtils(XDevice device)
        {
            _disposed = false;
            _device = device;
        }

        #endregion

        #region Private Fields
        private readonly XDevice _device;
        private bool _disposed;
        #endregion

        #region IXUtils Methods
        /// <summary>
        /// Requests the device to update the Device Board EEPROM storage with the information
        /// informed in the <see cref="IXDeviceBoardEEpromInfo"/> type object.
        /// </summary>
        /// <param name="eepromInfo"><see cref="IXDeviceBoardEEpromInfo"/> type eeprom information object.</param>
        /// <exception cref="DaqDeviceException"></exception>
        public void UpdateDeviceBoardEEPROMInfo(IXDeviceBoardEEpromInfo eepromInfo)
        {
            // A refusal and a failed write raise the same exception type; only the carried error,
            // ActionNotAllowed or the device's own code, tells them apart.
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
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateDeviceBoardEEPROMInfo,
                    DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Requests the device to read the information stored in the Device Board EEPROM storage.
        /// </summary>
        /// <returns><see cref="IXDeviceBoardEEpromInfo"/> type eeprom information object.</returns>
        /// <exception cref="DaqDeviceException"></exception>
        public IXDeviceBoardEEpromInfo GetDeviceBoardEEPROMInfo()
        {
            // Reading is gated by the same update action as writing, so a device that refuses
            // updates also refuses reads.
            if (_device.IsActionAllowed(DeviceAction.AccessDeviceEEPROM))
            {
                IXDeviceBoardEEpromInfo deviceBoardEEpromInfo = new XDeviceBoardEEpromInfo();
                // The device fills this fresh object in place; on failure it is discarded and
                // never returned.
                DeviceError error = _device.ReadDeviceBoardEEPROMInfo(deviceBoardEEpromInfo);

                if (error != DeviceError.Success)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo, error);
                }

                return deviceBoardEEpromInfo;
            }

            throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetDeviceBoardEEPROMInfo,
                DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Checks whether the device allows the FPGA firmware update.
        /// </summary>
        /// <exception cref="DaqDeviceException"></exception>
        public void UpdateFPGAFirmware()
        {
            if (_device.IsActionAllowed(DeviceAction.UpDateDeviceFirmware))
            {
            }
            else
            {
                // Refusal is the only outcome that raises here; an allowed update returns
                // normally.
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToUpdateFirmware, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        #endregion

        #region Dispose methods
        /// <summary>
        /// This method is defined in the IDisposable interface and must be implemented by 
        /// the objects that use resources. Objects that use this interface to release 
        /// resources must call this method when they will not be using the resources anymore.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This method allows other objects to use this type to properly dispose safely internal unmanaged resources.
        /// </summary>
        /// <param name="disposing">Informs if all dispose is required or not.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops; the disposing argument is not
            // consulted.
            if (_disposed) return;
            _disposed = true;
        }

        #endregion
    }
}
