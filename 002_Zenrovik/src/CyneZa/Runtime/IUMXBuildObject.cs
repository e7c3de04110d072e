/*
 * Marks an object dirty with a modification kind and build hints.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public interface IUMXBuildObject
    {
        void SetDirty(UMXCommandModificationType inModificationType, EdBuildHint inHint);
    }
}
