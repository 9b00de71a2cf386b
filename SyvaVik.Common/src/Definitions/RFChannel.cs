/*
 * Fourteen RF channel numbers, 0 through 13.
 */
namespace SyvaVik.Common.Definitions
{
    public enum RFChannel
    {
        RFChannel_0 = 0,
        /// <summary>
        /// Only the first value is explicit and the rest count up by one, so RFChannel_13 is 13;
        /// inserting a member shifts every later value.
        /// </summary>
        RFChannel_1,
        RFChannel_2,
        RFChannel_3, 
        RFChannel_4,
        RFChannel_5,
        RFChannel_6,
        RFChannel_7,
        RFChannel_8,
        RFChannel_9,
        RFChannel_10,
        RFChannel_11,
        RFChannel_12,
        RFChannel_13
    }
}
