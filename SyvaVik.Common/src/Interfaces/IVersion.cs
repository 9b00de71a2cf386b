/*
 * Read-only three-part version number, implemented by Version.
 */
namespace SyvaVik.Common.Interfaces
{
    // Interfaccia IVersion
    public interface IVersion
    {
        int  Major { get; }
        int  Middle { get; }
        int  Minor { get; }
    }
}
