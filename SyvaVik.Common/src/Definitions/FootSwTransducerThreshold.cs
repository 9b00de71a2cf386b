/*
 * Holds four double thresholds named T_A, T_1, T_5 and T_T, each zero until set.
 */
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    public class FootSwTransducerThreshold : IFootSwTransducerThreshold
    {
        public double T_A { get; set; }
        public double T_1 { get; set; }
        public double T_5 { get; set; }
        public double T_T { get; set; }
    }
}
