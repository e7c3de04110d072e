/*
 * Exposes a settable flag that says whether object mode is on.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public interface IObjectMode
    {
        bool IsObjectMode { get; set; }
    }
}
