/*
 * Enable flags for the four foot-switch transducers, one per named point.
 */
namespace SyvaVik.Common.Interfaces
{
    public interface IFootSwTransducerEnabled
    {
        bool T_A { get; set; }
        bool T_1 { get; set; }
        bool T_5 { get; set; }
        bool T_T { get; set; }
    }
}
