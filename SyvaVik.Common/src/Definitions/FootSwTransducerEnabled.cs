/*
 * Holds four on/off flags, T_A, T_1, T_5 and T_T, each false until set.
 */
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    public class FootSwTransducerEnabled : IFootSwTransducerEnabled
    {
        public bool T_A { get; set; }
        public bool T_1 { get; set; }
        public bool T_5 { get; set; }
        public bool T_T { get; set; }
    }
}
