/*
 * A threshold for each foot-switch transducer, with the same four names as the enable flags.
 */
namespace SyvaVik.Common.Interfaces
{
    public interface IFootSwTransducerThreshold
    {
        double T_A { get; set; }
        double T_1 { get; set; }
        double T_5 { get; set; }
        double T_T { get; set; }
    }
}
