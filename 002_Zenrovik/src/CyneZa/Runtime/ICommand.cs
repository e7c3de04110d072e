/*
 * Command contracts: commands execute and undo against a shared context, and groups enumerate
 * commands. Transactions commit or roll back and report modification, and the prefab interfaces
 * return integer indices.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public interface ICommandPrefabModel
    {
        int GetSceneHandleIndex();
    }
    
    public interface ICommandPrefabModels
    {
        int[] GetPrefabModelers();
    }

    public interface ICommandTransaction
    {
        void Commit();
        void Rollback();
        bool IsModified { get; }
    }

    public interface ICommandGroup
    {
        IEnumerable<ICommand> Commands { get; }
    }

    public interface ICommand
    {
        bool IsUndo { get; set; }

        void Execute(UMXCommandContext commandContext);
        void Undo(UMXCommandContext commandContext);
    }
}
