/*
 * Shelf contract with steps to initialise and to kill, create or modify elements.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public interface IEdMeshShelfExecutor
    {
        bool IsShelfOnly { get; }

        void InitailizeShelf();
        void KillElement();
        void CreateElement();
        void ModifyElement();
    }
}
