/*
 * Sets the static NiDaqLibAvailable flag by asking NI-DAQmx for the local system's external
 * analog-input physical channels. Success sets it to true and any exception sets it to false.
 */
using NationalInstruments.DAQmx;

namespace SyvaVik.Sys.A
{
    public static class NiDaqLibFinder
    {
        public static bool NiDaqLibAvailable = false;

        public static void Initialize()
        {
            // Cleared first, so a rerun that fails also clears an earlier true.
            NiDaqLibAvailable = false;
            try
            {
                var lines = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.AI, PhysicalChannelAccess.External);
                NiDaqLibAvailable = true;
            }
            catch
            {
                //NiDaqLibDll cannot be found ==> when NI-DAQmx driver isn't installed
                NiDaqLibAvailable = false;
            }
        }
    }
}
