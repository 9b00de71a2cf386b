/*
 * Decodes a 16-bit remote-control event word in which the low byte (line A) and the high byte
 * (line B) each carry seven event flags, in bits 0 to 6 and 8 to 14. Each out count is the number
 * of lines flagging that event, so it is 0, 1 or 2.
 */
namespace SyvaVik.Common.Helpers
{
    /// <summary>
    /// Events detector helper
    /// </summary>
    public static class RemoteControlEventsHelper
    {
        /// <summary>
        /// Count events
        /// </summary>
        /// <returns>true if at least one event was detected</returns>
        public static bool EventsDetector(ushort eventCode,
                                          out int eventANum, out int eventBNum, out int eventCNum, out int eventDNum,
                                          out int eventStartNum, out int eventStopNum, out int eventENum)
        {
            // All outputs are zeroed first so they are defined even on the early false return.
            eventANum = 0;
            eventBNum = 0;
            eventCNum = 0;
            eventDNum = 0;
            eventStartNum = 0;
            eventStopNum = 0;
            eventENum = 0;

            // The mask skips bits 7 and 15, so a code such as 0x8080 returns false with every
            // count 0.
            if ((eventCode & 0x7F7F) == 0) //double check also no logic events (only events has bit set)
                return false;

            //detect events - line A

            if ((eventCode & 0x0001) != 0)
                eventANum++;

            if ((eventCode & 0x0002) != 0)
                eventBNum++;

            if ((eventCode & 0x0004) != 0)
                eventCNum++;

            if ((eventCode & 0x0008) != 0)
                eventDNum++;

            if ((eventCode & 0x0010) != 0)
                eventStartNum++;

            if ((eventCode & 0x0020) != 0)
                eventStopNum++;

            if ((eventCode & 0x0040) != 0)
                eventENum++;


            //detect events - line B

            if ((eventCode & 0x0100) != 0)
                eventANum++;

            // Line B repeats the line A layout one byte higher, so 0x0101 gives eventANum 2.
            if ((eventCode & 0x0200) != 0)
                eventBNum++;

            if ((eventCode & 0x0400) != 0)
                eventCNum++;

            if ((eventCode & 0x0800) != 0)
                eventDNum++;

            if ((eventCode & 0x1000) != 0)
                eventStartNum++;

            if ((eventCode & 0x2000) != 0)
                eventStopNum++;

            if ((eventCode & 0x4000) != 0)
                eventENum++;

            return true;
        }
    }

}
