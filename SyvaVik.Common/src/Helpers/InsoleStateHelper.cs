using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;

namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Helper class to invert InsoleState from ushort to typed properties
    /// </summary>
    public class InsoleStateHelper
    {
        /// <summary>
        /// To get the <see cref="InsoleSize"/> from the insole state
        /// </summary>
        /// <param name="state">used to invert the insole state</param>
        /// <returns><see cref="InsoleSize"/> result</returns>
        public static InsoleSize GetSize(short state)
        {
            // Bits 5 to 7 hold the size, for example state 0x0050 gives (0x50 >> 5) & 7 = 2, which
            // is Medium.
            int result = (state >> 5) & 0x07;
            switch (result)
            {
                case 0: return InsoleSize.Undefined;
                case 1: return InsoleSize.Small;
                case 2: return InsoleSize.Medium;
                case 3: return InsoleSize.Large;
                case 4: return InsoleSize.ExtraLarge;
            }
            // Field values 5 to 7 fit in the 3 bits but have no size, so they decode as Undefined.
            return InsoleSize.Undefined; //default value
        }

        /// <summary>
        /// To get if the sensors are connected
        /// </summary>
        /// <param name="state">used to get the <see cref="bool"/> sensor connected</param>
        /// <returns><see cref="bool"/> is sensor connected or not</returns>
        public static bool IsSensorsConnected(short state)
        {
            // Bit 8 carries the sensors-connected flag.
            return ((state >> 8) & 0x01) != 0x00;
        }

        /// <summary>
        /// To get the battery level
        /// </summary>
        /// <param name="state">used to get the <see cref="byte"/> battery level, value from 0 to 15</param>
        /// <returns><see cref="byte"/> battery level, value from 0 to 15</returns>
        public static byte GetBatteryLevel(short state)
        {
            // The low 4 bits hold the battery level, so the result is always in the range 0 to 15.
            byte result = (byte)(state & 0x0F);
            return result;
        }

        /// <summary>
        /// To get if received hid data 
        /// </summary>
        /// <param name="state">used to get the <see cref="bool"/> data received</param>
        /// <returns><see cref="bool"/> data received or not</returns>
        public static bool IsDataReceived(short state)
        {
            // Bit 4 is the data-received flag.
            return ((state) & 0x10) != 0x00;
        }

        /// <summary>
        /// To get the original insole state
        /// </summary>
        /// <param name="insoleSize">used for get similar byte</param>
        /// <param name="battery">used for get similar byte</param>
        /// <returns>short value of the insole status</returns>
        public static short GetInsoleState(InsoleSize insoleSize, byte battery)
        {
            // Throws for an unmapped size, through InsoleSizeHelper.ConvertEnumToUShort.
            int size = (int)InsoleSizeHelper.ConvertEnumToUShort(insoleSize);
            // The data-received bit (0x10) is always set in the rebuilt state.
            const int dataReceived = 0x10;
            // Size occupies bits 5 to 7, matching GetSize.
            int actual_size = size << 5;
            // The battery level occupies the low 4 bits, matching GetBatteryLevel, so battery 15
            // gives level 15.
            int actual_battery = battery & 0x0F;
            // Bit 8 (sensors connected) is never set in the rebuilt state.
            return (short)(actual_size | dataReceived | actual_battery);
        }
    }
}
