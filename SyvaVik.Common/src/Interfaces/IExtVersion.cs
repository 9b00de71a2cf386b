/*
 * Four-part read-only version number; Version implements the three-part IVersion, not this one.
 */
namespace SyvaVik.Common.Interfaces
{
    public interface IExtVersion
    {
        int  Major    { get; }
        int  Minor    { get; }
        int  Build    { get; }
        int  Revision { get; }
    }
}
